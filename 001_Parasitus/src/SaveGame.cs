/*
 * Saves one file of game progress, unlocks or settings to an XNA StorageContainer and loads it
 * back as binary. Each file holds a two-byte fixed header, a one-byte format version, then a body
 * whose layout depends on that version. The version given to the constructor picks the writer, and
 * the version found on disk picks the reader, so one class handles the save (1–4), unlock (49, 50)
 * and settings (81, 82) layouts. Readers copy loaded values into static state on Parasitus and
 * RennoviaSettings. When the file's version differs from the configured one, ReadSave rewrites the
 * file in the configured layout straight away.
 */
using System;
using System.Collections.Generic;
using Rennovia;
using Microsoft.Xna.Framework;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


namespace Parasitus
{
  public class SaveGame
  {
    /// <summary>
    /// Becomes true once the file opens or a body writer finishes. It goes back to false on a bad
    /// header, on a caught read error, or in Delete.
    /// </summary>
    private bool bSaveExists;
    /// <summary>
    /// The layout this instance writes. ReadSave compares it with the version on disk to decide
    /// whether to rewrite the file.
    /// </summary>
    private byte saveVersion;

    /// <summary>
    /// Sizes playerData. The readers for versions 1–4 replace it with the count stored in the file.
    /// </summary>
    public int numPlayers;

    public PlayerSaveState[] playerData;

    public int gameDifficulty;

    /// <summary>
    /// Kept on disk as one string, with each name followed by ';'.
    /// </summary>
    public List<string> stagesUnlocked;

    public int combosUnlocked;

    public bool trooperUnlocked;

    public bool mountainWorm;

    public bool towerWorm;

    public bool vsyncOn;

    /// <summary>
    /// Cleared after a WriteSave that completes. Nothing in this class sets it to true.
    /// </summary>
    public bool IsDirty { get; set; }

    public bool Exists
    {
      get { return bSaveExists; }
    }

    /// <summary>
    /// Reset does not touch this, so the default survives Reset and Delete.
    /// </summary>
    public bool rumbleOn = true;

    public string sFilename = "";

    /// <summary>
    /// The list must exist before Reset runs, because Reset clears it rather than creating it.
    /// </summary>
    public SaveGame(string filename, int noPlayers, byte version)
    {
      bSaveExists = false;
      IsDirty = false;
      numPlayers = noPlayers;
      stagesUnlocked = new List<string>();
      saveVersion = version;
      sFilename = filename;
      Reset();
    }

    /// <summary>
    /// Leaves combosUnlocked, gameDifficulty, rumbleOn, vsyncOn and bSaveExists unchanged.
    /// </summary>
    public void Reset()
    {
      playerData = new PlayerSaveState[numPlayers];
      InitPlayerData();
      stagesUnlocked.Clear();
      trooperUnlocked = false;
      mountainWorm = false;
      towerWorm = false;
    }

    private void InitPlayerData()
    {
      for (int i = 0; i < numPlayers; i++)
      {
        // Each player starts with 3 lives.
        playerData[i].numLives = 3;
      }
    }

    public void ReadSave(StorageContainer container)
    {
      try
      {
        // save files are located in the title storage location
        //
        // when we open it, we get a stream
        // which is why we can use a reader.
        Stream fileStream = container.OpenFile(sFilename, FileMode.Open);

        BinaryReader reader = new BinaryReader(fileStream);

        // Set before the header check so that a file which opens counts as existing until shown
        // otherwise.
        bSaveExists = true;

        // A fixed header
        ushort magicHeader = reader.ReadUInt16();

        // Check the header
        if (magicHeader != 0xE3A4)
        {
          // Returns without calling Reset, so the fields keep whatever values they held before the
          // call.
          bSaveExists = false;
          return;
        }

        // Get the version
        byte version = reader.ReadByte();

        // An unknown version reads no body and changes no fields, but it still differs from
        // saveVersion, so the file is rewritten from the current in-memory values.
        switch (version)
        {
          case 1: readSaveVersion_1_0(reader); break;
          case 2: readSaveVersion_1_1(reader); break;
          case 3: readSaveVersion_1_2(reader); break;
          case 4: readSaveVersion_1_3(reader); break;
          case 49: readUnlocksVersion_1_0(reader); break;
          case 50: readUnlocksVersion_1_1(reader); break;
          case 81: readSettingsVersion_1_0(reader); break;
          case 82: readSettingsVersion_1_1(reader); break;
        }
        reader.Close();

        // For example, with saveVersion 4 and a file of version 3, the version 3 layout is read
        // and then rewritten in the version 4 layout.
        if (version != saveVersion)
        {
          Debug.WriteLine("Found old version of Save. Upgrading to new version.");
          WriteSave(container);
        }
      }
      catch (FileNotFoundException)
      {
        // Any I/O failure restores defaults and marks the save as absent, so a later WriteSave
        // creates a fresh file. Exceptions that are not IOExceptions are not caught here.
        Reset();
        bSaveExists = false;
        // doesn't matter, we will create it when we are done
      }
      catch (EndOfStreamException)
      {
        Reset();
        bSaveExists = false;
        // doesn't matter, we will create it when we are done
      }
      catch (FileLoadException)
      {
        Reset();
        bSaveExists = false;
      }
      catch (IOException)
      {
        Reset();
        bSaveExists = false;
      }
    }

    /// <summary>
    /// Version 1 body: a player count, then two 16-bit values per player, then the stage string.
    /// </summary>
    private void readSaveVersion_1_0(BinaryReader reader)
    {
      numPlayers = reader.ReadUInt16();

      playerData = new PlayerSaveState[numPlayers];

      for (int i = 0; i < numPlayers; i++)
      {
        // This was at one time used to store constant easter egg data.
        // It has changed since then, and so now it remains unused.
        // For consistency, it is still written, but it does nothing.
        reader.ReadUInt16();
        playerData[i].numLives = reader.ReadUInt16();
      }

      stagesUnlocked.Clear();
      // Reads the length-prefixed string written by BinaryWriter.Write(string) in the matching
      // writer.
      string stringStages = reader.ReadString();
      // "A;B;" splits into "A", "B" and a trailing "". The check below drops empty entries, so the
      // list ends up as A and B.
      string[] stageSplit = stringStages.Split(';');
      for (int i = 0; i < stageSplit.Length; i++)
      {
        if (stageSplit[i] != "" && stageSplit[i] != null)
        {
          stagesUnlocked.Add(stageSplit[i]);
        }
      }
    }

    private void readSaveVersion_1_1(BinaryReader reader)
    {
      numPlayers = reader.ReadUInt16();

      playerData = new PlayerSaveState[numPlayers];

      for (int i = 0; i < numPlayers; i++)
      {
        // Each player record overwrites these shared fields, so only the last player's values
        // remain.
        combosUnlocked = reader.ReadUInt16();
        playerData[i].numLives = reader.ReadUInt16();
        mountainWorm = reader.ReadBoolean();
        towerWorm = reader.ReadBoolean();
      }

      // Pushes the loaded flags into the static game state that the rest of the game reads.
      Parasitus.KilledMountainWorm = mountainWorm;
      Parasitus.KilledTowerWorm = towerWorm;
      Parasitus.CurrentUnlockedCombo = combosUnlocked;

      trooperUnlocked = Parasitus.UnlockedTrooper = trooperUnlocked;

      stagesUnlocked.Clear();
      string stringStages = reader.ReadString();
      string[] stageSplit = stringStages.Split(';');
      for (int i = 0; i < stageSplit.Length; i++)
      {
        if (stageSplit[i] != "" && stageSplit[i] != null)
        {
          stagesUnlocked.Add(stageSplit[i]);
        }
      }
    }

    private void readSaveVersion_1_2(BinaryReader reader)
    {
      numPlayers = reader.ReadUInt16();

      playerData = new PlayerSaveState[numPlayers];

      for (int i = 0; i < numPlayers; i++)
      {
        playerData[i].numLives = reader.ReadUInt16();
        // Version 3 stores the tower flag before the mountain flag, the reverse of version 2.
        towerWorm = reader.ReadBoolean();
        mountainWorm = reader.ReadBoolean();
      }

      Parasitus.KilledMountainWorm = mountainWorm;
      Parasitus.KilledTowerWorm = towerWorm;

      // and difficulty
      gameDifficulty = reader.ReadInt16();

      stagesUnlocked.Clear();
      string stringStages = reader.ReadString();
      string[] stageSplit = stringStages.Split(';');
      for (int i = 0; i < stageSplit.Length; i++)
      {
        if (stageSplit[i] != "" && stageSplit[i] != null)
        {
          stagesUnlocked.Add(stageSplit[i]);
        }
      }
    }

    private void readSaveVersion_1_3(BinaryReader reader)
    {
      numPlayers = reader.ReadUInt16();

      playerData = new PlayerSaveState[numPlayers];

      for (int i = 0; i < numPlayers; i++)
      {
        playerData[i].numLives = reader.ReadUInt16();
      }

      // and difficulty
      gameDifficulty = reader.ReadInt16();

      stagesUnlocked.Clear();
      string stringStages = reader.ReadString();
      string[] stageSplit = stringStages.Split(';');
      for (int i = 0; i < stageSplit.Length; i++)
      {
        if (stageSplit[i] != "" && stageSplit[i] != null)
        {
          stagesUnlocked.Add(stageSplit[i]);
        }
      }
    }

    /// <summary>
    /// The unlock layout has no player count or per-player data: combo count, trooper flag, then
    /// the stage string.
    /// </summary>
    public void readUnlocksVersion_1_0(BinaryReader reader)
    {
      combosUnlocked = reader.ReadUInt16();
      Parasitus.CurrentUnlockedCombo = combosUnlocked;
      trooperUnlocked = reader.ReadBoolean();
      Parasitus.UnlockedTrooper = trooperUnlocked;

      stagesUnlocked.Clear();

      string stringStages = reader.ReadString();
      string[] stageSplit = stringStages.Split(';');
      for (int i = 0; i < stageSplit.Length; i++)
      {
        if (stageSplit[i] != "" && stageSplit[i] != null)
        {
          stagesUnlocked.Add(stageSplit[i]);
        }
      }
    }

    public void readUnlocksVersion_1_1(BinaryReader reader)
    {
      combosUnlocked = reader.ReadUInt16();
      Parasitus.CurrentUnlockedCombo = combosUnlocked;
      trooperUnlocked = reader.ReadBoolean();
      // The tower flag comes before the mountain flag, matching writeUnlocksVersion_1_1.
      towerWorm = reader.ReadBoolean();
      mountainWorm = reader.ReadBoolean();
      Parasitus.UnlockedTrooper = trooperUnlocked;
      Parasitus.KilledTowerWorm = towerWorm;
      Parasitus.KilledMountainWorm = mountainWorm;

      stagesUnlocked.Clear();

      string stringStages = reader.ReadString();
      string[] stageSplit = stringStages.Split(';');
      for (int i = 0; i < stageSplit.Length; i++)
      {
        if (stageSplit[i] != "" && stageSplit[i] != null)
        {
          stagesUnlocked.Add(stageSplit[i]);
        }
      }
    }

    /// <summary>
    /// Settings version 81 stores only rumble, so vsync is forced off.
    /// </summary>
    private void readSettingsVersion_1_0(BinaryReader reader)
    {
      rumbleOn = reader.ReadBoolean();
      vsyncOn = false;

      // Applies the loaded value to the engine settings right away.
      RennoviaSettings.Input.Rumble = rumbleOn;
    }

    private void readSettingsVersion_1_1(BinaryReader reader)
    {
      rumbleOn = reader.ReadBoolean();
      vsyncOn = reader.ReadBoolean();

      RennoviaSettings.Input.Rumble = rumbleOn;
      RennoviaSettings.Display.VSync = vsyncOn;
    }

    /// <summary>
    /// Writes the header, then saveVersion, then the matching body. Any exception is logged and
    /// swallowed, so callers get no signal of failure.
    /// </summary>
    public void WriteSave(StorageContainer container)
    {
      Debug.WriteLine("Writing save file: " + this.sFilename);

      try
      {
        // save files are located in the title storage location
        //
        // when we open it, we get a stream
        // which is why we can use a writer.
        Stream fileStream = container.OpenFile(this.sFilename, FileMode.OpenOrCreate, FileAccess.Write);


        // Writing binary data
        BinaryWriter writer = new BinaryWriter(fileStream);

        // A fixed header
        // (Always write this first - it identifies the save game)
        writer.Write((ushort)0xE3A4);

        // We'll store this version of the save game.
        writer.Write(saveVersion);

        // An unknown saveVersion writes only the header and version byte, and bSaveExists is not
        // set.
        switch (saveVersion)
        {
          case 1: writeSaveVersion_1_0(writer); break;
          case 2: writeSaveVersion_1_1(writer); break;
          case 3: writeSaveVersion_1_2(writer); break;
          case 4: writeSaveVersion_1_3(writer); break;
          case 49: writeUnlocksVersion_1_0(writer); break;
          case 50: writeUnlocksVersion_1_1(writer); break;
          case 81: writeSettingsVersion_1_0(writer); break;
          case 82: writeSettingsVersion_1_1(writer); break;
        }

        // Done writing!
        writer.Close();

        // Reached only after the writer has closed without an exception.
        IsDirty = false;
      }
      catch (Exception e)
      {
        Debug.WriteLine("An error occurred attempting to save: " + e.ToString());
      }
    }

    private void writeSaveVersion_1_0(BinaryWriter writer)
    {
      // Counts are written as 16-bit values to match the ReadUInt16 calls on the read side.
      writer.Write((short)numPlayers);

      for (int i = 0; i < numPlayers; i++)
      {
        // The combo count is repeated once per player. The version 1 reader skips it.
        writer.Write((short)combosUnlocked);
        writer.Write((short)playerData[i].numLives);
      }

      // For example, the stages A and B become "A;B;", which the readers split back apart.
      string stagesString = "";
      for (int i = 0; i < stagesUnlocked.Count; i++)
      {
        stagesString += stagesUnlocked[i] + ";";
      }
      writer.Write(stagesString);

      bSaveExists = true;
    }

    private void writeSaveVersion_1_1(BinaryWriter writer)
    {
      writer.Write((short)numPlayers);

      for (int i = 0; i < numPlayers; i++)
      {
        writer.Write((short)combosUnlocked);
        writer.Write((short)playerData[i].numLives);
        writer.Write(mountainWorm);
        writer.Write(towerWorm);
      }

      string stagesString = "";
      for (int i = 0; i < stagesUnlocked.Count; i++)
      {
        stagesString += stagesUnlocked[i] + ";";
      }
      writer.Write(stagesString);

      bSaveExists = true;
    }

    private void writeSaveVersion_1_2(BinaryWriter writer)
    {
      writer.Write((short)numPlayers);

      for (int i = 0; i < numPlayers; i++)
      {
        writer.Write((short)playerData[i].numLives);
        writer.Write(towerWorm);
        writer.Write(mountainWorm);
      }

      // and difficulty
      writer.Write((ushort)(gameDifficulty));

      string stagesString = "";
      for (int i = 0; i < stagesUnlocked.Count; i++)
      {
        stagesString += stagesUnlocked[i] + ";";
      }
      writer.Write(stagesString);

      bSaveExists = true;
    }

    private void writeSaveVersion_1_3(BinaryWriter writer)
    {
      writer.Write((short)numPlayers);

      for (int i = 0; i < numPlayers; i++)
      {
        writer.Write((short)playerData[i].numLives);
      }

      // and difficulty
      writer.Write((ushort)(gameDifficulty));

      string stagesString = "";
      for (int i = 0; i < stagesUnlocked.Count; i++)
      {
        stagesString += stagesUnlocked[i] + ";";
      }
      writer.Write(stagesString);

      bSaveExists = true;
    }

    /// <summary>
    /// Besides writing, this also pushes combosUnlocked into Parasitus.CurrentUnlockedCombo.
    /// </summary>
    private void writeUnlocksVersion_1_0(BinaryWriter writer)
    {
      writer.Write((ushort)combosUnlocked);
      Parasitus.CurrentUnlockedCombo = combosUnlocked;
      writer.Write(trooperUnlocked);

      string stagesString = "";
      for (int i = 0; i < stagesUnlocked.Count; i++)
      {
        stagesString += stagesUnlocked[i] + ";";
      }
      writer.Write(stagesString);

      bSaveExists = true;
    }

    private void writeUnlocksVersion_1_1(BinaryWriter writer)
    {
      writer.Write((ushort)combosUnlocked);
      Parasitus.CurrentUnlockedCombo = combosUnlocked;
      writer.Write(trooperUnlocked);
      // The tower flag comes before the mountain flag, matching readUnlocksVersion_1_1.
      writer.Write(towerWorm);
      writer.Write(mountainWorm);

      string stagesString = "";
      for (int i = 0; i < stagesUnlocked.Count; i++)
      {
        stagesString += stagesUnlocked[i] + ";";
      }
      writer.Write(stagesString);

      bSaveExists = true;
    }

    /// <summary>
    /// Version 81 body: the rumble flag only.
    /// </summary>
    private void writeSettingsVersion_1_0(BinaryWriter writer)
    {
      writer.Write(rumbleOn);

      bSaveExists = true;
    }

    private void writeSettingsVersion_1_1(BinaryWriter writer)
    {
      // Version 82 adds vsync after rumble, in the order readSettingsVersion_1_1 reads them.
      writer.Write(rumbleOn);
      writer.Write(vsyncOn);

      bSaveExists = true;
    }

    /// <summary>
    /// Deletes the file only when a save is known to exist. It always resets the fields and marks
    /// the save as absent.
    /// </summary>
    public void Delete(StorageContainer container)
    {
      if (bSaveExists)
      {
        // if we have a save, delete it
        container.DeleteFile(sFilename);
      }

      Reset();

      bSaveExists = false;
    }
  }
}
