/*
 * Builds the effects, then the audio, from args[0] into args[1].
 */
namespace ContentBuild
{
    static class Program
    {
        static void Main(string[] args)
        {
            EffectBuilder.Build(args[0], args[1]);
            XactBuilder.Build(args[0], args[1]);
        }
    }
}
