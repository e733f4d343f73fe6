using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;

namespace Rennovia
{
	/// <summary>
	/// Keyframed limb animation. frameList is kept sorted by FrameTime. Limbs are interpolated from
	/// the current frame toward the next one, or toward the previous one when Reverse is set.
	/// </summary>
	public class TweenAnimation
	{
		// Members
		private TweenActor owner;
		private List<TweenFrame> frameList;
		private int currentFrame;
		private string name;
		private float animTime;
		private float timeMultiplier;
		private bool loop;
		private bool animate;
		protected bool reverse;



		// Get / Set
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public List<TweenFrame> FrameList { get { return frameList; } }
		/// <summary>
		/// Throws if frameList is empty.
		/// </summary>
		public TweenFrame CurrentFrame { get { return frameList[currentFrame]; } }

		/// <summary>
		/// Truncated to a whole number, so 12.7 reads as 12.
		/// </summary>
		public float AnimTime { get { return (int)animTime; } }
		public bool Finished
		{
			get
			{
				// If the animation can avoid being a finished one, it will.
				if (loop)
				{
					return false;
				}

				if (!Reverse)
				{
					// A forward animation finishes on its last frame once animTime reaches that
					// frame's time. A reverse one finishes on frame 0 at time 0 or below.
					return (currentFrame == NumFrames - 1 && animTime >= CurrentFrame.FrameTime);
				}
				else
				{
					return (currentFrame == 0 && animTime <= 0.0f);
				}
			}
		}

		public bool Reverse
		{
			get { return reverse; }
			set { reverse = value; }
		}

		public float TimeMultiplier
		{
			get { return timeMultiplier; }
			set { timeMultiplier = value; }
		}
		public bool Loop
		{
			get { return loop; }
			set { loop = value; }
		}
		public bool Animate
		{
			get { return animate; }
			set { animate = value; }
		}
		public int NumFrames { get { return frameList.Count; } }
		public static bool IsEditor;

		// Constructor
		public TweenAnimation(TweenActor ownerActor)
		{
			frameList = new List<TweenFrame>();
			// A keyframe at time 0 exists from the start, so CurrentFrame is valid right away.
			frameList.Add(new TweenFrame(ownerActor, 0));
			owner = ownerActor;
			currentFrame = 0;
			timeMultiplier = 1.0f;
			animTime = 0.0f;
			loop = false;
			// Uses the count before this animation is added, so names run Animation0, Animation1,
			// and so on.
			name = "Animation" + ownerActor.Anims.Count;
			Reverse = false;
			animate = true;
		}

		// Methods

		// Update - goes through the animation and applies the tie tiles of the current frame (interpolated) to its source tiles.
		public void Update()
		{
			// Don't update if we're finished.
			// If we're in the editor then other things will move us around the timeline and we don't want to interfere.
			// If we're not set to animate then we also don't want to update.
			if (Finished || IsEditor || !animate) { return; }

			// Move the animation's timeframe forward by the time elapsed this frame.
			float deltaTime = owner.TimeMultiplier * owner.TimeDelta * timeMultiplier;
			if (Reverse)
			{
				// Reverse play runs animTime downward.
				deltaTime *= -1;
			}
			animTime += deltaTime;

			// If we're about to go beyond the next frame's keyframe, we're getting a new dest frame.
			bool nextFrame = (Reverse) ? (currentFrame == 0) : (currentFrame >= NumFrames - 1);
			// On the last frame (frame 0 in reverse), the destination wraps to the other end and
			// NextFrame runs on every update. A looping animation therefore restarts on the update
			// after it reaches the end.
			TweenFrame newDestFrame = null;
			if (Reverse)
			{
				newDestFrame = (nextFrame) ? frameList[NumFrames - 1] : frameList[currentFrame - 1];
			}
			else
			{
				newDestFrame = (nextFrame) ? frameList[0] : frameList[currentFrame + 1];
			}

			// The animation advances by at most one keyframe per update, even if deltaTime crosses
			// several.
			bool newFrame = (Reverse) ? (animTime < newDestFrame.FrameTime) : (animTime > newDestFrame.FrameTime);
			// If we've gone past the boundary of the current frame, we need to get the next frame.
			if (newFrame || nextFrame)
			{
				// If finished is still false after this then there was an additional frame to get.
				NextFrame();
				// At the end of a non-looping animation, NextFrame leaves the position unchanged
				// and Finished stops further tweening.
				if (Finished)
				{
					return;
				}
			}

			// Perform hte actual tweening.
			PerformTween();
		}

		// Get the keyframe at a certain time.
		public TweenFrame KeyframeAt(float time)
		{
			foreach (TweenFrame f in frameList)
			{
				// Exact float equality, so a fractional time never matches the integer FrameTime
				// values.
				if (f.FrameTime == time)
				{
					return f;
				}
			}

			return null;
		}

		/// <summary>
		/// A new frame captures the limbs' current poses. Sorting keeps the time order that
		/// FindKeyframeDuring and index stepping rely on.
		/// </summary>
		public TweenFrame SetKeyframeAt(int time)
		{
			TweenFrame frame = KeyframeAt(time);
			if (frame == null)
			{
				frame = new TweenFrame(owner, time);
				frameList.Add(frame);
			}

			frameList.Sort(new Comparison<TweenFrame>(TweenFrame.TweenFrameSort));
			return frame;
		}

		public void AddKeyframe(TweenFrame newFrame)
		{
			// Remove any existing keyframe at that time (will be replaced).
			TweenFrame oldFrame = KeyframeAt(newFrame.FrameTime);
			if (oldFrame != null)
			{
				// Removing the old frame keeps at most one keyframe per time.
				frameList.Remove(oldFrame);
			}

			frameList.Add(newFrame);
			frameList.Sort(new Comparison<TweenFrame>(TweenFrame.TweenFrameSort));
		}

		public void RemoveKeyframeAt(int time)
		{
			TweenFrame frame = FindKeyframeAt(time);
			if (frame == null)
			{
				return;
			}

			// IndexOf returns -1 when no frame starts at or before time, and Max clamps that to 0.
			frameList.Remove(frame);

			// Move to an existing frame if one is now direct current.
			currentFrame = Math.Max(0, frameList.IndexOf(FindKeyframeDuring(time)));
		}

		public TweenFrame FindKeyframeAt(float time)
		{
			TweenFrame theFrame = null;
			foreach (TweenFrame frame in frameList)
			{
				if (frame.FrameTime == time)
				{
					theFrame = frame;
					break;
				}
			}

			return theFrame;
		}

		/// <summary>
		/// Assumes frameList is sorted. Returns the last frame at or before time, or null if time
		/// comes before every frame.
		/// </summary>
		public TweenFrame FindKeyframeDuring(float time)
		{
			TweenFrame theFrame = null;
			foreach (TweenFrame frame in frameList)
			{
				if (frame.FrameTime <= time)
				{
					theFrame = frame;
				}
				else
				{
					break;
				}
			}

			return theFrame;
		}

		// Jump to certain time in this animation for use when another animation's keyframe is selected.
		public void SetTime(float time)
		{
			TweenFrame frame = FindKeyframeDuring(time);
			currentFrame = frameList.IndexOf(frame);
			animTime = time;
			PerformTween();
		}

		// Perform a tweening between the current frame and the next frame in relation to the current animation time.
		protected void PerformTween()
		{
			bool nextFrame = (Reverse) ? (currentFrame == 0) : (currentFrame >= NumFrames - 1);
			TweenFrame destFrame = null;
			if (Reverse)
			{
				destFrame = (nextFrame) ? frameList[NumFrames - 1] : frameList[currentFrame - 1];
			}
			else
			{
				destFrame = (nextFrame) ? frameList[0] : frameList[currentFrame + 1];
			}
			float destFrameTime = destFrame.FrameTime;
			float elapsed = (Reverse) ? CurrentFrame.FrameTime - animTime : animTime - CurrentFrame.FrameTime;
			// Fraction of the way to destFrame. With the current frame at 10, the destination at
			// 30 and animTime 15, elapsed is 5 and animAmount is 5 / 20 = 0.25. Reverse from 30
			// toward 10 at time 25 also gives 0.25.
			float animAmount = (Reverse) ? elapsed / (CurrentFrame.FrameTime - destFrameTime) : elapsed / (destFrameTime - CurrentFrame.FrameTime);

			// If this keyframe is the start, then just go straight to the interpolated value.
			if ((destFrameTime == 0) && (!Reverse))
			{
				// This is the forward wrap from the last frame to frame 0. An amount of 0 holds
				// the current frame's pose.
				animAmount = 0;
			}

			// We have to sort out the animating...
			// We don't want to move tiles around just because we're scrubbing through the timeline.
			bool isEditor = IsEditor;
			IsEditor = false;
			// Limbs are paired across the two frames by index, so both TweenTiles lists must hold
			// the same limbs in the same order.
			for (int i = 0; i < CurrentFrame.TweenTiles.Count; ++i)
			{
				// Interpolate.
				if (CurrentFrame.TweenTiles[i].Pos != destFrame.TweenTiles[i].Pos)
				{
					CurrentFrame.TweenTiles[i].SourceLimb.Pos = MathFunctions.TweenVector2(CurrentFrame.TweenTiles[i].Pos, destFrame.TweenTiles[i].Pos, animAmount);
				}
				if (CurrentFrame.TweenTiles[i].Rot != destFrame.TweenTiles[i].Rot)
				{
					CurrentFrame.TweenTiles[i].SourceLimb.Rotation = MathFunctions.TweenVector3(CurrentFrame.TweenTiles[i].Rot, destFrame.TweenTiles[i].Rot, animAmount);
				}
				if (CurrentFrame.TweenTiles[i].Scale != destFrame.TweenTiles[i].Scale)
				{
					CurrentFrame.TweenTiles[i].SourceLimb.Scale = MathFunctions.TweenVector2(CurrentFrame.TweenTiles[i].Scale, destFrame.TweenTiles[i].Scale, animAmount);
				}
			}
			IsEditor = isEditor;
		}

		public void NextFrame()
		{
			if (Reverse)
			{
				// Don't overshoot the end frame.
				if (currentFrame <= 0)
				{
					// Stay here and start again if we're to loop.
					if (loop)
					{
						// A looping reverse animation restarts at the last frame's time.
						currentFrame = NumFrames - 1;
						animTime = CurrentFrame.FrameTime;
					}
				}
				else
				{
					currentFrame--;
				}
			}
			else
			{
				// Don't overshoot the end frame.
				if (currentFrame >= NumFrames - 1)
				{
					// Stay here and start again if we're to loop.
					if (loop)
					{
						// A looping forward animation restarts at frame 0, time 0.
						animTime = 0;
						currentFrame = 0;
					}
				}
				else
				{
					currentFrame++;
				}
			}
		}

		public void RecreateTweenTiles()
		{
			// Overwrites every keyframe with the limbs' current poses.
			foreach (TweenFrame frame in frameList)
			{
				frame.CreateTweenTiles();
			}
		}

		public void Import(XElement node)
		{
			// Go through all the little tweens in this node now.
			XElement node2 = node;
			// Clearing also drops the default frame. If no TweenFrame nodes are found, the list
			// stays empty.
			frameList.Clear();
			IEnumerable<XElement> desc = node2.Descendants("TweenFrame");

			foreach (XElement inode in desc)
			{
				TweenFrame tweenFrame = new TweenFrame(owner, 0);
				tweenFrame.Import(inode);
				frameList.Add(tweenFrame);
			}
			// Import order is not trusted; playback relies on time order.
			frameList.Sort(new Comparison<TweenFrame>(TweenFrame.TweenFrameSort));
		}

		public void Export(XmlWriter writer)
		{
			writer.WriteStartElement("TweenAnimation");
			writer.WriteElementString("Name", name);
			writer.WriteElementString("Loop", loop.ToString());

			foreach (TweenFrame frame in frameList)
			{
				frame.Export(writer);
			}

			writer.WriteEndElement();
		}
	}
}
