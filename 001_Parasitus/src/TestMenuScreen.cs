/*
 * Builds a stage-select menu by walking the stage chain from the new-game stage through each
 * NextStage. It lists every unlocked stage and the first locked one, then a Back entry. Selecting
 * an entry repeats the same walk to match the index to a stage and starts it, so both walks have
 * to stay identical for entries to map correctly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rennovia;
using Parasitus;

namespace Parasitus
{
    public class TestMenuScreen : MenuScreen
    {
        public TestMenuScreen(Parasitus game, bool CanCloseMenu, MenuScreen parent)
            : base(game, parent)
        {
            GameStage stage = GameConfig.GetStageByName(GameConfig.sNewGameStage);

            // The walk stops after adding the first locked stage, or when NextStage names no
            // stage.
            for (; stage != null; stage = GameConfig.GetStageByName(stage.NextStage))
            {
                if (game.GameScreen.SaveGameSystem.IsStageUnlocked(stage.Name))
                {
                    MenuEntries.Add("Stage - " + stage.Name);
                }
                else
                {
                    MenuEntries.Add("Stage - " + stage.Name);
                    break;
                }
            }

            MenuEntries.Add("Back");

            LeftBorder = 100;
            canCloseMenu = CanCloseMenu;

            InputHelper.InputTime = 15;
        }

        protected override void OnSelectEntry(int entryIndex)
        {
            int index = 0;
            GameStage stage = GameConfig.GetStageByName(GameConfig.sNewGameStage);
            for (; stage != null; stage = GameConfig.GetStageByName(stage.NextStage))
            {
                if (game.GameScreen.SaveGameSystem.IsStageUnlocked(stage.Name))
                {
                    if (index == entryIndex)
                    {
                        game.GameScreen.StartStage(stage.Name);
                        return;
                    }
                }
                else
                {
                    // The first locked stage listed can also be started from here.
                    if (index == entryIndex)
                    {
                        game.GameScreen.StartStage(stage.Name);
                        return;
                    }

                    break;
                }
                index++;
            }

            // Back sits one past the last stage. For example, with two unlocked stages and a
            // locked third, the break leaves index at 2 and Back is entry 3, so entryIndex >=
            // index holds.
            if (entryIndex >= index)
                ExitMenu();
        }

        public override void Render(GameTime gameTime)
        {
            // A menu without a parent opens and closes the sprite batch itself.
            if (parent == null)
            {
                game.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            }

            base.Render(gameTime);

            if (parent == null)
            {
                game.SpriteBatch.End();
            }
        }
    }

}
