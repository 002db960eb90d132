using System.IO;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Utilities;
using Xunit;

namespace Start.Tests
{
    // Wishes, opportunities and celebrity, from the start.
    public class WishTests
    {
        // The opportunity table loads at start-up, and an adult of the active household has his opportunity-call alarm,
        // and the table holds a phone opportunity.
        [Fact]
        public void AdultOfTheActiveHouseholdWaitsForAnOpportunityCall()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            Sim adam = null;
            foreach (Sim sim in Sims3.Gameplay.Queries.GetObjects<Sim>())
            {
                if (sim.SimDescription.FirstName == "Adam")
                {
                    adam = sim;
                }
            }
            Assert.NotEqual(AlarmHandle.kInvalidHandle, adam.OpportunitiesAlarmHandle);
            Opportunity offered = OpportunityManager.GetStaticOpportunity(OpportunityNames.LogicSkill_NewLogicBook);
            Assert.True(offered.IsSkill && offered.CanGetOnPhone && offered.ChanceToGetOnPhone > 0f);
        }
    }
}
