/*
 * Builds gameplay pieces directly, with no running game, and checks their arithmetic: the motive
 * bar's capped easing toward its value, the satisfaction curve's lookup of x for a y, skill levels
 * from points, and which afterschool activities are for children or teens. Each test makes its own
 * objects; the class shares a named xUnit collection, so the tests in it run one at a time.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using Xunit;

namespace Sims3.Gameplay.Tests
{
    [Collection("One game: Sims3.Gameplay.Tests.SimSystemsTests")]
    public class SimSystemsTests
    {
        [Fact]
        public void MotiveBarMovesTowardValueAtCappedRateThenSnaps()
        {
            // The displayed bar starts at 0 here, so the first step from 0 toward 80 is capped at
            // 50.
            var motive = new Motive();
            motive.Value = 80f;
            motive.UpdateMotiveLerp(1f);          // 50 per sim minute
            Assert.Equal(50f, motive.UIValue);
            motive.UpdateMotiveLerp(1f);          // remaining 30 is within the step
            Assert.Equal(80f, motive.UIValue);
            // From a bar at 80, the 100 gap down to -20 is more than one step, so it moves only
            // 50, to 30.
            motive.Value = -20f;
            motive.UpdateMotiveLerp(1f);
            Assert.Equal(30f, motive.UIValue);
        }

        [Fact]
        public void SatisfactionCurveFindsCrossingNearestHintOrClosestPoint()
        {
            // Points (0,0), (10,100), (20,0) give one rising and one falling segment; each call
            // passes a hinted x and the wanted y.
            var curve = new MotiveSatisfactionCurve(new[] { 0f, 10f, 20f }, new[] { 0f, 100f, 0f });
            Assert.Equal(5f, curve.TrySetXToValueForY(2f, 50f));    // rising crossing
            Assert.Equal(10f, curve.TrySetXToValueForY(12f, 150f)); // out of range: nearest y
            // Falling segments are not crossings, so the rising one wins even far from the hint.
            Assert.Equal(5f, curve.TrySetXToValueForY(18f, 50f));
        }

        [Fact]
        public void SkillPointsRaiseLevelPastEachThresholdAndStopAtMax()
        {
            var skill = new Skill(SkillNames.Logic);
            // The thresholds are running totals: 10 points reach level 1, 30 reach level 2, and 60
            // reach level 3, the cap.
            skill.NonPersistableData = new Skill.NonPersistableSkillData
            {
                Name = "Logic", MaxSkillLevel = 3, PointsForNextLevel = new[] { 10, 30, 60 },
                LevelUpStrings = new[] { "", "", "", "" }
            };
            skill.SkillOwner = new SimDescription((SimOutfit)null);
            Assert.True(skill.AddPoints(35f, true, false));   // crosses 10 and 30 in one gain
            Assert.Equal(2, skill.SkillLevel);
            // The total is now 135, past 60, so the level stops at MaxSkillLevel 3.
            Assert.True(skill.AddPoints(100f, true, false));
            Assert.Equal(3, skill.SkillLevel);
            Assert.False(skill.AddPoints(1f, true, false));   // no gain at max level
        }

        [Fact]
        public void OnlyBalletAndScoutsAreChildActivities()
        {
            Assert.True(AfterschoolActivity.IsChildActivity(AfterschoolActivityType.Ballet));
            Assert.True(AfterschoolActivity.IsChildActivity(AfterschoolActivityType.Scouts));
            Assert.True(AfterschoolActivity.IsTeenActivity(AfterschoolActivityType.DramaClub));
            Assert.False(AfterschoolActivity.IsChildActivity(AfterschoolActivityType.SportsClub));
        }
    }
}
