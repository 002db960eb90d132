/*
 * A HackySack-based soccer ball that adds solo and partner play, each offered on the ball both in
 * the world and in inventory. The partner interaction lists every other valid Sim on the relevant
 * lot and is offered only when that list is non-empty. It shows the same list in a picker from
 * which one Sim can be chosen.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.HobbiesSkills
{
    public class SoccerBallObject : HackySack
	{
		public SoccerBallObject()
		{
			base.mJazzGraphName = "SoccerBall";
		}

		public override void OnStartup()
		{
			// The base OnStartup runs first, so the inherited setup is in place before the soccer
			// interactions are added.
			base.OnStartup();
			base.AddInteraction(SoccerBallObject.PlaySoccer.Singleton);
			base.AddInventoryInteraction(SoccerBallObject.PlaySoccer.Singleton);
			base.AddInteraction(SoccerBallObject.PlaySoccerWith.Singleton);
			base.AddInventoryInteraction(SoccerBallObject.PlaySoccerWith.Singleton);
		}

		public class PlaySoccer : HackySack.PlayHacky
		{		
		    public static readonly InteractionDefinition Singleton = new PlaySoccer.Definition();

		    private sealed class Definition : InteractionDefinition<Sim, HackySack, PlayHacky>
			{
				/// <summary>
				/// Offered only while fewer than two Sims are using the ball.
				/// </summary>
				protected override bool Test(Sim a, HackySack target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.ActorsUsingMe.Count < 2;
				}
			}
	    }

		public class PlaySoccerWith : HackySack.PlayHackyWith
		{
			public static readonly InteractionDefinition Singleton = new PlaySoccerWith.Definition();
            
            private sealed class Definition : InteractionDefinition<Sim, SoccerBallObject, PlaySoccerWith>
			{
                protected override bool Test(Sim a, SoccerBallObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only when at least one partner is available; the full list is
                    // rebuilt each time this test runs.
                    return SimsToSackTheHackWith(a, target).Count > 0;
                }

                protected override string GetInteractionName(Sim actor, SoccerBallObject target, InteractionObjectPair iop)
                {
                    // The ellipsis marks that choosing this opens the partner picker filled by
                    // PopulatePieMenuPicker.
                    return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/PlaySoccerWith:InteractionName", new object[0]) + Localization.Ellipsis;
                }

                /// <summary>
                /// Uses the ball's lot, or the actor's lot when the ball is in inventory and the
                /// actor is on one. A null actor or a missing lot gives an empty list. Every Sim on
                /// that lot other than the actor that passes ValidHackyMate is included.
                /// </summary>
                public List<Sim> SimsToSackTheHackWith(Sim actor, SoccerBallObject target)
                {
                    if (actor == null)
                    {
                        return new List<Sim>();
                    }
                    List<Sim> list = new List<Sim>();
                    Lot lot = target.LotCurrent;
                    if (target.InInventory && actor.LotCurrent != null)
                    {
                        lot = actor.LotCurrent;
                    }
                    if (lot != null)
                    {
                        using (List<Sim>.Enumerator enumerator = lot.GetSims().GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                Sim otherSim = enumerator.Current;
                                if (otherSim != actor && target.ValidHackyMate(otherSim))
                                {
                                    list.Add(otherSim);
                                }
                            }
                        }
                    }
                    return list;
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    // Only one partner can be picked. If the actor is not a Sim, the cast gives
                    // null and the picker receives an empty list.
                    NumSelectableRows = 1;
                    Sim firstHacker = parameters.Actor as Sim;
                    PopulateSimPicker(ref parameters, out listObjs, out headers, SimsToSackTheHackWith(firstHacker, parameters.Target as SoccerBallObject), false);
                }
            }
	    }
	}
}
