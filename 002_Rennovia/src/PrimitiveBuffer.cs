/*
 * Wraps a dynamic vertex buffer of T and, when indexing is on, a 16-bit dynamic index buffer, for
 * drawing triangle lists in batches. The constructor and Reset create the GPU buffers through
 * InitializeObjects. Each batch is then uploaded with SetVerts or MakeCurrentBuffer(data, count),
 * bound, and drawn with UnloadBuffer using the count from the last upload. With continuous
 * indexing, the index buffer is filled once at creation with a fixed two-triangles-per-quad
 * pattern, so vertex data must come in groups of four.
 */
using Microsoft.Xna.Framework.Graphics;
using System;


namespace Rennovia
{
    public class PrimitiveBuffer<T> where T: struct
    {
        GraphicsDevice graphics;
        short[] indices;
        T[] vertData;

        DynamicVertexBuffer vBuffer;
        DynamicIndexBuffer iBuffer;
        VertexElement[] vElement;

        /// <summary>
        /// The internal vertex buffer of this buffer.
        /// </summary>
        public VertexBuffer VBuffer{get{ return vBuffer; } }
        
        /// <summary>
        /// The internal index buffer of this buffer.
        /// </summary>
        public IndexBuffer IBuffer { get { return iBuffer; } }
        

        int maxVerts;
        int maxIndices;
        /// <summary>
        /// Vertex count of the last upload; UnloadBuffer draws from it, and a value of 0 makes
        /// UnloadBuffer draw nothing.
        /// </summary>
        int batchVerts;

        bool initialized;
        bool continous;
        bool indexed;

        public bool Initialized
        {
            get { return initialized; }
        }

        public bool Indexed
        {
            get { return indexed; }
        }

        public int VertLimit
        {
            get { return this.maxVerts; }
        }

        public PrimitiveBuffer(GraphicsDevice Device, Type vertexType, int vertLimit, int indexLimit, bool continousIndexing, bool useIndexBuffer)
        {
            initialized = false;
            graphics = Device;
            // vElement is still null at this point, so InitializeObjects stores null; the vertex
            // buffer is built from vertexType alone.
            this.InitializeObjects(vElement, vertexType, vertLimit, indexLimit, continousIndexing, useIndexBuffer);
        }

        protected bool InitializeObjects(VertexElement[] vertexElement, Type vertexType, int vertLimit, int indexLimit, bool continousIndexing, bool useIndexBuffer)
        {
            maxVerts = vertLimit;
            maxIndices = indexLimit;
            vElement = vertexElement;

            continous = continousIndexing;
            indexed = useIndexBuffer;

            initialized = CreateVertexBuffer(graphics, vElement, vertexType);

            if (initialized && indexed)
                CreateIndexBuffer(graphics);

            return initialized;
        }

        public void Reset()
        {
            // Rebuilds both buffers with the stored limits, using typeof(T) as the vertex type;
            // uploaded vertices are lost, and continuous indices are written again.
            this.InitializeObjects(vElement, typeof(T), maxVerts, maxIndices, continous, indexed);
        }

        public void MakeCurrentBuffer(T[] Data, int vertsToDraw)
        {
            SetVerts(Data, vertsToDraw);
            graphics.SetVertexBuffer(vBuffer);
            if(indexed)
                graphics.Indices = iBuffer;
        }

        public void MakeCurrentBuffer()
        {
            graphics.SetVertexBuffer(vBuffer);
            if (indexed)
                graphics.Indices = iBuffer;
        }

        /// <summary>
        /// The vertex count is divided by trianglesPerGeometry to get the triangle count, so for
        /// quads (4 vertices, 2 triangles) pass 2: 400 vertices draw 200 triangles. The division
        /// truncates.
        /// </summary>
        public void UnloadBuffer(int trianglesPerGeometry)
        {
            if (batchVerts <= 0) return;
            if (indexed)
                graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, batchVerts, 0, batchVerts / trianglesPerGeometry);
            else
                graphics.DrawPrimitives(PrimitiveType.TriangleList, 0, batchVerts / trianglesPerGeometry);
        }

        public void SetVerts(T[] data, int vertsToDraw)
        {
            batchVerts = vertsToDraw;

            if (vertsToDraw == 0) return;

            // Unbinds the vertex buffer from the device so it isn't bound while SetData replaces
            // its contents.
            graphics.SetVertexBuffer(null);

            vBuffer.SetData<T>(data, 0, vertsToDraw, SetDataOptions.Discard);
        }

        public void Dispose()
        {
            if (vBuffer != null)
                vBuffer.Dispose();
            if (iBuffer != null)
                iBuffer.Dispose();
            if (vertData != null)
                vertData = null;
        }

        /// <summary>
        /// Replaces the index buffer's contents with the whole array; the buffer must exist
        /// (indexed mode) and hold at least ind.Length entries.
        /// </summary>
        public void SetIndices(short[] ind)
        {
            iBuffer.SetData<short>(ind, 0, ind.Length, SetDataOptions.Discard);
        }

        protected bool CreateVertexBuffer(GraphicsDevice Device, VertexElement[] VElement, Type VertexType)
        {
            // Disposes any earlier buffer first, so rebuilding through Reset releases the old GPU
            // resource.
            if (vBuffer != null)
                vBuffer.Dispose();

            vBuffer = new DynamicVertexBuffer(Device, VertexType, maxVerts, BufferUsage.WriteOnly);
            
            if (vBuffer != null) return true;
            else return false;
        }

        protected bool CreateIndexBuffer(GraphicsDevice Device)
        {
            if (iBuffer != null)
                iBuffer.Dispose();

            iBuffer = new DynamicIndexBuffer(Device, IndexElementSize.SixteenBits, maxIndices, BufferUsage.WriteOnly);
            if (continous) SetContinousIndices();

            if (iBuffer != null) return true;
            else return false;
        }

        /// <summary>
        /// Writes indices for quads made of four consecutive vertices: (0,2,3) and (0,1,2),
        /// relative to each quad's first vertex. For example, the quad starting at vertex 4 gets
        /// 4,6,7,4,5,6. Only maxVerts × 1.5 of the maxVerts × 3 entries are filled and the rest
        /// stay 0, but all maxVerts × 3 are uploaded, so maxIndices must be at least that. Indices
        /// are cast to short, so vertex numbers must fit in short's range.
        /// </summary>
        protected void SetContinousIndices()
        {
            indices = new short[maxVerts * 3];

            int counter = 0;

            for (int i = 0; i < maxVerts; i += 4)
            {
                indices[counter] = (short)(0 + i);
                indices[counter + 1] = (short)(2 + i);
                indices[counter + 2] = (short)(3 + i);
                indices[counter + 3] = (short)(0 + i); // 1st Vert
                indices[counter + 4] = (short)(1 + i); // 2nd Vert
                indices[counter + 5] = (short)(2 + i); // 3rd Vert

                counter += 6;
            }

            iBuffer.SetData<short>(indices, 0, maxVerts * 3, SetDataOptions.Discard);
        }
    }
}
