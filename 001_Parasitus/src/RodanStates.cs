/*
 * Holds the numeric state ids of the Rodan AI and its collapsing-lightning attack.
 * CollapsingLightning owns two Lightning bolts, each a particle system with an 800×16 collision
 * rectangle, which Start places at y -12 and y 240. Update then waits, drives the bolts toward
 * each other while damaging any hero they touch, and finally stops them and pauses the AI's
 * electric cue.
 */
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class RodanStates : IAIStates
    {
        public const int Wait = 0;
        public const int DrawSword = 1;
        public const int ElementalStrike = 2;
        public const int Uppercut = 3;
        public const int Run = 4;
        public const int SmokeTeleport = 5;
        public const int Slash = 6;
        public const int SummonUniverse = 7;
        public const int SonicBoom = 8;
    }

    public class CollapsingLightning
    {
        public class Lightning
        {
            private CustomParticleSystem particle;
            private RectangleF coll;
            private BipedalCharacter owner;
            public CustomParticleSystem Particle { get { return particle; } }

            public Vector2 Pos
            {
                get { return particle.Pos; }
                set { particle.Pos = value; }
            }

            public float PosX
            {
                get { return particle.PosX; }
                set { particle.PosX = value; }
            }

            public float PosY
            {
                get { return particle.PosY; }
                set { particle.PosY = value; }
            }

            public RectangleF Rect { get { return coll; } }

            public Lightning(BipedalCharacter ownerCharacter)
            {
                owner = ownerCharacter;
                // Each bolt gets its own particle layer from the effect XML, and AutoAdding stays
                // off so nothing is emitted until Start.
                particle = new CustomParticleSystem(owner.SceneManager, Vector3.Zero, owner.ObjectLayer.LayerCamera, 2, "CollapsingLightning");
                particle.Import(RennoviaGlobal.GetRootNode(StringHelper.Home + "Effects\\collapsinglightning.xml"));
                owner.SceneManager.AddLayer(particle);
                particle.Pos = Vector2.Zero;
                particle.AutoAdding = false;

                coll = new RectangleF(0, 0, 800, 16);
            }

            public void Update()
            {
                // The rectangle ends at the particle's X and is centred on its Y: with PosX 800
                // and PosY 240 it spans x 0–800 and y 232–248.
                coll.X = particle.PosX - coll.Width; coll.Y = particle.PosY - 8;
            }
        }

        private Lightning[] lightning;
        public bool IsActive { get; private set; }
        private Rodan owner;
        public Lightning[] Lightnings { get { return lightning; } }
        private float distCounter;

        public CollapsingLightning(Rodan ownerCharacter)
        {
            IsActive = false;
            owner = ownerCharacter;
            lightning = new Lightning[2];
            lightning[0] = new Lightning(owner);
            lightning[1] = new Lightning(owner);
        }

        public void Start()
        {
            IsActive = true;
            lightning[0].PosX = lightning[1].PosX = 800;
            lightning[0].PosY = -12;
            lightning[1].PosY = 240;
            distCounter = 0;
            lightning[0].Particle.AutoAdding = lightning[1].Particle.AutoAdding = true;
            IsActive = true;
        }

        public void Update()
        {
            if (!IsActive)
                return;

            // distCounter grows by 0.75 × TimeDelta per update, and below 96 the bolts stay put.
            // After that each bolt moves by the same step until distCounter passes 176, about 80
            // units later. That leaves bolt 0 near y 68 and bolt 1 near y 160.
            float speed = owner.ObjectLayer.TimeDelta * 0.75f;
            distCounter += speed;

            if (distCounter < 96)
                return;

            lightning[0].PosY += speed;
            lightning[1].PosY -= speed;

            lightning[0].Update();
            lightning[1].Update();
            CheckCollision();
            
            if (distCounter > 96 + 80)
            {
                IsActive = false;
                ((RodanAI)owner.AI).ElectricCue.Pause();
                lightning[0].Particle.AutoAdding = lightning[1].Particle.AutoAdding = false;
            }
        }

        protected void CheckCollision()
        {            
            // A hit from bolt 0 returns early, so at most one hero takes the 6 damage per update
            // even when both bolts touch.
            Character hero = owner.Terrain.IsCollidingWithHero(lightning[0].Rect);
            if (hero != null)
            {
                hero.TakeDamage(null, 6.0f, false);
                return;
            }
            
            hero = owner.Terrain.IsCollidingWithHero(lightning[1].Rect);
            if (hero != null)
                hero.TakeDamage(null, 6.0f, false);
        }
    }
}
