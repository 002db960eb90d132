/*
 * Runs a merchant role bound to a role-giving object on a lot. Starting the role adds the object's
 * role interaction to the Sim, and ending it removes that interaction again. On each simulation
 * tick, an active merchant who is on a different lot from the object is queued to travel back, and
 * the object's starting interaction is pushed. CareerTitleKey picks a localization key from the
 * role type.
 */
using Sims3.Gameplay;
using Sims3.UI.Controller;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.MapTags;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Roles
{
	public class RoleLocationMerchant : Role
	{
		public RoleLocationMerchant()
		{
		}

		public RoleLocationMerchant(RoleData data, SimDescription s, IRoleGiver roleGiver)
			: base(data, s, roleGiver)
		{
		}

		protected override void StartRole()
		{
			// The base start runs first, and the role-giving interaction is added only when the
			// Sim is instantiated.
			base.StartRole();
			if (mSim.CreatedSim != null)
			{
				mRoleGivingObject.AddRoleGivingInteraction(mSim.CreatedSim);
			}
		}

		public override void SimulateRole(float minPassed)
		{
			if (IsActive)
			{
				Sim createdSim = mSim.CreatedSim;
				// This only fires when the Sim stands on some lot other than the object's lot and
				// no go-to-lot interaction is already queued, so repeated ticks do not stack
				// trips.
				if (createdSim != null && RoleGivingObject != null && createdSim.LotCurrent != null && createdSim.LotCurrent != RoleGivingObject.LotCurrent && !createdSim.InteractionQueue.HasInteractionOfType(Sim.GoToLotThatSatisfiesMyRole.Singleton))
				{
					// The trip is queued at high priority, and the object's role-starting
					// interaction is pushed right after it, so work resumes on arrival.
					createdSim.InteractionQueue.Add(Sim.GoToLotThatSatisfiesMyRole.Singleton.CreateInstance(createdSim, createdSim, new InteractionPriority(InteractionPriorityLevel.High), true, true));
					RoleGivingObject.PushRoleStartingInteraction(createdSim);
				}
			}
		}

		protected override void EndRole()
		{
			if (mSim.CreatedSim != null)
			{
				// This undoes the interaction added in StartRole, before the base role ends.
				mRoleGivingObject.RemoveRoleGivingInteraction(mSim.CreatedSim);
			}
			base.EndRole();
		}

		public override string CareerTitleKey
		{
			get
			{
				// GenericMerchant, PetStoreMerchant and PotionShopMerchant have their own register
				// titles, and every other type falls back to the generic location merchant title.
				if (mType == RoleType.GenericMerchant)
				{
					return "Gameplay/Objects/Register/ShoppingRegister:ConsignmentRoleRegister";
				}
				if (mType == RoleType.PetStoreMerchant)
				{
					return "Gameplay/Objects/Register/ShoppingRegister:PetstoreRoleRegister";
				}
				if (mType == RoleType.PotionShopMerchant)
				{
					return "Gameplay/Objects/Register/ShoppingRegister:PotionShopRoleRegister";
				}
				return "Gameplay/Roles/RoleLocationMerchant:LocationMerchantCareerTitle";
			}
		}
	}
}
