using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Xunit;

namespace Start.Tests
{
    // The world's systems from the start: bills by mail, seasons with their weather and holidays, real estate, a trip abroad, university.
    public class WorldTests
    {
        [Fact]
        public void OverDaysTheWeatherChangesAHolidayComesAndTheSeasonTurns()
        {
            // The options menu makes each season two days long, the shortest it offers: the first one ends on the morning of
            // the third day. The first weather (6 to 18 hours) gives way to the next one drawn, which may be sunny again.
            string output = Game.Play(0f, "speed Triple", "seasons 2", "run 49");
            Assert.Contains("seasons: Summer", output);
            Assert.Contains("event kSummerHolidayStarted", output);
            Assert.Contains("season Fall, weather", output);
            Assert.Contains("event kSeasonTransition", output);
            Assert.Contains("event kWeatherStarted", output);
        }

        [Fact]
        public void AdamBuysTheLotForSaleAndAShareInTheGrocery()
        {
            // Adam walks to the grocery and buys a share, and buys the lot for sale (free, its cost is 0). The share's weekly
            // payout comes on Monday at nine, a week after a share bought on the first morning, so a short game doesn't show it.
            string output = Game.Play(0f, "run 0.1", "pick Adam InvestInRabbithole Grocery", "pick Adam PurchaseVenue ForSale", "run 2");
            // Two purchases: in one hour's report (x2) or in two.
            Assert.Matches("event kBoughtProperty \\(Adam\\)( x2|[^\\n]*\\n(.*\\n)*.*event kBoughtProperty \\(Adam\\))", output);
            Assert.Contains("funds: 15000", output);
            Assert.Contains("notice: Gameplay/Abstracts/RabbitHole/InvestInRabbithole:PartnerTNS", output);
        }

        [Fact]
        public void AdamPlansATripAbroadOnHisPhoneAndArrivesAtTheBaseCamp()
        {
            // The planner's first destination for three days, Adam alone: 300 a day and 70 for an adult. The time portal's
            // warning is accepted; he drives off, the world changes and the arrival puts him up at the base camp.
            string output = Game.Play(0f, "answer 1 3", "answer yes", "pick Adam CallPlanVacation PhoneCell", "run 2");
            Assert.Contains("funds: 19030", output);
            Assert.Contains("event kVacationTelemetryInfo", output);
            Assert.Contains("world China: household Hale: Adam at the base camp", output);
        }

        [Fact]
        public void AdamEnrollsAtUniversityOnHisPhoneMovesIntoTheDormAndAttendsAClass()
        {
            // The test-score notice, the enrollment dialog (Science for Adam, one course a day for a term at 100 a credit) and
            // its confirmation; he drives off, the world changes, and the university puts him up at the dorm. The dorm has no
            // food and its roommates starve (the first dies after 02:00, the rest stop to mourn), so at midnight he walks to the
            // town square, where none of them takes his pemmican first. Fed, he goes to Tuesday's course (the term's courses
            // start the day after enrolment, the last at 18:00; the run goes on to Tuesday evening, past the course's end).
            string output = Game.Play(0f, "answer ok", "answer Science", "answer yes", "pick Adam CallEnrollInUniversity PhoneCell", "run 16",
                "pick Adam VisitCommunityLot TownSquare", "run 1", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "run 20");
            Assert.Contains("dialog: Enrollment (accepted)", output);
            Assert.Contains("event kEnrolledInUniversity (Adam)", output);
            Assert.Contains("funds: 19900", output);
            Assert.Contains("world University: household Hale: Adam home on Dorm", output);
            Assert.Contains("event kAttendedUniversityClass (Adam)", output);
        }

        // Beth enrolls and moves into the dorm; the dorm's welcome party's invitation notice (its text names the host and Beth,
        // both sims) opens the invitation dialog, which takes the player's answer.
        [Fact]
        public void TheDormsPartyInvitationOpensItsDialog()
        {
            string output = Game.Play("-tutorialIntro:off", 0f, "seed 7311", "answer ok", "answer Technology", "answer yes",
                "pick Beth CallEnrollInUniversity PhoneCell", "run 10", "answer yes", "notice NpcPartyInvitation", "run 0.1");
            Assert.Contains("dialog: NpcPartyInvitationDialog (accepted)", output);
            Assert.DoesNotContain("Script error", output);
        }

        [Fact]
        public void AdamsTermEndsAndHeComesHomeWithHisGrades()
        {
            // Enrolled as above and fed every nine hours (at the town square first, reached in a quarter hour before he heads back
            // to the dorm, which has no food; he passes out, exhausted,
            // and a meal picked while he is out is lost), Adam goes through
            // the week's term: his three classes, at the work-hard tone the player picks in each (in the seeded course they
            // give too little at the normal tone), raise his grade and he passes Friday's test; at its end (the seventh midnight)
            // his progress is committed, he walks to the moving van with his suitcase and the household is home again, with the
            // funds it came back with (what the term cost taken), where his degrees panel shows the term's credit (one course a
            // day for a week at a passing grade) and his grade (in the seeded course an A).
            // Re-seeded with seed 6 after the boot (under seed 2, since the social commodity changes are interpolated and story
            // progression's demographic weights differ, he stops eating from Saturday and dies on Sunday, before the term ends;
            // with the boot's startup draws the seed 3 course no longer passes the term: he is exhausted all week, misses
            // classes and fails; with seed 5 he starves). Since conversations speak real
            // socials and last, Adam is often talking when a meal is picked and never eats it (he starved on Thursday): before each
            // meal the player cancels his running social (or his SocializeWith), so he eats; the tone lands in his class on
            // Tuesday, Wednesday and Friday, and he ends the term with an A.
            List<string> actions = new List<string> { "seed 6", "answer ok", "answer Science", "answer yes", "pick Adam CallEnrollInUniversity PhoneCell", "run 16.7",
                "pick Adam VisitCommunityLot TownSquare", "run 0.25" };
            for (int i = 0; i < 20; i++)
            {
                actions.AddRange(new string[] { "cancel Adam SocialInteractionA", "cancel Adam SocializeWith", "buy Pemmican Adam", "pick Adam EatMorsel Pemmican", "tone Adam FunAcademic", "run 9" });
            }
            actions.Add("degrees Adam");
            string output = Game.Play(0f, actions.ToArray());
            Assert.Contains("event kCommittedDegreeProgress (Adam)", output);
            int home = output.IndexOf("world SunsetValley: household Hale: Adam home on Home, Beth home on Home, Cleo home on Home");
            Assert.True(home > 0, output);
            MatchCollection away = Regex.Matches(output.Substring(0, home), "funds: ([0-9]+)");
            Assert.Equal(away[away.Count - 1].Groups[1].Value, Regex.Match(output.Substring(home), "funds: ([0-9]+)").Groups[1].Value);
            Assert.Matches("degree Science: 1 of 48 credits, grade [A-D]", output);
        }
    }

    // The bills' test starts the game in this process.
    [Collection("One game: Start.Tests.WorldTests (bills)")]
    public class BillTests
    {
        // Runs the clock in steps until done, the Hales fed and rested between steps (the lot has no fridge or bed).
        private static bool RunUntil(float hours, System.Func<bool> done)
        {
            for (float ran = 0f; ran < hours && !done(); ran += 6f)
            {
                foreach (Sim sim in Host.Start.Family.AllActors)
                {
                    sim.Motives.MaxEverything();
                }
                Host.Start.Play(new string[] { "run 6" });
            }
            return done();
        }

        [Fact]
        public void BillsComeByMailOnTheirDaysAndPayingThemTakesTheFunds()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            // A Hale selected, as the midnight depreciation counts the selected sim's home (the tests before run with none).
            PlumbBob.ForceSelectActor(Host.Start.Family.AllActors[0]);
            // The mailbox at its catalogue price: the bill is a share of what the household's objects are worth.
            Host.Start.Play(new string[] { "buy Mailbox 1000" });
            Mailbox mailbox = Mailbox.GetMailboxOnLot(Host.Start.HomeLot);
            Mailbox bought = System.Array.Find(Sims3.Gameplay.Queries.GetObjects<Mailbox>(Host.Start.HomeLot), delegate (Mailbox box) { return box.Value == 1000; });
            Assert.True(RunUntil(96f, delegate { return mailbox.Inventory.AmountIn<Bill>() > 0; }), output.ToString());
            // Each midnight the household's objects lose value, so the bill is a share of a smaller worth.
            Assert.True(bought.Value < 1000);

            uint due = 0u;
            foreach (Bill bill in mailbox.Inventory.FindAll<Bill>(false))
            {
                due += bill.Amount;
            }
            Assert.True(due > 0u);
            int funds = Host.Start.Family.FamilyFunds;
            Host.Start.Play(new string[] { "pick Adam PayAllBills Mailbox", "run 1" });
            Assert.Equal(0, mailbox.Inventory.AmountIn<Bill>());
            Assert.Equal(funds - (int)due, Host.Start.Family.FamilyFunds);
        }
    }

    // The trip to the future leaves the game abroad, so its test starts the game in this process after all the others.
    [Collection("One game: Start.Tests.WorldTests (time traveler)")]
    public class TimeTravelerTests
    {
        // The household's trip to the future makes the time traveler, packed up at once; its body shape is in range.
        [Fact]
        public void TheTimeTravelerMadeInTheFutureHasABodyShapeInRange()
        {
            float weight = float.NaN, fitness = float.NaN;
            Host.Start.Boot(new StringWriter());
            EventTracker.AddListener(EventTypeId.kSimDescriptionDisposed, e =>
            {
                SimDescription traveler = ((SimDescriptionEvent)e).SimDescription;
                if (traveler.IsTimeTraveler)
                {
                    weight = traveler.Weight;
                    fitness = traveler.Fitness;
                }
                return ListenerAction.Keep;
            });
            Host.Start.Play(new string[] { "buy TimePortal 14 14", "answer yes", "pick Adam TravelToFuture TimePortal", "run 1" });
            PlumbBob.ForceSelectActor(null);
            Assert.InRange(weight, -1f, 1f);
            Assert.InRange(fitness, 0f, 1f);
        }
    }
}
