/*
 * Shows "Respawning in N" only in a two-player game while its owner is dead and waiting to respawn
 * and the other hero is alive; in every other case it stays hidden.
 */
using Rennovia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Parasitus
{
    /// <summary>
    /// Filename: RespawnCounter2P.cs
    /// 
    /// An animated text ornament showing the countdown until a dead player respawns in a two-player game.
    /// </summary>
    public class RespawnCounter2P : AnimatedText
    {
        private BasicHero owner;

        public RespawnCounter2P(SpriteFont Font, string Text, Vector2 Position, BasicHero Owner)
            : base(Font, Text, Position)
        {
            owner = Owner;
        }

        #region IObject Overrides
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if(owner.ObjectLayer.Is2Player && owner.IsDead && owner.IsWaitingRespawn &&
                (!owner.OtherHero.IsDead))
            {
                this.Visible = true;
                // The countdown is scaled by 0.07 and truncated, so a ReviveCountdown of 100 shows
                // 7.
                int timer = (int)(owner.ReviveCountdown * 0.07f);
                Text = string.Format("Respawning in {0}", timer);
            }
            else
            {
                this.Visible = false;
            }
        }
        #endregion
    }
}
