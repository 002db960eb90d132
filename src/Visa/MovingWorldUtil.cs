/*
 * Asks the player to confirm a move to another world and whether to save first, then queues an
 * interaction that takes the household off the lot by taxi and hands the move to GameStates.
 * TriggerTravelToOtherWorld builds the traveller lists from the moving model, picks a target lot
 * and pushes SitInCarToTriggerMove onto the initiator. Run ends in TriggerMoveToNewWorld through a
 * finally block, which either starts the world load or clears WorldMoveRequested and cancels the
 * sims. While routing, a persisted alarm can cut the trip short, and Cleanup removes that alarm
 * and the taxi.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Visa
{
	public static class MovingWorldUtil
	{
		public static bool VerifyWorldMove()
		{
			string localisedText = Localization.LocalizeString("Ui/Caption/MovingDialog:MovingVerification", new object[0]);
			string okButtonTitle = Localization.LocalizeString("Ui/Caption/Global:Yes", new object[0]);
			string cancelButtonTitle = Localization.LocalizeString("Ui/Caption/Global:No", new object[0]);
			// Yes returns true; No or closing the dialog returns false.
			if (TwoButtonDialog.Show(localisedText, okButtonTitle, cancelButtonTitle))
			{
				return true;
			}
			return false;
		}
		public static bool SaveGameForWorldMove()
		{
			string localisedText = Localization.LocalizeString("Ui/Caption/MovingDialog:SaveWarning", new object[0]);
			string okButtonTitle = Localization.LocalizeString("Ui/Caption/MovingDialog:Save", new object[0]);
			string cancelButtonTitle = Localization.LocalizeString("Ui/Caption/MovingDialog:ContinueNoSaving", new object[0]);
			// The result is false both when the player continues without saving and when the save
			// itself fails.
			if (TwoButtonDialog.Show(localisedText, okButtonTitle, cancelButtonTitle))
			{
				bool worldSaved = false;
				OptionsModel optionsModel = Sims3.Gameplay.UI.Responder.Instance.OptionsModel as OptionsModel;
				// A game with no save name yet uses the one-argument SaveGame overload; a named
				// game uses the three-flag overload.
				if (optionsModel.SaveName == null)
				{
					worldSaved = optionsModel.SaveGame(true);
				}
				else
				{
					worldSaved = optionsModel.SaveGame(true, true, true);
				}
				return worldSaved;
			}
			return false;
		}
		public static void TriggerTravelToOtherWorld(Sim travelInitiator, IMovingWorldsModel travelInfo, bool gameSaved)
		{
			// Missing input returns silently, so nothing is queued and no world move starts.
			if (travelInitiator == null || travelInfo == null || travelInfo.WorldName == null)
			{
				return;
			}
			string worldName = travelInfo.WorldName;
			List<ulong> travelingSimGuids = new List<ulong>();
			List<Sim> travellingSims = new List<Sim>();
			foreach (ISimDescription simDescription in travelInfo.GetSims())
			{
				// Every traveller's id is recorded, even without a live Sim. Only instantiated
				// sims other than the initiator become followers, because the initiator routes as
				// the actor.
				travelingSimGuids.Add(simDescription.SimDescriptionId);
				SimDescription simDesc = simDescription as SimDescription;
				if (simDesc != null)
				{
					Sim sim = simDesc.CreatedSim;
					if (sim != null && sim != travelInitiator)
					{
						travellingSims.Add(sim);
					}
				}
			}
			// The farthest lot from where the initiator stands is the taxi destination. If there
			// is none, the world lot is used, and if that is also null nothing is queued.
			Lot outsideLot = LotManager.GetFarthestLot(travelInitiator.LotCurrent);
			if (outsideLot == null)
			{
				outsideLot = LotManager.GetWorldLot();
			}
			if (outsideLot != null)
			{
				SitInCarToTriggerMove interaction = SitInCarToTriggerMove.Singleton.CreateInstance(outsideLot, travelInitiator, new InteractionPriority(InteractionPriorityLevel.High), false, false) as SitInCarToTriggerMove;
				if (interaction != null)
				{
					interaction.DestinationWorldName = worldName;
					interaction.Followers = travellingSims;
					interaction.TravelingSimGuids = travelingSimGuids;
					interaction.mMovingWorldSaved = gameSaved;
					interaction.mPackFurniture = travelInfo.PackFurniture;
					// It is pushed as a continuation of the initiator's current interaction, at
					// High priority.
					travelInitiator.InteractionQueue.PushAsContinuation(interaction, true);
				}
			}
		}
		public sealed class SitInCarToTriggerMove : Interaction<Sim, Lot>, Sim.ISelectVehicleInteraction
		{
			private sealed class Definition : InteractionDefinition<Sim, Lot, MovingWorldUtil.SitInCarToTriggerMove>
			{
				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			private const uint kMovingTimeout = 90u;
			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("iq_movetoanotherworld_bg");
			public List<Sim> Followers;
			public List<ulong> TravelingSimGuids;
			public string DestinationWorldName;
			public bool mMovingWorldSaved;
			public bool mPackFurniture;
			private Vehicle mTaxi;
			private Route mRoute;
			/// <summary>
			/// Holds kInvalidHandle whenever no timeout alarm is pending, so RemoveTriggerAlarm can
			/// run more than once.
			/// </summary>
			private AlarmHandle mTriggerWorldTransition = AlarmHandle.kInvalidHandle;
			/// <summary>
			/// Set at the start of Run. If Run never starts, Cleanup clears
			/// GameStates.WorldMoveRequested, because TriggerMoveToNewWorld never got to settle it.
			/// </summary>
			private bool mHasRun;
			public static readonly InteractionDefinition Singleton = new MovingWorldUtil.SitInCarToTriggerMove.Definition();
			public Vehicle SelectedVehicle
			{
				get
				{
					return this.mTaxi;
				}
			}
			public void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
			{
				// Other routes finishing are ignored, and only the route planned in Run removes
				// the taxi.
				if (r == this.mRoute)
				{
					this.DestroyTaxi();
				}
			}
			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(MovingWorldUtil.SitInCarToTriggerMove.kIconNameHash, 796721156u, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Medium);
			}
			protected override bool Run()
			{
				try
				{
					this.mHasRun = true;
					// Actor and followers leave any boat first so they can route on land.
					Boat.MakeSimExitAndParkBoatIfPossible(base.Actor);
					if (this.Followers != null)
					{
						for (int i = 0; i < this.Followers.Count; i++)
						{
							Sim sim = this.Followers[i];
							Boat.MakeSimExitAndParkBoatIfPossible(sim);
						}
					}
					// On the world lot no taxi or route is made, and the finally block triggers
					// the move at once.
					if (!base.Target.IsWorldLot)
					{
						// After 90 in-game minutes of routing, AddExitReasonToAllSims cancels the
						// actor and followers so the route ends.
						this.mTriggerWorldTransition = AlarmManager.Global.AddAlarm(90f, TimeUnit.Minutes, new AlarmTimerCallback(this.AddExitReasonToAllSims), "Travel to outside world", AlarmType.AlwaysPersisted, base.Actor);
						this.mTaxi = Vehicle.CreateTaxi();
						this.mRoute = base.Actor.CreateRoute();
						base.Target.PlanToLot(this.mRoute);
						base.Actor.DoRouteWithFollowers(this.mRoute, this.Followers, GoHereWithSituation.OnFailBehavior.RemoveFromWorld, Vector3.Invalid);
					}
				}
				finally
				{
					// Runs even if routing throws or is cancelled, so every Run ends in either the
					// world move or its cancel path.
					this.TriggerMoveToNewWorld();
				}
				return true;
			}
			private void DestroyTaxi()
			{
				if (this.mTaxi != null)
				{
					this.mTaxi.Destroy();
					this.mTaxi = null;
				}
			}
			public override void Cleanup()
			{
				if (!this.mHasRun)
				{
					GameStates.WorldMoveRequested = false;
				}
				this.RemoveTriggerAlarm();
				this.DestroyTaxi();
				base.Cleanup();
			}
			private void RemoveTriggerAlarm()
			{
				if (this.mTriggerWorldTransition != AlarmHandle.kInvalidHandle)
				{
					AlarmManager.Global.RemoveAlarm(this.mTriggerWorldTransition);
					this.mTriggerWorldTransition = AlarmHandle.kInvalidHandle;
				}
			}
			public void TriggerMoveToNewWorld()
			{
				this.RemoveTriggerAlarm();
				// A copy is made so that adding the actor leaves Followers unchanged.
				List<Sim> sims = new List<Sim>(this.Followers);
				sims.Add(base.Actor);
				// If FinalBoardingCall returns true, visitor situations are ended, the camera
				// pulls back and GameStates loads the destination with the recorded ids and the
				// save and pack flags.
				if (TravelUtil.FinalBoardingCall(base.Actor.Household, sims, this.DestinationWorldName, true))
				{
					ForeignVisitorsSituation.ForceKillForeignVisitorsSituation();
					HolographicProjectionSituation.ForceKillHolographicVisitorsSituation();
					Camera.SetView(CameraView.AboveFar, false, true);
					GameStates.MoveToNewWorld(this.DestinationWorldName, this.TravelingSimGuids, this.mMovingWorldSaved, this.mPackFurniture);
					return;
				}
				// On a failed boarding call the move request is cleared, the player is told, and
				// each sim that is not dying gets CanceledByScript.
				GameStates.WorldMoveRequested = false;
				base.Actor.ShowTNSIfSelectable(Localization.LocalizeString(base.Actor.IsFemale, "Gameplay/Visa/TravelUtil:ForceMoveCancel", new object[0]), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid);
				foreach (Sim sim in sims)
				{
					if (!sim.IsDying())
					{
						sim.AddExitReason(ExitReason.CanceledByScript);
					}
				}
			}
			/// <summary>
			/// The timeout alarm's callback uses Canceled, while a failed boarding call uses
			/// CanceledByScript.
			/// </summary>
			internal void AddExitReasonToAllSims()
			{
				if (this.Followers != null)
				{
					foreach (Sim sim in this.Followers)
					{
						sim.AddExitReason(ExitReason.Canceled);
					}
				}
				base.Actor.AddExitReason(ExitReason.Canceled);
			}
		}
	}
}
