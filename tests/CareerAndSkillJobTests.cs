using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // Skills, careers and school from the start, each job in a fresh game of its own (Game.Play, from seed 1).
    public class CareerAndSkillJobTests
    {
        // A new home bookshelf stocks the skill books of the book table; Adam reads the Logic book picked in the pie menu's
        // picker and levels up until the book's top level ends the read (the level-ups may fall in several hours' reports).
        [Fact]
        public void ASkillBookFromTheBookshelfTeachesItsSkillUpToItsTopLevel()
        {
            string output = Game.Play(0f, "buy BookshelfBasic", "answer Logic1", "pick Adam Bookshelf_Read BookshelfBasic", "run 3");
            Assert.Contains("picked: Gameplay/Excel/Books/BookSkill:Logic1", output);
            Assert.Contains("event kSkillLearnedSkill (Adam)", output);
            int levelUps = 0;
            foreach (Match levelUp in Regex.Matches(output, @"event kSkillLevelUp \(Adam\)(?: x(\d+))?"))
            {
                levelUps += levelUp.Groups[1].Success ? int.Parse(levelUp.Groups[1].Value) : 1;
            }
            Assert.True(levelUps >= 3);
            Assert.Contains("event kReadBook (Adam)", output);
        }

        // Adam skates laps of a small ice rink bought for the home lot and gains Skating skill level by level as he goes.
        [Fact]
        public void SkatingOnTheRinkTeachesSkating()
        {
            string output = Game.Play(0f, "buy SkatingRinkIceSmall", "pick Adam Skate SkatingRinkIceSmall", "run 1");
            Assert.Contains("event kSkatingOnIce (Adam)", output);
            Assert.Contains("event kSkillLevelUp (Adam)", output);
            Assert.Contains("SkillList:SkatingLevel2", output);
        }

        // Adam plays a hacky sack bought for the home lot: the play gives him the Athletic skill and practises it (the
        // play's Athletic output, through the commodity the skill table gives Athletic).
        [Fact]
        public void PlayingTheHackySackPractisesAthletic()
        {
            string output = Game.Play(0f, "buy HackySackObject 23 23", "pick Adam PlayHacky HackySackObject", "run 1");
            Assert.Matches("Adam Hale [^\n]*doing: Gameplay/Abstracts/ScriptObject/PlayHacky", output);
            Assert.Contains("event kPracticedSkill (Adam)", output);
            Assert.DoesNotContain("Script error", output);
        }

        // Adam plays the soccer ball's own play (PlaySoccer, the hacky sack's play under its own definition): its tuning row
        // gives Fun and practises Athletic as the hacky sack's does.
        [Fact]
        public void PlayingTheSoccerBallPractisesAthleticAndGivesFun()
        {
            string output = Game.Play(0f, "buy SoccerBallObject 26 16", "pick Adam PlaySoccer SoccerBallObject", "run 1");
            Assert.Matches(@"Adam Hale [^\n]*fun +(100|[5-9]\d)\.\d  happiness \d+  doing: [^\n]*PlaySoccer", output);
            Assert.Contains("event kPracticedSkill (Adam)", output);
        }

        // Cleo, enrolled at creation, is taken to school by the school day's alarm (the day of enrolment is no school day);
        // the family is fed on the first evening. She is looked at just after the 07:00 alarm sends her, as the way there
        // takes its minutes.
        [Fact]
        public void CleoGoesToSchoolOnASchoolDay()
        {
            string output = Game.Play(0f, "run 12", "buy Pemmican", "buy Pemmican", "buy Pemmican", "pick Adam EatMorsel Pemmican",
                "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "run 11.1", "run 5.9");
            // If her way there is short she is already attending at the first look, so the waiting step may not be seen.
            Assert.Contains("doing: Gameplay/Careers/WorkInRabbitHole:SchoolAttend", output);
        }

        // Cleo comes home from her first school day with homework in her inventory and, once she has come to from passing out
        // (exhausted: no sleep), does it from its pie menu, picked at 16:12 (since the boot's first draws moved, picked at 17:12
        // she passes out again before the homework). Beth chats with her through Monday, so that her social need, falling
        // from Tuesday's school, is not near its bottom, where it calls the social worker, before the homework. The family is
        // fed on the first evening: the player picks each to eat, and with food to spare on the lot, one whose pemmican
        // another ate first (any sim may eat food left there) eats another.
        [Fact]
        public void CleoComesHomeWithHomeworkAndDoesIt()
        {
            string output = Game.Play(0f, "pick Beth Chat Cleo", "run 3", "pick Beth Chat Cleo", "run 3", "pick Beth Chat Cleo", "run 3",
                "pick Beth Chat Cleo", "run 3", "buy Pemmican", "buy Pemmican", "buy Pemmican", "buy Pemmican", "buy Pemmican",
                "pick Cleo EatMorsel Pemmican", "pick Beth EatMorsel Pemmican", "pick Adam EatMorsel Pemmican", "run 20.2",
                "pick Cleo Homework Homework", "run 1");
            Assert.Contains("event kFinishedSchool (Cleo)", output);
            Assert.Contains("queued: Gameplay/Objects/Miscellaneous/Homework/DoHomework:InteractionName on Homework", output);
            Assert.Contains("event kDidHomework (Cleo)", output);
            Assert.DoesNotContain("SocialWorkerChildAbuseSituation:SimsTaken", output);
        }

        // Adam takes a job at the business office from its pie menu.
        [Fact]
        public void AdamJoinsACareerAtItsRabbitHole()
        {
            string output = Game.Play(0f, "pick Adam JoinCareerBusiness BusinessAndJournalism", "run 1.5");
            Assert.Contains("event kEnteredRabbithole (Adam)", output);
            Assert.Contains("event kEventCareerHired (Adam)", output);
        }

        // The player buys pemmican (a morsel, carried as the carry system's base carryable) and picks Adam to eat it: its
        // eater's hunger goes to its top. A hungry Beth or Cleo may reach it first while Adam ends a conversation or walks
        // there, as any sim may eat food left on the lot.
        [Fact]
        public void AHungrySimEatsTheFoodThePlayerBuys()
        {
            string output = Game.Play(0f, "run 3", "buy Pemmican", "pick Adam EatMorsel Pemmican", "run 2");
            Assert.Contains("queued: Gameplay/Abstracts/ScriptObject/EatMorsel:InteractionName on Pemmican", output);
            Assert.Matches(new Regex(@"== Monday 1[23]:00.*\n(  .*\n){0,2}  \w+ Hale +hunger +(9\d|100)\.\d"), output);
            Assert.DoesNotContain("Script error", output);
        }
    }

    // The work days' jobs, in classes of their own so that they run beside the others.
    public class CareerPayJobTests
    {
        // Adam, hired after Monday's start (so no shift of that day is missed), walks home and in the afternoon is given
        // pemmican (the hungry Beth and Cleo get pemmican of their own, as either may eat his; here Cleo eats first the one
        // he was sent to) and a bed bought then: he sleeps off his exhaustion through the evening (kept awake by the family's
        // chats through Monday night, he passed out on Tuesday morning through his meal and was too unhappy at work for the
        // work-hard tone). Fed on Tuesday morning, he goes to work on his first work day (the carpool) and is paid at the end
        // of the shift (the day's wage); the autonomy of the sims who leave their workplace and school that day goes on (GoHome
        // reads the venue table). At work the player picks the work-hard tone: his performance rises while he keeps it, though
        // his mood (stir-crazy, unwashed) scores below neutral and alone would lower it. Fed again and sent to bed for the
        // night, he is sent to work by the player on the next work day (a sim that comes after the start is turned away) and is
        // paid again.
        [Fact]
        public void AdamFedGoesToWorkAndIsPaid()
        {
            string output = Game.Play(0f, "run 2", "pick Adam JoinCareerBusiness BusinessAndJournalism", "run 6", "buy Pemmican Adam",
                "buy Pemmican", "buy Pemmican", "buy Bed", "pick Adam EatMorsel Pemmican", "pick Adam BedSleep Bed", "run 14.5",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 3",
                "tone Adam WorkHard", "run 8.5", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "pick Adam BedSleep Bed",
                "run 12.5", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 1",
                "pick Adam WorkInRabbitHole BusinessAndJournalism", "run 11");
            Assert.Contains("event kEventCareerHired (Adam)", output);
            Assert.Contains("doing: Gameplay/Careers/WorkInRabbitHole:WorkEndShiftStage", output);
            Assert.Contains("tone: WorkHardTone", output);
            Assert.Matches(@"Adam works: Business level 1, performance [1-9]\.\d", output);
            Assert.Equal(2, Regex.Matches(output, @"event kGotPaid \(Adam\)").Count);
            Assert.DoesNotContain("Script error", output);
        }
    }

    public class CareerPromotionJobTests
    {
        // Adam, a workaholic (the player's trait choice), works hard three days, fed each morning and evening and sent to
        // bed each night (a sim who never sleeps is exhausted, which lowers his mood and so his performance): his
        // performance reaches its top on Thursday and the end of that shift promotes him. (Seed 2: under seed 1 Beth, never
        // fed, starves at Tuesday 09:00 and the reaper's gathering keeps Adam from Tuesday's shift.)
        [Fact]
        public void AdamIsPromotedWhenHisPerformanceIsHighEnough()
        {
            string output = Game.Play(0f, "seed 2", "traits Adam Workaholic", "buy Bed", "pick Adam JoinCareerBusiness BusinessAndJournalism", "run 12",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "pick Adam BedSleep Bed", "run 11",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 2.5", "tone Adam WorkHard", "run 8.5",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "pick Adam BedSleep Bed", "run 13",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 2.5", "tone Adam WorkHard", "run 8.5",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "pick Adam BedSleep Bed", "run 13",
                "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 2.5", "tone Adam WorkHard", "run 8");
            Assert.Contains("event kEventCareerPromotion (Adam)", output);
            Assert.Contains("Adam works: Business level 2", output);
        }
    }
}
