/*
 * Gives a cat a pounce crouch as an implicit posture driven by its own PouncePosture state
 * machine. TransitionToPounce builds it with Create, enters the pounce and idle states and assigns
 * it to the cat. TransitionToStanding is the standing transition this posture hands out: it
 * requests the exit state and puts the cat back in standing. Satisfaction reports only the Pounce
 * commodity, and the two transitions' tests use Pounce and Standing to tell which side of the
 * switch the cat is on.
 */
namespace Sims3.Gameplay.ActorSystems {
	public class PouncePosture : Posture {
		public Sims3.Gameplay.Actors.Sim Cat;
		/// <summary>
		/// Prefix for every localized string of this posture and its transitions; LocalizeString
		/// joins it to a name with a colon.
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3/Gameplay/ActorSystems/PouncePosture";
		public static string LocalizeString(bool isFemale, string name, params object[] parameters) {
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, PouncePosture.sLocalizationKey + ":" + name, parameters);
		}
		private PouncePosture() {
		}
		/// <summary>
		/// The private constructor leaves the state machine unset, so Create acquires it on the cat
		/// and binds the cat as actor x. It must run before EnterPounce, which uses that state
		/// machine.
		/// </summary>
		public static PouncePosture Create(Sims3.Gameplay.Actors.Sim cat) {
			PouncePosture posture = new PouncePosture();
			posture.Cat = cat;
			posture.CurrentStateMachine = Sims3.SimIFace.StateMachineClient.Acquire((Sims3.SimIFace.IHasScriptProxy)posture.Cat, "PouncePosture");
			posture.CurrentStateMachine.SetActor("x", (Sims3.SimIFace.IHasScriptProxy)posture.Cat);
			return posture;
		}
		protected override void PopulateInteractions() {
		}
		/// <summary>
		/// Returns no bridge origin after the base idle.
		/// </summary>
		public override Sims3.Gameplay.Actors.BridgeOrigin Idle() {
			base.Idle();
			return null;
		}
		public override Sims3.SimIFace.Enums.ScriptPosture GetSacsPostureParameter() {
			return Sims3.SimIFace.Enums.ScriptPosture.Pounce;
		}
		public override bool AllowsReactionOverlay() {
			return false;
		}
		public override bool AllowsNormalSocials() {
			return false;
		}
		public override bool AllowsRouting() {
			return true;
		}
		public override bool PerformIdleLogic {
			get {
				return false;
			}
		}
		public override bool Implicit {
			get {
				return true;
			}
		}
		public override void Shoo(bool @yield, System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> shooedSims) {
			throw new System.Exception("The method or operation is not implemented.");
		}
		/// <summary>
		/// Disposes the state machine and clears it; a second reset finds null and does nothing.
		/// </summary>
		public override Sims3.Gameplay.ActorSystems.Posture OnReset(Sims3.Gameplay.Interfaces.IGameObject objectBeingReset) {
			if (this.CurrentStateMachine != null) {
				this.CurrentStateMachine.Dispose();
				this.CurrentStateMachine = null;
			}
			return null;
		}
		public override Sims3.Gameplay.Interfaces.IGameObject Container {
			get {
				return this.Cat;
			}
		}
		/// <summary>
		/// Enters the pounce state directly, then asks the state machine to move on to Idle.
		/// </summary>
		public void EnterPounce() {
			this.CurrentStateMachine.EnterState("x", "Enter Pounce");
			this.CurrentStateMachine.RequestState("x", "Idle");
		}
		/// <summary>
		/// Only requests the exit state.
		/// </summary>
		public void ExitPounce() {
			this.CurrentStateMachine.RequestState("x", "Exit Pounce");
		}
		/// <summary>
		/// Always uses autonomous priority and is not cancellable by the player, with the cat as
		/// both actor and target.
		/// </summary>
		public override Sims3.Gameplay.Interactions.InteractionInstance GetStandingTransition() {
			return PouncePosture.TransitionToStanding.Singleton.CreateInstance(this.Cat, this.Cat, new Sims3.Gameplay.Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.Autonomous), false, false);
		}
		/// <summary>
		/// Scores 1 for Pounce whatever the target, and 0 for every other commodity, Standing
		/// included.
		/// </summary>
		public override float Satisfaction(Sims3.Gameplay.Autonomy.CommodityKind condition, Sims3.Gameplay.Interfaces.IGameObject target) {
			if (condition == Sims3.Gameplay.Autonomy.CommodityKind.Pounce) {
				return 1f;
			}
			return 0f;
		}
		public override string Name {
			get {
				return PouncePosture.LocalizeString(this.Cat.IsFemale, "PouncePostureName");
			}
		}
		private sealed class TransitionToStanding : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim> {
			public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton;
			/// <summary>
			/// Exits the pounce only if the actor really is in a PouncePosture. Either way, success
			/// means the resulting posture satisfies Standing for the actor.
			/// </summary>
			protected override bool Run() {
				Sims3.Gameplay.ActorSystems.PouncePosture posture = this.Actor.Posture as Sims3.Gameplay.ActorSystems.PouncePosture;
				if (posture != null) {
					posture.ExitPounce();
					this.Actor.Posture = this.Actor.Standing;
				}
				return this.Actor.Posture.Satisfies(Sims3.Gameplay.Autonomy.CommodityKind.Standing, (Sims3.Gameplay.Interfaces.IGameObject)this.Actor);
			}
			public TransitionToStanding() {
			}
			static TransitionToStanding() {
				PouncePosture.TransitionToStanding.Singleton = new PouncePosture.TransitionToStanding.Definition();
			}
			[Sims3.Gameplay.Autonomy.DoesntRequireTuning()]
			private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim, PouncePosture.TransitionToStanding> {
				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop) {
					return Sims3.Gameplay.ActorSystems.PouncePosture.LocalizeString(actor.IsFemale, "TransitionToStandingInteractionName");
				}
				/// <summary>
				/// Offered only while the cat's posture satisfies Pounce, which only PouncePosture
				/// does among the postures here.
				/// </summary>
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
					return a.Posture.Satisfies(Sims3.Gameplay.Autonomy.CommodityKind.Pounce, (Sims3.Gameplay.Interfaces.IGameObject)a);
				}
				public Definition() {
				}
			}
		}
		public sealed class TransitionToPounce : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim> {
			public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton;
			/// <summary>
			/// Builds a fresh posture and state machine on each run and enters the pounce before
			/// assigning the posture. It succeeds if the new posture satisfies Pounce, which its
			/// Satisfaction always grants.
			/// </summary>
			protected override bool Run() {
				Sims3.Gameplay.ActorSystems.PouncePosture pp = Sims3.Gameplay.ActorSystems.PouncePosture.Create(this.Actor);
				pp.EnterPounce();
				this.Actor.Posture = pp;
				return this.Actor.Posture.Satisfies(Sims3.Gameplay.Autonomy.CommodityKind.Pounce, (Sims3.Gameplay.Interfaces.IGameObject)this.Actor);
			}
			public TransitionToPounce() {
			}
			static TransitionToPounce() {
				PouncePosture.TransitionToPounce.Singleton = new PouncePosture.TransitionToPounce.Definition();
			}
			private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Actors.Sim, PouncePosture.TransitionToPounce> {
				protected override string GetInteractionName(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, Sims3.Gameplay.Autonomy.InteractionObjectPair iop) {
					return Sims3.Gameplay.ActorSystems.PouncePosture.LocalizeString(actor.IsFemale, "TransitionToPounceInteractionName");
				}
				/// <summary>
				/// Offered only from a posture that satisfies Standing; PouncePosture scores 0 for
				/// Standing, so a pouncing cat cannot start another pounce.
				/// </summary>
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Actors.Sim target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback) {
					return a.Posture.Satisfies(Sims3.Gameplay.Autonomy.CommodityKind.Standing, (Sims3.Gameplay.Interfaces.IGameObject)a);
				}
				public Definition() {
				}
			}
		}
	}
}
