/*
 * Runs moving flame-thrower hazards for an ObjectLayer. ActiveHazardLayer owns one shared tile
 * layer and a list of FlameHazard objects. Each FlameHazard pairs a wheel tile and a skull tile
 * with its own particle layer and looping sound cue. On each Update from the owning layer, every
 * hazard moves back and forth along one axis within its range, alternates between shooting and
 * waiting, and damages a hero that touches its flame box. Clear disposes every hazard and empties
 * the shared tile layer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;
namespace Rennovia
{
	public class ActiveHazardLayer
	{
		protected TileLayer flameLayer;
		protected ObjectLayer owner;
		protected List<FlameHazard> hazard;
		public ObjectLayer ObjectLayer { get { return owner; } }
		public TileLayer FlameLayer { get { return flameLayer; } }
		public bool UsesSkulls { get; private set; }
		public float Counter { get; set; }
		public ActiveHazardLayer(ObjectLayer objectLayer)
		{
			owner = objectLayer;
			// All hazard tiles go into this one layer, which is why Clear can empty its Tiles once
			// instead of each hazard removing its own two tiles.
			flameLayer = new TileLayer(owner.SceneManager, Vector3.Zero, owner.LayerCamera, 3, "FlameHazardLayer");
			owner.SceneManager.AddLayer(flameLayer);
			hazard = new List<FlameHazard>();
			owner.SceneManager.AddLayer(flameLayer);
			Counter = 0;
		}
		/// <summary>
		/// speed is distance moved per unit of the owner's TimeDelta, and range is the distance
		/// allowed from origPos. wait, shoot and dev are in TimeDelta units. vert picks the firing
		/// axis and mirror flips direction.
		/// </summary>
		public void AddHazard(Vector2 origPos, float speed, float range, float wait, float shoot, float dev, bool vert, bool sync, bool mirror)
		{
			FlameHazard f = new FlameHazard(origPos, this, speed, range, wait, shoot, dev, vert, sync,mirror);
			hazard.Add(f);
		}
		public void Clear()
		{
			foreach (FlameHazard f in hazard)
				f.Dispose();
			flameLayer.Tiles.Clear();
			hazard.Clear();
		}
		public void Update()
		{
			// ObjectLayer.Update calls this once per substep, so Counter sums the split TimeDelta
			// values.
			Counter += owner.TimeDelta;
			foreach (FlameHazard f in hazard)
				f.Update();
		}
	}
	public class FlameHazard
	{
		FlameThrowerParticleSystem flamethrower;
		Tile skullTile, wheelTile;
		protected Cue cue;
		protected float speed, range, waitTime, shootTime, dev, distTravelled;
		protected bool vertical, movingOpposite, syncShootToMove,mirror;
		protected RectangleF collCheck;
		protected Vector2 origPos, pos;
		protected ActiveHazardLayer owner;
		/// <summary>
		/// Time spent in the current shoot or wait phase; CheckFlame resets it to zero at every
		/// phase change.
		/// </summary>
		public float counter;
		protected int damage;
		protected ObjectLayer objectLayer { get { return owner.ObjectLayer; } }
		protected SceneManager sceneManager { get { return objectLayer.SceneManager; } }
		protected float timeDelta { get { return objectLayer.TimeDelta; } }
		public FlameHazard(Vector2 originalPos, ActiveHazardLayer hazardOwner, float fSpeed, float fRange,  float fWait, float fShoot, float fDev, bool vert, bool sync,bool mirrored)
		{
			owner = hazardOwner;
			speed = fSpeed;
			range = fRange;
			waitTime = fWait;
			shootTime = fShoot;
			dev = fDev;
			vertical = vert;
			syncShootToMove = sync;
			pos = origPos = originalPos;
			mirror = mirrored;
			damage = 5;
			movingOpposite = false;
			// The cue is started and paused straight away so that CheckFlame can later Resume and
			// Pause it as the flame toggles.
			cue = SoundEngine.GetCue("flamegas");
			cue.Play();
			cue.Pause();
			// Init reads vertical, range and mirror, so it must run after they are assigned.
			Init();

		}
		
		public void Dispose()
		{
			this.sceneManager.RemoveAndDisposeLayer(flamethrower);
			this.cue.Dispose();
		}
		protected void Init()
		{
			string imageName = "stage3tower.png";
			var tex = sceneManager.Media.CreateTexture2DFromFile(imageName);
			wheelTile = new Tile(owner.FlameLayer, tex, new Rectangle(0, 0, 12, 11), Vector2.Zero, new Vector3(6, 5, 0),
				Vector2.One, Vector3.Zero, false, false);
			skullTile = new Tile(owner.FlameLayer);
			skullTile.CloneInfo(wheelTile);
			// The skull copies the wheel's settings but samples a different source column: 64 for
			// vertical hazards, 32 otherwise.
			skullTile.TexCoord = new Vector2(vertical ? 64 : 32, 0);
			// With a zero range the wheel tile is hidden and only the skull shows.
			if (range == 0)
				wheelTile.Visible = false;
			owner.FlameLayer.AddTile(wheelTile);
			owner.FlameLayer.AddTile(skullTile);

			flamethrower = new FlameThrowerParticleSystem(sceneManager, Vector3.Zero, owner.ObjectLayer.LayerCamera, 2, "FlameThrower", Color.White, "");
			sceneManager.AddLayer(flamethrower);
			if (mirror)
			{
				if (vertical)
				{
					wheelTile.MirrorVertical = true;
					skullTile.MirrorVertical = true;
				}
				else
				{
					wheelTile.MirrorHorizontal = true;
					skullTile.MirrorHorizontal = true;
				}
			}
			InitSettings();

			// The flame box is 72 long along the firing axis and 4 wide across it.
			int length = 72;
			int width = 4;
			collCheck = new RectangleF(0f, 0f, vertical ? width : length, vertical ? length : width);
			distTravelled = 0;
		}

		protected void InitSettings()
		{
			flamethrower.AutoAdding = true;
			float horizPower = 350.0f;
			if (mirror)
				horizPower *= -1;
			// Particles are pushed along the firing axis at 350, negated when mirrored.
			Vector3 grav = new Vector3(vertical ? 0 : horizPower, vertical ? horizPower : 0, 0);
			float base_scale = 0.45f;
			flamethrower.Settings.Duration = new System.TimeSpan((long)(flamethrower.Settings.Duration.Ticks * 0.75f));
			flamethrower.Settings.MaxEndSize = flamethrower.Settings.MaxEndSize *base_scale;
			flamethrower.Settings.MinEndSize = flamethrower.Settings.MinEndSize *base_scale;
			base_scale = 0.65f;
			flamethrower.Settings.MaxStartSize = flamethrower.Settings.MaxStartSize * base_scale;
			flamethrower.Settings.MinStartSize = flamethrower.Settings.MinStartSize * base_scale;

			float start = .5f;
			float end = .5f;
			// Both colours use 0.5 per channel, which casts to 127, so particles come out at half
			// intensity and half alpha.
			flamethrower.Settings.MinColor = new Color((byte)(255 * end), (byte)(255 * end), (byte)(255 * end), (byte)(255 * end));
			flamethrower.Settings.MaxColor = new Color((byte)(255 * start), (byte)(255 * start), (byte)(255 * start), (byte)(255 * start));
			SetInitPos();
			flamethrower.Settings.Gravity = grav;
			
		}
		/// <summary>
		/// Uses dev as a phase offset into the shoot-plus-wait cycle to pick the starting state,
		/// while counter stays at zero. Example: shoot 60, wait 40, dev 130 gives 130 % 100 = 30,
		/// which is under 60, so the hazard starts shooting. dev 170 gives 70, so it starts
		/// waiting. A dev of zero keeps the shooting state set in InitSettings.
		/// </summary>
		protected void SetInitPos()
		{
			if (dev == 0)
				return;
			int totalTime = (int)(shootTime + waitTime);
			int currTime = (int)dev % totalTime;
			if (currTime < shootTime)
					flamethrower.AutoAdding = true;
			else
					flamethrower.AutoAdding = false;
		}
		/// <summary>
		/// Moves pos across the firing axis: a horizontal hazard slides along Y and a vertical one
		/// along X. The step is speed times TimeDelta, with the sign flipped while movingOpposite
		/// is set.
		/// </summary>
		protected void SyncTiles()
		{
			float totMove = speed * timeDelta;
			if (movingOpposite)
				totMove *= -1;
			if (!vertical)
				pos.Y += totMove;
			else
				pos.X += totMove;
			Vector2 tilePos = pos;
			// The tiles are offset on the firing axis: -4 when mirrored, +4 otherwise. Vertical
			// wheels get a further -2 (mirrored) or +4 on Y.
			if (!vertical)
				tilePos.X -= mirror ? 4 : -4;
			else
				tilePos.Y -= mirror ? 4 : -4;
			wheelTile.Pos = tilePos;
			if (vertical)
				wheelTile.PosY += mirror ? -2 : 4;
			skullTile.Pos = tilePos;
			CheckPassedRange();
			counter += timeDelta;
			CheckFlame();
			// Wheel spin follows the signed distance moved, at 15 units of roll per unit of
			// travel.
			wheelTile.Roll += totMove*15;
		}
		/// <summary>
		/// Toggles between shooting and waiting once counter passes the length of the current
		/// phase. It then resets counter and resumes or pauses the gas sound to match.
		/// </summary>
		protected void CheckFlame()
		{
			bool changeShootState = false;
			if (flamethrower.AutoAdding && counter > shootTime)
				changeShootState = true;
			if (!flamethrower.AutoAdding && counter > waitTime)
				changeShootState = true;
			if (changeShootState)
			{
				counter = 0;
				flamethrower.AutoAdding = !flamethrower.AutoAdding;
				if (flamethrower.AutoAdding)
					cue.Resume();
				else
					cue.Pause();
			}
		}
		/// <summary>
		/// Reverses only after pos goes further than range from origPos; the four checks set the
		/// flag so that motion heads back toward origPos for either sign of speed. Example: with
		/// range 32 and speed 2, the offset reaches 33, movingOpposite becomes true, and pos falls
		/// until the offset passes -32, where the flag clears again.
		/// </summary>
		protected void CheckPassedRange()
		{
			float passedRange =0;
			if (!vertical)
				passedRange = pos.Y - origPos.Y;
			else
				passedRange = pos.X - origPos.X;
			if (System.Math.Abs(passedRange) > this.range)
			{
				if (passedRange < 0 && speed < 0 && !movingOpposite)
					movingOpposite = true;
				if (passedRange < 0 && speed > 0 && movingOpposite)
					movingOpposite = false;
				if (passedRange > 0 && speed < 0 && movingOpposite)
					movingOpposite = false;
				if (passedRange > 0 && speed > 0 && !movingOpposite)
					movingOpposite = true;
			}
		}
		/// <summary>
		/// Places the emitter at pos plus fixed offsets: (8, 6) when horizontal, (4, 4) when
		/// vertical and unmirrored, and (4, 8) when vertical and mirrored.
		/// </summary>
		protected void CheckFireLaunch()
		{
			flamethrower.Pos = pos;
			if (vertical)
			{
				flamethrower.PosX += 4;
				if (!mirror)
				flamethrower.PosY += 4;
			}
			else
			{
				flamethrower.PosX += 8;
				flamethrower.PosY += 6;
			}
			if (vertical && mirror)
				flamethrower.PosY += 8;
		}
		/// <summary>
		/// The order matters: the emitter is placed from the position SyncTiles has just moved, and
		/// the collision box is then built around the emitter.
		/// </summary>
		public void Update()
		{
			SyncTiles();
			CheckFireLaunch();
			CheckCollision();
		}
		/// <summary>
		/// No damage is dealt while waiting or during the first 10 time units of a shooting phase,
		/// because counter restarts at each toggle.
		/// </summary>
		protected void CheckCollision()
		{
			if (!flamethrower.AutoAdding || counter < 10)
				return;
			if (vertical)
			{
				collCheck.X = flamethrower.PosX - collCheck.Width / 2;
				// The vertical box is centred in X on the emitter. Unmirrored, it spans Y from
				// emitter - 70 to emitter + 2; mirrored, from emitter + 2 to emitter + 74.
				collCheck.Y = flamethrower.PosY - (mirror ? -collCheck.Width / 2 : collCheck.Height - collCheck.Width / 2);
			}
			else
			{
				// The horizontal box is centred in Y on the emitter. Unmirrored, it spans X from
				// emitter - 70 to emitter + 2; mirrored, from emitter - 2 to emitter + 70.
				collCheck.X = flamethrower.PosX - (mirror ? collCheck.Height / 2 : collCheck.Width - collCheck.Height / 2);
				collCheck.Y = flamethrower.PosY - collCheck.Height / 2;
			}
			var hero = objectLayer.Terrain.IsCollidingWithHero(collCheck);//Check collision
			// A fixed 5 damage is passed on each substep in which the box hits a hero.
			if (hero != null)
				hero.TakeDamage(null, damage,false);
		}
	}
}
