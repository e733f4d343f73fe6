/*
 * Loads a stage's map files into the live object layer and checks what each map holds. It then
 * drops a character above the spawn point and checks that it lands on terrain. Both tests put the
 * layer back in finally: the added maps are cut off the end of layer.Maps, and the zombie is
 * disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Parasitus;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    [Collection("Game")]
    public class StageTests
    {
        private readonly GameHost host;

        public StageTests(GameHost host)
        {
            this.host = host;
        }

        [Fact]
        public void StageFilesGiveMapsWithTheirLayersTerrainAndEvents()
        {
            host.Run(() =>
            {
                ObjectLayer layer = host.Game.GameScreen.ObjectLayer;
                GameStage stage = GameConfig.GetStageByName("Intro");
                // New maps are appended after this count. The map checks index from it, and the
                // finally block removes exactly the maps past it.
                int mapCount = layer.Maps.Count;
                try
                {
                    foreach (string path in stage.MapList)
                        RennoviaGlobal.OpenScene(path, layer, new ParasitusEventInterpreter());
                    // Each path must add exactly one map to the layer.
                    Assert.Equal(mapCount + stage.MapList.Length, layer.Maps.Count);

                    for (int i = 0; i < stage.MapList.Length; i++)
                    {
                        Map map = layer.Maps[mapCount + i];
                        Assert.Equal(stage.MapNameList[i], map.Name);
                        Assert.True(map.MaxPoint.X > map.MinPoint.X);
                        Assert.Contains(map.LayerList, l => l is TileLayer && ((TileLayer)l).Tiles.Count > 0);
                        Assert.Contains(map.CollisionObjects, t => t is RectangleTerrain);
                        // A loaded map's collision objects must not be in the layer's terrain yet;
                        // they join only on synchronizing.
                        Assert.DoesNotContain(layer.Terrain.CollisionObjects, t => map.CollisionObjects.Contains(t));
                        // The map must hold one Event for each EventProp element in its file.
                        int props = XDocument.Load(StringHelper.FixPath(stage.MapList[i])).Descendants("EventProp").Count();
                        Assert.Equal(props, map.EventList.Count);
                    }

                    // what the train event of the first map looks up: a named tile in an unnamed layer, and a named terrain block
                    Map town = layer.FindMap(stage.DefaultLevel);
                    Assert.IsType<Tile>(town.FindObject("TrainTile"));
                    Assert.IsType<RectangleTerrain>(town.FindObject("DeleteRect"));

                    // a map made for the scene's camera hands its events to the scene's object layer
                    Map extra = new Map(layer.SceneManager, layer.LayerCamera, "Extra");
                    Event loaded = layer.Maps[mapCount].EventList[0];
                    extra.AddEvent(loaded);
                    // Synchronizing must put the map's events into the layer's private eventList,
                    // and desynchronizing must take them out again.
                    extra.SynchronizeToScene(layer.Terrain);
                    Assert.Contains(loaded, SceneSteps.Field<List<Event>>(layer, "eventList"));
                    extra.DesynchronizeFromScene(layer.Terrain);
                    Assert.DoesNotContain(loaded, SceneSteps.Field<List<Event>>(layer, "eventList"));
                }
                finally
                {
                    // Removes every map from mapCount to the end, even when an assert above
                    // failed.
                    layer.Maps.RemoveRange(mapCount, layer.Maps.Count - mapCount);
                }
            });
        }

        [Fact]
        public void CharacterFallsOntoTheTerrainAndStaysThere()
        {
            ObjectLayer layer = host.Game.GameScreen.ObjectLayer;
            // Waits up to 600 frames for the layer to run: time moving, no map switch and no
            // pause, so physics acts on the zombie.
            Assert.True(host.FramesUntil(() => layer.TimeDelta > 0 && !layer.SwitchingMap && !layer.Paused, 600));

            Zombie zombie = null;
            host.Run(() =>
            {
                zombie = new Zombie(layer, 10, 1);
                layer.AddCharacter(zombie);
                // The body starts 200 above the spawn point; Y grows downward, as the later check
                // that Y2 passes startY + 100 shows.
                zombie.Pos = layer.SpawnPoint - new Vector2(0, 200) + zombie.BodyMask.Deviation;
                zombie.AI.ResetAI();
            });
            try
            {
                RectangleTerrain body = (RectangleTerrain)zombie.BodyMask.TerrainObject;
                float startY = host.Run(() => body.MainRect.Y2);

                // Landing gets at most 120 frames, and 10 more frames follow to show the body
                // stays down.
                Assert.True(host.FramesUntil(() => body.OnGround, 120));
                host.Frames(10);
                host.Run(() =>
                {
                    Assert.True(body.OnGround);
                    RectangleTerrain ground = (RectangleTerrain)body.Collisions.BottomObject;
                    Assert.True(body.MainRect.Y2 > startY + 100);
                    // The body's bottom edge must rest on the ground's top within 1 unit.
                    Assert.Equal(ground.MainRect.Y, body.MainRect.Y2, 1.0);
                });
            }
            finally
            {
                // The zombie is disposed even if an assert fails, so it does not linger in the
                // shared layer.
                host.Run(() => zombie.Dispose());
            }
        }
    }
}
