/*
 * Sends a stray pet to a lot and decides how the visit ends. Run queues the stock GoToLot
 * interaction with two callbacks. If the walk succeeds, the arrival handler checks the lot's stray
 * gnome. A gnome that forbids strays turns the visit into a gnome reaction followed by going home.
 * Otherwise the pet gets the stray-pet buff for VisitLength, and a visit to the active household's
 * home is timestamped. A failed walk sends the pet home.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.PetSystems
{
    sealed class StrayGoToLot : Interaction<Sim, Lot>
    {
        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, Lot, StrayGoToLot>
        {
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Only the actor's stray status is checked; the target lot and the autonomy flag
                // are ignored.
                return a.SimDescription.IsStray;
            }

            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/Lot/GoToLot:InteractionName", new object[0]);
            }
        }

        public static readonly InteractionDefinition Singleton = new StrayGoToLot.Definition();

        /// <summary>
        /// The duration handed to the StrayPet buff on arrival. SendStrayToLot overwrites this
        /// default of 30 with its randomly chosen length before queueing.
        /// </summary>
        public float VisitLength = 30;

        protected override bool Run()
        {
            // Run does no routing itself. It replaces itself with a high-priority GoToLot, which
            // calls OnGoToLotSuccess or MakeStrayGoHome depending on how the walk ends.
            return Actor.InteractionQueue.PushAsContinuation(GoToLot.Singleton.CreateInstanceWithCallbacks(Target, Actor, new InteractionPriority(InteractionPriorityLevel.High), false, false, null, new Callback(this.OnGoToLotSuccess), new Callback(this.MakeStrayGoHome)), false);
        }

        private void OnGoToLotSuccess(Sim sim, float x)
        {
            // Check for gnome.
            IStrayGnome[] strayGnomes = null;
            // Cats look for cat gnomes and every other species for dog gnomes. Both arrays are
            // read through the shared IStrayGnome element type.
            if (Actor.IsCat)
            {
                strayGnomes = Target.GetObjects<IStrayCatGnome>();
            }
            else
            {
                strayGnomes = Target.GetObjects<IStrayDogGnome>();
            }
            // Only the first gnome of the pet's kind decides; any others on the lot are not
            // consulted.
            if (strayGnomes != null && strayGnomes.Length > 0 && strayGnomes[0].AllowStrayPets == false)
            {
                // MakeStrayGoHome is given for both outcomes, so the pet leaves after reacting
                // whether the reaction completes or fails.
                ReactToStrayGnome reaction = ReactToStrayGnome.Singleton.CreateInstanceWithCallbacks(strayGnomes[0], Actor, this.GetPriority(), Autonomous, CancellableByPlayer, null, new Callback(this.MakeStrayGoHome), new Callback(this.MakeStrayGoHome)) as ReactToStrayGnome;
                Actor.InteractionQueue.PushAsContinuation(reaction, false);
                // Returning here skips the buff and the visit timestamp.
                return;
            }


            Actor.BuffManager.AddElement(BuffNames.StrayPet, VisitLength, Origin.None);

            // If it was the active household's stray update the time for the outing.
            if (Target == Household.ActiveHousehold.LotHome)
            {
                // StrayPetHelper compares this time against kActiveHouseholdMaxTimeBetweenVisists
                // to force the next visit to the active household.
                StrayPets.sLastActiveHouseholdVisit = SimClock.CurrentTime();
            }
        }

        private void MakeStrayGoHome(Sim sim, float x)
        {
            Sim.MakeSimGoHome(Actor, false);
        }
    }
}
