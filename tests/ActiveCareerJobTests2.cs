using Xunit;

namespace Start.Tests
{
    // The jobs of the active careers that had none, each in a fresh game of its own (Game.Play, from seed 1).
    public class NewActiveCareerJobTests
    {
        // Beth joins the interior designers from the computer's listings; the work day's job, a redecoration of the
        // neighbours' home, shows on their lot, where the player opens the offer, accepts it and begins the renovation.
        [Fact]
        public void BethTakesARenovationOfTheNeighboursHome()
        {
            string output = Game.Play(0f, "buy Computer", "answer Gameplay/Occupation/XpBasedCareer:InteriorDesigner",
                "pick Beth FindActiveJob Computer", "run 5", "answer yes", "pick Beth ShowOpportunityDialog Neighbours", "run 0.2",
                "pick Beth BeginRenovation Neighbours", "run 1");
            Assert.Contains("dialog: OpportunityDialog (accepted)", output);
            Assert.Contains("queued: Gameplay/Excel/InteriorDesigner/Strings:BeginRenovation on Neighbours", output);
            Assert.Contains("InteriorDesignerWaitingForClientsToExitLot", output);
        }
    }
}
