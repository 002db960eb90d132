using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // The sims' jobs as a player plays them, each in a fresh game (Game.Play): a chat, autonomy, trying for a baby, a
    // birthday, traits and moodlets; the hourly report's panel lines show each sim's liking, traits and moodlets.
    public class SimJobTests
    {
        [Fact]
        public void PickedChatRunsAndChangesLiking()
        {
            string output = Game.Play(0, "pick Adam Chat Beth", "run 1");
            Assert.Contains("queued: Gameplay/Excel/Socializing/Action:Chat on Beth", output);
            // The conversation's socials change their relationship (its liking, or its short-term context when the traits
            // drawn at creation make the socials mean ones).
            Assert.Contains("event kSocialInteraction (Adam)", output);
            Assert.Contains("event kRelationshipChanged (Adam)", output);
        }

        [Fact]
        public void SimsLeftAloneReadAndNap()
        {
            string output = Game.Play(0, "buy Couch", "buy BookshelfBasic", "run 5");
            Assert.Contains("doing: Gameplay/Objects/ReadBook:Read", output);
            Assert.Contains("Nap:InteractionName", output);
        }

        // After the first kiss Adam and Beth are romantic interests; the pie menu shows a few of the romantic socials, drawn
        // anew each time it opens, so the player opens it again until Try For Baby is there.
        [Fact]
        public void TryingForABabyOnABedMakesAPregnancy()
        {
            string output = Game.Play(0, "buy Bed", "pick Adam FirstKiss Beth", "run 0.05", "pick Adam TryForBaby Beth",
                "pick Adam TryForBaby Beth", "run 2");
            Assert.Contains("event kWooHooed (Adam)", output);
            Assert.Contains("event kGotPregnant (Beth)", output);
        }
    }

    public class PregnancyJobTests
    {
        [Fact]
        public void APregnancyEndsInABabyBornIntoTheHouseholdWithTraits()
        {
            // The pregnancy's 72 hours, then the birth at home; the player names the baby. Re-seeded with seed 2 after the
            // boot, where the birth at home is over at 09:00 (under seed 1, with the draws the later mends moved, Beth is
            // still giving birth at the end).
            string output = Game.Play(0, "seed 2", "buy Bed", "pick Adam TryForBaby Beth", "run 72", "answer Dora", "run 2");
            Assert.Contains("event kHadBaby (Beth)", output);
            Assert.Matches("Dora Hale +hunger", output);
            Assert.Matches("Dora likes:[^\n]*; traits: \\w+", output);
        }

        [Fact]
        public void ABirthdayAgesTheChildToATeen()
        {
            // Picking Cleo selects her, the sim the aging command ages up.
            string output = Game.Play(0, "pick Cleo Chat Beth", "type aging push", "run 1");
            Assert.Contains("event kSimAgeTransition (Cleo)", output);
        }

        // Cleo pushed three times (child to teen, young adult, adult): the second and third age-ups find the outfit she
        // wears and her Career outfit, which leaving school keeps.
        [Fact]
        public void ThreeBirthdaysAgeCleoToAnAdult()
        {
            string output = Game.Play(0, "pick Cleo Chat Beth", "type aging push", "run 1", "type aging push", "run 1",
                "type aging push", "run 1");
            Assert.Equal(3, Regex.Matches(output, @"event kSimAgeTransition \(Cleo\)").Count);
            Assert.DoesNotContain("Script error", output);
        }

        // The neighbours, NPCs, age too: each is taken out of the world, a stand-in left where he stood, and comes back older.
        [Fact]
        public void AgingPushAllAgesTheNeighboursToo()
        {
            string output = Game.Play(0, "type aging push all", "run 2");
            Assert.Contains("event kSimAgeTransition (Dan)", output);
            Assert.Contains("event kSimAgeTransition (Eve)", output);
            Assert.Contains("event kSimAgeTransition (Finn)", output);
        }

        [Fact]
        public void SimsHaveTraitsAndGetMoodletsFromWhatHappens()
        {
            string output = Game.Play(0, "run 12", "buy CandyBar Adam", "pick Adam EatCandyBar CandyBar", "run 1");
            Assert.Matches("Adam likes:[^\n]*; traits: \\w+", output);
            Assert.Matches("Adam likes:[^\n]*moodlets:[^\n]* Hungry", output);
            Assert.Matches("Adam likes:[^\n]*moodlets:[^\n]* SugarRush", output);
        }

        // Cleo, a teen, greets Tess, a mean-spirited teen of a household placed from Create-a-Sim: at noon the snub
        // manager's alarm (every 4 hours, from the post-world start-up) picks Tess, who snubs Cleo (seed 15; under seed
        // 3, since the social commodity changes are interpolated and story progression's demographic weights differ,
        // the noon alarm starts no snub).
        [Fact]
        public void AMeanTeenSnubsTheSelectableTeenSheKnows()
        {
            string output = Game.Play(0, "seed 15", "pick Cleo Chat Adam", "type aging push", "run 2", "mode cas",
                "casadd Adult Female", "casname Ada Gray", "casadd Teen Female", "casname Tess Gray", "castraits MeanSpirited",
                "casdone", "mode edittown", "place Gray ForSale", "mode live", "pick Cleo VisitLot ForSale", "run 0.5",
                "pick Cleo GreetFriendly Tess", "run 2.5");
            Assert.Matches("Cleo likes:[^\n]*moodlets:[^\n]* BeingIgnored", output);
        }
    }
}
