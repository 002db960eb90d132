/*
 * Abstract base for baby and toddler postures: the child-aware constructor seeds the state
 * machine's "Cry" parameter from whether the child is crying right now.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
	public abstract class BabyToddlerPosture : Posture
	{
		#region Constructors
		protected BabyToddlerPosture()
		{
		}

		public BabyToddlerPosture(Sim child, StateMachineClient smc)
			: base(smc)
		{
			smc.SetParameter("Cry", child.IdleManager.IsCrying);
		}
		#endregion
	}
}
