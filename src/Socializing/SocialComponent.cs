/*
 * Holds one sim's social state and decides which social interactions that sim is offered or
 * chooses on its own. The public constructor sets the starting stance, trait effectiveness, action
 * memory and trait topics. StartSocializingWith and JoinConversationWith put two sims into a
 * shared conversation, and LeaveConversation takes one out; both go through SetConversation, which
 * raises the UI callbacks. GetAllInteractionsForSim routes menu building to new-conversation,
 * greeting, celebrity, service or full social lists, and each candidate definition is tested
 * before it is kept. Static helpers find sims that fit opportunity relationship types, run
 * jealousy reactions and headline effects, and keep a global daily relationship decay alarm that
 * Initialize starts and Shutdown removes.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Socializing
{
	/// <summary>
	/// Persistable, so the instance fields are saved with the sim. Fields marked
	/// Persistable(false), such as the static decay alarm handle, and the delegate types are left
	/// out.
	/// </summary>
	[Persistable]
	public class SocialComponent
	{
		/// <summary>
		/// Carries no arguments. UpdateSocializingUI raises this type and
		/// RelationshipsChangedCallback; FireSocializingStarted raises SocializingStartedCallback.
		/// Listeners read any state they need back from the component.
		/// </summary>
		[Persistable(false)]
		public delegate void Callback();

		[Persistable(false)]
		public delegate void RelationshipsChangedCallback();

		[Persistable(false)]
		public delegate void SocializingStartedCallback();

		/// <summary>
		/// Describes a continuous relationship change toward Target. AddRelationshipUpdate queues
		/// it and UpdateRelationships applies it on each call, treating both increments as rates
		/// per sim hour.
		/// </summary>
		public class RelationshipUpdate
		{
			public readonly Sim Target;

			public readonly CommodityTypes Commodity;

			/// <summary>
			/// STC change per sim hour. It is applied in both directions between the two sims, and
			/// only when Commodity is not Undefined.
			/// </summary>
			public readonly float STCIncrement;

			/// <summary>
			/// Liking change per sim hour. It is applied even when Commodity is Undefined, so an
			/// update can move liking alone.
			/// </summary>
			public readonly float LTRIncrement;

			public RelationshipUpdate(Sim target, CommodityTypes commodity, float stcIncrement, float ltrIncrement)
			{
				Target = target;
				Commodity = commodity;
				STCIncrement = stcIncrement;
				LTRIncrement = ltrIncrement;
			}
		}

		/// <summary>
		/// Backing delegates for the three events declared further down. The first two are invoked
		/// only while UpdateUI is true; mSocializingStarted is raised whatever UpdateUI holds.
		/// </summary>
		private Callback mSocializingUICallback = null;

		private RelationshipsChangedCallback mRelationshipsChanged = null;

		private SocializingStartedCallback mSocializingStarted = null;

		/// <summary>
		/// Owning sim, set by the public constructor. Almost every instance method reads it:
		/// posture, traits, buffs, relationships and household.
		/// </summary>
		private Sim mSim;

		/// <summary>
		/// Extra per-target desire that DesireToSocializeWith adds to its score. A sim with no
		/// entry reads as 0, and RemoveReferencesTo drops the entry for a sim that is going away.
		/// </summary>
		private Dictionary<Sim, float> mShortTermDesireToSocializeWith = new Dictionary<Sim, float>();

		/// <summary>
		/// While false, UpdateSocializingUI raises neither UI callback. FireSocializingStarted does
		/// not check it.
		/// </summary>
		public bool UpdateUI = true;

		/// <summary>
		/// Current conversation, or null. SetConversation assigns it and refreshes the UI, and
		/// JoinConversationWith compares both sims' values to decide whether to create, extend or
		/// merge a conversation.
		/// </summary>
		public Conversation Conversation;

		/// <summary>
		/// Topic store for this sim. Outside code sees it only as enumerables (ActiveTopics,
		/// TraitTopics) and changes it through the event-topic and trait wrappers.
		/// </summary>
		private SimActiveTopics mActiveTopics;

		private string mRelationshipText = "";

		private bool mRelationshipChangeIsPositive = true;

		/// <summary>
		/// Last conversation partner. Dispose clears the partner's pointer back to this sim, but
		/// only while that pointer still names this sim.
		/// </summary>
		private Sim mLastTalkingTo;

		/// <summary>
		/// Tone the player switched to during the conversation. LeaveConversation resets it to
		/// empty.
		/// </summary>
		private string mPlayerSwitchToneToSocialCommodity = "";

		/// <summary>
		/// Commodity the player picked for each target. CalculateDesiredSocialCommodity adds it to
		/// the draw pool for that target, and ClearPlayerIntendedSocialCommodity empties the whole
		/// map.
		/// </summary>
		private Dictionary<Sim, CommodityTypes> mPlayerIntendedSocialCommodityTypes = new Dictionary<Sim, CommodityTypes>();

		/// <summary>
		/// Set by SetHasTreatedKidsPoorly and cleared by FlipAdoptionFlag when the alarm fires.
		/// CanAdoptKids returns its negation.
		/// </summary>
		private bool mbHasTreatedKidsPoorly = false;

		private bool mbHasTreatedPetsPoorly = false;

		/// <summary>
		/// Alarm that lifts the child-adoption lockout. It is set back to kInvalidHandle after
		/// firing, so a later lockout does not try to remove an alarm that has already run.
		/// </summary>
		private AlarmHandle mAdoptionAlarm;

		private AlarmHandle mPetAdoptionAlarm;

		/// <summary>
		/// One alarm for all sims. It is not persisted, so Initialize adds it again in each session
		/// and Shutdown removes it.
		/// </summary>
		[Persistable(false)]
		private static AlarmHandle sRelationshipDecayAlarm = AlarmHandle.kInvalidHandle;

		public int IdleIndex = 1;

		/// <summary>
		/// Social radius presets. Each name spells its value, so 0_3 is 0.3 and 2_5 is 2.5.
		/// </summary>
		public static float sSocialRadius_0_3Unit = 0.3f;

		public static float sSocialRadius_0_5Unit = 0.5f;

		public static float sSocialRadius_0_6Unit = 0.6f;

		public static float sSocialRadius_0_7Unit = 0.7f;

		public static float sSocialRadius_0_9Unit = 0.9f;

		public static float sSocialRadius_1_0Unit = 1f;

		public static float sSocialRadius_1_1Unit = 1.1f;

		public static float sSocialRadius_1_2Unit = 1.2f;

		public static float sSocialRadius_1_5Unit = 1.5f;

		public static float sSocialRadius_1_6Unit = 1.6f;

		public static float sSocialRadius_2_1Unit = 2.1f;

		public static float sSocialRadius_2_5Unit = 2.5f;

		/// <summary>
		/// Starting stance. The mStance initializer and the constructor's SetStance call both use
		/// it.
		/// </summary>
		public static string sInitialStance = "Neutral";

		public static bool DebugShowSocialJig = false;

		public string ChatTopic = null;

		public string OnlyAllowedSocial = null;

		private string mStance = sInitialStance;

		/// <summary>
		/// Incremented once per LeaveConversation call. The Social Butterfly buff threshold is
		/// compared against this count.
		/// </summary>
		private int mSocialsToday = 0;

		public int NumSocialsInConversationBeforeConsideringLeaving;

		/// <summary>
		/// LastInteractionToTalkAboutTuning and LastInteractionToTalkAboutId form a pair.
		/// SetLastInteractionToTalkAbout sets or clears them together; an id of 0 with null tuning
		/// means there is no interaction.
		/// </summary>
		public InteractionTuning LastInteractionToTalkAboutTuning;

		public ulong LastInteractionToTalkAboutId;

		public DateAndTime LastInteractionFinishedWhen;

		/// <summary>
		/// Cached commodity for autonomous socials. CalculateDesiredSocialCommodity overwrites it,
		/// and GetDesiredSocialCommodity recomputes it only while it is Undefined.
		/// </summary>
		private CommodityTypes mDesiredSocialCommodityType;

		/// <summary>
		/// Number of actions performed in the current conversation. It is the clock that
		/// mLastPerformedWhen entries are stamped with and that HowRecently measures against.
		/// </summary>
		private int mNumInteractions;

		/// <summary>
		/// Effectiveness types added by the trait manager. A type in both lists counts as neither
		/// increased nor reduced.
		/// </summary>
		private List<SocialManager.SocialEffectiveness> IncreasedEffectiveness = new List<SocialManager.SocialEffectiveness>();

		private List<SocialManager.SocialEffectiveness> ReducedEffectiveness = new List<SocialManager.SocialEffectiveness>();

		/// <summary>
		/// Maps an action name to the mNumInteractions value at the time it last ran.
		/// </summary>
		private Dictionary<string, int> mLastPerformedWhen = new Dictionary<string, int>();

		/// <summary>
		/// mNumChancesLeft and mNumRechargesLeft hold per-action overrides; a name with no entry
		/// falls back to the ActionData defaults. ClearActionMemory empties all three action maps.
		/// </summary>
		private Dictionary<string, int> mNumChancesLeft = new Dictionary<string, int>();

		private Dictionary<string, int> mNumRechargesLeft = new Dictionary<string, int>();

		/// <summary>
		/// Maps a social name to the calendar day index when it was last done to this sim.
		/// </summary>
		private Dictionary<string, int> mWhenSocialDoneToMe = new Dictionary<string, int>();

		[TunableComment("Percentage chance of learning a random trait from a social (only applies if the social has the LearnRandomTrait set)")]
		[Tunable]
		public static float kPercentChanceOfLearningRandomTrait = 20f;

		[Tunable]
		[TunableComment("Percentage chance for a charismatic sim of learning a random trait from a social (only applies if the social has the LearnRandomTrait set)")]
		public static float kPercentChanceOfLearningRandomTraitIfCharismatic = 50f;

		[TunableComment("LTR increase bonus when you compliment a snob")]
		[Tunable]
		public static float kLikingIncreaseForSnobWhenComplimented = 5f;

		[Tunable]
		[TunableComment("LTR increase bonus when you compliment a diva")]
		public static float kLikingIncreaseForDivaWhenComplimented = 5f;

		[Tunable]
		[TunableComment("How much STC value decays when leaving a conversation and during overnight decay. This is a multiplier on the value, so should be less than 1")]
		public static float kSTCDecayRateMultiplier = 0.5f;

		[TunableComment("Range: 0 - 3. Scoring multiplier for outgoing Sims to talk to anyone")]
		[Tunable]
		private static float kSocialMultiplierForOutgoingSimsTalkingToAnyone = 1f;

		[TunableComment("Range: 0 - 3. Scoring multiplier for Sims to talk with irresistible Sims")]
		[Tunable]
		private static float kSocialMultiplierToTalkWithIrresistibleSims = 2f;

		[Tunable]
		[TunableComment("Range: 0 - 3. Scoring multiplier for outgoing Sims to talk to anyone")]
		private static float kSocialMultiplierForBabysitterTalkingToChildren = 1.5f;

		[Tunable]
		[TunableComment("Range: 0 - 3. Scoring multiplier for Sims to talk to other Sims of the same age")]
		private static float kSocialMultiplierForSameAgeBonding = 1.5f;

		[TunableComment("Range: 0 - 3. Scoring multiplier for Sims to talk to other Sims of the same species")]
		[Tunable]
		private static float kSocialMultiplierForSameSpeciesBonding = 1.5f;

		[TunableComment("Range: 0 - 3. Scoring multiplier for Sims With Dog Person Trait to Socialize with Dogs")]
		[Tunable]
		private static float kSocialMultiplierForDogPersonBonding = 1.5f;

		[TunableComment("Range: 0 - 3. Scoring multiplier for Sims With Cat Person Trait to Socialize with Cats")]
		[Tunable]
		private static float kSocialMultiplierForCatPersonBonding = 1.5f;

		[Tunable]
		[TunableComment("Range: 0 - 3. Scoring multiplier for Sims With Equestrian Trait to Socialize with Horses")]
		private static float kSocialMultiplierForEquestrianBonding = 1.5f;

		[TunableComment("Range: 0 - 3. Scoring multiplier for guests at party to socialize")]
		[Tunable]
		private static float kSocialMultiplierForGuestAtParty = 2.2f;

		[Tunable]
		[TunableComment("Range: 0 - 3. Scoring multiplier for outgoing Sims to talk to anyone")]
		private static float kSocialMultiplierFOrGuestInVisit = 1.5f;

		[TunableComment("Time (in Sim hours) afer which the Sim has to be re-greeted")]
		[Tunable]
		private static float kHoursBeforeGreetingWearsOff = 3f;

		[Tunable]
		[TunableComment("NPC relationships decay much slower than player relationships. This multiplier represents how much slower they decay")]
		private static float kNPCRelationshipDecayMultiplier = 0.001f;

		[Tunable]
		[TunableComment("If a relationship is zero for this many days, it will be removed altogether")]
		private static float kNumDaysAfterWhichZeroRelationshipIsDropped = 1f;

		[TunableComment("Range: Liking (-100 to 100). LTR threshold for Propose Marriage to be available")]
		[Tunable]
		private static float kLikingThresholdForMarriageAvailability = 80f;

		[TunableComment("How much (in desire intensity: 0-1000) the Sim wants to socialize with his betrayer")]
		[Tunable]
		private static float kDesireToSocializeWithBetrayer = 3000f;

		[TunableComment("The time (in Sim hours) for which Sims will remember romantic betrayals and be angry")]
		[Tunable]
		private static float kJealousyBetrayalMemoryDurationInHours = 48f;

		[TunableComment("The distance in meters to which initiating Sims will route for data-driven socials that are tagged in the socialization spreadsheet as not requiring paired animations.")]
		[Tunable]
		private static float kSocialRadiusUnpaired = 3f;

		/// <summary>
		/// The same period is used for both the child and the pet adoption alarms.
		/// </summary>
		[TunableComment("Number of days that an adult sim cannot adopt. This starts from the day Social worker has taken away at least one kid from your household. Positive float. Unit: Sim days. Initial GPE default 5.0f")]
		[Tunable]
		private static float kDaysSimCannotAdopt = 5f;

		/// <summary>
		/// Elapsed sim minutes at the last SetWhenLastSocialized call, truncated to an int.
		/// </summary>
		private int mWhenLastSocialized = 0;

		/// <summary>
		/// Virtual, so a subclass can return a different routing radius for unpaired socials.
		/// </summary>
		public virtual float SocialRadiusUnpaired
		{
			get
			{
				return kSocialRadiusUnpaired;
			}
		}

		[Tunable]
		[TunableComment("Range:  Autonomy multiplier.  Description:  Additional autonomy multiplier when a BFF considers using an object that another BFF is using.")]
		private static float kBFFAutonomyMultiplier = 2f;

		[Tunable]
		[TunableComment("Range:  Distance.  Description:  Distance at which an ex-BFF will be jealous upon seeing the Sim make a new BFF.")]
		private static float kBFFDistanceForJealousy = 8f;

		public static float BFFAutonomyMultiplier
		{
			get
			{
				return kBFFAutonomyMultiplier;
			}
		}

		public static float BFFDistanceForJealousy
		{
			get
			{
				return kBFFDistanceForJealousy;
			}
		}

		[TunableComment("Range:  Negative floats.  Description:  Liking value that drops for a snubbed teen with all nearby teens.")]
		[Tunable]
		public static float kSnubbedLikingPenalty = -10f;

		[Tunable]
		[TunableComment("Range:  Liking value.  Description:  Distance nearby teens have to be to lose relationship with a snubbed teen.")]
		public static float kSnubbedDistance = 8f;

		[TunableComment("Range:  Liking value.  Description:  How much nearby teens update the Insulting commodity after a snub.")]
		[Tunable]
		public static float kSnubbedInsultingSTCAmount = 50f;

		[TunableComment("Range:  Liking value.  Description:  Liking value below which the 'Fight' interaction becomes available.")]
		[Tunable]
		public static float kFightLikingValue = -20f;

		[Tunable]
		[TunableComment("Range:  Liking value.  Description:  Liking value below which the 'Slap' interaction becomes available.")]
		public static float kSlapLikingValue = -10f;

		[TunableComment("Range:  Liking value.  Description:  Liking value below which the 'YellAt' interaction becomes available.")]
		[Tunable]
		public static float kYellAtLikingValue = 0f;

		[Tunable]
		[TunableComment("Range:  Liking value.  Description:  Liking value below which the 'AskToBreakUpWith' interaction is unavailable.")]
		public static float kAskToBreakUpWithLikingValue = 70f;

		[TunableComment("Range:  Liking threshold below which sims will not sit together at picnic tables etc.")]
		[Tunable]
		public static float kLikingThresholdToSitTogether = 20f;

		[TunableComment("Minimum job performance for Ask For Promotion success.")]
		[Tunable]
		public static float kAskForPromotionMinPerformanceSuccess = 75f;

		[TunableComment("Minimum job performance for Ask For Promotion success for a schmoozer.")]
		[Tunable]
		public static float kAskForPromotionMinPerformanceSuccessSchmoozer = 40f;

		[Tunable]
		[TunableComment("Minimum job performance for Ask For Raise success.")]
		public static float kAskForRaiseMinPerformanceSuccess = 60f;

		[Tunable]
		[TunableComment("Minimum job performance for Ask For Raise success for a schmoozer.")]
		public static float kAskForRaiseMinPerformanceSuccessSchmoozer = 30f;

		[TunableComment("Range:  Liking value.  Description:  Liking value at which Bow Greet animations become available.")]
		[Tunable]
		public static float kBowGreetAtLikingValue = 0f;

		[TunableComment("Range:  Liking value.  Description:  Liking value at which Double cheek Kiss Greet animations become available.")]
		[Tunable]
		public static float kDoubleCheekKissGreetAtLikingValue = 0f;

		[Tunable]
		[TunableComment("Range:  0.0 - 1.0  Description:  Chance of doing Bow greet if only 1 sim has Asian trait")]
		public static float kChanceOfBowIfOnly1Sim = 0.5f;

		[Tunable]
		[TunableComment("Range:  0.0 - 1.0  Description:  Chance of doing Double cheek kiss greet if only 1 sim has French trait")]
		public static float kChanceOfDoubleCheekKissIfOnly1Sim = 0.5f;

		[TunableComment("Range:  0.0 - 1.0  Description:  Chance of doing Awkward Double cheek kiss greet if that was the chosen greet.")]
		[Tunable]
		public static float kChanceOfAwkwardDoubleCheekKiss = 0.5f;

		[Tunable]
		[TunableComment("Range:  0.0 - 1.0  Description:  Chance of doing Fast Handshake instead of cheek kiss.")]
		public static float kChanceOfFastHandshakeOverKiss = 0.2f;

		[TunableComment("LTR increase bonus when you find compatible signs")]
		[Tunable]
		public static float kLikingIncreaseForCompatibleSigns = 5f;

		[Tunable]
		[TunableComment("LTR increase bonus when you share Alma Mater")]
		public static float kLikingIncreaseForSharedAlmaMater = 5f;

		[TunableComment("Chance a sim will want to join a group conversation multiplier. e.g. ConversationScore = ConversationScore * [multiplier]")]
		[Tunable]
		public static float kSocialButterflyGroupAndLowLTRConversationMultiplyer = 2f;

		[TunableComment("Score Boost for Sims who have the Social Butterfly Trait")]
		[Tunable]
		public static float kSocialButterflyDesireToAlwaysSocialize = 50f;

		[Tunable]
		[TunableComment("Chance a sim with Inner Beauty will want to join a group conversation multiplier. e.g. ConversationScore = ConversationScore * [multiplier]")]
		public static float kInnerBeautyConversationMultiplyer = 0.5f;

		public int SocialsToday
		{
			get
			{
				return mSocialsToday;
			}
			set
			{
				mSocialsToday = value;
			}
		}

		/// <summary>
		/// Exposes the topic store only as an enumerable, so callers cannot add to or remove from
		/// it directly.
		/// </summary>
		public IEnumerable<ActiveTopic> ActiveTopics
		{
			get
			{
				return mActiveTopics;
			}
		}

		public string RelationshipText
		{
			get
			{
				return mRelationshipText;
			}
		}

		public bool RelationshipChangeIsPositive
		{
			get
			{
				return mRelationshipChangeIsPositive;
			}
		}

		/// <summary>
		/// Write-only setter. A null value is ignored, so this setter never clears the partner
		/// (LastTalkingTo does that). A non-null value records the partner and refreshes the UI.
		/// </summary>
		public Sim TalkingTo
		{
			set
			{
				if (value != null)
				{
					mLastTalkingTo = value;
					UpdateSocializingUI();
				}
			}
		}

		public Sim LastTalkingTo
		{
			get
			{
				return mLastTalkingTo;
			}
			set
			{
				mLastTalkingTo = value;
			}
		}

		public IEnumerable<Relationship> Relationships
		{
			get
			{
				return Relationship.Get(mSim);
			}
		}

		/// <summary>
		/// Counts relationships whose LTR state is anything but Stranger. For example, three
		/// relationships with one Stranger give 2. The full relationship set is walked on every
		/// read.
		/// </summary>
		public int NumSimsKnown
		{
			get
			{
				int num = 0;
				using (IEnumerator<Relationship> enumerator = Relationships.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						if (enumerator.Current.LTR.CurrentLTR != LongTermRelationshipTypes.Stranger)
						{
							num++;
						}
					}
				}
				return num;
			}
		}

		/// <summary>
		/// Sets the id and the tuning together, or clears both when the instance or its tuning is
		/// null, so the pair never points at different interactions.
		/// </summary>
		public void SetLastInteractionToTalkAbout(InteractionInstance i)
		{
			if (i != null && i.InteractionObjectPair.Tuning != null)
			{
				LastInteractionToTalkAboutId = i.Id;
				LastInteractionToTalkAboutTuning = i.InteractionObjectPair.Tuning;
				return;
			}
			LastInteractionToTalkAboutId = 0uL;
			LastInteractionToTalkAboutTuning = null;
		}

		public string PlayerSwitchToneToSocialCommodity
		{
			get
			{
				return mPlayerSwitchToneToSocialCommodity;
			}
		}

		public string Stance
		{
			get
			{
				return mStance;
			}
		}

		public static float HoursBeforeGreetingWearsOff
		{
			get
			{
				return kHoursBeforeGreetingWearsOff;
			}
		}

		public static float NPCRelationshipDecayMultiplier
		{
			get
			{
				return kNPCRelationshipDecayMultiplier;
			}
		}

		public static float NumDaysAfterWhichZeroRelationshipIsDropped
		{
			get
			{
				return kNumDaysAfterWhichZeroRelationshipIsDropped;
			}
		}

		public static float LikingThresholdForMarriageAvailability
		{
			get
			{
				return kLikingThresholdForMarriageAvailability;
			}
		}

		public static float DesireToSocializeWithBetrayer
		{
			get
			{
				return kDesireToSocializeWithBetrayer;
			}
		}

		public static float JealousyBetrayalMemoryDurationInHours
		{
			get
			{
				return kJealousyBetrayalMemoryDurationInHours;
			}
		}

		/// <summary>
		/// Order matters. mSim and mActiveTopics must exist before SetStance, which reads the
		/// posture, and before UpdateTopicsForTraits. UpdateEffectiveness fills this instance's
		/// effectiveness lists, and ClearActionMemory starts the action counter at zero.
		/// </summary>
		public SocialComponent(Sim sim)
		{
			mSim = sim;
			mActiveTopics = new SimActiveTopics(sim);
			SetStance(sInitialStance);
			sim.TraitManager.UpdateEffectiveness(this);
			ClearActionMemory();
			UpdateTopicsForTraits();
		}

		/// <summary>
		/// Leaves mSim unset; the field initializers still create the collections and give mStance
		/// its starting value.
		/// </summary>
		private SocialComponent()
		{
		}

		/// <summary>
		/// The finalizer runs the same cleanup, passing true so that SuppressFinalize is skipped.
		/// </summary>
		~SocialComponent()
		{
			Dispose(true);
		}

		/// <summary>
		/// Explicit disposal. It passes false, so the cleanup ends with SuppressFinalize and the
		/// finalizer does not run it again.
		/// </summary>
		public void Dispose()
		{
			Dispose(false);
		}

		/// <summary>
		/// Removes every relationship reference to the sim. It clears the last partner's
		/// back-pointer only when that pointer still names this sim, and it clears the
		/// synchronization link from the other side.
		/// </summary>
		private void Dispose(bool bFromDtor)
		{
			Relationship.RemoveReferencesToSim(mSim);
			if (mLastTalkingTo != null && mLastTalkingTo.SocialComponent != null && mLastTalkingTo.SocialComponent.LastTalkingTo == mSim)
			{
				mLastTalkingTo.SocialComponent.LastTalkingTo = null;
			}
			if (mSim.SynchronizationTarget != null)
			{
				mSim.SynchronizationTarget.SynchronizationTarget = null;
			}
			if (!bFromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Only refreshes the UI; r is not used here.
		/// </summary>
		public void AddRelationship(Relationship r)
		{
			UpdateSocializingUI();
		}

		/// <summary>
		/// Hands removal to Relationship. The UI refresh for a removed relationship is done in
		/// OnRemoveRelationship, not here.
		/// </summary>
		public void RemoveRelationship(Relationship r)
		{
			Relationship.RemoveRelationship(r);
		}

		public void OnRemoveRelationship(Relationship r)
		{
			UpdateSocializingUI();
		}

		/// <summary>
		/// Drops the per-target state kept for other. Dictionary.Remove does nothing for a key that
		/// is not present.
		/// </summary>
		public void RemoveReferencesTo(Sim other)
		{
			mShortTermDesireToSocializeWith.Remove(other);
			mPlayerIntendedSocialCommodityTypes.Remove(other);
		}

		public void ClearAllRelationshipInteractionBits()
		{
			foreach (Relationship current in Relationships)
			{
				current.LTR.ClearAllInteractionBits();
			}
		}

		/// <summary>
		/// Picks one random entry from FindAllFriendsNotInList, or returns null when no friend
		/// qualifies.
		/// </summary>
		public static SimDescription FindFriendNotInList(SimDescription simDesc, List<SimDescription> simList, Lot restrictedLot, bool bShouldMatchAge)
		{
			List<SimDescription> list = FindAllFriendsNotInList(simDesc, simList, restrictedLot, bShouldMatchAge);
			if (list.Count > 0)
			{
				int @int = RandomUtil.GetInt(list.Count - 1);
				return list[@int];
			}
			return null;
		}

		/// <summary>
		/// Collects sims who have a positive LTR with simDesc and are not already in simList. A sim
		/// is also excluded when it lives on restrictedLot, though a sim with no home lot always
		/// passes. When bShouldMatchAge is set, the sim must share simDesc's exact age stage.
		/// </summary>
		public static List<SimDescription> FindAllFriendsNotInList(SimDescription simDesc, List<SimDescription> simList, Lot restrictedLot, bool bShouldMatchAge)
		{
			List<SimDescription> list = new List<SimDescription>();
			foreach (Relationship current in Relationship.Get(simDesc))
			{
				SimDescription otherSimDescription = current.GetOtherSimDescription(simDesc);
				if (current.LTR.IsPositive && otherSimDescription != null && !simList.Contains(otherSimDescription) && (otherSimDescription.LotHome == null || otherSimDescription.LotHome != restrictedLot) && (!bShouldMatchAge || simDesc.Age == otherSimDescription.Age))
				{
					list.Add(otherSimDescription);
				}
			}
			return list;
		}

		/// <summary>
		/// The custom accessors add to and remove from the private delegate fields, so
		/// UpdateSocializingUI can null-check and invoke those fields directly.
		/// </summary>
		public event Callback SocializingUICallback
		{
			add
			{
				mSocializingUICallback += value;
			}
			remove
			{
				mSocializingUICallback -= value;
			}
		}

		public event RelationshipsChangedCallback RelationshipsChanged
		{
			add
			{
				mRelationshipsChanged += value;
			}
			remove
			{
				mRelationshipsChanged -= value;
			}
		}

		public event SocializingStartedCallback SocializingStarted
		{
			add
			{
				mSocializingStarted += value;
			}
			remove
			{
				mSocializingStarted -= value;
			}
		}

		/// <summary>
		/// Raises relationships-changed before the general socializing-UI callback. Both are
		/// skipped while UpdateUI is false, and each is skipped when it has no subscribers.
		/// </summary>
		public void UpdateSocializingUI()
		{
			if (UpdateUI)
			{
				if (mRelationshipsChanged != null)
				{
					mRelationshipsChanged();
				}
				if (mSocializingUICallback != null)
				{
					mSocializingUICallback();
				}
			}
		}

		/// <summary>
		/// Raised whether or not UpdateUI is set.
		/// </summary>
		public void FireSocializingStarted()
		{
			if (mSocializingStarted != null)
			{
				mSocializingStarted();
			}
		}

		/// <summary>
		/// Both lists act as sets: Add skips duplicates, so a single Remove fully clears a type.
		/// </summary>
		public void AddIncreasedEffectiveness(SocialManager.SocialEffectiveness type)
		{
			if (!IncreasedEffectiveness.Contains(type))
			{
				IncreasedEffectiveness.Add(type);
			}
		}

		public void RemoveIncreasedEffectiveness(SocialManager.SocialEffectiveness type)
		{
			IncreasedEffectiveness.Remove(type);
		}

		/// <summary>
		/// True only when the type is increased and not also reduced; HasReducedEffectiveness
		/// applies the mirror rule.
		/// </summary>
		public bool HasIncreasedEffectiveness(SocialManager.SocialEffectiveness type)
		{
			return IncreasedEffectiveness.Contains(type) && !ReducedEffectiveness.Contains(type);
		}

		public void AddReducedEffectiveness(SocialManager.SocialEffectiveness type)
		{
			if (!ReducedEffectiveness.Contains(type))
			{
				ReducedEffectiveness.Add(type);
			}
		}

		public void RemoveReducedEffectiveness(SocialManager.SocialEffectiveness type)
		{
			ReducedEffectiveness.Remove(type);
		}

		public bool HasReducedEffectiveness(SocialManager.SocialEffectiveness type)
		{
			return ReducedEffectiveness.Contains(type) && !IncreasedEffectiveness.Contains(type);
		}

		/// <summary>
		/// Load hook for saves that stored the player-intended commodity as a string per sim. Each
		/// string is converted to the enum and added to the current map. Dictionary.Add throws if a
		/// sim key is already present.
		/// </summary>
		[LoadField("mPlayerIntendedSocialCommodity")]
		private void LoadFieldPlayerIntendedSocialCommodity(Dictionary<Sim, string> oldDict)
		{
			foreach (KeyValuePair<Sim, string> item in oldDict)
			{
				mPlayerIntendedSocialCommodityTypes.Add(item.Key, Relationship.GetCommodityEnumValue(item.Value));
			}
		}

		/// <summary>
		/// Same string-to-enum conversion for the older single desired-commodity field.
		/// </summary>
		[LoadField("mDesiredSocialCommodity")]
		private void LoadFieldDesiredSocialCommodity(string commodity)
		{
			mDesiredSocialCommodityType = Relationship.GetCommodityEnumValue(commodity);
		}

		/// <summary>
		/// Favor acceptance times added by OnRequestAccepted. NumRequestsInLast24Hours counts only
		/// those less than 24 sim hours old.
		/// </summary>
		private ForgetfulList<DateAndTime> mRecentRequests = new ForgetfulList<DateAndTime>(5, false);

		/// <summary>
		/// Pending continuous changes. UpdateRelationships walks them on each call and prunes
		/// entries whose target is null or destroyed.
		/// </summary>
		private List<RelationshipUpdate> mUpdates = new List<RelationshipUpdate>();

		/// <summary>
		/// mWhenInvitedOver and mInvitedLotId form the invitation record written by SetInvitedOver.
		/// IsInvitedOver needs the lot to match and the time to be recent enough.
		/// </summary>
		private DateAndTime mWhenInvitedOver;

		private ulong mInvitedLotId = 0uL;

		public void SetInvitedOver(Lot lot)
		{
			mWhenInvitedOver = SimClock.CurrentTime();
			mInvitedLotId = lot.LotId;
		}

		/// <summary>
		/// True only for the same lot, and only while the elapsed hours stay below the visit
		/// situation's maximum waiting time for this sim.
		/// </summary>
		public bool IsInvitedOver(Lot lot)
		{
			return lot.LotId == mInvitedLotId && SimClock.ElapsedTime(TimeUnit.Hours, mWhenInvitedOver) < VisitSituation.GetMaxWaitingTimeWhenInvited(mSim);
		}

		public bool HasActiveTopic(string topic)
		{
			return GetActiveTopic(topic) != null;
		}

		/// <summary>
		/// Linear search by topic string that returns the first match; HasActiveTopic just tests
		/// the result for null.
		/// </summary>
		public ActiveTopic GetActiveTopic(string topic)
		{
			foreach (ActiveTopic current in ActiveTopics)
			{
				if (topic == current.Data.ActiveTopic)
				{
					return current;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the candidate whose LTR state has the highest LTRData score. It starts from
		/// candidates[0], so a list in which no candidate has a relationship still returns the
		/// first sim; an empty list returns null. The comparison is strict, so on a tie the earlier
		/// candidate stays.
		/// </summary>
		public Sim FindSimIKnowBest(List<Sim> candidates)
		{
			Sim result = null;
			if (candidates.Count > 0)
			{
				result = candidates[0];
			}
			float num = float.MinValue;
			using (List<Sim>.Enumerator enumerator = candidates.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Sim current = enumerator.Current;
					Relationship relationship = Relationship.Get(mSim, current, false);
					if (relationship != null)
					{
						float score = LTRData.Get(relationship.LTR.CurrentLTR).Score;
						if (score > num)
						{
							num = score;
							result = current;
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Adds to the stored value instead of replacing it: calling with 5 and then -2 leaves 3
		/// for that sim. A null sim is ignored.
		/// </summary>
		public void AddShortTermDesireToSocializeWith(Sim s, float change)
		{
			if (s != null)
			{
				float num = 0f;
				if (mShortTermDesireToSocializeWith.ContainsKey(s))
				{
					num = mShortTermDesireToSocializeWith[s];
				}
				float value = num + change;
				mShortTermDesireToSocializeWith[s] = value;
			}
		}

		public void RemoveShortTermDesireToSocializeWith(Sim s)
		{
			mShortTermDesireToSocializeWith.Remove(s);
		}

		/// <summary>
		/// TryGetValue sets result to 0 when the sim has no entry, so unknown sims add nothing.
		/// </summary>
		public float ShortTermDesireToSocializeWith(Sim s)
		{
			float result = 0f;
			mShortTermDesireToSocializeWith.TryGetValue(s, out result);
			return result;
		}

		public void UpdateTopicsForTraits()
		{
			mActiveTopics.UpdateTraits();
		}

		public void ClearPlayerIntendedSocialCommodity()
		{
			mPlayerIntendedSocialCommodityTypes.Clear();
		}

		public List<ActiveTopic> GetTopicsForMainMenu(SimDescription target, Conversation c, bool inGroupTalk)
		{
			return mActiveTopics.GetTopicForConversation(target, c, inGroupTalk);
		}

		/// <summary>
		/// Clearing the conversation lets the socializing posture run its exit handling before the
		/// UI refresh. A non-null conversation only refreshes the UI.
		/// </summary>
		public void SetConversation(Conversation c)
		{
			Conversation = c;
			if (c == null)
			{
				Sim.SocializingPosture socializingPosture = mSim.Posture as Sim.SocializingPosture;
				if (socializingPosture != null)
				{
					socializingPosture.OnExitConversation();
				}
			}
			UpdateSocializingUI();
		}

		/// <summary>
		/// Creates the relationship if needed and stamps WhenLastGreeted, then marks each sim as
		/// the other's partner before joining. The result is whatever JoinConversationWith returns.
		/// </summary>
		public bool StartSocializingWith(Sim target)
		{
			Relationship relationship = Relationship.Get(mSim, target, true);
			relationship.WhenLastGreeted = SimClock.CurrentTime();
			TalkingTo = target;
			target.TalkingTo = mSim;
			return JoinConversationWith(target);
		}

		/// <summary>
		/// Handles four cases on the two current conversations. Neither sim has one: a new
		/// conversation is created. Only one has one: the other sim is added to it. Both have
		/// different ones: they are merged. Both have the same one: return true at once. Both sims
		/// then point at the result, strangers become acquaintances, and barred members are
		/// expelled. The return value confirms that both sims are still members afterwards.
		/// </summary>
		public bool JoinConversationWith(Sim target)
		{
			// Turns off both sims' music players before any conversation is changed.
			mSim.Inventory.TurnOfMP3();
			target.Inventory.TurnOfMP3();
			Conversation conversation = null;
			if (Conversation == null && target.SocialComponent.Conversation == null)
			{
				conversation = global::Sims3.Gameplay.Socializing.Conversation.Create(mSim, target);
			}
			else if (Conversation != null && target.SocialComponent.Conversation == null)
			{
				conversation = Conversation;
				conversation.AddSim(target);
			}
			else if (Conversation == null && target.SocialComponent.Conversation != null)
			{
				conversation = target.SocialComponent.Conversation;
				conversation.AddSim(mSim);
			}
			else
			{
				// Already in the same conversation, so nothing needs updating and no one is
				// expelled.
				if (Conversation == target.SocialComponent.Conversation)
				{
					return true;
				}
				conversation = global::Sims3.Gameplay.Socializing.Conversation.Merge(Conversation, target.SocialComponent.Conversation);
			}
			SetConversation(conversation);
			target.SocialComponent.SetConversation(conversation);
			Relationship relationship = Relationship.Get(mSim, target, true);
			if (relationship.LTR.CurrentLTR == LongTermRelationshipTypes.Stranger)
			{
				relationship.MakeAcquaintances();
			}
			// Iterates a copy because LeaveConversation calls RemoveSim on this conversation while
			// the loop runs.
			foreach (Sim current in new List<Sim>(conversation.Members))
			{
				// A member is expelled when imaginary-friend rules bar it from socializing with
				// this sim. When this sim is a pet, every member other than the pet and its target
				// is also expelled.
				if (!OccultImaginaryFriend.CanSimSocializeWithSim(current, mSim) || (mSim.IsPet && current != target && current != mSim))
				{
					current.SocialComponent.LeaveConversation();
					// LeaveConversation runs only the posture's exit hook, so a socializing
					// posture is cancelled here as well.
					if (current.Posture is Sim.SocializingPosture)
					{
						current.Posture.CancelPosture(current);
					}
				}
			}
			return Conversation != null && Conversation.ContainsSim(mSim) && Conversation.ContainsSim(target);
		}

		/// <summary>
		/// Cancels queued initiator and receiver social interactions aimed at current conversation
		/// members, skipping the one running now. They are collected first and cancelled
		/// afterwards, because cancelling changes the queue being walked. Conversation must be
		/// non-null.
		/// </summary>
		public void TerminateSocialsOnLeavingConversation()
		{
			List<InteractionInstance> list = new List<InteractionInstance>();
			foreach (InteractionInstance current in mSim.InteractionQueue.InteractionList)
			{
				if (current != mSim.CurrentInteraction)
				{
					if (current.InteractionDefinition is SocialInteractionA.Definition || current.InteractionDefinition is SocialInteractionB.Definition)
					{
						if (Conversation.Members.Contains(current.Target as Sim))
						{
							list.Add(current);
						}
					}
				}
			}
			using (List<InteractionInstance>.Enumerator enumerator2 = list.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					InteractionInstance current2 = enumerator2.Current;
					mSim.InteractionQueue.CancelInteraction(current2, false);
				}
			}
		}

		/// <summary>
		/// Counts the social and applies Social Butterfly effects. It then wipes the
		/// per-conversation action memory and tone. If the sim is in a conversation, it also
		/// updates last-talked times and sends events for every other member before detaching.
		/// </summary>
		public void LeaveConversation()
		{
			mSocialsToday++;
			if (mSim.TraitManager.HasElement(TraitNames.SocialButterfly))
			{
				// On reaching the tuned count, the invisible buff is swapped for the all-about-me
				// buff. The HasElement check stops that swap from repeating on later leaves.
				if (mSocialsToday >= TraitTuning.kSocialsForItsAllAboutMeBuff && !mSim.BuffManager.HasElement(BuffNames.ItsAllAboutMe))
				{
					mSim.BuffManager.RemoveElement(BuffNames.ItsLikeImInvisible);
					mSim.BuffManager.AddElement(BuffNames.ItsAllAboutMe, Origin.FromSocialButterfly);
				}
				// While the all-about-me buff lasts, the cheer plays on every leave, except when
				// swimming or in a seated social posture.
				if (mSim.BuffManager.HasElement(BuffNames.ItsAllAboutMe) && !(mSim.Posture is SwimmingInPool) && !(mSim.Posture is ISeatedSocialPosture))
				{
					mSim.PlaySoloAnimation("a_react_cheer_x", true);
				}
			}
			ClearActionMemory();
			mPlayerSwitchToneToSocialCommodity = "";
			if (Conversation != null)
			{
				// Set when any member's relationship STC is outside a negative context. The trait
				// reaction for finishing negatively runs only if it stays false.
				bool negative = false;
				foreach (Sim current in Conversation.Members)
				{
					if (current != mSim)
					{
						// Imaginary-friend restrictions skip the relationship update, but the
						// left-conversation event is still sent for that member.
						if (OccultImaginaryFriend.CanSimSocializeWithSim(current, mSim))
						{
							Relationship relationship = Relationship.Get(mSim, current, true);
							if (relationship != null)
							{
								if (!relationship.STC.InNegativeContext)
								{
									negative = true;
								}
								relationship.WhenLastTalked = SimClock.CurrentTime();
							}
						}
						EventTracker.SendEvent(EventTypeId.kLeftConversation, mSim, current);
					}
				}
				// The reference is cleared (the socializing posture runs its exit handling) before the
				// sim is removed: RemoveSim plays the last partner's leave, whose cheer waits for its
				// clip, and a sim walking up meanwhile must not join through this one the conversation
				// it has left.
				Conversation conversation = Conversation;
				SetConversation(null);
				conversation.RemoveSim(mSim);
				// With more than one member left, the discourage region is reshaped around the
				// remaining members; otherwise it is cleaned up.
				if (conversation.NumMembers > 1)
				{
					conversation.DiscourageRegion.UpdateFootprint();
				}
				else
				{
					conversation.DiscourageRegion.Cleanup();
				}
				if (!negative)
				{
					TraitFunctions.TraitReactionToFinishingConversationNegatively(mSim, ReactionSpeed.AfterInteraction);
				}
			}
		}

		public void GoToStance(string stance)
		{
			GoToStance(false, stance);
		}

		/// <summary>
		/// Returns true whenever the stance differs, even when only the field changes because there
		/// is no socializing posture, no stance machine, or an empty stance. The bridge-origin
		/// variant passes false as the first RequestState argument.
		/// </summary>
		public bool GoToStance(bool useBridgeOrigin, string stance)
		{
			if (mStance != stance)
			{
				Sim.SocializingPosture socializingPosture = mSim.Posture as Sim.SocializingPosture;
				if (socializingPosture != null && socializingPosture.SmcSocialStance != null && stance != "")
				{
					if (useBridgeOrigin)
					{
						socializingPosture.SmcSocialStance.RequestState(false, "x", stance);
						mStance = stance;
					}
					else
					{
						socializingPosture.SmcSocialStance.RequestState("x", stance);
						mStance = stance;
					}
				}
				else
				{
					mStance = stance;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike GoToStance, this enters the state directly, always records the stance, and
		/// returns nothing. The state machine is touched only when the stance actually changes.
		/// </summary>
		public void SetStance(string stance)
		{
			Sim.SocializingPosture socializingPosture = mSim.Posture as Sim.SocializingPosture;
			if (socializingPosture != null && socializingPosture.SmcSocialStance != null && stance != "" && mStance != stance)
			{
				socializingPosture.SmcSocialStance.EnterState("x", stance);
			}
			mStance = stance;
		}

		public void WalkAway(Sim other)
		{
		}

		public override string ToString()
		{
			return mSim.ToString();
		}

		public void AddEventTopic(ActiveTopic topic)
		{
			mActiveTopics.AddEventTopic(topic);
		}

		public void RemoveEventTopic(ActiveTopic topic)
		{
			mActiveTopics.RemoveEventTopic(topic);
		}

		public void RemoveAllEventTopics()
		{
			mActiveTopics.RemoveAllEventTopics();
		}

		/// <summary>
		/// Starts the lockout again. An existing alarm is removed first, so a repeat restarts the
		/// full period instead of leaving two alarms running. AlwaysPersisted keeps the alarm
		/// across save and load.
		/// </summary>
		public void SetHasTreatedKidsPoorly()
		{
			mbHasTreatedKidsPoorly = true;
			// mSim is null only for an instance made by the private constructor; the flag is set
			// even then.
			if (mSim != null)
			{
				if (mAdoptionAlarm != AlarmHandle.kInvalidHandle)
				{
					mSim.RemoveAlarm(mAdoptionAlarm);
				}
				mAdoptionAlarm = mSim.AddAlarm((float)kDaysSimCannotAdopt, TimeUnit.Days, new AlarmTimerCallback(FlipAdoptionFlag), "Adoption: Sim that abused a child", AlarmType.AlwaysPersisted);
			}
		}

		/// <summary>
		/// Alarm callback that lifts the lockout and invalidates the handle, so the next
		/// SetHasTreatedKidsPoorly does not try to remove a spent alarm.
		/// </summary>
		private void FlipAdoptionFlag()
		{
			mbHasTreatedKidsPoorly = false;
			mAdoptionAlarm = AlarmHandle.kInvalidHandle;
		}

		public bool CanAdoptKids
		{
			get
			{
				return !mbHasTreatedKidsPoorly;
			}
		}

		/// <summary>
		/// Same lockout for pets, with its own flag and alarm, so the child and pet periods run
		/// independently.
		/// </summary>
		public void SetHasTreatedPetsPoorly()
		{
			mbHasTreatedPetsPoorly = true;
			if (mSim != null)
			{
				if (mPetAdoptionAlarm != AlarmHandle.kInvalidHandle)
				{
					mSim.RemoveAlarm(mPetAdoptionAlarm);
				}
				mPetAdoptionAlarm = mSim.AddAlarm((float)kDaysSimCannotAdopt, TimeUnit.Days, new AlarmTimerCallback(FlipPetAdoptionFlag), "Adoption: Sim that abused a pet", AlarmType.AlwaysPersisted);
			}
		}

		private void FlipPetAdoptionFlag()
		{
			mbHasTreatedPetsPoorly = false;
			mPetAdoptionAlarm = AlarmHandle.kInvalidHandle;
		}

		public bool CanAdoptPets
		{
			get
			{
				return !mbHasTreatedPetsPoorly;
			}
		}

		/// <summary>
		/// Fills results for a seated actor. If celebrity rules allow socializing and a
		/// relationship exists, up to 8 Friendly socials are added with no parent menu. If
		/// celebrity rules block it and the pair is already greeted, impress options are added
		/// instead. The incoming interactions are appended in every case, seated or not.
		/// </summary>
		public static void AddInteractionsForSeatedSocialPosture(IActor actor, IActor target, List<InteractionObjectPair> results, List<InteractionObjectPair> interactions)
		{
			if (actor.Posture is ISeatedSocialPosture)
			{
				Sim actor2 = actor as Sim;
				Sim sim = target as Sim;
				if (CelebrityManager.CanSocialize(actor2, sim))
				{
					bool bShouldInitiateGroupTalk = false;
					Relationship relationship = Relationship.Get(actor2, sim, false);
					if (relationship != null)
					{
						SocialInteractionCandidateCollection socialInteractionCandidateCollection = new SocialInteractionCandidateCollection(actor2, sim, relationship, actor2.Conversation, bShouldInitiateGroupTalk);
						CommodityTypes commodity = CommodityTypes.Friendly;
						// Fixed cap for the seated Friendly list, passed to AddSocials as
						// maxNumSocials.
						int maxNumSocials = 8;
						List<SocialInteractionCandidate> socialsFor = socialInteractionCandidateCollection.GetSocialsFor(commodity);
						if (socialsFor != null)
						{
							actor2.SocialComponent.AddSocials(actor2, sim, socialsFor, bShouldInitiateGroupTalk, maxNumSocials, results, new string[0], TraitNames.Unknown);
						}
					}
				}
				else if (!actor2.NeedsToBeGreeted(sim))
				{
					foreach (InteractionObjectPair current in SocialsForImpressCelebrity(actor2, sim))
					{
						results.Add(current);
					}
				}
			}
			foreach (InteractionObjectPair current2 in interactions)
			{
				results.Add(current2);
			}
		}

		/// <summary>
		/// Removes every social with that action key. The index advances only when nothing was
		/// removed, so adjacent matches are not skipped.
		/// </summary>
		public void RemoveSocialInteraction(string actionKey)
		{
			int i = 0;
			while (i < mSim.Interactions.Count)
			{
				SocialInteractionA.Definition definition = mSim.Interactions[i].InteractionDefinition as SocialInteractionA.Definition;
				if (definition != null && definition.ActionKey == actionKey)
				{
					mSim.Interactions.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// Includes a sim when either its LTR state or its current STC is romantic. sameLotOnly
		/// keeps only sims on this sim's current lot. Sims with no instantiated object are skipped.
		/// </summary>
		public List<Sim> FindPotentialRomanticSims(bool sameLotOnly)
		{
			List<Sim> list = new List<Sim>();
			using (IEnumerator<Relationship> enumerator = Relationships.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Relationship current = enumerator.Current;
					LTRData lTRData = LTRData.Get(current.LTR.CurrentLTR);
					if (lTRData.IsRomantic || current.STC.IsRomantic)
					{
						Sim otherSim = current.GetOtherSim(mSim);
						if (otherSim != null && (!sameLotOnly || otherSim.LotCurrent == mSim.LotCurrent))
						{
							list.Add(otherSim);
						}
					}
				}
				return list;
			}
		}

		public List<Sim> FindSimsOfRelationshipType(OpportunityRelationshipTypes simType, int max)
		{
			return FindSimsOfRelationshipType(simType, max, null, LongTermRelationshipTypes.Undefined, null);
		}

		/// <summary>
		/// Callers exclude a sim when this returns true. Undefined target: false. Same state: true.
		/// For a non-negative target score, true when the current score is at or above it; for a
		/// negative target score, true when the current score is below it. For example, with target
		/// 3, current 5 gives true and current 1 gives false. Missing data gives false.
		/// </summary>
		public bool IsWrongLTR(LongTermRelationship ltr, LongTermRelationshipTypes targetLTR)
		{
			if (targetLTR == LongTermRelationshipTypes.Undefined)
			{
				return false;
			}
			if (ltr.CurrentLTR == targetLTR)
			{
				return true;
			}
			LTRData lTRData = LTRData.Get(ltr.CurrentLTR);
			LTRData lTRData2 = LTRData.Get(targetLTR);
			if (lTRData != null && lTRData2 != null)
			{
				if (lTRData2.Score >= 0)
				{
					return lTRData.Score >= lTRData2.Score;
				}
				return lTRData.Score < lTRData2.Score;
			}
			return false;
		}

		/// <summary>
		/// Adds sims that have the HasMet bit, are outside this household, pass IsWrongLTR and have
		/// an age flag at or above minAge by numeric comparison. It stops as soon as max sims are
		/// collected.
		/// </summary>
		private void GetAcquaintanceOrHigherSims(List<Sim> possibleSims, int max, LongTermRelationshipTypes targetLTR, CASAgeGenderFlags minAge)
		{
			using (IEnumerator<Relationship> enumerator = Relationships.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Relationship current = enumerator.Current;
					if ((current.LTR.LTRInteractionBits & LongTermRelationship.InteractionBits.HasMet) != 0 && !IsWrongLTR(current.LTR, targetLTR))
					{
						Sim otherSim = current.GetOtherSim(mSim);
						if (otherSim != null && otherSim.Household != mSim.Household && otherSim.SimDescription.Age >= minAge)
						{
							possibleSims.Add(otherSim);
							if (possibleSims.Count >= max)
							{
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gathers candidate sims for an opportunity role. Each case scans its own source:
		/// relationships, coworkers, lots, roles, all actors or a household. data carries
		/// case-specific parameters such as a venue, skill range, role type, name or lot key.
		/// disallowedSim is the source sim for the OfSource cases. Many cases stop at max. Types
		/// with no case return an empty list.
		/// </summary>
		public List<Sim> FindSimsOfRelationshipType(OpportunityRelationshipTypes simType, int max, object[] data, LongTermRelationshipTypes targetLTR, Sim disallowedSim)
		{
			List<Sim> list = new List<Sim>();
			Occupation occupation = mSim.Occupation;
			Occupation occupationOrSchool = mSim.OccupationOrSchool;
			SimDescription simDescription = mSim.SimDescription;
			Household household = simDescription.Household;
			WorldName gameWorldName = GameUtils.GetCurrentWorld();
			switch (simType)
			{
			case OpportunityRelationshipTypes.AcquaintanceOrHigher:
			case OpportunityRelationshipTypes.GhostAcquaintanceOrHigher:
				// Child is the lowest age admitted here; the young adult case raises that floor.
				GetAcquaintanceOrHigherSims(list, max, targetLTR, CASAgeGenderFlags.Child);
				break;
			case OpportunityRelationshipTypes.YAAcquaintanceOrHigher:
				GetAcquaintanceOrHigherSims(list, max, targetLTR, CASAgeGenderFlags.YoungAdult);
				break;
			// Keeps coworkers who are strangers or acquaintances. Coworkers with no relationship
			// record, no instantiated sim, or a place in this household are skipped. This case has
			// no max check.
			case OpportunityRelationshipTypes.NonFriendCoworker:
				if (occupationOrSchool != null)
				{
					foreach (SimDescription current in occupationOrSchool.Coworkers)
					{
						Relationship relationship = Relationship.Get(current, simDescription, false);
						if (relationship != null)
						{
							LongTermRelationshipTypes currentLTR = relationship.LTR.CurrentLTR;
							if (currentLTR != LongTermRelationshipTypes.Stranger)
							{
								if (currentLTR != LongTermRelationshipTypes.Acquaintance)
								{
									continue;
								}
							}
							if (current.CreatedSim != null && current.Household != household)
							{
								list.Add(current.CreatedSim);
							}
						}
					}
				}
				break;
			case OpportunityRelationshipTypes.ProprietorAtGig:
			{
				MetaAutonomyVenueType venueType;
				// data[0] names the venue type, and a failed parse falls back to None. Only
				// community lots of that venue are searched, and only role givers that are show
				// controllers contribute their current role holder.
				ParserFunctions.TryParseEnum((string)data[0], out venueType, MetaAutonomyVenueType.None);
				foreach (Lot current2 in LotManager.AllLots)
				{
					if (current2.IsCommunityLot && current2.GetMetaAutonomyVenueType() == venueType)
					{
						foreach (IRoleGiver roleGiver in current2.GetObjects<IRoleGiver>())
						{
							if (roleGiver is IShowController)
							{
								Role currentRole = roleGiver.CurrentRole;
								if (currentRole != null && currentRole.SimInRole != null)
								{
									list.Add(currentRole.SimInRole);
								}
							}
						}
					}
				}
				break;
			}
			// Adds celebrities outside the household who have no relationship with this sim, or
			// one that is neither friendly nor romantic.
			case OpportunityRelationshipTypes.CelebrityThatIsNotAFriend:
				foreach (Sim current3 in LotManager.Actors)
				{
					if (current3.Household != household)
					{
						SimDescription simDescription2 = current3.SimDescription;
						if (simDescription2.IsCelebrity)
						{
							Relationship relationship2 = Relationship.Get(simDescription2, simDescription, false);
							if (relationship2 == null)
							{
								list.Add(current3);
							}
							else if (!relationship2.AreFriendsOrRomantic())
							{
								list.Add(current3);
							}
							if (list.Count >= max)
							{
								break;
							}
						}
					}
				}
				break;
			// Uses the occupation only, not school. Liking must be at least the house-party invite
			// minimum.
			case OpportunityRelationshipTypes.InvitableCoworker:
				if (occupation != null)
				{
					foreach (SimDescription current4 in occupation.Coworkers)
					{
						if (current4.Household != household)
						{
							Relationship relationship3 = Relationship.Get(current4, simDescription, false);
							if (relationship3 != null && relationship3.LTR.Liking >= HouseParty.kLTRMinToInvite && current4.CreatedSim != null)
							{
								list.Add(current4.CreatedSim);
								if (list.Count >= max)
								{
									break;
								}
							}
						}
					}
				}
				break;
			// Optional data is a skill name, a minimum level and a maximum level. A bad skill name
			// leaves None and skips the skill filter. A 3 to 6 range keeps strangers with levels
			// 3, 4, 5 or 6. JoblessStranger also requires that the stranger has no occupation.
			case OpportunityRelationshipTypes.Stranger:
			case OpportunityRelationshipTypes.JoblessStranger:
			{
				SkillNames skillNames = SkillNames.None;
				int num2 = 0;
				int num3 = 0;
				if (data != null && data.Length == 3 && data[0] != null)
				{
					ParserFunctions.TryParseEnum((string)data[0], out skillNames, SkillNames.None);
					int.TryParse((string)data[1], out num2);
					int.TryParse((string)data[2], out num3);
				}
				foreach (Sim current5 in LotManager.Actors)
				{
					if (current5 != mSim)
					{
						SimDescription simDescription3 = current5.SimDescription;
						if (Relationship.AreStrangers(mSim, current5) && current5.Household != household && simDescription3.YoungAdultOrAbove && simDescription3.HomeWorld == gameWorldName)
						{
							bool flag = true;
							if (skillNames != SkillNames.None)
							{
								int skillLevel = current5.SkillManager.GetSkillLevel(skillNames);
								flag = (skillLevel >= num2 && skillLevel <= num3);
							}
							if (flag && (simType != OpportunityRelationshipTypes.JoblessStranger || current5.CareerManager == null || current5.CareerManager.Occupation == null))
							{
								list.Add(current5);
							}
							if (list.Count >= max)
							{
								break;
							}
						}
					}
				}
				break;
			}
			case OpportunityRelationshipTypes.JoblessSim:
				foreach (Sim current6 in LotManager.Actors)
				{
					if (current6 != mSim && current6.Household != household && current6.SimDescription.YoungAdultOrAbove && current6.SimDescription.HomeWorld == gameWorldName)
					{
						if (current6.CareerManager == null || current6.CareerManager.Occupation == null)
						{
							list.Add(current6);
						}
						if (list.Count >= max)
						{
							break;
						}
					}
				}
				break;
			// Pregnant sims outside the household. A sim with no relationship passes the LTR
			// filter.
			case OpportunityRelationshipTypes.Pregnant:
				foreach (Sim current7 in LotManager.Actors)
				{
					if (current7 != mSim && current7 != null && current7.BuffManager.HasElement(BuffNames.Pregnant) && current7.Household != household)
					{
						Relationship relationship4 = Relationship.Get(current7, mSim, false);
						if (relationship4 == null || !IsWrongLTR(relationship4.LTR, targetLTR))
						{
							list.Add(current7);
							if (list.Count >= max)
							{
								break;
							}
						}
					}
				}
				break;
			// Excludes blood relatives and sims without a household. A sim without a home lot
			// passes the filters but is not added.
			case OpportunityRelationshipTypes.NonHouseholdAdult:
				foreach (Sim current8 in LotManager.Actors)
				{
					if (current8.Household != null && current8.Household != household && current8.SimDescription.YoungAdultOrAbove && !mSim.Genealogy.IsBloodRelated(current8.Genealogy))
					{
						Relationship relationship5 = Relationship.Get(mSim, current8, false);
						if (relationship5 == null || !IsWrongLTR(relationship5.LTR, targetLTR))
						{
							if (current8.LotHome != null)
							{
								list.Add(current8);
							}
							if (list.Count >= max)
							{
								break;
							}
						}
					}
				}
				break;
			case OpportunityRelationshipTypes.RandomAdult:
				foreach (Sim sim in LotManager.Actors)
				{
					if (sim != mSim && sim.SimDescription.YoungAdultOrAbove && sim.Household != household)
					{
						Relationship relationship6 = Relationship.Get(mSim, sim, false);
						if (relationship6 == null || !IsWrongLTR(relationship6.LTR, targetLTR))
						{
							list.Add(sim);
							if (list.Count >= max)
							{
								break;
							}
						}
					}
				}
				break;
			// Unlike the ChildOrTeen case, this one requires an existing relationship with the
			// HasMet bit.
			case OpportunityRelationshipTypes.ChildOrTeenAcquaintanceOrHigher:
				foreach (Sim current9 in LotManager.Actors)
				{
					if (current9.Household != null && current9.Household != household && current9 != mSim)
					{
						if (current9.SimDescription.Child || current9.SimDescription.Teen)
						{
							Relationship relationship7 = Relationship.Get(mSim, current9, false);
							if (relationship7 != null && (relationship7.LTR.LTRInteractionBits & LongTermRelationship.InteractionBits.HasMet) != 0 && !IsWrongLTR(relationship7.LTR, targetLTR))
							{
								list.Add(current9);
								if (list.Count >= max)
								{
									break;
								}
							}
						}
					}
				}
				break;
			case OpportunityRelationshipTypes.ChildOrTeen:
				foreach (Sim current10 in LotManager.Actors)
				{
					if (current10.Household != null && current10 != mSim)
					{
						if (current10.SimDescription.Child || current10.SimDescription.Teen)
						{
							if (household != current10.Household)
							{
								Relationship relationship8 = Relationship.Get(mSim, current10, false);
								if (relationship8 == null || !IsWrongLTR(relationship8.LTR, targetLTR))
								{
									list.Add(current10);
									if (list.Count >= max)
									{
										break;
									}
								}
							}
						}
					}
				}
				break;
			case OpportunityRelationshipTypes.Child:
				foreach (Sim current11 in LotManager.Actors)
				{
					if (current11.Household != null && current11 != mSim && current11.SimDescription.Child && household != current11.Household)
					{
						Relationship relationship9 = Relationship.Get(mSim, current11, false);
						if (relationship9 == null || !IsWrongLTR(relationship9.LTR, targetLTR))
						{
							list.Add(current11);
							if (list.Count >= max)
							{
								break;
							}
						}
					}
				}
				break;
			// Takes sims whose partner is male and whose relationship with that partner is at the
			// Partner state, skipping anyone partnered with this sim. HasGirlfriend below mirrors
			// it for female partners.
			case OpportunityRelationshipTypes.HasBoyfriend:
				foreach (Sim current12 in LotManager.Actors)
				{
					if (current12.Household != null && current12.Household != household && current12.Partner != null && current12.Partner != mSim.SimDescription)
					{
						Relationship relationship10 = Relationship.Get(current12.SimDescription, current12.Partner, false);
						if (relationship10 != null && relationship10.LTR.CurrentLTR == LongTermRelationshipTypes.Partner && current12.Partner.IsMale)
						{
							list.Add(current12);
							if (list.Count > max)
							{
								break;
							}
						}
					}
				}
				break;
			case OpportunityRelationshipTypes.HasGirlfriend:
				foreach (Sim current13 in LotManager.Actors)
				{
					if (current13.Household != null && current13.Household != mSim.Household && current13.Partner != null && current13.Partner != mSim.SimDescription)
					{
						Relationship relationship11 = Relationship.Get(current13.SimDescription, current13.Partner, false);
						if (relationship11 != null && relationship11.LTR.CurrentLTR == LongTermRelationshipTypes.Partner && current13.Partner.IsFemale)
						{
							list.Add(current13);
							if (list.Count > max)
							{
								break;
							}
						}
					}
				}
				break;
			// data[0] is an unlocalized full name. The first actor with exactly that name is
			// returned at once, so the list holds at most one sim.
			case OpportunityRelationshipTypes.SpecificSim:
			{
				string text = data[0] as string;
				foreach (Sim sim2 in LotManager.Actors)
				{
					if (sim2.SimDescription.FullNameUnlocalized == text)
					{
						list.Add(sim2);
						return list;
					}
				}
				break;
			}
			// Takes instantiated sims living in the world that have no assigned role, are young
			// adult or older and come from a base-type home world. The same optional skill-range
			// filter applies, and this case has no max limit.
			case OpportunityRelationshipTypes.VacationLocal:
			{
				SkillNames skillNames2 = SkillNames.None;
				int num4 = 0;
				int num5 = 0;
				if (data != null && data.Length == 3 && data[0] != null)
				{
					ParserFunctions.TryParseEnum((string)data[0], out skillNames2, SkillNames.None);
					int.TryParse((string)data[1], out num4);
					int.TryParse((string)data[2], out num5);
				}
				List<SimDescription> list2 = Household.AllSimsLivingInWorld();
				foreach (SimDescription current14 in list2)
				{
					if (current14.AssignedRole == null && current14.CreatedSim != null && current14.CreatedSim != mSim && current14.YoungAdultOrAbove && GameUtils.GetWorldType(current14.HomeWorld) == WorldType.Base)
					{
						bool flag2 = true;
						if (skillNames2 != SkillNames.None)
						{
							int skillLevel2 = current14.CreatedSim.SkillManager.GetSkillLevel(skillNames2);
							flag2 = (skillLevel2 >= num4 && skillLevel2 <= num5);
						}
						if (flag2)
						{
							list.Add(current14.CreatedSim);
						}
					}
				}
				break;
			}
			// data[0] is the role type. Without a second element, every filled role of that type
			// is taken. With one, only location merchants whose register type matches data[1] are
			// taken, and other role types add nothing.
			case OpportunityRelationshipTypes.InRole:
			{
				Role.RoleType type;
				ParserFunctions.TryParseEnum((string)data[0], out type, Role.RoleType.None);
				foreach (Role current15 in RoleManager.GetRolesOfType(type))
				{
					if (current15.SimInRole != null)
					{
						if (data.Length < 2 || data[1] == null)
						{
							list.Add(current15.SimInRole);
						}
						else
						{
							if (type == Role.RoleType.LocationMerchant && current15.RoleGivingObject != null)
							{
								IShoppingRegister shoppingRegister = current15.RoleGivingObject as IShoppingRegister;
								RegisterType registerType;
								ParserFunctions.TryParseEnum((string)data[1], out registerType, RegisterType.None);
								if (registerType != RegisterType.None && shoppingRegister.GetRegisterType == registerType)
								{
									list.Add(current15.SimInRole);
								}
							}
						}
					}
				}
				break;
			}
			// data[0] is an address localization key. The case adds the young adult or older
			// members of the household living on that lot.
			case OpportunityRelationshipTypes.SimOnSpecificLot:
			{
				Lot lot = LotManager.FindLotWithAddressLocalizationKey((string)data[0]);
				if (lot != null && lot.Household != null)
				{
					foreach (Sim current16 in lot.Household.Sims)
					{
						if (current16.SimDescription.YoungAdultOrAbove)
						{
							list.Add(current16);
						}
					}
				}
				break;
			}
			// Unpartnered adults and young adults outside this household, with no max limit.
			case OpportunityRelationshipTypes.Single:
				foreach (Sim current17 in LotManager.Actors)
				{
					if (current17.Partner == null)
					{
						if (current17.SimDescription.Adult || current17.SimDescription.YoungAdult)
						{
							if (current17.Household != mSim.Household)
							{
								list.Add(current17);
							}
						}
					}
				}
				break;
			// disallowedSim is the source here. The case takes its household members other than
			// itself who are child or older. The index advances only on a kept sim, so
			// back-to-back removals are not skipped.
			case OpportunityRelationshipTypes.FamilyMemberOfSource:
				if (disallowedSim != null && disallowedSim.Household != null)
				{
					list = disallowedSim.Household.Sims;
					list.Remove(disallowedSim);
					int j = 0;
					while (j < list.Count)
					{
						if (list[j].SimDescription.ChildOrAbove)
						{
							j++;
						}
						else
						{
							list.RemoveAt(j);
						}
					}
				}
				break;
			// Adds the source's partner if that partner is instantiated, male and at the Partner
			// state with the source.
			case OpportunityRelationshipTypes.BoyfriendOfSource:
				if (disallowedSim != null && disallowedSim.Partner != null && disallowedSim.Partner.CreatedSim != null)
				{
					Sim createdSim = disallowedSim.Partner.CreatedSim;
					Relationship relationship12 = Relationship.Get(disallowedSim, createdSim, false);
					if (relationship12 != null && relationship12.LTR.CurrentLTR == LongTermRelationshipTypes.Partner && createdSim.IsMale)
					{
						list.Add(createdSim);
					}
				}
				break;
			// Only returns a traveler that already exists; FindSimOfRelationshipType is the path
			// that can create one.
			case OpportunityRelationshipTypes.TimeTraveler:
			{
				CauseEffectService instance = CauseEffectService.GetInstance();
				if (instance != null)
				{
					Sim timeTraveler = instance.GetTimeTraveler();
					if (timeTraveler != null)
					{
						list.Add(timeTraveler);
					}
				}
				break;
			}
			}
			return list;
		}

		/// <summary>
		/// Passes int.MaxValue as max, so the list is not capped.
		/// </summary>
		public List<Sim> FindAllSimsOfRelationshipType(OpportunityRelationshipTypes simType, object[] data, LongTermRelationshipTypes targetLTR, Sim disallowedSim)
		{
			return FindSimsOfRelationshipType(simType, int.MaxValue, data, targetLTR, disallowedSim);
		}

		public Sim FindSimOfRelationshipType(OpportunityRelationshipTypes simType)
		{
			// The shorter overloads use defaults: no data, no target LTR, no disallowed sim, any
			// gender via GenderMask, and a home world that must be the current one.
			return FindSimOfRelationshipType(simType, null, LongTermRelationshipTypes.Undefined, null, CASAgeGenderFlags.GenderMask, true);
		}

		public Sim FindSimOfRelationshipType(OpportunityRelationshipTypes simType, object[] data)
		{
			return FindSimOfRelationshipType(simType, data, LongTermRelationshipTypes.Undefined, null, CASAgeGenderFlags.GenderMask, true);
		}

		public Sim FindSimOfRelationshipType(OpportunityRelationshipTypes simType, object[] data, LongTermRelationshipTypes targetLTR)
		{
			return FindSimOfRelationshipType(simType, data, targetLTR, null, CASAgeGenderFlags.GenderMask, true);
		}

		/// <summary>
		/// Returns one random sim of the type after filtering out pets, unsuitable ghosts, mummy
		/// service sims, wrong genders and, when asked, other home worlds. TimeTraveler is handled
		/// separately: if none exists, a traveler situation is created at the home lot and this
		/// call waits for one.
		/// </summary>
		public Sim FindSimOfRelationshipType(OpportunityRelationshipTypes simType, object[] data, LongTermRelationshipTypes targetLTR, Sim disallowedSim, CASAgeGenderFlags genderRequirement, bool mustLiveInCurrentWorld)
		{
			if (simType == OpportunityRelationshipTypes.TimeTraveler)
			{
				Sim sim = CauseEffectService.GetInstance().GetTimeTraveler();
				if (sim == null)
				{
					// Uses the first time portal on the home lot when there is one; otherwise the
					// invalid guid is passed to the situation.
					ITimePortal[] objects = mSim.LotHome.GetObjects<ITimePortal>();
					ObjectGuid portalId = ObjectGuid.InvalidObjectGuid;
					if (objects != null && objects.Length > 0)
					{
						portalId = ((IScriptObject)objects[0]).ObjectId;
					}
					long currentTicks = SimClock.CurrentTicks;
					TimeTravelerSituation.Create(mSim.LotHome, mSim.ObjectId, portalId);
					// Sleeps one tick at a time, checking again until the traveler appears or 60
					// sim minutes pass. In the second case the result is null.
					while (sim == null && SimClock.ConvertFromTicks(SimClock.CurrentTicks - currentTicks, TimeUnit.Minutes) < 60f)
					{
						Simulator.Sleep(1u);
						sim = CauseEffectService.GetInstance().GetTimeTraveler();
					}
				}
				return sim;
			}
			List<Sim> list = FindAllSimsOfRelationshipType(simType, data, targetLTR, disallowedSim);
			// The source sim is never returned.
			list.Remove(disallowedSim);
			List<Sim>.Enumerator enumerator = list.GetEnumerator();
			WorldName currentWorld = GameUtils.GetCurrentWorld();
			while (enumerator.MoveNext())
			{
				Sim current = enumerator.Current;
				SimDescription simDescription = current.SimDescription;
				bool flag = simDescription.IsGhost;
				bool isMummy = simDescription.IsMummy;
				// The ghost type accepts only ghosts, playable or not. Every other type accepts a
				// ghost only if it is playable. A gender whose flags share no bit with
				// genderRequirement is rejected.
				if (current.IsPet || (flag && !simDescription.IsPlayableGhost && simType != OpportunityRelationshipTypes.GhostAcquaintanceOrHigher) || (!flag && simType == OpportunityRelationshipTypes.GhostAcquaintanceOrHigher) || (isMummy && simDescription.IsServicePerson) || (simDescription.Gender & genderRequirement) == 0 || (mustLiveInCurrentWorld && simDescription.HomeWorld != currentWorld))
				{
					list.Remove(current);
					// Removing an item breaks the List enumerator, so the scan restarts from the
					// beginning after each removal.
					enumerator = list.GetEnumerator();
				}
			}
			if (list.Count > 0)
			{
				return RandomUtil.GetRandomObjectFromList<Sim>(list);
			}
			return null;
		}

		/// <summary>
		/// Lazy: the value is computed once and reused until CalculateDesiredSocialCommodity runs
		/// again. target matters only for that first computation.
		/// </summary>
		public CommodityTypes GetDesiredSocialCommodity(Sim target)
		{
			if (mDesiredSocialCommodityType == CommodityTypes.Undefined)
			{
				CalculateDesiredSocialCommodity(target);
			}
			return mDesiredSocialCommodityType;
		}

		/// <summary>
		/// Chosen by priority. A Seductive or Hot STC forces Amorous. A betrayal gives Steamed or
		/// Insulting on a coin flip. Otherwise one value is drawn uniformly from a pool of the
		/// player's pick for this target, the trait-desired commodities and up to two LTR
		/// commodities; duplicates weight the draw. An empty pool gives Friendly. For example, a
		/// pool of two values gives each a one-in-two chance.
		/// </summary>
		public void CalculateDesiredSocialCommodity(Sim target)
		{
			List<CommodityTypes> list = new List<CommodityTypes>();
			CommodityTypes commodityTypes;
			if (mPlayerIntendedSocialCommodityTypes.TryGetValue(target, out commodityTypes))
			{
				list.Add(commodityTypes);
			}
			list.AddRange(mSim.TraitManager.GetAutonomousDesiredCommodities());
			Relationship relationship = Relationship.Get(mSim, target, false);
			if (relationship != null)
			{
				ShortTermContextTypes currentSTC = relationship.STC.CurrentSTC;
				if (currentSTC == ShortTermContextTypes.Seductive || currentSTC == ShortTermContextTypes.Hot)
				{
					mDesiredSocialCommodityType = CommodityTypes.Amorous;
					return;
				}
				if (relationship.LTR.SimWasBetrayed(mSim))
				{
					mDesiredSocialCommodityType = (RandomUtil.CoinFlip() ? CommodityTypes.Steamed : CommodityTypes.Insulting);
					return;
				}
				LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
				if (lTRData.IntendedCommodity1 != CommodityTypes.Undefined)
				{
					list.Add(lTRData.IntendedCommodity1);
				}
				if (lTRData.IntendedCommodity2 != CommodityTypes.Undefined)
				{
					list.Add(lTRData.IntendedCommodity2);
				}
			}
			if (list.Count == 0)
			{
				mDesiredSocialCommodityType = CommodityTypes.Friendly;
				return;
			}
			mDesiredSocialCommodityType = RandomUtil.GetRandomObjectFromList<CommodityTypes>(list);
		}

		/// <summary>
		/// A sim performing a service blocks the normal social lists unless its visit situation
		/// counts as socializing or the service is a butler.
		/// </summary>
		public static bool IsInServicePreventingSocialization(Sim target)
		{
			return target.IsPerformingAService && !VisitSituation.IsSocializing(target) && !(target.Service is Butler);
		}

		/// <summary>
		/// Resort workers are exempt when the actor's household owns a venue property for the
		/// worker's current lot.
		/// </summary>
		public static bool IsInServicePreventingSocialization(Sim target, Sim actor)
		{
			return IsInServicePreventingSocialization(target) && (!ResortManager.IsResortWorker(target) || actor.Household.RealEstateManager.FindVenueProperty(target.LotCurrent) == null);
		}

		/// <summary>
		/// Routing for this sim's menu as seen by actor. Service sims give topic socials only, and
		/// an actor ridden by this sim gets nothing. Autonomy uses the autonomy list. Two seated
		/// sims get introductions or greetings only. Every other pair gets the pie-menu list.
		/// </summary>
		public IEnumerable<InteractionObjectPair> GetAllInteractionsForSim(Sim actor, bool isAutonomous)
		{
			if (IsInServicePreventingSocialization(mSim, actor))
			{
				return GetAllServiceInteractions(actor);
			}
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			if (actor.IsBeingRiddenBy(mSim))
			{
				return list;
			}
			if (isAutonomous)
			{
				list.AddRange(GetAllInteractionsForAutonomy(actor));
				return list;
			}
			if (mSim.Posture is ISeatedSocialPosture && actor.Posture is ISeatedSocialPosture)
			{
				Relationship relationship = Relationship.Get(mSim, actor, false);
				if (relationship == null || relationship.LTR.CurrentLTR == LongTermRelationshipTypes.Stranger)
				{
					list.AddRange(SocialsForNewConversation(actor, mSim, false));
					return list;
				}
				if (mSim.NeedsToBeGreeted(actor))
				{
					list.AddRange(SocialsForGreeting(actor, mSim));
					return list;
				}
				// A seated pair that is acquainted and already greeted gets an empty list from
				// here.
				return new List<InteractionObjectPair>();
			}
			else
			{
				list.AddRange(GetAllInteractionsForPieMenu(actor));
				return list;
			}
		}

		/// <summary>
		/// Autonomy candidates: topic socials for the current LTR (Stranger when there is no
		/// relationship), plus STC socials for every playable submenu commodity that
		/// IsIntendedCommodityAllowedForSocial passes.
		/// </summary>
		public IEnumerable<InteractionObjectPair> GetAllInteractionsForAutonomy(Sim actor)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			Sim sim = mSim;
			Relationship relationship = Relationship.Get(sim, actor, false);
			LongTermRelationshipTypes ltr = LongTermRelationshipTypes.Stranger;
			if (relationship != null)
			{
				ltr = relationship.LTR.CurrentLTR;
			}
			List<SocialInteractionCandidate> activeTopicInteractions = global::Sims3.Gameplay.Socializing.Conversation.GetActiveTopicInteractions(ltr, actor, sim, Conversation, true);
			AddSocialsForAutonomy(actor, sim, activeTopicInteractions, list);
			foreach (CommodityTypes current in CommodityData.AllPlayableCommodities)
			{
				if (IsIntendedCommodityAllowedForSocial(actor, sim, current) && CommodityData.AppearsAsSubMenu(current))
				{
					List<SocialInteractionCandidate> socialsForSTC = global::Sims3.Gameplay.Socializing.Conversation.GetSocialsForSTC(current, actor, sim, relationship, Conversation, true);
					AddSocialsForAutonomy(actor, sim, socialsForSTC, list);
				}
			}
			// When this sim is the active sim and is approached by an outsider whose STC is not
			// negative, the NPC ask-to-move-in interaction is offered too.
			if (sim == Sim.ActiveActor && sim.Household != actor.Household && relationship != null && !relationship.STC.InNegativeContext)
			{
				list.Add(new InteractionObjectPair(NPCAskToMoveIn.Singleton, sim));
			}
			return list;
		}

		/// <summary>
		/// Amorous is blocked in a group or date situation whose out value is false, unless the
		/// actor is Flirty or Inappropriate or is partnered with the target. It is also blocked by
		/// a felt betrayal or by imaginary-friend rules. Friendly is blocked for a teen with mood
		/// swings facing a young adult or older, and while the actor is snubbing the target. Other
		/// commodities always pass.
		/// </summary>
		internal static bool IsIntendedCommodityAllowedForSocial(Sim actor, Sim target, CommodityTypes commodity)
		{
			CommodityTypes commodityTypes = commodity;
			if (commodityTypes != CommodityTypes.Amorous)
			{
				if (commodityTypes == CommodityTypes.Friendly)
				{
					if (target.SimDescription.YoungAdultOrAbove && actor.BuffManager.HasElement(BuffNames.TeenMoodSwing))
					{
						return false;
					}
					if (SnubManager.IsSnubbing(actor, target.SimDescription))
					{
						return false;
					}
				}
			}
			else
			{
				bool flag;
				bool flag2 = actor.IsInGroupOrDateSituation(out flag);
				if (flag2 && !flag && !actor.HasTrait(TraitNames.Flirty) && !actor.HasTrait(TraitNames.Inappropriate) && actor.Partner != target.SimDescription)
				{
					return false;
				}
				BuffBetrayed.BuffInstanceBetrayed buffInstanceBetrayed;
				if (BuffBetrayed.DoesSimFeelBetrayed(actor, target.SimDescription, out buffInstanceBetrayed))
				{
					return false;
				}
				if (!OccultImaginaryFriend.CanSimGetRomanticWithSim(actor, target))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Builds autonomy pairs with no menu path. A Friendly carry-child social gets a seated or
		/// mounted definition and keeps it only if it tests. A failed seated test falls back to the
		/// plain definition; a failed mounted test adds nothing. Other socials get untested plain
		/// definitions, except while riding, which adds nothing.
		/// </summary>
		private void AddSocialsForAutonomy(Sim actor, Sim target, List<SocialInteractionCandidate> candidates, List<InteractionObjectPair> results)
		{
			if (candidates != null)
			{
				string[] inlineParentMenu = new string[0];
				foreach (SocialInteractionCandidate current in candidates)
				{
					InteractionObjectPair interactionObjectPair = null;
					ActionData actionData = ActionData.Get(current.Name);
					bool flag = true;
					if (actionData.IntendedCommodityString == CommodityTypes.Friendly && actionData.AllowCarryChild)
					{
						InteractionDefinition interactionDefinition = null;
						if (actor.Posture is ISeatedSocialPosture || target.Posture is ISeatedSocialPosture)
						{
							interactionDefinition = new SeatedSocialInteractionA.SeatedDefinition(current.Name, inlineParentMenu, current.Topic, false, false);
						}
						else if ((actor.IsInRidingPosture && !actor.IsRiding(target)) || target.IsInRidingPosture)
						{
							interactionDefinition = new MountedSocialInteractionA.MountedSocialDefinition(current.Name, inlineParentMenu, current.Topic, false, false);
							flag = false;
						}
						if (interactionDefinition != null)
						{
							interactionObjectPair = new InteractionObjectPair(interactionDefinition, target);
							InteractionInstanceParameters interactionInstanceParameters = new InteractionInstanceParameters(interactionObjectPair, actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true);
							GreyedOutTooltipCallback greyedOutTooltipCallback = null;
							if (!IUtil.IsPass(interactionDefinition.Test(ref interactionInstanceParameters, ref greyedOutTooltipCallback)))
							{
								interactionObjectPair = null;
							}
						}
					}
					else if ((actor.IsInRidingPosture && !actor.IsRiding(target)) || target.IsInRidingPosture)
					{
						flag = false;
					}
					if (flag && interactionObjectPair == null)
					{
						interactionObjectPair = new InteractionObjectPair(current.Name == "Pet Groom" ? new Sim.PetGroom.Definition(current.Name, inlineParentMenu, current.Topic, false) : new SocialInteractionA.Definition(current.Name, inlineParentMenu, current.Topic, false), target);
					}
					if (interactionObjectPair != null)
					{
						results.Add(interactionObjectPair);
					}
				}
			}
		}

		/// <summary>
		/// Pie-menu routing, in order: strangers get introductions, ungreeted pairs get greetings,
		/// and a barely known outsider not in the actor's group or conversation who has not talked
		/// to it for over 24 hours is treated as new. After those, celebrity rules give impress
		/// options, and only then comes the full list.
		/// </summary>
		public IEnumerable<InteractionObjectPair> GetAllInteractionsForPieMenu(Sim actor)
		{
			Sim sim = mSim;
			Relationship relationship = Relationship.Get(sim, actor, false);
			if (relationship == null || relationship.LTR.CurrentLTR == LongTermRelationshipTypes.Stranger)
			{
				return SocialsForNewConversation(actor, sim, false);
			}
			if (mSim.NeedsToBeGreeted(actor))
			{
				return SocialsForGreeting(actor, mSim);
			}
			LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
			bool flag = false;
			GroupingSituation situationOfType = actor.GetSituationOfType<GroupingSituation>();
			if (situationOfType != null)
			{
				flag = situationOfType.IsSimInGroup(sim);
			}
			DateAndTime dateAndTime = Relationship.GetWhenLastTalked(actor, sim);
			// HowWellWeKnowEachOther of at most 1, combined with more than 24 hours since the last
			// talk, sends an acquainted pair back to introductions.
			if (!flag && actor.Conversation == null && actor.Household != sim.Household && lTRData.HowWellWeKnowEachOther <= 1 && SimClock.ElapsedTime(TimeUnit.Hours, dateAndTime) > 24f)
			{
				return SocialsForNewConversation(actor, sim, false);
			}
			if (!CelebrityManager.CanSocialize(actor, sim))
			{
				return SocialsForImpressCelebrity(actor, sim);
			}
			return GetAllSocials(actor, sim, relationship);
		}

		private IEnumerable<InteractionObjectPair> GetAllSocials(Sim actor, Sim target, Relationship r)
		{
			List<InteractionObjectPair> unfilteredSocials = GetUnfilteredSocials(actor, target, r);
			return unfilteredSocials;
		}

		/// <summary>
		/// Walks every playable commodity. Steamed is skipped on a positive STC. Amorous becomes
		/// the futile-romance entry when two humans cannot get romantic. Submenu commodities add
		/// socials under their change-tone menu, and Friendly also pulls in Needy socials. Trait
		/// socials go under Special, then the trait name. Outsiders in a conversation get a goodbye
		/// unless exactly one of the two is at home.
		/// </summary>
		private List<InteractionObjectPair> GetUnfilteredSocials(Sim actor, Sim target, Relationship r)
		{
			bool flag = false;
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			if (actor == target)
			{
				return list;
			}
			// One cap from the conversation limits each commodity submenu, each trait submenu and
			// the goodbye.
			int numSocials = STCData.GetNumSocials(Conversation);
			SocialInteractionCandidateCollection socialInteractionCandidateCollection = new SocialInteractionCandidateCollection(actor, target, r, Conversation, flag);
			CommodityTypes[] allPlayableCommodities = CommodityData.AllPlayableCommodities.ToArray();
			for (int i = 0; i < allPlayableCommodities.Length; i++)
			{
				CommodityTypes commodityTypes = allPlayableCommodities[i];
				switch (commodityTypes)
				{
				case CommodityTypes.Steamed:
					if (r.STC.IsPositive)
					{
						continue;
					}
					break;
				// Only humans get the futile-romance entry; pets that cannot get romantic simply
				// have no Amorous socials added.
				case CommodityTypes.Amorous:
					if (!actor.CanGetRomantic(target, false) && actor.SimDescription.IsHuman && target.SimDescription.IsHuman)
					{
						list.Add(new InteractionObjectPair(Sim.BetrayedSimsFutileRomance.Singleton, target));
						continue;
					}
					break;
				case CommodityTypes.Insulting:
					if (flag && actor.BuffManager.HasElement(BuffNames.Admonished))
					{
						continue;
					}
					break;
				}
				int maxNumSocials = numSocials;
				if (CommodityData.AppearsAsSubMenu(commodityTypes))
				{
					List<SocialInteractionCandidate> socialsFor = socialInteractionCandidateCollection.GetSocialsFor(commodityTypes);
					if (socialsFor != null)
					{
						string changeToneText = CommodityData.Get(commodityTypes).GetChangeToneText();
						AddSocials(actor, target, socialsFor, flag, maxNumSocials, list, new string[]
						{
							changeToneText
						}, TraitNames.Unknown);
						if (commodityTypes == CommodityTypes.Friendly)
						{
							List<SocialInteractionCandidate> socialsFor2 = socialInteractionCandidateCollection.GetSocialsFor(CommodityTypes.Needy);
							if (socialsFor2 != null)
							{
								AddSocials(actor, target, socialsFor2, flag, maxNumSocials, list, new string[]
								{
									changeToneText
								}, TraitNames.Unknown);
							}
						}
					}
				}
			}
			// Localized label for the Special menu that groups trait socials.
			string value = Localization.LocalizeString("Gameplay/Socializing:Special", new object[0]);
			// Robot marker traits never get a Special submenu.
			foreach (Trait current in actor.TraitManager.List)
			{
				if (current.Guid != TraitNames.RobotHiddenTrait && current.Guid != TraitNames.HoverBot && current.Guid != TraitNames.BipedBot)
				{
					List<SocialInteractionCandidate> socialsFor3 = socialInteractionCandidateCollection.GetSocialsFor(current.Guid);
					if (socialsFor3 != null && socialsFor3.Count > 0)
					{
						string value2 = current.TraitName(actor.IsFemale);
						string[] inlineParentMenu = new string[]
						{
							value,
							value2 + Localization.Ellipsis
						};
						AddSocials(actor, target, socialsFor3, flag, numSocials, list, inlineParentMenu, current.Guid);
					}
				}
			}
			if (Conversation != null && actor.Household != target.Household)
			{
				// True when exactly one of the two is at home, which suppresses the goodbye.
				bool flag2 = (actor.IsAtHome && !target.IsAtHome) || (!actor.IsAtHome && target.IsAtHome);
				if (!flag2)
				{
					string goodbyeSocial = GetGoodbyeSocial(actor, target);
					SocialInteractionCandidate value3 = new SocialInteractionCandidate(goodbyeSocial, new string[0], null);
					AddSocials(actor, target, new List<SocialInteractionCandidate>(new SocialInteractionCandidate[]
					{
						value3
					}), flag, numSocials, list, new string[0], TraitNames.Unknown);
				}
			}
			return list;
		}

		/// <summary>
		/// A rude goodbye for an Insulting or Steamed STC. A kiss for a romantic STC after a kiss,
		/// unless the toad test hits. A hug for a friendly LTR, otherwise a plain goodbye. The hug
		/// path also removes So Cold from both sims and despawns haunting ghosts, so those effects
		/// happen while the menu is built.
		/// </summary>
		private string GetGoodbyeSocial(Sim actor, Sim target)
		{
			Relationship relationship = Relationship.Get(actor, target, false);
			if (relationship != null)
			{
				CommodityTypes currentCommodity = relationship.STC.CurrentCommodity;
				if (currentCommodity == CommodityTypes.Insulting || currentCommodity == CommodityTypes.Steamed)
				{
					return "Goodbye Rude";
				}
				if (relationship.STC.IsRomantic && relationship.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Kissed) && !SocialTest.isToad(actor, target))
				{
					return "Goodbye Kiss";
				}
				LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
				if (lTRData.IsFriendly)
				{
					actor.BuffManager.RemoveElement(BuffNames.SoCold);
					target.BuffManager.RemoveElement(BuffNames.SoCold);
					BuffHaunted.BuffInstanceHaunted buffInstanceHaunted = actor.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
					if (buffInstanceHaunted != null)
					{
						buffInstanceHaunted.DeSpawnGhost();
					}
					buffInstanceHaunted = (target.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted);
					if (buffInstanceHaunted != null)
					{
						buffInstanceHaunted.DeSpawnGhost();
					}
					return "Goodbye Hug";
				}
			}
			return "Goodbye";
		}

		/// <summary>
		/// Creates the relationship if it is absent, so a first contact with a service sim still
		/// gets topic socials.
		/// </summary>
		public IEnumerable<InteractionObjectPair> GetAllServiceInteractions(Sim actor)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			Relationship relationship = Relationship.Get(mSim, actor, true);
			if (relationship != null)
			{
				List<SocialInteractionCandidate> activeTopicInteractions = global::Sims3.Gameplay.Socializing.Conversation.GetActiveTopicInteractions(relationship.LTR.CurrentLTR, actor, mSim, Conversation, false);
				AddSocials(actor, mSim, activeTopicInteractions, false, STCData.GetNumSocials(Conversation), list, new string[0], TraitNames.Unknown);
			}
			return list;
		}

		/// <summary>
		/// A charisma level of 1 or more selects a greet topic named after that level. Its socials
		/// are tested and checked against results by name and menu path so none is added twice.
		/// </summary>
		private void AddCharismaSpecificGreets(Sim actor, Sim target, bool isAutonomous, string[] parentMenu, InteractionPriority priority, GreyedOutTooltipCallback tooltipCallback, List<InteractionObjectPair> results)
		{
			int skillLevel = actor.SkillManager.GetSkillLevel(SkillNames.Charisma);
			if (skillLevel >= 1)
			{
				string text = "Greet Charisma Level " + skillLevel.ToString();
				ActiveTopic topic = new ActiveTopic(text, actor.SimDescription, actor.SimDescription);
				if (topic.PassesTestFunction())
				{
					List<SocialInteractionCandidate> list = ActionAvailabilityData.Get(actor, target, text, LongTermRelationshipTypes.ShortTermRomance, true, topic, isAutonomous);
					for (int i = 0; i < list.Count; i++)
					{
						string name = list[i].Name;
						InteractionObjectPair item = new InteractionObjectPair(new SocialInteractionA.Definition(name, parentMenu, null, false), target);
						InteractionInstanceParameters parameters = new InteractionInstanceParameters(item, actor, priority, isAutonomous, true);
						if (IUtil.IsPass(item.InteractionDefinition.Test(ref parameters, ref tooltipCallback)) && !DoesSocialAppear(name, results, parentMenu))
						{
							results.Add(item);
						}
					}
				}
			}
		}

		/// <summary>
		/// A fixed introduction list, or only the celebrity greet when celebrity rules block
		/// socializing, with each entry tested before it is added. A Proper actor gets Proper
		/// Introduction in place of the friendly greet when that product is installed and the trait
		/// suits the target's age and species. Topic socials flagged as available at conversation
		/// start follow, tested with no conversation.
		/// </summary>
		private List<InteractionObjectPair> SocialsForNewConversation(Sim actor, Sim target, bool isAutonomous)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			string[] inlineParentMenu = new string[0];
			InteractionPriority priority = new InteractionPriority(isAutonomous ? InteractionPriorityLevel.Autonomous : InteractionPriorityLevel.UserDirected);
			GreyedOutTooltipCallback tooltipCallback = null;
			bool useProperIntroduction = false;
			if (GameUtils.IsInstalled(ProductVersion.EP6) && actor.HasTrait(TraitNames.Proper))
			{
				Trait properTrait = ActorSystems.TraitManager.GetTraitFromDictionary(TraitNames.Proper);
				if (properTrait.TraitValidForAgeSpecies(target.SimDescription.GetCASAGSAvailabilityFlags()))
				{
					useProperIntroduction = true;
				}
			}
			string[] array;
			if (CelebrityManager.CanSocialize(actor, target))
			{
				array = new string[]
				{
					"Greet Let Sniff Hand",
					"Greet Sniff",
					useProperIntroduction ? "Proper Introduction" : "Greet Friendly",
					"Greet Insulting",
					"Greet New Identity",
					"Really Loud Introduction",
					"Scuba Greet",
					"Give Designation",
					"Friendly Servo Greet",
					"Long Lost Descendant Greeting"
				};
			}
			else
			{
				array = new string[]
				{
					"Greet Celebrity"
				};
			}
			foreach (string name in array)
			{
				InteractionObjectPair item = new InteractionObjectPair(new SocialInteractionA.Definition(name, inlineParentMenu, null, false), target);
				InteractionInstanceParameters parameters = new InteractionInstanceParameters(item, actor, priority, isAutonomous, true);
				if (IUtil.IsPass(item.InteractionDefinition.Test(ref parameters, ref tooltipCallback)))
				{
					list.Add(item);
				}
			}
			LongTermRelationshipTypes ltr = Relationship.GetLongTermRelationship(actor, target);
			List<SocialInteractionCandidate> activeTopicInteractions = global::Sims3.Gameplay.Socializing.Conversation.GetActiveTopicInteractions(ltr, actor, target, null, isAutonomous);
			using (List<SocialInteractionCandidate>.Enumerator enumerator2 = activeTopicInteractions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					SocialInteractionCandidate candidate = enumerator2.Current;
					if (candidate.Topic.Data.AvailableWhenConversationStarts)
					{
						InteractionObjectPair item2 = new InteractionObjectPair(new SocialInteractionA.Definition(candidate.Name, inlineParentMenu, null, false), target);
						InteractionInstanceParameters parameters2 = new InteractionInstanceParameters(item2, actor, priority, isAutonomous, true);
						if (IUtil.IsPass(item2.InteractionDefinition.Test(ref parameters2, ref tooltipCallback)))
						{
							list.Add(item2);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Greeting variant: a shorter fixed list, charisma greets for targets outside the
		/// household, and topic socials allowed before greeting. Every test is user-directed and
		/// non-autonomous.
		/// </summary>
		public List<InteractionObjectPair> SocialsForGreeting(Sim actor, Sim target)
		{
			string[] array;
			if (CelebrityManager.CanSocialize(actor, target))
			{
				array = new string[]
				{
					"Greet Let Sniff Hand",
					"Greet Sniff",
					"Greet",
					"Hello Rude",
					"Scuba Greet"
				};
			}
			else
			{
				array = new string[]
				{
					"Greet Celebrity"
				};
			}
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			string[] inlineParentMenu = new string[0];
			InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
			GreyedOutTooltipCallback tooltipCallback = null;
			for (int i = 0; i < array.Length; i++)
			{
				string name = array[i];
				InteractionObjectPair item = new InteractionObjectPair(new SocialInteractionA.Definition(name, inlineParentMenu, null, false), target);
				InteractionInstanceParameters parameters = new InteractionInstanceParameters(item, actor, priority, false, true);
				if (IUtil.IsPass(item.InteractionDefinition.Test(ref parameters, ref tooltipCallback)))
				{
					list.Add(item);
				}
			}
			if (actor.Household != target.Household)
			{
				AddCharismaSpecificGreets(actor, target, false, inlineParentMenu, priority, tooltipCallback, list);
			}
			LongTermRelationshipTypes ltr = Relationship.GetLongTermRelationship(actor, target);
			List<SocialInteractionCandidate> activeTopicInteractions = global::Sims3.Gameplay.Socializing.Conversation.GetActiveTopicInteractions(ltr, actor, target, null, false);
			using (List<SocialInteractionCandidate>.Enumerator enumerator2 = activeTopicInteractions.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					SocialInteractionCandidate candidate = enumerator2.Current;
					if (candidate.Topic.Data.AvailableBeforeTargetHasBeenGreeted)
					{
						InteractionObjectPair item2 = new InteractionObjectPair(new SocialInteractionA.Definition(candidate.Name, inlineParentMenu, null, false), target);
						InteractionInstanceParameters parameters2 = new InteractionInstanceParameters(item2, actor, priority, false, true);
						if (IUtil.IsPass(item2.InteractionDefinition.Test(ref parameters2, ref tooltipCallback)))
						{
							list.Add(item2);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Teens and younger get a single too-young entry, and a sim in the celebrity's impress
		/// cooldown gets a cooldown entry. Otherwise the four impress options are tested and kept
		/// when they pass or leave a greyed-out tooltip, so a blocked option can still appear
		/// greyed.
		/// </summary>
		private static List<InteractionObjectPair> SocialsForImpressCelebrity(Sim actor, Sim target)
		{
			List<InteractionObjectPair> list = new List<InteractionObjectPair>();
			bool teenOrBelow = actor.SimDescription.TeenOrBelow;
			if (teenOrBelow || target.CelebrityManager.IsImpressCooldownInProgress(actor.SimDescription))
			{
				string name = teenOrBelow ? "TooYoungToImpress" : "ImpressCooldown";
				list.Add(new InteractionObjectPair(new TryToImpressCelebrity.Definition(name), target));
			}
			else
			{
				List<InteractionObjectPair> list2 = new List<InteractionObjectPair>();
				InteractionObjectPair item = null;
				item = new InteractionObjectPair(new TalkAboutSkill.Definition(), target);
				list2.Add(item);
				item = new InteractionObjectPair(new TalkAboutOccupation.Definition(), target);
				list2.Add(item);
				bool isFemale = actor.IsFemale;
				item = new InteractionObjectPair(new NameDrop.Definition(isFemale), target);
				list2.Add(item);
				item = new InteractionObjectPair(new TalkAboutWealth.Definition(isFemale), target);
				list2.Add(item);
				GreyedOutTooltipCallback tooltipCallback = null;
				InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
				foreach (InteractionObjectPair current in list2)
				{
					InteractionInstanceParameters parameters = new InteractionInstanceParameters(current, actor, priority, false, true);
					if (IUtil.IsPass(current.InteractionDefinition.Test(ref parameters, ref tooltipCallback)) || tooltipCallback != null)
					{
						list.Add(current);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// A seated pair, or either sim in a posture that disallows normal socials, rules out the
		/// multi-level menu.
		/// </summary>
		public static bool WouldShowMultiLevelSocialPieMenu(Sim actor, Sim target)
		{
			if (actor.Posture is ISeatedSocialPosture && target.Posture is ISeatedSocialPosture)
			{
				return false;
			}
			if (!actor.Posture.AllowsNormalSocials())
			{
				return false;
			}
			if (!target.Posture.AllowsNormalSocials())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds candidates to results in order, choosing a menu path for each: the given path, a
		/// topic override, an empty path for top-level actions, or the action's own parent menu,
		/// which takes precedence over all of these. Entries already present by name and path are
		/// skipped. An entry is kept if it passes, leaves a greyed-out tooltip, or the failure
		/// display is on.
		/// </summary>
		public void AddSocials(Sim actor, Sim target, List<SocialInteractionCandidate> socials, bool isAutonomous, int maxNumSocials, List<InteractionObjectPair> results, string[] inlineParentMenu, TraitNames trait)
		{
			int num = 0;
			InteractionPriority priority = new InteractionPriority(isAutonomous ? InteractionPriorityLevel.Autonomous : InteractionPriorityLevel.UserDirected);
			GreyedOutTooltipCallback tooltipCallback = null;
			foreach (SocialInteractionCandidate current in socials)
			{
				string[] array = inlineParentMenu;
				bool flag = true;
				// The cap check comes before anything else. For example, with max 2 and two
				// counted entries already added, the method returns without looking at a third
				// candidate, even a top-level one.
				if (num >= maxNumSocials)
				{
					return;
				}
				ActiveTopic topic = current.Topic;
				if (topic != null)
				{
					ActiveTopicData data = topic.Data;
					if (data.HasPieMenuOverride())
					{
						flag = false;
						array = new string[]
						{
							data.GetText(actor, new object[0])
						};
					}
				}
				ActionData actionData = ActionData.Get(current.Name);
				string[] parentMenu = actionData.GetParentMenu(actor, target);
				if (actionData.AppearsOnTopLevel)
				{
					array = new string[0];
				}
				if (parentMenu.Length > 0)
				{
					array = parentMenu;
				}
				// Checks against results, which also holds entries added by earlier calls, so the
				// same social under the same path appears once across commodities.
				bool flag2 = DoesSocialAppear(current.Name, results, array);
				if (!flag2)
				{
					InteractionObjectPair interactionObjectPair = null;
					if (actionData.IntendedCommodityString == CommodityTypes.Friendly && actionData.AllowCarryChild)
					{
						InteractionDefinition interactionDefinition = null;
						if (actor.Posture is ISeatedSocialPosture || target.Posture is ISeatedSocialPosture)
						{
							interactionDefinition = new SeatedSocialInteractionA.SeatedDefinition(current.Name, array, current.Topic, false, trait, false);
						}
						else if ((actor.IsInRidingPosture && !actor.IsRiding(target)) || target.IsInRidingPosture)
						{
							interactionDefinition = new MountedSocialInteractionA.MountedSocialDefinition(current.Name, array, current.Topic, false, trait, false);
						}
						if (interactionDefinition != null)
						{
							interactionObjectPair = new InteractionObjectPair(interactionDefinition, target);
							InteractionInstanceParameters interactionInstanceParameters = new InteractionInstanceParameters(interactionObjectPair, actor, priority, isAutonomous, true);
							if (!IUtil.IsPass(interactionDefinition.Test(ref interactionInstanceParameters, ref tooltipCallback)))
							{
								interactionObjectPair = null;
							}
							// A seated Chat with a sim that cannot join this sim's group talk also
							// gets a top-level seated variant whose last flag is true. That
							// variant is tested and added on its own.
							if (current.Name == "Chat" && !actor.CanBeInSameGroupTalkAsMe(target) && actor.Posture is ISeatedSocialPosture)
							{
								array = new string[0];
								flag2 = DoesSocialAppear(current.Name, results, array);
								if (!flag2)
								{
									interactionDefinition = new SeatedSocialInteractionA.SeatedDefinition(current.Name, array, current.Topic, false, trait, true);
									InteractionObjectPair interactionObjectPair2 = new InteractionObjectPair(interactionDefinition, target);
									InteractionInstanceParameters interactionInstanceParameters2 = new InteractionInstanceParameters(interactionObjectPair2, actor, priority, isAutonomous, true);
									if (IUtil.IsPass(interactionDefinition.Test(ref interactionInstanceParameters2, ref tooltipCallback)))
									{
										results.Add(interactionObjectPair2);
									}
								}
							}
						}
					}
					// Falls back to the plain definition, or the pet grooming one. A seated or
					// mounted pair that passed above is kept and tested again below.
					if (interactionObjectPair == null)
					{
						interactionObjectPair = new InteractionObjectPair(current.Name == "Pet Groom" ? new Sim.PetGroom.Definition(current.Name, array, current.Topic, false) { mTrait = trait } : new SocialInteractionA.Definition(current.Name, array, current.Topic, false, trait), target);
					}
					InteractionInstanceParameters parameters = new InteractionInstanceParameters(interactionObjectPair, actor, priority, isAutonomous, true);
					InteractionTestResult testResult = interactionObjectPair.InteractionDefinition.Test(ref parameters, ref tooltipCallback);
					bool passed = IUtil.IsPass(testResult);
					if (passed || tooltipCallback != null || PieMenu.PieMenuShowFailureReason)
					{
						results.Add(interactionObjectPair);
						if (flag && !actionData.AppearsOnTopLevel)
						{
							// Only entries on the given path count toward the cap; topic overrides
							// and top-level actions do not use it up.
							num++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches SocialInteractionA definitions, including subclasses through the as cast, by
		/// action key and by a menu path equal element by element.
		/// </summary>
		private bool DoesSocialAppear(string social, List<InteractionObjectPair> results, string[] inlineParentMenu)
		{
			SocialInteractionA.Definition definition;
			string[] path;
			foreach (InteractionObjectPair current in results)
			{
				definition = (current.InteractionDefinition as SocialInteractionA.Definition);
				if (definition != null && definition.ActionKey == social)
				{
					path = definition.GetPath(false);
					if (inlineParentMenu.Length == path.Length)
					{
						bool flag = true;
						for (int i = 0; i < inlineParentMenu.Length; i++)
						{
							if (inlineParentMenu[i] != path[i])
							{
								flag = false;
								break;
							}
						}
						if (flag)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A game loaded from a world file first has households and relatives learn about each
		/// other. The decay alarm is added on every call.
		/// </summary>
		public static void Initialize()
		{
			if (Gameflow.sGameLoadedFromWorldFile)
			{
				Relationship.LearnInfoAboutHouseholdsAndRelatives();
			}
			AddRelationshipDecayAlarm();
		}

		public static void Shutdown()
		{
			ShutdownRelationshipDecayAlarm();
		}

		/// <summary>
		/// Daily alarm on all days of the week that calls RelationshipDecay, which runs
		/// Relationship.DecayAll; it is never persisted.
		/// </summary>
		private static void AddRelationshipDecayAlarm()
		{
			sRelationshipDecayAlarm = AlarmManager.Global.AddAlarmDay(0f, DaysOfTheWeek.All, RelationshipDecay, "Global relationship decay", AlarmType.NeverPersisted, null);
		}

		/// <summary>
		/// Resets the handle to invalid after removal so the static state matches having no alarm.
		/// </summary>
		private static void ShutdownRelationshipDecayAlarm()
		{
			AlarmManager.Global.RemoveAlarm(sRelationshipDecayAlarm);
			sRelationshipDecayAlarm = AlarmHandle.kInvalidHandle;
		}

		private static void RelationshipDecay()
		{
			Relationship.DecayAll();
		}

		/// <summary>
		/// Only Amorous is ever restricted: it needs romance to be allowed between the pair and
		/// imaginary-friend rules to permit it. r is not read.
		/// </summary>
		public static bool SocialCommodityIsAvailable(CommodityTypes commodity, Sim target, Sim actor, Relationship r)
		{
			if (commodity == CommodityTypes.Amorous)
			{
				if (!actor.CanHaveRomanceWith(target))
				{
					return false;
				}
				if (!OccultImaginaryFriend.CanSimGetRomanticWithSim(actor, target))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Overwrites any earlier pick for this target; CalculateDesiredSocialCommodity reads it
		/// back.
		/// </summary>
		public void SetPlayerIntendedSocialCommodity(Sim target, CommodityTypes shortTermCommodity)
		{
			mPlayerIntendedSocialCommodityTypes[target] = shortTermCommodity;
		}

		public float DesireToSocializeWith(Sim s)
		{
			Relationship r = Relationship.Get(mSim, s, false);
			return DesireToSocializeWith(s, r);
		}

		/// <summary>
		/// Multiplier for how much this sim wants to talk to other, or 0 for a null or destroyed
		/// sim. Household members start at 1 and everyone else at their LTR state's autonomy
		/// multiplier. Trait, age and species bonuses only raise it through Math.Max. Dislike of
		/// children and shyness can zero it. Party or visit context then raises or replaces it.
		/// </summary>
		public float SocializeWithMultiplier(Sim other, Relationship r)
		{
			if (other != null && !other.HasBeenDestroyed)
			{
				LongTermRelationshipTypes currentLTR = LongTermRelationshipTypes.Stranger;
				if (r != null)
				{
					currentLTR = r.LTR.CurrentLTR;
				}
				LTRData lTRData = LTRData.Get(currentLTR);
				float num;
				if (mSim.Household.Sims.Contains(other))
				{
					num = 1f;
				}
				else
				{
					num = lTRData.AutonomyMultiplier;
				}
				if (mSim.TraitManager.HasAnyElement(new TraitNames[]
				{
					TraitNames.Schmoozer,
					TraitNames.Inappropriate
				}))
				{
					num = Math.Max(num, kSocialMultiplierForOutgoingSimsTalkingToAnyone);
				}
				if (other.TraitManager.HasElement(TraitNames.Irresistible))
				{
					num = Math.Max(num, kSocialMultiplierToTalkWithIrresistibleSims);
				}
				if (mSim.IsHuman && other.IsHuman)
				{
					if (mSim.Service is Babysitter && other.SimDescription.TeenOrBelow)
					{
						num = Math.Max(num, kSocialMultiplierForBabysitterTalkingToChildren);
					}
					if (mSim.SimDescription.ChildOrBelow && other.SimDescription.ChildOrBelow)
					{
						num = Math.Max(num, kSocialMultiplierForSameAgeBonding);
					}
					if (mSim.SimDescription.Teen && other.SimDescription.Teen)
					{
						num = Math.Max(num, kSocialMultiplierForSameAgeBonding);
					}
					if (mSim.SimDescription.Elder && other.SimDescription.Elder)
					{
						num = Math.Max(num, kSocialMultiplierForSameAgeBonding);
					}
				}
				else
				{
					if (mSim.SimDescription.Species == other.SimDescription.Species)
					{
						num = Math.Max(num, kSocialMultiplierForSameSpeciesBonding);
					}
					switch (other.SimDescription.Species)
					{
					case CASAgeGenderFlags.Cat:
						if (mSim.TraitManager.HasAnyElement(new TraitNames[]
						{
							TraitNames.CatPerson
						}))
						{
							num = Math.Max(num, kSocialMultiplierForCatPersonBonding);
						}
						break;
					case CASAgeGenderFlags.Dog:
					case CASAgeGenderFlags.LittleDog:
						if (mSim.TraitManager.HasAnyElement(new TraitNames[]
						{
							TraitNames.DogPerson
						}))
						{
							num = Math.Max(num, kSocialMultiplierForDogPersonBonding);
						}
						break;
					case CASAgeGenderFlags.Horse:
						if (mSim.TraitManager.HasAnyElement(new TraitNames[]
						{
							TraitNames.Equestrian
						}))
						{
							num = Math.Max(num, kSocialMultiplierForEquestrianBonding);
						}
						break;
					}
				}
				// A DislikesChildren sim gets 0 toward other households' human children unless its
				// liking is at least 20.
				if (other.IsHuman && other.SimDescription.ChildOrBelow && mSim.TraitManager.HasElement(TraitNames.DislikesChildren) && (r == null || r.LTR.Liking < 20f) && other.Household != mSim.Household)
				{
					num = 0f;
				}
				// A party raises the value. A visit by either sim replaces it outright, even a
				// zero from the rule above. Only outside both contexts do the Loner and Shy rules
				// apply, zeroing the value for pairs with HowWellWeKnowEachOther below 3.
				if (Party.IsGuestAtAParty(mSim))
				{
					num = Math.Max(num, kSocialMultiplierForGuestAtParty);
				}
				else if (VisitSituation.IsVisiting(mSim) || VisitSituation.IsVisiting(other))
				{
					num = kSocialMultiplierFOrGuestInVisit;
				}
				else if (mSim.TraitManager.HasAnyElement(new TraitNames[]
				{
					TraitNames.Loner,
					TraitNames.Shy
				}) || other.TraitManager.HasElement(TraitNames.Shy))
				{
					if (lTRData.HowWellWeKnowEachOther < 3)
					{
						num = 0f;
					}
				}
				// Social Butterfly lifts anything below 0.3. For example, a shy pairing zeroed
				// above becomes 2 with default tuning.
				if (mSim.TraitManager.HasElement(TraitNames.SocialButterfly) && (double)num < 0.3)
				{
					num = kSocialButterflyGroupAndLowLTRConversationMultiplyer;
				}
				// Applied last, so Inner Beauty sets the multiplier to its tuned value (0.5 by
				// default) whatever came before.
				if (mSim.BuffManager != null && mSim.BuffManager.HasElement(BuffNames.InnerBeauty))
				{
					num = kInnerBeautyConversationMultiplyer;
				}
				return num;
			}
			return 0f;
		}

		/// <summary>
		/// Score is social desire times SocializeWithMultiplier, plus a trait bonus, plus
		/// short-term desire. The bonus is the largest matching trait desire, or the Criminal
		/// penalty alone when it applies. The sum is halved when other is already in a
		/// conversation; Social Butterfly instead multiplies it. For example, desire 40, multiplier
		/// 1.5, bonus 10 and short-term 5 give 75, or 37.5 if other is chatting.
		/// </summary>
		public float DesireToSocializeWith(Sim other, Relationship r)
		{
			if (other != null)
			{
				float num = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.Social);
				float num2 = SocializeWithMultiplier(other, r);
				float num3 = 0f;
				bool flag = false;
				Criminal criminal;
				if (mSim.TraitManager.HasAnyElement(Criminal.kAuraOfEvilParams.RunAwayTraits) && other.CareerManager != null && (criminal = (other.CareerManager.Occupation as Criminal)) != null && criminal.HasAuraOfEvil)
				{
					num3 = Criminal.kInteractionScorePenalty;
				}
				// A non-zero Criminal penalty skips every trait bonus below.
				if (num3 == 0f)
				{
					if (mSim.TraitManager.HasElement(TraitNames.Flirty) && mSim.SimDescription.CheckAutonomousGenderPreference(other.SimDescription))
					{
						float num4 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitFlirty);
						num3 = Math.Max(num3, num4);
					}
					if (mSim.TraitManager.HasElement(TraitNames.MeanSpirited))
					{
						float num5 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitMeanSpirited);
						num3 = Math.Max(num3, num5);
					}
					if (mSim.TraitManager.HasElement(TraitNames.Evil))
					{
						float num6 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitEvil);
						num3 = Math.Max(num3, num6);
					}
					if (mSim.TraitManager.HasElement(TraitNames.Charismatic) || mSim.BuffManager.HasElement(BuffNames.CheeryCherry))
					{
						float num7 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitCharismatic);
						num3 = Math.Max(num3, num7);
					}
					if (mSim.TraitManager.HasElement(TraitNames.Diva))
					{
						float num8 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitDiva);
						num3 = Math.Max(num3, num8);
					}
					if (mSim.TraitManager.HasElement(TraitNames.FamilyOriented) && other.SimDescription.ChildOrBelow && mSim.IsBloodRelated(other))
					{
						float num9 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitFamilyOriented);
						num3 = Math.Max(num3, num9);
					}
					if (mSim.TraitManager.HasElement(TraitNames.Childish) && other.SimDescription.ChildOrBelow)
					{
						float num10 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitChildish);
						num3 = Math.Max(num3, num10);
					}
					if (mSim.TraitManager.HasElement(TraitNames.GoodSenseOfHumor))
					{
						float num11 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitGoodSenseOfHumor);
						num3 = Math.Max(num3, num11);
					}
					if (mSim.TraitManager.HasElement(TraitNames.NaturalBornPerformer))
					{
						float num12 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitNaturalBornPerformer);
						num3 = Math.Max(num3, num12);
					}
					if (mSim.TraitManager.HasAnyElement(new TraitNames[]
					{
						TraitNames.SocialButterfly
					}))
					{
						float num13 = mSim.Autonomy.InteractionScorer.HowMuchCommoditySetToMaxIsDesired(CommodityKind.TraitSocialButterfly);
						flag = true;
						// Social Butterfly adds kSocialButterflyDesireToAlwaysSocialize on top of
						// its own trait desire and sets the flag used for the final scaling.
						num3 = Math.Max(num3, num13 + kSocialButterflyDesireToAlwaysSocialize);
					}
				}
				float num14 = ShortTermDesireToSocializeWith(other);
				float num15 = num * num2 + num3 + num14;
				if (other.Conversation != null && !flag)
				{
					num15 *= 0.5f;
				}
				else if (flag)
				{
					num15 *= kSocialButterflyGroupAndLowLTRConversationMultiplyer;
				}
				return num15;
			}
			return 0f;
		}

		/// <summary>
		/// Acts only on this sim's turn, and Conversation must be non-null.
		/// </summary>
		public void ScoreSocialsOnSims()
		{
			if (Conversation.WhoseTurn == mSim)
			{
				Sim sim = ChooseSimToSocializeWith();
				if (sim != null)
				{
					ScoreSocialsOnSims(sim);
				}
			}
		}

		/// <summary>
		/// Weighted random pick among the other members, each weighted by its LTR autonomy
		/// multiplier. The weight is scaled by the autonomy tuning factor when that member already
		/// has an interaction running. Returns null when the sim is alone.
		/// </summary>
		private Sim ChooseSimToSocializeWith()
		{
			List<Sim> list = new List<Sim>(mSim.Conversation.Members);
			list.Remove(mSim);
			List<float> list2 = new List<float>();
			for (int i = 0; i < list.Count; i++)
			{
				Sim sim = list[i];
				LongTermRelationshipTypes longTermRelationship = Relationship.GetLongTermRelationship(mSim, sim);
				LTRData lTRData = LTRData.Get(longTermRelationship);
				float num = lTRData.AutonomyMultiplier;
				if (sim.CurrentInteraction != null)
				{
					num *= Autonomy.Autonomy.ChooseSimToSocializeWithMultiplierWhenAlreadyDoingSomething;
				}
				list2.Add(num);
			}
			if (list.Count > 0)
			{
				float num2;
				Sim weightedRandomObjectFromList = RandomUtil.GetWeightedRandomObjectFromList<Sim>(list2, list, out num2);
				return weightedRandomObjectFromList;
			}
			return null;
		}

		/// <summary>
		/// Recomputes the desired commodity for other, which GetDesiredSocialCommodity and
		/// SocialScore then read. It then passes each autonomous social that other's component
		/// offers this sim to the autonomy scorer.
		/// </summary>
		public void ScoreSocialsOnSims(Sim other)
		{
			CalculateDesiredSocialCommodity(other);
			IEnumerable<InteractionObjectPair> allInteractionsForSim = other.SocialComponent.GetAllInteractionsForSim(mSim, true);
			foreach (InteractionObjectPair current in allInteractionsForSim)
			{
				mSim.Autonomy.CalculateScoreAndAddToCandidates(current);
			}
		}

		/// <summary>
		/// Returns 0 for a commodity the sim avoids. Otherwise it uses the table value pairing the
		/// desired commodity with the social's commodity, and Insane sims always get 1. With
		/// chances left and no betrayal, a non-amorous social under an amorous desire keeps the
		/// table value. Any encouraging trait the sim has sets a flat 1.2.
		/// </summary>
		public float SocialScore(Sim other, Relationship r, string interaction, ActiveTopic topic)
		{
			ActionData actionData = ActionData.Get(interaction);
			CommodityTypes intendedCommodityString = actionData.IntendedCommodityString;
			if (mSim.TraitManager.IsAvoidedCommodity(intendedCommodityString))
			{
				return 0f;
			}
			CommodityTypes desiredSocialCommodity = GetDesiredSocialCommodity(other);
			float result = CommodityTable.Get(desiredSocialCommodity, intendedCommodityString);
			if (mSim.HasTrait(TraitNames.Insane))
			{
				return 1f;
			}
			if (GetNumChancesLeft(interaction) > 0 && (r == null || !r.LTR.SimWasBetrayed(mSim)))
			{
				ActionData actionData2 = ActionData.Get(interaction);
				if (desiredSocialCommodity == CommodityTypes.Amorous && actionData2.IntendedCommodityString != CommodityTypes.Amorous)
				{
					return result;
				}
				List<TraitNames> actorTraitsEncourage = actionData2.GetActorTraitsEncourage(mSim.SimDescription, other);
				if (actorTraitsEncourage != null)
				{
					foreach (TraitNames current in actorTraitsEncourage)
					{
						if (mSim.TraitManager.HasElement(current))
						{
							return 1.2f;
						}
					}
				}
			}
			return result;
		}

		public void UpdateTraits()
		{
			mActiveTopics.UpdateTraits();
		}

		public IEnumerable<ActiveTopic> TraitTopics
		{
			get
			{
				return mActiveTopics.Traits;
			}
		}

		/// <summary>
		/// Removes topics whose type no longer has data. They are collected first so the store is
		/// not changed while it is enumerated.
		/// </summary>
		public void FixupTopics()
		{
			List<ActiveTopic> list = new List<ActiveTopic>();
			foreach (ActiveTopic current in ActiveTopics)
			{
				if (!ActiveTopicData.Exists(current.Type))
				{
					list.Add(current);
				}
			}
			foreach (ActiveTopic topic in list)
			{
				mActiveTopics.RemoveInvalidTopic(topic);
			}
		}

		/// <summary>
		/// Trades one recharge for one chance when the action is below its full chance count.
		/// HowRecently is -1 for the action performed last, so that one is not recharged at once.
		/// For example, NumChances 3, chances 1 and recharges 2 become 2 and 1.
		/// </summary>
		public void UpdateChancesLeft(string action)
		{
			int numChancesLeft = GetNumChancesLeft(action);
			int num = HowRecently(action);
			if (num >= 0 && numChancesLeft < ActionData.Get(action).NumChances)
			{
				int numRechargesLeft = GetNumRechargesLeft(action);
				if (numRechargesLeft > 0)
				{
					mNumChancesLeft[action] = numChancesLeft + 1;
					mNumRechargesLeft[action] = numRechargesLeft - 1;
				}
			}
		}

		public bool KnowsAbout(Sim other)
		{
			return !Relationship.AreStrangers(mSim, other);
		}

		/// <summary>
		/// Counts actions performed since this one, minus one: 0 when it was second to last, -1
		/// when it was the latest, int.MaxValue if it was never performed. For example, performed
		/// as action 3 with the counter now at 5 gives 1.
		/// </summary>
		public int HowRecently(string action)
		{
			int value;
			if (!mLastPerformedWhen.TryGetValue(action, out value))
			{
				return int.MaxValue;
			}
			int num = mNumInteractions - value;
			return num - 1;
		}

		/// <summary>
		/// Returns the stored count, otherwise the action's default, or 0 for an unknown action.
		/// GetNumRechargesLeft follows the same pattern.
		/// </summary>
		public int GetNumChancesLeft(string action)
		{
			int value;
			if (mNumChancesLeft.TryGetValue(action, out value))
			{
				return value;
			}
			ActionData actionData = ActionData.Get(action);
			if (actionData != null)
			{
				return actionData.NumChances;
			}
			return 0;
		}

		public int GetNumRechargesLeft(string action)
		{
			int value;
			if (mNumRechargesLeft.TryGetValue(action, out value))
			{
				return value;
			}
			ActionData actionData = ActionData.Get(action);
			if (actionData != null)
			{
				return actionData.NumRecharges;
			}
			return 0;
		}

		/// <summary>
		/// Resets the counter and all per-action memory. It runs in the constructor and on every
		/// LeaveConversation.
		/// </summary>
		public void ClearActionMemory()
		{
			mNumInteractions = 0;
			mLastPerformedWhen.Clear();
			mNumChancesLeft.Clear();
			mNumRechargesLeft.Clear();
		}

		public void SetWhenLastSocialized()
		{
			mWhenLastSocialized = (int)SimClock.ElapsedTime(TimeUnit.Minutes);
		}

		/// <summary>
		/// Advances the counter, stamps the action with the new value, and spends a chance if one
		/// is left, so the chance count never goes below 0.
		/// </summary>
		public void RegisterActionPerformed(string interaction)
		{
			mNumInteractions++;
			mLastPerformedWhen[interaction] = mNumInteractions;
			int numChancesLeft = GetNumChancesLeft(interaction);
			if (numChancesLeft > 0)
			{
				mNumChancesLeft[interaction] = numChancesLeft - 1;
			}
		}

		/// <summary>
		/// Stores a calendar day index; GetWhenSocialDoneToMe returns -100 for a social never done
		/// to this sim.
		/// </summary>
		public void SetWhenSocialDoneToMe(string social)
		{
			mWhenSocialDoneToMe[social] = SimClock.ElapsedCalendarDays();
		}

		public int GetWhenSocialDoneToMe(string social)
		{
			int result;
			if (mWhenSocialDoneToMe.TryGetValue(social, out result))
			{
				return result;
			}
			return -100;
		}

		/// <summary>
		/// Zero requests give 0, one to three give their tunables (10, 20, 50 by default), and four
		/// or more give 100 by default.
		/// </summary>
		public float MoodThresholdBasedOnNumFavorsAlreadyRequested()
		{
			int num = NumRequestsInLast24Hours();
			switch (num)
			{
			case 0:
				return 0f;
			case 1:
				return kMoodThresholdFor1Favor;
			case 2:
				return kMoodThresholdFor2Favors;
			case 3:
				return kMoodThresholdFor3Favors;
			}
			return kMoodThresholdFor4OrMoreFavors;
		}

		/// <summary>
		/// Read-only properties over the tunables declared after them.
		/// </summary>
		public static float MinHoursToHoldRelationshipState
		{
			get
			{
				return kMinHoursToHoldRelationshipState;
			}
		}

		public static float MoodThresholdForSignificantlyAbove
		{
			get
			{
				return kMoodThresholdForSignificantlyAbove;
			}
		}

		public static float MinJealousReactionDistance
		{
			get
			{
				return kMinJealousReactionDistance;
			}
		}

		public static float MaxJealousReactionDistance
		{
			get
			{
				return kMaxJealousReactionDistance;
			}
		}

		public static float MinAskToBehaveDistance
		{
			get
			{
				return kMinAskToBehaveDistance;
			}
		}

		public static float MaxAskToBehaveDistance
		{
			get
			{
				return kMaxAskToBehaveDistance;
			}
		}

		[TunableComment("Min number of sim hours before a relationship LTR state starts to decay")]
		[Tunable]
		private static float kMinHoursToHoldRelationshipState = 24f;

		[Tunable]
		[TunableComment("Mood threshold increase if he has already done one favor today")]
		private static float kMoodThresholdFor1Favor = 10f;

		[Tunable]
		[TunableComment("Mood threshold increase if he has already done two favors today")]
		private static float kMoodThresholdFor2Favors = 20f;

		[TunableComment("Mood threshold increase if he has already done three favors today")]
		[Tunable]
		private static float kMoodThresholdFor3Favors = 50f;

		[TunableComment("Mood threshold increase if he has already done four or more favors today")]
		[Tunable]
		private static float kMoodThresholdFor4OrMoreFavors = 100f;

		[TunableComment("If the Sim's mood is this much above the threshold, it counts as significantly above (and he will do extra enthusiastic cleaning or whatever)")]
		[Tunable]
		private static float kMoodThresholdForSignificantlyAbove = 20f;

		[TunableComment("Min route distance (in meters) that Sims route towards for JealousReaction")]
		[Tunable]
		private static float kMinJealousReactionDistance = 2f;

		[TunableComment("Max route distance (in meters) that Sims route towards for JealousReaction")]
		[Tunable]
		private static float kMaxJealousReactionDistance = 6f;

		[TunableComment("Min route distance (in meters) that Sims route towards for AskToBehave")]
		[Tunable]
		private static float kMinAskToBehaveDistance = 2f;

		[TunableComment("Max route distance (in meters) that Sims route towards for AskToBehave")]
		[Tunable]
		private static float kMaxAskToBehaveDistance = 2f;

		/// <summary>
		/// Counts stored acceptance times less than 24 sim hours old.
		/// </summary>
		private int NumRequestsInLast24Hours()
		{
			int num = 0;
			for (int i = 0; i < mRecentRequests.Count; i++)
			{
				DateAndTime element = mRecentRequests.GetElement(i);
				if (SimClock.ElapsedTime(TimeUnit.Hours, element) < 24f)
				{
					num++;
				}
			}
			return num;
		}

		public void OnRequestAccepted()
		{
			mRecentRequests.Add(SimClock.CurrentTime());
		}

		/// <summary>
		/// For each pending update, removes a null or destroyed target without advancing the index.
		/// For the rest it ensures the pair are acquaintances and applies per-hour rates scaled to
		/// the elapsed minutes.
		/// </summary>
		public void UpdateRelationships(float simMinutesPassed)
		{
			int num = 0;
			while (num < mUpdates.Count)
			{
				RelationshipUpdate relationshipUpdate = mUpdates[num];
				if (relationshipUpdate.Target == null || relationshipUpdate.Target.HasBeenDestroyed)
				{
					mUpdates.RemoveAt(num);
				}
				else
				{
					Relationship relationship = Relationship.Get(mSim, relationshipUpdate.Target, true);
					if (relationship != null)
					{
						relationship.MakeAcquaintances();
						if (relationshipUpdate.Commodity != CommodityTypes.Undefined)
						{
							// For example, an STC increment of 30 over 20 minutes gives 10,
							// applied in each direction.
							float dt = relationshipUpdate.STCIncrement * simMinutesPassed / 60f;
							relationship.STC.Update(mSim, relationshipUpdate.Target, relationshipUpdate.Commodity, dt);
							relationship.STC.Update(relationshipUpdate.Target, mSim, relationshipUpdate.Commodity, dt);
						}
						float dt2 = relationshipUpdate.LTRIncrement * simMinutesPassed / 60f;
						relationship.LTR.UpdateLiking(dt2);
					}
					num++;
				}
			}
		}

		/// <summary>
		/// Appends without checking for duplicates, so two updates for one target both apply.
		/// </summary>
		public void AddRelationshipUpdate(Sim target, CommodityTypes commodity, float stcIncrement, float ltrIncrement)
		{
			RelationshipUpdate item = new RelationshipUpdate(target, commodity, stcIncrement, ltrIncrement);
			mUpdates.Add(item);
		}

		/// <summary>
		/// Removes every pending update for that target.
		/// </summary>
		public void RemoveRelationshipUpdate(Sim target)
		{
			int num = 0;
			while (num < mUpdates.Count)
			{
				RelationshipUpdate relationshipUpdate = mUpdates[num];
				if (relationshipUpdate.Target == target)
				{
					mUpdates.RemoveAt(num);
				}
				else
				{
					num++;
				}
			}
		}

		public static void ReactToJealousEventMedium(Sim s, ReactionBroadcaster rb)
		{
			ReactToJealousEvent(s, rb, JealousyLevel.Medium);
		}

		public static void ReactToJealousEventHigh(Sim s, ReactionBroadcaster rb)
		{
			ReactToJealousEvent(s, rb, JealousyLevel.High);
		}

		/// <summary>
		/// The broadcaster's current interaction defines the pair: its target sim, or the
		/// synchronization target when the target is not a sim. The observer checks the broadcaster
		/// for cheating first. If that does not trigger and the interaction was not rejected, it
		/// checks the partner.
		/// </summary>
		private static void ReactToJealousEvent(Sim s, ReactionBroadcaster rb, JealousyLevel level)
		{
			Sim sim = rb.BroadcastingObject as Sim;
			if (sim.CurrentInteraction != null)
			{
				Sim sim2 = sim.CurrentInteraction.Target as Sim;
				if (sim2 == null)
				{
					sim2 = sim.SynchronizationTarget;
				}
				if (s != sim && s != sim2 && sim2 != null)
				{
					bool flag = CheckCheating(s, sim, sim2, level);
					if (!flag && !sim.CurrentInteraction.IsRejected)
					{
						CheckCheating(s, sim2, sim, level);
					}
				}
			}
		}

		/// <summary>
		/// Sends a cheated event for the actor when the actor is partnered to someone else. The
		/// target's event is sent only when the advance was accepted.
		/// </summary>
		public static void SendCheatingEvents(Sim actor, Sim target, bool wasAccepted)
		{
			if (actor.Partner != null && actor.Partner != target.SimDescription)
			{
				EventTracker.SendEvent(new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, actor, DisgracefulActionType.Cheated)
				{
					TargetId = target.SimDescription.SimDescriptionId
				});
			}
			if (target.Partner != null && target.Partner != actor.SimDescription && wasAccepted)
			{
				EventTracker.SendEvent(new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, target, DisgracefulActionType.Cheated)
				{
					TargetId = actor.SimDescription.SimDescriptionId
				});
			}
		}

		/// <summary>
		/// Returns true when the observer reacted. NoJealousy actors, level None and situations
		/// that rule jealousy out never trigger. A romantic observer reacts as the wronged partner:
		/// Low plays a mild reaction with feedback, and Medium or High push an accusation.
		/// Otherwise the observer reacts only if blood related to, or friendly with, the actor's
		/// partner.
		/// </summary>
		public static bool CheckCheating(Sim observer, Sim actor, Sim target, JealousyLevel jealousyLevel)
		{
			if (actor.HasTrait(TraitNames.NoJealousy))
			{
				return false;
			}
			if (jealousyLevel != JealousyLevel.None)
			{
				foreach (global::Sims3.Gameplay.Autonomy.Situation current in actor.Autonomy.SituationComponent.Situations)
				{
					if (current.DoesSituationRuleOutJealousy(observer, actor, target, jealousyLevel))
					{
						return false;
					}
				}
				Relationship relationship = Relationship.Get(observer, actor, false);
				if (relationship != null)
				{
					LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
					if (lTRData.IsRomantic)
					{
						switch (jealousyLevel)
						{
						case JealousyLevel.Low:
						{
							// The LTR state is read before and after the reaction so the feedback
							// can show the state's own effect when it changed.
							LongTermRelationshipTypes longTermRelationship = Relationship.GetLongTermRelationship(observer, actor);
							PlayReactionAndUpdateRelationshipOnJealousy(observer, actor.SimDescription, target.SimDescription, jealousyLevel);
							LongTermRelationshipTypes longTermRelationship2 = Relationship.GetLongTermRelationship(observer, actor);
							SetSocialFeedback(CommodityTypes.Insulting, observer, false, 0, longTermRelationship, longTermRelationship2);
							break;
						}
						case JealousyLevel.Medium:
						case JealousyLevel.High:
							RomanceVisibilityState.PushAccuseSimOfBetrayal(observer, actor);
							break;
						}
						return true;
					}
					if (actor.Partner != null && actor.Partner != target.SimDescription)
					{
						bool flag = false;
						flag |= observer.Genealogy.IsBloodRelated(actor.Partner.Genealogy);
						Relationship relationship2 = Relationship.Get(observer.SimDescription, actor.Partner, false);
						if (relationship2 != null)
						{
							LTRData lTRData2 = LTRData.Get(relationship2.LTR.CurrentLTR);
							flag |= lTRData2.IsFriendly;
						}
						if (flag)
						{
							OnSomeoneICareAboutWasCheatedOn(observer, actor.Partner, actor.SimDescription, target.SimDescription, jealousyLevel);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Marks both cheaters' reputations, plays the reaction and shows feedback. At Medium or
		/// High it also adds the betrayed buff, updates the visibility state between the cheaters,
		/// sends the caught-cheating events and gives the victim jealousy topics.
		/// </summary>
		public static void OnIWasCheatedOn(Sim victim, SimDescription naughty, SimDescription otherNaughty, JealousyLevel level)
		{
			RomanceVisibilityState.UpdateSimReputation(naughty, true);
			if (otherNaughty != null)
			{
				RomanceVisibilityState.UpdateSimReputation(otherNaughty, true);
			}
			SimDescription simDescription = victim.SimDescription;
			LongTermRelationshipTypes lTR = Relationship.GetLongTermRelationship(simDescription, naughty);
			PlayReactionAndUpdateRelationshipOnJealousy(victim, naughty, otherNaughty, level);
			LongTermRelationshipTypes lTR2 = Relationship.GetLongTermRelationship(simDescription, naughty);
			SetSocialFeedback(CommodityTypes.Insulting, victim, false, 0, lTR, lTR2);
			switch (level)
			{
			case JealousyLevel.Medium:
			case JealousyLevel.High:
			{
				global::Sims3.Gameplay.ActorSystems.BuffBetrayed.AddBuff(victim, naughty, lTR, Origin.FromRomanticBetrayal);
				if (otherNaughty != null)
				{
					RomanceVisibilityState romanceVisibilityState = RomanceVisibilityState.GetRomanceVisibilityState(otherNaughty, naughty);
					if (romanceVisibilityState != null)
					{
						romanceVisibilityState.UpdateRomanceVisibilityForBetrayalSequence();
					}
				}
				EventTracker.SendEvent(EventTypeId.kCaughtCheatingOnPartner, naughty.CreatedSim, victim);
				if (otherNaughty != null)
				{
					EventTracker.SendEvent(EventTypeId.kCaughtCheatingWithSim, naughty.CreatedSim, otherNaughty.CreatedSim);
				}
				EventTracker.SendEvent(EventTypeId.kCaughtSimCheatingOnMe, victim, naughty.CreatedSim);
				ActiveTopic.AddToSim(victim, "Jealousy(Victim, Cheater)", naughty);
				ActiveTopic.AddToSim(victim, "Jealousy(Victim, ThirdPerson)", naughty);
				break;
			}
			}
		}

		/// <summary>
		/// Skipped entirely while the observer has Witnessed Betrayal. Medium and High add that
		/// buff, so the observer does not react again while it lasts. Topics are added only when
		/// naughty is the victim's partner.
		/// </summary>
		public static void OnSomeoneICareAboutWasCheatedOn(Sim observer, SimDescription victim, SimDescription naughty, SimDescription otherNaughty, JealousyLevel level)
		{
			if (!observer.BuffManager.HasElement(BuffNames.WitnessedBetrayal))
			{
				SimDescription simDescription = observer.SimDescription;
				LongTermRelationshipTypes lTR = Relationship.GetLongTermRelationship(simDescription, naughty);
				PlayReactionAndUpdateRelationshipOnJealousy(observer, naughty, otherNaughty, level);
				LongTermRelationshipTypes lTR2 = Relationship.GetLongTermRelationship(simDescription, naughty);
				SetSocialFeedback(CommodityTypes.Insulting, observer, false, 0, lTR, lTR2);
				switch (level)
				{
				case JealousyLevel.Medium:
				case JealousyLevel.High:
					observer.BuffManager.AddElement(BuffNames.WitnessedBetrayal, Origin.FromRomanticBetrayal);
					if (victim.Partner == naughty)
					{
						ActiveTopic.AddToSim(observer, "Jealousy(Observer, ThirdPerson)", victim, victim);
						ActiveTopic.AddToSim(observer, "Jealousy(Observer, Victim)", victim, victim);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Reacts in person when both are on the same lot or within kMaxJealousReactionDistance (6
		/// m by default).
		/// </summary>
		private static bool ShouldReactWithInteraction(Sim naughtySim, Sim reacter)
		{
			return naughtySim.LotCurrent == reacter.LotCurrent || GlobalFunctions.ObjectsWithinRadiusOfEachOther(naughtySim, reacter, kMaxJealousReactionDistance);
		}

		/// <summary>
		/// The level sets the amounts: Low 50 and -10, Medium 150 and -30, High 300 and -60. The
		/// first goes to the Insulting STC and the second to liking, and Medium and High also
		/// record a betrayal. The reaction is queued only when close, but the relationship changes
		/// always apply, including toward the other cheater. Nothing happens if naughty has no
		/// instantiated sim.
		/// </summary>
		private static void PlayReactionAndUpdateRelationshipOnJealousy(Sim reacter, SimDescription naughty, SimDescription otherNaughty, JealousyLevel level)
		{
			Sim createdSim = naughty.CreatedSim;
			if (createdSim != null)
			{
				Relationship relationship = Relationship.Get(reacter.SimDescription, naughty, true);
				InteractionInstance interactionInstance = null;
				InteractionDefinition interactionDefinition = null;
				float ltrIncrement = 0f;
				float stcIncrement = 0f;
				bool flag = false;
				switch (level)
				{
				case JealousyLevel.Low:
					interactionDefinition = Sim.JealousReactionMild.Singleton;
					ltrIncrement = 50f;
					stcIncrement = -10f;
					flag = false;
					break;
				case JealousyLevel.Medium:
					interactionDefinition = Sim.JealousReactionMedium.Singleton;
					ltrIncrement = 150f;
					stcIncrement = -30f;
					flag = true;
					break;
				case JealousyLevel.High:
					interactionDefinition = Sim.JealousReactionIntense.Singleton;
					ltrIncrement = 300f;
					stcIncrement = -60f;
					flag = true;
					break;
				}
				if (ShouldReactWithInteraction(createdSim, reacter))
				{
					// Queued next and prioritized, so it runs ahead of the reacter's existing
					// queue.
					interactionInstance = interactionDefinition.CreateInstance(createdSim, reacter, new InteractionPriority(InteractionPriorityLevel.High), false, true);
					if (interactionInstance != null)
					{
						reacter.InteractionQueue.AddNext(interactionInstance);
						reacter.InteractionQueue.PrioritizeInteraction(interactionInstance);
					}
				}
				relationship.STC.Update(naughty, reacter.SimDescription, CommodityTypes.Insulting, ltrIncrement);
				relationship.LTR.UpdateLiking(stcIncrement);
				if (flag)
				{
					relationship.LTR.OnIHaveBeenBetrayed(reacter.SimDescription);
				}
				if (otherNaughty != null)
				{
					relationship = Relationship.Get(reacter.SimDescription, otherNaughty, true);
					relationship.STC.Update(otherNaughty, reacter.SimDescription, CommodityTypes.Insulting, ltrIncrement);
					relationship.LTR.UpdateLiking(stcIncrement);
					if (flag)
					{
						relationship.LTR.OnIHaveBeenBetrayed(reacter.SimDescription);
					}
				}
			}
		}

		public static void SetSocialFeedback(CommodityTypes commodity, Sim sim, bool isPositive)
		{
			SetSocialFeedback(commodity, sim, isPositive, 0, LongTermRelationshipTypes.Undefined, LongTermRelationshipTypes.Undefined);
		}

		public static void SetSocialFeedback(CommodityTypes commodity, Sim sim, bool isPositive, int ltrOverride, LongTermRelationshipTypes previousLTR, LongTermRelationshipTypes currentLTR)
		{
			SetSocialFeedback(commodity, sim, isPositive, ltrOverride, previousLTR, currentLTR, SocialInteractionA.HeadlineType.SimToSim);
		}

		/// <summary>
		/// Chooses the headline style from the pair, checking pets before bots, then shows the same
		/// effect over both sims.
		/// </summary>
		public static void SetSocialFeedbackForActorAndTarget(CommodityTypes commodity, Sim sim, Sim target, bool isPositive, int ltrOverride, LongTermRelationshipTypes previousLTR, LongTermRelationshipTypes currentLTR)
		{
			SocialInteractionA.HeadlineType headlineType = SocialInteractionA.HeadlineType.SimToSim;
			if (sim.IsPet && target.IsPet)
			{
				headlineType = SocialInteractionA.HeadlineType.PetToPet;
			}
			else if (sim.IsPet || target.IsPet)
			{
				headlineType = SocialInteractionA.HeadlineType.SimToPet;
			}
			else if (sim.IsEP11Bot && target.IsEP11Bot)
			{
				headlineType = SocialInteractionA.HeadlineType.BotToBot;
			}
			else if (sim.IsEP11Bot || target.IsEP11Bot)
			{
				headlineType = SocialInteractionA.HeadlineType.SimToBot;
			}
			SetSocialFeedback(commodity, sim, isPositive, ltrOverride, previousLTR, currentLTR, headlineType);
			SetSocialFeedback(commodity, target, isPositive, ltrOverride, previousLTR, currentLTR, headlineType);
		}

		/// <summary>
		/// Shows a headline effect over the sim. It does nothing while the cheat hides headlines or
		/// when the commodity is Neutral.
		/// </summary>
		public static void SetSocialFeedback(CommodityTypes commodity, Sim sim, bool isPositive, int ltrOverride, LongTermRelationshipTypes previousLTR, LongTermRelationshipTypes currentLTR, SocialInteractionA.HeadlineType headlineType)
		{
			if (Cheats.sHeadlineEffectsHidden)
			{
				return;
			}
			if (commodity == CommodityTypes.Neutral)
			{
				return;
			}
			VisualEffect visualEffect;
			LTRData lTRData = null;
			if (currentLTR != LongTermRelationshipTypes.Undefined)
			{
				lTRData = LTRData.Get(currentLTR);
			}
			// The LTR state's own effect is used only when the state changed, its data exists, its
			// sign matches isPositive and its effect name is not empty. Otherwise the generic
			// effect for the style is used: the double version for a positive override, or for
			// Insulting, Steamed or a negative override. Negative effects are tinted red.
			if (previousLTR == currentLTR || lTRData == null || isPositive != lTRData.IsPositive || lTRData.Effect == "")
			{
				string text = "socialPlusPlusFx";
				string text2 = "socialPlusFx";
				string text3 = "socialMinusMinusFx";
				string text4 = "socialMinusFx";
				switch (headlineType)
				{
				case SocialInteractionA.HeadlineType.SimToPet:
					text = "ep5SocialSimToPetPlusPlusFx";
					text2 = "ep5SocialSimToPetPlusFx";
					text3 = "ep5SocialSimToPetMinusMinusFx";
					text4 = "ep5SocialSimToPetMinusFx";
					break;
				case SocialInteractionA.HeadlineType.PetToPet:
					text = "ep5SocialPetToPetPlusPlusFx";
					text2 = "ep5SocialPetToPetPlusFx";
					text3 = "ep5SocialPetToPetMinusMinusFx";
					text4 = "ep5SocialPetToPetMinusFx";
					break;
				case SocialInteractionA.HeadlineType.SimToBot:
					text = "ep11R2PPlusPlus_main";
					text2 = "ep11R2PPlus_main";
					text3 = "ep11R2PMinusMinus_main";
					text4 = "ep11R2PMinus_main";
					break;
				case SocialInteractionA.HeadlineType.BotToBot:
					text = "ep11R2RPlusPlus_main";
					text2 = "ep11R2RPlus_main";
					text3 = "ep11R2RMinusMinus_main";
					text4 = "ep11R2RMinus_main";
					break;
				}
				if (isPositive)
				{
					if (ltrOverride > 0)
					{
						visualEffect = VisualEffect.Create(text);
					}
					else
					{
						visualEffect = VisualEffect.Create(text2);
					}
				}
				else
				{
					if (commodity == CommodityTypes.Insulting || commodity == CommodityTypes.Steamed || ltrOverride < 0)
					{
						visualEffect = VisualEffect.Create(text3);
					}
					else
					{
						visualEffect = VisualEffect.Create(text4);
					}
					visualEffect.SetEffectColorScale(1f, 0f, 0f);
				}
			}
			else
			{
				visualEffect = VisualEffect.Create(lTRData.Effect);
				if (!lTRData.IsPositive)
				{
					visualEffect.SetEffectColorScale(1f, 0f, 0f);
				}
			}
			sim.ParentHeadlineFx(visualEffect);
			visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
		}

		/// <summary>
		/// Compared by calendar day index, so it starts false because the field starts at -1.
		/// </summary>
		public bool HasConsideredAskingPlayerToMoveInToday
		{
			get
			{
				return mWhenLastConsideredAskingPlayerToMoveIn == SimClock.ElapsedCalendarDays();
			}
		}

		/// <summary>
		/// -1 means never rejected. Otherwise it stays true while fewer days than the wait have
		/// passed; for example, a rejection on day 10 with a 3-day wait gives true on days 10 to
		/// 12.
		/// </summary>
		public bool HasRecentlyBeenRejectedForMoveIn
		{
			get
			{
				return mWhenLastMoveInRejected >= 0 && SimClock.ElapsedCalendarDays() - mWhenLastMoveInRejected < MovingSituation.NumDaysToWaitForMoveInRequest;
			}
		}

		private void OnConsideredAskingPlayerToMoveIn()
		{
			mWhenLastConsideredAskingPlayerToMoveIn = SimClock.ElapsedCalendarDays();
		}

		/// <summary>
		/// Records the day and applies the rejected move-in liking hit toward the active sim,
		/// creating the relationship if needed.
		/// </summary>
		public void OnMoveInRequestRejected()
		{
			mWhenLastMoveInRejected = SimClock.ElapsedCalendarDays();
			Relationship relationship = Relationship.Get(mSim, Sim.ActiveActor, true);
			if (relationship != null)
			{
				relationship.LTR.UpdateLiking((float)MovingSituation.RelationshipHitForRejectedMoveIn);
			}
		}

		private int mWhenLastConsideredAskingPlayerToMoveIn = -1;

		private int mWhenLastMoveInRejected = -1;

		/// <summary>
		/// A pure check. WillAskPlayerToMoveIn marks today as considered, which makes this false
		/// for the rest of the day.
		/// </summary>
		public bool CanAskPlayerToMoveIn()
		{
			return !HasRecentlyBeenRejectedForMoveIn && !HasConsideredAskingPlayerToMoveInToday;
		}

		/// <summary>
		/// Records today's consideration before rolling, so each call uses up the day. A romantic
		/// LTR adds its bonus to the base chance.
		/// </summary>
		public bool WillAskPlayerToMoveIn()
		{
			OnConsideredAskingPlayerToMoveIn();
			float num = MovingSituation.ChanceToAskPlayerSimToMoveIn;
			Relationship relationship = Relationship.Get(mSim, Sim.ActiveActor, false);
			if (relationship != null)
			{
				LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
				if (lTRData.IsRomantic)
				{
					num += MovingSituation.MoveInChanceAddForRomanticContext;
				}
			}
			return RandomUtil.RandomChance01(num);
		}

		/// <summary>
		/// A target at work without permission to socialize is blocked: academic careers get the
		/// in-class tooltip, and others are blocked unless their school allows work. A rabbit-hole
		/// job or boarding a carpool at the head of the queue also blocks. The tooltip is set only
		/// when returning true.
		/// </summary>
		public static bool IsTargetUnavailableForSocialInteraction(Sim target, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			InteractionInstance headInteraction = target.InteractionQueue.GetHeadInteraction();
			if (target.CareerManager.Occupation != null && target.CareerManager.Occupation.IsAtWork && !target.CanSocializeAtWork)
			{
				if (target.OccupationAsAcademicCareer != null)
				{
					greyedOutTooltipCallback = new GrayedOutTooltipHelper(target.IsFemale, "CannotSocializeInClass", target).GetTooltip;
					return true;
				}
				if (target.School == null || !target.School.IsAllowedToWork())
				{
					greyedOutTooltipCallback = new GrayedOutTooltipHelper(target.IsFemale, "CannotSocializeAtWork", target).GetTooltip;
					return true;
				}
			}
			if (headInteraction is WorkInRabbitHole)
			{
				greyedOutTooltipCallback = new GrayedOutTooltipHelper(target.IsFemale, "CannotSocializeAtWork", target).GetTooltip;
				return true;
			}
			if (headInteraction is CarpoolManager.GetInCarpool)
			{
				greyedOutTooltipCallback = new GrayedOutTooltipHelper(target.IsFemale, "CannotSocializeInCarpool", target).GetTooltip;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The liking threshold is inclusive, and only instantiated sims are returned.
		/// </summary>
		public List<Sim> GetRelationshipsWithLikingAbove(float minLiking)
		{
			List<Sim> list = new List<Sim>();
			using (IEnumerator<Relationship> enumerator = Relationships.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Relationship current = enumerator.Current;
					if (current.LTR.Liking >= minLiking)
					{
						Sim otherSim = current.GetOtherSim(mSim);
						if (otherSim != null)
						{
							list.Add(otherSim);
						}
					}
				}
				return list;
			}
		}
	}
}
