/*
 * Describes one ownable car model by filling the CarOwnable hooks with fixed values: an audio
 * suffix, a tuning object for this class, a single passenger slot, the chirp sound names for
 * getting in and out, and a true new-car-smell flag. Every value is static or literal, so all
 * instances share the same objects and no member keeps per-car state.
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
	public class CarPickup2door : CarOwnable
	{
		public static string kCarAudioSuffix = "pickup";
		/// <summary>
		/// This CarTunables instance belongs to this class alone, so changing it leaves other car
		/// models untouched.
		/// </summary>
		[Tunable]
		public static CarTunables kCarTuning = new CarTunables();
		/// <summary>
		/// Holds only one passenger slot. GetPassengerSlots returns this array itself, so edits to
		/// it reach every instance.
		/// </summary>
		public static Slot[] mPassengerSlots = { Slot.MiscVehiclePassengerSlot1 };

		protected override string CarAudioSuffix
		{
			get
			{
				return kCarAudioSuffix;
			}
		}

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
				return "veh_keys_car_open_pickup";
			}
		}

		protected override string GetOutChirpSoundName
		{
			get
			{
				return "veh_keys_car_close_pickup";
			}
		}

		protected override bool ShouldAddNewCarSmell
		{
			get
			{
				return true;
			}
		}
	}
}
