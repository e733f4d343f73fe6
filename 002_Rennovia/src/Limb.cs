/*
 * A textured quad owned by a TweenActor that may hang from a parent limb, forming a transform
 * hierarchy. ComputePos chains the limb's matrices with the parent's and fills its four corner
 * vertices and bounding box. Update reruns that step only when the limb, its parent, the actor or
 * the current frame changed, and parents must update before children, an order that UpdateLimbSort
 * provides. Draw submits the corners as a two-triangle strip. Import and Export store depth and
 * parent name in XML.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Xml.Linq;

namespace Rennovia 
{
    //WARNING - just realised something really dumb, the pivot point of a limb is on its top left corner!
    public class Limb : Tile
    {
        protected Limb parent;

        protected Shader shader;

        protected SceneManager sceneManager;

        protected VertexPositionColorTexture[] drawVerts;

        protected Matrix workMat;

        /// <summary>
        /// Accumulated matrix: this limb's base World times its parent's wvpMat, rebuilt in
        /// ComputePos.
        /// </summary>
        protected Matrix wvpMat;

        /// <summary>
        /// Local rotation-then-translation times transform, chained through the ancestors; children
        /// read it in TranslatedPos and InheritMatrix.
        /// </summary>
        protected Matrix inheritMat;

        protected int depth;

        /// <summary>
        /// Set during the update in which this limb recomputed, so children updated after it in the
        /// same pass recompute too; cleared on the next update with no change.
        /// </summary>
        protected bool updateChildren;

        /// <summary>
        /// Parent name read from XML; ParentName returns it only while no parent limb is set.
        /// </summary>
        private string parentName;

        protected Vector2 lowestPoint;
        protected Vector2 highestPoint;
        protected Vector2 centre;
        public Vector2 LowestPoint { get { return lowestPoint; } }
        public Vector2 HighestPoint { get { return highestPoint; } }
        public Vector2 Centre { get { return centre; } }

        /// <summary>
        /// Casts the owning layer; a layer that is not a TweenActor throws InvalidCastException
        /// here and in every member that uses this property.
        /// </summary>
        public TweenActor ParentActor
        {
            get { return (TweenActor)this.owner; }
        }

        public Limb ParentLimb 
        {
            get { return this.parent; }

            // Marks the limb changed so the next Update rebuilds its matrices against the new
            // parent.
            set 
            {   
                this.parent = value;
                this.isChanged = true;
            }
        }

        public int Depth 
        {
            get { return this.depth; }
            // Changing depth re-sorts the actor's limbs at once, so the owner must already be a
            // TweenActor, including during Import.
            set 
            {
                this.depth = value;
                this.ParentActor.SortLimbs();
            }
        }

        public string ParentName
        {
            get
            {
                if (this.parent != null)
                {
                    return this.parent.Name;
                }
                return this.parentName;
            }
        }

        /// <summary>
        /// The parent's world matrix
        /// </summary>
        public Matrix ParentMatrix
        {
            get
            {
                if (this.ParentLimb != null)
                {
                    return this.ParentLimb.World;
                }
                return Matrix.Identity;
            }
        }

        public Matrix InheritMatrix
        {
            get
            {
                if (this.ParentLimb != null)
                {
                    return this.ParentLimb.inheritMat;
                }
                return Matrix.Identity;
            }
        }

        /// <summary>
        /// Rotation from rot about origin followed by translation to pos; in XNA's row-vector order
        /// the rotation is applied first.
        /// </summary>
        protected Matrix childMat
        {
            get
            {
                return MathFunctions.RotMatrixFromVec(this.rot, this.origin) * Matrix.CreateTranslation(new Vector3(this.pos, 0f));
            }
        }

        public override Matrix World
        {
            get
            {
                return this.wvpMat * this.transform * this.ParentActor.World; //transform is the rotation of each dot.
            }
        }

        /// <summary>
        /// Composes the limb's own rotation with each ancestor's by recursion; a root returns only
        /// its own.
        /// </summary>
        public override Matrix RotationMat
        {
            get
            {
                Matrix temp = base.RotationMat;
                if (this.parent == null)
                {
                    return temp;
                }    
                
                return temp * this.parent.RotationMat;
            }
        }

        public override Matrix Translation
        {
            get
            {
                Matrix temp = Matrix.CreateTranslation(new Vector3(this.pos, 0f));
                if (this.parent == null)
                {
                    return temp;
                }     
                return temp * this.parent.Translation;
            }
        }

        /// <summary>
        /// A root uses its layered position. A child places the origin through the parent's
        /// inherited matrix and its own translation, then offsets the result by the owner's final
        /// position.
        /// </summary>
        public override Vector3 TranslatedPos 
        {
            get
            {
                if (this.parent == null)
                {
                    return this.LayeredPos;
                }
                return Vector3.Transform(Vector3.Zero
                    , parent.inheritMat * base.Translation) + this.owner.FinalPos;
            }
        }

        public override Vector2 TransformedPos
        {
            get
            {
                return Vector2.Transform(Vector2.Zero, this.World);
            }
        }

        /// <summary>
        /// In editor mode each transform setter writes the new pose into the current frame, so
        /// editing a limb edits the animation.
        /// </summary>
        public override Vector2 Pos
        {
            get { return base.Pos; }
            set 
            {
                base.Pos = value;
                if (TweenAnimation.IsEditor)
                {
                    this.SetEditorAnimValues();
                }
            }
        }

        public override Vector3 Rotation3D
        {
            get { return base.Rotation3D; }
            set 
            {
                base.Rotation3D = value;
                if (TweenAnimation.IsEditor)
                {
                    this.SetEditorAnimValues();
                }
            }
        }

        public override Vector2 Scale
        {
            get { return base.Scale; }
            set
            {
                base.Scale = value;
                if (TweenAnimation.IsEditor)
                {
                    this.SetEditorAnimValues();
                }
            }
        }

        /// <summary>
        /// Updates every entry of the current frame whose SourceLimb is this limb; other frames are
        /// left untouched.
        /// </summary>
        protected void SetEditorAnimValues()
        {
            foreach (TweenLimbInfo i in this.ParentActor.CurrentAnim.CurrentFrame.TweenTiles)
            {
                if (i.SourceLimb == this)
                {
                    i.Pos = this.Pos;
                    i.Rot = this.Rotation3D;
                    i.Scale = this.Scale;
                }
            }
        }

        public Limb(SceneManager renderer, Layer ownerActor, Limb parentLimb, Texture2D texture,
            Vector2 position, Vector3 rotation, Vector2 scaling, Rectangle textureRectangle) 
            : base(ownerActor, texture, textureRectangle, position, Vector3.Zero, scaling, rotation, false, false)
        {
            this.parent = parentLimb;
            this.sceneManager = renderer;
            this.rot = rotation;
            this.shader = owner.Shader;
            this.updateChildren = false;
            this.drawVerts = new VertexPositionColorTexture[6];
        }

        public override void Update(float frametime)
        {
            // A parent's updateChildren only takes effect if the parent was updated earlier in the
            // same pass.
            if (this.isChanged || (this.parent != null && this.parent.updateChildren) || this.ParentActor.IsChanged
                || CurrentFrame.IsChanged)
            {
                this.ComputeVertices();
                this.CurrentFrame.IsChanged = false;
                this.updateChildren = true;
                this.isChanged = false;
            }
            else
            {
                // An unchanged limb clears its flag, so its children stop recomputing from the
                // next pass on.
                if (!this.isChanged && this.updateChildren)
                {
                    this.updateChildren = false;
                }
            }
        }
     
        public void Draw()
        {
            this.sceneManager.Graphics.Textures[0] = Texture;
            this.shader.ShaderCamera.World = this.owner.LayerCamera.World;
                               
            this.sceneManager.Graphics.RasterizerState = RasterizerState.CullNone;
            this.sceneManager.Graphics.SetVertexBuffer(null); //required before the apply or it'll freak out
            
            // Corners from ComputePos are 0=(0,0), 1=(w,0), 2=(w,h), 3=(0,h). The order 3,2,0,1
            // yields the strip triangles (0,h),(w,h),(0,0) and (w,h),(0,0),(w,0), which together
            // cover the rectangle.
            drawVerts[0] = this.verts[3];
            drawVerts[1] = this.verts[2];
            drawVerts[2] = this.verts[0];
            drawVerts[3] = this.verts[1];
                       
            this.shader.DrawUserPrimitives<VertexPositionColorTexture>(drawVerts, PrimitiveType.TriangleStrip, 2);
        }

        /// <summary>
        /// Replaces the position with its offset from the parent, then stores that offset as the
        /// position in every frame of every animation that has an entry for this limb.
        /// </summary>
        public void SetDeviation()
        {
            this.Pos = this.ComputeDeviation();

            TweenLimbInfo limInfo;
            foreach (TweenAnimation i in this.ParentActor.Anims)
            {
                foreach (TweenFrame j in i.FrameList)
                {
                    limInfo = j.InfoForLimb(this);
                    if (limInfo != null)
                    {
                        limInfo.Pos = this.Pos;
                    }
                }
            }
                   
        }

        /// <summary>
        /// Root limbs get zero. Example: pos (50,20) with a parent TransformedPos of (30,10) gives
        /// (20,10).
        /// </summary>
        protected Vector2 ComputeDeviation()
        {
            if (this.parent == null)
                return Vector2.Zero;

            return this.pos - this.parent.TransformedPos;
        }

        protected override void ComputePos() 
        {
            // Both matrices are chained with the parent's current values, so the parent must
            // already have run ComputePos in this pass.
            this.inheritMat = this.childMat * this.transform;

            wvpMat = base.World;

            if (this.parent != null)
            {
                wvpMat *= this.parent.wvpMat;
                this.inheritMat *= this.parent.inheritMat;
            }
            
            Matrix mat = this.World;

            verts[0].Position = Vector3.Transform(new Vector3(0f), mat);
            verts[1].Position = Vector3.Transform(new Vector3(this.Dimensions.X, 0f, 0f), mat);
            verts[2].Position = Vector3.Transform(new Vector3(this.Dimensions, 0f), mat);
            verts[3].Position = Vector3.Transform(new Vector3(0f, this.Dimensions.Y, 0f), mat);

            #region SillyAlgorithmForFindingLowestAndHighestPoints

            // The sentinels ensure the first vertex replaces both bounds. Example: x values 2 and
            // 8 with y values 1 and 5 give lowest (2,1), highest (8,5) and centre (5,3).
            this.lowestPoint = new Vector2(float.MaxValue, float.MaxValue);
            this.highestPoint = new Vector2(float.MinValue, float.MinValue);

            for (int k = 0; k < 4; k++)
            {   
                if (this.verts[k].Position.X < lowestPoint.X)
                {
                    lowestPoint.X = verts[k].Position.X;
                }
                if (this.verts[k].Position.Y < lowestPoint.Y)
                {
                    lowestPoint.Y = verts[k].Position.Y;
                }
                if (this.verts[k].Position.X > highestPoint.X)
                {
                    highestPoint.X = verts[k].Position.X;
                }
                if (this.verts[k].Position.Y > highestPoint.Y)
                {
                    highestPoint.Y = verts[k].Position.Y;
                }
                this.verts[k].Color = new Color(this.vertCol[k]);
            }
            this.centre = new Vector2((lowestPoint.X + highestPoint.X) / 2, 
                (highestPoint.Y + lowestPoint.Y) / 2);
            #endregion
        }

        /// <summary>
        /// Sorts by depth ascending; equal depths fall back to name order, so ties resolve the same
        /// way each time.
        /// </summary>
        public static int DrawLimbSort(Limb x, Limb y)
        {
            if (x.depth == y.depth)
            {
                return x.name.CompareTo(y.name);
            }
            return x.depth.CompareTo(y.depth);
        }

        /// <summary>
        /// Orders limbs by number of ancestors, roots first. When both have parents it recurses on
        /// the parents; otherwise false sorts before true. Example: root vs child gives -1, and
        /// child vs grandchild recurses to root vs child, also -1. Limbs at the same level compare
        /// equal.
        /// </summary>
        public static int UpdateLimbSort(Limb x, Limb y)
        {
            bool xIsParent = x.parent != null;
            bool yIsParent = y.parent != null;
            if (xIsParent)
            {
                if (yIsParent)
                {
                    return UpdateLimbSort(x.parent, y.parent);
                }
            }
            
            return xIsParent.CompareTo(yIsParent);
        }

        public override void Import(XElement node)
        {
            base.Import(node);

            XElement Element = node;

            XElement childElement;

            // Descendants searches at any nesting level; a null result leaves the field unchanged.
            childElement = RennoviaGlobal.FirstElement(Element.Descendants("Parent"));
            if (childElement != null)
            {
                this.parentName = childElement.Value;
            }

            childElement = RennoviaGlobal.FirstElement(Element.Descendants("Depth"));
            if (childElement != null)
            {
                // Convert.ToInt32 throws on non-numeric text, and setting the Depth property also
                // re-sorts the actor's limbs.
                this.Depth = Convert.ToInt32(childElement.Value);
            }
        }

        public override void Export(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Limb");

                base.Export(writer);
                
                writer.WriteElementString("Depth", this.depth.ToString());

                // The parent is stored by name only, matching what Import reads back into
                // parentName.
                if (this.parent != null)
                {
                    writer.WriteElementString("Parent", this.parent.name);
                }
           
            writer.WriteEndElement();
        }
    }
}
