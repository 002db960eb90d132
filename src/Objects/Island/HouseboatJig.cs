/*
 * Provides a one-lane portal that moves sims between a houseboat and the world around it. The
 * object adds its portal component on startup. When a sim starts through the portal, the component
 * checks which lot the sim is on and converts the sim's position and facing between world space
 * and the houseboat's display space. A sim that should enter water by ladder is refused while the
 * houseboat is routing; otherwise the houseboat's movement is frozen first. The houseboat is found
 * through the lot the jig currently sits on.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Objects.Island
{
	public class HouseboatJig : GameObject, IPortalIgnoreStartStopAnim, ICannotBeDestroyedByMeteor, ICantBeDetonated, IHasWorldBuilderData, INotHauntable
	{
		private class HouseboatJigPortalComponent : PortalComponent
		{
			public HouseboatJigPortalComponent()
			{
			}
			public HouseboatJigPortalComponent(GameObject o) : base(o)
			{
			}
			public override PortalObjectType GetPortalObjectType()
			{
				return PortalObjectType.AnimateThroughPortalObject;
			}
			protected override bool AddToUseListDuringTraversal
			{
				get
				{
					return true;
				}
			}
			protected override bool RemoveFromUseListAfterTraversal
			{
				get
				{
					return true;
				}
			}
			public override uint GetNumLanes()
			{
				return 1u;
			}
			/// <summary>
			/// Both ends of the single lane use the same connection slot, so a sim starts and ends
			/// its traversal at one point.
			/// </summary>
			public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
			{
				return new Slot[]
				{
					HouseboatJig.kSlotPortalConnection,
					HouseboatJig.kSlotPortalConnection
				};
			}
			public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
			{
				return new List<Slot>
				{
					HouseboatJig.kSlotPortalConnection
				};
			}
			public override bool LockRoutingLane(Sim s, Vector3 preferredPos, bool checkForSims, Route.RouteOption routeOptions, out bool preferredLaneSelected)
			{
				bool result = base.LockRoutingLane(s, preferredPos, checkForSims, routeOptions, out preferredLaneSelected);
				// The base lock's result is returned, but the preferred lane is always reported as
				// selected, whatever the base call set.
				preferredLaneSelected = true;
				return result;
			}
			public override bool OnPortalStart(Sim s)
			{
				// A sim standing on a houseboat lot is converted with the world-to-display mapping
				// for that lot. Any other sim needs a houseboat found through the jig and is
				// converted the other way.
				if (s.LotCurrent.IsHouseboatLot())
				{
					bool freezeHouseboat;
					if (!CanSimExit(s, out freezeHouseboat))
					{
						s.PlayRouteFailure();
						return false;
					}
					if (freezeHouseboat)
					{
						Houseboat houseboat = GetHouseboat();
						if (houseboat != null)
						{
							houseboat.FreezeHouseboatMovement();
						}
					}
					Vector3 position;
					Vector3 forward;
					// A failed conversion ends the traversal with false before the sim is moved.
					if (!World.GetWorldToHouseboatDisplayPositionAndForward(s.LotCurrent.LotId, s.Position, s.ForwardVector, out position, out forward))
					{
						return false;
					}
					s.SetPosition(position);
					s.SetForward(forward);
				}
				else
				{
					Houseboat houseboat2 = GetHouseboat();
					if (houseboat2 == null)
					{
						return false;
					}
					Vector3 position2;
					Vector3 forward2;
					if (!World.GetHouseboatDisplayToWorldPositionAndForward(houseboat2.GetHouseboatLotId(), s.Position, s.ForwardVector, out position2, out forward2))
					{
						return false;
					}
					s.SetPosition(position2);
					s.SetForward(forward2);
				}
				return true;
			}
			public override bool CanUseUmbrella
			{
				get
				{
					return true;
				}
			}
			public override bool UseStartAnimWhenExitingPortal
			{
				get
				{
					return false;
				}
			}
			private Houseboat GetHouseboat()
			{
				HouseboatJig houseboatJig = Owner as HouseboatJig;
				Houseboat result = (houseboatJig == null) ? null : houseboatJig.GetHouseboat();
				return result;
			}
			private bool CanSimExit(Sim s, out bool freezeHouseboat)
			{
				// freezeHouseboat stays false unless the sim should enter water through a ladder.
				// In that case a routing houseboat blocks the exit, and any other houseboat state
				// (or no houseboat) asks the caller to freeze the boat.
				freezeHouseboat = false;
				Houseboat houseboat = GetHouseboat();
				if (SimRoutingComponent.SimShouldEnterWaterThroughLadder(s))
				{
					if (houseboat != null && houseboat.CurrentStatus == Houseboat.Status.Routing)
					{
						return false;
					}
					freezeHouseboat = true;
				}
				return true;
			}
		}
		public const Slot kSlotPortalConnection = (Slot)824351310;
		public const Slot kSlotLadderTop = (Slot)824351301;
		private static readonly string sLocalizationKey = "Gameplay/Objects/Island/HouseboatPortalObject:";
		public static readonly Vector3 kLotPosition = new Vector3(2.5f, 0f, 0.8f);
		public static readonly Vector3 kLotForward = new Vector3(0f, 0f, 1f);
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(HouseboatJig.sLocalizationKey + name, parameters);
		}
		public override void OnStartup()
		{
			base.AddComponent<HouseboatJig.HouseboatJigPortalComponent>(new object[0]);
		}
		public bool AllowAnimateThroughActionPreRoute(Sim s, PortalComponent.LaneInfo lane)
		{
			return false;
		}
		private Houseboat GetHouseboat()
		{
			return LotCurrent.GetHouseboat();
		}
		public void SaveWorldBuilderData()
		{
		}
		public void LoadWorldBuilderData()
		{
			// Each footprint is disabled and then enabled again, and the footprint state is reset
			// once all of them are done.
			uint[] footprintNameHashes = base.GetFootprintNameHashes();
			for (int i = 0; i < footprintNameHashes.Length; i++)
			{
				uint footprintHash = footprintNameHashes[i];
				base.DisableFootprint(footprintHash);
				base.EnableFootprint(footprintHash);
			}
			base.ResetFootprintState();
		}
	}
}
