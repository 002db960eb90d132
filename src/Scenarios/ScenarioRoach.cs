namespace Sims3.Gameplay.Scenarios
{
    // A spot of cockroaches left by a scenario or a run-down resort.
    public class ScenarioRoach : ScenarioInsect
    {
        protected override string VfxName
        {
            get { return "ep1CockroachSwarm"; }
        }
    }
}
