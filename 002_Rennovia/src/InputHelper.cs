/*
 * Polls the keyboard and four gamepad slots into static snapshots on each Update call, then
 * answers key and button queries from those snapshots. Two logical players, GamePad1 and GamePad2,
 * are bound lazily to physical pad slots: the first pad seen pressing a queried button claims the
 * player, a slot held by the other player is skipped, and a disconnect seen in Update releases the
 * claim. Stick and trigger directions count as pressed once they are pushed past a per-player
 * sensitivity margin. KeyDown and GetGamepadButtonReleased share one timestamp, so a press
 * accepted by either one blocks both for InputTime ticks. Queries read the last snapshot, so
 * Update must run before them each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Linq;

namespace Rennovia
{
    public class InputHelper
    {

        /// <summary>
        /// Length of the repeat-suppression window in TimeHelper ticks; KeyDown and
        /// GetGamepadButtonReleased return false until this many ticks have passed since oldTime.
        /// </summary>
        static int inputTime = 200;
        /// <summary>
        /// Tick of the last press accepted by KeyDown or GetGamepadButtonReleased. It is one value
        /// for the keyboard and every pad, so a press on one device also delays the others.
        /// </summary>
        static int oldTime = 0;

        /// <summary>
        /// Snapshots filled by Update. Until the first Update they hold default states, with no
        /// keys or buttons down and IsConnected false.
        /// </summary>
        static KeyboardState keyState;
        static GamePadState padState1;
        static GamePadState padState2;
        static GamePadState padState3;
        static GamePadState padState4;

        static int stampSize = 20;
        public static int InputTime { get { return inputTime; } set { inputTime = value; } }
        public static int OldTime { get { return oldTime; } set { oldTime = value; } }
        static bool init = false;

        /// <summary>
        /// Maps a physical slot to its snapshot from the last Update. A value other than One to
        /// Four gets a default, unconnected state.
        /// </summary>
        public static GamePadState GetPadState(PlayerIndex index)
        {
            GamePadState state = new GamePadState();
            if (index == PlayerIndex.One)
            {
                state = padState1;
            }
            if (index == PlayerIndex.Two)
            {
                state = padState2;
            }
            if (index == PlayerIndex.Three)
            {
                state = padState3;
            }
            if (index == PlayerIndex.Four)
            {
                state = padState4;
            }
            return state;
        }

        static void Initialize()
        {
            inputStamps = new List<ControlStamp>();
            init = true;
        }

        /// <summary>
        /// True once the player is bound to a physical pad. While false, the matching PlayerIndex
        /// field is not used for lookups, though it keeps its last value.
        /// </summary>
        static bool HasSetPlayer1Index = false;
        static bool HasSetPlayer2Index = false;

        static PlayerDevice iLastMenuDevice = PlayerDevice.Keyboard;

        /// <summary>
        /// Physical slot bound to each player. Both start as PlayerIndex.One, the enum default,
        /// which is why the binding checks also test the HasSet flags.
        /// </summary>
        public static PlayerIndex Player1Index;
        public static PlayerIndex Player2Index;

        static List<ControlStamp> inputStamps;

        /// <summary>
        /// Only the flags are cleared, so the next gamepad query for each player rebinds it to
        /// whichever pad presses the queried button.
        /// </summary>
        public static void ResetControllerIndexBindings()
        {
            HasSetPlayer1Index = false;
            HasSetPlayer2Index = false;
        }

        /// <summary>
        /// A disconnected pad releases whichever player was bound to it, so the next press on any
        /// pad rebinds that player through GetGamepadButtonDown.
        /// </summary>
        private static void CheckForPlayerPadDisconnect(PlayerIndex playerIndex, GamePadState padState)
        {
            if (!padState.IsConnected)
            {
                if (Player1Index == playerIndex && HasSetPlayer1Index)
                {
                    HasSetPlayer1Index = false;
                }
                if (Player2Index == playerIndex && HasSetPlayer2Index)
                {
                    HasSetPlayer2Index = false;
                }
            }
        }

        /// <summary>
        /// Must run once per frame before any query. The disconnect checks come after the polls
        /// because they read the fresh states.
        /// </summary>
        public static void Update()
        {
            if (!init)
            {
                Initialize();
            }

            keyState = Keyboard.GetState();
            padState1 = GamePad.GetState(PlayerIndex.One);
            padState2 = GamePad.GetState(PlayerIndex.Two);
            padState3 = GamePad.GetState(PlayerIndex.Three);
            padState4 = GamePad.GetState(PlayerIndex.Four);
            CheckForPlayerPadDisconnect(PlayerIndex.One, padState1);
            CheckForPlayerPadDisconnect(PlayerIndex.Two, padState2);
            CheckForPlayerPadDisconnect(PlayerIndex.Three, padState3);
            CheckForPlayerPadDisconnect(PlayerIndex.Four, padState4);
        }
        
        /// <summary>
        /// Example with inputTime 200: after a press accepted at tick 1000, calls at tick 1150
        /// return false even while the key is held, and a call at tick 1200 reads the key. Only a
        /// true result moves oldTime.
        /// </summary>
        public static bool KeyDown(Keys key)
        {
            int time = TimeHelper.GetTotalTicks;
            if (time < oldTime + inputTime)
            {
                return false;
            }
            
            bool temp = KeyDownContinous(key);
            if (temp)
            {
                oldTime = TimeHelper.GetTotalTicks;
            }
            return temp;
        }

        // Keyboard input
        public static bool KeyDownContinous(Keys key)
        {
            // Reads the snapshot with no time window, so it is true on every frame the key is
            // held. The result reflects the last Update.
            return InputHelper.keyState.IsKeyDown(key);
        }

        /// <summary>
        /// Re-polls everything first, including the gamepad disconnect checks, so calling it can
        /// release player bindings as a side effect.
        /// </summary>
        public static bool KeyDownContinousForceUpdate(Keys key)
        {
            Update();
            return keyState.IsKeyDown(key);
        }
        // Whichever shift,ctrl,alt is down...
        public static bool KeyDownCompound()
        {
            // True if any one of the six modifier keys is held in the snapshot.
            return KeyDownContinous(Keys.LeftAlt) || KeyDownContinous(Keys.RightAlt) ||
                KeyDownContinous(Keys.LeftControl) || KeyDownContinous(Keys.RightControl) ||
                KeyDownContinous(Keys.LeftShift) || KeyDownContinous(Keys.RightShift);
        }

        /// <summary>
        /// Each button goes through GetGamepadButtonDown, so calling this for an unbound player can
        /// bind that player to a pad. For the keyboard it always yields an empty array.
        /// </summary>
        public static GamePadKeys[] GetPressedButtons(PlayerDevice index)
        {
            List<GamePadKeys> arr = StringHelper.GetValues<GamePadKeys>();

            List<GamePadKeys> temp = new List<GamePadKeys>();
            foreach (GamePadKeys k in arr)
            {
                if (GetGamepadButtonDown(k, index))
                {
                    temp.Add(k);
                }
            }
            return temp.ToArray();
        }

        /// <summary>
        /// An unbound player reports not connected even when pads are plugged in. The keyboard
        /// always reports connected, and any other device reports false.
        /// </summary>
        public static bool IsConnected(PlayerDevice index)
        {
            if (index == PlayerDevice.GamePad1)
            {
                if (!InputHelper.HasSetPlayer1Index)
                {
                    return false;
                }
                if (InputHelper.Player1Index == PlayerIndex.One)
                {
                    return InputHelper.padState1.IsConnected;
                }
                if (InputHelper.Player1Index == PlayerIndex.Two)
                {
                    return InputHelper.padState2.IsConnected;
                }
                if (InputHelper.Player1Index == PlayerIndex.Three)
                {
                    return InputHelper.padState3.IsConnected;
                }
                if (InputHelper.Player1Index == PlayerIndex.Four)
                {
                    return InputHelper.padState4.IsConnected;
                }
            }
            else if (index == PlayerDevice.GamePad2)
            {
                if (!InputHelper.HasSetPlayer2Index)
                {
                    return false;
                }
                if (InputHelper.Player2Index == PlayerIndex.One)
                {
                    return InputHelper.padState1.IsConnected;
                }
                if (InputHelper.Player2Index == PlayerIndex.Two)
                {
                    return InputHelper.padState2.IsConnected;
                }
                if (InputHelper.Player2Index == PlayerIndex.Three)
                {
                    return InputHelper.padState3.IsConnected;
                }
                if (InputHelper.Player2Index == PlayerIndex.Four)
                {
                    return InputHelper.padState4.IsConnected;
                }
            }
            else if (index == PlayerDevice.Keyboard)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The keyboard and any other device fall back to Player1Index.
        /// </summary>
        public static PlayerIndex GetIndex(PlayerDevice index)
        {
            if (index == PlayerDevice.GamePad1)
            {
                return Player1Index;
            }
            else if (index == PlayerDevice.GamePad2)
            {
                return Player2Index;
            }
            return Player1Index;
        }

        /// <summary>
        /// pInd picks the snapshot and ind indexes StickSensitivity. A direction counts when its
        /// value is within the sensitivity of full deflection: with a sensitivity of 0.25,
        /// ThumbstickLeftXMin needs X &lt;= -0.75 and LeftTrigger needs Left &gt;= 0.75. The Both
        /// cases accept either the D-pad or the left stick, and an unhandled value returns false.
        /// </summary>
        public static bool GetPressedFromState(GamePadKeys button, PlayerIndex pInd, int ind)
        {
            GamePadState state = GetPadState(pInd);

            switch (button)
            {
                case GamePadKeys.BothLeft:
                    return state.DPad.Left == ButtonState.Pressed || (state.ThumbSticks.Left.X <= -1f + RennoviaSettings.Input.StickSensitivity[ind]);
                case GamePadKeys.BothRight:
                    return state.DPad.Right == ButtonState.Pressed || (state.ThumbSticks.Left.X >= 1f - RennoviaSettings.Input.StickSensitivity[ind]);
                case GamePadKeys.BothUp:
                    return state.DPad.Up == ButtonState.Pressed || (state.ThumbSticks.Left.Y >= 1f - RennoviaSettings.Input.StickSensitivity[ind]);
                case GamePadKeys.BothDown:
                    return state.DPad.Down == ButtonState.Pressed || (state.ThumbSticks.Left.Y <= -1f + RennoviaSettings.Input.StickSensitivity[ind]);
                case GamePadKeys.Left:
                    return state.DPad.Left == ButtonState.Pressed;
                case GamePadKeys.Right:
                    return state.DPad.Right == ButtonState.Pressed;
                case GamePadKeys.Up:
                    return state.DPad.Up == ButtonState.Pressed;
                case GamePadKeys.Down:
                    return state.DPad.Down == ButtonState.Pressed;
                case GamePadKeys.ThumbstickLeftXMin:
                    return state.ThumbSticks.Left.X <= -1f + RennoviaSettings.Input.StickSensitivity[ind];
                case GamePadKeys.ThumbstickLeftXMax:
                    return state.ThumbSticks.Left.X >= 1f - RennoviaSettings.Input.StickSensitivity[ind];
                case GamePadKeys.ThumbstickLeftYMin:
                    return state.ThumbSticks.Left.Y <= -1f + RennoviaSettings.Input.StickSensitivity[ind];
                case GamePadKeys.ThumbstickLeftYMax:
                    return state.ThumbSticks.Left.Y >= 1f - RennoviaSettings.Input.StickSensitivity[ind];
                case GamePadKeys.ThumbstickRightXMin:
                    return state.ThumbSticks.Right.X <= -1f + RennoviaSettings.Input.StickSensitivity[ind];
                case GamePadKeys.ThumbstickRightXMax:
                    return state.ThumbSticks.Right.X >= 1f - RennoviaSettings.Input.StickSensitivity[ind];
                case GamePadKeys.ThumbstickRightYMin:
                    return state.ThumbSticks.Right.Y <= -1f + RennoviaSettings.Input.StickSensitivity[ind];
                case GamePadKeys.ThumbstickRightYMax:
                    return state.ThumbSticks.Right.Y >= 1f - RennoviaSettings.Input.StickSensitivity[ind];
                case GamePadKeys.A:
                    return state.Buttons.A == ButtonState.Pressed;
                case GamePadKeys.B:
                    return state.Buttons.B == ButtonState.Pressed;
                case GamePadKeys.X:
                    return state.Buttons.X == ButtonState.Pressed;
                case GamePadKeys.Y:
                    return state.Buttons.Y == ButtonState.Pressed;
                case GamePadKeys.LeftShoulder:
                    return state.Buttons.LeftShoulder == ButtonState.Pressed;
                case GamePadKeys.RightShoulder:
                    return state.Buttons.RightShoulder == ButtonState.Pressed;
                case GamePadKeys.Start:
                    return state.Buttons.Start == ButtonState.Pressed;
                case GamePadKeys.Back:
                    return state.Buttons.Back == ButtonState.Pressed;
                case GamePadKeys.LeftTrigger:
                    return state.Triggers.Left >= 1f - RennoviaSettings.Input.StickSensitivity[ind];
                case GamePadKeys.RightTrigger:
                    return state.Triggers.Right >= 1f - RennoviaSettings.Input.StickSensitivity[ind];
            }
            return false;
        }

        /// <summary>
        /// Besides reporting the button, this is where players get bound to physical pads. The
        /// keyboard never has gamepad buttons, so it returns false before any binding runs.
        /// </summary>
        public static bool GetGamepadButtonDown(GamePadKeys button, PlayerDevice index)
        {
            if (index == PlayerDevice.Keyboard)
            {
                return false;
            }
            
            // Scans all four slots for the queried button. The loop does not stop at a match, so
            // if several pads press it, the highest slot wins. A slot already bound to player 2 is
            // passed over, and sensitivity entry 0 is used during the scan.
            if (index == PlayerDevice.GamePad1 && !HasSetPlayer1Index)
            {
                for (int f = 0; f < 4; f++)
                {
                    if (GetPressedFromState(button, (PlayerIndex)f, 0))
                    {
                        if (f != (int)Player2Index || !HasSetPlayer2Index)
                        {
                            HasSetPlayer1Index = true;
                            Player1Index = (PlayerIndex)f;
                        }
                    }
                }
            }

            // Same scan for player 2, skipping the slot bound to player 1. It also uses
            // sensitivity entry 0, not player 2's own entry.
            if (index == PlayerDevice.GamePad2 && !HasSetPlayer2Index)
            {
                for (int m = 0; m < 4; m++)
                {
                    if (m != (int)Player1Index || !HasSetPlayer1Index)
                    {
                        if (GetPressedFromState(button, (PlayerIndex)m, 0))
                        {
                            HasSetPlayer2Index = true;
                            Player2Index = (PlayerIndex)m;
                        }
                    }
                }
            }
            // No pad pressed the button, so the player stays unbound and nothing is reported.
            if (index == PlayerDevice.GamePad1 && !HasSetPlayer1Index)
            {
                return false;
            }
            if (index == PlayerDevice.GamePad2 && !HasSetPlayer2Index)
            {
                return false;
            }
            PlayerIndex pInd = GetIndex(index);	
            // Player 1 reads sensitivity entry 0 and player 2 reads entry 1. This assumes
            // StickSensitivity has at least two entries.
            int ind = (index == PlayerDevice.GamePad1) ? 0 : 1;
            return GetPressedFromState(button, pInd, ind);	
        }

        /// <summary>
        /// Reports the button as down, filtered through the same shared window as KeyDown: it
        /// returns false until inputTime ticks after the last accepted press, and a true result
        /// restarts the window for keys too.
        /// </summary>
        public static bool GetGamepadButtonReleased(GamePadKeys button, PlayerDevice index)
        {
            int time = TimeHelper.GetTotalTicks;
            if (time < oldTime + inputTime)
            {
                return false;
            }
            
            bool temp = GetGamepadButtonDown(button, index);
            if (temp)
            {
                oldTime = TimeHelper.GetTotalTicks;
            }
            return temp;
        }

        #region Mouse

        public static Vector2 MousePos(Camera camera)
        {
            return Vector2.Zero;
        }

        public static Vector2 MousePos()
        {
            return Vector2.Zero;
        }

        #endregion Mouse Input

        /// <summary>
        /// Polls the four slots directly instead of using the snapshots, so the count is current
        /// even without Update. It ranges from 0 to 4 and ignores player bindings.
        /// </summary>
        public static int NumDevicesConnected
        {
            get
            {
                int num = 0;

                GamePadState p0 = GamePad.GetState(PlayerIndex.One);

                if (p0.IsConnected) num += 1;

                GamePadState p1 = GamePad.GetState(PlayerIndex.Two);

                if (p1.IsConnected) num += 1;

                GamePadState p2 = GamePad.GetState(PlayerIndex.Three);

                if (p2.IsConnected) num += 1;

                GamePadState p3 = GamePad.GetState(PlayerIndex.Four);

                if (p3.IsConnected) num += 1;

                return num;
            }
        }

        public static PlayerDevice MenuLastDeviceIndex { get { return iLastMenuDevice; } }
    }
}
