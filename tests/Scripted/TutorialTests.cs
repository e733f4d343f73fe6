/*
 * Plays the tutorial by feeding the hero's control inputs and checks that each phase waits for the
 * input it asks for. The phase is read from the tutorial layer's curBuffer field. The attack,
 * combo, block and wall-jump phases run in order and end with the stage changing to
 * "CutsceneIntro" and the tutorial layer removed. The finally block returns to the main menu and
 * puts back the unlocked combo saved at the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parasitus;
using Rennovia;
using Xunit;
using ParasitusGame = Parasitus.Parasitus;

namespace ParasitusTests
{
    [Collection("Game")]
    public class TutorialTests
    {
        private readonly GameHost host;

        public TutorialTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void PhasesAdvanceOnTheInputsTheyAskForAndEndInTheIntroCutscene()
        {
            MenuDriver.WaitForMainMenu(host);
            GameScreen screen = host.Game.GameScreen;
            ObjectLayer layer = screen.ObjectLayer;
            int combo = ParasitusGame.CurrentUnlockedCombo;
            try
            {
                host.Run(() => screen.StartTutorial());
                TutorialScreen tutorial = null;
                // Polled for up to 60 steps until a TutorialScreen shows up among the scene
                // manager's layers.
                Assert.True(SceneSteps.Until(host, () => (tutorial = screen.SceneManager.Layers.OfType<TutorialScreen>().FirstOrDefault()) != null, 60));
                host.Run(() => layer.TimeMultiplier = 3);
                BasicHero hero = (BasicHero)layer.Heroes[0];
                List<Zombie> zombies = SceneSteps.Field<List<Zombie>>(tutorial, "zombies");
                Func<int> phase = () => SceneSteps.Field<int>(tutorial, "curBuffer");
                Action<string, bool> hold = (action, down) => host.Run(() =>
                {
                    if (down)
                        hero.Controls.Keys(action).FeedInput();
                    else
                        hero.Controls.Keys(action).UnfeedInput();
                });
                Assert.Equal(2, zombies.Count);

                // move and attack: waits for an attack
                SceneSteps.Run(host, 600);
                // Six hundred steps without input leave the phase at 0, so time alone does not
                // advance it.
                Assert.Equal(0, phase());
                hold("Fire", true);
                Assert.True(SceneSteps.Until(host, () => phase() == 1, 60));
                hold("Fire", false);

                // combos: read, then on to the combo bar, which sends the first zombie
                Assert.True(SceneSteps.Until(host, () => phase() == 2 && zombies[0].IsActive, 1500));
                Assert.False(zombies[1].IsActive);
                // Each round walks right while the zombie is ahead and more than 60 units away.
                // Once near, it presses Fire on even rounds and releases it on odd ones. For
                // example, with the zombie at 400 and the hero at 300 the gap is 100, so Right is
                // held and Fire is not. The loop stops as soon as the phase leaves 2.
                for (int i = 0; i < 300 && phase() == 2; i++)
                {
                    bool near = Math.Abs(zombies[0].PosX - hero.PosX) < 60;
                    hold("Right", !near && zombies[0].PosX > hero.PosX);
                    hold("Fire", near && i % 2 == 0);
                    SceneSteps.Run(host, 10);
                }
                hold("Right", false);
                hold("Fire", false);
                Assert.Equal(3, phase());
                Assert.True(zombies[0].IsDead);

                // block: the second zombie comes; blocking its swipe is enough
                hold("block", true);
                Assert.True(SceneSteps.Until(host, () => phase() == 4, 3000));
                Assert.True(zombies[1].IsActive);
                Assert.False(zombies[1].IsDead);

                // jump and wall-jump, once told: a wall jump off the left wall ends the tutorial
                Assert.True(SceneSteps.Until(host, () => SceneSteps.Field<bool>(tutorial, "createdEvents"), 1000));
                hold("block", false);
                hold("Left", true);
                // Left stays held while jump toggles every ten steps, for at most 1000 steps or
                // until the stage leaves "Tutorial".
                for (int i = 0; i < 100 && screen.CurrentStage.Name == "Tutorial"; i++)
                {
                    hold("jump", i % 2 == 0);
                    SceneSteps.Run(host, 10);
                }
                hold("Left", false);
                hold("jump", false);
                Assert.Equal("CutsceneIntro", screen.CurrentStage.Name);
                Assert.False(ParasitusGame.EnableTutorialMode);
                Assert.DoesNotContain(tutorial, screen.SceneManager.Layers);
            }
            finally
            {
                SceneSteps.BackToMainMenu(host);
                host.Run(() =>
                {
                    ParasitusGame.CurrentUnlockedCombo = combo;
                    // Restored on both the game and the layer before the save unlocks are checked
                    // again.
                    layer.comboUnlocked = combo;
                    screen.SaveGameSystem.CheckSaveUnlocks();
                });
            }
        }
    }
}
