/*
 * Holds game-wide settings in static fields, shared by the whole program. Initialise creates the
 * stage list, resets some defaults, then reads GameConfig.xml from the settings path prefix.
 * LoadConfig adds one GameStage per Stage element and reads optional elements for the new-game
 * stage, a startup override, debug flags and a time multiplier; a missing element leaves its field
 * as it was. GetStartupState picks Splash or MainGame from bSplashScreen. Initialise must run
 * before the other methods, because aStages stays null until it does.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Rennovia;

using WDebug = System.Diagnostics.Debug;

namespace Parasitus
{
    public class GameConfig
    {
        // enumerate default startup level
        public static String sStartupLevelFile = "";
        public static String sStartupStage = "";
        public static Vector2 sStartupSpawn;

        // enumerate list of potential stages this game is composed of
        public static List<GameStage> aStages = null;
        public static String sNewGameStage = "";
        public static Boolean bSplashScreen = true;
        public static Boolean bDisplayDebug = false;
        public static Boolean bDisableEnemies = false;
        public static Boolean bDisableEvents = false;
        public static Boolean bDisplayFPS = false;
        public static float fTimeMultiplier = 1.0f;
      
        public static void Initialise()
        {
            // initialize stage list
            aStages = new List<GameStage>();

            // default game options
            bSplashScreen = true;

            bDisableEnemies = false;
            bDisplayFPS = false;
            fTimeMultiplier = 1.0f;

            // Defaults are set first, so any element found in the file overrides them.
            LoadConfig(RennoviaSettings.PathPrefix + "GameConfig.xml");
        }

        public static GameStage GetStageByName(String sName)
        {
            // Scans the stages in the order they were imported, so with duplicate names the first
            // one wins; if nothing matches, the result is null.
            for (int i = 0, stop = aStages.Count; i < stop; i++)
            {
                if (aStages[i].Name.CompareTo(sName) == 0)
                    return aStages[i];
            }
            return null;
        }

        public static GameState GetStartupState()
        {
            if (bSplashScreen)
                return GameState.Splash;
            else
                return GameState.MainGame;
        }

        // loads config from xml file
        public static void LoadConfig(String path)
        {
            XDocument doc = XDocument.Load(StringHelper.FixPath(path));

            // Only the first GameConfig element is read; if there is none, the stages and settings
            // keep their current values.
            XElement config = RennoviaGlobal.FirstElement(doc.Descendants("GameConfig"));
            if (config == null)
                return;

            // stage list
            foreach (XElement node in config.Descendants("Stage"))
            {
                // init new stage data
                GameStage newStage = new GameStage();
                newStage.Import(node);
                // Stages are appended, so calling LoadConfig again without Initialise would add
                // every stage a second time.
                aStages.Add(newStage);
            }

            XElement node2;

            // default starting stage
            node2 = RennoviaGlobal.FirstElement(config.Descendants("NewGameStage"));
            if (node2 != null)
                sNewGameStage = node2.Value;   

            // startup override
            node2 = RennoviaGlobal.FirstElement(config.Descendants("StartupOverride"));
            if (node2 != null)
            {
                sStartupStage = node2.Attribute("Stage").Value;
                
                XAttribute fileAttribute = node2.Attribute("File");
                String str = "";
                if (fileAttribute != null)
                    str = fileAttribute.Value;
                sStartupLevelFile = str;

                str = "";
                XAttribute spawnAttribute = node2.Attribute("Spawn");
                if (spawnAttribute != null)
                    str = spawnAttribute.Value;
                // A missing or empty Spawn attribute gives (0,0); any other value is parsed by
                // Vector2FromString.
                if ( str == "" )
                    sStartupSpawn = new Vector2(0, 0);
                else
                    sStartupSpawn = str.Vector2FromString();
            }

            // the game state to start in, with some possible overrides
            bSplashScreen = true;

            // assign debug display setting
            node2 = RennoviaGlobal.FirstElement(config.Descendants("DisplayDebug"));
            if (node2 != null)
                bDisplayDebug = Convert.ToBoolean(node2.Value);

            node2 = RennoviaGlobal.FirstElement(config.Descendants("DisableEnemies"));
            if (node2 != null)
                bDisableEnemies = Convert.ToBoolean(node2.Value);
            
            node2 = RennoviaGlobal.FirstElement(config.Descendants("DisplayFPS"));
            if (node2 != null)
                bDisplayFPS = Convert.ToBoolean(node2.Value);

            node2 = RennoviaGlobal.FirstElement(config.Descendants("TimeMultiplier"));
            if (node2 != null)
                fTimeMultiplier = float.Parse(node2.Value, CultureInfo.InvariantCulture.NumberFormat);
       
        }
    }
}
