/*
 * Shows data-driven notifications, where each TNSNames value maps to a row of the Notifications
 * XML table. The table is read into a dictionary on first use, and each row supplies style,
 * timeout, color, icons, button keys and the caption key. The Show overloads pack caller data into
 * Format and end in one of two core Show methods. These localize the caption and button text with
 * gender flags, map the actor and target to images, and call StyledNotification.Show.
 */
namespace Sims3.Gameplay.Utilities
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.CAS;
    using Sims3.SimIFace.CAS;
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class NotificationSystem
    {
        /// <summary>
        /// Caption and button keys are appended to this after a colon to form the full localization
        /// key.
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Excel/Notifications/Notifications";
        /// <summary>
        /// An ActorIcon or TargetIcon column holding this value is replaced with the zodiac sign
        /// icon of a Sim actor or target.
        /// </summary>
        private const string kSignString = "Sign";

        #region — Structs —
        /// <summary>
        /// Per-call data from the caller. Actor and target may each be a GameObject, ResourceKey,
        /// ObjectGuid, null, or, in one core Show only, a ThumbnailKey. mIsTextFemale sets the
        /// caption's genders, and mIsButtonFemale sets the gender of both button captions.
        /// </summary>
        public struct Format
        {
            public object mActor;
            public object mTarget;
            public StyledNotification.ButtonPressed mButtonPressedCallback;
            public StyledNotification.ButtonPressed mButton2PressedCallback;
            public bool[] mIsTextFemale;
            public bool mIsButtonFemale;
            public List<StyledNotification.BulletPoint> mBulletPoints;
        }

        /// <summary>
        /// Per-notification data that ParseNotificationData reads from one table row.
        /// </summary>
        public struct InternalFormat
        {
            public string mCaptionKey;
            public string mActorIcon;
            public string mTargetIcon;
            public StyledNotification.NotificationStyle mStyle;
            public SimIFace.Color mColorOverride;
            public StyledNotification.ConnectionType mConnectionType;
            public string mButtonKey;
            public string mButton2Key;
            public bool mCloseable;
            public bool mSwapActorTarget;
            public float mTimeout;
            public SimIFace.ProductVersion mProductVersion;
            public NotificationManager.TNSCategory mTNSCategory;
        }
        #endregion

        #region — Initialize —
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, NotificationSystem.sLocalizationKey + ":" + name, parameters);
        }
        /// <summary>
        /// A null gender array is derived from the localization parameters by GenerateIsFemale.
        /// </summary>
        private static string LocalizeString(bool[] isFemale, string name, params object[] parameters)
        {
            if (isFemale == null)
                isFemale = GenerateIsFemale(parameters);

            return Localization.LocalizeString(isFemale, NotificationSystem.sLocalizationKey + ":" + name, parameters);
        }
        /// <summary>
        /// Collects up to two genders from the arguments in order: a bool is taken as is, an
        /// INameProxy gives its IsFemale, and anything else is skipped. For ("x", femaleProxy,
        /// true, maleProxy) the result is {true, true}; with no usable argument it is a single
        /// false.
        /// </summary>
        private static bool[] GenerateIsFemale(object[] actorTargetEtc)
        {
            List<bool> genders = new List<bool>(0);
            for (int i = 0; i < actorTargetEtc.Length && genders.Count < 2; ++i)
            {
                object obj = actorTargetEtc[i];
                if (obj is bool)
                {
                    genders.Add((bool)obj);
                }
                else
                {
                    INameProxy nameProxy = obj as INameProxy;
                    if (nameProxy != null)
                    {
                        genders.Add(nameProxy.IsFemale);
                    }
                }
            }

            if (genders.Count == 0)
                return new bool[1];
            else
                return genders.ToArray();
        }

        /// <summary>
        /// Rows whose CaptionKey does not parse to a TNSNames value, or parses to Invalid, are
        /// skipped. Missing enum columns fall back to the defaults given here. A missing TimeOut
        /// reads as -1 and becomes StyledNotification.kDefaultTimeout. Two rows with the same key
        /// make Dictionary.Add throw.
        /// </summary>
        public static void ParseNotificationData()
        {
            // Assigned before the rows are read, so from here on Show finds a non-null dictionary
            // and does not parse again.
            NotificationSystem.sDictionaryOfNotifications = new Dictionary<TNSNames, InternalFormat>();
            // Pull from the database.
            XmlDbData data = XmlDbData.ReadData("Notifications");
            XmlDbTable xmlDbTable = null;
            data.Tables.TryGetValue("Notifications", out xmlDbTable);

            TNSNames notificationKey;
            InternalFormat value;
            foreach (XmlDbRow row in xmlDbTable.Rows)
            {
                row.TryGetEnum<TNSNames>("CaptionKey", out notificationKey, TNSNames.Invalid);
                if (notificationKey == TNSNames.Invalid)
                    continue;

                value = new InternalFormat();
                value.mActorIcon = row.GetString("ActorIcon");
                value.mButtonKey = row.GetString("ButtonKey");
                value.mButton2Key = row.GetString("Button2Key");
                // The same CaptionKey string serves as both the dictionary key and the caption's
                // localization key.
                value.mCaptionKey = row.GetString("CaptionKey");
                value.mSwapActorTarget = row.GetBool("SwapActorTarget");
                value.mCloseable = row.GetBool("Closeable");
                // The column is parsed as hexadecimal and used as the color's packed value.
                value.mColorOverride = new SimIFace.Color((uint)ParserFunctions.ParseHex(row["ColorOverride"]));
                row.TryGetEnum<StyledNotification.ConnectionType>("ConnectionType", out value.mConnectionType, default(StyledNotification.ConnectionType));
                row.TryGetEnum<SimIFace.ProductVersion>("ProductVersion", out value.mProductVersion, SimIFace.ProductVersion.BaseGame);
                row.TryGetEnum<StyledNotification.NotificationStyle>("Style", out value.mStyle, StyledNotification.NotificationStyle.kGameMessagePositive);
                row.TryGetEnum<NotificationManager.TNSCategory>("Category", out value.mTNSCategory, NotificationManager.TNSCategory.Story);
                value.mTargetIcon = row.GetString("TargetIcon");
                value.mTimeout = row.GetFloat("TimeOut", -1f);
                if (value.mTimeout == -1f)
                    value.mTimeout = StyledNotification.kDefaultTimeout;

                NotificationSystem.sDictionaryOfNotifications.Add((TNSNames)notificationKey, value);
            }
        }
        
        /// <summary>
        /// Null until the first Show or an explicit ParseNotificationData call.
        /// </summary>
        private static Dictionary<TNSNames, InternalFormat> sDictionaryOfNotifications = null;
        #endregion

        #region — Show Variants —
        public static StyledNotification Show(TNSNames notificationId)
        {
            // No actor or target and a single false caption gender. The 8-argument call resolves
            // to the overload that takes bullet points, with an empty parameter list.
            return Show(notificationId, null, null, null, null, new bool[1], false, null);
        }

        /// <summary>
        /// Only the first button callback is set, with two false caption genders and a false button
        /// gender. The call goes to the core Show that honors closeOnCallback, with null
        /// parameters.
        /// </summary>
        public static StyledNotification Show(TNSNames notificationId, StyledNotification.ButtonPressed callback, bool closeOnCallback)
        {
            Format format = new Format();
            format.mButtonPressedCallback = callback;
            format.mIsTextFemale = new bool[2];
            format.mIsButtonFemale = false;
            return Show(format, notificationId, closeOnCallback, null);
        }

        /// <summary>
        /// The first two arguments become actor and target. Because isTextFemale is null, the whole
        /// array serves both as localization parameters and as the source of the caption genders. A
        /// first argument that is not a GameObject, ResourceKey, ObjectGuid, ThumbnailKey or null
        /// makes the call return null.
        /// </summary>
        public static StyledNotification ShowWithAutomaticGender(TNSNames notificationId, params object[] actorTargetEtc)
        {
            object actor = 1 <= actorTargetEtc.Length ? actorTargetEtc[0] : null;
            object target = 2 <= actorTargetEtc.Length ? actorTargetEtc[1] : null;
            return Show(notificationId, actor, target, null, null, null, false, null, actorTargetEtc);
        }

        /// <summary>
        /// Actor, target, the two button callbacks and the caption genders; the button caption is
        /// masculine and there are no bullet points or extra parameters.
        /// </summary>
        public static StyledNotification Show(TNSNames notificationId, object actor, object target, StyledNotification.ButtonPressed buttonPressedCallback, StyledNotification.ButtonPressed button2PressedCallback, bool[] isTextFemale)
        {
            return Show(notificationId, actor, target, buttonPressedCallback, button2PressedCallback, isTextFemale, false, null);
        }

        /// <summary>
        /// Packs the arguments into a Format and calls the core Show that has no closeOnCallback
        /// and also accepts ThumbnailKey images.
        /// </summary>
        public static StyledNotification Show(TNSNames notificationId, object actor, object target, StyledNotification.ButtonPressed buttonPressedCallback, StyledNotification.ButtonPressed button2PressedCallback, bool[] isTextFemale, bool isButtonFemale, List<StyledNotification.BulletPoint> bulletPoints, params object[] parameters)
        {
            Format format = new Format();
            format.mActor = actor;
            format.mTarget = target;
            format.mButtonPressedCallback = buttonPressedCallback;
            format.mButton2PressedCallback = button2PressedCallback;
            format.mIsTextFemale = isTextFemale;
            format.mIsButtonFemale = isButtonFemale;
            format.mBulletPoints = bulletPoints;
            return Show(format, notificationId, parameters);
        }

        /// <summary>
        /// Returns null for TNSNames.None, for an id with no table row, for a row whose
        /// ProductVersion is not installed, and for an actor or target of an unsupported type.
        /// Otherwise it returns what StyledNotification.Show returns.
        /// </summary>
        public static StyledNotification Show(Format format, TNSNames notificationId, bool closeOnCallback, params object[] parameters)
        {
            if (notificationId == TNSNames.None)
                return null;

            if (NotificationSystem.sDictionaryOfNotifications == null)
                ParseNotificationData();

            InternalFormat iternalFormat;
            if (NotificationSystem.sDictionaryOfNotifications.TryGetValue(notificationId, out iternalFormat) == false)
                return null;

            if (GameUtils.IsInstalled(iternalFormat.mProductVersion) == false)
                return null;
            
            StyledNotification.Format styledFormat = new StyledNotification.Format();
            styledFormat.mCloseable = iternalFormat.mCloseable;
            styledFormat.mStyle = iternalFormat.mStyle;
            styledFormat.mTimeout = iternalFormat.mTimeout;
            styledFormat.mColorOverride = iternalFormat.mColorOverride;
            styledFormat.mConnectionType = iternalFormat.mConnectionType;
            styledFormat.mTNSCategory = iternalFormat.mTNSCategory;
            styledFormat.mBulletPoints = format.mBulletPoints; // Assign List Of BulletPoints.
            styledFormat.mCloseOnCallback = closeOnCallback;

            object tempActor;
            object tempTarget;
            // SwapActorTarget from the row exchanges the two before any image or sign icon is
            // chosen, so the images and sign icons follow the swapped roles.
            if (iternalFormat.mSwapActorTarget == false)
            {
                tempActor = format.mActor;
                tempTarget = format.mTarget;
            }
            else
            {
                tempTarget = format.mActor;
                tempActor = format.mTarget;
            }

            // Actor & Actor.ThumbnailKey.
            GameObject tempActorObject = tempActor as GameObject;
            // A GameObject is shown by its object ID, a ResourceKey as a large thumbnail and an
            // ObjectGuid directly. Null leaves the image empty, and any other type aborts the
            // notification.
            if (tempActorObject != null)
            {
                styledFormat.mObject1 = tempActorObject.ObjectId;
            }
            else if (tempActor is SimIFace.ResourceKey)
            {
                styledFormat.mObject1Key = new SimIFace.ThumbnailKey((SimIFace.ResourceKey)tempActor, SimIFace.ThumbnailSize.Large);
            }
            else if (tempActor is SimIFace.ObjectGuid)
            {
                styledFormat.mObject1 = (SimIFace.ObjectGuid)tempActor;
            }
            else if (tempActor != null)
            {
                return null;
            }

            // Target & Target.ThumbnailKey.
            GameObject tempTargetObject = tempTarget as GameObject;
            if (tempTargetObject != null)
            {
                styledFormat.mObject2 = tempTargetObject.ObjectId;
            }
            else if (tempTarget is SimIFace.ResourceKey)
            {
                styledFormat.mObject2Key = new SimIFace.ThumbnailKey((SimIFace.ResourceKey)tempTarget, SimIFace.ThumbnailSize.Large);
            }
            else if (tempTarget is SimIFace.ObjectGuid)
            {
                styledFormat.mObject2 = (SimIFace.ObjectGuid)tempTarget;
            }
            else if (tempTarget != null)
            {
                return null;
            }

            // Callback.
            if (format.mButtonPressedCallback != null)
            {
                styledFormat.mButtonPressed = format.mButtonPressedCallback;
            }

            // Second Callback.
            if (format.mButton2PressedCallback != null)
            {
                styledFormat.mButton2Pressed = format.mButton2PressedCallback;
            }

            // Localize and Assign CaptionKey as Text.
            styledFormat.mText = string.Empty;
            // Caption genders come from mIsTextFemale, or from the parameters when it is null.
            // Both button captions share the single mIsButtonFemale flag.
            if (string.IsNullOrEmpty(iternalFormat.mCaptionKey) == false)
                styledFormat.mText = NotificationSystem.LocalizeString(format.mIsTextFemale, iternalFormat.mCaptionKey, parameters);

            // Localize and Assign ButtonKey as ButtonText.
            if (string.IsNullOrEmpty(iternalFormat.mButtonKey) == false)
                styledFormat.mButtonText = NotificationSystem.LocalizeString(format.mIsButtonFemale, iternalFormat.mButtonKey, parameters);

            // Localize and Assign Button2Key as Button2Text.
            if (string.IsNullOrEmpty(iternalFormat.mButton2Key) == false)
                styledFormat.mButton2Text = NotificationSystem.LocalizeString(format.mIsButtonFemale, iternalFormat.mButton2Key, parameters);

            // For a sign icon, the actor image set above is cleared, while the target image is
            // left as set. Because InternalFormat is a struct, replacing mActorIcon changes only
            // this local copy, so the stored row still holds Sign on the next call.
            if (iternalFormat.mActorIcon == NotificationSystem.kSignString)
            {
                iternalFormat.mActorIcon = GetSignIcon(tempActor);
                styledFormat.mObject1 = SimIFace.ObjectGuid.InvalidObjectGuid;
                styledFormat.mObject1Key = SimIFace.ThumbnailKey.kInvalidThumbnailKey;
            }
            // A target that is not a Sim yields a null target icon.
            if (iternalFormat.mTargetIcon == NotificationSystem.kSignString)
                iternalFormat.mTargetIcon = GetSignIcon(tempTarget);

            return StyledNotification.Show(styledFormat, iternalFormat.mActorIcon, iternalFormat.mTargetIcon);
        }

        /// <summary>
        /// Follows the same steps as the closeOnCallback overload, with two differences:
        /// mCloseOnCallback keeps its default, and the actor and target may also be a ThumbnailKey,
        /// which is used as is.
        /// </summary>
        public static StyledNotification Show(Format format, TNSNames notificationId, params object[] parameters)
        {
            if (notificationId == TNSNames.None)
                return null;

            if (NotificationSystem.sDictionaryOfNotifications == null)
                ParseNotificationData();

            InternalFormat iternalFormat;
            if (NotificationSystem.sDictionaryOfNotifications.TryGetValue(notificationId, out iternalFormat) == false)
                return null;

            if (GameUtils.IsInstalled(iternalFormat.mProductVersion) == false)
                return null;

            StyledNotification.Format styledFormat = new StyledNotification.Format();
            styledFormat.mCloseable = iternalFormat.mCloseable;
            styledFormat.mStyle = iternalFormat.mStyle;
            styledFormat.mTimeout = iternalFormat.mTimeout;
            styledFormat.mColorOverride = iternalFormat.mColorOverride;
            styledFormat.mConnectionType = iternalFormat.mConnectionType;
            styledFormat.mTNSCategory = iternalFormat.mTNSCategory;
            styledFormat.mBulletPoints = format.mBulletPoints; // Assign List Of BulletPoints.

            object tempActor;
            object tempTarget;
            if (iternalFormat.mSwapActorTarget == false)
            {
                tempActor = format.mActor;
                tempTarget = format.mTarget;
            }
            else
            {
                tempTarget = format.mActor;
                tempActor = format.mTarget;
            }

            // Actor & Actor.ThumbnailKey.
            GameObject tempActorObject = tempActor as GameObject;
            if (tempActorObject != null)
            {
                styledFormat.mObject1 = tempActorObject.ObjectId;
            }
            else if (tempActor is SimIFace.ResourceKey)
            {
                styledFormat.mObject1Key = new SimIFace.ThumbnailKey((SimIFace.ResourceKey)tempActor, SimIFace.ThumbnailSize.Large);
            }
            else if (tempActor is SimIFace.ObjectGuid)
            {
                styledFormat.mObject1 = (SimIFace.ObjectGuid)tempActor;
            }
            else if (tempActor is SimIFace.ThumbnailKey)
            {
                styledFormat.mObject1Key = (SimIFace.ThumbnailKey)tempActor;
            }
            else if (tempActor != null)
            {
                return null;
            }

            // Target & Target.ThumbnailKey.
            GameObject tempTargetObject = tempTarget as GameObject;
            if (tempTargetObject != null)
            {
                styledFormat.mObject2 = tempTargetObject.ObjectId;
            }
            else if (tempTarget is SimIFace.ResourceKey)
            {
                styledFormat.mObject2Key = new SimIFace.ThumbnailKey((SimIFace.ResourceKey)tempTarget, SimIFace.ThumbnailSize.Large);
            }
            else if (tempTarget is SimIFace.ObjectGuid)
            {
                styledFormat.mObject2 = (SimIFace.ObjectGuid)tempTarget;
            }
            else if (tempTarget is SimIFace.ThumbnailKey)
            {
                styledFormat.mObject2Key = (SimIFace.ThumbnailKey)tempTarget;
            }
            else if (tempTarget != null)
            {
                return null;
            }

            // Callback.
            if (format.mButtonPressedCallback != null)
            {
                styledFormat.mButtonPressed = format.mButtonPressedCallback;
            }

            // Second Callback.
            if (format.mButton2PressedCallback != null)
            {
                styledFormat.mButton2Pressed = format.mButton2PressedCallback;
            }

            // Localize and Assign CaptionKey as Text.
            styledFormat.mText = string.Empty;
            if (string.IsNullOrEmpty(iternalFormat.mCaptionKey) == false)
                styledFormat.mText = NotificationSystem.LocalizeString(format.mIsTextFemale, iternalFormat.mCaptionKey, parameters);

            // Localize and Assign ButtonKey as ButtonText.
            if (string.IsNullOrEmpty(iternalFormat.mButtonKey) == false)
                styledFormat.mButtonText = NotificationSystem.LocalizeString(format.mIsButtonFemale, iternalFormat.mButtonKey, parameters);

            // Localize and Assign Button2Key as Button2Text.
            if (string.IsNullOrEmpty(iternalFormat.mButton2Key) == false)
                styledFormat.mButton2Text = NotificationSystem.LocalizeString(format.mIsButtonFemale, iternalFormat.mButton2Key, parameters);

            if (iternalFormat.mActorIcon == NotificationSystem.kSignString)
            {
                iternalFormat.mActorIcon = GetSignIcon(tempActor);
                styledFormat.mObject1 = SimIFace.ObjectGuid.InvalidObjectGuid;
                styledFormat.mObject1Key = SimIFace.ThumbnailKey.kInvalidThumbnailKey;
            }
            if (iternalFormat.mTargetIcon == NotificationSystem.kSignString)
                iternalFormat.mTargetIcon = GetSignIcon(tempTarget);

            return StyledNotification.Show(styledFormat, iternalFormat.mActorIcon, iternalFormat.mTargetIcon);
        }
        #endregion

        #region — Misc. —
        /// <summary>
        /// Builds the icon name from the Sim's zodiac sign; any other object, including null, gives
        /// null.
        /// </summary>
        private static string GetSignIcon(object inObject)
        {
            Sim sim = inObject as Sim;
            if (sim != null)
            {
                return "sign_" + sim.SimDescription.Zodiac;
            }
            return null;
        }
        #endregion
    }
}
