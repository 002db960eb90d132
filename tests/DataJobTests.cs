using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // Jobs that rest on the data src/ ships for the gameplay (socials, ingredients, interaction tuning, story progression's
    // demographics), each in a fresh game of its own (Game.Play, from seed 1).
    public class DataJobTests
    {
        // Cleo, a child, has no Break Up in her menu on her father, nor Adam on Beth while they are only friends; once he has
        // flirted with her, kissed her and they go steady, he can break up with her (the breakup's event). The menu shows a
        // few of the socials, drawn anew each time it opens, so the player opens it again until Break Up is there.
        [Fact]
        public void BreakUpIsOfferedToAPartnerAlone()
        {
            string output = Game.Play(0, "pick Cleo BreakUp Adam", "pick Adam BreakUp Beth", "traits Adam Inappropriate",
                "pick Adam Flirt Beth", "pick Adam Flirt Beth", "run 0.2", "pick Adam FirstKiss Beth", "run 0.2",
                "pick Adam ProposeGoingSteady Beth", "run 0.4", "pick Adam BreakUp Beth", "pick Adam BreakUp Beth", "run 0.4", "run 0.2");
            Assert.Matches(@"> pick Cleo BreakUp Adam\n(?:  (?:wish|lesson)[^\n]*\n)*  not in the menu", output);
            Assert.Matches(@"> pick Adam BreakUp Beth\n(?:  (?:wish|lesson)[^\n]*\n)*  not in the menu", output);
            Assert.Matches(@"> pick Adam BreakUp Beth\n(?:  (?:wish|lesson)[^\n]*\n)*  queued: \S*Action:BreakUp on Beth[\s\S]*event kBreakUp \(Adam\)", output);
        }

        // Adam puts a mermadic kelp and a kelp in his inventory and eats both from there (picked once both are in it, before
        // he takes them for a snack himself; seed 2, as with seed 1 Beth eats the kelp off the floor first): he is a mermaid,
        // and the kelp is eaten (gone from his inventory) with no script error.
        [Fact]
        public void KelpEatenFromTheInventory()
        {
            string output = Game.Play(0, "seed 2", "buy MermadicKelp 15 15", "buy Kelp 16 15", "pick Adam PutInInventory MermadicKelp",
                "pick Adam PutInInventory Kelp", "run 0.15", "pick Adam EatMermadicKelp MermadicKelp", "pick Adam EatKelp Kelp", "run 1",
                "pick Adam EatKelp Kelp");
            Assert.Contains("queued: Gameplay/Objects/FoodObjects/Eat:Eat on Kelp", output);
            Assert.Matches(@"Adam likes:[^\n]*occult: Mermaid", output);
            Assert.Matches(@"> pick Adam EatKelp Kelp\n(?:  (?:wish|lesson)[^\n]*\n)*  no target Kelp", output);
            Assert.DoesNotContain("Script error", output);
        }

        // A pizza box is put down on the home lot and the family is left alone: within the hour each of them eats from it
        // (at 08:48 each one's hunger is above what it was at 08:00).
        [Fact]
        public void AHungryFamilyEatsAPizzaBoxLeftDown()
        {
            string output = Game.Play(0, "buy PizzaBox 14 14", "run 0.8", "run 0.1");
            foreach (string name in new string[] { "Adam", "Beth", "Cleo" })
            {
                MatchCollection hunger = Regex.Matches(output, name + @" Hale +hunger +(-?[0-9.]+)");
                Assert.True(float.Parse(hunger[hunger.Count - 1].Groups[1].Value, CultureInfo.InvariantCulture) > float.Parse(hunger[0].Groups[1].Value, CultureInfo.InvariantCulture), output);
            }
        }

        // Cleo, a child, is refused the stylists' join at the salon and the firefighters' at the fire station (the joins'
        // ages); Adam joins the firefighters.
        [Fact]
        public void AChildIsRefusedTheStylistAndFirefighterJoins()
        {
            string output = Game.Play(0, "buy StylingStation 18 98", "buy FireStationAlarm 94 54", "answer yes",
                "pick Cleo JoinStylistActiveCareer Salon", "pick Cleo JoinFirefighterActiveCareer FireStation",
                "pick Adam JoinFirefighterActiveCareer FireStation", "run 1");
            Assert.Contains("refused: Sims3.Gameplay.Core.JoinStylistActiveCareer+Definition (Tuning_Age)", output);
            Assert.Contains("refused: Sims3.Gameplay.Core.JoinFirefighterActiveCareer+Definition (Tuning_Age)", output);
            Assert.Contains("event kEventCareerHired (Adam)", output);
            Assert.DoesNotContain("event kEventCareerHired (Cleo)", output);
        }

        // The town is left alone for its first night: story progression (at 1:00) makes its occults, the werewolf among
        // them, with no script error; a neighbour who turns under the moon takes the werewolf form (the transformation's
        // data). Runs of this game differ after the first hours (seen: the transformation in one of four), so the turn is
        // checked where it comes.
        [Fact]
        public void StoryProgressionMakesAWerewolf()
        {
            string output = Game.Play(0, "run 19");
            Assert.Matches(@"event kBecameOccult \((?:Dan|Eve)\)", output);
            if (output.Contains("event kFullMoonTransformation"))
            {
                Assert.Matches(@"event kTransformation \((?:Dan|Eve|Finn)\)", output);
            }
            Assert.DoesNotContain("Script error", output);
        }
    }
}
