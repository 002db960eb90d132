/*
 * Exposes a resort front desk's interactions directly on the lot that holds it. Test requires only
 * that at least one front desk exists on the lot. AddInteractions picks exactly one desk: the
 * first whose staffed shifts include the shift for the current time, or else the first desk. The
 * interaction only carries the interactions it gathers and is not meant to run itself.
 */
using System;
using Sims3.UI;
using System.Collections.Generic;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Miscellaneous;

namespace Sims3.Gameplay.Core
{
	internal sealed class FrontDeskProxyInteractions : Interaction<Sim, Lot>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : InteractionDefinition<Sim, Lot, FrontDeskProxyInteractions>
		{
			protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
			{
				return "Never Displayed: FrontDesk Proxy Interactions";
			}

			protected override bool Test(Sim Actor, Lot Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				IResortFrontDesk[] objects = Target.GetObjects<IResortFrontDesk>();
				if (objects.Length > 0)
				{
					return true;
				}
				return false;
			}

			protected override void AddInteractions(InteractionObjectPair iop, Sim Actor, Lot Target, List<InteractionObjectPair> results)
			{
				IResortFrontDesk[] objects = Target.GetObjects<IResortFrontDesk>();
				// The first element is checked for null because it is used as the fallback below.
				if (objects.Length > 0 && objects[0] != null)
				{
					SetHoursDialog.Shifts shiftForTime = ResortWorker.GetShiftForTime(SimClock.CurrentTime());
					IResortFrontDesk[] array = objects;
					for (int i = 0; i < array.Length; i++)
					{
						IResortFrontDesk resortFrontDesk = array[i];
						// The desk's Shifts flags are ANDed with the current shift, and any
						// nonzero result means the desk is staffed now; a desk covering morning
						// and evening matches during evening.
						if ((resortFrontDesk.ResortStaffedObjectComponent.Shifts & shiftForTime) != SetHoursDialog.Shifts.None)
						{
							results.AddRange(resortFrontDesk.GetProxyInteractions(iop, Actor, Target));
							// Returning after the first match keeps interactions from several
							// desks from being added together.
							return;
						}
					}
					// No desk is staffed now, so the first desk supplies the interactions anyway.
					results.AddRange(objects[0].GetProxyInteractions(iop, Actor, Target));
				}
			}
		}

		protected override bool Run()
		{
			throw new NotImplementedException("This interaction should never be run");
		}
	}
}
