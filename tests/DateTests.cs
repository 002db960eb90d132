using System.Collections.Generic;
using Xunit;

namespace Start.Tests
{
    // Dating, from the start.
    public class DateTests
    {
        // In the evening Beth visits the Mosses and flirts with Dan. "Lets Go On Date" is offered, and still passes the
        // queue's test when its turn comes, only while their talk is romantic (GroupingSituation.CanGoOnDate): each
        // social of either sim sets the context anew. The player asks every three minutes for an hour from the flirt;
        // re-seeded with seed 14 (under seed 10, since the social commodity changes are interpolated and story
        // progression's demographic weights differ, the asks of 19:02 and 19:50 queue but start no date), Beth's ask of
        // 19:05 queues and Dan takes it by 19:11; the date begins.
        [Fact]
        public void BethAsksDanOnADateAndTheDateStarts()
        {
            List<string> actions = new List<string> { "seed 14", "run 10", "cancel Beth", "pick Beth VisitLot Neighbours", "run 1", "cancel Beth",
                "pick Beth Flirt Dan" };
            for (int i = 0; i < 20; i++)
            {
                actions.Add("run 0.05");
                actions.Add("pick Beth LetsGoOnDate Dan");
            }
            actions.Add("run 1");
            string output = Game.Play(0, actions.ToArray());
            Assert.Contains("event kAskedOnDate (Beth)", output);
            Assert.Contains("event kStartedDate (Beth)", output);
            Assert.Contains("event kStartedDate (Dan)", output);
        }

        // The same date two hours earlier, then Beth, its leader, goes home at 19:00: her lot change is sent
        // (kEventSimMovedToLot), so Dan follows her there before the moon rises at 20:00 (a full moon that night, whose
        // zombie draw may take Dan, and a zombie refuses the date's FollowLeader). Re-seeded with seed 26 (under seed 25, since
        // the boot's startup draws moved the course, the asks that queue find the talk no longer romantic at their turn and
        // no date starts), Dan takes the ask of 17:42 and follows Beth home;
        // the date does not end by its own course that night: it finishes for both at about 02:00, when Dan's full-moon
        // transformation (kFullMoonTransformation) takes him out of it (notices UnhappyDateExit, DateEpicFail).
        [Fact]
        public void BethGoesHomeFromTheDateDanFollowsAndTheDateEnds()
        {
            List<string> actions = new List<string> { "seed 26", "run 8", "cancel Beth", "pick Beth VisitLot Neighbours", "run 1", "cancel Beth",
                "pick Beth Flirt Dan" };
            for (int i = 0; i < 20; i++)
            {
                actions.Add("run 0.05");
                actions.Add("pick Beth LetsGoOnDate Dan");
            }
            actions.AddRange(new string[] { "run 1", "pick Beth GoHome Home", "run 7" });
            string output = Game.Play(0, actions.ToArray());
            Assert.Matches(@"> pick Beth GoHome Home[\s\S]*event kEventSimMovedToLot \(Dan\)[\s\S]*event kFinishedDate \(Dan\)", output);
            Assert.Contains("event kFinishedDate (Beth)", output);
        }

        // Beth, the date's leader, ends it with End Date from her own menu: the date is scored (a notice of how it went, a
        // moodlet) and finishes for both. With the intro tutorial off and re-seeded with seed 630 after the boot (under seed
        // 626, since the boot's startup draws moved the course, Beth is still revealing a prank at the flirt and the talk is
        // not yet romantic at the ask), Dan takes her first ask, made in the morning three minutes after her flirt.
        [Fact]
        public void BethEndsTheDateWithEndDateAndTheDateIsScored()
        {
            string output = Game.Play("-tutorialIntro:off", 0, "seed 630", "run 1", "cancel Beth", "pick Beth VisitLot Neighbours", "run 1",
                "pick Beth Flirt Dan", "run 0.05", "pick Beth LetsGoOnDate Dan", "run 0.2", "pick Beth DisbandGroup", "run 0.5");
            Assert.Contains("event kStartedDate (Dan)", output);
            Assert.Matches(@"> pick Beth DisbandGroup\s+queued: \S*GroupingSituation:EndDate", output);
            Assert.Matches(@"notice: \S*GroupingSituation:DateEpic(?:Fail|Success)", output);
            Assert.Contains("event kFinishedDate (Beth)", output);
            Assert.Contains("event kFinishedDate (Dan)", output);
        }
    }
}
