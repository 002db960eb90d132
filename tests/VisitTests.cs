using Xunit;

namespace Start.Tests
{
    // Visits and the socials they lead to, from the start.
    public class VisitTests
    {
        // In the evening Adam visits the Mosses: a resident lets him in, so on their lot Adam may chat with Dan.
        [Fact]
        public void AdamVisitsTheMossesAndChatsWithDan()
        {
            string output = Game.Play(0, "run 10", "pick Adam VisitLot Neighbours", "run 1", "pick Adam Chat Dan", "run 1");
            Assert.Matches(@"event kVisitLot \(Adam\)[\s\S]*> pick Adam Chat Dan\s+(wish offered[^\n]*\s+)?queued: \S*Action:Chat on Dan", output);
        }

        // Re-seeded with seed 4 (with seed 1 Monday's full moon leaves Dan, made a werewolf by story progression, changed
        // till sunrise, and Adam meets only Eve; with seed 3, since the socials name their own tests, Adam meets Dan at 05:00
        // but gains no celebrity points). At 1:00 story progression makes the Mosses celebrities. The player feeds the family in the evening (a pemmican at
        // each one's feet, so that Adam's is not taken by another), sends Adam to a bed bought then (he eats and sleeps in it
        // till 03:00) and at 05:00 (before, it is too late to visit) has him visit them: Dan lets him in, they
        // meet, and Adam gains celebrity points from his new acquaintance with a celebrity. The visit's pick may follow a wish
        // offered, as the chat's in the first visit test.
        [Fact]
        public void AdamMeetsACelebrityAndGainsCelebrityPoints()
        {
            string output = Game.Play(0, "seed 4", "run 12", "buy Pemmican Adam", "buy Pemmican Beth", "buy Pemmican Cleo", "pick Adam EatMorsel Pemmican",
                "buy Bed 20 14", "pick Adam BedSleep Bed", "run 9", "pick Adam VisitLot Neighbours", "run 1");
            Assert.Matches(@"> pick Adam VisitLot Neighbours\s+(wish offered[^\n]*\s+)?queued[\s\S]*event kMetSim \(Dan\)", output);
            Assert.Matches(@"> pick Adam VisitLot Neighbours\s+(wish offered[^\n]*\s+)?queued[\s\S]*event kGainCelebrityPoints \(Adam\)", output);
        }

        // Re-seeded with seed 10 (with seed 1, since the full moon draws at moonrise, Dan's menu offers Adam no
        // celebrity's greeting at 05:00; with seeds 2 and 6, since the socials name their own tests and conversations
        // speak real socials, story progression's draws leave Dan's menu offering Adam only the ordinary greetings;
        // with seed 8, since the social commodity changes are interpolated and story progression's demographic weights
        // differ, Adam is still in a prank with Beth at 05:00 and, on the Mosses' lot by 06:00, meets Eve and Finn but
        // does not greet Dan). Adam, who socializes all Monday without eating, is given the pemmican at 21:00 (he eats
        // it) and is sent to one of three beds bought then, where he sleeps till 03:00. At 05:00 (before, it is too
        // late to visit) he visits the Mosses, Dan a celebrity since 1:00, and, while Adam has not met Dan and Dan's
        // menu offers him the celebrity's greeting and no chat, the player queues the greeting behind the visit. Dan is
        // no more than a level above him and accepts: he is impressed (his notice), and now his menu offers Adam a
        // chat.
        [Fact]
        public void AdamGreetsACelebrityWhoIsImpressedAndChatsWithHim()
        {
            string output = Game.Play(0, "seed 10", "run 13", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "buy Bed 18 14",
                "buy Bed 22 14", "buy Bed 26 14", "pick Adam BedSleep Bed", "run 8", "pick Adam VisitLot Neighbours",
                "pick Adam GreetCelebrity Dan", "run 1", "pick Adam Chat Dan");
            Assert.Matches(@"event kImpressedCelebritySim \(Adam\)", output);
            Assert.Contains("notice: Gameplay/Excel/Notifications/Notifications:CelebrityGreetAccepted", output);
            Assert.Matches(@"> pick Adam Chat Dan\s+(wish offered[^\n]*\s+)?queued", output);
        }

        // Beth visits the town square with Adam, picked in the sim picker: he walks along, and on the lot the two make a
        // group (kGroupingWithSim, in the report after the walk), which Adam's End Group then ends.
        [Fact]
        public void AVisitWithACompanionEndsWithBothInAGroupOnTheLot()
        {
            string output = Game.Play(0, "answer Adam Hale", "pick Beth VisitCommunityLotWith TownSquare", "run 0.5", "pick Adam DisbandGroup", "run 0.1");
            Assert.Matches(@"> pick Adam DisbandGroup\s+(wish offered[^\n]*\s+)*queued: DisbandGroup[^\n]*\s+notice: \S*GroupingSituation:NeutralExit", output);
            Assert.Matches(@"event kGroupingWithSim \(Adam\)\s+event kGroupingWithSim \(Beth\)", output);
        }

        // Beth rubs a genie lamp; as soon as the genie is out, before the household draws it into a conversation, she picks
        // a wish from it (the player's choice, answered before the pick): the wish for a fortune is granted.
        [Fact]
        public void TheGenieGrantsItsSummonersWish()
        {
            string output = Game.Play(0, "buy GenieLamp 22 16", "pick Beth RubLamp GenieLamp", "run 0.2", "answer 1", "pick Beth MakeWish Gameplay/SimNames/FemaleName:Name0", "answer 1", "pick Beth MakeWish Gameplay/SimNames/MaleName:Name0", "run 2");
            Assert.Contains("dialog: GenieWishSelection (accepted)", output);
            Assert.Contains("notice: Gameplay/Objects/Rewards/GenieLamp:GenieGrantedWishTNS", output);
            Assert.Contains("funds: 30000", output);
        }
    }
}
