/*
 * Holds the tunable values for a particle system and reads them from an XML element. It writes
 * them back as a ParticleSettings element and gives a ParticleSystem subclass that can take a copy
 * of them. Import and Export use the same element names, including MinColour, MaxColour and
 * DestinationBlend, so exported data can be imported again. Floats pass through the invariant
 * culture in both directions. CustomParticleSystem.CloneFrom stores a fresh copy, so the system
 * does not share a settings instance with its caller.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
	/// <summary>
	/// Settings for a particle system, which can be loaded from and saved to XML.
	/// </summary>
	public class ParticleSettings
	{
		public bool ParallaxedPos = true;
		/// <summary>
		/// Defaults to 100; CustomParticleSystem.InitializeSettings also assigns 100.
		/// </summary>
		public int MaxParticles = 100;
		public float ParticlesPerFrame = 1.0f;
		public Vector3 AddDisplacement = Vector3.Zero;
		public Vector3 SpawnBasePoint = Vector3.Zero;
		public Vector3 AutoDir = Vector3.Zero;
		/// <summary>
		/// Round-trips through TimeSpan.ToString and TimeSpan.Parse; one second is written as
		/// 00:00:01.
		/// </summary>
		public TimeSpan Duration = TimeSpan.FromSeconds(1);
		public float DurationRandomness = 0.0f;

		public float EmitterVelocitySensitivity = 1.0f;
		public float MinHorizontalVelocity = 0.0f;
		public float MaxHorizontalVelocity = 0.0f;
		public float MinVerticalVelocity = 0.0f;
		public float MaxVerticalVelocity = 0.0f;
		public Vector3 Gravity = Vector3.Zero;
		public float EndVelocity = 1.0f;

		/// <summary>
		/// In XML, colours are stored as Vector4 channels in the 0 to 1 range, so White is (1, 1,
		/// 1, 1).
		/// </summary>
		public Color MinColor = Color.White;
		public Color MaxColor = Color.White;

		public float MinRotateSpeed = 0.0f;
		public float MaxRotateSpeed = 0.0f;

		public float MinStartSize = 100;
		public float MaxStartSize = 100;

		public float MinEndSize = 100;
		public float MaxEndSize = 100;

		/// <summary>
		/// Saved under the DestinationBlend element; Import matches the text against Blend enum
		/// names without regard to case.
		/// </summary>
		public Blend BlendState = Blend.InverseSourceAlpha;

		/// <summary>
		/// Only the texture's name is held here; nothing in this file loads a texture from it.
		/// </summary>
		public string TextureName;

		/// <summary>
		/// Builds a new instance and copies values across member by member. Every copied member is
		/// a value type or a string, so the copy is independent of the source.
		/// </summary>
		public ParticleSettings Clone()
		{
			ParticleSettings clone = new ParticleSettings()
			{
				AddDisplacement = this.AddDisplacement,
				Duration = this.Duration,
				DurationRandomness = this.DurationRandomness,
				EmitterVelocitySensitivity = this.EmitterVelocitySensitivity,
				EndVelocity = this.EndVelocity,
				Gravity = this.Gravity,
				MaxColor = this.MaxColor,
				MaxEndSize = this.MaxEndSize,
				MaxHorizontalVelocity = this.MaxHorizontalVelocity,
				MaxParticles = this.MaxParticles,
				MaxRotateSpeed = this.MaxRotateSpeed,
				MaxStartSize = this.MaxStartSize,
				MaxVerticalVelocity = this.MaxVerticalVelocity,
				MinColor = this.MinColor,
				MinEndSize = this.MinEndSize,
				MinHorizontalVelocity = this.MinHorizontalVelocity,
				MinRotateSpeed = this.MinRotateSpeed,
				MinStartSize = this.MinStartSize,
				MinVerticalVelocity = this.MinVerticalVelocity,
				ParticlesPerFrame = this.ParticlesPerFrame,
				BlendState = this.BlendState,
				SpawnBasePoint = this.SpawnBasePoint,
				TextureName = this.TextureName
			};
			return clone;
		}

		/// <summary>
		/// Each setting is optional: when an element is not found, the current value is kept, so
		/// Import can layer over defaults or earlier values. Descendants searches at any depth
		/// under node, not only direct children. A value that fails to parse throws from its parse
		/// call and stops the import partway, and fields read before it keep their new values.
		/// </summary>
		public void Import(XElement node)
		{
			XElement exml;
			exml = RennoviaGlobal.FirstElement(node.Descendants("Duration"));
			if (exml != null)
			{
				// Reads the format Export writes, such as 00:00:01 for one second.
				Duration = TimeSpan.Parse(exml.Value);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("Texture"));
			if (exml != null)
			{
				TextureName = exml.Value;
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MaxParticles"));
			if (exml != null)
			{
				MaxParticles = Convert.ToInt32(exml.Value);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("ParticlesPerFrame"));
			if (exml != null)
			{
				// With the invariant culture the decimal separator is a dot, as in 0.5, whatever
				// the machine locale. Export writes floats the same way.
				ParticlesPerFrame = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("DurationRandomness"));
			if (exml != null)
			{
				DurationRandomness = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("EmitterVelocitySensitivity"));
			if (exml != null)
			{
				EmitterVelocitySensitivity = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("AddDisplacement"));
			if (exml != null)
			{
				// MathFunctions.Vector3FromString parses the text Export wrote with
				// Vector3.ToString.
				AddDisplacement = MathFunctions.Vector3FromString(exml.Value);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("SpawnBasePoint"));
			if (exml != null)
			{
				SpawnBasePoint = MathFunctions.Vector3FromString(exml.Value);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("EmitterVelocitySensitivity"));
			if (exml != null)
			{
				EmitterVelocitySensitivity = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MinHorizontalVelocity"));
			if (exml != null)
			{
				MinHorizontalVelocity = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MaxHorizontalVelocity"));
			if (exml != null)
			{
				MaxHorizontalVelocity = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MinVerticalVelocity"));
			if (exml != null)
			{
				MinVerticalVelocity = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MaxVerticalVelocity"));
			if (exml != null)
			{
				MaxVerticalVelocity = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("Gravity"));
			if (exml != null)
			{
				Gravity = MathFunctions.Vector3FromString(exml.Value);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("EndVelocity"));
			if (exml != null)
			{
				EndVelocity = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MinColour"));
			if (exml != null)
			{
				// The Vector4 holds the colour channels as 0 to 1 floats, matching Color.ToVector4
				// in Export.
				MinColor = new Color(MathFunctions.Vector4FromString(exml.Value));
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MaxColour"));
			if (exml != null)
			{
				MaxColor = new Color(MathFunctions.Vector4FromString(exml.Value));
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MinRotateSpeed"));
			if (exml != null)
			{
				MinRotateSpeed = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MaxRotateSpeed"));
			if (exml != null)
			{
				MaxRotateSpeed = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MinStartSize"));
			if (exml != null)
			{
				MinStartSize = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MaxStartSize"));
			if (exml != null)
			{
				MaxStartSize = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MinEndSize"));
			if (exml != null)
			{
				MinEndSize = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("MaxEndSize"));
			if (exml != null)
			{
				MaxEndSize = float.Parse(exml.Value, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}

			exml = RennoviaGlobal.FirstElement(node.Descendants("DestinationBlend"));			// Storing it as "DestinationBlend" for legacy reasons.
			if (exml != null)
			{
				// The true argument makes the match case-insensitive, so additive and Additive
				// both parse; an unknown name throws.
				BlendState = (Blend)Enum.Parse(typeof(Blend), exml.Value, true);
			}			
		}

		/// <summary>
		/// Writes one ParticleSettings element with a child element per setting. The child names
		/// match those Import searches for, so a written block can be imported again, and Import
		/// also accepts any of them being absent.
		/// </summary>
		public void Export(System.Xml.XmlWriter writer)
		{
			writer.WriteStartElement("ParticleSettings");
			// TimeSpan's default format is written here, and TimeSpan.Parse accepts it on import.
			writer.WriteElementString("Duration", Duration.ToString());
			writer.WriteElementString("DurationRandomness", DurationRandomness.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("Texture", TextureName);
			writer.WriteElementString("MaxParticles", MaxParticles.ToString());
			writer.WriteElementString("ParticlesPerFrame", ParticlesPerFrame.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("EmitterVelocitySensitivity", EmitterVelocitySensitivity.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			// Vectors are written with their own ToString and read back by
			// MathFunctions.Vector3FromString.
			writer.WriteElementString("AddDisplacement", AddDisplacement.ToString());
			writer.WriteElementString("SpawnBasePoint", SpawnBasePoint.ToString());
			writer.WriteElementString("MinHorizontalVelocity", MinHorizontalVelocity.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("MaxHorizontalVelocity", MaxHorizontalVelocity.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("MinVerticalVelocity", MinVerticalVelocity.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("MaxVerticalVelocity", MaxVerticalVelocity.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("Gravity", Gravity.ToString());
			writer.WriteElementString("EndVelocity", EndVelocity.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("MinColour", MinColor.ToVector4().ToString());
			writer.WriteElementString("MaxColour", MaxColor.ToVector4().ToString());
			writer.WriteElementString("MinRotateSpeed", MinRotateSpeed.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("MaxRotateSpeed", MaxRotateSpeed.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("MinStartSize", MinStartSize.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("MaxStartSize", MaxStartSize.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("MinEndSize", MinEndSize.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			writer.WriteElementString("MaxEndSize", MaxEndSize.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
			// The blend value goes under DestinationBlend, the name Import looks for.
			writer.WriteElementString("DestinationBlend", BlendState.ToString());
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// A ParticleSystem whose settings can be replaced wholesale from a ParticleSettings object.
	/// </summary>
	public class CustomParticleSystem : ParticleSystem
	{
		public CustomParticleSystem(SceneManager graphicsManager, Vector3 parallaxScroll, Camera layerCam, int layerDepth, string layerName) :
			base(graphicsManager, parallaxScroll, layerCam, layerDepth, layerName)
		{

		}

		/// <summary>
		/// Overrides the base setup of settings and assigns only MaxParticles, to 100; other fields
		/// keep whatever the passed object holds.
		/// </summary>
		protected override void InitializeSettings(ParticleSettings settings)
		{
			settings.MaxParticles = 100;
		}

		/// <summary>
		/// Stores a private copy, so later edits to particleSettings do not reach this system.
		/// Reinitialize runs after the swap so it works from the new settings.
		/// </summary>
		public void CloneFrom(ParticleSettings particleSettings)
		{
			settings = particleSettings.Clone();
			Reinitialize();
		}
	}
}
