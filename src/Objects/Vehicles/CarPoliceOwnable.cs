/*
 * Defines an ownable police car built on SirenEnabledVehicle. Besides the usual car hooks (tuning,
 * three passenger slots, chirps, a fixed "sedan" audio suffix and the new-car-smell flag), it
 * supplies the three siren parameters the base class asks for: the effect slot, the effect name
 * and the siren sound. The sound is chosen from the current world by a public static method, which
 * lets other vehicles reuse the same per-world choice without an instance. The class also names
 * its own sitting posture.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Queries = Sims3.Gameplay.Queries; // to resolve conflict with .Gameplay.Actors.Queries and Sims3.Gameplay.CAS.Queries;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;


namespace Sims3.Gameplay.Objects.Vehicles
{
	public class CarPoliceOwnable : SirenEnabledVehicle, ICantBeDetonated, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, CustomContent.IExportableContent
	{
		[Tunable]
		private static CarTunables kCarTuning = new CarTunables();
		/// <summary>
		/// These fields are private, unlike the public slot arrays of the plain car models.
		/// GetPassengerSlots still returns this shared array itself, not a copy.
		/// </summary>
		private static Slot[] mPassengerSlots = { Slot.MiscVehiclePassengerSlot1, Slot.BarrelFront, Slot.BarrelRear };

		/// <summary>
		/// The slot is computed once, when the class initialises, by hashing the slot name.
		/// HoverCarServiceWithSiren computes the same hash in its own field.
		/// </summary>
		private static Slot mFxSlot = (Slot)ResourceUtils.HashString32("_FX_2");

		/// <summary>
		/// These constants feed SirenEffectName and GetSirenSoundForCurrentLocale. The four
		/// per-world sound names are used only by the switch below.
		/// </summary>
		const string mSirenEffectName = "policeSirenLights";
		const string mSirenSoundName = "veh_start_loop_police";
		const string mSirenSoundNameEgypt = "veh_start_loop_police_egypt";
		const string mSirenSoundNameFrance = "veh_start_loop_police_france";
		const string mSirenSoundNameChina = "veh_start_loop_police_china";
		const string mSirenSoundFutureWorld = "veh_start_loop_fut_police"; // Future World has its own siren sound

		#region Attributes
		public override CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		public override Slot[] GetPassengerSlots()
		{
			return mPassengerSlots;
		}

		protected override string GetInChirpSoundName
		{
			get
			{
				return "veh_keys_car_open_police";
			}
		}

		protected override string GetOutChirpSoundName
		{
			get
			{
				return "veh_keys_car_close_police";
			}
		}

		/// <summary>
		/// Returns the key of the posture used for sitting in this car, in place of whatever key
		/// the base class supplies.
		/// </summary>
		protected override string GetVehiclePostureNameKey()
		{
			return "Gameplay/Actors/Postures:SittingInOwnablePoliceCar";
		}

		protected override bool ShouldAddNewCarSmell
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returned as a literal rather than from a public static field, so unlike most other
		/// models this suffix cannot be reassigned at run time.
		/// </summary>
		protected override string CarAudioSuffix
		{
			get { return "sedan"; }
		}

		protected override Slot FxSlot
		{
			get
			{
				return mFxSlot;
			}
		}

		protected override string SirenEffectName
		{
			get
			{
				return mSirenEffectName;
			}
		}

		/// <summary>
		/// Delegates to the static method so that this instance and HoverCarPolice pick the siren
		/// sound by the same rule.
		/// </summary>
		protected override string GetSirenSound()
		{
			return GetSirenSoundForCurrentLocale();
		}

		/// <summary>
		/// The world is read on every call and never cached, so the result follows whichever world
		/// is loaded at the time. For example, in WorldName.France the method returns
		/// mSirenSoundNameFrance. Any world without its own case falls through to the default
		/// mSirenSoundName.
		/// </summary>
		public static string GetSirenSoundForCurrentLocale()
		{
			WorldName currentWorld = GameUtils.GetCurrentWorld();
			switch (currentWorld)
			{
				case WorldName.EgyptDLC_Map:
					return mSirenSoundNameEgypt;
				case WorldName.China:
					return mSirenSoundNameChina;
				case WorldName.France:
					return mSirenSoundNameFrance;
				case WorldName.FutureWorld:
					return mSirenSoundFutureWorld;
				default:
					return mSirenSoundName;
			}
		}
		#endregion
	}
}
