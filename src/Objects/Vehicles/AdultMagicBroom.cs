/*
 * Defines the adult broom variant. It differs from the shared MagicBroom base only in its age
 * rule: any sim description that is teen or older may use it, whatever the bIgnoreCanDrive flag
 * says.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class AdultMagicBroom : MagicBroom, IOwnableVehicle
	{
		protected override bool ValidAgeToUse(CAS.SimDescription desc, bool bIgnoreCanDrive)
		{
			return desc.TeenOrAbove;
		}
	}
}
