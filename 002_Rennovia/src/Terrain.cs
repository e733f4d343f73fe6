using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;
using System.Xml.Linq;
using System.Xml;
using System.Globalization;
using System.IO;

namespace Rennovia
{
    /// <summary>
    /// Physics layer. It holds every TerrainObject, pushes moving rectangles out of whatever they
    /// overlap, and applies gravity to them. Only RectangleTerrain objects are ever moved;
    /// triangles act as slopes.
    /// </summary>
    public class Terrain : Layer
    {
        // Where a rectangle is colliding
        protected const int collTypeTop = 0;
        protected const int collTypeBottom = 1;
        protected const int collTypeLeft = 2;
        protected const int collTypeRight = 3;
        public const float HillThreshold = 0.6f;

        protected List<TerrainObject> collTerrain;    //Global list for objects to check collision on

        /// <summary>
        /// Shared scratch value, valid only between the FindProjection call and its use in the same
        /// loop iteration.
        /// </summary>
        protected Vector2 projWorkVector;   //Global for computations (Projections mainly)
        
        /// <summary>
        /// Loaded from global.txt by SetVariables; stays 0 when the file cannot be read.
        /// </summary>
        protected float gravity;    //Rate of gravity between layers
        public float MaxGravity;
        public float Gravity { get { return gravity; } set { gravity = value; } }

        protected int vertCount;
        protected ObjectLayer objectLayer;

        public List<TerrainObject> CollisionObjects { get { return collTerrain; } }

        public Terrain(ObjectLayer characterLayer, SceneManager graphicsManager, Camera layerCam, int layerDepth, string layerName)
            : base(graphicsManager, Vector3.Zero, layerCam, layerDepth, layerName)
        {
            collTerrain = new List<TerrainObject>();
            postProcessable = false;
            instanceable = false;
            vertCount = 0;
            // Runs before Initialize, so both gravity values are set before the layer is used. An
            // unreadable file leaves them at 0.
            SetVariables();

            maxVerts = 1000;

            TimeMultiplier = 1f;
            objectLayer = characterLayer;
            Initialize();
        }

        /// <summary>
        /// Adds a collision object
        /// </summary>
        /// <param name="collObject">The object to add</param>
        public TerrainObject AddCollisionObject(TerrainObject collObject)
        {
            // The list is re-sorted after every add. List.Sort is not stable, so the order within
            // each group can change on each add.
            collTerrain.Add(collObject);

            // Sort collision objects to alternate pieces
            collTerrain.Sort(CollObjectSort);

            return collObject;
        }

        /// <summary>
        /// Removes the given collision object
        /// </summary>
        /// <param name="collObject">Object to remove</param>
        public void RemoveCollisionObject(TerrainObject collObject)
        {
            collTerrain.Remove(collObject);
        }

        /// <summary>
        /// Removes all the collision objects
        /// </summary>
        public void FlushTerrainObjects()
        {
            collTerrain.Clear();
        }

        /// <summary>
        /// Sorts the collision objects for more interesting collision response
        /// </summary>
        /// <param name="a">A terrain object</param>
        /// <param name="b">Another terrain object</param>
        /// <returns></returns>
        private static int CollObjectSort(TerrainObject a, TerrainObject b)
        {
            // false.CompareTo(true) is -1, so objects that are not RectangleTerrain (triangles)
            // sort first and are tested first in every scan.
            return (a is RectangleTerrain).CompareTo(b is RectangleTerrain);
        }

        /// <summary>
        /// Sets up the terrain for effects
        /// </summary>
        protected override void Initialize()
        {
            //Initialize effect for colour rendering
            shader = new Shader("standard.fx",sceneManager);
            shader.CurrentTechnique = shader.Techniques["StandardNT"];
            shader.ShaderCamera = camera;
        }
        /// <summary>
        /// Updates all objects in this layer
        /// </summary>
        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Performs all normal collision calculations
        /// </summary>
        public void UpdatePhysics()
        {
            UpdateOnlyObjects();            //Calculate collision
        }
        
        /// <summary>
        /// Checks if an object is collision with another
        /// </summary>
        /// <param name="o1">The check condition object</param>
        /// <param name="o2">The other object</param>
        /// <returns>True if it is colliding with, false if not</returns>
        public bool IsColliding(TerrainObject o1, TerrainObject o2)       //Checks if two objects are touching
        {
            return MathFunctions.IsColliding(o1.Vertices, o2.Vertices);   //Check it with the Main class' method
        }

        /// <summary>
        /// Check if a rectangle terrain object is colliding with the rest
        /// </summary>
        /// <param name="source">The source terrain object</param>
        /// <returns>The first object it finds it is colliding with</returns>
        public TerrainObject IsCollidingWithRest(RectangleTerrain source)                         //Performs SAT on all available facing objects for a collision eventuality
        {
            // Returns the first hit in list order, so triangles are found before rectangles.
            // Anything that is not a triangle is cast to RectangleTerrain.
            TerrainObject returnMe=null;
            for (int i = 0; i < collTerrain.Count; i++)
            {
                if (source != collTerrain[i] && collTerrain[i].IsActive && !collTerrain[i].AttachedToCharacter)                     //As long as they're not the same object, the other is active, and not an object attached to a character
                {
                    //Project each object into an axis, and find the axis of least violation
                    bool returnback = false;
                    if (collTerrain[i] is TriangleTerrain)
                        returnback = RectangleF.IsCollision(source.MainRect, (TriangleTerrain)collTerrain[i]);
                    else
                        returnback = RectangleF.IsCollision(source.MainRect, ((RectangleTerrain)collTerrain[i]).MainRect);
                    if (returnback)
                    {
                        returnMe = collTerrain[i];
                        break;
                    }
                }//End if (!=)
            }
            return returnMe;
        }

        /// <summary>
        /// Checks for the first collision between this rectangle source and the terrain
        /// </summary>
        /// <param name="source">The source to be checked</param>
        /// <returns>The first colliding terrain object</returns>
        public TerrainObject IsCollidingWithRest(RectangleF source)                         //Performs SAT on all available facing objects for a collision eventuality
        {
            TerrainObject returnMe = null;
            for (int i = 0; i < collTerrain.Count; i++)
            {
                if ( collTerrain[i].IsActive && !collTerrain[i].AttachedToCharacter)                     //As long as they're not the same object, the other is active, and not an object attached to a character
                {
                    //Project each object into an axis, and find the axis of least violation
                    bool returnBack=false;
                    if (collTerrain[i] is TriangleTerrain)
                        returnBack = RectangleF.IsCollision(source, (TriangleTerrain)collTerrain[i]);
                    else
                    {
                        RectangleF rect = ((RectangleTerrain)collTerrain[i]).MainRect;
                        // A rectangle equal to the source is treated as the source itself and
                        // skipped. This takes the place of the identity check used in the other
                        // overloads.
                        if (source == rect) continue;
                        returnBack = RectangleF.IsCollision(source, rect);
                    }
                    if (returnBack)
                    {
                        returnMe = collTerrain[i];
                        break;
                    }
                }//End if (!=)
            }
            return returnMe;
        }
        /// <summary>
        /// Determines if the terrain is colliding with the specific source
        /// </summary>
        /// <param name="source">The source object</param>
        /// <param name="vertices">The source rectangle vertices</param>
        /// <returns>The first colliding terrain object</returns>
        public TerrainObject IsCollidingWithRest(TerrainObject source, List<Vector2> vertices)                         //Performs SAT on all available facing objects for a collision eventuality
        {
            TerrainObject returnMe=null;
            for (int i = 0; i < collTerrain.Count; i++)
            {
                if (source != collTerrain[i] && collTerrain[i].IsActive && !collTerrain[i].AttachedToCharacter)                     //As long as they're not the same object, the other is active, and not an object attached to a character
                {
                    if (MathFunctions.IsColliding(vertices, collTerrain[i].Vertices))                   //Basic SAT
                    {
                        returnMe = collTerrain[i];
                        break;
                    }
                }//End if (!=)
            }
            return returnMe;
        }
        /// <summary>
        /// Determines which enemies are colliding with the given source rectangle
        /// </summary>
        /// <param name="source">The source rectangle</param>
        /// <returns>A list of enemy terrain objects colliding with the given source rectangle</returns>
        public List<TerrainObject> IsCollidingWithEnemies(RectangleF source)
        {
            List<TerrainObject> returnList = new List<TerrainObject>();
            for (int i = 0; i < collTerrain.Count; i++)
            {
                // Only live enemies count here: the owner must be active and not dead, and it is
                // cast to BipedalCharacter for the test. The TerrainObject overload below does not
                // check IsActive or IsDead.
                if (collTerrain[i].AttachedToCharacter
                    && collTerrain[i].OwnerCharacter != null
                    && !collTerrain[i].OwnerCharacter.IsHero
                    && collTerrain[i].OwnerCharacter.IsActive
                    && !collTerrain[i].OwnerCharacter.IsDead
                    && ((BipedalCharacter)collTerrain[i].OwnerCharacter).IsColliding(source)
                    )
                {
                    returnList.Add(collTerrain[i]);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Determines which enemies are colliding with the given source terrain object
        /// </summary>
        /// <param name="source">The source terrain object</param>
        /// <returns>A list of  enemy terrain objects colliding with the given source</returns>
        public List<TerrainObject> IsCollidingWithEnemies(TerrainObject source)
        {
            List<TerrainObject> returnList = new List<TerrainObject>();
            for (int i = 0; i < collTerrain.Count; i++)
            {
                if (collTerrain[i].AttachedToCharacter
                    && collTerrain[i].OwnerCharacter != null
                    && !collTerrain[i].OwnerCharacter.IsHero
                    && MathFunctions.IsColliding(source.Vertices, collTerrain[i].Vertices)
                    )
                {
                    returnList.Add(collTerrain[i]);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Determines which hero character the given terrain object is colliding with
        /// </summary>
        /// <param name="source">The source terrain object to check</param>
        /// <returns>A hero terrain object colliding with the given source</returns>
        public TerrainObject IsCollidingWithHero(TerrainObject source)
        {
            TerrainObject returnMe = null;
            for (int i = 0; i < collTerrain.Count; i++)
            {
                if (collTerrain[i].AttachedToCharacter
                    && collTerrain[i].OwnerCharacter!=null 
                    && collTerrain[i].OwnerCharacter.IsHero
                    && MathFunctions.IsColliding(source.Vertices, collTerrain[i].Vertices)
                    )
                {
                    returnMe = collTerrain[i];
                    break;
                }
            }
            return returnMe;
        }

        /// <summary>
        /// Assumes a hero's collision object is a RectangleTerrain. Returns the owning character
        /// rather than the object.
        /// </summary>
        public Character IsCollidingWithHero(RectangleF source)
        {
            for (int i = 0; i < collTerrain.Count; i++)
            {
                if (collTerrain[i].AttachedToCharacter
                    && collTerrain[i].OwnerCharacter != null
                    && collTerrain[i].OwnerCharacter.IsHero
                    && RectangleF.IsCollision(source, ((RectangleTerrain)collTerrain[i]).MainRect)
                    )
                {
                    return collTerrain[i].OwnerCharacter;
                }
            }
            return null;
        }

        /// <summary>
        /// Performs Collisions and updates all the terrain objects
        /// </summary>
        public void UpdateOnlyObjects()
        {
            //Check and resolve collision between objects
            foreach (TerrainObject collObject in collTerrain)
            {
                if (collObject is RectangleTerrain)
                {
                    // Only rectangles are updated and moved; other object types in the list are
                    // left as they are.
                    RectangleTerrain coll = (RectangleTerrain)collObject;

                    // Contacts are cleared before CheckSegments refills them for this frame.
                    // OnGround stays false until a bottom sensor touches something.
                    coll.Collisions.ResetCollisions();      //Reset Terrain collisions
                    coll.Update();

                    if (coll.IsActive && !coll.IsStatic && coll.CollisionEnabled)
                    {
                        bool projected = false;
                        coll.OnGround = false;
                        List<TerrainObject> collidesWith = GetCollidesWith(coll);
                        foreach (TerrainObject potentialCollision in collidesWith)
                        {

                            // The overlap is measured before CheckSegments, which can shift coll
                            // along a moving surface. The projection therefore reflects the
                            // position before that shift.
                            if (potentialCollision is RectangleTerrain)
                                projWorkVector = MathFunctions.FindProjection(coll.MainRect, ((RectangleTerrain)potentialCollision).MainRect);
                            else
                                projWorkVector = MathFunctions.FindProjection(coll, (TriangleTerrain)potentialCollision);

                            CheckSegments(coll, potentialCollision);

                            if (projWorkVector != Vector2.Zero)
                            {
                                // BottomObject may have just been set by CheckSegments. While
                                // standing on a slope, sideways pushes are ignored so the
                                // rectangle can move along it. Objects that ignore gravity are
                                // never pushed while on a slope.
                                bool triBR = coll.Collisions.BottomObject is TriangleTerrain;
                                if (triBR && Math.Abs(projWorkVector.X)>0)
                                    continue;
                                if (triBR &&coll.IgnoreGravity)
                                    continue;
                                // Negative Y pushes upward, since gravity adds to PosY. Non-solid
                                // objects only ever push upward, and never push a swimming
                                // character, so they can be entered from below.
                                if (potentialCollision.IsSolid || (projWorkVector.Y < 0 && !(coll.AttachedToCharacter && ((BipedalCharacter)coll.OwnerCharacter).States.Contains(State.Swimming))))              //If the object can't be travelled through...
                                {
                                    if (coll.Collisions.Any)
                                    {
                                        // Against a platform, an upward overlap of 6 is resolved
                                        // but one of 12 is not.
                                        if (potentialCollision.IsSolid || Math.Abs(projWorkVector.Y) <= 8)          //... and will trigger the move physics
                                        {   //If the potential collision object is not solid, only small overlaps are resolved (Platform)

                                            //  #### RESOLVING COLLISIONS BY COLLISION TYPE
                                            // coll=normal character, collObject=object it could possibly collide with
                                            // bool projected stops multiple collisions from occurring from one projection, telling them not to move the second time
                                            // this fixes the bug of two rectangles being squashed into one another forever
                                            bool skipCoz = !coll.Collisions.Bottom && projWorkVector.Y < 0;
                                            // Obvious, don't resolve if the projection's a platform and we're not on it
                                            if (!skipCoz)
                                            {
                                                // Cull everything above the calculation
                                                if (!coll.Collisions.Hill || triBR) // This fixes triangle terrain bugs with the hill detection system
                                                {
                                                    if (!projected)
                                                    {
                                                        // ******* THIS IS WHERE THE CHARACTER->OBJECT PROJECTION VECTOR IS ADDED TO THE CHARACTER
                                                        coll.Pos += projWorkVector;
                                                        projected = true;
                                                    }
                                                }
                                            }
                                        }//End if (!=)
                                    }//End if (coll.Collisions.Any)
                                }//End if (!collObject.IsItem&&collObject.IsSolid)
                            }//End if (!=)
                        } // End of object collision checking loop
                        // Perform Gravity for each character ticking
                        if (!coll.IgnoreGravity && !objectLayer.Paused)
                            PerformGravity(coll);
                    }
                }//End of checks for both objects!=other object type and !=both RectangleTerrain
            }//End of coll loop
        }
        /// <summary>
        /// Heavy slope checking method: checks if the check rectangles are in collision with the slopes
        /// </summary>
        /// <param name="coll">The first object (sense directions)</param>
        /// <param name="t">An object to check for collision with (direction pusher rectangle)</param>
        protected void CheckSegments(RectangleTerrain coll, TerrainObject t)
        {
            if (t is RectangleTerrain)
                CheckSegments(coll, (RectangleTerrain)t);
            else
                CheckSegments(coll, (TriangleTerrain)t);
        }
        /// <summary>
        /// Easy version of CheckSegments, where it only checks when it's not passing through the X range of the Triangle
        /// </summary>
        /// <param name="coll">The source rectangle terrain object</param>
        /// <param name="tri">The triangle terrain face</param>
        protected void CheckSegments(RectangleTerrain coll, TriangleTerrain tri)
        {
            // Slope contacts count only while the rectangle's centre X lies within the triangle's
            // X range. The !Bottom and !Top checks keep the first object recorded this frame.
            if (coll.MainRect.CentreX <= tri.MainRect.X2 && coll.MainRect.CentreX >= tri.MainRect.X)
            {
                if (!coll.Collisions.Bottom && RectangleF.IsCollision(coll.BottomRect, tri))
                {
                    coll.OnGround = true;
                    coll.Collisions.BottomObject = tri;
                    coll.Collisions.HillCheck = tri;
                }
                if (!coll.Collisions.Top && RectangleF.IsCollision(coll.TopRect, tri))
                {
                    coll.Collisions.TopObject = tri;
                    coll.Collisions.HillCheck = tri;
                }
            }
        }

        protected void CheckSegments(RectangleTerrain coll, RectangleTerrain rect)
        {
            // A platform counts as ground only if coll's bottom is no more than 4 below the
            // platform's top. With the platform top at 100, Y2 = 103 lands and Y2 = 105 does not.
            if (!coll.Collisions.Bottom && RectangleF.IsCollision(coll.BottomRect, rect.MainRect))
            {
                // If this object is not solid and the block we're checking is a platform, skip this collision if the row is too high
                if (!rect.IsSolid && coll.MainRect.Y2 > rect.MainRect.Y + 4)
                    return;
                // Moving surfaces carry the object by SurfaceDirection scaled by timeDelta on
                // every frame it rests on them.
                if (rect.UsingSurfaceDirection)
                    coll.Pos += rect.SurfaceDirection * timeDelta;
                coll.OnGround = true;
                coll.Collisions.BottomObject = rect;
            }
            
            // Begin Platform-Only collision checking
            if (!rect.IsSolid)
                return;
                
            if (!coll.Collisions.Top && RectangleF.IsCollision(coll.TopRect, rect.MainRect))
                coll.Collisions.TopObject = rect;
                
            // While standing on a slope, a block whose PosY is not above the slope's does not
            // register as a side contact.
            if (!coll.Collisions.Left && (coll.Collisions.BottomObject is TriangleTerrain && rect.PosY >= coll.Collisions.BottomObject.PosY ? false : RectangleF.IsCollision(coll.LeftRect, rect.MainRect)))
                coll.Collisions.LeftObject = rect;
            if (!coll.Collisions.Right)    // IsColliding() non-centralised method replacement
            { RectangleF r = coll.RightRect; if (coll.Collisions.BottomObject is TriangleTerrain && rect.PosY >= coll.Collisions.BottomObject.PosY ? false : RectangleF.IsCollision(r, rect.MainRect))
                coll.Collisions.RightObject = rect; }
            
        }

        /// <summary>
        /// Performs gravity; drops the provided collision quad if necessary
        /// </summary>
        /// <param name="coll">Object to give physics</param>
        protected void PerformGravity(TerrainObject coll)
        {
            //Gravity physics
            if (!coll.OnGround)
            {
                // Position moves by the current fall speed before the speed grows, using the
                // object layer's TimeDelta. The cap is checked before adding: with MaxGravity 10,
                // a speed of 9.8 and an increment of 0.5, the speed reaches 10.3 for one frame and
                // is set to 10 on the next. Landing resets it to 0.
                coll.PosY += coll.Gravity * objectLayer.TimeDelta;
                if (coll.Gravity < this.MaxGravity) coll.Gravity += gravity * objectLayer.TimeDelta;
                else
                    coll.Gravity = MaxGravity;
            }
            else
            {
                coll.Gravity = 0;
            }
        }

        /// <summary>
        /// Gets all objects the given row could be colliding with
        /// </summary>
        /// <param name="coll">The rectangle to find collisions against</param>
        /// <returns>All the objects the rectangle cold possibly be colliding with</returns>
        protected List<TerrainObject> GetCollidesWith(RectangleTerrain coll)
        {
            // Candidates exclude coll itself and any object that is inactive, attached to a
            // character or not interactable. Non-solid or non-climbable objects are also excluded
            // when coll ignores those. Triangles refresh HillCheck whenever the hill sensor
            // touches them, even without a main-rect overlap.
            List<TerrainObject> returnValue = new List<TerrainObject>();
            foreach (TerrainObject obj in collTerrain)
            {
                if (obj.IsActive && obj != coll && !obj.AttachedToCharacter && obj.Interactable)    // Remove uninteractable objects
                {
                    if (obj.IsSolid || !coll.IgnoreNotSolid)
                    {
                        if (obj.CanClimb || !coll.IgnoreNotClimbable)
                        {
                            if (obj is RectangleTerrain)
                            {
                                if (RectangleF.IsCollision(coll.MainRect, ((RectangleTerrain)obj).MainRect))
                                {
                                    returnValue.Add(obj);
                                }
                            }
                            else
                            {
                                bool mainCheck = RectangleF.IsCollision(coll.MainRect, (TriangleTerrain)obj);
                                if (mainCheck)
                                    returnValue.Add(obj);
                                if (!coll.Collisions.Hill && RectangleF.IsCollision( coll.HillCheck, (TriangleTerrain)obj))
                                    coll.Collisions.HillCheck = (TriangleTerrain)obj;
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        public void SetVariables()
        {
            string file = StringHelper.Home + @"Variables\global.txt";
            try
            {
                // Each of the first two lines is split on whitespace and its third token parsed,
                // so "gravity = 0.5" gives 0.5. A doubled space produces an empty token and shifts
                // the index. Only IOException is caught; a malformed number or a line with too few
                // tokens throws.
                TextReader tr = new StreamReader(StringHelper.FixPath(file));
                // read the file's entire contents into the text variable
                string text = tr.ReadToEnd();
                // obtain the text's line breaks
                string[] dataStrings = text.Split(new Char[] { '\n' });
                // if the text file has less than 2 lines, ignore it
                if (dataStrings.Length < 2) return;

                // read the gravity values from the first two lines
                gravity = float.Parse(dataStrings[0].Split(new char[0])[2], CultureInfo.InvariantCulture.NumberFormat);
                // If this line fails, gravity has already been changed.
                MaxGravity = float.Parse(dataStrings[1].Split(new char[0])[2], CultureInfo.InvariantCulture.NumberFormat);
                
                // Close the text file
                tr.Close();
            }
            catch (IOException) { }
        }

        /// <summary>
        /// Only prepares render state; nothing is drawn here.
        /// </summary>
        public override void Draw()
        {
            if (!visible) return;
            camera.Parallax = Vector3.Zero;
            sceneManager.ChangeBlendMode(Blend.InverseSourceAlpha);
            camera.World = Matrix.Identity;
            sceneManager.Graphics.Textures[0]=null;
            shader.ShaderCamera=camera;
            shader.SetCurrentTechnique("StandardNT");
        }

        /// <summary>
        /// Imports a node
        /// </summary>
        /// <param name="node">The node to import</param>
        /// <param name="map">The owner map</param>
        public void Import(XElement node, Map map)
        {
            // Any depth read by base.Import is overridden just below.
            base.Import(node);

            depth = int.MinValue;   //Can't be changed

            ownerMap = map;
            XElement myNode = node;

            //Rectangles
            IEnumerable<XElement> collNodes = myNode.Descendants("RectangleTerrain");
            // Descendants matches at any depth, so nested RectangleTerrain nodes are imported too.
            if (collNodes != null) //If there are RectangleTerrain
            {
                foreach (XElement n in collNodes) //Go through each RectangleTerrain object node
                {
                    RectangleTerrain rect = new RectangleTerrain(1, new Vector2(32, 32));
                    rect.Import(n);
                    AttachCollision(n,rect);

                    // Objects are added through the map rather than straight into collTerrain.
                    map.AddCollisionObject(rect);
                }//End foreach (RectangleTerrain Loop)
            }

            //Triangles
            collNodes = myNode.Descendants("TriangleTerrain");
            if (collNodes != null) //If there are TriangleTerrain
            {
                foreach (XElement n in collNodes) //Go through each TriangleTerrain object node
                {
                    TriangleTerrain tri = new TriangleTerrain(1, new Vector2(32), Orientation.BottomRight); 
                    tri.Import(n);
                    AttachCollision(n, tri);

                    map.AddCollisionObject(tri);
                }//End foreach (TriangleTerrain Loop)
            }
            postProcessable = false;
        }

        /// <summary>
        /// Exports the object
        /// </summary>
        /// <param name="writer">The output writer</param>
        /// <param name="terrainObjects">The terrain objects to be converted</param>
        public void Export(XmlWriter writer,List<TerrainObject> terrainObjects)
        {
            // The Physics element wraps the base layer data followed by every object in
            // CollisionObjects.
            writer.WriteStartElement("Physics");
            base.Export(writer);

            foreach (TerrainObject t in CollisionObjects)
                t.Export(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Collects data from the node and appends it to the terrainObject
        /// </summary>
        /// <param name="n">The node to collect transformable objects from</param>
        /// <param name="terrainObject">The object to be attached to</param>
        public void AttachCollision(XElement n, TerrainObject terrainObject)
        {
            IEnumerable<XElement> collNodes;
            collNodes = n.Descendants("TransformableObject");
            if (collNodes != null) //If there are transformable objects
            {
                TransformableObject t;
                foreach (XElement d in collNodes) //Go through each TransformableObject node
                {
                    // Each TransformableObject element's text is the key passed to Map.FindObject.
                    // The result is cast and attached to the terrain object.
                    t = (TransformableObject)Map.FindObject(d.Value);
                    terrainObject.AttachTransformableX(t);
                }//End foreach (TransformableObject Loop)
            }
        }//End AttachCollision

    }//End Terrain class

}
