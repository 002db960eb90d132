// Stand-in for the engine UI's vacation trip planner: the player's answer names the destination (its row or name) and,
// after it, the trip's days (else the shortest offered), then the first names of the household members who go along (else
// the planning sim goes alone); each goes at the destination's cost for the sim's days and the sim's own cost. The days
// offered go up to the stay that every traveller's visa for the destination allows, with the sim's own extra days. Days or
// a name the dialog doesn't offer, or a sim who can't travel, plan no trip. Unanswered, no trip is planned.
using System.Collections.Generic;

namespace Sims3.UI.CAS
{
    public class TripPlannerDialog : ModalDialog
    {
        public interface IDestinationInfo
        {
            string Image { get; }
            string Name { get; }
            string Description { get; }
            string ConfirmImage { get; }
            string ConfirmDescription { get; }
            int Index { get; }
            int MaxBaseDuration(int visaLevel);
            int BaseCost(int simDays);
        }

        public interface ISimTravelInfo
        {
            ISimDescription SimDescription { get; }
            int Cost { get; }
            int DurationModifier(int locationIndex);
            int VisaLevel(IDestinationInfo destInfo);
            string InvalidReason { get; }
        }

        public class Result
        {
            public IDestinationInfo Destination;
            public int Duration;
            public int Cost;
            public List<ISimDescription> Sims = new List<ISimDescription>();
        }

        public readonly List<IDestinationInfo> Destinations;
        public readonly List<int> Durations;
        public readonly List<ISimTravelInfo> OtherSims;
        public readonly ISimTravelInfo InitialSim;
        private Result mResult;

        public TripPlannerDialog(List<IDestinationInfo> destinations, List<int> durations, List<ISimTravelInfo> otherSims, ISimTravelInfo initialSim)
            : base("TripPlanner", 1, true, PauseMode.PauseSimulator, null)
        {
            Destinations = destinations;
            Durations = durations;
            OtherSims = otherSims;
            InitialSim = initialSim;
            OkayID = 1;
            CancelID = 2;
        }

        public Result Choice { get; set; }

        protected override uint Answer(string answer)
        {
            string[] words = answer.Split(' ');
            int row = Row(words[0], Destinations.Count, delegate(int i) { return Destinations[i].Name; });
            int days = Durations.Count > 0 ? Durations[0] : 0;
            if (row < 0 || InitialSim == null || (words.Length > 1 && (!int.TryParse(words[1], out days) || !Durations.Contains(days))) || !Allows(InitialSim, Destinations[row], days))
            {
                return CancelID;
            }
            Choice = new Result();
            Choice.Destination = Destinations[row];
            Choice.Duration = days;
            Choice.Sims.Add(InitialSim.SimDescription);
            Choice.Cost = InitialSim.Cost;
            // The household members named after the days go along: each one the dialog offers, and that may travel.
            for (int i = 2; i < words.Length; i++)
            {
                string name = words[i];
                ISimTravelInfo other = OtherSims.Find(delegate(ISimTravelInfo sim) { return string.Equals(sim.SimDescription.FirstName, name, System.StringComparison.OrdinalIgnoreCase); });
                if (other != null && other.InvalidReason == null && !Choice.Sims.Contains(other.SimDescription) && Allows(other, Destinations[row], days))
                {
                    Choice.Sims.Add(other.SimDescription);
                    Choice.Cost += other.Cost;
                }
                else if (!string.Equals(InitialSim.SimDescription.FirstName, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    return CancelID;
                }
            }
            Choice.Cost += Destinations[row].BaseCost(days * Choice.Sims.Count);
            return OkayID;
        }

        // The longest stay the sim's visa for the destination allows, with the sim's own extra days there.
        private static bool Allows(ISimTravelInfo sim, IDestinationInfo destination, int days)
        {
            return days <= destination.MaxBaseDuration(sim.VisaLevel(destination)) + sim.DurationModifier(destination.Index);
        }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? Choice : null;
            return true;
        }

        public static Result Show(List<IDestinationInfo> destinations, List<int> durations, List<ISimTravelInfo> otherSims, ISimTravelInfo initialSim)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            TripPlannerDialog dialog = new TripPlannerDialog(destinations, durations, otherSims, initialSim);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
