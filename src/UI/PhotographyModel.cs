/*
 * Implements IPhotographyModel as a thin adapter: each method and property forwards to a static
 * ScreenGrabHelper member, so the camera and filter state read here lives in that helper, not in
 * this object.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Metadata;
using Sims3.Gameplay.ObjectComponents;
namespace Sims3.Gameplay.UI
{
	public class PhotographyModel : IPhotographyModel
	{
		#region IPhotographyModel Members

		public void UpdateCameraParameters(uint width, uint height, uint frameSize, PaintingStyle style)
		{
			ScreenGrabHelper.UpdateCameraParameters(width, height, frameSize, style);
		}

		public PaintingStyle GetNextPhotographFilterType(PaintingStyle currStyle)
		{
			// The helper decides the next filter from the current one; this class keeps no cycle
			// order of its own.
			return ScreenGrabHelper.ToggleFilterType(currStyle);
		}

		public uint GetNextCameraSize(uint currSize, uint minSize, uint maxSize)
		{
			return ScreenGrabHelper.GetNextCameraSize(currSize, minSize, maxSize);
		}

		public string PhotographFilterTypeString
		{
			get { return ScreenGrabHelper.FilterTypeString; }
		}

		public string PhotographSizeString
		{
			get { return ScreenGrabHelper.PhotographSizeString; }
		}

		public string PhotographCurrentSubjectString
		{
			get { return ScreenGrabHelper.CurrentPhotographSubjectString; }
		}

		public int PhotographShotsRemaining
		{
			get { return ScreenGrabHelper.ShotsRemaining; }
		}

		public int PhotographPricePerShot
		{
			get { return ScreenGrabHelper.PricePerShot; }
		}

		public CameraQuality CameraQuality
		{
			get { return ScreenGrabHelper.CameraQuality; }
		}

		public bool CameraCanZoom
		{
			// Zoom is reported only when the two components from GetCameraZoomMinMax differ; equal
			// values, such as 1 and 1, mean a fixed zoom.
			get { Vector2 zoom = ScreenGrabHelper.GetCameraZoomMinMax(); return zoom.x != zoom.y; }
		}

		public Vector2 GetPhotographAspectRatioAndZoom(ObjectGuid guid)
		{
			IPhotograph photograph = GameObject.GetObject<IPhotograph>(guid);
			// The result comes from the photograph's Size alone, passed to the helper's thumbnail
			// aspect ratio lookup.
			return ScreenGrabHelper.GetPhotographThumbnailAspectRatioFromSize(photograph.Size);
		}

		#endregion
	}
}
