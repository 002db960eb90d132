using System.Collections.Generic;
using Xunit;

namespace Start.Tests
{
    // The socials' own tests and callbacks, named by their rows of SocialData_Base.xml (Game.Play, from seed 1).
    public class SocialCallbackJobTests
    {
        // Adam, made mean-spirited and hot-headed, insults a stranger the sim finder sends until she dislikes him: Fight!,
        // refused by its test (TestFight) while she does not, is offered then, and its after-callback (AfterFight) ends
        // the fight with its result for both (kFought).
        [Fact]
        public void AdamFightsAStrangerHeInsultedAndTheFightEndsWithItsResult()
        {
            string stranger = "Gameplay/SimNames/FemaleName:Name0";
            List<string> actions = new List<string> { "traits Adam MeanSpirited HotHeaded Athletic Virtuoso NaturalCook",
                "buy Mailbox 11 11", "finder Adam Female Adult Virgo", "run 1.5" };
            for (int n = 1; n <= 35; n++)
            {
                actions.Add("pick Adam Insult " + stranger);
                actions.Add("pick Adam Insult " + stranger);
                actions.Add("run 0.25");
                if (n % 5 == 0)
                {
                    actions.Add("pick Adam Fight! " + stranger);
                }
            }
            actions.Add("run 1");
            string output = Game.Play(0f, actions.ToArray());
            Assert.Matches(@"> pick Adam Fight! \S+\n  not in the menu", output);
            Assert.Matches(@"> pick Adam Fight! \S+\n  queued: \S*Action:Fight! on", output);
            Assert.Contains("event kFought (Adam)", output);
            Assert.Contains("event kFought (" + stranger + ")", output);
            Assert.DoesNotContain("rror", output);
        }

        // At the Neighbours' (08:27: Dan has let Adam in, Finn is still a stranger; by 08:30 Adam talks with the Mosses), a
        // greeting that its test now gates is no longer offered to Finn: Greet New Identity (TestGreetNewIdentity: Adam has
        // no new identity) and Give Designation (TestGiveDesignation: Adam is no bot); Greet Friendly still is, and Adam
        // greets him with it.
        [Fact]
        public void AGreetingItsTestRefusesIsNotOfferedToAStranger()
        {
            string output = Game.Play(0f, "pick Adam VisitLot Neighbours", "run 0.45", "pick Adam GreetNewIdentity Finn",
                "pick Adam GiveDesignation Finn", "pick Adam GreetFriendly Finn", "run 0.3");
            Assert.Matches(@"> pick Adam GreetNewIdentity Finn\n  not in the menu; it offers: [^\n]*Action:GreetFriendly", output);
            Assert.Matches(@"> pick Adam GiveDesignation Finn\n  not in the menu", output);
            Assert.Matches(@"> pick Adam GreetFriendly Finn\n  queued: \S*Action:GreetFriendly on Finn", output);
        }

        // At the Neighbours' (08:27, let in by Dan, before Adam talks with the Mosses), on land, with no megaphone, robot or
        // descendant, Adam's menu on Finn, a stranger, offers none of the greetings gated by their rows' tests
        // (UnderwaterSocialProcTest, TestLoudIntro, TestIsActorRobot, IsFutureDescendant), and still the ordinary ones.
        [Fact]
        public void AStrangersMenuOnLandOffersOnlyTheOrdinaryGreetings()
        {
            string output = Game.Play(0f, "pick Adam VisitLot Neighbours", "run 0.45", "pick Adam Menu Finn", "run 0.1");
            string menu = System.Text.RegularExpressions.Regex.Match(output, @"> pick Adam Menu Finn\n  not in the menu; it offers: [^\n]*").Value;
            Assert.Contains("Action:GreetFriendly", menu);
            Assert.Contains("Action:GreetInsulting", menu);
            foreach (string greeting in new[] { "ScubaGreet", "ReallyLoudIntroduction", "FriendlyServoGreet", "LongLostDescendantGreeting" })
            {
                Assert.DoesNotContain("Action:" + greeting, menu);
            }
            Assert.DoesNotContain("Script error", output);
        }
    }
}
