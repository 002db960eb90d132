/*
 * Tests households made in code inside the running game. It checks how sims move between
 * households, when an emptied household is destroyed, size limits for humans and pets counted
 * separately, how changes to funds are reported and held at a floor, and how pets skip an age.
 */
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.CAS;
using Xunit;

namespace Sims3.Gameplay.Tests
{
    [Collection("One game: Sims3.Gameplay.Tests.HouseholdTests")]
    public class HouseholdTests
    {
        /// <summary>
        /// Builds a description with only its species and age set, as an adult.
        /// </summary>
        static SimDescription Member(CASAgeGenderFlags species)
        {
            return new SimDescription { Species = species, Age = CASAgeGenderFlags.Adult };
        }

        [Fact]
        public void AddingMovesTheSimAndAnEmptiedHouseholdIsDestroyedUnlessActive()
        {
            // In a started game, the player's household and selected sim come back at the end.
            Household active = Household.ActiveHousehold;
            Sims3.Gameplay.Actors.Sim selected = PlumbBob.SelectedActor;
            PlumbBob.ForceSelectActor(null);
            Household from = Household.Create(), to = Household.Create();
            SimDescription sim = Member(CASAgeGenderFlags.Human);
            from.Add(sim);
            var events = new List<(HouseholdEvent, Household)>();
            // The handler receives the event, the member and the old household; for kSimAdded the
            // old household is the one the sim left.
            to.HouseholdSimsChanged += (e, member, old) => events.Add((e, old));
            to.Add(sim);
            Assert.Same(to, sim.Household);
            Assert.False(from.Contains(sim));
            // Losing its only sim to another household destroys a household that is not the active
            // one.
            Assert.True(from.HasBeenDestroyed);
            Assert.Equal((HouseholdEvent.kSimAdded, from), events[0]);

            // Once the household is active, removing its last sim leaves it standing; destroying
            // it afterwards clears ActiveHousehold.
            to.PrepareToBecomeActiveHousehold();
            to.Remove(sim);
            Assert.Null(sim.Household);
            Assert.Equal((HouseholdEvent.kSimRemoved, to), events[1]);
            Assert.False(to.HasBeenDestroyed);
            Assert.Same(to, Household.ActiveHousehold);
            to.Destroy();
            Assert.Null(Household.ActiveHousehold);
            // No household may have been active before this test, so there may be nothing to
            // restore.
            if (active != null)
            {
                active.PrepareToBecomeActiveHousehold();
            }
            PlumbBob.ForceSelectActor(selected);
        }

        [Fact]
        public void SizeLimitsCountSimsAndPetsApart()
        {
            Household house = Household.Create(false);
            // Filling the household to kMaxNumSims humans closes it to humans, but pets have a
            // limit of their own: two cats still fit and three do not.
            for (int i = 0; i < Household.kMaxNumSims; i++)
            {
                house.Add(Member(CASAgeGenderFlags.Human));
            }
            Assert.True(house.IsFull);
            Assert.False(house.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human));
            Assert.True(house.CanAddSpeciesToHousehold(CASAgeGenderFlags.Cat, 2, true));
            Assert.False(house.CanAddSpeciesToHousehold(CASAgeGenderFlags.Cat, 3, true));
            Assert.Equal(2, Household.GetAllowableNumChildren(Member(CASAgeGenderFlags.Dog), 4, 8, 0));

            Household pets = Household.Create(false);
            pets.Add(Member(CASAgeGenderFlags.Horse));
            // One horse can merge in, but a household of three pets cannot.
            Assert.True(house.CanMergeWithHousehold(pets, true));
            pets.Add(Member(CASAgeGenderFlags.Dog));
            pets.Add(Member(CASAgeGenderFlags.Cat));
            Assert.False(house.CanMergeWithHousehold(pets, true));
        }

        [Fact]
        public void FundsReportChangesAndAreKeptAtTheMinimum()
        {
            Household house = Household.Create(false);
            var changes = new List<(int, int)>();
            house.FamilyFundsChanged += (o, n) => changes.Add((o, n));
            // This takes funds from the initial amount to -50. Setting -50 again reports nothing,
            // since only two changes are recorded, and EnsureMinimumFunds then raises funds to
            // kMinimumFamilyFunds.
            house.ModifyFamilyFunds(-Household.kInitialFamilyFunds - 50);
            house.SetFamilyFunds(-50);
            house.EnsureMinimumFunds();
            Assert.Equal(Household.kMinimumFamilyFunds, house.FamilyFunds);
            Assert.Equal(new[] { (Household.kInitialFamilyFunds, -50), (-50, Household.kMinimumFamilyFunds) }, changes);
        }

        [Fact]
        public void PetsAgeFromChildStraightToAdult()
        {
            var kitten = new SimDescription((SimOutfit)null) { Species = CASAgeGenderFlags.Cat, Age = CASAgeGenderFlags.Child };
            // Sets the aging state's private SimBuilderTaskDeferred field by reflection; if the
            // field is renamed, GetField returns null and this line throws.
            typeof(AgingState).GetField("SimBuilderTaskDeferred", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(kitten.AgingState, true);
            Assert.True(kitten.IsKitten);
            // A cat child is a kitten whose next age is adult; the same description as a human
            // moves on to teen.
            Assert.Equal(CASAgeGenderFlags.Adult, kitten.AgeAfterInstantiation);
            kitten.Species = CASAgeGenderFlags.Human;
            Assert.Equal(CASAgeGenderFlags.Teen, kitten.AgeAfterInstantiation);
        }
    }
}
