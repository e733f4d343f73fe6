using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// Contains data about a stage of the game - e.g. what it's called, what files
    /// specify it and everything like that
    /// </summary>
    public class GameStage : Xmlable
    {
        /// <summary>
        /// Name of the stage
        /// </summary>
        String sName;
        /// <summary>
        /// Name (leafname) of the stage to move to on completion of this one
        /// </summary>
        String sNextStage;

        /// <summary>
        /// String of map file to load by default
        /// </summary>
        String sDefaultLevel;

        /// <summary>
        /// true if this stage can be unlocked
        /// </summary>
        bool bCanUnlock;

        /// <summary>
        /// Stores map files
        /// </summary>
        List<string> aMapFiles;

        /// <summary>
        /// Stores the available spawns for each level
        /// </summary>
        List<Vector2> aSpawns;

        /// <summary>
        /// Stores the in-game name of each level
        /// </summary>
        List<string> aMapNames;

        /// <summary>
        /// Gets or sets the name of the stage
        /// </summary>
        public string Name
        {
            get { return sName; }
            set { sName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the next stage
        /// </summary>
        public string NextStage
        {
            get { return sNextStage; }
            set { sNextStage = value; }
        }

        /// <summary>
        /// Gets or sets the string of the map that is loaded by default
        /// </summary>
        public string DefaultLevel
        {
            get { return sDefaultLevel; }
            set { sDefaultLevel = value; }
        }

        /// <summary>
        /// Gets or sets whether this stage may be unlocked
        /// </summary>
        public bool CanUnlock
        {
            get { return bCanUnlock; }
            set { bCanUnlock = value; }
        }

        /// <summary>
        /// Gets the list of maps
        /// </summary>
        public string[] MapList
        {
            // ToArray returns a copy, so editing the array leaves the stage unchanged.
            get { return aMapFiles.ToArray(); }
        }

        /// <summary>
        /// Gets the list of map names
        /// </summary>
        public string[] MapNameList
        {
            get { return aMapNames.ToArray(); }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public GameStage()
        {
            aMapFiles = new List<string>();
            aMapNames = new List<string>();
            aSpawns = new List<Vector2>();
            sName = "";
            sDefaultLevel = "";
            bCanUnlock = false;

        }

        /// <summary>
        /// Gets the spawn that corresponds to the given level name
        /// </summary>
        /// <param name="sLevelName">map name to look up</param>
        /// <returns>vector spawn that corresponds with this level</returns>
        public Vector2 GetLevelSpawn(string sLevelName)
        {
            int nLength = aMapNames.Count;
            for (int i=0; i<nLength; i++)
            {
                // Map names, files and spawns are parallel lists that share one index. Matching
                // ignores case using the current culture. The first match wins, and an unknown
                // name gives (0, 0).
                if (aMapNames[i].Equals(sLevelName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return aSpawns[i];
                }
            }
            return new Vector2(0, 0);
        }

        /// <summary>
        /// Adds a level to the stage
        /// </summary>
        /// <param name="sName">Name of the level as it appears in-game</param>
        /// <param name="sFile">File that specs out the mapfile</param>
        /// <param name="vSpawn">spawn location for this level</param>
        public void AddLevel(string sName, string sFile, Vector2 vSpawn)
        {
            // Keep these three adds together so the parallel lists stay the same length and
            // aligned.
            aMapFiles.Add(sFile);
            aMapNames.Add(sName);
            aSpawns.Add(vSpawn);
        }

        /// <summary>
        /// Imports data from the given XML node
        /// </summary>
        /// <param name="node">the root node of the XML file</param>
        public void Import(XElement node)
        {
            XElement root = node;
            // Name, DefaultLevel and CanUnlock are required, and a missing attribute makes .Value
            // throw. CanUnlock must read "true" or "false" in any case, or Boolean.Parse throws.
            sName = root.Attribute("Name").Value;

            //see if there's a next stage
            XAttribute valNextStage = root.Attribute("NextStage");
            // NextStage is optional. When it is absent the field keeps its prior value, which is
            // null on a new stage.
            if (valNextStage != null)
                sNextStage = valNextStage.Value;

            sDefaultLevel = root.Attribute("DefaultLevel").Value;
            bCanUnlock = Boolean.Parse(root.Attribute("CanUnlock").Value);
            //foreach child node, add the level
            var descendants = from s in root.Descendants("Level")
                              select s;

            // Descendants matches Level elements at any depth, not only direct children.
            foreach (XElement r in descendants)
            {
                XElement rr = r;
                //get the file
                String levelPath = rr.Attribute("File").Value;
                //get its name
                String name = rr.Attribute("Name").Value;
                //parse it to get the spawn position
                Vector2 spawn = MathFunctions.Vector2FromString(rr.Attribute("Spawn").Value);
                //add the level
                if (levelPath != "")
                {
                    // Levels with an empty File are skipped, though their Name and Spawn are still
                    // read and must exist. The file is resolved under Home, so "a.xml" becomes
                    // Home + "Stages\a.xml".
                    AddLevel(name, StringHelper.Home + "Stages\\" + levelPath, spawn);
                }
            }
        }

        /// <summary>
        /// Stages are not exported; writes nothing
        /// </summary>
        /// <param name="writer">Tool for writing XML</param>
        public void Export(XmlWriter writer)
        {
        }
    }
}
