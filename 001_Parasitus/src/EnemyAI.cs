/*
 * Base class for enemy behaviour, tied to one BipedalEnemy whose position, tile, terrain, scene
 * and hero-distance data it reads or writes through forwarding properties. Subclasses supply
 * Update, SetVariables and ResetAI, and SetVariables is called from the constructor. Its only
 * logic of its own is a ledge probe that checks for terrain just ahead of the character's body
 * rectangle.
 */
using System.Collections.Generic;
using Rennovia;
using Microsoft.Xna.Framework;
namespace Parasitus
{
    public abstract class EnemyAI
    {
        /// <summary>
        /// Stored before SetVariables runs, so overrides can read it.
        /// </summary>
        protected string varPath;
        protected BipedalEnemy character;
        protected RectangleF walkCheckMask;
        /// <summary>
        /// Result of CheckWalkLedge: true when terrain touches the probe ahead, false at a ledge.
        /// </summary>
        protected bool walkCheck;

        /// <summary>
        /// Written by subclasses; outside callers only read it through State.
        /// </summary>
        protected int state;
        public int State
        {
            get
            {
                return state;
            }
        }
            
        public abstract void Update();

        public abstract void SetVariables();

        public abstract void ResetAI();

        /// <summary>
        /// Hook for subclasses; the base lets the enemy flinch.
        /// </summary>
        public virtual bool CanFlinch
        {
            get { return true; }
        }

        /// <summary>
        /// The setters write straight through to the character, so moving the AI's position moves
        /// the enemy.
        /// </summary>
        public Vector2 Pos
        {
            set
            {
                character.Pos = value;
            }

            get
            {
                return character.Pos;
            }
        }

        public float PosX
        {
            set
            {
                character.PosX = value;
            }

            get
            {
                return character.PosX;
            }
        }

        public float PosY
        {
            set
            {
                character.PosY = value;
            }

            get
            {
                return character.PosY;
            }
        }

        protected Vector2 WalkDir
        {
            get
            {
                return character.WalkDir;
            }
        }

        protected Tile tile
        {
            get
            {
                return character.Tile;
            }
        }

        protected Terrain terrain
        {
            get
            {
                return character.Terrain;
            }
        }

        protected ObjectLayer objectLayer
        {
            get
            {
                return character.ObjectLayer;
            }
        }

        protected SceneManager sceneManager
        {
            get
            {
                return character.SceneManager;
            }
        }

        /// <summary>
        /// Taken from the character's object layer, not from the character itself.
        /// </summary>
        protected Camera camera
        {
            get
            {
                return objectLayer.LayerCamera;
            }
        }

        protected string name
        {
            get
            {
                return character.Name;
            }
        }

        protected int level
        {
            get
            {
                return character.PowerLevel;
            }
        }

        protected float timeDelta
        {
            get
            {
                return character.timeDelta;
            }
        }

        protected bool FaceRight
        {
            get
            {
                return character.FaceRight;
            }
        }

        protected BipedalCharacter ClosestHero()
        {
            return character.ClosestHero();
        }

        protected RectangleTerrain rectMask
        {
            get
            {
                return character.Rect;
            }
        }

        protected List<int> CharacterStates
        {
            get
            {
                return character.States;
            }
        }

        /// <summary>
        /// Returns the same tile as the lowercase tile property.
        /// </summary>
        protected Rennovia.Tile Tile
        {
            get
            {
                return character.Tile;
            }
        }

        public EnemyAI(BipedalEnemy ownerCharacter, string variablePath)
        {
            character = ownerCharacter;
            varPath = variablePath;
            // SetVariables is virtual and runs inside this constructor, so a subclass override
            // executes before the subclass constructor body and before walkCheckMask is assigned
            // below.
            SetVariables();
            // Probe is 4 wide and 16 tall; CheckWalkLedge only moves it.
            walkCheckMask = new RectangleF(0, 0, 4, 16);
        }

        public virtual void SetActive() { }

        /// <summary>
        /// Default allows damage; subclasses can veto it.
        /// </summary>
        public virtual bool CheckCanTakeDamage()
        {
            return true;
        }

        public virtual void Dispose() { }

        public virtual void DisableEffects() { }

        protected Vector2 dirFromHero
        {
            get
            {
                return character.DirFromHero;
            }
        }

        protected float distFromHero
        {
            get
            {
                return character.DistFromHero;
            }
        }

        protected virtual void CheckWalkLedge()
        {
            // Gap between the body edge and the probe; zero keeps them touching.
            float dist = 0;
            float previousX = (rectMask.MainRect.X - walkCheckMask.Width) - dist;
            // Facing right, the probe starts at the right edge X2; facing left, it ends at the
            // left edge X. Example: X = 100, X2 = 130 puts the probe at 130 facing right or at 96
            // facing left.
            walkCheckMask.X = character.FaceRight ? rectMask.MainRect.X2 + dist : previousX;
            // The probe's top sits on the rect's Y2 edge and spans 16 units from there, so it
            // tests the ground just ahead.
            walkCheckMask.Y = rectMask.MainRect.Y2;
            walkCheck = character.Terrain.IsCollidingWithRest(walkCheckMask) != null;
        }
    }
}
