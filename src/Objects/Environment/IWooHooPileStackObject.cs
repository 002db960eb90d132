/*
 * Declares the contract for a persistable object that answers CanWooHooIn. It also supplies jazz
 * file and object names, localization keys, enter and exit effect names, an event id, three chance
 * values and a relationship gain. The interface only declares these members; each implementer
 * holds the actual values.
 */
using System;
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
using Sims3.Gameplay.Objects.FireFightingObjects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Objects;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Objects.Environment
{
	[Persistable()]
	public interface IWooHooPileStackObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		// Properties
		string JazzFileName { get; }

		string JazzObjectName { get; }

		string WooHooLocKey { get; }

		string TryForBabyLocKey { get; }

		/// <summary>
		/// The three chance properties are floats, and the interface does not fix their range or
		/// scale.
		/// </summary>
		float BabyMadeChance { get; }

		float ChanceBabyGetsLovesOutdoorsTrait { get; }

		float ChanceGetRollInHayBuff { get; }

		float LTRGain { get; }

		EventTypeId WooHooEventID { get; }

		string EnterEffect { get; }

		string ExitEffect { get; }

		string SimBWooHooLocKey { get; }

		// Methods
		bool CanWooHooIn();
	}
}
