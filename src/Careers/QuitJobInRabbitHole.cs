/*
 * Lets a Sim quit their current career at the rabbit hole that hosts it. Test offers the action
 * only when the Sim's Career is registered here at its own location and the career permits
 * quitting. Once the Sim is inside, a two-button dialog asks for confirmation before LeaveJob is
 * called with the quit reason.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Careers
{
	public class QuitJobInRabbitHole : Abstracts.RabbitHole.RabbitHoleInteraction<Sim, Abstracts.RabbitHole>
	{
		private const string sLocalizationKey = "Gameplay/Careers/QuitJobInRabbitHole";
		public static readonly InteractionDefinition Singleton = new Definition();
		private sealed class Definition : InteractionDefinition<Sim, Abstracts.RabbitHole, QuitJobInRabbitHole>
		{
			   protected override bool Test(Sim a, Abstracts.RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					Career occupationAsCareer = a.OccupationAsCareer;
					if (occupationAsCareer == null)
					{
						return false;
					}
					CareerLocation careerLocation;
					// The same career at another building fails the reference comparison.
					if (!target.CareerLocations.TryGetValue((ulong)occupationAsCareer.Guid, out careerLocation) || occupationAsCareer.CareerLoc != careerLocation)
					{
						return false;
					}
					return occupationAsCareer.CanQuit();
				}
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/Careers/QuitJobInRabbitHole:" + name, parameters);
		}

		protected override bool InRabbitHole()
		{
			// Cancelling still returns true, so the visit ends normally and the job is kept.
			if (TwoButtonDialog.Show(QuitJobInRabbitHole.LocalizeString(Actor.IsFemale, "QuitJob?", new object[0]), QuitJobInRabbitHole.LocalizeString(Actor.IsFemale, "Quit", new object[0]), QuitJobInRabbitHole.LocalizeString(Actor.IsFemale, "Cancel", new object[0])))
			{
				Actor.OccupationAsCareer.LeaveJob(Career.LeaveJobReason.kQuit);
			}
			return true;
		}
	}
}
