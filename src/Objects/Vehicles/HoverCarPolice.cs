/*
 * Defines a hovering police service car on top of HoverCarServiceWithSiren, which starts the siren
 * effect named here when the object is created. The hover tuning is picked on each read from the
 * cause-and-effect world state. At startup the class replaces the car's sound spec with the
 * per-world siren sound chosen by CarPoliceOwnable, paired with a stop sound built from this
 * class's audio suffix.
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
	public class HoverCarPolice : HoverCarServiceWithSiren
	{
		[Tunable]
		private static CarTunables kCarTuning = new CarTunables();

		public override CarTunables CarTuning
		{
			get
			{
				return kCarTuning;
			}
		}
		/// <summary>
		/// Three separate tuning sets: a default one and one each for the Dystopia and Rainbow
		/// world states. HoverEffectTuning chooses among them.
		/// </summary>
		[Tunable]
		static HoverEffectTunables kHoverTuning = new HoverEffectTunables();
		[Tunable]
		static HoverEffectTunables kDystopiaHoverTuning = new HoverEffectTunables();
		[Tunable]
		static HoverEffectTunables kRainbowHoverTuning = new HoverEffectTunables();
		/// <summary>
		/// The choice is made again on every read, so it follows changes in the world state. A null
		/// service, or any state other than Dystopia or Rainbow, gives kHoverTuning. For example,
		/// CEWS_Rainbow returns kRainbowHoverTuning.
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

		public override string SirenEffectName
		{
			get
			{
				return "siren_fut_police";
			}
		}

		protected override string CarAudioSuffix
		{
			get
			{
				return "fut_police";
			}
		}

		/// <summary>
		/// This model returns null for its idle audio name.
		/// </summary>
		protected override string IdleAudioName
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Calls base.OnStartup first and then sets the sound spec, so this spec is the one in
		/// place when startup finishes. The stop sound is "veh_stop_" joined to CarAudioSuffix,
		/// which gives "veh_stop_fut_police". The siren sound depends on the world loaded at
		/// startup.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			string sirenSound = CarPoliceOwnable.GetSirenSoundForCurrentLocale();
			Sims3.SimIFace.RouteSoundSpec request = new Sims3.SimIFace.RouteSoundSpec(sirenSound, "veh_stop_" + CarAudioSuffix);
			SetCarSoundSpec(request);
		}
	}
}
