/*
 * Draws a textured, coloured quad whose texture and size come from a list of frame animations. The
 * texture, texture coordinate, dimensions and deviation all belong to the current frame of the
 * current animation, so most properties read or write that frame. Setters raise isChanged. Update
 * advances the current animation and calls ComputeVertices only when this object or the frame
 * reports a change. ComputeVertices places the four corners through World and transform, then
 * fills their texture coordinates. Positions reported in layer space go through the owner layer's
 * camera and parallax, plus its deviation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Rennovia
{
    public abstract class TexturedPrimitive : TransformableObject, Textureable, Changeable, FrameAnimatable
    {
        /// <summary>
        /// One RGBA colour per corner, indexed like verts. ComputePos copies these into the
        /// vertices each time it runs.
        /// </summary>
        protected Vector4[] vertCol;
        protected List<FrameAnimation> animations;
        /// <summary>
        /// Index into animations. The constructor adds a default animation, so index 0 exists from
        /// the start.
        /// </summary>
        protected int currentAnim;
        /// <summary>
        /// When setVertsFromPosition is false, ComputePos leaves the vertex positions as they are,
        /// for example as assigned through SetVerts, and only refreshes their colours.
        /// </summary>
        protected bool animate,setVertsFromPosition = true;
        /// <summary>
        /// Set by Import when the texture name is "reflection". It switches ComputeUV to screen
        /// projection and makes Update rebuild the vertices on every call.
        /// </summary>
        protected bool isReflection;
        protected Layer owner;
        protected VertexPositionColorTexture[] verts;
        /// <summary>
        /// Multiplies the frame time passed to the current animation. The constructor sets it to 1.
        /// </summary>
        protected float animMul;
        
        public bool SetVertsFromPosition {
            get { return setVertsFromPosition; }
            set { setVertsFromPosition = value; }
        }

        public Rectangle TextureRect
        {
            // The frame's float texture coordinate is truncated to whole pixels here.
            get { return new Rectangle((int)CurrentAnimation.CurrentFrame.TextureCoordinate.X, (int)CurrentAnimation.CurrentFrame.TextureCoordinate.Y, CurrentAnimation.CurrentFrame.Width, CurrentAnimation.CurrentFrame.Height); }
            set {
                // Writes through TexCoord and Dimensions, so only the current frame of the current
                // animation changes.
                TexCoord = new Vector2(value.X, value.Y);
                Dimensions = new Vector2(value.Width, value.Height);
                isChanged = true;
            }
        }
        public Texture2D Texture
        {
            get { return CurrentFrame.Texture; }
            set { CurrentFrame.Texture = value; isChanged = true; }
        }
        /// <summary>
        /// Used as the divisor that turns pixel coordinates into 0..1 UVs. It reads Texture, so the
        /// current frame must have a texture.
        /// </summary>
        protected Vector2 TextureDimensions { get { return new Vector2(Texture.Width, Texture.Height); } }
        public Layer Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        public VertexPositionColorTexture[] Verts { get { return verts; } }
        public Vector2 ScaledDimensions { get { return Dimensions * Scale; } }
        /// <summary>
        /// Pos mapped by the owner layer's camera and parallax, then shifted by the layer
        /// deviation. It needs a non-null owner.
        /// </summary>
        public virtual Vector3 LayeredPos { get { return MathFunctions.LayerTransformPos(owner.LayerCamera, Pos, owner.Parallax) + new Vector3(owner.Deviation,0); } }
        public Vector2 LayeredPos2D { get { Vector3 a = LayeredPos; return new Vector2(a.X, a.Y); } }
        public int Width { get { return CurrentAnimation.CurrentFrame.Width; } }
        public int Height { get { return CurrentAnimation.CurrentFrame.Height; } }
        public FrameAnimation CurrentAnimation
        {
            get { return animations[currentAnim]; }
            set
            {
                // IndexOf returns -1 for an animation not in the list; the next line clamps that
                // to 0, so an unknown animation selects the first one.
                currentAnim = animations.IndexOf(value);
                currentAnim = currentAnim < 0 ? 0 : currentAnim;
                currentAnim = currentAnim >= NumAnims ? NumAnims - 1 : currentAnim;
                isChanged = true;
            }
        }
        public Frame CurrentFrame { get { return CurrentAnimation.CurrentFrame; } set { CurrentAnimation.CurrentFrame = value; } }
        public Frame LastFrame { get { return CurrentAnimation.LastFrame; } }
        public int NumAnims { get { return animations.Count; } }
        /// <summary>
        /// There is no range check here, so callers must pass an index in 0..NumAnims-1 before
        /// CurrentAnimation is read.
        /// </summary>
        public int CurAnim { get { return currentAnim; } set { currentAnim = value; isChanged = true; } }
        public float AnimMul { get { return animMul; } set { animMul = value; } }
        public bool Animate { get { return animate; } set { animate = value; } }
        public List<FrameAnimation> Animations { get { return animations; } }

        /// <summary>
        /// wrapper for Rotation3D
        /// Set requires a Vector3
        /// </summary>
        public Vector3 Rotation
        {
            get { return Rotation3D; }
            set { Rotation3D = value; }
        }

        /// <summary>
        /// Selects the animation by index and restarts it through Reset.
        /// </summary>
        public void SetAnimation(int index) { CurAnim = index; CurrentAnimation.Reset(); }
        public void SetAllTexture(Texture2D tex)
        {
            // Assigns each frame directly rather than through the Texture setter, so isChanged is
            // not raised here.
            foreach (FrameAnimation anim in Animations)
                foreach (Frame f in anim.Frames)
                    f.Texture = tex;
        }
        public Color[] VertColors {
            get {
                Color[] res = new Color[verts.Length];
                for (int i = 0; i < verts.Length; i++)
                    res[i] = new Color(vertCol[i]);
                return res;
            }
        }
        public Vector4[] Colors { get { return vertCol; } }
        /// <summary>
        /// Vertex XY values, already placed in world space by ComputePos, are mapped into layer
        /// space the same way as LayeredPos. Each vertex's Z is not used.
        /// </summary>
        public Vector3[] VertsPos
        {
            get
            {
                Vector3[] res = new Vector3[verts.Length];
                for (int i = 0; i < verts.Length; i++)
                    res[i] = MathFunctions.LayerTransformPos(owner.LayerCamera, new Vector2(verts[i].Position.X, verts[i].Position.Y), owner.Parallax) + new Vector3(owner.Deviation,0);
                return res;
            }
        }
        public List<Vector2> VertsPos2D {
            get {
                Vector2[] res = new Vector2[verts.Length];
                for (int i = 0; i < verts.Length; i++)
                {
                    Vector3 temp = MathFunctions.LayerTransformPos(owner.LayerCamera, new Vector2(verts[i].Position.X, verts[i].Position.Y), owner.Parallax) + new Vector3(owner.Deviation, 0);
                    res[i] = new Vector2(temp.X, temp.Y);
                }
                return new List<Vector2>(res);
            }
        }
        /// <summary>
        /// The mean of the four layered corners. For example, corners (0,0), (10,0), (10,20) and
        /// (0,20) give (5,10).
        /// </summary>
        public Vector2 AverageVertPos {
            get {
                Vector2 res = new Vector2();
                
                Vector3[] vars = VertsPos;
                foreach (Vector3 v in vars)
                    res += new Vector2(v.X, v.Y);
                res /= vars.Length;
                return res;
            }
        }
        public VertexPositionColorTexture[] SetVerts { get { return verts; } set { verts = value; } }
        /// <summary>
        /// The local origin carried through World, plus the XY of the owner's FinalPos.
        /// </summary>
        public override Vector2 TransformedPos { get {return Vector2.Transform(Vector2.Zero, World) + new Vector2(owner.FinalPos.X, owner.FinalPos.Y); } }
        public override Vector3 TranslatedPos { get { return LayeredPos; } }
        public Vector3 LayerPos { get { return MathFunctions.LayerTransformPos(owner.LayerCamera, Vector2.Zero, owner.Parallax) + new Vector3(owner.Deviation,0); } }
        /// <summary>
        /// Rotation about origin comes first; it is built only when rot is non-zero, otherwise the
        /// identity is used. Then comes scale, then translation to pos plus the frame deviation.
        /// For example, with scale (2,2), pos (100,50) and no rotation or deviation, corner (32,0)
        /// becomes (64,0) and then (164,50).
        /// </summary>
        public override Matrix World
        {
            get
            {
                Matrix res = Matrix.Identity;
                if (rot != Vector3.Zero)
                    res = MathFunctions.RotMatrixFromVec(rot, origin);
                res *= Matrix.CreateScale(new Vector3(scale, 1)) * Matrix.CreateTranslation(new Vector3(pos + CurrentFrame.Deviation, 0));
                return res;
            }
        }

        public bool IsReflection { get { return isReflection; } }

        /// <summary>
        /// Gets/Sets the dimensions of this TexturedPrimitive by CurrentAnimation.CurrentFrame.
        /// </summary>
        public Vector2 Dimensions
        {
            get { return CurrentAnimation.CurrentFrame.Dimensions; }
            set { CurrentAnimation.CurrentFrame.Dimensions = value; isChanged = true; }
        }

        /// <summary>
        /// Gets/Sets the texture coordinate of this TexturedPrimitive by CurrentAnimation.CurrentFrame.
        /// </summary>
        public Vector2 TexCoord
        {
            get { return CurrentAnimation.CurrentFrame.TextureCoordinate; }
            set { CurrentAnimation.CurrentFrame.TextureCoordinate = value; isChanged = true; }
        } 

        /// <summary>
        /// Creates a new instance of a TexturedPrimitive.
        /// </summary>
        /// <param name="ownerLayer">The layer that owns this TexturedPrimitive.</param>
        public TexturedPrimitive(Layer ownerLayer, Texture2D texture, Vector2 position, Vector2 scaling, Vector3 rotation, Rectangle textureRectangle)
        {
            // Builds one animation holding one frame made from texture and textureRectangle. The
            // setters that follow write to CurrentFrame, so this must happen first.
            animations = new List<FrameAnimation>();
            animations.Add(new FrameAnimation(0, true));
            animate = true;
            CurrentAnimation.AddFrame(new Frame(texture, new Vector2(textureRectangle.X, textureRectangle.Y), new Vector2(textureRectangle.Width, textureRectangle.Height), Vector2.Zero, 100, false, false));

            vertCol = new Vector4[4];
            verts = new VertexPositionColorTexture[4];
            for (int i = 0; i < 4; i++)
                vertCol[i] = Color.White.ToVector4();
            scale = scaling;
            rot = rotation;
            pos = position;
            animMul = 1.0f;
            owner = ownerLayer;
            // A null texture is replaced by MediaManager.DefaultTexture. ComputeUV maps that
            // texture across the whole quad whatever the rectangle.
            Texture = texture == null ? MediaManager.DefaultTexture : texture;
            Pos = position;
            // Assigned after Texture and marks the primitive as changed. The constructor builds no
            // vertices, so the first Update or ComputeVertices call fills them.
            TextureRect = textureRectangle;
            // An extra matrix applied after World when corners are placed.
            transform = Matrix.Identity;
        }

        public void OnChange()
        {
            isChanged = true;
        }

        public void AddFrame(Frame frame)
        {
            CurrentAnimation.AddFrame(frame);
        }

        /// <summary>
        /// Leaves reflection mode and rebuilds the vertices at once rather than waiting for Update.
        /// </summary>
        public void SetTexture(Texture2D texture, Vector2 uv, Vector2 dimensions)
        {
            isReflection = false;
            Texture = texture;
            TextureRect = new Rectangle((int)uv.X, (int)uv.Y, (int)dimensions.X, (int)dimensions.Y);
            ComputeVertices();
        }
        public void SetAlpha(byte alpha)
        {
            for (int i = 0; i < 4; i++)
                vertCol[i] = new Color(VertColors[i].R, VertColors[i].G, VertColors[i].B, alpha).ToVector4();
            isChanged = true;
        }
        public void SetVertColour(int index, Color col)
        {
            // An index of -1 colours all four corners. Any other value indexes vertCol directly,
            // so it must be 0..3.
            if (index == -1)
            {
                for (int i = 0; i < 4; i++)
                    vertCol[i] = col.ToVector4();
            }
            else
                vertCol[index] = col.ToVector4();
            isChanged = true;
        }

        public virtual void CloneInfo(TexturedPrimitive source)
        {
            // Transform and texture are written to this object's current frame before the
            // animation list is replaced with copies made by FrameAnimation.CloneInfo. Corner
            // colours and the reflection flag are not copied here.
            Pos = source.Pos;
            TextureRect = source.TextureRect;
            Rotation3D = source.Rotation3D;
            origin = source.origin;
            Scale = source.Scale;
            Texture = source.Texture;
            animations.Clear();
            for (int i = 0; i < source.animations.Count; i++)
            {
                FrameAnimation anim = new FrameAnimation(0, true);
                anim.CloneInfo(source.animations[i]);
                animations.Add(anim);
            }
        }
        public virtual void Update(float frametime)
        {
            // Reflection UVs depend on the camera, so they are recomputed on every update.
            if (isReflection) isChanged = true;

            // With Animate off, the animation is still updated, with zero time.
            CurrentAnimation.Update(Animate ? frametime * animMul : 0);
            if (!(isChanged || CurrentFrame.IsChanged)) return;

            // The frame's flag is cleared before rebuilding, so the same change does not trigger a
            // second rebuild.
            CurrentFrame.IsChanged = false;
            ComputeVertices();
        }
        public virtual void ComputeVertices()
        {
            // Positions come before UVs, and isChanged is cleared only after both are done.
            ComputePos();
            ComputeUV();
            isChanged = false;
        }
        protected virtual void ComputePos()
        {
            if (setVertsFromPosition)
            {
                // Corners start in local pixel space as (0,0), (W,0), (W,H) and (0,H) from the
                // frame's Dimensions, then pass through World and transform. A 32x32 frame at
                // scale 1 and pos (10,10) yields corners (10,10), (42,10), (42,42) and (10,42).
                verts[0].Position = new Vector3(0);
                verts[1].Position = new Vector3(Dimensions.X, 0, 0);
                verts[2].Position = new Vector3(Dimensions, 0);
                verts[3].Position = new Vector3(0, Dimensions.Y, 0);
                Matrix final = World * transform;
                for (int i = 0; i < 4; i++)
                {
                    verts[i].Color = new Color(vertCol[i]);
                    verts[i].Position = Vector3.Transform(verts[i].Position, final);
                }
            }
            else
                for (int i = 0; i < 4; i++)
                    verts[i].Color = new Color(vertCol[i]);
        }
        protected virtual void ComputeUV()
        {
            if (isReflection) SetReflectUV();
            else if (Texture == null) return;
            else
            {
                Vector2 offset = new Vector2(0);
                // Pixel rectangle to UVs. For a 256x128 texture, coordinate (64,32) and size
                // (32,32), uv1 is (0.25,0.25) and uv2 is (0.375,0.5). Here offset is zero, so it
                // has no effect.
                Vector2 uv1 = (CurrentAnimation.CurrentFrame.TextureCoordinate + offset) / TextureDimensions;
                Vector2 uv2 = uv1 + (Dimensions - offset) / TextureDimensions;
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
        /// <summary>
        /// Each corner starts from the layered position plus the frame's texture coordinate. Width
        /// is added for corners 1 and 2, and height for corners 2 and 3, matching the layout in
        /// ComputePos. The point is projected through the layer camera and divided by half the
        /// back-buffer size.
        /// </summary>
        protected virtual void SetReflectUV()
        {
            for (int i = 0; i < verts.Length; i++)
            {
                Vector2 pos = LayeredPos2D + CurrentFrame.TextureCoordinate;
                if (i == 1 || i == 2) pos.X += CurrentFrame.Dimensions.X;
                if (i == 2 || i == 3) pos.Y += CurrentFrame.Dimensions.Y;

                verts[i].TextureCoordinate = MathFunctions.Project(pos, owner.LayerCamera, RennoviaSettings.Display.BackBufferDimensions);
                verts[i].TextureCoordinate /= (RennoviaSettings.Display.BackBufferDimensions / 2);
            }
        }
        /// <summary>
        /// Every element is optional, and a missing one keeps the current value. Descendants
        /// searches the whole subtree, and FirstElement takes the first match.
        /// </summary>
        public override void Import(XElement node)
        {
            base.Import(node);
            XElement elm = RennoviaGlobal.FirstElement(node.Descendants("Pos"));
            if (elm != null)
                Pos = MathFunctions.Vector2FromString(elm.Value);

            elm = RennoviaGlobal.FirstElement(node.Descendants("Dimensions"));
            if (elm != null) Dimensions = MathFunctions.Vector2FromString(elm.Value);

            elm = RennoviaGlobal.FirstElement(node.Descendants("TexCoord"));
            if (elm != null) TexCoord = MathFunctions.Vector2FromString(elm.Value);

            elm = RennoviaGlobal.FirstElement(node.Descendants("Scale"));
            if (elm != null) Scale = MathFunctions.Vector2FromString(elm.Value);

            elm = RennoviaGlobal.FirstElement(node.Descendants("Origin"));
            if (elm != null) Origin = new Vector3(MathFunctions.Vector2FromString(elm.Value), 0);

            elm = RennoviaGlobal.FirstElement(node.Descendants("Origin3D"));
            // Read after Origin, so Origin3D wins when both are present.
            if (elm != null) Origin = MathFunctions.Vector3FromString(elm.Value);

            elm = RennoviaGlobal.FirstElement(node.Descendants("Colour"));
            if(elm != null) SetVertColour(-1, new Color(MathFunctions.Vector4FromString(elm.Value)));

            elm = RennoviaGlobal.FirstElement(node.Descendants("Rotation"));
            if (elm != null)
            {
                try
                {
                    rot = MathFunctions.Vector3FromString(elm.Value);
                }
                catch (FormatException)
                {
                    // Falls back to a single number, taken as the Z rotation, while keeping the
                    // current X and Y.
                    rot = new Vector3(rot.X, rot.Y, float.Parse(elm.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                }
            }
            IEnumerable<XElement> frameAnims = node.Descendants("FrameAnimation");
            bool overrided = false;
            foreach (XElement fElm in frameAnims) // override the default anim
            {
                // The first FrameAnimation element clears the existing list. If there are no such
                // elements, the current animations stay.
                if (!overrided)
                {
                    animations.Clear();
                    overrided = true;
                }
                FrameAnimation anim = new FrameAnimation(0, true);
                anim.Import(fElm);
                // Needs owner and its SceneManager to be set before Import.
                anim.RecreateTextures(owner.SceneManager.Media);
                animations.Add(anim);
            }
            

            // An empty name, from a missing element, and "null" both keep the current texture. It
            // is applied after the animations are imported, so it goes to the new current frame.
            string texName = "";
            elm = RennoviaGlobal.FirstElement(node.Descendants("Texture"));
            if (elm != null)
                texName = elm.Value;
            if (texName.Equals("reflection", StringComparison.CurrentCultureIgnoreCase))
                isReflection = true;
            else if (texName != "" && texName != "null")
                Texture = owner.SceneManager.Media.CreateTexture2DFromFile(texName);
        }

        /// <summary>
        /// Writes elements in the same names that Import reads, after the base class's output.
        /// </summary>
        public override void Export(XmlWriter writer)
        {
            base.Export(writer);
            writer.WriteElementString("Pos", Pos.ToString());
            writer.WriteElementString("TexCoord", TexCoord.ToString());
            writer.WriteElementString("Dimensions", Dimensions.ToString());
            writer.WriteElementString("Scale", scale.ToString());
            writer.WriteElementString("Origin", origin.ToString());
            writer.WriteElementString("Rotation", rot.ToString());
            // Only the first corner's colour is written; Import applies one colour to all four
            // corners.
            writer.WriteElementString("Colour", vertCol[0].ToString());
            // The null-texture case is checked before reflection, so a reflection primitive with
            // no texture writes no name.
            if (Texture == null) writer.WriteElementString("Texture", null);
            else if(isReflection) writer.WriteElementString("Texture", "Reflection");
            else writer.WriteElementString("Texture", Texture.Name);
            foreach (FrameAnimation anim in animations)
                anim.Export(writer);
        }

        /// <summary>
        /// Adds an animation.
        /// </summary>
        /// <param name="anim">The animation to add.</param>
        public void AddAnimation(FrameAnimation anim)
        {
            // Appends to the end, so the indices of existing animations, including currentAnim,
            // still point at the same animations.
            animations.Add(anim);
        }
        
        /// <summary>
        /// Removes an animation.
        /// </summary>
        /// <param name="anim">The animation to remove.</param>
        public void RemoveAnimation(FrameAnimation anim)
        {
            // currentAnim is not changed here, so after a removal it refers to whatever animation
            // now sits at that index.
            animations.Remove(anim);
        }

        /// <summary>
        /// Determines whether the animation is in the list of animations.
        /// </summary>
        /// <param name="anim">The animation to check.</param>
        /// <returns>True if this texture contains the animation; false otherwise.</returns>
        public bool ContainsAnimation(FrameAnimation anim)
        {
            return animations.Contains(anim);
        }
    }
}
