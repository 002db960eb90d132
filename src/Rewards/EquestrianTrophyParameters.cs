/*
 * Carries the competition type and level and the rider's and horse's names and genders into an
 * EquestrianTrophy at creation. The public constructor copies these from the two Sims, so the
 * trophy keeps plain values instead of Sim references.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Rewards
{
	public class EquestrianTrophyParameters : Simulator.ObjectInitParameters
	{
		public CompetitionType CompetitionType;

		public CompetitionLevel CompetitionLevel;

		public string RiderName;

		public bool RiderIsFemale;

		public string HorseName;

		public bool HorseIsFemale;

		protected EquestrianTrophyParameters()
		{
		}

		public EquestrianTrophyParameters(CompetitionType competitionType, CompetitionLevel competitionLevel, Sim rider, Sim horse)
		{
			CompetitionType = competitionType;
			CompetitionLevel = competitionLevel;
			RiderName = rider.FullName;
			RiderIsFemale = rider.SimDescription.IsFemale;
			HorseName = horse.FullName;
			HorseIsFemale = horse.SimDescription.IsFemale;
		}
	}
}
