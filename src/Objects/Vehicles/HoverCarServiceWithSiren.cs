/*
 * Gives service vehicles a siren light effect that runs for the whole life of the object. The
 * effect is created and started in OnCreation, attached to a fixed effect slot, and stopped and
 * released in Dispose. Subclasses only name the effect. No member of this class turns the effect
 * on or off in between.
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
	public abstract class HoverCarServiceWithSiren : CarService
	{
		/// <summary>
		/// The effect is set in OnCreation and cleared in Dispose. Between those two calls it holds
		/// the running effect.
		/// </summary>
		private VisualEffect mSirenEffect;
		/// <summary>
		/// The slot is computed once, when the class initialises, by hashing the slot name. It is
		/// the same hash CarPoliceOwnable uses for its siren slot.
		/// </summary>
		private static Slot mFxSlot = (Slot)ResourceUtils.HashString32("_FX_2");

		public abstract string SirenEffectName
		{
			get;
		}

		/// <summary>
		/// Runs base.OnCreation before creating the effect. SirenEffectName is read here, so a
		/// subclass must be able to return its name at creation time.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			mSirenEffect = VisualEffect.Create(SirenEffectName);
			mSirenEffect.ParentTo(this, mFxSlot);
			mSirenEffect.Start();
		}

		/// <summary>
		/// Nulling the field after stopping and disposing the effect means a second Dispose call
		/// skips the effect and only reaches base.Dispose. The effect is released before the base
		/// class is torn down.
		/// </summary>
		public override void Dispose()
		{
			if (mSirenEffect != null)
			{
				mSirenEffect.Stop();
				mSirenEffect.Dispose();
				mSirenEffect = null;
			}
			base.Dispose();
		}
	}
}
