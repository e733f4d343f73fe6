/*
 * Checks TweenActor key-frame interpolation on an inline actor whose Arm moves through three keys.
 * Load parses the XML and sets Reverse and Loop on the current animation before calling
 * SetAnimation(0). Step advances the engine clock by 1.5 s, updates the actor and returns the
 * Arm's position. Each call therefore moves the animation by 105 units. Near compares both
 * components to three decimal places. All work runs inside host.Run on the game's thread.
 */
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Rennovia;
using Xunit;

namespace ParasitusTests
{
    [Collection("Game")]
    public class TweenTests
    {
        // Arm keys: (0,0) at 0, (10,20) at 140, (30,20) at 280; 1.5 s of frame time is 105 animation units
        private const string Actor = @"<TweenActor>
<Limb><Name>Body</Name><Pos>0 0</Pos><Dimensions>32 32</Dimensions><Texture>limb.png</Texture></Limb>
<Limb><Name>Arm</Name><Pos>50 50</Pos><Dimensions>8 24</Dimensions><Texture>limb.png</Texture><Parent>Body</Parent></Limb>
<TweenAnimation>
<TweenFrame><Frametime>0</Frametime><TweenLimbInfo><Name>Body</Name><Pos>0 0</Pos><Rot>0 0 0</Rot><Scale>1 1</Scale></TweenLimbInfo><TweenLimbInfo><Name>Arm</Name><Pos>0 0</Pos><Rot>0 0 0</Rot><Scale>1 1</Scale></TweenLimbInfo></TweenFrame>
<TweenFrame><Frametime>140</Frametime><TweenLimbInfo><Name>Body</Name><Pos>0 0</Pos><Rot>0 0 0</Rot><Scale>1 1</Scale></TweenLimbInfo><TweenLimbInfo><Name>Arm</Name><Pos>10 20</Pos><Rot>0 0 90</Rot><Scale>1 1</Scale></TweenLimbInfo></TweenFrame>
<TweenFrame><Frametime>280</Frametime><TweenLimbInfo><Name>Body</Name><Pos>0 0</Pos><Rot>0 0 0</Rot><Scale>1 1</Scale></TweenLimbInfo><TweenLimbInfo><Name>Arm</Name><Pos>30 20</Pos><Rot>0 0 90</Rot><Scale>1 1</Scale></TweenLimbInfo></TweenFrame>
</TweenAnimation>
</TweenActor>";

        private readonly GameHost host;

        public TweenTests(GameHost host)
        {
            this.host = host;
        }

        private TweenActor Load(bool reverse, bool loop)
        {
            ObjectLayer layer = host.Game.GameScreen.ObjectLayer;
            TweenActor actor = new TweenActor(layer.SceneManager, Vector3.Zero, layer.LayerCamera, 1, "TestActor");
            actor.Import(XElement.Parse(Actor));
            actor.CurrentAnim.Reverse = reverse;
            actor.CurrentAnim.Loop = loop;
            actor.SetAnimation(0);
            return actor;
        }

        private static Vector2 Step(TweenActor actor)
        {
            EngineClock.Step(1.5);
            actor.Update();
            return actor.FindLimb("Arm").Pos;
        }

        private static void Near(float x, float y, Vector2 actual)
        {
            Assert.Equal(x, actual.X, 3);
            Assert.Equal(y, actual.Y, 3);
        }

        [Fact]
        public void ActorMovesItsLimbsBetweenKeyFramesAndStopsAtTheLast()
        {
            host.Run(() =>
            {
                TweenActor actor = Load(false, false);
                Limb arm = actor.FindLimb("Arm");
                Near(0, 0, arm.Pos);

                // At 105 of the 140 to the second key, the fraction is 0.75: position (7.5, 15)
                // and rotation 0.75 * 90 = 67.5.
                Near(7.5f, 15, Step(actor));
                Assert.Equal(67.5, arm.Rotation3D.Z, 3);
                // At 210, halfway from 140 to 280, x is 10 + 0.5 * 20 = 20 and y stays 20.
                Near(20, 20, Step(actor));
                Assert.False(actor.CurrentAnim.Finished);
                // A third step reaches 315, past the last key at 280, so the animation reports
                // finished.
                Step(actor);
                Assert.True(actor.CurrentAnim.Finished);
            });
        }

        [Fact]
        public void ReversedAnimationStartsAtTheLastKeyAndRunsBack()
        {
            host.Run(() =>
            {
                TweenActor actor = Load(true, false);
                Near(30, 20, actor.FindLimb("Arm").Pos);
                // Running back from 280 to 175 is a quarter of the way from 140 toward 280: x is
                // 10 + 0.25 * 20 = 15.
                Near(15, 20, Step(actor));
                // At 70, halfway between keys 0 and 140, the position is (5, 10).
                Near(5, 10, Step(actor));
            });
        }

        [Fact]
        public void LoopedAnimationReturnsToTheFirstKeyAndNeverFinishes()
        {
            host.Run(() =>
            {
                TweenActor actor = Load(false, true);
                for (int i = 0; i < 3; i++)
                    Step(actor);
                // Four steps bring the Arm back to the first key, and a fifth matches the first
                // step's (7.5, 15).
                Near(0, 0, Step(actor));
                Assert.False(actor.CurrentAnim.Finished);
                Near(7.5f, 15, Step(actor));
            });
        }
    }
}
