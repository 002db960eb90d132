using System.Collections.Generic;
using Xunit;

namespace Start.Tests
{
    // The socials' own tests and callbacks, named by their rows of SocialData_Base.xml (Game.Play, from seed 1).
    public class SocialCallbackJobTests
    {
        // Adam, made mean-spirited and hot-headed, insults a stranger the sim finder sends until she dislikes him: Fight!,
        // refused by its test (TestFight) while she does not, is offered then, and its after-callback (AfterFight) ends
        // the fight with its result for both (kFought). Re-seeded with seed 2 after the boot (the stranger made: Photographer's
        // Eye, Bot Fan, Irresistible, Flirty, Snob): under seed 1 the one made (Evil, Bot Fan, Daredevil, Artistic) never came
        // to dislike him in the 35 rounds.
        [Fact]
        public void AdamFightsAStrangerHeInsultedAndTheFightEndsWithItsResult()
        {
            string stranger = "Gameplay/SimNames/FemaleName:Name0";
            List<string> actions = new List<string> { "seed 2", "traits Adam MeanSpirited HotHeaded Athletic Virtuoso NaturalCook",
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

        // At the Neighbours' (08:26: Adam is on their lot, at the door, and Finn is still a stranger; Dan lets him in at 08:27
        // and Finn meets him at once), a greeting that its test now gates is no longer offered to Finn: Greet New Identity (TestGreetNewIdentity: Adam has
        // no new identity) and Give Designation (TestGiveDesignation: Adam is no bot); Greet Friendly still is, and Adam
        // greets him with it.
        [Fact]
        public void AGreetingItsTestRefusesIsNotOfferedToAStranger()
        {
            string output = Game.Play(0f, "pick Adam VisitLot Neighbours", "run 0.43", "pick Adam GreetNewIdentity Finn",
                "pick Adam GiveDesignation Finn", "pick Adam GreetFriendly Finn", "run 0.3");
            Assert.Matches(@"> pick Adam GreetNewIdentity Finn\n  not in the menu; it offers: [^\n]*Action:GreetFriendly", output);
            Assert.Matches(@"> pick Adam GiveDesignation Finn\n  not in the menu", output);
            Assert.Matches(@"> pick Adam GreetFriendly Finn\n  queued: \S*Action:GreetFriendly on Finn", output);
        }

        // At the Neighbours' (08:26, at their door, before Dan lets Adam in and Finn meets him at 08:27), on land, with no megaphone, robot or
        // descendant, Adam's menu on Finn, a stranger, offers none of the greetings gated by their rows' tests
        // (UnderwaterSocialProcTest, TestLoudIntro, TestIsActorRobot, IsFutureDescendant), and still the ordinary ones.
        [Fact]
        public void AStrangersMenuOnLandOffersOnlyTheOrdinaryGreetings()
        {
            string output = Game.Play(0f, "pick Adam VisitLot Neighbours", "run 0.43", "pick Adam Menu Finn", "run 0.1");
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
