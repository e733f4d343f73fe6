/*
 * Holds global settings in static fields and builds graphics presentation parameters from them.
 * Initialize must run before these settings are used: it starts the timer, opens the log under the
 * home path, and then applies the defaults.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Rennovia
{
	public class RennoviaSettings
	{
		public static DisplaySettings Display;
		public static DebugSettings Debug;
		public static InputSettings Input;
		public static Blend BlendMode;
		public static bool Paused = false;
		public static string PathPrefix = "\\";

		public static void SetDefault()
		{
			// Each section is reset first, then the back buffer is forced to 1280 x 760 in full
			// screen, with wide screen taken from the default graphics adapter.
			Display.SetDefault();
			Debug.SetDefault();
			Input.SetDefault();
			Display.BackBufferDimensions.X = 1280f;
			Display.BackBufferDimensions.Y = 760f;
			Display.FullScreen = true;
			Display.WideScreen = GraphicsAdapter.DefaultAdapter.IsWideScreen;
		}

		public static bool LoadFromFile()
		{
			return true;
		}

		public static void WriteFile()
		{

		}

		public static void Import(XElement node)
		{
			XElement parent = node;
			// First() throws when no DisplaySettings element exists, so that section is required.
			Display.Import(node.Descendants("DisplaySettings").First());
			Input.Import(parent.Descendants("InputSettings").FirstElement());
		}

		public static void Export(XmlWriter writer)
		{
			writer.WriteStartElement("RennoviaSettings");
			Display.Export(writer);
			Input.Export(writer);
			writer.WriteEndElement();
		}

		public static PresentationParameters CreatePresentParameters(PresentationParameters presParams, IntPtr windowHandle)
		{
			presParams.IsFullScreen = Display.FullScreen;
			presParams.PresentationInterval = PresentInterval.Immediate;
			presParams.DepthStencilFormat = DepthFormat.None;
			presParams.BackBufferWidth = (int)Display.BackBufferDimensions.X;
			presParams.BackBufferHeight = (int)Display.BackBufferDimensions.Y;
			presParams.RenderTargetUsage = RenderTargetUsage.PreserveContents;
			return presParams;
		}

		public static void Initialize()
		{
			TimeHelper.InitializeTimer();
			LogFile.Initialize(StringHelper.Home + "Rennovia.log");
			SetDefault();
		}
	}
}
