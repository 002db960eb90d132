/*
 * Declares a map-tagged time portal that pushes arrival interactions for travelers and tracks a
 * summoned traveler and its own broken state. It also handles portal activation, camera shake, and
 * how nearby Sims react.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.MapTags;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ITimePortal : ISupportMapTags
	{
		bool ShowMapTag
		{
			get;
		}

		/// <summary>
		/// The two overloads take stored descriptions or live Sims, so a caller can pass whichever
		/// list it already holds.
		/// </summary>
		bool PushArriveInteraction(List<SimDescription> travelers);

		bool PushArriveInteraction(List<Sim> travelers);

		bool HasTimeTravelerBeenSummoned();

		void SetTimeTravelerSummoned();

		void PushDeactivatePortal(IGameObject target, Sim actor);

		void OpenPortalIfNotActive(IGameObject target, Sim actor);

		void ShakeCamera();

		void SignalSimsToStepBack();

		bool IsBroken
		{
			get;
			set;
		}

		void MakeNearbySimsReact(List<Sim> simsThatShouldNotReact);

		void RemoveBannedOpportunities(List<Sim> sims);

		void RestartPortal();
	}
}
