/*
 * Keeps fixed pools of projectiles fired by a character. Bullets builds its list of Bullet objects
 * up front, launches them in round-robin order and forwards Update to each one. A Bullet moves its
 * particle group in a straight line and deactivates when it leaves the camera area or hits a
 * character, staying allocated for reuse. Whether the owner is a hero decides which characters a
 * bullet can hit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    public class Bullets
    {
        protected List<Bullet> bullets;
        protected BipedalCharacter owner;
        protected String effectPath;
        protected Single speed;
        /// <summary>
        /// Slot launched most recently; Launch starts its search just after it.
        /// </summary>
        protected Int32 lastActiveBullet;
        protected String xmlEffectFile;
        protected Int32 size
        {
            get {
                return bullets.Count;
            }
        }
        public Boolean AnyActive
        {
            get 
            {
                for (Int32 i = 0; i < size; i++)
                    if (bullets[i].IsActive) return true;

                return false;
            }
        }
        public Boolean AnyFree
        {
            get {

                for (Int32 i = 0; i < size; i++)
                    if (!bullets[i].IsActive) return true;

                return false;
            }
        }



        /// <summary>
        /// Passes no effect file, so every bullet uses Bullet's default enemy bullet effect and its
        /// own default speed.
        /// </summary>
        public Bullets( BipedalCharacter biCharacter, Int32 numBullets )
        {
            Initialise(biCharacter, numBullets, "", 2);
        }
        public Bullets(BipedalCharacter biCharacter, Int32 numBullets, String xmlFile, Single Speed)
        {
            Initialise(biCharacter, numBullets, xmlFile, Speed);
        }
        private void Initialise(BipedalCharacter biCharacter, Int32 numBullets, String xmlFile, Single Speed)
        {
            owner = biCharacter;
            bullets = new List<Bullet>();
            lastActiveBullet = 0;

            xmlEffectFile = xmlFile;
            speed = Speed;
            Reset(numBullets);
        }


        /// <summary>
        /// Disposes the current bullets, which removes their particles from the scene, before
        /// building numBullets new ones. An empty effect path selects Bullet's default effect and
        /// keeps Bullet's default speed, while a given path also applies this pool's speed.
        /// </summary>
        public void Reset(Int32 numBullets)
        {
            for (Int32 i = 0; i < bullets.Count; i++)
                bullets[i].Dispose();

            bullets.Clear();

            for (Int32 i = 0; i < numBullets; i++)
            {
                Bullet bullet;
                if (xmlEffectFile.Equals(""))
                {
                    bullet = new Bullet(owner);
                }
                else
                {
                    bullet = new Bullet(owner, xmlEffectFile);
                    bullet.Speed = speed;
                }
                bullets.Add(bullet);
            }
        }
        public void Dispose()
        {
            for (Int32 i = 0; i < bullets.Count; i++)
                bullets[i].Dispose();

            bullets.Clear();
        }
        public void Update()
        {
            for (Int32 i = 0; i < size; i++)
                bullets[i].Update();
        }
        public void DeactivateAll()
        {
            for (Int32 i = 0; i < bullets.Count; i++)
                bullets[i].Deactivate();
        }

        /// <summary>
        /// First tries the slot after the last launch, wrapping to 0 at the end; if that slot is
        /// busy, it searches downward from the last launch to slot 0. With 3 bullets and
        /// lastActiveBullet 2, slot 0 is tried, then 2, 1 and 0. Returns false when none is free.
        /// The pool needs at least one bullet, because a slot is indexed even when the list is
        /// empty.
        /// </summary>
        public Boolean Launch(Vector2 pos, Vector2 dir)
        {
            Int32 newLastLaunch = (lastActiveBullet + 1 >= size) ? 0 : (lastActiveBullet + 1);
            if (!bullets[newLastLaunch].IsActive)
            {
                bullets[newLastLaunch].Launch(pos, dir);
                lastActiveBullet = newLastLaunch;

                SoundEngine.PlaySound("smallflame");

                return true;
            }

            for (Int32 i = lastActiveBullet; i > -1; i--)
            {
                if (!bullets[i].IsActive)
                {
                    bullets[i].Launch(pos, dir);
                    lastActiveBullet = i;
                    return true;
                }
            }

            return false;
        }
    }
    public class Bullet
    {
        protected Vector2 pos, dir;
        protected ParticleGroup particle;

        protected BipedalCharacter character;
        protected ObjectLayer objectLayer { get { return character.ObjectLayer; } }
        protected Boolean belongsToHero { get { return character.IsHero; } }
        protected Boolean isActive, isDeactivating;
        protected Single strength;
        protected Single speed;
        protected Single launchTime;
        protected Single invisibleTime;

        protected Int32 bulletLife=160;

        protected String xmlEffectFile;
        public Vector2 Pos { get { return pos; } }
        public Vector2 Dir { get { return new Vector2(dir.X, dir.Y); } }
        public Boolean IsActive { get { return isActive; } }
        public ParticleGroup Particles { get { return particle; } }
        public Single Speed { get { return speed; } set { speed = value; } }


        public Bullet(BipedalCharacter biCharacter)
        {
            Initialise(biCharacter, "Effects\\\\enemybullet.xml");
        }
        public Bullet(BipedalCharacter biCharacter, String xmlFile)
        {
            Initialise(biCharacter, xmlFile);
        }


        /// <summary>
        /// Defaults are speed 2 and strength 4 damage per hit; the bullet starts inactive.
        /// </summary>
        protected void Initialise(BipedalCharacter biCharacter, String xmlFile)
        {
            xmlEffectFile = xmlFile;

            launchTime = 0;

            speed = 2;


            isActive = false;
            character = biCharacter;
            strength = 4;
            InitParticles();
        }
        /// <summary>
        /// Loads the particle effect from the XML file under StringHelper.Home and adds it to the
        /// scene once, hidden and parked at Single.MaxValue. Launching only shows and moves it, so
        /// bullets are reused without rebuilding their particles.
        /// </summary>
        protected virtual void InitParticles()
        {
            particle = new ParticleGroup(objectLayer);

            String path = StringHelper.Home + xmlEffectFile;
            System.Xml.Linq.XElement node = RennoviaGlobal.GetRootNode(path);
            particle.Import(node);

            particle.AllVisible = false; //this is especially critical for child particles, because the parent particle will decide for them
            particle.AllAutoAdding = true;
            particle.AllPos = new Vector2(Single.MaxValue, Single.MaxValue); //hides them off the screen
            particle.LowestDepth = 2;

            particle.AddToScene();
        }
        /// <summary>
        /// Ignored while the bullet is already flying. Particle gravity points along the flight
        /// direction (direction * 48, z 0), and launchTime restarts at 0.
        /// </summary>
        public void Launch(Vector2 startPos, Vector2 direction)
        {
            if (isActive)
                return;

            isActive = true;
            particle.AllVisible = true;
            particle.AllAutoAdding = true;
            particle.SetGravity(new Vector3(direction*48,0));

            pos = startPos;
            dir = direction;

            launchTime = 0;
        }
        /// <summary>
        /// Stops new particles from spawning. A bullet whose owner is not a hero and is already
        /// dead is also disposed.
        /// </summary>
        public void Deactivate()
        {
            SoundEngine.PlaySound("firecollision");
            isActive =false;
            particle.AllAutoAdding = false;
            if (!belongsToHero && character.IsDead)
                Dispose();
        }
        /// <summary>
        /// An inactive bullet keeps its particles from spawning more. An active one advances by dir
        /// * speed * TimeDelta and then checks collision. launchTime grows by speed * |dir.X| per
        /// call, without the time step.
        /// </summary>
        public virtual void Update()
        {
            if (!isActive)
            {
                if (particle.AllVisible)
                    particle.AllAutoAdding = false;
                return;
            }

            Vector2 mov = dir * speed * objectLayer.TimeDelta;
            launchTime += speed * (Math.Abs(dir.X));
            pos += mov;
            particle.AllPos = pos;
            CheckCollision();
        }
        public void Dispose()
        {
            particle.RemoveFromScene();
        }

        public void CheckCollision()
        {
            List<Vector2> vertices = MathFunctions.VertsFromRect(
                new Rectangle((Int32)pos.X, (Int32)pos.Y, 4, 4));


            // Leaving a box 384 units wide and 240 units tall on each side of the camera
            // deactivates the bullet; with camera x 1000, a bullet at x 1390 is 390 away and
            // stops.
            if(Math.Abs(character.ObjectLayer.LayerCamera.PosX - pos.X)>384 ||
                Math.Abs(character.ObjectLayer.LayerCamera.PosY - pos.Y)>240)
            {
                Deactivate();
                return;
            }
            foreach (TerrainObject obj in character.ObjectLayer.Terrain.CollisionObjects)
            {
                if (!obj.IsSolid || !obj.IsActive)
                    continue;

                // Hero bullets skip objects attached to heroes, and other bullets skip objects
                // attached to non-heroes, so neither side hits its own.
                if (belongsToHero && obj.AttachedToCharacter && (obj.OwnerCharacter is BasicHero))
                    continue;

                if (!belongsToHero && obj.AttachedToCharacter && !(obj.OwnerCharacter is BasicHero))
                    continue;

                // Only the first overlapping object counts. Terrain not tied to a character ends
                // the check with the bullet still active. A character hit deactivates the bullet
                // when a Hero blocks it or when TakeDamage reports damage; otherwise the bullet
                // stays active and is tested again next update.
                if (MathFunctions.IsColliding2(vertices, obj.Vertices))
                {
                    if (obj.AttachedToCharacter && obj.OwnerCharacter!=null)
                    {
                        if((obj.OwnerCharacter is Hero) && ((Hero)obj.OwnerCharacter).TryBlock(Pos, strength))
                        {
                            Deactivate();
                            return;
                        }

                        if (obj.OwnerCharacter.TakeDamage(null, strength, true))
                        {
                            Deactivate();
                        }
                        return;
                    }
                    else
                        return;
                }
            }
        }
    }
}
