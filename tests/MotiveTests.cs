using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Xunit;

namespace Sims3.Gameplay.Tests
{
    // Motive tuning (src/Autonomy/MotiveTuning.cs) read from a small Motives XML, and motives made from it. Each test
    // loads src/Autonomy/Motives.xml again at its end, so the other tests see the real tuning.
    [Collection("One game: Sims3.Gameplay.Tests.MotiveTests")]
    public class MotiveTests
    {
        // One Motive element: the desire curve spans -50..50 rising to y 10, the auto-satisfy curve falls 1 an hour.
        static string Entry(string tuning)
        {
            return "<Motive><Tuning " + tuning + " /><Intensity><Point x=\"-50\" y=\"0\" /><Point x=\"50\" y=\"10\" /></Intensity>"
                + "<AutoSatisfy><Point x=\"0\" y=\"100\" /><Point x=\"24\" y=\"76\" /></AutoSatisfy><MoodContribution /><MotiveBuffs /></Motive>";
        }

        static void LoadMotives(string xml)
        {
            Simulator.AddXmlResource("Motives", xml);
            MotiveTuning.Load();
        }

        static void RestoreMotives()
        {
            LoadMotives(File.ReadAllText(Path.Combine(Host.Start.FindSource(), "Autonomy", "Motives.xml")));
        }

        [Fact]
        public void LoadSkipsEntriesOfMissingProductsDefaultsToUniversalAndScalesIntensity()
        {
            try
            {
                LoadMotives("<Motives>" + Entry("kind=\"Hunger\" intensity=\"2\"")
                    + Entry("kind=\"Hunger\" universal=\"False\" codeVersions=\"EP1,BaseGame\"")
                    + Entry("kind=\"Energy\" codeVersions=\"EP12\"") + "</Motives>");
                List<MotiveTuning> hunger = new List<MotiveTuning>(MotiveTuning.GetAllTunings(CommodityKind.Hunger));
                Assert.Equal(2, hunger.Count);
                Assert.Same(hunger[0], MotiveTuning.GetTuning(CommodityKind.Hunger));
                Assert.True(hunger[0].Universal);
                Assert.False(hunger[0].AddIfUniversalOnLoadFixUp);
                Assert.Equal(20f, hunger[0].Curve.MaxY);
                // The commodity's range is the desire curve's x extent.
                Assert.Equal(-50f, Commodities.Min(CommodityKind.Hunger));
                Assert.Equal(50f, Commodities.Max(CommodityKind.Hunger));

                // One installed product in the list keeps the entry and marks it; none installed drops it.
                Assert.False(hunger[1].Universal);
                Assert.True(hunger[1].AddIfUniversalOnLoadFixUp);
                Assert.Equal(10f, hunger[1].Curve.MaxY);
                Assert.Null(MotiveTuning.GetTuning(CommodityKind.Energy));
            }
            finally
            {
                RestoreMotives();
            }
        }

        [Fact]
        public void InitialValueIsClampedToTheRangeAndDecayToZeroStopsAtZeroFromEitherSide()
        {
            try
            {
                LoadMotives("<Motives>" + Entry("kind=\"Hunger\" decayType=\"DecayToZero\"") + "</Motives>");
                // At 04:00 the auto-satisfy curve gives 96, above the range's top.
                Motive hunger = new Motive(MotiveTuning.GetTuning(CommodityKind.Hunger), 4f, CommodityKind.Hunger);
                Assert.Equal(50f, hunger.Value);
                Assert.True(hunger.Tuning.DecayToZero);

                // The rate is the auto-satisfy curve's fall, -1 an hour, turned round below zero.
                float value = 10f;
                hunger.UpdateDecayToZero(CommodityKind.Hunger, null, ref value, 4f, 4f, 1f, 1f);
                Assert.Equal(6f, value);
                hunger.UpdateDecayToZero(CommodityKind.Hunger, null, ref value, 4f, 10f, 1f, 1f);
                Assert.Equal(0f, value);
                value = -3f;
                hunger.UpdateDecayToZero(CommodityKind.Hunger, null, ref value, 4f, 4f, 1f, 1f);
                Assert.Equal(0f, value);
                Assert.Equal(1f, hunger.Decay);
            }
            finally
            {
                RestoreMotives();
            }
        }
    }
}
