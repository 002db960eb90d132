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
    }
}
