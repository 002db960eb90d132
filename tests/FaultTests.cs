using System;
using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Xunit;

namespace Start.Tests
{
    public class FaultTests
    {
        // A parent pulls a weed from the start: the interaction runs to its end and its cleanup completes.
        [Fact]
        public void LinkedSimPullsAWeedToTheEnd()
        {
            StringWriter output = new StringWriter();
            StringWriter errors = new StringWriter();
            TextWriter console = Console.Error;
            Console.SetError(errors);
            Weeds weeds;
            try
            {
                Host.Start.Boot(output);
                Sim adam = null;
                foreach (Sim sim in Host.Start.Family.AllActors)
                {
                    if (sim.SimDescription.Genealogy.Children.Count > 0)
                    {
                        adam = sim;
                    }
                }
                Assert.NotNull(adam);
                Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("Weeds"), typeof(Weeds).FullName);
                weeds = GlobalFunctions.CreateObject(GlobalFunctions.CreateProductKey("Weeds"), adam.Position + new Vector3(2f, 0f, 0f), 0, Vector3.UnitZ) as Weeds;
                InteractionObjectPair pair = weeds.GetAllInteractionsForActor(adam)[0];
                adam.InteractionQueue.Add(pair.InteractionDefinition.CreateInstance(weeds, adam, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
                Host.Start.RunHours(2f);
            }
            finally
            {
                Console.SetError(console);
            }
            Assert.True(weeds.HasBeenDestroyed);
            Assert.Equal("", errors.ToString());
        }
    }
}
