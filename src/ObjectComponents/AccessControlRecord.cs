/*
 * Persisted entry granting or denying interaction types to one sim description id; the disabling
 * component matches id 0 to every sim and lets Deny override Allow.
 */
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
    [Persistable]
    public class AccessControlRecord
    {
        public ulong SimDescriptionId;
        public InteractionsDisabledType Allow;
        public InteractionsDisabledType Deny;

        public AccessControlRecord()
        { }
        public AccessControlRecord(SimDescription simDescription)
        {
            SimDescriptionId = simDescription.SimDescriptionId;
        }
    }
}
