/*
 * Build compiles each *.fx.glsl under the source Shaders folder into an .xnb of the same base name
 * under the output Shaders folder, passing the file's lines through Mgfx and the result through
 * Xnb. Mgfx first sorts the directives into parameter, shader and technique lists, then gathers
 * the distinct sampler names of all shaders, so texture parameters share one numbering across
 * shaders. While writing each shader record it also appends that shader's constant buffer to a
 * second writer. Only after the loop are the buffer count and buffers written, ahead of the shader
 * records. The finished body is hashed into the MGFX header key; every byte array is built in
 * memory through Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentBuild
{
    // Turns Shaders/<name>.fx.glsl into Shaders/<name>.xnb: an XNB holding an MGFX (version 10, OpenGL) effect,
    // the format MonoGame's EffectReader and Effect.ReadEffect parse. Source lines:
    //   @param float <name> [default] | @param float4x4 <name>   (effect parameters, in this order)
    //   @vertex <name> | @pixel <name>                             (GLSL 1.10 up to the next @ line)
    //   @technique <name> <vertex shader or -> <pixel shader>       (one pass; "-" keeps SpriteBatch's vertex shader)
    // Parameters a shader names become "#define"s into its vec4 uniform array; each "uniform sampler2D X;" gets
    // texture slot 0, 1, ... and a Texture2D parameter X; vertex attributes are named position, color, texCoord.
    static class EffectBuilder
    {
        class Param
        {
            public string Name;
            public bool Matrix;
            public float Value;
        }

        class ShaderCode
        {
            public string Name;
            public bool Vertex;
            public StringBuilder Glsl = new StringBuilder();
        }

        /// <summary>
        /// The position in this array is the usage byte written for each attribute, so the order
        /// must not change; any other attribute name stops the build.
        /// </summary>
        static readonly string[] attributeNames = { "position", "color", "texCoord" };

        public static void Build(string sourceDir, string outDir)
        {
            string dir = Path.Combine(outDir, "Shaders");
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.Combine(sourceDir, "Shaders"), "*.fx.glsl"))
            {
                string name = Path.GetFileName(file);
                // Strips the double extension, so "bloom.fx.glsl" becomes "bloom".
                name = name.Substring(0, name.Length - ".fx.glsl".Length);
                File.WriteAllBytes(Path.Combine(dir, name + ".xnb"), Xnb(Mgfx(File.ReadAllLines(file))));
            }
        }

        /// <summary>
        /// Wraps the MGFX bytes in an uncompressed XNB with one type reader and one object. The
        /// reader name is written with BinaryWriter's 7-bit length prefix, the string form XNB
        /// uses.
        /// </summary>
        static byte[] Xnb(byte[] mgfx)
        {
            return Write(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("XNBd"));
                w.Write((byte)5);
                w.Write((byte)0);
                w.Write(0);                     // file size, patched below
                w.Write((byte)1);               // type readers
                w.Write("Microsoft.Xna.Framework.Content.EffectReader");
                w.Write(0);
                w.Write((byte)0);               // shared resources
                w.Write((byte)1);               // object of reader 1
                // The effect bytes are prefixed with their length, then copied whole.
                w.Write(mgfx.Length);
                w.Write(mgfx);
                // Offset 6 lies past the four magic bytes and the version and flag bytes; the size
                // written there covers the whole file, header included.
                w.Seek(6, SeekOrigin.Begin);
                w.Write((int)w.BaseStream.Length);
            });
        }

        static byte[] Mgfx(string[] lines)
        {
            List<Param> parameters = new List<Param>();
            List<ShaderCode> shaders = new List<ShaderCode>();
            List<string[]> techniques = new List<string[]>();
            ShaderCode current = null;

            foreach (string line in lines)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Words are split on spaces and tabs with empties dropped, so an indented "@param"
                // still counts as a directive. Blank or ordinary lines go to the open shader and
                // are dropped when none is open, as before the first shader or after a @param or
                // @technique.
                if (words.Length == 0 || !words[0].StartsWith("@"))
                {
                    if (current != null)
                        current.Glsl.Append(line).Append('\n');
                    continue;
                }
                // Any directive ends the open shader block.
                current = null;
                if (words[0] == "@param")
                    parameters.Add(new Param { Name = words[2], Matrix = words[1] == "float4x4", Value = words.Length > 3 ? float.Parse(words[3], System.Globalization.CultureInfo.InvariantCulture) : 0 });
                else if (words[0] == "@technique")
                    techniques.Add(words);
                else
                    shaders.Add(current = new ShaderCode { Name = words[1], Vertex = words[0] == "@vertex" });
            }

            // First-seen order over all shaders; a name's position here plus the float parameter
            // count is its parameter index in each sampler record and in the parameter list.
            List<string> textures = new List<string>();
            foreach (ShaderCode s in shaders)
                foreach (Match m in Regex.Matches(s.Glsl.ToString(), @"uniform\s+sampler2D\s+(\w+)\s*;"))
                    if (!textures.Contains(m.Groups[1].Value))
                        textures.Add(m.Groups[1].Value);

            // Collects constant buffer records across shaders; cbufferCount numbers them in the
            // order written, and each shader record refers to its own by that number.
            MemoryStream cbuffers = new MemoryStream();
            BinaryWriter cb = new BinaryWriter(cbuffers);
            int cbufferCount = 0;

            byte[] body = Write(w =>
            {
                List<byte[]> shaderData = new List<byte[]>();
                foreach (ShaderCode s in shaders)
                {
                    string glsl = s.Glsl.ToString();
                    string uniforms = s.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
                    StringBuilder defines = new StringBuilder();
                    List<int> used = new List<int>();
                    int registers = 0;
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        Param p = parameters[i];
                        // A parameter counts as used when its name appears as a whole word
                        // anywhere in the GLSL, comments included.
                        if (!Regex.IsMatch(glsl, @"\b" + p.Name + @"\b"))
                            continue;
                        // used holds pairs of parameter index and byte offset, 16 bytes to a vec4
                        // register: a scalar a then a float4x4 m put a at offset 0 and m at 16,
                        // ending with registers 5 and a buffer size of 80.
                        used.Add(i);
                        used.Add(registers * 16);
                        string r = uniforms + "[" + registers + "]";
                        // The four consecutive vec4 registers become the four arguments of mat4,
                        // which GLSL takes as columns; a scalar reads only the x component of its
                        // register.
                        if (p.Matrix)
                            defines.AppendFormat("#define {0} mat4({1}[{2}], {1}[{3}], {1}[{4}], {1}[{5}])\n", p.Name, uniforms, registers, registers + 1, registers + 2, registers + 3);
                        else
                            defines.AppendFormat("#define {0} {1}.x\n", p.Name, r);
                        registers += p.Matrix ? 4 : 1;
                    }

                    if (registers > 0)
                    {
                        // The array declaration and defines go in front of the source so every
                        // parameter name resolves before the shader's own code uses it.
                        glsl = "uniform vec4 " + uniforms + "[" + registers + "];\n" + defines + glsl;
                        // The buffer record holds the array name, its size in bytes, the parameter
                        // count, then each parameter's index and offset as taken from the pairs in
                        // used.
                        cb.Write(uniforms);
                        cb.Write((short)(registers * 16));
                        cb.Write(used.Count / 2);
                        for (int i = 0; i < used.Count; i += 2)
                        {
                            cb.Write(used[i]);
                            cb.Write((ushort)used[i + 1]);
                        }
                    }

                    // Shader record order: vertex flag, code, samplers, constant buffer
                    // references, attributes.
                    shaderData.Add(Write(sw =>
                    {
                        sw.Write(s.Vertex);
                        byte[] code = Encoding.ASCII.GetBytes(glsl);
                        sw.Write(code.Length);
                        sw.Write(code);

                        // Samplers count from this shader's own declarations, so its first
                        // sampler2D takes texture and sampler slot 0 whatever other shaders
                        // declare.
                        MatchCollection samplers = Regex.Matches(glsl, @"uniform\s+sampler2D\s+(\w+)\s*;");
                        sw.Write((byte)samplers.Count);
                        for (int i = 0; i < samplers.Count; i++)
                        {
                            sw.Write((byte)0);      // Sampler2D
                            sw.Write((byte)i);      // texture slot
                            sw.Write((byte)i);      // sampler slot
                            sw.Write(false);        // no sampler state of its own
                            sw.Write(samplers[i].Groups[1].Value);
                            sw.Write((byte)(parameters.Count + textures.IndexOf(samplers[i].Groups[1].Value)));
                        }

                        if (registers > 0)
                        {
                            sw.Write((byte)1);
                            // The post-increment matches the order in which this same iteration
                            // wrote its buffer to cb, so the reference and the record line up.
                            sw.Write((byte)cbufferCount++);
                        }
                        else
                            sw.Write((byte)0);

                        MatchCollection attributes = Regex.Matches(glsl, @"attribute\s+\w+\s+(\w+)\s*;");
                        sw.Write((byte)attributes.Count);
                        foreach (Match a in attributes)
                        {
                            int usage = Array.IndexOf(attributeNames, a.Groups[1].Value);
                            if (usage < 0)
                                throw new InvalidDataException("Unknown vertex attribute " + a.Groups[1].Value);
                            sw.Write(a.Groups[1].Value);
                            sw.Write((byte)usage);  // VertexElementUsage: Position, Color, TextureCoordinate
                            sw.Write((byte)0);
                            sw.Write((short)0);
                        }
                    }));
                }

                cb.Flush();
                // The constant buffers come before the shader records, each list preceded by its
                // count.
                w.Write(cbufferCount);
                w.Write(cbuffers.ToArray());
                w.Write(shaderData.Count);
                foreach (byte[] data in shaderData)
                    w.Write(data);

                // Float parameters come first and textures after them, matching the indexes
                // already written into the buffer and sampler records.
                w.Write(parameters.Count + textures.Count);
                foreach (Param p in parameters)
                {
                    int size = p.Matrix ? 4 : 1;
                    WriteParameter(w, p.Matrix ? 2 : 0, 3, p.Name, size);
                    // Writes size * size floats: one value for a scalar, and for a matrix 16
                    // values where i % 5 == 0 holds only at 0, 5, 10 and 15, giving the identity
                    // diagonal.
                    for (int i = 0; i < size * size; i++)
                        w.Write(p.Matrix ? (i % 5 == 0 ? 1f : 0f) : p.Value);
                }
                foreach (string t in textures)
                    WriteParameter(w, 3, 7, t, 0);

                w.Write(techniques.Count);
                foreach (string[] t in techniques)
                {
                    w.Write(t[1]);
                    w.Write(0);                 // annotations
                    w.Write(1);                 // passes
                    w.Write("P0");
                    w.Write(0);
                    // Shaders are matched by name and kind; "-" or a name with no match gives -1.
                    w.Write(shaders.FindIndex(s => s.Vertex && s.Name == t[2]));
                    w.Write(shaders.FindIndex(s => !s.Vertex && s.Name == t[3]));
                    w.Write(false);             // no blend, depth or rasterizer state
                    w.Write(false);
                    w.Write(false);
                }
                w.Write(0x5846474D);            // "MGFX" tail
            });

            // 32-bit FNV-1a over the body; the multiply wraps modulo 2^32 because C# arithmetic is
            // unchecked by default, so identical bodies always get the same key.
            uint key = 2166136261;
            foreach (byte b in body)
                key = (key ^ b) * 16777619;

            return Write(w =>
            {
                w.Write(0x5846474D);
                w.Write((byte)10);              // MGFX version
                w.Write((byte)0);               // OpenGL profile
                w.Write(key);
                w.Write(body);
            });
        }

        // class: 0 Scalar, 2 Matrix, 3 Object; type: 3 Single, 7 Texture2D
        static void WriteParameter(BinaryWriter w, int parameterClass, int type, string name, int size)
        {
            w.Write((byte)parameterClass);
            w.Write((byte)type);
            w.Write(name);
            // Empty semantic, no annotations, row and column counts both equal to size, then zero
            // elements and zero struct members.
            w.Write("");
            w.Write(0);
            w.Write((byte)size);
            w.Write((byte)size);
            w.Write(0);
            w.Write(0);
        }

        /// <summary>
        /// ToArray still works after the using block closes the stream, and closing the writer
        /// first flushes everything into it.
        /// </summary>
        static byte[] Write(Action<BinaryWriter> body)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(stream))
                body(w);
            return stream.ToArray();
        }
    }
}
