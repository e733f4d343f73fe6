/*
 * Draws an editor or game event as a tile whose picture depends on its event type and, for enemies
 * and pickups, on the first parameter value. The constructor and Import both end in FillProp.
 * FillProp dispatches on the type to one fill method, which picks a texture file, a UV origin and
 * a size and passes them to SetTexture. Most fill methods return early when the owning layer is
 * hidden, which leaves the tile untextured. Export writes Name, Pos, Type and each parameter as
 * XML, and Import reads that same shape back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using System.Xml;

namespace Rennovia
{
    public class EventProp:Tile
    {
        private EventTypeInfo eventInfo;
        public EventTypeInfo EventInfo
        {
            get { return eventInfo; }
        }
        public EventProp(Vector2 position, Layer ownerLayer, EventTypeInfo typeInfo)
            :base(ownerLayer)
        {
            this.Pos=position;
            // Keeps the object returned by Clone() rather than the caller's instance, so this
            // prop's parameters can change without touching the source.
            this.eventInfo = typeInfo.Clone();
            FillProp();
        }

        protected void FillProp()
        {
            // A type with no case here leaves the tile exactly as the base Tile constructor set it
            // up.
            switch (this.eventInfo.EventType)
            {
                case EventType.AddEnemy:
                    FillEnemyParams();
                    break;
                case EventType.AddPickup:
                    FillPickupParams();
                    break;
                case EventType.ScrollLayer:
                    // Scroll events get no texture and are hidden instead.
                    this.visible = false;
                    break;
                case EventType.Flamethrower:
                    FillFlamethrowerParams();
                    break;
                case EventType.ChangeArea:
                    FillChangeAreaParams();
                    break;
                case EventType.Blockade:
                    FillBlockadeParams();
                    break;
                case EventType.Hazard:
                    FillHazardParams();
                    break;
            }
        }

        protected void FillPickupParams()
        {
            // Pickups use sub-rectangles of one HUD atlas. Unlike the other fill methods, this one
            // runs whether or not the owning layer is visible.
            string texture = "hud.png";
            Vector2 uv = new Vector2(0.0f);
            Vector2 dim = new Vector2(16);

            PickupIconDetails(ref uv, ref dim);

            Texture2D enemyTexture = this.owner.SceneManager.Media.CreateTexture2DFromFile(texture);
            this.SetTexture(enemyTexture, uv, dim);
        }

        protected void FillEnemyParams()
        {
            // The check on Parameters.Count is needed because EnemyIconDetails reads
            // Parameters[0].
            if (!owner.Visible || this.eventInfo.Parameters.Count == 0)
                return;

            string texture = "runnericon.png";
            Vector2 uv = new Vector2(0.0f);
            Vector2 dim = new Vector2(16);

            // Through the ref arguments, an enemy name that matches no branch keeps runnericon.png
            // with a 16x16 rectangle at (0,0).
            EnemyIconDetails(ref uv, ref dim, ref texture);

            Texture2D enemyTexture = this.owner.SceneManager.Media.CreateTexture2DFromFile(texture);
            this.SetTexture(enemyTexture, uv, dim);
        }

        protected void FillFlamethrowerParams()
        {
            if (!owner.Visible)
                return;

            // Uses an 8x12 cell starting at (0,32) in flamehazard.png.
            Vector2 uv = new Vector2(0, 32);
            Vector2 dim = new Vector2(8, 12);            
            
            string texture = "flamehazard.png";
            Texture2D enemyTexture = this.owner.SceneManager.Media.CreateTexture2DFromFile(texture);
            this.SetTexture(enemyTexture, uv, dim);
        }

        protected void FillHazardParams()
        {
            if (!owner.Visible)
                return;

            string texture = "whitetexture.png";
            Texture2D enemyTexture = this.owner.SceneManager.Media.CreateTexture2DFromFile(texture);
            // Uses the whole texture, then applies a green tint whose alpha is 100 of 255, so the
            // hazard area shows as translucent.
            this.SetTexture(enemyTexture, Vector2.Zero, new Vector2(enemyTexture.Width, enemyTexture.Height));
            this.SetVertColour(-1, new Color(0, 192, 0, 100));
        }

        /// <summary>
        /// Maps the enemy name in Parameters[0] to a texture file, a UV origin and a size. The
        /// match is case-sensitive and the first match wins. For example, "Shepherd" gives
        /// sheperd.png at (0,0) with a 60x40 size.
        /// </summary>
        protected void EnemyIconDetails(ref Vector2 uv, ref Vector2 dim, ref string enemyTexture)
        {             
            if (this.eventInfo.Parameters[0].Value.Equals("CorpseZombie"))
            {
                // The single-argument Vector2 sets both X and Y, so the origin is (384,384).
                uv = new Vector2(384);
                dim = new Vector2(12, 52);
                enemyTexture = "zombie.png";
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("Zombie"))
            {
                uv = new Vector2(0.0f);
                dim = new Vector2(64);
                enemyTexture = "zombie.png";
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("Shepherd"))
            {
                uv = new Vector2(0.0f);
                dim = new Vector2(60, 40);
                enemyTexture = "sheperd.png";
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("ShieldKnight"))
            {
                uv = new Vector2(0.0f);
                dim = new Vector2(40, 64);
                enemyTexture = "shieldknight.png";
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("Gargoyle"))
            {
                uv = new Vector2(0.0f);
                dim = new Vector2(32, 48);
                enemyTexture = "gargoyle.png";
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("Praxus"))
            {
                uv = new Vector2(0.0f);
                dim = new Vector2(74,100);
                enemyTexture = "praxus.png";
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("Tank"))
            {
                uv = new Vector2(0.0f);
                dim = new Vector2(300, 84);
                enemyTexture = "tankicon.png";
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("Doppelganger"))
            {
                uv = new Vector2(0.0f, 264.0f);
                dim = new Vector2(88);
                enemyTexture = "hero.png";
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("Cyclops"))
            {
                uv = new Vector2(0.0f, 96.0f);
                dim = new Vector2(64, 96);
                enemyTexture = "cyclopsicon.png";
                // This is the only branch that sets MirrorHorizontal. Nothing in this class sets
                // it back to false.
                this.MirrorHorizontal = true;
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("Bird"))
            {
                uv = new Vector2(0.0f, 0.0f);
                dim = new Vector2(64, 64);
                enemyTexture = "birdicon.png";
            }
            else if (this.eventInfo.Parameters[0].Value.Equals("Ghoul"))
            {
                uv = new Vector2(0.0f, 0.0f);
                dim = new Vector2(100, 100);
                enemyTexture = "ghoulicon.png";
            }          

        }

        /// <summary>
        /// Chooses a pickup's cell in hud.png from Parameters[0] using a case-sensitive match. A
        /// name that matches no branch keeps the caller's 16x16 cell at (0,0).
        /// </summary>
        protected void PickupIconDetails(ref Vector2 uv, ref Vector2 dim)
        {
            if (this.eventInfo.Parameters[0].Value.Equals("Health"))
            {
                uv = new Vector2(64, 96);
                dim = new Vector2(15, 13);
            }
            else
                if (this.eventInfo.Parameters[0].Value.Equals("MaxCharge"))
                {
                    uv = new Vector2(32, 96);
                    dim = new Vector2(15,116);
                }
                else
                    if (this.eventInfo.Parameters[0].Value.Equals("ExtraLife"))
                    {
                        uv = new Vector2(96, 64);
                        dim = new Vector2(14, 15);
                    }
                    else
                        if (this.eventInfo.Parameters[0].Value.Equals("Turbo"))
                        {
                            uv = new Vector2(96, 0);
                            dim = new Vector2(15, 14);
                        }
                        else
                            if (this.eventInfo.Parameters[0].Value.Equals("Barrier"))
                            {
                                uv = new Vector2(96, 32);
                                dim = new Vector2(16, 14);
                            }
                            else if(this.eventInfo.Parameters[0].Value.Equals("BulletTime"))
                                {
                                    uv = new Vector2(64, 64);
                                    dim = new Vector2(13, 16);
                                }
        }

        protected void FillChangeAreaParams()
        {            
            if (!owner.Visible)
                return;
            
            // The change-area marker always uses a 64x64 region starting at the texture origin.
            string texture = "downarrow.png";

            Texture2D enemyTexture = this.owner.SceneManager.Media.CreateTexture2DFromFile(texture);
            this.SetTexture(enemyTexture, Vector2.Zero, new Vector2(64));
        }

        protected void FillBlockadeParams()
        {
            if (!owner.Visible)
                return;

            string texture = "fireball.png";
            Texture2D enemyTexture = this.owner.SceneManager.Media.CreateTexture2DFromFile(texture);
            // Blockades use a 128x256 region from the origin of fireball.png.
            this.SetTexture(enemyTexture, Vector2.Zero, new Vector2(128, 256));           
        }

        #region IExportable Members

        /// <summary>
        /// Reads the first Name, Pos, Type and Parameters elements found anywhere under the node.
        /// Enum.Parse is called with ignoreCase true, so "addenemy" is accepted. Parameters are
        /// appended after any that the constructor's type info already held.
        /// </summary>
        public override void Import(XElement node)
        {
            XElement xmlNode = node;

            Name = RennoviaGlobal.FirstElement(xmlNode.Descendants("Name")).Value;

            // Pos is read with Vector2FromString, the counterpart of the Vector2.ToString output
            // that Export writes.
            Pos = MathFunctions.Vector2FromString(RennoviaGlobal.FirstElement(xmlNode.Descendants("Pos")).Value);

            eventInfo.EventType = (EventType)Enum.Parse(typeof(EventType), RennoviaGlobal.FirstElement(xmlNode.Descendants("Type")).Value, true);

            var elements = RennoviaGlobal.FirstElement(xmlNode.Descendants("Parameters")).Nodes();

            XElement element;
            
            foreach (XNode e in elements)
            {
                // Every child node of Parameters must be an element. A comment or text node makes
                // this cast throw an InvalidCastException.
                element = (XElement)e;
                // The element's local name becomes the parameter name and its text becomes the
                // value. This reverses the loop in Export.
                eventInfo.Parameters.Add(new EventParam(element.Name.LocalName, element.Value));
            }

            // Adds exactly one default PickupItem parameter. For example, a pickup with 4 stored
            // parameters ends up with 5, and one with 3 ends up with 4.
            if (eventInfo.EventType == EventType.AddPickup && eventInfo.Parameters.Count < 5)
            {
                eventInfo.Parameters.Add(new EventParam("PickupItem", "None"));
            }

            // Runs FillProp again now that the real type and parameters are in place, replacing
            // whatever the constructor's placeholder type had set.
            FillProp();
        }

        public override void Export(XmlWriter writer)
        {
            writer.WriteStartElement("EventProp");

            writer.WriteElementString("Name", this.Name);

            writer.WriteElementString("Pos", this.Pos.ToString());

            writer.WriteElementString("Type", eventInfo.EventType.ToString());

            writer.WriteStartElement("Parameters");

            // Each parameter name is used as an XML element name, so it must be a valid XML name
            // for WriteElementString to accept it.
            foreach (EventParam e in this.eventInfo.Parameters)
                writer.WriteElementString(e.Name, e.Value);

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        #endregion

    }
}
