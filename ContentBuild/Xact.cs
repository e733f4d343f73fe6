/*
 * Build reads cue names from Audio/Cues.txt and writes four XACT files into the output Audio
 * folder: the global settings, a Sounds wave bank holding one silent wave, an empty Music wave
 * bank and the sound bank. Each file is produced in memory by Write with one of the writer
 * methods. Every offset in them is a fixed number or is worked out from the counts, and it must
 * match the bytes that are actually written, so adding or resizing any field means moving every
 * offset after it. The sound bank's two sounds both refer to wave 0 of the Sounds bank.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentBuild
{
    // Writes the XACT global settings, wave banks and sound bank in the layout MonoGame's Audio/Xact readers parse.
    static class XactBuilder
    {
        /// <summary>
        /// Array order sets the category indices: Music is 2 and SoundEffects is 3, which the sound
        /// bank's sounds refer to.
        /// </summary>
        static readonly string[] categories = { "Global", "Default", "Music", "SoundEffects" };
        /// <summary>
        /// Sample rate of the single wave; it also sets that wave's length.
        /// </summary>
        const int Rate = 22050;

        public static void Build(string sourceDir, string outDir)
        {
            List<string[]> cues = new List<string[]>();
            foreach (string line in File.ReadAllLines(Path.Combine(sourceDir, "Audio", "Cues.txt")))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Only lines of exactly two words are kept, as a cue name and its kind; blank,
                // one-word and longer lines are skipped.
                if (parts.Length == 2)
                    cues.Add(parts);
            }

            string dir = Path.Combine(outDir, "Audio");
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "Parasitus.xgs"), Write(WriteSettings));
            // Rate / 5 is 4410 zero bytes, which is 2205 16-bit mono samples, or 0.1 s of silence.
            File.WriteAllBytes(Path.Combine(dir, "Sounds.xwb"), Write(w => WriteWaveBank(w, "Sounds", 0, new byte[Rate / 5])));
            File.WriteAllBytes(Path.Combine(dir, "Music.xwb"), Write(w => WriteWaveBank(w, "Music", 1, null)));
            File.WriteAllBytes(Path.Combine(dir, "Sounds.xsb"), Write(w => WriteSoundBank(w, cues)));
        }

        static byte[] Write(Action<BinaryWriter> body)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(stream))
                body(w);
            return stream.ToArray();
        }

        static void WriteName(BinaryWriter w, string name)
        {
            // Pads to a fixed 64 bytes with NULs; a longer name is not cut and would push every
            // later field out of place.
            w.Write(Encoding.ASCII.GetBytes(name.PadRight(64, '\0')));
        }

        static void WriteSettings(BinaryWriter w)
        {
            byte[] names = Encoding.ASCII.GetBytes(string.Join("\0", categories) + "\0");
            // The header is 77 bytes and each category record is 10, so the names start at 117;
            // the 34 bytes of names end at 151.
            int namesOffset = 77 + 10 * categories.Length;

            w.Write(0x46534758u);
            w.Write((ushort)0);
            w.Write((ushort)42);
            w.Write((ushort)0);
            w.Write(0L);
            w.Write((byte)3);
            w.Write((ushort)categories.Length);
            w.Write((ushort)0);    // variables
            w.Write(0);
            w.Write((ushort)0);    // RPC curves
            w.Write(0);            // DSP presets and parameters
            // The category table starts right after the 77-byte header.
            w.Write(77);
            // These offsets point just past the names, at the end of the file, where nothing more
            // is written.
            w.Write(namesOffset + names.Length);
            w.Write(new byte[16]);
            w.Write(namesOffset);
            w.Write(namesOffset + names.Length);
            w.Write(new byte[12]);

            foreach (string name in categories)
            {
                w.Write((byte)0xff);    // no instance limit
                w.Write(0);             // fade in, fade out
                w.Write((byte)0);
                w.Write((ushort)0);
                w.Write((byte)0xb4);    // 0 dB
                w.Write((byte)(name == "Music" ? 3 : 2));
            }
            w.Write(names);
        }

        // One 16-bit mono PCM entry holding data, or none when data is null.
        static void WriteWaveBank(BinaryWriter w, string name, int flags, byte[] data)
        {
            int count = data == null ? 0 : 1;
            int length = data == null ? 0 : data.Length;

            w.Write(Encoding.ASCII.GetBytes("WBND"));
            // The header is 52 bytes: four magic bytes, two version numbers, then five offset and
            // length pairs. Bank data sits at 52 and runs 96 bytes, so the entry metadata starts
            // at 148. The seek table and name regions are empty, and the wave data follows the
            // 24-byte entries.
            w.Write(46);
            w.Write(44);
            w.Write(52);
            w.Write(96);
            w.Write(148);
            w.Write(24 * count);
            w.Write(0L);
            w.Write(0L);
            w.Write(148 + 24 * count);
            w.Write(length);

            w.Write(flags);
            w.Write(count);
            WriteName(w, name);
            w.Write(24);
            w.Write(0);
            w.Write(4);
            w.Write(0);
            w.Write(0L);

            if (data == null)
                return;
            // Duration in samples sits above four flag bits: 4410 bytes is 2205 samples, written
            // as 35280.
            w.Write(length / 2 << 4);
            // Packed format: PCM tag 0 in bits 0 to 1, one channel from bit 2, the 22050 rate in
            // the 18 bits from bit 5, a block align of 2 from bit 23, and bit 31 for 16-bit
            // samples.
            w.Write(1 << 2 | Rate << 5 | 2 << 23 | 1 << 31);
            w.Write(0);
            // The play region starts at 0 within the wave data region and covers all of it; the
            // loop region that follows is empty.
            w.Write(length);
            w.Write(0L);
            w.Write(data);
        }

        // Simple cues, each pointing at the Music or the SoundEffects sound; both play wave 0 of the first wave bank.
        static void WriteSoundBank(BinaryWriter w, List<string[]> cues)
        {
            StringBuilder names = new StringBuilder();
            foreach (string[] cue in cues)
                names.Append(cue[0]).Append('\0');
            // The sound bank header is 74 bytes and the 64-byte name brings it to 138. Two 36-byte
            // sounds follow, so the simple cues begin at 210, five bytes each, with the names
            // after them.
            const int SoundsOffset = 138, CuesOffset = SoundsOffset + 2 * 36;

            w.Write(0x4B424453u);
            w.Write((ushort)0);
            w.Write((ushort)43);
            w.Write((ushort)0);
            w.Write(0L);
            w.Write((byte)1);
            w.Write((ushort)cues.Count);
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)cues.Count);
            w.Write((byte)1);
            w.Write((ushort)2);
            w.Write((ushort)names.Length);
            w.Write((ushort)0);
            w.Write(CuesOffset);
            w.Write(0);
            w.Write(CuesOffset + 5 * cues.Count);
            w.Write(new byte[12]);
            // The bank name comes right after the 74-byte header.
            w.Write(74);
            w.Write(0L);
            w.Write(SoundsOffset);

            WriteName(w, "Sounds");

            for (int i = 0; i < 2; i++)
            {
                w.Write((byte)1);                   // complex sound
                // Matches the categories array order: sound 0 uses 2 and sound 1 uses 3.
                w.Write((ushort)(2 + i));           // category Music, SoundEffects
                w.Write((byte)0xb4);
                w.Write(0);                         // pitch, priority, filter
                w.Write((byte)0);
                w.Write((byte)1);                   // one clip
                w.Write((byte)0xb4);
                // The 19 bytes before a sound's event cover its header and clip fields, so this
                // points just past the clip header, where the event is written.
                w.Write(SoundsOffset + 36 * i + 19);    // its events follow
                w.Write(0);
                w.Write((byte)1);                   // one event
                w.Write(1);                         // play wave at time 0
                w.Write(0);
                w.Write((ushort)0);                 // track 0
                w.Write((byte)0);                   // wave bank 0
                w.Write((byte)(i == 0 ? 255 : 0));  // music loops forever
                w.Write(0);
            }

            foreach (string[] cue in cues)
            {
                w.Write((byte)0);
                // Only an exact, case-sensitive "Music" picks sound 0 at 138; any other word picks
                // sound 1 at 174.
                w.Write(SoundsOffset + (cue[1] == "Music" ? 0 : 36));
            }
            // Names are NUL-separated in cue order, and their offset follows from the count of
            // five-byte cue records.
            w.Write(Encoding.ASCII.GetBytes(names.ToString()));
        }
    }
}
