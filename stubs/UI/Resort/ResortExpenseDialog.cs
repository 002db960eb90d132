// Stand-in for the engine UI's resort expense panel: its expense kinds, and whether it is switched away while CAS edits staff.
namespace Sims3.UI.Resort
{
    public static class ResortExpenseDialog
    {
        public enum ExpenseType
        {
            None,
            Object,
            ObjectWithEmployee,
            Employee,
            Maintenance
        }

        public static bool InCAS { get; private set; }
        public static int RefreshCount { get; private set; }

        public static void SwitchToCAS()
        {
            InCAS = true;
        }

        public static void SwitchFromCAS()
        {
            InCAS = false;
        }

        public static void RefreshGrid()
        {
            RefreshCount++;
        }
    }
}
