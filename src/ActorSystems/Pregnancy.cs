/*
 * Tracks one pregnancy from conception to delivery and holds the interactions that carry out the
 * birth. Start checks the mother, attaches a Pregnancy (or a PetPregnancy for non-humans) and
 * schedules an hourly alarm. On each tick HourlyCallback advances mHourOfPregnancy, adding nausea,
 * the visible bump, the pregnant walk and contractions, and at the due hour it calls HaveTheBaby.
 * HaveTheBaby queues a hospital or home birth; both call CreateNewborns and then
 * PregnancyComplete, which nulls the description's pregnancy. Mood, books, doctor advice, kid
 * entertainment and food feed fields that set the newborns' mood bonus, how many are born and
 * their sex.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Instances are persisted with the game and also written through ExportContent. Continue
	/// rebinds mMom from a given Sim and mDad from DadDescriptionId.
	/// </summary>
	[Persistable]
	public class Pregnancy : IExportableContent
	{
		#region Tuning
		/// <summary>
		/// HourlyCallback always adds Nauseous when the hour equals this value. Random nausea is
		/// rolled only on hours strictly between this and kHourToShowPregnantBuff.
		/// </summary>
		[Tunable, TunableComment("(less than kHoursOfPregnancy) Which hour of pregnancy the Sim begins to have contractions. Also when they can go to hospital.")]
		static private int kHourToStartPregnantMotives = 8;

		/// <summary>
		/// At exactly this hour HourlyCallback queues the hidden ShowPregnancy interaction and
		/// returns early. SetPregoBlendShape measures the bump from this hour, and Continue re-adds
		/// the Pregnant buff at or past it.
		/// </summary>
		[Tunable, TunableComment("(less than kHoursOfPregnancy) Which hour of pregnancy the Sim begins to have contractions. Also when they can go to hospital.")]
		static private int kHourToShowPregnantBuff = 24;

		/// <summary>
		/// From this hour on, every hourly tick and every Continue adds the Pregnant topic and
		/// requests the pregnant walk style. The request itself is made at most once while
		/// mHasRequestedWalkStyle stays true.
		/// </summary>
		[Tunable, TunableComment("(24-60) Which hour of pregnancy the Sim begins to use pregnant locomotion")]
		static private int kHourToStartWalkingPregnant = 32;

		/// <summary>
		/// At this hour Pregnant is swapped for BabyIsComing, the water breaks, a contraction
		/// broadcaster and a repeating 5-minute contraction alarm start, and TakeToHospital is
		/// offered. With the defaults, contractions run from hour 70 to the birth at 72.
		/// </summary>
		[Tunable, TunableComment("(less than kHoursOfPregnancy) Which hour of pregnancy the Sim begins to have contractions. Also when they can go to hospital.")]
		static private int kHourToStartContractions = 70;

		/// <summary>
		/// HourlyCallback calls HaveTheBaby when the hour equals this value. HoursUntilBirth, the
		/// upper bound in SetHourOfPregnancy and HaveBabyHospital's cancellability are all measured
		/// against it.
		/// </summary>
		[Tunable, TunableComment("Which hour of pregnancy the Sim has the baby.")]
		public static int kHoursOfPregnancy = 72;

		/// <summary>
		/// Divisor for the bump fraction in SetPregoBlendShape. With 24 and 36, hour 42 gives
		/// (42-24)/36 = 0.5, and hour 60 or later is capped at 36/36 = 1.
		/// </summary>
		[Tunable, TunableComment("(0-(kHoursOfPregnancy-kHourToShowPregnantBuff)) Number of hours to use when blending from no prego to fully prego visually.")]
		static private int kHoursToShowFullyPregnant = 36;

		/// <summary>
		/// Rolled with RandomChance01, so this is a 0–1 probability and not a percentage. It is
		/// tried once for each eligible hour.
		/// </summary>
		[Tunable, TunableComment("(0-1) chance of getting nausea during hour 9 to 24. This will be tried 15 times. Sim always gets it at hour 8.")]
		static private float kChanceOfNausea = .1f;

		/// <summary>
		/// HourlyCallback adds this many puddles at the mother's floor position when contractions
		/// start. A value of 0 skips the loop.
		/// </summary>
		[Tunable, TunableComment("Number of puddles made by water break, set to 0 for no water break.")]
		static private int kNumberOfPuddlesForWaterBreak = 4;

		/// <summary>
		/// TryToGiveLeave grants this number minus the occupation's already paid days off, floored
		/// at zero. It is also exposed read-only through PregnantDaysOff.
		/// </summary>
		[Tunable, TunableComment("Number of days off for the pregnant mother. The Spouse gets this many days off minus 2 once baby is born.")]
		static private int kPregnantDaysOff = 5;

		/// <summary>
		/// Rolled by SetPregoBlendShape on every call made at or past kHourToShowPregnantBuff.
		/// Those calls come from hourly ticks and from Continue.
		/// </summary>
		[Tunable, TunableComment("(0-1) chance of getting backache during hour 24 to 72. This will be tried 48 times.")]
		static private float kChanceOfBackache = .2f;

		/// <summary>
		/// Used for every ReactionBroadcaster built in HourlyCallback or Continue. Sims it reaches
		/// are handled by StartReaction and CancelReaction.
		/// </summary>
		[Tunable, TunableComment("Params passed to broadcaster attached to Sim who is having the baby")]
		static private ReactionBroadcasterParams kContractionBroadcasterParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Length of ReactToContraction's panic loop. A dad queues TakeToHospital only if this loop
		/// finishes without interruption.
		/// </summary>
		[Tunable, TunableComment("Length of time in sim minutes to react to contractions.")]
		static private float kSimMinutesReactToContraction = 20;

		/// <summary>
		/// ShowPregnancy reads the Zoom, Pitch and Time fields of these parameters when it focuses
		/// the camera on a selectable mother.
		/// </summary>
		[Tunable, TunableComment("Parameters for the camera when it zooms in on the Sim who is pregnant.")]
		static private Camera.LerpParams kShowPregnancyCameraLerp = new Camera.LerpParams(1, 6, -45);

		/// <summary>
		/// In AfterExitingRabbitHole, a follower from another home lot is left out of the trip home
		/// when it has no relationship with the mother or its liking is below this value.
		/// </summary>
		[Tunable, TunableComment("Range:  -100 - 100  Description:  Liking threshold to go home with mother from the hospital.")]
		static private float kLikingToGoHomeWithMother = 30;		

		/// <summary>
		/// Compared for equality with the hour in HourlyCallback. The notification shows only if
		/// the tourist mother still has a foreign visitors situation at that hour.
		/// </summary>
		[Tunable, TunableComment("Range:  0-kVacationSimLeavesBaseWorld  Description: Time TNS will display for foreign sims to leave the world")]
		static private int kForeignSimDisplaysTNS = 12;
		/// <summary>
		/// A tourist mother's hour never stays above this value. HourlyCallback increments the
		/// hour, sees it exceeded and decrements it again, so contractions and birth are never
		/// reached in a tourist household.
		/// </summary>
		[Tunable, TunableComment("Range:  0 - kHoursOfPregnancy  Description:  Time Sim not belonging to world will leave the world.  Should be less the kHoursOfPregnancy ")]
		static private int kForeignSimLeavesWorld = 18;
		/// <summary>
		/// GetAllowedOccultsForRandomOccultMutation removes these values from the full OccultTypes
		/// enumeration by comparing each one in turn.
		/// </summary>
		[Tunable, TunableComment("OccultTypes Array  Description: OccultTypes that are disallowed for randomly determining an occult for Random Occult Babies")]
		static private OccultTypes[] kOccultsDisallowedForRandomOccultBaby = new OccultTypes[] { OccultTypes.Unicorn, 
			OccultTypes.Frankenstein, OccultTypes.ImaginaryFriend, OccultTypes.Mummy, OccultTypes.PlantSim };
		/// <summary>
		/// Copied into mChanceOfRandomOccultMutation when a pregnancy is built. MagicInTheAir on
		/// either parent raises it, and OccultToInherit rolls it with RandomChance01.
		/// </summary>
		[Tunable, TunableComment("(0-1) Chance of having a baby that receives a mutation of a randomly-assigned occult, regardless of genetics")]
		static public float kBaseChanceOfBabyHavingRandomOccultMutation = 0;
		/// <summary>
		/// GetNumForBirth draws one double and tests it against this value times
		/// mMultipleBabiesMultiplier. For example, with a multiplier of 2, any draw below 0.1 gives
		/// twins.
		/// </summary>
		[Tunable, TunableComment("(0-1) chance of getting twins.")]
		static private float kChanceOfTwins = 0.05f;
		/// <summary>
		/// Tested with the same draw as twins, and only inside the twins branch. With a multiplier
		/// of 2, a draw of 0.015 gives twins (it is below 0.1) but not triplets (it is not below
		/// 0.02).
		/// </summary>
		[Tunable, TunableComment("(0-1) chance of getting triplets, must be less than chance of twins.")]
		static private float kChanceOfTriplets = 0.01f;
		/// <summary>
		/// Caps the entertainment-built multiplier before the fertility factors multiply it, so the
		/// final multiplier can end up above this value.
		/// </summary>
		[Tunable, TunableComment("Maximum multiplier used when determing the chance of multiple babies.")]
		static private float kMaxBabyMultiplier = 10f;

		/// <summary>
		/// Rate per hour for a tv or stereo session that ran alone. It is applied when
		/// StopWatchingKidsTv or StopListeningKidsRadio closes the session.
		/// </summary>
		[Tunable, TunableComment("Multiplier added to base per hour of kid entertainment (tv or stereo).")]
		static private float kKidMultiplierPerHour = 1f;
		/// <summary>
		/// Rate per hour for time when tv and stereo ran together. UpdateMultiplier applies it to
		/// the overlap and applies the single rate to the stretch before the overlap began.
		/// </summary>
		[Tunable, TunableComment("Multiplier added to base per hour of kid entertainment (tv and stereo together).")]
		static private float kDoubleKidMultiplierPerHour = 4f;

		/// <summary>
		/// Added in GetAverageMoodForBirth once for each pregnancy book the mother has read, as
		/// counted by NumPregnancyBooksRead (0 to 2).
		/// </summary>
		[Tunable, TunableComment("Additive Bonus to Pregnancy Average Mood Per Pregnancy Book read by Mom")]
		static private float kPregnancyBookBonusMom = 5;
		/// <summary>
		/// Added in the same way for the dad, but only when a dad description could be resolved.
		/// </summary>
		[Tunable, TunableComment("Additive Bonus to Pregnancy Average Mood Per Pregnancy Book read by Dad")]
		static private float kPregnancyBookBonusDad = 5;

		/// <summary>
		/// IncreaseFemaleChance adds this to mBabySexOffset and IncreaseMaleChance subtracts it.
		/// The offset shifts the 0.5 threshold used for choosing a girl.
		/// </summary>
		[Tunable, TunableComment("Offset provided to gender random per food eaten (watermelon & apple).")]
		static private float kGenderOffsetPerFoodEaten = .05f;
		/// <summary>
		/// DetermineGenderOfBaby clamps mBabySexOffset to plus or minus this value. With 0.15, a
		/// girl's chance stays between 0.35 and 0.65 however much food is eaten.
		/// </summary>
		[Tunable, TunableComment("(0-.5) Maximum offset from .5 allowed to be achieved.")]
		static private float kMaxGenderOffset = .15f;

		/// <summary>
		/// PregnancyComplete passes this to AgeUpWithinNDays for each newborn whose household is
		/// not the active one.
		/// </summary>
		[Tunable, TunableComment("Maximum number of days that an NPC baby will remain a baby before aging up to a toddler.")]
		static private float kMaxDaysAsNPCBaby = 1f;
		/// <summary>
		/// A percentage for RandomUtil.RandomChance. CheckForGhostBaby uses it only when the
		/// inherited death style gave no ghost and a parent had the ghost-potion buff at
		/// conception.
		/// </summary>
		[Tunable, TunableComment("Chance to get a ghost baby if either parent has The Undead buff from drinking a Ghost potion. Range 0.0 - 100.0")]
		static private float kChanceForGhostBaby = 20;
		/// <summary>
		/// Multiplied by 100 and added to the percentage chance in ShouldImpregnate at night during
		/// a full moon. The default 0.2 adds 20 points.
		/// </summary>
		[Tunable, TunableComment("Improved (additive) chance of pregnency during Full moon. Range 0 -1")]
		static private float kFullMoonImprovedBabyChance = .2f;

		#endregion

		#region Interactions

		/// <summary>
		/// Hidden one-shot interaction queued by HourlyCallback at kHourToShowPregnantBuff. It
		/// reveals the bump, adds the Pregnant buff and topics, grants leave and clears the
		/// mother's jobs.
		/// </summary>
		private sealed class ShowPregnancy : Interaction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, ShowPregnancy>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "NeverSeen";
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Fails once mHasShownPregnancy is set, so a second queued instance cannot run
					// the reveal twice.
					return !a.SimDescription.Pregnancy.mHasShownPregnancy;
				}
			}
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				SimDescription sd = Actor.SimDescription;
				// The flag is set first, before any other step that could stop the run.
				sd.Pregnancy.mHasShownPregnancy = true;//set this so they don't trigger this interaction again.

				// Selection, camera focus and the sting happen only for a selectable mother. The
				// bump, buffs and topics below apply to every mother.
				if (Actor.IsSelectable)
				{
					PlumbBob.SelectActor(Actor);
					Camera.FocusOnSim(Actor, kShowPregnancyCameraLerp.Zoom, kShowPregnancyCameraLerp.Pitch, kShowPregnancyCameraLerp.Time, true, false);
					Audio.StartSound("sting_lifetime_opp_success");
				}

				sd.ShowPregnancy(); // sets blend shape so Sim now looks pregnant

				Actor.BuffManager.AddElement(BuffNames.Pregnant, Origin.FromPregnancy);
				// A Nauseous buff left over from the early hours was added with an unknown origin.
				// Here it is re-tagged as coming from the pregnancy.
				if (Actor.BuffManager.HasElement(BuffNames.Nauseous))
				{
					Actor.BuffManager.GetElement(BuffNames.Nauseous).mBuffOrigin = Origin.FromPregnancy;
				}
				ActiveTopic.AddToSim(Actor, "Announce Pregnancy");

				// The dad gets a topic about the mother only when his Sim exists and has not been
				// destroyed.
				Sim dad = sd.Pregnancy.Dad;
				if (dad != null && !dad.HasBeenDestroyed)
				{
					ActiveTopic.AddToSim(dad, "Pregnant", Actor.SimDescription);
				}

				// Grants paid days off while the mother's occupation is still in place, before the
				// job removal further down.
				sd.Pregnancy.TryToGiveLeave();

				Tutorialette.TriggerLesson(Lessons.Pregnancy, Actor);

				// now that we're visbly pregnant, show as such.
				Actor.PlaySoloAnimation("a_pregnancy_idle_rubBelly_x", true);

				// pregnant Sims can't hold down a job
				Occupation occupation = Actor.Occupation;
				if (occupation != null)
				{
					occupation.RemoveAllJobs();
				}

				return true;
			}
		}

		#region pregnant

		/// <summary>
		/// Hidden, animation-only interaction. It is queued at High priority 10 when contractions
		/// start and by TriggerContraction, and plays the Contraction state of the Pregnancy state
		/// machine once.
		/// </summary>
		private sealed class HaveContraction : Interaction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, HaveContraction>, IUsableDuringBirthSequence, IUsableDuringFire
			{
				protected override string GetInteractionName(Sim actor, Sim target,
																 InteractionObjectPair iop)
				{
					return "This should not be seen";
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Always passes. The definition also implements IUsableDuringBirthSequence and
					// IUsableDuringFire.
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				Hidden = true;
			}

			protected override bool Run()
			{
				if (Actor.SimDescription.Pregnancy == null)
				{
					// Because we post script event anlarms to this, it is possible that the Sim was delivered as part of a previous contraction. In that case skip this contraction.
					return false;
				}
				// Acquires a fresh Pregnancy state machine on each run instead of sharing one with
				// the delivery interactions.
				mCurrentStateMachine = StateMachineClient.Acquire(Actor, "Pregnancy");
				mCurrentStateMachine.SetActor("x", Actor);
				mCurrentStateMachine.EnterState("x", "Enter");

				AnimateSim("Contraction");
				AnimateSim("Exit");

				return true;
			}
		}

		/// <summary>
		/// StartReaction queues this on Sims near the mother, child age or older, with the mother
		/// as target. The Sim routes close to her, panics, and if it is her dad it queues
		/// TakeToHospital next.
		/// </summary>
		private sealed class ReactToContraction : Interaction<Sim, Sim>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sim, ReactToContraction>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.SimDescription.IsPregnant;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// Drops to zero priority once running; it was queued at Pregnancy priority minus
				// one.
				SetPriority(new InteractionPriority(InteractionPriorityLevel.Zero));

				if (Actor.RouteToDynamicObjectRadius(Target, 1.5f, 3.5f, null, null))
				{
					SimDescription targetDescription = Target.SimDescription;
					// The birth can finish while the Sim is routing, so the pregnancy is checked
					// again on arrival.
					if (!targetDescription.IsPregnant)
					{
						return false;
					}
					BeginCommodityUpdates();
					// Reuses the ReactToFire state machine, with the ReactToContraction parameter
					// choosing the contraction variant.
					EnterStateMachine("ReactToFire", "Enter", "x");
					SetParameter("ReactToContraction", "yes");

					AnimateSim("Panic");

					bool result = DoTimedLoop(kSimMinutesReactToContraction);

					AnimateSim("Exit");

					EndCommodityUpdates(true);

					// Requires a completed loop, a target still pregnant, and this actor being her
					// dad. TakeToHospital is created with the mother as target and the dad as
					// actor, so it adds him as a follower of her hospital birth.
					if (result && targetDescription.IsPregnant && targetDescription.Pregnancy.IsDad(Actor))
					{
						InteractionInstance hospital = TakeToHospital.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
						Actor.InteractionQueue.AddNext(hospital);
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Immediate interaction added to the mother when contractions start. Whether the mother
		/// picks it herself or another Sim picks it, it queues HaveBabyHospital on the mother at
		/// the closest hospital.
		/// </summary>
		public class TakeToHospital : ImmediateInteraction<Sim, Sim>
		{
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, TakeToHospital>, IUsableDuringBirthSequence, IUsableDuringFire
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Needs at least one hospital, BabyIsComing on the mother, and no
					// HaveBabyHospital already in her queue. This keeps two hospital trips from
					// stacking.
					return RabbitHole.GetRabbitHolesOfType(RabbitHoleType.Hospital).Count > 0 
						&& target.BuffManager.HasElement(BuffNames.BabyIsComing) && !target.InteractionQueue.HasInteractionOfType(HaveBabyHospital.Singleton);
				}

				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					// When the mother picks it for herself, the name reads as going to the
					// hospital; for anyone else the default name is used.
					if (actor == target)
					{
						return Localization.LocalizeString("Gameplay/ActorSystems/Pregnancy:GoToHospital");
					}
					else
					{
						return base.GetInteractionName(actor, target, iop);
					}
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The hospital is chosen by distance from the mother's position. Test has already
				// ensured at least one exists.
				RabbitHole hospital = RabbitHole.GetClosestRabbitHoleOfType(RabbitHoleType.Hospital, Target.Position);
				// Runs at Pregnancy priority, not autonomous, and not cancellable at creation.
				// HaveBabyHospital.Init then recomputes cancellability from the pregnancy hour.
				HaveBabyHospital hospitalInteraction = HaveBabyHospital.Singleton.CreateInstance(hospital, Target, new InteractionPriority(InteractionPriorityLevel.Pregnancy), false, false) as HaveBabyHospital;
				// A helper other than the mother becomes a follower. BeforeEnteringRabbitHole
				// later sends every follower to the hospital too.
				if (Actor != Target)
				{
					hospitalInteraction.AddFollower(Actor);
				}
				Target.InteractionQueue.Add(hospitalInteraction);
				return true;
			}
		}

		// dad or follower go to hospital
		public class GoToHospital : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
		{
			/// <summary>
			/// Always passes. Instances are meant to come from HaveBabyHospital.SendToHospital,
			/// which fills HaveBabyInst.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, RabbitHole, GoToHospital>
			{
				protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Set by SendToHospital before queueing. Test reads it without a null check, so an
			/// instance queued without it cannot be tested.
			/// </summary>
			public HaveBabyHospital HaveBabyInst;

			override public bool Test()
			{
				// When the birth is due, a trip that has not yet started fails its test, so the
				// mother is not held up waiting on latecomers.
				if (HaveBabyInst.BabyShouldBeBorn == true)
				{
					// once they determine the baby is ready cancel all goto hospital interactions
					return false;
				}
				else
				{
					bool result = base.Test();
					return result;
				}
			}

			protected override bool Run()
			{
				// Companions run rather than walk to the hospital.
				RequestWalkStyle(Sim.WalkStyle.Run);
				return base.Run();
			}

			protected override bool InRabbitHole()
			{
				if (HaveBabyInst != null)
				{
					// Joining as a follower puts this Sim in the mother's SimFollowers.
					// HaveBabyHospital reads that list to decide whether the dad has arrived, who
					// can carry babies, and who goes home with her.
					HaveBabyInst.AddFollower(Actor);

					// And Wait.
					while (Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, ExitReason.Canceled) == false)
					{
						if (HaveBabyInst.BabyBorn == true)
						{
							break;
						}
					}

					return true;
				}
				else
				{
					// With no birth interaction to join, the Sim does nothing inside and the
					// interaction fails.
					return false;
				}
			}
		}

		// where baby and the mother are
		public class HaveBabyHospital : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
		{
			/// <summary>
			/// The dad is sent ahead only when his liking toward the mother is at least this. With
			/// 0, a liking of 0 or more passes, while having no relationship blocks him.
			/// </summary>
			[Tunable]
			private static float kLikingGateToGoToHospital = 0f;
			/// <summary>
			/// Passed as bonusMoodPoints to CreateNewborns, so hospital babies get this many extra
			/// mood points that home births do not.
			/// </summary>
			[Tunable]
			private static float kBonusMoodPointsForHospitalBirth = 10;

			/// <summary>
			/// The mother's hospital birth. She waits inside the rabbit hole until HaveTheBaby sets
			/// BabyShouldBeBorn, then newborns are created, handed to carriers or a basket, and the
			/// trip home is chained. Test only allows the hospital type while BabyIsComing is
			/// present.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, RabbitHole, HaveBabyHospital>, IUsableDuringBirthSequence
			{
				protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.Guid == RabbitHoleType.Hospital && a.BuffManager.HasElement(BuffNames.BabyIsComing);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Set to true by HaveTheBaby, or at creation when HaveTheBaby itself queues the birth.
			/// It ends the wait in InRabbitHole, makes pending GoToHospital tests fail, and tells
			/// Cleanup to reschedule if no newborns were made.
			/// </summary>
			public bool BabyShouldBeBorn = false;
			/// <summary>
			/// Set in Cleanup on every exit path. It releases followers still looping in
			/// GoToHospital.InRabbitHole.
			/// </summary>
			public bool BabyBorn = false;

			/// <summary>
			/// Captured from the pregnancy in BeforeEnteringRabbitHole. It is null when the dad has
			/// no instantiated Sim.
			/// </summary>
			Sim mDad;

			/// <summary>
			/// Stays null until CreateNewborns runs. Cleanup treats null as a birth that never
			/// happened.
			/// </summary>
			List<Sim> mNewborns;

			override public bool Test()
			{
				// Not while the baby is already being had at home.
				if (Actor.InteractionQueue.HasInteractionOfType(HaveBabyHome.Singleton))
				{
					return false;
				}

				if (Actor.InteractionQueue.HasInteractionOfType(Singleton) == true && Actor.InteractionQueue.HasInteraction(this) == false)
				{
					// if we already have a HaveBabyInHospital Interaction then just allow this new interaction if it's the exactly the same instance.
					return false;
				}

				return base.Test();
			}

			/// <summary>
			/// Before the due hour the player may cancel the trip; once the hour reaches
			/// kHoursOfPregnancy they cannot.
			/// </summary>
			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);

				// hospital birth can only be cancelled before the baby is due.
				CancellableByPlayer = Actor.SimDescription.Pregnancy.mHourOfPregnancy < kHoursOfPregnancy;
			}

			// Code that is run before the Sim has "entered" the hospital rabbit hole.
			protected override bool BeforeEnteringRabbitHole()
			{
				// Don't allow people to cancel this anymore.
				CancellableByPlayer = false;

				// The dad's own trip below depends on BabyShouldBeBorn still being false, so a
				// birth that is already due goes ahead without sending him ahead.
				mDad = Actor.SimDescription.Pregnancy.mDad;

				bool dadPrecedesMom = true;
				if (mDad != null && !mDad.HasBeenDestroyed && !BabyShouldBeBorn)
				{
					// only allow dad to proceed if the baby should not be born (this means the parent went to the hospital without the dad)
					Relationship relationship = Relationship.Get(Actor, mDad, false);
					if (relationship == null || relationship.LTR.Liking < kLikingGateToGoToHospital)
					{
						dadPrecedesMom = false;
					}

					if (dadPrecedesMom == true)
					{
						SendToHospital(mDad);
					}
				}

				// Every follower gets its own GoToHospital, except a dad who was already sent
				// above, so nobody is queued twice. A dad held back by the liking gate is still
				// sent if he is a follower.
				if (HasFollowers())
				{
					List<Sim> followers = SimFollowers;
					foreach (Sim a in followers)
					{
						if (a == mDad && dadPrecedesMom == true)
						{
							// already handled dad, so skip on followers.
						}
						else
						{
							SendToHospital(a);
						}
					}
				}

				return base.BeforeEnteringRabbitHole();
			}

			private void SendToHospital(Sim s)
			{
				// Each trip is queued at Pregnancy priority, not autonomous, cancellable by the
				// player, and points back to this instance.
				GoToHospital goToHospital = GoToHospital.Singleton.CreateInstance(this.Target, s, new InteractionPriority(InteractionPriorityLevel.Pregnancy), false, true) as GoToHospital;
				goToHospital.HaveBabyInst = this;
				s.InteractionQueue.Add(goToHospital);
			}

			protected override bool InRabbitHole()
			{
				// Polls in default wait slices. Apart from a script cancel, the only way out is a
				// due birth where the dad is absent, is not currently running GoToHospital, or is
				// already one of the followers.
				while (Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, ExitReason.CanceledByScript) == false)
				{
					if (BabyShouldBeBorn == true)
					{
						if (mDad == null
							|| mDad.CurrentInteraction is GoToHospital == false // dad has arrived
							|| (SimFollowers != null && SimFollowers.Contains(mDad) == true) // dad is one of the followers.
						)
						{
							break;
						}
					}
				}

				// A script cancel before the birth is due abandons the delivery. Once the birth is
				// due, even a cancelled wait falls through to delivery.
				if (BabyShouldBeBorn == false && Actor.HasExitReason(ExitReason.CanceledByScript) == true)
				{
					// cancelled
					return false;
				}

				Pregnancy pregnancy = Actor.SimDescription.Pregnancy;
				// For a selectable mother, saving is disabled and newborns are created with
				// yielding allowed. Otherwise yielding is turned off around creation, and the
				// finally block turns it back on even if creation throws.
				bool reEnableSave = Actor.IsSelectable;
				if (reEnableSave)
				{
					Gameflow.Singleton.DisableSave(this, "Gameplay/ActorSystems/Pregnancy:DisableSave");

					// homeBirth is false here, so CreateNewborns does not hide the babies.
					// interactive follows whether the mother is selectable.
					mNewborns = pregnancy.CreateNewborns(kBonusMoodPointsForHospitalBirth, reEnableSave, false);
				}
				else
				{
					try
					{
						Simulator.YieldingDisabled = true;

						mNewborns = pregnancy.CreateNewborns(kBonusMoodPointsForHospitalBirth,
							                                 reEnableSave, false);
					}
					finally
					{
						Simulator.YieldingDisabled = false;
					}
				}

				// The visual pregnancy is cleared, which also clears the description's pregnancy, so
				// the pregnancy read above completes it.
				Actor.SimDescription.SetPregnancy(0); // now baby is all delivered clear out the pregnancy.

				// The followers present at this moment get the new-baby buff in PregnancyComplete
				// and are the candidate carriers below.
				List<Sim> followers = SimFollowers;
				pregnancy.PregnancyComplete(mNewborns, followers);

				// Yields one simulator tick before the babies are handed out.
				Simulator.Sleep(0);

				// //////////////
				// baby handling
				// //////////////
				// get list of people who can possibly hold a baby.
				List<Sim> carriers = new List<Sim>();
				// The mother is always the first carrier, so a single baby goes to her.
				carriers.Add(Actor);
				if (followers != null)
				{
					foreach (Sim follower in followers)
					{
						if (follower.SimDescription.TeenOrAbove == false)
						{
							// only teens and above should carry their baby home
						}
						else if (follower.GetObjectInRightHand() != null)
						{
							// they have something in their hand already
						}
						else
						{
							carriers.Add(follower);
						}
					}
				}

				// With a free carrier for every baby, babies go out in list order. Twins with the
				// mother and one free-handed teen follower go to those two; triplets with only
				// those two carriers go into a basket.
				if (mNewborns.Count <= carriers.Count)
				{
					// Each parent carries their own child.
					for (int i = 0; i < mNewborns.Count; i++)
					{
						Sim person = carriers[i];
						Sim newborn = mNewborns[i];

						// The carrier's posture is saved and cleared while the newborn's
						// placeholder starts, then restored after CarryChild.
						Posture personPosture = person.Posture;

						// unregister the posture so they are free to become the pregnancy interaction.
						person.Posture = null;

						// The newborn runs a hidden placeholder that targets its carrier. The loop
						// sleeps until the placeholder is the newborn's current interaction or has
						// left its queue, and then CarryChild takes over.
						InteractionInstance placeholder = PregnancyPlaceholderInteraction.Singleton.CreateInstance(person, newborn, new InteractionPriority(InteractionPriorityLevel.Zero), false, false);
						newborn.InteractionQueue.Add(placeholder);
						while (newborn.CurrentInteraction != placeholder && newborn.InteractionQueue.HasInteraction(placeholder) == true)
						{
							Simulator.Sleep(0);
						}

						ChildUtils.CarryChild(person, newborn, false);

						// re-register the posture
						person.Posture = personPosture;

						// Each carried newborn becomes a follower, so AfterExitingRabbitHole takes
						// it home with the group.
						AddFollower(mNewborns[i]);
					}
				}
				else
				{
					// not enough carriers, put the babies in a basket
					BabyBasket basket = GlobalFunctions.CreateObject("BabyBasket", Vector3.OutOfWorld, 0, Vector3.UnitZ) as BabyBasket;
					// The basket is created out of the world, filled, and put in the mother's
					// hands. AfterExitingRabbitHole later finds it in her right hand.
					basket.AddBabiesToBasket(mNewborns);

					CarrySystem.EnterWhileHolding(Actor, basket);
					CarrySystem.VerifyAnimationParent(basket, Actor);
				}

				if (Actor.IsSelectable)
				{
					// do this after ChildUtils.CarryChild - each Sim will get a new clone
					OccultImaginaryFriend.DeliverDollToHousehold(mNewborns);
				}

				return true;
			}

			/// <summary>
			/// Queues the trip home as continuations: GoHome with the chosen followers,
			/// GoInsideLot, and, when a basket is held, a put-down followed by one pickup per baby.
			/// </summary>
			protected override bool AfterExitingRabbitHole()
			{
				// Null when the babies were carried one by one instead of in a basket.
				BabyBasket basket = Actor.GetObjectInRightHand() as BabyBasket;

				// now carry everyone back home
				GoHome goHome = GoHome.Singleton.CreateInstance(Actor.LotHome, Actor, GetPriority(), false, false) as GoHome;
				if (SimFollowers != null)
				{
					goHome.SimFollowers = new List<Sim>();
					foreach (Sim follower in SimFollowers)
					{
						// Followers who share the mother's home lot always go along. Others need a
						// relationship with liking of at least kLikingToGoHomeWithMother, and
						// those kept are greeted onto her lot first.
						if (follower.LotHome != Actor.LotHome)
						{
							Relationship relationship = Relationship.Get(Actor, follower, false);
							if (relationship == null || relationship.LTR.Liking < kLikingToGoHomeWithMother)
							{
								// don't allow followers with low liking.
								continue;
							}
							follower.GreetSimOnLot(Actor.LotHome);
						}
						goHome.SimFollowers.Add(follower);
					}
				}
				Actor.InteractionQueue.PushAsContinuation(goHome, true);


				GoInsideLot goInside = GoInsideLot.Singleton.CreateInstance(Actor.LotHome, Actor, GetPriority(), false, false) as GoInsideLot;
				Actor.InteractionQueue.PushAsContinuation(goInside, true);

				if (basket != null)
				{
					PutDownBabyBasket putDownBabyBasket = PutDownBabyBasket.Singleton.CreateInstance(basket, Actor, GetPriority(), false, false) as PutDownBabyBasket;
					Actor.InteractionQueue.PushAsContinuation(putDownBabyBasket, true);

					// Adds one PickUpOneBabyFromBasket per baby still in the basket, all targeting
					// this basket.
					SetupPickUpBabiesInBasket(Actor, basket, GetPriority(), false, false);
				}

				return base.AfterExitingRabbitHole();
			}

			/// <summary>
			/// Runs on every exit path. If the birth was due but no newborns exist, HaveTheBaby is
			/// re-scheduled through a persisted alarm on the mother.
			/// </summary>
			public override void Cleanup()
			{
				if (BabyShouldBeBorn == true)
				{
					if (mNewborns == null)
					{
						// baby should be born but it wasn't delivered, reschedule for 1 minute from now !
						Actor.AddAlarm(1, TimeUnit.Minutes,
							Actor.SimDescription.Pregnancy.HaveTheBaby, "Re-have the baby.", AlarmType.AlwaysPersisted);
					}
				}

				// Set here rather than right after delivery, so followers waiting inside are
				// released even when the delivery failed.
				BabyBorn = true;

				//Re-enable saving
				Gameflow.Singleton.EnableSave(this);

				base.Cleanup();
			}
		}

		/// <summary>
		/// Hidden filler that keeps a newborn occupied, targeting its carrier, while
		/// ChildUtils.CarryChild pairs the two. It only waits until an exit reason or the social
		/// sync give-up time.
		/// </summary>
		public class PregnancyPlaceholderInteraction : Interaction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, PregnancyPlaceholderInteraction>, IOverridesAgeTests
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "BabyHold (Hidden)";
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				public SpecialCaseAgeTests GetSpecialCaseAgeTests()
				{
					return SpecialCaseAgeTests.None;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
				Hidden = true;
			}

			protected override bool Run()
			{
				// Returns true however the wait ends; the carrier side does not check how it
				// ended.
				Actor.WaitForExitReason(SocialInteraction.kSocialSyncGiveupTime, ExitReason.Default);
				return true;
			}
		}

		// normal situation
		public class HaveBabyHome : Interaction<Sim, Lot>
		{
			/// <summary>
			/// Home birth for a Sim with BabyIsComing on a lot owned by their own household. It
			/// moves the Sim onto the lot or out of a pool, creates hidden newborns, and pushes one
			/// InternalHaveBabyHome per baby that all share one state machine.
			/// </summary>
			private sealed class Definition : InteractionDefinition<Sim, Lot, HaveBabyHome>, IUsableDuringBirthSequence, IUsableDuringFire
			{
				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.Household == a.Household && a.BuffManager.HasElement(BuffNames.BabyIsComing);
				}
			}

			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_baby");

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Stays null if GetNewBorns never ran. Cleanup uses null to detect a birth that did
			/// not happen.
			/// </summary>
			public List<Sim> mNewborns;

			protected override bool Run()
			{
				// Getting home falls back in steps: route near a point inside the lot; if that
				// fails, place at a good location near it; if that also fails or the spot is not
				// routable, AttemptToPutInSafeLocation. A lot with no inside point ends the birth.
				if (Actor.LotCurrent != Target)
				{
					// sometimes they sims aren't actually at home, force them home right away
					Vector3 homePoint = World.LotGetPtInside(Target.LotId);
					if (homePoint == Vector3.Invalid)
					{
						return false;
					}
					if (Actor.RouteToPointRadius(homePoint, 3.0f) == false)
					{
						if (GlobalFunctions.PlaceAtGoodLocation(Actor, new World.FindGoodLocationParams(homePoint), false) == false
						    || Actor.IsPointInLotSafelyRoutable(Target, Actor.Position) == false)
						{
							Actor.AttemptToPutInSafeLocation(true);
						}
					}
				}

				// If swimming, use a Teleport interaction to get out of the pool
				if (Actor.Posture is SwimmingInPool)
				{
					SwimmingInPool pool = Actor.Posture as SwimmingInPool;
					// Routing to the pool edge is tried first. Only if that fails is the swim
					// posture popped and the Sim teleported to a point near the front door. If the
					// teleport throws, the position is set directly, and the teleport is cleaned
					// up either way.
					if (pool.ContainerPool.RouteToEdge(Actor) == false)
					{
						if (Actor.BridgeOrigin != null)
						{
							Actor.BridgeOrigin.MakeRequest();
						}
						Actor.PopPosture();
						IGameObject dest = null;
						Actor.FindRoutablePointInsideNearFrontDoor(Actor.Household.LotHome, out dest);
						Vector3 actorPos = dest.Position;
						Terrain.TeleportMeHere tele = Terrain.TeleportMeHere.Singleton.CreateInstance(Terrain.Singleton, Actor, new InteractionPriority(InteractionPriorityLevel.Pregnancy), false, false) as Terrain.TeleportMeHere;
						tele.SetAndReserveDestination(dest);
						try
						{
							tele.RunInteractionWithoutCleanup();
						}
						catch
						{
							Actor.SetPosition(actorPos);
						}
						finally
						{
							tele.Cleanup();
						}
						Actor.LoopIdle();
					}
				}

				// Newborns are created hidden (homeBirth is true) before the state machine exists.
				// InternalHaveBabyHome reveals each one after its animation.
				GetNewBorns();

				AcquirePregnancyStateMachine();
				mCurrentStateMachine.SetActor("x", Actor);

				// Each newborn gets a forced Parent_Dependant relationship with the actor and its
				// own delivery interaction. BabyIndex runs 1..count, and all share
				// mCurrentStateMachine.
				int count = mNewborns.Count;
				for (int index = 0; index < count; ++index)
				{
					Sim newborn = mNewborns[index];

					Relationship parentDependantRelationship = Relationship.Get(Actor, newborn, true);
					parentDependantRelationship.LTR.ForceChangeState(LongTermRelationshipTypes.Parent_Dependant);

					// Any BridgeOrigin on the newborn is requested and then cleared before its
					// delivery animation.
					if (newborn.BridgeOrigin != null)
					{
						newborn.BridgeOrigin.MakeRequest();
						newborn.BridgeOrigin = null;
					}
					// Created with the newborn as target and this interaction's priority, autonomy
					// and cancellability.
					InternalHaveBabyHome interaction = InternalHaveBabyHome.Singleton.CreateInstance(newborn, Actor, GetPriority(), Autonomous, CancellableByPlayer) as InternalHaveBabyHome;
					interaction.TotalCount = count;
					interaction.BabyIndex = index + 1;
					interaction.mCurrentStateMachine = mCurrentStateMachine;
					Actor.InteractionQueue.PushAsContinuation(interaction, true);

				}

				TryDeliverImaginaryFriend();
				return true;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, 0), ThumbnailSize.Medium);
			}

			/// <summary>
			/// Male actors carry MalePregnancy; on success InternalHaveBabyHome removes that buff,
			/// so here it is removed only when nothing was born. For others, newborns complete the
			/// pregnancy with no followers unless the actor was destroyed; with no newborns,
			/// HaveTheBaby is re-scheduled.
			/// </summary>
			public override void Cleanup()
			{
				if (Actor.IsMale == true)
				{
					if (mNewborns == null || mNewborns.Count == 0)
					{
						// remove pregnancy buff !
						Actor.BuffManager.RemoveElement(BuffNames.MalePregnancy);
					}
				}
				else
				{
					if (mNewborns != null)
					{
						if (!Actor.HasBeenDestroyed)
						{
							Actor.SimDescription.Pregnancy.PregnancyComplete(mNewborns, null);
						}
					}
					else
					{
						// baby should be born but it wasn't delivered, reschedule for 1 minute from now !
						Actor.AddAlarm(1, TimeUnit.Minutes,
							Actor.SimDescription.Pregnancy.HaveTheBaby, "Re-have the baby.", AlarmType.AlwaysPersisted);
					}
				}
				// Saving was disabled in GetNewBorns for a selectable actor and is re-enabled on
				// every exit.
				Gameflow.Singleton.EnableSave(this);
				base.Cleanup();
			}

			/// <summary>
			/// Overridable. It uses the same save and yield handling as the hospital birth, but
			/// with no mood bonus and homeBirth true, so every newborn starts fully hidden.
			/// </summary>
			protected virtual void GetNewBorns()
			{
				Pregnancy pregnancy = Actor.SimDescription.Pregnancy;

				bool reEnableSave = Actor.IsSelectable;
				if (reEnableSave)
				{
					Gameflow.Singleton.DisableSave(this, "Gameplay/ActorSystems/Pregnancy:DisableSave");

					mNewborns = pregnancy.CreateNewborns(0, reEnableSave, true);
				}
				else
				{
					try
					{
						Simulator.YieldingDisabled = true;
						mNewborns = pregnancy.CreateNewborns(0,
							                                 reEnableSave, true);
					}
					finally
					{
						Simulator.YieldingDisabled = false;
					}
				}
			}

			/// <summary>
			/// Overridable hook that supplies the state machine shared by every
			/// InternalHaveBabyHome.
			/// </summary>
			protected virtual void AcquirePregnancyStateMachine() 
			{
				mCurrentStateMachine = StateMachineClient.Acquire(Actor, "Pregnancy");
			}

			/// <summary>
			/// Overridable. It delivers the doll only when the actor is selectable.
			/// </summary>
			protected virtual void TryDeliverImaginaryFriend() 
			{
				if (Actor.IsSelectable == true)
				{
					OccultImaginaryFriend.DeliverDollToHousehold(mNewborns);
				}
			}
		}

		// each newborn has their own interaction created for them and does their own animation to handle the loop
		private sealed class InternalHaveBabyHome : Interaction<Sim, Sim>
		{
			/// <summary>
			/// Delivery of one baby, run by the birthing Sim with the newborn as target. It plays
			/// HaveBaby, shrinks the bump by one share, reveals the baby and puts it in the
			/// parent's arms.
			/// </summary>
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, InternalHaveBabyHome>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString("Gameplay/Core/Lot/HaveBabyHome:InteractionName");
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_baby");

			/// <summary>
			/// BabyIndex is 1-based and TotalCount is the number of newborns. Both are set by
			/// HaveBabyHome before pushing.
			/// </summary>
			public int TotalCount;
			public int BabyIndex;

			protected override bool Run()
			{
				// Male actors disable saving for each baby here; a female actor's save was already
				// disabled in GetNewBorns.
				if (Actor.IsMale)
				{
					Gameflow.Singleton.DisableSave(this, "Gameplay/ActorSystems/Pregnancy:DisableSave");
				}

				// Binds the newborn as actor y on the shared state machine before entering it.
				mCurrentStateMachine.SetActor("y", Target);
				mCurrentStateMachine.EnterState("x", "Enter");

				if (Actor.IsMale)
				{
					// For a male actor, the MalePregnancy buff is dropped when the animation
					// raises the script event registered here.
					AddOneShotScriptEventHandler(200u, EventCallbackRemovePregnancyBuff);
				}

				AnimateSim("HaveBaby");
				// The remaining bump is 1 - BabyIndex/TotalCount. Twins leave 0.5 then 0; triplets
				// leave about 0.667, 0.333, then 0.
				Actor.SimDescription.SetPregnancy(1f - (float)BabyIndex / TotalCount);
				AnimateSim("Exit");

				// The baby was created fully hidden for the home birth and becomes visible only
				// after its animation.
				Pregnancy.MakeBabyVisible(Target);
				ChildUtils.CarryChild(Actor, Target, true);
				return true;
			}

			/// <summary>
			/// If the actor's posture container is not the baby, the carry did not take. The baby
			/// is then unparented and passed to AttemptToPutInSafeLocation.
			/// </summary>
			public override void Cleanup()
			{
				// make sure the baby is not left parented to the actor in a bad state.
				if (Actor.Posture != null && Actor.Posture.Container != Target)
				{
					Target.UnParent();
					Target.AttemptToPutInSafeLocation(true);
				}

				// The male path sends its own kHadBaby event with no dad or pregnancy. It adds a
				// boy or girl buff and enables aging only when the baby shares the actor's
				// household; otherwise it queues PutDownChild with ReturnAlienBaby as a callback.
				if (Actor.IsMale == true)
				{
					Gameflow.Singleton.EnableSave(this);
					Actor.BuffManager.RemoveElement(BuffNames.MalePregnancy);
					Audio.StartObjectSound(Actor.ObjectId, "sting_baby_born_alien", false);

					// Trigger baby born event for those listening.
					List<Sim> newComers = new List<Sim>();
					newComers.Add(Target);
					EventTracker.SendEvent(new PregnancyEvent(EventTypeId.kHadBaby, Actor, null, null, newComers));

					if (Actor.Household == Target.Household)
					{
						Tutorialette.TriggerLesson(Lessons.Babies, Actor);
						BuffNames buff = Target.IsMale == true ? BuffNames.ItsABoy : BuffNames.ItsAGirl;
						Actor.BuffManager.AddElement(buff, Origin.FromNewBaby);

						Target.SimDescription.PushAgingEnabledToAgingManager();

					}
					else
					{
						InteractionInstance putDown =
							PutDownChild.Singleton.CreateInstanceWithCallbacks(Target, Actor, new InteractionPriority(InteractionPriorityLevel.Pregnancy), false, false, null, ReturnAlienBaby, null);
						Actor.InteractionQueue.AddNext(putDown);
					}
				}
				else if (BabyIndex == TotalCount && !Actor.HasBeenDestroyed)
				{
					// this is a mom and we are completely done
					Actor.SimDescription.SetPregnancy(0); // now baby is all delivered clear out the pregnancy.
				}

				base.Cleanup();
			}

			// dad has delivered the Alien, now return to its owner
			void ReturnAlienBaby(Sim sim, float x)
			{
				// Queues the baby's own return interaction next, with the baby as both actor and
				// target.
				InteractionInstance giveBabyBack = AlienUtils.ReturnAlienBaby.Singleton.CreateInstance(Target, Target, new InteractionPriority(InteractionPriorityLevel.Pregnancy), false, false);
				Target.InteractionQueue.AddNext(giveBabyBack);
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, 0), ThumbnailSize.Medium);
			}

			/// <summary>
			/// Registered as a one-shot handler in Run, so it fires once at most for this delivery.
			/// </summary>
			void EventCallbackRemovePregnancyBuff(StateMachineClient sender, IEvent evt)
			{
				Actor.BuffManager.RemoveElement(BuffNames.MalePregnancy);
			}
		}

		// baby handling
		public sealed class HaveLitter : Interaction<Sim, Core.Lot>
		{
			/// <summary>
			/// Pet birth. The mother goes home, moves near the human she likes most, and enters a
			/// species jig if one fits. She then loops a lie-down; SpawnOffspring runs once during
			/// the loop and reveals the litter.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Index 0 is the minimum and index 1 the maximum radius passed to
			/// RouteToDynamicObjectRadius.
			/// </summary>
			[Tunable, TunableComment("The range the pregnant pet will route to the highest rel sim in the household.")]
			private static float[] kRouteToHighRelSimRange = new float[] { 1.0f, 5.0f };

			/// <summary>
			/// Separate random draws in this range set the newborn's liking toward the mother and
			/// toward the dad.
			/// </summary>
			[Tunable, TunableComment("A liking will be randomly selected between these two values to update the liking between newborn pet and parent.")]
			private static float[] kInitialChildParentRelLikingRange = new float[] { 25.0f, 50.0f };

			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("iq_petbaby");

			/// <summary>
			/// Jig object names by species. Any species not matched in Run gets no jig and lies on
			/// the floor.
			/// </summary>
			const string kCatPregnancyJigName    = "catPregnantJig";
			const string kLittleDogPregnancyJigName    = "smallDogPregnantJig";
			const string kLargeDogPregnancyJigName    = "dogPregnantJig";
			const string kHorsePregnancyJigName    = "horsePregnantJig";
			/// <summary>
			/// Containment slots filled in order, one per newborn placed in the jig.
			/// </summary>
			static Slot[] kPregnancyJigContainmentSlots = new Slot[]{ (Slot)2820733094u, 
				(Slot)2820733095u, (Slot)2820733092u, (Slot)2820733093u };

			/// <summary>
			/// The birth loop ends with ExitReason.Finished once its lifetime exceeds this.
			/// BabyPetLieDown lies down for this minus kDistressLengthBeforeSpawnNewborns.
			/// </summary>
			[Tunable, TunableComment("How long the mother will play the distressed animation in total before stopping being distressed. For dogs and cats, this is how long they will stay lying down.")]
			public static float kDistressTotalLength = 10;

			private sealed class Definition : InteractionDefinition<Sim, Core.Lot, HaveLitter>, IUsableDuringBirthSequence, IUsableDuringFire
			{
				protected override bool Test(Sim a, Core.Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Any non-human of the lot's household passes. Unlike the human births, there
					// is no BabyIsComing check.
					return target.Household == a.Household && !a.IsHuman;
				}
			}

			/// <summary>
			/// With 4 and 10, SpawnOffspring runs on the first tick past 4 and the loop ends past
			/// 10, so jig newborns lie down for 6.
			/// </summary>
			[Tunable, TunableComment("How long we have mother distress before we spawn the newborns. Less than kGiveBirthDistressLoopLength.")]
			public static float kDistressLengthBeforeSpawnNewborns = 4;

			/// <summary>
			/// Filled in Run for a selectable mother, otherwise inside SpawnOffspring. Cleanup
			/// treats null as a litter that was not delivered.
			/// </summary>
			private List<Sim> mOffspring = null;
			/// <summary>
			/// Keeps SpawnOffspring to a single call across the many loop ticks.
			/// </summary>
			private bool bHasSpawnedOffspring = false;

			/// <summary>
			/// Null when the species has no jig, or when the jig could not be placed or reached. In
			/// that case newborns are placed on the floor.
			/// </summary>
			private SocialJigOnePerson mPetPregnancyJig = null;

			/* Every second of giving birth loop */
			private void GiveBirthLoopFunc(StateMachineClient smc, Interaction<Sim,Core.Lot>.LoopData loopData)
			{
				// Runs on each loop tick. Spawning and finishing depend only on the loop's elapsed
				// lifetime.
				if (!bHasSpawnedOffspring && loopData.mLifeTime > kDistressLengthBeforeSpawnNewborns)
				{
					bHasSpawnedOffspring = true;
					SpawnOffspring();
				}

				if (loopData.mLifeTime > kDistressTotalLength)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}

			protected override bool Run()
			{
				// Find a route-able point inside the lot to give birth
				if (Actor.LotCurrent != Target)
				{
					Vector3 homePoint = World.LotGetPtInside(Target.LotId);
					if (homePoint == Vector3.Invalid)
					{
						return false;
					}
					if (Actor.RouteToPointRadius(homePoint, 3.0f) == false)
					{
						if (GlobalFunctions.PlaceAtGoodLocation(Actor, new World.FindGoodLocationParams(homePoint), false) == false
						    || Actor.IsPointInLotSafelyRoutable(Target, Actor.Position) == false)
						{
							Actor.AttemptToPutInSafeLocation(true);
						}
					}
				}

				// Stay close to highest-liking Sim in the household
				Sim highestLikingSim = null;
				// Starts at negative infinity, so any awake, at-home human with an existing
				// relationship qualifies, even with negative liking.
				float highestLiking = float.NegativeInfinity;

				foreach (Sim householdMember in Actor.Household.Sims)
				{
					if (householdMember.IsHuman == true)
					{
						if (householdMember.IsAtHome == true && householdMember.IsSleeping == false)
						{
							Relationship householdMemberRelationship = Relationship.Get(Actor, householdMember, false);
							if (householdMemberRelationship != null && householdMemberRelationship.LTR.Liking > highestLiking)
							{
								highestLikingSim = householdMember;
								highestLiking = householdMemberRelationship.LTR.Liking;
							}
						}
					}
				}

				if (highestLikingSim != null)
				{
					// The route result is ignored; birth proceeds wherever the mother ends up.
					Actor.RouteToDynamicObjectRadius(highestLikingSim, kRouteToHighRelSimRange[0], kRouteToHighRelSimRange[1], null, Route.RouteOption.RouteIndoors);
				}

				// Initial animation setup - either in a jig, or on the floor
				string pregnancyJigToLoad = null;

				switch (Actor.SimDescription.Species) 
				{
					case CASAgeGenderFlags.Cat:
						pregnancyJigToLoad = kCatPregnancyJigName;
						break;
					case CASAgeGenderFlags.LittleDog:
						pregnancyJigToLoad = kLittleDogPregnancyJigName;
						break;
					case CASAgeGenderFlags.Dog:
						pregnancyJigToLoad = kLargeDogPregnancyJigName;
						break;
					case CASAgeGenderFlags.Horse:
						pregnancyJigToLoad = kHorsePregnancyJigName;
						break;
					default:
						break;
				};

				// The jig is created out of the world and registered to the mother. If no nearby
				// location fits it, or she cannot route into it, it is destroyed and the floor is
				// used.
				if (pregnancyJigToLoad != null)
				{
					mPetPregnancyJig = GlobalFunctions.CreateObjectOutOfWorld(pregnancyJigToLoad, ProductVersion.EP5) as SocialJigOnePerson;

					if (mPetPregnancyJig != null)
					{
						mPetPregnancyJig.RegisterParticipants(Actor, null);

						Vector3 position = Actor.Position;
						Vector3 forward = Actor.ForwardVector;

						if (GlobalFunctions.FindGoodLocationNearby(mPetPregnancyJig, ref position, ref forward))
						{
							mPetPregnancyJig.SetPosition(position);
							mPetPregnancyJig.SetForward(forward);
							mPetPregnancyJig.AddToWorld();

							Route routeToJiggy = mPetPregnancyJig.RouteToJigA(Actor);

							if (!Actor.DoRoute(routeToJiggy))
							{
								mPetPregnancyJig.Destroy();
								mPetPregnancyJig = null;
							}
						} 
						else
							{
								mPetPregnancyJig.Destroy();
								mPetPregnancyJig = null;
							}
					}
				}
			
				// Do a lie down before having babys
				StandardEntry();			
				// Commodity updates start before the GiveBirth state machine is entered and end in
				// StandardExit.
				BeginCommodityUpdates();
				EnterStateMachine("GiveBirth", "Enter", "x");	

				AnimateSim("LieDown");

				// For a selectable mother the litter is created here, before the loop, with saving
				// disabled. Each newborn is marked never-selectable until SpawnOffspring or
				// Cleanup clears that flag.
				if (Actor.IsSelectable)
				{
					// Save should be disabled during pet baby creation
					Gameflow.Singleton.DisableSave(this, "Gameplay/ActorSystems/PetPregnancy:DisableSave");
					mOffspring = Actor.SimDescription.Pregnancy.CreateNewborns(0f, true, true);

					// Create the new offspring.
					int containmentSlotIndex = 0;
					foreach (Sim newborn in mOffspring)
					{
						newborn.SimDescription.IsNeverSelectable = true;

						if (mPetPregnancyJig != null)
						{
							// Put the newborn pets in the jig properly
							Slot petFixtureSlot = kPregnancyJigContainmentSlots[containmentSlotIndex++];

							newborn.SetPosition(mPetPregnancyJig.GetPositionOfSlot(petFixtureSlot));
							newborn.SetForward(mPetPregnancyJig.GetForwardOfSlot(petFixtureSlot));

							InteractionInstance babyPetLieDown = BabyPetLieDown.Singleton.CreateInstance(newborn, newborn,
								                                                                              new InteractionPriority(
									                                                                              InteractionPriorityLevel.Autonomous), true, true);
							babyPetLieDown.Hidden = true;
							newborn.InteractionQueue.AddNext(babyPetLieDown);
						}
						else
						{
							// Put the newborn pets in the world
							World.FindGoodLocationParams myParams = new World.FindGoodLocationParams(Actor.Position);
							myParams.RequiredRoomID = Actor.RoomId;
							// Floor placement falls back in steps: a good location in the mother's
							// room, then AttemptToPutInSafeLocation, then the mother's own
							// position.
							if (GlobalFunctions.PlaceAtGoodLocation(newborn, myParams, false) == false || newborn.IsPointInLotSafelyRoutable(newborn.LotCurrent, newborn.Position) == false)
							{
								if (newborn.AttemptToPutInSafeLocation(true) == false)
								{
									// if no safe place is found then force the baby to mom's position.
									newborn.SetPosition(Actor.Position);
								}
							}
						}
					}

					Gameflow.Singleton.EnableSave(this);
				}

				// Loop until the mother has "recovered"

				bool result = DoLoop(ExitReason.Finished, GiveBirthLoopFunc, mCurrentStateMachine);

				// Plays Exit after the loop however it ended, before StandardExit.
				AnimateSim("Exit");

				// Standard Exit

				StandardExit();

				return result;
			}

			/// <summary>
			/// Runs once from the loop. A selectable mother gets selection, camera focus, a
			/// celebration event and a sting, using newborns already made in Run; otherwise
			/// newborns are created now with yielding off. It then clears the pet pregnancy, shows
			/// a notification, sets liking, and reveals each baby with an effect.
			/// </summary>
			private void SpawnOffspring()
			{
				Pregnancy pregnancy = Actor.SimDescription.Pregnancy;
				Sim dad = pregnancy.Dad;
				bool spawnCelebration = Actor.IsSelectable;

				if (spawnCelebration)
				{
					// pick the mom and focus on her.
					PlumbBob.SelectActor(Actor);

					Camera.LerpParams camera = PetPregnancy.kShowPetPregnancyCameraLerp;
					Camera.FocusOnSim(Actor, camera.Zoom, camera.Pitch, camera.Time, true, false);

					// Kitten buff and origin are the defaults. Horses switch both, while dog
					// species switch only the buff.
					BuffNames buff = BuffNames.NewKittensHuman;
					Origin origin = Origin.FromNewLitter;
					if (Actor.IsHorse)
					{
						buff = BuffNames.NewFoalHuman;
						origin = Origin.FromNewFoal;
					}
					else if(Actor.IsADogSpecies)
					{
						buff = BuffNames.NewPuppiesHuman;
					}

					PetPregnancy.ReactToPetBirthHelper reactHelper = new PetPregnancy.ReactToPetBirthHelper(buff, origin, Actor.Household.HouseholdId);
					new Sim.Celebrate.Event(Actor, null, PetPregnancy.kHadLitterCelebrationWitnessTuning,
						PetPregnancy.kHadLitterCelebrationBroadcasterParams,
						null,
						new Callback(reactHelper.OnLitterCelebrationStarted));

					Audio.StartObjectSound(Actor.ObjectId, "sting_pet_baby_born", false);
				}
				else
				{
					// Create Offspring.
					try
					{
						Simulator.YieldingDisabled = true;
						mOffspring = pregnancy.CreateNewborns(0f, false, true);
					}
					finally
					{
						Simulator.YieldingDisabled = false;
					}
				}

				// Pet pregnancy status is cleared here, before Cleanup completes the pregnancy.
				Actor.SimDescription.SetPetPregnant(false);

				// Show TNS
				String visualString = "ep5birthfoalconfetti";

				// Cats and dog species choose a single or litter notification by count. Any other
				// species shows none and keeps the foal effect.
				int numberOfPuppiesKittens = mOffspring.Count;
				if (Actor.IsCat)
				{
					if (numberOfPuppiesKittens == 1)
					{
						Actor.ShowTNSIfSelectable(TNSNames.PetPregnancyCatSingleKittenTNS, null, Actor, Actor);
					}
					else
					{
						Actor.ShowTNSIfSelectable(TNSNames.PetPregnancyCatHadLitterTNS, null, Actor, Actor, numberOfPuppiesKittens);
					}

					visualString = "ep5birthkittenconfetti";
				}
				else if(Actor.IsADogSpecies)
				{
					if (numberOfPuppiesKittens == 1)
					{
						Actor.ShowTNSIfSelectable(TNSNames.PetPregnancyDogSinglePuppyTNS, null, Actor, Actor);
					}
					else
					{
						Actor.ShowTNSIfSelectable(TNSNames.PetPregnancyDogHadLitterTNS, null, Actor, Actor, numberOfPuppiesKittens);
					}

					visualString = "ep5birthpuppyconfetti";
				}

				foreach (Sim newborn in mOffspring)
				{
					// set initial rel values
					Relationship parentRelationship = Relationship.Get(Actor, newborn, true);
					// Mother's liking is always set. The dad's is set only when the pregnancy
					// still holds a dad Sim.
					parentRelationship.LTR.UpdateLiking(RandomUtil.GetFloat(kInitialChildParentRelLikingRange[0], kInitialChildParentRelLikingRange[1]));
					if (dad != null)
					{
						Relationship dadRelationship = Relationship.Get(dad, newborn, true);
						if (dadRelationship != null)
						{
							dadRelationship.LTR.UpdateLiking(RandomUtil.GetFloat(kInitialChildParentRelLikingRange[0], kInitialChildParentRelLikingRange[1]));
						}
					}

					// For a selectable mother each newborn becomes selectable here. Cleanup also
					// clears the flag for every surviving newborn.
					if (spawnCelebration)
					{
						// add to selectable
						newborn.SimDescription.IsNeverSelectable = false;
					}

					MakeBabyVisible(newborn);
					VisualEffect babyShenanigans = VisualEffect.Create(visualString);
					// The effect is placed at the newborn's spine joint, facing opposite the
					// newborn's forward vector.
					babyShenanigans.SetPosAndOrient(Slots.GetPositionOfSlot(newborn.ObjectId, (uint)Sim.FXJoints.Spine0), -newborn.ForwardVector, Slots.GetUpOfSlot(newborn.ObjectId, Sim.FXJoints.Spine0));
					babyShenanigans.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
				}
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5)), ThumbnailSize.Medium);
			}

			/// <summary>
			/// Destroys any jig. If newborns exist, survivors are revealed and the pregnancy is
			/// completed unless the mother was destroyed; with no newborns, HaveTheBaby is
			/// re-scheduled in a minute.
			/// </summary>
			public override void Cleanup()
			{
				if (mPetPregnancyJig != null)
				{
					mPetPregnancyJig.Destroy();
					mPetPregnancyJig = null;
				}

				if (mOffspring != null)
				{
					foreach (Sim newborn in mOffspring)
					{
						if (!newborn.HasBeenDestroyed)
						{
							newborn.SimDescription.IsNeverSelectable = false;
							MakeBabyVisible(newborn);
						}
					}

					if (!Actor.HasBeenDestroyed)
					{
						// null out pregnancy data at this point so the pregnancy buff is removed now
						Actor.SimDescription.Pregnancy.PregnancyComplete(mOffspring, null);
					}
				}
				else
				{
					// baby should be born but it wasn't delivered, reschedule for 1 minute from now !
					Actor.AddAlarm(1, TimeUnit.Minutes,
						Actor.SimDescription.Pregnancy.HaveTheBaby, "Re-have a litter of animal babies.", AlarmType.AlwaysPersisted);
				}

				// Saving is re-enabled on every exit, including after an early failure.
				Gameflow.Singleton.EnableSave(this);
				base.Cleanup();
			}
		}

		// when lying down on the ground from having babies
		private sealed class BabyPetLieDown : Interaction<Sim, Sim>
		{
			/// <summary>
			/// Hidden lie-down for a newborn pet placed in its mother's jig.
			/// </summary>
			[DoesntRequireTuning]
			private sealed class Definition : SoloSimInteractionDefinition<BabyPetLieDown>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(actor.IsFemale, "Gameplay/Abstracts/GameObject/LayDownHere:InteractionName");
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				EnterStateMachine("NewbornLieDown", "Enter", "x");
				AnimateSim("LieDown");

				// Lasts kDistressTotalLength minus kDistressLengthBeforeSpawnNewborns; with the
				// defaults that is 10 - 4 = 6.
				bool loopResult = DoTimedLoop((HaveLitter.kDistressTotalLength - HaveLitter.kDistressLengthBeforeSpawnNewborns));

				AnimateSim("Exit");
				
				return loopResult;
			}
		}

		#endregion

		#region Baby Basket

		/// <summary>
		/// Puts a held basket on the floor at an invisible reserved jig. SnapBasket then aligns it
		/// to the jig's SimB slot, or empties it when no jig exists.
		/// </summary>
		public class PutDownBabyBasket : Interaction<Sim, BabyBasket>
		{
			private sealed class Definition : InteractionDefinition<Sim, BabyBasket, PutDownBabyBasket>
			{
				protected override bool Test(Sim a, BabyBasket target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// A room id of 0 or -1 counts as outside. The Sim then runs GoInsideLot first, on
				// the service situation's lot for a service Sim or on the home lot otherwise.
				if (Actor.RoomId == 0 || Actor.RoomId == -1)
				{
					// get inside before putting the basket down
					Lot lot;
					if (Actor.Service != null)
					{
						ServiceSituation situation = ServiceSituation.FindServiceSituationInvolving(Actor);
						lot = situation.Lot;
					}
					else
					{
						lot = Actor.LotHome;
					}
					GoInsideLot goInside = GoInsideLot.Singleton.CreateInstance(lot, Actor, GetPriority(), false, false) as GoInsideLot;
					goInside.RunInteraction();
				}

				// The jig is stored on the basket, so PickUpOneBabyFromBasket can route to the
				// same spot later.
				Target.mReservedJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigBabyToddler", typeof(BabyBasketSocialJig)) as BabyBasketSocialJig;
				Target.mReservedJig.RegisterParticipants(Actor, null);

				Vector3 position = Actor.Position;
				Vector3 forward = Actor.ForwardVector;
				// If no nearby location fits the jig, it takes the actor's own position and
				// facing.
				if (!GlobalFunctions.FindGoodLocationNearby(Target.mReservedJig, ref position, ref forward))
				{
					position = Actor.Position;
					forward = Actor.ForwardVector;
				}

				Target.mReservedJig.SetPosition(position);
				Target.mReservedJig.SetForward(forward);
				Target.mReservedJig.SetOpacity(0f, 0f);
				Target.mReservedJig.AddToWorld();

				Route route = Target.mReservedJig.RouteToJigA(Actor);
				// The route is followed only when planning succeeded; otherwise the basket is put
				// down where the Sim stands.
				if (route.PlanResult.Succeeded())
				{
					Actor.DoRoute(route);
				}

				Actor.CarryStateMachine.SetParameter("Height", SurfaceHeight.Floor);
				// FinishPutDown calls SnapBasket when the carry animation reaches the given event.
				// Cleanup calls SnapBasket again, which reapplies the same position.
				CarrySystem.FinishPutDown(Actor, Target, SnapBasket, 100u);

				if (Actor.Posture is SimCarryingObjectPosture)
				{
					Actor.Posture = null;
				}

				// Participants are cleared, but the jig stays reserved on the basket for the
				// pickups.
				Target.mReservedJig.ClearParticipants();
				return true;
			}

			public override void Cleanup()
			{
				SnapBasket(null, null);
				base.Cleanup();
			}

			private void SnapBasket(StateMachineClient smc, IEvent evt)
			{
				if (Target.Parent != null)
				{
					Target.UnParent();
				}

				// With no jig, the basket cannot be aligned, so its babies are placed out of it
				// instead.
				if (Target.mReservedJig == null)
				{
					Target.PlaceBabiesFromBasket();
					return;
				}

				Target.SetPosition(Target.mReservedJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
				// The basket faces a quarter turn away from the slot's forward direction.
				Target.SetForward(RotateQuarterTurnClockwise(Target.mReservedJig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB)));
				Target.ResetBindPoseWithRotation();
			}

			private static Vector3 RotateQuarterTurnClockwise(Vector3 vector)
			{
				// Rotates the vector by pi/2 about the Y axis, using a quaternion from Euler
				// angles converted to a matrix.
				return Quaternion.MakeFromEulerAngles(0f, (float)(Math.PI / 2.0), 0f).ToMatrix().TransformVector(vector);
			}
		}

		/// <summary>
		/// One instance per baby, pushed by SetupPickUpBabiesInBasket. The Sim routes to the
		/// basket's jig, lifts the baby and ends its InBabyBasket wait; after the last baby the
		/// basket is destroyed.
		/// </summary>
		public class PickUpOneBabyFromBasket : Interaction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, PickUpOneBabyFromBasket>
			{
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private const string sLocalizationKey = "Gameplay/ActorSystems/Pregnancy/PickUpBabyBasket";

			/// <summary>
			/// Set right after creation. Run and Cleanup both use it without a null check.
			/// </summary>
			public BabyBasket BabyBasket;

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
			}

			public override string GetInteractionName()
			{
				return LocalizeString("PickUpBaby");
			}

			protected override bool Run()
			{
				if (this.BabyBasket.mReservedJig != null)
				{
					bool routed = false;
					Route route = this.BabyBasket.mReservedJig.RouteToJigA(Actor);
					// Clearing ExitReasonsInterrupt keeps the route from being broken by exit
					// reasons.
					route.ExitReasonsInterrupt = 0;
					RoutePlanResult planResult = route.Plan();
					if (planResult.Succeeded())
					{
						routed = Actor.DoRoute(route);
					}

					// Without a completed route the pickup fails, and Cleanup still takes the baby
					// out of the basket.
					if (!routed)
					{
						return false;
					}

					Target.UnParent();
					Target.SetPosition(this.BabyBasket.mReservedJig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
					Target.SetForward(this.BabyBasket.mReservedJig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));

					// A baby waiting in InBabyBasket is told to leave it, so its head interaction
					// ends and the pickup can start.
					BabyBasket.InBabyBasket inBasket = Target.InteractionQueue.GetHeadInteraction() as BabyBasket.InBabyBasket;
					if (inBasket != null)
					{
						// exit the waiting interaction right away
						inBasket.ExitBabyBasket = true;
					}

					ChildUtils.StartObjectInteractionWithChild(this, Target, CommodityKind.Standing, "BePickedUp");
					Target.SetOpacity(1f, 2f);
					ChildUtils.PickUpChild(Actor, Target, this.BabyBasket.mReservedJig, "");

					// When this was the last baby, the basket fades and is destroyed, and PlayWith
					// with this baby is pushed as a continuation.
					this.BabyBasket.BabiesInBasket.Remove(Target);
					if (this.BabyBasket.BabiesInBasket.Count == 0)
					{
						this.BabyBasket.FadeOut();
						this.BabyBasket.Destroy();
						Actor.InteractionQueue.PushAsContinuation(PlayWith.Singleton, Target, false);
					}

					ChildUtils.FinishObjectInteractionWithChild(this, Target);
				}
				else
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Runs whether or not Run succeeded, so a failed pickup still moves the baby out of
			/// the basket. An empty basket is destroyed and the reference dropped.
			/// </summary>
			public override void Cleanup()
			{
				Pregnancy.RemoveBabyFromBasket(this.BabyBasket, Target);
				if (this.BabyBasket.BabiesInBasket.Count == 0)
				{
					this.BabyBasket.Destroy();
					this.BabyBasket = null;
				}
				base.Cleanup();
			}
		}

		#endregion

		#region Debug

		/// <summary>
		/// Cheat that starts a pregnancy through Start, which always passes the female first.
		/// </summary>
		public class DEBUG_GetPregnant : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_GetPregnant>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					if (a.IsFemale)
					{
						return "Get " + a.FirstName + " Pregnant";
					}
					return "Get Pregnant from " + a.FirstName;
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Pregnancy..." };
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Blocked in the university world and for the robot type checked here.
					if (GameUtils.IsUniversityWorld())
					{
						return false;
					}

					if (a.SimDescription.IsEP11Bot)
					{
						return false;
					}

					// A female actor needs a non-female target and must not already be pregnant.
					// Otherwise the target must be a female who is not pregnant.
					if (a.SimDescription.Gender == CASAgeGenderFlags.Female)
					{
						return target.SimDescription.Gender != CASAgeGenderFlags.Female && !a.SimDescription.IsPregnant;
					}
					return target.SimDescription.Gender == CASAgeGenderFlags.Female && !target.SimDescription.IsPregnant;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Pregnancy.Start(Actor, Target);
				return true;
			}
		}

		/// <summary>
		/// Cheat that drives HourlyCallback to reach a typed hour, capped at the due hour. A
		/// negative entry clears the pregnancy instead.
		/// </summary>
		public class DEBUG_HaveBaby : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_HaveBaby>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "Have Baby";
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Pregnancy..." };
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.SimDescription.IsPregnant;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// Pets use the pet pregnancy length as the goal and cap.
				int goalHour = Pregnancy.kHoursOfPregnancy;
				if (Target.IsPet)
				{
					goalHour = PetPregnancy.kHoursOfPetPregnancy;
				}

				string input = StringInputDialog.Show("Have Baby Debug", "Current Hour = " + Target.SimDescription.Pregnancy.mHourOfPregnancy + " Requested Goal Hour", goalHour.ToString());
				if (string.IsNullOrEmpty(input))
				{
					return false;
				}

				// Unparseable input falls back to goalHour.
				int requestedHour = ParserFunctions.ParseInt(input, goalHour);
				if (requestedHour < 0)
				{
					Target.SimDescription.ClearPregnancyData();
				}
				else
				{
					// At hour 10 with goal 72, entering 100 gives min(90, 62) = 62 ticks. Entering
					// 5 gives -5, so the loop does not run.
					int currentHour = Target.SimDescription.Pregnancy.mHourOfPregnancy;
					int hoursToAdvance = requestedHour - currentHour;
					hoursToAdvance = Math.Min(hoursToAdvance, goalHour - currentHour);
					for (int i = 0; i < hoursToAdvance; i++)
					{
						Target.SimDescription.Pregnancy.HourlyCallback();
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Cheat that makes three female babies of actor and target in the actor's household, puts
		/// them in a basket in the actor's hand, and queues the same put-down and pickups the
		/// hospital return uses.
		/// </summary>
		public class DEBUG_TestBabyBasket : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_TestBabyBasket>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "Test Baby Basket with Triplets";
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[] { "Pregnancy..." };
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a != target && target.SimDescription.IsHuman;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				BabyBasket basket = GlobalFunctions.CreateObject("BabyBasket", Vector3.OutOfWorld, 0, Vector3.UnitZ) as BabyBasket;
				List<Sim> babies = new List<Sim>();
				for (int i = 0; i < 3; i++)
				{
					SimDescription babyDescription = Genetics.MakeBaby(Actor.SimDescription, Target.SimDescription, CASAgeGenderFlags.Female, 100f, new System.Random(), false);
					Actor.Household.Add(babyDescription);
					Sim baby = babyDescription.Instantiate(Vector3.OutOfWorld);
					baby.RemoveFromWorld();
					babies.Add(baby);
				}

				basket.AddBabiesToBasket(babies);
				Actor.ParentToRightHand(basket);
				CarrySystem.EnterWhileHolding(Actor, basket);

				PutDownBabyBasket putDownBabyBasket = PutDownBabyBasket.Singleton.CreateInstance(basket, Actor, GetPriority(), false, false) as PutDownBabyBasket;
				Actor.InteractionQueue.PushAsContinuation(putDownBabyBasket, true);

				Pregnancy.SetupPickUpBabiesInBasket(Actor, basket, GetPriority(), false, false);
				return true;
			}
		}

		#endregion

		#endregion

		#region Members

		/// <summary>
		/// Property keys for ExportContent and ImportContent; each persisted field is written and
		/// read under its own key.
		/// </summary>
		private const uint kHashDadDescriptionId = 135693885u;
		private const uint kHashPregnancyHour = 3460014452u;
		private const uint kHashPregnancyRandomGenSeed = 4121293880u;
		private const uint kHashPregnancyGender = 1698257125u;
		private const uint kHashPregnancyCurrentMoodScore = 3902431126u;
		private const uint kHashPregnancyScore = 443007300u;
		private const uint kHashPregnancyMultipleBabiesMultiplier = 1441136827u;
		private const uint kHashPregnancyDoctorAdviceGivenBonus = 3113218670u;
		private const uint kHashPregnancyBabySexOffset = 2232804155u;
		private const uint kHashPregnancyMomDeathType = 2512478639u;
		private const uint kHashPregnancyDadDeathType = 3023325293u;
		private const uint kHashPregnancyForcedTrait = 153574787u;
		private const uint kHashPregnancyMomWasGhost = 220677059u;
		private const uint kHashPregnancyDadWasGhost = 27352449u;
		private const uint kHashChanceOfRandomOccultMutation = 406505928u;

		/// <summary>
		/// Persistent link to the dad's description. Continue, CheckForDad and newborn creation
		/// resolve the dad from it when mDad is null or destroyed.
		/// </summary>
		public ulong DadDescriptionId;

		protected Sim mMom;
		protected Sim mDad;

		/// <summary>
		/// Advanced by HourlyCallback. Continue rebuilds buffs, topics, contractions and the bump
		/// from it.
		/// </summary>
		protected int mHourOfPregnancy;
		/// <summary>
		/// Seeds every System.Random this pregnancy makes, so repeated computations from the same
		/// seed and inputs give the same babies.
		/// </summary>
		protected int mRandomGenSeed;
		/// <summary>
		/// None means undecided. Once DetermineGenderOfBaby sets it, the value is reused, so a sex
		/// revealed by a doctor becomes the first newborn's sex.
		/// </summary>
		protected CASAgeGenderFlags mGender;

		/// <summary>
		/// Together, these form a running integral of mood. At each mood change, mPregnancyScore
		/// gains mCurrentMoodScore times the minutes since mTimeMoodSampled.
		/// </summary>
		DateAndTime mTimeMoodSampled;
		int mCurrentMoodScore;
		float mPregnancyScore;

		/// <summary>
		/// The hourly alarm set by Start, StartFromMerge or Continue. HaveTheBaby and
		/// ClearPregnancyData remove it.
		/// </summary>
		public AlarmHandle PreggersAlarm;
		/// <summary>
		/// The repeating 5-minute alarm that queues contractions.
		/// </summary>
		AlarmHandle mContractionsAlarm;

		/// <summary>
		/// Start times of kid tv and stereo sessions. A tick count of 0 means no session is
		/// running.
		/// </summary>
		DateAndTime mTvStartTime;
		DateAndTime mStereoStartTime;

		/// <summary>
		/// Added unchanged to the average mood at birth. It comes from a Medical mother's
		/// occupation at creation, or from the first nonzero AdviceGiven.
		/// </summary>
		float mDoctorAdviceGivenBonus;

		/// <summary>
		/// Created when contractions start. It is disposed before being replaced, at birth, and in
		/// ClearPregnancyData.
		/// </summary>
		ReactionBroadcaster mContractionBroadcast;

		/// <summary>
		/// Shifted by food and clamped when the sex is decided.
		/// </summary>
		float mBabySexOffset;

		/// <summary>
		/// Set by ShowPregnancy, so the reveal runs once.
		/// </summary>
		bool mHasShownPregnancy;

		/// <summary>
		/// Captured at conception. CheckForGhostBaby gives each newborn one of the two by coin
		/// flip.
		/// </summary>
		protected SimDescription.DeathType mMomDeathType;
		protected SimDescription.DeathType mDadDeathType;
		[Rename("mMomWasGhost")]
		bool mMomWasGhostFromPotion;
		[Rename("mDadWasGhost")]
		bool mDadWasGhostFromPotion;

		/// <summary>
		/// Captured at conception. OccultToInherit picks between them by coin flip.
		/// </summary>
		OccultTypes mMomOccultType;
		OccultTypes mDadOccultType;

		/// <summary>
		/// A 0–1 chance of replacing the inherited occult with a random allowed one.
		/// </summary>
		float mChanceOfRandomOccultMutation;

		/// <summary>
		/// True only after a successful request for the pregnant walk style. Continue resets it
		/// when the mother was just created.
		/// </summary>
		protected bool mHasRequestedWalkStyle;

		/// <summary>
		/// A trait assigned by SetForcedBabyTrait, for example Sailor on a houseboat.
		/// </summary>
		TraitNames mForcedTrait;

		public void SetForcedBabyTrait(TraitNames forcedTrait)
		{
			mForcedTrait = forcedTrait;
		}
		public static int PregnantDaysOff
		{
			get { return kPregnantDaysOff; }
		}

		/// <summary>
		/// Starts at 1. Entertainment sessions add to it, and fertility factors multiply it each
		/// time GetNumForBirth runs. Import defaults it to 1.
		/// </summary>
		private float mMultipleBabiesMultiplier = 1.0f;

		/// <summary>
		/// A never-persisted alarm that reads the medical advice value later when the pregnancy
		/// starts during travel.
		/// </summary>
		private AlarmHandle mFixupForeignPregnancy = AlarmHandle.kInvalidHandle;

		public Sim Mom
		{
			get { return mMom; }
		}

		public Sim Dad
		{
			get { return mDad; }
		}

		public TraitNames ForcedTrait
		{
			get { return mForcedTrait; }
		}

		/// <summary>
		/// Negative once the hour passes kHoursOfPregnancy; at hour 70 with the defaults it gives
		/// 2.
		/// </summary>
		public int HoursUntilBirth
		{
			get{return kHoursOfPregnancy - mHourOfPregnancy;}
		}
			
		public bool IsMom(Sim s)
		{
			return mMom == s;
		}

		/// <summary>
		/// The null check makes IsDad(null) false even when no dad Sim is known.
		/// </summary>
		public bool IsDad(Sim s)
		{
			if (mDad == null)
			{
				return false;
			}
			return mDad == s;
		}


		#endregion



		/// <summary>
		/// Requires the Pregnant buff, which exists only from the reveal until contractions replace
		/// it with BabyIsComing, and a Medical doctor at or above the tuned level.
		/// </summary>
		public static bool CanAskToDetermineBabyGender(Sim pregnantSim, Sim doctor)
		{
			// the pregnant Sim buff, the doctor must be medical career at the tuned rank
			if (pregnantSim.BuffManager.HasElement(BuffNames.Pregnant)
				&& doctor.Occupation is Medical
				&& doctor.Occupation.Level >= Medical.LevelToDetermineGenderOfBaby)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// DetermineGenderOfBaby fixes mGender on the first call, so the announced sex is the one
		/// CreateNewborns uses for the first baby. The balloon, notification and event all follow
		/// that result.
		/// </summary>
		public static void DiscoverBabyGender(Sim pregnantSim, Sim doctor)
		{
			string gender;

			if (pregnantSim.SimDescription.Pregnancy.DetermineGenderOfBaby() == CASAgeGenderFlags.Male)
			{
				ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("balloon_babyboy");
				doctor.ThoughtBalloonManager.ShowBalloon(balloonData);
				gender = "Boy";
			}
			else
			{
				ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData("balloon_babygirl");
				doctor.ThoughtBalloonManager.ShowBalloon(balloonData);
				gender = "Girl";
			}

			doctor.ShowTNSIfSelectable(Localization.LocalizeString(pregnantSim.IsFemale, "Gameplay/Socializing/SocialCallback:DetermineGenderOfBaby" + gender, new object[] { pregnantSim }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, pregnantSim.ObjectId);
			EventTracker.SendEvent(EventTypeId.kDeterminedGenderOfBaby, doctor, pregnantSim);
		}

		/// <summary>
		/// Parameterless constructor; it sets no fields.
		/// </summary>
		public Pregnancy()
		{
		}

		/// <summary>
		/// Captures what later steps need even if the dad's Sim is gone: description id, death
		/// style and occult type. The dad's ghost-potion flag can only be read from an instantiated
		/// Sim.
		/// </summary>
		public Pregnancy(Sim mom, SimDescription dadDesc)
		{
			mMom = mom;
			mDad = dadDesc != null ? dadDesc.CreatedSim : null;
			mMomDeathType = mMom.SimDescription.DeathStyle;
			mMomWasGhostFromPotion = mMom.BuffManager.HasElement(BuffNames.TheUndead);
			mMomOccultType = mMom.OccultManager.CurrentOccultTypes;

			if (dadDesc != null)
			{
				DadDescriptionId = dadDesc.SimDescriptionId;
				mDadDeathType = dadDesc.DeathStyle;
				mDadWasGhostFromPotion = mDad != null && mDad.BuffManager.HasElement(BuffNames.TheUndead);
				mDadOccultType = dadDesc.OccultManager.CurrentOccultTypes;
			}

			mChanceOfRandomOccultMutation = kBaseChanceOfBabyHavingRandomOccultMutation;

			mHourOfPregnancy = 0;
			// The seed is fixed here for the whole pregnancy and persisted.
			mRandomGenSeed = RandomUtil.GetInt(Int32.MaxValue);

			Initialize();
		}

		/// <summary>
		/// Starts the mood integral from the mother's current mood and subscribes to mood changes;
		/// GetAverageMoodForBirth unsubscribes. A Medical mother's advice value is read now, or one
		/// second later while travelling.
		/// </summary>
		protected virtual void Initialize()
		{
			mCurrentMoodScore = mMom.MoodManager.MoodValue;
			mTimeMoodSampled = SimClock.CurrentTime();
			mMom.MoodManager.MoodChanged += MoodManager_MoodChanged;

			ActiveTopic.AddToSim(mMom, "Pregnancy");

			Medical m = mMom.Occupation as Medical;
			if (m != null)
			{
				// we are travelling so the career may not be ready, fix up these post-travel later
				if (GameStates.IsTravelling == true)
				{
					mFixupForeignPregnancy = AlarmManager.Global.AddAlarm(1f, TimeUnit.Seconds, PostLoadFixupForeignPregnancy, "Fixup Pregnancy attributes post load", AlarmType.NeverPersisted, mMom);
				}
				else
				{
					mDoctorAdviceGivenBonus = m.GetValueOfMedicalAdvice();
				}
			}
		}

		/// <summary>
		/// Start puts the female first. If neither is female, s2 is treated as the woman.
		/// </summary>
		static public bool Start(Sim s1, Sim s2)
		{
			// the female is always passed first to StartInternal
			if (s1.SimDescription.Gender == CASAgeGenderFlags.Female)
			{
				return StartInternal(s1, s2);
			}
			else
			{
				return StartInternal(s2, s1);
			}
		}

		static public bool Start(Sim female, SimDescription maleDescription)
		{
			return StartInternal(female, maleDescription);
		}

		static private bool StartInternal(Sim woman, Sim man)
		{
			return StartInternal(woman, man.SimDescription);
		}

		/// <summary>
		/// Checks in order. A plant Sim parent gives the mother a forbidden fruit instead of a
		/// pregnancy. Then an existing pregnancy, a non-tourist with no home lot, a full household,
		/// aging in progress or being styled rejects. On success aging alarms are cancelled and a
		/// pregnancy with a persisted hourly alarm is attached.
		/// </summary>
		static private bool StartInternal(Sim woman, SimDescription manDesc)
		{
			if (woman.SimDescription.IsPlantSim || manDesc.IsPlantSim)
			{
				// Returns false when the fruit object could not be created.
				IGameObject plantTree = GlobalFunctions.CreateObjectOutOfWorld("forbiddenFruit", ProductVersion.EP9, "Sims3.Gameplay.Objects.Gardening.ForbiddenFruit", null);
				if (plantTree != null)
				{
					woman.Inventory.TryToAdd(plantTree);
					Audio.StartSound("sting_baby_conception");
					return true;
				}
				return false;
			}

			SimDescription sd = woman.SimDescription;

			if (sd.Pregnancy != null)
			{
				// already pregnant
				return false;
			}

			if (!woman.Household.IsTouristHousehold && woman.LotHome == null)
			{
				return false;
			}

			if (!woman.Household.CanAddSpeciesToHousehold(sd.Species, 1, true))
			{
				return false;
			}

			if (sd.AgingState != null && sd.AgingState.IsAgingInProgress())
			{
				// Don't allow pregnancy if aging is in progress
				return false;
			}

			if (Stylist.IsStyleeJobTargetOfAnyStyler(woman))
			{
				// Not while being styled.
				return false;
			}

			// cancel aging during the pregnancy
			AgingManager.Singleton.CancelAgingAlarmsForSim(sd.AgingState);

			if (woman.IsHuman)
			{
				// Humans get the base class, others PetPregnancy. Only the human branch sends the
				// kGotPregnant event.
				Pregnancy pregnancy = new Pregnancy(woman, manDesc);

				pregnancy.PreggersAlarm = woman.AddAlarmRepeating(1f, TimeUnit.Hours,
					                                              pregnancy.HourlyCallback, 1f, TimeUnit.Hours,
					                                              "Hourly Human Pregnancy Update Alarm",
					                                              AlarmType.AlwaysPersisted);
				woman.SimDescription.Pregnancy = pregnancy;

				EventTracker.SendEvent(new PregnancyEvent(EventTypeId.kGotPregnant, woman, manDesc == null ? null : manDesc.CreatedSim, pregnancy, null));
			}
			else
			{
				Pregnancy pregnancy = new PetPregnancy(woman, manDesc);
				pregnancy.PreggersAlarm = woman.AddAlarmRepeating(1f, TimeUnit.Hours,
					                                              pregnancy.HourlyCallback, 1f, TimeUnit.Hours,
					                                              "Hourly Pet Pregnancy Update Alarm",
					                                              AlarmType.AlwaysPersisted);
				woman.SimDescription.Pregnancy = pregnancy;
			}

			// Runs after attaching, for both kinds of pregnancy. It reads the Sims bound at
			// construction.
			woman.SimDescription.Pregnancy.ApplyInitialMutationFactors();

			return true;
		}

		/// <summary>
		/// Builds a fresh pregnancy with no dad, then copies the dad's id and death type from the
		/// incoming pregnancy and resolves mDad. Hour and scores are copied separately through
		/// MergeData.
		/// </summary>
		static public void StartFromMerge(Sim woman, Pregnancy incomingPreg)
		{
			AgingManager.Singleton.CancelAgingAlarmsForSim(woman.SimDescription.AgingState);

			Pregnancy pregnancy = new Pregnancy(woman, null);

			pregnancy.PreggersAlarm = woman.AddAlarmRepeating(1f, TimeUnit.Hours,
				pregnancy.HourlyCallback, 1f, TimeUnit.Hours,
				"Hourly Pregnancy Update Alarm",
				AlarmType.AlwaysPersisted);

			pregnancy.DadDescriptionId = incomingPreg.DadDescriptionId;
			pregnancy.mDadDeathType = incomingPreg.mDadDeathType;
			pregnancy.CheckForDad();

			woman.SimDescription.Pregnancy = pregnancy;
		}

		/// <summary>
		/// Copies progress, mood score, advice bonus, sex offset and mutation chance. Seed, sex and
		/// multiplier stay as they are.
		/// </summary>
		public void MergeData(Pregnancy incomingPreg)
		{
			mHourOfPregnancy = incomingPreg.mHourOfPregnancy;
			mPregnancyScore = incomingPreg.mPregnancyScore;
			mDoctorAdviceGivenBonus = incomingPreg.mDoctorAdviceGivenBonus;
			mBabySexOffset = incomingPreg.mBabySexOffset;
			mChanceOfRandomOccultMutation = incomingPreg.mChanceOfRandomOccultMutation;
		}

		/// <summary>
		/// Deferred from Initialize while travelling. It overwrites the advice bonus when the
		/// mother now has a Medical occupation.
		/// </summary>
		private void PostLoadFixupForeignPregnancy() 
		{
			Medical m = mMom.Occupation as Medical;
			if (m != null)
			{
				mDoctorAdviceGivenBonus = m.GetValueOfMedicalAdvice();
			}
		}

		/// <summary>
		/// Rebinds the pregnancy to a mother Sim and rebuilds runtime state from mHourOfPregnancy:
		/// topics, buffs, walk style, contraction broadcaster, alarms and bump. The hourly alarm is
		/// re-added only when momJustCreated is true.
		/// </summary>
		public virtual bool Continue(Sim mom, bool momJustCreated)
		{
			if (mom == null)
			{
				return false;
			}

			if (momJustCreated)
			{
				mHasRequestedWalkStyle = false;
			}

			mMom = mom;
			mDad = null;


			// The dad is bound only when his description is male and young adult or older.
			// Otherwise mDad stays null while DadDescriptionId is kept.
			SimDescription dd = SimDescription.Find(DadDescriptionId);
			if (dd != null && dd.IsMale && dd.YoungAdultOrAbove)
			{
				mDad = dd.CreatedSim;
			}

			// Sampling restarts now, and the saved mCurrentMoodScore counts for the first
			// interval.
			mTimeMoodSampled = SimClock.CurrentTime();
			mMom.MoodManager.MoodChanged += MoodManager_MoodChanged;

			ActiveTopic.AddToSim(mom, "Pregnancy");

			if (momJustCreated)
			{
				PreggersAlarm = mom.AddAlarmRepeating(1f, TimeUnit.Hours,
					                                  HourlyCallback, 1f, TimeUnit.Hours,
					                                  "Hourly Pregnancy Update Alarm",
					                                  AlarmType.AlwaysPersisted);
			}

			mom.SimDescription.Pregnancy = this;

			// From the reveal hour on, the Pregnant buff is added only before contractions,
			// because BabyIsComing replaces it after that.
			if (mHourOfPregnancy >= kHourToShowPregnantBuff)
			{
				if (mHourOfPregnancy < kHourToStartContractions)
				{
					mMom.BuffManager.AddElement(BuffNames.Pregnant, Origin.FromPregnancy);
				}

				ActiveTopic.AddToSim(mMom, "Announce Pregnancy");

				if (mDad != null && !mDad.HasBeenDestroyed)
				{
					ActiveTopic.AddToSim(mDad, "Pregnant", mMom.SimDescription);
				}
			}

			if (mHourOfPregnancy >= kHourToStartWalkingPregnant)
			{
				ActiveTopic.AddToSim(mMom, "Pregnant", mMom.SimDescription);
				RequestPregnantWalkStyle();
			}

			// Recreates the contraction state the way HourlyCallback does at the start hour,
			// without puddles, notification or event. The old broadcaster is disposed first.
			if (mHourOfPregnancy >= kHourToStartContractions)
			{
				mMom.BuffManager.AddElement(BuffNames.BabyIsComing, Origin.FromPregnancy);
				if (mContractionBroadcast != null)
				{
					mContractionBroadcast.Dispose();
				}
				mContractionBroadcast = new ReactionBroadcaster(mMom, kContractionBroadcasterParams, StartReaction, CancelReaction);

				// tell the mom they can go to hospital.
				mMom.AddInteraction(TakeToHospital.Singleton);

				InteractionInstance ii = HaveContraction.Singleton.CreateInstance(mMom, mMom, new InteractionPriority(InteractionPriorityLevel.High, 10), false, false);
				mMom.InteractionQueue.Add(ii);

				mContractionsAlarm = mMom.AddAlarmRepeating(5, TimeUnit.Minutes, 
					TriggerContraction, 5, TimeUnit.Minutes, "Trigger Contractions Alarm", AlarmType.AlwaysPersisted);
			}

			// The due hour is matched only by equality in HourlyCallback, so a pregnancy restored
			// at exactly that hour schedules the birth one minute out.
			if (mHourOfPregnancy == kHoursOfPregnancy)
			{
				// already at baby, add delayed have the baby
				mMom.AddAlarm(1, TimeUnit.Minutes,
					HaveTheBaby, "Re-have the baby.", AlarmType.AlwaysPersisted);
			}

			SetPregoBlendShape();

			// Leave is requested again whenever the description reads as visually pregnant.
			if (mMom.SimDescription.IsVisuallyPregnant)
			{
				TryToGiveLeave();
			}

			return true;
		}


		/// <summary>
		/// MagicInTheAir on each parent is consumed and adds its increase, so both parents together
		/// add it twice. On a houseboat lot there is also a chance to force the Sailor trait.
		/// </summary>
		void ApplyInitialMutationFactors()
		{
			if (mMom.BuffManager != null)
			{
				if (mMom.BuffManager.HasElement(BuffNames.MagicInTheAir))
				{
					mChanceOfRandomOccultMutation += BuffMagicInTheAir.kRandomOccultMutationChanceIncrease;
					mMom.BuffManager.RemoveElement(BuffNames.MagicInTheAir);
				}
			}

			if (mDad != null && mDad.BuffManager != null)
			{
				if (mDad.BuffManager.HasElement(BuffNames.MagicInTheAir))
				{
					mChanceOfRandomOccultMutation += BuffMagicInTheAir.kRandomOccultMutationChanceIncrease;
					mDad.BuffManager.RemoveElement(BuffNames.MagicInTheAir);
				}
			}

			if (mMom.LotCurrent != null &&
				mMom.LotCurrent.IsHouseboatLot() &&
				RandomUtil.RandomChance(TraitTuning.kSailorChanceOfForcedTraitOnHouseboat))
			{
				SetForcedBabyTrait(TraitNames.Sailor);
			}
		}

		/// <summary>
		/// Does nothing before the reveal hour, because the offset is negative then. The backache
		/// roll happens on every call from the reveal hour on.
		/// </summary>
		void SetPregoBlendShape()
		{
			int hour = mHourOfPregnancy - kHourToShowPregnantBuff;
			if (hour >= 0)
			{
				hour = Math.Min(hour, kHoursToShowFullyPregnant);
				float hourFrac = (float)hour / (float)kHoursToShowFullyPregnant;
				if (hourFrac == 0)
				{
					// hour fraction must not equal 0, otherwise the pregnancy will be nulled out.
					hourFrac = 0.01f;
				}
				mMom.SimDescription.SetPregnancy(hourFrac, false);

				if (RandomUtil.RandomChance01(kChanceOfBackache))
				{
					mMom.BuffManager.AddElement(BuffNames.Backache, Origin.FromPregnancy);
				}
			}
		}

		/// <summary>
		/// The same male, young-adult-or-older rule as Continue. It leaves mDad unchanged when the
		/// description does not qualify.
		/// </summary>
		void CheckForDad()
		{
			SimDescription dd = SimDescription.Find(DadDescriptionId);
			if (dd != null && dd.IsMale && dd.YoungAdultOrAbove)
			{
				mDad = dd.CreatedSim;
			}
		}

		/// <summary>
		/// Requested at most once, and only for humans. The flag records whether the request
		/// succeeded.
		/// </summary>
		protected virtual void RequestPregnantWalkStyle()
		{
			if (!mHasRequestedWalkStyle && mMom.IsHuman)
			{
				mHasRequestedWalkStyle = mMom.RequestWalkStyle(Sim.WalkStyle.Pregnant);
			}
		}

		/// <summary>
		/// Undoes only a request that succeeded, then clears the flag so the next request can be
		/// made again.
		/// </summary>
		protected virtual void UnrequestPregnantWalkStyle()
		{
			if (mHasRequestedWalkStyle && mMom.IsHuman)
			{
				mMom.UnrequestWalkStyle(Sim.WalkStyle.Pregnant);
				mHasRequestedWalkStyle = false;
			}
		}

		// adding an occult to kOccultsDisallowedForRandomOccultBaby is all that is needed to exclude it as a random occult mutation for newborns
		public static List<OccultTypes> GetAllowedOccultsForRandomOccultMutation()
		{
			// Walks every OccultTypes value, None included, and keeps those not in
			// kOccultsDisallowedForRandomOccultBaby.
			List<OccultTypes> allowedOccults = new List<OccultTypes>();
			foreach (OccultTypes occultType in Enum.GetValues(typeof(OccultTypes)))
			{
				bool isOccultDisallowed = false;
				for (int i = 0; i < kOccultsDisallowedForRandomOccultBaby.Length; i++)
				{
					if (occultType == kOccultsDisallowedForRandomOccultBaby[i])
					{
						isOccultDisallowed = true;
						break;
					}
				}

				if (!isOccultDisallowed)
				{
					allowedOccults.Add(occultType);
				}
			}

			return allowedOccults;
		}

		/// <summary>
		/// Returns None only when the allowed list is empty.
		/// </summary>
		public static OccultTypes ChooseARandomOccultMutation()
		{
			OccultTypes occult = OccultTypes.None;
			List<OccultTypes> possibleOccults = GetAllowedOccultsForRandomOccultMutation();
			if (possibleOccults.Count > 0)
			{
				occult = RandomUtil.GetRandomObjectFromList(possibleOccults);
			}
			return occult;
		}

		#region Hourly Callback updates

		/// <summary>
		/// Adds the previous mood times the elapsed minutes, then samples again. Mood 20 held for
		/// 30 minutes adds 600 to the score.
		/// </summary>
		void MoodManager_MoodChanged()
		{
			DateAndTime now = SimClock.CurrentTime();
			float elapsedTime = SimClock.ElapsedTime(TimeUnit.Minutes, mTimeMoodSampled, now);
			mPregnancyScore += mCurrentMoodScore * elapsedTime;
			mCurrentMoodScore = mMom.MoodManager.MoodValue;
			mTimeMoodSampled = now;
		}

		/// <summary>
		/// Returns before incrementing while on vacation or in the university world, so time spent
		/// there does not advance the pregnancy.
		/// </summary>
		public virtual void HourlyCallback()
		{
			if (GameUtils.IsOnVacation() || GameUtils.IsUniversityWorld())
			{
				// don't advance the human pregnancy while away
				return;
			}

			mHourOfPregnancy++;

			if (mHourOfPregnancy == kHourToStartPregnantMotives)
			{
				// always get nauseous in hour 8
				mMom.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromUnknown);
			}

			// With the defaults this covers hours 9 to 23, which is 15 rolls.
			if (mHourOfPregnancy < kHourToShowPregnantBuff && mHourOfPregnancy > kHourToStartPregnantMotives && RandomUtil.RandomChance01(kChanceOfNausea))
			{
				// add nausea before showing to public
				mMom.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromUnknown);
			}

			// For tourists, the notification and the departure happen at fixed hours, and the hour
			// is then held at kForeignSimLeavesWorld.
			bool foreign = mMom.Household.IsTouristHousehold;
			if (foreign)
			{
				ForeignVisitorsSituation foreignSituation = ForeignVisitorsSituation.TryGetForeignVisitorsSituation(mMom);
				if (mHourOfPregnancy == kForeignSimDisplaysTNS && foreignSituation != null)
				{
					StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Gameplay/ActorSystems/Pregnancy:ForeignBabyIsComingTNS", mMom), StyledNotification.NotificationStyle.kGameMessagePositive);
					StyledNotification.Show(format, "glb_tns_baby_coming_r2");
				}

				if (mHourOfPregnancy == kForeignSimLeavesWorld)
				{
					// Uses the visitors situation when there is one; otherwise the Sim is removed
					// from its assigned role.
					if (foreignSituation != null)
					{
						foreignSituation.MakeGuestGoHome(mMom);
					}
					else if (mMom.SimDescription.AssignedRole != null)
					{
						mMom.SimDescription.AssignedRole.RemoveSimFromRole();
					}
				}

				// foreign Sims don't progress the pregnancy past the hour they leave the world.
				if (mHourOfPregnancy > kForeignSimLeavesWorld)
				{
					mHourOfPregnancy--;
					return;
				}
			}

			// The reveal hour returns early, so that tick skips the later checks and
			// SetPregoBlendShape. ShowPregnancy sets the bump instead.
			if (mHourOfPregnancy == kHourToShowPregnantBuff)
			{
				InteractionInstance ii = ShowPregnancy.Singleton.CreateInstance(mMom, mMom, new InteractionPriority(InteractionPriorityLevel.ESRB), false, false);
				ii.Hidden = true;
				mMom.InteractionQueue.AddNext(ii);
				return;
			}
			else if (mHourOfPregnancy >= kHourToStartWalkingPregnant)
			{
				ActiveTopic.AddToSim(mMom, "Pregnant", mMom.SimDescription);
				RequestPregnantWalkStyle();
			}

			// Contractions begin: water breaks, a notification shows for a selectable mother,
			// buffs swap, and the broadcaster, hospital option, first contraction and repeating
			// contraction alarm start.
			if (mHourOfPregnancy == kHourToStartContractions)
			{
				for (int i = 0; i < kNumberOfPuddlesForWaterBreak; i++)
				{
					PuddleManager.AddPuddle(mMom.PositionOnFloor);
				}

				if (mMom.IsSelectable)
				{
					StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Gameplay/ActorSystems/Pregnancy:BabyIsComingTNS", mMom), StyledNotification.NotificationStyle.kGameMessageNegative);
					StyledNotification.Show(format, "glb_tns_baby_coming_r2");
				}

				mMom.BuffManager.RemoveElement(BuffNames.Pregnant);
				mMom.BuffManager.AddElement(BuffNames.BabyIsComing, Origin.FromPregnancy);
				if (mContractionBroadcast != null)
				{
					mContractionBroadcast.Dispose();
				}
				mContractionBroadcast = new ReactionBroadcaster(mMom, kContractionBroadcasterParams, StartReaction, CancelReaction);

				// tell the mom they can go to hospital.
				mMom.AddInteraction(TakeToHospital.Singleton);

				InteractionInstance ii = HaveContraction.Singleton.CreateInstance(mMom, mMom, new InteractionPriority(InteractionPriorityLevel.High, 10), false, false);
				mMom.InteractionQueue.Add(ii);

				mContractionsAlarm = mMom.AddAlarmRepeating(5, TimeUnit.Minutes,
					TriggerContraction, 5, TimeUnit.Minutes, "Trigger Contractions Alarm", AlarmType.AlwaysPersisted);

				EventTracker.SendEvent(EventTypeId.kPregnancyContractionsStarted, mMom);
			}

			// The birth is triggered before SetPregoBlendShape runs for this hour.
			if (mHourOfPregnancy == kHoursOfPregnancy)
			{
				HaveTheBaby();
			}

			// set ranging blend shape value
			SetPregoBlendShape();
		}

		/// <summary>
		/// Only Sims of child age or older react. The reaction is autonomous and cancellable, at
		/// Pregnancy priority minus one.
		/// </summary>
		private void StartReaction(Sim s, ReactionBroadcaster broadcaster)
		{
			if (s.SimDescription.ChildOrAbove)
			{
				s.InteractionQueue.Add(ReactToContraction.Singleton.CreateInstance(mMom, s, new InteractionPriority(InteractionPriorityLevel.Pregnancy, -1), true, true));
			}
		}

		/// <summary>
		/// Cancels any reaction still queued when a Sim leaves the broadcast.
		/// </summary>
		private void CancelReaction(Sim s, ReactionBroadcaster broadcaster)
		{
			s.InteractionQueue.CancelInteractionByType(ReactToContraction.Singleton);
		}

		/// <summary>
		/// A fresh generator from the seed makes the first draw, so repeated calls give the same
		/// sex until mGender is set.
		/// </summary>
		public CASAgeGenderFlags DetermineGenderOfBaby()
		{
			System.Random pregoGen = new System.Random(mRandomGenSeed);
			return DetermineGenderOfBaby(pregoGen);
		}

		protected CASAgeGenderFlags DetermineGenderOfBaby(System.Random gen)
		{
			// Undecided values draw once. A draw below 0.5 plus the offset gives a girl; an offset
			// of 0.1 gives a 60% chance of a girl.
			if (mGender == 0)
			{
				mBabySexOffset = Math.Min(kMaxGenderOffset, Math.Max(-kMaxGenderOffset, mBabySexOffset));
				// the offset skews the otherwise even chance
				if ((gen.NextDouble() < (.5 + mBabySexOffset)))
				{
					mGender = CASAgeGenderFlags.Female;
				}
				else
				{
					mGender = CASAgeGenderFlags.Male;
				}
			}
			return mGender;
		}

		/// <summary>
		/// Returns None while the sex is undecided.
		/// </summary>
		public CASAgeGenderFlags GetCurrentBabyGender()
		{
			return mGender;
		}

		/// <summary>
		/// Stops the broadcaster, the hourly alarm and the contraction alarm. It then marks a
		/// queued HaveBabyHospital as due, or queues a due hospital birth at a hospital closer than
		/// home, or else a home birth.
		/// </summary>
		protected virtual void HaveTheBaby()
		{
			if (mContractionBroadcast != null)
			{
				mContractionBroadcast.Dispose();
			}
			mMom.RemoveAlarm(PreggersAlarm);
			mMom.RemoveAlarm(mContractionsAlarm);

			// check to see if we are already waiting in hospital so we don't need to tell the mom to go to the hospital...
			bool momIsInHospital = false;
			IEnumerable<InteractionInstance> instancesInQueue = mMom.InteractionQueue.InteractionList;
			foreach (InteractionInstance instance in instancesInQueue)
			{
				HaveBabyHospital hospital = instance as HaveBabyHospital;
				if (hospital != null)
				{
					// cannot be cancelled, already in the process
					hospital.CancellableByPlayer = false;
					hospital.BabyShouldBeBorn = true;
					momIsInHospital = true;
					break;
				}
			}

			if (!momIsInHospital)
			{
				List<RabbitHole> allHospitals = RabbitHole.GetRabbitHolesOfType(RabbitHoleType.Hospital);
				// The distance starts at the home lot's distance, so a hospital must be strictly
				// closer than home to be chosen.
				float minDist = mMom.LotHome.GetDistanceToObject(mMom);
				RabbitHole closestHospital = null;
				foreach (RabbitHole hospital in allHospitals)
				{
					float dist = hospital.RabbitHoleProxy.GetDistanceToObject(mMom);
					if (dist < minDist)
					{
						minDist = dist;
						closestHospital = hospital;
					}
				}

				InteractionInstance ii;
				if (closestHospital != null)
				{
					// the closest hospital is less than the distance between the mom and their home.
					ii = HaveBabyHospital.Singleton.CreateInstance(closestHospital,
						                                               mMom,
						                                               new InteractionPriority(InteractionPriorityLevel.Pregnancy),
						                                               false, false);
					(ii as HaveBabyHospital).BabyShouldBeBorn = true;
				}
				else
				{
					ii = HaveBabyHome.Singleton.CreateInstance(mMom.LotHome,
						                                           mMom,
						                                           new InteractionPriority(InteractionPriorityLevel.Pregnancy),
						                                           false, false);
				}

				mMom.InteractionQueue.Add(ii);
				// The topic is added only when a new birth interaction was queued here.
				ActiveTopic.AddToSim(mMom, "Recently Had Baby");
			}
		}

		/// <summary>
		/// Create the newborn(s) of the pregnancy.
		/// </summary>
		/// <param name="bonusMoodPoints">Bonus to apply to mood values.</param>
		/// <param name="interactive">If this is the active household, we want to make newly
		/// created Sims interactive.</param>
		/// <param name="homeBirth">Are we in the mother's home, or in a hospital.</param>
		/// <returns></returns>
		protected virtual List<Sim> CreateNewborns(float bonusMoodPoints, bool interactive,
		                                           bool homeBirth)
		{
			// Finds the dad's description from the live Sim, the stored description, or by
			// unpacking his mini description into a temporary household. It computes the mood
			// bonus and the count, then builds each baby and fires events. A temporarily unpacked
			// dad is disposed at the end.
			SimDescription dadDescription = null;
			MiniSimDescription dadMiniDescription = null;
			if (mDad != null && !mDad.HasBeenDestroyed)
			{
				dadDescription = mDad.SimDescription;
			}
			else
			{
				dadDescription = SimDescription.Find(DadDescriptionId);
			
				if (dadDescription == null)
				{
					// get back dad's description from his mini description...
					dadMiniDescription = MiniSimDescription.Find(DadDescriptionId);
					if (dadMiniDescription != null)
					{
						dadDescription = dadMiniDescription.UnpackSim();
						if (dadDescription != null)
						{
							// put the unpacked dad in a temporary household
							Household temporaryDad = Household.Create(false);
							if (temporaryDad != null)
							{
								temporaryDad.AddTemporary(dadDescription);
								dadDescription.Genealogy.SetSimDescription(dadDescription);
							}
						}
						else
						{
							dadMiniDescription = null;
						}
					}
				}
			}

			// Also ends mood tracking for this pregnancy, since it unsubscribes from mood changes.
			float bonusMood = GetAverageMoodForBirth(dadDescription, bonusMoodPoints);

			// pregoGen drives the count and the genetics. genderGen is a second generator from the
			// same seed, so the sex sequence does not depend on how many draws the genetics use.
			System.Random pregoGen = new System.Random(mRandomGenSeed);

			int numSimMembers;
			int numPetMembers;
			// Household sizes are passed on so GetAllowableNumChildren can limit the count.
			mMom.Household.GetNumberOfSimsAndPets(true, out numSimMembers, out numPetMembers);

			int numForBirth = GetNumForBirth(dadDescription, pregoGen, numSimMembers, numPetMembers); 
			System.Random genderGen = new System.Random(mRandomGenSeed);
			
			List<Sim> newBorns = new List<Sim>();
			for (int i = 0; i < numForBirth; i++)
			{                
				DetermineGenderOfBaby(genderGen);
				// A sex already cached, for example by a doctor, is used for the first baby only.
				// The reset makes later babies draw from genderGen.
				CASAgeGenderFlags newGender = mGender;

				// reset the current gender so a random gender is still chosen for each further baby
				mGender = CASAgeGenderFlags.None;

				SimDescription newBorn;

				// Customized data is passed through whole when set, otherwise plain genetics are
				// used.
				if (mBabyCustomizeData.IsBabyCustomized)
				{
					newBorn = Genetics.MakeCustomizedBaby(dadDescription, mMom.SimDescription, newGender, bonusMood, pregoGen, interactive, mBabyCustomizeData);
				}
				else
				{
					newBorn = Genetics.MakeBaby(dadDescription, mMom.SimDescription, newGender, bonusMood, pregoGen, interactive);
				}

				newBorn.WasCasCreated = false;

				mMom.Household.Add(newBorn);
				// Instantiated at an empty vector and then moved to the mother's position.
				Sim newbornSim = newBorn.Instantiate(Vector3.Empty);
				newbornSim.SetPosition(mMom.Position);

				// Home births keep the baby fully hidden until InternalHaveBabyHome reveals it.
				if (homeBirth)
				{
					TotallyHideBaby(newbornSim);
				}

                newBorns.Add(newbornSim);

				// May turn the newborn into a playable ghost. In that case the ghost-baby event
				// goes to the mother and, when known, to the dad Sim.
				CheckForGhostBaby(newbornSim);
				if (newbornSim.SimDescription.IsPlayableGhost)
				{
					EventTracker.SendEvent(EventTypeId.kHadGhostBaby, mMom, newbornSim);
					if ( mDad != null )
					{
						EventTracker.SendEvent(EventTypeId.kHadGhostBaby, mDad, newbornSim);
					}
				}

				// only fire for the first baby.
				if (i == 0)
				{
					EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kNewBaby, newbornSim.SimDescription));
				}
                
				// Midlife crisis updates
				MidlifeCrisisManager.OnHadChild(mMom.SimDescription);
				MidlifeCrisisManager.OnHadChild(dadDescription);

				EventTracker.SendEvent(EventTypeId.kNewOffspring, mMom, newbornSim);
				EventTracker.SendEvent(EventTypeId.kParentAdded, newbornSim, mMom);

				bool momShouldBeDisgraced = false;
				// Disgrace applies unless the dad's description is known, equals the mother's
				// Partner, and the genealogy partner type is Spouse. The dad Sim, when present,
				// gets the same event.
				if (dadDescription == null || (mMom.Partner != dadDescription) || mMom.SimDescription.CASGenealogy.PartnerType != PartnerType.Spouse)
				{
					// not pregnant with the spouse
					momShouldBeDisgraced = true;
					DisgracefulActionEvent evnt = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, mMom, DisgracefulActionType.PregnantWhenNotMarriedToOtherParent);
					EventTracker.SendEvent(evnt);
				}

				if (mDad != null)
				{
					if (momShouldBeDisgraced == true)
					{
						DisgracefulActionEvent evnt = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, mDad, DisgracefulActionType.PregnantWhenNotMarriedToOtherParent);
						EventTracker.SendEvent(evnt);
					}
					EventTracker.SendEvent(EventTypeId.kNewOffspring, mDad, newbornSim);
					EventTracker.SendEvent(EventTypeId.kParentAdded, newbornSim, mDad);
				}

				EventTracker.SendEvent(EventTypeId.kChildBornOrAdopted, null, newbornSim);

				// In the active household, a newborn loses FutureSim unless the mother or the dad
				// Sim has it. A missing dad counts as not having it.
				if (newbornSim.Household.IsActive)
				{
					// If neither parent is a future sim then the child should not be one either.
					if ((mDad != null && !mDad.TraitManager.HasElement(TraitNames.FutureSim)) || mDad == null)
					{
						if (!mMom.TraitManager.HasElement(TraitNames.FutureSim) && newbornSim.TraitManager.HasElement(TraitNames.FutureSim))
						{
							newbornSim.TraitManager.RemoveElement(TraitNames.FutureSim);
						}
					}
				}
			}

			// Only a dad unpacked from a mini description above is torn down here; live and stored
			// dads are untouched.
			if (dadMiniDescription != null)
			{
				// remove the temporarily unpacked dad
				dadDescription.Household.Destroy();
				dadDescription.Household.RemoveTemporary(dadDescription);
				dadDescription.Dispose(true, true);
				dadMiniDescription = null;
			}


			// this needs to be called at the end, since triplets were all appearing when the first gets added.
			if (mMom.Household != null)
			{
				mMom.Household.InvalidateThumbnail();
			}
			// Stats events exist for one, two or three babies; any other count sends none.
			switch (numForBirth)
			{
				case 1:
					// stats
					EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kNewBabySingle, mMom.SimDescription));
					if (mDad != null)
						EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kNewBabySingle, mDad.SimDescription));
					break;
				case 2:
					EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kNewBabyTwins, mMom.SimDescription));
					if (mDad != null)
						EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kNewBabyTwins, mDad.SimDescription));
					break;
				case 3:
					EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kNewBabyTriplets, mMom.SimDescription));
					if (mDad != null)
						EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kNewBabyTriplets, mDad.SimDescription));
					break;
			}

			return newBorns;
		}

		/// <summary>
		/// Packing variant. It makes child-age descendants without birth events and, when
		/// bAddToFamily is true, adds and instantiates them in the mother's household; it returns
		/// the descriptions.
		/// </summary>
		private List<SimDescription> CreateNewbornsBeforePacking(float bonusMoodPoints, bool bAddToFamily, int householdSimMembers, int householdPetMembers)
		{
			MiniSimDescription dadMiniDescription = null;

			SimDescription dadDescription;
			if (mDad == null || mDad.HasBeenDestroyed)
			{
				dadDescription = SimDescription.Find(DadDescriptionId);
				
				if (dadDescription == null)
				{
					// get back dad's description from his mini description...
					dadMiniDescription = MiniSimDescription.Find(DadDescriptionId);
					if (dadMiniDescription != null)
					{
						dadDescription = dadMiniDescription.UnpackSim();						
						dadDescription.Genealogy.SetSimDescription(dadDescription);
					}
				}
			}
			else
			{
				dadDescription = mDad.SimDescription;
			}

			float bonusMood = GetAverageMoodForBirth(dadDescription, bonusMoodPoints);

			System.Random pregoGen = new System.Random(mRandomGenSeed);

			// The household counts come from the caller, because the mother's household may not be
			// usable here.
			int numForBirth = GetNumForBirth(dadDescription, pregoGen, householdSimMembers, householdPetMembers);
			System.Random genderGen = new System.Random(mRandomGenSeed);
			List<SimDescription> newBorns = new List<SimDescription>();
			for (int i = 0; i < numForBirth; i++)
			{
				DetermineGenderOfBaby(genderGen);
				CASAgeGenderFlags newGender = mGender;
				mGender = CASAgeGenderFlags.None;

				SimDescription newBorn;

				newBorn = Genetics.MakeDescendant(dadDescription, mMom.SimDescription, CASAgeGenderFlags.Child, newGender, bonusMood, pregoGen, false, true, true, mMom.SimDescription.HomeWorld, false);

				newBorn.WasCasCreated = false;

				if (bAddToFamily)
				{
					mMom.Household.Add(newBorn);
					Sim newbornSim = newBorn.Instantiate(mMom.Position);
					CheckForGhostBaby(newbornSim);
				}


				newBorns.Add(newBorn);
			}

			// the dad was unpacked from his mini description only for this, so dispose of him again.
			if (dadMiniDescription != null)
			{
				dadDescription.Dispose(true, true);
			}

			return newBorns;
		}

		/// <summary>
		/// Sends kHadBaby for both parents, removes TakeToHospital and BabyIsComing, ends the
		/// pregnant walk and motive decay, hands out the new-baby buff, sets up newborn aging, and
		/// finally nulls the description's pregnancy.
		/// </summary>
		protected virtual void PregnancyComplete(List<Sim> newborns, List<Sim> followers)
		{
			if (mMom.IsSelectable)
			{
				Audio.StartObjectSound(mMom.ObjectId, "sting_baby_born", false);
			}

			Tutorialette.TriggerLesson(Lessons.Babies, mMom);

			EventTracker.SendEvent(new PregnancyEvent(EventTypeId.kHadBaby, mMom, mDad, this, newborns));

			if (mDad != null)
			{
				EventTracker.SendEvent(new PregnancyEvent(EventTypeId.kHadBaby, mDad, mMom, this, newborns));
			}

			mMom.RemoveInteractionByType(TakeToHospital.Singleton);
			mMom.BuffManager.RemoveElement(BuffNames.BabyIsComing);
			UnrequestPregnantWalkStyle();

			// Hunger decay is left as it is for vampires; bladder is reset for everyone.
			if (!mMom.SimDescription.IsVampire)
			{
				Motive hunger = mMom.Motives.GetMotive(CommodityKind.Hunger);
				if (hunger != null)
				{
					hunger.PregnantMotiveDecay = false;
				}
			}
			Motive bladder = mMom.Motives.GetMotive(CommodityKind.Bladder);
			if (bladder != null)
			{
				bladder.PregnantMotiveDecay = false;
			}

			// Defaults to a boy. One girl gives ItsAGirl, two give twins, three give triplets, and
			// any other count keeps ItsABoy.
			BuffNames buffToShow = BuffNames.ItsABoy;
			switch (newborns.Count)
			{
				case 3: // Triplets
					buffToShow = BuffNames.ItsTriplets;
					break;
				case 2: // twins
					buffToShow = BuffNames.ItsTwins;
					break;
				case 1: // single
					if (newborns[0].SimDescription.Gender == CASAgeGenderFlags.Female)
					{
						buffToShow = BuffNames.ItsAGirl;
					}
					break;
			}

			mMom.BuffManager.AddElement(buffToShow, Origin.FromNewBaby);
			if (mMom.HasTrait(TraitNames.Dramatic))
			{
				mMom.PlayReaction(ReactionTypes.JoyousCrying, ReactionSpeed.NowOrLater);
			}

			// notify the dad.
			if (mDad != null && !mDad.HasBeenDestroyed)
			{
				// Reactions and the notification happen only if the buff was actually added to the
				// dad.
				if (mDad.BuffManager.AddElement(buffToShow, Origin.FromNewBaby))
				{
					if (mDad.HasTrait(TraitNames.Dramatic))
					{
						mDad.PlayReaction(ReactionTypes.JoyousCrying, ReactionSpeed.NowOrLater);
					}

					// Shown only for a selectable dad outside the mother's household. The string
					// names one to three newborns to match the buff.
					if (mDad.IsSelectable && !mMom.Household.Contains(mDad.SimDescription))
					{
						// show TNS for a dad outside the household
						string localizedString = null;
						switch (buffToShow)
						{
							case BuffNames.ItsABoy:
								localizedString = Localization.LocalizeString("Gameplay/ActorSystems/Pregnancy:DadBabyBuffBoy", mDad, mMom, newborns[0]);
								break;
							case BuffNames.ItsAGirl:
								localizedString = Localization.LocalizeString("Gameplay/ActorSystems/Pregnancy:DadBabyBuffGirl", mDad, mMom, newborns[0]);
								break;
							case BuffNames.ItsTwins:
								localizedString = Localization.LocalizeString("Gameplay/ActorSystems/Pregnancy:DadBabyBuffTwins", mDad, mMom, newborns[0], newborns[1]);
								break;
							case BuffNames.ItsTriplets:
								localizedString = Localization.LocalizeString("Gameplay/ActorSystems/Pregnancy:DadBabyBuffTriplets", mDad, mMom, newborns[0], newborns[1], newborns[2]);
								break;
						}
						StyledNotification.Format format = new StyledNotification.Format(localizedString, StyledNotification.NotificationStyle.kGameMessagePositive);
						StyledNotification.Show(format, "glb_tns_baby_coming_r2");
					}
				}
			}

			// tell any followers that Sim got a baby buff.
			if (followers != null)
			{
				// Only toddler-age or older followers get the buff.
				foreach (Sim follower in followers)
				{
					// have to be at least a toddler to understand it's a new baby
					if (follower.SimDescription.ToddlerOrAbove)
					{
						follower.BuffManager.AddElement(buffToShow, Origin.FromNewBaby);
					}
				}
			}

			// Newborns of a non-active household get a deadline to age up. Every newborn gets
			// aging re-enabled.
			bool npcHousehold = !mMom.Household.IsActive;
			foreach (Sim baby in newborns)
			{
				if (npcHousehold)
				{
					// NPC babies age up to toddler within a limited number of days.
					baby.SimDescription.AgingState.AgeUpWithinNDays(kMaxDaysAsNPCBaby);
				}

				// Aging was canceled on newborns during pregnancy and childbirth, enable it.
				baby.SimDescription.PushAgingEnabledToAgingManager();
			}

			// Called last, after every field of this object has been used above.
			mMom.SimDescription.NullOutPregnancy();
		}

		/// <summary>
		/// A coin flip picks the mother's or the dad's death style from conception, and a style
		/// other than None makes the baby a playable ghost at once. Otherwise, a parent with the
		/// ghost-potion buff gives a kChanceForGhostBaby percent chance of an old-age ghost.
		/// </summary>
		protected virtual void CheckForGhostBaby(Sim s)
		{
			if (RandomUtil.CoinFlip())
			{
				s.SimDescription.SetDeathStyle(mMomDeathType, s.IsSelectable);
			}
			else
			{
				s.SimDescription.SetDeathStyle(mDadDeathType, s.IsSelectable);
			}

			if (s.SimDescription.DeathStyle != SimDescription.DeathType.None)
			{
				Urnstone.SimToPlayableGhost(s);
				return;
			}

			if (mMomWasGhostFromPotion || mDadWasGhostFromPotion)
			{
				if (RandomUtil.RandomChance(kChanceForGhostBaby))
				{
					s.SimDescription.SetDeathStyle(SimDescription.DeathType.OldAge, s.IsSelectable);
					Urnstone.SimToPlayableGhost(s);
				}
			}
		}

		/// <summary>
		/// A coin flip picks one parent's occult, which is dropped if it does not transfer to
		/// offspring. A successful mutation roll then replaces the result with a random allowed
		/// occult.
		/// </summary>
		protected OccultTypes OccultToInherit()
		{
			OccultTypes occult = RandomUtil.CoinFlip() ? mMomOccultType : mDadOccultType;
			if (!OccultManager.DoesOccultTransferToOffspring(occult))
			{
				occult = OccultTypes.None;
			}

			// chance of a random occult mutation
			if (RandomUtil.RandomChance01(mChanceOfRandomOccultMutation))
			{
				occult = ChooseARandomOccultMutation();
			}

			return occult;
		}

		/// <summary>
		/// Flushes the last mood interval after unsubscribing. Example: score 43200 gives
		/// 43200/4320 = 10; add 5 for the dad's one book, 10 for the mother's two books, 3 advice
		/// and 10 hospital bonus, for 38.
		/// </summary>
		float GetAverageMoodForBirth(SimDescription dadDescription, float bonusMoodPoints)
		{
			// unregister so that this final calculation doesn't happen twice.
			mMom.MoodManager.MoodChanged -= MoodManager_MoodChanged;

			MoodManager_MoodChanged();
			float averageMood = mPregnancyScore / 4320f;
			if (dadDescription != null)
			{
				averageMood += kPregnancyBookBonusDad * NumPregnancyBooksRead(dadDescription);
			}
			averageMood += kPregnancyBookBonusMom * NumPregnancyBooksRead(mMom.SimDescription);
			averageMood += mDoctorAdviceGivenBonus;
			averageMood += bonusMoodPoints;
			return averageMood;
		}


		/// <summary>
		/// WishedForLargeFamily on either parent is consumed and forces three. Otherwise the
		/// multiplier is capped, multiplied by fertility factors, and tested with one draw.
		/// GetAllowableNumChildren decides the final count from the household sizes.
		/// </summary>
		protected virtual int GetNumForBirth(SimDescription dadDescription, System.Random pregoRandom, int numSimMembers, int numPetMembers)
		{
			int numForBirth = 1;

			if (mMom.TraitManager.HasElement(TraitNames.WishedForLargeFamily))
			{
				mMom.TraitManager.RemoveElement(TraitNames.WishedForLargeFamily);

				// Triplets.
				numForBirth = 3;
			}
			if (dadDescription != null && dadDescription.TraitManager.HasElement(TraitNames.WishedForLargeFamily))
			{
				dadDescription.TraitManager.RemoveElement(TraitNames.WishedForLargeFamily);

				// Triplets.
				numForBirth = 3;
			}

			if (numForBirth != 3)
			{
				// The multiplied value is stored back, so fertility factors compound each time
				// this runs and are persisted.
				mMultipleBabiesMultiplier = Math.Min(mMultipleBabiesMultiplier, kMaxBabyMultiplier);

				if (mMom.HasTrait(TraitNames.FertilityTreatment) ||
					(mMom.BuffManager != null && mMom.BuffManager.HasElement(BuffNames.ATwinkleInTheEye)))
				{
					mMultipleBabiesMultiplier *= TraitTuning.kFertilityMultipleBabiesMultiplier;
				}

				if (dadDescription != null)
				{
					if ((dadDescription.HasTrait(TraitNames.FertilityTreatment)) ||
						(dadDescription.CreatedSim != null && dadDescription.CreatedSim.BuffManager != null && dadDescription.CreatedSim.BuffManager.HasElement(BuffNames.ATwinkleInTheEye)))
					{
						mMultipleBabiesMultiplier *= TraitTuning.kFertilityMultipleBabiesMultiplier;
					}
				}

				// With multiplier 1 and the defaults, a draw below 0.01 gives three, from 0.01 up
				// to 0.05 gives two, and otherwise one.
				double chance = pregoRandom.NextDouble();

				if (chance < kChanceOfTwins * mMultipleBabiesMultiplier)
				{
					numForBirth += 1;
					if (chance < kChanceOfTriplets * mMultipleBabiesMultiplier)
					{
						numForBirth += 1;
					}
				}
			}

			return Household.GetAllowableNumChildren(mMom.SimDescription, numForBirth, numSimMembers, numPetMembers);
		}

		/// <summary>
		/// Each food item moves the offset by kGenderOffsetPerFoodEaten. There is no clamp here;
		/// the clamp is applied when the sex is decided.
		/// </summary>
		public void IncreaseMaleChance()
		{
			mBabySexOffset -= kGenderOffsetPerFoodEaten;
		}

		public void IncreaseFemaleChance()
		{
			mBabySexOffset += kGenderOffsetPerFoodEaten;
		}

		/// <summary>
		/// A running session keeps its original start time when started again.
		/// </summary>
		public void StartWatchingKidsTv()
		{
			if (mTvStartTime.Ticks > 0)
			{
				// ignore repeat updates
				return;
			}

			mTvStartTime = SimClock.CurrentTime();
		}

		/// <summary>
		/// A session that ran alone is credited at the single rate. When the stereo is also
		/// running, UpdateMultiplier credits the overlap and the earlier stretch, and the stereo's
		/// start moves to now so those hours are not counted twice.
		/// </summary>
		public void StopWatchingKidsTv()
		{
			if (mTvStartTime.Ticks == 0)
			{
				// ignore repeat updates
				return;
			}

			if (mStereoStartTime.Ticks == 0)
			{
				float hours = SimClock.ElapsedTime(TimeUnit.Hours, mTvStartTime);
				mMultipleBabiesMultiplier += kKidMultiplierPerHour * hours;
			}
			else
			{
				// both stereo and tv were watched together.
				mStereoStartTime = UpdateMultiplier(mStereoStartTime, mTvStartTime);
			}

			mTvStartTime.Ticks = 0; // clear it since we're stopping
		}

		/// <summary>
		/// Same rule as the tv start: a running session keeps its original start.
		/// </summary>
		public void StartListeningKidsRadio()
		{
			if (mStereoStartTime.Ticks > 0)
			{
				// ignore repeat updates
				return;
			}

			mStereoStartTime = SimClock.CurrentTime();
		}

		/// <summary>
		/// Mirror of StopWatchingKidsTv with the tv and stereo roles swapped.
		/// </summary>
		public void StopListeningKidsRadio()
		{

			if (mStereoStartTime.Ticks == 0)
			{
				// ignore repeat updates
				return;
			}

			if (mTvStartTime.Ticks == 0)
			{
				float hours = SimClock.ElapsedTime(TimeUnit.Hours, mStereoStartTime);
				mMultipleBabiesMultiplier += kKidMultiplierPerHour * hours;
			}
			else
			{
				// both stereo and tv were watched together.
				mTvStartTime = UpdateMultiplier(mTvStartTime, mStereoStartTime);
			}

			mStereoStartTime.Ticks = 0; // clear it since we're stopping
		}

		/// <summary>
		/// Orders the two starts and credits both stretches. Stereo from 1:00, tv from 2:00,
		/// stopped at 4:00 gives 2h times 4 plus 1h times 1, so 9; the other session's start
		/// becomes 4:00.
		/// </summary>
		private DateAndTime UpdateMultiplier(DateAndTime one, DateAndTime two)
		{
			DateAndTime currentTime = SimClock.CurrentTime();
			if (one < two)
			{
				UpdateMultiplier(one, two, currentTime);
			}
			else
			{
				UpdateMultiplier(two, one, currentTime);
			}
			return currentTime;
		}

		/// <summary>
		/// first must be the earlier start. The overlap from second to now is credited at the
		/// double rate, and the stretch from first to second at the single rate.
		/// </summary>
		private void UpdateMultiplier(DateAndTime first, DateAndTime second, DateAndTime currentTime)
		{
			float hours = SimClock.ElapsedTime(TimeUnit.Hours, second, currentTime);
			mMultipleBabiesMultiplier += kDoubleKidMultiplierPerHour * hours;

			hours = SimClock.ElapsedTime(TimeUnit.Hours, first, second);
			mMultipleBabiesMultiplier += kKidMultiplierPerHour * hours;
		}

		/// <summary>
		/// Advice is stored only while the bonus is still 0, so the first nonzero advice stays; an
		/// advice score of 0 leaves it open.
		/// </summary>
		public void AdviceGiven(float score)
		{
			if (mDoctorAdviceGivenBonus == 0)
			{
				mDoctorAdviceGivenBonus = score;
			}
		}

		/// <summary>
		/// Counts two particular pregnancy books, so the result is 0, 1 or 2.
		/// </summary>
		public static int NumPregnancyBooksRead(SimDescription sim)
		{
			int numRead = 0;
			if (Book.HasBeenRead(sim, "PregnancyEricHW"))
			{
				numRead++;

			}
			if (Book.HasBeenRead(sim, "MorePregnancyEricHW"))
			{
				numRead++;
			}
			return numRead;
		}

		/// <summary>
		/// Fires every five minutes. A contraction is queued only when the mother has no current
		/// interaction.
		/// </summary>
		public void TriggerContraction()
		{
			if (mMom.CurrentInteraction == null)
			{
				InteractionInstance ii = HaveContraction.Singleton.CreateInstance(mMom, mMom, new InteractionPriority(InteractionPriorityLevel.High, 10), false, false);
				mMom.InteractionQueue.Add(ii);
			}
		}

		#endregion

		/// <summary>
		/// Removes the baby from the world, hides it completely and disables its dynamic footprint.
		/// Deep-snow effects are stopped when present.
		/// </summary>
		public static void TotallyHideBaby(Sim babyToHide)
		{
			babyToHide.RemoveFromWorld();
			babyToHide.SetHiddenFlags(HiddenFlags.Everything);
		   	babyToHide.SimRoutingComponent.DisableDynamicFootprint(); // turn off sim footprint so that other sims don't route around the baby

			if (babyToHide.DeepSnowEffectManager != null)
			{
				babyToHide.DeepSnowEffectManager.StopAllDeepSnowEffects(true);
			}
		}

		/// <summary>
		/// Reverses TotallyHideBaby. When the product version checked here is installed, a fairy
		/// newborn is also granted wings.
		/// </summary>
		public static void MakeBabyVisible(Sim babyToShow)
		{
			babyToShow.AddToWorld();
			babyToShow.SetHiddenFlags(0);
			babyToShow.SimRoutingComponent.EnableDynamicFootprint(); // turn on sim footprint so that other sims route around the sim again

			// fairy needs wings...
			if (GameUtils.IsInstalled(ProductVersion.EP7))
			{
				if (babyToShow.SimDescription.IsFairy)
				{
					OccultFairy fairy = babyToShow.OccultManager.GetOccultType(OccultTypes.Fairy) as OccultFairy;
					if (fairy != null)
					{
						fairy.GrantWings();
					}
				}
			}
		}
		
		/// <summary>
		/// Pushes one pickup per baby currently in the basket, each pointing back to the same
		/// basket.
		/// </summary>
		public static void SetupPickUpBabiesInBasket(Sim actor, BabyBasket basket, InteractionPriority priority, bool autonomous, bool cancellableByPlayer)
		{
			foreach (Sim baby in basket.BabiesInBasket)
			{
				PickUpOneBabyFromBasket ii = PickUpOneBabyFromBasket.Singleton.CreateInstance(baby, actor, priority, autonomous, cancellableByPlayer) as PickUpOneBabyFromBasket;
				ii.BabyBasket = basket;
				actor.InteractionQueue.PushAsContinuation(ii, true);
			}
		}

		/// <summary>
		/// Does nothing for a null basket. A baby still parented to the basket is set at the basket
		/// and made opaque; it goes through AttemptToPutInSafeLocation only while other babies
		/// remain, so the last one stays at the basket's position.
		/// </summary>
		public static void RemoveBabyFromBasket(BabyBasket basket, Sim baby)
		{
			if (basket != null)
			{
				basket.BabiesInBasket.Remove(baby);

				if (baby.Parent == basket)
				{
					baby.UnParent();
					baby.SetPosition(basket.Position);
					baby.SetOpacity(1, 0);

					if (basket.BabiesInBasket.Count != 0)
					{
						baby.AttemptToPutInSafeLocation(true);
					}
				}

				BabyBasket.InBabyBasket inBasket = baby.InteractionQueue.GetHeadInteraction() as BabyBasket.InBabyBasket;
				if (inBasket != null)
				{
					// exit this waiting around interaction right away
					inBasket.ExitBabyBasket = true;

				}
			}
		}

        #region IExportableContent implementation

        /// <summary>
        /// A struct, so GetCustimizeBabyData returns a copy, but the HairColor array and
        /// CurrentTraits list inside the copy are the same objects.
        /// </summary>
        public struct BabyCustomizeData
        {
            public bool IsBabyCustomized;
            public CASAgeGenderFlags Gender;
            public Color[] HairColor;
            public CASPartPreset EyeColorPreset;
            public List<ITraitEntryInfo> CurrentTraits;
        }

        /// <summary>
        /// Defaults to IsBabyCustomized false, in which case CreateNewborns uses ordinary genetics.
        /// </summary>
        private BabyCustomizeData mBabyCustomizeData;

		/// <summary>
		/// Writes the persisted scalar fields under their keys. Sim references, alarms, session
		/// start times, occult types and customization data are not part of the stream.
		/// </summary>
		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteUint64(kHashDadDescriptionId, DadDescriptionId);
			writer.WriteInt32(kHashPregnancyHour, mHourOfPregnancy);
			writer.WriteInt32(kHashPregnancyRandomGenSeed, mRandomGenSeed);
			writer.WriteUint32(kHashPregnancyGender, (uint)mGender);
			writer.WriteInt32(kHashPregnancyCurrentMoodScore, mCurrentMoodScore);
			writer.WriteFloat(kHashPregnancyScore, mPregnancyScore);
			writer.WriteFloat(kHashPregnancyMultipleBabiesMultiplier, mMultipleBabiesMultiplier);
			writer.WriteFloat(kHashPregnancyDoctorAdviceGivenBonus, mDoctorAdviceGivenBonus);
			writer.WriteFloat(kHashPregnancyBabySexOffset, mBabySexOffset);
			writer.WriteUint32(kHashPregnancyMomDeathType, (uint)mMomDeathType);
			writer.WriteUint32(kHashPregnancyDadDeathType, (uint)mDadDeathType);
			writer.WriteUint64(kHashPregnancyForcedTrait, (ulong)mForcedTrait);
			writer.WriteBool(kHashPregnancyMomWasGhost, mMomWasGhostFromPotion);
			writer.WriteBool(kHashPregnancyDadWasGhost, mDadWasGhostFromPotion);
			writer.WriteFloat(kHashChanceOfRandomOccultMutation, mChanceOfRandomOccultMutation);
			return true;
		}

		/// <summary>
		/// Reads each field with a default: the multiplier defaults to 1, other numbers to 0 and
		/// flags to false. An undefined sex value rejects the import after the dad id, hour and
		/// seed have already been assigned.
		/// </summary>
		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			reader.ReadUint64(kHashDadDescriptionId, out DadDescriptionId, 0);
			reader.ReadInt32(kHashPregnancyHour, out mHourOfPregnancy, 0);
			reader.ReadInt32(kHashPregnancyRandomGenSeed, out mRandomGenSeed, 0);
					
			uint gender = 0;
			reader.ReadUint32(kHashPregnancyGender, out gender, 0);
			if (Enum.IsDefined(typeof(CASAgeGenderFlags), gender) == false)
			{
				// Invalid CAS Age Gender Flags...
				return false;
			}

			mGender = (CASAgeGenderFlags)gender;

			reader.ReadInt32(kHashPregnancyCurrentMoodScore, out mCurrentMoodScore, 0);
			reader.ReadFloat(kHashPregnancyScore, out mPregnancyScore, 0);
			reader.ReadFloat(kHashPregnancyMultipleBabiesMultiplier, out mMultipleBabiesMultiplier, 1);
			reader.ReadFloat(kHashPregnancyDoctorAdviceGivenBonus, out mDoctorAdviceGivenBonus, 0);
			reader.ReadFloat(kHashPregnancyBabySexOffset, out mBabySexOffset, 0);
					
			// Each death type is read independently, so their order does not matter.
			GetDeathType(reader, kHashPregnancyDadDeathType, ref mDadDeathType);
			GetDeathType(reader, kHashPregnancyMomDeathType, ref mMomDeathType);

			GetForcedTrait(reader, kHashPregnancyForcedTrait, ref mForcedTrait);
			reader.ReadBool(kHashPregnancyMomWasGhost, out mMomWasGhostFromPotion, false);
			reader.ReadBool(kHashPregnancyDadWasGhost, out mDadWasGhostFromPotion, false);

			reader.ReadFloat(kHashChanceOfRandomOccultMutation, out mChanceOfRandomOccultMutation, 0);
			return true;
		}	

		/// <summary>
		/// Unknown stored values become None instead of failing the import.
		/// </summary>
		void GetDeathType(IPropertyStreamReader reader, uint hashCode, ref SimDescription.DeathType deathType)
		{
			uint deathTypeProperty = 0;
			reader.ReadUint32(hashCode, out deathTypeProperty, 0);

			if (Enum.IsDefined(typeof(SimDescription.DeathType), deathTypeProperty) == true)
			{
				deathType = (SimDescription.DeathType)deathTypeProperty;
			}
			else
			{
				deathType = SimDescription.DeathType.None;
			}
		}

		/// <summary>
		/// A stored 0 leaves the trait unchanged. A nonzero value that is not a defined trait
		/// becomes Unknown.
		/// </summary>
		void GetForcedTrait(IPropertyStreamReader reader, uint hashCode, ref TraitNames forcedTrait)
		{
			ulong forcedTraitProperty = 0;
			reader.ReadUint64(hashCode, out forcedTraitProperty, 0);
			if (forcedTraitProperty != 0)
			{
				forcedTrait = (TraitNames)forcedTraitProperty;
				if (TraitManager.sTraitEnumValues.IsDefined(forcedTrait) == false)
				{
					forcedTrait = TraitNames.Unknown;
				}
			}
		}

        /// <summary>
        /// Must call this when the Pregnancy becomes invalid!
        /// </summary>
        public virtual void ClearPregnancyData()
		{
			// Tears down what HourlyCallback and Continue set up: broadcaster, both alarms, bump,
			// hospital option and walk style. Buffs and motives are touched only for a mother not
			// yet destroyed, and then the description's pregnancy is nulled. With no mother, only
			// the broadcaster is disposed.
			if (mContractionBroadcast != null)
			{
				mContractionBroadcast.Dispose();
			}

			if (mMom != null)
			{
				mMom.RemoveAlarm(PreggersAlarm);
				mMom.RemoveAlarm(mContractionsAlarm);

				mMom.SimDescription.SetPregnancy(0);
				mMom.RemoveInteractionByType(TakeToHospital.Singleton);
				UnrequestPregnantWalkStyle();

				if (mMom.HasBeenDestroyed == false)
				{
					mMom.BuffManager.RemoveElement(BuffNames.BabyIsComing);

					if (!mMom.SimDescription.IsVampire)
					{
						Motive hunger = mMom.Motives.GetMotive(CommodityKind.Hunger);
						if (hunger != null)
						{
							hunger.PregnantMotiveDecay = false;
						}
					}

					Motive bladder = mMom.Motives.GetMotive(CommodityKind.Bladder);
					if (bladder != null)
					{
						bladder.PregnantMotiveDecay = false;
					}
				}
				
				mMom.SimDescription.NullOutPregnancy();
			}
		}

		/// <summary>
		/// Accepts 0 to kHoursOfPregnancy minus 1, so 72 with the defaults is ignored. Only the
		/// counter changes; buffs and alarms are not adjusted.
		/// </summary>
		public virtual void SetHourOfPregnancy(int hour)
		{
			if (hour >= 0 && hour < kHoursOfPregnancy)
			{
				mHourOfPregnancy = hour;
			}
		}

		#endregion

		#region Baby Customization

		public BabyCustomizeData GetCustimizeBabyData()
		{
			return mBabyCustomizeData;
		}

		public CASAgeGenderFlags GetCustomizedBabyGender()
		{
			return mBabyCustomizeData.Gender;
		}

		/// <summary>
		/// Copies hairColor.Length entries, so the stored array must be at least as long as the one
		/// passed in.
		/// </summary>
		public void GetCustomizedBabyHairColor(ref Color[] hairColor)
		{
			for (int i = 0; i < hairColor.Length; i++)
			{
				hairColor[i] = mBabyCustomizeData.HairColor[i];
			}
		}

		public CASPartPreset GetCustomizedBabyEyeColorPartPreset()
		{
			return mBabyCustomizeData.EyeColorPreset;
		}

		/// <summary>
		/// Creates and stores an empty list on first use, so callers never get null.
		/// </summary>
		public List<ITraitEntryInfo> GetCustomizedBabyTraits()
		{
			if (mBabyCustomizeData.CurrentTraits == null)
			{
				mBabyCustomizeData.CurrentTraits = new List<ITraitEntryInfo>();
			}
			return mBabyCustomizeData.CurrentTraits;
		}

		/// <summary>
		/// When the data is already customized, only a non-None sex and non-null fields overwrite
		/// what is stored. Otherwise the whole struct, including IsBabyCustomized, is replaced.
		/// </summary>
		public void SetCustomizedBabydata(BabyCustomizeData babyCustomizeData)
		{
			if (mBabyCustomizeData.IsBabyCustomized)
			{
				// only overwrite what was given
				if (babyCustomizeData.Gender != CASAgeGenderFlags.None)
				{
					mBabyCustomizeData.Gender = babyCustomizeData.Gender;
				}
				if (babyCustomizeData.EyeColorPreset != null)
				{
					mBabyCustomizeData.EyeColorPreset = babyCustomizeData.EyeColorPreset;
				}
				if (babyCustomizeData.HairColor != null)
				{
					mBabyCustomizeData.HairColor = babyCustomizeData.HairColor;
				}
				if (babyCustomizeData.CurrentTraits != null)
				{
					mBabyCustomizeData.CurrentTraits = babyCustomizeData.CurrentTraits;
				}
			}
			else
			{
				mBabyCustomizeData = babyCustomizeData;
			}
		}

		public void SetCustomizedBabyGender(CASAgeGenderFlags gender)
		{
			mBabyCustomizeData.Gender = gender;
		}

		public void SetCutomizedBabyEyeColorPart(CASPartPreset eyeColorPartPreset)
		{
			mBabyCustomizeData.EyeColorPreset = eyeColorPartPreset;
		}

		/// <summary>
		/// Copies exactly four colors into the stored array, which must already exist with at least
		/// four entries.
		/// </summary>
		public void SetCustomizedBabyHairColor(Color[] hairColor)
		{
			for (int i = 0; i < 4; i++)
			{
				mBabyCustomizeData.HairColor[i] = hairColor[i];
			}
		}

		/// <summary>
		/// Refills the same stored list in place. The foreach casts each entry to Trait.
		/// </summary>
		public void SetCustomizedBabyTraits(List<ITraitEntryInfo> currentTraits)
		{
			if (mBabyCustomizeData.CurrentTraits == null)
			{
				mBabyCustomizeData.CurrentTraits = new List<ITraitEntryInfo>();
			}
			else
			{
				mBabyCustomizeData.CurrentTraits.Clear();
			}

			foreach (Trait trait in currentTraits)
			{
				mBabyCustomizeData.CurrentTraits.Add(trait);
			}
		}

		public bool IsBabyCustomized()
		{
			return mBabyCustomizeData.IsBabyCustomized;
		}

		#endregion

		#region Test For Impregnate And The Impregnation
		/// <summary>
		/// Requires opposite sexes, romance allowed, neither Sim working as the reaper, a mummy, a
		/// robot or a lamp-bound genie, and at least one of them able to carry.
		/// </summary>
		public static bool CanTryForBaby(Sim a, Sim target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (GameUtils.IsUniversityWorld())
			{
				return false;
			}
			else if (a.SimDescription.Gender != target.SimDescription.Gender
				     && a.CanGetRomantic(target, true)
				     && (a.Service is GrimReaper) == false
				     && (target.Service is GrimReaper) == false
				     && a.SimDescription.IsMummy == false
				     && target.SimDescription.IsMummy == false
				     && a.SimDescription.IsRobot == false
				     && target.SimDescription.IsRobot == false)
			{
				if (a.SimDescription.IsGenie)
				{
					OccultGenie genie = a.SimDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
					if (genie.IsTiedToLamp == true)
					{
						return false;
					}
				}

				if (target.SimDescription.IsGenie)
				{
					OccultGenie genie = target.SimDescription.OccultManager.GetOccultType(OccultTypes.Genie) as OccultGenie;
					if (genie.IsTiedToLamp == true)
					{
						return false;
					}
				}

				if (CanGetPreggers(a, ref greyedOutTooltipCallback) 
					|| CanGetPreggers(target, ref greyedOutTooltipCallback))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only females qualify. Humans are also refused as elders or with the Pregnant buff, and
		/// pets with PregnantPet. Tourists are checked against their mini description's counts
		/// including pregnancies; others need a home lot and room in the household, and a tooltip
		/// is set on refusal.
		/// </summary>
		private static bool CanGetPreggers(Sim sim, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			SimDescription simDesc = sim.SimDescription;

			if (simDesc.IsFemale)
			{
				if (sim.IsHuman)
				{
					// Not for elders, or if already Pregnant
					if (simDesc.Age == CASAgeGenderFlags.Elder
						|| sim.BuffManager.HasElement(BuffNames.Pregnant))
					{
						return false;
					}
				}
				else
				{
					// Not if a pet is already Pregnant
					if (sim.BuffManager.HasElement(BuffNames.PregnantPet))
					{
						return false;
					}
				}

				if (sim.BuffManager.HasTransformBuff())
				{
					return false;
				}

				if (sim.Household.IsTouristHousehold)
				{
					MiniSimDescription miniSimDescription = MiniSimDescription.Find(simDesc.SimDescriptionId);
					if (miniSimDescription == null || Household.CanSpeciesGetAddedToHousehold(simDesc.Species, miniSimDescription.NumSimMemberIncludingPregnant, miniSimDescription.NumPetMemberIncludingPregnant) == false)
					{
						greyedOutTooltipCallback = () => Localization.LocalizeString("Gameplay/Actors/Sim/TryForBaby:TooManySims", sim);
						return false;
					}
				}
				else
				{
					if (sim.LotHome == null || sim.Household.CanAddSpeciesToHousehold(simDesc.Species, 1, true) == false)
					{
						greyedOutTooltipCallback = () =>
						                           	{
						                           		if (sim.Household.IsAlienHousehold)
						                           		{
						                           			return Localization.LocalizeString("Gameplay/Actors/Sim/TryForBaby:AlienNPCs", sim);
						                           		}
						                           		return Localization.LocalizeString("Gameplay/Actors/Sim/TryForBaby:TooManySims", sim);
						                           	};
						return false;
					}
				}
				
				return true;
			}

			return false;
		}

		/// <summary>
		/// The chance is a percentage. Fertility, MagicInTheAir and a full moon at night each add
		/// to it. WishedForLargeFamily sets it to 100 before the later additions, and a transform
		/// buff on either Sim vetoes it at the end.
		/// </summary>
		public static bool ShouldImpregnate(Sim simA, Sim simB, float baseChance)
		{
			if (GameUtils.IsUniversityWorld())
			{
				return false;
			}

			if (simA.SimDescription.IsEP11Bot || simB.SimDescription.IsEP11Bot)
			{
				return false;
			}

			// A female due to age up or with a vampire bite, or either Sim already pregnant,
			// blocks conception.
			if (((simA.SimDescription.Gender == CASAgeGenderFlags.Female) && (simA.SimDescription.IsDueToAgeUp() || simA.BuffManager.HasElement(BuffNames.VampireBite))) ||
			    ((simB.SimDescription.Gender == CASAgeGenderFlags.Female) && (simB.SimDescription.IsDueToAgeUp() || simB.BuffManager.HasElement(BuffNames.VampireBite))) ||
			    (simA.SimDescription.IsPregnant || simB.SimDescription.IsPregnant))
			{
				return false;
			}

			float chance = baseChance;

			if (simA.TraitManager.HasElement(TraitNames.FertilityTreatment) || 
			    (simA.BuffManager != null && simA.BuffManager.HasElement(BuffNames.ATwinkleInTheEye)))  
			{
				chance += TraitTuning.kFertilityBabyMakingChanceIncrease;
			}

			if (simB.TraitManager.HasElement(TraitNames.FertilityTreatment) || 
			    (simB.BuffManager != null && simB.BuffManager.HasElement(BuffNames.ATwinkleInTheEye)))  
			{
				chance += TraitTuning.kFertilityBabyMakingChanceIncrease;
			}

			if (simA.TraitManager.HasElement(TraitNames.WishedForLargeFamily))
			{
				// Guaranteed.
				chance = 100f;

				// Remove the buff.
				simA.BuffManager.RemoveElement(BuffNames.WishForLargeFamily);

			}

			if (simB.TraitManager.HasElement(TraitNames.WishedForLargeFamily))
			{
				// Guaranteed.
				chance = 100f;

				// Remove the buff.
				simB.BuffManager.RemoveElement(BuffNames.WishForLargeFamily);
			}

			if (simA.BuffManager != null)
			{
				if (simA.BuffManager.HasElement(BuffNames.MagicInTheAir))
				{
					chance += BuffMagicInTheAir.kBabyMakingChanceIncrease * 100f;
				}
			}

			if (simB.BuffManager != null)
			{
				if (simB.BuffManager.HasElement(BuffNames.MagicInTheAir))
				{
					chance += BuffMagicInTheAir.kBabyMakingChanceIncrease * 100f;
				}
			}

			if (SimClock.IsNightTime() && SimClock.IsFullMoon())
			{
				chance += kFullMoonImprovedBabyChance * 100f;
			}

			if ((simA.BuffManager != null && simA.BuffManager.HasTransformBuff()) || (simB.BuffManager != null && simB.BuffManager.HasTransformBuff()))
			{
				return false;
			}

			return RandomUtil.RandomChance(chance);
		}

		/// <summary>
		/// Two dog species may pair across dog types; any other pair must be the same species. Both
		/// must be adult or older and of opposite sexes, with no due age-up or existing pregnancy;
		/// pet fertility adds to the percentage.
		/// </summary>
		public static bool ShouldImpregnatePet(Sim simA, Sim simB, float baseChance)
		{
			SimDescription simADesc = simA.SimDescription;
			SimDescription simBDesc = simB.SimDescription;

			if (!simADesc.IsADogSpecies || !simBDesc.IsADogSpecies)
			{
				if (simADesc.Species != simBDesc.Species)
				{
					return false;
				}
			}

			if (simADesc.Gender == simBDesc.Gender)
			{
				return false;
			}

			if (!simADesc.AdultOrAbove || !simBDesc.AdultOrAbove)
			{
				return false;
			}

			if (simADesc.Gender == CASAgeGenderFlags.Female && simADesc.IsDueToAgeUp())
			{
				return false;
			}

			if (simBDesc.Gender == CASAgeGenderFlags.Female && simBDesc.IsDueToAgeUp())
			{
				return false;
			}

			if ((simADesc.IsPregnant || simBDesc.IsPregnant))
			{
				return false;
			}

			float chance = baseChance;

			if (simA.TraitManager.HasElement(TraitNames.FertilityTreatmentPet))
			{
				chance += TraitTuning.kFertilityLitterMakingChanceIncrease;
			}

			if (simB.TraitManager.HasElement(TraitNames.FertilityTreatmentPet))
			{
				chance += TraitTuning.kFertilityLitterMakingChanceIncrease;
			}

			return RandomUtil.RandomChance(chance);
		}
		#endregion

		#region Helpers

		// gives the mother days off work if she has an occupation.
		private void TryToGiveLeave()
		{
			// Five tuned days with two already paid gives 3 days and the plural message; five or
			// more paid gives none.
			Occupation occupation = mMom.CareerManager.Occupation;
			if (occupation != null)
			{
				int daysOff = Math.Max(0, kPregnantDaysOff - occupation.PaidDaysOff);
				if (daysOff > 0)
				{
					string localizedString = "";
					if (daysOff == 1)
					{
						localizedString = Localization.LocalizeString(mMom.IsFemale, "Gameplay/ActorSystems/Pregnancy:MomDaysOffSingular", mMom, daysOff);
					}
					else if (daysOff > 1)
					{
						localizedString = Localization.LocalizeString(mMom.IsFemale, "Gameplay/ActorSystems/Pregnancy:MomDaysOff", mMom, daysOff);
					}
					mMom.ShowTNSIfSelectable(localizedString, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid);
					occupation.TakePaidTimeOff(daysOff);
				}
			}

		}

		/// <summary>
		/// Produces the newborns as descriptions instead of running the delivery interactions. It
		/// then clears the pregnancy and puts a mother who still exists back in everyday clothes.
		/// </summary>
		public void CreateBabyBeforePacking()
		{
			// create the baby now, ready to pack
			if (GameUtils.IsOnVacation() || GameUtils.IsUniversityWorld())
			{
				// add the babies to the current household
				if (mMom.Household != null)
				{
					int numSimMembers;
					int numPetMembers;
					mMom.Household.GetNumberOfSimsAndPets(true, out numSimMembers, out numPetMembers);
					// Newborns are added and instantiated in the current household and recorded as
					// mini descriptions. Each member's mini description then gets the updated
					// member list.
					List<SimDescription> newBabyDescs = CreateNewbornsBeforePacking(0, true, numSimMembers, numPetMembers);

					foreach (SimDescription babyDesc in newBabyDescs)
					{
						MiniSimDescription.AddMiniSim(babyDesc);
					}

					// Now update all for that household
					mMom.Household.InvalidateThumbnail();

					List<SimDescription> sd = mMom.Household.AllSimDescriptions;
					foreach (SimDescription currentSd in sd)
					{
						MiniSimDescription miniSd = MiniSimDescription.Find(currentSd.SimDescriptionId);
						if (miniSd != null)
						{
							miniSd.UpdateHouseholdMembers(sd);
						}
					}

					Simulator.Sleep(0);
				}
			}
			else // mom's household has been removed, so the babies only go into the mini descriptions.
			{
				MiniSimDescription momMiniSimDescription = MiniSimDescription.Find(mMom.SimDescription.SimDescriptionId);

				if (momMiniSimDescription != null)
				{
					// Defaults count the mother alone when her mini description has no member
					// list.
					int numSimMembers = 1;
					int numPetMembers = 0;
					List<ulong> householdMembers = new List<ulong>();

					// Copy all the household member ids.
					if (momMiniSimDescription.HouseholdMembers != null)
					{
						numSimMembers = momMiniSimDescription.NumSimMemberIncludingPregnant;
						numPetMembers = momMiniSimDescription.NumPetMemberIncludingPregnant;
						householdMembers.AddRange(momMiniSimDescription.HouseholdMembers);
					}
					else
					{
						householdMembers.Add(momMiniSimDescription.SimDescriptionId);
					}

					List<SimDescription> newBabyDescs = CreateNewbornsBeforePacking(0, false, numSimMembers, numPetMembers);

					// Add the new-born SimDescriptions to the list of members
					while (newBabyDescs.Count > 0)
					{
						SimDescription babyDesc = newBabyDescs[0];
						MiniSimDescription.AddMiniSim(babyDesc);

						MiniSimDescription babyMiniDesc = MiniSimDescription.Find(babyDesc.SimDescriptionId);
						babyMiniDesc.mMotherDescId = momMiniSimDescription.SimDescriptionId;

						householdMembers.Add(babyDesc.SimDescriptionId);
						newBabyDescs.RemoveAt(0);
						babyDesc.Dispose();
					}

					// Update members for all households.
					foreach (ulong memberDescId in householdMembers)
					{
						MiniSimDescription memberMiniDesc = MiniSimDescription.Find(memberDescId);
						if (memberMiniDesc != null)
						{
							memberMiniDesc.UpdateHouseholdMembers(householdMembers);
						}
					}
				}
			}

			// go back to neutral, otherwise you'll be in pregnancy walk style until you zone.
			mMom.SimDescription.ClearPregnancyData();

			if (mMom.HasBeenDestroyed == false)
			{
				mMom.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);
			}
		}
		#endregion
	}
}
