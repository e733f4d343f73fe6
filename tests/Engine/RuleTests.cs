/*
 * Checks small engine pieces that need no running game: how a counter's speed steps toward its
 * limit, and how text and XML forms read back into the values written.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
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
            // Speed is checked before each Update, so the first entry is the start. 0.8 + 0.4
            // would give 1.2, but the data expects 1, so the counter stops at its limit. Inverse
            // walks the same 0.4 steps down from 1 to 0 and stays there.
            for (int i = 0; i < speeds.Length; i++)
            {
                Assert.Equal(speeds[i], counter.Speed, 4);
                counter.Update();
            }
            Assert.True(inverse ? counter.Speed == 0 : counter.Speed == counter.Limit);
        }

        [Theory]
        [InlineData(" -32.5 1E+02 ", -32.5, 100)]
        [InlineData("{X:8 Y:-256}", 8, -256)]
        public void VectorsReadFromTheFormsTheEngineWrites(string text, float x, float y)
        {
            // The parser must accept two plain numbers with spacing and exponents, and also the
            // braced X:/Y: form.
            Assert.Equal(new Vector2(x, y), MathFunctions.Vector2FromString(text));
        }

        [Fact]
        public void VertTerrainReadsBackTheVerticesItWrites()
        {
            VertTerrain written = new VertTerrain(new[] { new Vector2(0, 0), new Vector2(64, 0), new Vector2(64, -32.5f) }, 1);
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml))
                written.Export(writer);

            // read starts with other vertices, so the equality holds only if Import replaces them
            // with the written ones.
            VertTerrain read = new VertTerrain(new[] { Vector2.Zero, Vector2.UnitX, Vector2.UnitY }, 1);
            read.Import(XElement.Parse(xml.ToString()));
            Assert.Equal(written.Vertices, read.Vertices);
        }
    }
}
