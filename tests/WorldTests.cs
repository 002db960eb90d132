using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Xunit;

namespace Start.Tests
{
    // The world's systems from the start: bills by mail.
    public class WorldTests
    {
        // Runs the clock in steps until done, the Hales fed and rested between steps (the lot has no fridge or bed).
        private static bool RunUntil(float hours, System.Func<bool> done)
        {
            for (float ran = 0f; ran < hours && !done(); ran += 6f)
            {
                foreach (Sim sim in Host.Start.Family.AllActors)
                {
                    sim.Motives.MaxEverything();
                }
                Host.Start.Play(new string[] { "run 6" });
            }
            return done();
        }

        [Fact]
        public void BillsComeByMailOnTheirDaysAndPayingThemTakesTheFunds()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            // The catalogue's mailbox, with its price: the bill is a share of what the household's objects are worth.
            BuildBuyProduct product = new BuildBuyProduct();
            product.ProductResourceKey = GlobalFunctions.CreateProductKey("Mailbox");
            product.Price = 1000;
            BuildBuyProduct.Register(product);
            if (Mailbox.GetMailboxOnLot(Host.Start.HomeLot) == null)
            {
                Host.Start.Play(new string[] { "buy Mailbox" });
            }
            Mailbox mailbox = Mailbox.GetMailboxOnLot(Host.Start.HomeLot);
            Assert.True(RunUntil(96f, delegate { return mailbox.Inventory.AmountIn<Bill>() > 0; }), output.ToString());

            uint due = 0u;
            foreach (Bill bill in mailbox.Inventory.FindAll<Bill>(false))
            {
                due += bill.Amount;
            }
            Assert.True(due > 0u);
            int funds = Host.Start.Family.FamilyFunds;
            Host.Start.Play(new string[] { "pick Adam PayAllBills Mailbox", "run 1" });
            Assert.Equal(0, mailbox.Inventory.AmountIn<Bill>());
            Assert.Equal(funds - (int)due, Host.Start.Family.FamilyFunds);
        }
    }
}
