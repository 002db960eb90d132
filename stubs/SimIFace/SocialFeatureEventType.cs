// Stand-in for the engine's SocialFeatureEventType: the kinds of events the online social service reports.
namespace Sims3.SimIFace
{
    public enum SocialFeatureEventType
    {
        None,
        FriendStatusChanged,
        GiftDeliveryTracking,
        PassportHostCompleted,
        PassportPerformCompleted
    }
}
