/*
 * Map tag for another Sim. It shows the Sim's full name, reports the owner's liking for that Sim
 * as its relationship level, and on a left click opens a pie menu offering only a Chat social on
 * the target. Its container and rabbit-hole checks work as for household Sim tags.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
	public class NPCSimMapTag : MapTag
	{
		public override float RelationshipLevel
		{
			get
			{
				Sim sim = Target as Sim;
				if (sim != null)
				{
					// Returns the long-term relationship's liking. A Sim with no relationship to
					// the owner reads as 0, and a non-Sim target falls back to the base value.
					Relationship relationship = Owner.GetRelationship(sim, false);
					if (relationship != null)
					{
						return relationship.LTR.Liking;
					}
					return 0;
				}
				return base.RelationshipLevel;
			}
		}

		public override string HoverText
		{
			get
			{
				Sim sim = Target as Sim;
				return sim.SimDescription.FullName;
			}
		}

		public override bool IsSimInContainer
		{
			get
			{
				if (MapTagManager.ActiveMapTagManager == null)
				{
					return false;
				}
				Sim sim = Target as Sim;
				Sim sim2 = ((sim.Posture != null) ? (sim.Posture.Container as Sim) : null);
				// Contained means on a tagged lot, in a tagged rabbit hole, seated in a vehicle,
				// or held by a Sim seated in one.
				if (sim.LotCurrent == null || sim.LotCurrent == LotManager.GetWorldLot() || !MapTagManager.ActiveMapTagManager.HasTag(sim.LotCurrent))
				{
					if (!IsSimInRabbithole && !(sim.Posture is SittingInVehicle))
					{
						if (sim2 != null)
						{
							return sim2.Posture is SittingInVehicle;
						}
						return false;
					}
					return true;
				}
				return true;
			}
		}

		public override bool IsSimInRabbithole
		{
			get
			{
				if (MapTagManager.ActiveMapTagManager == null)
				{
					return false;
				}
				Sim sim = Target as Sim;
				if (sim.RabbitHoleCurrent != null && MapTagManager.ActiveMapTagManager.HasTag(sim.RabbitHoleCurrent))
				{
					return true;
				}
				return false;
			}
		}

		protected NPCSimMapTag()
		{
		}

		public NPCSimMapTag(Sim target, Sim owner)
			: base(target, owner)
		{
			mType = MapTagType.FriendSim;
		}

		public override void ClickedOn(UIMouseEventArgs eventArgs)
		{
			// Other mouse buttons do nothing. The menu is cleared first so no earlier interactions
			// remain in it.
			if (Target != null && eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				PieMenu.ClearInteractions();
				List<InteractionObjectPair> list = new List<InteractionObjectPair>();
				list.Add(new InteractionObjectPair(new SocialInteractionA.Definition("Chat", new string[0], null, false), Target));
				PieMenu.TestAndBringUpPieMenu(Target, eventArgs, new GameObjectHit(GameObjectHitType.Headline), list, InteractionMenuTypes.Normal);
			}
		}
	}
}
