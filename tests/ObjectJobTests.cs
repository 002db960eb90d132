using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // Objects whose jobs need a sim of the household to take part, each from the start in a fresh game of its own.
    public class ObjectJobTests
    {
        // Whether any sim of the household is less hungry at one hourly report than at the one before (it ate).
        private static bool SomeoneAte(string output)
        {
            foreach (string sim in new string[] { "Adam", "Beth", "Cleo" })
            {
                float last = float.MaxValue;
                foreach (Match match in Regex.Matches(output, sim + @" Hale +hunger +([0-9.]+)"))
                {
                    float hunger = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    if (hunger > last)
                    {
                        return true;
                    }
                    last = hunger;
                }
            }
            return false;
        }

        // With the lot's mailbox to walk to (the stand-in's lot has no front door), the courier hands the pizza to a sim
        // of the household, who serves it, and it is eaten with no one picking Eat (the house has no other food).
        [Fact]
        public void TheCourierHandsThePizzaOverAndItIsEaten()
        {
            string output = Game.Play(0, "answer PizzaDelivery", "pick Beth CallServices PhoneCell", "run 3");
            Assert.DoesNotContain("Script error", output);
            Assert.Contains("funds: 19950", output);
            Assert.True(SomeoneAte(output), output);
        }

        // Adam joins the magicians from the computer's listings and performs a trick in a bought box of danger, which a
        // magician of any level may use.
        [Fact]
        public void AMagicianPerformsATrickInTheBoxOfDanger()
        {
            string output = Game.Play(0, "buy Computer", "answer Gameplay/Occupation/XpBasedCareer:MagicianCareer",
                "pick Adam FindActiveJob Computer", "run 0.5", "buy BoxOfDanger 14 14", "pick Adam DoTrick BoxOfDanger", "run 1");
            Assert.Contains("dialog: CareerSelection (accepted)", output);
            Assert.Contains("queued: Gameplay/Objects/PerformanceObjects/BoxOfDanger:", output);
            Assert.Contains("event kPerformedTrick (Adam)", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Adam sits on a couch bought across the lot, some 14 m away: the route to a seat from afar goes to the seat and
        // not to the ring around the couch, and he sits (the couch's Comfy moodlet).
        [Fact]
        public void ASimSitsOnACouchAcrossTheLot()
        {
            string output = Game.Play(0, "buy Couch 16 24", "pick Adam Sit Couch", "run 0.1", "run 0.1", "run 0.1");
            Assert.Matches(@"Adam likes:[^\n]*moodlets:[^\n]*Comfy", output);
        }

        // A couch taken from the catalogue in buy mode is a new purchase: leaving buy mode ends the build/buy session,
        // which tells each sim of the household that it was bought.
        [Fact]
        public void LeavingBuyModeTellsTheHouseholdOfTheCouchBought()
        {
            string output = Game.Play(0, "seed 1399", "mode buy", "buy Couch 20 18 600", "mode live", "run 0.5");
            Assert.Contains("placed Couch on Home, funds 19400", output);
            Assert.Contains("event kBoughtObject (Adam)", output);
            Assert.Contains("event kBoughtObject (Beth)", output);
            Assert.Contains("event kBoughtObject (Cleo)", output);
        }

        // Adam picks up an egg bought on the home lot, which holds no egg hunt: he finds it and takes it, so it is no longer
        // there to pick (without an egg hunt's controller on the lot the pick-up threw after the animation and left the egg).
        [Fact]
        public void ASimPicksUpAnEggOnALotWithNoEggHunt()
        {
            string output = Game.Play(0, "buy EasterEgg 20 15", "pick Adam PickUpEgg EasterEgg", "run 1", "pick Adam PickUpEgg EasterEgg");
            Assert.Contains("event kFoundAnyEgg (Adam)", output);
            Assert.Contains("no target EasterEgg", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
