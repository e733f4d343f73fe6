/*
 * Defines a ghoul enemy. The ghoul gets its health from the game difficulty, shares one imported
 * tile with every other ghoul and attaches a GhoulAI. GhoulAI extends the patrol, charge, attack
 * and step-back cycle with dives, which start from a finished step back once diveCounter passes
 * diveWait. A dive is one of three kinds: a plain damaging leap, a leap that fades out into an
 * invisible sneak chomp at the hero, or a fade-out followed by a chain of repeated dives. A
 * looping cue resumes while the ghoul runs into a dive and pauses when it leaps.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;

namespace Parasitus
{
    public class Ghoul : BipedalEnemy
    {
        protected static Tile baseTile = null;

        public const int anim_Stand = 0;
        public const int anim_Walk = 2;
        public const int anim_Flinch = 4;
        public const int anim_Strike = 6;
        public const int anim_Chase = 8;
        public const int anim_Chomp = 10;
        public const int anim_Surprise = 12;

        protected override float iceResistance
        {
            get { return 0f; }
        }

        public Ghoul(ObjectLayer objectLayer, int maximumHealth, int enemyLevel)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            // Health depends on difficulty, not on maximumHealth: 12 by default, 8 on Normal and
            // 20 on Hard, and both health and maxHealth get the value.
            float maxHealth = 12f;
            if (Parasitus.GameDifficulty == Difficulty.Normal)
                maxHealth -= 4;
            if (Parasitus.GameDifficulty == Difficulty.Hard)
                maxHealth += 8;
            health = this.maxHealth = maxHealth;

            LoadTile();
            SetVariables();
            takeDamageAnim = anim_Flinch;
            ai = new GhoulAI(this);
        }

        public override void Destroy()
        {
            base.Destroy();
            SoundEngine.PlaySound("ghouldie");
        }

        public override void Dispose()
        {
            base.Dispose();
            // Also disposes the AI, which releases its looping cue.
            ai.Dispose();
        }

        public static void FreeStatics()
        {
            // Clears the shared tile, so the next ghoul that is constructed imports it again from
            // XML.
            baseTile = null;
        }

        public override void SetVariables()
        {
            jumping.Inverse = true;

            string pathTitle = StringHelper.Home + @"Variables\Ghoul\";
            jumping.SetVariablesFromFile(pathTitle + "jumping.txt");

            base.SetVariables();
        }

        protected void LoadTile()
        {
            // The XML is imported and adjusted once for all ghouls, and each instance then clones
            // the result.
            if (baseTile == null)
            {
                string loadPath = StringHelper.Home + @"Characters\\Enemies\\ghoul.xml";
                node = RennoviaGlobal.GetRootNode(loadPath);
                baseTile = new Tile(charLayer);
                baseTile.Import(node);
                // Chomp frames play at half length and walk frames at three times their length.
                baseTile.Animations[anim_Chomp].FrameLengthMultiplier(0.5f);
                baseTile.Animations[anim_Walk].FrameLengthMultiplier(3f);

                // Animations come in even/odd pairs, with each odd one mirrored from the even one
                // before it; the XML must hold an even number of animations, or i + 1 runs past
                // the end.
                for (int i = 0; i < baseTile.Animations.Count; i += 2)
                    FrameAnimation.SetMirrorAnimation(baseTile.Animations[i + 1], baseTile.Animations[i]);

                for (int i = 0; i < baseTile.Animations.Count; i++)
                {
                    if (i % 2 == 0)
                        baseTile.Animations[i].AddDeviation(new Vector2(8f, 0f));
                }
            }

            tile = new Tile(charLayer);
            tile.CloneInfo(baseTile);

            // Two mask shapes are kept, upright and crawling, and the body mask starts from the
            // upright one.
            standardMaskInfo = new RectMaskInfo(new Vector2(48, 46), new Vector2(12, 36));
            crawlMaskInfo = new RectMaskInfo(new Vector2(40, 64), new Vector2(12, 24));
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);

            charLayer.AddTile(tile);
        }

        public override bool TakeDamage(Character giver, float damage, bool stun)
        {
            // A hidden ghoul takes no damage; the tile is hidden during a sneak chomp wait and
            // while waiting to reappear in a multi-dive.
            if (!tile.Visible)
                return false;
            return base.TakeDamage(giver, damage, stun);
        }

        protected override void FindTerrainDir()
        {
            base.FindTerrainDir();

            int nothingPosition = 600;
            // While walking, a frame whose length is exactly 600 clears both terrain directions.
            if (IsAnim(anim_Walk) && tile.CurrentFrame.AnimLength == nothingPosition)
                leftDir = rightDir = Vector2.Zero;
        }

        /// <summary>
        /// The override is empty, so a ghoul is never thrown back.
        /// </summary>
        public override void ThrowBack()
        {
        }

        public class GhoulAI : PatrolAndAttackAI
        {
            /// <summary>
            /// These state IDs continue after PatrolStates' 0 to 4, so the two switches in Update
            /// never handle the same state.
            /// </summary>
            public class GhoulStates
            {
                public const int SneakChomp = 5;
                public const int Dive = 6;
                public const int Surprise = 7;
            }
            public enum DiveType
            {
                Single,
                Multi,
                Chomp
            }
            /// <summary>
            /// A chained dive repeats until diveIterations reaches this limit; diveWaitDev is both
            /// the minimum dive wait and the size of its random extra.
            /// </summary>
            protected const int diveIterationsLimit = 3;
            protected const int diveWaitDev = 200;

            RectangleF attackRect;
            protected float leapSpeed;
            protected float leapStart;

            protected bool multiDive;
            protected bool isWaitingMulti;
            protected int diveIterations;
            protected bool hasDived;
            protected float counter;
            protected float tileAlpha;
            protected float sneakWaitLimit;

            protected float diveCounter;
            protected float diveWait;
            protected DiveType diveType;
            protected Vector2 appearPos;
            protected RectangleF checkRect;

            protected Microsoft.Xna.Framework.Audio.Cue horse;

            public override bool CanFlinch
            {
                // A ghoul does not flinch while it is in its attack swing.
                get { return state != PatrolStates.Attack; }
            }

            protected float diveSight
            {
                get { return 256f; }
            }

            public GhoulAI(BipedalEnemy ownerCharacter) :
                base(ownerCharacter, anim_Walk, anim_Strike, anim_Stand, anim_Stand, anim_Walk, StringHelper.Home + @"Variables\Ghoul\PatrolAndAttackAI.txt")
            {
                attackRect = new RectangleF(0f, 0f, 48, 16);
                // This probe finds the reappearance spot for a multi-dive; it takes the body
                // mask's size, 4 units shorter.
                checkRect = new RectangleF(0, 0, rectMask.Dimensions.X, rectMask.Dimensions.Y - 4f);
                neverGiveUp = true;

                isWaitingMulti = false;
                neverGiveUp = true;
                diveWait = diveWaitDev;
                SetPatrol();

                // A random start frame and counter keep ghouls out of step with one another.
                tile.CurrentAnimation.CurFrame = Gus.NextInt(0, tile.CurrentAnimation.NumFrames);
                tile.CurrentAnimation.AnimCounter = Gus.NextInt(0, tile.CurrentFrame.AnimLength);
                horse = SoundEngine.GetCue("ghoulhorse");
                // The cue is started and paused at once, so later Resume calls continue the loop.
                horse.Play();
                horse.Pause();
            }

            public override void ResetAI()
            {
                // A dive can leave the animation frozen, mid-leap or while hidden, so it is
                // restarted first; the base reset then sends any non-patrol state to Charge,
                // because neverGiveUp is set.
                if (state == GhoulStates.Dive)
                    tile.Animate = true;
                base.ResetAI();
            }

            public override bool CheckCanTakeDamage()
            {
                // Reports false for the whole dive state, including the run-up and the fade.
                if (state == GhoulStates.Dive)
                    return false;
                
                return base.CheckCanTakeDamage();
            }

            protected override void SetPatrol()
            {
                // Undoes any invisibility or fade left by a dive or a sneak chomp.
                tile.Visible = true;
                tile.SetAlpha(255);
                base.SetPatrol();
            }

            public override void Dispose()
            {
                horse.Dispose();
                base.Dispose();
            }

            protected void ChooseDive()
            {
                DiveType oldType = diveType;

                diveCounter = 0f;
                // The type is rerolled once when it repeats a Multi or when the first roll is
                // Chomp, so Chomp can only come from the reroll; diveWait becomes 200 plus a
                // random extra.
                diveType = (DiveType)(Gus.NextInt(0, 3));
                diveWait = diveWaitDev + Gus.NextInt(0, diveWaitDev);
                if (diveType == DiveType.Multi && oldType == DiveType.Multi)
                    diveType = (DiveType)(Gus.NextInt(0, 3));
                else if (diveType == DiveType.Chomp)
                {
                    diveType = (DiveType)(Gus.NextInt(0, 3));
                }

                // A Multi dive starts with multiDive false, so its first leap fades out into
                // SetMultiDive instead of hitting.
                if (diveType == DiveType.Multi)
                    multiDive = false;

                SetDive();
                horse.Resume();
            }

            protected override void HandleAttack()
            {
                // The hit box sits just in front of the body mask on the facing side, at the
                // character's centre height, and each overlapping frame calls CheckAttack with
                // strength 5.
                attackRect.X = FaceRight ? rectMask.MainRect.X2 : rectMask.MainRect.X - attackRect.Width;
                attackRect.Y = character.CentrePos.Y;
                Character interHero = terrain.IsCollidingWithHero(attackRect);
                if (interHero != null)
                    character.CheckAttack(interHero.BodyMask.TerrainObject, 5f);

                base.HandleAttack();
            }

            protected override void HandleCharge()
            {
                // Time spent charging also counts toward the next dive.
                diveCounter += timeDelta;
                base.HandleCharge();
            }

            protected override void HandleStepBack()
            {
                // Works like the base step back, except that a hill does not stop the movement and
                // diveCounter keeps growing.
                float delta = timeDelta * patrolSpeed * (faceRight ? -1  : 1);
                if (WalkDir.X != 0)
                    patrolDistance += delta;

                if (!walkCheck)
                    delta = 0;

                Pos += delta * WalkDir;

                diveCounter += timeDelta;

                if (Math.Abs(patrolDistance) > stepBackLimit)
                {
                    // Once enough time has built up, a finished step back starts a dive instead of
                    // a charge, and patrolDistance is left for the next SetStepBack to reset.
                    // Example: with diveWait 250, a dive starts only if diveCounter is above 250
                    // when the step back completes.
                    if (diveCounter > diveWait)
                    {
                        ChooseDive();
                        return;
                    }
                    patrolDistance = 0f;
                    if (seenEnemy)
                        SetCharge();
                }
            }

            protected override void SetCharge()
            {
                base.SetCharge();
            }

            protected override void SetAttack()
            {
                // Checked here as well as in the base, so the swipe sound does not play when there
                // is no hero to attack.
                if (objectLayer.HerosDead)
                    return;

                base.SetAttack();
                SoundEngine.PlaySound("ghoulswipe");
            }

            public override void Update()
            {
                // The base runs the ledge and sighting checks and handles states 0 to 4; a dive
                // chosen during its step back is then handled by the switch below in the same
                // frame.
                base.Update();

                switch (state)
                {
                    case GhoulStates.Dive:
                        Dive();
                        break;
                    case GhoulStates.SneakChomp:
                        SneakChomp();
                        break;
                    case GhoulStates.Surprise:
                        Surprise();
                        break;
                }
            }

            public void SetSneakChomp()
            {
                state = GhoulStates.SneakChomp;
                tile.Visible = false;
                tile.Animate = true;
                counter = 0f;
                // The ghoul stays hidden for 50 time units plus a random extra before it appears.
                sneakWaitLimit = 50 + Gus.NextInt(0, 50);
                character.FinishAttack();
            }

            public void SetDive()
            {
                diveIterations++;
                state = GhoulStates.Dive;

                // Points the run-up animation toward the hero, then resets the counter, leap speed
                // and alpha for a fresh dive.
                tile.SetAnimation((dirFromHero.X > 0f) ? anim_Chase + 1 : anim_Chase);


                tile.CurrentAnimation.Loop = true;
                hasDived = false;
                counter = 0f;
                leapStart = 9f;
                leapSpeed = leapStart;
                tileAlpha = 255;
            }

            public void SetMultiDive()
            {
                // SetDive below raises diveIterations to 1 and clears hasDived and counter again;
                // the hidden, frozen tile it leaves makes Dive wait in IsWaitingDive.
                diveIterations = 0;
                tile.Visible = false;
                tile.Animate = false;
                hasDived = true;
                isWaitingMulti = true;
                counter = 0f;
                SetDive();
            }

            public void SetSurprise()
            {
                state = GhoulStates.Surprise;
            }

            public void SneakChomp()
            {
                // This is the chomp phase: counter was zeroed when the ghoul appeared and must
                // pass 30 before the ghoul steps back.
                if (character.IsAnim(anim_Chomp))
                {
                    counter += timeDelta;
                    character.FinishAttack();
                    if (counter > 30f)
                        SetStepBack();
                    return;
                }

                // appearPos stops following the hero 10 units before the wait ends, so the ghoul
                // appears where the hero was a moment earlier. Example: with a limit of 70, it
                // tracks the hero until counter reaches 60 and appears once counter passes 70.
                if (counter < sneakWaitLimit - 10f)
                    appearPos = ClosestHero().CentrePos;

                counter += timeDelta;
                if (counter > sneakWaitLimit)
                {
                    tile.SetAlpha(255);
                    tile.Visible = true;
                    SoundEngine.PlaySound("ghoulattack");
                    
                    character.SetAnimation(anim_Chomp);
                    if (!objectLayer.HerosDead)
                    {
                        // If a hero is alive, the ghoul picks the chomp animation of the pair that
                        // matches its facing, moves onto the stored spot and makes a single hit
                        // check with strength 6.
                        tile.SetAnimation(faceRight ? anim_Chomp : 11);
                        Pos = appearPos;
                        Character interHero = terrain.IsCollidingWithHero(rectMask.MainRect);
                        if (interHero != null)
                            character.CheckAttack(interHero.BodyMask.TerrainObject, 6f);
                    }
                    tile.ComputeVertices();
                    counter = 0f;
                }
            }

            public void Surprise()
            {
            }

            /// <summary>
            /// Gates Dive: returns false while a multi-dive is still hidden and true otherwise.
            /// </summary>
            protected bool IsWaitingDive()
            {
                if (isWaitingMulti)
                {
                    counter += timeDelta;

                    checkRect.X = character.CentrePos.X;
                    checkRect.Y = character.PosY;
                    // The probe sits 80 units ahead of the centre, at PosY.
                    checkRect.X += faceRight ? 80 : -80;

                    // The ghoul reappears only after counter passes 50 and the probe spot touches
                    // no terrain; the chain count then restarts at 0.
                    if (counter > 50 && terrain.IsCollidingWithRest(checkRect) == null)
                    {
                        multiDive = true;
                        tile.SetAlpha(255);
                        tile.Visible = true;
                        tile.Pos = new Vector2(checkRect.X, checkRect.Y);
                        tile.ComputeVertices();
                        isWaitingMulti = false;
                        diveIterations = 0;
                    }
                    else
                        return false;
                }

                return true;
            }

            public void Dive()
            {
                // If every hero is dead during a dive, the dive is dropped for patrol, with the
                // animation restarted and the cue paused.
                if (objectLayer.HerosDead)
                {
                    tile.Animate = true;
                    horse.Pause();
                    SetPatrol();
                    return;
                }

                if (!IsWaitingDive())
                    return;

                float delta = patrolSpeed * timeDelta;
                // The run-up moves at twice the patrol speed, while a charge uses 1.5 times.
                delta *= 2f;
                if (tile.Animate)
                {
                    tile.CurrentAnimation.AnimCounter += timeDelta * 3f;
                    Pos += WalkDir * (faceRight ? delta : -delta);
                    if (hasDived)
                    {
                        counter += timeDelta;
                        // After landing, once counter passes 20, a chain continues while
                        // diveIterations is below 3; otherwise, or after a single dive, the ghoul
                        // charges. A chain therefore makes three more dives after the
                        // reappearance.
                        if (counter > 20f)
                        {
                            if (multiDive)
                            {
                                if (diveIterations < diveIterationsLimit)
                                {
                                    horse.Resume();
                                    SetDive();
                                }
                                else
                                {
                                    isWaitingMulti = false;
                                    multiDive = false;
                                    SetCharge();
                                }
                            }
                            else
                            {
                                SetCharge();
                            }
                        }
                    }
                    else
                    {
                        bool wallCollision = false;
                        if (faceRight && character.Collision.Right || !faceRight && character.Collision.Left)
                            wallCollision = true;

                        // The ghoul leaps once it is within twice the attack distance or against a
                        // wall ahead, and its animation freezes on frame 1 while it is in the air.
                        if (character.HorizontalDistanceFromHero < attackDistance * 2 || wallCollision)
                        {
                            character.StartJump();
                            tile.Animate = false;
                            horse.Pause();
                            SoundEngine.PlaySound("ghoulattack");
                            tile.CurrentAnimation.CurFrame = 1;
                        }
                    }
                }
                else if (!hasDived)
                {
                    // A Chomp dive and the first leap of a Multi fade out in the air instead of
                    // hitting. Example at timeDelta 1: alpha 255 falls by 14 a frame, reaches 3
                    // after 18 frames and goes negative on the 19th, and the switch happens on the
                    // next call.
                    if (diveType == DiveType.Chomp || (diveType == DiveType.Multi && !multiDive))
                    {
                        if (tileAlpha < 0f)
                        {
                            if (diveType == DiveType.Multi)
                                SetMultiDive();
                            else
                                SetSneakChomp();
                        }
                        else
                        {
                            tileAlpha -= timeDelta * 14f;
                            byte newAlpha = (byte)tileAlpha;
                            tile.SetAlpha(newAlpha);
                        }
                    }

					// Leap speed starts at 9 and loses 0.2 per time unit, so the forward drift
					// stops after 45 units; the drift also applies during a fade.
					this.leapSpeed -= this.timeDelta * 0.2f;
					if (this.leapSpeed < 0f)
					{
						this.leapSpeed = 0f;
					}
					delta = this.leapSpeed * this.timeDelta;
					this.PosX = this.PosX + (this.FaceRight ? delta : -delta);

                    // Only damaging leaps hit, with strength 4 while overlapping, and they end on
                    // landing, which restarts the animation and sets hasDived.
                    if (diveType != DiveType.Chomp && !(diveType == DiveType.Multi && !multiDive))
                    {
                        Character interHero = terrain.IsCollidingWithHero(character.Rect.MainRect);
                        if (interHero != null)
                            character.CheckAttack(interHero.BodyMask.TerrainObject, 4f);

                        if (!character.isAirborne)
                        {
                            tile.Animate = true;
                            character.FinishAttack();
                            hasDived = true;
                        }
                    }
                }
            }
        }
    }
}
