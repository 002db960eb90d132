using Xunit;

namespace Start.Tests
{
    public class GenieJobTests
    {
        // Beth rubs a genie lamp and walks up to the genie the household talks to; she picks a wish while they talk (the
        // player's choice, answered before the pick): the genie leaves the conversation to come to her, and the wish for a
        // fortune is granted.
        [Fact]
        public void TheGenieGrantsTheWishOfASummonerInAConversation()
        {
            string output = Game.Play(0, "buy GenieLamp 22 16", "pick Beth RubLamp GenieLamp", "run 0.2",
                "pick Beth SocializeWith Gameplay/SimNames/FemaleName:Name0", "pick Beth SocializeWith Gameplay/SimNames/MaleName:Name0", "run 0.5",
                "answer 1", "pick Beth MakeWish Gameplay/SimNames/FemaleName:Name0", "answer 1", "pick Beth MakeWish Gameplay/SimNames/MaleName:Name0", "run 1");
            Assert.Contains("dialog: GenieWishSelection (accepted)", output);
            Assert.Contains("notice: Gameplay/Objects/Rewards/GenieLamp:GenieGrantedWishTNS", output);
            Assert.Contains("funds: 30000", output);
            Assert.DoesNotContain("Script error", output);
        }
    }
}
