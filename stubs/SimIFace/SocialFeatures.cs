// Stand-in for the engine's SocialFeatures: the online social service (account, profile and badges, friends, walls,
// online gifts, passport visits). It is a sign-in service the stand-in has not: nobody is logged in, every request
// fails at once, every list is empty, and no service event is ever raised.
using System;
using Sims3.UI.Controller;

namespace Sims3.SimIFace
{
    public delegate bool SocialFeaturesDelegate(uint functionId, uint result, long param);

    public static class SocialFeatures
    {
        public class WallEventArgs : EventArgs
        {
            public long NucleusId;
            public long PostId;
            public bool mIsSelf;
        }

        public class PostToSocialEventArgs : EventArgs
        {
            public CRSOCIALNETWORKS mPostType;
        }

        private static SocialFeaturesDelegate sCallbacks;
        private static bool sInitialized;

        private const CROSSROADSRETURNVALUE kOffline = CROSSROADSRETURNVALUE.FAILED;

        public static bool IsInitialized
        {
            get { return sInitialized; }
        }

        public static void Initialize()
        {
            sInitialized = true;
        }

        public static void RegisterSocialFeaturesCallbacks()
        {
        }

        /// <summary>
        /// In this stub the callbacks are kept but never invoked, since no request ever starts; the
        /// engine calls them as its service requests finish.
        /// </summary>
        public static void RegisterSocialFeaturesCallbackFunction(SocialFeaturesDelegate callback)
        {
            sCallbacks += callback;
        }

        public static void UnregisterSocialFeaturesCallbackFunction(SocialFeaturesDelegate callback)
        {
            sCallbacks -= callback;
        }

        // The service writes guids as 32 hex digits with no separators.
        public static string ConvertCSharpGuidToXRGuid(string guid)
        {
            Guid value;
            return Guid.TryParse(guid, out value) ? value.ToString("N").ToUpperInvariant() : guid;
        }

        public static class Accounts
        {
            public static long GetID() { return 0L; }
            public static bool IsLoggedIn() { return false; }
            public static void Logout(bool quiet) { }
            public static ResourceKey GetBadgeImageKey(string badgeId) { return ResourceKey.kInvalidResourceKey; }
            public static ResourceKey GetBadgeGrayImageKey(string badgeId) { return ResourceKey.kInvalidResourceKey; }
            public static string GetBadgeCategories(string badgeId) { return string.Empty; }
            public static uint GetBadgePoints(string badgeId) { return 0u; }
            public static CROSSROADSRETURNVALUE GetBadges(uint start, uint count, CR_BADGE_PLATFORM platform) { return kOffline; }
            public static CROSSROADSRETURNVALUE GetBadgeStatistics(CR_BADGE_PLATFORM platform) { return kOffline; }
            public static int GetGiftTimeLimitElapseTimeMinutes() { return 0; }
            public static int GetNumGiftsSentInTimeLimit() { return 0; }
            public static void ResetGiftTimeLimit() { }
            public static int GetPendingDevGiftType() { return 0; }
            public static void SetDevGiftToAccepted(int giftType) { }
        }

        public static class Profile
        {
            public static event EventHandler PostChallengeCompletionEvent;

            public static string GetProfileName(long nucleusId) { return string.Empty; }
            public static string GetProfilePersona(long nucleusId) { return string.Empty; }
            public static ResourceKey GetProfileImage(long nucleusId) { return ResourceKey.kInvalidResourceKey; }
            public static bool HasRegisteredProduct(long nucleusId) { return false; }
            public static uint GetProfileEntitlements(long nucleusId) { return 0u; }
            public static uint GetNumberOfEarnedBadges(long nucleusId) { return 0u; }
            public static string GetEarnedBadgeID(long nucleusId, uint index) { return Guid.Empty.ToString(); }
            public static uint GetEarnedBadgeEarnedDate(long nucleusId, uint index) { return 0u; }
            public static CR_BADGE_MEDAL_TYPE GetEarnedBadgeMedalType(long nucleusId, uint index, Guid badge) { return default(CR_BADGE_MEDAL_TYPE); }
            public static string GetEarnedBadgeCategories(long nucleusId, uint index, Guid badge) { return string.Empty; }
            public static string GetEarnedBadgeName(long nucleusId, uint index, Guid badge) { return string.Empty; }
            public static string GetEarnedBadgeDescription(long nucleusId, uint index, Guid badge) { return string.Empty; }
            public static uint GetEarnedBadgePoints(long nucleusId, uint index, Guid badge) { return 0u; }
            public static CROSSROADSRETURNVALUE GetEarnedBadges(long nucleusId, uint start, uint end, CR_BADGE_PLATFORM platform) { return kOffline; }
            public static CROSSROADSRETURNVALUE GetProfile(long nucleusId, uint badges, uint games) { return kOffline; }
            public static CROSSROADSRETURNVALUE RefreshProfile(long nucleusId, uint badges, uint games) { return kOffline; }
            public static CROSSROADSRETURNVALUE PostChallengeCompletion(string challenge) { return kOffline; }
            public static CROSSROADSRETURNVALUE SetProfileCrossroadsDesc(long nucleusId, string description) { return kOffline; }
        }

        public static class Friends
        {
            public static event EventHandler AcceptFriendEvent;
            public static event EventHandler BlockFriendEvent;
            public static event EventHandler InviteFriendEvent;
            public static event EventHandler RejectFriendEvent;
            public static event EventHandler RemoveFriendEvent;
            public static event EventHandler SearchForFriendEvent;
            public static event EventHandler UnblockFriendEvent;

            public static bool HasFriends() { return false; }
            public static uint GetNumberOfFriends(long nucleusId, CRFRIENDSTATUS status) { return 0u; }
            public static CROSSROADSRETURNVALUE GetFriendCount(CRFRIENDSTATUS_SEARCH search) { return kOffline; }
            public static CROSSROADSRETURNVALUE GetFriends(long nucleusId, uint start, uint count, CRFRIENDSTATUS_SEARCH search, CRFRIENDSEARCH_SORT_FILTER filter, CRFRIENDSEARCH_SORT_TYPE sort) { return kOffline; }
            public static CROSSROADSRETURNVALUE SearchForFriend(long nucleusId, string name, CRFRIENDSTATUS_SEARCH search, bool exact, CRGAMES games, uint page, uint count, CRFRIENDSEARCH_SORT_FILTER filter, CRFRIENDSEARCH_SORT_TYPE sort) { return kOffline; }
            public static CROSSROADSRETURNVALUE InviteToBeFriend(long nucleusId) { return kOffline; }
            public static CROSSROADSRETURNVALUE AcceptFriendInvite(long nucleusId) { return kOffline; }
            public static CROSSROADSRETURNVALUE RejectFriendInvite(long nucleusId) { return kOffline; }
            public static CROSSROADSRETURNVALUE BlockFriend(long nucleusId) { return kOffline; }
            public static CROSSROADSRETURNVALUE UnblockFriend(long nucleusId) { return kOffline; }
        }

        public static class Wall
        {
            public static event EventHandler DeleteCommentEvent;
            public static event EventHandler DeletePostEvent;
            public static event EventHandler FlagCommentEvent;
            public static event EventHandler FlagPostEvent;
            public static event EventHandler HidePostEvent;
            public static event EventHandler LikeCommentEvent;
            public static event EventHandler LikePostEvent;
            public static event EventHandler<PostToSocialEventArgs> PostToSocialEvent;
            public static event EventHandler<WallEventArgs> SendCommentEvent;
            public static event EventHandler<WallEventArgs> SendPostEvent;
            public static event EventHandler<WallEventArgs> SendPostImageEvent;

            public static CROSSROADSRETURNVALUE GetWall(long nucleusId, uint start, uint count, uint query, CROSSROADSWALLFILTERTYPE filter) { return kOffline; }
            public static CROSSROADSRETURNVALUE GetWallPostComments(long nucleusId, long postId, uint count) { return kOffline; }
            public static CROSSROADSRETURNVALUE SendPost(long nucleusId, string text) { return kOffline; }
            public static CROSSROADSRETURNVALUE SendComment(long nucleusId, long postId, string text) { return kOffline; }
            public static CROSSROADSRETURNVALUE LikePost(long nucleusId, long postId) { return kOffline; }
            public static CROSSROADSRETURNVALUE LikeComment(long nucleusId, long postId, long commentId) { return kOffline; }
            public static CROSSROADSRETURNVALUE DeletePost(long nucleusId, long postId) { return kOffline; }
            public static CROSSROADSRETURNVALUE DeleteComment(long nucleusId, long postId, long commentId) { return kOffline; }
            public static CROSSROADSRETURNVALUE PostToSocial(long nucleusId, CRSOCIALNETWORKS network) { return kOffline; }
            public static CROSSROADSRETURNVALUE SendGiftPost(long nucleusId, object initData, string message, object objectName, object halName, object thumbnail, object gameTag, int messageTag, int giftType, int state) { return kOffline; }
            public static uint GetNumberOfGiftPosts(long nucleusId) { return 0u; }
            public static int GetNumOfflineTNSMessages() { return 0; }
            public static string GetGiftPostGiftName(long nucleusId, long postId) { return string.Empty; }
            public static string GetGiftPostObjectParams(long nucleusId, long postId) { return string.Empty; }
            public static string GetGiftPostImageKey(long nucleusId, long postId) { return string.Empty; }
            public static CRGAMES GetGiftPostGiftRequiredEP(long nucleusId, long postId) { return (CRGAMES)0; }
            public static bool GetGiftPostIsSystemGift(long nucleusId, long postId) { return false; }
            public static long GetWallPostNucleusID(long nucleusId, long postId) { return 0L; }
            public static bool MarkGiftPostAsAccepted(long nucleusId, long postId) { return false; }
        }

        public static class SystemPostsWall
        {
            public static event EventHandler LikeSystemPostEvent;

            public static CROSSROADSRETURNVALUE GetSystemPostsWall(long nucleusId, uint start, uint count, CROSSROADSSYSTEMWALLFILTERTYPE filter) { return kOffline; }
            public static CROSSROADSRETURNVALUE LikeSystemPost(long nucleusId, uint postId) { return kOffline; }
        }

        public static class Passport
        {
            public class PassportPostingEventArgs : EventArgs
            {
                public long PostId;
                public PASSPORTSLOT Slot;
                public long mTime;
                public uint mPostType;
            }

            public static event EventHandler CancelPassportEvent;
            public static event EventHandler<PassportPostingEventArgs> AcceptHostMySimInviteEvent;
            public static event EventHandler<PassportPostingEventArgs> RejectPassportInviteEvent;

            public static CROSSROADSRETURNVALUE GetPassportStatus(PASSPORTSLOT slot) { return kOffline; }
            public static PASSPORTSLOT GetAvailableTravelSlot() { return PASSPORTSLOT.kPassportInvalidSlot; }
            public static ulong GetPassportIdFromPost(long postId) { return 0uL; }
            public static int GetPassportId(PASSPORTSLOT slot) { return 0; }
            public static ulong GetPassportCareerId(PASSPORTSLOT slot) { return 0uL; }
            public static int GetPassportSimLevel(PASSPORTSLOT slot) { return 0; }
            public static string GetPassportSimName(PASSPORTSLOT slot) { return string.Empty; }
            public static string GetPassportInviteeName(PASSPORTSLOT slot) { return string.Empty; }
            public static long GetPassportHost(PASSPORTSLOT slot) { return 0L; }
            public static long GetPassportGuid(PASSPORTSLOT slot) { return 0L; }
            public static long GetPassportSimOwner(PASSPORTSLOT slot) { return 0L; }
            public static int GetPassportGiftedItem(PASSPORTSLOT slot) { return 0; }
            public static ResourceKey GetPassportSimResourceKey() { return ResourceKey.kInvalidResourceKey; }
            public static bool IsPassportPostValid(long postId) { return false; }
            public static bool IsTiedToCurentSave(long postId) { return false; }
            public static CROSSROADSRETURNVALUE AcceptHostMySimInvite(long postId) { return kOffline; }
            public static CROSSROADSRETURNVALUE CreateSendMeYourSimInvite(long friend, int challenge, string career, string level, string data) { return kOffline; }
            public static CROSSROADSRETURNVALUE CancelPassport(PASSPORTSLOT slot) { return kOffline; }
            public static CROSSROADSRETURNVALUE CompletePassportHosting(PASSPORTFINISHTYPE finish) { return kOffline; }
            public static CROSSROADSRETURNVALUE SendPassportMessage(PASSPORTSLOT slot, uint status, object result) { return kOffline; }
        }
    }
}
