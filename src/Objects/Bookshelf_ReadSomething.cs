/*
 * Has a sim read a book that the shelf chooses rather than the player. It is offered whenever the
 * shelf holds a BookGeneral. Its menu name changes with the actor's Evil, Good or Daredevil trait
 * or a Blizzard buff. A scoring function raises its autonomy score for night owls past bedtime.
 * Run queues and routes, lets Target.ChooseBook pick from the top stack items, then hands off to
 * Read_GetBook.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects
{
	public class Bookshelf_ReadSomething : Interaction<Sim, Bookshelf>
	{
		public sealed class Definition : InteractionDefinition<Sim, Bookshelf, Bookshelf_ReadSomething>
		{
			protected override string GetInteractionName(Sim actor, Bookshelf target, InteractionObjectPair iop)
			{
				// The checks run in order, so a sim with the Evil trait gets the evil name even if
				// it is also Good or a Daredevil.
				if (actor.HasTrait(TraitNames.Evil))
				{
					return LocalizeString("EvilInteractionName");
				}
				if (actor.HasTrait(TraitNames.Good))
				{
					return LocalizeString("GoodInteractionName");
				}
				if (actor.HasTrait(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Blizzard))
				{
					return LocalizeString("ExtremeInteractionName");
				}
				return base.GetInteractionName(actor, target, iop);
			}

			protected override bool Test(Sim a, Bookshelf target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return target.Inventory.Find<BookGeneral>() != null;
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		private const string sLocalizationKey = "Gameplay/Objects/Bookshelf_ReadSomething";

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		[ScoringFunction]
		public static float ReadSomethingScoringFunction(Sim actor, InteractionObjectPair interactionObjectPair)
		{
			// The score starts at 1; a Night Owl with the PastBedTime buff gets
			// TraitTuning.NightOwlFunModifier added, so a modifier of 0.5 gives 1.5.
			float num = 1f;
			if (actor.TraitManager.HasElement(TraitNames.NightOwlTrait) && actor.BuffManager.HasElement(BuffNames.PastBedTime))
			{
				num += TraitTuning.NightOwlFunModifier;
			}
			return num;
		}

		protected override bool Run()
		{
			if (!Target.Line.WaitForTurn(this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, Bookshelf.kTimeToWaitInLine))
			{
				return false;
			}
			if (!Actor.RouteToSlot(Target, Slots.Hash("Route")))
			{
				return false;
			}
			IGameObject gameObject = null;
			List<IGameObject> topStackItems = Target.Inventory.GetTopStackItems();
			gameObject = Target.ChooseBook(Actor, topStackItems);
			// When ChooseBook finds nothing, the sim exits with FailedToRemoveFromInventory and no
			// book is read.
			if (gameObject == null)
			{
				Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
				return false;
			}
			return Target.Read_GetBook(Actor, gameObject, this);
		}
	}
}
