/*
 * Provides the shared state and rules for a game character that lives in an ObjectLayer: health
 * and death, damage with an invulnerability flag after each hit, a freeze build-up, and gravity
 * switches. Position, gravity and collisions are all read through bodyMask's TerrainObject. The
 * constructor leaves bodyMask null, so a subclass must assign it before Pos, Update, OnGround or
 * the gravity properties are used. Each frame, Update advances the mask and then decays the freeze
 * counter, while TakeDamage, Freeze and Destroy are called from outside. Hooks such as
 * SetDiffVariables, Defreeze and SetFreeze are empty here for subclasses to override.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;




namespace Rennovia
{
    public abstract class Character : Entity2D
    {
        /// <summary>
        /// Supplies the terrain, the scene manager, the camera and the per-frame TimeDelta; Dispose
        /// also removes this character from owner.Characters.
        /// </summary>
        protected ObjectLayer owner;
        protected Camera camera;
        protected Mask bodyMask;
        protected Element element;
        protected List<ParticleSystem> particleSystems;

        protected Vehicle attachedVehicle;

        protected float iterationCounter;
        protected float maxHealth;
        protected float health;
        /// <summary>
        /// Build-up toward freezing: Freeze adds timeDelta to it, and HandleFreeze drains 0.1 ×
        /// timeDelta on each update, with a floor of 0.
        /// </summary>
        protected float freezeCounter;

        protected float invinCounter;
        protected float invinTime;
        protected float takingDamageCounter;
        protected int takeDamageAnim;

        protected bool isDead;
        protected bool isHero;
        protected bool isFrozen;
        protected bool explodeThrow;
        protected bool invulnerable;
        protected bool isSpawnDeath;
        protected bool takingDamage;
        protected bool ignoreGravity;

        protected int level;

        protected abstract float iceResistance { get;  }

        /// <summary>
        /// The setter stores the field first and then pushes the value to the mask. Because
        /// MaskIgnoreGravity forces true while the field is set, turning this on keeps the mask
        /// ignoring gravity until this is turned off again.
        /// </summary>
        protected bool IgnoreGravity
        {
            get { return ignoreGravity; }
            set
            {
                ignoreGravity = value;
                MaskIgnoreGravity = value;
            }
        }

        public abstract bool FaceRight { get; }

        protected Terrain terrain
        {
            get { return owner.Terrain; }
        }

        /// <summary>
        /// Per-frame time step taken from the owning layer; freeze build-up and freeze decay both
        /// scale by it.
        /// </summary>
        public virtual float timeDelta
        {
            get { return this.ObjectLayer.TimeDelta; }
        }
        public bool IsDead
        {
            get { return isDead; }
        }
        public float Health
        {
            get { return health; }
        }
        public float MaxHealth
        {
            get { return maxHealth; }
        }

        public bool IsTakingDamage
        {
            get { return takingDamage; }
        }
        public bool IsFrozen
        {
            get { return isFrozen; }
        }
        public bool Invulnerable
        {
            get { return invulnerable; }
        }
        /// <summary>
        /// True while invinCounter is below 10; nothing here changes invinCounter.
        /// </summary>
        public bool CanPassInvin
        {
            get { return invinCounter < 10f; }
        }
        public bool ExplodeThrown
        {
            get { return explodeThrow; }
        }
        public float InvinCounter
        {
            get { return invinCounter; }
        }
        public bool IsHero
        {
            get { return isHero; }
        }
        public bool AttachedToVehicle
        {
            get { return attachedVehicle != null; }
        }
        public Mask BodyMask
        {
            get { return bodyMask; }
        }
        public Terrain Terrain
        {
            get { return terrain; }
        }
        public SceneManager SceneManager
        {
            get { return owner.SceneManager; }
        }
        public ObjectLayer ObjectLayer
        {
            get { return owner; }
        }
        public virtual bool totallyDestroyed
        {
            get { return false; }
        }
        public virtual bool OnGround
        {
            get { return bodyMask.TerrainObject.OnGround; }
        }

        /// <summary>
        /// Setting the level calls SetDiffVariables, so any subclass override of it runs again for
        /// the new level.
        /// </summary>
        public int PowerLevel
        {
            get { return level; }
            set
            {
                level = value;
                SetDiffVariables();
            }
        }
        

        public override Vector2 Pos
        {
            get { return bodyMask.Pos; }
            set { bodyMask.Pos = value; }
        }

        public virtual void SetDiffVariables()
        {
            
        }

        public RectangleTerrain Rect
        {
            get { return (RectangleTerrain)bodyMask.TerrainObject; }
        }
        /// <summary>
        /// Example: Pos (100, 50) with Rect.Dimensions (32, 64) gives (116, 82). Rect casts the
        /// mask's TerrainObject, so this throws InvalidCastException when that object isn't a
        /// RectangleTerrain.
        /// </summary>
        public Vector2 CentrePos
        {
            get { return this.Pos + (Rect.Dimensions / 2); }
        }
        public float Gravity
        {
            get
            {
                return bodyMask.TerrainObject.Gravity;
            }
            set
            {
                bodyMask.TerrainObject.Gravity = value;
            }
        }

        public bool MaskIgnoreGravity
        {
            get
            {
                return bodyMask.TerrainObject.IgnoreGravity;
            }
            // While the ignoreGravity field is set, a false value is replaced with true; whenever
            // the mask ends up ignoring gravity, its recorded collisions are reset.
            set
            {
                if (ignoreGravity)
                {
                    value = true;
                }

                bodyMask.TerrainObject.IgnoreGravity = value;
                if (value)
                {
                    bodyMask.TerrainObject.Collisions.ResetCollisions();
                }
            }
        }

        public Collisions Collision
        {
            get { return bodyMask.TerrainObject.Collisions; }
        }

        public Character(ObjectLayer objectLayer, int maximumHealth)
        {
            owner = objectLayer;
            maxHealth = maximumHealth;
            health = maxHealth;
            element = Element.Neutral;

            camera = objectLayer.LayerCamera;

            isHero = false;
            isDead = false;
            isFrozen = false;
            iterationCounter = 0;
            level = 1;
        }

        /// <summary>
        /// Removes the body's collision object from the terrain before dropping the mask, then
        /// takes the character out of its layer's character list.
        /// </summary>
        public virtual void Dispose()
        {
            if (BodyMask != null)
            {
                terrain.RemoveCollisionObject(BodyMask.TerrainObject);
            }
            bodyMask = null;
            this.ObjectLayer.Characters.Remove(this);
        }


        /// <summary>
        /// Does nothing while isActive is false; otherwise advances the body mask first and then
        /// decays the freeze build-up.
        /// </summary>
        public virtual void Update()
        {
            if (!isActive)
                return;

            bodyMask.Update();
            HandleFreeze();
        }

        protected virtual void DisableInvulnerable()
        {
            invulnerable = false;
        }

        /// <summary>
        /// Clears invulnerability and the taking-damage flag first, so the TakeDamage call that
        /// follows can't be refused by the invulnerable check; a dead character is still ignored.
        /// </summary>
        public virtual void ForceTakeDamage(Character giver, float damage, bool stun)
        {
            if (isDead)
                return;

            DisableInvulnerable();
            takingDamage = false;

            TakeDamage(giver, damage, stun);
        }

        /// <summary>
        /// Returns false only when the character is dead or invulnerable, and true otherwise, even
        /// for the killing hit. Example: health 10 and damage 4 leave 6 and set takingDamage and
        /// invulnerable; damage 10 leaves 0, calls Destroy and skips those flags because isDead is
        /// now set.
        /// </summary>
        public virtual bool TakeDamage(Character giver, float damage, bool stun)
        {
            if (isDead || invulnerable) return false;

            Defreeze();

            health -= damage;
            // Every accepted hit makes the mask ignore gravity, which also resets its collisions.
            MaskIgnoreGravity = true;
            if (health <= 0)
            {
                Destroy();
            }

            if (!isDead)
            {
                takingDamage = true;
                takingDamageCounter = 0;
                invulnerable = true;
            }

            return true;
        }

        public virtual void SpawnDeath()
        {
            // Destroy clears isSpawnDeath, so the flag has to be set after that call.
            Destroy();
            isSpawnDeath = true;
        }

        public virtual void Destroy()
        {
            isDead = true;
            isFrozen = false;
            isSpawnDeath = false;
        }

        public virtual void Defreeze()
        {

        }

        protected virtual void HandleFreeze()
        {
            //Freeze
            if (freezeCounter > 0f)
            {
                // Example: freezeCounter 0.05 with timeDelta 1 drops to -0.05 and is then clamped
                // to 0.
                freezeCounter -= 0.1f * timeDelta;
            }
            if (freezeCounter <= 0f)
            {
                freezeCounter = 0f;
            }
        }

        public virtual void ExplodeThrow()
        {
            explodeThrow = true;
        }

        protected virtual void Deactivate()
        {
            isActive = false;
        }

        public virtual void SetVariables()
        {
        }

        /// <summary>
        /// Each call adds timeDelta. Example: with iceResistance 3, timeDelta 1 and no decay in
        /// between, the fourth call takes the counter to 4 &gt; 3 and calls SetFreeze, and every
        /// later call made while above the threshold calls it again.
        /// </summary>
        public virtual void Freeze()
        {
            freezeCounter += timeDelta;
            if (freezeCounter > iceResistance)
            {
                SetFreeze();
            }
        }

        protected virtual void SetFreeze() { }

        protected virtual void SetMaskCat()
        {
        }
    }
}
