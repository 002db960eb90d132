// Stand-in for the engine UI's bin entry for one sim of a household: name, age and species as the bin shows them.
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.UI.GameEntry
{
    /// <summary>
    /// Copies a sim's names, age, species and sex into read-only fields; the second constructor
    /// splits one combined flag value with the age and species masks.
    /// </summary>
    public class UISimInfo
    {
        public readonly ulong ContentId;
        public readonly int Index;
        public readonly string FirstName;
        public readonly string LastName;
        public readonly CASAgeGenderFlags Age;
        public readonly CASAgeGenderFlags Species;
        public readonly bool IsFemale;
        public readonly bool IsRobot;
        public readonly ulong SimDescriptionId;

        public UISimInfo(IMiniSimDescription simDescription)
        {
            FirstName = simDescription.FirstName;
            LastName = simDescription.LastName;
            Age = simDescription.Age;
            Species = simDescription.Species;
            IsFemale = simDescription.IsFemale;
            IsRobot = simDescription.IsRobot;
            SimDescriptionId = simDescription.SimDescriptionId;
        }

        public UISimInfo(ulong contentId, int index, string firstName, string lastName, CASAgeGenderFlags age, bool isRobot)
        {
            ContentId = contentId;
            Index = index;
            FirstName = firstName;
            LastName = lastName;
            Age = age & CASAgeGenderFlags.AgeMask;
            Species = age & CASAgeGenderFlags.SpeciesMask;
            IsFemale = (age & CASAgeGenderFlags.Female) != 0;
            IsRobot = isRobot;
        }
    }
}
