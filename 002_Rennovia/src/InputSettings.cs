/*
 * Holds input options: four stick sensitivity values and a rumble flag. StickSensitivity stays
 * null until SetDefault is called.
 */
using System.Xml;
using System.Xml.Linq;

namespace Rennovia
{
    public struct InputSettings : Xmlable
    {
        public const float DEF_STICKSENSITIVITY = 0.1f;
        
        public float[] StickSensitivity;
        public bool Rumble;
        
        public void SetDefault()
        {
            Rumble = true;
            
            // Every one of the four entries starts at 0.1. The array is a reference, so copies of
            // this struct share it.
            StickSensitivity = new float[4];

            for (int i = 0; i < 4; i++)
            {
                StickSensitivity[i] = DEF_STICKSENSITIVITY;
            }
        }

        public void Import(XElement node)
        {
        }

        public void Export(XmlWriter writer)
        {
            writer.WriteStartElement("InputSettings");
            writer.WriteEndElement();
        }
    }
}
