/*
 * Declares what a frame-animated object exposes: its animations, the current animation, frame and
 * index, an animate switch, and adding, removing and checking animations.
 */
using System.Collections.Generic;

namespace Rennovia
{
	public interface FrameAnimatable
	{
		List<FrameAnimation> Animations { get; }
		FrameAnimation CurrentAnimation { get; set; }
		Frame CurrentFrame { get; }
		bool Animate { get; set; }
		int CurAnim { get; set; }
		int NumAnims { get; }
		void AddAnimation(FrameAnimation anim);
		void RemoveAnimation(FrameAnimation anim);
		bool ContainsAnimation(FrameAnimation anim);
	}
}
