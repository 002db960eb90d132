using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // Objects in play that feed, grow or entertain: the delivered pizza, the garden, fishing, the pool, performance
    // props and pumpkins, each from the start in a fresh game of its own.
    public class GardenTests
    {
        // The hunger a sim has at each hourly report, in order.
        private static List<float> Hunger(string output, string sim)
        {
            List<float> values = new List<float>();
            foreach (Match match in Regex.Matches(output, sim + @" Hale +hunger +([0-9.]+)"))
            {
                values.Add(float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
            }
            return values;
        }

        // The courier hands the delivered pizza over and the family eats from the box; while slices are left (they have
        // eaten them all by 10:15), Cleo eats one and her hunger rises.
        [Fact]
        public void TheFamilyEatsTheDeliveredPizza()
        {
            string output = Game.Play(0, "answer PizzaDelivery", "pick Adam CallServices PhoneCell", "run 1.75", "pick Cleo Eat PizzaBox", "run 0.25", "run 0.25");
            Assert.Contains("Eat on PizzaBox", output);
            List<float> hunger = Hunger(output, "Cleo");
            Assert.True(hunger[hunger.Count - 1] > hunger[hunger.Count - 2], output);
        }

        // A performance prop bought in buy mode has no owner yet: its pie menu is built and Cleo puts it in her
        // inventory (the first sim who takes it out owns it).
        [Fact]
        public void ABoughtBalancingBallGoesIntoTheInventory()
        {
            string output = Game.Play(0, "buy BalancingBall 20 20", "pick Cleo PutInInventory BalancingBall", "run 0.5");
            Assert.Contains("queued: PutInInventory on BalancingBall", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Beth carves a pumpkin: the carved pumpkin is made on its newspaper, carved, and placed; the newspaper and the
        // whole pumpkin are gone.
        [Fact]
        public void APumpkinIsCarvedAndPlaced()
        {
            string output = Game.Play(0, "buy Pumpkin 20 14", "pick Beth CarveSilly Pumpkin", "run 1", "pick Beth zzz CarvedPumpkin", "pick Beth zzz CarvePumpkinJig", "pick Beth zzz Pumpkin");
            Assert.DoesNotContain("no target CarvedPumpkin", output);
            Assert.Contains("no target CarvePumpkinJig", output);
            Assert.Contains("no target Pumpkin", output);
        }

        // Beth plants a bought Omni Plant seed outdoors (the plant table loads at start-up; the seed has its plant and
        // the garden soil is made for it), then waters the plant it grew, which then needs no water.
        [Fact]
        public void ABoughtSeedIsPlantedAndWatered()
        {
            string output = Game.Play(0, "buy OmniPlantSeed 36 26", "pick Beth PlantObjectHere OmniPlantSeed", "run 1", "pick Beth WaterPlant OmniPlant", "run 1", "pick Beth zzz OmniPlant");
            Assert.Contains("event kEventSeedPlanted (Beth)", output);
            Assert.Contains("queued: WaterPlant on OmniPlant", output);
            Assert.Contains("event kWateredPlant (Beth)", output);
            Assert.DoesNotContain("WaterPlant", output.Substring(output.LastIndexOf("it offers:")));
        }

        // Buy mode's pre-planted soil grows a Money Tree at once (Mature or Harvest, as seed 1 draws: the second is at
        // Harvest); its money bags grow in the tree model's harvest slots, Beth harvests them and they are in her inventory.
        [Fact]
        public void BethHarvestsAMoneyTreeIntoHerInventory()
        {
            string output = Game.Play(0, "buy SoilAutoPlantMoneyTree 14 28", "buy SoilAutoPlantMoneyTree Beth", "pick Beth HarvestPlant+Harvest MoneyTree", "run 1", "pick Beth zzz HarvestMoneyBag");
            Assert.Contains("queued: Harvest on MoneyTree", output);
            Assert.Contains("event kHarvestedHarvestable (Beth)", output);
            Assert.Contains("HarvestMoneyBag/CashIn:CashIn", output);
        }
    }
}
