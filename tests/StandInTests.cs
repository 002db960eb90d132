using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Xunit;

namespace Start.Tests
{
    // The engine's part that the player's actions rest on, through the start (host/): the HUD's speed buttons drive
    // the clock, a walk takes the same game time at any speed, and the world the engine loads tells lots their type and
    // objects their lot and room.
    [Collection("One game: Start.Tests.StandInTests")]
    public class StandInTests
    {
        [Fact]
        public void PauseStopsTheClockAndFastRunsItFaster()
        {
            Host.Start.Boot(new StringWriter());
            Host.Start.Play(new string[] { "speed pause" });
            long paused = SimClock.CurrentTicks;
            Simulator.RunTicks(50);
            Assert.Equal(paused, SimClock.CurrentTicks);

            Host.Start.Play(new string[] { "speed normal" });
            long normal = SimClock.CurrentTicks;
            Simulator.RunTicks(50);
            long normalSpan = SimClock.CurrentTicks - normal;
            Host.Start.Play(new string[] { "speed fast" });
            long fast = SimClock.CurrentTicks;
            Simulator.RunTicks(50);
            Host.Start.Play(new string[] { "speed normal" });
            Assert.True(normalSpan > 0);
            Assert.True(SimClock.CurrentTicks - fast > normalSpan);
        }

        // At Fast speed a walk takes the game time it takes at Normal: Cleo reaches school and Adam work by the start hour
        // on Tuesday, so she finishes her day there and he is paid (walking a fixed distance a tick, both came late and
        // were sent home). Re-seeded (seed 3) after the first hours: with seed 1 on, a werewolf's bite keeps Adam from work;
        // with seed 2, the Mosses wed at the school's lot as Cleo's bus comes in, and she throws rice there instead of going
        // in. With seed 3 she is in class by 08:02 and finishes at 14:00; Adam is at work by 09:02 and paid after 17:00. Adam
        // eats at the start too (with the boot's own random draws his hunger at 08:00 is lower, and fed once he starves at work).
        [Fact]
        public void AtFastTheFamilyReachesSchoolAndWorkOnTime()
        {
            string output = Game.Play(0, "speed Fast", "pick Adam JoinCareerMilitary MilitaryBase", "buy Bed 18 14", "buy Bed 22 14",
                "buy Bed 26 14", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 6", "seed 3", "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo",
                "pick Adam EatMorsel Pemmican", "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "run 27.5");
            Assert.Contains("event kFinishedSchool (Cleo)", output);
            Assert.Contains("event kGotPaid (Adam)", output);
            Assert.DoesNotContain("Script error", output);
        }

        [Fact]
        public void TheHomeLotKnowsItsTypeAndObjectsNamedByClassJoinItsRooms()
        {
            Host.Start.Boot(new StringWriter());
            Assert.True(Host.Start.HomeLot.IsResidentialLot);
            Assert.IsType<JunkMail>(GlobalFunctions.CreateObjectOutOfWorld("JunkMail"));

            AshPile ash = GlobalFunctions.CreateObject("AshPile", Host.Start.HomeLot.GetCenterPosition(), 0, Vector3.UnitZ) as AshPile;
            Assert.NotNull(ash);
            Assert.Same(Host.Start.HomeLot, ash.LotCurrent);
            Assert.Equal(1, ash.RoomId);
            ash.Destroy();
        }
    }
}
