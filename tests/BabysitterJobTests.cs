using Xunit;

namespace Start.Tests
{
    // The babysitter, as a player plays it (Game.Play).
    public class BabysitterJobTests
    {
        // Adam calls the babysitter on his phone, and both parents are sent to the town square: an hour later each stands
        // there (a pemmican bought at each one's feet is placed on the town square's lot).
        [Fact]
        public void WithTheBabysitterCalledTheParentsGoToTheTownSquare()
        {
            string output = Game.Play(0, "answer Babysitter", "answer cancel", "pick Adam CallServices PhoneCell", "run 0.2",
                "pick Adam VisitCommunityLot TownSquare", "pick Beth VisitCommunityLot TownSquare", "run 1",
                "buy Pemmican Adam", "buy Pemmican Beth");
            Assert.Contains("event kOrderedService (Adam)", output);
            Assert.Contains("> buy Pemmican Adam\n  placed Pemmican on Town square", output);
            Assert.Contains("> buy Pemmican Beth\n  placed Pemmican on Town square", output);
        }
    }
}
