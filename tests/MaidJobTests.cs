using Xunit;

namespace Start.Tests
{
    // The maid, as a player plays it (Game.Play).
    public class MaidJobTests
    {
        // A trash pile indoors, a trash can, and a bed Adam has slept in and got up from; Cleo calls the maid on her phone:
        // six hours later the maid has emptied the trash and made the bed, and gone home.
        [Fact]
        public void TheMaidEmptiesTheTrashAndMakesTheBed()
        {
            string output = Game.Play(0, "buy TrashcanIndoor 18 18", "buy Bed 22 18", "buy TrashPile 23 21",
                "pick Adam BedSleep Bed", "run 1", "cancel Adam", "answer Maid", "answer cancel",
                "pick Cleo CallServices PhoneCell", "run 6", "pick Adam DisposeTrash TrashPile", "pick Adam MakeBed Bed");
            Assert.Contains("notice: Gameplay/Services/ServiceDone:NPC", output);
            Assert.Contains("> pick Adam DisposeTrash TrashPile\n  no target TrashPile", output);
            Assert.Contains("refused: Sims3.Gameplay.Objects.Beds.Bed+MakeBed+Definition", output);
        }
    }
}
