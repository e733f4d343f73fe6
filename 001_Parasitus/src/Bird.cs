/*
 * A flying enemy built on BipedalEnemy that ignores gravity and leaves its movement to BirdAI. All
 * birds share one static baseTile, loaded from bird.xml on first use, and each instance clones it
 * into its own tile. A bird hit by a character drifts sideways for a short time. After Destroy,
 * HandleDeath makes it sink and spin every frame. FreeStatics drops the shared tile, so the next
 * bird created reloads it.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class Bird : BipedalEnemy
    {
        protected float counter;

        protected static Tile baseTile;

        protected bool pushedBack;
        protected float pushBackCounter;
        protected float pushBackSpeed;

        protected float initSoundCounter;
        protected float initSoundTime;
        protected bool initiatedSound;

        protected override float iceResistance { get { return 0; } }
        public Bird(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // The maximumHealth argument reaches the base constructor but is overwritten here, so
            // every bird has 3 health whatever the spawner passed.
            health = maxHealth = 3;
            ai = new BirdAI(this, "");
            ignoreGravity = true;
            fadeSpeed = 4.0f;

            LoadTile();

            //must deactivate mask - it's only used in terrain collisions
            bodyMask.TerrainObject.IsActive = false;

            initiatedSound = false;
            pushedBack = false;
            pushBackCounter = 0;
            initSoundCounter = 0;
            // The delay is drawn from Gus.NextInt(0, 200); Update sets initiatedSound once
            // initSoundCounter passes it.
            initSoundTime = Gus.NextInt(0, 200);
        }

        public override bool CanUpdateAI()
        {
            return true;
        }

        public void LoadTile()
        {
            // The shared template is built only once; later birds go straight to the per-instance
            // setup below.
            if (baseTile == null)
            {
                string filePath = StringHelper.Home + "Characters\\\\Enemies\\\\bird.xml";

                node = RennoviaGlobal.GetRootNode(filePath);

                baseTile = new Tile(charLayer);
                baseTile.Import(node);

                baseTile.CurrentAnimation.FrameLengthMultiplier(0.75f);
                baseTile.CurrentAnimation.Frames[1].AnimLength *= 2; //double the time on the flapping frame
                FrameAnimation.SetMirrorAnimation(baseTile.Animations[1], baseTile.Animations[0]);

                baseTile.Animations[0].AddDeviation(new Vector2(-4, 0)); //move left side so it looks as if it's centered
                // Every even-indexed animation gets a further (-8, 0) deviation, and index 0 is
                // even, so animation 0 ends up shifted by (-12, 0) in total.
                for (int i = 0; i < baseTile.Animations.Count; i++)
                {
                    if (i % 2 == 0)
                        baseTile.Animations[i].AddDeviation(new Vector2(-8, 0));
                }
            }
            // The mask sizes are set per instance even when the template is cached, and bodyMask
            // is built from the standard one.
            standardMaskInfo = new RectMaskInfo(new Vector2(20, 30), new Vector2(12, 14));
            crawlMaskInfo = new RectMaskInfo(new Vector2(40, 64), new Vector2(12, 24));
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);

            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);
            // Origin is set after CloneInfo, so it overrides whatever the template carried.
            tile.Origin = new Vector3(38, 36, 0);
            SetMaskCat();
            charLayer.AddTile(tile);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Declared with new, this method hides rather than overrides the base version, so a call
        /// through the base type does not clear Bird's tile.
        /// </summary>
        public static new void FreeStatics()
        {
            Bird.baseTile = null;
        }

        public override void Destroy()
        {
            base.Destroy();
            counter = 0;
            pushedBack = false;

            AddPickup();

            // A bird facing right starts its death roll at 360, and HandleDeath then counts the
            // roll down from there.
            if (FaceRight)
                tile.Roll = 360;

            SoundEngine.PlaySound("batdie");
        }

        protected override void HandleDeath()
        {
            // HandleDeath acts only after Destroy; counter then measures the time since the last
            // blood burst.
            if (!isDead)
                return;

            counter += timeDelta;

            base.HandleDeath();

            Vector2 pos = CentrePos;

            tile.Animate = false;

            // The blood and the Die call use a point 16 units above the centre.
            pos.Y -= 32 / 2;

            // The body sinks by 2 and rolls by 5 per unit of timeDelta, with the roll direction
            // depending on facing.
            PosY += timeDelta * 2.0f;

            float rotVal = timeDelta * 5.0f;
            if (FaceRight)
                tile.Roll -= rotVal;
            else
                tile.Roll += rotVal;

            // Blood bursts roughly every 2 units of accumulated time; with a timeDelta of 1,
            // counter reaches 3 on every third frame, then resets.
            if (counter > 2.0f)
            {
                LaunchBlood(1.0f, pos, 0, 1, 0, 1, 0.25f);
                counter = 0;
            }

            Die(pos, Vector2.Zero);
        }

        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            bool flag = base.TakeDamage(giver, damage, stun);
            // Knockback starts only when the base accepted the damage and a giver exists; the push
            // runs against facing, so pushBackSpeed is -1 when the bird faces right.
            if (flag)
            {
                if (giver != null)
                {
                    pushedBack = true;
                    pushBackCounter = 0;
                    if (!FaceRight)
                        pushBackSpeed = 1;
                    else
                        pushBackSpeed = -1;
                }
                ((BirdAI)ai).FromTakeDamage();
            }

            return flag;

        }

        public override void Update()
        {
            initSoundCounter += timeDelta;
            if (initSoundCounter > initSoundTime && !initiatedSound)
            {
                initiatedSound = true;
            }

            if (pushedBack)
            {
                // Knockback moves the bird 3 units per unit of time until pushBackCounter exceeds
                // 20, about 60 units in total.
                pushBackCounter += timeDelta;
                PosX += pushBackSpeed * timeDelta * 3;

                if (pushBackCounter > 20)
                {
                    pushedBack = false;
                    pushBackCounter = 0;
                }
            }
            // Knockback is applied before base.Update, so the base update works from the shifted
            // position.
            base.Update();
        }
    }
}
