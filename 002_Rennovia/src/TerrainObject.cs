using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Xml.Linq;
using System.Xml;

using System.Globalization;

namespace Rennovia
{
    public abstract class TerrainObject : Entity2D, Rotatetable, Xmlable
    {
        #region Properties
        protected Vector2 surfaceDirection;
        protected VertexPositionColor[] drawVerts;

        protected float surfaceSpeed;

        //Just the mass, not performance-related.
        protected float mass;

        //How rotated the 2d polygon is, which is a flat tilt along the z axis.
        protected float rotation;

        //The 3d entities that are attached to this terrain.
        //Just decoration.
        protected List<TransformableObject> attachedTransformable;
        bool attachedToCharacter;

        //We have collision against one another.
        protected bool collisionEnabled;

        //This entity will not recieve gravity, ever.
        bool ignoreGravity;

        //Things move around this object.
        protected bool isStatic;

        protected bool hasChanged;

        //This terrain can be interacted with.
        protected bool interactable;

        //edges will be created instead of sensors.
        protected bool isSolid;

        //The characters feet are on me.
        protected bool onGround;

        protected bool canClimb;

        //Do not involve myself when collision checking against not-solid terrain.
        protected bool ignoreNotSolid;

        protected float explosiveness;

        protected int collisionCategory;

        //The verts used to make each edge and the vertices of a terrain.
        protected List<Vector2> verts;

        //How fast the object is sucked towards the ground.
        protected float gravity;
        #endregion

        #region Get Set

        /// <summary>
        /// Whether or not we can collide with other terrain.
        /// </summary>
        public bool CollisionEnabled
        {
            get { return collisionEnabled; }
            set { collisionEnabled = value; }
        }

        public bool OnGround { get { return onGround; } set 
        { 
            if(value != onGround) onGround = value;
        } }

        /// <summary>
        /// Are we standing on the same piece of terrain currenty?
        /// If yes then don't do collision checking against wall.
        /// </summary>
        protected Collisions collisions;
        public Collisions Collisions { get { return collisions; } }

        public bool AttachedToCharacter
        {
            get { return attachedToCharacter; }
            set { attachedToCharacter = value; }
        }

        /// <summary>
        /// Setting Interactable always clears CanClimb, whichever value is assigned.
        /// </summary>
        public bool Interactable { get{return interactable;} set{interactable = value; CanClimb = false;} }

        public float Explosiveness { get { return explosiveness; } set { explosiveness = value; } }

        /// <summary>
        /// We can be climbed.
        /// </summary>
        public bool CanClimb { get { return canClimb; } set { canClimb = value; } }

        public bool IgnoreNotSolid { get { return ignoreNotSolid; } set { ignoreNotSolid = value; } }
        public bool IgnoreNotClimbable { get; set; }

        public List<TransformableObject> AttachedTransformables { get { return attachedTransformable; } }

        public bool IsStatic { get { return isStatic; } set { isStatic = value; } }

        /// <summary>
        /// Using a manually set surface direction.
        /// </summary>
        public bool UsingSurfaceDirection { get; set; }

        /// <summary>
        /// We will have ground.
        /// </summary>
        public bool IsSolid { get { return isSolid; } set { isSolid = value; } }

        private Character ownerCharacter;
        public Character OwnerCharacter { get { return ownerCharacter; } set { ownerCharacter = value; } }

        public int CollisionCategory { get { return collisionCategory; } set { collisionCategory = value; } }

        public float Gravity { get { return gravity; } set { gravity = value; } }
        public float SurfaceSpeed { get { return surfaceSpeed; } }

        public float Mass { get { return mass; } set { mass = value; } }
        public bool IgnoreGravity { get { return ignoreGravity; } set { ignoreGravity = value; } }

        public List<Vector2> Vertices { get { return verts; } }
        //A position in the game world where the top left of this object is placed.
        public override Vector2 Pos { get { return base.Pos; } set { base.Pos = value; this.hasChanged = true; } }
        /// <summary>
        /// The direction the surface of this terrain moves a character.
        /// This is what allows moving terrian to push a character,
        /// and also move in tandem.
        /// </summary>
        public Vector2 SurfaceDirection { get { return surfaceDirection; } set { surfaceDirection = value;
        // Assigning Vector2.Zero switches UsingSurfaceDirection back off.
        this.UsingSurfaceDirection = (value != Vector2.Zero);
        } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        #endregion

        public abstract Matrix World { get;}
        public abstract Vector3 Origin { get;}

        /// <summary>
        /// By default a terrain ignores gravity, is static, solid, climbable and interactable.
        /// drawVerts stays null until CreatePhysicalEntities runs.
        /// </summary>
        public TerrainObject(int bodyMass)
        {
            mass = bodyMass;

            //Init all variables.
            surfaceDirection = Vector2.Zero;
            surfaceSpeed = 0;
            ignoreGravity = true;
            enabled = true;
            isStatic = true;
            isSolid = true;
            canClimb = true;
            interactable = true;

            //We can collide.
            collisionEnabled = true;

            ignoreNotSolid = false;

            //Make this true to configure clinamble edge.
            IgnoreNotClimbable = false;

            attachedTransformable = new List<TransformableObject>();
            explosiveness = 1.0f;

            collisions = new Collisions();


        }

        public bool IsColliding(TerrainObject t)
        {
            if (!enabled) return false;
            return true;
        }

        /// <summary>
        /// Get the index of the beginning vertex position of a colliding edge.
        /// Usually you pass vertex data from a collider body.
        /// If -1 is returned, there is no collision.
        /// </summary>
        /// <param name="vectors"></param>
        /// <returns></returns>
        public int FindCollidingEdge(List<Vector2> vectors, ref List<Vector2> edgeVerts)
        {
            // The same four-point list is reused for every edge and handed out on a hit, so the
            // caller gets this exact list. Points 0 and 1 are the edge; point 2 is the start moved
            // one unit in X, point 3 is the end moved one unit in Y. Edge (0,0)-(10,0) gives
            // (0,0),(10,0),(1,0),(10,1).
            List<Vector2> testVerts = new List<Vector2>(new Vector2[4]);

            for (int i = 0; i < Vertices.Count; i++)
            {
                // The modulo wraps the last vertex back to 0, so the closing edge is tested too.
                // With no vertices the loop never runs and -1 is returned.
                int nextIndex = (i + 1) % Vertices.Count;

                testVerts[0] = verts[i];
                testVerts[1] = verts[nextIndex];

                testVerts[2] = testVerts[0];
                testVerts[2] = new Vector2(testVerts[2].X + 1, testVerts[2].Y);

                testVerts[3] = testVerts[1];
                testVerts[3]= new Vector2(testVerts[3].X, testVerts[3].Y + 1f);

                // The first colliding edge in vertex order wins, not the nearest one.
                if (MathFunctions.IsColliding2(vectors, testVerts))
                {
                    edgeVerts = testVerts;
                    return i;
                }
            }

            return -1;
        }

        public int FindCollidingEdgeVertical(List<Vector2> vectors, ref List<Vector2> edgeVerts)
        {
            List<Vector2> testVerts = new List<Vector2>(new Vector2[4]);

            for (int i = 0; i < Vertices.Count; i++)
            {
                int nextIndex = (i + 1) % Vertices.Count;

                testVerts[0] = verts[i];
                testVerts[1] = verts[nextIndex];

                //A polygon can be pretty big.
                testVerts[2] = testVerts[0];
                testVerts[2] = new Vector2(testVerts[2].X + 1, testVerts[2].Y);

                testVerts[3] = testVerts[1];
                testVerts[3] = new Vector2(testVerts[3].X, testVerts[3].Y + 1f);

                //Edge must be vertical
                if (Math.Abs(Vector2.Normalize(verts[nextIndex] - verts[i]).Y) < 0.75)
                    continue;

                if (MathFunctions.IsColliding2(vectors, testVerts))
                {
                    edgeVerts = testVerts;
                    return i;
                }
            }

            return -1;
        }

        public int FindCollidingEdgeHorizontal(List<Vector2> vectors, ref List<Vector2> edgeVerts)
        {
            List<Vector2> testVerts = new List<Vector2>(new Vector2[4]);

            for (int i = 0; i < Vertices.Count; i++)
            {
                int nextIndex = (i + 1) % Vertices.Count;

                testVerts[0] = verts[i];
                testVerts[1] = verts[nextIndex];

                //A polygon can be pretty big.
                testVerts[2] = testVerts[0];
                testVerts[2] = new Vector2(testVerts[2].X + 1, testVerts[2].Y);

                testVerts[3] = testVerts[1];
                testVerts[3] = new Vector2(testVerts[3].X, testVerts[3].Y + 1f);

                //Edge must be horizontal
                if (Math.Abs(Vector2.Normalize(verts[nextIndex] - verts[i]).Y) > 0.6f)
                    continue;

                if (MathFunctions.IsColliding2(vectors, testVerts))
                {
                    edgeVerts = testVerts;
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Get the edge direction.
        /// </summary>
        /// <param name="index">The index of the FIRST vertex in the edge.</param>
        /// <returns></returns>
        public Vector2 FindEdgeDir(int index)
        {
            // Only the next index wraps, so index must already be in 0..Count-1. For the last
            // index the edge runs back to vertex 0.
            int nextIndex = (index + 1) % Vertices.Count;
            Vector2 dir = verts[nextIndex] - verts[index];
            return Vector2.Normalize(dir);
        }

        /// <summary>
        /// Find the edge dir, has less precision but is good enough for collision purposes.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Vector2 FindEdgeDirLeftIndex(int index)
        {
            int nextIndex = (index + 1) % Vertices.Count;
            Vector2 dir = verts[nextIndex] - verts[index];
            // Flipping to non-negative X makes the direction point right whatever the winding. A
            // purely vertical edge has X of 0 and keeps its sign.
            if (dir.X < 0) dir *= -1;
            return Vector2.Normalize(dir);
        }

        /// <summary>
        /// Turns an edge index into an index of the left-most vertex in the edge.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int FindLeftVertFromEdge(int index)
        {
            int nextIndex = (index + 1) % Vertices.Count;
            // When both X values are equal, the next index is returned.
            if (verts[index].X < verts[nextIndex].X)
                return index;
            else return nextIndex;
        }

        /// <summary>
        /// The line direction of the nearest edge from this terrain that a position is closest to.
        /// </summary>
        /// <param name="vectors">The vertices of the character to check.</param>
        /// <param name="toRight">If it is a tie in checking distance, we will choose the edge the character is closer to looking at for direction</param>
        /// <returns></returns>
        public Vector2 EdgeDirection(List<Vector2> vectors, bool toRight) 
        { 
            if (!enabled) 
                return Vector2.Zero;

            // An unrotated rectangle returns (1,0) without any edge test.
            if (this is RectangleTerrain && Rotation == 0)
                return new Vector2(1, 0);

            // vertList is only assigned on a hit, so it stays null when no horizontal edge
            // collides and the result falls back to (1,0).
            List<Vector2> vertList = null;
            FindCollidingEdgeHorizontal(vectors, ref vertList);

            if (vertList == null)
                return new Vector2(1, 0);

            Vector2 vec = Vector2.Normalize(vertList[1] - vertList[0]);
            if (vec.X < 0)
                vec *= -1;

            return vec;
        }

        /// <summary>
        /// Copy a source to this terrain.
        /// </summary>
        /// <param name="source"></param>
        public virtual void Copy(TerrainObject source)
        {
            isStatic = source.IsStatic;
            mass = source.Mass;
            // Only static state, mass and rotation are copied; solidity, climbing and attachments
            // are left as they are.
            Rotation = source.Rotation;
        }

        /// <summary>
        /// Rotation in a 3d vector, only z rotation matters.
        /// </summary>
        public Vector3 Rotation3D { get { return new Vector3(0, 0, Rotation); } set { Rotation = value.Z; } }

        /// <summary>
        /// The origin of the terrain, which is the pos, plus the origin.
        /// </summary>
        public Vector3 TransformedOrigin { get { return new Vector3(Pos, 0) + Origin; } }

        protected virtual void CreatePhysicalEntities(float mass)
        {
            // drawVerts is sized from verts.Count at this moment. ComputeVertices indexes verts by
            // this length, so verts must not shrink below it afterwards.
            drawVerts = new VertexPositionColor[verts.Count];

            for (int i = 0; i < drawVerts.Length; i++)
                drawVerts[i].Color = new Color(0, 100, 255,100);
        }

        public virtual void Draw(Shader shader)
        {
            // Only a translation by Pos is applied; rotation is not part of this world matrix.
            shader.ShaderCamera.World = Matrix.CreateTranslation(new Vector3(Pos, 0));
        }

        public virtual void ComputeVertices()
        {
            for (int i = 0; i < drawVerts.Length; i++)
            {
                Vector3 pos = new Vector3(verts[i], 0);
                drawVerts[i].Position = pos;
            }
        }

        public virtual void Update()
        {
            // Pos marks hasChanged, so draw vertices are rebuilt at most once per Update, however
            // many moves happened before it.
            if (hasChanged)
            {
                ComputeVertices();
                hasChanged = false;
            }

            // Attached objects get World on every Update, whether or not anything changed.
            foreach (TransformableObject t in attachedTransformable)
                t.Transform = World;
        }

        /// <summary>
        /// Add a 3d entity to attach to this terrain.
        /// Only used for decoration (for now).
        /// </summary>
        /// <param name="t"></param>
        public void AttachTransformable(TransformableObject t)
        {
            if (t == null) return;

            attachedTransformable.Add(t);
            IsStatic = false;
            // The position becomes relative to the terrain. A terrain at (100,50) turns an object
            // at (120,60) into (20,10).
            t.Pos -= Pos;
        }

        public void AttachTransformableX(TransformableObject t)
        {
            if (t == null) return;

            // Unlike AttachTransformable, the position is left as is, so it must already be
            // relative to the terrain. Both variants make the terrain non-static.
            attachedTransformable.Add(t);
            IsStatic = false;
        }

        public void DetachTransformable(TransformableObject t)
        {
            if (t == null) return;

            attachedTransformable.Remove(t);
            // The transform is reset, but Pos keeps the relative value set when it was attached.
            t.Transform = Matrix.Identity;
        }

        public void FlushTransfomables()
        {
            // Transforms and IsStatic are left untouched by clearing.
            attachedTransformable.Clear();
        }

        /// <summary>
        /// Every element is optional; a missing one keeps the current value. Descendants searches
        /// the whole subtree, so the first match in document order is used, even from a nested
        /// child.
        /// </summary>
        public override void Import(XElement node)
        {
            base.Import(node);

            XElement currentNode = node;
            XElement xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("Pos"));
            if (xmlPos != null)
                Pos = MathFunctions.Vector2FromString(xmlPos.Value);

            xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("Mass"));
            if (xmlPos != null)
                Mass = float.Parse(xmlPos.Value, CultureInfo.InvariantCulture.NumberFormat);

            xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("Rotation"));
            if (xmlPos != null)
                Rotation3D = MathFunctions.Vector3FromString(xmlPos.Value);

            xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("IsStatic"));
            if (xmlPos != null)
                IsStatic = Convert.ToBoolean(xmlPos.Value);

            xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("IsSolid"));
            if (xmlPos != null)
                IsSolid = Convert.ToBoolean(xmlPos.Value);

            xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("Explosiveness"));
            if (xmlPos != null)
                explosiveness = float.Parse(xmlPos.Value, CultureInfo.InvariantCulture.NumberFormat);

            xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("CanClimb"));
            if (xmlPos != null)
                CanClimb = Convert.ToBoolean(xmlPos.Value);
        }

        public override void Export(XmlWriter writer)
        {
            base.Export(writer);
            // Pos and Rotation use the default ToString, unlike the invariant-culture numbers
            // below.
            writer.WriteElementString("Pos", Pos.ToString());
            writer.WriteElementString("Mass", Mass.ToString(CultureInfo.InvariantCulture.NumberFormat));
            writer.WriteElementString("Rotation", Rotation3D.ToString());
            writer.WriteElementString("IsStatic", IsStatic.ToString());
            writer.WriteElementString("IsSolid", IsSolid.ToString());
            writer.WriteElementString("Explosiveness", explosiveness.ToString(CultureInfo.InvariantCulture.NumberFormat));
            writer.WriteElementString("CanClimb", CanClimb.ToString());
            // Attached object names are written, but Import reads no TransformableObject elements.
            foreach (TransformableObject transform in attachedTransformable)
                writer.WriteElementString("TransformableObject", transform.Name);

        }
    }
}
