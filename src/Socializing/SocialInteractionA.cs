/*
 * Runs the initiating side of a two-sim social. The nested Definition decides whether a social,
 * keyed by an ActionData entry, may be offered in the menu or picked autonomously; the instance
 * then plays it. Run joins the target's conversation, sets up a jig and a social distance, and
 * pushes a matching SocialInteractionB onto the target. The conversation then chooses the
 * SocialRule kept in mTargetEffect, and Run drives a jazz state machine through its init, loop and
 * exit states before applying relationship, buff and event effects. State taken over when the
 * social starts (fun decay, look-ats, balloons, the state machine, a joined conversation) is
 * released or restored in Cleanup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.SACS;
using Sims3.UI;
using static Sims3.UI.StyledNotification;
using Color = Sims3.SimIFace.Color;
using LongTermRelationshipTypes = Sims3.UI.Controller.LongTermRelationshipTypes;
using MathUtils = Sims3.SimIFace.MathUtils;
using Motive = Sims3.Gameplay.Autonomy.Motive;
using Sim = Sims3.Gameplay.Actors.Sim;
using SimClock = Sims3.Gameplay.Utilities.SimClock;
using SkillNames = Sims3.Gameplay.Skills.SkillNames;
using SocialJig = Sims3.Gameplay.Core.SocialJig;
using Trait = Sims3.Gameplay.ActorSystems.Trait;
using Vector3 = Sims3.SimIFace.Vector3;

namespace Sims3.Gameplay.Socializing
{
	/// <summary>
	/// Actor-side social interaction. Its effect rule, mTargetEffect, is null until
	/// UpdateConversationWhenSocialStarts or SetTargetEffect fills it, and most of Run after the
	/// start assumes it is set.
	/// </summary>
	public class SocialInteractionA : SocialInteraction, IUmbrellaSupportedSocial
	{
		/// <summary>
		/// Menu and autonomy entry for one social. ActionKey selects the ActionData that drives
		/// nearly every test, the name, the icons and scoring. The optional Topic and trait tailor
		/// the entry, and ChecksToSkip lets callers turn off the hidden-socials and LTR-range
		/// checks in Test.
		/// </summary>
		public class Definition
			: SocialInteractionDefinition<SocialInteractionA>, IHasTraitIcon, IHasMenuPathIcon, IOverridesVisualType, IAssignsTraitDeterminingLastDecision, IOverridesCalculateScore, IOverrideStartInteractionBehavior, IOverridesPostureIcon, IScubaDivingInteractionDefinition		{
			/// <summary>
			/// Key passed to ActionData.Get throughout; it is also the string ToString returns and
			/// the string hashed for the insult and animation tables.
			/// </summary>
			public string ActionKey;

			/// <summary>
			/// Optional conversation topic. Its Parameter feeds name generation, and its type
			/// decides whether the social is used up after one use in a conversation.
			/// </summary>
			public ActiveTopic Topic;

			/// <summary>
			/// Pie-menu path returned unchanged by GetPath, whatever the sim's gender.
			/// </summary>
			public string[] mPath;

			/// <summary>
			/// When set, Test only lets the social through autonomously and only when the actor is
			/// not yet in a conversation, as a greeting.
			/// </summary>
			private bool mIsInitialGreeting;

			/// <summary>
			/// Cached display name. Empty means not yet computed. The instance-side
			/// GetInteractionName also writes to it.
			/// </summary>
			private string mInteractionName = "";

			/// <summary>
			/// Trait whose pie-menu icon GetTraitIcon prefers, provided the actor actually has that
			/// trait.
			/// </summary>
			public TraitNames mTrait;

			/// <summary>
			/// Forces the name to be rebuilt on every call instead of reusing mInteractionName.
			/// </summary>
			public bool DisallowInteractionNameCaching;

			/// <summary>
			/// Flags that skip chosen checks in Test, and that are also passed on to
			/// ActionData.Test.
			/// </summary>
			public ActionData.ChecksToSkip ChecksToSkip;

			public bool IsInitialGreeting
			{
				get
				{
					return mIsInitialGreeting;
				}
			}

			public virtual InteractionVisualTypes GetVisualType
			{
				get
				{
					return InteractionVisualTypes.Trait;
				}
			}

			public string InteractionName
			{
				get
				{
					return mInteractionName;
				}
				set
				{
					mInteractionName = value;
				}
			}

			/// <summary>
			/// Reads AllowCarryChild from the ActionData when the key resolves. An unknown key
			/// leaves the inherited default, and Test later fails it with Social_NoActionDataFound.
			/// </summary>
			public Definition(string name, string[] path, ActiveTopic topic, bool initialGreet)
			{
				ActionKey = name;
				Topic = topic;
				mPath = path;
				mIsInitialGreeting = initialGreet;
				ActionData actionData = ActionData.Get(ActionKey);
				if (actionData != null)
				{
					AllowCarryChild = actionData.AllowCarryChild;
				}
			}

			public Definition(string name, string[] path, ActiveTopic topic, bool initialGreet, TraitNames trait)
				: this(name, path, topic, initialGreet)
			{
				mTrait = trait;
			}

			protected Definition()
			{
			}

			public override string ToString()
			{
				return ActionKey;
			}

			/// <summary>
			/// Builds the name once and caches it on the definition, which is shared. So the name
			/// made for the first actor and target is reused for later pairs unless
			/// DisallowInteractionNameCaching is set.
			/// </summary>
			protected override string GetInteractionName(Sim s, Sim target, InteractionObjectPair interaction)
			{
				if (DisallowInteractionNameCaching || string.IsNullOrEmpty(mInteractionName))
				{
					string nameModificationSuffix = null;
					bool nameLocalized = false;
					ActionData actionData = ActionData.Get(ActionKey);
					// The interaction's own definition supplies the topic. Its Parameter is handed
					// to ActionData.GetName so topic-specific names can mention that sim.
					SocialInteractionA.Definition definition = interaction.InteractionDefinition as SocialInteractionA.Definition;
					SimDescription parameter = null;
					if (definition.Topic != null)
					{
						parameter = definition.Topic.Parameter;
					}
					mInteractionName = actionData.GetName(s, target, parameter, ref nameModificationSuffix, ref nameLocalized);
				}
				return mInteractionName;
			}

			/// <summary>
			/// The per-sim test always passes here; all real filtering happens in the
			/// InteractionInstanceParameters overload below.
			/// </summary>
			protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			/// <summary>
			/// Runs the checks in a fixed order and returns the first failure. The order is the
			/// base test, hidden socials, the ActionData lookup, age and species masks,
			/// CanSocializeWith, then posture, sleep and greeting rules, then data-driven limits
			/// (cooldown days, LTR range, pregnancy, world type, topic use), then
			/// commodity-specific mood and orientation rules, and finally ActionData.Test.
			/// </summary>
			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
				if (!interactionTestResult.IsPass())
				{
					return interactionTestResult;
				}
				Sim actor = parameters.Actor as Sim;
				Sim target = parameters.Target as Sim;
				bool autonomous = parameters.Autonomous;
				// The hidden-socials check runs unless the HiddenTest flag is set in ChecksToSkip.
				bool checkHidden = (ChecksToSkip & ActionData.ChecksToSkip.HiddenTest) == ActionData.ChecksToSkip.None;
				if (checkHidden)
				{
					if (!actor.SimDescription.ShowSocialsOnSim)
					{
						return InteractionTestResult.Social_SocialsHiddenOnActor;
					}
					if (!target.SimDescription.ShowSocialsOnSim)
					{
						return InteractionTestResult.Social_SocialsHiddenOnTarget;
					}
				}
				ActionData actionData = ActionData.Get(ActionKey);
				if (actionData == null)
				{
					return InteractionTestResult.Social_NoActionDataFound;
				}
				// An empty intersection of the sim's availability flags with the allowed mask
				// rejects the sim. For example, if the actor's flags share no bit with
				// ActorAgeSpeciesAllowed, the result is Social_AD_ActorAge.
				if ((actor.SimDescription.GetCASAGSAvailabilityFlags() & actionData.ActorAgeSpeciesAllowed) == 0)
				{
					return InteractionTestResult.Social_AD_ActorAge;
				}
				if ((target.SimDescription.GetCASAGSAvailabilityFlags() & actionData.TargetAgeSpeciesAllowed) == 0)
				{
					return InteractionTestResult.Social_AD_TargetAge;
				}
				// The value 2 bit in either allowed mask sets bAllowOnToddlers for
				// CanSocializeWith, which turns off its toddler-or-below rejection for this
				// social.
				bool allowOnToddlers = ((long)actionData.TargetAgeSpeciesAllowed & 2L) != 0;
				allowOnToddlers |= ((long)actionData.ActorAgeSpeciesAllowed & 2L) != 0;
				interactionTestResult = SocialInteractionA.Definition.CanSocializeWith(ActionKey, actor, target, autonomous, ref greyedOutTooltipCallback, allowOnToddlers, false, false);
				if (!interactionTestResult.IsPass())
				{
					// For user-directed tests, ActionData.Test is run with a separate callback. If
					// that test fails without giving its own tooltip, the tooltip from
					// CanSocializeWith is cleared. Either way, the CanSocializeWith result is what
					// gets returned.
					if (!autonomous)
					{
						GreyedOutTooltipCallback actionTooltipCallback = null;
						InteractionTestResult actionTestResult = actionData.Test(actor, target, autonomous, Topic, ref actionTooltipCallback, ChecksToSkip);
						if (!actionTestResult.IsPass() && actionTooltipCallback == null)
						{
							greyedOutTooltipCallback = null;
						}
					}
					return interactionTestResult;
				}
				if (target.Posture is SwimmingInPool)
				{
					return InteractionTestResult.Social_TargetInPool;
				}
				if (autonomous && target.InteractionQueue.GetHeadInteraction() is ISleeping)
				{
					return InteractionTestResult.Social_TargetGoingToSleep;
				}
				if (actor.CurrentInteraction is ISleeping)
				{
					return InteractionTestResult.Social_TargetSleeping;
				}
				if (autonomous && target.BuffManager.IsAutosolving)
				{
					return InteractionTestResult.Social_TargetAutosolving;
				}
				if (autonomous && actionData.IsDisallowedWhileCarryingChild(actor, target) && actor.Posture != null && (actor.Posture.Satisfies(CommodityKind.CarryingChild, null) || actor.Posture.Satisfies(CommodityKind.CarryingPet, null)))
				{
					return InteractionTestResult.Social_ActorCarryingChild;
				}
				// Greeting socials are autonomous only and need the actor to be out of
				// conversation. They also block on embarrassment-style buffs and on targets
				// farther than Sim.MaxDistanceForSocials.
				if (mIsInitialGreeting)
				{
					if (!autonomous)
					{
						return InteractionTestResult.Social_Greet_UserDirected;
					}
					if (actor.Conversation != null)
					{
						return InteractionTestResult.Social_Greet_ActorInConversation;
					}
					if (target.Conversation != null && target.Conversation.ContainsSim(Sim.ActiveActor))
					{
						if (autonomous)
						{
							return InteractionTestResult.Social_Greet_ActiveActorInTargetConversation;
						}
					}
					if (autonomous)
					{
						if (actor.BuffManager.HasElement(BuffNames.Embarrassed) || actor.BuffManager.HasElement(BuffNames.Awkward) || actor.BuffManager.HasElement(BuffNames.InnerBeauty))
						{
							return InteractionTestResult.Social_Greet_ActorEmbarassed;
						}
						float distanceToObject = actor.GetDistanceToObject(target);
						if (distanceToObject > Sim.MaxDistanceForSocials)
						{
							return InteractionTestResult.Social_Greet_TargetTooFarAway;
						}
					}
				}
				ActionData actionDataToCheck = actionData;
				if (autonomous && actor.BuffManager.HasElement(BuffNames.Admonished) && (actionDataToCheck.IntendedCommodityString == CommodityTypes.Insulting || actionDataToCheck.IntendedCommodityString == CommodityTypes.Steamed))
				{
					return InteractionTestResult.Social_ActorAdmonished;
				}
				// A per-target cooldown in calendar days. For example, a social done to the target
				// on day 10, with OnlyAvailableEveryNDays 3, gives 12 - 10 = 2 on day 12, which is
				// less than 3, so it fails. On day 13 it passes.
				if (actionDataToCheck.OnlyAvailableEveryNDays != 0)
				{
					int whenSocialDoneToMe = target.SocialComponent.GetWhenSocialDoneToMe(ActionKey);
					int today = SimClock.ElapsedCalendarDays();
					int daysSinceDone = today - whenSocialDoneToMe;
					if (daysSinceDone < actionDataToCheck.OnlyAvailableEveryNDays)
					{
						return InteractionTestResult.Social_OnlyAvailableEveryNDays;
					}
				}
				// With no existing relationship the range check is skipped. Otherwise, Liking must
				// lie within LTRMin..LTRMax, both ends included.
				if ((ChecksToSkip & ActionData.ChecksToSkip.LTRLevels) == ActionData.ChecksToSkip.None)
				{
					Relationship relationship = Relationship.Get(actor, target, false);
					if (relationship != null && (relationship.LTR.Liking < actionDataToCheck.LTRMin || relationship.LTR.Liking > actionDataToCheck.LTRMax))
					{
						return InteractionTestResult.Social_LTROutOfRange;
					}
				}
				if (actionDataToCheck.DisallowedIfPregnant)
				{
					if (actor.SimDescription.IsVisuallyPregnant)
					{
						return InteractionTestResult.Social_ActorPregnant;
					}
					if (target.SimDescription.IsVisuallyPregnant)
					{
						return InteractionTestResult.Social_TargetPregnant;
					}
				}
				// A null list allows every world. Inside the list, WorldType.Undefined acts as a
				// wildcard that allows any world.
				WorldType[] allowedWorldTypes = actionDataToCheck.AllowedWorldTypes;
				if (allowedWorldTypes != null)
				{
					WorldType currentWorldType = GameUtils.GetCurrentWorldType();
					bool worldTypeAllowed = false;
					WorldType[] array = allowedWorldTypes;
					foreach (WorldType worldType in array)
					{
						if (worldType == WorldType.Undefined || worldType == currentWorldType)
						{
							worldTypeAllowed = true;
							break;
						}
					}
					if (!worldTypeAllowed)
					{
						return InteractionTestResult.Social_NotAvailableInCurrentWorldType;
					}
				}
				// A topical social already used between these two sims in this conversation is
				// rejected only when the topic's data marks it as used up after one use.
				if (actor.Conversation != null && Topic != null && actor.Conversation.HasTopicalSocialAlreadyBeenUsed(actor, target, ActionKey))
				{
					ActiveTopicData activeTopicData = ActiveTopicData.Get(Topic.Type);
					if (activeTopicData.UsedUpAfterDoneOnce)
					{
						return InteractionTestResult.Social_TopicUsedUpAfterDoneOnce;
					}
				}
				// Commodity-specific gates. Funny socials fail for sad or depressed actors and
				// give a tooltip. Amorous socials, when autonomous, follow the actor's orientation
				// flags for the target's sex and are blocked while HeartBroken unless the actor is
				// Flirty.
				switch (ActionData.IntendedCommodity(ActionKey))
				{
				case CommodityTypes.Funny:
					switch (actor.MoodManager.MoodFlavor)
					{
					case MoodFlavor.Sad:
					case MoodFlavor.Depressed:
						greyedOutTooltipCallback = new GrayedOutTooltipHelper(actor.IsFemale, "BadMoodForFunny", actor).GetTooltip;
						return InteractionTestResult.Social_MoodTooSad;
					}
					break;
				case CommodityTypes.Amorous:
					if (autonomous)
					{
						if (target.IsMale)
						{
							if (!actor.SimDescription.CanAutonomouslyBeRomanticWithMales)
							{
								return InteractionTestResult.Social_WrongOrientation;
							}
						}
						else if (!actor.SimDescription.CanAutonomouslyBeRomanticWithFemales)
						{
							return InteractionTestResult.Social_WrongOrientation;
						}
						if (actor.BuffManager.HasElement(BuffNames.HeartBroken) && !actor.TraitManager.HasElement(TraitNames.Flirty))
						{
							return InteractionTestResult.Social_NoRomanceWhileHeartBroken;
						}
					}
					break;
				}
				// The last gate is the data-driven ActionData.Test. Its result, pass or fail,
				// becomes the result of Test.
				interactionTestResult = actionDataToCheck.Test(actor, target, autonomous, Topic, ref greyedOutTooltipCallback, ChecksToSkip);
				return interactionTestResult;
			}

			/// <summary>
			/// Convenience overload: toddlers are not allowed, the interaction has not started, and
			/// this is not a sync check.
			/// </summary>
			public static InteractionTestResult CanSocializeWith(string social, Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return CanSocializeWith(social, actor, target, isAutonomous, ref greyedOutTooltipCallback, false, false, false);
			}

			/// <summary>
			/// Used while an interaction is already running. A destroyed target counts as a null
			/// target, and passing isSyncCheck=true skips the target's OnlyAllowedSocial
			/// restriction.
			/// </summary>
			public static InteractionTestResult CanSocializeWithSyncCheck(string social, Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback, bool bAllowOnToddlers, bool interactionHasAlreadyStarted)
			{
				if (target != null && target.HasBeenDestroyed)
				{
					return InteractionTestResult.Root_Null_Target;
				}
				return SocialInteractionA.Definition.CanSocializeWith(social, actor, target, isAutonomous, ref greyedOutTooltipCallback, bAllowOnToddlers, interactionHasAlreadyStarted, true);
			}

			/// <summary>
			/// Shared gate for whether an actor may socialize with a target right now, apart from
			/// the rules of any particular social beyond what its ActionData flags say. Checks run
			/// in order and the first failure is returned. Autonomous calls add lot-greeting,
			/// celebrity, prop and posture rules that user-directed calls skip.
			/// </summary>
			public static InteractionTestResult CanSocializeWith(string social, Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback, bool bAllowOnToddlers, bool interactionHasAlreadyStarted, bool isSyncCheck)
			{
				if (target == null || target.InteractionQueue == null)
				{
					return InteractionTestResult.Root_Null_Target;
				}
				if (target == actor)
				{
					return InteractionTestResult.Social_ActorIsTarget;
				}
				// A target normally unavailable for socializing is still allowed if its current
				// interaction (or that interaction's definition) opts in and this interaction has
				// already started. A Bonehilda target is allowed for a child-or-older actor,
				// user-directed, once started.
				bool allowedWithSocializationDisabled = (target.CurrentInteraction is IAllowedWithSocializationDisabled) || (target.CurrentInteraction != null && target.CurrentInteraction.InteractionDefinition is IAllowedWithSocializationDisabled);
				bool allowedByInteraction = allowedWithSocializationDisabled && interactionHasAlreadyStarted;
				bool allowedByBonehilda = target.SimDescription.IsBonehilda && actor.SimDescription.ChildOrAbove && !isAutonomous && interactionHasAlreadyStarted;
				bool canBeSocializedWith = target.CanBeSocializedWith || allowedByInteraction || allowedByBonehilda;
				if (!canBeSocializedWith)
				{
					return InteractionTestResult.Social_TargetCannotBeSocializedWith;
				}
				if (!target.InWorld || !actor.InWorld)
				{
					return InteractionTestResult.Social_TargetOutOfWorld;
				}
				if (!bAllowOnToddlers && (actor.SimDescription.ToddlerOrBelow || target.SimDescription.ToddlerOrBelow))
				{
					return InteractionTestResult.Social_ActorOrTargetIsToddler;
				}
				// The target may be limited to a single named social; an empty value means no
				// limit. Sync checks skip this so that an interaction already in progress is not
				// cut off.
				if (!isSyncCheck)
				{
					string onlyAllowedSocial = target.SocialComponent.OnlyAllowedSocial;
					if (!string.IsNullOrEmpty(onlyAllowedSocial) && onlyAllowedSocial != social)
					{
						return InteractionTestResult.Social_TargetCannotBeSocializedWith;
					}
				}
				if (target.IsSleeping && !SocialInteraction.CanInteractWithSleepingSim(actor, target))
				{
					return InteractionTestResult.Social_TargetSleeping;
				}
				if (target.SimRoutingComponent.IsInCarSequence())
				{
					return InteractionTestResult.Social_TargetInCar;
				}
				InteractionInstance headInteraction = target.InteractionQueue.GetHeadInteraction();
				// Autonomous Loners, child or older and not yet in a conversation, only approach
				// sims they are friends with, unless the target's head interaction opts out of
				// loner rules.
				if (!(headInteraction is IIgnoreLonerRestrictionsInteraction) && isAutonomous && actor.SimDescription.ChildOrAbove && target.SimDescription.ChildOrAbove && actor.HasTrait(TraitNames.Loner) && actor.Conversation == null)
				{
					Relationship relationship = Relationship.Get(actor, target, false);
					if (relationship == null || !relationship.AreFriends())
					{
						return InteractionTestResult.Social_LonersMustBeFriends;
					}
				}
				// These queue-based checks only apply before the interaction starts. Once running,
				// the target's queue head is usually the paired social itself.
				if (!interactionHasAlreadyStarted)
				{
					if (!actor.IsSelectable && headInteraction != null && headInteraction.Target is RabbitHole)
					{
						return InteractionTestResult.Social_TargetIsGoingToRabbitHole;
					}
					if (isAutonomous && headInteraction != null && (headInteraction.SatisfiesCommodity(CommodityKind.Hunger) || headInteraction.SatisfiesCommodity(CommodityKind.Bladder)))
					{
						return InteractionTestResult.Social_TargetIsEatingOrPeeing;
					}
					// Autonomous socials never interrupt a target whose head interaction runs at
					// user-directed priority or higher.
					if (isAutonomous && headInteraction != null && headInteraction.GetPriority().Level >= InteractionPriorityLevel.UserDirected)
					{
						return InteractionTestResult.Social_TargetRunningUserDirectedInteraction;
					}
				}
				ActionData actionData = null;
				if (social != null)
				{
					actionData = ActionData.Get(social);
				}
				// Autonomy-only restrictions. Proud pets will not be approached by, or approach, a
				// younger pet in the direction that offends the proud one. The rest covers
				// lot-greeting, celebrity distance, props in hand, riding and hitching posts, and
				// sunburn.
				if (isAutonomous)
				{
					if (actor.IsPet && target.IsPet)
					{
						CASAgeGenderFlags actorAge = actor.SimDescription.Age;
						CASAgeGenderFlags targetAge = target.SimDescription.Age;
						if ((actor.HasTrait(TraitNames.ProudPet) && actorAge > targetAge) || (target.HasTrait(TraitNames.ProudPet) && targetAge > actorAge))
						{
							return InteractionTestResult.Social_ProhibitedByProudPetTraitAgeConsiderations;
						}
					}
					bool targetOutside = target.IsOutside;
					bool actorOutside = actor.IsOutside;
					Lot targetLot = target.LotCurrent;
					Lot actorLot = actor.LotCurrent;
					bool targetOnHomeLot = targetLot == target.LotHome;
					bool actorOnHomeLot = actorLot == actor.LotHome;
					// On a residential lot, an indoor actor does not autonomously reach an outdoor
					// target that is ungreeted on that lot. An outdoor actor not on its own home
					// lot does not reach an indoor target unless the actor is greeted there.
					if (actorLot.IsResidentialLot)
					{
						if (!actorOutside)
						{
							if (targetOutside && !target.IsGreetedOnLot(actorLot))
							{
								return InteractionTestResult.Social_TargetIsUngreetedOnCurrentLot;
							}
						}
						else if (!targetOutside && !actorOnHomeLot && !actor.IsGreetedOnLot(actorLot))
						{
							return InteractionTestResult.Social_ActorIsUngreetedOnCurrentLot;
						}
					}
					if (targetLot.IsResidentialLot)
					{
						if (actorOutside && !targetOutside && !actor.IsGreetedOnLot(targetLot))
						{
							return InteractionTestResult.Social_ActorIsUngreetedOnTargetLot;
						}
						// An actor indoors on its own home lot does not reach an outdoor,
						// ungreeted visitor on the target's lot. The exception is a named social
						// whose ActionData allows ungreeted receivers.
						if (actorOnHomeLot && !actorOutside && !targetOnHomeLot && targetOutside && !target.IsGreetedOnLot(targetLot) && (social == null || (actionData != null && !actionData.CanUngreetedSimsReceiveThisSocial)))
						{
							return InteractionTestResult.Social_TargetIsUngreetedOnTargetLot;
						}
					}
					// A celebrity gap greater than kCelebrityLevelsApartForAutonomousSocialization
					// blocks autonomous socials across households, unless the target was already
					// impressed or the pair are friends or romantic.
					if (!(headInteraction is IIgnoreCelebrityRestrictions) && (actor.SimDescription.IsCelebrity || target.SimDescription.IsCelebrity) && Math.Abs(actor.CelebrityManager.GetCelebrityLevelDelta(target.SimDescription)) > (long)CelebrityManager.kCelebrityLevelsApartForAutonomousSocialization && actor.Household != target.Household && !target.CelebrityManager.HasBeenImpressedBy(actor.SimDescription))
					{
						Relationship celebrityRelationship = Relationship.Get(actor, target, false);
						if (celebrityRelationship == null || !celebrityRelationship.AreFriendsOrRomantic())
						{
							return InteractionTestResult.Social_CelebrityLevelDifferenceTooGreat;
						}
					}
					if (actionData != null)
					{
						if (!actionData.IsAllowedWhileHoldingADrink && ((actor.GetObjectInRightHand() is IGlass) || (target.GetObjectInRightHand() is IGlass)))
						{
							return InteractionTestResult.Social_ActorOrTargetIsHoldingADrink;
						}
						if (actionData.DisallowWhileCarryingMinorPet && ((actor.Posture is MinorPetCarryPosture) || (target.Posture is MinorPetCarryPosture)))
						{
							return InteractionTestResult.Social_ActorOrTargetIsCarryingMinorPet;
						}
						bool umbrellaDisallowed = !actionData.IsAllowedWhileCarryingUmbrella;
						if (umbrellaDisallowed && (actor.Posture.Satisfies(CommodityKind.HoldingUmbrella, null) || target.Posture.Satisfies(CommodityKind.HoldingUmbrella, null)))
						{
							return InteractionTestResult.Social_ActorOrTargetIsCarryingUmbrella;
						}
					}
					if (target.IsInBeingRiddenPosture && actor.IsHuman && !target.IsBeingRiddenBy(actor) && actionData != null)
					{
						return InteractionTestResult.Social_MountedTargetProhibitedSocialization;
					}
					if (target.Posture is TiedToPost && !(headInteraction is IHitchingPostBeUntied))
					{
						return InteractionTestResult.Social_TargetTiedToHitchingPost;
					}
					if (actionData != null && actionData.DisallowAutonomousWhileSunburnt && actor.BuffManager.HasElement(BuffNames.Sunburnt))
					{
						return InteractionTestResult.Social_DisallowAutonomousWhileActorIsSunburnt;
					}
				}
				// The scuba restriction applies to user-directed and autonomous socials alike.
				if (actionData != null && !actionData.IsAllowedWhileScubaDiving)
				{
					if (actor.Posture is ScubaDiving || target.Posture is ScubaDiving)
					{
						return InteractionTestResult.Special_ScubaTestsFailed;
					}
				}
				if (!isAutonomous && actionData != null && actionData.DoCelebrityImpressCheck && GameUtils.IsInstalled(ProductVersion.EP3) && !CelebrityManager.CanSocialize(actor, target))
				{
					return InteractionTestResult.Social_CannotSocializeWithCelebrity;
				}
				if (target.Posture is InRabbitHolePosture)
				{
					return InteractionTestResult.Social_TargetInRabbitHole;
				}
				// Only checked when the EP4 pack is installed. Imaginary-friend visibility rules
				// can block the pair. When autonomous, they can also block joining the target's
				// whole conversation.
				if (GameUtils.IsInstalled(ProductVersion.EP4))
				{
					if (!OccultImaginaryFriend.CanSimSocializeWithSim(actor, target))
					{
						return InteractionTestResult.Social_ImaginaryFriendProhibitedSocialization;
					}
					if (isAutonomous)
					{
						Conversation conversation = target.Conversation;
						if (conversation != null && !OccultImaginaryFriend.CanSimSocializeWithListOfSims(actor, conversation.Members))
						{
							return InteractionTestResult.Social_ImaginaryFriendProhibitedSocialization;
						}
					}
				}
				// A user-directed social to an unselectable target at work is refused when the
				// target cannot socialize at work. Academic careers always refuse, with a class
				// tooltip. Other careers refuse unless the target's School allows work.
				if (!target.IsSelectable && !isAutonomous && target.CareerManager.Occupation != null && target.CareerManager.Occupation.IsAtWork && !target.CanSocializeAtWork)
				{
					if (target.OccupationAsAcademicCareer != null)
					{
						greyedOutTooltipCallback = new GrayedOutTooltipHelper(target.IsFemale, "CannotSocializeInClass", target).GetTooltip;
						return InteractionTestResult.Social_TargetAtWork;
					}
					if (target.School == null || !target.School.IsAllowedToWork())
					{
						greyedOutTooltipCallback = new GrayedOutTooltipHelper(target.IsFemale, "CannotSocializeAtWork", target).GetTooltip;
						return InteractionTestResult.Social_TargetAtWork;
					}
				}
				// The target's head interaction can veto socializing through
				// IPreventSocialization. The tooltip comes from that interaction.
				if (target.InteractionQueue.GetHeadInteraction() is IPreventSocialization preventSocialization && !preventSocialization.SocializationAllowed(actor, target))
				{
					greyedOutTooltipCallback = new GrayedOutTooltipHelperIPS(preventSocialization, actor, target).GetTooltip;
					return InteractionTestResult.Social_TargetInteractionPreventsSocialization;
				}
				return InteractionTestResult.Pass;
			}

			/// <summary>
			/// Chooses the pie-menu trait icon in priority order: the definition's own trait, then
			/// the first required trait, then the first encouraged trait the actor has with a valid
			/// icon, then the dislike icon of a restricting trait. If none is found, it returns
			/// kInvalidResourceKey.
			/// </summary>
			public virtual ResourceKey GetTraitIcon(Sim actor, GameObject target)
			{
				Trait element = actor.TraitManager.GetElement((ulong)mTrait);
				if (element != null)
				{
					return element.PieMenuKey;
				}
				ActionData actionData = ActionData.Get(ActionKey);
				List<TraitNames> actorTraitsRequired = actionData.ActorTraitsRequired;
				if (actorTraitsRequired != null)
				{
					foreach (TraitNames traitName in actorTraitsRequired)
					{
						Trait requiredTrait = actor.TraitManager.GetElement((ulong)traitName);
						if (requiredTrait != null && requiredTrait.PieMenuKey != ResourceKey.kInvalidResourceKey)
						{
							return requiredTrait.PieMenuKey;
						}
					}
				}
				actorTraitsRequired = actionData.GetActorTraitsEncourage(actor.SimDescription, target);
				if (actorTraitsRequired != null)
				{
					foreach (TraitNames traitName in actorTraitsRequired)
					{
						Trait encouragedTrait = actor.TraitManager.GetElement((ulong)traitName);
						if (encouragedTrait != null && encouragedTrait.PieMenuKey != ResourceKey.kInvalidResourceKey)
						{
							return encouragedTrait.PieMenuKey;
						}
					}
				}
				actorTraitsRequired = actionData.ActorTraitsRestrictWhenAutonomous;
				if (actorTraitsRequired != null)
				{
					foreach (TraitNames traitName in actorTraitsRequired)
					{
						Trait restrictedTrait = actor.TraitManager.GetElement((ulong)traitName);
						if (restrictedTrait != null && restrictedTrait.DislikePieMenuKey != ResourceKey.kInvalidResourceKey)
						{
							return restrictedTrait.DislikePieMenuKey;
						}
					}
				}
				return ResourceKey.kInvalidResourceKey;
			}

			public virtual ResourceKey GetPathIcon(Sim actor, GameObject target)
			{
				return GetTraitIcon(actor, target);
			}

			public virtual float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy)
			{
				return autonomy.CalculateScoreForSocial(this, interactionObjectPair);
			}

			/// <summary>
			/// Blends the social score with the object-interaction score as a weighted mean. With
			/// socialWeight 3 and interactionWeight 1, a social score of 4 and an object score of 2
			/// give (2*1 + 4*3) / 4 = 3.5.
			/// </summary>
			protected float CalculateScoreWithInteractionTuning(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy, float socialWeight, float interactionWeight)
			{
				return CalculateScoreWithInteractionTuning(interactionObjectPair, autonomy, socialWeight, interactionWeight, false);
			}

			protected float CalculateScoreWithInteractionTuning(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy, float socialWeight, float interactionWeight, bool forceObjectTuningScoring)
			{
				float socialScore = autonomy.CalculateScoreForSocial(this, interactionObjectPair);
				float result = 0f;
				// A zero social score short-circuits to 0 unless forceObjectTuningScoring is set,
				// so the object score alone never revives a social that autonomy scored at zero.
				if (forceObjectTuningScoring || socialScore != 0f)
				{
					float objectScore = autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
					objectScore *= interactionWeight;
					socialScore *= socialWeight;
					result = (objectScore + socialScore) / (socialWeight + interactionWeight);
				}
				return result;
			}

			/// <summary>
			/// Records which trait explains an autonomous choice. The first encouraged trait the
			/// actor has wins, and it also shows a trait tip when that trait has a tip index.
			/// Otherwise, the first trait whose autonomous desired commodities include the social's
			/// intended commodity is used. If none matches, nothing is set.
			/// </summary>
			public void AssignTraitDeterminingLastDecision(Sim actor, Sim target)
			{
				ActionData data = ActionData.Get(ActionKey);
				List<TraitNames> actorTraitsEncourage = data.GetActorTraitsEncourage(actor.SimDescription, target);
				if (actorTraitsEncourage != null)
				{
					foreach (TraitNames item in actorTraitsEncourage)
					{
						if (actor.TraitManager.HasElement(item))
						{
							TraitTipsManager.TraitTipCounterIndex traitTipIndex = TraitManager.GetTraitTipIndex(item);
							if (traitTipIndex != 0)
							{
								TraitTipsManager.ShowTraitTip((ulong)item, actor, traitTipIndex, TraitTipsManager.GetTunableCountForTrait(traitTipIndex));
							}
							actor.Autonomy.TryToSetTraitToDisplay(item);
							return;
						}
					}
				}
				foreach (Trait item2 in actor.TraitManager.List)
				{
					if (item2.AutonomousDesiredCommodity == null)
					{
						continue;
					}
					foreach (CommodityTypes item3 in item2.AutonomousDesiredCommodity)
					{
						if (item3 == data.IntendedCommodityString)
						{
							actor.Autonomy.TryToSetTraitToDisplay(item2.Guid);
							return;
						}
					}
				}
			}

			/// <summary>
			/// Before starting, an actor in a different conversation from the target leaves it, so
			/// that Run can join the target's conversation instead.
			/// </summary>
			public void StartInteraction(Sim simA, IGameObject target)
			{
				Sim sim = target as Sim;
				if (simA.Conversation != null && simA.Conversation != sim.Conversation)
				{
					simA.SocialComponent.LeaveConversation();
				}
			}

			public override string[] GetPath(bool isFemale)
			{
				return mPath;
			}

			/// <summary>
			/// Hides the posture icon when the actor rides the target and the social is not meant
			/// for a mounted horse.
			/// </summary>
			public bool AllowPostureIcon(Sim actor, IGameObject target)
			{
				if (actor.IsRiding(target as Sim))
				{
					ActionData actionData = ActionData.Get(ActionKey);
					if (actionData != null && !actionData.SocialCanBeDoneToMounedHorse)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Picks the headline style for social feedback. SetSocialFeedback chooses it from the
		/// human, pet and bot flags of the two sims.
		/// </summary>
		public enum HeadlineType : short
		{
			SimToSim,
			SimToPet,
			PetToPet,
			SimToBot,
			BotToBot
		}

		/// <summary>
		/// Optional hook called once per loop pass; returning false ends the loop early.
		/// </summary>
		public delegate bool SocialInteractionRunLoopCallback(SocialInteractionA ii);

		/// <summary>
		/// Optional hooks for after the state machine is acquired, after the loop, and during
		/// Cleanup.
		/// </summary>
		public delegate void SocialInteractionSetupCallback(SocialInteractionA ii);

		private const string sLocalizationKey = "Gameplay/Socializing/SocialInteractionA";

		private const int kStanceTransitionSleepTicks = 6;

		/// <summary>
		/// Parameters for fight reaction broadcasts, exposed through ReactToFightBroadcaster.
		/// </summary>
		[Tunable]
		private static ReactionBroadcasterParams kReactToFightBroadcaster = new ReactionBroadcasterParams();

		[Tunable]
		[TunableComment("2 Ints.  The weighted chances of a dog choosing the aggressive reaction if it doesn't have the Aggressive trait and if it does have the trait.")]
		public static int[] kGenericRejectorWeightsDogAggressive = new int[2]
		{
			1,
			5
		};

		[Tunable]
		[TunableComment("2 Ints.  The weighted chances of a dog choosing the skittish/shy reaction if it doesn't have the Skittish or Shy trait and if it does have the traits.")]
		public static int[] kGenericRejectorWeightsDogSkittishOrShy = new int[2]
		{
			1,
			5
		};

		[Tunable]
		[TunableComment("2 Ints.  The weighted chances of a dog choosing the proud reaction if it doesn't have the Proud trait and if it does have the trait.")]
		public static int[] kGenericRejectorWeightsDogProud = new int[2]
		{
			1,
			5
		};

		[Tunable]
		[TunableComment("Int.  The weighted chance of a dog choosing neutral reaction.")]
		public static int kGenericRejectorWeightsDogOther = 5;

		[Tunable]
		[TunableComment("2 Ints.  The weighted chances of a cat choosing the aggressive reaction if it doesn't have the Aggressive trait and if it does have the trait.")]
		public static int[] kGenericRejectorWeightsCatAggressive = new int[2]
		{
			1,
			5
		};

		[Tunable]
		[TunableComment("2 Ints.  The weighted chances of a cat choosing the skittish/shy reaction if it doesn't have the Skittish or Shy trait and if it does have the traits.")]
		public static int[] kGenericRejectorWeightsCatSkittishOrShy = new int[2]
		{
			1,
			5
		};

		[Tunable]
		[TunableComment("2 Ints.  The weighted chances of a cat choosing the proud reaction if it doesn't have the Proud trait and if it does have the trait.")]
		public static int[] kGenericRejectorWeightsCatProud = new int[2]
		{
			1,
			5
		};

		[Tunable]
		[TunableComment("Int.  The weighted chance of a cat choosing neutral reaction.")]
		public static int kGenericRejectorWeightsCatOther = 5;

		[Tunable]
		[TunableComment("2 Ints.  The weighted chances of a horse choosing the aggressive reaction if it doesn't have the Aggressive or Ornery trait and if it does have the traits.")]
		public static int[] kGenericRejectorWeightsHorseAggressiveOrOrnery = new int[2]
		{
			1,
			5
		};

		[Tunable]
		[TunableComment("Int.  The threshold below which a horse's mood must be for it to Kick you as a generic reject.  Ornery horses may kick regardless of mood.")]
		public static int kGenericRejectorKickMoodThreshold = 50;

		/// <summary>
		/// Index 0 is the high liking threshold and index 1 the low one.
		/// </summary>
		[Tunable]
		[TunableComment("2 floats in range -100 to 100.  The threshold above which your LTR Liking must be for a horse to rarely reject you via Kick and the theshold below which your LTR Liking must be for the horse to Kick you more often.")]
		public static float[] kGenericRejectorKickLTRLikingThreshold = new float[2]
		{
			50f,
			-50f
		};

		/// <summary>
		/// Weights indexed as high liking, normal, low liking. The array holds three values.
		/// </summary>
		[Tunable]
		[TunableComment("2 Ints.  The weighted chances of a horse choosing the kick reaction if your LTR Liking is above the high threshold, normal or below the low threshold.")]
		public static int[] kGenericRejectorWeightsKick = new int[3]
		{
			1,
			5,
			9
		};

		[Tunable]
		[TunableComment("Int.  The weighted chance of a horse choosing neutral reaction.")]
		public static int kGenericRejectorWeightsHorseOther = 5;

		[Tunable]
		[TunableComment("Positive float.  The big LTR Liking bonus given for traits such as CatLover.")]
		public static float kGenericPetRejectBigLikingBonus = 20f;

		[Tunable]
		[TunableComment("Positive float.  The small LTR Liking bonus given for traits such as AnimalLover.")]
		public static float kGenericPetRejectSmallLikingBonus = 10f;

		[Tunable]
		[TunableComment("Negative float.  The LTR Liking penalty given for traits such as ShyPet.")]
		public static float kGenericPetRejectLikingPenalty = -10f;

		[Tunable]
		[TunableComment("Positive int.  The big Mood bonus given for traits such as CatLover.")]
		public static int kGenericPetRejectBigMoodBonus = 20;

		[Tunable]
		[TunableComment("Positive int.  The small Mood bonus given for traits such as AnimalLover.")]
		public static int kGenericPetRejectSmallMoodBonus = 10;

		[Tunable]
		[TunableComment("Negative int.  The Mood penalty given for traits such as ShyPet.")]
		public static int kGenericPetRejectMoodPenalty = -10;

		[Tunable]
		[TunableComment("Positive float.  The distance which a skittish cat will go to hide under something.")]
		public static float kGenericPetRejectHideUnderObjectRadius = 6f;

		/// <summary>
		/// Compared with ResourceUtils.HashString32 of the ActionKey in GetStateMachine. A match
		/// adds the FutureSim trait interest to the state machine.
		/// </summary>
		[Tunable]
		[TunableComment("Hashes of the Social names that use Future Sim animations, using the FNV1_32Bit_LC hash macro. Ask Dana Whitcombe if you need help finding hash values")]
		private static uint[] kFutureSocialNameHashes = new uint[12]
		{
			4140304027u,
			831998283u,
			3770398268u,
			1735574630u,
			3176818779u,
			11334642u,
			2768640779u,
			1257204734u,
			3982180067u,
			1204138180u,
			4109336770u,
			422204313u
		};

		/// <summary>
		/// Compared with the hashed ActionKey at the end of a played social in Run. A match records
		/// an insult on the actor's Charisma skill.
		/// </summary>
		[Tunable]
		[TunableComment("Hashes of the Social names that count as Insults for the Evil Mastermind statue. Ask Dana Whitcombe if you need help finding hash values")]
		private static uint[] kAcceptableInsults = new uint[2]
		{
			3146155728u,
			275022589u
		};

		/// <summary>
		/// Generic chat topics offered only when both sims are human.
		/// </summary>
		private static string[] sRandomTopics = new string[6]
		{
			"Movies",
			"Career Music",
			"Weather",
			"Celestial Object",
			"Discuss Work",
			"Talk About Family"
		};

		/// <summary>
		/// Social rule per conversation member, filled by the conversation when the social is
		/// selected and by SetTargetEffect. Read to drive third-party responses and per-member
		/// feedback.
		/// </summary>
		private Dictionary<Sim, SocialRule> mEffects = new Dictionary<Sim, SocialRule>();

		public SocialRule TargetEffect => mTargetEffect;

		/// <summary>
		/// When false, GetStateMachine casts the target as "x" and the actor as "y", swapping roles
		/// for fights the actor loses.
		/// </summary>
		public bool ActorWinsFight = true;

		/// <summary>
		/// Number of loop passes past the first; -1 means the loop body never runs.
		/// </summary>
		protected int mNumLoops = -1;

		protected SocialRule mTargetEffect;

		/// <summary>
		/// State machine acquired in Run, disposed in Cleanup.
		/// </summary>
		private StateMachineClient mSmc;

		/// <summary>
		/// Fun decay state captured by UpdateFunDecayStatus, then restored in Cleanup once the
		/// social has started.
		/// </summary>
		private bool mActorHadFunDecay = true;

		private bool mTargetHadFunDecay = true;

		public SocialCallback.MummyAttackResults MummyVictoryBehavior;

		protected string mPassiveName;

		protected bool mPassiveNameLocalized;

		public ReactionBroadcaster SocialBroadcaster;

		/// <summary>
		/// Conversation this social began joining in Run. Cleanup calls EndJoin on it.
		/// </summary>
		private Conversation mJoinedConversation;

		private ThoughtBalloonManager.BalloonData mSpeechBalloon;

		protected ThoughtBalloonManager.BalloonData mTargetBalloon;

		/// <summary>
		/// Set once the target's side of the social has started. It gates Cleanup's motive, look-at
		/// and buff handling.
		/// </summary>
		private bool mSocialStarted;

		public SocialInteractionSetupCallback PostGetStateMachineCallback;

		public SocialInteractionSetupCallback PostLoopCallback;

		public SocialInteractionSetupCallback CleanupCallback;

		public SocialInteractionRunLoopCallback RunLoopCallback;

		/// <summary>
		/// When set, Run plays only the exit state and skips init and loop states. A generic pet
		/// reject sets it.
		/// </summary>
		public bool IgnoreLoopState;

		public ReactionBroadcaster WatchPetBroadcaster;

		/// <summary>
		/// Lazily filled cache behind the ActionData property. The put-away helpers read this field
		/// directly, so they act only after the property has been read.
		/// </summary>
		private ActionData mActionData;

		/// <summary>
		/// Prop object used by the social. Cleanup destroys it when mDestroyPropActorUponCleanup is
		/// true.
		/// </summary>
		public ObjectGuid PropActor = ObjectGuid.InvalidObjectGuid;

		public int NumLoops
		{
			get
			{
				return mNumLoops;
			}
			set
			{
				mNumLoops = value;
			}
		}

		/// <summary>
		/// Resolves and caches the ActionData for this instance's definition key on first access.
		/// </summary>
		public ActionData ActionData
		{
			get
			{
				if (mActionData == null)
				{
					Definition definition = InteractionDefinition as Definition;
					string actionKey = definition.ActionKey;
					mActionData = ActionData.Get(actionKey);
				}
				return mActionData;
			}
		}

		public static ReactionBroadcasterParams ReactToFightBroadcaster => kReactToFightBroadcaster;

		/// <summary>
		/// Prefixes the name with this class's localization key before localizing.
		/// </summary>
		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Socializing/SocialInteractionA:" + name, parameters);
		}

		/// <summary>
		/// If the definition already holds a name, this only fills the instance's passive name
		/// once. Otherwise, the generated name is stored on the shared definition. Either way, the
		/// definition's name is what gets returned.
		/// </summary>
		public override string GetInteractionName()
		{
			Definition definition = InteractionDefinition as Definition;
			bool shouldCacheName = !string.IsNullOrEmpty(definition.InteractionName);
			if (!shouldCacheName || mPassiveName == null)
			{
				ActionData actionData = ActionData.Get(definition.ActionKey);
				SimDescription parameter = null;
				if (definition.Topic != null)
				{
					parameter = definition.Topic.Parameter;
				}
				if (shouldCacheName)
				{
					actionData.GetName(Actor, Target, parameter, ref mPassiveName, ref mPassiveNameLocalized);
				}
				else
				{
					definition.InteractionName = actionData.GetName(Actor, Target, parameter, ref mPassiveName, ref mPassiveNameLocalized);
				}
			}
			return definition.InteractionName;
		}

		/// <summary>
		/// Releases everything Run took over, in order: the callback, the conversation join, the
		/// prop, the broadcaster, the state machine and balloons. Actor and target validity are
		/// captured first, so no work runs on destroyed sims. Motive, look-at and context-buff
		/// effects apply only when the social actually started.
		/// </summary>
		public override void Cleanup()
		{
			bool actorValid = Actor != null && !Actor.HasBeenDestroyed;
			bool targetValid = Target != null && !Target.HasBeenDestroyed;
			if (CleanupCallback != null)
			{
				CleanupCallback(this);
			}
			if (mJoinedConversation != null)
			{
				mJoinedConversation.EndJoin();
				mJoinedConversation = null;
			}
			if (PropActor != ObjectGuid.InvalidObjectGuid && mDestroyPropActorUponCleanup)
			{
				Simulator.DestroyObject(PropActor);
				PropActor = ObjectGuid.InvalidObjectGuid;
			}
			if (WatchPetBroadcaster != null)
			{
				WatchPetBroadcaster.Dispose();
				WatchPetBroadcaster = null;
			}
			if (mSmc != null)
			{
				mSmc.Dispose();
				mSmc = null;
			}
			if (mSpeechBalloon != null && actorValid)
			{
				Actor.ThoughtBalloonManager.KillBalloon(mSpeechBalloon);
				mSpeechBalloon = null;
			}
			if (mTargetBalloon != null && targetValid)
			{
				Target.ThoughtBalloonManager.KillBalloon(mTargetBalloon);
				mTargetBalloon = null;
			}
			if (mSocialStarted)
			{
				if (actorValid)
				{
					Actor.Motives.SetDecay(CommodityKind.Fun, mActorHadFunDecay);
					Actor.LookAtManager.EnableLookAts();
					Actor.SocialComponent.UpdateUI = true;
				}
				if (targetValid)
				{
					Target.Motives.SetDecay(CommodityKind.Fun, mTargetHadFunDecay);
					Target.LookAtManager.EnableLookAts();
					Target.SocialComponent.UpdateUI = true;
				}
				// Context buffs are applied only when both sims are valid, an effect rule was
				// chosen, and a relationship exists. The first switch keys on the rule's effect
				// commodity; the second keys on the relationship's current short-term commodity.
				if (actorValid && targetValid && mTargetEffect != null)
				{
					Relationship relationship = Relationship.Get(Actor, Target, false);
					if (relationship != null)
					{
						Target.CheckAndAddDislikesChildrenBuff(Actor);
						CommodityTypes commodityType = mTargetEffect.RHS.STEffectCommodity;
						switch (commodityType)
						{
						case CommodityTypes.Friendly:
						{
							// A Good actor comforts a target who is in a negative mood after a
							// friendly social.
							bool applies = Actor.TraitManager.HasElement(TraitNames.Good) && Target.MoodManager.IsInNegativeMood;
							if (applies)
							{
								Target.BuffManager.AddElement(BuffNames.Comforted, Origin.FromGoodSim);
							}
							break;
						}
						case CommodityTypes.Insulting:
						case CommodityTypes.Steamed:
						{
							bool applies = Target.HasTrait(TraitNames.Loser);
							if (applies)
							{
								Target.PlayReaction(ReactionTypes.Cry, ReactionSpeed.AfterInteraction);
							}
							break;
						}
						case CommodityTypes.Boring:
						{
							bool applies = relationship.STC.CurrentSTC == ShortTermContextTypes.Drab || relationship.STC.CurrentSTC == ShortTermContextTypes.InsufferablyTedious;
							if (applies)
							{
								// Each context buff clears the others first, so a sim holds at
								// most one of Bored, CreepedOut, Upset and HilariousConversation
								// from this path. They are added paused; UnpauseSocialContextBuffs
								// resumes them.
								RemoveSocialContextBuffs(Target);
								Target.BuffManager.AddElementPaused(BuffNames.Bored, Origin.FromSocialization);
							}
							break;
						}
						case CommodityTypes.Creepy:
						{
							bool applies = relationship.STC.CurrentCommodity == CommodityTypes.Creepy;
							if (applies)
							{
								RemoveSocialContextBuffs(Target);
								// Reuses an existing CreepedOut buff or adds one. Either way, it
								// records the actor as the creepy sim.
								ActorSystems.BuffCreepedOut.BuffInstanceCreepedOut buffInstanceCreepedOut = Target.BuffManager.GetElement(BuffNames.CreepedOut) as ActorSystems.BuffCreepedOut.BuffInstanceCreepedOut;
								if (buffInstanceCreepedOut == null)
								{
									Target.BuffManager.AddElementPaused(BuffNames.CreepedOut, Origin.FromSocialization);
									buffInstanceCreepedOut = (Target.BuffManager.GetElement(BuffNames.CreepedOut) as ActorSystems.BuffCreepedOut.BuffInstanceCreepedOut);
								}
								if (buffInstanceCreepedOut != null)
								{
									buffInstanceCreepedOut.mCreepySim = Actor.SimDescription;
								}
							}
							break;
						}
						case CommodityTypes.Funny:
						{
							bool applies = relationship.STC.CurrentSTC == ShortTermContextTypes.Hilarious;
							if (applies)
							{
								RemoveSocialContextBuffs(Actor);
								RemoveSocialContextBuffs(Target);
								Actor.BuffManager.AddElementPaused(BuffNames.HilariousConversation, Origin.FromSocialization);
								Target.BuffManager.AddElementPaused(BuffNames.HilariousConversation, Origin.FromSocialization);
							}
							break;
						}
						}
						// A mean short-term context in a high-class relationship upsets both sims.
						// Any other context removes Upset from both.
						switch (relationship.STC.CurrentCommodity)
						{
						case CommodityTypes.Insulting:
						case CommodityTypes.Steamed:
							if (LTRData.Get(relationship.LTR.CurrentLTR).RelationshipClass == LTRData.RelationshipClassification.High)
							{
								TestAddUpsetBuff(Actor);
								TestAddUpsetBuff(Target);
							}
							break;
						default:
							Actor.BuffManager.RemoveElement(BuffNames.Upset);
							Target.BuffManager.RemoveElement(BuffNames.Upset);
							break;
						}
					}
				}
			}
			base.Cleanup();
		}

		/// <summary>
		/// Clears competing context buffs, then adds a paused Upset unless the sim is Evil. Evil
		/// sims still lose their other context buffs.
		/// </summary>
		private void TestAddUpsetBuff(Sim sim)
		{
			RemoveSocialContextBuffs(sim);
			if (!sim.TraitManager.HasElement(TraitNames.Evil))
			{
				sim.BuffManager.AddElementPaused(BuffNames.Upset, Origin.FromSocialization);
			}
		}

		/// <summary>
		/// Applies post-update effects. First the chosen generic pet reject response plays, then
		/// the conversation updates if celebrity rules allow. Next the rule's procedural method
		/// runs through a delegate, called with actor, target, key, topic and this instance, and
		/// the unicorn follow-up is pushed.
		/// </summary>
		protected void CallProceduralEffectAfterUpdate()
		{
			Definition definition = InteractionDefinition as Definition;
			PlayGenericPetRejectResponses(mGenericPetRejectorStateChosen);
			if (Actor != null && !GameStates.IsGameShuttingDown && CelebrityManager.CanSocialize(Actor, Target, definition.ActionKey))
			{
				Conversation.UpdateSimAfterInteraction(Actor, Target, mTargetEffect);
			}
			if (mTargetEffect != null && mTargetEffect.RHS.ProceduralEffectAfterUpdate != null)
			{
				MethodInfo methodInfo = mTargetEffect.RHS.ProceduralEffectAfterUpdate;
				if (methodInfo != null)
				{
					// The stored MethodInfo is bound as a static ProceduralEffectDelegate. If the
					// cast fails, the procedure is skipped.
					if (Delegate.CreateDelegate(typeof(SocialRuleRHS.ProceduralEffectDelegate), methodInfo) is SocialRuleRHS.ProceduralEffectDelegate procedure)
					{
						procedure(Actor, Target, definition.ActionKey, definition.Topic, this);
					}
				}
				OccultUnicorn.PushNPCUnicornInteractionAfterSocial(Target, Actor, mTargetEffect);
			}
		}

		private void RemoveSocialContextBuffs(Sim actor)
		{
			actor.BuffManager.RemoveElement(BuffNames.Bored);
			actor.BuffManager.RemoveElement(BuffNames.CreepedOut);
			actor.BuffManager.RemoveElement(BuffNames.Upset);
			actor.BuffManager.RemoveElement(BuffNames.HilariousConversation);
		}

		/// <summary>
		/// Resumes the four context buffs that Cleanup adds in a paused state.
		/// </summary>
		public static void UnpauseSocialContextBuffs(Sim actor)
		{
			actor.BuffManager.UnpauseBuff(BuffNames.Bored);
			actor.BuffManager.UnpauseBuff(BuffNames.CreepedOut);
			actor.BuffManager.UnpauseBuff(BuffNames.Upset);
			actor.BuffManager.UnpauseBuff(BuffNames.HilariousConversation);
		}

		protected virtual void PreSocialLoop()
		{
		}

		protected virtual void PostSocialLoop()
		{
			if (PostLoopCallback != null)
			{
				PostLoopCallback(this);
			}
		}

		/// <summary>
		/// Returns the RunLoopCallback result when one is set; otherwise returns true so the loop
		/// continues.
		/// </summary>
		protected virtual bool RunSocialLoop()
		{
			if (RunLoopCallback != null)
			{
				return RunLoopCallback(this);
			}
			return true;
		}

		/// <summary>
		/// Builds candidates: favorites the actor has set (human pairs only), the fixed random
		/// topics, and the balloon names of main-menu topics that have a non-empty balloon. Returns
		/// one at random, or null when the list is empty.
		/// </summary>
		public static string ChooseChatTopic(Sim actor, Sim target)
		{
			List<string> list = new List<string>();
			if (actor.IsHuman && target.IsHuman)
			{
				if (actor.SimDescription.FavoriteColor != Color.Preset.None)
				{
					list.Add("Favorite Color");
				}
				if (actor.SimDescription.FavoriteMusic != FavoriteMusicType.None)
				{
					list.Add("Favorite Music");
				}
				if (actor.SimDescription.FavoriteFood != FavoriteFoodType.None)
				{
					list.Add("Favorite Food");
				}
				list.AddRange(sRandomTopics);
			}
			List<ActiveTopic> topicsForMainMenu = actor.SocialComponent.GetTopicsForMainMenu(target.SimDescription, null, false);
			foreach (ActiveTopic item in topicsForMainMenu)
			{
				if (item.Data.Balloon != null && item.Data.Balloon != "")
				{
					list.Add(item.Data.Balloon);
				}
			}
			string result = null;
			if (list.Count > 0)
			{
				result = RandomUtil.GetRandomObjectFromList(list);
			}
			return result;
		}

		/// <summary>
		/// Plays the social end to end. It joins the conversation, places the sims, pushes and
		/// syncs the target's SocialInteractionB, and runs animations. It then applies conversation
		/// and relationship effects. It returns cleanup_rel, which is true only when the
		/// conversation was updated after the animations.
		/// </summary>
		protected override bool Run()
		{
			// The LTR before the social, compared with the LTR after it for feedback headlines.
			LongTermRelationshipTypes longTermRelationship = Relationship.GetLongTermRelationship(Actor, Target);
			Definition definition = InteractionDefinition as Definition;
			SocialInteractionB last = null;
			AddExcitmentBuff();
			SetupPassiveText(definition);
			// Any jig other than the one-person jig counts as paired; paired socials have their
			// position and facing verified before animating.
			mbPairedSocial = (ActionData.SocialJig != SocialJig.SocialJigMedatorNames.SocialJigOnePerson);
			Actor.SocialComponent.ChatTopic = ChooseChatTopic(Actor, Target);
			Target.SocialComponent.ChatTopic = Actor.SocialComponent.ChatTopic;
			// Joining the target's conversation can be refused; a refusal cancels the social. A
			// successful join is ended in Cleanup.
			if (Target.Conversation != Actor.Conversation)
			{
				Conversation conversation = Target.Conversation;
				if (!conversation.BeginJoin(this))
				{
					Actor.AddExitReason(ExitReason.CanceledByScript);
					return false;
				}
				mJoinedConversation = conversation;
			}
			float socialDistance = GetSocialDistanceAndSetupJig();
			// A negative social distance is treated as a route failure.
			if (socialDistance < 0f)
			{
				Actor.AddExitReason(ExitReason.RouteFailed);
				return false;
			}
			if (SocialJig != null && ActionData != null)
			{
				SocialJig.SocialSupportsUmbrellas = ActionData.IsAllowedWhileCarryingUmbrella;
			}
			int socialCount = 0;
			bool cleanup_rel = false;
			Interactions.InteractionDefinition socialBDefinition;
			// Chooses the target's side by posture. A rider on a horse gets the mounted variant at
			// a fixed 1.5-unit radius. A human approaching a horse nobody rides as that human gets
			// the dismount variant. Everyone else gets the plain definition.
			if (Target.IsInRidingPosture && ActionData.AllowInteractionWithSimOnHorse)
			{
				socialBDefinition = new SocialInteractionB.SocialInteractionBWhileOnMountDefinition(ActionData.Key, mPassiveName, definition.AllowCarryChild);
				socialDistance = SocialComponent.sSocialRadius_1_5Unit;
			}
			else if (Actor.IsHuman && Target.IsHorse && !Target.IsBeingRiddenBy(Actor))
			{
				socialBDefinition = new SocialInteractionB.SocialInteractionBDismountRider(ActionData.Key, mPassiveName, definition.AllowCarryChild);
			}
			else
			{
				socialBDefinition = new SocialInteractionB.Definition(ActionData.Key, mPassiveName, definition.AllowCarryChild);
			}
			bool started;
			// When the actor rides the target, the paired social is pushed and synced in place
			// without routing. Clearing mbPairedSocial afterwards skips the alignment check.
			if (Actor.IsRiding(Target) && ActionData.SocialCanBeDoneToMounedHorse)
			{
				PushSocialB(socialBDefinition, socialDistance, false);
				started = StartSync(true);
				mbPairedSocial = false;
			}
			else
			{
				started = BeginSocialInteraction(socialBDefinition, mbPairedSocial, socialDistance, !Actor.IsRiding(Target));
			}
			if (started)
			{
				bool actorIsRidingTarget = Actor.IsRiding(Target);
				bool actorBeingRidden = Actor.IsInBeingRiddenPosture;
				bool targetBeingRidden = !actorIsRidingTarget && (Target.IsInBeingRiddenPosture || Target.IsInRidingPosture);
				#region PetStartleBehavior
				// A skittish pet the actor likes no more than the threshold may startle instead.
				// It hides, or bucks if a horse, loses liking, gives neutral feedback to both, and
				// the social is canceled.
				if (Target.HasTrait(TraitNames.SkittishPet))
				{
					Relationship relationship = Relationship.Get(Actor, Target, false);
					if (relationship != null && relationship.LTR.Liking <= PetStartleBehavior.kSkittishPetSocialStartleLTRThreshold && RandomUtil.RandomChance(PetStartleBehavior.kSkittishPetSocialStartleRandomChance))
					{
						PetStartleReactionType reactionType = ((!Target.IsHorse) ? PetStartleReactionType.Hide : PetStartleReactionType.OrneryBuck);
						PetStartleBehavior.StartlePet(Target, StartleType.RandomObject, Origin.FromRandomObjectStartle, Actor, true, reactionType);
						LongTermRelationshipTypes currentLTR = relationship.CurrentLTR;
						relationship.LTR.UpdateLiking(PetStartleBehavior.kSkittishPetSocialStartleLTRLoss);
						SocialComponent.SetSocialFeedback((CommodityTypes)0, Actor, false, 0, longTermRelationship, currentLTR);
						SocialComponent.SetSocialFeedback((CommodityTypes)0, Target, false, 0, longTermRelationship, currentLTR);
						Actor.AddExitReason(ExitReason.CanceledByScript);
						return false;
					}
				}
				#endregion
				// From here on Cleanup restores fun decay and look-ats and applies context buffs.
				mSocialStarted = true;
				bool funMotiveExit = ActionData.FunMotiveExit;
				UpdateFunDecayStatus(funMotiveExit);
				if (mbPairedSocial && !VerifyPositionAndAlignment(socialDistance))
				{
					return false;
				}
				RegisterActorsToImpassableRegion();
				Actor.EnterSocializingPosture(Target);
				AddMotiveArrow(CommodityKind.Social);
				// True when both sims are young adult or older, or both are younger.
				bool sameAgeGroup = Actor.SimDescription.YoungAdultOrAbove == Target.SimDescription.YoungAdultOrAbove;
				if (sameAgeGroup || ActionData.TurnOffLookAtsDuringSocial)
				{
					Actor.LookAtManager.DisableLookAts();
					Target.LookAtManager.DisableLookAts();
				}
				Actor.SocialComponent.UpdateUI = false;
				Target.SocialComponent.UpdateUI = false;
				// Yielding once lets the target's side settle before the conversation chooses the
				// rule and the target's current interaction is read.
				Simulator.Sleep(0u);
				UpdateConversationWhenSocialStarts(Actor, Target);
				// The target must now be running the paired SocialInteractionB; otherwise the
				// social ends.
				last = (Target.CurrentInteraction as SocialInteractionB);
				if (last == null)
				{
					return false;
				}
				PutAwayGlassIfNecessary();
				PutAwayMinorPetIfNecessary();
				PutAwayUmbrellaIfNecessary();
				mSmc = GetStateMachine();
				mCurrentStateMachine = mSmc;
				if (mSmc != null)
				{
					#region Socializing Animations
					// The exit state comes from the chosen rule. SetupAnimationParameters replaces
					// it with "social" for generic pet rejects.
					string exitState = mTargetEffect.RHS.JazzState;
					exitState = SetupAnimationParameters(actorIsRidingTarget, actorBeingRidden, targetBeingRidden, exitState);
					PostGetStateMachineCallback?.Invoke(this);
					Actor.OverlayComponent.UpdateInteractionFreeParts(ActionData.ActorFreeOverlayLevel);
					Target.OverlayComponent.UpdateInteractionFreeParts(ActionData.TargetFreeOverlayLevel);
					#endregion
					Actor.LookAtManager.SetInteractionLookAt(Target, Sim.LookAtPriorityForSocializingSim, LookAtJointFilter.Head | LookAtJointFilter.Neck);
					Target.LookAtManager.SetInteractionLookAt(Actor, Sim.LookAtPriorityForSocializingSim, LookAtJointFilter.Head | LookAtJointFilter.Neck);
					BeginCommodityUpdates();
					Actor.CheckAndAddDislikesChildrenBuff(Target);
					Target.CheckAndAddDislikesChildrenBuff(Actor);
					ReactionBroadcaster reactionBroadcaster = null;
					// Any jealousy level other than zero broadcasts to onlookers so they can react
					// to the social. Levels above Low also send cheating events immediately.
					if (ActionData.JealousyLevel != 0)
					{
						reactionBroadcaster = new ReactionBroadcaster(Actor, Conversation.ReactToSocialParams, ReactToSocialCallback);
						if (ActionData.JealousyLevel != JealousyLevel.Low)
						{
							SocialComponent.SendCheatingEvents(Actor, Target, mTargetEffect.LHS.IsSocialAccepted());
						}
					}
					// A rejected or negative outcome gives the target a fresh chat topic.
					if (!CommodityData.Get(mTargetEffect.LHS.STEffectCommodity).mIsPositive)
					{
						Target.SocialComponent.ChatTopic = ChooseChatTopic(Actor, Target);
					}
					// Only when the EP11 pack is installed. Each sim whose previous posture
					// carries a holo pet gets its active home-base disc set to show the social's
					// emotion. Discs left in the array are reset after the social.
					IHoloDisc[] holoDiscs = new IHoloDisc[2];
					if (GameUtils.IsInstalled(ProductVersion.EP11))
					{
						for (int i = 0; i < 2; i++)
						{
							Sim sim = (i == 0) ? Actor : Target;
							if (sim.Posture?.PreviousPosture is ICarryingHoloPetPosture holoPetPosture)
							{
								holoDiscs[i] = holoPetPosture.GetHomeBase();
								if (holoDiscs[i] != null)
								{
									if (holoDiscs[i].IsActive())
									{
										holoDiscs[i].SetEmotionOverride(mTargetEffect.LHS.STEffectCommodity);
									}
									else
									{
										holoDiscs[i] = null;
									}
								}
							}
						}
					}
					// Looping path: init state, optional loop state, the loop itself, then the
					// exit state. Without a loop state, or when IgnoreLoopState is set, only the
					// exit state plays.
					if (!IgnoreLoopState && ActionData.HasLoopState)
					{
						PreSocialLoop();

						if (!Actor.HasExitReason(ExitReason.SocializingFailed))
						{
							mSpeechBalloon = CreateSpeechBalloon(ActionData.Key, Actor, Target, definition.Topic);
							RequestStateForActors("init", actorBeingRidden, targetBeingRidden);
							MakeThirdPartiesRespond();
						}

						// Fun-exit socials start with one pass past the first; the loop counter
						// then advances only when a fun exit check passes.
						mNumLoops = 1;
						if (funMotiveExit)
						{
							last.FunExit = true;
							AddMotiveDelta(CommodityKind.Fun, ActionData.FunMotiveDeltaPerHour);
							Target.CurrentInteraction.AddMotiveDelta(CommodityKind.Fun, ActionData.FunMotiveDeltaPerHour);
						}
						else
						{
							// Other socials pick a loop count from MinNumLoops..MaxNumLoops. When
							// the outcome commodity differs from the intended one, -1 makes the
							// loop skip entirely.
							mNumLoops = RandomUtil.GetInt(ActionData.MinNumLoops, ActionData.MaxNumLoops);
							if (mTargetEffect.LHS.STEffectCommodity != mTargetEffect.LHS.IntendedCommodity)
							{
								mNumLoops = -1;
							}
						}
						string loopState = ActionData.LoopState;
						// With a loop count set and a loop state named, the loop state is
						// requested once up front, unless the loop callback asks to stop.
						if (mNumLoops != -1 && !string.IsNullOrEmpty(loopState))
						{
							bool continueSocial = RunSocialLoop();
							if (continueSocial)
							{
								RequestStateForActors(loopState, actorBeingRidden, targetBeingRidden);
							}
						}

						#region Loop
						bool switchBalloons = false;
						// Runs mNumLoops+1 passes when not fun-based. For example, mNumLoops 2
						// gives passes at j = 0, 1 and 2, and -1 gives none. Each pass swaps
						// balloons, requests the loop state and waits for it to be entered.
						for (int j = 0; j <= mNumLoops; )
						{
							bool continueSocial = RunSocialLoop();
							if (!continueSocial || Actor.HasExitReason(ExitReason.SocializingFailed))
							{
								break;
							}
							// Socials that reverse after each loop alternate the roles. On odd
							// passes the target speaks with a listener balloon and plays "x"; on
							// even passes the actor speaks again.
							if (ActionData.ReverseAfterLoop)
							{
								if (switchBalloons)
								{
									if (mTargetBalloon != null)
									{
										Target.ThoughtBalloonManager.KillBalloon(mTargetBalloon);
									}

									if (mSpeechBalloon != null)
									{
										Actor.ThoughtBalloonManager.KillBalloon(mSpeechBalloon);
									}

									mTargetBalloon = CreateListenerSpeechBalloon(ActionData.Key, Target, Actor, definition.Topic);
									SetActorsAndParameters(mSmc, Target, Actor);
								}
								else
								{
									if (mSpeechBalloon != null)
									{
										Actor.ThoughtBalloonManager.KillBalloon(mSpeechBalloon);
									}

									if (mTargetBalloon != null)
									{
										Target.ThoughtBalloonManager.KillBalloon(mTargetBalloon);
									}

									mSpeechBalloon = CreateSpeechBalloon(ActionData.Key, Actor, Target, definition.Topic);
									SetActorsAndParameters(mSmc, Actor, Target);
								}
							}
							else
							{
								if (mSpeechBalloon != null)
								{
									Actor.ThoughtBalloonManager.KillBalloon(mSpeechBalloon);
								}
								if (mTargetBalloon != null)
								{
									Target.ThoughtBalloonManager.KillBalloon(mTargetBalloon);
								}
								mSpeechBalloon = CreateSpeechBalloon(ActionData.Key, Actor, Target, definition.Topic);
							}
							// The one-shot handler sets mRequestFinished when the loop state is
							// entered. The wait also ends if socializing fails.
							mRequestFinished = false;
							mSmc.AddOneShotStateEnteredEventHandler(loopState, RequestFinished);
							mSmc.RequestState(false, null, loopState, (DriverRequestFlags)256);
							while (!mRequestFinished && !Actor.HasExitReason(ExitReason.SocializingFailed))
							{
								Simulator.Sleep(0u);
							}
							socialCount++;
							// For fun-exit socials, only passes after which either sim passes its
							// fun exit check move the counter, so the loop runs until that happens
							// enough times.
							if (funMotiveExit)
							{
								if (Actor.Motives.FunExitCheck(this, true, Autonomous) || Target.Motives.FunExitCheck(this, true, Autonomous))
								{
									j++;
								}
							}
							else
							{
								j++;
							}
							switchBalloons = !switchBalloons;
						}
						#endregion

						PostSocialLoop();
						// The exit state is requested only while the target still runs the linked
						// interaction. If the last loop request never finished, it is forced with
						// different driver flags.
						if (Target.CurrentInteraction == LinkedInteractionInstance)
						{
							if (mRequestFinished)
							{
								mSmc.RequestState(null, exitState);
							}
							else
							{
								mSmc.RequestState(true, null, exitState, (DriverRequestFlags)5);
							}
						}
					}
					else if (!Actor.HasExitReason(ExitReason.SocializingFailed))
					{
						MakeThirdPartiesRespond();
						mSpeechBalloon = CreateSpeechBalloon(ActionData.Key, Actor, Target, definition.Topic);
						RequestStateForActors(exitState, actorBeingRidden, targetBeingRidden);
						socialCount++;
					}
					Actor.AddExitReason(ExitReason.Finished);
					CopyExitReasonToLinkedInteraction();
					// Applies the rule's end stances once animation is done.
					Actor.SocialComponent.SetStance(mTargetEffect.RHS.EndStanceX);
					Target.SocialComponent.SetStance(mTargetEffect.RHS.EndStanceY);
					LongTermRelationshipTypes currentLongTermRelationship = Relationship.GetLongTermRelationship(Actor, Target);
					Actor.SocialComponent.UpdateUI = true;
					Target.SocialComponent.UpdateUI = true;
					// Conversation effects and feedback apply only when socializing did not fail.
					// That also decides whether EndCommodityUpdates keeps relationship changes.
					if (!Actor.HasExitReason(ExitReason.SocializingFailed))
					{
						UpdateConversationAfterSocialAnimationFinished(Actor, Target, definition.ActionKey, definition.Topic, mTargetEffect, longTermRelationship, currentLongTermRelationship);
						cleanup_rel = true;
					}
					else
					{
						cleanup_rel = false;
					}
					#region Insults for Evil Mastermind statue
					// Hashes the action key and compares it with each insult hash. The first match
					// records an insult on Charisma; the skill is added if missing.
					uint actionHash = ResourceUtils.HashString32(definition.ActionKey);
					for (int k = 0; k < kAcceptableInsults.Length; k++)
					{
						if (actionHash == kAcceptableInsults[k])
						{
							Skills.Charisma charismaStats = Actor.SkillManager.AddElement(SkillNames.Charisma) as Skills.Charisma;
							charismaStats.DidInsult();
							break;
						}
					}
					#endregion
					Actor.CheckAndAddDislikesChildrenBuff(Target);
					Target.CheckAndAddDislikesChildrenBuff(Actor);
					Actor.CheckForPetSpreadingFleas(Target);
					Target.CheckForPetSpreadingFleas(Actor);
					EndCommodityUpdates(cleanup_rel);
					reactionBroadcaster?.Dispose();
					Actor.LookAtManager.ClearInteractionLookAt();
					Target.LookAtManager.ClearInteractionLookAt();
					// Social events are sent in both directions, plus one lot-scoped event per
					// sim.
					EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, Actor, Target, this));
					EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, Target, Actor, this));
					EventTracker.SendEvent(EventTypeId.kSocialInteraction, Actor, Actor.LotCurrent);
					EventTracker.SendEvent(EventTypeId.kSocialInteraction, Target, Target.LotCurrent);
					// Mean outcomes (Insulting or Steamed) also send did-mean and received-mean
					// events.
					if (TargetEffect != null && TargetEffect.RHS != null)
					{
						CommodityTypes commodityTypes = TargetEffect.RHS.STEffectCommodity;
						if (commodityTypes == CommodityTypes.Insulting || commodityTypes == CommodityTypes.Steamed)
						{
							EventTracker.SendEvent(EventTypeId.kDidMeanSocial, Actor, Target);
							EventTracker.SendEvent(EventTypeId.kRecievedMeanSocial, Target, Actor);
						}
					}
					IHoloDisc[] array2 = holoDiscs;
					foreach (IHoloDisc disc in array2)
					{
						disc?.SetEmotionOverride(CommodityTypes.Undefined);
					}
				}
				// Waits for the paired interaction to finish syncing before effects are applied.
				WaitForSyncComplete();
			}
			else
			{
				// Failure to start: the actor leaves the conversation, a route failure is recorded
				// if no exit reason exists, and the reason is shared with the linked interaction.
				// In a group conversation the actor routes away unless the target is snubbing it.
				bool wasInGroupConversation = (Actor.SocialComponent.Conversation != null && Actor.SocialComponent.Conversation.NumMembers > 2) || Target.SocialComponent.Conversation != null;
				Actor.SocialComponent.LeaveConversation();
				if (Actor.HasNoExitReason())
				{
					Actor.AddExitReason(ExitReason.RouteFailed);
				}
				CopyExitReasonToLinkedInteraction();
				if (wasInGroupConversation && !SnubManager.IsSnubbing(Target, Actor.SimDescription))
				{
					Actor.RouteAway(kSocialRouteRadiusMax, kSocialRouteRadiusMax);
				}
			}
			{
				// Relationship effects run if the conversation was updated or at least one
				// animation pass played. On route failure both are false and nothing is applied.
				// Get with create=true gives none for a target disposed mid-chat (a temporary copy):
				// then nothing is applied.
				if (cleanup_rel || socialCount > 0)
				{
					// Passing true creates the relationship when none exists yet.
					Relationship relationship2 = Relationship.Get(Actor, Target, true);
					if (relationship2 == null)
					{
						return cleanup_rel;
					}
					relationship2.CalculateAttractionScore();
					// The rule can add and remove interaction bits on the LTR; zero means no
					// change.
					if (mTargetEffect.RHS.InteractionBitsAdded != 0)
					{
						relationship2.LTR.AddInteractionBit(mTargetEffect.RHS.InteractionBitsAdded);
					}
					if (mTargetEffect.RHS.InteractionBitsRemoved != 0)
					{
						relationship2.LTR.RemoveInteractionBit(mTargetEffect.RHS.InteractionBitsRemoved);
					}
					// Runs the rule's procedural effect after the relationship has been touched.
					CallProceduralEffectAfterUpdate();
					Conversation conversation2 = Actor.SocialComponent.Conversation;
					if (conversation2 != null)
					{
						// Each social played uses up one of the conversation's socials left before
						// sims consider leaving autonomously.
						conversation2.NumSocialsLeftInConversationBeforeSimsConsiderAutonomouslyLeaving--;
						// A paired social in a group of more than two sends every other member
						// away. The member list is copied first because leaving changes it.
						if (mbPairedSocial && conversation2.NumMembers > 2)
						{
							List<Sim> copyMembers = new List<Sim>(conversation2.Members);
							foreach (Sim member in copyMembers)
							{
								if (member != Actor && member != Target)
								{
									member.SocialComponent.LeaveConversation();
									member.RouteAway(kSocialRouteRadiusMax, kSocialRouteRadiusMax);
								}
							}
						}
					}
					// CoffeeBreath on the actor disgusts the target for any social.
					if (Actor.BuffManager.HasElement(BuffNames.CoffeeBreath))
					{
						Target.BuffManager.AddElement(BuffNames.Disgusted, Origin.FromCoffeeBreath);
					}
					// Romantic socials carry garlic effects to vampires and may spread germs. Only
					// one direction spreads germs, checking the target first. They also update PDA
					// romance visibility and may end a date held with someone else.
					if (ActionData.IsRomantic)
					{
						if (Actor.SimDescription.IsVampire && Target.BuffManager.HasElement(BuffNames.GarlicBreath))
						{
							OccultVampire.GarlicEffects(Actor, Origin.FromEatingGarlic);
						}
						if (Target.SimDescription.IsVampire && Actor.BuffManager.HasElement(BuffNames.GarlicBreath))
						{
							OccultVampire.GarlicEffects(Target, Origin.FromEatingGarlic);
						}
						if (Target.BuffManager.HasElement(BuffNames.Germy))
						{
							HealthManager healthManager = Actor.SimDescription.HealthManager;
							healthManager?.PossibleRomanticContagion();
						}
						else if (Actor.BuffManager.HasElement(BuffNames.Germy))
						{
							HealthManager healthManager2 = Target.SimDescription.HealthManager;
							healthManager2?.PossibleRomanticContagion();
						}

						relationship2.UpdateRomanceVisibilityForPdaIfNecessary(Actor, Target, ActionData.JealousyLevel);
						GroupingSituation.EndDateIfPdaIsNotWithDatingSim(Actor, Target);
					}
				}
				return cleanup_rel;
			}
		}

		/// <summary>
		/// Requests the same state for every role in use: the ridden actor's mount "z" and the
		/// target-side "w" first, then "x", then "y". Only the last request passes true as its
		/// first argument.
		/// </summary>
		public void RequestStateForActors(string stateName, bool actorIsRidden, bool targetIsRidden)
		{
			if (actorIsRidden)
			{
				mSmc.RequestState(false, "z", stateName);
			}
			if (targetIsRidden)
			{
				mSmc.RequestState(false, "w", stateName);
			}
			mSmc.RequestState(false, "x", stateName);
			mSmc.RequestState(true, "y", stateName);
		}

		private bool mRequestFinished;

		/// <summary>
		/// Event handler added as a one-shot in the loop; it marks the loop state as entered.
		/// </summary>
		private void RequestFinished(StateMachineClient smc, IEvent evt)
		{
			mRequestFinished = true;
		}

		/// <summary>
		/// Called for onlookers near a broadcasting social. The onlooker, if not one of the pair,
		/// is checked for catching the broadcaster cheating. When that fails and this instance's
		/// rule was accepted, the reverse pair is checked too.
		/// </summary>
		public void ReactToSocialCallback(Sim s, ReactionBroadcaster rb)
		{
			Sim broadcaster = rb.BroadcastingObject as Sim;
			if (broadcaster.CurrentInteraction != null)
			{
				SocialInteractionA socialInteractionA = broadcaster.CurrentInteraction as SocialInteractionA;
				if (socialInteractionA != null)
				{
					ActionData actionData = ActionData.Get((socialInteractionA.InteractionDefinition as Definition).ActionKey);
					Sim broadcasterTarget = broadcaster.CurrentInteraction.Target as Sim;
					if (s != broadcaster && s != broadcasterTarget)
					{
						bool cheatingDetected = SocialComponent.CheckCheating(s, broadcaster, broadcasterTarget, actionData.JealousyLevel);
						if (!cheatingDetected && mTargetEffect.LHS.IsSocialAccepted())
						{
							SocialComponent.CheckCheating(s, broadcasterTarget, broadcaster, actionData.JealousyLevel);
						}
					}
				}
			}
		}

		/// <summary>
		/// A snub can interrupt the social right after it begins; that makes this return false.
		/// </summary>
		protected override bool OnBeginSocialInteractionDone()
		{
			return !SnubManager.InterruptSocial(this);
		}

		/// <summary>
		/// Sends feedback for one sim. A human pair gives BotToBot, SimToSim or SimToBot depending
		/// on how many are bots; two pets give PetToPet; any other mix stays SimToPet. Wild animals
		/// get no feedback. A funny social also counts a joke told for the actor.
		/// </summary>
		public void SetSocialFeedback(SocialRule effect, Sim sim, LongTermRelationshipTypes previousLTR, LongTermRelationshipTypes currentLTR)
		{
			if (Actor.IsWildAnimal || Target.IsWildAnimal)
			{
				return;
			}
			HeadlineType headlineType = HeadlineType.SimToPet;
			if (Actor.IsHuman && Target.IsHuman)
			{
				headlineType = ((Actor.IsEP11Bot && Target.IsEP11Bot) ? HeadlineType.BotToBot : ((!Actor.IsEP11Bot && !Target.IsEP11Bot) ? HeadlineType.SimToSim : HeadlineType.SimToBot));
			}
			else if (Actor.IsPet && Target.IsPet)
			{
				headlineType = HeadlineType.PetToPet;
			}
			SocialComponent.SetSocialFeedback(effect.LHS.STEffectCommodity, sim, effect.ResultingResponsePositive, effect.LHS.LTROverride, previousLTR, currentLTR, headlineType);
			if (Actor == sim && effect.LHS.STEffectCommodity == CommodityTypes.Funny)
			{
				Actor.SimDescription.CharismaStats.JokeTold(Actor);
			}
		}

		/// <summary>
		/// Speaker balloon: short, no cooldown, axis chosen automatically. The listener version
		/// below differs only in its final flag.
		/// </summary>
		protected virtual ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
		{
			return actor.CreateSpeechBalloon(actionKey, target, topic, ThoughtBalloonDuration.Short, ThoughtBalloonCooldown.None, ThoughtBalloonAxis.kAutoSelect, false);
		}

		protected virtual ThoughtBalloonManager.BalloonData CreateListenerSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic)
		{
			return actor.CreateSpeechBalloon(actionKey, target, topic, ThoughtBalloonDuration.Short, ThoughtBalloonCooldown.None, ThoughtBalloonAxis.kAutoSelect, true);
		}

		/// <summary>
		/// Shows a high-priority speech balloon with no cooldown over the actor and returns it so
		/// the caller can remove it.
		/// </summary>
		public ThoughtBalloonManager.BalloonData CreateAndShowSpeechBalloon(ThumbnailKey key)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(key);
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			balloonData.mPriority = ThoughtBalloonPriority.High;
			balloonData.mCoolDown = ThoughtBalloonCooldown.None;
			Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
			return balloonData;
		}

		public ThoughtBalloonManager.BalloonData CreateAndShowSpeechBalloon(string iconName)
		{
			ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(iconName);
			balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
			balloonData.mPriority = ThoughtBalloonPriority.High;
			balloonData.mCoolDown = ThoughtBalloonCooldown.None;
			Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
			return balloonData;
		}

		/// <summary>
		/// Calls to this method are only compiled when EA_DEBUG or EA_DEBUG_RELEASE is defined.
		/// </summary>
		[Conditional("EA_DEBUG"), Conditional("EA_DEBUG_RELEASE")]
		private void LogSocial(string socialName)
		{
			Actor.LogDebugOutput(Actor.Name, "Socializing", "Interaction", "Starting SocializingA", "");
			Target.LogDebugOutput(Target.Name, "Socializing", "Interaction", "Starting SocializingA", "");
		}

		/// <summary>
		/// An Excitable actor may become Excited when a random roll succeeds, but only toward a
		/// friend or romantic partner and only outside a negative short-term context. The origin
		/// differs for romantic partners.
		/// </summary>
		private void AddExcitmentBuff()
		{
			if (Actor.TraitManager.HasElement(TraitNames.Excitable) && RandomUtil.RandomChance01(TraitTuning.ExcitableTraitSimChanceOfBuff))
			{
				Relationship relationship = Relationship.Get(Actor, Target, true);
				if (!(relationship.AreFriends() || relationship.AreRomantic()))
				{
					return;
				}
				if (!relationship.STC.InNegativeContext)
				{
					Origin origin = (!relationship.AreRomantic()) ? Origin.FromExciteSocializing2 : Origin.FromExciteSocializing;
					Actor.BuffManager.AddElement(BuffNames.Excited, origin);
				}
			}
		}

		/// <summary>
		/// Fills the passive name shown on the target's side. GetName is tried first and falls back
		/// to ActionData.GetPassiveText, which counts as already localized. An unlocalized result
		/// is localized with the target's gender.
		/// </summary>
		protected void SetupPassiveText(Definition definition)
		{
			if (mPassiveName == null)
			{
				SimDescription parameter = null;
				if (definition.Topic != null)
				{
					parameter = definition.Topic.Parameter;
				}
				ActionData.GetName(Actor, Target, parameter, ref mPassiveName, ref mPassiveNameLocalized);
				if (mPassiveName == null)
				{
					mPassiveName = ActionData.GetPassiveText(Actor, Target);
					mPassiveNameLocalized = true;
				}
			}
			if (!mPassiveNameLocalized)
			{
				mPassiveName = Localization.LocalizeString(Target.IsFemale, mPassiveName);
			}
		}

		/// <summary>
		/// Returns the social distance and may create a jig. Fixed jig types give fixed radii. The
		/// growl jig uses 1.2 only for two adult full-size dogs and always marks the social
		/// unpaired. Umbrellas may widen the distance, and a jig is created only when
		/// ShouldForceCreateJig says so.
		/// </summary>
		protected virtual float GetSocialDistanceAndSetupJig()
		{
			string jigName = null;
			ProductVersion supportedVersion = ProductVersion.BaseGame;
			float result;
			switch (ActionData.SocialJig)
			{
			case SocialJig.SocialJigMedatorNames.SocialJigOnePerson:
			case SocialJig.SocialJigMedatorNames.SocialJigTwoPerson:
				result = Target.GetSocialRadiusWith(Actor);
				break;
			case SocialJig.SocialJigMedatorNames.SocialJigTwoPerson_1Unit:
				result = 1f;
				break;
			case SocialJig.SocialJigMedatorNames.SocialJigTwoPerson_1_25Unit:
				result = 1.25f;
				break;
			case SocialJig.SocialJigMedatorNames.SocialJigTwoPerson_1_68Unit:
				result = 1.68f;
				break;
			case SocialJig.SocialJigMedatorNames.SocialJigTwoPerson_Dog_GrowlJig:
				if (Actor.IsFullSizeDog && Target.IsFullSizeDog && Actor.SimDescription.AdultOrAbove && Target.SimDescription.AdultOrAbove)
				{
					jigName = "SocialJigTwoPerson_1_25Unit";
					supportedVersion = ProductVersion.BaseGame;
					result = 1.2f;
				}
				else
				{
					result = Target.GetSocialRadiusWith(Actor);
				}
				// Clearing mbPairedSocial here overrides the value Run set, so growl socials skip
				// the position and facing verification.
				mbPairedSocial = false;
				break;
			case SocialJig.SocialJigMedatorNames.UnderwaterSocial_Jig:
				supportedVersion = ProductVersion.EP10;
				jigName = "UnderwaterSocial_Jig";
				result = 1.5f;
				break;
			default:
				result = Target.GetSocialRadiusWith(Actor);
				break;
			}
			if (ActionData.IsAllowedWhileCarryingUmbrella)
			{
				result = Umbrella.IncreaseSocialDistanceIfHoldingUmbrellas(Actor, Target, result);
			}
			// Jig source in priority order: a name chosen by the switch, then the ActionData's jig
			// name and version, then a two-person jig built for the computed distance. The
			// participants are registered on whichever jig results.
			if (ShouldForceCreateJig())
			{
				if (!string.IsNullOrEmpty(jigName))
				{
					SocialJig = GlobalFunctions.CreateObjectOutOfWorld(jigName, supportedVersion) as SocialJig;
				}
				else if (!string.IsNullOrEmpty(ActionData.JigMedatorName))
				{
					SocialJig = (GlobalFunctions.CreateObjectOutOfWorld(ActionData.JigMedatorName, ActionData.JigDataVersion) as SocialJig);
					string jigMedatorName = ActionData.JigMedatorName;
					// This jig name forces a distance of 1.134 regardless of the earlier result.
					if (jigMedatorName != null && jigMedatorName == "lifeguardFakeInjury_jig")
					{
						result = 1.134f;
					}
				}
				else
				{
					SocialJig = SocialJigTwoPerson.CreateJigForTwoPersonSocial(Actor, Target, result);
				}
				SocialJig.RegisterParticipants(Actor, Target);
			}
			return result;
		}

		/// <summary>
		/// Order matters. A target on horseback, for a social allowed with mounted sims, never
		/// forces a jig, even when ForceCreateJig is set. Otherwise the flag, any horse, or an
		/// adult full-size dog forces one.
		/// </summary>
		private bool ShouldForceCreateJig()
		{
			ActionData actionData = ActionData;
			if (actionData.AllowInteractionWithSimOnHorse && Target.IsInRidingPosture)
			{
				return false;
			}
			if (actionData.ForceCreateJig)
			{
				return true;
			}
			if (Actor.IsHorse || Target.IsHorse)
			{
				return true;
			}
			if (Actor.IsFullSizeDog && Actor.SimDescription.AdultOrAbove)
			{
				return true;
			}
			if (Target.IsFullSizeDog && Target.SimDescription.AdultOrAbove)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Captures each sim's current fun decay so Cleanup can restore it. A missing Fun motive is
		/// recorded as no decay. Non-fun-exit socials freeze fun decay for their duration.
		/// </summary>
		private void UpdateFunDecayStatus(bool funMotiveExit)
		{
			Motive motive = Actor.Motives.GetMotive(CommodityKind.Fun);
			mActorHadFunDecay = ((motive != null) ? motive.HasDecay : false);
			motive = Target.Motives.GetMotive(CommodityKind.Fun);
			mTargetHadFunDecay = ((motive != null) ? motive.HasDecay : false);
			if (!funMotiveExit)
			{
				Actor.Motives.SetDecay(CommodityKind.Fun, false);
				Target.Motives.SetDecay(CommodityKind.Fun, false);
			}
		}

		/// <summary>
		/// Both sims must face exactly opposite ways (forward dot product within 0.001 of -1). They
		/// must also be on the same level, within 0.133 in height, and a horizontal distance within
		/// 0.002 of socialDistance. For example, 1.251 passes for a 1.25 jig while 1.253 fails.
		/// </summary>
		private bool VerifyPositionAndAlignment(float socialDistance)
		{
			Vector3 forwardVector = Actor.ForwardVector;
			Vector3 forwardVector2 = Target.ForwardVector;
			float dotProduct = forwardVector.x * forwardVector2.x + forwardVector.y * forwardVector2.y + forwardVector.z * forwardVector2.z;
			bool misplaced = false;
			if (!MathUtils.IsSimilar(dotProduct, -1f, 0.001f))
			{
				misplaced = true;
			}
			if (!misplaced)
			{
				float maxHeightDifference = 0.133f;
				Vector3 vector = Actor.Position - Target.Position;
				float heightDifference = Math.Abs(vector.y);
				vector.y = 0f;
				if (Actor.Level != Target.Level || heightDifference > maxHeightDifference || !MathUtils.IsSimilar(vector.Length(), socialDistance, 0.002f))
				{
					misplaced = true;
				}
			}
			// On a mismatch a route failure is recorded unless another reason exists. It is shared
			// with the linked interaction, the actor leaves the conversation, and the failure
			// balloon plays only for route failures.
			if (misplaced)
			{
				if (Actor.HasNoExitReason())
				{
					Actor.AddExitReason(ExitReason.RouteFailed);
				}
				CopyExitReasonToLinkedInteraction();
				Actor.SocialComponent.LeaveConversation();
				if (Actor.HasExitReason(ExitReason.RouteFailed))
				{
					Actor.PlayRouteFailure(Target.GetThoughtBalloonThumbnailKey());
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Resets the impassable region to just the two sims and rebuilds its footprint.
		/// </summary>
		private void RegisterActorsToImpassableRegion()
		{
			mImpassableRegion.ClearMembers();
			mImpassableRegion.AddMember(Actor);
			mImpassableRegion.AddMember(Target);
			mImpassableRegion.UpdateFootprint();
		}

		/// <summary>
		/// Reads the cached mActionData. Glasses are put away only when the carry posture sits
		/// beneath the current posture.
		/// </summary>
		private void PutAwayGlassIfNecessary()
		{
			if (mActionData != null && !mActionData.IsAllowedWhileHoldingADrink)
			{
				IGlass glass = Actor.GetObjectInRightHand() as IGlass;
				if (glass != null && Actor.Posture.PreviousPosture is SimCarryingObjectPosture)
				{
					glass.PutGlassAway();
				}
				glass = (Target.GetObjectInRightHand() as IGlass);
				if (glass != null && Target.Posture.PreviousPosture is SimCarryingObjectPosture)
				{
					glass.PutGlassAway();
				}
			}
		}

		private void PutAwayUmbrellaIfNecessary()
		{
			bool umbrellaDisallowed = mActionData != null && !mActionData.IsAllowedWhileCarryingUmbrella;
			if (umbrellaDisallowed)
			{
				Umbrella.PopUmbrellaPostureIfNecessary(Actor, false);
				Umbrella.PopUmbrellaPostureIfNecessary(Target, false);
			}
		}

		/// <summary>
		/// After stowing a carried minor pet, clearing PreviousPosture stops the carry posture from
		/// being resumed.
		/// </summary>
		private void PutAwayMinorPetIfNecessary()
		{
			if (mActionData != null && mActionData.DisallowWhileCarryingMinorPet)
			{
				if (Actor.Posture.PreviousPosture is MinorPetCarryPosture minorPetCarryPosture && minorPetCarryPosture.Container is MinorPet minorPet)
				{
					minorPet.PutPetInInventory(Actor, minorPetCarryPosture.CurrentStateMachine);
					Actor.Posture.PreviousPosture = null;
				}
				if (Target.Posture.PreviousPosture is MinorPetCarryPosture minorPetCarryPosture2 && minorPetCarryPosture2.Container is MinorPet minorPet2)
				{
					minorPet2.PutPetInInventory(Target, minorPetCarryPosture2.CurrentStateMachine);
					Target.Posture.PreviousPosture = null;
				}
			}
		}

		/// <summary>
		/// Sets the animation parameters from the rule. A rider on the target uses rider and horse
		/// animations. Otherwise X and Y are set, with Z and W for ridden sims. Generic pet rejects
		/// pick their own state, switch the exit state to "social" and drop the loop.
		/// </summary>
		private string SetupAnimationParameters(bool actorIsRidingTarget, bool actorBeingRidden, bool targetBeingRidden, string exitState)
		{
			if (!mTargetEffect.RHS.UseGenericPetReject)
			{
				if (actorIsRidingTarget)
				{
					mSmc.SetParameter("AnimX", mTargetEffect.RHS.AnimRider);
					mSmc.SetParameter("AnimY", mTargetEffect.RHS.AnimHorse);
					return exitState;
				}
				mSmc.SetParameter("AnimX", mTargetEffect.RHS.AnimX);
				mSmc.SetParameter("AnimY", mTargetEffect.RHS.AnimY);
				if (actorBeingRidden)
				{
					mSmc.SetParameter("AnimZ", mTargetEffect.RHS.AnimZ);
				}
				if (targetBeingRidden)
				{
					mSmc.SetParameter("AnimW", mTargetEffect.RHS.AnimW);
				}
				return exitState;
			}
			exitState = "social";
			GetGenericPetRejectStateName(mSmc, out mGenericPetRejectorStateChosen);
			IgnoreLoopState = true;
			return exitState;
		}

		/// <summary>
		/// Moves both sims to the start stances, waiting kStanceTransitionSleepTicks when the actor
		/// changed stance. It then acquires the jazz graph (the generic graph at the EP5 version
		/// for pet rejects) and binds the roles before entering x, y and any mount roles.
		/// </summary>
		public StateMachineClient GetStateMachine()
		{
			StateMachineClient result = null;
			ActionData actionData = ActionData.Get(mTargetEffect.RHS.Key);
			ProductVersion productVersion = actionData.ProductVersion;
			// In these two fight socials, the target does not animate into its stance when it is
			// already in StartStanceY.
			bool fightSocial = actionData.Key == "Fight!" || actionData.Key == "Give Sim what for";
			bool animateTarget = !fightSocial || Target.SocialComponent.Stance != actionData.StartStanceY;
			bool changedStance = Actor.SocialComponent.GoToStance(animateTarget, actionData.StartStanceX);
			Target.SocialComponent.GoToStance(false, actionData.StartStanceY);
			if (changedStance)
			{
				Simulator.Sleep((uint)kStanceTransitionSleepTicks);
			}
			if (!mTargetEffect.RHS.UseGenericPetReject)
			{
				result = StateMachineClient.Acquire(Simulator.CurrentTask, actionData.GetJazzGraph(Actor, Target));
			}
			else
			{
				result = StateMachineClient.Acquire(Simulator.CurrentTask, "social_generic");
				productVersion = ProductVersion.EP5;
			}
			if (result != null)
			{
				#region Future Sim animations
				uint actionHash = ResourceUtils.HashString32(((Definition)InteractionDefinition).ActionKey);
				for (int i = 0; i < kFutureSocialNameHashes.Length; i++)
				{
					if (actionHash != kFutureSocialNameHashes[i])
					{
						continue;
					}
					result.AddInterest(TraitNames.FutureSim);
					break;
				}
				#endregion
				result.SetProductVersion(productVersion);
				if (ActorWinsFight)
				{
					SetActorsAndParameters(result, Actor, Target);
				}
				else
				{
					SetActorsAndParameters(result, Target, Actor);
				}
				// A target riding a horse other than the actor makes that horse role "y" and the
				// rider role "w".
				RidingPosture ridingPosture = Target.RidingPosture;
				if (ridingPosture != null && ridingPosture.Container != Actor)
				{
					result.SetActor("y", ridingPosture.Container);
					result.SetActor("w", Target);
					result.EnterState("w", "Enter");
				}
				result.SetParameter("StartStanceX", actionData.StartStanceX);
				result.SetParameter("StartStanceY", actionData.StartStanceY);
				result.EnterState("x", "Enter");
				result.EnterState("y", "Enter");
				BeingRiddenPosture beingRiddenPosture = Actor.BeingRiddenPosture;
				if (beingRiddenPosture != null && beingRiddenPosture.Container != Target)
				{
					result.SetActor("z", beingRiddenPosture.Container);
					result.EnterState("z", "Enter");
				}
				beingRiddenPosture = Target.BeingRiddenPosture;
				if (beingRiddenPosture != null && beingRiddenPosture.Container != Actor)
				{
					result.SetActor("w", beingRiddenPosture.Container);
					result.EnterState("w", "Enter");
				}
				// Removes the overlay part-level callbacks from the machine; free overlay parts
				// are instead set explicitly from ActionData in Run.
				result.RemoveEventHandler(Actor.OverlayComponent.InteractionPartLevelCallback);
				result.RemoveEventHandler(Target.OverlayComponent.InteractionPartLevelCallback);
			}
			return result;
		}

		/// <summary>
		/// Binds the two roles and sets the umbrella flag for "x" and the mature-mermaid flags for
		/// both. Run calls this again to swap roles in reversing loops.
		/// </summary>
		private void SetActorsAndParameters(StateMachineClient smc, Sim xActor, Sim yActor)
		{
			smc.SetActor("x", xActor);
			smc.SetActor("y", yActor);
			smc.SetParameter("UsingUmbrellaX", xActor.Posture.Satisfies(CommodityKind.HoldingUmbrella, null));
			smc.SetParameter("isXMermaid", xActor.SimDescription.IsMatureMermaid);
			smc.SetParameter("isYMermaid", yActor.SimDescription.IsMatureMermaid);
		}

		/// <summary>
		/// Queues a ThirdPartyRespondToSocial at this interaction's priority for every other
		/// conversation member who is idle and has a rule in mEffects.
		/// </summary>
		private void MakeThirdPartiesRespond()
		{
			if (Actor.Conversation != null)
			{
				foreach (Sim member in Actor.Conversation.Members)
				{
					if (member != Actor && member != Target && member.CurrentInteraction == null && mEffects.ContainsKey(member))
					{
						SocialRule socialRule = mEffects[member];
						ThirdPartyRespondToSocial thirdPartyRespondToSocial = ThirdPartyRespondToSocial.Singleton.CreateInstance(Actor, member, GetPriority(), false, true) as ThirdPartyRespondToSocial;
						thirdPartyRespondToSocial.SetData(socialRule);
						member.InteractionQueue.Add(thirdPartyRespondToSocial);
					}
				}
			}
		}

		/// <summary>
		/// Marks the sims as socializing and triggers the socialization lesson when either is
		/// active. The conversation then picks the effect rule, which becomes mTargetEffect, and
		/// fills mEffects. Both sims join the discourage region at their positions.
		/// </summary>
		private void UpdateConversationWhenSocialStarts(Sim initiatingSim, Sim targetSim)
		{
			initiatingSim.SocialComponent.StartSocializingWith(targetSim);
			InitiateSocialUI(initiatingSim, targetSim);
			if ((initiatingSim != null && initiatingSim.IsActiveSim) || (targetSim != null && targetSim.IsActiveSim))
			{
				Tutorial.Tutorialette.TriggerLesson(Tutorial.Lessons.Socialization, initiatingSim);
				Tutorial.Tutorialette.TriggerLesson(Tutorial.Lessons.Socialization, targetSim);
			}
			Definition definition = InteractionObjectPair.InteractionDefinition as Definition;
			mTargetEffect = initiatingSim.Conversation.UpdateOnSelectingInteraction(initiatingSim, targetSim, Autonomous, definition.ActionKey, definition.Topic, mTargetEffect, mEffects);
			// A user-directed social raises the conversation's remaining-social count to at least
			// the user-directed minimum.
			if (!Autonomous && initiatingSim.Conversation.NumSocialsLeftInConversationBeforeSimsConsiderAutonomouslyLeaving < Conversation.NumExtraSocialsAddedByUserDirectedInteractionBeforeSimsConsiderLeaving)
			{
				initiatingSim.Conversation.NumSocialsLeftInConversationBeforeSimsConsiderAutonomouslyLeaving = Conversation.NumExtraSocialsAddedByUserDirectedInteractionBeforeSimsConsiderLeaving;
			}
			Conversation conversation = initiatingSim.Conversation;
			if (conversation != null)
			{
				SocialGroupDiscourageRegion discourageRegion = conversation.DiscourageRegion;
				discourageRegion.AddMember(Actor, Actor.Position);
				discourageRegion.AddMember(Target, Target.Position);
				discourageRegion.UpdateFootprint();
			}
		}

		/// <summary>
		/// Applies post-animation conversation effects: feedback to members with rules and to the
		/// initiator, learning about the target, and last-talked time. It also handles terminating
		/// socials, cooldown recording, maxing motives of encouraged traits, and the mood-gate
		/// retry. Pets leave the conversation after every social.
		/// </summary>
		private void UpdateConversationAfterSocialAnimationFinished(Sim initiatingSim, Sim targetSim, string name, ActiveTopic topic, SocialRule bestEffect, LongTermRelationshipTypes previousLTR, LongTermRelationshipTypes currentLTR)
		{
			Conversation conversation = initiatingSim.Conversation;
			if (conversation != null)
			{
				conversation.UpdateConversationAfterInteraction(initiatingSim, targetSim, name, topic, bestEffect, GetInteractionName(), Autonomous);
				foreach (Sim member in conversation.Members)
				{
					if (member != initiatingSim && mEffects.ContainsKey(member))
					{
						SocialRule socialRule = mEffects[member];
						if (socialRule != null && CelebrityManager.CanSocialize(initiatingSim, member, ((Definition)InteractionDefinition).ActionKey))
						{
							SetSocialFeedback(socialRule, member, previousLTR, currentLTR);
						}
					}
				}
				SetSocialFeedback(bestEffect, initiatingSim, previousLTR, currentLTR);
				Relationship relationship = Relationship.Get(initiatingSim, targetSim, true);
				relationship.ConsiderLearningAboutTargetSim(initiatingSim, targetSim, mTargetEffect);
				relationship.WhenLastTalked = SimClock.CurrentTime();
				ActionData actionData = ActionData.Get(mTargetEffect.RHS.Key);
				if (actionData.IsTerminating)
				{
					initiatingSim.SocialComponent.LeaveConversation();
					// A guest in a visit situation who ends the conversation with a terminating
					// social is sent home.
					if (VisitSituation.FindVisitSituationInvolvingGuest(initiatingSim) != null)
					{
						Sim.MakeSimGoHome(initiatingSim, true);
					}
				}
				if (actionData.OnlyAvailableEveryNDays != 0)
				{
					targetSim.SocialComponent.SetWhenSocialDoneToMe(actionData.Key);
				}
				List<TraitNames> actorTraitsEncourage = actionData.GetActorTraitsEncourage(initiatingSim.SimDescription, targetSim);
				if (actorTraitsEncourage != null)
				{
					foreach (TraitNames item in actorTraitsEncourage)
					{
						if (initiatingSim.TraitManager.HasElement(item))
						{
							CommodityKind commodityFromTrait = Trait.GetCommodityFromTrait(item);
							initiatingSim.Motives.SetMax(commodityFromTrait);
						}
					}
				}
				initiatingSim.SocialComponent.UpdateSocializingUI();
				targetSim.SocialComponent.UpdateSocializingUI();
				// A rejection while the target's mood is below the gate is re-evaluated with mood
				// forced to 100 and then restored. When that retry would have been accepted, a
				// user-directed social shows the mood failure notification.
				if (!bestEffect.LHS.IsSocialAccepted() && actionData.MoodGate != float.MinValue && targetSim.MoodManager.MoodValue < actionData.MoodGate)
				{
					int moodValue = targetSim.MoodManager.MoodValue;
					targetSim.MoodManager.SetMoodValue(100);
					SocialRuleLHS socialRuleLHS = Conversation.FindMostSuitableRule(initiatingSim, targetSim, targetSim, actionData.Key, topic);
					targetSim.MoodManager.SetMoodValue(moodValue);
					if (!Autonomous && socialRuleLHS.IsSocialAccepted())
					{
						string moodFailureText = Localization.LocalizeString("Gameplay/Actors/Sim:MoodFailureString", targetSim);
						initiatingSim.ShowTNSIfSelectable(moodFailureText, NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, targetSim.ObjectId);
					}
				}
				if (initiatingSim.IsPet || targetSim.IsPet)
				{
					initiatingSim.SocialComponent.LeaveConversation();
				}
			}
		}

		/// <summary>
		/// Builds the effect rule from a chosen RHS. The matching LHS comes first from the social's
		/// own rules and then from the general rules for its intended commodity. The rule is stored
		/// as mTargetEffect and in mEffects for the target. No match leaves both unchanged.
		/// </summary>
		public void SetTargetEffect(SocialRuleRHS effect)
		{
			SocialRuleLHS socialRuleLHS = null;
			foreach (SocialRuleLHS item in SocialRuleLHS.Get(effect.Key))
			{
				if (item.STEffectCommodity == effect.STEffectCommodity)
				{
					socialRuleLHS = item;
					break;
				}
			}
			if (socialRuleLHS == null)
			{
				ActionData actionData = ActionData.Get(effect.Key);
				List<SocialRuleLHS> list = SocialRuleLHS.GeneralRules(actionData.IntendedCommodityString);
				foreach (SocialRuleLHS item2 in list)
				{
					if (item2.STEffectCommodity == effect.STEffectCommodity)
					{
						socialRuleLHS = item2;
						break;
					}
				}
			}
			if (socialRuleLHS != null)
			{
				SocialRule socialRule = new SocialRule(socialRuleLHS, effect);
				mTargetEffect = socialRule;
				Sim target = Target;
				mEffects[target] = socialRule;
			}
		}

		/// <summary>
		/// Counts as accepted when no rule has been chosen yet.
		/// </summary>
		public bool WasSocialAccepted()
		{
			if (mTargetEffect == null)
			{
				return true;
			}
			return mTargetEffect.LHS.IsSocialAccepted();
		}

		private bool mDestroyPropActorUponCleanup = true;

		/// <summary>
		/// Sets the prop and whether Cleanup should destroy it.
		/// </summary>
		public void SetPropActor(ObjectGuid propActor, bool destroyOnCleanup)
		{
			PropActor = propActor;
			mDestroyPropActorUponCleanup = destroyOnCleanup;
		}
	}
}
