/*
 * Animates a pie menu head as a game object. SetCreationData stores the sim and cloned
 * description, then SetIdle builds the animation state machine on its first call and asks for an
 * idle state. Dispose frees both and clears the shared PieMenu head.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
namespace Sims3.Gameplay.UI
{
	public class PieMenuSimHead : GameObject
	{
		private Sim mDisplayedSim;

		private SimDescription mClonedDescription;

		private StateMachineClient smc;

		internal Sims3.Gameplay.CAS.SimDescription PieMenuHeadSimDescription
		{
			get
			{
				return this.mClonedDescription;
			}
		}
		public PieMenuSimHead()
		{
		}
		public void SetCreationData(Sim displayedSim, SimDescription clonedDescription)
		{
			this.mDisplayedSim = displayedSim;
			this.mClonedDescription = clonedDescription;
		}
		public void SetIdle()
		{
			if (this.smc == null)
			{
				// Built once and reused by later calls; Dispose nulls it, so a later SetIdle would
				// build it again.
				this.smc = StateMachineClient.Acquire(base.Proxy.ObjectId, "cas_idle");
				this.smc.AddInterest<TraitNames>();
				this.smc.AddInterest<BuffNames>();
				this.smc.AddInterest<MoodFlavor>();
				this.smc.SetActor("x", this);
				this.smc.EnterState("x", "standing");
			}
			if (this.mDisplayedSim != null)
			{
				string state = "cas_idle";
				// Without a displayed sim, the head stays in "standing".
				this.mDisplayedSim.SetSacsDefaultParameters(this.smc, "x");
				this.smc.RequestState(false, "x", state, SACS.DriverRequestFlags.DefaultTimeout);
			}
		}
		public override void Dispose()
		{
			if (this.smc != null)
			{
				this.smc.Dispose();
				this.smc = null;
			}
			if (this.mClonedDescription != null)
			{
				this.mClonedDescription.Dispose();
				this.mClonedDescription = null;
				// The shared head is cleared only when a cloned description was held.
				PieMenu.sSimHead = null;
			}
			base.Dispose();
		}
	}
}
