// Stand-in for the engine UI's styled notification (TNS): keeps each notification it is asked to show.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class StyledNotification : Notification
    {
        public const float kDefaultTimeout = 10f;

        public delegate void ButtonPressed();

        public enum NotificationStyle
        {
            kSystemMessage,
            kSystemMessageNoSound,
            kSystemTarget,
            kSystemEventHourglass,
            kGameMessagePositive,
            kGameMessageNegative,
            kGameMessageSuccess,
            kGameMessagePositiveWithSkewer,
            kGameMessagPositiveWithHouseholdImage,
            kSimTalking,
            kSimPositive,
            kSimNegative,
            kSimPhoneNoResponse,
            kSocialPositive,
            kCelebrityUpdate,
            kSituationMilestoneCompletion,
            kJournalImportantEvent,
            kAddToGameplayHistory,
            kDialogTNS,
            kDialogPositive,
            kDialogNegative,
            kConsoleMessage,
            kDebugAlert,
            GameModalMessage
        }

        public enum ConnectionType
        {
            kNonGeneric,
            kObject1
        }

        public class BulletPoint
        {
            public string mText;

            public BulletPoint(string text)
            {
                mText = text;
            }
        }

        public class Format
        {
            public string mText;
            public NotificationStyle mStyle;
            public ObjectGuid mObject1 = ObjectGuid.InvalidObjectGuid;
            public ObjectGuid mObject2 = ObjectGuid.InvalidObjectGuid;
            public ThumbnailKey mObject1Key;
            public ThumbnailKey mObject2Key;
            public float mTimeout = kDefaultTimeout;
            public bool mCloseable = true;
            public bool mCloseOnCallback;
            public ConnectionType mConnectionType;
            public string mButtonText;
            public string mButton2Text;
            public ButtonPressed mButtonPressed;
            public ButtonPressed mButton2Pressed;
            public NotificationManager.TNSCategory mTNSCategory;
            public Color mColorOverride;
            public List<BulletPoint> mBulletPoints;

            public Format()
            {
            }

            public Format(string text, NotificationStyle style)
            {
                mText = text;
                mStyle = style;
            }

            public Format(string text, ObjectGuid object1, NotificationStyle style) : this(text, style)
            {
                mObject1 = object1;
            }

            public Format(string text, ObjectGuid object1, ObjectGuid object2, NotificationStyle style) : this(text, object1, style)
            {
                mObject2 = object2;
            }

            public Format(string text, string buttonText, NotificationStyle style) : this(text, style)
            {
                mButtonText = buttonText;
            }

            public Format(string text, string buttonText, ButtonPressed buttonPressed, NotificationStyle style) : this(text, buttonText, style)
            {
                mButtonPressed = buttonPressed;
            }

            public Format(string text, ObjectGuid object1, ObjectGuid object2, string buttonText, NotificationStyle style) : this(text, object1, object2, style)
            {
                mButtonText = buttonText;
            }
        }

        private static readonly List<StyledNotification> sShown = new List<StyledNotification>();

        private readonly Format mFormat;
        private readonly string mActorIcon;
        private readonly string mTargetIcon;

        protected StyledNotification(Format format, string actorIcon, string targetIcon)
        {
            mFormat = format;
            mActorIcon = actorIcon;
            mTargetIcon = targetIcon;
        }

        public static IList<StyledNotification> Shown
        {
            get { return sShown; }
        }

        public Format Content
        {
            get { return mFormat; }
        }

        public string ActorIcon
        {
            get { return mActorIcon; }
        }

        public string TargetIcon
        {
            get { return mTargetIcon; }
        }

        public static StyledNotification Show(Format format)
        {
            return Show(format, null, null);
        }

        public static StyledNotification Show(Format format, string actorIcon)
        {
            return Show(format, actorIcon, null);
        }

        public static StyledNotification Show(Format format, string actorIcon, string targetIcon)
        {
            StyledNotification notification = new StyledNotification(format, actorIcon, targetIcon);
            sShown.Add(notification);
            if (NotificationManager.Instance != null)
            {
                NotificationManager.Instance.Add(notification, format.mTNSCategory);
            }
            return notification;
        }

        public static StyledNotification Show(Format format, string actorIcon, string targetIcon, ProductVersion actorIconVersion, ProductVersion targetIconVersion)
        {
            // This stub ignores both product versions and keeps the icons by name alone, whereas
            // in the game each version picks the pack whose resources hold that icon.
            return Show(format, actorIcon, targetIcon);
        }
    }
}
