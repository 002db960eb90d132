/*
 * Picks a book up and hands off to ReadBook as a continuation. Run takes the book from the world
 * and queues the not-from-inventory ReadBook, while RunFromInventory takes it from the Sim's
 * inventory and queues the inventory variant. If the continuation cannot be queued, each path
 * returns the book where it came from and reports failure. The Definition names the action Read or
 * ReRead and is unavailable when a Sim in a non-standing posture has the book in inventory, a case
 * ReadBookChooser sends straight to ReadBook.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    internal class GetBook : Interaction<Sim, Book>
    {
        private const string sLocalizationKey = "Gameplay/Objects/GetBook";

        /// <summary>
        /// Prefixes the name with this class's localization key.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Objects/GetBook:" + name, parameters);
        }

        protected override bool Run()
        {
            // Nothing is queued when the pick-up fails.
            if (!CarrySystem.PickUp(Actor, Target))
            {
                return false;
            }

            InteractionDefinition definition = new ReadBook.Definition(false);
            InteractionInstance affordance = definition.CreateInstance(Target, Actor, GetPriority(), Autonomous, true);
            if (Actor.InteractionQueue.PushAsContinuation(affordance, false))
            {
                StandardExit(false, false);
                return true;
            }

            // Undoes the pick-up so the Sim is not left carrying a book with no read queued.
            CarrySystem.PutDown(Actor, SurfaceType.Normal);
            StandardExit(false, false);

            return false;
        }

        protected override bool RunFromInventory()
        {
            if (!CarrySystem.PickUpFromSimInventory(Actor, Target))
            {
                return false;
            }

            InteractionDefinition definition = new ReadBook.Definition(true);
            InteractionInstance affordance = definition.CreateInstance(Target, Actor, GetPriority(), Autonomous, true);
            if (Actor.InteractionQueue.PushAsContinuation(affordance, false))
            {
                StandardExit(false, false);
                return true;
            }

            // Returns the carried book to the Sim's inventory when ReadBook could not be queued.
            CarrySystem.PutInSimInventory(Actor);
            StandardExit(false, false);

            return false;
        }

        public sealed class Definition : InteractionDefinition<Sim, Book, GetBook>
        {
            protected override string GetInteractionName(Sim a, Book target, InteractionObjectPair interaction)
            {
                // Finished books get the ReRead string; medical journals take their title from the
                // current edition for this Sim, other books from Data.Title.
                if (ReadBookData.HasSimFinishedBook(a, target.Data.ID))
                {
                    MedicalJournalData mdata = target.Data as MedicalJournalData;
                    if (mdata != null)
                        return Localization.LocalizeString("Gameplay/Objects/ReadBook:ReRead",
						                                   new object[]
								{
									mdata.GetTitle(a.SimDescription, mdata.CurrentEdition)
								});

                    return Localization.LocalizeString("Gameplay/Objects/ReadBook:ReRead", new object[]
							{
								target.Data.Title
							});
                }

                if (target is MedicalJournal)
                {
                    MedicalJournalData data = target.Data as MedicalJournalData;
                    if (data != null)
                        return Localization.LocalizeString("Gameplay/Objects/ReadBook:Read",
						                                   new object[]
								{
									data.GetTitle(a.SimDescription, data.CurrentEdition)
								});
                }

                return Localization.LocalizeString("Gameplay/Objects/ReadBook:Read",
				                                   new object[]
						{
							target.Data.Title
						});
            }

            protected override bool Test(Sim a, Book target, bool isAutonomous,
			                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Same condition as ReadBookChooser.ShouldStayInPosture; that case reads in place
                // without a pick-up.
                if (a.Inventory.Contains(target) && (a.Posture as Sim.StandingPosture == null))
                {
                    return false;
                }

                // The book must also pass its own read test and not be in use.
                return (target.TestReadBook(a, isAutonomous, ref greyedOutTooltipCallback) && (target.InUse == false));
            }
        }

        public static readonly InteractionDefinition Singleton = new Definition();
    }
}
