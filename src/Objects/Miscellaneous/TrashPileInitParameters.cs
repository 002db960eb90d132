/*
 * Initialization parameters passed to the simulator when an object is created, carrying one flag
 * that marks the pile as a recycle pile.
 */
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.Enums;
using Sims3.UI;
namespace Sims3.Gameplay.Objects.Miscellaneous
{
	public class TrashPileInitParameters : Simulator.ObjectInitParameters
	{
		public bool IsRecyclePile;
		/// <summary>
		/// The parameterless constructor leaves IsRecyclePile at its default of false.
		/// </summary>
		public TrashPileInitParameters()
		{}
		public TrashPileInitParameters(bool isRecyclePile)
		{
			IsRecyclePile = isRecyclePile;
		}
	}
}
