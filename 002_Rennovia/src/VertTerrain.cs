/*
 * Holds a closed polygon of 2D vertices as terrain, draws it edge by edge as thin quads, and saves
 * or loads it as XML. The constructors and SetVerts copy vertices into the verts list and then
 * allocate a shared four-vertex buffer through CreatePhysicalEntities. DrawLines and
 * ComputeVertices both write positions into that buffer, so it must exist before either runs.
 * Import reads Mass before the vertex list so SetVerts receives the imported mass, and Export
 * writes vertices as the Vertex elements that Import parses back.
 */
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
    /// <summary>
    /// Starting point is always (0,0,0)
    /// </summary>
    public class VertTerrain : TerrainObject
    {
        /// <summary>
        /// Reference point whose angle to each vertex drives SortVerts.
        /// </summary>
        Vector2 centre;
        public override Vector3 Origin
        {
            get { return Vector3.Zero; }
        }

        public override Matrix World
        {
            get
            {
                Matrix world = Matrix.Identity;
                // Rotation is converted to degrees before the matrix is built; rotation is
                // multiplied in before translation, so the shape turns about its local origin and
                // is then moved to Pos.
                world *= MathFunctions.RotMatrixFromVec(new Vector3(0, 0, MathHelper.ToDegrees(Rotation)));
                world *= Matrix.CreateTranslation(new Vector3(Pos, 0));
                return world;
            }
        }

        /// <summary>
        /// Vertices used to make a slanted polygon.
        /// </summary>
        /// <param name="sourceVerts"></param>
        /// <param name="bodyMass"></param>
        public VertTerrain(List<Vector2> sourceVerts, int bodyMass)
            : base(bodyMass)
        {
            // Fewer than three points cannot form a polygon, so null or short input throws before
            // anything is stored.
            if (sourceVerts == null || sourceVerts.Count < 3)
                throw new ArgumentException("sourceVerts needs to have at least 3 vectors.");

            // The caller's collection is copied, so later changes to it do not alter this terrain.
            verts = new List<Vector2>();
            verts.AddRange(sourceVerts);

            CreatePhysicalEntities(bodyMass);
        }

        /// <summary>
        /// Vertices used to make a slanted polygon.
        /// </summary>
        /// <param name="sourceVerts"></param>
        /// <param name="bodyMass"></param>
        public VertTerrain(Vector2[] sourceVerts, int bodyMass)
            : base(bodyMass)
        {
            if (sourceVerts == null || sourceVerts.Length < 3)
                throw new ArgumentException("sourceVerts needs to have at least 3 vectors.");

            verts = new List<Vector2>();
            verts.AddRange(sourceVerts);

            CreatePhysicalEntities(bodyMass);
        }

        /// <summary>
        /// Add a vertex. You must then manually create physical entites.
        /// Warning: A LOT of computation
        /// </summary>
        /// <param name="v"></param>
        public void AddVertex(Vector2 v)
        {
            // Only appends; the draw buffer is not rebuilt here.
            verts.Add(v);
        }

        public void RemoveVertex(Vector2 v)
        {
            // Removal is skipped when fewer than three vertices are present; otherwise List.Remove
            // drops the first vertex equal to v, or nothing if none matches.
            if (verts.Count < 3) return;

            verts.Remove(v);
        }

        public void SetVertex(Vector2 v, int index)
        {
             // index must be within 0..Count-1, or the list indexer throws.
             verts[index] = v;
        }

        /// <summary>
        /// Just the vertex collection.
        /// </summary>
        /// <param name="v"></param>
        public void SetVerts(List<Vector2> v, float mass)
        {
            // Unlike the constructors, no minimum vertex count is checked here.
            verts.Clear();
            verts.AddRange(v);
            CreatePhysicalEntities(mass);
        }

        /// <summary>
        /// Sort the vectors into an orderly fashion.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        protected int SortVerts(Vector2 a, Vector2 b)
        {
            Vector2 check1 = a - centre;
            Vector2 check2 = b - centre;

            // Angles are truncated to int, so two vertices within the same whole unit compare
            // equal; comparing val2 to val1 sorts by descending angle, e.g. angles 90.7 and 45
            // give 45.CompareTo(90) = -1, placing a first.
            int val1 = (int)MathFunctions.RotFromVector(check1);
            int val2 = (int)MathFunctions.RotFromVector(check2);

            return val2.CompareTo(val1);
        }

        protected override void CreatePhysicalEntities(float mass)
        {
            if (verts.Count < 1) return;
            // One four-vertex buffer with a translucent blue colour is allocated and later
            // overwritten for each edge.
            drawVerts = new VertexPositionColor[4];
            for (int i = 0; i < 4; i++)
                drawVerts[i].Color = new Color(0, 0, 100, 100);
        }

        public override void Draw(Shader shader)
        {
            if (verts.Count < 1) return;
            DrawLines(shader);
        }

        public override void Copy(TerrainObject source)
        {
            base.Copy(source);
            // Rotation is reset to 0 after copying, whatever the source had.
            Rotation = 0;
        }

        public void DrawLines(Shader shader)
        {
            if (verts.Count < 1) return;

            for (int i = 0; i < verts.Count ; i++)
            {
                // The modulo wraps the last vertex back to the first, closing the outline; with
                // three vertices the edges are 0-1, 1-2 and 2-0.
                int nextIndex = (i + 1) % verts.Count;

                Vector2 vec = verts[nextIndex] - verts[i];

                Vector3 offset = Vector3.Transform(new Vector3(0, 4f, 0),
                    MathFunctions.RotMatrixFromVec(new Vector3(0, 0, Rotation), new Vector3(vec / 2f, 0))* Matrix.CreateTranslation(new Vector3(0, 4f, 0)));

                // Corners 0 and 1 are the edge endpoints and corners 2 and 3 are those endpoints
                // shifted by offset, giving the drawn edge its thickness.
                drawVerts[0].Position = new Vector3(verts[i], 0);
                drawVerts[1].Position = new Vector3(verts[nextIndex], 0);
                drawVerts[2].Position = drawVerts[1].Position + offset;
                drawVerts[3].Position = drawVerts[0].Position + offset;

                // Each edge is a separate two-triangle draw call from the shared buffer.
                shader.DrawUserPrimitives(drawVerts, PrimitiveType.TriangleStrip, 2);
            }
        }

        public override void ComputeVertices()
        {
            if (verts.Count < 1) return;

            int j = 0;
            // Only the first min(4, Count) vertices are copied, from the highest index down; with
            // six vertices indices 3 to 0 are written, and with three, drawVerts[3] keeps its
            // previous position.
            for (int i = Math.Min(drawVerts.Length, verts.Count) - 1; i > -1; i--)
            {
                Vector3 pos = new Vector3(verts[i], 0);
                drawVerts[i].Position = pos;
                j++;
            }
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Import(XElement node)
        {
            //Nodes
            XElement currentNode = node;
            // Descendants searches all nested levels, and each missing element leaves its property
            // unchanged; Mass is parsed with the invariant culture so a '.' decimal works
            // regardless of locale.
            XElement xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("Mass"));
            if (xmlPos != null)
                Mass = float.Parse(xmlPos.Value, CultureInfo.InvariantCulture.NumberFormat); 

            xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("Rotation"));
            if (xmlPos != null)
                Rotation3D = MathFunctions.Vector3FromString(xmlPos.Value);

             xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("IsStatic"));
            // Convert.ToBoolean accepts only true or false text, case-insensitively, and throws
            // FormatException otherwise.
            if(xmlPos != null)
                IsStatic = Convert.ToBoolean(xmlPos.Value);

            xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("Name"));
            if (xmlPos != null)
                Name = xmlPos.Value;

            // Read after Mass so SetVerts receives the imported value; each Vertex child becomes
            // one point, in document order.
            xmlPos = RennoviaGlobal.FirstElement(currentNode.Descendants("verts"));
            if (xmlPos != null)
                SetVerts(xmlPos.Elements("Vertex").Select(v => MathFunctions.Vector2FromString(v.Value)).ToList(), Mass);

            ComputeVertices();
        }

        public override void Export(XmlWriter writer)
        {
            writer.WriteStartElement("VertTerrain");
            // The base writes its content inside the VertTerrain element, before the verts list.
            base.Export(writer);

            writer.WriteStartElement("verts");
            foreach(Vector2 vert in verts)
                writer.WriteElementString("Vertex",vert.ToString());
            writer.WriteEndElement();
            // The first end closes verts and this one closes VertTerrain.
            writer.WriteEndElement();
        }

    }
}
