/*
 * Adds a switchable siren to ownable cars. Subclasses name the effect, its slot and the sound.
 * StartSiren creates the visual effect and a looping sound and sets SirenOn. StopSiren releases
 * both and clears the flag. Two player interactions, added at startup, call these methods and use
 * SirenOn to offer only the one that changes the current state. The siren is also stopped on
 * dispose, and whenever an occupant is removed and no selectable sim remains aboard.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.UI.Controller;
using System.IO;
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
	public abstract class SirenEnabledVehicle : CarOwnable
	{
		/// <summary>
		/// Holds the effect from StartSiren until StopSiren releases it and sets the field back to
		/// null.
		/// </summary>
		private VisualEffect mSirenEffect;

		/// <summary>
		/// Holds the looping sound from StartSiren until StopSiren releases it and sets the field
		/// back to null.
		/// </summary>
		private ObjectSound mSirenSound;

		/// <summary>
		/// Set to true only at the end of StartSiren and to false in StopSiren. The interaction
		/// tests read it to decide which of the two interactions to offer.
		/// </summary>
		public bool SirenOn;

		// --- abstract parameters
		protected abstract Slot FxSlot { get; }
		/// <summary>
		/// Read on every StartSiren call, so each start creates a fresh effect of this name.
		/// </summary>
		protected abstract string SirenEffectName { get; }

		/// <summary>
		/// Called on every StartSiren call, so a subclass that picks the sound by world gets the
		/// world that is current at that moment.
		/// </summary>
		protected abstract string GetSirenSound();

		/// <summary>
		/// Both interactions are added after base.OnStartup. Their tests, not their presence,
		/// decide whether each one is offered.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			// --- add siren start/stop interactions
			AddInteraction(TurnOnSiren.Singleton);
			AddInteraction(TurnOffSiren.Singleton);
		}

		/// <summary>
		/// The siren is stopped before base.Dispose, so the effect and sound are released while the
		/// object is still intact.
		/// </summary>
		public override void Dispose()
		{
			StopSiren();
			base.Dispose();
		}

		#region Events

		/// <summary>
		/// The base removal runs first, so Occupants no longer includes the leaving sim. If any
		/// remaining occupant is selectable the method returns and the siren keeps running.
		/// Otherwise, including when the car is now empty, the siren stops. For example, if a
		/// selectable driver leaves while only an NPC stays aboard, the siren is stopped.
		/// </summary>
		protected override void OnRemoveSimFromVehicle(Actors.Sim s)
		{
			base.OnRemoveSimFromVehicle(s);
			foreach (Actors.Sim sim in base.Occupants)
			{
				bool itsme = sim.IsSelectable;
				if (itsme)
				{
					return;
				}
			}
			StopSiren();
		}

		#endregion

		#region Interactions
		/// <summary>
		/// Runs immediately and turns the siren on. Its definition offers it only while SirenOn is
		/// false.
		/// </summary>
		public class TurnOnSiren : ImmediateInteraction<Actors.Sim, SirenEnabledVehicle>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Target.StartSiren();
				return true;
			}

			private sealed class Definition : ImmediateInteractionDefinition<Actors.Sim, SirenEnabledVehicle, TurnOnSiren>
			{
				protected override string GetInteractionName(Actors.Sim actor, SirenEnabledVehicle target, InteractionObjectPair interaction)
				{
					return target.TurnOnInteractionName;
				}

				/// <summary>
				/// Not offered while the siren is on. Otherwise it is offered only when
				/// PlumbBob.SelectedActor is among the occupants. The actor argument itself is not
				/// compared with the occupants.
				/// </summary>
				protected override bool Test(Actors.Sim actor, SirenEnabledVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.SirenOn)
					{
						return false;
					}

					// is the selected sim in the vehicle?
					foreach (Actors.Sim sim in target.Occupants)
					{
						if (PlumbBob.SelectedActor == sim)
						{
							return true;
						}
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Mirrors TurnOnSiren: it runs immediately, turns the siren off, and is offered only while
		/// SirenOn is true.
		/// </summary>
		public class TurnOffSiren : ImmediateInteraction<Sim, SirenEnabledVehicle>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				Target.StopSiren();
				return true;
			}

			private sealed class Definition : ImmediateInteractionDefinition<Sim, SirenEnabledVehicle, TurnOffSiren>
			{
				protected override string GetInteractionName(Sim actor, SirenEnabledVehicle target, InteractionObjectPair interaction)
				{
					return target.TurnOffInteractionName;
				}

				/// <summary>
				/// Not offered while the siren is off. Otherwise it is offered only when the
				/// selected actor is one of the occupants, using the same scan as TurnOnSiren.
				/// </summary>
				protected override bool Test(Actors.Sim actor, SirenEnabledVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!target.SirenOn)
					{
						return false;
					}

					// is the selected sim in the vehicle?
					foreach (Actors.Sim sim in target.Occupants)
					{
						if (PlumbBob.SelectedActor == sim)
						{
							return true;
						}
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Both interaction names are looked up under CarPoliceOwnable localization keys, including
		/// for subclasses other than the police car.
		/// </summary>
		public string TurnOffInteractionName
		{
			get { return Localization.LocalizeString("Gameplay/Objects/Vehicles/CarPoliceOwnable/TurnOffSiren:InterationName"); }
		}

		public string TurnOnInteractionName
		{
			get { return Localization.LocalizeString("Gameplay/Objects/Vehicles/CarPoliceOwnable/TurnOnSiren:InterationName"); }
		}
		#endregion

		#region Methods

		// Starts the siren on the vehicle, with its effect and looping sound.
		public virtual void StartSiren()
		{
			// Any running effect and sound are released first, so calling StartSiren while the
			// siren is already on replaces them instead of stacking a second effect and loop.
			StopSiren();
			mSirenEffect = VisualEffect.Create(SirenEffectName);
			mSirenEffect.ParentTo(this, FxSlot);
			mSirenEffect.Start();

			// The sound is attached to this object's ObjectId and loops until StopSiren stops it.
			mSirenSound = new ObjectSound(base.ObjectId, GetSirenSound());
			mSirenSound.StartLoop();
			// The flag is set only after the effect and sound have both been started.
			SirenOn = true;
		}

		// Stops the siren on the vehicle: its effect and looping sound.
		public virtual void StopSiren()
		{
			// Each part is checked for null on its own, so calling this while nothing runs only
			// resets SirenOn to false. Clearing the fields lets StartSiren and Dispose call it
			// repeatedly.
			if (mSirenEffect != null)
			{
				mSirenEffect.Stop();
				mSirenEffect.Dispose();
				mSirenEffect = null;
			}
			if (mSirenSound != null)
			{
				mSirenSound.Stop();
				mSirenSound.Dispose();
				mSirenSound = null;
			}
			SirenOn = false;
		}
		#endregion
	}
}
