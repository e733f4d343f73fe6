/*
 * Keeps a fixed pool of particles, emits them at a possibly fractional rate, ages them in Update
 * and builds two textured triangles for each live particle in Draw. A subclass fills
 * ParticleSettings through InitializeSettings. Reinitialize then sizes the particle and vertex
 * arrays from MaxParticles, and must run again whenever the settings change, as Import does.
 * Particles keep only their birth state, and Draw works out position, size, spin and alpha from
 * age, so Update changes nothing but ages. One world matrix turns the whole system by Rotation
 * about Origin and moves it to the layer's position.
 */
using System;
using System.Xml;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    /// <summary>
    /// A layer of textured particles, after the XNA Particles sample. Particle positions are relative
    /// to the layer's Pos; the whole system can be turned by Rotation (degrees) about Origin.
    /// </summary>
    public abstract class ParticleSystem : Layer
    {
        /// <summary>
        /// Birth state of one particle. Age grows from zero, and everything drawn is computed from
        /// it rather than stepped each frame.
        /// </summary>
        protected struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Color Colour;
            public float Age;
            public float AgeScale;
            public float StartSize;
            public float EndSize;
            public float RotateSpeed;
        }

        /// <summary>
        /// Static, so every particle system draws from this one sequence.
        /// </summary>
        protected static Random random = new Random();

        protected ParticleSettings settings;
        protected Particle[] particles;
        protected VertexPositionColorTexture[] verts;
        protected int count;
        /// <summary>
        /// Fractional particles still owed by the emitter, carried between frames so that rates
        /// below one per frame still emit.
        /// </summary>
        protected float emitCounter;
        protected Texture2D texture;
        protected string textureName;

        protected Vector3 origin;
        protected float rotation;

        public ParticleSettings Settings { get { return settings; } }
        public bool AutoAdding { get; set; }
        public Vector3 Origin { get { return origin; } set { origin = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }

        public ParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
        {
            AutoAdding = true;
            Initialize();
        }

        protected abstract void InitializeSettings(ParticleSettings settings);

        protected override void Initialize()
        {
            // The base layer's Initialize runs only while shader is still null, so a later call
            // only rebuilds the settings.
            if (shader == null)
                base.Initialize();

            settings = new ParticleSettings();
            InitializeSettings(settings);
            Reinitialize();
        }

        /// <summary>
        /// Clears the particles and makes room, texture and all, for the current Settings
        /// </summary>
        public void Reinitialize()
        {
            count = 0;
            emitCounter = 0;
            // Every live particle is lost here. Each particle gets six vertices, for two
            // triangles, and the null texture makes the next Draw load Settings.TextureName again.
            particles = new Particle[settings.MaxParticles];
            verts = new VertexPositionColorTexture[settings.MaxParticles * 6];
            texture = null;
        }

        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // When the pool is full the new particle is dropped; no old one is replaced.
            if (count >= particles.Length)
                return;

            velocity *= settings.EmitterVelocitySensitivity;

            // The random horizontal speed is scaled by the cosine of a random angle, so it lands
            // between -horizontal and +horizontal, on X only.
            float horizontal = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double angle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontal * (float)Math.Cos(angle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            Particle p;
            p.Position = position;
            p.Velocity = velocity;
            p.Colour = Color.Lerp(settings.MinColor, settings.MaxColor, (float)random.NextDouble());
            p.Age = 0;
            // AgeScale runs from 1 to 1 + DurationRandomness and speeds ageing; with a randomness
            // of 1 a particle lasts between half of Duration and all of it.
            p.AgeScale = 1 + (float)random.NextDouble() * settings.DurationRandomness;
            p.StartSize = MathHelper.Lerp(settings.MinStartSize, settings.MaxStartSize, (float)random.NextDouble());
            p.EndSize = MathHelper.Lerp(settings.MinEndSize, settings.MaxEndSize, (float)random.NextDouble());
            p.RotateSpeed = MathHelper.Lerp(settings.MinRotateSpeed, settings.MaxRotateSpeed, (float)random.NextDouble());
            particles[count++] = p;
        }

        /// <summary>
        /// Emits ParticlesPerFrame particles at SpawnBasePoint, scattered by AddDisplacement, heading along AutoDir
        /// </summary>
        protected virtual void AddParticleAutomated()
        {
            // The rate is scaled by timeMultiplier. With ParticlesPerFrame 2.5 and a multiplier of
            // 1, the counter reads 2.5, so two particles emit and 0.5 is kept; the next frame it
            // reads 3.0 and three emit.
            emitCounter += settings.ParticlesPerFrame * timeMultiplier;
            for (; emitCounter >= 1; emitCounter--)
            {
                // Each spawn is offset in X and Y by random amounts in [-1, 1) scaled by
                // AddDisplacement, with no offset in Z.
                Vector3 displace = settings.AddDisplacement * new Vector3((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1, 0);
                AddParticle(settings.SpawnBasePoint + displace, settings.AutoDir);
            }
        }

        public override void Update()
        {
            base.Update();

            if (AutoAdding)
                AddParticleAutomated();

            // Ages advance by timeDelta / 70, times each particle's AgeScale, and are compared
            // with Duration in seconds.
            float seconds = timeDelta / 70f;
            float duration = (float)settings.Duration.TotalSeconds;
            // Walking backwards lets a dead particle be overwritten by the last live one, which
            // has already been aged, so no particle is aged twice or skipped; order is not kept.
            for (int i = count - 1; i > -1; i--)
            {
                particles[i].Age += seconds * particles[i].AgeScale;
                if (particles[i].Age >= duration)
                    particles[i] = particles[--count];
            }
        }

        public override void Draw()
        {
            if (!visible || count == 0)
                return;

            // The texture is loaded on the first Draw that has particles, and again whenever
            // Settings.TextureName changes.
            if (texture == null || textureName != settings.TextureName)
            {
                textureName = settings.TextureName;
                texture = sceneManager.Media.CreateTexture2DFromFile(textureName);
            }

            float duration = (float)settings.Duration.TotalSeconds;
            for (int i = 0; i < count; i++)
            {
                Particle p = particles[i];
                // n is the fraction of life used, clamped so that an outlived particle not yet
                // removed stays in its end state.
                float n = MathHelper.Clamp(p.Age / duration, 0, 1);

                float startVelocity = p.Velocity.Length();
                float endVelocity = startVelocity * settings.EndVelocity;
                // Distance covered while speed changes linearly to startVelocity * EndVelocity.
                // For speed 10, EndVelocity 0, Duration 2 and n 1 this is (10 - 5) * 2 = 10.
                float travelled = (startVelocity * n + (endVelocity - startVelocity) * n * n / 2) * duration;
                // Gravity moves the particle by Gravity * Age * n. A particle with zero speed has
                // no direction, so only gravity moves it.
                Vector3 centre = p.Position + settings.Gravity * p.Age * n;
                if (startVelocity > 0)
                    centre += p.Velocity / startVelocity * travelled;

                Color colour = p.Colour;
                // Alpha follows n(1-n)^2 * 6.7: zero at birth and at the end of life, and about
                // 0.99 at a third of life.
                colour.A = (byte)(colour.A * MathHelper.Clamp(n * (1 - n) * (1 - n) * 6.7f, 0, 1));

                float half = MathHelper.Lerp(p.StartSize, p.EndSize, n) / 2;
                float rot = p.RotateSpeed * p.Age;
                // right is half the current size along the spin angle RotateSpeed * Age, in
                // radians, and down is right turned a quarter turn.
                Vector3 right = new Vector3((float)Math.Cos(rot), (float)Math.Sin(rot), 0) * half;
                Vector3 down = new Vector3(-right.Y, right.X, 0);

                // The two triangles are vertices (0,1,2) and (0,2,5), and each corner is mapped to
                // one texture corner.
                int v = i * 6;
                verts[v] = new VertexPositionColorTexture(centre - right - down, colour, new Vector2(0, 0));
                verts[v + 1] = new VertexPositionColorTexture(centre + right - down, colour, new Vector2(1, 0));
                verts[v + 2] = new VertexPositionColorTexture(centre + right + down, colour, new Vector2(1, 1));
                verts[v + 3] = verts[v];
                verts[v + 4] = verts[v + 2];
                verts[v + 5] = new VertexPositionColorTexture(centre - right + down, colour, new Vector2(0, 1));
            }

            PrepareRendering();
            // Particles are shifted by -Origin, turned by Rotation converted from degrees, then
            // moved to pos plus FinalPos.
            camera.World = Matrix.CreateTranslation(-origin) * Matrix.CreateRotationZ(MathHelper.ToRadians(rotation))
                * Matrix.CreateTranslation(new Vector3(pos, 0) + FinalPos);

            sceneManager.ChangeBlendMode(settings.BlendState);
            // Culling is off, so a quad draws whichever way its winding faces.
            sceneManager.Graphics.RasterizerState = RasterizerState.CullNone;
            sceneManager.Graphics.SetVertexBuffer(null);
            sceneManager.Graphics.Textures[0] = texture;
            // count * 2 triangles, so only the live front part of verts is drawn.
            shader.DrawUserPrimitives<VertexPositionColorTexture>(verts, PrimitiveType.TriangleList, count * 2);
        }

        public override void Import(XElement node)
        {
            base.Import(node);
            XElement item = RennoviaGlobal.FirstElement(node.Elements("Pos"));
            if (item != null)
                Pos = MathFunctions.Vector2FromString(item.Value);
            settings.Import(node);
            // Imported settings may change MaxParticles or TextureName, so the pool is rebuilt and
            // any live particles are cleared.
            Reinitialize();
        }

        public override void Export(XmlWriter writer)
        {
            writer.WriteStartElement("ParticleSystem");
            base.Export(writer);
            settings.Export(writer);
            writer.WriteEndElement();
        }
    }
}
