using Xunit;

namespace Start.Tests
{
    // The celebrity's autograph session, in a fresh game of its own (Game.Play, from seed 1).
    public class AutographJobTests
    {
        // VisitTests' greeting course, re-seeded with seed 10 (under seed 8, since the social commodity changes are interpolated
        // and story progression's demographic weights differ, Adam meets Dan but gains no celebrity level, hunted and later
        // bitten by a vampire, and the session is refused): Adam, given X Factor, greets the celebrity Dan at 05:00, who
        // accepts, and so becomes a celebrity (level 1); he holds an autograph session at the hospital: the session takes him
        // there and brings the fans (a fan asks for his autograph by 07:00); an hour and a half on, the player ends it from
        // Dan's menu, which holds the session's items.
        [Fact]
        public void ACelebritysAutographSessionBringsFansAndEndsWhenCancelled()
        {
            string output = Game.Play(0, "seed 10", "run 13", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Bed 18 14",
                "buy Bed 22 14", "buy Bed 26 14", "pick Adam BedSleep Bed", "run 8", "pick Adam VisitLot Neighbours",
                "traits Adam XFactor", "pick Adam GreetCelebrity Dan", "run 1", "pick Adam AutographSession Hospital", "run 1.5",
                "pick Adam CancelAutographSession Dan", "run 0.5");
            Assert.Contains("event kGainCelebrityLevel (Adam)", output);
            Assert.Contains("queued: AutographSession on Hospital", output);
            Assert.Contains("notice: Gameplay/Situations/AutographSessionSituation/RouteEveryoneToLot:Tns2AutographSessionStarting", output);
            Assert.Matches(@"> pick Adam CancelAutographSession Dan\s+queued: CancelAutographSession on Dan[^\n]*\s+notice: Gameplay/Situations/AutographSessionSituation:TnsAutographSessionOver", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
