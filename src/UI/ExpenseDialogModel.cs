/*
 * Opens a pie menu on the object behind a clicked resort expense row, offering only those of the
 * active Sim's interactions on that object whose definition matches the row's expense type.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Resort;
using Sims3.SimIFace;

namespace Sims3.Gameplay.UI
{
	public class ExpenseDialogModel : IExpenseDialogModel
	{
		public ExpenseDialogModel()
		{
		}

		public void ClickRow(ResortExpenseDialog.ExpenseData expenseData, UIMouseEventArgs args)
		{
			IGameObject gameObject = expenseData.ObjectId.ObjectFromId<IGameObject>();
			if (gameObject != null)
			{
				List<InteractionObjectPair> allInteractionsForActor = gameObject.GetAllInteractionsForActor(Sim.ActiveActor);
				List<InteractionObjectPair> list = new List<InteractionObjectPair>();
				foreach(var interactionObjectPair in allInteractionsForActor)
				{
					// Bit 2 admits management interactions, bit 1 admits staffing interactions,
					// and the None type admits crew interactions; the checks form an else-if
					// chain, so each pair is added at most once.
					if (((int)expenseData.TypeOfExpense & 2) != 0 && interactionObjectPair.InteractionDefinition is IResortManagementInteraction)
					{
						list.Add(interactionObjectPair);
					}
					else if (((int)expenseData.TypeOfExpense & 1) != 0 && interactionObjectPair.InteractionDefinition is IResortManagementStaffingInteraction)
					{
						list.Add(interactionObjectPair);
					}
					else if (expenseData.TypeOfExpense == ResortExpenseDialog.ExpenseType.None && interactionObjectPair.InteractionDefinition is IResortManagementCrewInteraction)
					{
						list.Add(interactionObjectPair);
					}
				}
				// Clears any earlier interactions so the menu shows only the filtered list.
				PieMenu.ClearInteractions();
				PieMenu.TestAndBringUpPieMenu(Sim.ActiveActor, args, new GameObjectHit(GameObjectHitType.Object)
				{
					mId = gameObject.ObjectId.Value
				}, list, InteractionMenuTypes.Normal);
				PieMenu.HidePieMenuSimHead = true;
			}
		}
	}
}
