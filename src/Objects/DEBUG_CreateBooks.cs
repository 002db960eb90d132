/*
 * Holds two debug interactions. One fills the actor's inventory with a new book for each entry in
 * the general-book and skill-book data tables. The other shows a system notification giving the
 * target book's coordinates. Both definitions pass their test in every case, so nothing limits
 * when either one is offered.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.UI.Hud;


namespace Sims3.Gameplay.Objects
{
	public class DEBUG_CreateBooks : Interaction<Sim, IGameObject>
	{
		protected override bool Run()
		{
            // Each book is built out of the world and then offered to the inventory; the result of
            // TryToAdd is not checked.
            foreach (BookGeneralData bookData in BookData.BookGeneralDataList.Values)
            {
                Actor.Inventory.TryToAdd(BookGeneral.CreateOutOfWorld(bookData));
            }

            foreach (BookSkillData bookData in BookData.BookSkillDataList.Values)
            {
                Actor.Inventory.TryToAdd(BookSkill.CreateOutOfWorld(bookData));
            }

			return true;
		}

		/// <summary>
		/// Shared definition instance through which the interaction is offered.
		/// </summary>
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : InteractionDefinition<Sim, IGameObject, DEBUG_CreateBooks>
		{
			protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
			{
				return "Add All Books To Inventory";
			}

            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Passes for any target, whether chosen by the player or autonomously.
				return true;
			}
		}
	}

    internal sealed class DEBUG_PrintPosition : ImmediateInteraction<Sim, Book> 
    {
        protected override bool Run()
        {
            // Lists the coordinates in the order x, z, y.
            string s = "Book Position:\nx = " + Target.Position.x + "\nz = " + Target.Position.z + "\ny = " + Target.Position.y;

            // Attaches the notification to the book's object id.
            StyledNotification.Format jtFormat = new StyledNotification.Format(s, Target.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
            StyledNotification.Show(jtFormat);
            return true;
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim, Book, DEBUG_PrintPosition>
        {
            protected override string GetInteractionName(Sim a, Book target, InteractionObjectPair interaction)
            {
                return "DEBUG Print Position";
            }

            protected override bool Test(Sim a, Book target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
    }
}
