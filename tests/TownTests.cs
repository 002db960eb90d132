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
        public void ThePhoneCallsABabysitterWhoIsAssignedToTheLot()
        {
            Host.Start.Boot(new StringWriter());
            // Answers left by another test don't count.
            Sim adam = Host.Start.Family.AllActors[0];
            adam.InteractionQueue.CancelAllInteractions();
            ModalDialog.Answers.Clear();
            PhoneCell phone = adam.Inventory.Find<PhoneCell>();
            if (phone == null)
            {
                phone = (PhoneCell)GlobalFunctions.CreateObjectOutOfWorld("PhoneCell");
                Assert.True(adam.Inventory.TryToAdd(phone));
            }
            ModalDialog.Answers.Enqueue("Babysitter");
            adam.InteractionQueue.Add(PhoneCell.CallServices.Singleton.CreateInstance(phone, adam, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
            Host.Start.RunHours(1f);

            Assert.Equal(0, ModalDialog.Answers.Count);
            Assert.True(Babysitter.Instance.IsAnySimAssignedToLot(Host.Start.HomeLot));
            PlumbBob.ForceSelectActor(null);
        }
    }
}
