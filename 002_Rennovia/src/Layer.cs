/*
 * Base for drawable scene layers. It holds the camera, shader, depth, parallax and timing shared
 * by every layer type, and reads and writes these settings as XML. Subclasses call Initialize to
 * create the shader and call Update each frame to refresh timeDelta. They use PrepareRendering to
 * place the camera at the layer's parallax-adjusted position before drawing. LayerSort orders
 * layers by ascending depth.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public abstract class Layer : Entity2D
    {
        protected SceneManager sceneManager;
        protected Camera camera;
        protected Shader shader;
        protected Map ownerMap;
        protected Texture2D currentTex;

        protected Vector3 parallax;
        protected Vector2 deviation;
        protected Blend blendMode;

        protected float timeDelta;
        protected float timeMultiplier;
        protected int depth;
        protected int maxVerts;

        protected bool postProcessable;
        protected bool instanceable;
        protected bool isChanged;

        public SceneManager SceneManager { get { return sceneManager; } }
        public Camera LayerCamera { get { return camera; } }
        public Shader Shader { get { return shader; } }
        public Map Map { get { return ownerMap; } set { ownerMap = value; } }
        public int Depth { get { return depth; } set { depth = value; } }
        public Vector3 Parallax { get { return parallax; } set { parallax = value; } }
        public Vector2 Deviation { get { return deviation; } set { deviation = value; } }
        public bool PostProcessable { get { return postProcessable; } set { postProcessable = value; } }
        public bool Instanceable { get { return instanceable; } }
        public bool IsChanged { get { return isChanged; } set { isChanged = value; } }
        public float TimeMultiplier { get { return timeMultiplier; } set { timeMultiplier = value; } }
        public float TimeDelta { get { return timeDelta; } }
        public Blend BlendMode { get { return blendMode; } set { blendMode = value; } }

        /// <summary>
        /// Where the layer's origin ends up in the world once parallax scrolling and deviation are applied
        /// </summary>
        public Vector3 FinalPos { get { return MathFunctions.LayerTransformPos(camera, deviation, parallax); } }

        public Layer(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName)
        {
            sceneManager = graphicsManager;
            parallax = parallaxScroll;
            camera = layerCam;
            depth = layerDepth;
            name = layerName;

            // Defaults that Import replaces only for the elements present in the node.
            blendMode = Blend.InverseSourceAlpha;
            timeMultiplier = 1.0f;
            postProcessable = true;
            instanceable = true;
        }

        protected virtual void Initialize()
        {
            // The constructor does not run this, so shader stays null until a subclass calls it.
            shader = new Shader("standard.fx", sceneManager, camera);
        }

        public virtual void Update()
        {
            // timeMultiplier scales this layer's time: with a frame time of 16 and a multiplier of
            // 1, timeDelta is 16 * 0.07 = 1.12; a multiplier of 0.5 gives 0.56.
            timeDelta = TimeHelper.GetFrametime * 0.07f * timeMultiplier;
        }

        public virtual void Draw()
        {
        }

        protected virtual void PrepareRendering()
        {
            // The world translation and parallax are set before camera.Update, and shader.Update
            // runs after it, so the shader is updated after the camera it has just been given.
            camera.World = Matrix.CreateTranslation(FinalPos);

            SetShaderValues();
            camera.Parallax = parallax;
            camera.Update();

            shader.Update();
        }

        protected virtual void SetShaderValues()
        {
            shader.ShaderCamera = camera;
        }

        public virtual void Dispose()
        {
        }

        public override void Import(XElement node)
        {
            // Every element is optional, and a missing one keeps the current value. BlendMode must
            // match an enum name exactly, because Enum.Parse is called without ignoring case.
            base.Import(node);

            XElement item = RennoviaGlobal.FirstElement(node.Elements("Depth"));
            if (item != null)
                depth = Convert.ToInt32(item.Value);

            item = RennoviaGlobal.FirstElement(node.Elements("Parallax"));
            if (item != null)
                parallax = MathFunctions.Vector3FromString(item.Value);

            item = RennoviaGlobal.FirstElement(node.Elements("Deviation"));
            if (item != null)
                deviation = MathFunctions.Vector2FromString(item.Value);

            item = RennoviaGlobal.FirstElement(node.Elements("Visible"));
            if (item != null)
                visible = Convert.ToBoolean(item.Value);

            item = RennoviaGlobal.FirstElement(node.Elements("PostProcessable"));
            if (item != null)
                postProcessable = Convert.ToBoolean(item.Value);

            item = RennoviaGlobal.FirstElement(node.Elements("BlendMode"));
            if (item != null)
                blendMode = (Blend)Enum.Parse(typeof(Blend), item.Value);

            item = RennoviaGlobal.FirstElement(node.Elements("TimeMultiplier"));
            // The invariant culture, used here and in Export, lets "0.5" round-trip whatever the
            // system locale.
            if (item != null)
                timeMultiplier = float.Parse(item.Value, CultureInfo.InvariantCulture.NumberFormat);
        }

        public override void Export(XmlWriter writer)
        {
            base.Export(writer);
            // Writes the element names that Import reads; Import accepts any subset of them.
            writer.WriteElementString("Depth", depth.ToString());
            writer.WriteElementString("Parallax", parallax.ToString());
            writer.WriteElementString("Deviation", deviation.ToString());
            writer.WriteElementString("Visible", visible.ToString());
            writer.WriteElementString("PostProcessable", postProcessable.ToString());
            writer.WriteElementString("BlendMode", blendMode.ToString());
            writer.WriteElementString("TimeMultiplier", timeMultiplier.ToString(CultureInfo.InvariantCulture));
        }

        public static int LayerSort(Layer a, Layer b)
        {
            // Ascending depth, for List.Sort: a depth 1 layer comes before a depth 3 layer. Equal
            // depths compare as 0, and their relative order is not guaranteed.
            return a.depth.CompareTo(b.depth);
        }
    }
}
