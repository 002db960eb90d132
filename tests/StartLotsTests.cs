using Xunit;

namespace Start.Tests
{
    // The start's lots and the player's part, from the start: pickers, edit town's merge,
    // the overwrite question, a dialog left open and the refusals.
    public class StartLotsTests
    {
        // One game of the player's part: an unknown speed and a sim not in the world are refused; a picker answered with no
        // row queues nothing; a save under a name already saved asks to overwrite, and on no asks for another name; an
        // enrolment whose confirmation is cancelled takes the next answer, which ends the call; a household placed onto the
        // neighbours' lot merges only on yes, and nothing is paid for the lot.
        [Fact]
        public void RefusalsPickerOverwriteEnrolmentAndMergeTakeThePlayersAnswers()
        {
            string output = Game.Play(0, "speed Slow", "pick Zed Chat Adam",
                "buy HackySackObject 28 18", "answer Nobody", "pick Beth PlayHackyWith HackySackObject",
                "answer Elm Street", "save", "answer Elm Street", "answer no", "answer Oak Street", "save",
                "answer ok", "answer Communications", "answer no", "answer cancel", "pick Beth CallEnrollInUniversity PhoneCell", "run 0.3",
                "pick Beth VisitCommunityLot TownSquare",
                "mode cas", "casadd Elder Female", "casname Ruth Park", "casdone", "answer 2", "mode edittown",
                "answer no", "place Park Neighbours", "answer yes", "place Park Neighbours");
            Assert.Contains("> speed Slow\n  no speed Slow", output);
            Assert.Contains("> pick Zed Chat Adam\n  no sim named Zed in the world", output);
            Assert.Contains("picked: nothing\n  not queued: nothing picked", output);
            Assert.Contains("dialog: StringInputDialog (accepted)\n  dialog: AcceptCancelDialog (cancelled)\n  dialog: StringInputDialog (accepted)", output);
            Assert.Matches(@"dialog: Enrollment \(cancelled\)[\s\S]*VisitNamedLot on TownSquare; queue: 1\n", output);
            Assert.Matches(@"placed: HouseholdMerged, Moss home on Neighbours, funds 20000\n(  [^\n]*Moss[^\n]*\n){3}  dialog: PlayFlowConfirmMergePetHousehold \(cancelled\)", output);
            Assert.Matches(@"placed: HouseholdMerged, Moss home on Neighbours, funds 40000\n[\s\S]*Ruth Park \(Elder Female[^\n]*on Neighbours", output);
            Assert.DoesNotContain("failed:", output);
        }
    }
}
