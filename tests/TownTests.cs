using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.UI;
using Xunit;

namespace Start.Tests
{
    // The town's services from the start: Adam calls them from his phone's services window.
    public class TownTests
    {
        [Fact]
        public void ThePhoneCallsServicesThatArriveAndThePizzaIsDeliveredAndPaid()
        {
            Host.Start.Boot(new StringWriter());
            // The engine's catalogue resources of the phone and of the delivered pizza.
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("PhoneCell"), typeof(PhoneCell).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("FoodPizza"), typeof(PizzaBox).FullName);
            // Beth, whom no other test sends to work; answers left by another test don't count.
            Sim adam = Host.Start.Family.AllActors[1];
            adam.InteractionQueue.CancelAllInteractions();
            ModalDialog.Answers.Clear();
            PhoneCell phone = adam.Inventory.Find<PhoneCell>();
            if (phone == null)
            {
                phone = (PhoneCell)GlobalFunctions.CreateObjectOutOfWorld("PhoneCell");
                Assert.True(adam.Inventory.TryToAdd(phone));
            }
            ModalDialog.Answers.Enqueue("PizzaDelivery");
            ModalDialog.Answers.Enqueue("Babysitter");
            int funds = Host.Start.Family.FamilyFunds;
            adam.InteractionQueue.Add(PhoneCell.CallServices.Singleton.CreateInstance(phone, adam, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
            Host.Start.RunHours(1f);

            Assert.Equal(0, ModalDialog.Answers.Count);
            Assert.True(Babysitter.Instance.IsAnySimAssignedToLot(Host.Start.HomeLot));
            Assert.True(PizzaDelivery.Instance.IsAnySimAssignedToLot(Host.Start.HomeLot));
            Host.Start.RunHours(3f);
            Assert.Equal(funds - PizzaDelivery.Instance.Cost(), Host.Start.Family.FamilyFunds);
            Assert.False(PizzaDelivery.Instance.IsAnySimAssignedToLot(Host.Start.HomeLot));
            PlumbBob.ForceSelectActor(null);
        }
    }
}
