/*
 * Runs three kinds of ranged attack for an enemy. A fire pillar stretches sideways from the enemy.
 * Three purple orbs are released one after another and rise diagonally. Waves of lightning bolts
 * drop at random horizontal offsets. All particle systems, bolts and a hit-box quad are built once
 * in the constructor and reused. Launch picks the kind and start position, Update is called each
 * frame and runs that kind's logic until it clears isActive, and Deactivate or Dispose end it.
 * Fire and orb timing follow the owner's current animation frame.
 */
using System;
using System.Collections.Generic;
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;

namespace Parasitus
{
    public class RodanProjectile
    {
        public enum ProjType { Fire, Orb, Lightning }
        /// <summary>
        /// A lightning attack uses up to 3 waves of 4 bolts, with an offset stored per wave and
        /// bolt in lightingDevs.
        /// </summary>
        protected const int lightningIterations = 3, lightningNum = 4;
        /// <summary>
        /// Damage per hit: 5 for the fire pillar, 4 for an orb.
        /// </summary>
        protected const int flamePillarStrength = 5, orbStrength = 4;
        public Tile LightningTile { get { return lightningLayer.Tiles[0]; } }
        private BipedalEnemy owner;
        private ProjType projType;

        private Vector2 pos;
        private Vector2 dir;

        private FireParticleSystem flamePillar;
        private CustomParticleSystem[] purpleOrb;
        private Lightning[] lightning;
        private Vector2[,] lightingDevs;

        /// <summary>
        /// Shared hit box: the fire pillar stretches it into a rectangle, and the orb attack moves
        /// a 16×16 square onto each orb in turn.
        /// </summary>
        private Quad quad;
        private TileLayer lightningLayer;
        /// <summary>
        /// Current wave index into lightingDevs; it returns to 0 when a lightning attack ends.
        /// </summary>
        private int lightningIter;
        /// <summary>
        /// Counts updates since the last orb was released; Launch sets it to 100 so the first orb
        /// can appear at once.
        /// </summary>
        private int orbCounter;

        private bool isActive = false;

        public bool IsActive { get { return isActive; } }
        public ProjType ProjectileType { get { return projType; } }
        /// <summary>
        /// True once the third orb has been released, meaning all orbs are out.
        /// </summary>
        public bool OrbFinished { get { return purpleOrb[2].Visible; } }
        /// <summary>
        /// Returns the live array, so writes through it change lightingDevs.
        /// </summary>
        public Vector2[,] LightningDevs { get { return lightingDevs; } }

        public bool faceRight;

        public RodanProjectile(BipedalEnemy ownerRodan)
        {
            owner = ownerRodan;
            isActive = false;

            // Translucent green 16×16 quad on the primitive layer, used as the collision rectangle
            // for fire and orbs.
            quad = new Quad(owner.SceneManager, owner.ObjectLayer.LayerCamera, Vector3.Zero,
                16, 16, new Color(0, 100, 0, 100));
            owner.ObjectLayer.PrimitiveLayer.AddObject(quad);

            InitParticles();
        }

        public void Dispose()
        {
            owner.SceneManager.RemoveLayer(flamePillar);
            for (int i = 0; i < purpleOrb.Length; i++)
            {
                owner.SceneManager.RemoveLayer(purpleOrb[i]);
            }
            for (int i = 0; i < lightning.Length; i++)
            {
                lightning[i].Dispose();
            }
            owner.SceneManager.RemoveLayer(lightningLayer);
        }

        public void Deactivate()
        {
            isActive = false;
            for (int i = 0; i < purpleOrb.Length; i++)
            {
                purpleOrb[i].Visible = false;
            }

            for (int i = 0; i < lightning.Length; i++)
            {
                lightning[i].IsActive = false;
            }
        }

        protected void InitParticles()
        {
            flamePillar = new FireParticleSystem(owner.SceneManager, Vector3.Zero,
                owner.ObjectLayer.LayerCamera, 2, owner.Name + "_FirePillar");
            byte channel = 80;
            flamePillar.Settings.MinColor = new Color((int)channel, (int)channel, (int)channel, 80);
            channel = 160;
            flamePillar.Settings.MaxColor = new Color((int)channel, (int)channel, (int)channel, 200);
            flamePillar.Settings.MinHorizontalVelocity = -30;
            flamePillar.Settings.MaxHorizontalVelocity = 30;
            flamePillar.Settings.MinVerticalVelocity = -40;
            flamePillar.Settings.MaxVerticalVelocity = 40;
            flamePillar.Settings.MinStartSize = 10;
            flamePillar.Settings.MaxStartSize = 50;
            flamePillar.Settings.MinEndSize = 60;
            flamePillar.Settings.MaxEndSize = 120;
            flamePillar.Settings.MaxRotateSpeed = 45;
            flamePillar.Settings.MaxParticles = 2000;
            flamePillar.Settings.TextureName = "fireblue.png";
            flamePillar.Reinitialize();

            owner.SceneManager.AddLayer(flamePillar);
            flamePillar.Visible = false;
            // With AutoAdding off, particles appear only through UpdateFire's AddParticle calls.
            // The layer stays hidden until the owner's animation passes frame 1.
            flamePillar.AutoAdding = false;

            purpleOrb = new CustomParticleSystem[3];

            lightning = new Lightning[lightningNum];

            lightingDevs = new Vector2[lightningIterations, lightningNum];

            lightningLayer = new TileLayer(owner.SceneManager, Vector3.Zero,
                owner.ObjectLayer.LayerCamera, 2, owner.Name + "lightningtiles");
            lightningLayer.BlendMode = Blend.One;
            owner.SceneManager.AddLayer(lightningLayer);

            // All bolts are built on lightningLayer, whose visibility Update toggles while a wave
            // runs.
            for (int i = 0; i < lightning.Length; i++)
            {
                lightning[i] = new Lightning(lightningLayer, owner);
            }
            SetupLightningDev();

            // All three orbs load the same effect file and take its first ParticleSystem element.
            // They start hidden and UpdateOrbs reveals them one at a time.
            for (int i = 0; i < 3; i++)
            {
                purpleOrb[i] = new CustomParticleSystem(owner.SceneManager, Vector3.Zero,
                    owner.ObjectLayer.LayerCamera, 2, owner.Name + "_purpleOrb[" + i + "]");
                string path = StringHelper.Home + "Effects\\purpleOrb.xml";
                XElement root = RennoviaGlobal.GetRootNode(path);
                XElement node = RennoviaGlobal.FirstElement(root.Descendants("ParticleSystem"));
                purpleOrb[i].Import(node);
                purpleOrb[i].Reinitialize();
                
                purpleOrb[i].PostProcessable = true;
                purpleOrb[i].Visible = false;
                purpleOrb[i].AutoAdding = false;
                purpleOrb[i].Depth = 2;
                owner.SceneManager.AddLayer(purpleOrb[i]);
            }
        }

        public void SetupLightningDev()
        {
            faceRight = owner.FaceRight;
            // Offsets are regenerated only while the wave index is 0, so an attack already under
            // way keeps its pattern.
            if (lightningIter == 0)
            {
                Random rand = new Random(TimeHelper.GetRandTicks);
                for (int i = 0; i < lightningIterations; i++)
                {
                    float lastVal = 0;
                    for (int j = 0; j < lightning.Length; j++)
                    {
                        // Each bolt's X offset is a multiple of 64 from -320 to 320, because
                        // Next's upper bound is exclusive. If it equals the previous bolt's offset
                        // it is drawn once more, which makes neighbours sharing a spot less likely
                        // but still possible.
                        float rangein = rand.Next(-5, 6) * 64;
                        float val = rangein;
                        if (rangein == lastVal)
                        {
                            rangein = rand.Next(-5, 6) * 64;
                            val = rangein;
                        }
                        lastVal = val;
                        lightingDevs[i, j].X = val;
                        LightningDevs[i, j].Y = 0;
                    }
                }
            }
        }

        protected void FindLightningDevY(ref Vector2 dev)
        {
            // A 4-wide probe strip at the owner's X plus the offset, spanning the camera's full
            // visible height from its top edge.
            List<Vector2> verts = MathFunctions.VertsFromRect(new Rectangle((int)(owner.Rect.MainRect.X + dev.X),
                (int)owner.ObjectLayer.LayerCamera.PosTargetY - owner.ObjectLayer.LayerCamera.PersHeight / 2,
                4,  owner.ObjectLayer.LayerCamera.PersHeight));
            // Starts at the camera's bottom edge and keeps the smallest Y among static rectangle
            // terrain crossed by the strip. This is the highest surface in that column, or the
            // screen bottom if nothing is crossed.
            float minY = owner.ObjectLayer.LayerCamera.BottomRightTarget.Y;
            foreach (TerrainObject col in owner.ObjectLayer.Terrain.CollisionObjects)
            {
                if (!col.IsStatic || !(col is RectangleTerrain))
                {
                    continue;
                }
                if (MathFunctions.IsColliding(verts, (col.Vertices)))
                {
                    if (col.PosY < minY)
                    {
                        minY = col.PosY;
                    }
                }
            }
            dev.Y = minY;
        }

        public void Launch(ProjType type, Vector2 flameDev)
        {
            faceRight = owner.FaceRight;
            projType = type;
            // For Lightning nothing else is set here: Update launches the next wave as soon as no
            // bolt is active.
            isActive = true;
            // The hit box restarts short on every launch, and the fire pillar grows it back to
            // full height.
            quad.Height = 4;
            if (projType == ProjType.Fire)
            {
                // The pillar starts at the owner's bottom-right corner plus the given offset and
                // moves 6 per step toward the facing side.
                pos = owner.Rect.MainRect.BottomRight + flameDev;
                dir = faceRight ? new Vector2(6, 0) : new Vector2(-6, 0);
                flamePillar.Visible = false;

                SoundEngine.PlaySound("largeflame");
            }
            if (projType == ProjType.Orb)
            {
                // Orbs start one body height above the owner's position and travel 1 sideways and
                // 2 up per update.
                pos = owner.Rect.Pos;
                pos.Y -= owner.Rect.Dimensions.Y;

                float factor = 1;

                dir = faceRight ? new Vector2(factor, -factor * 2) :
                    new Vector2(-factor, -factor * 2);
                orbCounter = 100;
                purpleOrb[0].Pos = pos;
            }
        }
        protected void LaunchCurrentLightning()
        {
            for (int i = 0; i < lightning.Length; i++)
            {
                lightning[i].Launch(lightingDevs[lightningIter, i]);
            }
        }

        public void Update()
        {
            if (!isActive)
            {
                return;
            }
            switch (projType)
            {
                case ProjType.Fire:
                    UpdateFire();
                    break;
                case ProjType.Orb:
                    UpdateOrbs();
                    break;
                case ProjType.Lightning:
                    // Each update runs every bolt, and the layer stays visible while any bolt is
                    // active. Once all are done, the wave index advances and the next row of
                    // offsets is launched. When the index reaches lightningIterations the attack
                    // ends, and the index and layer are reset.
                    bool active = false;
                    for (int i = 0; i < lightning.Length; i++)
                    {
                        lightning[i].Update();
                        if (lightning[i].IsActive)
                        {
                            lightningLayer.Visible = true;
                            active = true;
                        }
                    }
                    
                    if (!active)
                    {
                        lightningIter++;
                        if (lightningIter == lightningIterations)
                        {
                            isActive = false;
                            lightningIter = 0;
                            lightningLayer.Visible = false;
                            break;
                        }
                        LaunchCurrentLightning();
                    }
                    break;
            }
        }
        protected void UpdateFire()
        {
            // The pillar waits for the owner's animation to pass frame 1, then stays visible for
            // the rest of the attack.
            if (owner.Tile.CurrentAnimation.CurFrame > 1)
            {
                flamePillar.Visible = true;
            }

            if (!flamePillar.Visible)
            {
                return;
            }
            // The tip moves 24 per unit of delta (6 × 4), and 4 particles are emitted there each
            // update.
            pos += dir * owner.ObjectLayer.TimeDelta * 4;
            for (int i = 0; i < 4; i++)
            {
                flamePillar.AddParticle(new Vector3(pos, 0), Vector3.Zero);
            }
            int height = 24;
            // The hit box spans from the owner to the tip. Facing left, it starts 16 before the
            // tip; facing right, it starts 32 past the owner's centre. Its height grows by 2 per
            // unit of delta up to 24, and it is raised by its own height so it sits above the tip
            // line.
            float width = (float)Math.Abs(pos.X - owner.Pos.X);
            quad.Pos = new Vector3(pos, 0);
            quad.Width = width;
            quad.Height += owner.ObjectLayer.TimeDelta * 2;
            if (quad.Height > height)
            {
                quad.Height = height;
            }
            if (dir.X < 0)
            {
                quad.PosX -= 16;
            }
            else
            {
                quad.PosX = owner.CentrePos.X + 32;
            }
            quad.PosY -= quad.Height;
            quad.MapVerts();
            // The attack ends once the tip is more than 384 from the owner, about 16 units of
            // delta after it appears.
            if (width > 384)
            {
                quad.Height = 0;
                isActive = false;
                return;
            }
            // The hero is hit only once the pillar reaches full height, and then takes 5 on every
            // update the hit box overlaps.
            if (quad.Height != height)
            {
                return;
            }
            Character hero = owner.Terrain.IsCollidingWithHero(quad.Rect);
            if (hero != null)
            {
                hero.TakeDamage(null, flamePillarStrength, true);
            }
        }

        protected void UpdateOrbs()
        {
            for (int i = 0; i < purpleOrb.Length; i++)
            {
                if (!purpleOrb[i].Visible)
                {
                    continue;
                }
                // Orbs move by a fixed step per update, not scaled by delta.
                purpleOrb[i].Pos += dir;
            }
            pos = purpleOrb[0].Pos;

            orbCounter++;
            // A new orb is released only on the owner's animation frame 1, and at least 21 updates
            // after the previous one. Orb 0 appears at the launch position; orbs 1 and 2 appear
            // one body height above the owner's centre.
            if (owner.Tile.CurrentAnimation.CurFrame == 1)
            {
                if (orbCounter > 20)
                {
                    if (!purpleOrb[0].Visible)
                    {
                        purpleOrb[0].Visible = true;
                        orbCounter = 0;
                    }
                    else if (!purpleOrb[1].Visible)
                    {
                        purpleOrb[1].Visible = true;
                        purpleOrb[1].Pos = owner.CentrePos;
                        purpleOrb[1].PosY -= owner.Rect.Dimensions.Y;
                        orbCounter = 0;
                    }
                    else if (!purpleOrb[2].Visible)
                    {
                        purpleOrb[2].Visible = true;
                        purpleOrb[2].Pos = owner.CentrePos;
                        purpleOrb[2].PosY -= owner.Rect.Dimensions.Y;
                        orbCounter = 0;
                    }
                }
            }
            // The attack ends once the last orb is more than 512 above or below the owner; at 2 up
            // per update that is about 256 updates after it appears. Before that orb appears, the
            // distance counts as 0.
            float height = (float)Math.Abs(purpleOrb[2].PosY - owner.PosY);
            if (!purpleOrb[2].Visible)
            {
                height = 0;
            }

            Vector2 dimen = new Vector2(16);
            // The quad is centred on orb 0 here, then moved onto each orb for the hit test below.
            quad.Pos = new Vector3(pos - dimen / 2, 0);
            quad.Dimensions = dimen;
            quad.MapVerts();
            if (height > 512)
            {
                quad.Height = 0;
                isActive = false;
                for (int i = 0; i < purpleOrb.Length; i++)
                {
                    purpleOrb[i].Visible = false;
                }
                return;
            }

            Vector2 dev = new Vector2(0, -1);
            dev *= 40000;
            // Tests the orbs from last to first against moving terrain, ignoring anything attached
            // to a non-hero character. The first overlap ends the check for this update: the hero
            // takes 4 if the terrain belongs to them, and otherwise nothing is hit, so at most one
            // hit is dealt per update. Non-static objects are cast to RectangleTerrain.
            for (int i = 2; i > -1; i--)
            {
                quad.Pos = new Vector3(purpleOrb[i].Pos, 0);
              
                foreach (TerrainObject t in owner.ObjectLayer.Terrain.CollisionObjects)
                {
                    if (t.IsStatic)
                    {
                        continue;
                    }
                    if (t.AttachedToCharacter)
                    {
                        if (!(t.OwnerCharacter is BasicHero))
                        {
                            continue;
                        }
                    }

                    if (RectangleF.IsCollision(quad.Rect, ((RectangleTerrain)t).MainRect))
                    {
                        if (t.AttachedToCharacter)
                        {
                            t.OwnerCharacter.TakeDamage(null, orbStrength, false);
                            return;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
        }
    }
}
