/*
 * Base behaviour for two-legged enemies: on each Update it advances any fade-in, refreshes the
 * direction and distance to the closest hero, runs the AI when the enemy's state allows, and
 * scales animation speed for frozen or slowed time before the base update. SetActive makes the
 * enemy visible but fully transparent, and HandleFadeIn raises the fade until it passes 255, then
 * hands control to the AI. Incoming damage is filtered by activity, fade-in and the AI before
 * reaching the base class. Outgoing hits go from CheckCollision to CheckAttack, where a shield
 * block is latched per gamepad until FinishAttack clears it.
 */
using System;
using System.Linq;
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;

namespace Parasitus
{
  public abstract class BipedalEnemy : BipedalCharacter
  {
    /// <summary>
    /// Animation indices in the hero's coat.xml, for enemies that wear it (the Doppelganger)
    /// </summary>
    public static class BipedalAnimations
    {
      public const int IdleLeft = 0;
      public const int WalkLeft = 2;
      public const int WalkRight = 3;
      public const int AttackUp = 22;
      public const int AttackHorizontal = 28;
      public const int PrepAttackMain = 30;
      public const int PrepAttackBright = 31;
      public const int AttackUpSlide = 32;
    }

    #region Fields
    protected EnemyAI ai = null;
		protected XElement node;

    /// <summary>
    /// Refreshed by ClosestHero on every active Update; isFacingHero treats a positive X as the
    /// hero lying on the side FaceRight looks toward.
    /// </summary>
    protected Vector2 dirFromHero;
    protected float distFromHero;

    protected float collDamage;

    protected bool isUnflinching;
    /// <summary>
    /// One latch per player: index 1 for GamePad2, index 0 for any other device; set on a
    /// successful block and cleared only by FinishAttack.
    /// </summary>
    protected bool[] hasBeenBlocked;
    
    /// <summary>
    /// True from SetActive until the fade passes 255; while set, the AI is not updated and damage
    /// is refused.
    /// </summary>
    protected bool fadingIn;
    protected bool hasAddedPickup;

    protected string pickupName;

    /// <summary>
    /// Requires both death and the fade-out to have finished, so a dead enemy still fading counts
    /// as present.
    /// </summary>
    public override bool totallyDestroyed
    {
      get
      {
        return completelyFaded && isDead;
      }
    }

    #region Patrolling Fields
    protected float patrolLimit;
    public float PatrolLimit
    {
      get { return patrolLimit; }
      set { patrolLimit = value; }
    }
    #endregion
    
    #endregion
    #region Properties
    
    public float DistFromHero
    {
      get { return distFromHero; }
    }
    public Vector2 DirFromHero
    {
      get { return dirFromHero; }
    }

		public bool IsBoss
		{
			get { return isUnflinching; }
		}

    public string PickupName
    {
      get { return pickupName; }
      set { pickupName = value; }
    }
    #endregion
    #region Res

    /// <summary>
    /// An X of exactly 0 yields false for either facing.
    /// </summary>
    public bool isFacingHero
    {
      get
      {
        return ((dirFromHero.X > 0.0f && FaceRight) || (dirFromHero.X < 0.0f && !FaceRight));
      }
    }
    public float HorizontalDistanceFromHero
    {
      get
      {
        return System.Math.Abs(dirFromHero.X);
      }
    }

    public float VerticalDistanceFromHero
    {
      get
      {
        return System.Math.Abs(dirFromHero.Y);
      }
    }
    
    /// <summary>
    /// Needs the enemy to face the hero, and uses a strict comparison, so a gap equal to distance
    /// is out of range.
    /// </summary>
    public bool WithinHorizontalDistanceFromHero(float distance)
    {
      if (!this.isFacingHero)
        return false;

      return (System.Math.Abs(dirFromHero.X) < distance);
    }

    public EnemyAI AI
    {
      get { return ai; }
    }
    #endregion
    #region Methods

    #region Constructor
    public BipedalEnemy(ObjectLayer objectLayer, int maximumHealth, int enemyLevel):
      base(objectLayer, maximumHealth)
    {
      level = enemyLevel;
      // Hard difficulty uses 120 for invinTime; every other difficulty uses 20.
      invinTime = Parasitus.GameDifficulty == Difficulty.Hard ? 120 : 20;

      completelyFaded = false;
      isUnflinching = false;
      useFire = false;
      hasBeenBlocked = new bool[2];
      hasBeenBlocked[0] = hasBeenBlocked[1] =  false;
      
      fadingIn = false;
      pickupName = "";
      
      // Default damage dealt by body contact in CheckHeroCollision.
      collDamage = 10;
    }
    #endregion

    protected virtual void SetDifficultyParams() { }

    public virtual void SetBossAnxietyBGM()
    {
      SoundEngine.SetBGM("para_anxiety");
      SoundEngine.PlayBGM();
    }

    public virtual void SetBossBattleBGM()
    {
      SoundEngine.SetBGM("para_danceatdawn");
      SoundEngine.PlayBGM();
    }

    /// <summary>
    /// Casts the hit object's owner to BasicHero. A successful block sets that player's latch, so
    /// later calls for the same player return at once until FinishAttack; for example, after player
    /// 2 blocks, slot 1 is true and player 1 can still be hit.
    /// </summary>
    public virtual void CheckAttack(TerrainObject coll, float strength)
    {
      BasicHero hit = (BasicHero)coll.OwnerCharacter;
      PlayerDevice p = hit.PlayerDevice;

      if (hasBeenBlocked[p == PlayerDevice.GamePad2 ? 1 : 0])
        return; // Shield block, apparently, prevents more than one hit from the enemy.

      if (hit.TryBlock(this.CentrePos, strength))
        hasBeenBlocked[p == PlayerDevice.GamePad2 ? 1 : 0] = true;
      else
        coll.OwnerCharacter.TakeDamage(this, strength, true);
    }

    public void ResetAI()
    {
      ai.ResetAI();
    }

    public virtual void FinishAttack()
    {
      hasBeenBlocked[0] = hasBeenBlocked[1] = false;
    }

    public static void FreeStatics()
    {
    }

    /// <summary>
    /// Returns null when no hero is reported; distFromHero and dirFromHero are updated as a side
    /// effect.
    /// </summary>
    public virtual BipedalCharacter ClosestHero()
    {
      Hero h = null;
      distFromHero = owner.DistFromClosestHero(CentrePos, ref dirFromHero, ref h);
      return (BipedalCharacter)h;
    }

    public override void SetVariables()
    {
      base.SetVariables();
      if (ai != null)
        ai.SetVariables();
    }

    /// <summary>
    /// The pickup is added before the base fade handling runs.
    /// </summary>
    protected override void OnInitialFade()
    {
      AddPickup();

      base.OnInitialFade();
    }

    /// <summary>
    /// With an empty pickupName nothing is added and the flag stays false, so a later call can
    /// still drop a pickup if a name is set by then.
    /// </summary>
    protected void AddPickup()
    {
      if (hasAddedPickup)
        return;

      if (pickupName != "")
      {
        hasAddedPickup = true;
        ObjectLayer.PickupLayer.AddPickup(this.CentrePos, pickupName);
      }
    }

    public virtual void SetInActive()
    {
      isActive = false;
      tile.Visible = false;
    }

    /// <summary>
    /// Returns early when already active so a running fade is not restarted; otherwise the sprite
    /// starts at a colour of all zeros.
    /// </summary>
    public virtual void SetActive()
    {
      if (isActive)
        return;

      tile.Visible = true;

      IsActive = true;
      fadingIn = true;
      fade = 0;
      tile.SetVertColour(-1, new Color(0, 0, 0, 0));
    }

    /// <summary>
    /// Each call adds fadeSpeed * timeDelta * 3. For example, fade 250 plus a step of 10 gives 260,
    /// which is clamped to 255, ends the fade-in and activates the AI, all in the same call.
    /// </summary>
    public virtual void HandleFadeIn()
    {
      if (!fadingIn)
        return;

      float speed = fadeSpeed * timeDelta * 3;

      fade += speed;
      if (fade > 255)
      {
        fade = 255;
        fadingIn = false;
        ai.SetActive();
      }
      else if (fade < 100)
      {
        Vector3 fadePos = new Vector3(CentrePos, 0);
        fadePos.Y += rectMask.Dimensions.Y / 2;
        for (int i = 0; i < 2; i++)
        {
          fadePos.X = CentrePos.X + Gus.NextInt(-4, 5);
        }
      }

      // The clamp above keeps fade at or below 255, so it fits in a byte; the same value drives
      // all four colour channels.
      byte b = (byte)(fade);

      tile.SetVertColour(-1, new Color(b, b, b, b));
    }

    protected override void SetMaskCat()
    {
      bodyMask.TerrainObject.CollisionCategory = 3;
    }

    /// <summary>
    /// The AI is reset before the base recovery runs.
    /// </summary>
    protected override void RecoverFromDamage()
    {
      ai.ResetAI();
      
      base.RecoverFromDamage();
    }

    /// <summary>
    /// HandleFadeIn runs before the activity check, and ClosestHero runs before the AI so that the
    /// AI reads this frame's direction.
    /// </summary>
    public override void Update()
    {
      HandleFadeIn();

      if (!isActive)
        return;
            
      ClosestHero();

      if (CanUpdateAI())
        ai.Update();

      HandleBulletTime();

      base.Update();
    }


    protected virtual void HandleBulletTime()
    {
      if (tile == null)
        return;

      // Freezing takes precedence over bullet time: frozen sets 0, bullet time sets 0.5, otherwise
      // 1.
      if (ObjectLayer.FreezeEnemy)
        tile.AnimMul = 0.0f;
      else if (ObjectLayer.BulletTime)
        tile.AnimMul = 0.5f;
      else
        tile.AnimMul = 1.0f;
    }

    public virtual bool CanUpdateAI()
    {
      // Unflinching enemies keep running their AI while taking damage; everyone else pauses until
      // recovery.
      bool flag = !fadingIn &&
      !isFrozen &&
       (!takingDamage || isUnflinching) &&
      !(fallenDown || standingUp) && !isDead;

      return flag;
    }

    protected override void SetTakeDamageAnim()
    {
      // When the AI forbids flinching, no damage animation is set.
      if (!ai.CanFlinch)
      {
        return;
      }

      bool flag = dirFromHero.X > 0.0f;

      if (!thrownBack)
      {
        // Picks the second animation of the take-damage pair when dirFromHero.X is positive.
        tile.SetAnimation(takeDamageAnim + (flag ? 1 : 0));
      }
      else
      {
        SetAnimation(fallDownAnim);
      }
    }

    public override bool TakeDamage(Character giver, float damage, bool stun)
    {
      // Refused while inactive or fading in, then the AI may veto, and only then does base damage
      // apply.
      if (!isActive || fadingIn)
        return false;

      if (!ai.CheckCanTakeDamage())
        return false;

      return base.TakeDamage(giver, damage, stun);
    }

    protected override void SetFall()
    {
      // No fall is started while dead, already taking damage or airborne.
      if (isDead || takingDamage || isAirborne)
        return;

      base.SetFall();
    }

    /// <summary>
    /// Only the closest hero is tested, and contact damage is applied without stun.
    /// </summary>
    public void CheckHeroCollision()
    {
      if (isDead)
        return;
      
      BasicHero h = (BasicHero)ClosestHero();

      if (h == null)
        return;

      if (MathFunctions.IsColliding(bodyMask.TerrainObject.Vertices, h.BodyMask.TerrainObject.Vertices))
        h.TakeDamage(this, collDamage, false);
    }

    public void CheckCollision(float strength)
    {
      // Support for character vs. projectile
      TerrainObject hit = terrain.IsCollidingWithHero(rectMask.TerrainObject);

      // The hit is passed to CheckAttack, which casts the hit object's owner to BasicHero.
      if (hit != null)
        CheckAttack(hit, strength);
    }
    #endregion
  }
}
