/*
 * Runs a game of tag among Sims as a situation that keeps a hunter, a prey and a roster of players
 * with their interaction priorities. Creating it records the hunter's position as the origin and
 * enters the Playing state, which picks a random prey and gives every player a PlayTagInteraction.
 * The hunter's interaction routes toward PreyDestination while the others run to random points on
 * the lot, and the shared flags IsPreyOutOfBreath and IsHunterTaggingPrey coordinate a tag. When
 * all players report a successful round, SwitchHunter makes the prey the hunter and Playing starts
 * again with continuations; RemovePlayer ends the situation once fewer than two players remain.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.RouteDestinations;
using Environment = System.Environment;

namespace Sims3.Gameplay.Situations
{
	/// <summary>
	/// A situation in which Sim sims play a game of tag.
	/// The hunter is chosen by first come, first serve.
	/// The prey is chosen at random; at the end
	/// of each round the prey becomes the hunter.
	/// </summary>
	public class PlayTagSituation : RootSituation
	{
		#region Tunable & Constants

		/// <summary>
		/// Passed with kRelationshipLTRDelta to AddRelationshipUpdate, from a joining player toward
		/// each player already in the game.
		/// </summary>
		[Tunable]
		[TunableComment("Friendly STC, per hour, for Playing catch. This is among all players!")]
		private static float kRelationshipSTCDelta = 75f;
		[Tunable]
		[TunableComment("LTR gain, per hour, for Playing Catch. This is among all players!")]
		private static float kRelationshipLTRDelta = 2f;

		/// <summary>
		/// Seconds the hunter spends in DoTimedLoop at the start of each Run before its chase loop
		/// begins.
		/// </summary>
		[Tunable]
		[TunableComment("How long the hunter will wait, in seconds, before running after the prey")]
		private static float kHunterDelay = 1f;

		/// <summary>
		/// Compared squared in IsValidDestinationPoint, so a point must lie strictly inside this
		/// radius around mOrigin.
		/// </summary>
		[Tunable]
		[TunableComment("Maximum radial distance from where the interaction originated")]
		private static float kMaxDistanceFromOrigin = 40f;

		/// <summary>
		/// Also compared squared; a new point at exactly this distance from the runner's current
		/// point still counts as valid.
		/// </summary>
		[Tunable]
		[TunableComment("Minumum radial distance from where the current prey is")]
		private static float kMinDistanceFromCurrentPoint = 15f;

		/// <summary>
		/// Chance is max(kCatchBreathMinumumChance, weight * 1.5 - fitness); for example weight 0.6
		/// and fitness 0.5 give 0.9 - 0.5 = 0.4, which beats the 0.3 floor.
		/// </summary>
		[Tunable]
		[TunableComment("Multiplier k on weight, such that the chance of catching breath is weight * k - fitness")]
		private static float kCatchBreathWeightMultiplier = 1.5f;

		[Tunable]
		[TunableComment("Minimum chance of having to catch breath after running a leg")]
		private static float kCatchBreathMinumumChance = 0.3f;

		/// <summary>
		/// Rolled after the hunter finishes a route without tagging; a hit calls SelectRandomPrey.
		/// </summary>
		[Tunable]
		[TunableComment("Chance that the hunter switches prey after running a leg")]
		private static float kChangePreyChance = 0.2f;

		/// <summary>
		/// With kPercentDistanceForLaughMax this bounds how far before the end of a route the vox
		/// callback fires; on a 20 unit route it is a random distance between 6 and 16.
		/// </summary>
		[Tunable]
		[TunableComment("Min percent of total distance the sim will play the laugh sound")]
		private static float kPercentDistanceForLaughMin = 0.3f;

		[Tunable]
		[TunableComment("Max percent of total distance the sim will play the laugh sound")]
		private static float kPercentDistanceForLaughMax = 0.8f;


		#endregion

		/// <summary>
		/// The hunting Sim.
		/// </summary>
		private Sim mHunter;

		/// <summary>
		/// The prey Sim.
		/// </summary>
		private Sim mPrey;

		/// <summary>
		/// Where the hunter stood when play started.
		/// </summary>
		private Vector3 mOrigin;

		/// <summary>
		/// The prey's destination. Great for three purposes:
		/// 1) Optimization of route
		/// 2) Pre-determination of hunter's next route
		/// 3) Flow control.
		/// </summary>
		private Vector3 mPreyDestination;

		/// <summary>
		/// Set only by the prey while it plays its breathing animation; the hunter can tag only
		/// while this is true.
		/// </summary>
		private bool mIsPreyOutOfBreath;

		/// <summary>
		/// Set by the hunter when it tags; the prey's loop clears it after breathing and then ends
		/// the round.
		/// </summary>
		private bool mIsHunterTaggingPrey;

		/// <summary>
		/// False from the construction of each Playing state until the end of its Init, and cleared
		/// again when an interaction's loop ends; WaitForSituationToBeReady spins on it.
		/// </summary>
		private bool mIsReady;

		/// <summary>
		/// Set only by RemovePlayer, when fewer than two players remain.
		/// </summary>
		private bool mHasExited;

		/// <summary>
		/// Copied into every PlayTagInteraction's InteractionStartedAt, so players who join later
		/// share the game's start time.
		/// </summary>
		private DateAndTime mSituationStartedAt;

		#region Accessors

		public Sim Hunter {
			get { return mHunter; }
			set { mHunter = value; }
		}

		public Sim Prey {
			get { return mPrey; }
			set { mPrey = value; }
		}

		public Vector3 PreyDestination {
			get { return mPreyDestination; }
			set { mPreyDestination = value; }
		}

		public bool IsPreyOutOfBreath {
			get { return mIsPreyOutOfBreath; }
			set { mIsPreyOutOfBreath = value; }
		}

		public bool IsHunterTaggingPrey {
			get { return mIsHunterTaggingPrey; }
			set { mIsHunterTaggingPrey = value; }
		}

		public bool IsReady {
			get { return mIsReady; }
			set { mIsReady = value; }
		}

		public bool HasExited
		{
			get { return mHasExited; }
		}

		public DateAndTime SituationStartedAt
		{
			get { return mSituationStartedAt; }
		}

		#endregion

		/// <summary>
		/// Maps each player to the priority used when its PlayTagInteraction is created. AddPlayer
		/// uses Dictionary.Add, so adding a Sim that is already a key throws; AskToJoinTest refuses
		/// Sims already present.
		/// </summary>
		public Dictionary<Sim, InteractionPriority> Players = 
			new Dictionary<Sim,InteractionPriority>();

		private PlayTagSituation() { }

		/// <summary>
		/// Both players are added before SetState, so Playing.Init finds them in Players.
		/// </summary>
		private PlayTagSituation(Sim hunter, Sim prey, Lot lot, InteractionPriority hunterPriority, InteractionPriority preyPriority)
			: base(lot)
		{
			mSituationStartedAt = SimClock.CurrentTime();
			mHunter = hunter;
			mPrey = prey;

			// The hunter is added into an empty roster, so it gets no events; adding the prey then
			// pairs it with the hunter.
			AddPlayer(hunter, hunterPriority, false);
			AddPlayer(prey, preyPriority, false);

			mOrigin = hunter.Position;

			// Entering Playing picks the prey again at random from everyone except the hunter.
			SetState(new Playing(this));
		}

		public static PlayTagSituation Create(Sim hunter, Sim prey, Lot lot, InteractionPriority hunterPriority, InteractionPriority preyPriority)
		{
			return new PlayTagSituation(hunter, prey, lot, hunterPriority, preyPriority);
		}

		/// <summary>
		/// For each existing player, sends game-played events in both directions, sends social
		/// events when the newcomer joined through the joinable path, and queues a friendly
		/// relationship update from the newcomer toward that player.
		/// </summary>
		public void AddPlayer(Sim newPlayer, InteractionPriority priority, bool isFromJoinable)
		{
			foreach (Sim sim in Players.Keys)
			{
				EventTracker.SendEvent(EventTypeId.kGamePlayed, newPlayer, sim);
				EventTracker.SendEvent(EventTypeId.kGamePlayed, sim, newPlayer);
				if(isFromJoinable)
				{
					EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, newPlayer, 
						sim, "Play Tag", false, true, false, CommodityTypes.Undefined));
					EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, sim,
						newPlayer, "Play Tag", true, true, false, CommodityTypes.Undefined));
				}

				newPlayer.SocialComponent.AddRelationshipUpdate(sim,
					CommodityTypes.Friendly, kRelationshipSTCDelta, kRelationshipLTRDelta);
			}
			// The role and roster entry are added after the loop, so the newcomer is never paired
			// with itself.
			newPlayer.AssignRole(this);
			Players.Add(newPlayer, priority);
		}

		/// <summary>
		/// Drops the player's relationship updates toward everyone left, then checks the roster
		/// size even when the player was not in it.
		/// </summary>
		public void RemovePlayer(Sim player)
		{
			if (Players.ContainsKey(player))
			{
				player.RemoveRole(this);
				Players.Remove(player);
				foreach (Sim sim in Players.Keys)
				{
					player.SocialComponent.RemoveRelationshipUpdate(sim);
				}
			}

            // With two players, removing one leaves one, so the remaining player gets a Finished
            // exit reason and the situation exits.
            if (Players.Count < 2)
            {
                mHasExited = true;
                ReportRoundCompleted();
                Exit();
            }
			else if(player == mHunter)
			{
				ReportRoundCompleted();
                mHunter = null;
                SelectRandomHunter();
			}
			else if(player == mPrey)
			{
                mPrey = null;
                SelectRandomPrey();
			}
		}

		/// <summary>
		/// Adds ExitReason.Finished to every player; PlayTagInteraction.Run removes it again after
		/// its loop so the next round can run.
		/// </summary>
		public void ReportRoundCompleted()
		{
            foreach (Sim sim in Players.Keys)
			{
                sim.AddExitReason(ExitReason.Finished);
			}
		}

		public void ReportJoinedPlayerCompleted(Sim sim, bool success)
		{
            // Forwards to the counter kept by the current child state, cast as Playing.
            Playing child = Child as Playing;
            child.ReportJoinedPlayerCompleted(sim, success);
		}

        /// <summary>
        /// Draws from a copy of the roster without the hunter; if only the hunter is left, mPrey
        /// stays null.
        /// </summary>
        public void SelectRandomPrey()
        {
            List<Sim> sims = GetPlayers();
            sims.Remove(mHunter);
            mPrey = null;

            if (sims.Count > 0)
            {
                mPrey = RandomUtil.GetRandomObjectFromList(sims);
            }
        }

        /// <summary>
        /// Mirror of SelectRandomPrey: excludes the prey and leaves mHunter null when no one else
        /// is left.
        /// </summary>
        public void SelectRandomHunter()
        {
            List<Sim> sims = GetPlayers();
            sims.Remove(mPrey);
            mHunter = null;

            if(sims.Count > 0)
            {
                mHunter = RandomUtil.GetRandomObjectFromList(sims);
            }
        }

		/// <summary>
		/// Iterates the copy from GetPlayers, so RemovePlayer can change Players, and even exit the
		/// situation, during the loop.
		/// </summary>
		public void VerifyAllPlayersStillPlayingTag()
		{
			foreach (Sim sim in GetPlayers())
			{
				if (!(sim.CurrentInteraction is PlayTagInteraction))
				{
					RemovePlayer(sim);
				}
			}
		}

		protected override void OnParticipantDeleted(Sim participant)
		{
			RemovePlayer(participant);
		}

		/// <summary>
		/// Builds a tab-separated text with the hunter, the prey, the prey's destination, and each
		/// player's current interaction and exit reason.
		/// </summary>
		private string DumpInformation()
		{
			string outputDump = "(tagdev) Play Tag dump:" + Environment.NewLine +
				"Hunter: " + mHunter + Environment.NewLine +
				"Prey: " + mPrey + " Destination:" + mPreyDestination + Environment.NewLine +
				"Player\t\tCurrent Interaction\t\tExit Reasons\t\t" + Environment.NewLine;
			foreach (Sim p in GetPlayers())
			{
				outputDump += p + "\t\t" + p.CurrentInteraction + "\t\t" + p.ExitReason + Environment.NewLine;
			}

			return outputDump;
		}

		/// <summary>
		/// Returns a new list, so callers may remove from it or from Players while iterating.
		/// </summary>
		public List<Sim> GetPlayers()
		{
			return new List<Sim>(Players.Keys);
		}

		/// <summary>
		/// Needs both membership in Players and a running PlayTagInteraction; a null Sim is never
		/// playing.
		/// </summary>
		public bool IsPlaying(Sim s)
		{
            return s == null ? false : s.CurrentInteraction is PlayTagInteraction && Players.ContainsKey(s);
		}

        /// <summary>
        /// Tries up to ten random lot positions; success on the tenth try leaves maxRetries at 9
        /// and returns true. After ten misses it returns false with position set to currentPoint.
        /// </summary>
        public bool GetRandomPointWithinValidRadius(Vector3 currentPoint, out Vector3 position)
        {
            Vector3 tempPosition;
            int maxRetries = 0;
            do
            {
                tempPosition = Lot.GetRandomPosition(false, true);

                if (tempPosition != Vector3.Invalid && IsValidDestinationPoint(currentPoint, tempPosition))
                {
                    break;
                }
                maxRetries++;
            }
            while (maxRetries < 10);

            if(maxRetries >= 10)
            {
                position = currentPoint;
                return false;
            }

            position = tempPosition;
            return true;
        }

        /// <summary>
        /// Example: origin (0,0,0), current (10,0,0), next (30,0,0) gives 900 &lt; 1600 to the
        /// origin and 400 &gt;= 225 from the current point, so the point is valid.
        /// </summary>
        private bool IsValidDestinationPoint(Vector3 currentPoint, Vector3 nextPoint)
        {
            Vector3 distanceToOrigin = mOrigin - nextPoint;
            if (distanceToOrigin.LengthSqr() < kMaxDistanceFromOrigin * kMaxDistanceFromOrigin)
            {
                return (currentPoint - nextPoint).LengthSqr() >= kMinDistanceFromCurrentPoint * kMinDistanceFromCurrentPoint;
            }

            return false;
        }

        /// <summary>
        /// Yields each tick until the next Playing state finishes Init or the situation exits, and
        /// both of those return true; it returns false only if the actor gets a Default exit reason
        /// first.
        /// </summary>
        public bool WaitForSituationToBeReady(Sim actor)
        {
            while (!mIsReady && !mHasExited)
            {
                if (actor.HasExitReason(ExitReason.Default))
                    return false;

                Simulator.Sleep(0);
            }

            return true;
        }

		/// <summary>
		/// One round of play; a new instance per round resets mCompletedPlayers.
		/// </summary>
		private class Playing : ChildSituation<PlayTagSituation>
		{
			protected Playing() { }

			public Playing(PlayTagSituation parent)
				: this(parent, false) { }

            /// <summary>
            /// Clearing IsReady here makes interactions that have finished their round wait until
            /// Init has queued the next one.
            /// </summary>
            public Playing(PlayTagSituation parent, bool continuing)
                : base(parent) 
            {
                    mIsContinuing = continuing;
				parent.IsReady = false;
            }

			/// <summary>
			/// Players who reported a successful round in this state.
			/// </summary>
			private int mCompletedPlayers = 0;

            private bool mIsContinuing;

			/// <summary>
			/// The hunter is already set by the constructor or by SwitchHunter, so only the prey is
			/// drawn here.
			/// </summary>
			public override void Init(PlayTagSituation parent)
			{
				base.Init(parent);

                parent.SelectRandomPrey();

				foreach (Sim sim in Parent.GetPlayers())
				{
					InteractionInstance pta = CreatePlayTagInteractionInstance(sim);

                    // In later rounds the new interaction continues after the one still running;
                    // in the first round it is forced onto each Sim.
                    if (mIsContinuing)
                        sim.InteractionQueue.PushAsContinuation(pta, false);
                    else
					    ForceSituationSpecificInteraction(sim, pta);
				}

				parent.IsReady = true;
			}

			/// <summary>
			/// Uses the priority stored in Players and marks the interaction autonomous when that
			/// priority is at autonomous level.
			/// </summary>
			private InteractionInstance CreatePlayTagInteractionInstance(Sim player)
			{
				PlayTagInteraction pti = CreateSituationSpecificInteraction(player, player,
					PlayTagInteraction.Singleton, Parent.Players[player]) as PlayTagInteraction;

				pti.Situation = Parent;
				if(Parent.Players[player].Level == InteractionPriorityLevel.Autonomous)
				{
					pti.SetAutonomous();
				}
                return pti;
			}

			/// <summary>
			/// Verifying first drops players who left, so the count is compared to the current
			/// roster. Example: three players, one leaves; the second success reaches 2 of 2 and
			/// switches the hunter. A failed report removes the player instead.
			/// </summary>
			public void ReportJoinedPlayerCompleted(Sim player, bool success)
			{
				Parent.VerifyAllPlayersStillPlayingTag();
				if (success)
				{
					if (++mCompletedPlayers >= Parent.Players.Count)
					{
						Parent.SetState(new SwitchHunter(Parent));
					}
				}
				else
				{
					Parent.RemovePlayer(player);
				}
			}
		}

		/// <summary>
		/// Transition state between rounds: the prey becomes the hunter and a continuing Playing
		/// state picks a new prey.
		/// </summary>
		private class SwitchHunter : ChildSituation<PlayTagSituation>
		{
			protected SwitchHunter() { }

			public SwitchHunter(PlayTagSituation parent)
				: base(parent) { }

			public override void Init(PlayTagSituation parent)
			{
				base.Init(parent);
				parent.Hunter = parent.Prey;
				parent.SetState(new Playing(parent, true));
			}
		}

		private sealed class PlayTagInteraction : Interaction<Sim, Sim>, IPushAsContinuationCanFail
		{
			[Tunable]
			[TunableComment("Range:  Positive ints  Description:  The amount of times Sims can route fail before bailing out")]
			private static int kMaxNumberOfRouteFailures = 8;

			/// <summary>
			/// Set by Playing for the interactions it creates; empty for a Sim joining, which Run
			/// then takes from the target's interaction.
			/// </summary>
			private PlayTagSituation mSituation;

			/// <summary>
			/// Reset at the start of each Run and raised for each failed plan;
			/// AddNecessaryExitReasons stops the loop once it exceeds the tunable limit.
			/// </summary>
			private int mRouteFailures;

			public PlayTagSituation Situation
			{
				get { return mSituation; }
				set { mSituation = value; }
			}

			/// <summary>
			/// Removes the actor from the game only when Simulator.CheckYieldingContext(false)
			/// returns false.
			/// </summary>
			public override void Cleanup()
			{
				base.Cleanup();

				if (mSituation != null)
				{
                    if (!Simulator.CheckYieldingContext(false))
                    {
					    mSituation.RemovePlayer(Actor);
                    }
				}
			}

			protected override bool Run()
			{
				// Join path: the target must be running PlayTagInteraction with a situation, and
				// the actor is added through the joinable path so social events are sent.
				if (mSituation == null)
				{
					if (!(Target.CurrentInteraction is PlayTagInteraction))
					{
						return false;
					}

					mSituation = (Target.CurrentInteraction as PlayTagInteraction).Situation;
					if (mSituation == null)
					{
						return false;
					}

					mSituation.AddPlayer(Actor, Actor.InheritedPriority(), true);
				}

				// Shares the situation's start time so every player's interaction reports the same
				// start.
				InteractionStartedAt = mSituation.SituationStartedAt;

				BeginCommodityUpdates();

                Actor.CheckAndAddDislikesChildrenBuff(Target);

                Target.CheckAndAddDislikesChildrenBuff(Actor);

				Actor.LoopIdle();

				mRouteFailures = 0;
				bool loopResult;
				// Only the hunter waits out kHunterDelay and chases; every other player, the prey
				// included, runs the wandering loop.
				if (Actor == mSituation.Hunter)
				{
					DoTimedLoop(PlayTagSituation.kHunterDelay);
					loopResult = DoLoop(ExitReason.Default, RunAfterPreyLoop, mCurrentStateMachine);
				}
				else
				{
					loopResult = DoLoop(ExitReason.Default, RunSomewhereLoop, mCurrentStateMachine);
				}

                Actor.CheckAndAddDislikesChildrenBuff(Target);

                Target.CheckAndAddDislikesChildrenBuff(Actor);

				EndCommodityUpdates(loopResult);

				// Blocks all players in WaitForSituationToBeReady until the next Playing.Init sets
				// it again.
				mSituation.IsReady = false;

                // Clears the Finished reason from ReportRoundCompleted so the continuation for the
                // next round is not stopped at once.
                Actor.RemoveExitReason(ExitReason.Finished);

                // A mood failure counts as a failed round, which removes the player through
                // ReportJoinedPlayerCompleted.
                if (Actor.HasExitReason(ExitReason.MoodFailure))
                    loopResult = false;

				if (!mSituation.HasExited)
				{
					// The last successful report switches the hunter and runs the next
					// Playing.Init, which queues this Sim's next interaction.
					mSituation.ReportJoinedPlayerCompleted(Actor, loopResult);

                    if (!Actor.HasExitReason(ExitReason.Default))
                    {
                        // A wait that fails because of a Default exit reason is reported as a
                        // failure, which removes the player.
                        loopResult = Situation.WaitForSituationToBeReady(Actor);

                        if (!mSituation.HasExited && !loopResult)
                        {
                            mSituation.ReportJoinedPlayerCompleted(Actor, false);
                        }
                    }
				}
				return loopResult;
			}

			/// <summary>
			/// Shows the first other player in the roster, falling back to the target when there is
			/// no situation or no other player.
			/// </summary>
			public override ThumbnailKey GetIconKey()
			{
                if (mSituation != null)
                {
                    foreach (Sim player in mSituation.GetPlayers())
                    {
                        if (player != Actor)
                        {
                            return player.GetThumbnailKey();
                        }
                    }
                }
                return Target.GetThumbnailKey();
			}

            /// <summary>
            /// Returns false after adding exit reasons when route failures exceed the tunable limit
            /// (the ninth failure with the default of 8), when the fun check says to stop, or when
            /// stress ends the interaction.
            /// </summary>
            private bool AddNecessaryExitReasons()
            {
                if (mRouteFailures > kMaxNumberOfRouteFailures)
                {
                    Actor.PlayRouteFailure();
                    Actor.AddExitReason(ExitReason.RouteFailed | ExitReason.Finished);
                    return false;
                }

                if (DoFunExit())
                {
                    // A user-cancel check applies only when this interaction does not satisfy Fun;
                    // that choice also decides whether CanceledByScript or MoodFailure is added.
                    bool doUserCancelCheck = !IsInteractionProvidingSatiableMotive(CommodityKind.Fun);
                    if (Actor.Motives.FunExitCheck(this, doUserCancelCheck, Autonomous))
                    {
                        Actor.AddExitReason(ExitReason.Finished);
                        if (doUserCancelCheck)
                        {
                            Actor.AddExitReason(ExitReason.CanceledByScript);
                        }
                        else
                        {
                            Actor.AddExitReason(ExitReason.MoodFailure);
                        }
                        return false;
                    }
                }

                if (DoStressExit())
                {
                    Actor.AddExitReason(ExitReason.MoodFailure);
                    return false;
                }

                return true;
            }

			// Prey loop.
			private void RunSomewhereLoop(StateMachineClient smc, LoopData loopData)
			{
                if (!AddNecessaryExitReasons())
                    return;

				Actor.CheckAndAddDislikesChildrenBuff(Target);

				Target.CheckAndAddDislikesChildrenBuff(Actor);

				RadialRangeDestination destination = new RadialRangeDestination();
				Vector3 nextPoint = Actor.Position;
				bool success = false;
                // Three cases: outside on the situation's lot with Level above zero picks a
                // validated point, outside at other levels scores outdoor spots around the Sim,
                // and anywhere else picks any lot position.
                if (Actor.IsOutside && Actor.LotCurrent == mSituation.Lot)
                {
                    if (Actor.Level > 0)
                    {
                        success = mSituation.GetRandomPointWithinValidRadius(Actor.Position, out nextPoint);

                        if (!success)
                        {
                            // If no valid point turns up in ten tries, any lot position is
                            // accepted.
                            nextPoint = mSituation.Lot.GetRandomPosition(false, true);
                            if (nextPoint != Vector3.Invalid)
                            {
                                success = true;
                            }
                        }

                        destination.mfMinRadius = 0;
                        destination.ScoreFunctionWeights[(int) RouteScorerType.Radial] = 1.0f;
                    }
                    else
                    {
                        // No point is picked here; nextPoint stays at the Sim's position and the
                        // outdoor scorer chooses within 6 to 10 units.
                        destination.mfMinRadius = 6f;
                        destination.ScoreFunctionWeights[(int) RouteScorerType.Outdoor] = 1.0f;
                        success = true;
                    }
                }
                else
                {
                    destination.mfMinRadius = 0;
                    nextPoint = mSituation.Lot.GetRandomPosition(false, true);
                    if (nextPoint != Vector3.Invalid)
                    {
                        success = true;
                    }

                    destination.ScoreFunctionWeights[(int) RouteScorerType.Radial] = 1.0f;
                }


				if (success)
				{
					Route route = Actor.CreateRoute();
					route.SetOption(Route.RouteOption.DoLineOfSight, false);

					destination.mCenterPoint = nextPoint;
					// The route may end anywhere within 10 units of the chosen center.
					destination.mfMaxRadius = 10;
					route.AddDestination(destination);
					route.SetValidRooms( mSituation.Lot.LotId, null );
					route.DoRouteFail = false;
					route.Plan();
					if (route.PlanResult.Succeeded())
					{
						// Every runner that is not the hunter writes this shared value, and the
						// hunter plans its next chase to it.
						mSituation.PreyDestination = route.GetDestPoint();

						// Example: a 20 unit route gives bounds 6 and 16, and the vox plays on
						// entering the segment that far before the end.
						float distance = route.GetDistanceRemaining();
						float minDistance = kPercentDistanceForLaughMin * distance;
						float maxDistance = kPercentDistanceForLaughMax * distance;
						float randomDistance = RandomUtil.GetFloat(minDistance, maxDistance);

						uint soundSegmentIndex = route.GetSegmentAtDistanceBeforeEnd(randomDistance, true);
						route.RegisterCallback(PlayVoxCallback, default(RouteCallbackType), RouteCallbackConditions.EnteringSegment(soundSegmentIndex));

						RequestWalkStyle(Sim.WalkStyle.Run);
						if (Actor.DoRoute(route))
						{
							float catchBreathChance = Math.Max(kCatchBreathMinumumChance, (Actor.SimDescription.Weight * kCatchBreathWeightMultiplier) - Actor.SimDescription.Fitness);
							if (RandomUtil.RandomChance01(catchBreathChance))
							{
								// Only the prey raises the out-of-breath flag, so the hunter can
								// tag only the prey; other runners still pause to breathe.
								if (mSituation.Prey == Actor)
								{
									mSituation.IsPreyOutOfBreath = true;
								}
								string animation = Actor.SimDescription.ChildOrBelow ?
									"c2c_playTag_loopBreathe_y" : "a2a_playTag_loopBreathe_y";
								Actor.PlaySoloAnimation(animation, true);
                                // The flag is cleared right after the animation, so the hunter
                                // must reach the prey while it plays.
                                mSituation.IsPreyOutOfBreath = false;

								// A tag during this breather ends the round for all players.
								if (mSituation.IsHunterTaggingPrey)
								{
									mSituation.IsHunterTaggingPrey = false;
									mSituation.ReportRoundCompleted();
								}
							}
						}
					}
					else
					{
						// A failed plan points the hunter at the runner's current position.
						mSituation.PreyDestination = Actor.Position;
						++mRouteFailures;
					}
				}
				else
				{
					++mRouteFailures;
				}

                // The round also ends when the hunter is no longer playing.
                if (mSituation.HasExited || !mSituation.IsPlaying(mSituation.Hunter))
                {
                    mSituation.ReportRoundCompleted();
                }
			}

			/// <summary>
			/// Registered as an entering-segment callback on runner and hunter routes; picks the
			/// child or adult voice by the actor's age.
			/// </summary>
			public void PlayVoxCallback(Route r, RouteEvent re)
			{
				string voxSound = Actor.SimDescription.ChildOrBelow ? "vo_playtag_runC" : "vo_playtag_runA";
				Audio.StartObjectSound(Actor.ObjectId, voxSound, false);
			}

			// Hunter loop.
			private void RunAfterPreyLoop(StateMachineClient smd, LoopData loopData)
			{
                if (!AddNecessaryExitReasons())
                    return;

                Actor.CheckAndAddDislikesChildrenBuff(Target);
                Target.CheckAndAddDislikesChildrenBuff(Actor);

				// Waits while a tag is in progress or while PreyDestination still equals
				// Vector3.Origin, meaning no runner has set it yet.
				if (mSituation.IsHunterTaggingPrey ||
					mSituation.PreyDestination == Vector3.Origin)
				{
					return;
				}

				Route route = Actor.CreateRoute();
				route.SetOption(Route.RouteOption.DoLineOfSight, false);

				route.DoRouteFail = false;
				// The hunter routes to within 0.7 units of the last destination a runner set.
				route.PlanToPointRadius(mSituation.PreyDestination, 0.7f);

				if (route.PlanResult.Succeeded())
				{
					float distance = route.GetDistanceRemaining();
					float minDistance = kPercentDistanceForLaughMin * distance;
					float maxDistance = kPercentDistanceForLaughMax * distance;
					float randomDistance = RandomUtil.GetFloat(minDistance, maxDistance);

					uint soundSegmentIndex = route.GetSegmentAtDistanceBeforeEnd(randomDistance, true);
					route.RegisterCallback(PlayVoxCallback, default(RouteCallbackType), RouteCallbackConditions.EnteringSegment(soundSegmentIndex));
					
					RequestWalkStyle(Sim.WalkStyle.Run);
					if (Actor.DoRoute(route))
					{
						// A tag needs the prey out of breath and closer than 3 units once the
						// hunter arrives.
						if (mSituation.IsPreyOutOfBreath && mSituation.Prey.GetDistanceToObject(Actor) < 3)
						{
							Actor.RouteTurnToFace(mSituation.Prey.Position);
							mSituation.IsHunterTaggingPrey = true;	

							// The prefix is chosen by the ages of tagger and tagged: c2c, c2a, a2c
							// or a2a.
							string animation = "a2a_playTag_Tagger_accept_x";
							if (Actor.SimDescription.ChildOrBelow)
							{
								if (mSituation.Prey.SimDescription.ChildOrBelow)
								{
									animation = "c2c_playTag_Tagger_accept_x";
								}
								else
								{
									animation = "c2a_playTag_Tagger_accept_x";
								}
							}
							else if (mSituation.Prey.SimDescription.ChildOrBelow)
							{
								animation = "a2c_playTag_Tagger_accept_x";
							}
							else
							{
								animation = "a2a_playTag_Tagger_accept_x";
							}
							Actor.PlaySoloAnimation(animation, true);
						}
						else if(RandomUtil.RandomChance01(kChangePreyChance))
						{
							// Once running, if hunter doesn't catch prey,
							// can change the prey.
							mSituation.SelectRandomPrey();
						}
					}
				}
				else
				{
					++mRouteFailures;
				}

                // If the prey dropped out, the roster is verified and a new prey is drawn.
                if (!mSituation.HasExited && !mSituation.IsPlaying(mSituation.Prey))
                {
					// Run verify because this situation is derailed - will force sleeps
					// while sims are moving cross-context.
                    mSituation.VerifyAllPlayersStillPlayingTag();

                    mSituation.SelectRandomPrey();
                }

				// The round ends if the situation exited or no prey could be drawn.
				if (mSituation.HasExited || mSituation.Prey == null)
				{
					mSituation.ReportRoundCompleted();
				}
			}


			private sealed class Definition : InteractionDefinition<Sim, Sim, PlayTagInteraction>, Sim.IAskToJoinCustomTest
			{
				/// <summary>
				/// Accepts every actor and target; join rules are in AskToJoinTest.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

                /// <summary>
                /// Uses the target when asking to join and the actor otherwise, rejects Sims
                /// already in the game and, when GameUtils.IsInstalled reports the checked
                /// expansion, Sims that OccultImaginaryFriend says cannot socialize with the
                /// current players.
                /// </summary>
                public bool AskToJoinTest(Sim actor, Sim target, InteractionObjectPair interaction, bool isAskToJoin)
                {
                    Sim testSim = interaction.Target as Sim;
                    if (testSim != null)
                    {
                        PlayTagInteraction playTagInteraction = testSim.CurrentInteraction as PlayTagInteraction;
                        if (playTagInteraction != null)
                        {
                            PlayTagSituation situation = playTagInteraction.Situation;
                            if (situation != null)
                            {
                                Sim actualSim = isAskToJoin ? target : actor;
                                if (situation.Players.ContainsKey(actualSim))
                                {
                                    return false;
                                }
                                if (GameUtils.IsInstalled(ProductVersion.EP4))
                                {
                                    if (!OccultImaginaryFriend.CanSimSocializeWithListOfSims(actualSim, 
                                        situation.Players.Keys))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    return true;
                }
			}

			/// <summary>
			/// Shared definition passed to CreateSituationSpecificInteraction when Playing creates
			/// each player's interaction.
			/// </summary>
			public static readonly InteractionDefinition Singleton = new Definition();
		}
	}
}
