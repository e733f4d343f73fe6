using System;
using Microsoft.Xna.Framework.Input;

namespace Rennovia
{
    /// <summary>
    /// A single button or the combination of various keyboard/joystick buttons.
    /// </summary>
    public class ActionKey: ActionInput
	{
        #region Fields

		/// <summary>
		/// Left null by the gamepad-only constructor, and buttonComb by the keyboard-only ones;
		/// every check below treats a null combination as "never pressed" and "never equal".
		/// </summary>
		Keys[] keyComb;
		GamePadKeys[] buttonComb;

		bool feedingInput;

		/// <summary>
		/// Edge latches for single-frame mode: false after a press has been reported, true again
		/// once any key of the combination is seen up. They start true so the first press is
		/// reported.
		/// </summary>
		bool keyReleased;
		bool buttonReleased;
		
		string actionName;

		PlayerDevice controllerIndex;
		
		/// <summary>
        /// Gets the index of the controller we're using on this control.
		/// </summary>
        public PlayerDevice ControllerIndex
        {

			get{return controllerIndex;}

		}
        
		/// <summary>
		/// Gets or sets the action's name.
		/// </summary>
		public string ActionName {

			get{return actionName;}
			set{actionName = value;}

		}

		/// <summary>
		/// Gets whether this key is simulating input
		/// </summary>
		public bool FeedingInput
        {

			get{return feedingInput;}

		}




		#endregion
        #region Constructors + Initialize

        /// <summary>
        /// For Multi-Key Combos.
		/// Contructs a new control button for where multiple keys and one buttom are needed to be pressed simultaneously.
        /// </summary>
		/// <param name="name">Name of action</param>
        /// <param name="keyCombination">Keys that need to be pressed to accept control.</param>
        /// <param name="buttonCombination">Buttons that need to be pressed to accept control.</param>
		/// <param name="playerIndex">The controller index.</param>
        public ActionKey(string name, Keys[] keyCombination, GamePadKeys[] buttonCombination, PlayerDevice playerIndex)
		{

			keyReleased = true;
			buttonReleased = true;
			
			actionName = name;
			controllerIndex = playerIndex;

			//Copy the arrays to avoid scope issues
			keyComb = (Keys[])keyCombination.Clone();
			buttonComb = (GamePadKeys[])buttonCombination.Clone();

		}

        /// <summary>
        /// Constructs a new control button where only gamepad buttons are needed to be pressed simultaneously.
        /// </summary>
        /// <param name="name">Name of action</param>
        /// <param name="buttonCombination">Buttons that need to be pressed to accept control.</param>
        /// <param name="playerIndex">The controller index.</param>
        public ActionKey(string name, GamePadKeys[] buttonCombination, PlayerDevice playerIndex)
        {

            keyReleased = true;
            buttonReleased = true;

            actionName = name;
            controllerIndex = playerIndex;

            //Copy the arrays to avoid scope issues
            buttonComb = (GamePadKeys[])buttonCombination.Clone();

        }
		
		/// <summary>
        /// For Keyboard Keys.
        /// Contructs a new ActionKey button where multiple keys are needed to be pressed simultaneously.
		/// </summary>
		/// <param name="name">Action key name.</param>
		/// <param name="keyCombination">The required key combination.</param>
		public ActionKey(string name, Keys[] keyCombination)
		{

			keyReleased = true;
			
			actionName = name;
			
			//Copy the array to avoid scope issues.
			keyComb = (Keys[])keyCombination.Clone();
			buttonComb = null;

		}

		/// <summary>
		/// Constructs a new ActionKey button where one key is required.
		/// </summary>
		/// <param name="name">Action key name.</param>
		/// <param name="key">The required keyboard key.</param>
		public ActionKey(string name, Keys key)
		{

			keyReleased = true;
			
			actionName = name;
			
			keyComb= new Keys[1];
			keyComb[0] = key;
			buttonComb = null;

		}
		
		/// <summary>
        /// Constructs a new control button for where a keyboard key and a gamepad button are needed to be pressed simultaneously.
		/// </summary>
		/// <param name="name">Action key name.</param>
		/// <param name="key">The required keyboard key.</param>
		/// <param name="padKey">The required gamepad key.</param>
		/// <param name="playerIndex">The controller index.</param>
		public ActionKey(string name, Keys key, GamePadKeys padKey, PlayerDevice playerIndex)
		{

			keyReleased = true;
			buttonReleased = true;

			actionName = name;
			controllerIndex = playerIndex;

			keyComb= new Keys[1];
			keyComb[0] = key;

			buttonComb = new GamePadKeys[1];
			buttonComb[0] = padKey;

		}
		#endregion
		#region Instance Utils

		/// <summary>
		/// A simple function to write more legible code when generating keyboard combinations.
		/// </summary>
		/// <param name="keyA">First key.</param>
		/// <param name="keyB">Second key.</param>
		/// <returns></returns>
		public static Keys[] Combination(Keys keyA, Keys keyB)
		{

			return new Keys[] { keyA, keyB };

		}

		/// <summary>
		/// A simple function to write more legible code when generating keyboard combinations.
		/// </summary>
		/// <param name="keyA">First key.</param>
		/// <param name="keyB">Second key.</param>
		/// <param name="keyC">Third key.</param>
		/// <returns></returns>
		public static Keys[] Combination(Keys keyA, Keys keyB, Keys keyC)
		{

			return new Keys[] { keyA, keyB, keyC };

		}

		/// <summary>
		/// To simulate input of this key.
		/// </summary>
		public void FeedInput()
		{

			feedingInput = true;

		}

		/// <summary>
		/// Stops feeding fake input.
		/// </summary>
		public void UnfeedInput()
		{

			feedingInput = false;

		}

		/// <summary>
		/// Returns true if the given key shares this key's keyboard combination or its gamepad combination.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool RepeatsWith(ActionKey key)
        {

			// Matching either combination is enough. A null combination on either side never
			// matches, so two keyboard-only keys are compared on keys alone.
			if (EqualsKeyCombination(key.keyComb) || EqualsButtonCombination(key.buttonComb))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns if a key combination is identical to this one
		/// </summary>
		/// <param name="keyComp"></param>
		/// <returns></returns>
		public bool EqualsKeyCombination(Keys[] keyComp)
        {
			if (keyComb == null || keyComp == null || keyComb.Length != keyComp.Length)
			{

				return false;

			}

			// Order does not matter: {A, B} equals {B, A}. Only membership is tested, not counts,
			// so with equal lengths {A, A} also matches {A, B}.
			for (int i = 0; i < keyComp.Length; i++) {

				//False till demostrated otherwise.
				bool isEqual = false;

				for (int j = 0; j < keyComb.Length; j++) {

					if (keyComp[i] == keyComb[j]) {
						isEqual = true;
					}

				}

				if (!isEqual) {

					return false;

				}

			}

			return true;
		}

		/// <summary>
		/// Returns if the button combination is identical to this one.
		/// </summary>
		/// <param name="keyComp"></param>
		/// <returns></returns>
		public bool EqualsButtonCombination(GamePadKeys[] keyComp) {

			if (buttonComb == null || keyComp == null || buttonComb.Length != keyComp.Length) {

				return false;

			}

			for (int i = 0; i < keyComp.Length; i++) {

				//False till demostrated otherwise.
				bool isEqual = false;

				for (int j = 0; j < buttonComb.Length; j++) {

					if (keyComp[i] == buttonComb[j]) {
						isEqual = true;
					}

				}

				if (!isEqual) {

					return false;

				}

			}

			return true;
		}

		/// <summary>
		/// Determines if all the assigned keys are down at the same time, any combination of buttons, or is simply feeding input.
		/// </summary>
        /// <returns></returns>
        public bool Pressed(bool cont, bool onlyPad)
        {
			
			// Simulated input wins over real input. The pad is checked first, and when it reports
			// a press KeyPressed is not called, so the keyboard latch is not updated that frame.
			if (feedingInput) return true;
			if (PadPressed(cont)) return true;
            if (onlyPad) return false;
            return KeyPressed(cont);
        }

		/// <summary>
		/// Determines if all the assigned keys on the keyboard are down at the same time.
		/// </summary>
		/// <returns></returns>
		protected bool KeyPressed(bool cont) {
			
			if (keyComb == null) return false;

			bool returnContinous = cont;
			bool keyPressed = false;
			for (int i = 0; i < keyComb.Length; i++) {

				keyPressed = InputHelper.KeyDownContinous(keyComb[i]);
				
				// While latched, the first key found up clears the latch. The combination then
				// reads as not pressed this frame, and a new press is reported on a later frame.
				if (!keyReleased)
                {

					if (!keyPressed)
                    {

						keyReleased = true;
						return false;

					}

				} else if (!keyPressed) {

					return false;

				}

			}

			//Here all of the keys were down. Now should we return true, or toggle to return true only if they were pressed for a single frame?
			if (returnContinous) {

				// Continuous mode reports every frame all keys are held and leaves the latch as
				// the loop set it.
				return true;

			} else {

				//First encounter with the two objects at the same time.
				if (!keyReleased) {
					
					return false;
					
				} else {
					
					// Latch so the following frames return false until some key of the combination
					// is released.
					keyReleased = false;
					return true;
					
				}
				
				
			}
			
		}

		/// <summary>
		/// Determines if all the assigned keys on the controller are down at the same time.
		/// </summary>
		/// <returns></returns>
		protected bool PadPressed(bool cont) {
			
			// The pad is never read when the action is bound to the keyboard device.
			if (controllerIndex == PlayerDevice.Keyboard) return false;

			if (buttonComb == null) return false;

			bool returnContinous = cont;
			bool buttonPressed = false;
			for (int i = 0; i < buttonComb.Length; i++) {

				buttonPressed = InputHelper.GetGamepadButtonDown(buttonComb[i], controllerIndex);

				if (!buttonReleased) {

					if (!buttonPressed) {

						buttonReleased = true;
						return false;

					}

				} else if (!buttonPressed) {

					return false;

				}

			}

			//Here all of the keys were down. Now should we return true, or toggle to return true only if they were pressed for a single frame?
			if (returnContinous) {

				return true;

			} else {

				//First encounter with the two objects at the same time.
				if (!buttonReleased) {
					
					return false;
					
				} else {
					
					buttonReleased = false;
					return true;
					
				}
				
			}
			
		}
		
		#endregion
        
    }
}
