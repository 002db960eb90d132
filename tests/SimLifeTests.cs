using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.CAS;
using Xunit;

namespace Start.Tests
{
    // Traits, moodlets, pregnancy and aging of the household the start makes (Host.Start).
    [Collection("One game: Start.Tests.SimLifeTests")]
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

        // Left alone with a couch and a bookshelf on the lot, the sims start socials with each other by themselves; each
        // social's animation plays for its length, so a sim takes part in a few dozen an hour at most (two events a social).
        [Fact]
        public void SimsLeftAloneStartSocialsAtTheirAnimationsPace()
        {
            string output = Game.Play(0, "buy Couch", "buy BookshelfBasic", "run 3");
            MatchCollection socials = Regex.Matches(output, @"event kSocialInteraction \((Adam|Beth|Cleo)\) x(\d+)");
            Assert.NotEmpty(socials);
            foreach (Match social in socials)
            {
                Assert.InRange(int.Parse(social.Groups[2].Value), 1, 100);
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
            Assert.True(sim.BuffManager.HasElement(BuffNames.Hungry));
            // Its share of the mood is negative (the other moodlets of the hour move the mood too).
            Assert.True(sim.BuffManager.GetElement(BuffNames.Hungry).EffectValueForSim(sim) < 0);

            sim.Motives.SetValue(CommodityKind.Hunger, 100f);
            Host.Start.RunHours(1f);
            Assert.False(sim.BuffManager.HasElement(BuffNames.Hungry));
        }

        // Beth a singer and Adam a magician perform for tips at the town square (seed 857); each promotion
        // (kEventCareerPromotion) pays the promoted sim 50 lifetime happiness (LifeEventRewards, started after the world loads).
        [Fact]
        public void APromotionPaysLifetimeHappiness()
        {
            string output = Game.Play(0, "seed 857", "buy Computer 18 20", "answer Gameplay/Occupation/XpBasedCareer:SingerCareer",
                "pick Beth FindActiveJob Computer", "run 0.5", "answer Gameplay/Occupation/XpBasedCareer:MagicianCareer",
                "pick Adam FindActiveJob Computer", "run 0.5", "pick Adam PerformerPerformForTips Beth", "pick Beth VisitCommunityLot TownSquare",
                "pick Adam VisitCommunityLot TownSquare", "run 1", "pick Beth PerformerPerformForTips Beth",
                "pick Adam PerformerPerformForTips Adam", "run 3");
            Assert.Contains("event kEventCareerPromotion (Adam)", output);
            Assert.Contains("event kEventCareerPromotion (Beth)", output);
            Assert.Matches(@"== Monday 13:00[^=]*Adam Hale[^\n]*happiness 50 [^=]*Beth Hale[^\n]*happiness 50 ", output);
        }
    }
}
