/*
 * Runs a special merchant role that makes the Sim a conversation topic and a map-tagged target for
 * the active household. StartRole adds a "Special Merchant Role" topic and tags the merchant on
 * the map for every actor in the active Sim's household. EndRole reverses both steps after the
 * base end. It finds the topic by the same type string and removes it, sends the Sim home when
 * their home world is the current world, and clears the map tags.
 */
using System;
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
using Sims3.Gameplay.MapTags;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Roles
{
	public class RoleSpecialMerchant : Role
	{
		private RoleSpecialMerchant()
		{
		}

		public RoleSpecialMerchant(RoleData data, SimDescription s, IRoleGiver roleGiver)
			: base(data, s, roleGiver)
		{
		}

		protected override void StartRole()
		{
			base.StartRole();
			if (mSim.CreatedSim != null)
			{
				// The topic type string must match the one searched for in EndRole, or the topic
				// is never removed.
				ActiveTopic.AddToSim(mSim.CreatedSim, "Special Merchant Role");
				Sim active = Sim.ActiveActor;
				// Each household actor gets the merchant on its map, and an existing tag is
				// refreshed rather than added twice.
				if (active != null && active.MapTagManager != null && active.Household != null)
				{
					foreach (Sim actor in active.Household.AllActors)
					{
						if (actor != null && actor.MapTagManager != null)
						{
							if (actor.MapTagManager.HasTag(mSim.CreatedSim))
							{
								actor.MapTagManager.RefreshTag(mSim.CreatedSim);
							}
							else
							{
								actor.MapTagManager.AddTag(mSim.CreatedSim);
							}
						}
					}
				}
			}
		}

		protected override void EndRole()
		{
			// Unlike the start, the base end runs before this role's cleanup.
			base.EndRole();
			if (mSim.CreatedSim != null)
			{
				ActiveTopic activeTopic = null;
				// The loop stops at the first topic with the matching type, so only one such topic
				// is removed.
				foreach (ActiveTopic activeTopic2 in mSim.CreatedSim.SocialComponent.ActiveTopics)
				{
					if (activeTopic2.Type == "Special Merchant Role")
					{
						activeTopic = activeTopic2;
						break;
					}
				}
				if (activeTopic != null)
				{
					mSim.CreatedSim.SocialComponent.RemoveEventTopic(activeTopic);
				}
				// The Sim is sent home only when their home world is the world currently loaded.
				if (mSim.HomeWorld == GameUtils.GetCurrentWorld())
				{
					mSim.SendSimHome();
				}
				Sim active = Sim.ActiveActor;
				if (active != null && active.MapTagManager != null && active.Household != null)
				{
					foreach (Sim actor in active.Household.AllActors)
					{
						// Tags are removed only from actors that hold one, which mirrors the add
						// in StartRole.
						if (actor != null && actor.MapTagManager != null && actor.MapTagManager.HasTag(mSim.CreatedSim))
						{
							actor.MapTagManager.RemoveTag(mSim.CreatedSim);
						}
					}
				}
			}
		}

		public override string CareerTitleKey => "Gameplay/Roles/RoleSpecialMerchant:SpecialMerchantCareerTitle";

		/// <summary>
		/// The tooltip shows the same title as the career title.
		/// </summary>
		public override string TooltipTitleKey => CareerTitleKey;
	}
}
