/*
 * Loads scene XML files into an object layer. For each file it reads the Scene element and imports
 * the camera, global settings and render chain from it. It then builds one Map per Map element and
 * passes event props to the interpreter for each map. OpenScenes loads several files into the same
 * layer before choosing the current map at a spawn point. FirstElement is used throughout to turn
 * a missing element into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Rennovia
{
    public class RennoviaGlobal
    {
        /// <summary>
        /// Returns null for an empty sequence instead of the exception First would throw, so
        /// callers can test each lookup with a null check.
        /// </summary>
        public static XElement FirstElement(IEnumerable<XElement> elements)
        {
            if (!elements.Any())
                return null;
            return elements.First();
        }

        protected static void OpenSceneObjects(string path, ObjectLayer objectLayer, EventPropInterpreter eventInterpreter)
        {
            List<Map> mapList = objectLayer.Maps;
            Terrain terrain = objectLayer.Terrain;
            Camera cam = objectLayer.LayerCamera;
            SceneManager sceneManager = objectLayer.SceneManager;

            EventLayer evLayer = new EventLayer(sceneManager, cam, int.MaxValue);
            evLayer.Visible = false;

            XDocument xmlDocument = XDocument.Load(StringHelper.FixPath(path));

            XElement sceneInfo = FirstElement(xmlDocument.Descendants("Scene"));
            // A file without a Scene element adds nothing to the layer.
            if (sceneInfo == null)
                return;

            XElement scene = sceneInfo;

            XElement node = FirstElement(scene.Descendants("WindowSize"));

            node = FirstElement(scene.Descendants("Camera"));
            if (node != null)
                cam.Import(node);

            node = FirstElement(scene.Descendants("RennoviaSettings"));
            // The whole Scene element, not just the settings node, is passed to
            // RennoviaSettings.Import.
            if (node != null)
                RennoviaSettings.Import(sceneInfo);

            node = FirstElement(scene.Descendants("RenderChain"));
            if (node != null)
            {
                // Clearing first makes the file's passes replace the chain instead of being
                // appended to the existing ones.
                sceneManager.RenderingChain.Passes.Clear();
                sceneManager.RenderingChain.Import(node);
            }

            IEnumerable<XElement> maps = scene.Descendants("Map");

            foreach (XElement m in maps)
            {
                // Map names continue from the layer's current count, including maps from earlier
                // files. A layer already holding two maps names the next one "Map2".
                Map newMap = new Map(objectLayer, "Map" + mapList.Count);

                newMap.Import(m, terrain);
                newMap.DesynchronizeFromScene(terrain);

                // The scene's first EventLayer is imported again for every map. Its props are
                // cleared first, so each map receives only the events from that one import.
                node = FirstElement(scene.Descendants("EventLayer"));
                if (node != null)
                {
                    evLayer.ClearProps();
                    evLayer.Import(node);
                    eventInterpreter.AddEvents(objectLayer, evLayer, newMap);
                }

                mapList.Add(newMap);
            }
        }

        public static void OpenScene(string path, ObjectLayer objectLayer, EventPropInterpreter eventInterpreter)
        {
            OpenSceneObjects(path, objectLayer, eventInterpreter);
        }

        public static void OpenScenes(string[] paths, ObjectLayer objectLayer, EventPropInterpreter eventInterpreter, Vector2 spawnPoint)
        {
            foreach (string p in paths)
                OpenScene(p, objectLayer, eventInterpreter);

            // Runs once after all files are loaded, so the spawn point applies to the combined map
            // list starting at index 0.
            objectLayer.SetCurrentMap(spawnPoint, 0);
        }

        public static XElement GetRootNode(string path)
        {
            XDocument xmlDocument = XDocument.Load(StringHelper.FixPath(path));

            // Nodes() excludes the XML declaration, but a leading comment or processing
            // instruction would make this cast throw InvalidCastException.
            return (XElement)xmlDocument.Nodes().First();
        }

        public static XElement GetNode(string path, string nodeName)
        {
            XDocument xmlDocument = XDocument.Load(StringHelper.FixPath(path));

            return FirstElement(xmlDocument.Descendants(nodeName));
        }
    }
}
