/*
 * Defines a hovering service hatchback that derives from CarService directly, so it has no siren.
 * It supplies a tuning object for this class, a fixed audio suffix and a single passenger slot.
 * Its hover tuning is chosen on every read from the cause-and-effect world state, using a default
 * set when the service is missing or the state is neither Dystopia nor Rainbow.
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
	public class HoverCarServiceHatchback : CarService
	{
		/// <summary>
		/// This class holds its own CarTunables, separate from every other vehicle's, so changing
		/// it affects only this model.
		/// </summary>
		[Tunable]
		private static CarTunables kCarTuning = new CarTunables();
		/// <summary>
		/// The array is private but shared by all instances. GetPassengerSlots returns it itself
		/// rather than a copy, so an edit to its contents would change the slots for every
		/// instance.
		/// </summary>
		private static Slot[] mPassengerSlots = { Slot.MiscVehiclePassengerSlot1 };

		public override CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}

		protected override string CarAudioSuffix
		{
			get
			{
				return "fut_sedan";
			}
		}

		public override Slot[] GetPassengerSlots()
		{
			return mPassengerSlots;
		}

		/// <summary>
		/// Three separate hover tuning sets, one default and one each for the Dystopia and Rainbow
		/// world states. HoverEffectTuning chooses among them.
		/// </summary>
		[Tunable]
		static HoverEffectTunables kHoverTuning = new HoverEffectTunables();
		[Tunable]
		static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();
		[Tunable]
		static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();
		/// <summary>
		/// The service and state are queried on every read, so the result follows changes in the
		/// world state. A null service skips both state checks and returns kHoverTuning. For
		/// example, CEWS_Dystopia gives kDystopiaHoverTuning, and any other state gives the
		/// default.
		/// </summary>
		protected override HoverEffectTunables HoverEffectTuning
		{
			get
			{
				CauseEffectService causeEffectInstance = CauseEffectService.GetInstance();
				if (causeEffectInstance != null)
				{
					CauseEffectWorldState causeEffectWorldState = causeEffectInstance.GetCurrentCauseEffectWorldState();
					if (causeEffectWorldState == CauseEffectWorldState.CEWS_Dystopia)
					{
						return kDystopiaHoverTuning;
					}
					else if (causeEffectWorldState == CauseEffectWorldState.CEWS_Rainbow)
					{
						return kRainbowHoverTuning;
					}
				}
				return kHoverTuning;
			}
		}

	}
}
