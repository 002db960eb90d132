/*
 * Defines the base for interactions whose target is a meta object, so that autonomy can score them
 * by the commodities they bubble up. A subclass supplies one commodity map per target through
 * GetCommodityInteractionMapsForBubbleUp. MetaAdScore turns that map into a single score, weighted
 * by how long the actor has been on the lot. MetaAdSatisfiesCommodity asks the same map about one
 * commodity. CalculateScore scores only while local autonomy is running.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Interactions
{
	public abstract class MetaInteractionDefinition<TActor, TTarget, TInteraction> : InteractionDefinition<TActor, TTarget, TInteraction>, IMetaInteractionDefinition, IOverridesCalculateScore where TActor : Sim where TTarget : class, IMetaObject where TInteraction : InteractionInstance, new ()
	{
		/// <summary>
		/// The default returns no map, so MetaAdScore returns 0 and MetaAdSatisfiesCommodity
		/// returns false unless a subclass overrides this.
		/// </summary>
		public virtual CommodityInteractionMap GetCommodityInteractionMapsForBubbleUp(TTarget target)
		{
			return null;
		}

		public float MetaAdScore(Sim actor, IGameObject t, InteractionScorer scorer, ref CommodityKind mostValuedCommodity)
		{
			TTarget val = t as TTarget;
			float num = 0f;
			float num2 = 0f;
			CommodityInteractionMap commodityInteractionMapsForBubbleUp = GetCommodityInteractionMapsForBubbleUp(val);
			if (commodityInteractionMapsForBubbleUp != null)
			{
				ICollection<ulong> commoditiesSatisfied = commodityInteractionMapsForBubbleUp.CommoditiesSatisfied;
				// Each commodity that has motive tuning and is not insatiable is valued by the
				// scorer on the gap between its maximum and the actor's current value. Only a
				// positive gap counts.
				foreach (ulong item in commoditiesSatisfied)
				{
					CommodityKind commodityKind = (CommodityKind)item;
					MotiveTuning motiveTuning = actor.GetMotiveTuning(commodityKind);
					if (motiveTuning != null && !motiveTuning.Insatiable)
					{
						float num3 = Commodities.Max(commodityKind);
						float value = Commodities.GetValue(actor, commodityKind);
						float num4 = num3 - value;
						if (num4 > 0f)
						{
							float num5 = scorer.HowMuchCommodityChangeIsValued(commodityKind, num4, TradeoffSide.kOutput, null);
							num2 += num5;
							// Only the single best-valued commodity sets the score, and it must be
							// satisfiable through local autonomy. If none qualifies,
							// mostValuedCommodity keeps its incoming value and the result is 0.
							if (num5 > num && commodityInteractionMapsForBubbleUp.SatisfiesCommodityUsingLocalAutonomy(commodityKind))
							{
								num = num5;
								mostValuedCommodity = commodityKind;
							}
						}
					}
				}
			}
			float num6 = SimClock.ElapsedTime(TimeUnit.Hours, actor.WhenArrivedOnLot);
			// The weight ramps linearly from 0 on arrival to the full multiplier once the hour cap
			// is reached. For example, with a cap of 4 hours, 1 hour on the lot gives a quarter of
			// kBubbledUpAutonomyMultiplier and 6 hours give all of it.
			float num7 = Autonomy.Autonomy.kBubbledUpAutonomyMultiplier * (float)Math.Min(Autonomy.Autonomy.kHoursAfterWhichBubbledUpScoreIsMax, num6) / Autonomy.Autonomy.kHoursAfterWhichBubbledUpScoreIsMax;
			return num * num7;
		}

		public bool MetaAdSatisfiesCommodity(Lot lot, CommodityKind c)
		{
			if (lot != null)
			{
				// If the lot is not a TTarget, the cast gives null and the map lookup receives
				// null.
				TTarget val = lot as TTarget;
				CommodityInteractionMap commodityInteractionMapsForBubbleUp = GetCommodityInteractionMapsForBubbleUp(val);
				if (commodityInteractionMapsForBubbleUp != null)
				{
					bool result = commodityInteractionMapsForBubbleUp.SatisfiesCommodity(c);
					return result;
				}
			}
			return false;
		}

		public virtual float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy)
		{
			// Outside local autonomy this definition contributes a score of 0.
			if (!autonomy.IsRunningLocalAutonomy)
			{
				return 0f;
			}
			return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
		}
	}
}
