/*
 * Declares what a persistable object offers so its fire can be put out: a check, a route for the
 * acting sim, the time needed, the extinguish action, alarm and reignition hooks, and animation
 * and jazz graph names. Several of these members change with whether the actor is a firefighter.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.Objects.FireFightingObjects
{
	[Persistable()]
	public interface IExtinguishable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool CanExtinguish();
		Route PlanRouteToExtinguish(Sim actor);
		void ExtinguishFire();
		void StartExtinguishAlarm();
		float TimeToExtinguish(Sim sim);
		void TryBurstIntoFlames();

		// Properties
		bool UsesFireHoseProp { get; }

		bool CheckForBurningSims { get; }

		// Methods
		string ExtinguishAnimName(Sim s, bool isFirefighter);
		string JazzGraphName(bool isFireFighter);
		bool AddExtinguishEventHandle(bool isFirefighter);
	}
}
