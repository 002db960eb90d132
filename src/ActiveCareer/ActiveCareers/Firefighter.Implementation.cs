/*
 * Resolves the stored emergency vehicle id to a live car and reports whether the extinguisher
 * upgrade has finished. GetEmergencyVehicle returns null for an invalid id or an object that is
 * not a Car. The upgrade counts only when a tracker exists and is complete.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.FireFightingObjects;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.MapTags;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using SRelationship = Sims3.Gameplay.Socializing.Relationship;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	/// <summary>
	/// Firefighter active career
	/// </summary>
	public partial class ActiveFireFighter : ActiveCareer
	{
		#region Gameplay
		public Car GetEmergencyVehicle()
		{
			if (this.mEmergencyVehicleGuid == ObjectGuid.InvalidObjectGuid)
			{
				return null;
			}
			Car vehicle = GameObject.GetObject(this.mEmergencyVehicleGuid) as Car;
			return vehicle;
		}

		public bool ExtinguisherUpgraded
		{
			get
			{
				return this.UpgradeTracker != null && this.UpgradeTracker.IsComplete();
			}
		}
		#endregion Gameplay
	}
}
