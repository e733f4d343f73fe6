/*
 * Pins an edge of one limb to an edge of another by moving the end vertices of both edges to their
 * shared midpoints. Update picks a handler from the source edge. Only the BottomLeftTopLeft source
 * edge has a handler, and within it only a TopRightBottomRight edge on the attached limb is
 * joined.
 */
using Microsoft.Xna.Framework;

namespace Rennovia 
{
    public class Attachment
    {
        protected Limb attachedLimb;
        protected Limb sourceLimb;
        protected LineDir attachedLimbLine;
        protected LineDir sourceLimbLine;

        public Attachment(Limb source, LineDir sourceLine, Limb attachedTo, LineDir attachedLine)
        {
            this.attachedLimb = attachedTo;
            this.sourceLimb = source;
            this.sourceLimbLine = sourceLine;
            this.attachedLimbLine = attachedLine;
        }

        public void Update()
        {
            switch (this.sourceLimbLine)
            {
                case LineDir.BottomLeftTopLeft:
                    {
                        this.HandleSourceBotLeftTopLeft();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Joins source vertices 0 and 3 pairwise to attached vertices 1 and 2. Example: source
        /// vertex 0 at (0,0,0) and attached vertex 1 at (10,4,0) both become (5,2,0). For any other
        /// attached edge, the source vertices are written back unchanged.
        /// </summary>
        protected void HandleSourceBotLeftTopLeft()
        {
            Vector3 linep1 = this.sourceLimb.Verts[0].Position;
            Vector3 linep2 = this.sourceLimb.Verts[3].Position;

            switch (this.attachedLimbLine)
            {
                case LineDir.TopRightBottomRight:
                    {
                        linep1 = linep1 + this.attachedLimb.Verts[1].Position;
                        linep1 = linep1 / 2;

                        linep2 = linep2 + this.attachedLimb.Verts[2].Position;
                        linep2 = linep2 / 2;

                        this.attachedLimb.Verts[1].Position = linep1;
                        this.attachedLimb.Verts[2].Position = linep2;
                        break;
                    }
            }
            

            this.sourceLimb.Verts[0].Position = linep1;
            this.sourceLimb.Verts[3].Position = linep2;
        }
    }
}
