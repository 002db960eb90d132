using System.IO;
using System.Text.RegularExpressions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Xunit;

namespace Start.Tests
{
    // The objects a player buys and the phone every sim carries, each used from the start as a player would.
    [Collection("One game: Start.Tests.ObjectTests")]
    public class ObjectTests
    {
        private static Sim Find(string name)
        {
            foreach (Sim sim in Sims3.Gameplay.Queries.GetObjects<Sim>())
            {
                if (sim.SimDescription.FirstName == name)
                {
                    return sim;
                }
            }
            return null;
        }

        // A bought couch: one sim, a couch potato (a light sleeper would wake at the others' socials), naps on it and falls
        // asleep, another sits beside her (a fresh game: in the shared one, sims left alone nap on the couch too; the napper
        // goes first, since a tired sitter may take the couch for a nap himself).
        [Fact]
        public void SimsSitAndNapOnABoughtCouch()
        {
            string output = Game.Play(0, "traits Beth CouchPotato", "buy Couch", "pick Beth Nap Couch", "run 0.1", "pick Adam Sit Couch", "run 1");
            Assert.Contains("queued: Gameplay/Objects/Seating/Couch:Sit on Couch", output);
            Assert.Contains("doing: Gameplay/Abstracts/ScriptObject/Nap:InteractionName", output);
            Assert.Contains("event kSimFellAsleep (Beth)", output);
        }

        // A bought bed: the sim sent to bed falls asleep there and its energy rises hour by hour. A sim starts the game with
        // energy drawn between 50 and 100 and a rested sleeper wakes once his energy is full, so Adam is up four hours
        // first (some 33 energy less) and the player stops what he is doing before sending him to bed.
        [Fact]
        public void SimSleepsInABoughtBed()
        {
            string output = Game.Play(0, "run 4", "buy Bed", "cancel Adam", "pick Adam BedSleep Bed", "run 2");
            Assert.Contains("doing: Gameplay/Objects/Beds/BedSleep", output);
            Assert.Contains("event kSimFellAsleep (Adam)", output);
            int sentToBed = output.IndexOf("> pick Adam BedSleep Bed");
            MatchCollection before = Regex.Matches(output.Substring(0, sentToBed), "Adam Hale +hunger +\\S+ energy +(\\S+)");
            MatchCollection after = Regex.Matches(output.Substring(sentToBed), "Adam Hale +hunger +\\S+ energy +(\\S+)");
            Assert.True(float.Parse(after[after.Count - 1].Groups[1].Value) > float.Parse(before[before.Count - 1].Groups[1].Value) + 20f);
        }

        // A bought bookshelf comes stocked with the books of the book table, and a sim reads one of them to the end.
        [Fact]
        public void SimReadsABookFromABoughtBookshelf()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            Host.Start.Play(new string[] { "buy BookshelfBasic" });
            BookshelfBasic shelf = Sims3.Gameplay.Queries.GetObjects<BookshelfBasic>()[0];
            Assert.Equal(3, shelf.Inventory.FindAll<BookGeneral>(false).Count);
            // In the shared game Beth may come here starving and worn out from the earlier tests, and busy: the player
            // fills her needs and stops what she is doing, so that she goes to the shelf at once and reads to the end
            // (a book takes her some three hours, after any talk she is in; six are run). The others are left as they are: bored, they read the shelf's other two
            // books rather than draw her away into their talk.
            Sim beth = Find("Beth");
            beth.Motives.MaxEverything();
            beth.InteractionQueue.CancelAllInteractions();
            Host.Start.Play(new string[] { "pick Beth Bookshelf_ReadSomething BookshelfBasic", "run 6" });
            Assert.Contains("event kFinishedBook (Beth)", output.ToString());
        }

        // Each sim carries the phone the game gives it; from it the player opens the services window and throws a party,
        // whose host is told to prepare.
        [Fact]
        public void PhoneOpensTheServicesWindowAndThrowsAParty()
        {
            StringWriter output = new StringWriter();
            Host.Start.Boot(output);
            Sim beth = Find("Beth");
            PhoneCell phone = beth.Inventory.Find<IPhoneCell>() as PhoneCell;
            Assert.NotNull(phone);
            // The player stops what she is doing, clicks the phone in her inventory and picks each call.
            beth.InteractionQueue.CancelAllInteractions();
            beth.InteractionQueue.Add(PhoneCell.CallServices.Singleton.CreateInstance(phone, beth, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
            Host.Start.Play(new string[] { "run 1" });
            Assert.Equal(beth.ObjectId, Sims3.UI.ServicesController.LastSim);

            beth.InteractionQueue.Add(PhoneCell.CallThrowParty.Singleton.CreateInstance(phone, beth, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
            Host.Start.Play(new string[] { "run 3" });
            Assert.NotNull(beth.GetSituationOfType<HouseParty>());
            Assert.Contains("HouseParty:GoPrepare", output.ToString());
        }
    }
}
