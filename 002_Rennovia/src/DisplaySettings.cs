/*
 * Holds the display options as a value type, sets defaults through SetDefault, and round-trips
 * five of them through XML. Import reads ClearColour, Fullscreen, VSync, Bloom and Filtering, and
 * Export writes the same five inside a DisplaySettings element. BackBufferDimensions and
 * WideScreen are set only by SetDefault or by direct assignment. Because this is a struct,
 * SetDefault and Import change only the instance they are called on, so calling them on a copy
 * leaves the original untouched.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public struct DisplaySettings : Xmlable
    {
        public Vector2 BackBufferDimensions;
        public Color ClearColour;
        public bool FullScreen;
        public bool WideScreen;
        public bool VSync;
        private bool bloom;
        public bool Filtering;

        public bool Bloom
        {
            get { return bloom; }
            set { bloom = value; }
        }

        public void SetDefault()
        {
            BackBufferDimensions = new Vector2(640, 480);
            ClearColour = Color.Black;
            FullScreen = false;
            VSync = false;
            Bloom = false;
            Filtering = false;
            // WideScreen follows the default graphics adapter rather than a fixed value, so the
            // default can differ from one machine to another.
            WideScreen = GraphicsAdapter.DefaultAdapter.IsWideScreen;
        }

        public void Import(XElement node)
        {
            XElement input;
            XElement source = node;

            // Each lookup uses Descendants, so a matching element at any depth under node is
            // found. A missing element leaves the current value unchanged, so call SetDefault
            // first to get defined values for absent entries.
            input = RennoviaGlobal.FirstElement(source.Descendants("ClearColour"));
            if (input != null)
                ClearColour = new Color(MathFunctions.Vector4FromString(input.Value));
            
            input = RennoviaGlobal.FirstElement(source.Descendants("Fullscreen"));
            if (input != null)
                FullScreen = Convert.ToBoolean(input.Value);

            input = RennoviaGlobal.FirstElement(source.Descendants("VSync"));
            if (input != null)
                VSync = Convert.ToBoolean(input.Value);

            input = RennoviaGlobal.FirstElement(source.Descendants("Bloom"));
            if (input != null)
                Bloom = Convert.ToBoolean(input.Value);

            input = RennoviaGlobal.FirstElement(source.Descendants("Filtering"));
            if (input != null)
                Filtering = Convert.ToBoolean(input.Value);
        }

        public void Export(XmlWriter writer)
        {
            writer.WriteStartElement("DisplaySettings");
            writer.WriteElementString("ClearColour", ClearColour.ToVector4().ToString());
            writer.WriteElementString("Fullscreen", FullScreen.ToString());
            writer.WriteElementString("VSync", VSync.ToString());
            writer.WriteElementString("Bloom", Bloom.ToString());
            writer.WriteElementString("Filtering", Filtering.ToString());
            writer.WriteEndElement();
        }
    }
}
