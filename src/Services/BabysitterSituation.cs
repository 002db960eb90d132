/*
 * Concrete babysitter situation adding nothing to BabysitterSituationBase beyond its two
 * constructors.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Services
{
	public class BabysitterSituation : BabysitterSituationBase
	{
		public BabysitterSituation()
		{}

		/// <summary>
		/// Forwards all arguments unchanged to the base constructor.
		/// </summary>
		public BabysitterSituation(Service service, Lot lot, Sim worker, int cost) : base(service, lot, worker, cost)
		{}
	}
}
