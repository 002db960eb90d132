/*
 * Typed base classes for interactions between an actor and a target object, with helpers for
 * looping while an interaction runs and for social exchanges between two Sims.
 * InteractionInstance<TActor, TTarget> fills typed Actor and Target fields in Init and clears
 * Target on detach. Interaction adds DoLoop and DoTimedLoop, which poll the actor's exit reasons
 * and call UpdateLoop each pass, and DoInteractionOnAllObjects, which runs one definition over a
 * list of objects, nearest first. The social helpers share SocialEffect: StartSocial stores the
 * rule chosen by the conversation, and FinishSocial applies it and clears it, so StartSocial must
 * run first for any effect to apply.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.TuningValues;
using Sims3.Metadata;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.UI.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.RealEstate;




namespace Sims3.Gameplay.Interactions {
	/// <summary>
	/// Actor and Target here hide the base members with new, so code holding the base
	/// InteractionInstance type reads the base members, not these typed fields.
	/// </summary>
	public abstract class InteractionInstance<TActor, TTarget> : InteractionInstance
		where TActor : class, IActor
		where TTarget : class, IGameObject
	{
		protected InteractionInstance() {
			Actor = null;
			Target = null;
		}

		public new TActor Actor;
		public new TTarget Target;

		/// <summary>
		/// The casts go through object so any reference type compiles; a participant that is not
		/// TActor or TTarget throws InvalidCastException here.
		/// </summary>
		public override void Init(ref InteractionInstanceParameters parameters) {
			base.Init(ref parameters);
			Actor = (TActor)(object)parameters.Actor;
			Target = (TTarget)(object)parameters.Target;
		}

		public override void DetachFromTarget() {
			base.DetachFromTarget();
			// Clears the typed field as well so it matches the detached state.
			Target = null;
		}

		/// <summary>
		/// Every Sim using the target whose current interaction is not a TInteraction is cancelled
		/// and queues an annoyed reaction toward the interrupting Sim, played after its
		/// interaction; a null actor or target makes this a no-op.
		/// </summary>
		public static void InterruptOtherInteractionsRunningOnTarget<TInteraction>(Sim interruptingActor, GameObject target) where TInteraction : InteractionInstance {
			if (interruptingActor == null || target == null) {
				return;
			}

			foreach (Sim simUsingTarget in target.ActorsUsingMe) {
				if (simUsingTarget.CurrentInteraction != null && !(simUsingTarget.CurrentInteraction is TInteraction)) {
					simUsingTarget.AddExitReason(ExitReason.CanceledByScript);
					simUsingTarget.PlayReaction(ReactionTypes.Annoyed, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), interruptingActor, ReactionSpeed.AfterInteraction);
				}
			}
		}
	}

	public abstract class Interaction<TActor, TTarget> : InteractionInstance<TActor, TTarget>
		where TActor : class, IActor
		where TTarget : class, IGameObject
	{
		/// <summary>
		/// Set by StartSocial and reported through IsRejected.
		/// </summary>
		public bool Rejected;

		protected Interaction() {
		}

		/// <summary>
		/// All overloads end in the four-argument DoLoop; without loopMe only exit polling and
		/// UpdateLoop run.
		/// </summary>
		public bool DoLoop(ExitReason loopExitReasons) {
			return DoLoop(loopExitReasons, null, null, Sim.kWaitForExitReasonDefaultTime);
		}

		public bool DoLoop(ExitReason loopExitReasons, InsideLoopFunction loopMe) {
			return DoLoop(loopExitReasons, loopMe, null);
		}

		public virtual bool DoLoop(ExitReason loopExitReasons, InsideLoopFunction loopMe, StateMachineClient smc) {
			return DoLoop(loopExitReasons, loopMe, smc, Sim.kWaitForExitReasonDefaultTime);
		}

		/// <summary>
		/// Loops until the actor gets one of loopExitReasons, waiting the default time each pass;
		/// notifySimMinutes only sets how often loopMe fires. Returns true when the loop ended with
		/// Finished or StageComplete, or through the off-screen time limit.
		/// </summary>
		public virtual bool DoLoop(ExitReason loopExitReasons, InsideLoopFunction loopMe, StateMachineClient smc, float notifySimMinutes) {
			LoopData loopData = new LoopData();

			float startTime = SimClock.ElapsedTime(TimeUnit.Minutes);
			float lastTime = startTime;

			if (InteractionObjectPair.Tuning != null) {
				Tradeoff mTradeoff = InteractionObjectPair.Tuning.mTradeoff;
				// Tradeoffs marked StressExit also end the loop on MoodFailure.
				if (mTradeoff != null && mTradeoff.StressExit) {
					loopExitReasons |= ExitReason.MoodFailure;
				}
			}

			// loopMe fires once lifetime reaches notifications times notifySimMinutes; with 10 it
			// fires at the first pass after 10, 20, 30 minutes. If one pass jumps past several
			// multiples, the missed calls come one per later pass. Zero fires every pass and a
			// negative value disables it.
			int notifications = 1;
			while (!Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, loopExitReasons)) {
				float currentTime = SimClock.ElapsedTime(TimeUnit.Minutes);

				// Lifetime is measured from the start and delta from the previous pass; both reach
				// loopMe through loopData.
				loopData.mLifeTime = currentTime - startTime;
				loopData.mDeltaTime = currentTime - lastTime;

				EventTracker.SendEvent(EventTypeId.kUsedObect, Actor, Target);

				if (loopMe != null && notifySimMinutes >= 0f && loopData.mLifeTime >= (float)notifications * notifySimMinutes) {
					notifications++;
					loopMe(smc, loopData);
				}

				// Autonomous interactions, or those at or below autonomous priority, are capped
				// while the Sim is off screen, with separate day and night limits. Hitting the cap
				// adds Finished and returns at once, skipping UpdateLoop.
				bool isAutonomousPriority = (Autonomous || mPriority.Level <= InteractionPriorityLevel.Autonomous);
				if (!Actor.Autonomy.IsSufficientlyOnScreenForHighLODSimulation && isAutonomousPriority) {
					bool isTimeToBail = false;
					bool isDayTime = SimClock.IsTimeBetweenTimes(Autonomy.Autonomy.LowLODBeginDayTime, Autonomy.Autonomy.LowLODEndDayTime);

					if (isDayTime) {
						isTimeToBail = (loopData.mLifeTime > Autonomy.Autonomy.MaxTimeForLowLODInteractionDuringTheDay);
					}
					else {
						isTimeToBail = (loopData.mLifeTime > Autonomy.Autonomy.MaxTimeForLowLODInteractionDuringTheNight);
					}

					if (isTimeToBail) {
						Actor.AddExitReason(ExitReason.Finished);
						return true;
					}
				}

				UpdateLoop();

				// Updated after UpdateLoop so the next delta covers the whole pass.
				lastTime = currentTime;
			}

			return Actor.HasExitReason(ExitReason.Finished) || Actor.HasExitReason(ExitReason.StageComplete);
		}

		public bool DoTimedLoop(float duration) {
			return DoTimedLoop(duration, ExitReason.Default, 1);
		}

		public bool DoTimedLoop(float duration, ExitReason loopExitReasons) {
			return DoTimedLoop(duration, loopExitReasons, 1);
		}

		/// <summary>
		/// Returns true only when more than duration minutes pass; if an exit reason ends the wait
		/// first it returns false. The time check comes before UpdateLoop, so the final pass skips
		/// it.
		/// </summary>
		public bool DoTimedLoop(float duration, ExitReason loopExitReasons, int notifyTicks) {
			float startTime = SimClock.ElapsedTime(TimeUnit.Minutes);
			while (!Actor.WaitForExitReason(notifyTicks, loopExitReasons)) {
				float elapsedTime = SimClock.ElapsedTime(TimeUnit.Minutes) - startTime;
				if (elapsedTime > duration) {
					return true;
				}
				UpdateLoop();
			}
			return false;
		}

		/// <summary>
		/// Moves the closest object from index i onward to index i and returns it. With [A, B, C],
		/// i = 1 and C closer than B, the list becomes [A, C, B] and C is returned. One object is
		/// returned unmoved; an empty list gives null.
		/// </summary>
		private IGameObject PutClosestObjectAtIndex(IActor actor, List<IGameObject> objects, int i) {
			if (objects.Count > 1) {
				// Pick the closest of the objects from index i on and move it to index i so we'll try to use it first
				List<IGameObject> objectsToSort = objects.GetRange(i, objects.Count - i);
				IGameObject theChosenOne = GlobalFunctions.GetClosestObject<IGameObject>(objectsToSort, actor);
				objects.Remove(theChosenOne);
				objects.Insert(i, theChosenOne);
				return theChosenOne;
			}
			else if (objects.Count == 1) {
				return objects[0];
			}
			else {
				return null;
			}
		}
		/// <summary>
		/// Called after each success with the remaining objects, the one placed next (null if none)
		/// and their count; returning false stops the whole run.
		/// </summary>
		public delegate bool AllInteractionCallback(IEnumerable<IGameObject> objectsLeft, IGameObject nextObject, int numObjectsLeft);

		/// <summary>
		/// Runs def on each object in place. Null objects, objects without the interaction and
		/// objects that ran successfully are removed; failures stay and are skipped. Another pass
		/// starts only if the last pass had a success. Returns true only when the list ends empty,
		/// and false as soon as the actor has any of exitReasons.
		/// </summary>
		protected bool DoInteractionOnAllObjects(InteractionDefinition def, ref List<IGameObject> objects, ExitReason exitReasons, bool doEvenIfInteractionNotOnObject, AllInteractionCallback callback) {
			Predicate<InteractionObjectPair> isMatchForDef = delegate(InteractionObjectPair iopToConsider) {
				return (iopToConsider.InteractionDefinition == def);
			};
			// Attempt for every object, loop if some success, remove sucessful ones
			for (bool tryAgain = true; tryAgain; ) {
				tryAgain = false;

				for (int i = 0; i < objects.Count; ) {
					if (Actor.HasExitReason(exitReasons)) {
						return false;
					}
					// Exit reasons are checked first and then cleared, so only reasons in
					// exitReasons stop the run and others left by the last attempt are dropped.
					Actor.ClearExitReasons();

					IGameObject curTarget = objects[i];
					if (curTarget == null) {
						objects.RemoveAt(i);
						continue;
					}

					List<InteractionObjectPair> actorActions = curTarget.GetAllInteractionsForActor(Actor);

					// Looks in the object's interactions for this actor, then in its item
					// component's inventory interactions, then, if allowed, builds a pair
					// directly.
					InteractionObjectPair chosenIOP = actorActions.Find(isMatchForDef);
					if (chosenIOP == null) {
						ItemComponent itemComp = curTarget.ItemComp;
						if (itemComp != null) {
							chosenIOP = itemComp.InteractionsInventory.Find(isMatchForDef);
						}
					}

					if (chosenIOP == null) {
						if (doEvenIfInteractionNotOnObject) {
							chosenIOP = new InteractionObjectPair(def, curTarget);
						}
					}

					if (chosenIOP == null) {
						// Object doesn't have required interaction so remove it from list
						objects.RemoveAt(i);
						continue;
					}

					InteractionInstanceParameters iip = new InteractionInstanceParameters(chosenIOP, Actor, GetPriority(), Autonomous, CancellableByPlayer);
					GreyedOutTooltipCallback testCallback = null;
					if (chosenIOP.InteractionDefinition.Test(ref iip, ref testCallback) != InteractionTestResult.Pass) {
						// See if we can use some other object
						++i;
						PutClosestObjectAtIndex(Actor, objects, i % objects.Count);
						continue;
					}

					InteractionInstance interactionInstance = chosenIOP.InteractionDefinition.CreateInstanceFromParameters(ref iip);
					bool wasSuccessful = interactionInstance.RunInteraction();
					if (!wasSuccessful) {
						++i;
						PutClosestObjectAtIndex(Actor, objects, i % objects.Count);
						continue;
					}

					// i is not advanced after removal, so the object moved into slot i is tried
					// next; tryAgain lets another pass retry earlier failures.
					objects.RemoveAt(i);
					tryAgain = true;

					IGameObject nextObject = null;
					if (i < objects.Count) {
						nextObject = PutClosestObjectAtIndex(Actor, objects, i);
					}
					if (callback != null) {
						bool keepGoing = callback(objects, nextObject, objects.Count);
						if (!keepGoing) {
							tryAgain = false;
							break;
						}
					}
				}
			}

			return (objects.Count == 0);
		}

		#region IInteraction Members
		public override bool IsRejected {
			get { return Rejected; }
		}
		#endregion

		#region Interaction Social Helpers
		/// <summary>
		/// Rule chosen by StartSocial, consumed and cleared by FinishSocial; AdoptSocialEffect can
		/// move it to another interaction.
		/// </summary>
		protected Socializing.SocialRule SocialEffect;

		/// <summary>
		/// Throws unless both actor and target are Sims.
		/// </summary>
		protected void StartSocialContext() {
			Sim actorSim = Actor as Sim;
			Sim targetSim = Target as Sim;
			if (actorSim == null || targetSim == null) {
				throw new ApplicationException("This is not a Sim-to-Sim interaction!");
			}

			actorSim.SocialComponent.StartSocializingWith(targetSim);
		}

		/// <summary>
		/// Opens a conversation if the actor has none, then asks it for the rule for socialName.
		/// Rejected is true when no rule comes back or its left side is not accepted; the method
		/// returns the opposite.
		/// </summary>
		protected bool StartSocial(string socialName) {
			Sim actorSim = Actor as Sim;
			Sim targetSim = Target as Sim;
			if (actorSim == null || targetSim == null){
				throw new ApplicationException("This is not a Sim-to-Sim interaction!");
			}

			if (actorSim.Conversation == null) {
				StartSocialContext();
			}

			Dictionary<Sim, SocialRule> effects = new Dictionary<Sim, SocialRule>();
			SocialEffect = actorSim.Conversation.UpdateOnSelectingInteraction(
							actorSim, targetSim, Autonomous,
							socialName,
							null, // Don't use topic commodities
							null, // We don't need these
							effects);

			Rejected = (SocialEffect == null || !SocialEffect.LHS.IsSocialAccepted());

			return !Rejected;
		}

		/// <summary>
		/// Both Sims refresh their socializing UI before either fires the started event.
		/// </summary>
		protected void InitiateSocialUI(Sim initiatingSim, Sim targetSim) {
			initiatingSim.SocialComponent.UpdateSocializingUI();
			targetSim.SocialComponent.UpdateSocializingUI();

			initiatingSim.SocialComponent.FireSocializingStarted();
			targetSim.SocialComponent.FireSocializingStarted();
		}

		/// <summary>
		/// The other interaction's effect is cleared so only this one applies it.
		/// </summary>
		public void AdoptSocialEffect(Interaction<TActor, TTarget> otherInteraction) {
			SocialEffect = otherInteraction.SocialEffect;
			otherInteraction.SocialEffect = null;
		}

		public void UpdateSocial(string socialName) {

		}

		protected void FinishSocial(string socialName) {
			FinishSocial(socialName, true);
		}

		/// <summary>
		/// The long-term relationship is read before the effect is applied so the feedback compares
		/// old and new. If no effect exists, or the actor is no longer in a conversation with the
		/// target, it returns early and SocialEffect keeps its value.
		/// </summary>
		protected void FinishSocial(string socialName, bool bApplySocialEffect) {
			Sim actorSim = Actor as Sim;
			Sim targetSim = Target as Sim;
			if (actorSim == null || targetSim == null) {
				throw new ApplicationException("This is not a Sim-to-Sim interaction!");
			}
			LongTermRelationshipTypes oldLTR = Relationship.GetLongTermRelationship(actorSim, targetSim);
			if (bApplySocialEffect && SocialEffect != null) {
				Conversation.UpdateSimAfterInteraction(actorSim, targetSim, SocialEffect);
			}

			if (SocialEffect == null) {
				return;
			}

			if (actorSim.Conversation == null || !actorSim.Conversation.ContainsSim(targetSim)) {
				return;
			}

			Relationship relationship = Relationship.Get(actorSim, targetSim, true);
			// Relationship bits named by the rule's right side are added and removed only when not
			// None.
			if (SocialEffect.RHS.InteractionBitsAdded != LongTermRelationship.InteractionBits.None) {
				relationship.LTR.AddInteractionBit(SocialEffect.RHS.InteractionBitsAdded);
			}
			if (SocialEffect.RHS.InteractionBitsRemoved != LongTermRelationship.InteractionBits.None) {
				relationship.LTR.RemoveInteractionBit(SocialEffect.RHS.InteractionBitsRemoved);
			}
			actorSim.Conversation.UpdateConversationAfterInteraction(actorSim, targetSim, socialName, null, SocialEffect, GetInteractionName(), Autonomous);

			if (bApplySocialEffect) {
				LongTermRelationshipTypes newLTR = Relationship.GetLongTermRelationship(actorSim, targetSim);
				SocialComponent.SetSocialFeedbackForActorAndTarget(SocialEffect.LHS.STEffectCommodity, actorSim, targetSim, SocialEffect.ResultingResponsePositive, SocialEffect.LHS.LTROverride, oldLTR, newLTR);
			}

			// Cleared so a second call applies nothing again.
			SocialEffect = null;
		}

		/// <summary>
		/// No Sim check here; FinishSocial throws for a non-Sim pair before the conversation is
		/// left.
		/// </summary>
		protected void FinishSocialAndLeaveConversation(string socialName) {
			Sim actorSim = Actor as Sim;
			Sim targetSim = Target as Sim;
			bool bApplySocialEffect = true;

			FinishSocial(socialName, bApplySocialEffect);
			actorSim.SocialComponent.LeaveConversation();
		}

		protected void FinishSocialContext() {
			Sim actorSim = Actor as Sim;
			Sim targetSim = Target as Sim;
			if (actorSim == null || targetSim == null) {
				throw new ApplicationException("This is not a Sim-to-Sim interaction!");
			}

			actorSim.SocialComponent.LeaveConversation();
		}
		#endregion

		/// <summary>
		/// An active stage's name takes precedence over the definition's name; ToString uses the
		/// same result.
		/// </summary>
		public override string GetInteractionName() {
			if (ActiveStage == null) {
				InteractionInstanceParameters parameters = GetInteractionParameters();
				return InteractionDefinition.GetInteractionName(ref parameters);
			}
			else {
				return ActiveStage.Name;
			}
		}

		/// <summary>
		/// Runs from inventory go through the normal Run.
		/// </summary>
		protected override bool RunFromInventory() {
			return Run();
		}

		public override string ToString() {
			return GetInteractionName();
		}
	}

	/// <summary>
	/// Social interactions with Sims on both sides; the target Sim is the one to synchronize with.
	/// </summary>
	public abstract class SocialInteractionBase : Interaction<Sim, Sim> {
		protected SocialInteractionBase() {
		}

		public override Sim GetSyncTarget() {
			return Target;
		}
	}
}
