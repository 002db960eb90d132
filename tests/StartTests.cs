using System;
using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Xunit;

namespace Start.Tests
{
    // Starts the game as the README's start command does (host/): Gameflow, the engine's start-up events,
    // a world with one lot, a household of two adults and a child; then checks live mode, the sims, their motives and the clock, and that a death completes.
    [Collection("One game: Start.Tests.StartTests")]
    public class StartTests
    {
        [Fact]
        public void StartReachesLiveModeWithTheHouseholdAndTheClockAdvances()
        {
            StringWriter output = new StringWriter();
            StringWriter errors = new StringWriter();
            Dictionary<Sim, float> hunger = new Dictionary<Sim, float>();
            long start = 0;
            TextWriter console = Console.Error;
            Console.SetError(errors);
            try
            {
                Host.Start.Boot(output);
                start = SimClock.CurrentTicks;
                foreach (Sim sim in Host.Start.Family.AllActors)
                {
                    hunger[sim] = sim.Motives.GetMotiveValue(CommodityKind.Hunger);
                }
                Host.Start.RunHours(2f);
            }
            finally
            {
                Console.SetError(console);
            }

            Household household = Host.Start.Family;
            Assert.True(GameStates.IsLiveState);
            Assert.Equal(3, household.AllSimDescriptions.Count);
            Assert.Same(household, Household.ActiveHousehold);
            Assert.Same(Host.Start.HomeLot, household.LotHome);
            Assert.Equal(3, household.AllActors.Count);
            // A sim the game doesn't simulate in detail follows its daily curve; the others' hunger falls.
            Assert.Contains(household.AllActors, delegate(Sim sim) { return sim.Motives.GetMotiveValue(CommodityKind.Hunger) < hunger[sim]; });
            foreach (Sim sim in household.AllActors)
            {
                Assert.True(sim.InWorld);
            }
            Assert.True(SimClock.CurrentTicks - start >= SimClock.ConvertToTicks(2f, TimeUnit.Hours));
            Assert.Equal("", errors.ToString());

            // A death runs through the grim reaper: the neighbour is reaped, leaves the household and the world.
            Assert.Equal(3, Host.Start.Neighbours.AllActors.Count);
            household = Host.Start.Neighbours;
            Sim dying = household.AllActors[0];
            SimDescription dead = dying.SimDescription;
            Console.SetError(errors);
            try
            {
                Assert.True(dying.Kill(SimDescription.DeathType.Starve));
                Host.Start.RunHours(6f);
                // In the shared game the reaper's visit may run past six hours: up to six more, an hour at a time.
                for (int hour = 0; hour < 6 && !dying.HasBeenDestroyed; hour++)
                {
                    Host.Start.RunHours(1f);
                }
            }
            finally
            {
                Console.SetError(console);
            }
            Assert.True(dead.IsDead);
            Assert.True(dying.HasBeenDestroyed);
            // Story progression may meanwhile add a child to the household: the test is that the dead one left it.
            Assert.DoesNotContain(dead, household.AllSimDescriptions);
            Assert.Contains("event kSimDied (" + dead.FirstName + ")", output.ToString());
            Assert.Equal("", errors.ToString());
            // The other tests run with no sim selected.
            PlumbBob.ForceSelectActor(null);
        }
    }
}
