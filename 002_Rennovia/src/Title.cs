/*
 * Shows a stage title card as one tile on its own non-post-processed layer, animated through eight
 * 256x128 cells. Init picks the title texture from a map name, places the tile relative to the
 * camera, locks hero controls and arms a timer. Update then waits, plays the animation forward,
 * waits again, reverses it, and calls Release when the reversed playback finishes, which hides the
 * tile and restores controls and cinematics. The constructor calls Init and then Release at once,
 * which loads the town texture and leaves the card hidden and controls unlocked.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
    public class Title
    {
        /// <summary>
        /// counter adds up owner.TimeDelta each Update, so this limit is in the same units as
        /// TimeDelta.
        /// </summary>
        protected const int waitLimit = 40;

        protected Tile stageTile;
        protected TileLayer layer;
        protected StageLevel currentStage;
        protected ObjectLayer owner;
        protected float counter;
        protected bool activating;
        protected float timeDelta { get { return this.owner.TimeDelta; } }
        
        public Title(ObjectLayer ownerLayer)
        {                       
            this.owner = ownerLayer;

            this.layer = new TileLayer(this.owner.SceneManager, Vector3.Zero, this.owner.LayerCamera, 2, "Title_Tiles");
            this.layer.PostProcessable = false;

            this.stageTile = new Tile(layer);

            FrameAnimation anim = this.stageTile.Animations[0];

            anim.Loop = false;

            // i is the outer loop, so frames go down each column first: (0,0), (0,128), (0,256),
            // (0,384), then (256,0) and so on. Each frame has a duration of 50, and Init fills in
            // the texture later.
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 4; j++)
                {                   
                    anim.AddFrame(new Frame(null, new Vector2(i * 256, j * 128), new Vector2(256, 128), Vector2.Zero, 50, false, false));                    
                }

            layer.AddTile(this.stageTile);

            owner.SceneManager.AddLayer(layer);

            Init("TownEntrance");
            Release();

        }

        public void Init(string mapName)
        {          
              // While a card is showing, further calls are ignored.
              if(activating)
                return;

            // A map name with no match keeps the previous currentStage and therefore the previous
            // texture. The first four names are compared case-sensitively and the last two
            // ignoring case.
            if (mapName.Equals("TownEntrance"))
                this.currentStage = StageLevel.Town;

            if (mapName.Equals("Skyway1"))
                this.currentStage = StageLevel.CastleRoof;

            if (mapName.Equals("CastleEntrance"))
                this.currentStage = StageLevel.CastleEntrance;

            if (mapName.Equals("CastleCorner"))
                this.currentStage = StageLevel.Trial;

            if(mapName.Equals("MountainPeak", StringComparison.CurrentCultureIgnoreCase))
                this.currentStage = StageLevel.Mountain;

            if (mapName.Equals("OuterWall1", StringComparison.CurrentCultureIgnoreCase))
                this.currentStage = StageLevel.Factory;

            Texture2D texture = null;

            switch (this.currentStage)
            {
                case StageLevel.Town:
                    texture = owner.SceneManager.Media.CreateTexture2DFromFile("stage1title.png");
                    break;
                case StageLevel.CastleRoof:
                    texture = owner.SceneManager.Media.CreateTexture2DFromFile("stage3title.png");
                    break;
                case StageLevel.CastleEntrance:
                    texture = owner.SceneManager.Media.CreateTexture2DFromFile("stage2title.png");
                    break;
                // Trial reuses the stage 2 title texture.
                case StageLevel.Trial:
                    texture = owner.SceneManager.Media.CreateTexture2DFromFile("stage2title.png");
                    break;
                case StageLevel.Mountain:
                    texture = owner.SceneManager.Media.CreateTexture2DFromFile("stage4title.png");
                    break;
                case StageLevel.Factory:
                    texture = owner.SceneManager.Media.CreateTexture2DFromFile("stage5title.png");
                    break;
            }

            for (int j = 0; j < this.stageTile.CurrentAnimation.NumFrames; j++)
                this.stageTile.CurrentAnimation.Frames[j].Texture = texture;

            Vector2 viewPos = new Vector2(128,96);
            // Offsets the tile by (128,96) from the camera position. For example, a camera at
            // (640,360) puts the tile at (512,264).
            this.stageTile.Pos =new Vector2(owner.LayerCamera.Position.X, owner.LayerCamera.Position.Y)- viewPos ;                      
            this.activating = true;

            this.stageTile.CurrentAnimation.CurFrame = 0;
            this.stageTile.CurrentAnimation.Reverse = false;
            this.stageTile.Animate = false;
            this.owner.LockHeroControls();
           
            this.counter = 0;         
        }

        public void Update()
        {
            if (!this.activating)
                return;

            this.counter += this.timeDelta;

            // The first time the timer passes the limit, the animation starts and counter resets.
            // The next time, and on every later update, Reverse is set so the card plays
            // backwards.
            if (counter > waitLimit)
            {
                if (!this.stageTile.Animate)
                {
                    this.owner.EnableCinematics();

                    this.stageTile.Animate = true;
                    this.stageTile.Visible = true;
                    this.counter = 0;
                }
                else
                    stageTile.CurrentAnimation.Reverse = true;
            }          

            // Release only runs once the animation has finished while playing in reverse, not when
            // the forward pass ends.
            if (this.stageTile.CurrentAnimation.Finished&&this.stageTile.CurrentAnimation.Reverse)
                this.Release();
        }

        protected void Release()
        {            
            this.activating = false;
            this.stageTile.Visible = false;
            this.owner.UnlockHeroControls();

            this.owner.DisableCinematics();
        }
    }
}
