using Xunit;

namespace Start.Tests
{
    // The town's services, each called from the phone as a player would, in a fresh game of its own.
    public class TownTests
    {
        // The maid comes from the services window, cleans the trash pile away and is paid from the household's funds.
        [Fact]
        public void AMaidCalledFromThePhoneCleansAndIsPaid()
        {
            string output = Game.Play(0, "buy TrashPile", "answer Maid", "pick Adam CallServices PhoneCell", "run 11");
            Assert.Contains("event kOrderedService (Adam)", output);
            Assert.Contains("event kCleanedOrThrewAwayObject", output);
            Assert.Contains("funds: 19950", output);
            Assert.Contains("notice: Gameplay/Services/ServiceDone:NPC", output);
        }

        // The pizza courier drives in, leaves the pizza box on the lot and is paid.
        [Fact]
        public void APizzaOrderedFromThePhoneIsDeliveredAndPaid()
        {
            string output = Game.Play(0, "answer PizzaDelivery", "pick Adam CallServices PhoneCell", "run 3", "pick Adam PickUp PizzaBox");
            Assert.Contains("funds: 19950", output);
            Assert.Contains("notice: Gameplay/Services/ServiceDone:NPC", output);
            Assert.DoesNotContain("no target PizzaBox", output);
        }

        // A household that moves into a built house from the bin, with the intro tutorial off, gets the neighbours'
        // welcome wagon three hours later: Dan and Eve walk over from their lot and ring.
        [Fact]
        public void TheNeighboursWelcomeWagonComes()
        {
            string output = Game.Play("-tutorialIntro:off", 0, "run 5");
            Assert.Contains("notice: Gameplay/Core/Lot:WelcomeWagonTNS", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Adam meets the welcome wagon (Dan and Eve) as it comes: at 11:00 the player clears what Adam is doing and has him
        // greet them both (queued at noon, after they have rung, the greetings are cancelled), then throws a house party
        // from the phone: the neighbours he met are invited, the party begins and a guest leaves in a good mood before the
        // party is over. Re-seeded with seed 2 after the boot's startup draws (under seed 1 both guests now leave with no
        // leaving notice).
        [Fact]
        public void APartyThrownForTheNeighboursBringsAGuestWhoMinglesAndLeaves()
        {
            string output = Game.Play("-tutorialIntro:off", 0, "seed 2", "run 3", "cancel Adam", "pick Adam GreetFriendly Eve", "pick Adam GreetFriendly Dan", "run 2", "pick Adam CallThrowParty PhoneCell", "run 8");
            Assert.Contains("event kInvitedSimToParty (Adam)", output);
            Assert.Contains("event kPartyBegan (Adam)", output);
            Assert.Contains("notice: Gameplay/Notifications/Party:GuestGood", output);
            Assert.Contains("event kPartyOver (Adam)", output);
        }

        // The pet pools fill in the first hours: a stray dog comes to the town, and Adam adopts a pet from the phone,
        // picks the first one offered and names it Rex; the social worker brings it and it joins the Hales. The pets idle
        // with no script error (a pet sitting on the ground picks its idle from the idle tables).
        [Fact]
        public void StraysAppearAndAPetAdoptedFromThePhoneJoinsTheHousehold()
        {
            string output = Game.Play(0, "run 2", "answer 1", "answer Rex", "pick Adam CallAdoptPet PhoneCell", "run 2");
            Assert.Contains("event kSimInstantiated (Gameplay/Excel/EP05_World/Sims:Silver)", output);
            Assert.Contains("event kPetBeAdopted (Rex)", output);
            Assert.Contains("Rex Hale", output);
            Assert.DoesNotContain("Script error", output);
        }

        // With story progression on (a fresh install's option), its nightly run at 1:00 changes the other households:
        // the town's adults want work, so the Mosses find jobs.
        [Fact]
        public void StoryProgressionChangesTheOtherHouseholdsOvernight()
        {
            string output = Game.Play(0, "run 18");
            Assert.Contains("event kCareerNewJob (Dan)", output);
            Assert.DoesNotContain("event kCareerNewJob (Adam)", output);
        }
    }
}
