using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Rennovia;
using System.Xml.Linq;
namespace Rennovia
{
    /// <summary>
    /// Evaluator used to enable or disable conditional events
    /// </summary>
    public delegate bool EvaluatorMethod();
   
	public interface TextureStorageable
	{
        List<Texture2D> GetTextures();
	}
	
	public enum PlayerDevice
	{
		GamePad1 = 0,
		GamePad2 = 1,
		GamePad3 = 2,
		GamePad4 = 3,
		/// <summary>
		/// Pads take 0–3, so -1 for Keyboard cannot collide with a pad value.
		/// </summary>
		Keyboard = -1
	}

	public enum GameButtons
	{
		Left = 0,
		Right = 1,
		Up = 2,
		Down = 3,
		BlueAttack = 4,
		GreenAttack = 5,
		RedAttack = 6,
		RiseHead = 7,
		LowerHead = 8,
		SwitchAttackMode = 9,
		Subweapon = 10,

        Strafe = 11,
        Start = 12,
        Menu = 13,
    }

	/// <summary>
	/// Pressed's cont and onlyPad receive GameControls' continous and RestrictToPad.
	/// </summary>
	public interface ActionInput
	{
		//To input an action
		void FeedInput();
		//To take away a single input
		void UnfeedInput();
		//Check if action is being performed in general
		//cont: Is action continuous?
		//onlyPad: Only applicable to the joystick/trigger
		bool Pressed(bool cont, bool onlyPad);

		bool FeedingInput { get; }
		string ActionName { get; set; }
        PlayerDevice ControllerIndex { get; }
	}
	#region GamePadKeys

	/// <summary>
	/// Values are implicit from Start = 0, so inserting an entry renumbers everything after it.
	/// </summary>
	public enum GamePadKeys
	{
		Start = 0,
		Back,

		A,
		B,
		X,
		Y,

		Up,
		Down,
		Left,
		Right,

		LeftTrigger,
		RightTrigger,
		LeftShoulder,
		RightShoulder,


		/// <summary>
		/// Each thumbstick axis has separate Min and Max entries.
		/// </summary>
		ThumbstickLeftXMin,
		ThumbstickLeftXMax,
		ThumbstickLeftYMin,
		ThumbstickLeftYMax,

		ThumbstickRightXMin,
		ThumbstickRightXMax,
		ThumbstickRightYMin,
		ThumbstickRightYMax,

		BothUp,
		BothDown,
		BothRight,
		BothLeft
	}
	#endregion GamePadKeys

    /// <summary>
    /// Describes a type of event, and the function to be
    /// performed for missing optional arguments.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Numbers are explicit, so reordering keeps existing values.
        /// </summary>
        AddEnemy = 0,
        Hazard = 1,
        Flamethrower = 2,
        MoveEntity = 3,
        Blockade = 4,
        ScrollLayer = 5,
        ChangeArea = 6,
        AddPickup = 7,
    }

    public interface Hero
    {
        float Health { get; }
        int Lives { get; }
        int EnemiesKilled { get; }
        int FullCharges { get; }
        bool IsAI { get; }
        bool IsDead { get; }
        BipedalCharacter Character { get; }
        Mask BodyMask { get; }
        RectangleTerrain Rect { get; }
        PlayerDevice PlayerDevice { get; }
        GameControls Controls { get; }
        IHud Hud { get; }
        bool TryBlock(Vector2 attackPos, float attackStrength);
        bool TakeDamage(Character giver, float damage, bool stun);
        void SpawnDeath();
        void UpdateHud();
        void Destroy();
        void SwitchSceneCleanup();
    }

    public interface IHud
    {
        void SetVisible(bool isVisible);
    }

    public enum Alignment
    {
        Left = 0,
        Center,
        Right
    }


	#region Flamethrower

	//Enumerates the different elements
	public enum Element
	{
		Neutral = 0,
		Fire = 1
	}
	#endregion Flamethrower
	#region Indestructibility Effect
	public enum ShadowMode
	{
		Add = 0,
		Multiply = 1
	}
	#endregion Indestructibility Effect

	#region Pickups

	public enum PickupType
	{
		Health = 0,
		Powerup = 1,
		Life = 2

	}
	/// <summary>
	/// Function that returns a (likely new) pickup
	/// </summary>
	///<param name="origPos">The original position of the pickup</param>
	///<param name="name">The name given to the pickup</param>

	public delegate Pickup CreatePickupFunction(Vector2 origPos, string name);
	#endregion Pickups
}
