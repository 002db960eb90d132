/*
 * Holds an audition as a film-career task limited to adult targets. Each sim adopted as a target
 * gets a situation-specific Hold Audition social with the owner and a socialize interaction queued
 * next. Create starts one, and GetHoldAuditionSituation finds the first one among a sim's
 * situations.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Situations
{
	public class HoldAuditionSituation : FilmCareerSituation
	{
		public override TaskId TaskToComplete
		{
			get
			{
				return TaskId.HoldAudition;
			}
		}
		protected HoldAuditionSituation()
		{
		}
		protected HoldAuditionSituation(Sim promoter, Lot lot, int promotions, bool adultsOnly)
			: base(promoter, lot, promotions, adultsOnly)
		{
		}
		public static HoldAuditionSituation Create(Sim promoter, Lot lot, int promotions)
		{
			HoldAuditionSituation situation;
			// Passing true makes IsValidSimTest reject teens and younger.
			situation = new HoldAuditionSituation(promoter, lot, promotions, true);
			return situation;
		}
		public static HoldAuditionSituation GetHoldAuditionSituation(Sim sim)
		{
			HoldAuditionSituation situation = null;
			List<Situation> situations = sim.Autonomy.SituationComponent.Situations;
			// Returns the first match in the sim's situation list, or null when there is none.
			foreach (Situation sit in situations)
			{
				situation = sit as HoldAuditionSituation;
				if (situation != null)
				{
					return situation;
				}
			}
			return null;
		}

		protected override void AddInteraction(Sim sim)
		{
			SituationSocial.Definition definition = new SituationSocial.Definition("Hold Audition", new string[0], null, false);

			AddSituationSpecificInteraction(sim, JobOwner, definition, null, null, null, "Sims3.Gameplay.Careers.Film+HoldAudition+Definition");
			// Built at critical NPC priority and added next in the target's queue, ahead of
			// interactions already waiting there.
			InteractionInstance interaction = Sim.SocializeWith.Singleton.CreateInstance(JobOwner, sim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, true);
			sim.InteractionQueue.AddNext(interaction);

		}
	}
}
