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
            string output = Game.Play(0, "run 10", "pick Adam Visit Neighbours", "run 1", "pick Adam Chat Dan", "run 1");
            Assert.Matches(@"event kVisitLot \(Adam\)[\s\S]*> pick Adam Chat Dan\s+(wish offered[^\n]*\s+)?queued: \S*Action:Chat on Dan", output);
        }

        // At 1:00 story progression makes the Mosses celebrities. The player feeds Adam in the evening and at 05:00 (a visit
        // before then is too late) has him visit them: Dan lets him in, they meet, and Adam gains celebrity points from his
        // new acquaintance with a celebrity.
        [Fact]
        public void AdamMeetsACelebrityAndGainsCelebrityPoints()
        {
            string output = Game.Play(0, "run 12", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 9", "pick Adam Visit Neighbours", "run 1");
            Assert.Matches(@"> pick Adam Visit Neighbours\s+queued[\s\S]*event kMetSim \(Dan\)", output);
            Assert.Matches(@"> pick Adam Visit Neighbours\s+queued[\s\S]*event kGainCelebrityPoints \(Adam\)", output);
        }

        // Beth rubs a genie lamp; once the genie is out she picks a wish from him (the player's choice, answered before
        // the pick): the wish for a fortune is granted.
        [Fact]
        public void TheGenieGrantsItsSummonersWish()
        {
            string output = Game.Play(0, "buy GenieLamp 22 16", "pick Beth Rub GenieLamp", "run 0.5", "answer 1", "pick Beth Wish Gameplay/SimNames/FemaleName:Name0", "answer 1", "pick Beth Wish Gameplay/SimNames/MaleName:Name0", "run 2");
            Assert.Contains("dialog: GenieWishSelection (accepted)", output);
            Assert.Contains("notice: Gameplay/Objects/Rewards/GenieLamp:GenieGrantedWishTNS", output);
            Assert.Contains("funds: 30000", output);
        }
    }
}
