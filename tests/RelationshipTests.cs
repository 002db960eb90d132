using System.IO;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using Xunit;

namespace Sims3.Gameplay.Tests
{
    // The long-term relationship states, driven by the LTR table of src/Socializing/Socializing.xml.
    [Collection("One game: Sims3.Gameplay.Tests.RelationshipTests")]
    public class RelationshipTests
    {
        static RelationshipTests()
        {
            // The start test may have loaded the social tuning already; a second load is not wanted.
            if (LTRData.Get(LongTermRelationshipTypes.Stranger) == null)
            {
                string dir = Path.Combine(Host.Start.FindSource(), "Socializing");
                foreach (string name in new[] { "Socializing", "SocializingActionAvailability" })
                {
                    Simulator.AddXmlResource(name, File.ReadAllText(Path.Combine(dir, name + ".xml")));
                }
                SocialManager.CreateSocialsTable();
            }
            // Romance asks the game states; with no start in this process a fresh one stands in, as in EventAndAlarmTests.
            if (Host.Start.Family == null)
            {
                new GameStates();
            }
        }

        static SimDescription Sim(CASAgeGenderFlags age, CASAgeGenderFlags species = CASAgeGenderFlags.Human)
        {
            return new SimDescription((SimOutfit)null) { Species = species, Age = age };
        }

        [Fact]
        public void LikingMovesThroughTheThresholdsAndIsClamped()
        {
            SimDescription a = Sim(CASAgeGenderFlags.Adult), b = Sim(CASAgeGenderFlags.Adult);
            Relationship rel = Relationship.Get(a, b, true);
            LongTermRelationship ltr = rel.LTR;
            Assert.Same(rel, Relationship.Get(b, a, false));
            Assert.Equal(LongTermRelationshipTypes.Stranger, ltr.CurrentLTR);

            // Positive thresholds are minimums: 14 is short of Friend (15); meeting makes them acquainted.
            ltr.UpdateLiking(14f);
            Assert.Equal(LongTermRelationshipTypes.Acquaintance, ltr.CurrentLTR);
            ltr.UpdateLiking(1f);
            Assert.Equal(LongTermRelationshipTypes.Friend, ltr.CurrentLTR);
            ltr.UpdateLiking(15f);
            Assert.Equal(LongTermRelationshipTypes.GoodFriend, ltr.CurrentLTR);
            ltr.UpdateLiking(20f);
            Assert.Equal(LongTermRelationshipTypes.BestFriend, ltr.CurrentLTR);

            ltr.UpdateLiking(60f);
            Assert.Equal(100f, ltr.Liking);
            Assert.Equal(60f, ltr.LastChange);
            // Negative thresholds are maximums: Disliked (-10) holds at -10, not at -9.
            ltr.UpdateLiking(-109f);
            Assert.Equal(LongTermRelationshipTypes.Acquaintance, ltr.CurrentLTR);
            ltr.UpdateLiking(-1f);
            Assert.Equal(LongTermRelationshipTypes.Disliked, ltr.CurrentLTR);
            ltr.UpdateLiking(-500f);
            Assert.Equal(-100f, ltr.Liking);
            Assert.Equal(100f, ltr.HighestLiking);
        }

        [Fact]
        public void EnemyNeedsTheBitAndLowLikingExceptForPets()
        {
            SimDescription a = Sim(CASAgeGenderFlags.Adult), b = Sim(CASAgeGenderFlags.Adult);
            LongTermRelationship ltr = Relationship.Get(a, b, true).LTR;
            ltr.UpdateLiking(-60f);
            Assert.Equal(LongTermRelationshipTypes.Disliked, ltr.CurrentLTR);
            ltr.AddInteractionBit(LongTermRelationship.InteractionBits.MakeEnemy);
            Assert.Equal(LongTermRelationshipTypes.Enemy, ltr.CurrentLTR);
            // Back to zero or above the enemy bit is dropped, so a new fall stops at Disliked.
            ltr.UpdateLiking(70f);
            Assert.False(ltr.HasInteractionBit(LongTermRelationship.InteractionBits.MakeEnemy));
            ltr.UpdateLiking(-70f);
            Assert.Equal(LongTermRelationshipTypes.Disliked, ltr.CurrentLTR);

            // A pair with a pet is Enemy below the pet threshold (-60) without the bit.
            LongTermRelationship pet = Relationship.Get(a, Sim(CASAgeGenderFlags.Adult, CASAgeGenderFlags.Cat), true).LTR;
            pet.SetLiking(-61f);
            Assert.Equal(LongTermRelationshipTypes.Enemy, pet.CurrentLTR);
        }

        [Fact]
        public void SpousesArePartnersUntilDivorcedAndChildrenCannotMarry()
        {
            SimDescription a = Sim(CASAgeGenderFlags.Adult), b = Sim(CASAgeGenderFlags.Adult);
            Relationship rel = Relationship.Get(a, b, true);
            rel.ForceChangeState(LongTermRelationshipTypes.Spouse);
            Assert.Equal(LongTermRelationshipTypes.Spouse, rel.LTR.CurrentLTR);
            Assert.Same(b, a.Partner);
            Assert.Same(a, b.Partner);
            Assert.True(a.IsMarried);

            // Marriage rests on the Marry bit, not on liking.
            rel.LTR.UpdateLiking(-200f);
            Assert.Equal(LongTermRelationshipTypes.Spouse, rel.LTR.CurrentLTR);
            Assert.Same(b, a.Partner);

            rel.ForceChangeState(LongTermRelationshipTypes.ExSpouse);
            Assert.Equal(LongTermRelationshipTypes.ExSpouse, rel.LTR.CurrentLTR);
            Assert.Null(a.Partner);
            Assert.Null(b.Partner);

            SimDescription child = Sim(CASAgeGenderFlags.Child);
            Relationship young = Relationship.Get(a, child, true);
            young.ForceChangeState(LongTermRelationshipTypes.Spouse);
            Assert.Equal(LongTermRelationshipTypes.Acquaintance, young.LTR.CurrentLTR);
            Assert.Null(child.Partner);
        }
    }
}
