/*
 * An enemy that sits inside a Tank. It has no gravity, starts invisible and does not flinch, and a
 * TankDriverAI bound to the same tank drives its behaviour. The constructor loads the character
 * tile, then creates the AI. IsHiding, Hatch and StartAttack pass through to that AI. On death, a
 * normal tank's driver dies at its feet. A train tank's driver instead lets the AI play its death
 * until the scene fades. When it has fully faded, it destroys the tank and disposes itself and its
 * AI.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Rennovia;

namespace Parasitus
{
    public class TankDriver : BipedalEnemy
    {
        // Passed as the driver's enemy level
        public enum TankDriverType
        {
            Normal_Driver = 1
        }

        protected Tank tank;

        // accessors for tankdriverAI

        public override bool totallyDestroyed
        {
            get { return false; }
        }

        public bool IsHiding
        {
            // The cast relies on ai being the TankDriverAI that the constructor assigned.
            get { return ((TankDriverAI)this.ai).IsHiding; }
        }

        public Tile[] Hatch
        {
            get { return ((TankDriverAI)this.ai).Hatch; }
        }

        protected override float iceResistance { get { return 1.0f; } }

        public TankDriver(ObjectLayer objectLayer, int maximumHealth, int enemyLevel, Tank owningTank)
            : base(objectLayer, maximumHealth, enemyLevel)
        {
            LoadTile();
            tank = owningTank;
            this.ai = new TankDriverAI(this, owningTank);
            deathAnim = 6;
            IgnoreGravity = true;
            isUnflinching = true;
            Visible = false;
        }

        private void LoadTile()
        {
            // The XML import and AddTile run only while tile is null, but the masks below are
            // rebuilt on every construction.
            if (tile == null)
            {
                String path = StringHelper.Home + "Characters\\\\Enemies\\\\bazookasentry.xml";
                XElement node = RennoviaGlobal.GetRootNode(path);
                tile = new Tile(charLayer);

                tile.Import(node);

                // Animations are stored in pairs, so each even index is linked to the next one as
                // its mirror.
                for (int i = 0; i < tile.Animations.Count; i += 2)
                {
                    FrameAnimation.SetMirrorAnimation(tile.Animations[i], tile.Animations[i + 1]);
                }

                for (int i = 0; i < tile.Animations.Count; i += 2)
                {
                    // Only the first animation of each pair (indices 0, 2, 4 …) gets the (4,0)
                    // deviation.
                    tile.Animations[i].AddDeviation(new Vector2(4, 0));
                }
                charLayer.AddTile(tile);
            }

            standardMaskInfo = new RectMaskInfo(new Vector2(38, 41), new Vector2(12, 46));
            crawlMaskInfo = new RectMaskInfo(new Vector2(38, 50), new Vector2(12, 38));
            bodyMask = new RectangularMask(this, standardMaskInfo.dev, standardMaskInfo.dimensions, 100);
        }

        public override void Update()
        {
            base.Update();
            // The drawn tile follows the owner's visibility, even though the driver itself starts
            // with Visible false.
            tile.Visible = owner.Visible;
        }

        public void StartAttack()
        {
            ((TankDriverAI)ai).SetOpenHatch();
        }

        protected override void HandleDeath()
        {
            // Nothing happens until isDead has been set.
            if (!isDead)
                return;
            if (!tank.IsTrainTank)
                Die(new Vector2(CentrePos.X, rectMask.BottomLeftPos.Y), new Vector2(12, 1));
            else
            {
                TankDriverAI TDAI = (TankDriverAI)this.ai;
                // While the scene fades, isDead stays set. Otherwise the AI starts its death
                // routine and isDead is cleared, so later updates don't call SetDeath again unless
                // isDead is set once more.
                if (TDAI.SceneFading)
                    isDead = true;
                else
                {
                    TDAI.SetDeath();
                    isDead = false;
                }
            }
        }

        protected override void CompletelyFaded()
        {
            // The tank is destroyed first, then this driver disposes itself, before the base
            // handler runs.
            tank.Destroy();
            Dispose();
            base.CompletelyFaded();
        }

        public override void Dispose()
        {
            // The one-player camera restriction is lifted before base and AI disposal.
            camera.RestrictTo1PView = false;
            base.Dispose();
            ai.Dispose();
        }

        public static void FreeStatics()
        {
            TankDriverAI.FreeStatics();
        }
    }
}
