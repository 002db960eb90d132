// Stand-in for the engine's CROSSROADSRETURNVALUE: the result codes of the social-network service.
namespace Sims3.SimIFace
{
    public enum CROSSROADSRETURNVALUE
    {
        CROSSROADSRETURNVALUE_OK = 0,
        PASSPORT_STATUS_HOSTINVITEACCEPTED = 1,
        PASSPORT_STATUS_HOSTINVITATION = 2,
        FAILED = 3,
        kPassportVisitCompleted = 4,
        kPassportUserCanceled = 5,
        kPassportResultsOutOfData = 6,
        kPassportHostLeft = 7,
        kPassportHostDeclined = 8,
        kPassportDied = 9,
        kPassportComponentActive = 10,
        RUNNING = 11,
        PASSPORT_STATUS_TRAVELINGTOVENUE = 12,
        PASSPORT_STATUS_SENT = 13,
        PASSPORT_STATUS_SENDINGHOMECOMPLETED = 14,
        PASSPORT_STATUS_SENDINGCOMPLETED = 15,
        PASSPORT_STATUS_PERFORMING = 16,
        PASSPORT_STATUS_PERFORMANCECOMPLETED = 17,
        PASSPORT_STATUS_INVITED = 18,
        PASSPORT_STATUS_INVITATIONACCEPTED = 19,
        PASSPORT_STATUS_ATVENUE = 20,
        ERRORSLOTPENDINGOPERATION = 21,
        ERRORSLOTFEATURECONFLICT = 22,
        CROSSROADSRETURNVALUE_FRIENDRELATIONSHIP_ARE_FRIENDS = 23
    }
}
