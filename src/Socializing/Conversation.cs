/*
 * Runs a conversation among a group of Sims. It holds the members, whose turn it is, who spoke
 * last and the active topics, and it scores each social against the social rules to choose how
 * each listener responds. Static helpers build the social menus for a short-term context and for
 * active topics. They find the most suitable rule by merging specific and general rules in
 * priority order and testing each one with IsSuitable. UpdateOnSelectingInteraction advances the
 * turn, finds an effect for each listener and applies them, and UpdateSimAfterInteraction and
 * UpdateConversationAfterInteraction apply relationship, buff and topic results afterwards.
 * Members enter through BeginJoin, EndJoin and AddSim and leave through RemoveSim, which ends the
 * conversation once one Sim is left.
 */
namespace Sims3.Gameplay.Socializing
{
	using System;
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.Careers;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Situations;
	using Sims3.Gameplay.Skills;
	using Sims3.Gameplay.ThoughtBalloons;
	using Sims3.Gameplay.TuningValues;
	using Sims3.Gameplay.UI;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using Sims3.UI;
	using Sims3.UI.CAS;
	using Sims3.UI.Controller;
	using Sims3.UI.ObjectPicker;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Text;

	[Persistable]
	public partial class Conversation
	{
		/// <summary>
		/// An RGB colour paired with an icon name; the sColorInfo table of these is searched by
		/// FindBestColorMatch to map any colour to the nearest icon.
		/// </summary>
		public class ColorInfo
		{
			public int Red;
			public int Green;
			public int Blue;
			public string Icon;

			public ColorInfo(int red, int green, int blue, string icon)
			{
				this.Red = red;
				this.Green = green;
				this.Blue = blue;
				this.Icon = icon;
			}

			/// <summary>
			/// Returns the icon of the table entry with the smallest sum of absolute channel
			/// differences (Manhattan distance). Ties keep the earlier entry because the test is
			/// strictly less. For example, (200, 100, 10) scores 55+28+10=93 against yellow and
			/// 55+100+10=165 against red, so it gives "yellow". With an empty table the starting
			/// "blue" would be returned.
			/// </summary>
			public static string FindBestColorMatch(int red, int green, int blue)
			{
				string retValue = "blue";

				int bestMatch = int.MaxValue;
				foreach (ColorInfo ci in sColorInfo)
				{
					int newMatch = Math.Abs(red - ci.Red) + Math.Abs(green - ci.Green) + Math.Abs(blue - ci.Blue);
					if (newMatch < bestMatch)
					{
						bestMatch = newMatch;
						retValue = ci.Icon;
					}
				}

				return retValue;
			}
		}

		/// <summary>
		/// The candidate colours for FindBestColorMatch; order matters only for ties, where the
		/// earlier entry wins.
		/// </summary>
		static ColorInfo[] sColorInfo = new ColorInfo[]
			{
				new ColorInfo(1*0, 1*0, 1*0, "black"),
				new ColorInfo(1*0, 1*0, 1*255, "blue"),
				new ColorInfo(1*255, 1*0, 1*0, "red"),
				new ColorInfo(1*0, 1*255, 1*0, "green"),
				new ColorInfo(1*255, 1*0, 1*255, "purple"),
				new ColorInfo(1*255, 1*255, 1*255, "white"),
				new ColorInfo(255, 128, 0, "yellow")
			};

		/// <summary>
		/// Member order is the turn order: NextSim walks this list and wraps from the last member
		/// to the first.
		/// </summary>
		List<Sim> mMembers = new List<Sim>();
		/// <summary>
		/// Topics the conversation currently offers. AddEventTopic keeps at most one topic per type
		/// and parameter pair, and RemoveInvalidTopics drops those whose test no longer passes.
		/// </summary>
		List<ActiveTopic> mActiveTopics = new List<ActiveTopic>();
		[TunableComment("The max time (in Sim minutes) you can talk to a Sim about the action he was performing after he finished it"), Tunable]
		static float kMaxTimeToTalkAboutActionAfterFinishing = 20;
		[TunableComment("Min num socials in an autonomous conversation before the Sims consider leaving"), Tunable]
		static int kMinNumSocialsBeforeSimsConsiderLeaving = 2;
		[Tunable, TunableComment("Max num socials in an autonomous conversation before the Sims consider leaving")]
		static int kMaxNumSocialsBeforeSimsConsiderLeaving = 4;
		[Tunable, TunableComment("How many extra socials are added to a conversation after a user-directed interaction before the Sims consider leaving")]
		static int kNumExtraSocialsAddedByUserDirectedInteractionBeforeSimsConsiderLeaving = 3;

		[Tunable, TunableComment("Range: 0 to 0.05f.  Description:  Each level of difference in Martial Arts skill level (up to 10) changes the chance the Sim will win the fight by this tunable. This tunable is very similar to kAthleticSkillFightModifier. Initial GPE default: 0.05f")]
		public static float kMartialArtsSkillFightModifier = 0.05f;
		[TunableComment("Range: 0 to 0.05f.  Description:  Each level of difference in Athletic skill level (up to 10) changes the chance the Sim will win the fight by this tunable."), Tunable]
		static float kAthleticSkillFightModifier = 0.05f;
		[TunableComment("Range: 0 to 0.5f.  Description:  If a Sim has trait Brave, MeanSpirited, or Evil, this Sim will have this tunable percentage extra chance to win against a Sim that does not have any of those traits.  Normal chance is 0.5f with no modifiers so having this tunable at 0.5f means a Brave Sim vs. normal Sim, Brave Sim will always win."), Tunable]
		static float kTraitSimFightModifier = 0.2f;
		[Tunable, TunableComment("Range: 0 to float.MaxValue.  Description:  The distance in meters from the conversation center at which a Sim exits a conversation if they need to be pushed out of the way by another Sim's route.  The conversation center is defined as the centroid of all conversation participants besides yourself.")]
		static float kConversationExitRadius = 3f;
		public SocialGroupInteractionSituation SocialGroupSituation;
		[TunableComment("Range: 0 to 10.  Description:  Level at which the Sim can no longer see the 'Ask for Promotion' social on his or her Boss."), Tunable]
		static float kAskForPromotionMaximumLevel = 9f;
		[Tunable, TunableComment("Broadcaster for reacting to socials")]
		protected static ReactionBroadcasterParams kReactToSocialParams = new ReactionBroadcasterParams();
		[TunableComment("Range: 0 to float.MaxValue.  Description:  The time, in minutes, a sim will wait to join a conversation."), Tunable]
		static float kMaxTimeToJoinConversation = 30f;
		[TunableComment("Range:  0 - 100  Description:  Minimum liking to do family oriented socials to non-blood related people that live outside your household"), Tunable]
		public static int kMinimumLikingForFamilyOrientedSocials = 60;
		[TunableComment("Range: Multipliers above 1.0f.  Description:  LTR Multiplier when a sim has the small talked buff and does a friendly social"), Tunable]
		private static float kSmalltalkedLTRMultiplier = 2f;

		/// <summary>
		/// Countdown of socials left before the Sims may leave an autonomous conversation.
		/// ResetSocialCount sets it on creation and whenever a Sim is added.
		/// </summary>
		public int NumSocialsLeftInConversationBeforeSimsConsiderAutonomouslyLeaving;
		/// <summary>
		/// Set at random in Initialize, advanced by UpdateOnSelectingInteraction, and moved on by
		/// RemoveSim when the current holder leaves.
		/// </summary>
		Sim mWhoseTurn;
		/// <summary>
		/// Join gate counter for BeginJoin and EndJoin: a value above zero means another join is
		/// still in progress.
		/// </summary>
		int mJoinCnt;

		public static float MaxTimeToTalkAboutActionAfterFinishing
		{
			get
			{
				return kMaxTimeToTalkAboutActionAfterFinishing;
			}
		}

		public static int NumExtraSocialsAddedByUserDirectedInteractionBeforeSimsConsiderLeaving
		{
			get
			{
				return kNumExtraSocialsAddedByUserDirectedInteractionBeforeSimsConsiderLeaving;
			}
		}

		public ICollection<Sim> Members
		{
			get
			{
				return this.mMembers;
			}
		}

		public int NumMembers
		{
			get
			{
				return this.mMembers.Count;
			}
		}

		public IEnumerable<ActiveTopic> ActiveTopics
		{
			get
			{
				return this.mActiveTopics;
			}
		}

		public Sim WhoseTurn
		{
			get
			{
				return this.mWhoseTurn;
			}
		}

		/// <summary>
		/// The Sim who performed the last social. RemoveSim moves it to another member when that
		/// Sim leaves.
		/// </summary>
		Sim mWhoTalkedLast;
		public Sim WhoTalkedLast
		{
			get
			{
				return this.mWhoTalkedLast;
			}
		}

		/// <summary>
		/// Sim-clock minutes at the last social, set in Initialize and in
		/// UpdateOnSelectingInteraction.
		/// </summary>
		float mWhenTalkedLast;
		public float WhenTalkedLast
		{
			get
			{
				return this.mWhenTalkedLast;
			}
		}

		SocialGroupDiscourageRegion mDiscourageRegion = new SocialGroupDiscourageRegion();
		public SocialGroupDiscourageRegion DiscourageRegion
		{
			get
			{
				return this.mDiscourageRegion;
			}
		}

		/// <summary>
		/// Per actor, the keys of topical socials that actor has already used in this conversation.
		/// Entries are added in UpdateConversationAfterInteraction and dropped when the actor
		/// leaves.
		/// </summary>
		Dictionary<Sim, Dictionary<string, bool>> mTopicalSocialsAlreadyUsed = new Dictionary<Sim, Dictionary<string, bool>>();

		/// <summary>
		/// Static, so the repetition notification in UpdateSimAfterInteraction is shown at most
		/// once while this stays set, across all conversations.
		/// </summary>
		static bool sHasShownShowRepetitionTNS = false;

		public static float AthleticSkillFightModifier
		{
			get
			{
				return kAthleticSkillFightModifier;
			}
		}

		public static float TraitSimFightModifier
		{
			get
			{
				return kTraitSimFightModifier;
			}
		}

		public static float ConversationExitRadius
		{
			get
			{
				return kConversationExitRadius;
			}
		}

		public static float AskForPromotionMaximumLevel
		{
			get
			{
				return kAskForPromotionMaximumLevel;
			}
		}

		public static ReactionBroadcasterParams ReactToSocialParams
		{
			get
			{
				return kReactToSocialParams;
			}
		}

		public static string GetSpeechBalloonImageForFavoriteColor(Sim actor)
		{
			string colorName = CASCharacter.GetFavoriteColorPngName(actor.SimDescription.FavoriteColor);

			return colorName;
		}

		public static string GetSpeechBalloonImageForFavoriteFood(Sim actor)
		{
			string foodName = CASCharacter.GetFavoriteFoodPngName(actor.SimDescription.FavoriteFood);

			return foodName;
		}

		public static string GetSpeechBalloonImageForFavoriteMusic(Sim actor)
		{
			string musicName = CASCharacter.GetFavoriteMusicPngName(actor.SimDescription.FavoriteMusic);

			return musicName;
		}

		/// <summary>
		/// Reads the actor's chat topic and returns the low-detail icon of its thought balloon, or
		/// null when no chat topic is set.
		/// </summary>
		public static string GetSpeechBalloonImageForChat(Sim actor)
		{
			string chatTopicName = actor.SocialComponent.ChatTopic;
			if (chatTopicName != null)
			{
				return ThoughtBalloonManager.GetBalloonData(chatTopicName, actor).LowIcon;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Icon of the actor's own occupation, or null when the actor has none.
		/// </summary>
		public static string GetSpeechBalloonIconForCareer(Sim actor)
		{
			if (actor.CareerManager.Occupation != null)
			{
				return actor.CareerManager.Occupation.DreamsAndPromisesIcon;
			}

			return null;
		}

		/// <summary>
		/// Icon of the occupation of the Sim targeted by the actor's current interaction. It
		/// returns null when there is no interaction, the target is not a Sim, or that Sim has no
		/// career manager or occupation.
		/// </summary>
		public static string GetSpeechBalloonIconForTargetCareer(Sim actor)
		{
			if (actor.CurrentInteraction != null)
			{
				Sim actorTarget = actor.CurrentInteraction.Target as Sim;
				if (actorTarget != null && actorTarget.CareerManager != null && actorTarget.CareerManager.Occupation != null)
				{
					return actorTarget.CareerManager.Occupation.DreamsAndPromisesIcon;
				}
			}

			return null;
		}

		/// <summary>
		/// Balloon icon for removing the costume of the Sim targeted by the actor's current
		/// interaction, or null when there is no interaction or the target is not a Sim.
		/// </summary>
		public static string GetSpeechBalloonIconForRemoveCostume(Sim actor)
		{
			if (actor.CurrentInteraction != null)
			{
                Sim simWithCostume = actor.CurrentInteraction.Target as Sim;
                if (simWithCostume != null)
                {
                    return Sim.PlayPretend.GetRemoveCostumeBalloonIconName(simWithCostume);
                }
			}

			return null;
		}

		/// <summary>
		/// Speech balloon image of the actor's occupation, as opposed to the icon returned by
		/// GetSpeechBalloonIconForCareer; null when there is no occupation.
		/// </summary>
		public static string GetSpeechBalloonTopicForCareer(Sim actor)
		{
			if (actor.CareerManager.Occupation != null)
			{
				return actor.CareerManager.Occupation.SpeechBalloonImage;
			}

			return null;
		}

		public static string GetSpeechBalloonTopicForTargetCareer(Sim actor)
		{
			if (actor.CurrentInteraction != null)
			{
				Sim actorTarget = actor.CurrentInteraction.Target as Sim;
				if (actorTarget != null && actorTarget.CareerManager != null && actorTarget.CareerManager.Occupation != null)
				{
					return actorTarget.CareerManager.Occupation.SpeechBalloonImage;
				}
			}

			return null;
		}

		/// <summary>
		/// Public entry point that passes no list of other interactions, so the results are
		/// deduplicated only among themselves.
		/// </summary>
		public static List<SocialInteractionCandidate> GetActiveTopicInteractions(LongTermRelationshipTypes ltrGroup, Sim actor, Sim target, Conversation c, bool isAutonomous)
		{
			List<SocialInteractionCandidate> results = GetActiveTopicInteractions(ltrGroup, actor, target, c, isAutonomous, null);
			return results;
		}

		/// <summary>
		/// Builds the social menu for one short-term commodity between actor and target, or returns
		/// null when that commodity is not available. Without a relationship the socials are looked
		/// up as for friends. The commodity counts as active when a relationship exists and either
		/// has no short-term context yet or the context is already on this commodity. Only then is
		/// the current STC used; otherwise the menu is built from the commodity's first STC.
		/// </summary>
		public static List<SocialInteractionCandidate> GetSocialsForSTC(CommodityTypes commodity, Sim actor, Sim target, Relationship r, Conversation c, bool isAutonomous)
		{
			LongTermRelationshipTypes ltrGroup = LongTermRelationshipTypes.Friend;
			if (r != null)
			{
				ltrGroup = r.LTR.CurrentLTR;
			}

			// With r null this is false, so strangers always get the first-STC menu of the
			// commodity.
			bool active = ((r != null) && ((r.STC == null) || (commodity == r.STC.CurrentCommodity)));

			if (SocialComponent.SocialCommodityIsAvailable(commodity, target, actor, r))
			{
				ShortTermContextTypes stcType;
				bool isActive;
				if (active)
				{
					stcType = GetCurrentSTC(actor, target, r, c, out isActive);
				}
				else
				{
					stcType = STCData.FirstSTC(commodity);
					isActive = false;
				}

				List<SocialInteractionCandidate> socialsForSTC = ActionAvailabilityData.Get(actor, target, stcType, ltrGroup, true, null, isAutonomous);

				#region AddLowerSTCsSocials
				// Autonomous Sims already in this commodity may also pick socials from every lower
				// STC of it.
				if (isAutonomous && r != null && r.STC != null && r.STC.CurrentCommodity == commodity)
				{
					// Works on a new list so that the list returned by ActionAvailabilityData.Get
					// is not appended to.
					socialsForSTC = new List<SocialInteractionCandidate>(socialsForSTC);

					//now figure out how many lesser STCs there are, and add their ActionTagTypes to the list
					ShortTermContextTypes previousSTC = STCData.PreviousSTC(stcType);
					// Walks down with PreviousSTC until it returns its own argument, which marks
					// the lowest STC. For STCs A < B < C with C current, this adds B's socials,
					// then A's, then stops because PreviousSTC(A) is A.
					ShortTermContextTypes previousSTC2;
					do
					{
						socialsForSTC.AddRange(ActionAvailabilityData.Get(actor, target, previousSTC, ltrGroup, true, null, isAutonomous));
						previousSTC2 = previousSTC;
						previousSTC = STCData.PreviousSTC(previousSTC);
					}
					while (previousSTC2 != previousSTC);
				}
				#endregion
				#region HideSimsTraitActions
				// For player-directed menus, socials of every STC of the commodity are added when
				// one of the actor's traits requires or encourages them. Those from STCs above the
				// first are flagged to appear only in the trait menu.
				if (!isAutonomous)
				{
					ShortTermContextTypes loopingStc = STCData.FirstSTC(commodity);
					while (true)
					{
						List<SocialInteractionCandidate> socialsForNextSTC = ActionAvailabilityData.Get(actor, target, loopingStc, ltrGroup, true, null, isAutonomous);

						foreach (SocialInteractionCandidate action in socialsForNextSTC)
						{
							ActionData actionData = ActionData.Get(action.Name);
							if (SimHasTraitEncouragingOrRequiringSocial(actor, actionData))
							{
								if (loopingStc != STCData.FirstSTC(commodity))
								{
									action.OnlyAppearsInTraitMenu = true;
								}
								socialsForSTC.Add(action);
							}
						}

						// NextSTC returning its argument marks the top STC and ends the walk.
						ShortTermContextTypes nextSTC = STCData.NextSTC(loopingStc);
						if (nextSTC == loopingStc)
						{
							break;
						}

						loopingStc = nextSTC;
					}
				}
				#endregion

				// An inactive commodity hides socials that are flagged to appear only while their
				// STC is the current one.
				List<SocialInteractionCandidate> allowedSocials = new List<SocialInteractionCandidate>();
				foreach (SocialInteractionCandidate sic in socialsForSTC)
				{
					ActionData data = ActionData.Get(sic.Name);
					if (active || !data.DoesSocialOnlyAppearWhenSTCIsCurrent)
					{
						allowedSocials.Add(sic);
					}
				}

				return allowedSocials;
			}
			return null;
		}

		/// <summary>
		/// Returns the STC to build the menu from. isActive tells whether the context is perceived
		/// by the actor.
		/// </summary>
		static ShortTermContextTypes GetCurrentSTC(Sim actor, Sim target, Relationship r, Conversation c, out bool isActive)
		{
			ShortTermContext currentContext = r.STC;
			// With no STC yet, the context is treated as Ok and active.
			if (currentContext == null)
			{
				isActive = true;
				return ShortTermContextTypes.Ok;
			}

			isActive = currentContext.IsPerceivedSim(actor);
			return currentContext.CurrentSTC;
		}

		/// <summary>
		/// True when any of the actor's traits is in the social's required or encouraged trait
		/// list. Bot-specific traits are skipped and never count.
		/// </summary>
		static bool SimHasTraitEncouragingOrRequiringSocial(Sim actor, ActionData action)
		{
			foreach (Trait trait in actor.TraitManager.List)
			{
				if (!ActionData.IsBotSpecificTrait(trait.Guid))
				{
					if ((action.ActorTraitsRequired != null) && (action.ActorTraitsRequired.Contains(trait.Guid)))
					{
						return true;
					}
					else if ((action.ActorTraitsEncourage != null) && (action.ActorTraitsEncourage.Contains(trait.Guid)))
					{
						return true;
					}
				}
			}

			return false;
		}

		Conversation()
		{
		}

		/// <summary>
		/// Shared factory. newConversation clears every member's action memory, which Merge avoids
		/// by passing false.
		/// </summary>
		private static Conversation Create(List<Sim> sims, bool newConversation)
		{
			Conversation result = new Conversation();
			result.Initialize(sims, newConversation);
			return result;
		}

		/// <summary>
		/// Starts a fresh two-Sim conversation, with the members in the order a, b.
		/// </summary>
		public static Conversation Create(Sim a, Sim b)
		{
			List<Sim> sims = new List<Sim>(new Sim[] { a, b });
			return Create(sims, true);
		}

		/// <summary>
		/// Copies the members, picks a starting turn holder at random, stamps the current time as
		/// the last talk, and then creates the social group situation and the social countdown. The
		/// member list must be filled before InitializeForNewConversation, which clears the action
		/// memory of each member.
		/// </summary>
		void Initialize(List<Sim> sims, bool newConversation)
		{
			foreach (Sim s in sims)
			{
				this.mMembers.Add(s);
			}

			// The index comes from RandomUtil.GetInt with the highest valid index as its argument.
			int i = RandomUtil.GetInt(sims.Count - 1);
			this.mWhoseTurn = sims[i];
			this.mWhenTalkedLast = SimClock.ElapsedTime(TimeUnit.Minutes);

			if (newConversation)
			{
				this.InitializeForNewConversation();
			}

			this.SocialGroupSituation = SocialGroupInteractionSituation.Create(this, sims);
			this.ResetSocialCount();
		}

		/// <summary>
		/// Finds the rule for an interaction by its key. It returns null when the interaction has
		/// no specific rules or no action data.
		/// </summary>
		public static SocialRuleLHS FindMostSuitableRule(Sim actor, Sim targetSim, Sim accordingTo, string interaction, ActiveTopic topic)
		{
			List<SocialRuleLHS> actionRules = SocialRuleLHS.Get(interaction);
			if (actionRules != null)
			{
				ActionData actionData = ActionData.Get(interaction);
				if (actionData != null)
				{
					SocialRuleLHS rule = FindMostSuitableRule(actionData, actor, targetSim, accordingTo, actionRules, topic, interaction);
					return rule;
				}
			}

			return null;
		}

		static bool bDebugSocialOn = false;
		/// <summary>
		/// Debug command handler: a boolean first parameter turns on or off the rule picker shown
		/// in FindMostSuitableRule. Any other input leaves the flag unchanged, and the return is
		/// always 1.
		/// </summary>
		public static int OnDebugSocialCommand(object[] parameters)
		{
			if ((parameters.Length > 0) &&
				(parameters[0] is bool))
			{
				bDebugSocialOn = (bool)parameters[0];
			}

			return 1;
		}

		/// <summary>
		/// Merges the interaction's specific rules with the general rules for its intended
		/// commodity, taking from whichever list offers the higher SpecificityOverride next. It
		/// returns the first rule in that order that passes IsSuitable. A tie goes to the specific
		/// rule because the test is strictly greater. For example, general overrides [5, 1] and
		/// specific [3] test general 5, then specific 3, then general 1.
		/// </summary>
		private static SocialRuleLHS FindMostSuitableRule(ActionData actionData, Sim actor, Sim targetSim, Sim accordingTo, List<SocialRuleLHS> rules, ActiveTopic topic, string interaction)
		{
			string socialKey = actionData.Key;

			ShortTermContextTypes currentSTC;
			LongTermRelationshipTypes currentLTR;
			float currentLiking;
			float targetSimMood;
			GetAdjustedRelationshipValues(actor, targetSim, socialKey, out currentLiking, out currentLTR, out currentSTC, out targetSimMood);

			SocialRuleLHS bestRule = null;

			//these aren't the greatest grammar names, but basically the generalCommandList is general social commands, and specificCommandList are specific socials
			var generalCommandList = SocialRuleLHS.GeneralRules(actionData.IntendedCommodityString);
			int nGenCmdIndex = 0;
			int numGenCommands = generalCommandList.Count;

			int nSpecCmdIndex = 0;
			int numSpecCommands = rules.Count;

			// float.MinValue means no value is loaded from that list. An exhausted list keeps this
			// value, so the other list always wins the comparison.
			float priorityOverrideGeneral = float.MinValue;
			float priorityOverrideSpecific = float.MinValue;
			do
			{
				//Get the priority of both the general command we are testing and the specific one and compare them
				if (priorityOverrideGeneral == float.MinValue && nGenCmdIndex < numGenCommands)
					priorityOverrideGeneral = generalCommandList[nGenCmdIndex].SpecificityOverride;

				if (priorityOverrideSpecific == float.MinValue && nSpecCmdIndex < numSpecCommands)
					priorityOverrideSpecific = rules[nSpecCmdIndex].SpecificityOverride;


				if (priorityOverrideGeneral > priorityOverrideSpecific)  // general command has higher priority, test it
				{
					priorityOverrideGeneral = float.MinValue;
					SocialRuleLHS candidateRule = generalCommandList[nGenCmdIndex];
					++nGenCmdIndex;

					// run the aribitration system only to see whether it a suitable candidate before accepting an action that is not defined specifically for the actor and action
					if (SocialRuleRHS.sResults[socialKey].ContainsKey(candidateRule.STEffectCommodity))
					{
						if (IsSuitable(socialKey, actor, targetSim, accordingTo, currentLiking, currentLTR, currentSTC, targetSimMood, candidateRule, topic))
						{
							bestRule = candidateRule;
							break; // found general (fallback) rule is suitable, done
						}
					}
				}
				else // user defined command has higher priority
				{
					priorityOverrideSpecific = float.MinValue;
					SocialRuleLHS candidateRule = rules[nSpecCmdIndex];
					++nSpecCmdIndex;
					if (IsSuitable(socialKey, actor, targetSim, accordingTo, currentLiking, currentLTR, currentSTC, targetSimMood, candidateRule, topic))
					{
						bestRule = candidateRule;
						break; // found matching social 
					}
				}

			} while ((nGenCmdIndex < numGenCommands) || (nSpecCmdIndex < numSpecCommands));

			// DebugSocial
			if (bDebugSocialOn)
			{
				// Debug picker: lists every specific rule and the general rules that pass the same
				// result-table filter, with "Yes" on the chosen one. If the player accepts exactly
				// one row, that row's rule replaces the chosen one.
				List<RowInfo> list = new List<RowInfo>();

                foreach (SocialRuleLHS rule in rules)
				{
					SocialRule fullRule = new SocialRule(interaction, rule);

					List<ColumnInfo> rowColumns = new List<ColumnInfo>();
					rowColumns.Add(new TextColumn("SocialRule: " + rule.Index.ToString()));
					rowColumns.Add(new TextColumn(fullRule.RHS.STEffectCommodity.ToString()));

					string valString = rule == bestRule ? "Yes" : "No";
					rowColumns.Add(new TextColumn(valString));

					RowInfo row = new RowInfo(rule, rowColumns);
					list.Add(row);
				}

				foreach (SocialRuleLHS rule in generalCommandList)
				{
					bool bSuitable = SocialRuleRHS.sResults[actionData.Key].ContainsKey(rule.STEffectCommodity);
					if (bSuitable)
					{
						SocialRule fullRule = new SocialRule(interaction, rule);

						List<ColumnInfo> rowColumns = new List<ColumnInfo>();
						rowColumns.Add(new TextColumn("GeneralRule: " + rule.Index.ToString()));
						rowColumns.Add(new TextColumn(fullRule.RHS.STEffectCommodity.ToString()));

						string valString = rule == bestRule ? "Yes" : "No";
						rowColumns.Add(new TextColumn(valString));

						RowInfo row = new RowInfo(rule, rowColumns);
						list.Add(row);
					}
				}


				List<HeaderInfo> headers = new List<HeaderInfo>();
				List<TabInfo> tabs = new List<TabInfo>();
				headers.Add(new HeaderInfo("Condition", "Condition"));
				headers.Add(new HeaderInfo("Result", "Result"));
				headers.Add(new HeaderInfo("Used", "Used"));
				TabInfo bestTab = new TabInfo("Coupon", actor.Name + " & " + targetSim.Name, list);
				tabs.Add(bestTab);

				List<RowInfo> bestResult = ObjectPickerDialog.Show(true, ModalDialog.PauseMode.Game, "Social Selection : " + interaction, "Accept", "Cancel", tabs, headers, 1, new Vector2(-1, -1), true);
				if ((bestResult != null) && (bestResult.Count == 1))
				{
					bestRule = (SocialRuleLHS)bestResult[0].Item;
				}
			}
			// DebugSocial

			//Set any personality traits discovered during social to known (in the Sim Visualizer)
			if ((bestRule != null) &&
				(bestRule.TargetTraits != null))
			{
				// Target traits that the chosen rule requires and the target really has are marked
				// as known to the player.
				foreach (Pair<TraitNames, bool> traitPair in bestRule.TargetTraits)
				{
					TraitNames trait = traitPair.First;
					bool has = traitPair.Second;

					if ((has) && (targetSim.TraitManager.HasElement(trait)))
					{
						//It sets the Known bit on the Trait and fires off a TNS only if needed
						targetSim.Autonomy.TryToSetTraitToDisplay(trait);
					}
				}
			}

			return bestRule;
		}

		/// <summary>
		/// Applies the chosen rule's effect to the relationship from sim toward targetSim and
		/// creates the relationship if it is missing. Between two humans it updates the short-term
		/// context; for any pair it then changes liking. The liking multiplier starts at 1. Boosts
		/// raise it only through Math.Max, and the Charismatic decay lowers it through Math.Min, so
		/// the order of the sections decides which one holds. For example, a Schmoozer boost of 1.5
		/// and then a decay multiplier of 0.5 leave 0.5, and then Smalltalked raises it to 2.
		/// </summary>
		public static void UpdateSimAfterInteraction(Sim sim, Sim targetSim, SocialRule bestEffect)
		{
			Relationship r = Relationship.Get(sim, targetSim, true);
			
			float ltrMultiplier = 1;
			ShortTermContext c = r.STC;
			CommodityTypes othercommodity = c.CurrentCommodity;
			float otherValue = c.CurrentCommodityValue;
			ShortTermContextTypes otherSTCtype = c.CurrentSTC;

			float intentionNegativeMultiplier = 1;
			//since a negative social with someone you like hurts a lot more.
			bool bothSimsAreHuman = sim.IsHuman && targetSim.IsHuman;

			if (bothSimsAreHuman)
			{
				#region Offending Buffs
				// A negative response while either Sim is Offended scales both the short-term
				// amount and the liking multiplier by the offended tuning.
				if(bestEffect != null && bestEffect.ResultingResponsePositive == false)
				{
					if (sim.BuffManager.HasElement(BuffNames.Offended) ||
						targetSim.BuffManager.HasElement(BuffNames.Offended))
					{
						intentionNegativeMultiplier = ActorSystems.BuffOffended.OffendedBuffNegativeSocialMultiplier;
						ltrMultiplier = ActorSystems.BuffOffended.OffendedBuffNegativeSocialMultiplier;
					}
				}
				#endregion

				if (bestEffect.LHS.IntendedCommodity == CommodityTypes.Insulting)
				{
					if (sim != null && targetSim != null)
					{
						// An insult ends a date shared by the two Sims by making the target leave
						// the group.
						GroupingSituation groupSituation = targetSim.GetSituationOfType<GroupingSituation>();

						if (groupSituation != null && groupSituation.AreBothSimsInDate(sim, targetSim))
						{
							groupSituation.LeaveGroup(targetSim, GroupingSituation.LeavingReasons.MemberConflict);
						}

						if (targetSim.HasTrait(TraitNames.Dramatic))
						{
							// A Dramatic target answers with a user-directed Slap, queued as a
							// continuation of its current interaction.
							SocialInteractionA.Definition definition = new SocialInteractionA.Definition("Slap", null, null, false);
							SocialInteractionA slap = definition.CreateInstance(sim, targetSim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as SocialInteractionA;
							targetSim.InteractionQueue.TryPushAsContinuation(targetSim.CurrentInteraction, slap);
						}

						// A Diva target may, by chance, force a high-priority Diva Slap back at
						// the insulter, but only when the insult's effect commodity is not
						// positive.
						if ((targetSim.HasTrait(TraitNames.Diva)) && (RandomUtil.RandomChance01(TraitTuning.DivaTraitSimChanceOfSlappingAfterInsult)))
						{
							if (!CommodityData.IsPositive(bestEffect.RHS.STEffectCommodity))
							{
								Sim.ForceSocial(targetSim, sim, "Diva Slap", InteractionPriorityLevel.High, false);
							}
						}
					}
				}

				// Adds the rule's short-term amount, scaled by the offended multiplier, to the
				// shared context under the rule's effect commodity.
				c.Update(sim, targetSim, bestEffect.RHS.STEffectCommodity, bestEffect.RHS.STEffectAmount * intentionNegativeMultiplier);
			}

			#region Trait Schmoozer
			if (sim.TraitManager.HasElement(TraitNames.Schmoozer) || targetSim.TraitManager.HasElement(TraitNames.Schmoozer))
			{
				if (CommodityData.IsPositive(bestEffect.RHS.STEffectCommodity))
				{
					if (Occupation.HaveWorkingRelation(sim, targetSim))
					{
						ltrMultiplier = Math.Max(ltrMultiplier, TraitTuning.SchmoozerTraitLTRMultiplierForCoworkers);
					}
				}
			}
			#endregion

			#region Funny/Good Sense of Humor
			switch (bestEffect.RHS.STEffectCommodity)
			{
				case CommodityTypes.Funny:
					if (sim.TraitManager.HasElement(TraitNames.GoodSenseOfHumor) || targetSim.TraitManager.HasElement(TraitNames.GoodSenseOfHumor))
					{
						ltrMultiplier = Math.Max(ltrMultiplier, TraitTuning.HumorTraitSimLTRMultiplierForJokes);
					}
					break;

				case CommodityTypes.Amorous://romantic stuff!
					// Romance boosts apply only between partners, and each buff held by either Sim
					// can only raise the multiplier.
					if (sim.Partner == targetSim.SimDescription)
					{
						if (sim.BuffManager.HasElement(BuffNames.FirstRomance) ||
							targetSim.BuffManager.HasElement(BuffNames.FirstRomance))
						{
							ltrMultiplier = Math.Max(ltrMultiplier, ActorSystems.BuffFirstRomance.FirstRomanceBuffMultiplierForRomance);
						}

						if (sim.BuffManager.HasElement(BuffNames.NewlyEngaged) ||
							targetSim.BuffManager.HasElement(BuffNames.NewlyEngaged))
						{
							ltrMultiplier = Math.Max(ltrMultiplier, ActorSystems.BuffNewlyEngaged.NewlyEngagedBuffMultiplierForRomance);
						}

						if (sim.BuffManager.HasElement(BuffNames.JustMarried) ||
							targetSim.BuffManager.HasElement(BuffNames.JustMarried))
						{
							ltrMultiplier = Math.Max(ltrMultiplier, ActorSystems.BuffJustMarried.JustMarriedBuffMultiplierForRomance);
						}
					}
					break;
			}
			#endregion

			#region Trait Childish
			// Rules that match a repeated social can trigger a one-time notice to the player and
			// give a larger liking change for Childish targets when the result is Boring.
			if (bestEffect.LHS.Repetition == MaybeBool.True)
			{
				if (bestEffect.LHS.IsActionUnintentionallyNegative())
				{
					// The notice is shown only for the active Sim doing a player-directed
					// interaction.
					if ((sim.IsActiveSim) &&
						(sim.CurrentInteraction != null) &&
						(!sim.CurrentInteraction.Autonomous) &&
						(!sHasShownShowRepetitionTNS))
					{
						sHasShownShowRepetitionTNS = true;
						StyledNotification.Format tnsFormater = new StyledNotification.Format(Localization.LocalizeString("Gameplay/Socializing/TNS:Repetition"), ObjectGuid.InvalidObjectGuid, targetSim.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
						StyledNotification.Show(tnsFormater);
					}
				}

				if (bestEffect.RHS.STEffectCommodity == CommodityTypes.Boring)
				{
					if (targetSim.TraitManager.HasElement(TraitNames.Childish))
					{
						ltrMultiplier = Math.Max(ltrMultiplier, TraitTuning.ChildishTraitSimLTRMultiplierForRepetition);
					}
				}
			}
			#endregion

			#region Getting Ready To Leave The House Traits And Buffs

			// Charismatic or CheeryCherry on either Sim caps the multiplier for negative socials
			// and raises it for intentionally positive ones.
			if ((sim.HasTrait(TraitNames.Charismatic)) ||
				(targetSim.HasTrait(TraitNames.Charismatic)) ||
				(sim.BuffManager.HasElement(BuffNames.CheeryCherry)) ||
				(targetSim.BuffManager.HasElement(BuffNames.CheeryCherry)))
			{
				if ((bestEffect.LHS.IsActionIntentionallyNegative()) ||
					(bestEffect.LHS.IsActionUnintentionallyNegative()))
				{
					ltrMultiplier = Math.Min(ltrMultiplier, TraitTuning.CharismaticLTRDecayMultiplier);
				}

				if (bestEffect.LHS.IsActionIntentionallyPositive())
				{
					ltrMultiplier = Math.Max(ltrMultiplier, TraitTuning.CharismaticLTRGainMultiplier);
				}
			}
			#endregion

			#region Smalltalked And LTR
			if (sim.BuffManager.HasElement(BuffNames.Smalltalked) || (targetSim.BuffManager.HasElement(BuffNames.Smalltalked)))
			{
				ltrMultiplier = Math.Max(ltrMultiplier, kSmalltalkedLTRMultiplier);
			}

			// A rule with a non-zero LTROverride sets the liking change directly and ignores every
			// multiplier. Otherwise humans derive the change from the new STC, and pets from the
			// commodity's pet table, where a change of zero is skipped.
			if (bestEffect.LHS.LTROverride == 0)//favor this
			{
				if (bothSimsAreHuman)
				{
					r.LTR.UpdateLikingFromSTC(c.CurrentSTC, ltrMultiplier);
				}
				else if (!bothSimsAreHuman)
				{
					float ltr = CommodityData.GetPetLTRChange(bestEffect.RHS.STEffectCommodity, r.CurrentLTRLiking);

					if (ltr != 0)
					{
						r.LTR.UpdateLiking(ltr * ltrMultiplier);
					}
				}
			}
			else
			{
				r.LTR.UpdateLiking(bestEffect.LHS.LTROverride);
			}
			#endregion
		}

		/// <summary>
		/// Wraps the most suitable rule for one audience member into a SocialRule. When it names an
		/// effect commodity, the response is marked positive or negative from that commodity. It
		/// returns null when no rule fits.
		/// </summary>
		static SocialRule FindResponseForSim(Sim actor, Sim targetSim, Sim audience, bool isAutonomous, string interaction, ActiveTopic topic)
		{
			SocialRuleLHS e = FindMostSuitableRule(actor, targetSim, audience, interaction, topic);
			if (e != null)
			{
				SocialRule test = new SocialRule(interaction, e);
				if (test.RHS.STEffectCommodity != CommodityTypes.Undefined)
				{
					test.ResultingResponsePositive = CommodityData.IsPositive(test.RHS.STEffectCommodity);
				}

				return test;
			}

			return null;
		}

		/// <summary>
		/// The relationship values the social rules are tested against: the liking, long-term
		/// relationship and short-term context between the two Sims, and the target's mood. Sims
		/// without a relationship count as strangers with no liking, in an Ok context. No
		/// relationship is created here. The action does not change the values yet; it is passed
		/// so that socials which read the relationship differently can be told apart.
		/// </summary>
		private static void GetAdjustedRelationshipValues(Sim actor, Sim targetSim, string action, out float currentLiking, out LongTermRelationshipTypes currentLTR, out ShortTermContextTypes currentSTC, out float targetSimMood)
		{
			currentLiking = 0f;
			currentLTR = LongTermRelationshipTypes.Stranger;
			currentSTC = ShortTermContextTypes.Ok;
			targetSimMood = 0f;

			Relationship r = ((actor != null) && (targetSim != null)) ? Relationship.Get(actor, targetSim, false) : null;
			if (r != null)
			{
				if (r.LTR != null)
				{
					currentLiking = r.LTR.Liking;
					currentLTR = r.LTR.CurrentLTR;
				}
				if (r.STC != null)
				{
					currentSTC = r.STC.CurrentSTC;
				}
			}

			if ((targetSim != null) && (targetSim.MoodManager != null))
			{
				targetSimMood = targetSim.MoodManager.MoodValue;
			}
		}

		/// <summary>
		/// Returns the rule's Sim-specific specificity toward the target when the rule is suitable,
		/// and 0 otherwise.
		/// </summary>
		public static float CalculateSuitability(string action, Sim actor, Sim targetSim, Sim accordingTo, SocialRuleLHS e, ActiveTopic topic)
		{
			ShortTermContextTypes currentSTC;
			LongTermRelationshipTypes currentLTR;
			float currentLiking;
			float targetSimMood;
			GetAdjustedRelationshipValues(actor, targetSim, action, out currentLiking, out currentLTR, out currentSTC, out targetSimMood);

			if (IsSuitable(action, actor, targetSim, accordingTo, currentLiking, currentLTR, currentSTC, targetSimMood, e, topic))
			{
				return e.GetSimSpecificSpecificity(targetSim);
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Tests one rule's conditions against the Sims and the adjusted relationship values. Any
		/// failed condition returns false at once; otherwise the third-party setting gives the
		/// result. Some buffs answer before the regular tests: ExudingLove for romantic socials and
		/// HeightenedHysteria for funny ones accept only rules whose effect is Undefined, Friendly,
		/// Funny or Amorous. They play a head effect and return true without checking anything
		/// else. ExudingLove is checked first.
		/// </summary>
		private static bool IsSuitable(string action, Sim actor, Sim targetSim, Sim accordingTo, float currentLiking, LongTermRelationshipTypes currentLTR, ShortTermContextTypes currentSTC, float targetSimMood, SocialRuleLHS e, ActiveTopic topic)
		{
			ActionData actionData = ActionData.Get(action);

			#region Exuding Love And Hysteria Buffs
			if ((actor.BuffManager != null) && (actor.BuffManager.HasElement(BuffNames.ExudingLove)) && (actionData.IsRomantic))
			{
				if ((e.STEffectCommodity == CommodityTypes.Undefined) ||
					(e.STEffectCommodity == CommodityTypes.Friendly) ||
					(e.STEffectCommodity == CommodityTypes.Funny) ||
					(e.STEffectCommodity == CommodityTypes.Amorous))
				{
					VisualEffect loveFx = VisualEffect.Create("ep11BuffLove_main");
					loveFx.ParentTo(actor, Sim.FXJoints.Head);
					loveFx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
					return true;
				}
				else
				{
					return false;
				}
			}
			else if ((actor.BuffManager != null) && (actor.BuffManager.HasElement(BuffNames.HeightenedHysteria)) && (actionData.IsFunny))
			{
				if ((e.STEffectCommodity == CommodityTypes.Undefined) ||
					(e.STEffectCommodity == CommodityTypes.Friendly) ||
					(e.STEffectCommodity == CommodityTypes.Funny) ||
					(e.STEffectCommodity == CommodityTypes.Amorous))
				{
					VisualEffect laughFx = VisualEffect.Create("ep11BuffHysteria_main");
					laughFx.ParentTo(actor, Sim.FXJoints.Head);
					laughFx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
					return true;
				}
				else
				{
					return false;
				}
			}
			#endregion

			#region Betrayed Buff
			BuffBetrayed.BuffInstanceBetrayed bib;
			// When the target feels betrayed by the actor, a romantic social rejects rules with an
			// Undefined, Friendly, Funny or Amorous effect and accepts any other rule immediately.
			if (BuffBetrayed.DoesSimFeelBetrayed(targetSim, actor.SimDescription, out bib))
			{
				ActionData action2 = ActionData.Get(action);
				if (action2.IsRomantic)
				{
					CommodityTypes CommType = e.STEffectCommodity;
					switch (CommType) 
					{
						case CommodityTypes.Undefined:
						case CommodityTypes.Friendly:
						case CommodityTypes.Funny:
						case CommodityTypes.Amorous:
							return false;
					}
					return true;
				}
			}
			#endregion

			STCData data = STCData.Get(currentSTC);

			if (data == null)
			{
				return false;
			}

			// A rule tied to a speech act fits only socials with that same speech act.
			if (e.SpeechAct != SpeechAct.None)
			{
				ActionData testAction = ActionData.Get(action);
				if (testAction.SpeechAct != e.SpeechAct)
				{
					return false;
				}
			}

			// 0 means any context; 1 requires a positive STC; -1 requires one that is not
			// positive.
			if (e.STCommodityPositive != 0)
			{
				if ((data.IsPositive) && (e.STCommodityPositive == -1))
				{
					return false;
				}
				else if ((!data.IsPositive) && (e.STCommodityPositive == 1))
				{
					return false;
				}
			}

			// The pair's Second says whether the commodity must match. isComm is true on a
			// mismatch, so a rule is rejected when Second equals isComm. With (Funny, true), a
			// Friendly context gives isComm true and is rejected.
			if (e.STCommodity.First != CommodityTypes.Undefined)
			{
				bool isComm = !(data.Commodity == e.STCommodity.First);
				if (e.STCommodity.Second == isComm)
				{
					return false;
				}
			}

			// The same match-or-mismatch test as above, applied to the current STC.
			if (e.STContext.First != ShortTermContextTypes.Undefined)
			{
				bool isContext = !(currentSTC == e.STContext.First);
				if (e.STContext.Second == isContext)
				{
					return false;
				}
			}

			// -101 disables the mood test. A negative threshold requires the mood to be at or
			// below it, and any other threshold requires at or above. With -20, a mood of -10 is
			// rejected; with 30, a mood of 40 passes.
			if (e.TargetMood != -101)
			{
				if (e.TargetMood < 0)
				{
					if (targetSimMood > e.TargetMood)
					{
						return false;
					}
				}
				else if (targetSimMood < e.TargetMood)
				{
					return false;
				}
			}

			// The same match-or-mismatch test, applied to the long-term relationship type.
			if (e.LTRelationship.First != LongTermRelationshipTypes.Undefined)
			{
				bool ltrTest = !(currentLTR == e.LTRelationship.First);
				if (e.LTRelationship.Second == ltrTest)
				{
					return false;
				}
			}

			// Liking is clamped to -100..100 and must lie within LTRMin..LTRMax, both bounds
			// inclusive.
			currentLiking = MathUtils.Clamp(currentLiking, -100, 100);
			if (currentLiking < e.LTRMin)
			{
				return false;
			}
			if (currentLiking > e.LTRMax)
			{
				return false;
			}

			// Each listed trait must be present on the Sim exactly when the pair's Second is true.
			if (e.ActorTraits != null)
			{
				foreach (Pair<TraitNames, bool> traitPair in e.ActorTraits)
				{
					TraitNames trait = traitPair.First;
					bool has = actor.TraitManager.HasElement(trait);
					if (has != traitPair.Second)
					{
						return false;
					}
				}
			}
			
			if (e.TargetTraits != null)
			{
				foreach (Pair<TraitNames, bool> traitPair in e.TargetTraits)
				{
					TraitNames trait = traitPair.First;
					bool has = targetSim.TraitManager.HasElement(trait);
					if (has != traitPair.Second)
					{
						return false;
					}
				}
			}

			// Above-threshold rules need a level of at least SkillLevel; the others need a level
			// strictly below it.
			if (e.Skill != SkillNames.None)
			{
				int level = actor.SkillManager.GetSkillLevel(e.Skill);
				if (e.SkillThresholdAbove)
				{
					if (level < e.SkillLevel)
					{
						return false;
					}
				}
				else
				{
					if (level >= e.SkillLevel)
					{
						return false;
					}
				}
			}

			if (e.ActorIncreasedEffectiveness != SocialManager.SocialEffectiveness.None)
			{
				if (!actor.SocialComponent.HasIncreasedEffectiveness(e.ActorIncreasedEffectiveness))
				{
					return false;
				}
			}

			if (e.ActorReducedEffectiveness != SocialManager.SocialEffectiveness.None)
			{
				if (!actor.SocialComponent.HasReducedEffectiveness(e.ActorReducedEffectiveness))
				{
					return false;
				}
			}

			// The target-side effectiveness tests read accordingTo, the audience member the
			// response is computed for, not targetSim.
			if (e.TargetIncreasedEffectiveness != SocialManager.SocialEffectiveness.None)
			{
				if (!accordingTo.SocialComponent.HasIncreasedEffectiveness(e.TargetIncreasedEffectiveness))
				{
					return false;
				}
			}

			if (e.TargetReducedEffectiveness != SocialManager.SocialEffectiveness.None)
			{
				if (!accordingTo.SocialComponent.HasReducedEffectiveness(e.TargetReducedEffectiveness))
				{
					return false;
				}
			}

			// The precondition is invoked statically through reflection with actor, target, topic,
			// true and a null tooltip callback, and it must return a bool.
			if (e.ProceduralPrecondition != null)
			{
				GreyedOutTooltipCallback greyedOutTooltipCallback = null;
				object[] parameters = new object[] { actor, targetSim, topic, true, greyedOutTooltipCallback };
				if (!((bool)e.ProceduralPrecondition.Invoke(null, parameters)))
				{
					return false;
				}
			}

			if (e.Partner != MaybeBool.Undefined)
			{
				if (SocialRuleLHS.Test(e.Partner, ((targetSim.Partner == null) || (targetSim.Partner == actor.SimDescription))))
				{
					return false;
				}
			}

			Relationship testRelationship = Relationship.Get(actor, targetSim, false);

			// Repetition True marks a rule for a repeated social, and False marks one for a fresh
			// social. Charismatic or CheeryCherry actors never match repetition rules for Friendly
			// or Funny socials, and NeverDull actors never match any. Between humans, "repeated"
			// means no chances are left for the action. For other pairs it comes from the
			// relationship's action record and the follow-up amount it needs.
			if (e.Repetition == MaybeBool.True)
			{
				if (actor.TraitManager.HasElement(TraitNames.Charismatic) || actor.BuffManager.HasElement(BuffNames.CheeryCherry))
				{
					CommodityTypes comm = ActionData.IntendedCommodity(action);
					switch (comm)
					{
						case CommodityTypes.Friendly:
						case CommodityTypes.Funny:
							return false;
					}
				}

				if (actor.TraitManager.HasElement(TraitNames.NeverDull))
				{
					return false;
				}

				if (actor.IsHuman && targetSim.IsHuman)
				{
					if (actor.SocialComponent.GetNumChancesLeft(action) != 0)
					{
						return false;
					}
				}
				else if( null != testRelationship) 
				{
					int neededFollowUpCommodityAmount;
					if (testRelationship.NumActionPerform(action, out neededFollowUpCommodityAmount) && neededFollowUpCommodityAmount > 0)
					{
						return false;
					}
				}
			}
			else if (e.Repetition == MaybeBool.False)
			{
				if (actor.IsHuman && targetSim.IsHuman)
				{
					if (actor.SocialComponent.GetNumChancesLeft(action) == 0)
					{
						return false;
					}
				}
				else if (null != testRelationship)
				{
					int neededFollowUpCommodityAmount;
					if (testRelationship.NumActionPerform(action, out neededFollowUpCommodityAmount) && neededFollowUpCommodityAmount <= 0)
					{
						return false;
					}
				}
			}

			// The Sim's age/species flags must share at least one bit with the rule's restriction
			// mask.
			if (e.ActorAgeRestrictions != CASAGSAvailabilityFlags.None)
			{
				if ((actor.SimDescription.GetCASAGSAvailabilityFlags() & e.ActorAgeRestrictions) == CASAGSAvailabilityFlags.None)
				{
					return false;
				}
			}

			if (e.TargetAgeRestrictions != CASAGSAvailabilityFlags.None)
			{
				if ((targetSim.SimDescription.GetCASAGSAvailabilityFlags() & e.TargetAgeRestrictions) == CASAGSAvailabilityFlags.None)
				{
					return false;
				}
			}

			if (e.WrongGenderPreference != MaybeBool.Undefined)
			{
				if (SocialRuleLHS.Test(e.WrongGenderPreference, targetSim.SimDescription.NotOpposedToRomanceWithGender(actor.SimDescription.Gender)))
				{
					return false;
				}
			}

			if (e.TargetBetrayed != MaybeBool.Undefined)
			{
				// Without a relationship the target counts as not betrayed.
				bool bTargetNotBetrayed = (null != testRelationship) ? !testRelationship.LTR.SimWasBetrayed(targetSim) : true;
				if (SocialRuleLHS.Test(e.TargetBetrayed, bTargetNotBetrayed))
				{
					return false;
				}
			}

			// 0 matches only when the audience is the target, 1 only when it is someone else, and
			// any other value matches everyone.
			switch (e.ThirdParty)
			{
				case 0:
					return targetSim == accordingTo;
				case 1:
					return targetSim != accordingTo;
				case 2:
				default:
					return true;
			}
		}

		/// <summary>
		/// Records a pet training event when the rule names a trait to reinforce. The pet is the
		/// actor if the actor is a pet, and the target otherwise. The event is added only for
		/// traits with a reinforcement axis that are valid for the pet's age and species. Its name
		/// is the localized accepted or rejected form of the interaction name.
		/// </summary>
		private static void AddReinforceEventFromSocial(Sim actor, Sim target, string interactionName, SocialRule bestEffect, bool interactionAutonomous)
		{
			if (bestEffect == null)
				return;
			SocialRuleRHS rhs = bestEffect.RHS;
			if (rhs == null)
				return;
			SocialRuleRHSBase.ReinforcementData reinforceData = rhs.ReinforceData;
			if (reinforceData == null)
				return;
			Sim pet = actor.IsPet ? actor : target;
			PetManager petManager = pet.SimDescription.PetManager;
			if (petManager != null)
			{
				PetReinforcementManager petReinforcementManager = petManager.GetPetReinforcementManager();
				if (petReinforcementManager != null)
				{
					Trait trait = TraitManager.GetTraitFromDictionary(reinforceData.TraitToReinforce);
					if (trait != null && trait.ReinforcementAxis != TraitReinforcementAxis.Undefined && trait.TraitValidForAgeSpecies(pet.SimDescription.GetCASAGSAvailabilityFlags()))
					{
						string eventNameToken = bestEffect.LHS.IsSocialAccepted() ? "SocialInteractionNameAccepted" : "SocialInteractionNameReject";
						interactionName = PetReinforcementManager.LocalizeString(pet.IsFemale, eventNameToken, new object[1]
						{
							interactionName
						});
						petReinforcementManager.AddEvent(reinforceData.TraitToReinforce, interactionName, reinforceData.AmountToReinforce, reinforceData.AllowPraiseAutonomous, reinforceData.AllowScoldAutonomous);
						// The timer flag is true only when the actor is a selectable pet and the
						// social was player-directed.
						petReinforcementManager.StartEventTimer(reinforceData.TraitToReinforce, actor.IsPet && actor.IsSelectable && !interactionAutonomous);
					}
				}
			}
		}

		/// <summary>
		/// Calls to this method are removed unless one of the listed conditional symbols is
		/// defined. It gathers the action key, the Sims, the relationship values and the actor's
		/// remaining chances into one message.
		/// </summary>
		[Conditional("EVVAZO"), Conditional("EVVAZORELEASE")]
		private static void AssertNoLHSFoundForSocial(string actionkey, Sim actor, Sim target, float currentLiking, LongTermRelationshipTypes currentLTR, ShortTermContextTypes currentSTC, float targetSimMood)
		{
			StringBuilder str = new StringBuilder("No LHS matches between actors. Please attach save file with this DT issue");
			str.Append("\nAction Key: " + actionkey);
			str.Append("\nActor: " + actor);
			str.Append("\nTarget: " + target);
			str.Append("\nCurrentLiking: " + currentLiking);
			str.Append("\nCurrent LTR: " + currentLTR);
			str.Append("\nCurrent STC: " + currentSTC);
			str.Append("\nTarget Mood: " + targetSimMood);
			SocialComponent socialComp = actor.SocialComponent;
			if (socialComp != null)
			{
				str.Append("\nGetNumChancesLeft: " + socialComp.GetNumChancesLeft(actionkey));
			}
		}

		/// <summary>
		/// Update the conversation.  This includes updating all relationships in the conversation
		/// based on the social selected for the targetSim, as well as the topics being used
		/// by the conversation.  Returns the SocialRule for the target effect on the target.
		/// </summary>
		public SocialRule UpdateOnSelectingInteraction(Sim s, Sim targetSim, bool isAutonomous, string mActionType, ActiveTopic mTopic, SocialRule targetEffect, Dictionary<Sim, SocialRule> effects)
		{
			// The speaker is recorded and the turn is passed to the next member in list order
			// before any effects are worked out.
			mWhoTalkedLast = s;
			mWhenTalkedLast = SimClock.ElapsedTime(TimeUnit.Minutes);

			mWhoseTurn = NextSim(s);

			s.SocialComponent.UpdateChancesLeft(mActionType);

			foreach (Sim c in Members)
			{
				if ((c != s))
				{
					SocialRule effect = null;

					// The target uses the effect the caller supplied, if there is one. Every other
					// listener, and a target without one, gets a response computed with that
					// listener as the audience.
					if ((c == targetSim) && (targetEffect != null))
					{
						effect = targetEffect;

						if (effect.RHS.STEffectCommodity != CommodityTypes.Undefined)
						{
							effect.ResultingResponsePositive = CommodityData.IsPositive(effect.RHS.STEffectCommodity);
						}
					}
					else
					{
						effect = FindResponseForSim(s, targetSim, c, isAutonomous, mActionType, mTopic);
					}

					if (effect != null)
					{
						effects[c] = effect;
					}

					// A computed target effect replaces the null one, so the branch below sees it.
					if (c == targetSim)
					{
						targetEffect = effect;
					}
				}
			}

			if (targetEffect != null)
			{
				// Sim-level updates run before the per-listener updates in UpdateConversation, and
				// both run only when the target has an effect.
				UpdateSimsAfterSelectingInteraction(s, targetSim, isAutonomous, targetEffect);

				UpdateConversation(s, targetSim, effects, targetEffect, mActionType, mTopic);
			}
			else
			{
				StringBuilder errorMessage = new StringBuilder("No effect found for target sim.");
				errorMessage.Append("\nAction Type: " + mActionType);
				errorMessage.Append("\nActor: " + s);
				errorMessage.Append("\nTarget: " + targetSim);
				errorMessage.Append("\nSims in Conversation:");
				foreach (Sim c in Members)
				{
					errorMessage.Append(c + ", ");
				}
			}

			return targetEffect;
		}

		/// <summary>
		/// Builds one conversation from both member lists without clearing action memory, and
		/// points every member at it. c1's topics are copied, and c2's are added through
		/// AddEventTopic, so a topic matching one already present only refreshes that topic's
		/// recency.
		/// </summary>
		internal static Conversation Merge(Conversation c1, Conversation c2)
		{
			List<Sim> sims = new List<Sim>(c1.mMembers);
			sims.AddRange(c2.mMembers);

			Conversation c = Create(sims, false);

			foreach (Sim a in c1.mMembers)
			{
				a.SocialComponent.SetConversation(c);

				// c2's members are set inside the loop over c1's members.
				foreach (Sim b in c2.mMembers)
				{
					if (a != b)
					{
						b.SocialComponent.SetConversation(c);
					}
				}
			}

			c.mActiveTopics = new List<ActiveTopic>(c1.mActiveTopics);
            foreach (ActiveTopic topic in c2.mActiveTopics)
            {
                if (!c.mActiveTopics.Contains(topic))
                {
                    c.AddEventTopic(topic);
                }
            }

			return c;
		}

		public bool ContainsSim(Sim s)
		{
			return this.mMembers.Contains(s);
		}

		/// <summary>
		/// Returns the member after a, wrapping from the last to the first. With [A, B, C],
		/// NextSim(C) is A. A Sim not in the list has index -1 and gets the first member.
		/// </summary>
		public Sim NextSim(Sim a)
		{
			int i = mMembers.IndexOf(a);
			if ((i + 1) == mMembers.Count)
			{
				i = 0;
			}
			else
			{
				i++;
			}
				
			return mMembers[i];
		}
		/// <summary>
		/// Applies the chosen rule's lasting results after a social. It registers reinforcement and
		/// topical use, records the action in the actor's memory and the relationship, adds and
		/// removes the rule's buffs, and raises or removes topics.
		/// </summary>
		public void UpdateConversationAfterInteraction(Sim actor, Sim target, string socialKey, ActiveTopic topic, SocialRule bestEffect, string interactionName, bool interactionAutonomous)
		{
			#region EP08 Reinforcement
			AddReinforceEventFromSocial(actor, target, interactionName, bestEffect, interactionAutonomous);
			#endregion

			// Only socials that came from a topic are marked as used topical socials.
			if (topic != null)
			{
				AddUsedTopicalSocial(actor, target, socialKey);
			}

			actor.SocialComponent.RegisterActionPerformed(socialKey);
			Relationship.RegisterActionMemory(actor, target, socialKey);

			if (bestEffect.RHS.Buff != BuffNames.Undefined)
			{
				actor.BuffManager.AddElement(bestEffect.RHS.Buff, Origin.FromSocialization);
			}

			if (bestEffect.RHS.BuffRemove != BuffNames.Undefined)
			{
				actor.BuffManager.RemoveElement(bestEffect.RHS.BuffRemove);
			}

			if (bestEffect.RHS.TargetBuff != BuffNames.Undefined)
			{
				target.BuffManager.AddElement(bestEffect.RHS.TargetBuff, Origin.FromSocialization);
			}

			if (bestEffect.RHS.TargetBuffRemove != BuffNames.Undefined)
			{
				target.BuffManager.RemoveElement(bestEffect.RHS.TargetBuffRemove);
			}

			List<BuffEffectsData.BuffRow> buffs;
			// A custom buff names a table of conditional rows. Each row picks the Sim to test from
			// its target kind. The row passes when it lists no traits and no moods, when the Sim
			// has any listed trait other than Unknown, or when the Sim's current mood flavour is
			// listed.
			if ((bestEffect.RHS.CustomBuff != "") && 
				(BuffEffectsData.sInteractionBuffs.TryGetValue(bestEffect.RHS.CustomBuff, out buffs)))
			{
				List<BuffNames> actorBuffs = new List<BuffNames>();
				List<BuffNames> actorRemoveBuffs = new List<BuffNames>();
				List<BuffNames> targetBuffs = new List<BuffNames>();
				List<BuffNames> targetRemoveBuffs = new List<BuffNames>();

				foreach(BuffEffectsData.BuffRow row in buffs)
				{
					bool passesTest = false;

					bool isActor = false;
					Sim simBeingTested = actor;
					if ((row.Target == BuffEffectsData.BuffTarget.ActorBuffRemove) ||
						(row.Target == BuffEffectsData.BuffTarget.ActorBuff))
					{
						simBeingTested = actor;
						isActor = true;
					}
					else if (row.Target != BuffEffectsData.BuffTarget.None)
					{
						simBeingTested = target;
					}

					if ((row.Traits.Count == 0) && (row.Moods.Count == 0))
					{
						//if both traits and moods were undefined then it passed the test.
						passesTest = true;
					}

					//check traits
					if (!passesTest)
					{
						foreach (TraitNames trait in row.Traits)
						{
							if ((trait != TraitNames.Unknown) && (simBeingTested.TraitManager.HasElement(trait)))
							{
								passesTest = true;
								break;
							}
						}
					}

					//check moods
					if (!passesTest)
					{
						if (row.Moods.Contains(simBeingTested.MoodManager.MoodFlavor))
						{
							passesTest = true;
						}
					}

					if (passesTest)//add it
					{
						if ((row.Target == BuffEffectsData.BuffTarget.ActorBuffRemove) ||
							(row.Target == BuffEffectsData.BuffTarget.TargetBuffRemove))
						{
							if (isActor)
							{
								actorRemoveBuffs.Add(row.Buff);
							}
							else
							{
								targetRemoveBuffs.Add(row.Buff);
							}
						}
						else
						{
							if (isActor)
							{
								actorBuffs.Add(row.Buff);
							}
							else
							{
								targetBuffs.Add(row.Buff);
							}
						}
					}
				}

				// All removals run before any additions, so a buff a row adds is not removed by
				// another row of the same table.
				foreach (BuffNames buff in actorRemoveBuffs)
				{
					actor.BuffManager.RemoveElement(buff);
				}
				foreach (BuffNames buff in targetRemoveBuffs)
				{
					target.BuffManager.RemoveElement(buff);
				}

				foreach(BuffNames buff in actorBuffs)
				{
					actor.BuffManager.AddElement(buff, Origin.FromSocialization);
				}

				foreach (BuffNames buff in targetBuffs)
				{
					target.BuffManager.AddElement(buff, Origin.FromSocialization);
				}
			}

			// When the rule names a topic, that topic is raised for the actor, for the target, or
			// for the current topic's parameter.
			if (bestEffect.RHS.TopicEffectOnActor != "")
			{
				ActiveTopic.IncreaseTopic(this, bestEffect.RHS.TopicEffectOnActor, actor.SimDescription, actor.SimDescription);
			}

			if (bestEffect.RHS.TopicEffectOnTarget != "")
			{
				ActiveTopic.IncreaseTopic(this, bestEffect.RHS.TopicEffectOnTarget, target.SimDescription, actor.SimDescription);
			}

			if ((bestEffect.RHS.TopicParameter != "") && (topic != null))
			{
				ActiveTopic.IncreaseTopic(this, bestEffect.RHS.TopicParameter, topic.Parameter, topic.Active);
			}

			if (bestEffect.RHS.TopicToRemove != "")
			{
				RemoveEventTopic(bestEffect.RHS.TopicToRemove);
			}
		}

		/// <summary>
		/// Runs the rule's procedural effect first and then updates each listener that has an
		/// effect.
		/// </summary>
		void UpdateConversation(Sim s, Sim targetSim, Dictionary<Sim,SocialRule> effects, SocialRule bestEffect, string mActionType, ActiveTopic mTopic)
		{
			ProceduralEffectBeforeInteraction(s, targetSim, mActionType, mTopic, bestEffect);

			// Iterates over a copy, so membership changes made during the updates do not affect
			// the loop.
			List<Sim> simsInCurrentConversation = new List<Sim>(this.mMembers);

			foreach (Sim c in simsInCurrentConversation)
			{
				if ((c != s) && (effects.ContainsKey(c)))
				{
					SocialRule effect = effects[c];
					if (effect != null)
					{
						UpdateSimBeforeInteraction(s, c, effect);
					}
				}
			}
		}

		/// <summary>
		/// A funny social gives each other member with NoSenseOfHumor the "Attempted Humor" topic.
		/// Player-directed socials also record the intended commodity, except for the two
		/// greetings, and adjust gender preference after amorous socials: always for the actor, and
		/// for the target only when the social is accepted. The relationship is created if needed
		/// and marked as known, and both Sims' last-socialized times are updated.
		/// </summary>
		void UpdateSimsAfterSelectingInteraction(Sim actor, Sim targetSim, bool isAutonomous, SocialRule bestEffect)
		{
			CommodityTypes intendedComm = ActionData.IntendedCommodity(bestEffect.RHS.Key);

			if (intendedComm == CommodityTypes.Funny)
			{
				foreach (Sim s in this.Members)
				{
					if ((s != actor) && (s.TraitManager.HasElement(TraitNames.NoSenseOfHumor)))
					{
						ActiveTopic.AddToSim(s, "Attempted Humor");
					}
				}
			}

			if (!isAutonomous)
			{
				if ((intendedComm != CommodityTypes.Undefined) && (bestEffect.RHS.Key != "Greet Friendly") && (bestEffect.RHS.Key != "Greet"))
				{
					actor.SocialComponent.SetPlayerIntendedSocialCommodity(targetSim, intendedComm);
				}

				if (intendedComm == CommodityTypes.Amorous)
				{
					actor.IncreaseGenderPreferenceAfterAmorousStuff(targetSim);

					if (bestEffect.LHS.IsSocialAccepted())
					{
						targetSim.IncreaseGenderPreferenceAfterAmorousStuff(actor);
					}
				}
			}

			Relationship r = Relationship.Get(actor, targetSim, true);
			r.UpdateKnown();

			actor.SocialComponent.SetWhenLastSocialized();
			targetSim.SocialComponent.SetWhenLastSocialized();
		}

		/// <summary>
		/// Saves the relationship's previous attributes, grants Charisma points, and adjusts Fun
		/// from the short-term context. The context values are read at the start and compared with
		/// the current ones when Fun is adjusted.
		/// </summary>
		void UpdateSimBeforeInteraction(Sim sim, Sim targetSim, SocialRule bestEffect)
		{
			Relationship relationship = Relationship.Get(sim, targetSim, true);

			ShortTermContext c = relationship.STC;
			CommodityTypes otherComm = c.CurrentCommodity;
			ShortTermContextTypes otherSTCType = c.CurrentSTC;
			float otherValue = c.CurrentCommodityValue;

			if (sim.IsHuman && targetSim.IsHuman)
			{
				// When no interaction bits are stored yet, the first snapshot of the relationship
				// is taken.
				if (relationship.PreviousRelationshipAttributes.LTRInteractionBits == 0)
				{
					relationship.PreviousRelationshipAttributes.Stc = c.CurrentSTC;
					relationship.PreviousRelationshipAttributes.STCLiking = c.CurrentCommodityValue;
					relationship.PreviousRelationshipAttributes.LTRLiking = relationship.LTR.Liking;
					relationship.PreviousRelationshipAttributes.LTRInteractionBits = relationship.LTR.LTRInteractionBits;
				}

				SocialInteractionA interaction = sim.InteractionQueue.GetCurrentInteraction() as SocialInteractionA;
				SocialInteractionA.Definition defn = null;
				if (interaction != null)
				{
					defn = interaction.InteractionDefinition as SocialInteractionA.Definition;
				}

				// Except during Smooth Recovery, the snapshot is refreshed when the current
				// commodity is positive or the previous social was not positive. Whether this
				// social is positive is then stored for the next call.
				if (defn == null || defn.ActionKey != "Smooth Recovery")
				{
					if (CommodityData.IsPositive(c.CurrentCommodity) || !relationship.PreviousRelationshipAttributes.WasPreviousSocialPositive)
					{
						relationship.PreviousRelationshipAttributes.Stc = c.CurrentSTC;
						relationship.PreviousRelationshipAttributes.STCLiking = c.CurrentCommodityValue;
						relationship.PreviousRelationshipAttributes.LTRLiking = relationship.LTR.Liking;
						relationship.PreviousRelationshipAttributes.LTRInteractionBits = relationship.LTR.LTRInteractionBits;
					}

					relationship.PreviousRelationshipAttributes.WasPreviousSocialPositive = CommodityData.IsPositive(c.CurrentCommodity);
				}

				// Charisma skill points
				if (sim.SkillManager.IsPlayerVisible(SkillNames.Charisma) && bestEffect.LHS.IsSocialAccepted())
				{
					int amount = bestEffect.RHS.CharismaIncrease;
					// -1 means the rule uses the current STC's default Charisma gain.
					if ( amount == -1 )
						amount = STCData.Get(c.CurrentSTC).CharismaIncrease;
					sim.SkillManager.AddSkillPoints(SkillNames.Charisma, amount);
				}
			}

			if (c != null)
            {
				// An intentionally positive social gives both Sims the full Fun gain when the
				// context turns from a non-positive to a positive commodity, or when the value
				// rises within the same commodity (or from Neutral) into a different STC.
				// Otherwise, at the top STC of a commodity other than Neutral or Friendly, they
				// get a share scaled by effect amount over STC range. With a gain of 10, an amount
				// of 5 and a range of 50, that share is 1.
				if (bestEffect.LHS.IsActionIntentionallyPositive())
				{
					float simMultiplier = Motive.PositiveContextSwitchFunGain;
					float targetMultiplier = Motive.PositiveContextSwitchFunGain;

					if ((!CommodityData.IsPositive(otherComm) && CommodityData.IsPositive(c.CurrentCommodity)) ||
						((c.CurrentCommodityValue > otherValue) && ((c.CurrentCommodity == otherComm) || (otherComm == CommodityTypes.Neutral)) && (c.CurrentSTC != otherSTCType)))
					{
						sim.Motives.SetValue(CommodityKind.Fun, sim.Motives.GetValue(CommodityKind.Fun) + simMultiplier);
						targetSim.Motives.SetValue(CommodityKind.Fun, targetSim.Motives.GetValue(CommodityKind.Fun) + targetMultiplier);
					}
					else if (c.IsMaximumSTCForCommodity(c.CurrentSTC, c.CurrentCommodityValue) && c.CurrentCommodity == otherComm && otherComm != CommodityTypes.Neutral && otherComm != CommodityTypes.Friendly)
				   	{
				 	   int rangeOfCommodityValue = c.GetRangeOfSTC(c.CurrentSTC);
					   sim.Motives.SetValue(CommodityKind.Fun, sim.Motives.GetValue(CommodityKind.Fun) + (simMultiplier * bestEffect.RHS.STEffectAmount / rangeOfCommodityValue));
				   	   targetSim.Motives.SetValue(CommodityKind.Fun, targetSim.Motives.GetValue(CommodityKind.Fun) + (targetMultiplier * bestEffect.RHS.STEffectAmount / rangeOfCommodityValue));
				   	}
				}

				// Unintentionally negative socials change Fun for the acting Sim only, using the
				// same switch conditions as above.
				if (bestEffect.LHS.IsActionUnintentionallyNegative())
				{
					float multiplier = Motive.NegativeContextSwitchFunLoss;

					if ((CommodityData.IsPositive(otherComm) && !CommodityData.IsPositive(c.CurrentCommodity)) ||
						((c.CurrentCommodityValue > otherValue) && ((c.CurrentCommodity == otherComm) || (otherComm == CommodityTypes.Neutral)) && (c.CurrentSTC != otherSTCType)))
					{
						sim.Motives.SetValue(CommodityKind.Fun, sim.Motives.GetValue(CommodityKind.Fun) + multiplier);
					}
					else if (c.IsMaximumSTCForCommodity(c.CurrentSTC, c.CurrentCommodityValue) && c.CurrentCommodity == otherComm && otherComm != CommodityTypes.Neutral && otherComm != CommodityTypes.Friendly)
					{
						int rangeOfCommodityValue = c.GetRangeOfSTC(c.CurrentSTC);
						sim.Motives.SetValue(CommodityKind.Fun, sim.Motives.GetValue(CommodityKind.Fun) + (multiplier * bestEffect.RHS.STEffectAmount / rangeOfCommodityValue));
					}
				}

				// Intentionally negative socials change Fun for the target only.
				if (bestEffect.LHS.IsActionIntentionallyNegative())
				{
					float multiplier = Motive.NegativeContextSwitchFunLoss;

					if ((CommodityData.IsPositive(otherComm) && !CommodityData.IsPositive(c.CurrentCommodity)) ||
						((c.CurrentCommodityValue > otherValue) && ((c.CurrentCommodity == otherComm) || (otherComm == CommodityTypes.Neutral)) && (c.CurrentSTC != otherSTCType)))
					{
						targetSim.Motives.SetValue(CommodityKind.Fun, targetSim.Motives.GetValue(CommodityKind.Fun) + multiplier);
					}
					else if (c.IsMaximumSTCForCommodity(c.CurrentSTC, c.CurrentCommodityValue) && c.CurrentCommodity == otherComm && otherComm != CommodityTypes.Neutral && otherComm != CommodityTypes.Friendly)
					{
						int rangeOfCommodityValue = c.GetRangeOfSTC(c.CurrentSTC);
						targetSim.Motives.SetValue(CommodityKind.Fun, targetSim.Motives.GetValue(CommodityKind.Fun) + (multiplier * bestEffect.RHS.STEffectAmount / rangeOfCommodityValue));
					}
				}
			}
		}

		/// <summary>
		/// Calls the rule's pre-update procedural method as a static delegate, passing the actor's
		/// current interaction.
		/// </summary>
		void ProceduralEffectBeforeInteraction(Sim actor, Sim target, string interaction, ActiveTopic topic, SocialRule bestEffect)
		{
			if (bestEffect.RHS.ProceduralEffectBeforeUpdate != null)
			{
				System.Reflection.MethodInfo methodInfo = bestEffect.RHS.ProceduralEffectBeforeUpdate;
				if (methodInfo != null)
				{
					SocialRuleRHS.ProceduralEffectDelegate method = Delegate.CreateDelegate(typeof(SocialRuleRHS.ProceduralEffectDelegate), methodInfo) as SocialRuleRHS.ProceduralEffectDelegate;
					method(actor, target, interaction, topic, actor.CurrentInteraction);
				}
			}
		}

		/// <summary>
		/// A topic with the same type and parameter as an existing one only refreshes that topic's
		/// recency and is not added.
		/// </summary>
		void AddEventTopic(ActiveTopic topic)
		{
			foreach (ActiveTopic existing in this.mActiveTopics)
			{
				if (topic.Identical(existing.Type, existing.Parameter))
				{
					existing.UpdateRecency();
					return;
				}
			}

			mActiveTopics.Add(topic);
		}

		/// <summary>
		/// Matches are collected first and removed afterwards, because a List cannot be changed
		/// while a foreach walks it.
		/// </summary>
		void RemoveEventTopic(string topicName)
		{
			List<ActiveTopic> remove = new List<ActiveTopic>();

			foreach (ActiveTopic topic in mActiveTopics)
			{
				if (topic.Type == topicName)
				{
					remove.Add(topic);
				}
			}

			foreach (ActiveTopic toRemove in remove)
			{
				mActiveTopics.Remove(toRemove);
			}
		}

		public void RemoveEventTopic(ActiveTopic topic)
		{
			mActiveTopics.Remove(topic);
		}

		public void IncreaseTopic(ActiveTopic activeTopic)
		{
			this.AddEventTopic(activeTopic);
		}

		/// <summary>
		/// Gathers the interactions of every topic on the actor's main menu for this target, keeps
		/// those whose intended commodity is allowed, and drops duplicates of the results so far or
		/// of otherInteractions, which may be null.
		/// </summary>
		private static List<SocialInteractionCandidate> GetActiveTopicInteractions(LongTermRelationshipTypes group, Sim actor, Sim target, Conversation c, bool isAutonomous, List<SocialInteractionCandidate> otherInteractions)
		{
			List<ActiveTopic> topics = actor.SocialComponent.GetTopicsForMainMenu(target.SimDescription, c, false);

			List<SocialInteractionCandidate> results = new List<SocialInteractionCandidate>();

			foreach (ActiveTopic topic in topics)
			{
				List<SocialInteractionCandidate> topicInteractions = topic.GetInteractions(actor, target, group, isAutonomous);

				foreach (SocialInteractionCandidate social in topicInteractions)
				{
					ActionData data = ActionData.Get(social.Name);
					if (SocialComponent.IsIntendedCommodityAllowedForSocial(actor, target, data.IntendedCommodityString))
					{
						if(!ListContainsSocial(results, social))
						{
							if(!ListContainsSocial(otherInteractions, social))
								results.Add(social);
						}
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Two candidates with the same name count as the same social, unless the name contains
		/// "$x" and both have topics with different parameters. A null list contains nothing.
		/// </summary>
		static bool ListContainsSocial(List<SocialInteractionCandidate> results, SocialInteractionCandidate social)
		{
			if (results != null)
			{
				foreach (SocialInteractionCandidate action in results)
				{
					if (action.Name == social.Name)
					{
						if (!action.Name.Contains("$x") ||
							action.Topic == null ||
							social.Topic == null ||
							(action.Topic.Parameter == social.Topic.Parameter))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		#region GroupingSituation Helper Functions

		public void RemoveInvalidTopics()
		{
			int i = 0;
			// The index advances only when a topic is kept, because RemoveAt shifts the next topic
			// into the same slot.
			while (i < mActiveTopics.Count)
			{
				ActiveTopic topic = this.mActiveTopics[i];

				if (!topic.PassesTestFunction())
				{
					this.mActiveTopics.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}
		#endregion

		/// <summary>
		/// Average position of all members. With one member it is that member's position, and with
		/// none it is the zero vector.
		/// </summary>
		public Vector3 CalculateCentroid()
		{
			Vector3 centroid = Vector3.Zero;
			foreach (Sim s in this.mMembers)
			{
				centroid += s.Position;
			}

			if (this.mMembers.Count > 1)
			{
				centroid /= this.mMembers.Count;
			}
			return centroid;
		}

		private void InitializeForNewConversation()
		{
			foreach (Sim s in this.mMembers)
			{
				s.SocialComponent.ClearActionMemory();
			}
		}

		private void ResetSocialCount()
		{
			int numSocials = RandomUtil.GetInt(kMinNumSocialsBeforeSimsConsiderLeaving, kMaxNumSocialsBeforeSimsConsiderLeaving);
			this.NumSocialsLeftInConversationBeforeSimsConsiderAutonomouslyLeaving = numSocials;
		}

		/// <summary>
		/// One-at-a-time gate for joining. If another join is pending, the caller idles and yields
		/// until the gate frees, the interaction is cancelled, the actor has an exit reason, or the
		/// join timeout passes. It returns false when the gate is still taken. A true result takes
		/// the gate, which EndJoin must release.
		/// </summary>
		public bool BeginJoin(InteractionInstance callingInteraction)
		{
			if (mJoinCnt > 0)
			{
				DateAndTime timeStarted = SimClock.CurrentTime();

				while ((mJoinCnt > 0) && (!callingInteraction.Cancelled) && (!callingInteraction.InstanceActor.HasExitReason()) && ((SimClock.ElapsedTime(TimeUnit.Minutes, timeStarted) < kMaxTimeToJoinConversation)))
				{
					callingInteraction.InstanceActor.LoopIdle();
					Simulator.Sleep(0);
				}

				if (mJoinCnt > 0)
				{
					return false;
				}
			}
			mJoinCnt++;
			return true;
		}

		public void EndJoin()
		{
			mJoinCnt--;
		}



		/// <summary>
		/// A new member starts with cleared action memory, is added to the group situation, and
		/// restarts the count of socials before leaving.
		/// </summary>
		public void AddSim(Sim sim)
		{
			this.mMembers.Add(sim);
			sim.SocialComponent.ClearActionMemory();
			this.SocialGroupSituation.SimAddedToConversation(sim);
			this.ResetSocialCount();
		}

		/// <summary>
		/// Removes a Sim and lets each remaining member react. An exit commodity in their shared
		/// context makes the remaining member leave the group situation. The context decays, and a
		/// remaining child or younger member fills the leaver's family-oriented motive. Turn and
		/// last-talker are moved on, and romantic context and paused buffs are handled. When only
		/// one member is left, that Sim is removed as well and the conversation is finished.
		/// </summary>
		public void RemoveSim(Sim sim)
		{
			if (mDiscourageRegion != null)
			{
				mDiscourageRegion.RemoveMember(sim);
			}
			this.mMembers.Remove(sim);
			sim.RemoveRole(this.SocialGroupSituation);
			foreach (Sim s in this.mMembers)
			{
				// Pairs in which both descriptions are invalid are skipped.
				if (!sim.SimDescription.IsValidDescription && !s.SimDescription.IsValidDescription)
					continue;
				Relationship r = Relationship.Get(sim, s, false);
				if (r != null)
				{
					ShortTermContext c = r.STC;
					if (c != null)
					{
						CommodityTypes otherCommodity = c.CurrentCommodity;
						foreach (CommodityTypes commodity in GroupingSituation.kShortTermCommoditiesToExit)
						{
							if (otherCommodity == commodity)
							{
								GroupingSituation.RemoveSimFromGroupSituation(s, GroupingSituation.LeavingReasons.MemberConflict);
								break;
							}
						}

						c.DecayCurrentCommodityValue(SocialComponent.kSTCDecayRateMultiplier);
					}
					if (s.SimDescription.ChildOrBelow && !sim.HasBeenDestroyed &&
						sim.Motives.HasMotive(CommodityKind.TraitFamilyOriented))
						sim.Motives.SetMax (CommodityKind.TraitFamilyOriented);
				}
				
			}
			// The Sim is already out of the list, so NextSim finds no index and returns the first
			// remaining member.
			if (this.mWhoseTurn == sim)
			{
				this.mWhoseTurn = this.NextSim(sim);
			}
			if (this.mWhoTalkedLast == sim)
			{
				this.mWhoTalkedLast = this.NextSim(sim);
			}

			ResetRomanticContext(sim);

			SocialInteractionA.UnpauseSocialContextBuffs(sim);

			if (mMembers.Count == 1)
			{
				Sim other = mMembers[0];
				other.SocialComponent.SetConversation(null);//prevent infinite recursion
				this.mMembers.Remove(other);
				other.RemoveRole(this.SocialGroupSituation);

				SocialInteractionA.UnpauseSocialContextBuffs(other);

				// A negative context between the last two Sims triggers the remaining Sim's trait
				// reaction to ending a conversation badly.
				if (sim.SimDescription.IsValidDescription || other.SimDescription.IsValidDescription)
				{
					Relationship relationship = Relationship.Get(sim, other, false);
					if (relationship != null)
					{
						if (relationship.STC.InNegativeContext)
						{
							ActorSystems.TraitFunctions.TraitReactionToFinishingConversationNegatively(other, Sims3.Gameplay.ActorSystems.ReactionSpeed.AfterInteraction);
						}
					}
				}

				other.SocialComponent.LeaveConversation();
				FinishConversation(sim, other);
			}



			if (sim.SocialComponent != null)
			{
				sim.SocialComponent.ClearPlayerIntendedSocialCommodity();
			}

			ClearTopicalSocialsAlreadyUsedWhenSimLeavesConversation(sim);
		}

		/// <summary>
		/// When the leaving Sim has a romance buff and its partner is still in this conversation,
		/// it schedules or reschedules a single alarm, shared by the pair, that later moves their
		/// context back toward Amorous. FirstRomance is checked first, then JustMarried, then
		/// NewlyEngaged. Without one of these buffs the interval stays 0 and nothing happens.
		/// </summary>
		void ResetRomanticContext(Sim sim)
		{
			float timeInterval = 0;
			float bonusToSTC = 0;

			if (sim.BuffManager.HasElement(BuffNames.FirstRomance))
			{
				timeInterval = ActorSystems.BuffFirstRomance.TimeToRefreshContext;
				bonusToSTC = ActorSystems.BuffFirstRomance.BonusToRomanticSTC;
			}
			else if (sim.BuffManager.HasElement(BuffNames.JustMarried))
			{
				timeInterval = ActorSystems.BuffJustMarried.TimeToRefreshContext;
				bonusToSTC = ActorSystems.BuffJustMarried.BonusToRomanticSTC;
			}
			else if (sim.BuffManager.HasElement(BuffNames.NewlyEngaged))
			{
				timeInterval = ActorSystems.BuffNewlyEngaged.TimeToRefreshContext;
				bonusToSTC = ActorSystems.BuffNewlyEngaged.BonusToRomanticSTC;
			}

			Sim partner = null;
			if (sim.Partner != null)
			{
				partner = sim.Partner.CreatedSim;
			}

			if ((timeInterval > 0) &&
				(sim.Partner != null) &&
				(mMembers.Contains(partner)))
			{
				//The conversation from which the sim left has a partner in it, and has the buff and the interval is not invalid...

				if ((sim.RomanticBuffSTCReset == AlarmHandle.kInvalidHandle) &&
					(partner.RomanticBuffSTCReset == AlarmHandle.kInvalidHandle))
				{
					// The alarm adds the bonus only if the partner is not then in a conversation
					// with this Sim and the context is not already Amorous. It always clears the
					// handle afterwards.
					sim.RomanticBuffSTCReset = sim.AddAlarm(timeInterval, TimeUnit.Minutes, delegate()
					{
						if (partner != null)
						{
							//fix the context, but only if his or her new conversation is not with the sim that the
							//partner previously had only a few hours ago in the Sim timeline

							if ((partner.Conversation == null) || (!partner.Conversation.ContainsSim(sim)))
							{
								Relationship relationship = Relationship.Get(sim, partner, false);
								if ((relationship != null) && (relationship.STC.CurrentCommodity != CommodityTypes.Amorous))
								{
									relationship.STC.Update(sim, partner, CommodityTypes.Amorous, bonusToSTC);
								}
							}
						}

						sim.RomanticBuffSTCReset = AlarmHandle.kInvalidHandle;
					}, "Romantic Buff: Reset STC to Flirty", AlarmType.DeleteOnReset);
				}
				else if (sim.RomanticBuffSTCReset != AlarmHandle.kInvalidHandle)
				{
					sim.SetNewAlarmTime(sim.RomanticBuffSTCReset, timeInterval, TimeUnit.Minutes);
				}
				else
				{
					partner.SetNewAlarmTime(partner.RomanticBuffSTCReset, timeInterval, TimeUnit.Minutes);
				}
			}
		}

		/// <summary>
		/// Ends the group situation, disposes it, and cleans up the discourage region.
		/// </summary>
		void FinishConversation(Sim sim, Sim other)
		{
			this.SocialGroupSituation.Exit();

			this.SocialGroupSituation.Dispose();

			this.mDiscourageRegion.Cleanup();
		}

		#region Topical Socials
		/// <summary>
		/// Reports whether the actor has used this topical social in the conversation. The lookup
		/// is keyed by actor and social only.
		/// </summary>
		public bool HasTopicalSocialAlreadyBeenUsed(Sim actor, Sim target, string social)
		{
			Dictionary<string, bool> alreadyUsedSocialsForThisSim;
			if(mTopicalSocialsAlreadyUsed.TryGetValue(actor, out alreadyUsedSocialsForThisSim))
			{
				bool retValue = false;
				alreadyUsedSocialsForThisSim.TryGetValue(social, out retValue);
				return retValue;
			}

			return false;
		}

		/// <summary>
		/// Creates the actor's set on first use.
		/// </summary>
		void AddUsedTopicalSocial(Sim actor, Sim target, string social)
		{
			Dictionary<string, bool> alreadyUsedSocialsForThisSim;
			if(!mTopicalSocialsAlreadyUsed.TryGetValue(actor, out alreadyUsedSocialsForThisSim))
			{
				alreadyUsedSocialsForThisSim = new Dictionary<string, bool>();
				mTopicalSocialsAlreadyUsed[actor] = alreadyUsedSocialsForThisSim;
			}
			
			alreadyUsedSocialsForThisSim[social] = true;
		}

		/// <summary>
		/// Forgets the leaving Sim's used topical socials, so a return to the conversation starts
		/// fresh.
		/// </summary>
		void ClearTopicalSocialsAlreadyUsedWhenSimLeavesConversation(Sim sim)
		{
			mTopicalSocialsAlreadyUsed.Remove(sim);
		}
		#endregion
	}
}
