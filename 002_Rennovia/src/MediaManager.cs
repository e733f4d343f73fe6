/*
 * Caches textures, shaders and vertex buffers for the scene and controls when they are released.
 * Textures loaded by path are found again by a case-insensitive match on the path stored in their
 * Name, so loading the same path twice returns the same object. Each such texture also gets a
 * TextureData entry that holds a CPU copy of its pixels for GetTextureData. Buffers made here are
 * tracked so that after a device loss UnloadContent(false) can dispose them and LoadContent can
 * reset them. UnloadContent(true) also disposes and forgets every texture. The two global textures
 * are static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Rennovia
{
    public class MediaManager
    {
        SceneManager sceneManager;

        List<Texture2D> textureList;
        /// <summary>
        /// Has entries only for textures added through AddTexture or CreateTexture2DFromFile.
        /// CreateTexture adds none, so GetTextureData returns null for textures made there.
        /// </summary>
        List<TextureData> texColorData;

        //Store our shaders here
        List<Shader> shaderList;

        //store prim buffers so they can all be
        //reset after a device loss
        List<PrimitiveBuffer<VertexPositionColorTexture>> colTexBufferList;

        //Global textures (store as one texture for our entire app!)
        static Texture2D defTex = null;
        static Texture2D whiteTex = null;

        public static Texture2D DefaultTexture
        {  get { return defTex; } }

        public static Texture2D WhiteTexture
        { get { return whiteTex; } }

        #region Property
        public GraphicsDevice Graphics
        {
            get { return sceneManager.Graphics; ; }
        }

        public List<Texture2D> TexList
        {
            get { return textureList; }
        }

        public List<Shader> ShaderList
        {
            get { return shaderList; }
            set { shaderList = value; }
        }
        #endregion

        public MediaManager(SceneManager graphics)
        {
            this.sceneManager = graphics;
            textureList = new List<Texture2D>();
            texColorData = new List<TextureData>();
            shaderList = new List<Shader>();

            //Only buffers that need to be destroyed are stored here
            colTexBufferList = new List<PrimitiveBuffer<VertexPositionColorTexture>>();

            InitializeGlobalTextures();
        }

        private void InitializeGlobalTextures()
        {
            // Both statics load the same file, so the second call hits the path cache and returns
            // the same Texture2D. Each new MediaManager reassigns them from its own cache.
            if (RennoviaSettings.Debug.UseGlobalTextures)
            {
                defTex = CreateTexture2DFromFile(StringHelper.Home + "Images\\whitetexture.png");
                whiteTex = CreateTexture2DFromFile(StringHelper.Home + "Images\\whitetexture.png");
            }
        }

        #region Shaders
        public PrimitiveBuffer<VertexPositionColorTexture> CreateColTexBuffer(int maxVerts, int maxIndices,
            bool continousIndexing, bool useIndexing)
        {
            PrimitiveBuffer<VertexPositionColorTexture> vcBuffer = new PrimitiveBuffer<VertexPositionColorTexture>
                (sceneManager.Graphics, typeof(VertexPositionColorTexture), maxVerts, maxIndices,
                      continousIndexing, useIndexing);

            // Tracked so that UnloadContent and LoadContent can dispose and reset it when the
            // device is lost.
            colTexBufferList.Add(vcBuffer);
            return vcBuffer;
        }

        public Shader CreateShaderFromFile(string path, Camera cam)
        {
            Shader s = new Shader(path, sceneManager, cam);
            shaderList.Add(s);
            return s;
        }
        #endregion #

        #region Textures

        /// <summary>
        /// Add a pre-made texture to the media manager
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="data"></param>
        public void AddTexture(Texture2D texture, TextureData data)
        {
            // A texture that is already listed is skipped along with its data, so this path never
            // adds duplicates.
            if (textureList.Contains(texture))
                return; //Don't do anything


            textureList.Add(texture);
            texColorData.Add(data);
        }

        /// <summary>
        /// Add a pre-made texture to the media manager
        /// </summary>
        /// <param name="texture"></param>
        public void AddTexture(Texture2D texture)
        {
            TextureData d = new TextureData(texture);
            AddTexture(texture, d);
        }

        public Texture2D CreateTexture2DFromFile(string path)
        {
            if (path == null)
                return null;

            // The literal name "ReflectionSurface" yields null and loads nothing.
            if (path == "ReflectionSurface")
                return null;

            for (int i = 0; i < textureList.Count; i++)
            {
                // Name holds the full path given at load time, so "Images\\A.png" and
                // "images\\a.png" resolve to the same entry.
                if (path.Equals(textureList[i].Name, StringComparison.OrdinalIgnoreCase))
                {
                    return textureList[i];
                }
            }

            Texture2D t = null;

            // StringHelper reduces the path to an asset name, which is then loaded from the
            // content pipeline's Bitmaps folder. The full original path goes into Name so later
            // calls with that path hit the cache.
            string name = StringHelper.NameFromPath(path);
            name = StringHelper.RemoveExtensionFromName(name);
            t = sceneManager.Content.Load<Texture2D>("Bitmaps\\" + name);
            t.Name = path;

            textureList.Add(t);
            texColorData.Add(new TextureData(t));

            LogFile.WriteLine("Texture successfully created from: " + path);

            return t;
        }


        /// <summary>
        /// Linear, case-insensitive search on the stored path; returns null when nothing matches. A
        /// null name throws at the Equals call.
        /// </summary>
        public Texture2D GetTexture(string name)
        {
            foreach (Texture2D t in textureList)
            {
                if (name.Equals(t.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return t;
                }
            }

            return null;
        }
        /// <summary>
        /// Matches by reference and returns the stored array itself, not a copy.
        /// </summary>
        public Color[] GetTextureData(Texture2D tex)
        {
            foreach (TextureData dat in texColorData)
            {
                if (tex == dat.Texture)
                {
                    return dat.Data;
                }
            }

            return null;
        }

        public Texture CreateTexture(int width, int height)
        {
            textureList.Add(new Texture2D(sceneManager.Graphics, width, height, false, SurfaceFormat.Color));
            return textureList[textureList.Count - 1];
        }

        #endregion

        #region Updating and setup
        public void Dispose(bool unloadAll)
        {
            UnloadContent(unloadAll);
        }

        public void UnloadContent(bool unloadAll)
        {
            // Only a full unload disposes and clears textures; after a device loss they are kept.
            if (unloadAll)
            {
                LogFile.Write("Destroying renderer, disposing all objects...");
                foreach (Texture2D t in textureList)
                    t.Dispose();
                textureList.Clear();
            }
            else
            {
                LogFile.Write("Graphics device lost, disposing objects...");
            }

            //always unload buffers
            for (int i = 0; i < colTexBufferList.Count; ++i)
                colTexBufferList[i].Dispose();

            // After a device loss the disposed buffers stay listed so LoadContent can reset them.
            // A full unload removes them from the list.
            if (unloadAll)
                colTexBufferList.Clear();

            LogFile.WriteLine("Done.");
        }

        /// <summary>
        /// Resets every tracked buffer whatever loadAll is; textures are not reloaded here.
        /// </summary>
        public void LoadContent(bool loadAll)
        {
            if (!loadAll)
            {
                LogFile.Write("Graphics device reset, recreating objects...");
            }

            //always reload buffers
            for (int i = 0; i < colTexBufferList.Count; ++i)
                colTexBufferList[i].Reset();

            LogFile.WriteLine("Done.");
        }
        #endregion

    }
}
