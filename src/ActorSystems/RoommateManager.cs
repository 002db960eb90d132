/*
 * Runs a household's roommate system: it keeps a list of NPC roommate sim description ids, moves
 * those sims into the household, marks them unselectable and gives them roommate-only social
 * interactions. A daily alarm at kRoommateValidationTimeOfDay calls RoommateValidation. That
 * handler fills empty roommate slots with townies or newly generated sims, collects or bills rent
 * on kRoommateRentDay, and schedules a university welcome party once. StartAcceptingRoommates and
 * StopAcceptingRoommates switch the alarm on and off, and FixUp rebuilds the alarm, the household
 * callback and each roommate's interactions from the saved fields. Roommates leave through
 * KickRoommate, which clears their relationship bits before moving them to a townie household, or
 * through MakeRoommateSelectable, which keeps them as playable members. The nested interaction
 * classes let the player dismiss, mooch from or ask roommates to do chores, and give roommates
 * autonomous clean and repair loops over the lot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Moving;
using Sims3.UI;
using Sims3.Gameplay.Services;
using Sims3.UI.Controller;
using Sims3.UI.CAS;
namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Class that controls all roommate related logic.  It contains the methods to start/stop having roommates, add/remove roommates, etc
	/// </summary>
	[Persistable]
    public class RoommateManager
	{
		/// <summary>
		/// Selects which genders CanBeRoommate accepts and RoommateValidation spawns; Coed allows
		/// both, and sorority or fraternity lots force Female or Male.
		/// </summary>
		public enum RoommateTypes
		{
			Coed,
			Male,
			Female
		}

        [Tunable, TunableComment("Min LTR needed to allow a player to ask a sim to be their roommate.")]
		public static float kRoommateLTRForInvite = 20f;

		[Tunable, TunableComment("Time of day (in 24 hour time) to run the roommate validation check.")]
		public static float kRoommateValidationTimeOfDay = 9f;

		/// <summary>
		/// Rent per roommate is the home lot's Cost times this, truncated to int: a lot costing
		/// 2,000 gives 18,000 per roommate with the default 9.
		/// </summary>
		[Tunable, TunableComment("This value is multiplied by the cost of a lot to determine how much each roommate pays in rent.")]
		public static float kRoommateRentMultiplier = 9f;

		[Tunable, TunableComment("These are the traits that make the 'Ask Roommate To' social display as 'Convince Roommate To'")]
		public static TraitNames[] kConvinceTraits = new TraitNames[]
		{
			TraitNames.Schmoozer,
			TraitNames.Charismatic
		};

		[Tunable, TunableComment("These are the traits that make the 'Ask Roommate To' social display as 'Encourage Roommate To'")]
		public static TraitNames[] kEncourageTraits = new TraitNames[]
		{
			TraitNames.Nurturing,
			TraitNames.Good,
			TraitNames.FamilyOriented
		};

        [Tunable, TunableComment("These are the traits that make the 'Ask Roommate To' social display as 'Nag Roommate To'")]
		public static TraitNames[] kNagTraits = new TraitNames[]
		{
			TraitNames.Snob,
			TraitNames.Diva,
			TraitNames.Grumpy,
			TraitNames.MeanSpirited
		};

		[Tunable, TunableComment("The amount of Mooch skill a sim gains when mooching from a roommate")]
		public static float kRoommateMoochSkillGain = 100f;

		[Tunable, TunableComment("The min amount of simoleons gained when a sim mooches from roommates")]
		public static int kRoommateMoochMinMoney = 10;

		[Tunable, TunableComment("The max amount of simoleons gained when a sim mooches from roommates")]
		public static int kRoommateMoochMaxMoney = 100;

		[Tunable, TunableComment("The day of the week that roommates will pay rent. This will happen at the same time that roommates are validated (kRoommateValidationTimeOfDay)")]
		public static DaysOfTheWeek kRoommateRentDay = DaysOfTheWeek.Friday;

		[Tunable, TunableComment("When a roommate is asked to fix objects on the lot, this is the default amount of time they will spend fixing objects.")]
		public static float kRoommateFixObjectsDuration = 60f;

		[Tunable, TunableComment("When a roommate is asked to clean up the lot, this is the default amount of time they will spend cleaning.")]
		public static float kRoommateCleanLotDuration = 60f;

		/// <summary>
		/// Dismiss Roommate interaction
		/// </summary>
		private sealed class DismissRoommate : ImmediateInteraction<Sim, Sim>
		{
			/// <summary>
			/// Shared definition that AddRoommateInteractions attaches to each roommate and
			/// RemoveRoommateInteractions takes off again.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new DismissRoommate.Definition();

			/// <summary>
			/// Kicks first, so the sim is no longer a roommate and sits in a townie household, then
			/// sends it home and returns the result of MakeSimGoHome.
			/// </summary>
			protected override bool Run()
			{
				Household.RoommateManager.KickRoommate(base.Target.SimDescription);
				return Sim.MakeSimGoHome(base.Target, false);
			}

			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DismissRoommate>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return Sim.LocalizeString(target.IsFemale, "DismissRoommate", new object[0]);
				}

				/// <summary>
				/// Offered only to a player-directed, selectable actor and only on a sim the
				/// manager lists as a roommate, so autonomy never dismisses anyone.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous)
					{
						return false;
					}
					if (!a.IsSelectable)
					{
						return false;
					}
					if (!Household.RoommateManager.IsNPCRoommate(target))
					{
						return false;
					}
					return true;
				}

				/// <summary>
				/// Places the interaction under the Roommates social submenu.
				/// </summary>
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Localization.LocalizeString(isFemale, "Gameplay/Excel/Socializing/ParentMenu:Roommates", new object[0])
					};
				}
			}
		}

		/// <summary>
		/// Social that asks a roommate to do one chore; each chore is a separate definition created
		/// by AddInteractions, and the chosen chore drives the name and the speech balloon.
		/// </summary>
		public class AskRoommateTo : SocialInteractionA
		{
			public sealed class Definition : SocialInteractionA.Definition
			{
				/// <summary>
				/// None is the value held by the menu-less Singleton; Test rejects it, so only the
				/// four real chores are ever offered.
				/// </summary>
				public enum ChoreTypes
				{
					None,
					CleanUp,
					FixBrokenThings,
					MakeMeal,
					TendToPlants
				}

				/// <summary>
				/// Registered on roommates; its AddInteractions expands it into one definition per
				/// ChoreTypes value.
				/// </summary>
				public static readonly InteractionDefinition Singleton = new AskRoommateTo.Definition();

				/// <summary>
				/// Null for None, otherwise the localized chore name looked up by the enum member's
				/// name in the Roommates string table.
				/// </summary>
				public string mLocalizedInteractionName;

				public AskRoommateTo.Definition.ChoreTypes mChoreType = AskRoommateTo.Definition.ChoreTypes.None;

				public Definition() : base("Ask Roommate To", null, null, false)
				{
				}

				public Definition(AskRoommateTo.Definition.ChoreTypes type, string[] path, bool isFemale) : base("Ask Roommate To", path, null, false)
				{
					this.mChoreType = type;
					if (this.mChoreType != AskRoommateTo.Definition.ChoreTypes.None)
					{
						this.mLocalizedInteractionName = RoommateManager.LocalizeRoommateString(this.mChoreType.ToString(), isFemale);
					}
				}

				/// <summary>
				/// Builds the two-level menu path shared by every chore: the Roommates parent, then
				/// a verb chosen from the actor's traits followed by an ellipsis. Traits are
				/// checked in the order convince, encourage, nag, so an actor who is both
				/// Charismatic and Grumpy gets Convince; with none of the listed traits the verb
				/// stays Ask. The strings use the target's gender.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
				{
					string key = "AskRoommateTo";
					if (actor.TraitManager.HasAnyElement(RoommateManager.kConvinceTraits))
					{
						key = "ConvinceRoommateTo";
					} else
					{
						if (actor.TraitManager.HasAnyElement(RoommateManager.kEncourageTraits))
						{
							key = "EncourageRoommateTo";
						} else
						{
							if (actor.TraitManager.HasAnyElement(RoommateManager.kNagTraits))
							{
								key = "NagRoommateTo";
							}
						}
					}
					string[] path = new string[]
					{
						Localization.LocalizeString(target.IsFemale, "Gameplay/Excel/Socializing/ParentMenu:Roommates", new object[0]),
						RoommateManager.LocalizeRoommateString(key, target.IsFemale) + Localization.Ellipsis
					};
					// Adds a definition for every enum value, including None; the None entry is
					// filtered out later by Test.
					Array values = Enum.GetValues(typeof(AskRoommateTo.Definition.ChoreTypes));
					for (int i = 0; i < values.Length; i++)
					{
						AskRoommateTo.Definition.ChoreTypes type = (AskRoommateTo.Definition.ChoreTypes)values.GetValue(i);
						results.Add(new InteractionObjectPair(new AskRoommateTo.Definition(type, path, target.IsFemale), iop.Target));
					}
				}

				protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
				{
					return this.mLocalizedInteractionName;
				}

				/// <summary>
				/// Requires a roommate target the actor no longer needs to greet, a real chore and
				/// the base social test; TendToPlants also needs at least one plant on the target's
				/// home lot that passes TendTest for the actor.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!Household.RoommateManager.IsNPCRoommate(target))
					{
						return false;
					}
					if (a.NeedsToBeGreeted(target))
					{
						return false;
					}
					if (this.mChoreType == AskRoommateTo.Definition.ChoreTypes.None)
					{
						return false;
					}
					if (!base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback))
					{
						return false;
					}
					if (this.mChoreType == AskRoommateTo.Definition.ChoreTypes.TendToPlants)
					{
						// Returns true at the first plant that passes; with no plants, or none
						// tendable, the result stays false.
						Sims3.Gameplay.Objects.Gardening.Plant[] objects = target.LotHome.GetObjects<Sims3.Gameplay.Objects.Gardening.Plant>();
						bool result = false;
						foreach (Sims3.Gameplay.Objects.Gardening.Plant parameters in objects)
						{
							if (Sims3.Gameplay.Objects.Gardening.Plant.TendTest(parameters, a))
							{
								result = true;
								return result;
							}
						}
						return result;
					}
					return true;
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					InteractionInstance interactionInstance = new AskRoommateTo();
					interactionInstance.Init(ref parameters);
					return interactionInstance;
				}
			}

			/// <summary>
			/// Joins the verb segment of the path, for example the localized Nag Roommate To with
			/// its ellipsis, with the chore name.
			/// </summary>
			public override string GetInteractionName()
			{
				AskRoommateTo.Definition definition = base.InteractionDefinition as AskRoommateTo.Definition;
				if (definition != null)
				{
					return definition.mPath[1] + " " + definition.mLocalizedInteractionName;
				}
				return "ERROR!!! talk to jordan pike about ask roommate to social";
			}

			/// <summary>
			/// Shows a chore-specific icon in a high-priority speech balloon over the actor with no
			/// cooldown and returns it; for None, or a definition that is not an AskRoommateTo one,
			/// nothing is shown and null is returned.
			/// </summary>
			protected override ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
			{
				AskRoommateTo.Definition definition = base.InteractionDefinition as AskRoommateTo.Definition;
				if (definition != null)
				{
					string icon;
					switch (definition.mChoreType)
					{
					case AskRoommateTo.Definition.ChoreTypes.CleanUp:
						icon = "ep5_balloon_vacuumcleaner";
						break;
					case AskRoommateTo.Definition.ChoreTypes.FixBrokenThings:
						icon = "balloon_trait_handy";
						break;
					case AskRoommateTo.Definition.ChoreTypes.MakeMeal:
						icon = "balloon_moodlet_meal";
						break;
					case AskRoommateTo.Definition.ChoreTypes.TendToPlants:
						icon = "balloon_flowerpot";
						break;
					default:
						return null;
					}
					ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(icon);
					balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
					balloonData.mPriority = ThoughtBalloonPriority.High;
					balloonData.mCoolDown = ThoughtBalloonCooldown.None;
					Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
					return balloonData;
				}
				return null;
			}
		}

		/// <summary>
		/// Mooch From Roommate interaction
		/// </summary>
		public sealed class MoochFromRoommateDefinition : SocialInteractionA.Definition
		{
			/// <summary>
			/// Singleton has an empty path; AddInteractions swaps in a copy under the Roommates
			/// submenu, localized for the target's gender.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new RoommateManager.MoochFromRoommateDefinition();

			public MoochFromRoommateDefinition() : base("Mooch From Roommate", new string[0], null, false)
			{
			}

			public MoochFromRoommateDefinition(bool isFemale) : base("Mooch From Roommate", new string[]
			{
				Localization.LocalizeString(isFemale, "Gameplay/Excel/Socializing/ParentMenu:Roommates", new object[0])
			}, null, false)
			{
			}

			/// <summary>
			/// Same gate as the chore social: the target must be a roommate the actor no longer
			/// needs to greet, and then the base social test decides.
			/// </summary>
			protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				if (!Household.RoommateManager.IsNPCRoommate(target))
				{
					return false;
				}
				if (a.NeedsToBeGreeted(target))
				{
					return false;
				}
				return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
			}

			protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
			{
				results.Add(new InteractionObjectPair(new RoommateManager.MoochFromRoommateDefinition(target.IsFemale), iop.Target));
			}
		}

		/// <summary>
		/// Interaction for the autonomous sim aspect of the roommate system.  This is cleaning up the lot.
		/// </summary>
		public sealed class CleanUpLot : Interaction<Sim, Lot>
		{
			/// <summary>
			/// Interaction that cleans the roommate's lot one object at a time by re-queuing itself
			/// after each cleaning pass.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new CleanUpLot.Definition();

			/// <summary>
			/// Set on the first Run and copied to each re-queued instance, so the time limit spans
			/// the whole chain rather than a single pass.
			/// </summary>
			private DateAndTime? mStartTime = null;

			/// <summary>
			/// Counts how many times each object has been chosen; the same dictionary is handed to
			/// every re-queued instance and to FindNearestObjectToClean.
			/// </summary>
			private Dictionary<GameObject, int> mBlockCounts = new Dictionary<GameObject, int>();

			/// <summary>
			/// Ends the chain once more than kRoommateCleanLotDuration game minutes have passed
			/// since the first pass, or when nothing is left to clean. Otherwise it picks the
			/// nearest candidate whose interaction passes Test, raising that object's count on
			/// every pick. It pushes that cleaning as a continuation and queues a fresh CleanUpLot
			/// after it, carrying the same start time and counts.
			/// </summary>
			protected override bool Run()
			{
                if (mStartTime == null)
                {
                    mStartTime = SimClock.CurrentTime();
                }

				// With the default of 60, a chain started at 10:00 stops at the first Run after
				// 11:00.
				if (SimClock.ElapsedTime( TimeUnit.Minutes, mStartTime.Value ) > kRoommateCleanLotDuration)
				{
					Actor.AddExitReason( ExitReason.Finished );
					return true;
				}

				InteractionInstance nextInteraction = null;
				int currentCount;

				do
				{
					nextInteraction = Target.FindNearestObjectToClean(Actor, false, true, mBlockCounts);
					// We're done cleaning
					if (nextInteraction == null)
					{
						Actor.AddExitReason( ExitReason.Finished );
						return true;
					}

					// only ever clean the same object a few times (so that if there are two nearby objects that need cleaning each roommate won't just bounce back and forth).
					if (mBlockCounts.TryGetValue( nextInteraction.Target as GameObject, out currentCount ) == false)
					{
						currentCount = 0;
					}

					// The count rises even when the candidate then fails Test, so a rejected
					// object also moves toward its limit.
					mBlockCounts[nextInteraction.Target as GameObject] = currentCount + 1;

				} while (nextInteraction.Test() == false);

				// These two lines make the roommate walk back over to continue cleaning once they're done doing a "clean" pass over an object.
				Actor.InteractionQueue.PushAsContinuation( nextInteraction, true );
				// Copies the start time and counts into the new instance; without this each pass
				// would restart the timer and forget which objects were already cleaned.
				CleanUpLot cleanUpLot = Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer) as CleanUpLot;
				cleanUpLot.mStartTime = mStartTime;
				cleanUpLot.mBlockCounts = mBlockCounts;
				return Actor.InteractionQueue.AddNext( cleanUpLot );
			}

			private sealed class Definition : InteractionDefinition<Sim, Lot, CleanUpLot>
			{
				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Interaction for the autonomous sim aspect of the roommate system.  This is fixing broken objects on the lot.
		/// </summary>
		public sealed class FixObjectsOnLot : Interaction<Sim, Lot>
		{
			/// <summary>
			/// Interaction that repairs broken objects on the roommate's lot until time runs out or
			/// nothing is broken.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new FixObjectsOnLot.Definition();

			/// <summary>
			/// Runs Loop through DoLoop with commodity updates around it; Loop ends the interaction
			/// by adding a Finished exit reason.
			/// </summary>
			protected override bool Run()
			{
				StandardEntry();
				BeginCommodityUpdates();
				bool result = DoLoop(ExitReason.Default, new InsideLoopFunction(Loop), null);
				EndCommodityUpdates(result);
				StandardExit();
				return result;
			}

			/// <summary>
			/// Each tick ends the loop once its lifetime passes kRoommateFixObjectsDuration, or
			/// once no broken repairable object remains. Otherwise it picks a random broken object
			/// and runs, inline and before the next tick, every repairing interaction that object
			/// offers the actor.
			/// </summary>
			private void Loop(StateMachineClient smc, LoopData data)
			{
				if (data.mLifeTime > kRoommateFixObjectsDuration)
				{
					Actor.AddExitReason( ExitReason.Finished );
					return;
				}

				List<IGameObject> list = Target.GetObjects<IGameObject>(RepairableBroken);
				if (list.Count > 0)
				{
					IGameObject randomObjectFromList = RandomUtil.GetRandomObjectFromList<IGameObject>(list);
					List<InteractionObjectPair> allInteractionsForActor = randomObjectFromList.GetAllInteractionsForActor(this.Actor);
					foreach (InteractionObjectPair iop in allInteractionsForActor)
					{
						if (iop.InteractionDefinition is RepairableComponent.IRepairingInteractionDefinition)
						{
							InteractionInstance interactionInstance = iop.InteractionDefinition.CreateInstance(randomObjectFromList, this.Actor, GetPriority(), Autonomous, CancellableByPlayer);
							interactionInstance.ConfigureInteraction();
							interactionInstance.RunInteraction();
							// After each repair it removes every exit reason except
							// MidRoutingAction, UserCanceled, TimedOut and MaxSkillPointsAchieved,
							// so only those four stay set when the outer loop continues.
							this.Actor.RemoveExitReason( ~(ExitReason.MidRoutingAction | ExitReason.UserCanceled | ExitReason.TimedOut | ExitReason.MaxSkillPointsAchieved) );
						}
					}
				} else
				{
					Actor.AddExitReason( ExitReason.Finished );
				}
			}
			
			/// <summary>
			/// Filter for GetObjects: repairable objects whose Repairable component reports Broken.
			/// </summary>
			private static bool RepairableBroken(IGameObject obj)
			{
				return obj.IsRepairable && obj.Repairable.Broken;
			}

			private sealed class Definition : InteractionDefinition<Sim, Lot, FixObjectsOnLot>
			{
				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
		}

        /// <summary>
        /// Id of the household that PutRoommateInTowniePool created last; static, so it is shared
        /// by every manager.
        /// </summary>
        private static ulong mLastHouseholdId;

        /// <summary>
        /// Handle of the daily validation alarm; kInvalidHandle means none, which lets StartAlarm
        /// and StopAlarm avoid adding or removing twice. It is not saved, so FixUp recreates it.
        /// </summary>
        [Persistable(false)]
        AlarmHandle mRoommateValidationAlarm;

        /// <summary>
        /// Upper bound for mRoommates.Count, enforced by AddRoommate and by the fill loop in
        /// RoommateValidation.
        /// </summary>
        int mMaxNumRoommates;

        bool mAcceptingRoommates;

        RoommateTypes mRoommateType;

        /// <summary>
        /// SimDescriptionIds of the current NPC roommates; this list alone decides who
        /// IsNPCRoommate treats as a roommate.
        /// </summary>
        List<ulong> mRoommates;

        /// <summary>
        /// Set once the university welcome party has been scheduled; StartAcceptingRoommates clears
        /// it.
        /// </summary>
        public bool mHasThrownWelcomeParty;

        public int MaxNumRoommates
        {
            get
            {
                return mMaxNumRoommates;
            }
        }

        public bool AcceptingRoommates
        {
            get
            {
                return mAcceptingRoommates;
            }
        }

        public RoommateTypes RoommateType
        {
            get
            {
                return mRoommateType;
            }
        }

        /// <summary>
        /// Starts with no roommates and no alarm; accepting stays off until
        /// StartAcceptingRoommates.
        /// </summary>
        public RoommateManager()
        {
            mRoommates = new List<ulong>();
            mRoommateValidationAlarm = AlarmHandle.kInvalidHandle;
        }

        public void Init()
        {
        }

        /// <summary>
        /// Detaches from the active household's member changes and cancels the alarm.
        /// </summary>
        public void Shutdown()
        {
            RemoveCallbacks(Household.ActiveHousehold);
            StopAlarm();
        }

        /// <summary>
        /// Rebuilds runtime state from the saved fields. The alarm is stopped first so that it is
        /// added fresh only while accepting. With EP9 installed it re-registers the callback when
        /// there are roommates and re-adds interactions to every roommate whose sim exists;
        /// otherwise it stops accepting and turns existing roommates into selectable members.
        /// </summary>
        public void FixUp()
        {
            StopAlarm();

            if (Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP9))
            {
                if (mAcceptingRoommates)
                {
                    StartAlarm();
                }

                if (mRoommates.Count > 0)
                {
                    SetupCallbacks(Household.ActiveHousehold);
                }

                SimDescription roomie;
                foreach (ulong id in mRoommates)
                {
                    roomie = SimDescription.Find(id);
                    if (roomie != null && roomie.CreatedSim != null)
                    {
                        AddRoommateInteractions(roomie.CreatedSim);
                    }
                }
            }
            else //If the player downgrades we don't want to force them to have roommates and make sure they aren't accepting more
            {
                mAcceptingRoommates = false;
                if(Household.ActiveHousehold != null)
                    MakeAllRoommatesSelectable(Household.ActiveHousehold);
            }
        }

        /// <summary>
        /// Adds an alarm for all days of the week at kRoommateValidationTimeOfDay, 9 by default,
        /// that calls RoommateValidation; a call while one already exists does nothing.
        /// </summary>
        private void StartAlarm()
        {
            if (mRoommateValidationAlarm == AlarmHandle.kInvalidHandle)
            {
                mRoommateValidationAlarm = AlarmManager.Global.AddAlarmDay(kRoommateValidationTimeOfDay,
                    DaysOfTheWeek.All, RoommateValidation, "RoommateValidation", AlarmType.NeverPersisted, null);
            }
        }

        private void StopAlarm()
        {
            if (mRoommateValidationAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mRoommateValidationAlarm);
                mRoommateValidationAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Removes before adding, so repeated calls leave one subscription instead of stacking
        /// duplicate handlers that would each handle a removal.
        /// </summary>
        private void SetupCallbacks(Household household)
        {
            if (household != null)
            {
                household.HouseholdSimsChanged -= new Household.HouseholdSimsChangedCallback(HouseholdSimChanged);
                household.HouseholdSimsChanged += new Household.HouseholdSimsChangedCallback(HouseholdSimChanged);
            }
        }

        private void RemoveCallbacks(Household household)
        {
            if (household != null)
            {
                household.HouseholdSimsChanged -= new Household.HouseholdSimsChangedCallback(HouseholdSimChanged);
            }
        }

        /// <summary>
        /// Drops a roommate from the list when it leaves the household by some other route. When
        /// KickRoommate is the cause, the id is already gone, so IsNPCRoommate is false here and
        /// nothing runs twice.
        /// </summary>
        public void HouseholdSimChanged(HouseholdEvent householdEvent, IActor member, Household oldHousehold)
        {
            if (householdEvent == HouseholdEvent.kSimRemoved)
            {
                Sim sim = member as Sim;
                if (sim != null && IsNPCRoommate(sim))
                {
                    RemoveRoommateInternal(sim.SimDescription);
                }
            }
        }

        private static string LocalizeRoommateString(string s, bool isFemale)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Interactions/Roommates:" + s, new object[0]);
        }

        /// <summary>
        /// True only for a household with a home lot that is neither a dorm nor an apartment, while
        /// not on vacation; RoommateValidation collects rent only in that case.
        /// </summary>
        public static bool CanControlRoommateServices(Household household)
        {
            if (household == null || household.LotHome == null)
            {
                return false;
            }
            if (household.LotHome.IsDormitoryLot)
            {
                return false;
            }
            if (household.LotHome.IsApartmentLot)
            {
                return false;
            }
            if (GameUtils.IsOnVacation())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Per-roommate rent; it expects a household with a home lot, and a null household yields
        /// 0.
        /// </summary>
        public static int GetRentAmount(Household household)
        {
            if (household != null)
            {
                return (int)(household.LotHome.Cost * kRoommateRentMultiplier);
            }
            return 0;
        }

        public void SetRoommateType(RoommateTypes type)
        {
            mRoommateType = type;
        }

        public void SetMaxRoommateNumber(int num)
        {
            mMaxNumRoommates = num;
        }

        /// <summary>
        /// Forces Female on sorority lots and Male on fraternity lots, otherwise Coed. It then
        /// turns acceptance on with the given cap, resets the welcome party flag and starts the
        /// daily alarm; household must not be null.
        /// </summary>
        public void StartAcceptingRoommates(int maxNumRoommates, Household household)
        {
            if (household.LotHome != null && household.LotHome.IsSororityLot)
            {
                mRoommateType = RoommateTypes.Female;
            }
            else if (household.LotHome != null && household.LotHome.IsFraternityLot)
            {
                mRoommateType = RoommateTypes.Male;
            }
            else
            {
                mRoommateType = RoommateTypes.Coed;
            }
            mAcceptingRoommates = true;
            mMaxNumRoommates = maxNumRoommates;
            mHasThrownWelcomeParty = false;
            StartAlarm();
        }

        /// <summary>
        /// Caps roommates at the free space in an eight-member household: with 3 members, counting
        /// pregnancy, the cap is 5.
        /// </summary>
        public void StartAcceptingRoommates(Household household)
        {
            int numRoommates = 8 - household.NumActorMembersCountingPregnancy;
            StartAcceptingRoommates(numRoommates, household);
        }

        /// <summary>
        /// Stops the daily check from adding roommates; existing ones stay unless
        /// kickExistingRoommates is true.
        /// </summary>
        public void StopAcceptingRoommates(bool kickExistingRoommates)
        {
            mAcceptingRoommates = false;
            StopAlarm();

            if (kickExistingRoommates)
            {
                KickExistingRoommates();
            }
        }

        /// <summary>
        /// Always works on the first id: KickRoommate removes it through RemoveRoommateInternal,
        /// and an id with no description is removed directly, so the list shrinks on every pass
        /// until it is empty. Each kicked sim that exists in the world is sent home.
        /// </summary>
        public void KickExistingRoommates()
        {
            if (mRoommates.Count > 0)
            {
                while (mRoommates.Count > 0)
                {
                    SimDescription roommate = SimDescription.Find(mRoommates[0]);
                    if (roommate != null)
                    {
                        KickRoommate(roommate);
                        Sim roommateSim = roommate.CreatedSim;
                        if (roommateSim != null)
                        {
                            Sim.MakeSimGoHome(roommateSim, false);
                        }
                    }
                    else
                    {
                        mRoommates.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Daily alarm handler. For the active household it refreshes the gender rule from the lot,
        /// skips everything while a move is in progress, fills vacancies, then handles rent on
        /// kRoommateRentDay. The university welcome party is scheduled at most once, outside the
        /// household check.
        /// </summary>
        public void RoommateValidation()
        {
            if (Household.ActiveHousehold != null)
            {
                // Lot may have changed from dorm> sorority
                if (Household.ActiveHouseholdLot != null)
                {
                    if (Household.ActiveHouseholdLot.IsSororityLot)
                    {
                        mRoommateType = RoommateTypes.Female;
                    }
                    else if (Household.ActiveHouseholdLot.IsFraternityLot)
                    {
                        mRoommateType = RoommateTypes.Male;
                    }
                }

                // don't worry about roommates if the household is in the process of moving.
                if (GameplayMovingModel.MovingCurrentlyInProgress)
                {
                    return;
                }

                // Fills slots from the current count up to mMaxNumRoommates while the in-world
                // household, counting pregnancy, stays under eight. For example, 1 roommate, a cap
                // of 3 and 4 members in the world give two passes, each adding one sim.
                for (int i = mRoommates.Count; i < mMaxNumRoommates &&
                     Household.ActiveHousehold.NumActorMembersCountingPregnancy - GameStates.NumHouseholdMembersNotInWorldCountingPregnant < 8; i++)
                {
                    SimDescription roommateDesc = null;
                    Sim roommate;
                    CASAgeGenderFlags spawnAgeGender;
                    // Coed means either gender; the combined flag is resolved by a coin flip only
                    // when a new sim has to be generated.
                    switch (mRoommateType)
                    {
                        case RoommateTypes.Male:
                            spawnAgeGender = CASAgeGenderFlags.Male;
                            break;
                        case RoommateTypes.Female:
                            spawnAgeGender = CASAgeGenderFlags.Female;
                            break;
                        default:
                            spawnAgeGender = CASAgeGenderFlags.Male | CASAgeGenderFlags.Female;
                            break;
                    }

                    // Prefers an existing townie that passes CanBeRoommate, instantiating it on
                    // the active lot if it has no sim yet.
                    List<SimDescription> simDescListOfTownies = Household.AllTownieSimDescriptions(CanBeRoommate);
                    if (simDescListOfTownies.Count > 0)
                    {
                        roommateDesc = RandomUtil.GetRandomObjectFromList(simDescListOfTownies);
                        if (roommateDesc.CreatedSim == null)
                        {
                            roommate = roommateDesc.Instantiate(Household.ActiveHouseholdLot);
                        }
                        else
                        {
                            roommate = roommateDesc.CreatedSim;
                        }
                    }
                    else
                    {
                        // With no suitable townie, generates a young adult with random traits and
                        // local given and family names, places it in the NPC household and
                        // instantiates it.
                        CASAgeGenderFlags age = CASAgeGenderFlags.YoungAdult;
                        if (spawnAgeGender == (CASAgeGenderFlags.Male | CASAgeGenderFlags.Female))
                        {
                            spawnAgeGender = RandomUtil.CoinFlip() ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
                        }

                        roommateDesc = Genetics.MakeSim(age, spawnAgeGender, GameUtils.GetCurrentWorld(), uint.MaxValue);
                        Genetics.AssignRandomTraits(roommateDesc);
                        WorldName worldName = GameUtils.GetCurrentWorld();
                        roommateDesc.FirstName = SimUtils.GetRandomGivenName(roommateDesc.IsMale, worldName);
                        roommateDesc.LastName = SimUtils.GetRandomFamilyName(worldName);
                        Household.NpcHousehold.Add(roommateDesc);

                        roommate = roommateDesc.Instantiate(Household.ActiveHouseholdLot);
                    }

                    // Moves the sim into the active household and records it as a roommate; the
                    // loop bound keeps the count below the cap that AddRoommate checks.
                    AddRoommate(roommateDesc, Household.ActiveHousehold);

                    // A roommate without an occupation gets an academic career with a
                    // weighted-random degree in a university world, and elsewhere a random
                    // rabbit-hole career at a random location.
                    if (GameUtils.IsUniversityWorld())
                    {
                        if (roommateDesc.OccupationAsAcademicCareer == null)
                        {
                            AcademicDegreeNames chosenDegree = AcademicDegreeManager.ChooseWeightRandomSuitableDegree(roommateDesc);
                            uint days = AcademicCareer.ChooseRandomCoursesPerDay();
                            AcademicCareer.EnrollSimInAcademicCareer(roommateDesc, chosenDegree, days);
                        }
                    }
                    else
                    {
                        if (roommateDesc.Occupation == null)
                        {
                            List<Career> chosenCareerList = Career.ValidRabbitHoleCareers(true);
                            if (chosenCareerList.Count > 0)
                            {
                                Career chosenCareer = RandomUtil.GetRandomObjectFromList(chosenCareerList);
                                AcquireOccupationParameters paramsforAcquireOccupation = new AcquireOccupationParameters(chosenCareer.mCareerGuid, RandomUtil.GetRandomObjectFromList(chosenCareer.Locations), false, false);
                                paramsforAcquireOccupation.ForceAutomaticChange = true;
                                roommateDesc.CareerManager.AcquireOccupation(paramsforAcquireOccupation);
                            }
                        }
                    }

                    // In a university world the roommate arrives by moving van, routed to the
                    // home's front door or, failing that, its mailbox; if neither exists it is not
                    // routed. Elsewhere it is simply sent home.
                    if (GameUtils.IsUniversityWorld())
                    {
                        IGameObject target = null;
                        if (roommate.LotHome != null)
                        {
                            target = roommate.LotHome.GetFrontDoor(eFrontDoorType.Any);
                            if (target == null)
                            {
                                target = roommate.LotHome.FindMailbox();
                            }
                        }
                        if (target != null)
                        {
                            InteractionInstance instance = TravelUtil.ArrivalRouteHomeInMovingVanInUniversityWorld.Singleton.CreateInstance(target, roommate,
                                new InteractionPriority(InteractionPriorityLevel.UserDirected, -2f), false, false);
                            roommate.InteractionQueue.Add(instance);
                        }
                    }
                    else
                    {
                        Sim.MakeSimGoHome(roommate, false);
                    }
                }

                // On rent day, a household that controls services is paid rent for every roommate,
                // with a notification: 9,000 each times 2 roommates gives 18,000. An apartment
                // household instead gets one bill in its mailbox for the rental cost plus its
                // carried unpaid bills.
                if (SimClock.CurrentDayOfWeek == kRoommateRentDay)
                {
                    if (CanControlRoommateServices(Household.ActiveHousehold))
                    {
                        int rentAmount = GetRentAmount(Household.ActiveHousehold) * mRoommates.Count;
                        Household.ActiveHousehold.ModifyFamilyFunds(rentAmount);
                        StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Gameplay/Interactions/Roommates:RentCollection", new object[] { rentAmount }),
                            ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid, StyledNotification.NotificationStyle.kSystemMessage);
                        StyledNotification.Show(format);
                    }
                    else if (Household.ActiveHouseholdLot.IsApartmentLot)
                    {
                        // Unpaid bills are folded into this bill and zeroed as soon as the bill
                        // and household members exist; mailbox delivery follows.
                        uint totalAmount = (uint)(Household.ActiveHouseholdLot.RentalCost + Household.ActiveHousehold.UnpaidBills);
                        Bill newBill = GlobalFunctions.CreateObjectOutOfWorld("Bill") as Bill;
                        List<Sim> householdMembers = Household.ActiveHousehold.Sims;

                        if (newBill != null && householdMembers != null && householdMembers.Count > 0)
                        {
                            newBill.Amount = totalAmount;
                            Household.ActiveHousehold.UnpaidBills = 0;

                            Mailbox mailbox = Mailbox.GetMailboxOnLot(Household.ActiveHousehold.LotHome);
                            if (mailbox != null)
                            {
                                mailbox.AddMail(newBill, false);
                                newBill.OriginatingHousehold = Household.ActiveHousehold;
                            }
                        }
                    }
                }
            }

            if (!mHasThrownWelcomeParty && GameUtils.IsUniversityWorld())
            {
                mHasThrownWelcomeParty = true;
                NpcParty.ScheduleUniversityWelcomeParty();
            }
        }

        /// <summary>
        /// Moving is blocked while roommates live here, except in an apartment.
        /// </summary>
        public bool CanMove()
        {
            bool inApartment = Household.ActiveHouseholdLot != null && Household.ActiveHouseholdLot.IsApartmentLot;
            return inApartment || mRoommates.Count == 0;
        }

        /// <summary>
        /// Refuses null or a full roster. Otherwise it marks the sim unselectable, records its id,
        /// moves it from any old household into household and gives it roommate interactions. It
        /// then sets the Roommates relationship bit with every other member and subscribes to
        /// member changes.
        /// </summary>
        public bool AddRoommate(SimDescription roommate, Household household)
        {
            if (roommate != null)
            {
                if (mRoommates.Count >= mMaxNumRoommates)
                {
                    return false;
                }

                roommate.IsNeverSelectable = true;
                mRoommates.Add(roommate.SimDescriptionId);
                if (roommate.Household != household)
                {
                    if (roommate.Household != null)
                    {
                        roommate.Household.Remove(roommate);
                    }
                    if (household != null)
                    {
                        household.Add(roommate);
                    }
                }

                AddRoommateInteractions(roommate.CreatedSim);

                //Set our relationship bits with all sims in the household
                if (roommate.Household != null)
                {
                    foreach (SimDescription member in roommate.Household.SimDescriptions)
                    {
                        if (member != roommate)
                        {
                            Relationship relationship = member.GetRelationship(roommate, true);
                            relationship.Roommates = true;
                        }
                    }
                }

                // This doesn't seem to ever get called by the callback on an existing scenario
                SetupCallbacks(household);
                if (household != null)
                {
                    household.OnMemberChanged(roommate, roommate.CreatedSim);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reverses the roommate-only state but leaves the sim in its household; returns false for
        /// null or a sim not on the list. Relationship bits are cleared against the current
        /// household's members, so callers must run this before moving the sim out.
        /// </summary>
        bool RemoveRoommateInternal(SimDescription roommate)
        {
            if (roommate != null)
            {
                bool removed = mRoommates.Remove(roommate.SimDescriptionId);
                if (!removed)
                {
                    return false;
                }

                roommate.IsNeverSelectable = false;
                RemoveRoommateInteractions(roommate.CreatedSim);

                // The removal callback is only needed while roommates remain.
                if (mRoommates.Count == 0)
                {
                    RemoveCallbacks(roommate.Household);
                }

                if (roommate.Household != null)
                {
                    //Set our relationship bits with all sims in the household
                    foreach (SimDescription member in roommate.Household.SimDescriptions)
                    {
                        if (member != roommate)
                        {
                            Relationship relationship = member.GetRelationship(roommate, true);
                            relationship.Roommates = false;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlists the roommate, then takes it out of its household and puts it in a townie
        /// household; returns false if it was not a roommate.
        /// </summary>
        public bool KickRoommate(SimDescription roommate)
        {
            if (roommate != null)
            {
                if (!RemoveRoommateInternal(roommate))
                {
                    return false;
                }

                if (roommate.Household != null)
                {
                    roommate.Household.Remove(roommate);
                }

                PutRoommateInTowniePool(roommate);
                return true;
            }

            return false;
        }

        #region Static Helper Functions
        /// <summary>
        /// Reuses the household created last time while it still exists and accepts the sim;
        /// otherwise it creates one and remembers its id, so successive kicked roommates share
        /// townie households.
        /// </summary>
        public static void PutRoommateInTowniePool(SimDescription simDescription)
        {
            Household household = Household.Find(mLastHouseholdId);
            if (household == null || !household.CanAddSimDescriptionToHousehold(simDescription))
            {
                household = Household.Create(true);
                mLastHouseholdId = household.HouseholdId;
            }
            household.Add(simDescription);
        }
        #endregion

        /// <summary>
        /// Keeps the sim in its household but stops treating it as a roommate, so it becomes a
        /// playable member.
        /// </summary>
        public void MakeRoommateSelectable(SimDescription roommate)
        {
            if (roommate != null)
            {
                RemoveRoommateInternal(roommate);

                if (roommate.CreatedSim != null)
                {
                    roommate.CreatedSim.OnBecameSelectable();
                }

                roommate.Household.OnMemberChanged(roommate, roommate.CreatedSim);
            }
        }

        /// <summary>
        /// Converts every roommate in household into a normal member, then stops accepting without
        /// kicking anyone.
        /// </summary>
        public void MakeAllRoommatesSelectable(Household household)
        {
            foreach (SimDescription roommate in household.SimDescriptions)
            {
                if (IsNPCRoommate(roommate))
                {
                    MakeRoommateSelectable(roommate);
                }
            }

            StopAcceptingRoommates(false);
        }

        public bool CanBeRoommate(Sim sim)
        {
            return (sim != null && CanBeRoommate(sim.SimDescription));
        }

        /// <summary>
        /// Accepts a human young adult or older who is not pregnant, is of the allowed gender and
        /// has no active role or service job. An engaged or married sim qualifies only when the
        /// partner lives in the active household.
        /// </summary>
        public bool CanBeRoommate(SimDescription simDesc)
        {
            if (simDesc != null)
            {
                bool isValidGender = true;
                if (mRoommateType == RoommateTypes.Male && simDesc.IsFemale)
                {
                    isValidGender = false;
                }
                if (mRoommateType == RoommateTypes.Female && !simDesc.IsFemale)
                {
                    isValidGender = false;
                }

                bool validRelationshipStatus = true;
                if (simDesc.IsEngaged || simDesc.IsMarried)
                {
                    if (simDesc.Partner.Household != Household.ActiveHousehold)
                    {
                        validRelationshipStatus = false;
                    }
                }

                bool adultOrAbove = simDesc.YoungAdultOrAbove;
                bool validSituation = !simDesc.HasActiveRole && !simDesc.IsServicePerson;
                bool notPregnant = !simDesc.IsPregnant;

                return notPregnant && isValidGender && validRelationshipStatus && adultOrAbove && validSituation && simDesc.IsHuman;
            }

            return false;
        }

        public bool IsNPCRoommate(Sim sim)
        {
            return (sim != null && IsNPCRoommate(sim.SimDescription.SimDescriptionId));
        }

        public bool IsNPCRoommate(SimDescription simDesc)
        {
            return (simDesc != null && IsNPCRoommate(simDesc.SimDescriptionId));
        }

        /// <summary>
        /// Linear search over the id list; the other overloads end here.
        /// </summary>
        public bool IsNPCRoommate(ulong simDescriptionID)
        {
            return mRoommates.Contains(simDescriptionID);
        }

        /// <summary>
        /// Adds the dismiss, ask-to and mooch socials to a spawned sim; does nothing when the
        /// roommate has no sim.
        /// </summary>
        public void AddRoommateInteractions(Sim roommate)
        {
            if (roommate != null)
            {
                roommate.AddInteraction(RoommateManager.DismissRoommate.Singleton);
                roommate.AddInteraction(RoommateManager.AskRoommateTo.Definition.Singleton);
                roommate.AddInteraction(RoommateManager.MoochFromRoommateDefinition.Singleton);
            }
        }

        /// <summary>
        /// Removes the three socials that AddRoommateInteractions added.
        /// </summary>
        void RemoveRoommateInteractions(Sim roommate)
        {
            if (roommate != null)
            {
                roommate.RemoveInteractionByType(RoommateManager.DismissRoommate.Singleton);
                roommate.RemoveInteractionByType(RoommateManager.AskRoommateTo.Definition.Singleton);
                roommate.RemoveInteractionByType(RoommateManager.MoochFromRoommateDefinition.Singleton);
            }
        }
    }
}
