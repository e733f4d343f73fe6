/*
 * Holds one piece of screen text with its font, scale, colours and an optional shadow or
 * per-character border, and draws it through a SpriteBatch. Update moves the position by velocity
 * and recomputes the aligned draw origin from the cached measured size. Draw renders from that
 * origin, so Update must run before Draw for movement and alignment to show. The measured size is
 * cached when the text is set and is not remeasured when the font changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
	/// <summary>
	/// Holder for any text we want to display onscreen.
	/// </summary>
	public class AnimatedText
	{
		// Variables
		private string text;
		private Vector2 textSize;

		private Vector2 position;
		private Vector2 alignedPos;
		private Vector2 velocity;

		private SpriteFont font;
		private float fontScale;
		private float baseScale;
		private Color fontColour;


		private bool hasShadow;
		private Color shadowColour;

		private bool hasBorder;
		private Color borderColour;
		private float borderThickness;

		private Alignment fontAlignment;

		private bool isVisible;

		private int zOrder;

		// Get / Set
		public string Text
		{
			get { return text; }
			set 
			{ 
				text = value;
				// Font must already be set; Update uses this cached size for Center and Right
				// alignment.
				textSize = Font.MeasureString(text);
			}
		}
		public Vector2 Position
		{
			get { return position; }
			set { position = value; }
		}
		public Vector2 Velocity
		{
			get { return velocity; }
			set { velocity = value; }
		}
		public Alignment Alignment
		{
			get { return fontAlignment; }
			set { fontAlignment = value; }
		}
		public Vector2 AlignedPosition { get { return alignedPos; } }
		public float Scale
		{
			get { return fontScale; }
			set { fontScale = value; }
		}
		public float BaseScale
		{
			get { return baseScale; }
			set { baseScale = value; }
		}
		public SpriteFont Font
		{
			get { return font; }
			set 
			{ 
				// A new font does not remeasure textSize, so assign Text again afterwards to keep
				// alignment correct.
				font = value;
			}
		}
		public Color TextColour
		{
			get { return fontColour; }
			set { fontColour = value; }
		}
		public Color ShadowColour
		{
			get { return shadowColour; }
			// Assigning a shadow colour switches the shadow on; none of the setters here switch it
			// back off.
			set { hasShadow = true; shadowColour = value; }
		}
		public Color BorderColour
		{
			get { return borderColour; }
			set { hasBorder = true; borderColour = value; }
		}
		public float BorderThickness
		{
			get { return borderThickness; }
			// Thickness also sets the border flag: setting 0 after BorderColour turns the border
			// off, and setting BorderColour afterwards turns it back on.
			set { hasBorder = (value > 0.0f); borderThickness = value; }
		}
		public bool Visible
		{
			get { return isVisible; }
			set { isVisible = value; }
		}
		public Vector2 TextSize { get { return textSize; } }
		public int ZOrder { get { return zOrder; } set { zOrder = value; } }

		// Constructor
		public AnimatedText(SpriteFont Font, string Text, Vector2 Position)
		{
			text = Text;
			textSize = Font.MeasureString(Text);
			font = Font;
			position = Position;
			Alignment = Alignment.Left;
			// Alignment is applied only in Update, so until the first Update the text draws with
			// its left edge at Position.
			alignedPos = Position;
			velocity = Vector2.Zero;
			fontColour = Color.White;
			fontScale = 1.0f;
			baseScale = 1.0f;
			borderThickness = 1.0f;
			hasShadow = false;
			hasBorder = false;
			isVisible = true;
			zOrder = 0;
		}

		/// <summary>
		/// The alignment offset uses the measured width times both scales. A 100-wide string at
		/// base 1 and scale 2 shifts 100 left for Center and 200 for Right.
		/// </summary>
		public virtual void Update(float deltaTime)
		{
			position += velocity * deltaTime;
			alignedPos = position;
			switch (fontAlignment)
			{
				case Alignment.Center:
					alignedPos.X -= textSize.X * baseScale * fontScale / 2.0f;
					break;
				case Alignment.Right:
					alignedPos.X -= textSize.X * baseScale * fontScale;
					break;
				default:
					break;
			}
		}

		public virtual void Draw(SpriteBatch sb)
		{
			if (isVisible)
			{
				// The border path returns early, so text with both a border and a shadow draws no
				// shadow.
				if (hasBorder)
				{
					DrawWithBorders(sb);
					return;
				}

				if (hasShadow)
				{
					// The shadow is drawn first so the main text covers it.
					Vector2 offsetPos = alignedPos + new Vector2(-2, 2);

					// Left align the shadow version
					sb.DrawString(font, text, offsetPos, shadowColour, 0.0f, Vector2.Zero, baseScale * fontScale, SpriteEffects.None, 0.0f);
				}
				sb.DrawString(font, text, alignedPos, fontColour, 0.0f, Vector2.Zero, baseScale * fontScale, SpriteEffects.None, 0.0f);
			}
		}

		/// <summary>
		/// Draws each character separately. Each glyph is drawn enlarged in the border colour, then
		/// drawn at normal scale in the text colour centred over it, and the pen then moves right
		/// by the enlarged cell width.
		/// </summary>
		public virtual void DrawWithBorders(SpriteBatch sb)
		{
			float scale = baseScale * fontScale;
			Vector2 posOffset = Vector2.Zero;

			float drawScale;

			Vector2 textPos = alignedPos;
			// This local hides the cached textSize field and holds one character's scaled size.
			Vector2 textSize = Vector2.Zero;

			Vector2 alignedPos2 = alignedPos;
			Vector2 scaledTextSize = Vector2.Zero;
			for (int i = 0; i < text.Length; ++i)
			{
				string character = text[i].ToString();

				textSize = font.MeasureString(character);
				textSize *= scale;
				scaledTextSize.X = textSize.X + borderThickness * 2;
				scaledTextSize.Y = textSize.Y + borderThickness * 2;
				// The enlargement comes from the longer axis. A 10 by 20 glyph with thickness 1
				// gives a 12 by 22 cell, so drawScale is 22/20 = 1.1 and the text glyph is inset
				// by (1, 1).
				if (textSize.X > textSize.Y)
				{
					drawScale = scaledTextSize.X / textSize.X;
				}
				else
				{
					drawScale = scaledTextSize.Y / textSize.Y;
				}
				sb.DrawString(font, character, alignedPos2, borderColour, 0.0f, Vector2.Zero, drawScale * scale, SpriteEffects.None, 0.0f);

				textPos.X = alignedPos2.X + scaledTextSize.X / 2 - textSize.X / 2;
				textPos.Y = alignedPos2.Y + scaledTextSize.Y / 2 - textSize.Y / 2;
				sb.DrawString(font, character, textPos, fontColour, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
				// Each character advances by its width plus twice the thickness. Bordered text is
				// therefore wider than TextSize, and the Center and Right offsets in Update use
				// TextSize only.
				alignedPos2.X += scaledTextSize.X;
			}
		}
	}
}
