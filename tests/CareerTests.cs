using System;
using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Xunit;

namespace Start.Tests
{
    // Careers and school from the start: the town's rabbit holes offer their careers, Adam joins one from the
    // rabbit hole's pie menu and works a day for pay; Cleo is enrolled at school.
    public class CareerTests
    {
        // Each rabbit hole the town holds, created as the engine creates a script object of a model with one door.
        private static T Place<T>(Vector3 position) where T : RabbitHole
        {
            ResourceKey model = GlobalFunctions.CreateProductKey(typeof(T).Name);
            Simulator.RegisterObjectResource(model, typeof(T).FullName);
            Slots.SetSlotNames(model, null, new Slot[] { Slots.Hash(RabbitHole.NameEnterStartSlot(0)), Slots.Hash(RabbitHole.NameExitStartSlot(0)) });
            return (T)GlobalFunctions.CreateObject(typeof(T).Name, position);
        }

        [Fact]
        public void AdamJoinsACareerAtARabbitHoleAndWorksADayForPay()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            Sims3.Gameplay.Objects.RabbitHoles.BusinessAndJournalism office = Place<Sims3.Gameplay.Objects.RabbitHoles.BusinessAndJournalism>(new Vector3(40f, 0f, 40f));
            Assert.True(office.CareerLocations.ContainsKey((ulong)OccupationNames.Business));

            Sim adam = null;
            foreach (Sim sim in Host.Start.Family.AllActors)
            {
                if (sim.SimDescription.Adult && adam == null)
                {
                    adam = sim;
                }
            }
            InteractionObjectPair join = null;
            foreach (InteractionObjectPair pair in office.GetAllInteractionsForActor(adam))
            {
                if (pair.InteractionDefinition.GetType().DeclaringType == typeof(GetJobInRabbitHole) && pair.InteractionDefinition.GetInteractionName(adam, office, pair).Contains("Business"))
                {
                    join = pair;
                }
            }
            Assert.NotNull(join);
            adam.InteractionQueue.Add(join.InteractionDefinition.CreateInstance(office, adam, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
            Host.Start.RunHours(3f);
            Career career = adam.OccupationAsCareer;
            Assert.NotNull(career);
            Assert.Same(office, career.CareerLoc.Owner);

            int funds = Host.Start.Family.FamilyFunds;
            Host.Start.RunHours(40f);
            Assert.True(Host.Start.Family.FamilyFunds > funds, output.ToString());
            Assert.NotEqual(0f, career.Performance);
        }
    }
}
