/*
 * Builds routing footprints that follow a Sim or boat so that other routes are steered around it.
 * Setting Enabled to true computes a four-corner rectangle around the parent's floor position and
 * registers it as a discourage footprint. For large animals, and for boats that ask for one, it
 * also builds a notched turn-helper outline and registers it as a private footprint. Setting
 * Enabled to false removes them. The static UpdateDynamicFootprintShape fills a caller-supplied
 * array and can be used for any object. The vertex arrays are not persisted and are rebuilt when
 * the footprint is enabled.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System;

namespace Sims3.Gameplay.Core
{
	[Persistable]
	public class DynamicSimFootprint
	{
		/// <summary>
		/// When false, Enabled still records the new value but adds and removes no footprints.
		/// </summary>
		private static bool sbGloballyEnabled = true;

		[Persistable(false)]
		private Vector3[] mDynamicFootprintVertices;

		/// <summary>
		/// Thickness of the band around a Sim's sides and back in the turn-helper outline; the
		/// front wings are twice this deep.
		/// </summary>
		private static readonly float kStripWidth = 0.0625f;

		[Persistable(false)]
		private Vector3[] mDynamicTurnHelperFootprintVertices;

		private static float kBoatStripWidth = 0.125f;

		/// <summary>
		/// Wing width is body length times this ratio, so a body reaching 0.5 ahead and 0.4 behind
		/// gets 0.9 × 0.3 = 0.27.
		/// </summary>
		private static readonly float kFrontSpacerWidthToAnimalLengthRatio = 0.3f;

		private static float kBoatSpacerWidthMultiplier = 2.5f;

		/// <summary>
		/// The tangent of this angle is 1, so boat wing edges slope at 45 degrees.
		/// </summary>
		private static float kBoatTurnSpacerAngle = (float)Math.PI / 4f;

		private GameObject mParentSim;

		private bool mbEnabled;

		public static bool IsGloballyEnabled
		{
			get
			{
				return sbGloballyEnabled;
			}
		}

		/// <summary>
		/// Only an instance built with a parent can be toggled, because the setter reads position
		/// and vectors from mParentSim.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return mbEnabled;
			}
			// Setting the value it already has returns at once, so footprints are added or removed
			// only once per change.
			set
			{
				Sim sim = mParentSim as Sim;
				IBoat boat = mParentSim as IBoat;
				if (value)
				{
					if (mbEnabled)
					{
						return;
					}
					if (IsGloballyEnabled)
					{
						// Uses the full avoidance rectangle, with no side cropping and no foot
						// boundary.
						UpdateDynamicFootprintShape(ref mDynamicFootprintVertices, mParentSim, mParentSim.PositionOnFloor, mParentSim.ForwardVector, mParentSim.SideVector, false, false);
						bool bIsBoatOrLedHorse = boat != null || (sim != null && sim.IsHorse && sim.Posture is HorseBeingLedPosture);
						Route.AddDiscourageFootprint(mParentSim.ObjectId.Value, mDynamicFootprintVertices, true, bIsBoatOrLedHorse);
						// Disabling re-tests this same condition to decide whether a private
						// footprint must be removed.
						if ((sim != null && sim.IsLargeAnimal) || (boat != null && boat.UsesTurnHelperFootprint()))
						{
							UpdateTurnHelperFootprintShape();
							Route.AddPrivateFootprint(mParentSim.ObjectId.Value, mDynamicTurnHelperFootprintVertices, boat != null);
						}
					}
				}
				else
				{
					if (!mbEnabled)
					{
						return;
					}
					if (IsGloballyEnabled)
					{
						Route.RemoveDiscourageFootprint(mParentSim.ObjectId.Value);
						if ((sim != null && sim.IsLargeAnimal) || (boat != null && boat.UsesTurnHelperFootprint()))
						{
							Route.RemovePrivateFootprint(mParentSim.ObjectId.Value);
						}
					}
				}
				// Updated even when global enabling is off, so the flag can change without
				// anything being registered.
				mbEnabled = value;
			}
		}

		public DynamicSimFootprint()
		{
		}

		public DynamicSimFootprint(GameObject parentSim)
		{
			mParentSim = parentSim;
		}

		public static void UpdateDynamicFootprintShape(ref Vector3[] dynamicFootprintVertices, GameObject gameObject, Vector3 pos, Vector3 fwd, Vector3 side, bool bCropToCellMarginOnSides, bool bUseFeetBoundary)
		{
			// An existing array is reused; a new one holds exactly four corners.
			if (dynamicFootprintVertices == null)
			{
				dynamicFootprintVertices = new Vector3[4];
			}
			Vector3 position = pos;
			Rect dynamicAvoidanceFootprintRectForAgeSpecies = default(Rect);
			Sim sim = gameObject as Sim;
			if (sim != null)
			{
				// The rect gives distances from the position: TopLeft.y ahead, BottomRight.y
				// behind, TopLeft.x toward the side vector, BottomRight.x away from it. For
				// objects that are neither Sims nor boats it stays default, so all corners
				// collapse onto pos.
				dynamicAvoidanceFootprintRectForAgeSpecies = (bUseFeetBoundary ? Route.GetFootBoundaryRectForAgeSpecies(sim.SimDescription.Age | sim.SimDescription.Species) : Route.GetDynamicAvoidanceFootprintRectForAgeSpecies(sim.SimDescription.Age | sim.SimDescription.Species));
				if (GameUtils.IsInstalled((ProductVersion)32768u) && sim.Posture != null && sim.Posture.Satisfies(CommodityKind.HoldingUmbrella, (IGameObject)null))
				{
					// Doubling both corners doubles every extent, so a front reach of 0.5 becomes
					// 1.0.
					Vector2 topLeft = dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft * 2f;
					Vector2 bottomRight = dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight * 2f;
					dynamicAvoidanceFootprintRectForAgeSpecies = new Rect(topLeft, bottomRight);
				}
			}
			else
			{
				IBoat boat = gameObject as IBoat;
				if (boat != null)
				{
					dynamicAvoidanceFootprintRectForAgeSpecies = Route.GetDynamicAvoidanceFootprintRectForAgeSpecies(boat.GetBoatSpecies());
				}
			}
			// With TopLeft (0.3, 0.5), BottomRight (0.3, 0.4), fwd along +z, side along +x and pos
			// at the origin, the corners below come out as (-0.3,0,-0.4), (-0.3,0,0.5),
			// (0.3,0,0.5) and (0.3,0,-0.4), going round the rectangle.
			Vector3 front = fwd * dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.y;
			Vector3 back = fwd * -1f * dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.y;
			// Cropping caps each side at 0.25, so a side extent of 0.3 is reduced to 0.25.
			Vector3 sideEdge = side * (bCropToCellMarginOnSides ? Math.Min(0.25f, dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.x) : dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.x);
			Vector3 oppositeEdge = side * -1f * (bCropToCellMarginOnSides ? Math.Min(0.25f, dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.x) : dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.x);
			dynamicFootprintVertices[0] = position + oppositeEdge + back;
			dynamicFootprintVertices[1] = position + oppositeEdge + front;
			dynamicFootprintVertices[2] = position + sideEdge + front;
			dynamicFootprintVertices[3] = position + sideEdge + back;
			if (GameUtils.IsInstalled((ProductVersion)128u) && sim != null && sim.SimRoutingComponent.UsingStroller)
			{
				// Only the two front corners move, so the front reach becomes five times its size:
				// 0.5 grows to 2.5.
				dynamicFootprintVertices[1] += front * 4f;
				dynamicFootprintVertices[2] += front * 4f;
			}
		}

		private void UpdateTurnHelperFootprintShapeSim()
		{
			Sim sim = mParentSim as Sim;
			if (sim == null)
			{
				return;
			}
			if (mDynamicTurnHelperFootprintVertices == null)
			{
				// Twelve points: the outline is a band with two front wings.
				mDynamicTurnHelperFootprintVertices = new Vector3[12];
			}
			Vector3 positionOnFloor = mParentSim.PositionOnFloor;
			CASAgeGenderFlags ageSpecies = sim.SimDescription.Age | sim.SimDescription.Species;
			Rect dynamicAvoidanceFootprintRectForAgeSpecies = Route.GetDynamicAvoidanceFootprintRectForAgeSpecies(ageSpecies);
			float spacerWidth = (dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.y + dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.y) * kFrontSpacerWidthToAnimalLengthRatio;
			Vector3 frontEdge = mParentSim.ForwardVector * dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.y;
			Vector3 frontStrip = mParentSim.ForwardVector * (dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.y - 2f * kStripWidth);
			Vector3 backEdge = mParentSim.ForwardVector * -1f * dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.y;
			Vector3 backStrip = mParentSim.ForwardVector * -1f * (dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.y + kStripWidth);
			Vector3 sideEdge = mParentSim.SideVector * dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.x;
			Vector3 sideStrip = mParentSim.SideVector * (dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.x + kStripWidth);
			Vector3 sideSpacer = mParentSim.SideVector * (dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.x + kStripWidth + spacerWidth);
			Vector3 oppositeEdge = mParentSim.SideVector * -1f * dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.x;
			Vector3 oppositeStrip = mParentSim.SideVector * -1f * (dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.x + kStripWidth);
			Vector3 oppositeSpacer = mParentSim.SideVector * -1f * (dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.x + kStripWidth + spacerWidth);
			// The outline runs out along the front edge to the opposite wing, down the wing, and
			// back along the outer band. It crosses behind the body and returns up the far side to
			// the other wing. It then follows the body's own side, back and opposite edges inward,
			// so the band hugs the body and leaves its front open.
			mDynamicTurnHelperFootprintVertices[0] = positionOnFloor + oppositeEdge + frontEdge;
			mDynamicTurnHelperFootprintVertices[1] = positionOnFloor + oppositeSpacer + frontEdge;
			mDynamicTurnHelperFootprintVertices[2] = positionOnFloor + oppositeSpacer + frontStrip;
			mDynamicTurnHelperFootprintVertices[3] = positionOnFloor + oppositeStrip + frontStrip;
			mDynamicTurnHelperFootprintVertices[4] = positionOnFloor + oppositeStrip + backStrip;
			mDynamicTurnHelperFootprintVertices[5] = positionOnFloor + sideStrip + backStrip;
			mDynamicTurnHelperFootprintVertices[6] = positionOnFloor + sideStrip + frontStrip;
			mDynamicTurnHelperFootprintVertices[7] = positionOnFloor + sideSpacer + frontStrip;
			mDynamicTurnHelperFootprintVertices[8] = positionOnFloor + sideSpacer + frontEdge;
			mDynamicTurnHelperFootprintVertices[9] = positionOnFloor + sideEdge + frontEdge;
			mDynamicTurnHelperFootprintVertices[10] = positionOnFloor + sideEdge + backEdge;
			mDynamicTurnHelperFootprintVertices[11] = positionOnFloor + oppositeEdge + backEdge;
		}

		private void UpdateTurnHelperFootprintShapeBoat()
		{
			IBoat boat = mParentSim as IBoat;
			if (boat == null)
			{
				return;
			}
			if (mDynamicTurnHelperFootprintVertices == null)
			{
				mDynamicTurnHelperFootprintVertices = new Vector3[16];
			}
			// The tangent of the turn-spacer angle, which works out to 1.
			float spacerSlope = (float)Math.Tan((double)kBoatTurnSpacerAngle);
			Vector3 positionOnFloor = mParentSim.PositionOnFloor;
			CASAgeGenderFlags boatSpecies = boat.GetBoatSpecies();
			Rect dynamicAvoidanceFootprintRectForAgeSpecies = Route.GetDynamicAvoidanceFootprintRectForAgeSpecies(boatSpecies);
			float spacerWidth = (dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.y + dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.y) * kFrontSpacerWidthToAnimalLengthRatio * kBoatSpacerWidthMultiplier;
			// Length front 1, back 1: spacerWidth = 2 × 0.3 × 2.5 = 1.5, and spacerLength = (1.5 +
			// 0.125) / 2 = 0.8125. Each wing then peaks at the front edge, 0.8125 out from the
			// hull, and its corners sit 0.8125 further back, at forward 0.1875.
			float spacerLength = (spacerWidth + kBoatStripWidth) / 2f / spacerSlope;
			// The clamp keeps wing corners from moving behind the centre on short boats, but the
			// strip row below subtracts after clamping and can still go negative.
			Vector3 frontSpacerEdge = mParentSim.ForwardVector * Math.Max(0f, dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.y - spacerLength);
			Vector3 frontSpacerStrip = mParentSim.ForwardVector * (Math.Max(0f, dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.y - spacerLength) - 2f * kBoatStripWidth);
			Vector3 frontEdge = mParentSim.ForwardVector * dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.y;
			Vector3 frontStrip = mParentSim.ForwardVector * (dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.y - 2f * kBoatStripWidth);
			Vector3 backEdge = mParentSim.ForwardVector * -1f * dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.y;
			Vector3 backStrip = mParentSim.ForwardVector * -1f * (dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.y + kBoatStripWidth);
			Vector3 sideEdge = mParentSim.SideVector * dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.x;
			Vector3 sideMid = mParentSim.SideVector * (dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.x + (spacerWidth + kBoatStripWidth) / 2f);
			Vector3 sideStrip = mParentSim.SideVector * (dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.x + kBoatStripWidth);
			Vector3 sideSpacer = mParentSim.SideVector * (dynamicAvoidanceFootprintRectForAgeSpecies.TopLeft.x + kBoatStripWidth + spacerWidth);
			Vector3 oppositeEdge = mParentSim.SideVector * -1f * dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.x;
			Vector3 oppositeMid = mParentSim.SideVector * -1f * (dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.x + (spacerWidth + kBoatStripWidth) / 2f);
			Vector3 oppositeStrip = mParentSim.SideVector * -1f * (dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.x + kBoatStripWidth);
			Vector3 oppositeSpacer = mParentSim.SideVector * -1f * (dynamicAvoidanceFootprintRectForAgeSpecies.BottomRight.x + kBoatStripWidth + spacerWidth);
			// Same walk as the Sim outline, but each wing is a wedge. It rises from a spacer
			// corner to a peak on the front edge and falls to the outer corner. The inner side of
			// the wedge drops to the strip row.
			mDynamicTurnHelperFootprintVertices[0] = positionOnFloor + oppositeEdge + frontSpacerEdge;
			mDynamicTurnHelperFootprintVertices[1] = positionOnFloor + oppositeMid + frontEdge;
			mDynamicTurnHelperFootprintVertices[2] = positionOnFloor + oppositeSpacer + frontSpacerEdge;
			mDynamicTurnHelperFootprintVertices[3] = positionOnFloor + oppositeSpacer + frontSpacerStrip;
			mDynamicTurnHelperFootprintVertices[4] = positionOnFloor + oppositeMid + frontStrip;
			mDynamicTurnHelperFootprintVertices[5] = positionOnFloor + oppositeStrip + frontSpacerStrip;
			mDynamicTurnHelperFootprintVertices[6] = positionOnFloor + oppositeStrip + backStrip;
			mDynamicTurnHelperFootprintVertices[7] = positionOnFloor + sideStrip + backStrip;
			mDynamicTurnHelperFootprintVertices[8] = positionOnFloor + sideStrip + frontSpacerStrip;
			mDynamicTurnHelperFootprintVertices[9] = positionOnFloor + sideMid + frontStrip;
			mDynamicTurnHelperFootprintVertices[10] = positionOnFloor + sideSpacer + frontSpacerStrip;
			mDynamicTurnHelperFootprintVertices[11] = positionOnFloor + sideSpacer + frontSpacerEdge;
			mDynamicTurnHelperFootprintVertices[12] = positionOnFloor + sideMid + frontEdge;
			mDynamicTurnHelperFootprintVertices[13] = positionOnFloor + sideEdge + frontSpacerEdge;
			mDynamicTurnHelperFootprintVertices[14] = positionOnFloor + sideEdge + backEdge;
			mDynamicTurnHelperFootprintVertices[15] = positionOnFloor + oppositeEdge + backEdge;
		}

		private void UpdateTurnHelperFootprintShape()
		{
			// Any other parent type leaves the turn-helper array unchanged.
			if (mParentSim is Sim)
			{
				UpdateTurnHelperFootprintShapeSim();
			}
			else if (mParentSim is IBoat)
			{
				UpdateTurnHelperFootprintShapeBoat();
			}
		}
	}
}
