#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Rennovia
{
    /// <summary>
    /// A layer that draws keyframe animated text nuggets.
    /// </summary>
    public class AnimatedFontLayer : Layer
    {
        // Members
        private SpriteBatch spriteBatch;
        private Texture2D texture;
        private List<AnimatedText> nuggets;

        private BlendState blendMode = BlendState.AlphaBlend;
        public BlendState BlendMode
        {
            get { return blendMode; }
            set { blendMode = value; }
        }


        /// <summary>
        /// Construct a Keyframe Animated font layer, capable of drawing many AnimatedText nuggets.
        /// </summary>
        /// <param name="graphicsManager"></param>
        /// <param name="parallax"></param>
        /// <param name="cam"></param>
        /// <param name="layerDepth"></param>
        public AnimatedFontLayer(SceneManager graphicsManager, Vector3 parallax, Camera cam, int layerDepth, string layerName)
            : base(graphicsManager, parallax, cam, layerDepth, layerName)
        {
            this.nuggets = new List<AnimatedText>();
            this.postProcessable = false;
            this.LoadResources(this.sceneManager.Media);
        }
        /// <summary>
        /// Load the correct assets from disk, and interface to the correct media.
        /// </summary>
        private void LoadResources(MediaManager content)
        {
            this.spriteBatch = new SpriteBatch(content.Graphics);
        }
        /// <summary>
        /// Disposes of this layer.
        /// </summary>
        public void Dispose()
        {
            // Nulling the batch lets Dispose be called twice, and Draw does nothing afterwards.
            if (this.spriteBatch != null)
            {
                this.spriteBatch.Dispose();
                this.spriteBatch = null;
            }
        }
        /// <summary>
        /// Adds a text nugget to the layer.
        /// </summary>
        /// <param name="text"></param>
        public void AddText(AnimatedText text)
        {
            this.nuggets.Add(text);
            if (this.nuggets.Count > 1)
            {
                // The list is re-sorted by ascending ZOrder on every add, so lower ZOrder nuggets
                // draw first and later ones draw over them. List.Sort is not stable, so nuggets
                // with equal ZOrder may swap their relative order.
                this.nuggets.Sort(delegate(AnimatedText at1, AnimatedText at2)
                {
                    return at1.ZOrder.CompareTo(at2.ZOrder);
                });
            }
        }
        /// <summary>
        /// remove all text nuggets from this layer
        /// </summary>
        public void Clear()
        {
            this.nuggets.Clear();
        }
        /// <summary>
        /// Draw the Text Nuggets onto the sceeeeeeeeeeeeen!
        /// </summary>
        public override void Draw()
        {
            if (this.spriteBatch != null)
            {
                // Immediate mode draws sprites in call order, so the ZOrder sort of the list sets
                // the layering.
                this.spriteBatch.Begin(SpriteSortMode.Immediate, blendMode);
                for (int i = 0; i < this.nuggets.Count; i++)
                {
                    Vector2 dim = this.nuggets[i].TextSize;
                    Vector2 pos = this.nuggets[i].AlignedPosition;
                    // Skips only nuggets that lie wholly outside the back buffer; a nugget that
                    // touches any part of the screen is still drawn.
                    if (pos.X > RennoviaSettings.Display.BackBufferDimensions.X || pos.Y > RennoviaSettings.Display.BackBufferDimensions.Y ||
                            pos.X + dim.X < 0 || pos.Y + dim.Y < 0)
                    {
                    }
                    else
                    {
                        this.nuggets[i].Draw(this.spriteBatch);
                    }
                }
                this.spriteBatch.End();
            }
        }
        /// <summary>
        /// Update all of the Text nuggets
        /// </summary>
        public override void Update()
        {
            base.Update();
            for (int i = 0; i < this.nuggets.Count; i++)
            {
                // Nuggets advance at ten times the layer's time delta; for example, a delta of
                // 0.016 becomes 0.16.
                this.nuggets[i].Update(this.timeDelta * 10);
            }
        }
    }
}
