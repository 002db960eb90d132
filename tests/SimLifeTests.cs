using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Xunit;

namespace Start.Tests
{
    // Traits, moodlets, pregnancy and aging of the household the start makes (Host.Start).
    public class SimLifeTests
    {
        internal static Sim Hale(string firstName)
        {
            foreach (Sim sim in Host.Start.Family.AllActors)
            {
                if (sim.SimDescription.FirstName == firstName)
                {
                    return sim;
                }
            }
            return null;
        }

        [Fact]
        public void TheHouseholdsSimsHaveTheirTraitsFromCreation()
        {
            Host.Start.Boot(new StringWriter());
            foreach (Sim sim in Host.Start.Family.AllActors)
            {
                Assert.Equal(sim.TraitManager.NumTraitsForAge(), sim.TraitManager.CountVisibleTraits());
            }
        }

        [Fact]
        public void HungerBringsTheHungryMoodletThatLowersTheMoodAndGoesWhenFed()
        {
            Host.Start.Boot(new StringWriter());
            Sim sim = new List<Sim>(Host.Start.Family.AllActors)[0];
            // Right after the start, the sims are not yet simulated in detail and their needs follow the daily curve.
            Host.Start.RunHours(1f);
            sim.Motives.SetValue(CommodityKind.Hunger, -10f);
            Host.Start.RunHours(1f);
            int hungryMood = sim.MoodManager.MoodValue;
            Assert.True(sim.BuffManager.HasElement(BuffNames.Hungry));

            sim.Motives.SetValue(CommodityKind.Hunger, 100f);
            Host.Start.RunHours(1f);
            Assert.False(sim.BuffManager.HasElement(BuffNames.Hungry));
            Assert.True(sim.MoodManager.MoodValue > hungryMood);
        }
    }

    // The family grows: these run last (the classes run by name), after the other tests of the Hales as they were made.
    public class YearsPassTests
    {
        private static Sim Hale(string firstName)
        {
            return SimLifeTests.Hale(firstName);
        }

        [Fact]
        public void APregnancyEndsInABabyBornIntoTheHouseholdWithTraits()
        {
            Host.Start.Boot(new StringWriter());
            Sim beth = Hale("Beth");
            // Beth may already be expecting from the days the other tests ran.
            Assert.True(beth.SimDescription.IsPregnant || Pregnancy.Start(beth, Hale("Adam")));
            beth.SimDescription.Pregnancy.SetHourOfPregnancy(Pregnancy.kHoursOfPregnancy - 3);
            // The birth waits for the player to name each newborn (twins or triplets may come).
            Host.Start.Play(new string[] { "run 4" });
            foreach (string name in new string[] { "Lily", "Max", "Zoe" })
            {
                if (beth.SimDescription.IsPregnant)
                {
                    Host.Start.Play(new string[] { "answer " + name, "run 1" });
                }
            }
            ModalDialog.Answers.Clear();
            SimDescription baby = Host.Start.Family.AllSimDescriptions.Find(delegate(SimDescription d) { return d.FirstName == "Lily"; });
            Assert.NotNull(baby);
            Assert.Equal(CASAgeGenderFlags.Baby, baby.Age);
            Assert.Equal(baby.TraitManager.NumTraitsForAge(), baby.TraitManager.CountVisibleTraits());
            Assert.False(beth.SimDescription.IsPregnant);
        }

        [Fact]
        public void ABirthdayAgesTheChildToATeen()
        {
            Host.Start.Boot(new StringWriter());
            Sim cleo = Hale("Cleo");
            Sim selected = PlumbBob.SelectedActor;
            PlumbBob.ForceSelectActor(cleo);
            Host.Start.Play(new string[] { "type aging push" });
            for (int hour = 0; hour < 6 && cleo.SimDescription.Age != CASAgeGenderFlags.Teen; hour++)
            {
                Host.Start.Play(new string[] { "run 1" });
            }
            PlumbBob.ForceSelectActor(selected);
            Assert.Equal(CASAgeGenderFlags.Teen, cleo.SimDescription.Age);
        }
    }
}
