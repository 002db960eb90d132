// Stand-in for the engine UI's job performance factor line of the career panel.
namespace Sims3.UI.Hud
{
    public class PerfFactor
    {
        public string mName;
        public float mValue;
    }
}
