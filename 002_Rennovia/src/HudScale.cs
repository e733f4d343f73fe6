/*
 * Converts between three coordinate spaces: a UI design space (768 x 480 by default), the actual
 * viewport, and a camera space (384 x 224 by default). Screen conversions scale UI coordinates to
 * the viewport and add the UI safe-region offset, halving the height in two-player mode, while
 * viewport and camera conversions use ratio scaling only. All state lives in public static fields,
 * so callers must set the viewport size, safe region and player mode before converting.
 */
using Microsoft.Xna.Framework;

namespace Rennovia
{
	public class HudScale
	{
		public static float ViewportWidth = 768f;
		public static float ViewportHeight = 480f;
		public static float UIBaseScaleWidth = 768f;
		public static float UIBaseScaleHeight = 480f;
		public static float CameraBaseScaleWidth = 384f;
		public static float CameraBaseScaleHeight = 224f;
		public static bool Is2Player = false;
		public static Rectangle UISafeRegion = Rectangle.Empty;

		public static Vector2 CameraScaleSafeRegionTL;
		public static Vector2 CameraScaleSafeRegionBR;

		/// <summary>
		/// Equals (1, 1) while the viewport matches the UI base size; a 1536 x 960 viewport gives
		/// (2, 2).
		/// </summary>
		public static Vector2 AspectScale()
		{
			Vector2 scale = Vector2.Zero;
			scale.X = ViewportWidth / UIBaseScaleWidth;
			scale.Y = ViewportHeight / UIBaseScaleHeight;
			return scale;
		}

		/// <summary>
		/// The input is copied first because the inner overload writes into the same variable it
		/// reads from.
		/// </summary>
		public static void ConvertScreenPosition(ref Vector2 inPos)
		{
			Vector2 source = inPos;
			ConvertScreenPosition(source, ref inPos);
		}

		public static void ConvertScreenPosition(Vector2 inPos, ref Vector2 outPos)
		{
			ConvertScreenPosition(UIBaseScaleWidth, UIBaseScaleHeight, inPos, ref outPos);
		}

		public static void ConvertScreenPosition(float origScaleWidth, float origScaleHeight, Vector2 inPos, ref Vector2 outPos)
		{
			float ratioX = inPos.X / origScaleWidth;
			float ratioY = inPos.Y / origScaleHeight;
			outPos.X = ratioX * ViewportWidth;
			// Example: with the 768 x 480 UI base, (384, 240) on a 1536 x 960 viewport becomes
			// (768, 480), or (768, 240) in two-player mode where each player gets half the height;
			// the safe-region Y offset is halved in the same way.
			outPos.Y = ratioY * (Is2Player ? ViewportHeight * 0.5f : ViewportHeight);
			outPos.X += UISafeRegion.X;
			outPos.Y += (Is2Player ? UISafeRegion.Y * 0.5f : UISafeRegion.Y);
		}

		public static void ConvertCameraPosition(ref Vector2 inPos)
		{
			Vector2 source = inPos;
			ConvertCameraPosition(source, ref inPos);
		}

		public static void ConvertCameraPosition(Vector2 inPos, ref Vector2 outPos)
		{
			// Recomputes the shared static safe-region corners in camera space on every call, then
			// offsets the input by the top-left corner.
			CameraScaleSafeRegionTL = Vector2.Zero;
			CameraScaleSafeRegionTL.X = UISafeRegion.X;
			CameraScaleSafeRegionTL.Y = UISafeRegion.Y;
			CameraScaleSafeRegionBR = Vector2.Zero;
			CameraScaleSafeRegionBR.X = UISafeRegion.Right;
			CameraScaleSafeRegionBR.Y = UISafeRegion.Bottom;
			ViewportToCameraPosition(ref CameraScaleSafeRegionTL);
			ViewportToCameraPosition(ref CameraScaleSafeRegionBR);
			outPos = inPos + CameraScaleSafeRegionTL;
		}

		public static void ViewportToCameraPosition(ref Vector2 inPos)
		{
			Vector2 source = inPos;
			ViewportToCameraPosition(source, ref inPos);
		}

		public static void ViewportToCameraPosition(Vector2 inPos, ref Vector2 outPos)
		{
			float ratioX = inPos.X / ViewportWidth;
			float ratioY = inPos.Y / ViewportHeight;
			outPos.X = ratioX * CameraBaseScaleWidth;
			outPos.Y = ratioY * CameraBaseScaleHeight;
		}

		/// <summary>
		/// Chains UI to viewport, including the safe-region offset, and then viewport to camera;
		/// with the defaults and an empty safe region, x 768 becomes 384.
		/// </summary>
		public static float ScreenPointToCameraX(int x)
		{
			Vector2 pos = new Vector2(x, 0);
			ConvertScreenPosition(ref pos);
			ViewportToCameraPosition(ref pos);
			return pos.X;
		}

		public static float ScreenPointToCameraY(int y)
		{
			Vector2 pos = new Vector2(0, y);
			ConvertScreenPosition(ref pos);
			ViewportToCameraPosition(ref pos);
			return pos.Y;
		}

		public static void CameraToViewportPosition(ref Vector2 inPos)
		{
			Vector2 source = inPos;
			CameraToViewportPosition(source, ref inPos);
		}

		public static void CameraToViewportPosition(Vector2 inPos, ref Vector2 outPos)
		{
			float ratioX = inPos.X / CameraBaseScaleWidth;
			float ratioY = inPos.Y / CameraBaseScaleHeight;
			outPos.X = ratioX * ViewportWidth;
			outPos.Y = ratioY * ViewportHeight;
		}

		public static void ConvertScreenDimensions(ref Vector2 inDim)
		{
			Vector2 source = inDim;
			ConvertScreenDimensions(source, ref inDim);
		}

		public static void ConvertScreenDimensions(Vector2 inDim, ref Vector2 outDim)
		{
			ConvertDimensions(UIBaseScaleWidth, UIBaseScaleHeight, inDim, ref outDim);
		}

		public static void ConvertCameraDimensions(ref Vector2 inDim)
		{
			Vector2 source = inDim;
			ConvertCameraDimensions(source, ref inDim);
		}

		public static void ConvertCameraDimensions(Vector2 inDim, ref Vector2 outDim)
		{
			ConvertDimensions(CameraBaseScaleWidth, CameraBaseScaleHeight, inDim, ref outDim);
		}

		/// <summary>
		/// Unlike positions, dimensions get no safe-region offset and no two-player halving.
		/// </summary>
		public static void ConvertDimensions(float origScaleWidth, float origScaleHeight, Vector2 inDim, ref Vector2 outDim)
		{
			float ratioX = inDim.X / origScaleWidth;
			float ratioY = inDim.Y / origScaleHeight;
			outDim.X = ratioX * ViewportWidth;
			outDim.Y = ratioY * ViewportHeight;
		}
	}
}
