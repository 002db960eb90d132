/*
 * Holds a horse in a led state while a walking Sim holds its rope. The horse's autonomy is
 * suspended for the life of the posture, and its idle defers to standing idle. Getting out of the
 * posture becomes a release or a break-leading interaction for the walker and horse pair.
 * LeadingHorsePosture.StartLeadingPosture builds this posture for the horse next to the walker's
 * own posture.
 */
namespace Sims3.Gameplay.ActorSystems {
	public class HorseBeingLedPosture : Posture {
		private Sims3.Gameplay.Actors.Sim mHorse;
		private Sims3.Gameplay.Actors.Sim mWalker;
		private HorseBeingLedPosture() {
		}
		/// <summary>
		/// Passes a null state machine to the base, so this posture holds no animation client of
		/// its own. The increment is undone by OnReset or OnExitPosture, and is skipped when the
		/// horse or its autonomy is null.
		/// </summary>
		public HorseBeingLedPosture(Sims3.Gameplay.Actors.Sim sim, Sims3.Gameplay.Actors.Sim horse) : base((Sims3.SimIFace.StateMachineClient)null) {
			this.mHorse = horse;
			if (horse != null) {
				if (horse.Autonomy != null) {
					horse.Autonomy.IncrementAutonomyDisabled();
				}
			}
			this.mWalker = sim;
		}
		protected override void PopulateInteractions() {
			this.AddInteraction(Sims3.Gameplay.Actors.Sim.ReleaseHorse.Singleton, this.mHorse);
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
		/// <summary>
		/// The container is the walker, not the horse, so OnReset flags the walker for reset
		/// through it.
		/// </summary>
		public override Sims3.Gameplay.Interfaces.IGameObject Container {
			get {
				return this.mWalker;
			}
		}
		public override string Name {
			get {
				return Sims3.Gameplay.Utilities.Localization.LocalizeString(this.mHorse.IsFemale, "Gameplay/Actors/Postures:HorseBeingLed");
			}
		}
		/// <summary>
		/// Fully satisfies HorseBeingLed, and IsTarget only for no target, the horse or the walker;
		/// anything else scores 0. FollowerInteraction's posture precondition depends on this pair.
		/// </summary>
		public override float Satisfaction(Sims3.Gameplay.Autonomy.CommodityKind condition, Sims3.Gameplay.Interfaces.IGameObject target) {
			switch (condition) {
				case Sims3.Gameplay.Autonomy.CommodityKind.HorseBeingLed: {
					return 1;
				}
				case Sims3.Gameplay.Autonomy.CommodityKind.IsTarget: {
					if (target == null || target == this.mHorse || target == this.mWalker) {
						return 1;
					}
					break;
				}
			}
			return 0;
		}
		/// <summary>
		/// Priority and player cancellability are copied from the horse's head interaction, or
		/// default to user-directed and cancellable when its queue is empty. A horse in motive
		/// distress, or on a lot with a fire, gets BreakLeading, which is never cancellable;
		/// otherwise it gets ReleaseHorse.
		/// </summary>
		public override Sims3.Gameplay.Interactions.InteractionInstance GetStandingTransition() {
			Sims3.Gameplay.Interactions.InteractionInstance ii = this.mHorse.InteractionQueue.GetHeadInteraction();
			Sims3.Gameplay.Interactions.InteractionPriority priority = ((ii != null) ? ii.GetPriority() : new Sims3.Gameplay.Interactions.InteractionPriority(Sims3.Gameplay.Interactions.InteractionPriorityLevel.UserDirected));
			if (!this.mHorse.Motives.InMotiveDistress) {
				Sims3.Gameplay.Core.Lot currentLot = this.mHorse.LotCurrent;
				if (currentLot == null || !currentLot.IsFireOnLot()) {
					bool cancellable = (ii != null) ? ii.CancellableByPlayer : true;
					return Sims3.Gameplay.Actors.Sim.ReleaseHorse.Singleton.CreateInstance(this.mWalker, this.mHorse, priority, false, cancellable);
				}
			}
			return Sims3.Gameplay.Actors.Sim.BreakLeading.Singleton.CreateInstance(this.mWalker, this.mHorse, priority, false, false);
		}
		public override Sims3.SimIFace.Enums.ScriptPosture GetSacsPostureParameter() {
			return Sims3.SimIFace.Enums.ScriptPosture.Default;
		}
		public override Sims3.Gameplay.Actors.BridgeOrigin Idle() {
			base.Idle();
			return this.mHorse.Standing.Idle();
		}
		/// <summary>
		/// Releases the autonomy hold taken in the constructor and also flags the walker for reset,
		/// so the walker does not stay in its leading state alone.
		/// </summary>
		public override Sims3.Gameplay.ActorSystems.Posture OnReset(Sims3.Gameplay.Interfaces.IGameObject objectBeingReset) {
			this.mHorse.Autonomy.DecrementAutonomyDisabled();
			if (this.Container != null) {
				this.Container.SetObjectToReset();
			}
			return null;
		}
		/// <summary>
		/// Undoes the constructor's autonomy hold when the horse leaves this posture the normal
		/// way.
		/// </summary>
		public override void OnExitPosture() {
			this.mHorse.Autonomy.DecrementAutonomyDisabled();
			base.OnExitPosture();
		}
		public override void Shoo(bool @yield, System.Collections.Generic.List<Sims3.Gameplay.Actors.Sim> shooedSims) {
			throw new System.Exception("The method or operation is not implemented.");
		}
	}
}
