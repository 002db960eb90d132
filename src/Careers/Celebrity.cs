using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Services;
namespace Sims3.Gameplay.Careers
{
	[Persistable]
	public class Celebrity
	{
		[Tunable]
		public static ReactionBroadcasterParams kBroadcasterParams = new ReactionBroadcasterParams();
		[Tunable, TunableComment("Reaction broadcaster parameters for EP3 Celebrities.")]
		public static ReactionBroadcasterParams kBroadcasterParamsEp3Celebrity = new ReactionBroadcasterParams();
		[Tunable]
		public static float kChanceOfSimReacting = 0.8f;
		[Tunable]
		public static float kProportionOfSimsThatRespondNegatively = 0.2f;
		[Tunable]
		public static float kCheersCounterScoreRequiredForBuff = 10f;
		[Tunable, TunableComment("Score at which the EP3 Celebrity Sim gets the *positive* 'Got Recognized' moodlet.")]
		public static float kCheersCounterScoreRequiredForBuffEp3Celebrity = 5;
		[Tunable, TunableComment("Score at which the EP3 Celebrity Sim gets the *negative* 'Got Recognized' moodlet.")]
		public static float kCheersCounterScoreRequiredForDebuffEp3Celebrity = -1f;
		[Tunable]
		public static float kCheersCounterTimeLimitInHours = 2f;
		[Tunable, TunableComment("We count backward this many Sim hours from the current time in determining the score of the accumulated reactions (e.g. Star Struck, etc.) an EP3 Celebrity has received (in determining whether he/she should receive the 'Got Recognized' moodlet).")]
		public static float kCheersCounterTimeLimitInHoursEp3Celebrity = 2f;
		[Tunable]
		public static float kCheersCounterScoreForPositiveReaction = 1f;
		[Tunable, TunableComment("We increase the score by this amount each time a Sim positively reacts (e.g. Star Struck) to an EP3 Celebrity Sim.")]
		public static float kCheersCounterScoreForPositiveReactionEp3Celebrity = 1f;
		[Tunable]
		public static float kCheersCounterScoreForNegativeReaction = -0.3f;
		[Tunable, TunableComment("We increase the score by this amount (so probably want to use a negative value here) each time a Sim negatively reacts (e.g. Star Struck) to an EP3 Celebrity Sim.")]
		public static float kCheersCounterScoreForNegativeReactionEp3Celebrity = -0.5f;
		[Tunable]
		public static ReactionTypes[] kPositiveReactions = new ReactionTypes[]
		{
			ReactionTypes.Cheer,
			ReactionTypes.Wave
		};
		[Tunable]
		public static ReactionTypes[] kNegativeReactions = new ReactionTypes[]
		{
			ReactionTypes.Boo
		};
		[Tunable]
		public static InteractionPriorityLevel kReactionPriority = InteractionPriorityLevel.Autonomous;
		[Tunable]
		public static CommodityTypes kPositiveReactionSTC = CommodityTypes.Friendly;
		[Tunable]
		public static float kPositiveReactionStcIncrement = 100f;
		[Tunable, TunableComment("STC value increment for Sim reacting positively (e.g. Star Struck, Take Cell Phone Picture, Ask For Autograph, etc.) to an EP3 Celebrity (i.e. when entering Celebrity's broadcaster radius).")]
		public static float kPositiveReactionStcIncrementEp3Celeb = 25;
		[Tunable]
		public static float kPositiveReactionLtrIncrement = 100f;
		[Tunable]
		public static float kChanceOfSimsInteractingAfterReactingPositively = 0.8f;
		[Tunable, TunableComment("Valid values: 0.0 to 1.0.  If we've decided the Sims will interact with each other (after reacting positively) and the celeb Sim is able to sign an autograph (i.e. in an appropriate career/level), this value is the chance the interaction is an 'Ask for Autograph' interaction.  On the other hand, 1.0 minus this value is the chance we choose a social (which will be randomly chosen from the list of socials specified in this tuning file).")]
		public static float kChanceAskForAutographVsSocialAfterPositiveReaction = 0.5f;
		[Tunable]
		public static InteractionPriorityLevel kSocialAfterPositiveReactionPriority = InteractionPriorityLevel.Autonomous;
		[Tunable]
		public static string[] kSocialsAfterPositiveReaction = new string[]
		{
			"Greet Friendly"
		};
		[Tunable, TunableComment("When we choose the 'Star Struck' reaction this is the percent chance that we'll play the corresponding star struck animation.  Otherwise we'll play one of the base game reaction-to-celebrity animations (but still apply the Star Struck moodlet).  Design requested this for variety.  Valid values: 0 to 1.")]
		public static float kChanceStarStruckPlaysStarStruckAnim = 0.65f;
		private Sim mOwner;
		private ReactionBroadcaster mBroadcaster;
		private List<Sim> mWaitingToReact = new List<Sim>();
		/// <summary>
		/// One entry per successful reaction; the time is used to expire it from the scoring window
		/// and the reactor id is used to block repeat reactions.
		/// </summary>
		private struct ReactionRecord
		{
			public ObjectGuid mReactor;
			public DateAndTime mReactionTime;
			public bool mPositive;
		}
		private List<ReactionRecord> mReactions = new List<ReactionRecord>();
		public enum ReactionToCelebrity : short
		{
			Undefined,
			BaseGameNoticedCelebrity,
			Ep3StarStruck,
			Ep3AskForAutograph,
			Ep3TakeCellPhonePhotoSingleSim,
			Ep3TakeCellPhonePhotoPaired
		}
		/// <summary>
		/// Parameterless constructor for persistence; it starts no broadcaster, so StartBroadcaster
		/// has to be called before reactions are received.
		/// </summary>
		private Celebrity() :
			base()
		{
		}
		public Celebrity(Sim owner)
		{
			mOwner = owner;
			StartBroadcaster();
		}
		public void StartBroadcaster()
		{
			// Calling this again while running keeps the existing broadcaster rather than creating
			// a second one.
			if (mBroadcaster == null)
			{
				// The params are chosen once, when the broadcaster starts; a change to IsCelebrity
				// takes effect only after StopBroadcaster and StartBroadcaster.
				ReactionBroadcasterParams broadcasterParamsToUse = mOwner.SimDescription.IsCelebrity ? kBroadcasterParamsEp3Celebrity : kBroadcasterParams;
				mBroadcaster = new ReactionBroadcaster(mOwner, broadcasterParamsToUse, OnEntered);
			}
		}
		public void StopBroadcaster()
		{
			if (mBroadcaster != null)
			{
				mBroadcaster.Dispose();
				mBroadcaster = null;
			}
		}
		public void Dispose()
		{
			StopBroadcaster();
		}
		private void OnEntered(Sim actor, ReactionBroadcaster broadcaster)
		{
			float score;
			// ScoreReactionRecords returns true as soon as it finds a live record for this actor,
			// so a Sim who already reacted inside the time window is skipped until that record
			// expires. It also prunes expired records as a side effect.
			if (actor.SimDescription.ChildOrAbove && ScoreReactionRecords(out score, actor.ObjectId) == false &&
				!mWaitingToReact.Contains(actor))
			{
				bool ep3CelebrityBehavior;
				float chanceOfSimReacting = GetChanceOfSimReacting(actor, out ep3CelebrityBehavior);
				if (RandomUtil.RandomChance01(chanceOfSimReacting))
				{
					// The actor stays in this list until a reaction callback or a failed push
					// removes it; every path that does not end in a reaction callback must remove
					// it here, or the Sim can never react to this owner again.
					mWaitingToReact.Add(actor);
					ResourceKey moodlet = ResourceKey.kInvalidResourceKey;
					bool positiveReaction;

					// 20% chance the Sim will react negatively.
					if (mOwner.SimDescription.IsCelebrity == false)
					{
						// Picks the same outcome for a given owner/reactor pair every time, so a
						// bystander who booed once boos again. XOR of the two ids mod 128 is in
						// 0..127; with kProportionOfSimsThatRespondNegatively at 0.2 the cutoff is
						// 25.6, so the 26 residues 0..25 give a negative reaction, about 20%.
						positiveReaction =
							((mOwner.ObjectId.Value ^ actor.ObjectId.Value) % 128 > (128 * Celebrity.kProportionOfSimsThatRespondNegatively));
					}
					else
					{
						// EP3 Celebrities cause a positive reaction all the time.
						positiveReaction = true;
					}

					// Publicly disgraced?
					if (mOwner.BuffManager.HasElement(BuffNames.PubliclyDisgraced))
					{
						positiveReaction = false;
						moodlet = ResourceKey.CreatePNGKey("moodlet_publiclydisgraced", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP3));
					}

					if (positiveReaction)
					{
						DoPositiveReaction(actor, ep3CelebrityBehavior);
					}
					else
					{
						ReactionTypes reaction = RandomUtil.GetRandomObjectFromList(kNegativeReactions);
						if (!actor.PlayReaction
							(reaction, new InteractionPriority(kReactionPriority),
							mOwner, null, moodlet, ThoughtBalloonAxis.kDislike,
							ReactionSpeed.NowOrLater, null, OnSimReactedNegative,
							false,
							actor.ReactionDefaultTimeout, (moodlet != ResourceKey.kInvalidResourceKey), false))
						{
							mWaitingToReact.Remove(actor);
						}
					}
				}
			}
		}

		/// <summary>
		/// The 'actor' positively reacts to the EP3 Celebrity that owns this object.
		/// </summary>
		/// <param name="actor">The Sim who is reacting positively toward the EP3 Celebrity
		/// for owning this object.</param>
		/// <param name="ep3CelebrityBehavior"><c>True</c> if EP3 Sim is a Celebrity.</param>
		private void DoPositiveReaction(Sim actor, bool ep3CelebrityBehavior)
		{
			if (ep3CelebrityBehavior)
			{
				ReactionToCelebrity reactionToCelebrity = GetReactionToCelebrity();
				switch (reactionToCelebrity)
				{
					case ReactionToCelebrity.Ep3StarStruck:
						ReactionTypes reactionType = ReactionTypes.StarStruck;

						/*
						 * 65% chance (per design decision) we'll play the StarStruck animation.
						 * Otherwise, we'll just play a base-game reaction-to-celebrity animation
						 * but we'll still add the StarStruck moodlet below.
						 */
						if (actor.SimDescription.ToddlerOrBelow ||
							RandomUtil.RandomChance01(1f - Celebrity.kChanceStarStruckPlaysStarStruckAnim))
						{
							reactionType = RandomUtil.GetRandomObjectFromList(kPositiveReactions);
						}
						// A Sim already running a reaction does not get a second one queued; the
						// short-circuit skips PlayReaction and releases the Sim from the waiting
						// list.
						if ((actor.InteractionQueue.HasInteractionOfType(ReactionInteraction.Singleton) ||
							!actor.PlayReaction
								(reactionType, new InteractionPriority(kReactionPriority),
								mOwner, string.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kLike,
								ReactionSpeed.NowOrLater, null, OnSimReactedStarStruck, false, actor.ReactionDefaultTimeout)))
						{
							mWaitingToReact.Remove(actor);
						}
						break;
					case ReactionToCelebrity.Ep3AskForAutograph:
						if(!PushReactionToCelebrityInteraction(actor, AskForAutograph.SingletonForBroadcaster, InteractionPriorityLevel.High))
						{
							/*
							 * If, for some reason, we could not add the AskForAutograph
							 * interaction to the Sim's queue, then we just don't bother
							 * playing a reaction animation nor adding the Star struck moodlet.
							 */
							mWaitingToReact.Remove(actor);
						}
						break;
					case ReactionToCelebrity.Ep3TakeCellPhonePhotoSingleSim:
						if(!PushReactionToCelebrityInteraction(actor, TakeCellPhonePhotoSingleSim.Singleton, InteractionPriorityLevel.Autonomous))
						{
							/*
							 * If, for some reason, we could not add the reaction (i.e. Take
							 * Cell Phone Photo) interaction to the Sim's queue, then don't
							 * bother playing a reaction animation nor adding the Star
							 * struck moodlet.
							 */
							mWaitingToReact.Remove(actor);
						}
						break;
					case ReactionToCelebrity.Ep3TakeCellPhonePhotoPaired:
						InteractionQueue queue = actor.InteractionQueue;
						// The paired photo is only tried when the Sim has at most one queued
						// interaction. If the queue is busier nothing is pushed, and the Sim is
						// removed from the waiting list.
						if (queue != null && queue.Count <= 1)
						{
							InteractionInstance currentInteraction = queue.GetCurrentInteraction();
							// A current user-directed or higher interaction is not interrupted by
							// the UserDirected photo push.
							if((currentInteraction != null && currentInteraction.GetPriority().Level >= InteractionPriorityLevel.UserDirected)||
								!PushReactionToCelebrityInteraction(actor, TakeCellPhonePhotoPaired.Singleton, InteractionPriorityLevel.UserDirected))
							{
								/*
								 * If, for some reason, we could not add the reaction (i.e. Take
								 * Cell Phone Photo) interaction to the Sim's queue, then don't
								 * bother playing a reaction animation nor adding the Star
								 * struck moodlet.
								 */
								mWaitingToReact.Remove(actor);
							}
						}
						else
						{
							mWaitingToReact.Remove(actor);
						}
						break;
					case ReactionToCelebrity.Undefined:
					default:
						mWaitingToReact.Remove(actor);
						break;
				}
			}
			else
			{
				// If a reaction is already queued nothing is played here, and the Sim is
				// removed from the waiting list.
				if (actor.InteractionQueue.HasInteractionOfType(ReactionInteraction.Singleton) == false)
				{
					ReactionTypes reaction = RandomUtil.GetRandomObjectFromList(kPositiveReactions);
					if (!actor.PlayReaction
						(reaction, new InteractionPriority(kReactionPriority),
						mOwner, string.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloonAxis.kLike,
						ReactionSpeed.NowOrLater, null, OnSimReactedNoticedCelebrityPositive, false,
						actor.ReactionDefaultTimeout))
					{
						mWaitingToReact.Remove(actor);
					}
				}
				else
				{
					mWaitingToReact.Remove(actor);
				}
			}
		}

		/// <summary>
		/// Push the passed-in reaction-to-celebrity interaction into the Sim's queue.
		/// </summary>
		/// <param name="actor">The Sim who is reacting positively toward the EP3 Celebirty that
		/// owns this celebrity broadcaster object.</param>
		/// <param name="interactionDefinition">The reaction-to-celebrity interaction definition.</param>
		/// <param name="priorityLevel">The priority level of the generated reaction-to-celebrity
		/// interaction.</param>
		/// <returns><c>True</c> if we were able to queue the interaction, <c>False</c> otherwise.</returns>
		private bool PushReactionToCelebrityInteraction(Sim actor, InteractionDefinition interactionDefinition, InteractionPriorityLevel priorityLevel)
		{
			// Create the interaction object
			InteractionObjectPair iop = new InteractionObjectPair(interactionDefinition, mOwner);

			// Create the interaction parameters.
			InteractionInstanceParameters parameters =
				new InteractionInstanceParameters
					(iop, actor, new InteractionPriority(priorityLevel),
					false, true);

			// Test whether or not the interaction can run.
			GreyedOutTooltipCallback callback = null;
			// The test runs before the instance is created so an interaction that cannot run is
			// never added to the queue.
			if (iop.InteractionDefinition.Test(ref parameters, ref callback) != InteractionTestResult.Pass)
			{
				return false;
			}

			// Generate the reaction-to-celebrity interaction instance.
			InteractionInstance instance = interactionDefinition.CreateInstanceFromParameters(ref parameters);
			if (!actor.InteractionQueue.Add(instance))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// This method returns the Sim's reaction to celebrity selection by examining mood
		/// event listeners, reaction-to-celebrity moods, cooldown timers, etc.
		/// </summary>
		/// <returns>We return the visual/animation reaction that the celebrity Sim sees or
		/// is exposed to and should We reacted to.</returns>
		private ReactionToCelebrity GetReactionToCelebrity()
		{
			/**
			 * This array is parallel to sEp3ReactionsToCelebrities.
			 * Some of the items may have a weight of zero in the arry below.
			 */
			float[] relativeWeights = new float[CelebrityManager.sEp3ReactionsToCelebrities.Length];
			CelebrityManager celebManager = mOwner.CelebrityManager;
			bool allWeightsAreZero = true;
			for (int idx = 0; idx < relativeWeights.Length; idx++)
			{
				float testResult = celebManager.ReactionToCelebrityTypeTest(idx) ?
					CelebrityManager.kReactionToCelebrityRelativeWeights[idx] : 0f;
				if (testResult > 0f)
				{
					allWeightsAreZero = false;
				}
				relativeWeights[idx] = testResult;
			}

			// GetWeightedIndex is not called with all-zero weights; Undefined makes the caller
			// release the Sim.
			if (allWeightsAreZero)
			{
				return ReactionToCelebrity.Undefined;
			}
			else
			{
				int visibleReactionIndex = RandomUtil.GetWeightedIndex(relativeWeights);
				return CelebrityManager.sEp3ReactionsToCelebrities[visibleReactionIndex];
			}
		}

		// True if EP3 Sim is a celebrity and the reactor is not friend or romantic with Sim.
		private bool CommonTestReactionToEp3Celebrity(Sim reactor)
		{
			if (mOwner.SimDescription.IsCelebrity == false)
			{
				return false;
			}
			Relationship relationship = Relationship.Get(reactor, mOwner, false);
			if (relationship != null && relationship.AreFriendsOrRomantic())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// This method calculates whether or not we should react to the presence of
		/// the celebrity Sim.
		/// </summary>
		/// <param name="reactor">The Sim who is reacting (i.e. wants a chance to react)
		/// toward the EP3 Celebirty that owns this celebrity broadcaster object.</param>
		/// <param name="ep3CElebrityBehavior">OUT. <c>True</c> if sim is EP3 Celebrity that
		/// owns the celebrity broadcaster object.</param>
		/// <returns>The probability [0, 1] the celebrity Sim in proximity of the reactor Sim and
		/// will react.  If zero, we won't bother reacting.</returns>
		private float GetChanceOfSimReacting(Sim reactor, out bool ep3CElebrityBehavior)
		{
			ep3CElebrityBehavior = false;

			if (reactor == null ||
				reactor.Household == mOwner.Household)
			{
				// Don't react to one of our family members.
				return 0f;
			}

			// Don't have butlers react to households.
			if (reactor.Service is Butler)
			{
				return 0f;
			}

			// Imaginary friends that are not real don't react to celebrities.
			OccultImaginaryFriend iFriend;
			if (OccultImaginaryFriend.TryGetOccultFromSim(reactor, out iFriend))
			{
				if(!iFriend.IsReal)
				{
					return 0f;
				}
			}

			float chanceOfSimReacting = 0f;
			if (CommonTestReactionToEp3Celebrity(reactor))
			{
				/*
				 * If the minimum celebrity level for a reaction is somehow
				 * greater than the celebrity's level we ignore this reaction
				 * at this time.
				 */
				ep3CElebrityBehavior = true;
				uint celebLevel = mOwner.CelebrityManager.Level;
				// Both checks are needed: the owner must reach the lowest level any EP3 reaction
				// allows, and the reactor must be less famous than the owner.
				if (celebLevel >= GetMinimumCelebrityLevelForReaction() &&
					celebLevel > reactor.CelebrityManager.Level)
				{
					// the sim can react.

					chanceOfSimReacting = CelebrityManager.kBaseChanceNearbySimReactsToCelebrity;

					// The bonus scales linearly with level between the two tuned endpoints.
					// Example with endpoints 0 and 0.3 over levels 1 to 5: level 3 adds 0.15.
					chanceOfSimReacting += MathHelpers.LinearInterpolate
						((float)CelebrityManager.LowestVisibleLevel, (float)CelebrityManager.HighestLevel,
						CelebrityManager.kBonusChanceNearbySimReactsToCelebrityFromCelebrityLevel[0],
						CelebrityManager.kBonusChanceNearbySimReactsToCelebrityFromCelebrityLevel[1],
						(float)celebLevel);
				}
			}
			else
			{
				chanceOfSimReacting = kChanceOfSimReacting;
			}
			return chanceOfSimReacting;
		}

		/// <summary>
		/// This method returns the minimum celebrity level among the five EP3
		/// Sim reactions to celebrities.
		/// </summary>
		/// <returns></returns>
		private uint GetMinimumCelebrityLevelForReaction()
		{
			// Starts at HighestLevel so an empty tuning list yields HighestLevel, requiring
			// maximum fame before any EP3 reaction is tried.
			uint minValue = CelebrityManager.HighestLevel;
			foreach (uint minCelebrityLevel
				in CelebrityManager.kMinCelebrityLevelForReactionToCelebrity)
			{
				if (minCelebrityLevel < minValue)
				{
					minValue = minCelebrityLevel;
				}
			}
			return minValue;
		}

		public void RemoveSimFromWaitingToReactList(Sim sim)
		{
			mWaitingToReact.Remove(sim);
		}

		public void OnSimReactedNoticedCelebrityPositive(Sim reactor, GameObject target, ReactionTypes reactionType,
			ReactionSpeed speed, bool succeeded)
		{
			OnSimReactedPositive(reactor, target, ReactionToCelebrity.BaseGameNoticedCelebrity, succeeded);
		}

		public void OnSimReactedStarStruck(Sim reactor, GameObject target, ReactionTypes reactionType,
			ReactionSpeed speed, bool succeeded)
		{
			OnSimReactedPositive(reactor, target, ReactionToCelebrity.Ep3StarStruck, succeeded);
		}

		private void OnSimReactedPositive(Sim reactor, GameObject target, ReactionToCelebrity reactionToCelebrity, bool succeeded)
		{
			// Removed whether or not the reaction succeeded, so a failed reaction lets the Sim try
			// again on its next entry into the radius.
			mWaitingToReact.Remove(reactor);

			if (succeeded)
			{
				OnSimReacted(reactor, true);

				// Creating the relationship if it is missing ensures the STC and LTR increment
				// always applies after a successful reaction.
				Relationship relationship = Sims3.Gameplay.Socializing.Relationship.Get(mOwner, reactor, true);
				if (relationship != null)
				{
					float stcIncrement = reactionToCelebrity == ReactionToCelebrity.BaseGameNoticedCelebrity ?
						kPositiveReactionStcIncrement : kPositiveReactionStcIncrementEp3Celeb;
					relationship.UpdateSTCAndLTR(reactor, mOwner, kPositiveReactionSTC, stcIncrement);
				}

				if (reactionToCelebrity == ReactionToCelebrity.Ep3StarStruck)
				{
					reactor.BuffManager.AddElement(BuffNames.StarStruck, Origin.FromSeeingACelebrity);
				}

				// Follow-up autographs and socials happen only after base-game reactions; EP3
				// reactions have their own interactions.
				if (reactionToCelebrity == ReactionToCelebrity.BaseGameNoticedCelebrity &&
					RandomUtil.RandomChance01(kChanceOfSimsInteractingAfterReactingPositively))
				{
					if (Sim.SignAutographTest(mOwner, AutographType.Individual) &&
						RandomUtil.RandomChance01(kChanceAskForAutographVsSocialAfterPositiveReaction))
					{
						Sim.PushAskForAutograph(reactor, mOwner, AutographType.Individual,
							new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior),
							Sim.AskForAutographState.Excited);
					}
					else
					{
						// The social is run with the owner as target and goes next in the
						// reactor's queue only if there is room; if not, nothing is retried.
						string socialToUse = RandomUtil.GetRandomStringFromList(kSocialsAfterPositiveReaction);
						InteractionDefinition def = new SocialInteractionA.Definition(socialToUse, null, null, true);
						InteractionInstance ii = def.CreateInstance(mOwner, reactor,
							new InteractionPriority(kSocialAfterPositiveReactionPriority),
							true, true);
						reactor.InteractionQueue.AddNextIfPossible(ii);
					}
				}
			}
		}

		private void OnSimReactedNegative(Sim reactor, GameObject target, ReactionTypes reactionType,
			ReactionSpeed speed, bool succeeded)
		{
			mWaitingToReact.Remove(reactor);
			if (succeeded)
			{
				OnSimReacted(reactor, false);
			}
		}

		// Called by the two methods above.
		public void OnSimReacted(Sim actor, bool wasPositive)
		{
			ReactionRecord r = new ReactionRecord();
			r.mReactionTime = SimClock.CurrentTime();
			r.mReactor = actor.ObjectId;
			r.mPositive = wasPositive;
			mReactions.Add(r);

			float score;
			// Passing InvalidObjectGuid means no record matches, so the loop always runs to the
			// end and score covers every record in the window.
			ScoreReactionRecords(out score, ObjectGuid.InvalidObjectGuid);

			/*
			 * If the Sim is an EP3 Celebrity, we produce a slightly different
			 * buff/moodlet for the player's perusal.
			 */
			bool isCelebrity = mOwner.SimDescription.IsCelebrity;

			float kReactionScoreRequirementForBuff = isCelebrity ?
				kCheersCounterScoreRequiredForBuffEp3Celebrity : kCheersCounterScoreRequiredForBuff;
			// Example for a non-celebrity owner: 10 cheers and 3 boos in two hours give 10 - 0.9 =
			// 9.1, below 10, so no buff. For an EP3 celebrity, 5 positives reach the buff
			// threshold of 5; two negatives alone give -1.0, which reaches the debuff threshold of
			// -1.
			if (score >= kReactionScoreRequirementForBuff)
			{
				AddCelebrityBuff();
			}
			else if(isCelebrity && score <= kCheersCounterScoreRequiredForDebuffEp3Celebrity)
			{
				AddCelebrityDebuff();
			}
		}

		/*
		 * This method calculates a score based on the positive and negative
		 * reactions we are storing; for EP3 Sims who actually ARE celebrities,
		 * we calculate the score differently.
		 */
		private bool ScoreReactionRecords(out float score, ObjectGuid returnTrueAtActor)
		{
			score = 0;

			bool isCelebrity = mOwner.SimDescription.IsCelebrity;

			// How long to store old reactions.
			float kCurrentTimeLimitInHours = isCelebrity ?
				kCheersCounterTimeLimitInHoursEp3Celebrity : kCheersCounterTimeLimitInHours;

			for (int i = 0; i < mReactions.Count; )
			{
				ReactionRecord r = mReactions[i];
				// Records older than the window are dropped in place; i is only advanced when a
				// record is kept, because RemoveAt shifts the next record into slot i.
				if (SimClock.ElapsedTime(TimeUnit.Hours, r.mReactionTime) >
					kCurrentTimeLimitInHours)
				{
					mReactions.RemoveAt(i);
				}
				else
				{
					// The early return leaves score partial and may leave later expired records in
					// place; callers that pass an actor id use only the return value, not the
					// score.
					if (r.mReactor == returnTrueAtActor)
					{
						return true;
					}
					if (r.mPositive)
					{
						float kCheersCounterScoreForPositiveReaction = isCelebrity ?
							Celebrity.kCheersCounterScoreForPositiveReactionEp3Celebrity : Celebrity.kCheersCounterScoreForPositiveReaction;

						score += kCheersCounterScoreForPositiveReaction;
					}
					else
					{
						float kCheersCounterScoreForNegativeReaction = isCelebrity ?
							Celebrity.kCheersCounterScoreForNegativeReactionEp3Celebrity : Celebrity.kCheersCounterScoreForNegativeReaction;

						score += kCheersCounterScoreForNegativeReaction;
					}
					i++;
				}
			}
			return false;
		}

		/// <summary>
		/// This method adds the 'Celebrity' moodlet or 'Got Recognized' moodlet,
		/// depending on whether the Sim in question has the Celebrity Manager
		/// SimDescription option.
		/// </summary>
		private void AddCelebrityBuff()
		{
			if (mOwner.SimDescription.IsCelebrity)
			{
				/*
				 * EP3 Celebrities get the 'Got Recognized' moodlet by reacting
				 * positively to being star struck or whatnot.
				 */
				mOwner.BuffManager.AddElement
					(BuffNames.GotRecognized, Origin.FromBeingRecognizedAsACelebrity);
			}
			else
			{
				// Other Sims get the old 'Celebrity' moodlet.
				mOwner.BuffManager.AddElement(BuffNames.Celebrity, Origin.FromBeingACelebrity);
			}
		}

		/// <summary>
		/// This method adds the 'Got Recognized --' buff to the Sim.
		/// </summary>
		private void AddCelebrityDebuff()
		{
			mOwner.BuffManager.AddElement
				(BuffNames.GotRecognizedNegative, Origin.FromBeingRecognizedAsACelebrity);
		}
	}
}
