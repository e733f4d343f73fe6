/*
 * Holds a cloned Effect together with the camera whose WorldViewProjection it feeds, and draws
 * vertex arrays or buffers through every pass of the current technique. Load turns a path into a
 * content asset, and SetEffect caches the matrix parameter that Update writes before each draw.
 * Path and technique name go out through Export and come back through Import.
 */
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    /// <summary>   Wraps an Effect and the camera whose matrices it draws with   </summary>
    public class Shader : Xmlable
    {
        private Effect effect;
        /// <summary>
        /// Cached by SetEffect. It is null when the effect has no WorldViewProjection parameter,
        /// and then Update sends nothing.
        /// </summary>
        private EffectParameter wvpParam;
        private SceneManager sceneManager;
        private string path;

        public string Name
        {
            get { return StringHelper.NameFromPath(path); }
        }

        public string Path
        {
            get { return path; }
        }

        public Effect ShaderEffect
        {
            get { return effect; }
        }

        public Camera ShaderCamera { get; set; }

        public EffectTechnique CurrentTechnique
        {
            get { return effect.CurrentTechnique; }
            set { effect.CurrentTechnique = value; }
        }

        public EffectTechniqueCollection Techniques
        {
            get { return effect.Techniques; }
        }

        public EffectParameterCollection Parameters
        {
            get { return effect.Parameters; }
        }

        public Shader(string path, SceneManager renderer)
            : this(path, renderer, null)
        {
        }

        public Shader(string path, SceneManager renderer, Camera camera)
        {
            sceneManager = renderer;
            ShaderCamera = camera;
            Load(path);
        }

        public Shader(Shader source, SceneManager renderer, Camera camera)
        {
            sceneManager = renderer;
            ShaderCamera = camera;
            path = source.path;
            SetEffect(source.effect.Clone());
            // The technique is looked up by the source's name in the new clone, because technique
            // objects belong to one effect.
            CurrentTechnique = Techniques[source.CurrentTechnique.Name];
        }

        /// <summary>
        /// Sets no effect, so Import or a subclass's Load must run before any draw or any access to
        /// a technique.
        /// </summary>
        public Shader(Camera camera, SceneManager renderer)
        {
            sceneManager = renderer;
            ShaderCamera = camera;
        }

        /// <summary>   Loads the effect; every spelling of a name ("standard.fx", "Shaders\\PostProcess\\standard") is the one asset Shaders\\name   </summary>
        protected void Load(string shaderPath)
        {
            path = shaderPath;
            // Only the file-name part is checked for a dot. A missing extension becomes ".fx", and
            // Path keeps it, which Export then writes.
            if (StringHelper.NameFromPath(path).IndexOf('.') < 0)
                path += ".fx";

            // Any folder in the path is dropped along with the extension, and the lowercased name
            // is loaded from Shaders. The asset is cloned so that parameters set here don't change
            // other users of the content manager's cached effect.
            string name = StringHelper.RemoveExtensionFromName(Name).ToLower();
            SetEffect(sceneManager.Content.Load<Effect>("Shaders\\" + name).Clone());
        }

        protected void SetEffect(Effect sourceEffect)
        {
            effect = sourceEffect;
            wvpParam = effect.Parameters["WorldViewProjection"];
        }

        public void SetCurrentTechnique(string technique)
        {
            CurrentTechnique = Techniques[technique];
        }

        /// <summary>   Sends the camera's matrices to the effect   </summary>
        public void Update()
        {
            if (ShaderCamera != null && wvpParam != null)
                wvpParam.SetValue(ShaderCamera.WorldViewProjection);
        }

        public void DrawBuffer<T>(PrimitiveBuffer<T> buffer) where T : struct
        {
            GraphicsDevice device = sceneManager.Graphics;
            // Texture slot 0 is saved and put back after each pass.Apply, so a pass that binds its
            // own texture does not replace the caller's.
            Texture texture = device.Textures[0];
            Update();

            foreach (EffectPass pass in CurrentTechnique.Passes)
            {
                pass.Apply();
                device.Textures[0] = texture;
                buffer.UnloadBuffer(2);
            }
        }

        public void DrawUserPrimitives<T>(T[] vertexData, PrimitiveType primitiveType, int primitiveCount) where T : struct, IVertexType
        {
            GraphicsDevice device = sceneManager.Graphics;
            Texture texture = device.Textures[0];
            Update();

            foreach (EffectPass pass in CurrentTechnique.Passes)
            {
                pass.Apply();
                device.Textures[0] = texture;
                device.DrawUserPrimitives<T>(primitiveType, vertexData, 0, primitiveCount);
            }
        }

        public void Import(XElement node)
        {
            // Descendants finds Path and Technique at any depth, and the first of each wins. Path
            // is loaded first because the technique is looked up in the newly loaded effect.
            XElement find = RennoviaGlobal.FirstElement(node.Descendants("Path"));
            if (find != null)
                Load(find.Value);

            find = RennoviaGlobal.FirstElement(node.Descendants("Technique"));
            if (find != null)
                SetCurrentTechnique(find.Value);
        }

        public void Export(XmlWriter writer)
        {
            writer.WriteStartElement("Shader");

            writer.WriteElementString("Path", path);
            writer.WriteElementString("Technique", CurrentTechnique.Name);

            writer.WriteEndElement();
        }
    }
}
