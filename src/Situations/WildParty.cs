/*
 * Marks a house party as wild. It adds tunable breakage and dirtiness multipliers, a check for
 * whether any wild party is running on an object's current lot, and an arrival step that lets
 * guests stay over.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Core;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Situations
{
	public abstract class WildParty : HouseParty
	{
		[TunableComment("Range:  1-100  Description:  Multiplier for breakage during a wild party ")]
		[Tunable]
		public static float kBreakageMultiplier = 1.2f;

		[TunableComment("Range:  1-100  Description:  Multiplier for dirtyness during a wild party ")]
		[Tunable]
		public static float kDirtinessMultiplier = 1.2f;

		protected WildParty()
		{
		}

		public WildParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime) : base(lot, host, guests, clothingStyle, startTime)
		{
		}

		public static bool IsObjectInvolvedInAParty(IGameObject scriptObject)
		{
			// Matches by lot alone, so any object standing on a wild party's lot counts, whatever
			// the object is.
			List<WildParty> list = Situation.GetSituations<WildParty>();
			foreach (WildParty current in list)
			{
				if (current.Lot == scriptObject.LotCurrent)
				{
					return true;
				}
			}
			return false;
		}

		public override void OnGuestHasArrived(Sim sim)
		{
			base.OnGuestHasArrived(sim);
			// Runs after the base arrival handling; a guest without a visit situation is left as
			// it is.
			VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(sim);
			if (visitSituation != null)
			{
				visitSituation.AllowedToStayOver = true;
			}
		}
	}
}
