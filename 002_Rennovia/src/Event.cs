/*
 * Defines map events held by an ObjectLayer and driven by per-update calls to Update. The abstract
 * Event carries a name, an active flag and an XML position. TriggerEvent adds a rectangle and
 * vertex list that are rebuilt whenever position or size changes; the area, death-pit and callback
 * triggers test these against each hero of the owning layer. Function-based events wrap delegates
 * that fire on an explicit Activate call, on an evaluator, after a count of updates, or on every
 * update. WhiteFade and WhiteFadeNextAreaEvent ramp the alpha of a white quad on a separate
 * primitive layer, and the latter switches map once the quad is opaque.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Rennovia
{
	#region Abstract

	/// <summary>
	/// For use with the object layer, this is a base class for interactivity requests 
	/// such as NPC inputs, scripted windows/events, checking for zones, or 
	/// perhaps seperate sprite layers/shaders
	/// </summary>
	public abstract class Event : Entity2D //inherits position since its a trigger zone
	{
		/// <summary>
		/// Holder object layer
		/// </summary>
		protected ObjectLayer owner;
		/// <summary>
		/// When true, Refresh leaves the active flag alone; when false, Refresh reactivates the
		/// event.
		/// </summary>
		protected bool persistent;
		protected bool removeOnMapChange;

		public bool Persistent { get { return persistent; } }
		public bool RemoveOnMapChange { get { return removeOnMapChange; } set { removeOnMapChange = value; } }

		#region Publics

		/// <summary>
		/// Every new event starts active, non-persistent and kept across map changes; subclasses
		/// may override these after the base constructor runs.
		/// </summary>
		public Event(ObjectLayer objectLayer, string eventName)
		{
			name = eventName;
			owner = objectLayer;
			isActive = true;
			persistent = false;
			removeOnMapChange = false;
		}
		/// <summary>
		/// Both helpers read through the owning layer on each access, so they reflect that layer's
		/// current scene manager and camera.
		/// </summary>
		protected SceneManager sceneManager { get { return owner.SceneManager; } }
		protected Camera camera { get { return owner.LayerCamera; } }
		#endregion

		#region Methods
		/// <summary>
		/// Activate the event
		/// </summary>
		public virtual void Activate(string eventParams)
		{
			isActive = true;
		}

		public virtual void Undo()
		{
		}

		public virtual void Refresh()
		{
			// Persistent events keep whatever active state they reached, so a one-shot event that
			// has switched itself off stays off after a refresh.
			if (!persistent)
			{
				isActive = true;
			}
		}

		/// <summary>
		/// Update event
		/// </summary>
		public abstract void Update();

		public override void Import(XElement node)
		{
			base.Import(node);
			XElement parent = node;

			// Descendants searches the whole subtree, so the first Pos element at any depth is
			// used; a missing element leaves the position unchanged.
			XElement item = parent.Descendants("Pos").FirstElement();
			if (item != null)
			{
				Pos = MathFunctions.Vector2FromString(item.Value);
			}
		}

		public override void Export(XmlWriter writer)
		{
			// Base data is written before Pos, matching the order Import reads in; the value is
			// Vector2.ToString text that Import hands to MathFunctions.Vector2FromString.
			base.Export(writer);

			// Position
			writer.WriteElementString("Pos", Pos.ToString());
		}
		#endregion
	}

	/// <summary>
	/// Trigger cuboid for an event to be triggered at some random point in a map
	/// </summary>
	public abstract class TriggerEvent : Event
	{
		#region Publics
		/// <summary>
		/// rect and verts are derived from Pos and dimensions and must be rebuilt by ResetRect
		/// after either changes; the Pos and Dimensions setters do that.
		/// </summary>
		protected Vector2 dimensions;
		protected Quad quad;
		protected RectangleF rect;
		protected List<Vector2> verts;
		#endregion

		#region Getters / Setters
		public Vector2 Dimensions
		{
			get
			{
				return dimensions;
			}
			set
			{
				dimensions = value;
				ResetRect();
			}
		}
		/// <summary>
		/// Overridden so that every move also moves the collision rectangle and vertices.
		/// </summary>
		public override Vector2 Pos 
		{
			get
			{
				return base.Pos;
			}
			set
			{
				base.Pos = value;
				ResetRect();
			}
		}
		#endregion
		public TriggerEvent(ObjectLayer objectLayer, Vector2 position,
			Vector2 boundDimensions, string eventName) : base(objectLayer, eventName)
		{
			// Assigning Pos runs ResetRect before dimensions is set, so ResetRect is called again
			// once both values are in place.
			Pos = position;
			dimensions = boundDimensions;
			ResetRect();
			// The translucent quad only shows the bounds for debugging and is created only when
			// collision viewing is on at construction time.
			if (RennoviaSettings.Debug.ViewCollision)
			{
				quad = new Quad(objectLayer.SceneManager, objectLayer.LayerCamera, new Vector3(Pos, 0), boundDimensions.X, boundDimensions.Y, new Color(160, 160, 0, 125));
				objectLayer.PrimitiveLayer.AddObject(quad);
			}
			removeOnMapChange = false;
		}
		#region Methods

		public override void Undo()
		{
			base.Undo();
			// Takes the debug quad off the primitive layer and drops the reference.
			owner.PrimitiveLayer.RemoveObject(quad);
			quad = null;
		}

		protected void ResetRect()
		{
			// The integer rectangle truncates both position and size, e.g. Pos (10.7, 4.2) with
			// size (32.9, 16) gives verts starting at (10, 4) sized 32 x 16, while rect keeps the
			// fractional position but the truncated size.
			Rectangle fixDim = new Rectangle((int)Pos.X, (int)Pos.Y, (int)Dimensions.X, (int)Dimensions.Y);
			rect = new RectangleF(Pos.X, Pos.Y, (int)Dimensions.X, (int)Dimensions.Y);
			verts = MathFunctions.VertsFromRect(fixDim);
		}
		#endregion
		public override void Import(XElement node)
		{
			base.Import(node);
			XElement parent = node;

			// Read after base.Import so Pos is already set; assigning through Dimensions rebuilds
			// the rectangle at the new size.
			XElement item = parent.Descendants("Dimensions").FirstElement();
			if (item != null)
			{
				Dimensions = MathFunctions.Vector2FromString(item.Value);
			}
		}

		public override void Export(XmlWriter writer)
		{
			base.Export(writer);

			writer.WriteElementString("Dimensions", Dimensions.ToString());
		}
	}

	#endregion



	#region Calculations
	/// <summary>
	/// Trigger event that activates when a given evaluator is true
	/// </summary>
	public class FunctionEvaluatedEvent : Event
	{
		protected FunctionEventMethod triggeredFunction;
		protected EvaluatorMethod evaluator;
		protected string parameters;

		#region Constructor
		public FunctionEvaluatedEvent(ObjectLayer objectLayer, FunctionEventMethod function, EvaluatorMethod funcEvaluator, 
			string eventName, string eventParams) : base(objectLayer, eventName)
		{
			triggeredFunction = function;
			evaluator = funcEvaluator;
			removeOnMapChange = false;
			parameters = eventParams;
		}
		#endregion

		#region Methods

		public override void Activate(string eventParams) // overriden: ignores inputed params
		{
			triggeredFunction.Invoke();
		} // only runs during evaluator is true. use time events etc and custom calculations for specific events

		public override void Update()
		{
			// The evaluator is polled on every update, and the function fires on each update for
			// which it returns true, not just once; the active flag is not consulted.
			if (evaluator.Invoke()) { Activate(parameters); }
		}
		#endregion
	}
	
	#endregion

	#region Function
	public class FunctionEvent : Event
	{
		protected FunctionEventMethod method;

		#region Constructor
		public FunctionEvent(ObjectLayer objectLayer, FunctionEventMethod function, string eventName, string eventParams)
			: base(objectLayer, eventName)
		{
			method = function;
			removeOnMapChange = false;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Fires only when something calls Activate, because Update does nothing, so this event
		/// never runs by itself.
		/// </summary>
		public override void Activate(string eventParams)
		{
			method();
		}

		public override void Update()
		{
		}
		#endregion
	}

	public class FunctionEventSelf : Event
	{
		protected FunctionEventSelfMethod method;

		#region Constructor
		public FunctionEventSelf(ObjectLayer objectLayer, FunctionEventSelfMethod function, string eventName, string eventParams)
			: base(objectLayer, eventName)
		{
			method = function;
			removeOnMapChange = false;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Lets the callback, which receives this event, switch it off.
		/// </summary>
		public void Deactivate()
		{
			isActive = false;
		}

		public override void Update()
		{
			// The delegate runs on every update and is handed this event, so it can read its state
			// or call Deactivate.
			method(this);
		}
		#endregion
	}

	public class TimeFunctionEvent : FunctionEvent
	{
		protected int triggerTime;
		protected int triggerCounter;

		#region Constructor
		/// <summary>
		/// After [waitTime] number of updates, activate the trigger
		/// </summary>
		public TimeFunctionEvent(ObjectLayer objectLayer, FunctionEventMethod function, int waitTime, string eventName,
			string eventParams) : base(objectLayer, function, eventName, eventParams)
		{
			triggerTime = waitTime;
			triggerCounter = 0;
			removeOnMapChange = false;
		}
		#endregion

		#region Methods
		public override void Update()
		{
			// The counter is incremented before the comparison, so with waitTime 3 the function
			// fires on the fourth update; the count then restarts at zero and it fires again every
			// fourth update.
			++triggerCounter;
			if (triggerCounter > triggerTime)
			{
				Activate("");
				triggerCounter = 0;
			}
			base.Update();
		}
		#endregion
	}

	public class CollisionFunctionEvent : FunctionEvent
	{
		protected Vector2 dimensions;

		#region Constructor
		public CollisionFunctionEvent(ObjectLayer objectLayer, FunctionEventMethod function, int waitTime,
			string eventName, string eventParams) : base(objectLayer, function, eventName, eventParams)
		{
			removeOnMapChange = false;
		}
		#endregion

		#region Methods
		public override void Update()
		{
			base.Update();
		}
		#endregion
	}
	#endregion

	#region Event Slides
	/// <summary>
	/// Use this to load in a new area. When left therein, this class will not generate a new object layer.
	/// </summary>
	public class NextAreaEvent : TriggerEvent
	{
		protected string areaName;
		protected Vector2 spawnPoint;

		public NextAreaEvent(ObjectLayer objectLayer, Vector2 position, Vector2 boundDimensions, Vector2 spawnPosition, string nextArea, string eventName)
			: base(objectLayer, position, boundDimensions, eventName)
		{
			spawnPoint = spawnPosition;
			areaName = nextArea;
			removeOnMapChange = false;
		}

		/// <summary>
		/// Virtual so subclasses can choose when the switch happens; the result reports whether the
		/// owning layer accepted the map change.
		/// </summary>
		protected virtual bool NextArea()
		{
			return owner.SetCurrentMap(spawnPoint, areaName, false);
		}

		#region Methods
		public override void Update()
		{
			if (!isActive) { return; }
			foreach (Hero h in owner.Heroes)
			{
				// Tests the hero's main rectangle against the trigger rectangle, whereas the pit
				// and callback triggers compare vertex lists.
				if (RectangleF.IsCollision(h.Rect.MainRect, this.rect))
				{
					// The event is deactivated only when the map change succeeds; otherwise it
					// keeps testing and retries on the next update.
					if (NextArea())
					{
						isActive = false;
					}
				}
			}
		}
		#endregion
	}

	public class DeathPitEvent : TriggerEvent
	{
		public DeathPitEvent(ObjectLayer objectLayer, Vector2 position,
			Vector2 boundDimensions, string eventName)
			: base(objectLayer, position, boundDimensions, eventName)
		{
		}
		#region Methods
		public override void Update()
		{
			if (!isActive) { return; }
			foreach (Hero h in owner.Heroes)
			{
				// Dead heroes are skipped, so SpawnDeath runs when a living hero's terrain
				// vertices overlap the pit rather than on every update afterwards.
				if ((!h.IsDead) && (MathFunctions.IsColliding(h.BodyMask.TerrainObject.Vertices, this.verts)))
				{
					h.SpawnDeath();
				}
			}
		}
		#endregion
	}

	public class AreaTriggerFunctionEvent : TriggerEvent
	{
		protected string areaName;
		protected Vector2 spawnPoint;

		private FunctionEventMethod Callback;

		public AreaTriggerFunctionEvent(ObjectLayer objectLayer, Vector2 position, Vector2 boundDimensions, string eventName, FunctionEventMethod pCallback)
			: base(objectLayer, position, boundDimensions, eventName)
		{
			Callback = pCallback;
		}

		#region Methods
		public override void Update()
		{
			if (!isActive) { return; }
			foreach (Hero h in owner.Heroes)
			{
				// A colliding hero runs the callback and clears the active flag, so later updates
				// return at the guard above.
				if (MathFunctions.IsColliding(h.BodyMask.TerrainObject.Vertices, this.verts))
				{
					Callback();
					isActive = false;

				}
			}
		}
		#endregion
	}
	#endregion

	#region Effects
	/// <summary>
	/// A standalone helper, not an Event: it owns a white quad the size of the back buffer on its
	/// own primitive layer and is advanced by its user through FillScreen.
	/// </summary>
	public class WhiteFade
	{
		protected PrimitiveLayer primLayer;		//Nice trans effects denigrates this to not a trigger event
		protected Quad whiteQuad;
		protected float alpha;
		protected float counter;
		protected int limit;
		protected Camera cam;
		protected bool isActive;
		protected ObjectLayer owner;

		public bool IsActive { get { return isActive; } }
		public float Alpha { get { return alpha; } }

		public WhiteFade(ObjectLayer obj, Camera camera, int timeLimit)
		{
			whiteQuad = new Quad(obj.SceneManager, camera, Vector3.Zero, RennoviaSettings.Display.BackBufferDimensions.X,
				RennoviaSettings.Display.BackBufferDimensions.Y, new Color(255, 255, 255, 0));
			// The layer is kept out of post-processing and added to the current map once, at
			// construction.
			primLayer = new PrimitiveLayer(obj.SceneManager, Vector3.Zero, camera, 10, "WhiteLayer");
			primLayer.AddObject(whiteQuad);
			primLayer.PostProcessable = false;
			obj.CurrentMap.AddLayer(primLayer);

			cam = camera;
			isActive = false;
			owner = obj;
			limit = timeLimit;
		}

		/// <summary>
		/// Resets the hold counter and makes the quad transparent again.
		/// </summary>
		public void Activate()
		{
			isActive = true;
			primLayer.Visible = true;
			counter = 0;
			whiteQuad.Colour = new Color(255, 255, 255, 0);
		}

		/// <summary>
		/// Alpha rises by 0.5 per unit of delta, so with delta 1 it takes 510 calls to reach 255.
		/// From then on each call returns true and adds delta to counter, and once counter reaches
		/// limit the fade disposes itself.
		/// </summary>
		public bool FillScreen(float delta)
		{
			alpha += 0.5f * delta;
			// The quad follows the camera's top-left corner on each call, so it stays over the
			// view while the camera moves.
			whiteQuad.Pos = cam.TopLeftTarget;
			whiteQuad.Colour = new Color(255, 255, 255, (int)(byte)alpha);
			whiteQuad.MapVerts();
			if (alpha >= 255)
			{
				alpha = 255;
				counter += delta;
				if (counter >= limit)
				{
					Dispose();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Hides the layer and clears the active flag, so callers can poll IsActive to learn that
		/// the fade has ended.
		/// </summary>
		public void Dispose()
		{
			isActive = false;
			primLayer.Visible = false;
			owner.SceneManager.RemoveLayer(primLayer);
		}
	}

	/// <summary>
	/// Use this to load in a new area. When left therein, this class will not generate a new object layer.
	/// </summary>
	public class WhiteFadeNextAreaEvent : NextAreaEvent
	{
		protected PrimitiveLayer primLayer;		//Nice trans effects denigrates this to not a trigger event
		protected Quad whiteQuad;
		protected float alpha;

		public WhiteFadeNextAreaEvent(ObjectLayer objectLayer, Vector2 position, Vector2 boundDimensions, 
			Vector2 spawnPoint, string nextArea, string eventName)
			: base(objectLayer, position, boundDimensions, spawnPoint, nextArea, eventName)
		{
			// The quad uses a fixed 384 x 240 size rather than the back-buffer size used by
			// WhiteFade.
			whiteQuad = new Quad(sceneManager, camera, Vector3.Zero, 384, 240, new Color(255,255,255, 0));
			primLayer = new PrimitiveLayer(sceneManager, Vector3.Zero, camera, 10, "WhiteLayer");
			primLayer.AddObject(whiteQuad);
			objectLayer.CurrentMap.AddLayer(primLayer);

			alpha = 0;
		}

		#region Methods
		/// <summary>
		/// This override replaces the hero collision test, so the fade runs from the first update
		/// while the event is active, not when a hero enters the bounds.
		/// </summary>
		public override void Update()
		{
			if (!isActive) { return; }

			// Alpha grows by a fixed 0.5 per update regardless of frame time, so it first passes
			// 255 on the 511th update; the map switch is then requested and the event deactivates.
			alpha += 0.5f;

			if (alpha > 255)
			{
				NextArea();
				isActive = false;
			}

			whiteQuad.Pos = camera.TopLeftTarget;
			whiteQuad.Colour = new Color(255, 255, 255,(int)(byte)alpha);
			whiteQuad.MapVerts();
		}
		#endregion
	}
	#endregion
}
