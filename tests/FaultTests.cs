using System;
using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Gardening;
using Xunit;

namespace Start.Tests
{
    [Collection("One game: Start.Tests.FaultTests")]
    public class FaultTests
    {
        // A child pulls a weed from the pie menu: the interaction runs to its end and its cleanup, which reads the
        // health managers of the whole family, completes.
        [Fact]
        public void LinkedSimPullsAWeedToTheEnd()
        {
            StringWriter output = new StringWriter();
            StringWriter errors = new StringWriter();
            TextWriter console = Console.Error;
            Console.SetError(errors);
            try
            {
                Host.Start.Boot(output);
                Host.Start.Play(new string[] { "buy Weeds 14 12", "pick Cleo Weed Weeds", "run 2" });
            }
            finally
            {
                Console.SetError(console);
            }
            // The other tests run with no sim selected.
            PlumbBob.ForceSelectActor(null);
            foreach (Sim sim in Queries.GetObjects<Sim>())
            {
                if (sim.SimDescription.FirstName == "Cleo")
                {
                    Assert.NotEmpty(sim.SimDescription.Genealogy.Parents);
                }
            }
            Assert.Contains("queued: Weed on Weeds", output.ToString());
            Assert.Empty(Queries.GetObjects<Weeds>());
            Assert.Equal("", errors.ToString());
        }
    }
}
