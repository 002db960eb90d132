/*
 * Runs a sim's move to the next life stage as a queued self-interaction, with a shortcut for sims
 * that are not instantiated. Execute is the entry point: it screens out blocked sims, ages
 * uninstantiated ones directly, sends NPCs without NPC aging allowed into an AgeUpNpcSituation,
 * and otherwise queues an AgeUp with NewAge set to the next older age. Run checks travel and
 * privacy and waits for any other aging run to finish, using the static ActiveAgingInteraction
 * flag as a one-at-a-time lock. RunNonPersistable then plays the AgeTransition state machine,
 * waits for the sim builder, and changes the age while the animation plays. Animation events call
 * SwapModel, ShowModel and PlayBirthdaySting, and Cleanup releases the jig, broadcaster, state
 * machine, builder flag, save lock and aging lock.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.PetSystems;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using static Sims3.Gameplay.PetSystems.PetReactions;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActorSystems
{
	public sealed class AgeUp : Interaction<Sim, Sim>
	{
		public const string kKittentToCatSound = "sting_agetrans_kitten_to_adult_cat";
		public const string kPuppyToAdultSound = "sting_agetrans_puppy_to_adult_dog";
		public const string kFoalToAdultSound = "sting_agetrans_foal_to_adult_horse";
		public const string kSmallDogToElder = "sting_agetrans_adult_sdog_to_elder_sdog";
		public const string kDogToElderSound = "sting_agetrans_adult_ldog_to_elder_ldog";
		public const string kHorseToElderSound = "sting_agetrans_adult_horse_to_elder_horse";
		public const string kCatToElderSound = "sting_agetrans_adult_cat_to_elder_cat";
		public const string kAdultToElderAgeUpSound = "sting_agetrans_a_e";
		public const string kBabyToToddlerAgeUpSound = "sting_agetrans_b_p";
		public const string kChildToTeenAgeUpSound = "sting_agetrans_c_t";
		public const string kYoungAdultToAdultAgeUpSound = "sting_agetrans_h_a";
		public const string kToddlerToChildAgeUpSound = "sting_agetrans_p_c";
		public const string kTeenToYoungAdultAgeUpSound = "sting_agetrans_t_h";
		public const string kTeenToYoungAdultVampireAgeUpSound = "sting_agetrans_vt_vh";
		public static readonly InteractionDefinition Singleton = new Definition();

		/// <summary>
		/// Lower bound of the RouteAway distance for sims standing just in front of the aging sim.
		/// </summary>
		[Tunable, TunableComment("The minimum distance a sim will move away from the sim who's having a birthday")]
		public static float kMinDistanceToMoveAwayFromBirthdaySim = 1.5f;

		/// <summary>
		/// Upper bound of that same RouteAway distance range.
		/// </summary>
		[Tunable, TunableComment("The maximum distance a sim will move away from the sim who's having a birthday")]
		public static float kMaxDistanceToMoveAwayFromBirthdaySim = 4f;
		/// <summary>
		/// Lock shared by every AgeUp instance: while it is set, other runs spin in Run's wait loop
		/// instead of starting their own transition.
		/// </summary>
		internal static bool ActiveAgingInteraction = false;
		public CASAgeGenderFlags NewAge;
		public bool TriggeredByCake;
		public VoidEventHandler CallbackOnCompletion;
		public SimOutfit OriginalSimOutfit;
		private SocialJigOnePerson mAgeUpJig;
		private ReactionBroadcaster mCheerBroadcaster;
		/// <summary>
		/// Only a HigherPriorityNext exit reason ends the waits in this class; any other reason
		/// lets them run on.
		/// </summary>
		private readonly ExitReason AgingExitReasons = ExitReason.HigherPriorityNext;
		private SimBuilderTask mBuilder;
		/// <summary>
		/// Records that this instance set ActiveAgingInteraction, so Cleanup releases the lock only
		/// for the run that holds it.
		/// </summary>
		private bool mClaimedAgingFlag;
		/// <summary>
		/// Compares the raw enum values as unsigned numbers, so the interaction is only valid when
		/// NewAge's numeric value is greater than the sim's current Age value.
		/// </summary>
		public override bool Test()
		{
			return ((uint)(Actor.SimDescription.Age)) < ((uint)(NewAge));
		}
		/// <summary>
		/// Releases every resource Run may have acquired, each behind a null check, so it works no
		/// matter how far the run got before stopping.
		/// </summary>
		public override void Cleanup()
		{
			if (mAgeUpJig != null)
			{
				mAgeUpJig.Destroy();
				mAgeUpJig = null;
			}
			if (mCheerBroadcaster != null)
			{
				mCheerBroadcaster.Dispose();
				mCheerBroadcaster = null;
			}
			if (mCurrentStateMachine != null)
			{
				mCurrentStateMachine.Dispose();
				mCurrentStateMachine = null;
			}
			if (mBuilder != null)
			{
				// Clears SwapPending so the builder task is no longer held for this interaction's
				// model swap.
				mBuilder.SwapPending = false;
				mBuilder = null;
			}
			Gameflow.Singleton.EnableSave(this);
			if (mClaimedAgingFlag)
			{
				ActiveAgingInteraction = false;
				mClaimedAgingFlag = false;
			}
			base.Cleanup();
		}
		/// <summary>
		/// Each early return before the lock is claimed leaves ActiveAgingInteraction untouched;
		/// once claimed, success triggers the age-specific follow-ups and the completion callback.
		/// </summary>
		protected override bool Run()
		{
			if (Visa.TravelUtil.PlayerMadeTravelRequest)
			{
				return false;
			}
			// For horses this places a jig and routes or teleports the horse before the privacy
			// check runs.
			FindGoodLocationToAgeUp();
			bool privacyValues = CheckForPrivacy();
			if (!privacyValues)
			{
				return false;
			}
			SimDescription simDescription = Actor.SimDescription;
			OriginalSimOutfit = Actor.CurrentOutfit;
			// Stores the current outfit key on the aging state before any waiting, so it records
			// the outfit worn when the transition began.
			simDescription.AgingState.mOriginalOutfitKey = OriginalSimOutfit.Key;
			// Each pass waits one default wait period; if a higher-priority interaction arrives
			// meanwhile, the run exits and the other sim's aging keeps the lock.
			while (ActiveAgingInteraction)
			{
				if (Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, AgingExitReasons))
				{
					StandardExit(false, false);
					return false;
				}
			}
			// Saving is blocked for cake birthdays, selectable sims and imaginary friends; Cleanup
			// turns it back on.
			if (TriggeredByCake || Actor.IsSelectable || simDescription.IsImaginaryFriend)
			{
				Gameflow.Singleton.DisableSave(this, AgingManager.sLocalizationKey + ":SaveDisableReason");
			}
			// Set only after the wait loop, so a run that bailed out while waiting never claims
			// the flag; Cleanup clears it on every exit path of the run that claimed it.
			ActiveAgingInteraction = true;
			mClaimedAgingFlag = true;
			bool succeeded = RunNonPersistable();
			if (succeeded)
			{
				if (Actor.IsSelectable && NewAge == CASAgeGenderFlags.Teen)
				{
					MascotIntroSituation.TryCreate(Actor.LotHome);
				}
				if (NewAge == CASAgeGenderFlags.YoungAdult)
				{
					TeenMoodSwings.OnBecameYoungAdult(simDescription);
				}
				if (NewAge == CASAgeGenderFlags.Adult)
				{
					MidlifeCrisisManager.OnBecameAdult(simDescription);
				}
				if (NewAge == CASAgeGenderFlags.Elder)
				{
					MidlifeCrisisManager.OnBecameElder(simDescription);
				}
				// Re-forces selection of the actor when it is already the selected sim.
				if (PlumbBob.SelectedActor == Actor)
				{
					PlumbBob.ForceSelectActor(Actor);
				}
				if (CallbackOnCompletion != null)
				{
					CallbackOnCompletion();
				}
				// Fairies get their own post-aging hook, found through the occult manager rather
				// than a flag on the description.
				OccultFairy occultType = (Actor.OccultManager.GetOccultType(OccultTypes.Fairy)) as OccultFairy;
				if (occultType != null)
				{
					occultType.OnAgeUp();
				}
			}
			return succeeded;
		}
		/// <summary>
		/// Works only for horses: builds a one-person jig, looks for an outdoor spot for it, and
		/// moves the horse onto it.
		/// </summary>
		private void FindGoodLocationToAgeUp()
		{
			if (!Actor.IsHorse)
			{
				return;
			}
			mAgeUpJig = GlobalFunctions.CreateObjectOutOfWorld("horse_ageTransitionJig", ProductVersion.EP5) as SocialJigOnePerson;
			if (mAgeUpJig == null)
			{
				return;
			}
			mAgeUpJig.RegisterParticipants(Actor, null);
			Vector3 position = Actor.Position;
			Vector3 forwardVector = Actor.ForwardVector;
			// First try keeps the current position; if that fails or the spot is indoors, a wider
			// search starting from the same point follows.
			if (!GlobalFunctions.FindGoodLocationNearby(mAgeUpJig, new ObjectGuid[]
			{
				Actor.ObjectId
			}, ref position, ref forwardVector, 0f, GlobalFunctions.FindGoodLocationStrategies.SamePosition, FindGoodLocationBooleans.AllowOnSlopes | FindGoodLocationBooleans.AllowInFrontOfDoors) || !World.IsPositionOutside(position))
			{
				World.FindGoodLocationParams searchFlags = new World.FindGoodLocationParams(position, FindGoodLocationBooleans.AllowOnSlopes | FindGoodLocationBooleans.AllowInFrontOfDoors)
				{
					RequiredRoomID = 0,
					StartPosition = position,
					PlacementCheckFunc = null
				};
				if (!World.FindGoodLocation(mAgeUpJig.ObjectId, searchFlags, new ObjectGuid[]
				{
					Actor.ObjectId
				}, out position, out forwardVector) || !World.IsPositionOutside(position))
				{
					// When neither search finds an outdoor spot, the jig goes where the horse
					// already stands.
					position = Actor.Position;
					forwardVector = Actor.ForwardVector;
				}
			}
			mAgeUpJig.PlaceJig(position, forwardVector);
			// If routing to the jig fails, the horse is teleported onto the chosen position.
			if (!Actor.DoRoute(mAgeUpJig.RouteToJigA(Actor)))
			{
				Terrain.Teleport(Actor, position, forwardVector);
			}
		}
		/// <summary>
		/// Refuses to age when the room has any privacy situation; a null or empty list counts as
		/// no privacy.
		/// </summary>
		private bool CheckForPrivacy()
		{
			List<PrivacySituation> roomPrivacySituations = Actor.LotCurrent.GetRoomPrivacySituations(Actor.RoomId);
			if (roomPrivacySituations != null && roomPrivacySituations.Count > 0)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Marked not save-safe; Run blocks saving before calling it in the cake, selectable and
		/// imaginary-friend cases.
		/// </summary>
		[TaskSaveSafe(false)]
		private bool RunNonPersistable()
		{
			ParentsLeavingTownSituation situationOfType;
			// For a selectable sim whose parents are out of town, brings them back before the
			// birthday starts.
			if (Actor.IsSelectable)
			{
				situationOfType = Actor.GetSituationOfType<ParentsLeavingTownSituation>();
				if (situationOfType != null && situationOfType.AreParentsOutOfTown())
				{
					situationOfType.BringParentsBack();
				}
			}
			StandardEntry(false);
			// Nearby sims are fed to InitParticipant as they enter the broadcast range and to
			// KillParticipant as they leave it.
			mCheerBroadcaster = new ReactionBroadcaster(Actor, AgingManager.CheerForBirthdayBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(InitParticipant), new ReactionBroadcaster.BroadcastCallback(KillParticipant));
			Actor.SimDescription.AgingState.AgeTransitionStarted(false);
			// Camera, crowd and notification handling only happen for an active household when the
			// birthday was not started by a cake.
			if (!TriggeredByCake && Actor.Household != null && Actor.Household.IsActive)
			{
				// Every sim except the actor within 1 unit of the point one forward vector ahead
				// of the actor is routed away at zero priority.
				using (IEnumerator<Sim> enumerator = ((IEnumerable<Sim>)Queries.GetObjects<Sim>(Actor.Position + (Actor.ForwardVector), 1f)).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Sim current = enumerator.Current;
						if (current != Actor)
						{
							current.RouteAway(kMinDistanceToMoveAwayFromBirthdaySim, kMaxDistanceToMoveAwayFromBirthdaySim, true, new InteractionPriority(InteractionPriorityLevel.Zero), false, true, true, RouteDistancePreference.NoPreference);
						}
					}
				}
				if (AgingManager.AgeUpCameraLerpShowMessage)
				{
					string message = AgingManager.LocalizeString(Actor.IsFemale, "AgeUpCameraLerpMessage", new object[]
					{
						Actor
					});
					StyledNotification.Format mStyle = new StyledNotification.Format(message, ObjectGuid.InvalidObjectGuid, Actor.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
					StyledNotification.Show(mStyle);
				}
				PlumbBob.SelectActor(Actor);
				Camera.LerpParams lerpParams = AgingManager.AgeUpCameraLerp;
				Camera.FocusOnSim(Actor, lerpParams.Zoom, lerpParams.Pitch, lerpParams.Time, false, false);
				// When the walls view mode reads 300, switches it to 302 and centres the wall
				// cutaway on the actor.
				if (LotManager.GetWallsViewMode() == 300u)
				{
					LotManager.SetWallsViewMode(302u);
					World.SetWallCutawayFocusPos(Actor.Position);
				}
			}
			// Baby and teen are recorded now because Age is overwritten further down, and the
			// vampire setup after the transition needs the old stage.
			bool flag = Actor.SimDescription.Baby;
			bool flag2 = Actor.SimDescription.Teen;
			// Only a teen vampire takes the vampire branch of the transition animation.
			bool becomingvampire = Actor.SimDescription.IsVampire && flag2;
			Actor.SimDescription.RemoveSpecialOutfit("Growing Hair");
			EnterStateMachine("AgeTransition", "Enter", "x");
			SetParameter("becomingVampire", becomingvampire);
			AnimateSim("Cheer");
			// Start time of the cheer, used later to make the cheer last at least
			// AgeUpMinimumCheerTime.
			float elapsedTime = SimClock.ElapsedTime(TimeUnit.Minutes);
			if (Actor.SimDescription.AgingState == null)
			{
				return false;
			}
			mBuilder = Actor.SimDescription.AgingState.StartSimBuilderTask();
			// Without a builder task the interaction stops and hands aging to Execute with NPC
			// aging allowed.
			if (mBuilder == null)
			{
				StandardExit(false, false);
				AgeUp.Execute(Actor.SimDescription, TriggeredByCake, true, null);
				return false;
			}
			mBuilder.SwapPending = true;
			// The count bounds how many default-length waits are spent polling the builder;
			// running out leaves Done false and ends the run below.
			int num = AgingManager.kOutfitBuilderWaitMinutes;
			while (num > 0)
			{
				if (mBuilder == null)
				{
					StandardExit(false, false);
					AgeUp.Execute(Actor.SimDescription, TriggeredByCake, true, null);
					return false;
				}
				if (mBuilder.Done)
				{
					break;
				}
				if (Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, AgingExitReasons))
				{
					StandardExit(false, false);
					return false;
				}
				num--;
			}
			// A builder that timed out or failed ends the run without changing the age.
			if (!mBuilder.Done || mBuilder.Failed)
			{
				StandardExit(false, false);
				return false;
			}
			// Tops up the cheer: if the minimum is 5 minutes and the builder took 2, the sim waits
			// 3 more, and a higher-priority exit during that wait aborts.
			float num2 = SimClock.ElapsedTimeInMinutes(ref elapsedTime);
			if (num2 < AgingManager.AgeUpMinimumCheerTime && Actor.WaitForExitReason(AgingManager.AgeUpMinimumCheerTime - num2, AgingExitReasons))
			{
				StandardExit(false, false);
				return false;
			}
			// Event 0 plays the sting; its event id picks the sound in PlayBirthdaySting.
			AddOneShotScriptEventHandler(0u, new SacsEventHandler(PlayBirthdaySting));
			AnimateSim("Part 1");
			// Event 701 swaps the rig and model in the middle of Part 1.
			AddOneShotScriptEventHandler(701u, new SacsEventHandler(SwapModel));
			// The age checked here is still the old one; a baby's body is hidden until event 410
			// shows it again.
			if (Actor.SimDescription.Age == CASAgeGenderFlags.Baby)
			{
				Actor.SetHiddenFlags(HiddenFlags.Body);
				AddOneShotScriptEventHandler(410u, new SacsEventHandler(ShowModel));
			}
			// A teen about to age loses its BFF bond: the first relationship with the BFF bit has
			// the bit cleared, HasBFF is cleared on both sims, and the search stops.
			if (Actor.SimDescription.Age == CASAgeGenderFlags.Teen)
			{
				IEnumerable<Relationship> enumerable = Relationship.Get(Actor);
				if (enumerable != null)
				{
					using (IEnumerator<Relationship> enumerator2 = enumerable.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							Relationship current2 = enumerator2.Current;
							if ((current2.LTR.LTRInteractionBits & LongTermRelationship.InteractionBits.BFF) != LongTermRelationship.InteractionBits.None)
							{
								current2.LTR.RemoveInteractionBit(LongTermRelationship.InteractionBits.BFF);
								Actor.SimDescription.HasBFF = false;
								current2.GetOtherSimDescription(Actor.SimDescription).HasBFF = false;
								break;
							}
						}
					}
				}
			}
			School school = Actor.School;
			// With afterschool activities and EP4 installed, the first activity without a
			// completed recital gives its recital reward, then every activity and its
			// opportunities are cleared.
			if (school != null && school.AfterschoolActivities != null && GameUtils.IsInstalled(ProductVersion.EP4))
			{
				List<AfterschoolActivity> afterschoolActivities = school.AfterschoolActivities;
				if (afterschoolActivities != null && afterschoolActivities.Count > 0)
				{
					foreach (AfterschoolActivity current3 in afterschoolActivities)
					{
						if (!AfterschoolActivity.HasCompletedRecitalForType(school, current3.CurrentActivityType))
						{
							OpportunityNames nameOpp = OpportunityNames.Undefined;
							nameOpp = AfterschoolActivity.GetRecitalOppNameForActivityType(current3.CurrentActivityType);
							AfterschoolActivity.GiveActivityRecitalReward(Actor, null, nameOpp);
							break;
						}
					}
				}
				school.ClearAllAfterschoolActivities();
				AfterschoolActivity.CancelAllAfterschoolActivityOpportunities(Actor);
				Actor.CareerManager.UpdateCareerUI();
			}
			// The new age takes effect here; motives, buffs, queued interactions and animation
			// parameters are rebuilt right after for it.
			Actor.SimDescription.Age = NewAge;
			RecreateAllMotivesPreservingValues();
			FixupBuffsOnAging();
			Actor.InteractionQueue.CancelAllInteractions();
			// After resetting the SACS defaults the actor is bound to the state machine again so
			// Part 2 animates the new model.
			Actor.ResetSacsDefaultParameters();
			SetActor("x", Actor);
			Actor.SimDescription.UpdateBodyShape(0f, Actor.ObjectId);
			AnimateSim("Part 2");
			// Plant sims from child upward get the Hygiene motive turned on.
			if (Actor.SimDescription.IsPlantSim && Actor.SimDescription.ChildOrAbove)
			{
				Actor.Motives.EnableMotive(CommodityKind.Hygiene);
			}
			AnimateSimNoYield("Idle");
			ShowAgingTutorialTip();
			// Finishes the aging state's transition, then cancels the sim's pending aging alarms.
			Actor.SimDescription.AgingState.AgeTransitionCompleted(mCurrentStateMachine, false, false);
			AgingManager.Singleton.CancelAgingAlarmsForSim(Actor);
			// Uses the baby and teen flags saved before the age change: a former baby or teen
			// vampire gets the vampire occult type added again.
			if (flag2 || flag)
			{
				if (Actor.SimDescription.IsVampire)
				{
					Actor.OccultManager.AddOccultType(OccultTypes.Vampire, flag, false, true);
				}
			}
			// Mermaids now teen or toddler get the mermaid occult added, and teen-or-older
			// mermaids also get a tail outfit.
			if (Actor.SimDescription.IsMermaid)
			{
				if (Actor.SimDescription.Teen || Actor.SimDescription.Toddler)
				{
					Actor.OccultManager.AddOccultType(OccultTypes.Mermaid, false, false, true);
				}
				if (Actor.SimDescription.TeenOrAbove)
				{
					OccultMermaid.CreateTailOutfit(Actor.SimDescription);
				}
			}
			AnimateSim("Exit");
			// After the exit animation, a new child is made a child celebrity when it has a
			// celebrity manager, and ghost children are set up again from their grave.
			if (Actor.SimDescription.Child)
			{
				CelebrityManager celebrityManager = Actor.CelebrityManager;
				if (celebrityManager != null)
				{
					celebrityManager.MakeChildCelebrity();
				}
				if (Actor.SimDescription.IsGhost)
				{
					Urnstone urnstone = Urnstone.FindGhostsGrave(Actor);
					urnstone.GhostSetup(Actor, false);
				}
			}
			else
			{
				if (Actor.SimDescription.YoungAdult)
				{
					Occupation occupation = Actor.Occupation;
					// An occupation with this career GUID is moved to the Film career at the
					// location with the same rabbit-hole owner, keeping the branch and level.
					if (occupation != null && occupation.CareerGuid == 15904462303006038944uL)
					{
						Career staticCareer = CareerManager.GetStaticCareer(OccupationNames.Film);
						int careerLevel = occupation.CareerLevel;
						string curLevelBranchName = occupation.CurLevelBranchName;
						CareerLocation careerLocation = null;
						RabbitHole owner = occupation.CareerLoc.Owner;
						using (List<CareerLocation>.Enumerator enumerator4 = staticCareer.Locations.GetEnumerator())
						{
							while (enumerator4.MoveNext())
							{
								CareerLocation current4 = enumerator4.Current;
								if (current4.Owner == owner)
								{
									careerLocation = current4;
									break;
								}
							}
						}
						if (careerLocation != null)
						{
							// Indexes the Film career's levels by the old branch name and level
							// number; the job change only happens when both lookups give a value.
							CareerLevel careerLevel2 = staticCareer.CareerLevels[curLevelBranchName][careerLevel];
							if (careerLevel2 != null)
							{
								AcquireOccupationParameters parameters = new AcquireOccupationParameters(OccupationNames.Film, careerLocation, false, true)
								{
									JumpStartLevel = careerLevel2,
									JumpStartJob = true,
									GiftPromotionAwards = false,
									ForceAutomaticChange = true
								};
								if (Actor.AcquireOccupation(parameters))
								{
									Actor.ShowTNSIfSelectable(TNSNames.PTFilmUpgradeToFilm, null, Actor, null, Actor.IsFemale, Actor.IsFemale, new object[]
									{
										Actor.SimDescription
									});
								}
							}
						}
					}
				}
			}
			StandardExit(false, false);
			return true;
		}
		private void FixupBuffsOnAging()
		{
			Actor.BuffManager.RemoveElement(BuffNames.OutAfterCurfew);
		}
		/// <summary>
		/// Snapshots every motive value, rebuilds the motives for the new age's tunings, then
		/// writes the saved values back so needs are not reset by aging.
		/// </summary>
		private void RecreateAllMotivesPreservingValues()
		{
			Dictionary<CommodityKind, float> dictionary = new Dictionary<CommodityKind, float>();
			foreach (Motive current in Actor.Motives.AllMotives)
			{
				dictionary[current.Commodity] = current.Value;
			}
			Actor.UpdateMotiveTunings();
			Actor.Autonomy.RecreateAllMotives();
			foreach (KeyValuePair<CommodityKind, float> current2 in dictionary)
			{
				// Restores values by commodity; a commodity the rebuilt set lacks is still passed
				// to SetValue.
				Actor.Motives.SetValue(current2.Key, current2.Value);
			}
		}
		/// <summary>
		/// Broadcaster entry callback. Sims in a rabbit hole, sims already celebrating, and sims
		/// the actor cannot socialize with are skipped.
		/// </summary>
		private void InitParticipant(Sim s, ReactionBroadcaster broadcaster)
		{
			if (s.SimInRabbitHolePosture)
			{
				return;
			}
			if (ParticipateInBirthdayCelebration.SimHasParticipateInteraction(s))
			{
				return;
			}
			if (!OccultImaginaryFriend.CanSimSocializeWithSim(Actor, s))
			{
				return;
			}
			// Humans queue a high-priority birthday celebration that carries the new age; pets
			// react neutrally unless ridden or already reacting.
			if (!s.IsPet)
			{
				ParticipateInBirthdayCelebration participateInBirthdayCelebration = ParticipateInBirthdayCelebration.AllowAutonomousSingleton.CreateInstance(Actor, s, new InteractionPriority(InteractionPriorityLevel.High), true, true) as ParticipateInBirthdayCelebration;
				participateInBirthdayCelebration.NewAge = NewAge;
				s.InteractionQueue.Add(participateInBirthdayCelebration);
				return;
			}
			BeingRiddenPosture beingRiddenPosture = s.Posture as BeingRiddenPosture;
			if (beingRiddenPosture != null)
			{
				return;
			}
			if (s.InteractionQueue.HasInteractionOfType(typeof(ReactNeutralPet)))
			{
				return;
			}
			InteractionInstance entry = ReactNeutralPet.Singleton.CreateInstance(Actor, s, new InteractionPriority(InteractionPriorityLevel.High), true, true);
			s.InteractionQueue.Add(entry);
		}
		/// <summary>
		/// Broadcaster exit callback: a celebration already running for this actor is stopped
		/// through an exit reason, while queued ones are removed.
		/// </summary>
		private void KillParticipant(Sim s, ReactionBroadcaster broadcaster)
		{
			ParticipateInBirthdayCelebration participateInBirthdayCelebration = s.CurrentInteraction as ParticipateInBirthdayCelebration;
			if (participateInBirthdayCelebration != null && participateInBirthdayCelebration.Target == Actor)
			{
				s.AddExitReason(ExitReason.CanceledByScript);
				return;
			}
			// Matches are collected first and removed afterwards so the interaction list is not
			// changed while it is being enumerated.
			List<InteractionInstance> list = new List<InteractionInstance>();
			foreach (InteractionInstance current in s.InteractionQueue.InteractionList)
			{
				if (current is ParticipateInBirthdayCelebration && current.Target == Actor)
				{
					list.Add(current);
				}
			}
			foreach (InteractionInstance current2 in list)
			{
				s.InteractionQueue.RemoveInteractionByRef(current2);
			}
		}
		/// <summary>
		/// Uses the new age, because it runs after Age is set: a new toddler or child triggers its
		/// tutorial lesson.
		/// </summary>
		private void ShowAgingTutorialTip()
		{
			if (Actor.SimDescription.Age == CASAgeGenderFlags.Toddler)
			{
				Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(Sims3.Gameplay.Tutorial.Lessons.Toddlers, Actor);
				return;
			}
			if (Actor.SimDescription.Age == CASAgeGenderFlags.Child)
			{
				Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(Sims3.Gameplay.Tutorial.Lessons.Children, Actor);
			}
		}
		/// <summary>
		/// Runs on event 701: combines the new age with the sim's gender and species into one flag
		/// value to look up the rig, then swaps the built model.
		/// </summary>
		private void SwapModel(StateMachineClient smc, IEvent evt)
		{
			CASAgeGenderFlags age = NewAge | Actor.SimDescription.Gender | Actor.SimDescription.Species;
			ResourceKey rigKeyForAgeGenderSpecies = CASUtils.GetRigKeyForAgeGenderSpecies(age);
			Sims3.SimIFace.AnimationUtil.SetRig(Actor, rigKeyForAgeGenderSpecies);
			Actor.SimDescription.AgingState.SimBuilderTask.SwapModel();
			Actor.MoodManager.TriggerMoodChanged();
			// The outfit saved in Run is uncached when still valid, or else has its large
			// thumbnail invalidated when its key is valid, then is cleared so this happens only
			// once.
			if (OriginalSimOutfit != null)
			{
				if (OriginalSimOutfit.IsValid)
				{
					Sims3.Gameplay.CAS.SimDescription.SafeUncacheOutfit(OriginalSimOutfit);
				}
				else
				{
					if (OriginalSimOutfit.Key != ResourceKey.kInvalidResourceKey)
					{
						ThumbnailKey key = new ThumbnailKey(OriginalSimOutfit.Key, ThumbnailSize.Large);
						ThumbnailManager.InvalidateThumbnail(key);
					}
				}
				OriginalSimOutfit = null;
			}
		}
		private void ShowModel(StateMachineClient smc, IEvent evt)
		{
			Actor.SetHiddenFlags(HiddenFlags.None);
		}
		/// <summary>
		/// Event 1001 picks by species: child pets use the young-to-adult sting, other pets the
		/// elder sting, and humans the baby-to-toddler sting. Events 1002 to 1006 map to the human
		/// stages, and any other event plays nothing.
		/// </summary>
		private void PlayBirthdaySting(StateMachineClient smc, IEvent evt)
		{
			string stingInstanceName = null;
			switch (evt.EventId)
			{
				case 1001u:
					switch (Actor.SimDescription.Species)
					{
						case CASAgeGenderFlags.Horse:
							stingInstanceName = (Actor.SimDescription.Child ? AgeUp.kFoalToAdultSound : AgeUp.kHorseToElderSound);
							break;
						case CASAgeGenderFlags.SmallDog:
							stingInstanceName = (Actor.SimDescription.Child ? AgeUp.kPuppyToAdultSound : AgeUp.kSmallDogToElder);
							break;
						case CASAgeGenderFlags.LargeDog:
							stingInstanceName = (Actor.SimDescription.Child ? AgeUp.kPuppyToAdultSound : AgeUp.kDogToElderSound);
							break;
						case CASAgeGenderFlags.Cat:
							stingInstanceName = (Actor.SimDescription.Child ? AgeUp.kKittentToCatSound : AgeUp.kCatToElderSound);
							break;
						case CASAgeGenderFlags.Human:
							stingInstanceName = AgeUp.kBabyToToddlerAgeUpSound;
							break;
					}
					break;
				case 1002u:
					stingInstanceName = AgeUp.kToddlerToChildAgeUpSound;
					break;
				case 1003u:
					stingInstanceName = AgeUp.kChildToTeenAgeUpSound;
					break;
				case 1004u:
					// A teen vampire hears the vampire teen-to-young-adult sting; everyone else
					// hears the normal one.
					stingInstanceName = ((!Actor.SimDescription.IsVampire) ? AgeUp.kTeenToYoungAdultAgeUpSound : AgeUp.kTeenToYoungAdultVampireAgeUpSound);
					break;
				case 1005u:
					stingInstanceName = AgeUp.kYoungAdultToAdultAgeUpSound;
					break;
				case 1006u:
					stingInstanceName = AgeUp.kAdultToElderAgeUpSound;
					break;
				default:
					return;
			}
			Actor.Play3dStingIfSelectable(stingInstanceName);
		}
		/// <summary>
		/// Entry point for aging a description; pregnant sims are never aged here.
		/// </summary>
		public static void Execute(SimDescription simDescription, bool triggeredByCake, bool allowNpcToAgeViaInteraction, VoidEventHandler callbackOnCompletion)
		{
			if (simDescription.IsPregnant)
			{
				return;
			}
			Sim createdSim = simDescription.CreatedSim;
			// With no instantiated sim, alarms are cancelled and the description is aged directly;
			// a boarding-school student then graduates.
			if (createdSim == null)
			{
				AgingManager.Singleton.CancelAgingAlarmsForSim(simDescription.AgingState);
				simDescription.AgingState.AgeTransitionWhileUninstantiated();
				if (callbackOnCompletion != null)
				{
					callbackOnCompletion();
				}
				if (simDescription.IsEnrolledInBoardingSchool())
				{
					simDescription.BoardingSchool.GraduateSim();
					return;
				}
			}
			else
			{
				List<Situation> situations = createdSim.Autonomy.SituationComponent.Situations;
				// Any situation that refuses aging cancels the whole request, as does a transform
				// buff.
				foreach (Situation current in situations)
				{
					if (!current.CanSimAgeUp(createdSim))
					{
						return;
					}
				}
				if (createdSim.BuffManager != null && createdSim.BuffManager.HasTransformBuff())
				{
					return;
				}
				// NPCs not allowed to age by interaction age through an AgeUpNpcSituation;
				// homeless NPCs are skipped, except that wild horses are sent to their virtual
				// home.
				if (createdSim.IsNPC && !allowNpcToAgeViaInteraction)
				{
					if (createdSim.LotHome == null)
					{
						if (WildHorses.IsWildHorse(createdSim))
						{
							Sim.GoToVirtualHome interaction = Sim.GoToVirtualHome.Singleton.CreateInstance(createdSim, createdSim, new InteractionPriority(InteractionPriorityLevel.High), false, false) as Sim.GoToVirtualHome;
							createdSim.InteractionQueue.AddAfterCheckingForDuplicates(interaction);
						}
						return;
					}
					if (!createdSim.Autonomy.SituationComponent.InSituationOfType(typeof(AgeUpNpcSituation)))
					{
						AgeUpNpcSituation situation = new AgeUpNpcSituation(createdSim);
						createdSim.Autonomy.SituationComponent.AssignRole(situation);
						situation.Initialize(null);
						return;
					}
				}
				else
				{
					// At most one AgeUp is queued per sim; the new age is the next older age for
					// the sim's species.
					if (!createdSim.InteractionQueue.HasInteractionOfType(AgeUp.Singleton))
					{
						InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Aging);
						AgeUp ageUp = AgeUp.Singleton.CreateInstance(createdSim, createdSim, priority, false, false) as AgeUp;
						ageUp.NewAge = AgingState.GetNextOlderAge(createdSim.SimDescription.Age, createdSim.SimDescription.Species);
						ageUp.TriggeredByCake = triggeredByCake;
						ageUp.CallbackOnCompletion = callbackOnCompletion;
						createdSim.InteractionQueue.Add(ageUp);
						createdSim.ObjectStateChanged();
					}
				}
			}
		}
		/// <summary>
		/// Self-interaction definition; it is hidden when the sim is pregnant, has a transform
		/// buff, or a travel request is pending, which matches the checks in Execute and Run.
		/// </summary>
		private sealed class Definition : InteractionDefinition<Sim, Sim, AgeUp>
		{
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (a.SimDescription.IsPregnant)
				{
					return false;
				}
				if (a.BuffManager.HasTransformBuff())
				{
					return false;
				}
				if (Visa.TravelUtil.PlayerMadeTravelRequest)
				{
					return false;
				}
				return true;
			}
		}
	}
}
