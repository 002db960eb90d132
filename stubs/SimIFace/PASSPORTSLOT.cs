// Stand-in for the engine's passport slots and finish types: which online passport slot a request is about, and how a
// hosted passport visit ended.
namespace Sims3.SimIFace
{
    public enum PASSPORTSLOT
    {
        kPassportInvalidSlot = -1,
        PASSPORTSLOT_SEND = 0,
        PASSPORTSLOT_RECALL = 1,
        PASSPORTSLOT_3 = 2,
        PASSPORTTOWNSLOT = 3,
        kPassportComputerSlot = 4,
        kPassportComponentHolderSlot = 5
    }

    public enum PASSPORTFINISHTYPE
    {
        kPassportHostFinish = 0,
        kPassportHostDelete = 1,
        PASSPORTFINISH_GENERICFAILURE = 2,
        PASSPORTFINISHTYPE_DIED = 3,
        SIMULATEDBAD = 4
    }
}
