using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // Traits from the start: the trait table's conflicts and kinds as the trait manager reads them, in Create-a-Sim, the
    // start's trait choice, a new pet and the sim finder's townies (Game.Play, from seed 1).
    public class TraitJobTests
    {
        // Cleo is given Neat and Slob: she keeps Neat and Slob is refused. In Create-a-Sim the player picks Neat, Slob and
        // Genius for a new sim: Slob is refused again, as the trait manager refuses it.
        [Fact]
        public void CreateASimAndTheTraitChoiceRefuseAConflictingPair()
        {
            string output = Game.Play(0f, "traits Cleo Neat Slob", "mode cas", "casadd Adult Male", "castraits Neat Slob Genius");
            Assert.Contains("  trait: Neat\n  trait refused: Slob (conflicts with Neat)", output);
            Assert.Contains("cas: trait refused: Slob (conflicts with Neat)\n  cas: traits Neat Genius", output);
        }

        // Create-a-Sim's trait panel refuses a name it doesn't offer and takes the others.
        [Fact]
        public void CreateASimRefusesATraitItDoesNotOffer()
        {
            string output = Game.Play(0f, "mode cas", "casadd Adult Male", "castraits Klutzy Genius");
            Assert.Contains("cas: no trait Klutzy\n  cas: traits Genius", output);
        }

        // Beth adopts a pet by phone; the pet the social worker brings has traits drawn for its kind, none of them in
        // conflict with another, and the player can't give it two opposite traits.
        [Fact]
        public void AnAdoptedPetsTraitsDoNotConflict()
        {
            string output = Game.Play(0f, "run 2.5", "answer 2", "answer Biscuit", "pick Beth CallAdoptPet PhoneCell", "run 2.2",
                "traits Biscuit BravePet SkittishPet");
            Match traits = Regex.Match(output, "Biscuit likes: [^;]*; traits: ([^;]*);");
            Assert.True(traits.Success, output);
            Assert.Matches("^(\\w+Pet|LazyHorse|UntrainedHorse)( \\w+)*$", traits.Groups[1].Value);
            Assert.Contains("trait: BravePet\n  trait refused: SkittishPet (conflicts with BravePet)", output);
        }

        // The sim finder makes a new townie for each search no stranger matches (no traits picked): each gets five traits
        // drawn from the personality traits only, none of the robots' chips, the rewards or the career and pack perks.
        [Fact]
        public void TheSimFindersTownieHasPersonalityTraitsOnly()
        {
            string output = Game.Play(0f, "buy Mailbox 13 11", "finder Adam Male Elder Aries", "finder Beth Female Elder Taurus",
                "finder Cleo Male YoungAdult Gemini");
            MatchCollection found = Regex.Matches(output, "\\(a new townie\\): \\w+ \\w+ \\w+, (\\w+( \\w+){4})\n");
            Assert.Equal(3, found.Count);
            foreach (Match townie in found)
            {
                Assert.DoesNotMatch("Chip|OfficeHero|CareerCashBooster|AllWeatherChampion|ImmuneToHeat|NeverDull|HighRoller|Jetsetter|NextBigThing", townie.Groups[1].Value);
            }
        }

        // Cleo, aged to a teen, rolls for a mood swing at the day's first update (seed 7: she has one that night).
        [Fact]
        public void ATeenHasAMoodSwingOnANewDay()
        {
            string output = Game.Play(0f, "seed 7", "pick Cleo Chat Beth", "type aging push", "run 17");
            Assert.Contains("notice: Gameplay/ChildAndTeenUpdates/TeenMoodSwings:GotMoodSwing", output);
            Assert.Contains("event kStartHavingTeenMoodSwing (Cleo)", output);
            Assert.Matches(@"Cleo likes:[^\n]*moodlets:[^\n]*TeenMoodSwing", output);
        }
    }
}
