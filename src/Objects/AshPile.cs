/*
 * Lets a sim clean up an ash pile by swapping it for a hidden outdoor trash pile, picking that up
 * as a bag and throwing it in a can. The CleanUp interaction places the trash pile on the ash
 * pile, and during the pick-up animation the ash fades out as the trash pile becomes a bag.
 * Cleanup keeps the bag when it was picked up but not thrown away, and destroys it otherwise. The
 * pile can also show a custom tooltip.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
	/// <summary>
	/// An ash pile that is refined into a bag and discarded when "cleaned up" by a sim
	/// </summary>
	public class AshPile : GameObject
	{
        private sealed class CleanUp : Interaction<Sim, AshPile>
		{
			private sealed class Definition : InteractionDefinition<Sim, AshPile, CleanUp> , IProvidesTraitShortcutName
			{
				/// <summary>
				/// Autonomous slobs never choose this, though a player can still direct them to it;
				/// any sim also needs the pile to be serviceable by them and not yet destroyed.
				/// </summary>
				protected override bool Test(Sim a, AshPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (isAutonomous && a.HasTrait(TraitNames.Slob))
					{
						return false;
					}
					if (!target.IsServiceableBySim(a))
					{
						return false;
					}
					return !target.HasBeenDestroyed;
				}

				public string GetTraitShortcutName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Objects/AshPile/CleanUp:TraitInteractionName");
				}
			}

			public static readonly InteractionDefinition Singleton = new CleanUp.Definition();

			private TrashPile mTrashPile;

			private List<InteractionObjectPair> mTrashPileInteractions;

			private bool mbPickedUpBag;

			private bool mbThrewAwaySuccessfully;

			protected override bool Run()
			{
				this.mTrashPile = GlobalFunctions.CreateObjectOutOfWorld("TrashPileOutdoor", null, new TrashPileInitParameters(true)) as TrashPile;
				// The trash pile's interactions are saved and then removed, and it is made fully
				// transparent, so it stays unusable and unseen while it stands in for the ash
				// pile.
				this.mTrashPileInteractions = new List<InteractionObjectPair>(this.mTrashPile.Interactions);
				this.mTrashPile.RemoveAllInteractions();
				this.mTrashPile.SetOpacity(0f, 0f);
				// If routing fails here, the picked-up flag is still false, so Cleanup destroys
				// the unused trash pile.
				if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, this.mTrashPile.CarryRouteToObjectRadius))
				{
					return false;
				}
				this.mTrashPile.SetGeometryState("Large");
				this.mTrashPile.AddToWorld();
				this.mTrashPile.SetPosition(Target.Position);
				StandardEntry();
				BeginCommodityUpdates();
				// The callback runs on the pick-up animation's events and does the visual swap
				// from ash to bag.
				if (!CarrySystem.PickUp(Actor, mTrashPile, new SacsEventHandler(EventCallbackAshPileToBag), 101u))
				{
					EndCommodityUpdates(succeeded: false);
					return false;
				}
				this.mbPickedUpBag = true;
				EventTracker.SendEvent(EventTypeId.kCleanedObject, Actor);
				DestroyObject(Target);
				// The interaction's result rests on getting the bag into a can, since the ash pile
				// has already been destroyed by this point.
				this.mbThrewAwaySuccessfully = TrashPile.PutHeldTrashInCan(this, false, 1);
				EndCommodityUpdates(this.mbThrewAwaySuccessfully);
				StandardExit();
				return this.mbThrewAwaySuccessfully;
			}

			/// <summary>
			/// Falls back from the ash pile's icon to the trash pile's, then to the sim's, when the
			/// earlier objects are null.
			/// </summary>
			public override ThumbnailKey GetIconKey()
			{
				if (Target != null)
				{
					return base.GetIconKey();
				}
				if (this.mTrashPile != null)
				{
					return this.mTrashPile.GetThumbnailKey();
				}
				return Actor.GetThumbnailKey();
			}

			private void EventCallbackAshPileToBag(StateMachineClient sender, Sims3.SimIFace.IEvent evt)
			{
				Target.FadeOut();
				this.mTrashPile.EventCallbackSwitchToBag(sender, evt);
				this.mTrashPile.FadeIn();
			}

			/// <summary>
			/// A bag that was picked up but not thrown away stays as the held object and gets its
			/// saved interactions back; in every other case, including a failed route or pick-up,
			/// the trash pile is destroyed.
			/// </summary>
			public override void Cleanup()
			{
				if (this.mTrashPile != null)
				{
					if (this.mbPickedUpBag && !this.mbThrewAwaySuccessfully)
					{
						this.mTrashPile.AddInteractionList(this.mTrashPileInteractions);
					}
					else
					{
						this.mTrashPile.Destroy();
						this.mTrashPile = null;
					}
				}
				base.Cleanup();
			}
		}

		[Tunable]
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();

		private string mTooltipString;

		public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }
        public override void OnStartup()
		{
			base.AddInteraction(AshPile.CleanUp.Singleton);
		}

		public void SetTooltipText(string text)
		{
			this.mTooltipString = text;
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			// A null or empty text falls back to the base tooltip.
			if (!string.IsNullOrEmpty(this.mTooltipString))
			{
				return new SimpleTextTooltip(this.mTooltipString);
			}
			return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
		}

		public override void Destroy()
		{
			EventTracker.SendEvent(EventTypeId.kCleanedOrThrewAwayObject);
			base.Destroy();
		}
	}

    public class PetStoneBits : AshPile
    {
        /// <summary>
        /// Its own tunable, so these bits are tuned apart from ash piles.
        /// </summary>
        [Tunable]
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();

        public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }
    }
}
