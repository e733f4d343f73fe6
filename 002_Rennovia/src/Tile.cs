using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml;
using System.Xml.Linq;

namespace Rennovia
{
    /// <summary>
    /// A tile adds per-frame mirroring and an active flag. Inactive tiles contribute nothing to the
    /// shared vertex array.
    /// </summary>
    public class Tile : TexturedPrimitive
    {
        protected bool isActive;
        /// <summary>
        /// Returns true if the tile should be mirrored horizontally across the Y axis.
        /// </summary>
        public bool MirrorHorizontal { get { return CurrentFrame.MirrorHorizontal; }set { CurrentFrame.MirrorHorizontal = value; isChanged = true; } }
        /// <summary>
        /// Returns true if the tile should be mirrored vertically across the X axis.
        /// </summary>
        public bool MirrorVertical { get { return CurrentFrame.MirrorVertical; } set { CurrentFrame.MirrorVertical = value; isChanged = true; } }

        #region Constructors
        /// <summary>
        /// Creates an instance of a tile in a specified layer defined by ownerLayer.
        /// </summary>
        /// <param name="ownerLayer">The layer that owns this tile.</param>
        /// <param name="texture">The texture that the tile uses.</param>
        /// <param name="sourceRect">The source rectangle that defines the sprite on the texture.</param>
        /// <param name="position">The position of the tile.</param>
        /// <param name="rotationOrigin">The origin of the tile's rotation.</param>
        /// <param name="tileScale">The scaling of the tile.</param>
        /// <param name="rotation">The rotation of the tile.</param>
        /// <param name="mirrorHorz">True to mirror the tile accross the Y axis.</param>
        /// <param name="mirrorVert">True to mirror the tile accross the X axis.</param>
        public Tile(Layer ownerLayer, Texture2D texture, Rectangle sourceRect, Vector2 position, Vector3 rotationOrigin,
            Vector2 tileScale, Vector3 rotation = default(Vector3), bool mirrorHorz = false, bool mirrorVert = false) :
            base(ownerLayer, texture, position, tileScale, rotation, sourceRect)
        {
            // This passes the Texture property rather than the argument, so a null argument keeps
            // the default texture the base constructor chose.
            SetValues(ownerLayer, Texture, sourceRect, position, rotationOrigin, tileScale, rotation, mirrorHorz, mirrorVert);
            isActive = true;
            // Vertices are computed immediately so that AddToArray has valid data before the first
            // Update.
            ComputeVertices();
        }
        /// <summary>
        /// Creates an empty tile.
        /// </summary>
        /// <param name="ownerLayer">The layer that owns this tile.</param>
        public Tile(Layer ownerLayer) :
            base(ownerLayer, null, Vector2.Zero, Vector2.One, Vector3.Zero, new Rectangle(0, 0, 32, 32))
        {
            isActive = true;
        }
        /// <summary>
        /// Sets state values to new settings.
        /// </summary>
        /// <param name="ownerLayer">The layer that owns this tile.</param>
        /// <param name="texture">The texture that the tile uses.</param>
        /// <param name="sourceRect">The source rectangle that defines the sprite on the texture.</param>
        /// <param name="Position">Absolute Position.</param>
        /// <param name="rotationOrigin">The origin of the tile's rotation.</param>
        /// <param name="tileScale">Scaling of the sprite. X and Y are multipliers of the size of the graphic.</param>
        /// <param name="rotation">The rotation of the tile.</param>
        /// <param name="mirrorHorz">True to mirror the tile accross the Y axis.</param>
        /// <param name="mirrorVert">True to mirror the tile accross the X axis.</param>
        protected void SetValues(Layer ownerLayer, Texture2D texture, Rectangle sourceRect, Vector2 Position, Vector3 rotationOrigin,
            Vector2 tileScale, Vector3 rotation, bool mirrorHorz, bool mirrorVert)
        {
            owner = ownerLayer;
            CurrentFrame.Texture = texture;
            TextureRect = sourceRect;
            Pos = Position;
            rot = rotation;
            Origin = rotationOrigin;
            MirrorHorizontal = mirrorHorz;
            MirrorVertical = mirrorVert;
            Scale = tileScale;
        }
        #endregion

        public void ComputeDrawSegments(Camera cam, Vector2 parallax)
        {
            ComputeVertices();
        }
        /// <summary>
        /// Copies the vertices of this tile into the array.
        /// </summary>
        /// <param name="vertArray">The array that receives the vertices.</param>
        /// <param name="startIndex">The index of the first vertex to write.</param>
        public void AddToArray(VertexPositionColorTexture[] vertArray, int startIndex)
        {
            // An inactive tile leaves its four slots in vertArray untouched. vertArray must have
            // room for startIndex through startIndex+3.
            if (!isActive) return;
            if(isChanged) ComputeVertices();
            
                for (int i = 0; i < 4; i++)
                    vertArray[startIndex + i] = verts[i];
        }

        #region Cloning
        public override void CloneInfo(TexturedPrimitive sourceTile)
        {
            base.CloneInfo(sourceTile);
            // Mirroring and colours are copied only from another Tile. The mirror flags are
            // written after the base call, onto the freshly cloned current frame.
            if (sourceTile is Tile)
            {
                MirrorHorizontal = (sourceTile as Tile).MirrorHorizontal;
                MirrorVertical = (sourceTile as Tile).MirrorVertical;
                // The colour array is cloned so the two tiles can be recoloured independently.
                vertCol = sourceTile.Colors.Clone() as Vector4[];
            }
        }
        #endregion

        protected override void ComputeUV()
        {
            if (isReflection) SetReflectUV();
            else if (CurrentFrame.Texture == null) return;
            else
            {
                // Each UV edge is pulled inward so sampling stays inside the frame's pixels: by
                // one texel with filtering, half a texel without. For example, a 32-pixel frame at
                // x=0 on a 256-wide texture without filtering spans 0.5/256 to 31.5/256.
                Vector2 offset = new Vector2(RennoviaSettings.Display.Filtering ? 1f : 0.5f) / TextureDimensions;
                Vector2 uv1 = (CurrentAnimation.CurrentFrame.TextureCoordinate) / TextureDimensions;
                Vector2 uv2 = (CurrentAnimation.CurrentFrame.TextureCoordinate + Dimensions) / TextureDimensions;
                uv1 += offset;
                uv2 -= offset;
                // Mirroring swaps the edges after the inset, so the inset still applies to both
                // sides.
                if (MirrorHorizontal)
                {
                    float t = uv2.X;
                    uv2.X = uv1.X;
                    uv1.X = t;
                }
                if (MirrorVertical)
                {
                    float t = uv2.Y;
                    uv2.Y = uv1.Y;
                    uv1.Y = t;
                }

                if (Texture == MediaManager.DefaultTexture)
                {
                    verts[0].TextureCoordinate = Vector2.Zero;
                    verts[1].TextureCoordinate = new Vector2(1f, 0f);
                    verts[2].TextureCoordinate = Vector2.One;
                    verts[3].TextureCoordinate = new Vector2(0f, 1f);
                }
                else
                {
                    verts[0].TextureCoordinate = uv1;
                    verts[1].TextureCoordinate = new Vector2(uv2.X, uv1.Y);
                    verts[2].TextureCoordinate = uv2;
                    verts[3].TextureCoordinate = new Vector2(uv1.X, uv2.Y);
                }
            }
        }
        protected override void SetReflectUV()
        {
            for (int i = 0; i < verts.Length; i++)
            {
                Vector2 pos = LayeredPos2D + CurrentFrame.TextureCoordinate;
                // Mirroring moves the width offset from vertices 1 and 2 to vertices 0 and 3.
                // Vertically, it moves the height offset from 2 and 3 to 1 and 0.
                int k1 = MirrorHorizontal ? 0 : 1, k2 = MirrorHorizontal ? 3 : 2;
                if (i == k1 || i == k2) pos.X += CurrentFrame.Dimensions.X;
                k1 = MirrorVertical ? 1 : 2; k2 = MirrorVertical ? 0 : 3;
                if (i == k1 || i == k2) pos.Y += CurrentFrame.Dimensions.Y;

                verts[i].TextureCoordinate = MathFunctions.Project(pos, owner.LayerCamera, RennoviaSettings.Display.BackBufferDimensions);
                verts[i].TextureCoordinate /= (RennoviaSettings.Display.BackBufferDimensions / 2);
            }
        }

        public override void Import(XElement node)
        {
            base.Import(node);
            // Base Import runs first, so these flags land on the current frame of any animations
            // it imported. Convert.ToBoolean accepts the "True" or "False" that Export writes.
            XElement elm = RennoviaGlobal.FirstElement(node.Descendants("MirrorHorizontal"));
            if(elm != null)
                MirrorHorizontal = Convert.ToBoolean(elm.Value);
            elm = RennoviaGlobal.FirstElement(node.Descendants("MirrorVertical"));
            if (elm != null)
                MirrorVertical = Convert.ToBoolean(elm.Value);
        }
        public override void Export(XmlWriter writer)
        {
            // The base output is wrapped in a Tile element.
            writer.WriteStartElement("Tile");
            base.Export(writer);
            writer.WriteElementString("MirrorHorizontal", MirrorHorizontal.ToString());
            writer.WriteElementString("MirrorVertical", MirrorVertical.ToString());
            writer.WriteEndElement();
        }
    }
}
