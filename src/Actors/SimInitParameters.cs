/*
 * Carries the SimDescription used to create a Sim and, when built from one, sets CreateGroupId to
 * the id of the global object group from LoadSaveManager.
 */
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using static Sims3.SimIFace.Simulator;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
namespace Sims3.Gameplay.Actors
{
	public class SimInitParameters : ObjectInitParameters
	{
		/// <summary>
		/// The parameterless constructor leaves mSimDescription null and does not assign
		/// CreateGroupId.
		/// </summary>
		private SimInitParameters()
		{
		}

		public SimInitParameters(SimDescription simDescription)
		{
			mSimDescription = simDescription;
			CreateGroupId = LoadSaveManager.GetGlobalObjectGroup().Id;
		}

		public SimDescription mSimDescription = null;
	}
}
