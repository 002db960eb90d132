/*
 * Hooks an object into a field trip situation, supplying reward and notification data and taking
 * start, update and end calls.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFieldTrippable
	{
		string RewardObjectMedatorName
		{
			get;
		}

		TNSNames FieldTripOverTnsId
		{
			get;
		}

		TNSNames FieldTripRewardTnsId
		{
			get;
		}

		ProductVersion RewardObjectProductVersion
		{
			get;
		}

		FieldTripSituation.FieldTripRewardFlag Reward
		{
			get;
		}

		int OnFieldtripStart();

		/// <summary>
		/// Returns a TNSNames value and receives loop data, total time, a doTNS flag and an adult
		/// flag.
		/// </summary>
		TNSNames OnFieldtripUpdate(Sim sim, int type, InteractionInstance.LoopData loopData, float totalTime, bool doTNS, bool isAdult);

		void OnFieldtripEnd(FieldTripSituation fieldtrip, int type);
	}
}
