using System;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    public class RuleTests
    {
        [Theory]
        [InlineData(false, new float[] { 0, 0.4f, 0.8f, 1, 1 })]
        [InlineData(true, new float[] { 1, 0.6f, 0.2f, 0, 0 })]
        public void CounterRunsToItsLimitOrBackFromItWhenInverse(bool inverse, float[] speeds)
        {
            CounterVariable counter = new CounterVariable();
            counter.Inverse = inverse;
            counter.SetVariables(0, 1, 0.4f);
            for (int i = 0; i < speeds.Length; i++)
            {
                Assert.Equal(speeds[i], counter.Speed, 4);
                counter.Update();
            }
            Assert.True(inverse ? counter.Speed == 0 : counter.Speed == counter.Limit);
        }

        [Theory]
        [InlineData("ParaContent\\Stages\\TutorialRoom.xml", "ParaContent/Stages/TutorialRoom.xml")]
        [InlineData("paracontent\\stages\\TUTORIALROOM.XML", "ParaContent/Stages/TutorialRoom.xml")]
        public void FixPathFindsTheFileWhateverTheSlashesAndCase(string path, string file)
        {
            string found = StringHelper.FixPath(path);
            Assert.True(File.Exists(found), found);
            Assert.Equal(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, file)), Path.GetFullPath(found));
        }

        [Theory]
        [InlineData(" -32.5 1E+02 ", -32.5, 100)]
        [InlineData("{X:8 Y:-256}", 8, -256)]
        public void VectorsReadFromTheFormsTheEngineWrites(string text, float x, float y)
        {
            Assert.Equal(new Vector2(x, y), MathFunctions.Vector2FromString(text));
        }

        [Fact]
        public void EveryVariablesFileReadsAsNamedNumbers()
        {
            string root = Path.Combine(AppContext.BaseDirectory, "ParaContent", "Variables");
            foreach (string dir in Directory.GetDirectories(root))
                foreach (string file in Directory.GetFiles(dir, "*.txt"))
                    foreach (string value in StringHelper.GetVariables(file))
                        Assert.True(float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _), file + ": '" + value + "'");
        }
    }
}
