using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using StylingSkill = Sims3.Gameplay.Skills.Styling;

namespace Sims3.Gameplay.Objects.Styling
{
	/// <summary>
	/// The salon's styling station: a salon lot holding one makes the stylist active career available there
	/// (Stylist.IsStylistActiveCareerAvailable), and the stylist's first jobs come only to lots that hold one.
	/// </summary>
	public class StylingStation : GameObject, IStylingStation
	{
		public override void OnStartup()
		{
			base.OnStartup();
			AddInteraction(GiveMakeover.Singleton);
		}

		/// <summary>
		/// The stylist gives her job's client the makeover at the station (below the freestyle level the only way to do a
		/// makeover job): she goes to the station and styles the client in CAS, and the job's tasks are judged from what
		/// changed there, as for a freestyle makeover (SocialCallback.OnFinishMakeoverFreestyle).
		/// </summary>
		public class GiveMakeover : Interaction<Sim, StylingStation>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Stylist.Makeover job = Actor.OccupationAsActiveCareer.CurrentJob as Stylist.Makeover;
				Sim client = job.MakeoverTarget;
				if (!Actor.RouteToObjectRadius(Target, 1f))
				{
					return false;
				}
				// The stylist waits at the station for the client, whom the makeover situation brings to the lot.
				while (client.LotCurrent != Target.LotCurrent)
				{
					if (Actor.OccupationAsActiveCareer.CurrentJob != job || Actor.WaitForExitReason(1f, ExitReason.Default))
					{
						return false;
					}
				}
				StylingSkill.PreMakeover(client, Actor);
				StylingSkill.MakeoverOutcome outcome = StylingSkill.GetMakeoverOutcome(client, Actor, true);
				bool epicFailure = outcome == StylingSkill.MakeoverOutcome.EpicFailure;
				bool tookSemaphore = false;
				try
				{
					if (epicFailure)
					{
						StylingSkill.LoadMakeoverEpicFailureOutfitForCasOverride(client);
					}
					StylingSkill.DisplayCAS(client, Actor, ref tookSemaphore, epicFailure);
				}
				finally
				{
					if (tookSemaphore)
					{
						GameStates.ReleaseInteractionStateChangeSemaphore();
					}
				}
				SkillLevel reaction = StylingSkill.GetCustomerReactionType(client, Actor, outcome, false);
				StylingSkill.PostMakeover(client, Actor, outcome, false, reaction, true, true, StylingSkill.OnMakeoverCompletedByUserDirectedStyler);
				return true;
			}

			// Offered to a stylist whose current job is a makeover, with its client, on the station's lot.
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, StylingStation, GiveMakeover>
			{
				protected override bool Test(Sim a, StylingStation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous || a.OccupationAsActiveCareer == null)
					{
						return false;
					}
					Stylist.Makeover job = a.OccupationAsActiveCareer.CurrentJob as Stylist.Makeover;
					return job != null && job.MakeoverTarget != null && job.Lot == target.LotCurrent;
				}
			}
		}
	}
}
