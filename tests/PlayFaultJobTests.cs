using Xunit;

namespace Start.Tests
{
    // Faults seen in play, each job run from the start in a fresh game of its own.
    public class PlayFaultJobTests
    {
        // Beth fishes at the pond and then the player clicks what she caught: its pie menu is drawn (the view
        // interaction a caught fish gets from its cat-hunting component is tested on the fish, not cast to a viewable).
        [Fact]
        public void TheCaughtFishIsClickedAndItsMenuShown()
        {
            string output = Game.Play(0, "buy FishingSpawner1 36 13", "ground Beth Fish FishingSpawner1", "run 2", "pick Beth zzz Fish");
            Assert.DoesNotContain("InvalidCastException", output);
            Assert.Contains("not in the menu; it offers: ", output);
        }

        // Adam joins the police at the station and comes out of it onto the town; left without instructions for the
        // game's wait, he walks home by himself (after chatting with the neighbours he meets in town): there the home lot
        // no longer offers him to go home. Re-seeded with seed 3 after the boot, where he is home before noon (under seed 1,
        // since the social commodity changes are interpolated and story progression's demographic weights differ, he is
        // still chatting in town at 13:00).
        [Fact]
        public void TheSimWhoJoinedThePoliceGoesHomeByHimself()
        {
            string output = Game.Play(0, "seed 3", "pick Adam JoinCareerLawEnforcement PoliceStation", "run 5", "pick Adam GoHome Home");
            Assert.Contains("event kExitedRabbithole (Adam)", output);
            Assert.Contains("refused: Sims3.Gameplay.Core.GoHome+Definition", output);
        }
    }
}
