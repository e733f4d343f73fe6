/*
 * Describes one sprite frame as a texture region (TextureCoordinate and Dimensions), an offset, a
 * display time and mirror flags, and round-trips it through XML. Import keeps only the texture's
 * path, so RecreateTexture must run afterwards to load the Texture2D through the MediaManager. The
 * setters for geometry, timing and texture raise IsChanged so holders can notice the frame
 * changed, while the mirror flags and Name do not.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Rennovia
{
    /// <summary>
    /// A single frame of a FrameAnimation: a region of a texture with an offset, a display time
    /// and mirroring flags.
    /// </summary>
    public class Frame : Xmlable
    {
        private Texture2D texture;
        private Vector2 texCoord;
        private Vector2 dimensions;
        private Vector2 deviation;
        private bool mirrorHorizontal;
        private bool mirrorVertical;
        /// <summary>
        /// Display time, in the same units as the elapsed time that FrameAnimation.Update adds up
        /// and compares against it.
        /// </summary>
        private int animLength;

        protected string name;
        /// <summary>
        /// Set by the geometry, timing and texture setters; it is cleared only through the
        /// IsChanged setter.
        /// </summary>
        private bool isChanged;

        /// <summary>
        /// Filled only by Import from the Texture element, and read by RecreateTexture.
        /// </summary>
        private string texturePath;

        #region Properties

        public Vector2 Deviation
        {
            get { return deviation; }
            set { deviation = value; isChanged = true; }
        }

        public Vector2 TextureCoordinate
        {
            get { return texCoord; }
            set { texCoord = value; isChanged = true; }
        }

        public Vector2 Dimensions
        {
            get { return dimensions; }
            set { dimensions = value; isChanged = true; }
        }

        public int AnimLength
        {
            get { return animLength; }
            set { animLength = value; isChanged = true; }
        }

        public int Width
        {
            get { return (int)dimensions.X; }
            // Stores the int straight into the float dimension. The getter truncates back to int,
            // so a Dimensions.X of 15.7 reads as 15.
            set { dimensions.X = value; isChanged = true; }
        }

        public int Height
        {
            get { return (int)dimensions.Y; }
            set { dimensions.Y = value; isChanged = true; }
        }

        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; isChanged = true; }
        }

        public bool IsChanged
        {
            get { return isChanged; }
            set { isChanged = value; }
        }

        public bool MirrorHorizontal
        {
            get { return mirrorHorizontal; }
            set { mirrorHorizontal = value; }
        }

        public bool MirrorVertical
        {
            get { return mirrorVertical; }
            set { mirrorVertical = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        #endregion

        /// <summary>
        /// DONT USE ME
        /// </summary>
        public Frame(Texture2D frameTexture, Vector2 textureCoordinate,
            Vector2 frameDimensions, Vector2 frameDeviation, int frameDisplayTime, bool frameMirrorHorizontal, bool frameMirrorVertical)
        {
            this.texture = frameTexture;
            this.texCoord = textureCoordinate;
            this.dimensions = frameDimensions;
            this.deviation = frameDeviation;
            this.animLength = frameDisplayTime;
            this.mirrorHorizontal = frameMirrorHorizontal;
            this.mirrorVertical = frameMirrorVertical;
        }

        /// <summary>
        /// A null source leaves every field at its default, which is how FrameAnimation.Import
        /// builds blank frames before filling them.
        /// </summary>
        public Frame(Frame sourceFrame)
        {
            if (sourceFrame != null)
                this.CloneInfo(sourceFrame);
        }

        /// <summary>
        /// Copies the shared Texture2D reference and all geometry, timing and mirror fields, but
        /// not name, texturePath or isChanged.
        /// </summary>
        public void CloneInfo(Frame sourceFrame)
        {
            this.texture = sourceFrame.texture;
            this.texCoord = sourceFrame.texCoord;
            this.dimensions = sourceFrame.dimensions;
            this.deviation = sourceFrame.deviation;
            this.animLength = sourceFrame.animLength;
            this.mirrorHorizontal = sourceFrame.mirrorHorizontal;
            this.mirrorVertical = sourceFrame.mirrorVertical;            
        }

        /// <summary>
        /// Each element is optional, and a missing one keeps the current value. Deviation,
        /// Dimensions and TexCoord go through their setters and so raise IsChanged, while the
        /// others write fields directly. Convert.ToInt32 and Convert.ToBoolean throw on text they
        /// cannot parse.
        /// </summary>
        public void Import(XElement node)
        {
            XElement result = null;
            // Vectors are read with MathFunctions.Vector2FromString and written by Export with
            // Vector2.ToString, so both must agree on one text format.
            result = RennoviaGlobal.FirstElement(node.Descendants("Deviation"));
            if (result != null)
                this.Deviation = MathFunctions.Vector2FromString(result.Value);
            result = RennoviaGlobal.FirstElement(node.Descendants("Dimensions"));
            if (result != null)
                this.Dimensions = MathFunctions.Vector2FromString(result.Value);
            result = RennoviaGlobal.FirstElement(node.Descendants("TexCoord"));
            if (result != null)
                this.TextureCoordinate = MathFunctions.Vector2FromString(result.Value);
            result = RennoviaGlobal.FirstElement(node.Descendants("Name"));
            if (result != null)
                this.name = result.Value;
            result = RennoviaGlobal.FirstElement(node.Descendants("AnimLength"));
            if (result != null)
                this.animLength = System.Convert.ToInt32(result.Value);
            result = RennoviaGlobal.FirstElement(node.Descendants("MirrorHorizontal"));
            if (result != null)
                this.mirrorHorizontal = System.Convert.ToBoolean(result.Value);
            result = RennoviaGlobal.FirstElement(node.Descendants("MirrorVertical"));
            if (result != null)
                this.mirrorVertical = System.Convert.ToBoolean(result.Value);
            result = RennoviaGlobal.FirstElement(node.Descendants("Texture"));
            // Only the path is kept here; RecreateTexture loads the texture itself later.
            if (result != null)
                this.texturePath = result.Value;
        }

        /// <summary>
        /// Writes one Frame element whose child names match what Import looks for. The texture is
        /// saved by its Name, which Import later treats as the path for RecreateTexture.
        /// </summary>
        public void Export(XmlWriter writer)
        {
            writer.WriteStartElement("Frame");
            writer.WriteElementString("Name", this.name);
            writer.WriteElementString("TexCoord", this.texCoord.ToString());
            writer.WriteElementString("Dimensions", this.dimensions.ToString());
            writer.WriteElementString("Deviation", this.deviation.ToString());
            writer.WriteElementString("AnimLength", animLength.ToString());
            writer.WriteElementString("MirrorHorizontal", this.mirrorHorizontal.ToString());
            writer.WriteElementString("MirrorVertical", this.mirrorVertical.ToString());
            // With no texture, no texture name is written.
            if (Texture == null)
                writer.WriteElementString("Texture", null);
            else
                writer.WriteElementString("Texture", Texture.Name);
            writer.WriteEndElement();
        }

        public void RecreateTexture(MediaManager media)
        {
            // Loads nothing when no path was imported, or when the path is empty or the text
            // "null"; the current texture is then left as it is.
            if (this.texturePath != null && this.texturePath != "" && this.texturePath != "null")
                this.texture = media.CreateTexture2DFromFile(this.texturePath);
        }
    }
}
