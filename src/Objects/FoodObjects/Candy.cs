/*
 * Makes candy an inventory item that a Sim eats through one interaction, offered both in the world
 * and from inventory. Run walks the Sim over, moves the candy into inventory and then hands off to
 * RunFromInventory, which applies the sugar buffs. Cleanup destroys the candy once it has left the
 * world.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System;
using Sims3.Gameplay.ActorSystems.Children;


namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class Candy : GameObject
    {
	    public override void OnStartup()
		{
			base.AddComponent<ItemComponent>(new object[]
			{
				ItemComponent.SimInventoryItem
			});
			base.AddInteraction(Candy.EatCandy.Singleton);
			base.AddInventoryInteraction(Candy.EatCandy.Singleton);
		}

		private sealed class EatCandy : Interaction<Sim, Candy>
		{
			protected override bool Run()
			{
				if (!base.Actor.RouteToObjectRadius(base.Target, 0.5f))
				{
					return false;
				}
				base.StandardEntry();
				base.Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
				base.Target.FadeOut(true);
				// If the pickup fails, the candy stays in the world and the interaction ends with
				// false without the candy being eaten.
				bool flag = base.Actor.Inventory.TryToAdd(base.Target);
				if (flag)
				{
					base.Target.RemoveFromWorld();
				}
				// Restores full opacity after FadeOut whether or not the candy was picked up.
				base.Target.SetOpacity(1f, 0f);
				base.EndCommodityUpdates(flag);
				if (flag)
				{
					base.StandardExit(false);
					return base.RunFromInventory();
				}
				base.StandardExit();
				return false;
			}

			protected override bool RunFromInventory()
			{
				// Run reaches this method after its own StandardEntry, so entry is repeated only
				// if the Sim is no longer listed as a user of the candy.
				if (!base.Target.ActorsUsingMe.Contains(base.Actor))
				{
					base.StandardEntry();
				}
				base.EnterStateMachine("Candy", "Enter", "x");
				base.AnimateSim("Exit");
				BuffSugarHigh.BuffInstanceSugarHigh buffInstanceSugarHigh = base.Actor.BuffManager.GetElement(BuffNames.SugarHigh) as BuffSugarHigh.BuffInstanceSugarHigh;
				// Each candy adds SugarHigh until that buff's PiecesConsumed reaches
				// BuffSugarHigh.kNumPiecesForToothAche; the next candy swaps SugarHigh for
				// ToothAche instead.
				if (buffInstanceSugarHigh != null && buffInstanceSugarHigh.PiecesConsumed >= BuffSugarHigh.kNumPiecesForToothAche)
				{
					base.Actor.BuffManager.RemoveElement(BuffNames.SugarHigh);
					base.Actor.BuffManager.AddElement(BuffNames.ToothAche, Origin.FromCandy);
				}
				else
				{
					base.Actor.BuffManager.AddElement(BuffNames.SugarHigh, Origin.FromCandy);
				}
				base.StandardExit();
				return true;
			}

			public override void Cleanup()
			{
				// The candy is destroyed only if the interaction got as far as StandardEntry and the
				// candy is no longer in the world, so a failed route or pickup leaves it where it was.
				if (base.StandardEntryCalled && !base.Target.InWorld)
				{
					GameObject.DestroyObject(base.Target);
				}
				base.Cleanup();
			}
			public static readonly InteractionDefinition Singleton = new EatCandy.Definition();

            private sealed class Definition : InteractionDefinition<Sim, Candy, EatCandy>
			{
                /// <summary>
                /// Always offered, with no condition on the Sim or the candy.
                /// </summary>
                protected override bool Test(Sim a, Candy target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
		}
	}
}
