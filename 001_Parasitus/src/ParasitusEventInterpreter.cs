/*
 * Maps each event prop from a map file to one concrete Parasitus event, chosen by the prop's event
 * type, and adds it to the map the prop came from. Parameters arrive as strings and are converted
 * where they are used: integers and floats with the invariant culture, vectors through
 * MathFunctions, flags with bool.Parse and enemy types with a case-insensitive enum parse. Prop
 * types not handled here go to the base interpreter, which deals with them itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Rennovia;

namespace Parasitus
{
    /// <summary>
    /// Turns the event props of a map file into Parasitus events.
    /// Parameters are read by position.
    /// </summary>
    public class ParasitusEventInterpreter : EventPropInterpreter
    {
        protected override void InterpretProp(ObjectLayer objectLayer, EventProp prop, Map sourceMap)
        {
            List<EventParam> p = prop.EventInfo.Parameters;
            Event e = null;

            switch (prop.EventInfo.EventType)
            {
                case EventType.AddEnemy:
                    // The fifth parameter is optional and becomes "None" when absent; the first
                    // four must be present, or indexing p throws.
                    e = new AddEnemyEvent(objectLayer, (EnemyType)Enum.Parse(typeof(EnemyType), p[0].Value, true), prop.Pos,
                        ToInt(p[1]), ToInt(p[2]), bool.Parse(p[3].Value), prop.Name, p.Count > 4 ? p[4].Value : "None");
                    break;
                case EventType.AddPickup:
                    e = new AddPickupEvent(prop.Pos, objectLayer, p[0].Value, prop.Name);
                    break;
                case EventType.Hazard:
                    e = new HazardEvent(prop.Pos, ToVector(p[0]), ToInt(p[1]), objectLayer, prop.Name);
                    break;
                case EventType.Flamethrower:
                    e = new ActiveHazardEvent(prop.Pos, ToFloat(p[0]), ToFloat(p[1]), ToFloat(p[2]), ToFloat(p[3]), ToFloat(p[4]),
                        bool.Parse(p[5].Value), bool.Parse(p[6].Value), bool.Parse(p[7].Value), objectLayer, prop.Name);
                    break;
                case EventType.MoveEntity:
                    // The entity to move is looked up by name in the source map; a found object
                    // that is not an Entity2D makes the cast throw.
                    e = new MoveEntityEvent(objectLayer, prop.Name, "", (Entity2D)sourceMap.FindObject(p[0].Value), ToVector(p[1]), ToVector(p[2]),
                        ToFloat(p[3]), bool.Parse(p[4].Value), bool.Parse(p[5].Value));
                    break;
                case EventType.Blockade:
                    e = new BlockadeEvent(objectLayer, prop.Pos, ToVector(p[0]), ToVector(p[1]), ToVector(p[2]), prop.Name);
                    break;
                case EventType.ChangeArea:
                    e = new NextAreaEvent(objectLayer, prop.Pos, ToVector(p[0]), ToVector(p[1]), p[2].Value, prop.Name);
                    break;
                default:
                    // e stays null on this path, so nothing is added below for types the base
                    // class handles.
                    base.InterpretProp(objectLayer, prop, sourceMap);
                    break;
            }

            if (e != null)
                sourceMap.AddEvent(e);
        }

        protected static int ToInt(EventParam param)
        {
            return int.Parse(param.Value, CultureInfo.InvariantCulture.NumberFormat);
        }

        protected static float ToFloat(EventParam param)
        {
            // Invariant parsing reads "2.5" as 2.5 even where the system decimal separator is a
            // comma.
            return float.Parse(param.Value, CultureInfo.InvariantCulture.NumberFormat);
        }

        protected static Vector2 ToVector(EventParam param)
        {
            return MathFunctions.Vector2FromString(param.Value);
        }
    }
}
