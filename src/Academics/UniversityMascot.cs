/*
 * Supplies a university mascot service NPC to lots and defines the performances that mascot can
 * run. A request made with a situation type is stored per lot, keyed by lot id, and only then
 * passed to the base service. When a situation is created, that stored type picks between the
 * intro situation and the general mascot situation. Created mascots get fixed and random traits
 * and Socialite skill, and are added to a list of active mascot ids; the list is pruned when a
 * sim-destroyed event fires. The constructor sets the static singleton, which `Create` and
 * `Destroy` manage. Three solo interactions share one helper that places an invisible performer
 * jig and routes the sim onto it.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Academics
{
	public class UniversityMascot : Service
	{
		#region Service Request Information
		/// <summary>
		/// Per-lot request record saved with the game. Its `mSituationTypeRequested` is what
		/// `InternalCreateSituation` reads when a mascot is sent to the lot.
		/// </summary>
		[Persistable]
		public class UniversityMascotServiceInformation
		{
			/// <summary>
			/// Only `kMascotIntro` gets its own situation class; every other value falls to
			/// `UniversityMascotSituation` in `InternalCreateSituation`.
			/// </summary>
			public enum SituationType
			{
				kMascotIntro,
				kMascotOrientation,
				kStudentUnionWork,
				kMascotSummoned
			}
			public SituationType mSituationTypeRequested = SituationType.kMascotSummoned;
		}
		#endregion
		/// <summary>
		/// Every instance reads the same static `kServiceTuning`.
		/// </summary>
		protected override Service.ServiceTuning Tuning
		{
			get
			{
				return GetServiceTuning;
			}
		}
		public override ServiceType ServiceType
		{
			get
			{
				return ServiceType.UniversityMascot;
			}
		}
		#region Service Methods
		/// <summary>
		/// The mascot is never greeted on arrival by the lot's sims.
		/// </summary>
		public override bool NPCIsAutomaticallyGreeted(Sim sim)
		{
			return false;
		}
		/// <summary>
		/// Players cannot call the mascot by phone, so requests must come through
		/// `MakeServiceRequest`.
		/// </summary>
		public override bool CanRequestServiceFromPhone(Lot lot)
		{
			return false;
		}
		/// <summary>
		/// Returns true only when the lot has a pending request and no sim is assigned to it yet. A
		/// requested lot that already has a mascot assigned returns false.
		/// </summary>
		protected override bool NeedsAssignment(Lot lot)
		{
			bool isServiceRequested = IsServiceRequested(lot);
			bool isAnySimAssignedToLot = IsAnySimAssignedToLot(lot);
			if (isServiceRequested && !isAnySimAssignedToLot)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Shorthand for a request that is not immediate.
		/// </summary>
		public void MakeServiceRequest(Lot lot, bool active, ObjectGuid objectRequestingService, UniversityMascotServiceInformation.SituationType requestedSituationType)
		{
			MakeServiceRequest(lot, active, objectRequestingService, false, requestedSituationType);
		}
		/// <summary>
		/// The first request for a lot wins. While an entry exists, a later request returns at
		/// once, keeping the old situation type and not reaching the base service.
		/// `CleanUpServiceInfo` must remove the entry before a different type can be requested.
		/// This overload calls the base method directly, so it does not pass through the gate in
		/// the override below.
		/// </summary>
		public void MakeServiceRequest(Lot lot, bool active, ObjectGuid objectRequestingService, bool bImmediate, UniversityMascotServiceInformation.SituationType requestedSituationType)
		{
			UniversityMascotServiceInformation info;
			bool found = mUniversityMascotServiceRequests.TryGetValue(lot.LotId, out info);
			if (found)
			{
				return;
			}
			info = new UniversityMascotServiceInformation();
			info.mSituationTypeRequested = requestedSituationType;
			mUniversityMascotServiceRequests.Add(lot.LotId, info);
			base.MakeServiceRequest(lot, active, objectRequestingService, bImmediate);
		}
		/// <summary>
		/// Gate for untyped requests: a lot with no stored entry is ignored. A generic request
		/// therefore only goes through after the typed overload has recorded the lot.
		/// </summary>
		public override void MakeServiceRequest(Lot lot, bool active, ObjectGuid objectRequestingService, bool bImmediate)
		{
			UniversityMascotServiceInformation info;
			bool found = mUniversityMascotServiceRequests.TryGetValue(lot.LotId, out info);
			if (!found)
			{
				return;
			}
			base.MakeServiceRequest(lot, active, objectRequestingService, bImmediate);
		}
		#endregion
		/// <summary>
		/// When the lot has no entry, `TryGetValue` leaves `information` null and no situation is
		/// returned. For example, a lot requested with `kMascotOrientation` gets a
		/// `UniversityMascotSituation`.
		/// </summary>
		protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
		{
			UniversityMascotServiceInformation information;
			mUniversityMascotServiceRequests.TryGetValue(assignedLot.LotId, out information);
			ServiceSituation situation = null;
			if (information != null)
			{
				switch(information.mSituationTypeRequested)
				{
					case UniversityMascotServiceInformation.SituationType.kMascotIntro:
						situation = new MascotIntroSituation(this, assignedLot, createdSim, cost, requestingSim);
						break;
					default:
						situation = new UniversityMascotSituation(this, assignedLot, createdSim, cost, requestingSim);
						break;
				}
			}
			return situation;
		}
		#region SimDescription
		/// <summary>
		/// Flags set on the mascot's sim description when the service generates it.
		/// </summary>
		protected override void SetServiceNPCProperties(SimDescription simDescription)
		{
			simDescription.MotivesDontDecay = true;
			simDescription.CanBeKilledOnJob = true;
			simDescription.Marryable = true;
			simDescription.CanStartFires = true;
			simDescription.Contactable = true;
		}
		/// <summary>
		/// Each required trait is added without a `CanAddTrait` check, before any optional trait is
		/// considered.
		/// </summary>
		[Tunable, TunableComment("Range:  TraitNames[]  Description:  Traits that the Mascot must have. Five at most")]
		static TraitNames[] kRequiredTraits = new TraitNames[]
			{
				TraitNames.Flirty,
				TraitNames.PartyAnimal
			};
		[Tunable, TunableComment("Range:  TraitNames[]  Description:  Traits that the Mascot might have")]
		static TraitNames[] kOptionalTraits = new TraitNames[]
			{
				TraitNames.GreatKisser,
				TraitNames.Kleptomaniac,
				TraitNames.Athletic,
				TraitNames.Charismatic,
				TraitNames.Childish,
				TraitNames.Clumsy,
				TraitNames.Diva,
				TraitNames.Friendly,
				TraitNames.Mooch,
				TraitNames.Schmoozer
			};
		/// <summary>
		/// Counts optional traits actually granted, not candidates tried.
		/// </summary>
		[Tunable, TunableComment("Range:  0 - 5  Description:  The number of optional traits to grant to the Mascot.")]
		static int kNumberOfOptionalTraits = 2;
		[Tunable, TunableComment("Min Socialites Skill required for NPC.")]
		static int kMinSocialitesSkill = 5;
		[Tunable, TunableComment("Max Socialites Skill required for NPC.")]
		static int kMaxSSocialitesSkill = 10;
		protected override void SetTraits(SimDescription simDescription)
		{
			TraitManager traitManager = simDescription.TraitManager;
			foreach (TraitNames trait in kRequiredTraits)
			{
				traitManager.AddElement(trait);
			}
			// The hidden trait is added with the extra flag set, separately from the tunable
			// lists.
			traitManager.AddElement(TraitNames.JuniorMascotHiddenTrait, true);
			// Copied so the shuffle does not reorder the shared tunable array.
			List<TraitNames> optionalTraits = new List<TraitNames>(kOptionalTraits);
			RandomUtil.RandomizeListOfObjects<TraitNames>(optionalTraits);
			// `i` advances only when a trait is added. When a candidate conflicts with traits
			// already held, it is removed, and the next candidate moves into index `i`. Example:
			// with a shuffled list of Clumsy, Athletic, Diva, if Clumsy cannot be added it is
			// dropped and Athletic is tested at index 0.
			for (int i = 0; i < kNumberOfOptionalTraits; )
			{
				if (traitManager.CanAddTrait((ulong) optionalTraits[i]))
				{
					traitManager.AddElement(optionalTraits[i]);
					i++;
				}
				else
				{
					optionalTraits.RemoveAt(i);
				}
			}

			// Increase the Socialite Skill
			Skill skill = simDescription.SkillManager.AddElement(SkillNames.InfluenceSocialite);
			// Only a mascot below `kMinSocialitesSkill` is raised. The value passed to
			// `ForceSkillLevelUp` is random, between the min and max tunables (5 and 10 by
			// default). A null skill from `AddElement` skips the step.
			if (skill != null && skill.SkillLevel < kMinSocialitesSkill)
			{
				int addLevels = RandomUtil.GetInt(kMinSocialitesSkill, kMaxSSocialitesSkill);
				skill.ForceSkillLevelUp(addLevels);
			}
		}
		#endregion
		/// <summary>
		/// The sim is recorded as an active mascot before the base update. The topic string matches
		/// `GetServiceTopic`.
		/// </summary>
		public override void UpdateCreatedSim(Sim sim)
		{
			AddActiveMascot(sim);
			ActiveTopic.AddToSim(sim, "University Mascot");
			base.UpdateCreatedSim(sim);
		}
		public override string GetServiceTopic(Sim serviceSim)
		{
			return "University Mascot";
		}
		protected override bool CanSimBeAssignedToLot(SimDescription simDescription, Lot lot)
		{
			return base.CanSimBeAssignedToLot(simDescription, lot);
		}
		public override bool ShowServiceNameInToolTip
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Looks up the `ServiceName` entry under this class's localization prefix.
		/// </summary>
		public override string GetLocalizedServiceName()
		{
			return LocalizeString("ServiceName", new object[0]);
		}
		/// <summary>
		/// Removing the entry lets a new typed request for the lot go through. Afterwards the
		/// untyped override and `InternalCreateSituation` treat the lot as unrequested. Removing a
		/// lot id that is not present does nothing.
		/// </summary>
		public void CleanUpServiceInfo(ulong lotId)
		{
			mUniversityMascotServiceRequests.Remove(lotId);
		}
		#region Outfit Methods
		public static readonly string MascotOutfitKey = "MascotOutfit";
		/// <summary>
		/// Builds an outfit from the generated name in the EP9 resource group and layers it over
		/// the sim's first Everyday outfit. Any earlier special outfit stored under
		/// `MascotOutfitKey` is replaced, and the new key is returned. If generating or applying
		/// the uniform fails, it returns `kInvalidResourceKey` and leaves the sim's outfits
		/// unchanged.
		/// </summary>
		public static ResourceKey AddMascotUniform(SimDescription desc, MascotOutfitType type)
		{
			SimOutfit outfit = null;
			if (OutfitUtils.TryGenerateSimOutfit(ResourceKey.CreateOutfitKey(GenerateMascotOutfitName(desc.IsFemale, type), Sims3.SimIFace.ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), out outfit))
			{
				SimOutfit newOutfit;
				SimOutfit baseOutfit = desc.GetOutfit(OutfitCategories.Everyday, 0);
				if (OutfitUtils.TryApplyUniformToOutfit(baseOutfit, outfit, desc, MascotOutfitKey, out newOutfit))
				{
					desc.RemoveSpecialOutfit(MascotOutfitKey);
					desc.AddSpecialOutfit(newOutfit, MascotOutfitKey);
					return newOutfit.Key;
				}
			}
			return ResourceKey.kInvalidResourceKey;
		}
		/// <summary>
		/// Examples: female with `kMascotCostume` gives "afMascotGnome"; male with any other type
		/// gives "amMascot".
		/// </summary>
		public static string GenerateMascotOutfitName(bool isFemale, MascotOutfitType type)
		{
			string name = "a" + (isFemale ? "f" : "m") + "Mascot" + (type == MascotOutfitType.kMascotCostume ? "Gnome" : "");
			return name;
		}
		#endregion
		#region Active Mascot List Manipulation
		/// <summary>
		/// `mActiveMascotIDs` is a `List`, so adding the same sim twice stores its id twice. A
		/// single `RemoveActiveMascot` then takes out only one copy.
		/// </summary>
		public static void AddActiveMascot(Sim sim)
		{
			if(sInstance != null && sim != null)
			{
				sInstance.mActiveMascotIDs.Add(sim.SimDescription.SimDescriptionId);
			}
		}
		public static void RemoveActiveMascot(Sim sim)
		{
			if (sInstance != null && sim != null)
			{
				sInstance.mActiveMascotIDs.Remove(sim.SimDescription.SimDescriptionId);
			}
		}
		/// <summary>
		/// Returns false when the sim is null or no service instance exists.
		/// </summary>
		public static bool IsActiveMascot(Sim sim)
		{
			if (sim != null && sInstance != null && sInstance.mActiveMascotIDs.Contains(sim.SimDescription.SimDescriptionId))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Scans every active id and resolves each with `SimDescription.Find`. Ids whose
		/// description or created sim no longer exists are skipped, not removed.
		/// </summary>
		public static bool IsAMascotOnLot(Lot lot)
		{
			if (lot != null && sInstance != null)
			{
				foreach(ulong sdid in sInstance.mActiveMascotIDs)
				{
					SimDescription desc = SimDescription.Find(sdid);
					if (desc != null && desc.CreatedSim != null && desc.CreatedSim.LotCurrent == lot)
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion
		#region Interactions
		/// <summary>
		/// Creates the jig out of world and tries a spot near the actor first. If none is found, it
		/// widens the search, allowing tiles in front of doors and at stair ends. The jig is
		/// returned through `jig` as soon as it exists, even if placement or routing later fails,
		/// so each caller stores it and destroys it in `Cleanup`. Returns false when the jig cannot
		/// be created, no location is found, or the route cannot be planned.
		/// </summary>
		public static bool CreateAndRouteToPerformanceJig(out SocialJigOnePerson jig, Sim actor, string jigName, ProductVersion jigVersion, Slot slotName)
		{
			bool bSucceeded = false;
			jig = GlobalFunctions.CreateObjectOutOfWorld(jigName, jigVersion) as SocialJigOnePerson;
			if (jig == null)
			{
				return false;
			}
			jig.RegisterParticipants(actor, null);

			// look for suitable spot nearby
			Vector3 posToUse = actor.Position;
			Vector3 forwardToUse = actor.ForwardVector;

			bSucceeded = GlobalFunctions.FindGoodLocationNearby(jig, ref posToUse, ref forwardToUse);

			// if none found, search anywhere
			if (!bSucceeded)
			{
				World.FindGoodLocationParams searchParams = new World.FindGoodLocationParams(actor.Position);
				searchParams.BooleanConstraints = FindGoodLocationBooleans.AllowInFrontOfDoors | FindGoodLocationBooleans.AllowOnStairTopAndBottomTiles;
				bSucceeded = GlobalFunctions.FindGoodLocation(jig, searchParams, out posToUse, out forwardToUse);
			}

			if (bSucceeded)
			{
				jig.SetPosition(posToUse);
				jig.SetForward(forwardToUse);
				// Zero opacity keeps the jig invisible while it marks the performance spot.
				jig.SetOpacity(0f, 0f);
				jig.AddToWorld();

				Route r = actor.CreateRoute();
				// Without this, the jig's own footprint could block the route to its slot.
				r.AddObjectToIgnoreForRoute(jig.ObjectId);
				if (r.PlanToSlot(jig, slotName).Succeeded())
				{
					bSucceeded = actor.DoRoute(r);
				}
				else
				{
					// On a failed plan, the actor faces the spot and plays the route-failure
					// reaction before reporting failure.
					actor.RouteTurnToFace(jig.Position);
					actor.PlayRouteFailure();
					return false;
				}
			}
			return bSucceeded;
		}
		#region RunningMan
		/// <summary>
		/// Routes to the jig, then plays Enter, RunningMan and Exit in the UniversityMascot state
		/// machine. When routing fails, the animations are skipped, but commodity updates still
		/// end, with `false`.
		/// </summary>
		public sealed class RunningMan : Interaction<Sim, Sim>
		{
			private SocialJigOnePerson mPerformerJig = null;
			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				bool success = true;
				StandardEntry();

				BeginCommodityUpdates();
				SocialJigOnePerson jig = null;
				success = CreateAndRouteToPerformanceJig(out jig, Actor, kMascotJigName, kMascotJigProdVersion, SocialJigOnePerson.RoutingSlots.SimA);
				mPerformerJig = jig;
				if (success)
				{
					EnterStateMachine("UniversityMascot", "Enter", "x");
					AnimateSim("RunningMan");
					AnimateSim("Exit");
				}
                EndCommodityUpdates(success);
				StandardExit();
				return success;
			}

			/// <summary>
			/// The jig is destroyed whether or not `Run` succeeded, because it is stored even after
			/// a failed route.
			/// </summary>
			public override void Cleanup()
			{
				if (mPerformerJig != null)
				{
					mPerformerJig.Destroy();
					mPerformerJig = null;
				}
				base.Cleanup();
			}

			private sealed class Definition : SoloSimInteractionDefinition<RunningMan>
			{
				/// <summary>
				/// Offered to a sim performing the mascot service, holding a
				/// `UniversityMascotRole`, or carrying the `JuniorMascot` buff. All three
				/// performance definitions use this same test.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.IsPerformingAnyServiceOfType(ServiceType.UniversityMascot) || a.SimDescription.AssignedRole is UniversityMascotRole || a.BuffManager.HasElement(BuffNames.JuniorMascot);
				}
				/// <summary>
				/// Places the interaction under the localized mascot submenu.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Localization.LocalizeString(isFemale, "Gameplay/Actors/Sim:MascotParentMenu", new object[0]) + Localization.Ellipsis };
				}
			}
		}
		#endregion
		#region Backflip
		/// <summary>
		/// Same flow as `RunningMan`, playing the Backflip state instead.
		/// </summary>
		public sealed class Backflip : Interaction<Sim, Sim>
		{
			private SocialJigOnePerson mPerformerJig = null;
			public static readonly ISoloInteractionDefinition Singleton = new Definition();
			protected override bool Run()
			{
				bool success = true;
				StandardEntry();

				BeginCommodityUpdates();
				SocialJigOnePerson jig = null;
				success = CreateAndRouteToPerformanceJig(out jig, Actor, kMascotJigName, kMascotJigProdVersion, SocialJigOnePerson.RoutingSlots.SimA);
				mPerformerJig = jig;
				if (success)
				{
					EnterStateMachine("UniversityMascot", "Enter", "x");
					AnimateSim("Backflip");
					AnimateSim("Exit");
				}
                EndCommodityUpdates(success);
				StandardExit();
				return success;
			}

			/// <summary>
			/// Destroys the jig kept from `Run`, even after a failed route.
			/// </summary>
			public override void Cleanup()
			{
				if (mPerformerJig != null)
				{
					mPerformerJig.Destroy();
					mPerformerJig = null;
				}
				base.Cleanup();
			}

			private sealed class Definition : SoloSimInteractionDefinition<Backflip>
			{
				/// <summary>
				/// Same eligibility rule as the other mascot performances.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.IsPerformingAnyServiceOfType(ServiceType.UniversityMascot) || a.SimDescription.AssignedRole is UniversityMascotRole || a.BuffManager.HasElement(BuffNames.JuniorMascot);
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Localization.LocalizeString(isFemale, "Gameplay/Actors/Sim:MascotParentMenu", new object[0]) + Localization.Ellipsis };
				}
			}
		}
		#endregion
		#region MascotDance
		/// <summary>
		/// Dances for a timed stage, switching to a new dance state at each loop tick.
		/// </summary>
		public sealed class MascotDance : Interaction<Sim, Sim>
		{
			enum MascotDanceStates
			{
				MascotDance1,
				MascotDance2,
				MascotDance3,
				Invalid
			}

			private SocialJigOnePerson mPerformerJig = null;

			[Tunable, TunableComment("Range:  0 - 100  Description:  The amount of time (Sim Min.) that the mascot will perform a specific dance move.")]
			static float kTimeBetweenDanceMoves = 2.5f;
			[Tunable, TunableComment("Range:  0 - 100  Description:  The total amount of time (Sim Min.) the mascot will spend dancing.")]
			static float kMaxTimeToSpendDancing = 15.0f;
			/// <summary>
			/// `Invalid` marks that no move has played yet, so the first switch always picks
			/// `MascotDance1`.
			/// </summary>
			MascotDanceStates mCurrentDanceState = MascotDanceStates.Invalid;

			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			/// <summary>
			/// A single timed stage lasting `kMaxTimeToSpendDancing` sim minutes supplies the
			/// interaction's progress.
			/// </summary>
			public override void ConfigureInteraction()
			{
				List<Stage> stages = new List<Stage>();
				TimedStage dancingStage = new TimedStage(GetInteractionName(), kMaxTimeToSpendDancing, false, false, false);
				stages.Add(dancingStage);
				Stages = stages;
			}

			protected override bool Run()
			{
				bool success = true;
				StandardEntry();

				BeginCommodityUpdates();
				SocialJigOnePerson jig = null;
				success = CreateAndRouteToPerformanceJig(out jig, Actor, kMascotJigName, kMascotJigProdVersion, SocialJigOnePerson.RoutingSlots.SimA);
				mPerformerJig = jig;
				if (success)
				{
					EnterStateMachine("UniversityMascot", "Enter", "x");
					StartStages();
					SwitchDancingState();
					// The stages start and the first move plays before the loop. After that,
					// `MascotDanceLoop` switches moves every `kTimeBetweenDanceMoves` sim minutes
					// until the loop exits.
					success = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(MascotDanceLoop), mCurrentStateMachine, kTimeBetweenDanceMoves);
					AnimateSim("Exit");
				}
                EndCommodityUpdates(success);
				StandardExit();
				return success;
			}

			public override void Cleanup()
			{
				if (mPerformerJig != null)
				{
					mPerformerJig.Destroy();
					mPerformerJig = null;
				}
				base.Cleanup();
			}

			private void MascotDanceLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
			{
				SwitchDancingState();
			}

			/// <summary>
			/// From any dance state, a coin flip picks one of the other two, so no move plays twice
			/// in a row. The enum name is passed to `AnimateSim`, so each name must match a state
			/// in the UniversityMascot state machine.
			/// </summary>
			private void SwitchDancingState()
			{
				MascotDanceStates newState = MascotDanceStates.Invalid;
				switch(mCurrentDanceState)
				{
					case MascotDanceStates.MascotDance1:
						newState = (RandomUtil.CoinFlip() ? MascotDanceStates.MascotDance2 : MascotDanceStates.MascotDance3); break;
					case MascotDanceStates.MascotDance2:
						newState = (RandomUtil.CoinFlip() ? MascotDanceStates.MascotDance1 : MascotDanceStates.MascotDance3); break;
					case MascotDanceStates.MascotDance3:
						newState = (RandomUtil.CoinFlip() ? MascotDanceStates.MascotDance1 : MascotDanceStates.MascotDance2); break;
					default:
						newState = MascotDanceStates.MascotDance1; break;
				}
				mCurrentDanceState = newState;
				AnimateSim(mCurrentDanceState.ToString());
			}

			private sealed class Definition : SoloSimInteractionDefinition<MascotDance>
			{
				/// <summary>
				/// Same eligibility rule as `RunningMan` and `Backflip`.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.IsPerformingAnyServiceOfType(ServiceType.UniversityMascot) || a.SimDescription.AssignedRole is UniversityMascotRole || a.BuffManager.HasElement(BuffNames.JuniorMascot);
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[] { Localization.LocalizeString(isFemale, "Gameplay/Actors/Sim:MascotParentMenu", new object[0]) + Localization.Ellipsis };
				}
			}
		}
		#endregion
		#endregion
		/// <summary>
		/// Without EP9, the singleton is cleared and the request dictionary and listener are left
		/// unset. Otherwise the constructor registers itself as `sInstance`, which is why `Create`
		/// discards the result of `new`.
		/// </summary>
		public UniversityMascot()
		{
			if (!Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP9))
			{
				sInstance = null;
				return;
			}

			mMascotDestroyedListener = EventTracker.AddListener(EventTypeId.kSimDestroyed, new ProcessEventDelegate(ProcessSimDestroyedEvent));

			sInstance = this;

			mUniversityMascotServiceRequests = new Dictionary<ulong, UniversityMascotServiceInformation>();
		}

		/// <summary>
		/// Returning `Keep` leaves the listener registered for later events. A target that is not a
		/// `Sim` becomes null, and `RemoveActiveMascot` ignores it.
		/// </summary>
		ListenerAction ProcessSimDestroyedEvent(Event e)
		{
			Sim sim = e.TargetObject as Sim;
			RemoveActiveMascot(sim);
			return ListenerAction.Keep;
		}
		#region Singleton Methods
		/// <summary>
		/// In a world valid for this service, it builds the singleton or runs `PostLoadFixup` on
		/// the existing one. In any other world, it tears the singleton down.
		/// </summary>
		public static void Create()
		{
			
			bool valid = ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.UniversityMascot);
			
			if (valid)
			{
				if (sInstance == null)
				{
					new UniversityMascot();
				}
				else
				{
					sInstance.PostLoadFixup();
				}
			}
			else
			{
				DestroyUniversityMascot();
			}
		}
		public static void Destroy()
		{
			DestroyUniversityMascot();
		}
		/// <summary>
		/// Hands the current instance to the base service teardown, then clears the static
		/// reference.
		/// </summary>
		private static void DestroyUniversityMascot()
		{
			Service.Destroy(sInstance);
			sInstance = null;
		}
		public static UniversityMascot Instance
		{
			get
			{
				return sInstance;
			}
		}
		#endregion
		#region Localization Methods
		/// <summary>
		/// Same prefix that both `LocalizeString` overloads join with ":" and the key. For example,
		/// "ServiceName" becomes "Gameplay/Academics/UniversityMascot:ServiceName".
		/// </summary>
		private const string sLocalizationKey = "Gameplay/Academics/UniversityMascot";
		public static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Academics/UniversityMascot:" + name, parameters);
		}
		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Academics/UniversityMascot:" + name, parameters);
		}
		#endregion
		#region Service Tuning
		[Tunable]
		static ServiceTuning kServiceTuning = new ServiceTuning();
		public static ServiceTuning GetServiceTuning
		{
			get
			{
				return kServiceTuning;
			}
		}
		#endregion
		#region Mascot Interaction Tuning
		/// <summary>
		/// Object and product version that `CreateAndRouteToPerformanceJig` builds the jig from in
		/// all three performances.
		/// </summary>
		public static readonly string kMascotJigName = "performer_jig";
		public static readonly ProductVersion kMascotJigProdVersion = ProductVersion.BaseGame;
		#endregion
		#region Members
		EventListener mMascotDestroyedListener;
		/// <summary>
		/// Set only by the constructor and cleared by `DestroyUniversityMascot`. The static mascot
		/// helpers do nothing, or return false, while it is null.
		/// </summary>
		static UniversityMascot sInstance = null;
		/// <summary>
		/// Keyed by lot id. An entry stays until `CleanUpServiceInfo` removes it, and it blocks
		/// further typed requests for that lot.
		/// </summary>
		public Dictionary<ulong, UniversityMascotServiceInformation> mUniversityMascotServiceRequests;
		/// <summary>
		/// Ids of sims passed to `UpdateCreatedSim`. Ids are removed when the sim-destroyed event
		/// fires.
		/// </summary>
		List<ulong> mActiveMascotIDs = new List<ulong>();
		#endregion
	}
}
