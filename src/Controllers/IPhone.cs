/*
 * Defines what a phone object must offer so callers can route calls and texts through it and
 * obtain phone interactions. SetIncomingCall takes a call and reports success as a bool.
 * GetCallValidity classifies a call as invalid, line busy or valid. StopCall and CeaseRinging each
 * act on a given call. The many Get methods return InteractionDefinition instances, most of them
 * parameterised by the sim to contact. PhoneCallValidity, declared below, is the result type of
 * GetCallValidity.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using static Sims3.Gameplay.Situations.NpcParty;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.Controllers
{
    public interface IPhone : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        /// <summary>
        /// Read-only here; the only way this interface offers to supply a call is SetIncomingCall,
        /// which returns a bool.
        /// </summary>
        PhoneCall IncomingCall { get; }
        string HandsetObjectName { get; }
        ProductVersion ProductVersion { get; }

        PhoneCallValidity GetCallValidity(PhoneCall call);
        /// <summary>
        /// A single flag parameter means this one method both marks the handset in use and releases
        /// it.
        /// </summary>
        void SetHandsetInUse(bool inUse);
        void PushAnswerInteraction(Sim simToPushOn);
        /// <summary>
        /// Carries the animation state and the display text together; the last parameter uses a
        /// callback type from NpcParty, imported through the static using above.
        /// </summary>
        void PushReceiveTextInteraction(SimDescription caller, Sim callee, PhoneTextingAnimStates state, string balloonIcon, string tnsText, CallInvitationToNpcPartyCallback viewTextCB);
        void AddGivenInventoryInteraction(InteractionDefinition interactionToAdd);

        bool SetIncomingCall(PhoneCall call);

        void StopCall(PhoneCall call);
        void CeaseRinging(PhoneCall call);

        /// <summary>
        /// These parameterless getters return one definition each, while the getters that follow
        /// take the sim or opportunity concerned.
        /// </summary>
        InteractionDefinition GetCallProtectorSingleton();
        InteractionDefinition GetCallPoliceSingleton();
        InteractionDefinition GetCallHandyManSingleton();
        InteractionDefinition GetCallThrowPartySingleton();
        InteractionDefinition GetCallChatFromRelationPanelDefinition(IMiniSimDescription simToCall);
        /// <summary>
        /// Unlike the neighbouring getters, this one and the next take a full SimDescription rather
        /// than an IMiniSimDescription, so callers must hold the full description.
        /// </summary>
        InteractionDefinition GetCallInviteToLotFromRelationPanelDefintion(SimDescription simToCall);
        InteractionDefinition GetCallAskOutOnDateFromRelationPanelDefintion(SimDescription simToCall);
        InteractionDefinition GetCallInviteOverFromRelationPanelDefinition(IMiniSimDescription simToCall, bool tryStartGroupOnArrival);
        InteractionDefinition GetCallInviteOverOpportunityFromRelationPanelDefinition(IMiniSimDescription simToCall, bool tryStartGroupOnArrival);
        InteractionDefinition GetCallTurnInOpportunityFromRelationPanelDefinition(IMiniSimDescription simToCall, Opportunity opp);
        InteractionDefinition GetCallInviteHouseholdOverFromRelationshipPanelDefiniton(IMiniSimDescription simToCall);
        InteractionDefinition GetCallBringPetOverFromRelationshipPanelDefinition(IMiniSimDescription petToBring);
        InteractionDefinition GetCallInviteOverForeignVisitorsFromRelationPanelDefinition(IMiniSimDescription simToCall);
        InteractionDefinition GetCallInviteToAttendGraduationFromRelationPanelDefinition(IMiniSimDescription simToCall);
        InteractionDefinition GetSendChatTextFromRelationPanelDefinition(IMiniSimDescription simToCall);
        InteractionDefinition GetSendInsultTextFromRelationPanelDefinition(IMiniSimDescription simToCall);
        InteractionDefinition GetSendPictureTextFromRelationPanelDefinition(IMiniSimDescription simToCall);
        InteractionDefinition GetSendSecretAdmirerTextFromRelationPanelDefinition(IMiniSimDescription simToCall);
        InteractionDefinition GetSendBreakUpTextFromRelationPanelDefinition(IMiniSimDescription simToCall);
        InteractionDefinition GetSendWooHootyTextFromRelationPanelDefinition(IMiniSimDescription simToCall);

        InteractionDefinition GetCallCallInviteOverForeignVisitorsToGraduationDefinition();
        InteractionDefinition GetCallGenericSingleton();
        InteractionDefinition GetCallBandToLocation();

        /// <summary>
        /// Takes the student's full SimDescription, as does GetCallPrank below.
        /// </summary>
        InteractionDefinition GetRemoveFromBoardingSchool(SimDescription student);

        InteractionDefinition GetCallPrank(SimDescription simToPrank);
    }

    /// <summary>
    /// Three-way result of GetCallValidity; Invalid is 0, the default.
    /// </summary>
    public enum PhoneCallValidity
    {
        Invalid,
        LineBusy,
        Valid
    }
}
