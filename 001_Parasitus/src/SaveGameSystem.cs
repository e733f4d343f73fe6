/*
 * Manages four SaveGame files: one-player and two-player progress, global unlocks shared across
 * modes, and settings. Reads and writes are handed to game.RequestStorageDeviceAsync as callbacks
 * that receive a StorageContainer. After loading, stages unlocked in either progress file are
 * merged into the global unlocks. Saving records lives and difficulty, then walks the stage chain
 * from GameConfig.sNewGameStage to the beaten stage and unlocks it in both the mode's save and the
 * global unlocks. Only files marked dirty are written by AsyncWriteSaves.
 */
using System;
using System.Linq;
using Rennovia;
using Microsoft.Xna.Framework.Input;
using Rennovia.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Parasitus
{
  public class SaveGameSystem
  {
    public enum GameType
    {
      SinglePlayer,
      TwoPlayer
    }

    /// <summary>
    /// Set at the end of AsyncReadSaveGames; after that, ReadSaveGames stops requesting loads.
    /// </summary>
    private bool bSaveGamesLoaded;

    private SaveGame onePlayerSave;
    private SaveGame twoPlayerSave;

    private SaveGame globalUnlocks;

    private SaveGame gameSettings;

    private Parasitus game;

    public bool HasOnePlayerSave
    {
      // ReadSaveGames only requests a load, so the value returned is whatever onePlayerSave holds
      // at the moment the request call returns.
      get { ReadSaveGames(); return onePlayerSave.Exists; }
    }

    public bool HasTwoPlayerSave
    {
      get { ReadSaveGames(); return twoPlayerSave.Exists; }
    }

    public SaveGameSystem(Parasitus gameObj)
    {
      bSaveGamesLoaded = false;
      game = gameObj;
      // Progress files use format 4, unlocks use format 50 and settings use format 82, the version
      // each one is written in.
      onePlayerSave = new SaveGame("savgam_1p.sav", 1, 4);
      twoPlayerSave = new SaveGame("savgam_2p.sav", 2, 4);
      globalUnlocks = new SaveGame("unlocks.sav", 1, 50);
      gameSettings = new SaveGame("settings.sav", 1, 82);
    }

    /// <summary>
    /// Picks the save for the current mode, resets it in memory, and overwrites it once storage is
    /// ready.
    /// </summary>
    public void NewGame()
    {
      SaveGame currentSaveGame;

      if (game.GameScreen.Is2PlayerGame)
        currentSaveGame = twoPlayerSave;
      else
        currentSaveGame = onePlayerSave;

      currentSaveGame.Reset();

      var storageReady = new StorageReadyCallback(currentSaveGame.WriteSave);
      this.game.RequestStorageDeviceAsync(storageReady, true);
    }

    private void ReadSaveGames()
    {
      if (!bSaveGamesLoaded)
        game.RequestStorageDeviceAsync(new StorageReadyCallback(this.AsyncReadSaveGames), false);
    }

    // function to be called whenever storage device is ready
    public void AsyncReadSaveGames(StorageContainer container)
    {
      // Filenames are reassigned before reading, so each file is looked up under its fixed name.
      onePlayerSave.sFilename = "savgam_1p.sav";
      twoPlayerSave.sFilename = "savgam_2p.sav";
      globalUnlocks.sFilename = "unlocks.sav";
      gameSettings.sFilename = "settings.sav";

      onePlayerSave.ReadSave(container);
      twoPlayerSave.ReadSave(container);
      globalUnlocks.ReadSave(container);
      gameSettings.ReadSave(container);

      // Must run after the reads above so the merge sees the loaded stage lists; it only ever adds
      // stages and marks globalUnlocks dirty.
      SyncGlobalUnlockStagesWithSave(onePlayerSave);
      SyncGlobalUnlockStagesWithSave(twoPlayerSave);


      bSaveGamesLoaded = true;
    }

    /// <summary>
    /// Consults the global unlocks only, and compares names case-insensitively.
    /// </summary>
    public bool IsStageUnlocked(String stageName)
    {
      SaveGame currentSaveGame;
      currentSaveGame = globalUnlocks;
      bool thang = false;
      int count = currentSaveGame.stagesUnlocked.Count;
      for (int i = 0; i < count; i++)
      {
        if (currentSaveGame.stagesUnlocked[i].Equals(stageName, StringComparison.OrdinalIgnoreCase))
        {
          thang = true;
          break;
        }
      }

      return thang;
    }

    public GameStage GetStartStage()
    {
      SaveGame currentSaveGame;

      if (game.GameScreen.Is2PlayerGame)
        currentSaveGame = twoPlayerSave;
      else
        currentSaveGame = onePlayerSave;

      // Walks the stage chain while each stage is in this mode's list, using exact-case Contains.
      // For example, with chain A to B to C and {A, B} unlocked, C is returned; with all three
      // unlocked and no stage after C, C is returned.
      GameStage selectedStage = GameConfig.GetStageByName(GameConfig.sNewGameStage);
      while (currentSaveGame.stagesUnlocked.Contains(selectedStage.Name))
      {
        GameStage nextStage = GameConfig.GetStageByName(selectedStage.NextStage);
        if (nextStage == null)
          break;

        selectedStage = nextStage;
      }

      return selectedStage;
    }

    public void SaveGame()
    {
      int numPlayers = 0;
      SaveGame currentSaveGame;
      ObjectLayer objLayer = game.GameScreen.ObjectLayer;

      if (game.GameScreen.Is2PlayerGame)
      {
        currentSaveGame = twoPlayerSave;
        numPlayers = 2;
      }
      else
      {
        currentSaveGame = onePlayerSave;
        numPlayers = 1;
      }

      // The mode's save is marked dirty even when the early return below skips the write request,
      // so a later AsyncWriteSaves still writes the lives and difficulty.
      currentSaveGame.IsDirty = true;
      currentSaveGame.numPlayers = numPlayers;

      for (int i = 0; i < numPlayers; i++)
      {
        BasicHero CurrentHero = (BasicHero)objLayer.Heroes[i].Character;

        currentSaveGame.playerData[i].numLives = CurrentHero.Lives;
      }

      currentSaveGame.gameDifficulty = (ushort)(Parasitus.GameDifficulty);

      // unlocked the next level (and all levels before)
      GameStage beatenStage = game.GameScreen.CurrentStage;

      // only unlock more levels if the current one unlocks them
      if (!beatenStage.CanUnlock)
        return;

      GameStage currentStage = GameConfig.GetStageByName(GameConfig.sNewGameStage);

      // Adds every stage before the beaten one that has CanUnlock set. For example, with chain A
      // to B to C, C beaten and B not unlockable, A is added here and C after the loop; the loop
      // also stops if the chain ends first.
      while (!currentStage.Name.Equals(beatenStage.Name, StringComparison.OrdinalIgnoreCase))
      {
        if (currentStage.CanUnlock)
        {
          if (!currentSaveGame.stagesUnlocked.Contains(currentStage.Name))
          {
            currentSaveGame.stagesUnlocked.Add(currentStage.Name);
          }

          if (!globalUnlocks.stagesUnlocked.Contains(currentStage.Name))
          {
            globalUnlocks.stagesUnlocked.Add(currentStage.Name);
            globalUnlocks.IsDirty = true;
          }
        }

        currentStage = GameConfig.GetStageByName(currentStage.NextStage);
        if (currentStage == null)
          break;
      }

      // The beaten stage is added even if the walk never reached it.
      if (!currentSaveGame.stagesUnlocked.Contains(beatenStage.Name))
      {
        currentSaveGame.stagesUnlocked.Add(beatenStage.Name);
      }

      if (!globalUnlocks.stagesUnlocked.Contains(beatenStage.Name))
      {
        globalUnlocks.stagesUnlocked.Add(beatenStage.Name);
        globalUnlocks.IsDirty = true;
      }

      // The write request is made only after both stage lists are updated.
      game.RequestStorageDeviceAsync(new StorageReadyCallback(AsyncWriteSaves), true);
    }

    /// <summary>
    /// Writes only dirty files; settings are written separately by SaveSettings.
    /// </summary>
    private void AsyncWriteSaves(StorageContainer container)
    {
      if(onePlayerSave.IsDirty)
        onePlayerSave.WriteSave(container);
      if(twoPlayerSave.IsDirty)
        twoPlayerSave.WriteSave(container);
      if(globalUnlocks.IsDirty)
        globalUnlocks.WriteSave(container);
    }

    /// <summary>
    /// Copies the live settings into the settings save before requesting the write.
    /// </summary>
    public void SaveSettings()
    {
      gameSettings.rumbleOn = RennoviaSettings.Input.Rumble;
      gameSettings.vsyncOn = RennoviaSettings.Display.VSync;
      game.RequestStorageDeviceAsync(new StorageReadyCallback(gameSettings.WriteSave), true);
    }

    public void CheckSaveUnlocks()
    {
      // The combo count follows the object layer in either direction.
      if (globalUnlocks.combosUnlocked != game.GameScreen.ObjectLayer.comboUnlocked)
      {
        globalUnlocks.combosUnlocked = game.GameScreen.ObjectLayer.comboUnlocked;
        globalUnlocks.IsDirty = true;
      }

      // The worm and trooper flags only move from false to true here; a false in the game never
      // clears a saved true.
      if (globalUnlocks.mountainWorm != Parasitus.KilledMountainWorm && Parasitus.KilledMountainWorm)
      {
        globalUnlocks.mountainWorm = Parasitus.KilledMountainWorm;
        globalUnlocks.IsDirty = true;
      }

      if (globalUnlocks.towerWorm != Parasitus.KilledTowerWorm && Parasitus.KilledTowerWorm)
      {
        globalUnlocks.towerWorm = Parasitus.KilledTowerWorm;
        globalUnlocks.IsDirty = true;
      }

      if (globalUnlocks.trooperUnlocked != Parasitus.UnlockedTrooper && Parasitus.UnlockedTrooper)
      {
        globalUnlocks.trooperUnlocked = Parasitus.UnlockedTrooper;
        globalUnlocks.IsDirty = true;
      }

      // No write is requested while the game reports that it is already saving; IsDirty stays set,
      // so the change is written later.
      if (globalUnlocks.IsDirty && !game.IsCurrentlySaving)
      {
        game.RequestStorageDeviceAsync(new StorageReadyCallback(globalUnlocks.WriteSave), true);
      }
    }


    public void ApplySaveGame()
    {
      ObjectLayer objLayer = game.GameScreen.ObjectLayer;

      SaveGame currentSaveGame;
      int numPlayers = 0;

      if (game.GameScreen.Is2PlayerGame)
      {
        currentSaveGame = twoPlayerSave;
        numPlayers = 2;
      }
      else
      {
        currentSaveGame = onePlayerSave;
        numPlayers = 1;
      }

      // set the num of players
      currentSaveGame.numPlayers = numPlayers;

      for (int i = 0; i < numPlayers; i++)
      {
        BasicHero CurrentHero = (BasicHero)objLayer.Heroes[i].Character;
        // Lives are floored at 3: a saved 1 becomes 3, while a saved 5 stays 5.
        CurrentHero.Lives = currentSaveGame.playerData[i].numLives < 3 ? 3 : currentSaveGame.playerData[i].numLives;
      }
    }

    private void SyncGlobalUnlockStagesWithSave(SaveGame s)
    {
      // Walks the stage chain from the new-game stage until GetStageByName returns null.
      for (GameStage lastUnlockedStage = GameConfig.GetStageByName(GameConfig.sNewGameStage);
        lastUnlockedStage != null;
        lastUnlockedStage = GameConfig.GetStageByName(lastUnlockedStage.NextStage))
      {
        if (!globalUnlocks.stagesUnlocked.Contains(lastUnlockedStage.Name) && s.stagesUnlocked.Contains(lastUnlockedStage.Name))
        {
          globalUnlocks.stagesUnlocked.Add(lastUnlockedStage.Name);
          globalUnlocks.IsDirty = true;
        }
      }
    }

    public void ClearSavedData()
    {
      this.game.RequestStorageDeviceAsync(new StorageReadyCallback(this.AsyncClearSavedData), true);
    }

    /// <summary>
    /// Deletes the two progress files and the unlocks file but not the settings file, then clears
    /// the unlock statics on Parasitus.
    /// </summary>
    void AsyncClearSavedData(StorageContainer c)
    {
      onePlayerSave.Delete(c);
      twoPlayerSave.Delete(c);
      globalUnlocks.Delete(c);

      Parasitus.CurrentUnlockedCombo = 0;
      Parasitus.UnlockedTrooper = false;
      Parasitus.KilledMountainWorm = false;
      Parasitus.KilledTowerWorm = false;
      Parasitus.UnlockedTrooper = false;
    }
  }
}
