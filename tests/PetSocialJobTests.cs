using Xunit;

namespace Start.Tests
{
    public class PetSocialJobTests
    {
        // Adam adopts a pet from the phone and names it Rex; the player selects Rex and picks Nuzzle on Adam (a pet's social
        // on a sim, offered by the "Always On" topic): Rex, asleep since noon, wakes, nuzzles Adam, who takes it, and the social
        // ends with its events.
        [Fact]
        public void ASelectedPetNuzzlesASim()
        {
            string output = Game.Play(0, "run 2.1", "answer 1", "answer Rex", "pick Adam CallAdoptPet PhoneCell", "run 2",
                "pick Rex Nuzzle Adam", "run 0.1", "run 0.1", "run 0.1", "run 0.1");
            Assert.Matches(@"> pick Rex Nuzzle Adam\n(?:  wish[^\n]*\n)*  queued: \S*Action:Nuzzle on Adam", output);
            Assert.Matches(@"Adam Hale [^\n]*doing: \S*Action:NuzzlePassive\n(?:[^\n]*\n)*?  Rex Hale [^\n]*doing: \S*Action:Nuzzle\n", output);
            Assert.Contains("event kSocialInteraction (Rex)", output);
        }

        // Adam adopts Mochi and Beth adopts Tofu (two cats); the player selects Mochi and picks Pet Groom on Tofu: the groom's
        // loop raises Tofu's hygiene each pass until it is full.
        [Fact]
        public void APetGroomsAnotherAndItsHygieneRises()
        {
            string output = Game.Play(0, "run 2.1", "answer 1", "answer Mochi", "pick Adam CallAdoptPet PhoneCell", "run 2",
                "answer 1", "answer Tofu", "pick Beth CallAdoptPet PhoneCell", "run 3.5", "pick Mochi PetGroom Tofu",
                "run 0.1", "run 0.1", "run 0.1", "run 0.1");
            string groom = output.Substring(output.IndexOf("> pick Mochi PetGroom Tofu"));
            Assert.Contains("doing: Gameplay/Excel/Socializing/Action:PetGroomPassive", groom);
            Assert.Matches(@"Tofu Hale +hunger [^\n]* hygiene +9\d\.\d", groom);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
