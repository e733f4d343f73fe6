  /*
   * Scripted cutscenes, each a CutsceneEvent subclass that runs a timeline on a counter advanced
   * in every Update and, at its end, loads the next map or stage and sets isActive to false.
   * Constructors set up particle layers, sound cues, captions or scripted heroes on the shared
   * scene manager and camera. Where a scene owns cues, fades or layers, its Dispose releases them
   * before the base cleanup. The city scenes drive existing characters through small nested
   * classes that press and release control keys, and chain CityOutskirts, CityScroll and
   * TowerMeteor. The meteor scenes lead through TimeTrip into the Intro stage, and the Ending
   * scenes show credit captions and finish at the main menu or the worm ending.
   */
  using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Rennovia;
using System.Xml.Linq;

namespace Parasitus
{
    /// <summary>
    /// Camera pans left to 520, then a timeline of shakes, staggered bails, the breath effect and
    /// forced damage runs until the scene loads CityOutskirts after 90.
    /// </summary>
    class CityFringeCutscene : CutsceneEvent
    {

        /// <summary>
        /// Imported paused, with AutoAdding off; it emits only while counter is between 50 and 70.
        /// </summary>
        CustomParticleSystem breath;

        /// <summary>
        /// Played and then paused at once, so the Resume at 50 continues an already started cue.
        /// </summary>
        Cue breathCue;
        /// <summary>
        /// Advances only after the camera pan ends, so every threshold in Update counts from the
        /// end of the pan.
        /// </summary>
        float counter;
        /// <summary>
        /// One driver per character, in objectLayer order; Update uses indexes 3, 5 and 6, so the
        /// layer must hold at least seven characters.
        /// </summary>
        List<FringeIntelligence> ai;

        /// <summary>
        /// Counts shakes already fired, so each of the two shakes happens once, not every frame
        /// past its threshold.
        /// </summary>
        int shakeCount;




        public CityFringeCutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            ai = new List<FringeIntelligence>();
            // Each character is cast to BasicHero; any other character type throws
            // InvalidCastException here.
            foreach (Character c in objectLayer.Characters)
            {
                ai.Add(new FringeIntelligence((BasicHero)c));
            }

            breath = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2, "IntroBreath");
            {
                // Effect settings are read from IntroBreath.xml under StringHelper.Home, then
                // depth, position and paused emission are set after Import.
                string path = StringHelper.Home + "Effects\\\\IntroBreath.xml";
                {
                    XElement node = RennoviaGlobal.GetRootNode(path);
                    breath.Import(node);
                    sceneManager.AddLayer(breath);
                    breath.Depth = 3;
                    breath.AutoAdding = false;
                    breath.Pos = new Vector2(256, 0);
                    counter = 0;
                    breathCue = SoundEngine.GetCue("frankbeam");
                    breathCue.Play();
                    breathCue.Pause();
                }
            }
        }

        public override void Update()
        {

            // The camera moves 4 units per unit of TimeDelta; from PosX 600 it needs 20 units of
            // time to reach 520 ((600 - 520) / 4).
            float speed = owner.TimeDelta * 4;
            if (camera.PosX > 520)
            {
                camera.PosX -= speed;
            }
            else
            {
                counter += owner.TimeDelta;
            }

            // Checked with > and with shakeCount, so the first shake fires once, in the first
            // frame past 10.
            if (counter > 10 && shakeCount == 0)
            {
                shakeCount++;
                owner.ShakeScreen(true);
            }
            if (counter > 20 && shakeCount == 1)
            {
                shakeCount++;
                owner.ShakeScreen(true);

            }

            // The Bail flags are set again in every frame past their thresholds, and nothing in
            // this class clears them.
            if (counter > 20)
            {
                ai[5].Bail = true;
            }
            if (counter > 35)
            {
                ai[3].Bail = true;
            }
            // These blocks run in order within one Update; past 80 the Pause below follows this
            // Resume in the same frame and leaves the cue paused.
            if (counter > 50)
            {
                breath.AutoAdding = true;
                breathCue.Resume();

                ai[6].Bail = true;
            }


            if (counter > 60)
            {
                // In every frame past 60, each character in owner.Characters takes 1000 forced
                // damage with no source.
                foreach (Character c in owner.Characters)
                {
                    c.ForceTakeDamage(null, 1000, false);
                }
            }


            if (counter > 70)
            {
                breath.AutoAdding = false;
            }


            if (counter > 80)
            {
                breathCue.Pause();
            }

            if (counter > 90)
            {
                // Dispose releases the cue before the map switch; isActive false then ends the
                // event.
                Dispose();
                owner.SetCurrentMap(Vector2.Zero, "CityOutskirts", false);
                isActive = false;
            }


            // Checked every frame, so cinematics are turned back on whenever they are found off.
            if (!owner.CinematicsOn)
            {
                owner.ToggleCinematics();
            }


            // Drivers run after the thresholds, so a Bail set in this frame takes effect in the
            // same frame.
            foreach (FringeIntelligence f in ai)
            {
                f.Update(owner.TimeDelta);
            }

            base.Update();
        }

        protected override void Dispose()
        {
            breathCue.Dispose();
            base.Dispose();
        }



        /// <summary>
        /// Drives one hero's keys: presses fire at a fixed interval until Bail is set, then
        /// releases fire and holds Right.
        /// </summary>
        public class FringeIntelligence
        {
            public BasicHero hero;
            protected float counter;
            protected float limit;
            public bool Bail;

            public FringeIntelligence(BasicHero ownerHero)
            {
                hero = ownerHero;
                Bail = false;
                FindLimit();
            }

            protected void FindLimit()
            {
                // Drawn once, in the constructor, so each hero keeps its own fixed firing interval
                // for the whole scene.
                limit = Gus.NextInt(10, 40);
            }

            public void Update(float timeDelta)
            {
                // Accumulates even while bailing, but the bail branch returns before counter is
                // compared.
                counter += timeDelta;
                if (Bail)
                {
                    // Bailing releases both fire keys and holds Right, and skips the timed firing
                    // below.
                    hero.Controls.Keys("Fire").UnfeedInput();
                    hero.Controls.Keys("SecondAlternateFire").UnfeedInput();
                    hero.Controls.Keys("Right").FeedInput();
                    return;
                }
               
                // Fire is pressed each time counter passes limit; only the bail branch releases
                // it.
                if (counter > limit)
                {
                    hero.Controls.Keys("Fire").FeedInput();

                    // The second alternate fire is pressed as well only when the hero's PosY
                    // exceeds 128.
                    if (hero.PosY > 128) 
                        hero.Controls.Keys("SecondAlternateFire").FeedInput();
                    

                    // Reset, so the next press waits another full limit.
                    counter = 0;
                }
            }
        }
    }

    /// <summary>
    /// Camera pans right toward 790 while a timer runs; the scene loads CityScroll after 120.
    /// </summary>
    public class CityOutskirtEvent : CutsceneEvent
    {

        protected float counter;



        public CityOutskirtEvent(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
           
        }

        public override void Update()
        {
            float speed = owner.TimeDelta * 4;
            // Unlike CityFringeCutscene, counter advances during the pan, so the map loads at 120
            // whether or not the camera has reached 790.
            if (camera.PosX < 790)
            {
                camera.PosX += speed;
            }
           
            counter += owner.TimeDelta;

            if (counter > 120)
            {
                owner.SetCurrentMap(Vector2.Zero, "CityScroll", false);
                isActive = false;
            }

            base.Update();
        }

        
        
        
       
    }
    /// <summary>
    /// The ship's door slides open, heroes stop crawling and fire in turn, the leg appears with
    /// screen shake, and fire layers plus a white fade lead into TowerMeteor.
    /// </summary>
    class CityScrollCutscene : CutsceneEvent
    {
        /// <summary>
        /// Activated once at 140; when it reports the screen filled, the scene ends.
        /// </summary>
        WhiteFade fade;
        /// <summary>
        /// Spaces the repeated fireball sounds after 140.
        /// </summary>
        float exCounter;
        float counter;
        List<CityScrollIntelligence> ai;

        int shakeCount;
        /// <summary>
        /// The SlideDoor tile of the ShipFront tile layer; it slides right after 20.
        /// </summary>
        protected Tile door;
        /// <summary>
        /// Once set, the door stops moving and its single screen shake has fired.
        /// </summary>
        bool doorOpened;
        /// <summary>
        /// Guards the one-time switch to fire effects and fade at 140.
        /// </summary>
        bool fallingDown;

        /// <summary>
        /// Hidden actor that is shown and restarted at 130.
        /// </summary>
        TweenActor leg;



        public CityScrollCutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            doorOpened = false;
            
            ai = new List<CityScrollIntelligence>();
            // Characters of type Hero start crawling; every character gets a driver and must be a
            // BasicHero, and Update uses ai[0] to ai[2], so at least three are needed.
            foreach (Character c in objectLayer.Characters)
            {
                if (c is Hero)
                {
                    ((BasicHero)c).Controls.Keys("crawl").FeedInput();
                }
                ai.Add(new CityScrollIntelligence((BasicHero)c));
            }

            fade = new WhiteFade(owner, camera, 200);
            counter = 0;

            TileLayer t = (TileLayer)sceneManager.FindLayer("ShipFront", false);
            door = t.FindTile("SlideDoor");
            {
                string path = StringHelper.Home + "Characters\\\\Enemies\\\\BatemanLeg.xml";
                {
                    XElement node = RennoviaGlobal.GetRootNode(path);
                    leg = new TweenActor(sceneManager, Vector3.Zero, camera, 2, "Batemanleg");
                    leg.Import(node);
                    leg.Depth = 3;
                    leg.Visible = false;
                    // The leg's animation runs at twice speed.
                    leg.TimeMultiplier = 2;
                    leg.FaceRight = false;
                    sceneManager.AddLayer(leg);
                    sceneManager.SetCaptionText("");
                }
            }

        }

        public override void Update()
        {
            // One unit per unit of TimeDelta; a door starting at PosX 200 reaches 260 after 60
            // units, so it opens at about counter 80.
            float speed = owner.TimeDelta * 1;


            if (!owner.CinematicsOn)
            {
                owner.ToggleCinematics();
            }

            counter += owner.TimeDelta;

            if (counter > 20)
            {
                if (!doorOpened)
                {
                    if (door.PosX < 260)
                    {
                        door.PosX += speed;
                    }
                    else
                    {
                        // Setting the flag stops the door and ensures this shake fires only once.
                        doorOpened = true;
                        owner.ShakeScreen(false);

                    }
                }
            }

            

            if (counter > 40)
            {
                // Heroes bail one by one, 20 units apart: the first at 40, the second at 60, the
                // third at 80.
                ai[0].Bail = true;
            }
            if (counter > 60)
            {
                ai[1].Bail = true;
            }
            if (counter > 80)
            {
                ai[2].Bail = true;
            }
             
            if (counter > 130)
            {

               


                // Visible works as a one-time flag: the leg is placed at (-224, -320), the scream
                // plays and the animation restarts only on the first frame past 130.
                if (!leg.Visible)
                {
                    leg.Pos = new Vector2(-224, -320);
                    leg.Visible = true;
                    SoundEngine.PlaySound("batemanscream");
                    leg.CurrentAnim.SetTime(0);
                }


                // Runs after the bail thresholds above and in every frame past 130, so it
                // overrides them and all heroes stop firing and crawl again.
                foreach (CityScrollIntelligence f in ai)
                {
                    f.Bail = false;
                }
                // Shakes in every frame from 130 up to 250.
                if (counter < 250)
                {
                    owner.ShakeScreen(false);
                }
            }
            if (counter > 140)
            {
                if (!fallingDown)
                {
                    fallingDown = true;
                    foreach (Layer layer in owner.SceneManager.Layers)
                    {


                        // Emission starts on every particle layer whose name contains Smoke or
                        // Flame; layers of other types are skipped.
                        if ((layer.Name.Contains("Smoke")) || (layer.Name.Contains("Flame")))
                        {
                            if (layer is ParticleSystem)
                            {
                                ((ParticleSystem)layer).AutoAdding = true;
                            }
                            
                        }
                    }
                    fade.Activate();
                }

                exCounter += owner.TimeDelta;
                // With TimeDelta at 1 per frame, exCounter exceeds 5 on the sixth frame, so a
                // fireball sound plays every sixth frame.
                if (exCounter > 5)
                {
                    exCounter = 0;
                    SoundEngine.PlaySound("Fireball_01");
                }

            }



            if (fade.IsActive)
            {
                // Once the fade is active it advances by four times TimeDelta per frame; when
                // FillScreen returns true, the map switches to TowerMeteor and the scene is
                // disposed.
                if (fade.FillScreen(owner.TimeDelta * 4))
                {
                    owner.SetCurrentMap(Vector2.Zero, "TowerMeteor", false);
                    Dispose();
                    isActive = false;
                }
            }

            // Drivers run last, so the Bail values settled above apply in this frame.
            foreach (CityScrollIntelligence f in ai)
            {
                f.Update(owner.TimeDelta);
            }


            base.Update();
        }

        /// <summary>
        /// Releases the fade and removes and disposes the leg layer this scene added.
        /// </summary>
        protected override void Dispose()
        {
            fade.Dispose();
            sceneManager.RemoveAndDisposeLayer(leg);

            base.Dispose();
        }

        /// <summary>
        /// A bailing hero presses Fire and stops crawling; otherwise Fire is released on each
        /// update.
        /// </summary>
        public class CityScrollIntelligence
        {
            public BasicHero hero;
            protected float counter;
            protected float limit;
            public bool Bail;

            public CityScrollIntelligence(BasicHero ownerHero)
            {
                hero = ownerHero;
                Bail = false;
                FindLimit();
            }

            protected void FindLimit()
            {
                limit = Gus.NextInt(10, 40);
            }

            public void Update(float timeDelta)
            {
                counter += timeDelta;
                if (Bail)
                {
                    hero.Controls.Keys("Fire").FeedInput();
                    hero.Controls.Keys("Crawl").UnfeedInput();


                    return;
                }
                else
                    hero.Controls.Keys("Fire").UnfeedInput();
            }
        }
    }



    /// <summary>
    /// A caption counts down from 2178 while time passes; after 100 a white fade runs and then the
    /// Intro stage starts.
    /// </summary>
    class TimeTripCutscene : CutsceneEvent
    {
        WhiteFade fade;
        float counter;

        bool addedWave;

        /// <summary>
        /// A float, so small per-frame decrements add up; the caption shows it truncated to an int.
        /// </summary>
        float year = 2178;



        public TimeTripCutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            fade = new WhiteFade(owner, camera, 200);
            counter = 0;

            sceneManager.SetCaptionText("" + year);
        }

        public override void Update()
        {

            counter += owner.TimeDelta;

            // year and counter both advance with TimeDelta, so year equals 2178 minus 1.2 times
            // counter: at counter 100 the caption reads 2058.
            year -= owner.TimeDelta * 1.2f;

            sceneManager.SetCaptionText("" + (int)year);

            if (counter > 0)
            {
                if (!addedWave)
                {
                    
                    addedWave = true;
                   
                }
               
            }

            // Once active, the else branch no longer runs, so Activate is called only once.
            if (fade.IsActive)
            {
                if (fade.FillScreen(owner.TimeDelta * 4))
                {
                    sceneManager.SetCaptionText("");
                    // Clears the caption, changes to the Intro stage, disposes the fade and locks
                    // camera controls before ending.
                    GameScreen.ChangeStage("Intro", false);
                    Dispose();
                    camera.LockedControls = true;
                    isActive = false;
                }
            }
            else
            {
                if (counter > 100)
                {
                    fade.Activate();
                }
            }

            base.Update();
        }

        protected override void Dispose()
        {
            fade.Dispose();

            base.Dispose();
        }
    }



    /// <summary>
    /// A comet effect flies across while the camera pans right to 2404; the scene then loads
    /// FactoryMeteor.
    /// </summary>
    class MountainMeteorCutscene : CutsceneEvent
    {
        float counter;
        Vector2 dir;
        CustomParticleSystem meteor;
        Cue cue;


        public MountainMeteorCutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            
            meteor = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2, "meteor");
            string path = StringHelper.Home + "Effects\\\\comet.xml";
            XElement node = RennoviaGlobal.GetRootNode(path);
            meteor.Import(node);
            // The comet starts offset by -128 on both axes from the camera.
            meteor.PosX = camera.PosX - 128;
            meteor.PosY = camera.PosY - 128;
            meteor.Depth = 3;
            sceneManager.AddLayer(meteor);
            cue = SoundEngine.GetCue("flameblast");
            cue.Play();
            // Mostly horizontal heading with a small vertical drift.
            dir = new Vector2(1.0f, 0.05f);
            counter = 0;
            sceneManager.SetCaptionText("1944");


            


            
        }

        public override void Update()
        {

            counter += owner.TimeDelta;
            // Per unit of TimeDelta the camera moves 20 and the comet 22 in x and 1.1 in y (20 ×
            // 1.1 × dir), so the comet pulls ahead of the view.
            float speed = owner.TimeDelta  * 20;
            meteor.Pos += speed * dir*1.1f;
            if (camera.PosX < 2404)
            {
                camera.PosX += speed;
            }
            else
            {
                // On reaching 2404 the cue is disposed, FactoryMeteor is loaded and the comet
                // layer is removed.
                cue.Dispose();
                owner.SetCurrentMap(Vector2.Zero, "FactoryMeteor", false);
                sceneManager.RemoveAndDisposeLayer(meteor);
                isActive = false;
            }
        
                


            base.Update();
        }

        protected override void Dispose()
        {
            cue.Dispose();
            sceneManager.RemoveAndDisposeLayer(meteor);


            base.Dispose();
        }
    }

    /// <summary>
    /// Same comet pass as the mountain scene, with the camera stopping at 2638 and MountainMeteor
    /// loaded next.
    /// </summary>
    class TowernMeteorCutscene : CutsceneEvent
    {
        float counter;
        Vector2 dir;
        CustomParticleSystem meteor;
        Cue cue;

        public TowernMeteorCutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {

            meteor = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2, "meteor");
            string path = StringHelper.Home + "Effects\\\\comet.xml";
            XElement node = RennoviaGlobal.GetRootNode(path);
            meteor.Import(node);
            meteor.PosX = camera.PosX - 128;
            meteor.PosY = camera.PosY - 128;
            meteor.Depth = 3;
            sceneManager.AddLayer(meteor);
            dir = new Vector2(1.0f, 0.05f);
            counter = 0;
            sceneManager.SetCaptionText("1897");
            cue = SoundEngine.GetCue("flameblast");
            cue.Play();
            


        }

        public override void Update()
        {

            counter += owner.TimeDelta;
            float speed = owner.TimeDelta * 20 ;
                meteor.Pos += speed * dir * 1.1f;
            if (camera.PosX < 2638)
            {
                camera.PosX += speed;
            }
            else
            {
                cue.Dispose();
                owner.SetCurrentMap(Vector2.Zero, "MountainMeteor", false);
                sceneManager.RemoveAndDisposeLayer(meteor);
                isActive = false;
            }





            base.Update();
        }

        protected override void Dispose()
        {
            cue.Dispose();
            sceneManager.RemoveAndDisposeLayer(meteor);


            base.Dispose();
        }
    }

    /// <summary>
    /// Same comet pass, with the camera stopping at 1780 and the TimeTrip map loaded next.
    /// </summary>
    class FactoryMeteorCutscene : CutsceneEvent
    {
        float counter;
        Vector2 dir;
        CustomParticleSystem meteor;
        Cue cue;

        public FactoryMeteorCutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {

            meteor = new CustomParticleSystem(sceneManager, Vector3.Zero, camera, 2, "meteor");
            string path = StringHelper.Home + "Effects\\\\comet.xml";
            XElement node = RennoviaGlobal.GetRootNode(path);
            meteor.Import(node);
            meteor.PosX = camera.PosX - 128;
            meteor.PosY = camera.PosY - 128;
            meteor.Depth = 3;
            sceneManager.AddLayer(meteor);
            dir = new Vector2(1.0f, 0.05f);
            counter = 0;
            sceneManager.SetCaptionText("1999");
            cue = SoundEngine.GetCue("flameblast");
            cue.Play();



        }

        public override void Update()
        {

            counter += owner.TimeDelta;
            float speed = owner.TimeDelta * 20;
            meteor.Pos += speed * dir * 1.1f;
            if (camera.PosX < 1780)
            {
                camera.PosX += speed;
            }
            else
            {
                cue.Dispose();
                owner.SetCurrentMap(Vector2.Zero, "TimeTrip", false);
                sceneManager.RemoveAndDisposeLayer(meteor);
                isActive = false;
            }





            base.Update();
        }

        protected override void Dispose()
        {
            cue.Dispose();
            sceneManager.RemoveAndDisposeLayer(meteor);


            base.Dispose();
        }
    }





    /// <summary>
    /// A scripted Ninja walks right, jumps at 50 and freezes at 55 under cinematics while credit
    /// captions change; the scene then loads Ending2 at 170.
    /// </summary>
    class Ending1Cutscene : CutsceneEvent
    {
        float counter;

        bool addedWave;

        public Ending1Cutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            counter = 0;

            // The hero's controls are disabled and Right is fed, so it walks on scripted input
            // alone.
            BasicHero hero = new Ninja(objectLayer, 10, PlayerDevice.Keyboard, true);
            hero.Pos = new Vector2(-64, 164);
            camera.PosTargetX = 192;
            camera.PosTargetY = 120;
            hero.Controls.Enable = false;
            objectLayer.AddCharacter(hero);
            objectLayer.DisableCinematics();
            hero.Controls.Keys("Right").FeedInput();


            isEnding = true;
            sceneManager.SetCaptionText("");
        }

        public override void Update()
        {

            // Advanced from the global frame time scaled by 0.0175, not from owner.TimeDelta, so
            // it does not pass through the owner's time values, including the TimeMultiplier
            // zeroed at 55.
            counter += Rennovia.TimeHelper.GetFrametime * 0.0175f;
            if (counter > 50)
            {
                if (!addedWave)
                {
                    addedWave = true;
                    // Feeds jump once, to the first entry in owner.Heroes.
                    owner.Heroes[0].Controls.Keys("jump").FeedInput();
                }
            }
            if (counter > 55)
            {
                // Guarded by CinematicsOn, so cinematics are enabled and time is frozen only once.
                if (!owner.CinematicsOn)
                {
                    owner.EnableCinematics();
                    owner.TimeMultiplier = 0;
                }
            }

            // Captions are reassigned every frame; later thresholds are checked after earlier
            // ones, so the last threshold passed wins, for example the 80 caption shows at 90.
            if (counter > 60)
            {
                sceneManager.SetCaptionText("Game Design");
            }
            if (counter > 80)
            {
                sceneManager.SetCaptionText("Lead Programmer");
            }
            if (counter > 100)
            {
                sceneManager.SetCaptionText("Soundtrack");
            }
            if (counter > 120)
            {
                sceneManager.SetCaptionText("Jordan Pell");
            }

            // Restores TimeMultiplier to 1 and turns cinematics off before loading the next map,
            // so the freeze set at 55 does not carry over.
            if (counter > 170)
            {
                owner.TimeMultiplier = 1;
                owner.DisableCinematics();
                sceneManager.SetCaptionText("");
                owner.SetCurrentMap(Vector2.Zero, "Ending2", false);
                isActive = false;
            }

            base.Update();
        }

        protected override void Dispose()
        {


            base.Dispose();
        }
    }

    /// <summary>
    /// Same pattern as Ending1 with a Trooper starting at (-216, 200) and no camera target; two
    /// captions, and Ending3 loads at 140.
    /// </summary>
    class Ending2Cutscene : CutsceneEvent
    {
        float counter;

        bool addedWave;

        public Ending2Cutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            counter = 0;

            BasicHero hero = new Trooper(objectLayer, 10, PlayerDevice.Keyboard, true);
            hero.Pos = new Vector2(-216, 200);
            
            hero.Controls.Enable = false;
            objectLayer.AddCharacter(hero);
            objectLayer.DisableCinematics();
            hero.Controls.Keys("Right").FeedInput();


            isEnding = true;
            sceneManager.SetCaptionText("");
        }

        public override void Update()
        {

            counter += Rennovia.TimeHelper.GetFrametime * 0.0175f;
            if (counter > 50)
            {
                if (!addedWave)
                {
                    addedWave = true;
                    owner.Heroes[0].Controls.Keys("jump").FeedInput();
                }
            }
            if (counter > 55)
            {
                if (!owner.CinematicsOn)
                {
                    owner.EnableCinematics();
                    owner.TimeMultiplier = 0;
                }
            }

            if (counter > 70)
            {
                sceneManager.SetCaptionText("Programmer");
            }
            if (counter > 90)
            {
                sceneManager.SetCaptionText("Casey Marlow");
            }
            

            if (counter > 140)
            {
                owner.TimeMultiplier = 1;
                owner.DisableCinematics();
                sceneManager.SetCaptionText("");
                owner.SetCurrentMap(Vector2.Zero, "Ending3", false);
                isActive = false;
            }

            base.Update();
        }

        protected override void Dispose()
        {


            base.Dispose();
        }
    }

    /// <summary>
    /// Removes the hero, pans the camera right and shows credit captions, then loads Ending4 at
    /// 250.
    /// </summary>
    class Ending3Cutscene : CutsceneEvent
    {
        float counter;

        bool addedWave;

        public Ending3Cutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            counter = 0;


            objectLayer.DisableCinematics();
            // The first hero's character is disposed, taken out of Characters, and the Heroes list
            // is emptied, so no hero remains.
            objectLayer.Heroes[0].Character.Dispose();
            objectLayer.Characters.Remove(objectLayer.Heroes[0].Character);
            objectLayer.Heroes.Clear();

            isEnding = true;
            sceneManager.SetCaptionText("");
        }

        public override void Update()
        {

            float speed = Rennovia.TimeHelper.GetFrametime * 0.0175f;
            counter +=  speed;

            // Pans while counter is under 60, about 240 units in total (4 × 60).
            if (counter < 60)
            {
                camera.PosX += speed * 4;
            }
            if (counter > 50)
            {
                
                if (!addedWave)
                {
                    addedWave = true;
                    owner.EnableCinematics();
                }
               
            }

            if (counter > 70)
            {
                sceneManager.SetCaptionText("Pixel Art");
            }
            if (counter > 90)
            {
                sceneManager.SetCaptionText("Quentin");
            }
            if (counter > 130)
            {
                sceneManager.SetCaptionText("Robin Tessaro");
            }
            if (counter > 170)
            {
                sceneManager.SetCaptionText("Mateo Villar ");
            }
            if (counter > 210)
            {
                sceneManager.SetCaptionText("Pavel Soto");
            }

            if (counter > 250)
            {
                owner.TimeMultiplier = 1;
                owner.DisableCinematics();
                sceneManager.SetCaptionText("");
                owner.SetCurrentMap(Vector2.Zero, "Ending4", false);
                isActive = false;
            }

            base.Update();
        }

        protected override void Dispose()
        {


            base.Dispose();
        }
    }

    /// <summary>
    /// Pans the camera, shows a Special Thanks heading, then each list entry in turn, and after the
    /// last one waits before leaving.
    /// </summary>
    class Ending4Cutscene : CutsceneEvent
    {
        float counter;

        bool addedWave;

        bool finished;
        float finishedCounter;

        List<String> thankList;
        int curThank;

        public Ending4Cutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            counter = 0;
            curThank = 0;

            objectLayer.DisableCinematics();
            

            isEnding = true;
            sceneManager.SetCaptionText("");

            thankList = new List<string>();

            // Shown one at a time in list order; reaching the last entry sets finished.
            thankList.Add("smoke on water max");
           thankList.Add("the tominator");
           thankList.Add("dr gonzo");
           thankList.Add("los perros");
           thankList.Add("la mancha");
           thankList.Add("el burro");
           thankList.Add("Roy Batty Awww");
           thankList.Add("Derek Haldane");
            thankList.Add("7#9");
            thankList.Add("perro supremo");
            thankList.Add("Simon Fairley");
            thankList.Add("Gregor Tull");
            thankList.Add("Neil Ashdown");
            thankList.Add("renaldo");
            thankList.Add("burger biaxtch");

            thankList.Add("the a-lan crew");
            thankList.Add("C8H10N4O2");

            thankList.Add("and you");

            



        }

        public override void Update()
        {

            float speed = Rennovia.TimeHelper.GetFrametime * 0.0175f;
            counter += speed;

            if (counter < 80)
            {
                // Decreasing PosY by 4 per counter unit while counter is under 80 moves the camera
                // about 320 units.
                camera.PosY -= speed * 4;
            }
            if (counter > 50)
            {

                if (!addedWave)
                {
                    addedWave = true;
                    owner.EnableCinematics();
                }

            }

            if (counter > 70)
            {
                // The heading shows only until the first entry replaces it at 90.
                if (curThank < 1)
                {
                    sceneManager.SetCaptionText("Special Thanks");
                }
            }

            // Entry i appears once counter exceeds 90 + 20 × i: the first at 90, the second at
            // 110, and with 18 entries the last at 430.
            if (counter > 90 + curThank*20)
            {
                sceneManager.SetCaptionText(thankList[curThank]);
                // At the last index curThank stops growing, so this check keeps passing and
                // re-sets the same caption and finished each frame.
                if(curThank >= thankList.Count-1)
                    finished = true;
                else
                    curThank++;
            }

            if (finished)
            {
                finishedCounter += speed;
                // About 100 counter units after the last entry, the scene restores time, ends
                // cinematics and clears the caption.
                if (finishedCounter > 100)
                {
                    owner.TimeMultiplier = 1;
                    owner.DisableCinematics();
                    sceneManager.SetCaptionText("");
                    // When UnlockedTrooper is already set, the music pauses and the game goes to
                    // the main menu; otherwise the WormEnding1 map is loaded.
                    if (Parasitus.UnlockedTrooper)
                    {
                        
                        SoundEngine.PauseBGM();
                        Parasitus.UnlockedTrooper  = true;
                        GameScreen.ChangeStage("gotomainmenu", false);

                    }
                    else
                        owner.SetCurrentMap(Vector2.Zero, "WormEnding1", false);
                    isActive = false;
                }
            }
            base.Update();
        }

        protected override void Dispose()
        {


            base.Dispose();
        }
    }
     /// <summary>
     /// Shows two instruction captions after cinematics begin, then pauses the music and returns to
     /// the main menu at 300.
     /// </summary>
     class WormEndingCutscene : CutsceneEvent
    {
        float counter;

        bool addedWave;



        public WormEndingCutscene(ObjectLayer objectLayer, string eventName)
            : base(objectLayer, eventName)
        {
            counter = 0;


            objectLayer.DisableCinematics();


            isEnding = true;
            sceneManager.SetCaptionText("");
        }

        public override void Update()
        {

            float speed = Rennovia.TimeHelper.GetFrametime * 0.0175f;
            counter += speed;

           
            if (counter > 50)
            {

                if (!addedWave)
                {
                    addedWave = true;
                    owner.EnableCinematics();
                }

            }

            // The caption set at 70 shows until 200, when the second caption replaces it.
            if (counter > 70)
            {
                sceneManager.SetCaptionText("Hunt the 2 Larvae");
            }
            if (counter > 200)
            {
                sceneManager.SetCaptionText("To Unlock trooper");
            }

            if (counter > 300)
            {
                owner.TimeMultiplier = 1;
                owner.DisableCinematics();
                sceneManager.SetCaptionText("");
                SoundEngine.PauseBGM();
                GameScreen.ChangeStage("gotomainmenu", false);



                isActive = false;
            }

            base.Update();
        }

        protected override void Dispose()
        {


            base.Dispose();
        }
    }
}
