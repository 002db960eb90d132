using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Start.Tests
{
    // The data src/ ships for the jobs that read it, each played in a fresh game (Game.Play): moodlets that end and move the
    // mood (Buffs.xml), the tuning of reading and napping, a pet's energy (Motives.xml), skills, books and opportunities.
    public class DataTests
    {
        // A motive of SIM in each hourly report, in order.
        static List<float> Motive(string output, string sim, string motive)
        {
            List<float> values = new List<float>();
            foreach (Match match in Regex.Matches(output, sim + " Hale +[^\n]*" + motive + " +(-?[0-9.]+)"))
            {
                values.Add(float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
            }
            return values;
        }

        [Fact]
        public void SugarRushEndsAndFunFallsAgain()
        {
            string output = Game.Play(0, "buy CandyBar", "pick Adam EatCandyBar CandyBar", "run 6");
            string[] reports = output.Split("Adam Hale ");
            float funInRush = -1f;
            float lastFun = -1f;
            bool rushSeen = false;
            bool rushEnded = false;
            for (int i = 1; i < reports.Length; i++)
            {
                float fun = float.Parse(Regex.Match(reports[i], "fun +(-?[0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
                bool rush = Regex.IsMatch(reports[i], "Adam likes:[^\n]*moodlets:[^\n]* SugarRush");
                if (rush)
                {
                    rushSeen = true;
                    funInRush = fun;
                }
                else if (rushSeen)
                {
                    rushEnded = true;
                }
                lastFun = fun;
            }
            Assert.True(rushSeen);
            Assert.True(rushEnded);
            Assert.True(lastFun < funInRush);
        }

        [Fact]
        public void AGoodAndABadMoodletMoveTheMood()
        {
            // Adam's career shows his mood in the hourly report; a candy bar's sugar rush lifts it, and later, stir-crazy at
            // home, it falls. The other sims' socials may add moodlets of their own (each moves the mood by at most 10), so a
            // report counts when the moodlet's share is seen past them.
            string output = Game.Play(0, "traits Adam Workaholic Artistic GreenThumb", "pick Adam JoinCareerLawEnforcement PoliceStation",
                "pick Beth JoinCareerMedical Hospital", "run 1", "buy CandyBar", "pick Adam EatCandyBar CandyBar", "run 6");
            bool up = false;
            bool down = false;
            foreach (Match match in Regex.Matches(output, "Adam likes:[^\n]*moodlets:([^\n]*)\n  Adam works: [^\n]*mood (-?[0-9]+)\n"))
            {
                List<string> moodlets = new List<string>(match.Groups[1].Value.Split(' ', System.StringSplitOptions.RemoveEmptyEntries));
                int mood = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                int others = moodlets.Count - 1;
                up |= moodlets.Contains("SugarRush") && mood > -10 * others;
                down |= moodlets.Contains("StirCrazy") && mood < 10 * others;
            }
            Assert.True(up);
            Assert.True(down);
        }

        [Fact]
        public void AChildReadsAndNapsAndReadingRaisesFun()
        {
            string output = Game.Play(0, "buy BookshelfBasic 15 10", "buy Couch 14 16", "pick Cleo Bookshelf_ReadSomething BookshelfBasic",
                "pick Cleo Nap Couch", "pick Adam Bookshelf_ReadSomething BookshelfBasic", "run 4");
            Assert.Matches("Cleo Hale [^\n]*doing: Gameplay/Objects/ReadBook:Read", output);
            Assert.Matches("Cleo Hale [^\n]*doing: Gameplay/Abstracts/ScriptObject/Nap:InteractionName", output);
            List<float> cleo = Motive(output, "Cleo", "fun");
            Assert.True(cleo[1] > cleo[0]);
            Assert.Matches("Adam Hale [^\n]*doing: Gameplay/Objects/ReadBook:Read", output);
            List<float> adam = Motive(output, "Adam", "fun");
            Assert.True(adam[1] > adam[0]);
        }

        [Fact]
        public void AnAdoptedPetLiesDownAndSleeps()
        {
            // Pepper, adopted by phone, gets out of the social worker's car with her autonomy back; her energy falls, and
            // once tired (a cat's energy at 60) she lies down on the floor where she stands and sleeps there. She comes at
            // noon with 50 to 100 energy and loses 6 to 11 an hour, so nine hours see her tired even from full.
            string output = Game.Play(0, "run 3", "answer 1", "answer Pepper", "pick Cleo CallAdoptPet PhoneCell", "run 9");
            Assert.Contains("doing: Gameplay/Actors/Sim:SleepOnSurface", output);
            Assert.Contains("event kLieDown (Pepper)", output);
            Assert.Contains("event kSleepOn (Pepper)", output);
        }

        [Fact]
        public void ACookingBookReadGivesCooking()
        {
            // A new bookshelf stocks the Cooking skill book; the Cooking skill loads as its class (its sheet read), so
            // reading the book teaches it.
            string output = Game.Play(0, "buy BookshelfBasic 20 24", "answer Cooking1", "pick Cleo Bookshelf_Read BookshelfBasic", "run 2");
            Assert.Contains("picked: Gameplay/Excel/Books/BookSkill:Cooking1", output);
            Assert.Contains("notice: Gameplay/Excel/Skills/SkillList:CookingDescription", output);
        }

        [Fact]
        public void SkatingLevelsComeAtTheRowsPace()
        {
            // Two hours on the rink bring a few levels, not all ten.
            string output = Game.Play(0, "buy SkatingRinkRollerSmall 24 22", "pick Cleo Skate SkatingRinkRollerSmall", "run 2");
            Assert.Contains("SkillList:SkatingLevel3", output);
            Assert.DoesNotContain("SkillList:SkatingLevel6", output);
        }

        [Fact]
        public void AnEmployedSimGetsACareerOpportunityCall()
        {
            // Beth, in the medical career, is called with an opportunity of her career and accepts it. Each adult's call comes
            // at a random hour of the day (4:00 to 22:00, the next day when less than half an hour off): Beth's on Tuesday at
            // 13:00, at work; Adam's skill opportunity call comes first, and is accepted too.
            string output = Game.Play(0, "pick Beth JoinCareerMedical Hospital", "answer yes", "answer yes", "run 12", "buy Pemmican 14 56",
                "buy Pemmican 18 57", "pick Beth EatMorsel Pemmican", "pick Adam EatMorsel Pemmican", "run 18");
            Assert.Contains("event kOpportunityTracked (Beth)", output);
            Assert.Contains("dialog: OpportunityDialog (accepted)", output);
        }

        [Fact]
        public void AChildAtSchoolIsOfferedTheSchoolsOpportunity()
        {
            // Cleo, at school from Tuesday's 8:00 (a pemmican bought for each the evening before, Cleo sent to bed), is offered
            // her school's opportunity halfway through the school day, at 11:00, and accepts it; Adam's and Beth's opportunity
            // calls come first, in the evening and night, and are accepted too.
            string output = Game.Play(0, "run 12", "buy Bed", "buy Pemmican", "buy Pemmican", "buy Pemmican", "pick Adam EatMorsel Pemmican",
                "pick Beth EatMorsel Pemmican", "pick Cleo EatMorsel Pemmican", "pick Cleo BedSleep Bed", "answer yes", "answer yes",
                "answer yes", "run 15.1");
            Assert.Contains("event kOpportunityTracked (Cleo)", output);
        }

        [Fact]
        public void AMusicianStudyingMusicTheoryAtWorkGainsGuitar()
        {
            // Adam, in the music career, works his first shift on Tuesday at 9:00; the tone Study Music Theory trains Guitar,
            // which loads as its class with its song sheet: four hours of it at work (worn out, hungry and mourning Beth, who
            // starved by 09:00, her soul reaped at 08:00, he learns slowly: Guitar 1 at the 11:00 report, 2 at 13:00).
            // Seed 3: in seed 1's course his shift ends before 10:00, before Guitar 1; in seed 2's, now that conversations speak
            // real socials, he passes out at work before 10:00 and his shift ends so.
            string output = Game.Play(0, "seed 3", "pick Adam JoinCareerMusic Theatre", "run 12", "buy Pemmican 14 56", "buy Pemmican 18 57",
                "pick Adam EatMorsel Pemmican", "run 13", "tone Adam StudyMusic", "run 4");
            Assert.Contains("tone: StudyMusicTheoryTone", output);
            Assert.Matches("Adam skills: [^\n]*Guitar [1-9]", output);
        }

        [Fact]
        public void AnAdventureAbroadCompletedEarnsAVisaLevel()
        {
            // Adam, on a day's trip to China, takes the first adventure from a job board at the base camp (an expansion's
            // opportunity that names no world of its own) and completes it with a snack: the largest visa points reward,
            // what a visa level takes.
            string output = Game.Play(0, "answer 1 1", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 2",
                "buy PostBoxJobBoard Adam", "answer yes", "pick Adam CheckTheBoard PostBoxJobBoard", "run 1",
                "buy CandyBar Adam", "pick Adam EatCandyBar CandyBar", "run 2", "visa Adam");
            Assert.Contains("dialog: OpportunityDialog (accepted)", output);
            Assert.Contains("event kOpportunityCompleted (Adam)", output);
            Assert.Contains("event kVisaLevelChanged (Adam)", output);
            Assert.Contains("visa China: level 1, points 50", output);
        }

        [Fact]
        public void APetOnlyInteractionIsRefusedToAPerson()
        {
            string output = Game.Play(0, "buy TrashPile 13 13", "pick Adam PetDigThrough TrashPile");
            Assert.Contains("refused: Sims3.Gameplay.Objects.Miscellaneous.TrashPile+PetDigThrough+PetDigDefinition (Tuning_Age)", output);
        }
    }
}
