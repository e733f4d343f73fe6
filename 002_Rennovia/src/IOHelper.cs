/*
 * Helpers that write values as comma-separated text and vectors as raw floats in binary. Readers
 * must take the components back in the same X, Y, Z, W order.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;

namespace Rennovia
{
    class IOHelper
    {
        public static char seperator = ',';

        public static void Write<T>(TextWriter texWrite, T value)
        {
            // Every value is followed by the separator, so a run of writes ends with a trailing
            // comma: writing 1 and then 2 gives "1,2,".
            texWrite.Write(value);
            texWrite.Write(seperator);
        }

        public static void WriteVector(Vector2 vec, BinaryWriter writer)
        {
            writer.Write(vec.X);
            writer.Write(vec.Y);
        }

        public static void WriteVector(Vector3 vec, BinaryWriter writer)
        {
            writer.Write(vec.X);
            writer.Write(vec.Y);
            writer.Write(vec.Z);
        }

        public static void WriteVector(Vector4 vec, BinaryWriter writer)
        {
            writer.Write(vec.X);
            writer.Write(vec.Y);
            writer.Write(vec.Z);
            writer.Write(vec.W);
        }

        public static Vector2 ReadVector2(BinaryReader reader)
        {
            // C# evaluates arguments left to right, so the first float read becomes X.
            return new Vector2(reader.ReadSingle(), reader.ReadSingle());
        }

        public static Vector3 ReadVector3(BinaryReader reader)
        {
            Vector3 output = Vector3.Zero;
            // Any read failure, such as reaching the end of the stream, returns Vector3.Zero.
            // ReadVector2 and ReadVector4 let the exception through instead.
            try
            {
            output = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

            }
            catch (Exception)
            {

            }
            return output;
        }

        public static Vector4 ReadVector4(BinaryReader reader)
        {
            return new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }
    }

}
