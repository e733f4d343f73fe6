using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
	/// <summary>
	/// Collection of ActionKeys that represent the player's controls
	/// </summary>
	public class GameControls
	{
		private List<ActionInput> keys;
		private PlayerDevice controllerIndex;
		private bool restrictToPad;
		private ObjectLayer objectLayer;
		private bool enable;

		#region Publics

		public PlayerDevice PlayerDevice { get { return controllerIndex; } }		// Currently used device
		public PlayerIndex PlayerIndex { get { return InputHelper.GetIndex(controllerIndex); } }		// Currently used device
		public bool UseCheckInput { get; set; }		// Input will only be active when ObjectLayer CheckInput property is true
		public bool Enable { get { return enable; } set { enable = value; } }		// Override for input feeding regardles of whether a given control is set to false. This preserves each control's feed input state.
		public bool RestrictToPad { get { return restrictToPad; } set { restrictToPad = value; } }			// When true, will not accept any keyboard input

		/// <summary>
		/// Search and return a control by name
		/// </summary>
		public ActionInput Keys(string name)
		{
			int controlIndex = -1;
			for (int i = 0; i < keys.Count; ++i)
			{
				// Matching is by current culture, ignoring case, and the first match wins, so a
				// later duplicate name is never found.
				if (keys[i].ActionName.Equals(name, StringComparison.CurrentCultureIgnoreCase))
				{
					controlIndex = i;
					break;
				}
			}

			// Returns null when no control has that name.
			if (controlIndex <= -1) { return null; }
			return keys[controlIndex];
		}
		#endregion

		#region Methods

		public bool this[string index, bool continous = false]
		{
			get
			{
				// Check toggle from objectlayer
				if (UseCheckInput && !continous)
				{
					if (!objectLayer.CheckInput) { return false; }
				}

				// Find the index matching the string
				int search = -1;
				for (int i = 0; i < keys.Count; ++i)
				{
					if (keys[i].ActionName.Equals(index, StringComparison.CurrentCultureIgnoreCase))
					{
						search = i;
						break;
					}
				}
				// An unknown name reads as not pressed.
				if (search == -1) { return false; }
				// Disabling only blocks controls that are not being fed, so a fed control still
				// reports.
				if (!keys[search].FeedingInput)
				{
					if (!enable) { return false; }
				}

				return keys[search].Pressed(continous, restrictToPad);
			}
		}
		public GameControls(PlayerDevice playerDevice, ObjectLayer ownerLayer)
		{
			controllerIndex = playerDevice;
			objectLayer = ownerLayer;
			keys = new List<ActionInput>();
			restrictToPad = false;
			enable = true;
			// New controls honour the ObjectLayer CheckInput gate by default.
			UseCheckInput = true;
		}

		/// <summary>
		/// Returns whether player device is connected
		/// </summary>
		public bool IsConnected()
		{
			return InputHelper.IsConnected(controllerIndex);
		}

		/// <summary>
		/// Add a single button input
		/// </summary>
		public void AddInput(string name, Keys key, GamePadKeys padButton)
		{
			ActionKey newKey = new ActionKey(name, key, padButton, controllerIndex);
			keys.Add(newKey);
		}

		/// <summary>
		/// Add a sequence of button inputs
		/// </summary>
		public void AddInput(string name, Keys[] key, GamePadKeys[] padButton)
		{
			ActionSequence newSequence = new ActionSequence(name, key, padButton, controllerIndex);
			keys.Add(newSequence);
		}

		/// <summary>
		/// Remove an input via name
		/// </summary>
		public void RemoveInput(string name)
		{
			foreach (ActionKey k in keys)
			{
				if (k.ActionName.Equals(name, StringComparison.CurrentCultureIgnoreCase))
				{
					// Only the first match is removed, and the return leaves the loop before the
					// modified list is enumerated again.
					keys.Remove(k);
					return;
				}
			}
		}
		#endregion
	}
}
