using System;
using Microsoft.Xna.Framework.Input;

namespace Rennovia
{
	/// <summary>
	/// An object that handles a time-dependant sequence of ActionKeys
	/// </summary>
	public class ActionSequence : ActionInput
	{
		#region Fields and Properties

		string actionName;
		bool feedingInput;
		ActionKey[] sequence;
		int step;

		PlayerDevice controllerIndex;

		/// <summary>
		/// Gets the index of the controller we're using on this sequence
		/// </summary>
		public PlayerDevice ControllerIndex
		{
			get { return controllerIndex; }
		}

		/// <summary>
		/// Gets the current number of keys waiting to be added to the sequence
		/// </summary>
		int length { get { return sequence.Length; } }

		/// <summary>
		/// Gets or sets the action's name.
		/// </summary>
		public string ActionName
		{
			get { return actionName; }
			set { actionName = value; }
		}

		/// <summary>
		/// Gets whether we are faking input in this sequence.
		/// </summary>
		public bool FeedingInput
		{
			get { return feedingInput; }
		}

		#endregion

		#region Instance Functions

		/// <summary>
		/// Constructs a new ActionSequence object
		/// </summary>
		/// <param name="name">The sequence name</param>
		/// <param name="keySequence">A set of keyboard keys ordered in the steps they have to be pressed to be completed</param>
		/// <param name="padSequence">A set of control buttons ordered in the steps they have to be pressed to be completed</param>
		public ActionSequence(string name, Keys[] keySequence, GamePadKeys[] padSequence, PlayerDevice playerIndex)
		{

			//Check they are setup correctly
			controllerIndex = playerIndex;
			actionName = name;

			// Keyboard and pad keys pair by index, so lengths must match; Pressed also needs at
			// least one step, as it reads sequence[step] first.
			if (keySequence.Length != padSequence.Length)
			{

				throw new ArgumentException("keySequence and padSequence need to be the same length.");

			}

			//Hack for the key + pad combination
			sequence = new ActionKey[keySequence.Length];
			for (int i = 0; i < sequence.Length; i++)
			{

				// Each step shares the sequence name and player device.
				sequence[i] = new ActionKey(name, keySequence[i], padSequence[i], playerIndex);

			}

			//Initialize the current step index on the first step
			step = 0;
		}

		/// <summary>
		/// Feeds a fake input through this sequence.
		/// Until UnfeedInput is called, this manthod will always return true in pressed ActionQueries.
		/// </summary>
		public void FeedInput()
		{

			feedingInput = true;

		}

		/// <summary>
		/// Stops feeding fake input;
		/// </summary>
		public void UnfeedInput()
		{

			feedingInput = false;

		}

		/// <summary>
		/// Returns true when all keys in the sequence have been pressed in the order they were added.
		/// </summary>
		/// <returns></returns>
        public bool Pressed(bool cont, bool onlyPad)
        {

			// Fed input reports completion without touching step, so real progress resumes where
			// it stopped.
			if (feedingInput) return true;

			// Only one step can advance per call, and a miss leaves step where it is rather than
			// restarting.
			if (sequence[step].Pressed(false, onlyPad)) step++;
			
			// With three keys, the call that sees the third returns true and rewinds step so the
			// sequence can repeat.
			if(step == length)
			{
				step = 0;
				return true;
			}

			return false;
		}

		#endregion

	}
}
