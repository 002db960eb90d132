// Stand-in for the engine UI's resort expense panel: its expense kinds, and whether it is switched away while CAS edits staff.
using Sims3.SimIFace;

namespace Sims3.UI.Resort
{
    public static class ResortExpenseDialog
    {
        [System.Flags]
        public enum ExpenseType
        {
            None = 0,
            Employee = 1,
            Object = 2,
            ObjectWithEmployee = 3,
            Maintenance = 4
        }

        public class ExpenseData
        {
            public readonly string Name;
            public readonly ThumbnailKey Thumbnail;
            public readonly string TypeName;
            public readonly float Cost;
            public readonly bool IsActive;
            public readonly ObjectGuid ObjectId;
            public readonly ExpenseType TypeOfExpense;

            public ExpenseData(string name, ThumbnailKey thumbnail, string typeName, float cost, bool isActive, ObjectGuid objectId, ExpenseType typeOfExpense)
            {
                Name = name;
                Thumbnail = thumbnail;
                TypeName = typeName;
                Cost = cost;
                IsActive = isActive;
                ObjectId = objectId;
                TypeOfExpense = typeOfExpense;
            }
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
