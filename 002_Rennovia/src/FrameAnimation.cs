/*
 * Plays a list of Frames by adding elapsed time to a counter and comparing it with each frame's
 * AnimLength, stepping forward or backward through the list. At either end it wraps when Loop is
 * set and raises Finished when it is not. Callers feed time through Update, and Reset, StartFrame
 * and Reverse reposition playback. Frames come from slicing a texture strip, single adds, cloning
 * another animation or importing XML, and SetMirrorAnimation builds a horizontally flipped copy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Rennovia
{
    /// <summary>
    /// FrameAnimations will represent all sprite animation within the game.  Frames can be
    /// loaded independantly from eachother, or all from one big image.
    /// </summary>
    public class FrameAnimation : Xmlable
    {
        protected List<Frame> frames;
        /// <summary>
        /// Time spent on the current frame. Forward play counts up from 0, and reverse play counts
        /// down toward 0.
        /// </summary>
        protected float animCounter;
        protected string name;
        protected int curFrame;
        protected int startFrame;
        protected bool loop;
        protected bool finished;
        protected bool reverse;

        #region Properties
        public float AnimCounter
        {
            get { return animCounter; }
            set { animCounter = value; }
        }

        public int TargetTime
        {
            get { return CurrentFrame.AnimLength; }
        }

        public int NumFrames
        {
            get { return frames.Count; }
        }

        public int StartFrame
        {
            get { return startFrame; }
            // Clamps the value to 0..NumFrames-1 and rewinds to that frame; with 5 frames, 9
            // becomes 4 and -2 becomes 0. Because it touches CurrentFrame, the list must hold at
            // least one frame when this is set.
            set 
            {
                startFrame = value;
                if (startFrame >= NumFrames - 1)
                    startFrame = NumFrames - 1;
                if (startFrame < 0)
                    startFrame = 0;
                curFrame = startFrame;
                animCounter = 0;
                CurrentFrame.IsChanged = true;
            }
        }

        /// <summary>
        /// Widest frame, used by SetMirrorAnimation; an empty list yields int.MinValue.
        /// </summary>
        public int MaxWidth
        {
            get
            {
                int max = int.MinValue;
                foreach (Frame f in frames)
                {
                    if(f.Width > max)
                        max = f.Width;
                }
                return max;
            }
        }

        public bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }

        public bool Finished
        {
            get { return finished; }
        }

        public bool Reverse
        {
            get { return reverse; }
            // Switching to reverse while on frame 0 marks the animation finished at once. Any
            // other switch clears Finished.
            set { reverse = value; finished = reverse && curFrame == 0; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public List<Frame> Frames
        {
            get { return frames; }
        }
        public Frame CurrentFrame
        {
            get { return frames[curFrame]; }
            // Finds the frame by reference, so a frame not in the list gives index -1.
            set { curFrame = frames.IndexOf(value); }
        }

        public Frame LastFrame
        {
            get { return frames[NumFrames - 1]; }
        }

        public int CurFrame
        {
            get { return curFrame; }
            set { curFrame = value; }
        }
        #endregion

        public void FrameLengthMultiplier(float mult)
        {
            for (int i = 0; i < this.NumFrames; i++)
            {
                // The product is truncated, so 5 * 1.5 = 7.5 becomes 7.
                frames[i].AnimLength = (int)(frames[i].AnimLength * mult);
            }
        }
        
        public FrameAnimation(int startFrame, bool loopAnimation)
        {
            this.frames = new List<Frame>();
            this.startFrame = startFrame;
            this.curFrame = startFrame;
            this.loop = loopAnimation;
            this.finished = false;
            this.reverse = false;
            this.animCounter = 0;
        }
        
        public void AppendFramesToAnim(Texture2D texture, Vector2 startCoordinate,Vector2 dimensions,
            int numFrames, int frameTime, bool mirrorHorizontal, bool mirrorVertical)
        {
            // Frames sit side by side in one row. For example, start (0,32), size (16,16) and 3
            // frames give coordinates (0,32), (16,32) and (32,32), each with zero deviation and
            // frameTime as its length.
            for(int i = 0; i < numFrames; i++){
                Vector2 adjustedOrigin = startCoordinate + new Vector2(i*dimensions.X,0);
                Frame frame = new Frame(texture,adjustedOrigin,dimensions,Vector2.Zero,frameTime,mirrorHorizontal,mirrorVertical);
                frame.MirrorHorizontal = mirrorHorizontal;
                frame.MirrorVertical = mirrorVertical;
                frames.Add(frame);
            }
        }

        public void AddFrame(Frame frame)
        {
            frames.Add(frame);
        }

        public void RemoveFrame(Frame frame)
        {
            // Keeps at least one frame so CurrentFrame stays valid.
            if (frames.Count <= 1)
                return;
            frames.Remove(frame);
        }

        /// <summary>
        /// Reverse playback restarts from the last frame instead of from startFrame.
        /// </summary>
        public void Reset()
        {
            finished = false;
            animCounter = 0;
            curFrame = startFrame;
            if (reverse)
                curFrame = NumFrames - 1;
        }

        /// <summary>
        /// Update this animation, takes the elapsed time as a parameter to determine
        /// when to switch to the next frame.
        /// </summary>
        public void Update(float time)
        {
            // With one frame there is nothing to step to. Time just piles up, and Finished turns
            // on once it passes the frame's length, even when looping. The list must not be empty,
            // because CurrentFrame is read.
            if (NumFrames <= 1)
            {
                animCounter += time;
                if (animCounter > CurrentFrame.AnimLength)
                    finished = true;
                return;
            }
            if (reverse)
            {
                // Reverse: when the counter drops below 0, step back one frame and add that
                // frame's length. For example, counter 2 and time 3 give -1, then a 5-long
                // previous frame leaves 4.
                animCounter -= time;
                if (animCounter < 0)
                {
                    NextFrame();
                    animCounter += CurrentFrame.AnimLength;
                }
            }
            else{
            animCounter += time;

			// Forward: at most one frame is advanced per call, and the surplus carries over. For
			// example, length 5, counter 4 and time 3 give 7, so 2 carries into the next frame.
			if (animCounter >= CurrentFrame.AnimLength)
			{
				animCounter -= CurrentFrame.AnimLength;
				// When looping, a surplus above 100 is dropped instead of carried into the next
				// frame.
				if(loop == true && Math.Abs(animCounter) > 100.0f)
				{
					animCounter = 0.0f;
				}
				NextFrame();
			}
			}
        }

        /// <summary>
        /// Manages incrementing to the next frame of the animation.
        /// </summary>
        private void NextFrame()
        {
            // Past either end, looping wraps to the other end. Otherwise Finished is set and the
            // index stays on the end frame.
            if (reverse)
            {
                if (curFrame <= 0)
                {
                    if (loop)
                        curFrame = NumFrames - 1;
                    else
                        finished = true;
                }
                else
                    curFrame--;
            }
            else
            {
                if (curFrame >= NumFrames - 1)
                {
                    if (loop)
                        curFrame = 0;
                    else
                        finished = true;
                }
                else
                {
                    curFrame++;
                }
            }
            // The frame is flagged even when it did not change, such as at the end of a
            // non-looping animation.
            CurrentFrame.IsChanged = true;
        }

        /// <summary>
        /// Deep-copies the frames through Frame's copy constructor, so the clones share textures
        /// but can be edited separately. curFrame, name and reverse are not copied.
        /// </summary>
        public void CloneInfo(FrameAnimation sourceAnim)
        {
            this.startFrame = sourceAnim.startFrame;
            this.loop = sourceAnim.loop;
            this.frames.Clear();
            for (int i = 0; i < sourceAnim.NumFrames; i++)
            {
                Frame clone = new Frame(sourceAnim.frames[i]);
                this.frames.Add(clone);
            }
        }       

        /// <summary>
        /// Frames are loaded before StartFrame, because the StartFrame setter clamps against
        /// NumFrames and touches CurrentFrame. For Name, Descendants lists elements in document
        /// order, and Export writes the animation's Name ahead of every frame's Name.
        /// </summary>
        public void Import(XElement node)
        {
            XElement result = RennoviaGlobal.FirstElement(node.Descendants("Name"));
            this.frames.Clear();
            var result1 = node.Descendants("Frame");
            Frame f;
            foreach (XElement el in result1)
            {
                f = new Frame(null);
                f.Import(el);
                this.frames.Add(f);
            }
            if (result != null)
                this.name = result.Value;
            result = RennoviaGlobal.FirstElement(node.Descendants("StartFrame"));
            if (result != null)
                this.StartFrame = System.Convert.ToInt32(result.Value);
            result = RennoviaGlobal.FirstElement(node.Descendants("Loop"));
            if (result != null)
                this.loop = System.Convert.ToBoolean(result.Value);
        }

        public void Export(XmlWriter writer)
        {
            writer.WriteStartElement("FrameAnimation");
            writer.WriteElementString("Name", this.name);
            writer.WriteElementString("StartFrame", this.StartFrame.ToString());
            writer.WriteElementString("Loop", this.loop.ToString());
            foreach (Frame f in this.frames)
            {
                f.Export(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Must follow Import, since imported frames hold only texture paths.
        /// </summary>
        public void RecreateTextures(MediaManager media)
        {            
            foreach (Frame f in this.frames)
                f.RecreateTexture(media);
        }

        /// <summary>
        /// Adds an amount to the Deviation (offset from center) on each of the frames in this animation.
        /// </summary>
        /// <param name="addDev"></param>
        public void AddDeviation(Vector2 addDev)
        {
            foreach (Frame f in this.frames)
            {
                // Deviation's setter also raises each frame's IsChanged.
                f.Deviation += addDev;
            }
        }

        /// <summary>
        /// Fills destAnim with mirrored copies of sourceAnim's frames. Each copy keeps the same
        /// texture region and timing, flips MirrorHorizontal, and reflects its X deviation within
        /// the widest frame.
        /// </summary>
        public static void SetMirrorAnimation(FrameAnimation destAnim, FrameAnimation sourceAnim)
        {
            destAnim.Loop = sourceAnim.Loop;
            destAnim.frames.Clear();

            int max = sourceAnim.MaxWidth;

            for (int i = 0; i < sourceAnim.frames.Count; i++)
            {
                Frame source = sourceAnim.frames[i];
                // The new X deviation is max - width - old X. For example, with the widest frame
                // at 40 and this frame 30 wide with X deviation 4, the result is 40 - 30 - 4 = 6.
                destAnim.AddFrame(new Frame(source.Texture, source.TextureCoordinate, source.Dimensions, new Vector2(-source.Deviation.X - source.Width + max, source.Deviation.Y),
                            source.AnimLength, !source.MirrorHorizontal, source.MirrorVertical));
            }
        }
    }
}
