// Stand-in for the engine UI's CAS basics panel; the gameplay uses its name length limit.
namespace Sims3.UI.CAS
{
    public static class CASBasics
    {
        public static int MaxNameLength = 25;

        public static int GetMaxNameLength()
        {
            return MaxNameLength;
        }
    }
}
