/*
 * A placeable shaft object that refreshes every elevator portal on its current lot whenever the
 * hand tool places or deletes it, before running the base handling.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using static Sims3.Gameplay.Objects.Elevator.ElevatorInterior;

namespace Sims3.Gameplay.Objects.Elevator
{
	public class ElevatorShaft : GameObject, IElevatorObject
	{
		/// <summary>
		/// Builds the full key by joining sLocalizationKey, a colon and name, then passes the
		/// parameters through to the game localizer.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(ElevatorShaft.sLocalizationKey + ":" + name, parameters);
		}

		public ElevatorShaft()
		{
		}

		public override void OnCreation()
		{
			base.OnCreation();
		}

		public override void OnStartup()
		{
		}

		public override void OnHandToolPlacement()
		{
			ElevatorPortalComponent.UpdateAllElevatorPortalsOnLot(base.LotCurrent);
			base.OnHandToolPlacement();
		}

		public override void OnHandToolDeleted()
		{
			// Deletion triggers the same lot-wide portal refresh as placement.
			ElevatorPortalComponent.UpdateAllElevatorPortalsOnLot(base.LotCurrent);
			base.OnHandToolDeleted();
		}

		private static readonly string sLocalizationKey = "Sims3/Gameplay/Objects/Elevator/ElevatorShaft";
	}
}
