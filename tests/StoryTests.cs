using System.Collections.Generic;
using Xunit;

namespace Start.Tests
{
    // Story progression: the town moves on by itself at night, from the start.
    public class StoryTests
    {
        // The player leaves the town alone for its first two nights (story progression acts at 1:00): once the Mosses have their
        // jobs (the first night, after 1:00), it gives the neighbours a child, one added to the household or a baby on the way
        // (the world's sims have their gender preference, so the pair can be chosen as parents); which of the two comes differs
        // from run to run. Re-seeded with seed 7 after the boot, where Eve has a baby on the way the first night, after 02:00
        // (under seed 2, since conversations speak real socials, the Mosses have neither in the two nights).
        [Fact]
        public void StoryProgressionGivesTheNeighboursABaby()
        {
            string output = Game.Play(0, "seed 7", "run 44");
            Assert.Matches(@"event kGotPregnant \(Eve\)|event kGotChildAndAgeTransition \(Eve\)", output);
        }

        // The town's news keeps being told: Beth takes a job (a rumour about her), then she and Adam starve by Tuesday 10:00
        // (seed 10033 after the boot, Beth first); each death is told to the household (SimDied:Starve). Without the gossip
        // table, the rumour of Beth's death threw (KeyNotFound) in the death listener, which was then dropped, and Adam's death
        // went untold.
        [Fact]
        public void BothDeathsAreToldAfterARumourAboutTheFirst()
        {
            string output = Game.Play(0, "seed 10033", "pick Beth JoinCareerBusiness BusinessAndJournalism", "pick Beth VisitCommunityLot TownSquare",
                "pick Cleo VisitCommunityLot TownSquare", "run 30");
            Assert.Matches(@"event kSimDied \(Beth\)[\s\S]*event kSimDied \(Adam\)", output);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(output, "notice: Gameplay/Notifications/SimDied:Starve").Count);
        }

        // An NPC throws a party and the Hales are asked: Adam and Beth meet Eve and Dan next door (seed 16 after the
        // boot, tutorial intro off), the Lunds are made and moved in about Tuesday 01:30 and the Hales eat before they
        // starve; at 04:00 Eve plans a party and by 16:17 the Hales are invited (the notice, whose button opens the
        // dialog, accepted) (under seed 10, since the social commodity changes are interpolated and story progression's
        // demographic weights differ, no party is planned at 04:00).
        [Fact]
        public void AnNpcInvitesTheHalesToHisParty()
        {
            string output = Game.Play("-tutorialIntro:off", 0, "seed 16", "pick Adam VisitLot Neighbours", "pick Beth VisitLot Neighbours",
                "run 0.5", "pick Adam GreetFriendly Eve", "pick Adam GreetFriendly Dan", "pick Beth GreetFriendly Eve",
                "pick Beth GreetFriendly Dan", "run 17", "mode cas", "casadd Adult Male", "casname Ivo Lund", "casadd Adult Female",
                "casname Mira Lund", "casadd Elder Male", "casname Otto Lund", "casdone", "mode edittown", "place Lund ForSale",
                "mode live", "run 1.0", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Pemmican Beth",
                "pick Beth EatMorsel Pemmican", "buy Pemmican Cleo", "pick Cleo EatMorsel Pemmican", "run 13.6", "answer yes",
                "notice Invitation");
            Assert.Contains("event kPartyBeInvitedTo (Adam)", output);
            Assert.Contains("notice: Gameplay/Excel/Notifications/Notifications:NpcPartyInvitation", output);
            Assert.Contains("dialog: NpcPartyInvitationDialog (accepted)", output);
            Assert.DoesNotContain("Script error", output);
        }

        // A play date: on Monday morning the Hales visit the Mosses next door (seed 5 after the boot, tutorial intro
        // off), where they meet (Adam and Beth greet Eve, Cleo Finn; the other greetings picked are no longer in the
        // menu); they go home, sleep in their beds and eat every eight hours. The weekend check of Saturday 12:15 rolls
        // a play date: Dan, Finn's father, calls; the player accepts (the call's dialog) and Dan and Finn come over by
        // 12:27 (under seed 4, since the social commodity changes are interpolated and story progression's demographic
        // weights differ, no call comes).
        [Fact]
        public void TheNeighboursCallForAPlayDateAndComeOver()
        {
            List<string> actions = new List<string> { "seed 5", "buy Bed 15 21", "buy Bed 20 21", "buy Bed 25 21",
                "pick Adam VisitLot Neighbours", "pick Beth VisitLot Neighbours", "pick Cleo VisitLot Neighbours", "run 0.5",
                "pick Adam GreetFriendly Eve", "pick Adam GreetFriendly Dan", "pick Beth GreetFriendly Eve",
                "pick Beth GreetFriendly Dan", "pick Cleo GreetFriendly Finn", "run 1", "pick Adam GoHome Home",
                "pick Beth GoHome Home", "pick Cleo GoHome Home" };
            for (int i = 0; i < 16; i++)
            {
                actions.AddRange(new string[] { "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Pemmican Beth",
                    "pick Beth EatMorsel Pemmican", "buy Pemmican Cleo", "pick Cleo EatMorsel Pemmican", "pick Cleo Chat Beth",
                    i < 15 ? "run 8" : "run 2.6" });
            }
            actions.AddRange(new string[] { "answer yes", "run 0.25", "run 0.25" });
            string output = Game.Play("-tutorialIntro:off", 0, actions.ToArray());
            Assert.Matches(@"dialog: AcceptCancelDialog \(accepted\)[\s\S]*event kVisitLot \(Finn\)", output);
            Assert.Contains("event kVisitLot (Dan)", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
