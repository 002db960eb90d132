using Xunit;

namespace Start.Tests
{
    // Faults seen in play, each job in a fresh game of its own (Game.Play, from seed 1).
    public class MapTagFaultJobTests
    {
        // A time portal is bought and the player selects Cleo: her map, like Adam's, shows the portal's tag.
        [Fact]
        public void TheTimePortalsTagIsOnAnotherSelectedSimsMap()
        {
            string output = Game.Play(0f, "buy TimePortal 26 20", "pick Cleo Chat Adam", "map");
            string map = output.Substring(output.LastIndexOf("> map"));
            Assert.Contains("tag SelectedSim for Cleo Hale", map);
            Assert.Contains("tag TimePortal for TimePortal", map);
        }
    }
}
