/*
 * Drives a human Sim leading a horse on a rope. StartLeadingPosture acquires a LeadHorse state
 * machine for the walker and plays or skips the enter animation. It also starts the rope effect,
 * gives the horse a HorseBeingLedPosture and turns on paired route avoidance.
 * ReleaseHorseFromLeadingPosture plays the exit, pops the walker's posture and sets the horse back
 * to standing. While leading, the horse routes as a slave object of the walker, and interactions
 * the walker runs go through StartLeadingInteractionWithHorse, which queues a linked follower
 * interaction on the horse and waits for the two to sync.
 */
namespace Sims3.Gameplay.ActorSystems {
	public class LeadingHorsePosture : Posture {
		private Sims3.Gameplay.Actors.Sim mWalker;
		private Sims3.Gameplay.Actors.Sim mHorse;
		/// <summary>
		/// Rope visual from the horse's jaw to the walker's right hand. It is null whenever no rope
		/// is showing, which lets StartRopeVfx and RemoveRopeVfx be called repeatedly.
		/// </summary>
		private Sims3.SimIFace.VisualEffect mRopeEffect;
		public Sims3.Gameplay.Actors.Sim Horse {
			get {
				return this.mHorse;
			}
		}
		private LeadingHorsePosture() {
		}
		public LeadingHorsePosture(Sims3.Gameplay.Actors.Sim owner, Sims3.Gameplay.Actors.Sim horse, Sims3.SimIFace.StateMachineClient smc) : base(smc) {
			this.mWalker = owner;
			this.mHorse = horse;
		}
		/// <summary>
		/// Offers BreakLeading on the walker while this posture is active.
		/// </summary>
		protected override void PopulateInteractions() {
			this.AddInteraction(Sims3.Gameplay.Actors.Sim.BreakLeading.Singleton, this.mWalker);
		}
		public override bool AllowsReactionOverlay() {
			return true;
		}
		public override bool AllowsNormalSocials() {
			return true;
		}
		public override bool AllowsRouting() {
			return true;
		}
		public override bool PerformIdleLogic {
			get {
				return false;
			}
		}
		/// <summary>
		/// Container is the horse; IsTarget satisfaction and StartLeadingInteractionWithHorse read
		/// it back from here to find the horse.
		/// </summary>
		public override Sims3.Gameplay.Interfaces.IGameObject Container {
			get {
				return this.mHorse;
			}
		}
		/// <summary>
		/// Uses the walker's gender for the text and passes the horse as its format parameter.
		/// </summary>
		public override string Name {
			get {
				return Sims3.Gameplay.Utilities.Localization.LocalizeString(this.mWalker.IsFemale, "Gameplay/Actors/Postures:LeadHorse", new object[]{this.mHorse});
			}
		}
		/// <summary>
		/// IsTarget holds for no target, any target that is not a Sim, or the led horse. Any other
		/// Sim scores 0, so interactions aimed at other Sims do not count this posture as fitting.
		/// </summary>
		public override float Satisfaction(Sims3.Gameplay.Autonomy.CommodityKind condition, Sims3.Gameplay.Interfaces.IGameObject target) {
			switch (condition) {
				case Sims3.Gameplay.Autonomy.CommodityKind.LeadingHorse: {
					return 1;
				}
				case Sims3.Gameplay.Autonomy.CommodityKind.IsTarget: {
					if (target == null || !(target is Sims3.Gameplay.Actors.Sim) || target == this.Container) {
						return 1;
					}
					break;
				}
			}
			return 0;
		}
		/// <summary>
		/// Tears down the state machine, avoidance and rope before the base exit runs.
		/// </summary>
		public override void OnExitPosture() {
			this.CleanUpStateMachine();
			base.OnExitPosture();
		}
		/// <summary>
		/// Priority and cancellability come from the walker's head interaction, defaulting to
		/// user-directed and cancellable on an empty queue. Unlike the horse's side, there is no
		/// BreakLeading fallback here.
		/// </summary>
		public override Sims3.Gameplay.Interactions.InteractionInstance GetStandingTransition() {
			Sims3.Gameplay.Interactions.InteractionInstance ii = this.mWalker.InteractionQueue.GetHeadInteraction();
			Sims3.Gameplay.Interactions.InteractionPriority priority = ((ii != null) ? ii.GetPriority() : new Sims3.Gameplay.Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.UserDirected));
			bool cancellable = (ii != null) ? ii.CancellableByPlayer : true;
			return Sims3.Gameplay.Actors.Sim.ReleaseHorse.Singleton.CreateInstance(this.mHorse, this.mWalker, priority, false, cancellable);
		}
		public override Sims3.Gameplay.Actors.BridgeOrigin Idle() {
			base.Idle();
			return this.mWalker.Standing.Idle();
		}
		public override void Shoo(bool @yield, System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> shooedSims) {
			throw new System.Exception("The method or operation is not implemented.");
		}
		public override Sims3.SimIFace.Enums.ScriptPosture GetSacsPostureParameter() {
			return Sims3.SimIFace.Enums.ScriptPosture.Default;
		}
		/// <summary>
		/// Same cleanup as on exit; the horse's posture is not touched here.
		/// </summary>
		public override Sims3.Gameplay.ActorSystems.Posture OnReset(Sims3.Gameplay.Interfaces.IGameObject objectBeingReset) {
			this.CleanUpStateMachine();
			return null;
		}
		/// <summary>
		/// Registers the horse as a slave that routes along with the walker. With no horse, both
		/// outs are cleared and false is returned.
		/// </summary>
		public override bool HasSlaveRouteObjects(out System.Collections.Generic.List<Sims3.Gameplay.Abstracts.GameObject> slaveObjs, out bool bSlavesRoute) {
			if (this.mHorse != null) {
				slaveObjs = new System.Collections.Generic.List<Sims3.Gameplay.Abstracts.GameObject>();
				slaveObjs.Add((Sims3.Gameplay.Abstracts.GameObject)this.mHorse);
				bSlavesRoute = true;
				return true;
			} else {
				slaveObjs = null;
				bSlavesRoute = false;
				return false;
			}
		}
		/// <summary>
		/// A posture that satisfies HoldingUmbrella is accepted on top of the base rule.
		/// </summary>
		public override bool Compatible(Sims3.Gameplay.ActorSystems.Posture currentPosture) {
			if (currentPosture.Satisfies(Sims3.Gameplay.Autonomy.CommodityKind.HoldingUmbrella, (Sims3.Gameplay.Interfaces.IGameObject)null)) {
				return true;
			}
			return base.Compatible(currentPosture);
		}
		/// <summary>
		/// FX slot and plumb bob placement defer to the posture the walker was in before leading,
		/// when there is one.
		/// </summary>
		public override bool OverrideFxSlots {
			get {
				if (this.PreviousPosture != null) {
					return this.PreviousPosture.OverrideFxSlots;
				}
				return base.OverrideFxSlots;
			}
		}
		public override bool OverridePlumbBob {
			get {
				if (this.PreviousPosture != null) {
					return this.PreviousPosture.OverridePlumbBob;
				}
				return base.OverridePlumbBob;
			}
		}
		/// <summary>
		/// Only forwards to the previous posture; with no override nothing is done here.
		/// </summary>
		public override void ParentHeadlineFx(Sims3.SimIFace.VisualEffect effect, Sims3.SimIFace.Slot normalSlot) {
			if (this.OverrideFxSlots) {
				this.PreviousPosture.ParentHeadlineFx(effect, normalSlot);
			}
		}
		public override bool ParentPlumbBob(Sims3.Gameplay.Core.PlumbBob plumbBob, Sims3.SimIFace.Slot originalSlot, Sims3.SimIFace.Vector3 originalOffset) {
			if (this.OverridePlumbBob) {
				return this.PreviousPosture.ParentPlumbBob(plumbBob, originalSlot, originalOffset);
			}
			return base.ParentPlumbBob(plumbBob, originalSlot, originalOffset);
		}
		/// <summary>
		/// Avoidance shutdown and disposal run only while a state machine is still held, so a
		/// second call skips them; the rope is removed either way. A ghost horse requests ghost
		/// walk again here, matching the unrequest in StartRopeVfx.
		/// </summary>
		private void CleanUpStateMachine() {
			if (this.CurrentStateMachine != null) {
				Sims3.SimIFace.Route.ShutdownPairedAvoidance(this.mWalker.ObjectId, this.mHorse.ObjectId, this.mHorse.SimDescription.AgeGenderSpecies);
				this.CurrentStateMachine.Dispose();
				this.CurrentStateMachine = null;
			}
			this.RemoveRopeVfx();
			if (this.mHorse.SimDescription.IsGhost) {
				this.mHorse.RequestWalkStyle(Sims3.Gameplay.Actors.Sim.WalkStyle.GhostWalk);
			}
		}
		/// <summary>
		/// SACS event handler: event 101 starts the rope and 102 removes it, and other ids are
		/// ignored. It is registered as a one-shot handler on the enter and exit animations.
		/// </summary>
		public void UpdateRopeVfx(Sims3.SimIFace.StateMachineClient sender, Sims3.SimIFace.IEvent evt) {
			switch (evt.EventId) {
				case 101: {
					this.StartRopeVfx();
					break;
				}
				case 102: {
					this.RemoveRopeVfx();
					break;
				}
			}
		}
		/// <summary>
		/// Creates the rope only once, using the child effect when the walker is a child or
		/// younger, and parents it from the horse's jaw to the walker's hand. A ghost horse drops
		/// ghost walk while it is led.
		/// </summary>
		public void StartRopeVfx() {
			if (this.mRopeEffect == null) {
				this.mRopeEffect = Sims3.SimIFace.VisualEffect.Create(this.mWalker.SimDescription.ChildOrBelow ? "ep5HorseLeadRopeChild" : "ep5HorseLeadRope");
				this.mRopeEffect.ParentTo((Sims3.SimIFace.IHasScriptProxy)this.mHorse, Sims3.Gameplay.Actors.Sim.FXJoints.JawMid);
				this.mRopeEffect.SetTargetObjectAndSlotOrBone((Sims3.SimIFace.IHasScriptProxy)this.mWalker, Sims3.Gameplay.Actors.Sim.FXJoints.RightHand, false);
				this.mRopeEffect.Start();
			}
			if (this.mHorse.SimDescription.IsGhost) {
				this.mHorse.UnrequestWalkStyle(Sims3.Gameplay.Actors.Sim.WalkStyle.GhostWalk);
			}
		}
		private void RemoveRopeVfx() {
			if (this.mRopeEffect != null) {
				this.mRopeEffect.Stop();
				this.mRopeEffect.Dispose();
				this.mRopeEffect = null;
			}
		}
		/// <summary>
		/// With playAnim false, a horse in everyday wear switches straight to its bareback outfit
		/// and the rope appears at once. With playAnim true, the rope waits for animation event
		/// 101. The horse is removed from the state machine after the Lead request, so only the
		/// walker stays bound to it. Both postures are assigned before paired avoidance starts.
		/// </summary>
		public static void StartLeadingPosture(Sims3.Gameplay.Actors.Sim walker, Sims3.Gameplay.Actors.Sim horse, bool playAnim) {
			if (!playAnim) {
				if (horse.CurrentOutfitCategory == Sims3.SimIFace.CAS.OutfitCategories.Everyday) {
					horse.SwitchToOutfitWithoutSpin(Sims3.SimIFace.CAS.OutfitCategories.HorseBareBack);
				}
			}
			Sims3.SimIFace.StateMachineClient sacsClient = Sims3.SimIFace.StateMachineClient.Acquire((Sims3.SimIFace.IHasScriptProxy)walker, "LeadHorse");
			Sims3.Gameplay.ActorSystems.LeadingHorsePosture posture = new Sims3.Gameplay.ActorSystems.LeadingHorsePosture(walker, horse, sacsClient);
			sacsClient.SetActor("x", (Sims3.SimIFace.IHasScriptProxy)walker);
			sacsClient.SetActor("y", (Sims3.SimIFace.IHasScriptProxy)horse);
			sacsClient.EnterState("x", playAnim ? "Enter" : "EnterNoAnim");
			if (playAnim) {
				sacsClient.AddOneShotScriptEventHandler(101, new Sims3.SimIFace.SacsEventHandler(posture.UpdateRopeVfx));
			} else {
				posture.StartRopeVfx();
			}
			sacsClient.RequestState("x", "Lead");
			sacsClient.RemoveActor((Sims3.SimIFace.IHasScriptProxy)horse);
			horse.Posture = new Sims3.Gameplay.ActorSystems.HorseBeingLedPosture(walker, horse);
			walker.Posture = posture;
			Sims3.SimIFace.Route.InitPairedAvoidance(walker.ObjectId, horse.ObjectId, horse.SimDescription.AgeGenderSpecies);
		}
		/// <summary>
		/// Uses whatever state machine the walker's current posture holds. The rope-removal handler
		/// is hooked only when animating and when that posture is a LeadingHorsePosture. With no
		/// state machine the exit request is skipped, but both postures are still reset.
		/// </summary>
		public static void ReleaseHorseFromLeadingPosture(Sims3.Gameplay.Actors.Sim walker, Sims3.Gameplay.Actors.Sim horse, bool playAnim) {
			Sims3.SimIFace.StateMachineClient sacsClient = walker.Posture.CurrentStateMachine;
			if (sacsClient != null) {
				if (playAnim) {
					Sims3.Gameplay.ActorSystems.LeadingHorsePosture posture = walker.Posture as Sims3.Gameplay.ActorSystems.LeadingHorsePosture;
					if (posture != null) {
						sacsClient.AddOneShotScriptEventHandler(102, new Sims3.SimIFace.SacsEventHandler(posture.UpdateRopeVfx));
					}
				}
				sacsClient.RequestState("x", playAnim ? "Exit" : "ExitNoAnim");
			}
			walker.PopPosture();
			horse.Posture = horse.Standing;
		}
		/// <summary>
		/// Returns true without doing anything when the actor is not leading. Otherwise it builds a
		/// FollowerInteraction for the horse with interactionA's priority, autonomy and
		/// cancellability, and hands over to the overload below.
		/// </summary>
		public static bool StartLeadingInteractionWithHorse(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Interactions.InteractionInstance interactionA) {
			Sims3.Gameplay.ActorSystems.LeadingHorsePosture posture = actor.Posture as Sims3.Gameplay.ActorSystems.LeadingHorsePosture;
			if (posture != null) {
				Sims3.Gameplay.Actors.Sim horse = posture.Container as Sims3.Gameplay.Actors.Sim;
				Sims3.Gameplay.Interactions.InteractionInstance followerInteraction = Sims3.Gameplay.ActorSystems.LeadingHorsePosture.FollowerInteraction.Singleton.CreateInstance(actor, horse, interactionA.GetPriority(), interactionA.EffectivelyAutonomous, interactionA.CancellableByPlayer);
				return Sims3.Gameplay.ActorSystems.LeadingHorsePosture.StartLeadingInteractionWithHorse(interactionA, horse, followerInteraction, (string)null);
			}
			return true;
		}
		/// <summary>
		/// Links interactionB to interactionA, queues it on the target and sleeps a tick at a time
		/// until it becomes the target's current interaction. It returns false if the initiator
		/// gets an exit reason, interactionB leaves the queue or interactionA fails its test. The
		/// initiator then waits, with a limit of 10, for the target to reach Committed, and clears
		/// its sync data if that fails.
		/// </summary>
		public static bool StartLeadingInteractionWithHorse(Sims3.Gameplay.Interactions.InteractionInstance interactionA, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Interactions.InteractionInstance interactionB, string interactionBSlaveName) {
			Sims3.Gameplay.Actors.Sim sim = interactionA.InstanceActor;
			Sims3.Gameplay.ActorSystems.LeadingHorsePosture posture = sim.Posture as Sims3.Gameplay.ActorSystems.LeadingHorsePosture;
			if (posture != null) {
				if (!string.IsNullOrEmpty(interactionBSlaveName)) {
					Sims3.Gameplay.Interactions.IInteractionNameCanBeOverriden nameOverride = interactionB as Sims3.Gameplay.Interactions.IInteractionNameCanBeOverriden;
					if (nameOverride != null) {
						nameOverride.SetInteractionName(interactionBSlaveName);
					}
				}
				interactionB.LinkedInteractionInstance = interactionA;
				target.InteractionQueue.Add(interactionB);
				while (target.CurrentInteraction != interactionB) {
					if (sim.HasExitReason() || (!target.InteractionQueue.HasInteraction(interactionB) || !interactionA.Test())) {
						return false;
					}
					Sims3.SimIFace.Simulator.Sleep(0);
				}
				sim.SynchronizationRole = Sims3.Gameplay.Actors.Sim.SyncRole.Initiator;
				sim.SynchronizationTarget = target;
				sim.SynchronizationLevel = Sims3.Gameplay.Actors.Sim.SyncLevel.Started;
				if (!sim.WaitForSynchronizationLevelWithSim(target, Sims3.Gameplay.Actors.Sim.SyncLevel.Committed, 10)) {
					sim.ClearSynchronizationData();
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Acts only while still leading: it finishes the linked follower interaction, then blocks
		/// until the sync completes, closing what StartLeadingInteractionWithHorse opened.
		/// </summary>
		public static void FinishInteractionWithLeadingHorse(Sims3.Gameplay.Interactions.InteractionInstance interaction) {
			Sims3.Gameplay.ActorSystems.LeadingHorsePosture posture = interaction.InstanceActor.Posture as Sims3.Gameplay.ActorSystems.LeadingHorsePosture;
			if (posture != null) {
				interaction.FinishLinkedInteraction();
				interaction.WaitForSyncComplete();
			}
		}
		/// <summary>
		/// After loading a game that is not new, re-runs InitPairedAvoidance for every human Sim
		/// whose posture is still LeadingHorsePosture. A missing horse or horse description is
		/// skipped.
		/// </summary>
		public static void PostWorldLoadLeadHorsePostureFixUp() {
			if (!GameStates.IsNewGame) {
				System.Collections.Generic.IList<Sims3.Gameplay.Actors.Sim> sims = Sims3.Gameplay.Core.LotManager.Actors;
				foreach (Sims3.Gameplay.Actors.Sim sim in sims) {
					if (sim.IsHuman) {
						Sims3.Gameplay.ActorSystems.LeadingHorsePosture posture = sim.Posture as Sims3.Gameplay.ActorSystems.LeadingHorsePosture;
						if (posture != null) {
							Sims3.Gameplay.Actors.Sim horse = posture.Horse;
							if (horse != null) {
								Sims3.Gameplay.CAS.SimDescription vSimDescription = horse.SimDescription;
								if (vSimDescription != null) {
									Sims3.SimIFace.Route.InitPairedAvoidance(sim.ObjectId, horse.ObjectId, vSimDescription.AgeGenderSpecies);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Runs on the horse as the receiver side of the sync. It marks Started, plays an idle,
		/// then marks Committed, which ends the initiator's wait, and loops until an exit reason.
		/// If the horse is still led, it finishes the linked interaction and waits for the sync to
		/// complete.
		/// </summary>
		public class FollowerInteraction : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim>, Sims3.Gameplay.Interactions.IInteractionNameCanBeOverriden {
			public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton;
			/// <summary>
			/// Set through SetInteractionName from interactionBSlaveName; when empty, the
			/// definition's localized name is used.
			/// </summary>
			private string mOverrideInteractionName;
			public override string GetInteractionName() {
				if (!string.IsNullOrEmpty(this.mOverrideInteractionName)) {
					return this.mOverrideInteractionName;
				}
				return base.GetInteractionName();
			}
			protected override bool Run() {
				this.Actor.SynchronizationTarget = this.Target;
				this.Actor.SynchronizationRole = Sims3.Gameplay.Actors.Sim.SyncRole.Receiver;
				this.Actor.SynchronizationLevel = Sims3.Gameplay.Actors.Sim.SyncLevel.Started;
				this.Actor.PlaySoloAnimation("ah_idle_breathe_x", Sims3.SimIFace.ProductVersion.EP5);
				this.Actor.SynchronizationLevel = Sims3.Gameplay.Actors.Sim.SyncLevel.Committed;
				this.DoLoop(Sims3.Gameplay.Actors.ExitReason.Default);
				if (this.Actor.Posture is Sims3.Gameplay.ActorSystems.HorseBeingLedPosture) {
					this.FinishLinkedInteraction();
					this.WaitForSyncComplete();
				}
				return base.Run();
			}
			public void SetInteractionName(string interactionName) {
				this.mOverrideInteractionName = interactionName;
			}
			public FollowerInteraction() {
			}
			static FollowerInteraction() {
				LeadingHorsePosture.FollowerInteraction.Singleton = new LeadingHorsePosture.FollowerInteraction.Definition();
			}
			[Sims3.Gameplay.Autonomy.DoesntRequireTuning()]
			private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim, LeadingHorsePosture.FollowerInteraction>, Sims3.Gameplay.Interactions.IOverridesAgeTests {
				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop) {
					return Sims3.Gameplay.Utilities.Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/LeadingHorses:Follow");
				}
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
					return true;
				}
				public Sims3.Gameplay.Interactions.SpecialCaseAgeTests GetSpecialCaseAgeTests() {
					return Sims3.Gameplay.Interactions.SpecialCaseAgeTests.None;
				}
				/// <summary>
				/// Every instance requires a posture that satisfies HorseBeingLed with an IsTarget
				/// check. HorseBeingLedPosture meets this for the horse, its walker or no target.
				/// </summary>
				protected override Sims3.Gameplay.Interactions.InteractionInstance CreateInstance(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters) {
					Sims3.Gameplay.Interactions.InteractionInstance ii = base.CreateInstance(ref parameters);
					PosturePreconditionSetData requireLeadingHorse = new PosturePreconditionSetData(Sims3.Gameplay.Autonomy.CommodityKind.HorseBeingLed, 1f);
					requireLeadingHorse.AddCheck(Sims3.Gameplay.Autonomy.CommodityKind.IsTarget);
					PosturePreconditionOptionsData options = new PosturePreconditionOptionsData();
					options.AddOption(requireLeadingHorse);
					ii.PosturePreconditions = new PreconditionOptions(options);
					return ii;
				}
				public Definition() {
				}
			}
		}
	}
}
