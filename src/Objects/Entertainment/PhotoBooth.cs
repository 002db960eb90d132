/*
 * Runs a photo booth that one or two Sims enter to take a four-picture strip, or that two Sims use
 * to make out, WooHoo or try for a baby. Three SimQueues control entry, the door and exit; the
 * LockDoor flag blocks new interactions while a session runs; the static m_PhotoBoothMode tells
 * the pose helpers which pose family to use. Each paired interaction starts as a master, which
 * picks the partner and queues a linked copy on that partner, and both run in step through the
 * StartSync and WaitForSyncComplete helpers. Sims enter through RouteToAndEnterPhotoBooth, which
 * fades them out, and leave through RouteOutOfPhotoBooth, which fades them back in and picks an
 * exit animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.Entertainment
{
    /// <summary>
    /// A world object whose shared booth state is its three queues, the LockDoor flag and its use
    /// list, which counts how many Sims are inside.
    /// </summary>
    public class PhotoBooth : GameObject
    {
        /// <summary>
        /// Picks the exit animation and route in RouteOutOfPhotoBooth: a plain exit, taking the
        /// strip, tearing it up, or kicking the booth.
        /// </summary>
        public enum PhotoBoothExitType : byte
        {
            Regular,
            RetrivePhoto,
            ExitAndTear,
            Kickbooth
        }

        /// <summary>
        /// Selects the branch run by WooHoo.Run and the partner list its picker shows.
        /// </summary>
        public enum PhotoBoothRomanticType : byte
        {
            MakeOut,
            WooHoo,
            TryForBaby
        }

        /// <summary>
        /// The integer value of each member indexes m_LocalKeys in TakePhotoWith, so the member
        /// order must match that array.
        /// </summary>
        public enum PhotoPoseType : byte
        {
            Regular,
            Silly,
            Romantic
        }
        
        /// <summary>
        /// Built from the namespace: "Sims3.Gameplay.Objects.Entertainment" loses its first six
        /// characters ("Sims3.") and has dots turned into slashes, which gives
        /// "Gameplay/Objects/Entertainment/PhotoBooth".
        /// </summary>
        private static readonly string sLocalizationKey = typeof(PhotoBooth).Namespace.Substring(6).Replace('.', '/') + "/PhotoBooth";
        /// <summary>
        /// The number of pictures generated for one strip; TakePhoto sizes its key array with it,
        /// and each picture callback generates that many frames before stitching.
        /// </summary>
        private const int NUM_PICTURES_IN_STRIP = 4;
        /// <summary>
        /// The pose counts here and below are the upper bound n of RandomUtil.GetInt(1, n) in
        /// SetPosesForSolo and SetPosesForCouple, so they must match the number of pose resources
        /// present; a pose number of 7 becomes the suffix "07".
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The number of solo silly adult poses for photobooth pictures")]
        private static int kNumberOfSillyPosesSolo = 19;
        [TunableComment("Range:  0+  Description:  The number of solo regular adult poses for photobooth pictures")]
        [Tunable]
        private static int kNumberOfRegularPosesSolo = 4;
        [TunableComment("Range:  0+  Description:  The number of solo silly poses for child photobooth pictures")]
        [Tunable]
        private static int kNumberOfSillyPosesSoloChild = 8;
        [Tunable]
        [TunableComment("Range:  0+  Description:  The number of solo regular poses for child photobooth pictures")]
        private static int kNumberOfRegularPosesSoloChild = 8;
        [TunableComment("Range:  0+  Description:  The number of silly Adult to Adult poses")]
        [Tunable]
        private static int kNumberOfSillyA2APosesCouple = 8;
        [Tunable]
        [TunableComment("Range:  0+  Description:  The number of romantic couple poses for photo pictures adult")]
        private static int kNumberOfRomanticAdultPosesCouple = 8;
        [Tunable]
        [TunableComment("Range:  0+  Description:  The number of regular Adult-Child couple poses")]
        private static int kNumberOfRegularA2CPosesCouple = 4;
        [TunableComment("Range:  0+  Description:  The number of regular Adult-Adult couple poses")]
        [Tunable]
        private static int kNumberOfRegularA2APosesCouple = 4;
        [TunableComment("Range:  0+  Description:  The number of silly child-adult couple poses")]
        [Tunable]
        private static int kNumberOfSillyA2CPosesCouple = 8;
        [Tunable]
        [TunableComment("Range:  0+  Description:  The number of regular Child to child couple poses")]
        private static int kNumberOfRegularC2CPosesCouple = 4;
        [TunableComment("Range:  0+  Description:  The number of silly Child to child couple poses")]
        [Tunable]
        private static int kNumberOfSillyC2CPosesCouple = 4;
        /// <summary>
        /// Passed to Pregnancy.ShouldImpregnate in the TryForBaby branch of WooHoo.Run.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0-100. Chance of Sim getting Pregnant on TryForBaby.")] 
        private static float kBabyMadeChance = 20.0f;
        /// <summary>
        /// Used with RandomUtil.RandomChance as a percentage: at 20, a photo session ends with the
        /// KickBooth exit about one time in five and with RetrivePhoto otherwise.
        /// </summary>
        [TunableComment("Range: 0-100. Chance of Photo getting stuck in the photobooth.")]
        [Tunable]
        private static float kPhotoStuckChance = 20.0f;
        /// <summary>
        /// Read only by DoSimsMeetWooHooRequirements; a liking at or above this passes without any
        /// mood check.
        /// </summary>
        [TunableComment("Assuming the two Sims can be romantic, if the LTR is >= than this value this, the Sim will be in the Sim Picker for WooHoo.")]
        [Tunable]
        private static float kWooHooLTRAcceptRegardlessofMood = 80.0f;
        /// <summary>
        /// The lower liking gate in DoSimsMeetWooHooRequirements, which also needs both Sims' mood
        /// at or above kWooHooMinMood.
        /// </summary>
        [Tunable]
        [TunableComment("Assuming the two Sims can be romantic, if the LTR is >= than this value this, the Sim will be in the Sim Picker for WooHoo if their mood is >= kWooHooMinMood.")]
        private static float kWooHooLTRAcceptIfInGoodMood = 60.0f;
        [TunableComment("This is the mood requirement for kWooHooLTRAcceptIfInGoodMood.")]
        [Tunable]
        private static int kWooHooMinMood = 40;
        /// <summary>
        /// Read through Capacity; it caps UseCount in HasSpaceFor and sizes the three queues in
        /// OnStartup.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Integer > 0. Description: How many sims can fit in the actor PhotoBooth.")]
        private static int kPhotoBoothCapacity = 2;
        /// <summary>
        /// The liking gate for romantic photos and make-out partners, checked in
        /// DoSimsMeetMakeOutRequirements.
        /// </summary>
        [TunableComment("LTR Gate for Take romantic photos and makeout interactions.")]
        [Tunable]
        private static float kLTRForWooHooAndRomantic = 40.0f;
        /// <summary>
        /// The minimum liking for a Sim to appear in GetPotentialPhotoPatners.
        /// </summary>
        [Tunable]
        [TunableComment("LTR Gate for Take photo with interactions.")]
        private static float kLTRForTakePhotoWith = 10.0f;
        /// <summary>
        /// Unlike the percentage chances above, this goes to RandomChance01, so 0.5 means half the
        /// WooHoo or TryForBaby sessions end with the torn-photo exit.
        /// </summary>
        [Tunable]
        [TunableComment("Chance of taking a picture when woohooing in PhotoBooth")]
        private static float kChanceWooHooPicture = 0.5f;

        /// <summary>
        /// Added to the master-to-partner liking after a shared photo in TakePhotoWith.Run.
        /// </summary>
        [Tunable]
        [TunableComment("Positive number that will be added to LTR on take photo with interactions")]
        protected static float kLTRIncreaseOnPhoto = 2;
        /// <summary>
        /// Added after MakeOut or WooHoo in WooHoo.Run; TryForBaby does not add it.
        /// </summary>
        [Tunable]
        [TunableComment("Positive number that will be added to LTR on woohoo/makeout interactions")]
        protected static float kLTRIncreaseOnWoohoo = 2;

        [TunableComment("Time to take each picture in the photobooth.  Format: Sim Minutes")]
        [Tunable]
        public static float kTimeToTakePicture = 1;

        /// <summary>
        /// The enter line serializes masters of paired interactions before they queue their
        /// partner; it is emptied for an actor in both Cleanup overrides.
        /// </summary>
        private SimQueue mEnterLine;
        /// <summary>
        /// Returned by SimLine, so this is the queue RouteToAndEnterPhotoBooth waits on before
        /// routing to the booth.
        /// </summary>
        private SimQueue mDoorLine;
        /// <summary>
        /// Waited on in RouteOutOfPhotoBooth so that Sims leave one at a time.
        /// </summary>
        private SimQueue mExitLine;
        /// <summary>
        /// While true, every Test here returns false and every Run bails out early, so no second
        /// session can start. Runs and Cleanup set it back to false.
        /// </summary>
        private bool mLockDoor;
        /// <summary>
        /// Indexed by (int)PhotoPoseType in TakePhotoWith.AddInteractions; "Cost" is appended on
        /// community lots, as in "SillyPhotoWithCost".
        /// </summary>
        private string[] m_LocalKeys = new string[]
        {
            "RegularPhotoWith",
            "SillyPhotoWith",
            "RomanticPhotoWith"
        };
        /// <summary>
        /// The name of the backdrop object SetBackdrop creates out of the world so that it can hand
        /// its id to the thumbnail scene.
        /// </summary>
        private static readonly string m_BackdropInstance = "BackdropPhotoBooth";
        /// <summary>
        /// SetBackdrop picks one entry at random per call and passes it to
        /// ThumbnailManager.AddDisplacement.
        /// </summary>
        private static readonly Vector3[] kBackdropOffsets = new Vector3[]
        {
            new Vector3(0, 0, 0),
            new Vector3(0, 0, 0),
            new Vector3(0, 0, 0)
        };
        /// <summary>
        /// The slot each Sim routes to before entering; exits that show a strip animation route to
        /// RoutingSlot_2 instead.
        /// </summary>
        public static readonly Slot RoutingSlot = Slot.RoutingSlot_0;
        /// <summary>
        /// Static, so it is shared by every booth: a Run writes it just before taking pictures, and
        /// SetPosesForSolo and SetPosesForCouple read it to choose the pose family.
        /// </summary>
        public static PhotoPoseType m_PhotoBoothMode = PhotoPoseType.Regular;
        /// <summary>
        /// Hash of the pathing footprint toggled on while a session is animating and off afterwards
        /// or on reset; RouteOutOfPhotoBooth pushes Sims standing in it.
        /// </summary>
        private static uint FootprintPathingHash = ResourceUtils.HashString32("photobooth_ftp_pathingToggleShape");
        /// <summary>
        /// Prefixes the key with sLocalizationKey, so LocalizeString("Regular") looks up
        /// "Gameplay/Objects/Entertainment/PhotoBooth:Regular".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        #region Properties
        public bool LockDoor
        {
            get
            {
                return this.mLockDoor;
            }
            set
            {
                this.mLockDoor = value;
            }
        }
        /// <summary>
        /// A Sim counts as inside once RouteToAndEnterPhotoBooth has added it to the use list, and
        /// until RouteOutOfPhotoBooth removes it.
        /// </summary>
        private bool SimIsInside(Sim sim)
        {
            return this.IsActorUsingMe(sim);
        }
        public static int Capacity
        {
            get
            {
                return kPhotoBoothCapacity;
            }
        }
        /// <summary>
        /// Overridden so the object's standard line is the door queue.
        /// </summary>
        public override SimQueue SimLine
        {
            get
            {
                return this.mDoorLine;
            }
        }
        #endregion

        /// <summary>
        /// Clears the lock and the footprint before the base reset, so an interrupted session
        /// cannot leave the booth blocked for later users.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            this.mLockDoor = false;
            this.DisableFootprint(FootprintPathingHash);
            base.DoReset(resetInformation);
        }
        
        /// <summary>
        /// Exit is not added here; RemoveSimsExceptFor creates it directly. With the default
        /// capacity of 2, the door and exit lines hold 4 Sims and the enter line holds 2. The null
        /// checks keep existing queues when startup runs again.
        /// </summary>
        public override void OnStartup()
        {
            this.AddInteraction(TakePhoto.Singleton);
            this.AddInteraction(TakePhotoWith.Singleton);
            this.AddInteraction(WooHoo.Singleton);
            if (this.mDoorLine == null)
            {
                this.mDoorLine = new SimQueue(SimQueue.WaitLocation.HangAroundNearObject, PhotoBooth.kPhotoBoothCapacity * 2);
            }
            if (this.mEnterLine == null)
            {
                this.mEnterLine = new SimQueue(SimQueue.WaitLocation.HangAroundNearObject, PhotoBooth.kPhotoBoothCapacity);
            }
            if (this.mExitLine == null)
            {
                this.mExitLine = new SimQueue(SimQueue.WaitLocation.StayAtCurrentLocation, PhotoBooth.kPhotoBoothCapacity * 2);
            }
        }

        #region Poses and Backdrops
        /// <summary>
        /// Reads m_PhotoBoothMode to pick the pose family and count, then picks the prefix from the
        /// two ages. Example: Silly with two adults and a roll of 3 gives
        /// "a2a_photoBooth_sillyPic03_x" for simA and the matching "_y" for simB.
        /// </summary>
        public static void SetPosesForCouple(Hashtable poses, SimDescription simA, SimDescription simB)
        {
            string a = null;
            int poseCount = 0;
            switch (PhotoBooth.m_PhotoBoothMode)
            {
                case PhotoPoseType.Silly:
                    a = "sillyPic";
                    if (simA.Child && simB.Child)
                    {
                        poseCount = kNumberOfSillyC2CPosesCouple;
                        break;
                    }
                    if (simA.Child || simB.Child)
                    {
                        poseCount = kNumberOfSillyA2CPosesCouple;
                        break;
                    }
                    poseCount = kNumberOfSillyA2APosesCouple;
                    break;
                // Romantic always uses the adult count, but the prefix below still follows the
                // ages.
                case PhotoPoseType.Romantic:
                    a = "makeOutPic";
                    poseCount = kNumberOfRomanticAdultPosesCouple;
                    break;
                case PhotoPoseType.Regular:
                    a = "regularPic";
                    if (simA.Child && simB.Child)
                    {
                        poseCount = kNumberOfRegularC2CPosesCouple;
                        break;
                    }
                    if (simA.Child || simB.Child)
                    {
                        poseCount = kNumberOfRegularA2CPosesCouple;
                        break;
                    }
                    poseCount = kNumberOfRegularA2APosesCouple;
                    break;
                default:
                    break;
            }

            string resourcePrefix;
            string resourcePrefixBack;
            string poseSuffix;
            string poseSuffixBack;
            bool flag = false;
            string poseNumber;
            string poseNumber1;
            string poseNumber2;
            string poseNumber3;

            // Each branch formats the random pose number as two digits; the "_x" and "_y" suffixes
            // name the two halves of one paired pose.
            if (simA.Child && simB.Child)
            {
                resourcePrefix = "c2c_";
                resourcePrefixBack = "c2c_";
                poseNumber = string.Format("{0:00}", RandomUtil.GetInt(1, poseCount));
                poseSuffix = poseNumber + "_x";
                poseSuffixBack = poseNumber + "_y";
            }
            else if (simA.Child)
            {
                resourcePrefix = "a2c_";
                resourcePrefixBack = "a2c_";
                poseNumber1 = string.Format("{0:00}", RandomUtil.GetInt(1, poseCount));
                poseSuffix = poseNumber1 + "_x";
                poseSuffixBack = poseNumber1 + "_y";
                flag = true;
            }
            else if (simB.Child)
            {
                resourcePrefix = "a2c_";
                resourcePrefixBack = "a2c_";
                poseNumber2 = string.Format("{0:00}", RandomUtil.GetInt(1, poseCount));
                poseSuffix = poseNumber2 + "_y";
                poseSuffixBack = poseNumber2 + "_x";
                flag = true;
            }
            else
            {
                resourcePrefix = "a2a_";
                resourcePrefixBack = "a2a_";
                poseNumber3 = string.Format("{0:00}", RandomUtil.GetInt(1, poseCount));
                poseSuffix = poseNumber3 + "_x";
                poseSuffixBack = poseNumber3 + "_y";
            }
            // The concatenated string has no format items, so string.Format with no arguments
            // returns it unchanged.
            string resourceName = string.Format(resourcePrefix + "photoBooth_" + a + poseSuffix, new object[0]);
            string resourceNameBack = string.Format(resourcePrefixBack + "photoBooth_" + a + poseSuffixBack, new object[0]);
            // One Sim stays at the origin with no rotation, and the other is placed 0.7 along Y
            // and turned by about pi so the two face each other; the flag decides which Sim gets
            // the offset.
            if (flag)   // Single child with an Adult
            {
                poses[simA] = new ThumbnailHelper.PoseInfo(resourceName, ProductVersion.BaseGame, new Vector2(0.0f, 0.7f), 3.14159274f, 1);
                poses[simB] = new ThumbnailHelper.PoseInfo(resourceNameBack, ProductVersion.BaseGame, Vector2.Zero, 0.0f, 1);
            }
            else
            {
                poses[simA] = new ThumbnailHelper.PoseInfo(resourceName, ProductVersion.BaseGame, Vector2.Zero, 0.0f, 1);
                poses[simB] = new ThumbnailHelper.PoseInfo(resourceNameBack, ProductVersion.BaseGame, new Vector2(0.0f, 0.7f), 3.14159274f, 1);
            }
        }

        /// <summary>
        /// Chooses a silly or regular solo pose and stores it in poses under the Sim's description.
        /// Example: a child in Regular mode rolling 2 gives "c2o_photoBooth_regularPic02_x". Any
        /// mode other than Silly, Romantic included, falls to the regular branch.
        /// </summary>
        public static void SetPosesForSolo(Hashtable poses, SimDescription sim)
        {
            string poseType = null;
            int poseCount = 1;
            switch (PhotoBooth.m_PhotoBoothMode)
            {
                case PhotoPoseType.Silly:
                    poseType = "sillyPic";
                    poseCount = sim.Child ? PhotoBooth.kNumberOfSillyPosesSoloChild : PhotoBooth.kNumberOfSillyPosesSolo;
                    break;
                default:
                    poseType = "regularPic";
                    poseCount = sim.Child ? PhotoBooth.kNumberOfRegularPosesSoloChild : PhotoBooth.kNumberOfRegularPosesSolo;
                    break;
            }
            string resourcePrefix = "a2o_";
            if (sim.Child)
            {
                resourcePrefix = "c2o_";
            }
            string poseNumber = string.Format("{0:00}", RandomUtil.GetInt(1, poseCount));
            string resourceName = string.Format(resourcePrefix + "photoBooth_{0}{1}_x", poseType, poseNumber);
            poses[sim] = new ThumbnailHelper.PoseInfo(resourceName, ProductVersion.BaseGame, Vector2.Zero, 0.0f, 0);
        }

        /// <summary>
        /// The backdrop object only needs to exist long enough for its id to be passed to
        /// SetSceneObject, so it is destroyed right away.
        /// </summary>
        public static void SetBackdrop()
        {
            Vector3 randomObjectFromList = RandomUtil.GetRandomObjectFromList(kBackdropOffsets);
            IGameObject gameObject2 = GlobalFunctions.CreateObjectOutOfWorld(m_BackdropInstance, ProductVersion.BaseGame);
            ThumbnailManager.AddDisplacement(randomObjectFromList.x, randomObjectFromList.y, randomObjectFromList.z);
            ThumbnailManager.SetSceneObject(gameObject2.ObjectId);
            gameObject2.Destroy();
        }
        #endregion
        #region Index/Tries/Linkers
        /// <summary>
        /// Lists Sims on the actor's lot who are not the actor, are child or older, and whose
        /// liking from the actor is at least kLTRForTakePhotoWith; skipKids also drops children.
        /// Relationship.Get is called with false, and a null result drops the Sim.
        /// </summary>
        public static List<Sim> GetPotentialPhotoPatners(Sim sim, bool skipKids)
        {
            List<Sim> list = new List<Sim>();
            List<Sim> simsAtLot = sim.LotCurrent.GetSims();
            foreach (Sim current in simsAtLot)
            {
                if (skipKids && current.SimDescription.Child)
                {
                    continue;
                }
                if (current.SimDescription != sim.SimDescription && current.SimDescription.ChildOrAbove)
                {
                    Relationship relationship = Relationship.Get(sim, current, false);
                    if (relationship != null && relationship.LTR.Liking >= kLTRForTakePhotoWith)
                    {
                        list.Add(current);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Keeps Sims the actor can get romantic with, then applies the WooHoo gate when isWooHoo
        /// is true and the make-out liking gate otherwise.
        /// </summary>
        public static List<Sim> GetPotentialLovers(Sim sim, bool isWooHoo)
        {
            List<Sim> list = new List<Sim>();
            List<Sim> simsAtLot = sim.LotCurrent.GetSims();
            foreach (Sim current in simsAtLot)
            {
                if (sim.CanGetRomantic(current, isWooHoo))
                {
                    if (isWooHoo)
                    {
                        if (PhotoBooth.DoSimsMeetWooHooRequirements(sim, current))
                        {
                            list.Add(current);
                        }
                    }
                    else
                    {
                        if (PhotoBooth.DoSimsMeetMakeOutRequirements(sim, current))
                        {
                            list.Add(current);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Requires the romance check with the WooHoo flag, the pregnancy eligibility test and the
        /// WooHoo liking and mood gate; the tooltip callback from CanTryForBaby is discarded.
        /// </summary>
        public static List<Sim> GetSimsValidForTryForBaby(Sim sim)
        {
            GreyedOutTooltipCallback greyedOutTooltipCallback = null;
            List<Sim> list = new List<Sim>();
            List<Sim> simsAtLot = sim.LotCurrent.GetSims();
            foreach (Sim current in simsAtLot)
            {
                if (sim.CanGetRomantic(current, true) && Pregnancy.CanTryForBaby(sim, current, ref greyedOutTooltipCallback) && PhotoBooth.DoSimsMeetWooHooRequirements(sim, current))
                {
                    list.Add(current);
                }
            }
            return list;
        }

        /// <summary>
        /// Example: liking 85 passes at any mood; liking 70 passes only if both moods are at least
        /// 40; liking 55 always fails with the default tunables.
        /// </summary>
        private static bool DoSimsMeetWooHooRequirements(Sim actor, Sim target)
        {
            Relationship relationship = Relationship.Get(actor, target, false);
            return relationship != null && (relationship.LTR.Liking >= kWooHooLTRAcceptRegardlessofMood || (relationship.LTR.Liking >= kWooHooLTRAcceptIfInGoodMood && target.MoodManager.MoodValue >= kWooHooMinMood && actor.MoodManager.MoodValue >= kWooHooMinMood));
        }

        private static bool DoSimsMeetMakeOutRequirements(Sim actor, Sim target)
        {
            Relationship relationship = Relationship.Get(actor, target, false);
            return relationship != null && relationship.LTR.Liking >= kLTRForWooHooAndRomantic;
        }
        #endregion
        #region Routing
        /// <summary>
        /// Convenience overload that also clears the actor from the enter line after the attempt.
        /// </summary>
        public bool RouteToAndEnterPhotoBooth(Sim actor, InteractionInstance ii, bool isMaster)
        {
            return RouteToAndEnterPhotoBooth(actor, ii, true, isMaster);
        }
        /// <summary>
        /// Waits up to 30 on the door line, then routes to RoutingSlot; only a Sim that reaches the
        /// slot while HasSpaceFor still holds is added to the use list, played through the entry
        /// animations and faded out. Returns true only in that case. The door line is left after
        /// any turn, and checkDoorLock only controls whether the enter line is also left.
        /// </summary>
        public bool RouteToAndEnterPhotoBooth(Sim actor, InteractionInstance ii, bool checkDoorLock, bool isMaster)
        {
            bool success = false;
            if (this.SimLine.WaitForTurn(ii, this, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, 30f))
            {
                bool routeSucceeded = false;
                if (isMaster)
                {
                    // The master uses the in-use-checking route; the partner uses a plain route,
                    // since the master may already be inside.
                    routeSucceeded = actor.RouteToSlotAndCheckInUse(this, RoutingSlot) && this.HasSpaceFor(actor);
                }
                else
                {
                    routeSucceeded = actor.RouteToSlot(this, RoutingSlot) && this.HasSpaceFor(actor);
                }
                { 
                    if (routeSucceeded)
                    {
                        if (!this.IsActorUsingMe(actor))
                        {
                            // Guarded so that a Sim entering again is not added to the use list
                            // twice.
                            this.AddToUseList(actor);
                        }
                        ii.AcquireStateMachine("photobooth");
                        ii.SetActorAndEnter("x", actor, "EnterPhotoBooth");
                        ii.SetActor("PhotoBooth", this);
                        ii.Animate("x", "OpenCurtainEnterAndClose");
                        ii.Animate("x", "ExitPhotoBooth");
                        // Fading out hides the Sim while it is inside the booth;
                        // RouteOutOfPhotoBooth fades it back in.
                        actor.FadeOut(true, false, 0f);
                        success = true;
                    }
                    this.SimLine.RemoveFromQueue(actor);
                }
            }
            if (checkDoorLock)
            {
                this.mEnterLine.RemoveFromQueue(actor);
            }
            return success;
        }

        /// <summary>
        /// Only compares the current UseCount with Capacity; the sim argument plays no part in the
        /// result.
        /// </summary>
        private bool HasSpaceFor(Sim sim)
        {
            return base.UseCount < PhotoBooth.Capacity;
        }

        /// <summary>
        /// Empty exception list, so every Sim inside is told to leave.
        /// </summary>
        public int RemoveSims()
        {
            return RemoveSimsExceptFor(new List<Sim>());
        }

        public int RemoveSimsExceptFor(Sim sim)
        {
            List<Sim> exceptionsList = new List<Sim>();
            exceptionsList.Add(sim);
            return RemoveSimsExceptFor(exceptionsList);
        }

        /// <summary>
        /// For each Sim inside that is not in exceptionsList (a null list excepts nobody), puts an
        /// Exit interaction at the front of its queue with required-NPC priority so it leaves
        /// promptly.
        /// </summary>
        public int RemoveSimsExceptFor(List<Sim> exceptionsList)
        {
            int num = 0;
            foreach (Sim sim in ActorsUsingMe)
            {
                if (exceptionsList == null || !exceptionsList.Contains(sim)) 
                {
                    InteractionInstance item = PhotoBooth.Exit.Singleton.CreateInstance(this, sim, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false);
                    sim.InteractionQueue.AddNext(item);
                }
            }
            return num;
        }

        /// <summary>
        /// Returns true at once for a Sim not inside. Otherwise it waits its turn on the exit line,
        /// pushes other Sims off the booth's footprint (sparing both partners of a paired
        /// interaction), fades the actor in, and plays the exit that exitType picks. Returns the
        /// result of the exit route; the use list and exit queue are cleared either way.
        /// </summary>
        public bool RouteOutOfPhotoBooth(Sim actor, InteractionInstance ii, PhotoBoothExitType exitType)
        {
            if (!this.IsActorUsingMe(actor))
            {
                return true;
            }
            // The exit continues even if the wait fails; isInQueue only decides whether the queue
            // entry is removed at the end.
            bool isInQueue = this.mExitLine.WaitForTurn(ii, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, 30f);
            List<Sim> simExceptions = new List<Sim>();
            TakePhotoWith takePhotoWithII = ii as TakePhotoWith;
            if (takePhotoWithII != null)
            {
                simExceptions.Add(takePhotoWithII.PhotoMaster);
                simExceptions.Add(takePhotoWithII.PhotoSlave);
            }

            WooHoo woohooII = ii as WooHoo;
            if (woohooII != null)
            {
                simExceptions.Add(woohooII.WooHooee);
                simExceptions.Add(woohooII.WooHooer);
            }
            this.PushSimsFromFootprint(FootprintPathingHash, actor, simExceptions, false);
            ii.AcquireStateMachine("photobooth");
            ii.SetActorAndEnter("x", actor, "EnterPhotoBooth");
            ii.SetActor("PhotoBooth", this);
            actor.FadeIn(true, 0f);
            ii.AnimateSim("OpenCurtainAndExitAndCloseCurtain");
            bool success = true;
            switch (exitType)
            {
                // A plain exit walks to a point 2 to 3 units from the booth's floor position, with
                // line-of-sight checks and no interruption by exit reasons.
                case PhotoBoothExitType.Regular:
                    {
                        ii.AnimateSim("ExitPhotoBooth");
                        Route route = actor.CreateRoute();
                        route.SetOption(Route.RouteOption.StopAtSlot, true);
                        route.SetOption(Route.RouteOption.DoLineOfSightChecksAtPoints, true);
                        route.SetOption(Route.RouteOption.DoLosToOriginAtGoal, true);
                        route.SetOption(Route.RouteOption.DoLineOfSightChecksAtPortals, true);
                        RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
                        radialRangeDestination.mCenterPoint = base.PositionOnFloor;
                        radialRangeDestination.mfMinRadius = 2f;
                        radialRangeDestination.mfMaxRadius = 3f;
                        radialRangeDestination.mfPreferredRadius = 4f;
                        radialRangeDestination.mfPreferredSpacing = 0.2f;
                        radialRangeDestination.ScoreFunctionWeights[6] = 0.1f;
                        route.AddDestination(radialRangeDestination);
                        route.ExitReasonsInterrupt = (int)ExitReason.None;
                        route.Plan();
                        success = actor.DoRoute(route);
                        
                    }
                    break;
                // The three strip exits route without running to RoutingSlot_2 and play their
                // special animation there, or fall back to the plain exit animation when that
                // route fails.
                case PhotoBoothExitType.RetrivePhoto:
                    {
                        Route route4 = actor.CreateRoute();
                        route4.SetOption(Route.RouteOption.AllowRunPath, false);
                        route4.ExitReasonsInterrupt = (int)ExitReason.None;
                        route4.PlanToSlot(ii.Target, Slot.RoutingSlot_2);
                        success = actor.DoRoute(route4);
                        if (success)
                        {
                            ii.AnimateSim("RetrivePhotoAndExit");
                        }
                        else
                        {
                            ii.AnimateSim("ExitPhotoBooth");
                        }
                    }
                    break;
                case PhotoBoothExitType.ExitAndTear:
                    {
                        Route route2 = actor.CreateRoute();
                        route2.SetOption(Route.RouteOption.AllowRunPath, false);
                        route2.ExitReasonsInterrupt = (int)ExitReason.None;
                        route2.PlanToSlot(ii.Target, Slot.RoutingSlot_2);
                        success = actor.DoRoute(route2);
                        if (success)
                        {
                            ii.AnimateSim("ExitPhotoBoothAndTearUpPhoto");
                        }
                        else
                        {
                            ii.AnimateSim("ExitPhotoBooth");
                        }
                    }
                    break;
                case PhotoBoothExitType.Kickbooth:
                    {
                        Route route3 = actor.CreateRoute();
                        route3.SetOption(Route.RouteOption.AllowRunPath, false);
                        route3.ExitReasonsInterrupt = (int)ExitReason.None;
                        route3.PlanToSlot(ii.Target, Slot.RoutingSlot_2);
                        success = actor.DoRoute(route3);
                        if (success)
                        {
                            ii.AnimateSim("KickBooth");
                        }
                        else
                        {
                            ii.AnimateSim("ExitPhotoBooth");
                        }
                    }
                    break;
                default:
                    break;
            }
            // Removal is guarded because some other step may already have taken the actor off the
            // use list.
            if (this.IsActorUsingMe(actor))
            {
                this.RemoveFromUseList(actor);
            }
            if (isInQueue)
            {
                this.mExitLine.RemoveFromQueue(actor);
            }
            return success;
        }

        #endregion

        /// <summary>
        /// A solo photo session: pays on community lots, enters the booth alone, generates a
        /// four-picture strip into the actor's inventory, then exits by retrieving the strip or
        /// kicking the booth.
        /// </summary>
        public sealed class TakePhoto : Interaction<Sim, PhotoBooth>
        {
            /// <summary>
            /// The parameterized constructor is used for the pie-menu entries; the default one
            /// backs Singleton, whose PhotoType is Regular.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, PhotoBooth, TakePhoto>
            {
                public PhotoPoseType PhotoType;
                public string MenuText = LocalizeString("Regular");

                public Definition() { }
                public Definition(string text, PhotoPoseType type)
                {
                    MenuText = text;
                    PhotoType = type;
                }

                /// <summary>
                /// Groups the entries under one "Take Photo..." submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    string[] groupPathStrings = new string[1] { (LocalizeString("TakePhoto")) + Localization.Ellipsis };
                    return groupPathStrings;
                }

                /// <summary>
                /// Adds a Regular and a Silly entry; on community lots their labels come from the
                /// keys ending in "Cost", which take kCostToUsePhotoBooth as a parameter.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PhotoBooth target, List<InteractionObjectPair> results)
                {
                    if (target.LotCurrent.IsCommunityLot)
                    {
                        results.Add(new InteractionObjectPair(new PhotoBooth.TakePhoto.Definition(LocalizeString("RegularCost", kCostToUsePhotoBooth), PhotoPoseType.Regular), iop.Target));
                        results.Add(new InteractionObjectPair(new PhotoBooth.TakePhoto.Definition(LocalizeString("SillyCost", kCostToUsePhotoBooth), PhotoPoseType.Silly), iop.Target));
                    }
                    else
                    {
                        results.Add(new InteractionObjectPair(new PhotoBooth.TakePhoto.Definition(LocalizeString("Regular"), PhotoPoseType.Regular), iop.Target));
                        results.Add(new InteractionObjectPair(new PhotoBooth.TakePhoto.Definition(LocalizeString("Silly"), PhotoPoseType.Silly), iop.Target));
                    }
                }

                protected override string GetInteractionName(Sim actor, PhotoBooth target, InteractionObjectPair iop)
                {
                    return this.MenuText;
                }

                /// <summary>
                /// Greyed out with a tooltip when funds are short on a community lot; otherwise
                /// hidden when the actor is already inside, the booth is in use, or the door is
                /// locked.
                /// </summary>
                protected override bool Test(Sim a, PhotoBooth target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.LotCurrent.IsCommunityLot && a.FamilyFunds < kCostToUsePhotoBooth)
                    {
                        greyedOutTooltipCallback = delegate()
                        {
                            return LocalizeString("NotEnoughMoney");
                        };
                        return false;
                    }
                    if (target.SimIsInside(a))
                    {
                        return false;
                    }
                    return !target.InUse && !target.LockDoor;
                }
            }
            [Tunable]
            [TunableComment("Cost to use photobooth.  Default:  10")]
            public static int kCostToUsePhotoBooth = 10;
            public static readonly InteractionDefinition Singleton = new PhotoBooth.TakePhoto.Definition();
            [Persistable(false)]
            private OneShotFunction mTakePhotoBoothPictureOneShot;
            /// <summary>
            /// Sized to hold one key per picture in the strip.
            /// </summary>
            private ResourceKey[] mPhotosTaken = new ResourceKey[NUM_PICTURES_IN_STRIP];
            /// <summary>
            /// Locks the door before routing so no other interaction can start while this Sim walks
            /// over; each early return unlocks it again.
            /// </summary>
            protected override bool Run()
            {
                bool returnToInventory = true;
                bool standardExitA = false;
                PhotoBooth.TakePhoto.Definition definition = this.InteractionDefinition as PhotoBooth.TakePhoto.Definition;
                if (this.Target.LockDoor)
                {
                    return false;
                }
                this.Target.LockDoor = true;
                // checkDoorLock is false because a solo session never enters the enter line.
                if (!this.Target.RouteToAndEnterPhotoBooth(this.Actor, this, false, true))
                {
                    this.Target.LockDoor = false;
                    return false;
                }
                // Funds are checked again after entry since they may have changed while routing;
                // on failure the Sim routes back out of the booth.
                if (this.Target.LotCurrent.IsCommunityLot)
                {
                    // Funds are checked again after entry since they may have changed while
                    // routing; on failure the Sim routes back out of the booth.
                    if (this.Actor.FamilyFunds < kCostToUsePhotoBooth)
                    {
                        this.Target.RouteOutOfPhotoBooth(this.Actor, this, PhotoBoothExitType.Regular);
                        this.Target.LockDoor = false;
                        return false;
                    }
                    this.Actor.ModifyFunds(-kCostToUsePhotoBooth);
                }
                this.Target.EnableFootprint(PhotoBooth.FootprintPathingHash);
                // After a successful entry the actor is on the use list, so the first branch
                // normally runs; standardExitA keeps the exit call matched to the entry call used.
                if (this.Target.IsActorUsingMe(this.Actor))
                {
                    this.StandardEntry(false);
                }
                else
                {
                    this.StandardEntry();
                    standardExitA = true;
                }
                this.BeginCommodityUpdates();
                // Set just before the picture so the pose helpers see this session's type.
                PhotoBooth.m_PhotoBoothMode = definition.PhotoType;
                this.EnterStateMachine("photobooth", "EnterPhotoBooth", "x");
                this.SetActor("x", this.Actor);
                this.SetActor("PhotoBooth", this.Target);
                this.SetActor("x", this.Actor);
                this.AnimateSim("TakePhoto");
                this.TakePhotoBoothPicture();
                EventTracker.SendEvent(EventTypeId.kTakenPhotoInPhotoBooth, this.Actor as IActor, this.Target);
                this.AnimateSim("ExitPhotoBooth");
                this.Target.DisableFootprint(PhotoBooth.FootprintPathingHash);
                // The result of the exit route becomes the interaction result and the flag passed
                // to EndCommodityUpdates.
                if (RandomUtil.RandomChance(kPhotoStuckChance))
                {
                    returnToInventory = this.Target.RouteOutOfPhotoBooth(this.Actor, this, PhotoBoothExitType.Kickbooth);
                }
                else
                {
                    returnToInventory = this.Target.RouteOutOfPhotoBooth(this.Actor, this, PhotoBoothExitType.RetrivePhoto);
                }
                Actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Objects/Entertainment/PhotoBooth:PhotoInInventory"), StyledNotification.NotificationStyle.kSystemMessage);
                this.EndCommodityUpdates(returnToInventory);
                if (standardExitA)
                {
                    this.StandardExit();
                }
                else
                {
                    this.StandardExit(false, false);
                }
                this.Target.LockDoor = false;
                return returnToInventory;
            }

            /// <summary>
            /// Runs the picture work as a separate simulator one-shot, and the one-shot clears the
            /// field when done.
            /// </summary>
            private void TakePhotoBoothPicture()
            {
                mTakePhotoBoothPictureOneShot = new OneShotFunction(TakePhotoBoothPictureOneShot);
                mTakePhotoBoothPictureOneShot.Dispose();
                Simulator.AddObject(mTakePhotoBoothPictureOneShot);
            }
            [TaskSaveSafe(false)]
            private void TakePhotoBoothPictureOneShot()
            {
                ObjectGuid mThisOneShot = mTakePhotoBoothPictureOneShot.ObjectId;
                if (Actor.IsSelectable)
                {
                    ResourceKey poseKey1;
                    ResourceKey poseKey2;
                    ResourceKey poseKey3;
                    ResourceKey poseKey4;
                    bool isPictureFailed = false;

                    if (!ThumbnailManager.GeneratePhotoBoothPicture(Actor.ObjectId.Value, Actor.ObjectId.Value, ThumbnailSizeMask.Large, out poseKey1))
                        isPictureFailed = true;
                    if (!ThumbnailManager.GeneratePhotoBoothPicture(Actor.ObjectId.Value, Actor.ObjectId.Value, ThumbnailSizeMask.Large, out poseKey2))
                        isPictureFailed = true;
                    if (!ThumbnailManager.GeneratePhotoBoothPicture(Actor.ObjectId.Value, Actor.ObjectId.Value, ThumbnailSizeMask.Large, out poseKey3))
                        isPictureFailed = true;
                    if (!ThumbnailManager.GeneratePhotoBoothPicture(Actor.ObjectId.Value, Actor.ObjectId.Value, ThumbnailSizeMask.Large, out poseKey4))
                        isPictureFailed = true;
                    {
                        if (!isPictureFailed)
                        {
                            ResourceKey poseKey5;
                            if (ThumbnailManager.StitchPhotoboothPictures(poseKey1, poseKey2, poseKey3, poseKey4, ThumbnailSizeMask.Large, out poseKey5))
                            {
                                PictureFrameInitParameters photoParams = new PictureFrameInitParameters(Actor, poseKey5);
                                IGameObject pictureFrame = GlobalFunctions.CreateObjectOutOfWorld(
                                 "FramePhotoStrip",
                                 ProductVersion.BaseGame,
                                 "Sims3.Gameplay.Objects.Miscellaneous.PhotoBoothPictureFrame",
                                 photoParams);
                                if (!this.Actor.Inventory.TryToAdd(pictureFrame))
                                {
                                    pictureFrame.Destroy();
                                }
                            }
                        }
                    }
                }
                {
                    Simulator.DestroyObject(mThisOneShot);
                    mTakePhotoBoothPictureOneShot = null;
                }
            }
        }

        /// <summary>
        /// A paired photo session: the Sim who picks it becomes the master, queues a linked copy on
        /// the chosen partner, and both enter, sync, pose together and leave; the master pays,
        /// gains liking and gets the strip exit.
        /// </summary>
        public sealed class TakePhotoWith : Interaction<Sim, PhotoBooth>
        {
            private sealed class Definition : InteractionDefinition<Sim, PhotoBooth, TakePhotoWith>
            {
                public PhotoPoseType PhotoType;
                public string MenuText = LocalizeString("Regular");

                public Definition() { }
                public Definition(string text, PhotoPoseType type) 
                { 
                    MenuText = text;
                    PhotoType = type;
                }
                /// <summary>
                /// Walks every PhotoPoseType value, so a child actor gets Regular and Silly and an
                /// older actor gets all three; non-community labels end with an ellipsis because a
                /// Sim picker follows.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PhotoBooth target, List<InteractionObjectPair> results)
                {
                    foreach (PhotoPoseType item in Enum.GetValues(typeof(PhotoPoseType)))
                    {
                        // Child to Adult trying to take a romantic picture.
                        if (item == PhotoPoseType.Romantic && (actor.SimDescription.Child))
                        {
                            continue;
                        }
                        if(target.LotCurrent.IsCommunityLot)
                        {
                            results.Add(new InteractionObjectPair(new PhotoBooth.TakePhotoWith.Definition(LocalizeString(target.m_LocalKeys[(int)item] + "Cost", kCostToUsePhotoBooth), item), iop.Target));
                        }
                        else
                        {
                            results.Add(new InteractionObjectPair(new PhotoBooth.TakePhotoWith.Definition(LocalizeString(target.m_LocalKeys[(int)item]) + Localization.Ellipsis, item), iop.Target));
                        }
                    }
                }

                protected override string GetInteractionName(Sim actor, PhotoBooth target, InteractionObjectPair iop)
                {
                    return MenuText;
                }

                /// <summary>
                /// Only user-directed; it also needs funds on community lots, an unlocked door and
                /// at least one eligible partner. Romantic checks against the make-out gate, and
                /// the others against the photo-partner list.
                /// </summary>
                protected override bool Test(Sim a, PhotoBooth target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.LotCurrent.IsCommunityLot && a.FamilyFunds < kCostToUsePhotoBooth)
                    {
                        greyedOutTooltipCallback = delegate()
                            {
                                return LocalizeString("NotEnoughMoney");
                            };
                        return false;
                    }
                    if (isAutonomous)
                    {
                        return false;
                    }
                    if (target.LockDoor)
                    {
                        return false;
                    }
                    if (PhotoType == PhotoPoseType.Romantic)
                    {
                        return PhotoBooth.GetPotentialLovers(a, false).Count > 0;
                    }
                    else
                    {
                        return PhotoBooth.GetPotentialPhotoPatners(a, PhotoType == PhotoPoseType.Romantic).Count > 0;
                    }
                }

                /// <summary>
                /// Fills the Sim picker with a single selectable row, so exactly one partner is
                /// chosen; Romantic lists lovers by the make-out gate.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, 
                    out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    Sim sim = parameters.Actor as Sim;
                    switch (PhotoType)
                    {
                        case PhotoPoseType.Regular:
                        case PhotoPoseType.Silly:
                            this.PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialPhotoPatners(sim, PhotoType == PhotoPoseType.Romantic), false);
                            break;
                        case PhotoPoseType.Romantic:
                            this.PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialLovers(sim, false), false);
                            break;
                        default:
                            this.PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialPhotoPatners(sim, PhotoType == PhotoPoseType.Romantic), false);
                            break;
                    }
                }
            }
            [Tunable]
            [TunableComment("Cost to use photobooth.  Default:  10")]
            public static int kCostToUsePhotoBooth = 10;
            public static readonly InteractionDefinition Singleton = new PhotoBooth.TakePhotoWith.Definition();

            /// <summary>
            /// Set per run: true only for the instance whose PhotoSlave was empty on entry to Run.
            /// </summary>
            private bool isMaster;
            /// <summary>
            /// Both instances carry the same master and partner, so each side's code and
            /// RouteOutOfPhotoBooth's exceptions refer to the same two Sims.
            /// </summary>
            public Sim PhotoMaster;
            public Sim PhotoSlave;
            [Persistable(false)]
            private OneShotFunction mTakePhotoBoothPictureOneShot;

            /// <summary>
            /// The master waits on the enter line, queues the linked partner instance, and both
            /// route in. After StartSync the master drives the shared animation and the picture,
            /// while the partner only idles, syncs and exits plainly. Failures before sync make the
            /// master empty the booth.
            /// </summary>
            protected override bool Run()
            {
                PhotoBooth.TakePhotoWith.Definition definition = this.InteractionDefinition as PhotoBooth.TakePhotoWith.Definition;
                this.isMaster = false;
                // PhotoSlave is empty only on the user-picked instance; the partner's copy has it
                // preset below, which is how each side knows its role.
                if (PhotoSlave == null)
                {
                    PhotoMaster = this.Actor;
                    PhotoSlave = this.GetSelectedObject() as Sim;
                    isMaster = true;
                }
                if (PhotoSlave == null || this.Target.LockDoor)
                {
                    return false;
                }

                if (isMaster && !this.Actor.HasExitReason())
                {
                    if (!this.Target.mEnterLine.WaitForTurn(this, Actor, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, 30))
                    {
                        return false;
                    }
                    // AddNext puts the linked copy at the front of the partner's queue, and
                    // presetting both Sims makes that copy run as the follower.
                    InteractionInstance item = PhotoBooth.TakePhotoWith.Singleton.CreateInstance(this.Target, this.PhotoSlave, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                    PhotoBooth.TakePhotoWith photoTakerSlave = item as PhotoBooth.TakePhotoWith;
                    photoTakerSlave.LinkedInteractionInstance = this;
                    photoTakerSlave.PhotoMaster = this.PhotoMaster;
                    photoTakerSlave.PhotoSlave = this.PhotoSlave;
                    this.PhotoSlave.InteractionQueue.AddNext(item);
                }
                // Bails out if the linked pair can no longer be synced.
                if (!this.SafeToSync())
                {
                    return false;
                }
                if (!this.Target.RouteToAndEnterPhotoBooth(this.Actor, this, false, isMaster))
                {
                    if (this.isMaster)
                    {
                        this.Target.RemoveSims();
                    }
                    return false;
                }
                // The mode is written and the fee charged by the master only, after it has
                // entered; a failed funds check makes everyone inside leave.
                if(isMaster)
                {
                    PhotoBooth.m_PhotoBoothMode = definition.PhotoType;
                    // Only the master pays, and only after entering; a failed check here sends
                    // everyone inside back out.
                    if (Target.LotCurrent.IsCommunityLot)
                    {
                        if (Actor.FamilyFunds < kCostToUsePhotoBooth)
                        {
                            this.Target.RemoveSims();
                            return false;
                        }
                        Actor.ModifyFunds(-kCostToUsePhotoBooth);
                    }
                }
                this.StandardEntry(false);
                // Keeps each Sim idling inside while StartSync waits for the other side.
                this.Actor.LoopIdle();
                if (!this.StartSync(this.isMaster))
                {
                    if (this.isMaster)
                    {
                        this.Target.RemoveSims();
                    }
                    this.StandardExit(false, false);
                    return false;
                }
                this.BeginCommodityUpdates();
                // Locked only after both sides are past StartSync, and so after the partner's own
                // LockDoor check at the top of Run; Cleanup unlocks it.
                this.Target.LockDoor = true;
                if (isMaster)
                {
                    Target.EnableFootprint(PhotoBooth.FootprintPathingHash);
                    this.EnterStateMachine("photobooth", "EnterPhotoBooth", "x");
                    this.SetActorAndEnter("x", this.PhotoMaster, "EnterPhotoBooth");
                    this.SetActorAndEnter("y", this.PhotoSlave, "EnterPhotoBooth");
                    this.SetActor("x", this.PhotoMaster);
                    this.SetActor("PhotoBooth", this.Target);
                    this.SetActor("y", this.PhotoSlave);
                    // Both Sims' dynamic footprints stay off during the joint animation and come
                    // back after StandardExit below.
                    this.PhotoMaster.SimRoutingComponent.DisableDynamicFootprint();
                    this.PhotoSlave.SimRoutingComponent.DisableDynamicFootprint();
                    this.AnimateJoinSims("TakePictureGroup");
                    EventTracker.SendEvent(EventTypeId.kTakenPhotoInPhotoBooth, PhotoMaster as IActor, this.PhotoSlave);
                    this.TakePhotoBoothPicture();

                    AnimateSim("ExitPhotoBooth");
                    // The partner's exit animation is played without yielding, so both Sims leave
                    // the booth animation together.
                    AnimateNoYield("y", "ExitPhotoBooth");
                }
                // The master finishes the linked interaction and both then wait for sync
                // completion before exiting, so neither leaves while the other is still animating.
                this.FinishLinkedInteraction(isMaster);
                this.WaitForSyncComplete();
                if (isMaster)
                {
                    // Relationship.Get with true is used here because the pair is known, and the
                    // liking gain goes only to the master's side.
                    Relationship relation = Relationship.Get(PhotoMaster, PhotoSlave, true);
                    relation.LTR.UpdateLiking(kLTRIncreaseOnPhoto);
                    Target.DisableFootprint(PhotoBooth.FootprintPathingHash);
                    if (RandomUtil.RandomChance(kPhotoStuckChance))
                    {
                        this.Target.RouteOutOfPhotoBooth(PhotoMaster, this, PhotoBoothExitType.Kickbooth);
                    }
                    else
                    {
                        this.Target.RouteOutOfPhotoBooth(PhotoMaster, this, PhotoBoothExitType.RetrivePhoto);
                    }
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Objects/Entertainment/PhotoBooth:PhotoInInventory"), StyledNotification.NotificationStyle.kSystemMessage);
                }
                else
                {
                    this.Target.RouteOutOfPhotoBooth(this.Actor, this, PhotoBoothExitType.Regular);
                }
                this.EndCommodityUpdates(true);
                this.StandardExit(false, false);
                if (this.isMaster)
                {
                    PhotoMaster.SimRoutingComponent.EnableDynamicFootprint();
                    PhotoSlave.SimRoutingComponent.EnableDynamicFootprint();
                }
                return true;
            }

            /// <summary>
            /// Runs on every instance whatever the outcome, so the door is always unlocked and the
            /// actor leaves the enter line.
            /// </summary>
            public override void Cleanup()
            {
                this.Target.LockDoor = false;
                this.Target.mEnterLine.RemoveFromQueue(base.Actor);
                base.Cleanup();
            }

            private void TakePhotoBoothPicture()
            {
                mTakePhotoBoothPictureOneShot = new OneShotFunction(TakePhotoBoothPictureOneShot);
                mTakePhotoBoothPictureOneShot.Dispose();
                Simulator.AddObject(mTakePhotoBoothPictureOneShot);
            }
            [TaskSaveSafe(false)]
            private void TakePhotoBoothPictureOneShot()
            {
                ObjectGuid mThisOneShot = mTakePhotoBoothPictureOneShot.ObjectId;
                if (Actor.IsSelectable)
                {
                    ResourceKey poseKey1;
                    ResourceKey poseKey2;
                    ResourceKey poseKey3;
                    ResourceKey poseKey4;
                    bool isPictureFailed = false;

                    if (!ThumbnailManager.GeneratePhotoBoothPicture(PhotoMaster.ObjectId.Value, PhotoSlave.ObjectId.Value, ThumbnailSizeMask.Large, out poseKey1))
                        isPictureFailed = true;
                    if (!ThumbnailManager.GeneratePhotoBoothPicture(PhotoMaster.ObjectId.Value, PhotoSlave.ObjectId.Value, ThumbnailSizeMask.Large, out poseKey2))
                        isPictureFailed = true;
                    if (!ThumbnailManager.GeneratePhotoBoothPicture(PhotoMaster.ObjectId.Value, PhotoSlave.ObjectId.Value, ThumbnailSizeMask.Large, out poseKey3))
                        isPictureFailed = true;
                    if (!ThumbnailManager.GeneratePhotoBoothPicture(PhotoMaster.ObjectId.Value, PhotoSlave.ObjectId.Value, ThumbnailSizeMask.Large, out poseKey4))
                        isPictureFailed = true;
                    {
                        if (!isPictureFailed)
                        {
                            ResourceKey poseKey5;
                            if (ThumbnailManager.StitchPhotoboothPictures(poseKey1, poseKey2, poseKey3, poseKey4, ThumbnailSizeMask.Large, out poseKey5))
                            {
                                PictureFrameInitParameters photoParams = new PictureFrameInitParameters(PhotoMaster, poseKey5);
                                IGameObject pictureFrame = GlobalFunctions.CreateObjectOutOfWorld(
                                 "FramePhotoStrip",
                                 ProductVersion.BaseGame,
                                 "Sims3.Gameplay.Objects.Miscellaneous.PhotoBoothPictureFrame",
                                 photoParams);
                                if (!this.Actor.Inventory.TryToAdd(pictureFrame))
                                {
                                    pictureFrame.Destroy();
                                }
                            }
                        }
                    }
                }
                {
                    Simulator.DestroyObject(mThisOneShot);
                    mTakePhotoBoothPictureOneShot = null;
                }
            }
        }

        /// <summary>
        /// A paired romantic session in the booth that follows the same master and linked-partner
        /// flow as TakePhotoWith, then runs make-out, WooHoo or try-for-baby and may end with the
        /// torn-photo exit and a public WooHoo buff.
        /// </summary>
        private sealed class WooHoo : Interaction<Sim, PhotoBooth>, ICountsAsIndoorInteraction
        {
            /// <summary>
            /// The default constructor backs Singleton, which gets RomanticType MakeOut (value 0)
            /// and an empty MenuText.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, PhotoBooth, WooHoo>
            {
                public PhotoBoothRomanticType RomanticType;
                public string MenuText = string.Empty;

                public Definition() { }
                public Definition(string text, PhotoBoothRomanticType type) 
                { 
                    MenuText = text;
                    RomanticType = type;
                }

                /// <summary>
                /// Always offers WooHoo, and offers TryForBaby only when at least one Sim on the
                /// lot passes GetSimsValidForTryForBaby.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, PhotoBooth target, List<InteractionObjectPair> results)
                {
                    bool hasTryableCandidates = GetSimsValidForTryForBaby(actor).Count > 0;
                    results.Add(new InteractionObjectPair(new PhotoBooth.WooHoo.Definition(LocalizeString("WooHooInteractionName") + Localization.Ellipsis, PhotoBooth.PhotoBoothRomanticType.WooHoo), iop.Target));
                    if (hasTryableCandidates)
                    {
                        results.Add(new InteractionObjectPair(new PhotoBooth.WooHoo.Definition(LocalizeString("TryForBabyInteractionName") + Localization.Ellipsis, PhotoBooth.PhotoBoothRomanticType.TryForBaby), iop.Target));
                    }
                }

                protected override string GetInteractionName(Sim actor, PhotoBooth target, InteractionObjectPair iop)
                {
                    return MenuText;
                }

                /// <summary>
                /// Only user-directed and only while unlocked; WooHoo entries need a partner
                /// passing the WooHoo gate, and other types need one passing the make-out gate.
                /// </summary>
                protected override bool Test(Sim a, PhotoBooth target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous)
                    {
                        return false;
                    }
                    if (target.LockDoor)
                    {
                        return false;
                    }
                    List<Sim> validSims = GetPotentialLovers(a, RomanticType == PhotoBoothRomanticType.WooHoo);
                    return validSims.Count > 0;
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters,
                    out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    Sim sim = parameters.Actor as Sim;
                    switch (RomanticType)
                    {
                        case PhotoBoothRomanticType.WooHoo:
                            this.PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialLovers(sim, true), false);
                            break;
                        case PhotoBoothRomanticType.MakeOut:
                            this.PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialLovers(sim, false), false);
                            break;
                        case PhotoBoothRomanticType.TryForBaby:
                            this.PopulateSimPicker(ref parameters, out listObjs, out headers, GetSimsValidForTryForBaby(sim), false);
                            break;
                        default:
                            this.PopulateSimPicker(ref parameters, out listObjs, out headers, GetPotentialLovers(sim, true), false);
                            break;
                    }
                }
            }
            public static readonly InteractionDefinition Singleton = new PhotoBooth.WooHoo.Definition();
            /// <summary>
            /// Once both Sims are known, shows the type-specific key with the other Sim as
            /// parameter, so each side's queue names its partner; otherwise it falls back to the
            /// base name.
            /// </summary>
            public override string GetInteractionName()
            {
                if (this.WooHooer != null && this.WooHooee != null)
                {
                    Sim sim = (this.Actor == this.WooHooer) ? this.WooHooee : this.WooHooer;
                    PhotoBooth.WooHoo.Definition definition = this.InteractionDefinition as PhotoBooth.WooHoo.Definition;
                    string text = null;
                    switch (definition.RomanticType)
                    {
                        case PhotoBoothRomanticType.WooHoo:
                            text = "WooHooWith";
                            break;
                        case PhotoBoothRomanticType.MakeOut:
                            text = "makeOutWith";
                            break;
                        case PhotoBoothRomanticType.TryForBaby:
                            text = "TryForbabyWith";
                            break;
                        default:
                            break;
                    }
                    return PhotoBooth.LocalizeString(text, new object[]
                {
                    sim
                });
                }
                return base.GetInteractionName();
            }

            private bool isMaster;
            public Sim WooHooer;
            public Sim WooHooee;

            /// <summary>
            /// True only while a WooHoo or TryForBaby animation runs; Cleanup clears it if the
            /// interaction ends after StandardEntry.
            /// </summary>
            private bool isWooHooing;

            /// <summary>
            /// Master and partner roles are assigned as in TakePhotoWith.Run; only the master plays
            /// the joint animation, applies its results and decides whether a picture was taken.
            /// </summary>
            protected override bool Run()
            {
                PhotoBooth.WooHoo.Definition definition = this.InteractionDefinition as PhotoBooth.WooHoo.Definition;
                this.isMaster = false;
                bool takeWooHooPicture = false;
                // WooHooer is empty only on the user-picked instance; the partner's copy has both
                // Sims preset.
                if (this.WooHooer == null)
                {
                    this.WooHooer = this.Actor;
                    this.WooHooee = this.GetSelectedObject() as Sim;
                    this.isMaster = true;
                }
                if (this.Target.LockDoor)
                {
                    return false;
                }

                if (this.isMaster && !this.Actor.HasExitReason())
                {
                    if (!this.Target.mEnterLine.WaitForTurn(this, Actor, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, 30))
                    {
                        return false;
                    }
                    InteractionInstance item = PhotoBooth.WooHoo.Singleton.CreateInstance(this.Target, this.WooHooee, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                    PhotoBooth.WooHoo photoTakerSlave = item as PhotoBooth.WooHoo;
                    photoTakerSlave.LinkedInteractionInstance = this;
                    photoTakerSlave.WooHooer = this.WooHooer;
                    photoTakerSlave.WooHooee = this.WooHooee;
                    this.WooHooee.InteractionQueue.AddNext(item);
                }
                if (!this.SafeToSync())
                {
                    return false;
                }
                if (!this.Target.RouteToAndEnterPhotoBooth(this.Actor, this, false, isMaster))
                {
                    if (this.isMaster)
                    {
                        this.Target.RemoveSims();
                    }
                    return false;
                }
                this.StandardEntry(false);
                this.Actor.LoopIdle();
                // If sync fails after entry, this Sim routes itself back out rather than emptying
                // the whole booth.
                if (!this.StartSync(this.isMaster))
                {
                    this.Target.RouteOutOfPhotoBooth(this.Actor, this, PhotoBoothExitType.Regular);
                    this.StandardExit(false, false);
                    return false;
                }
                this.BeginCommodityUpdates();
                this.Target.LockDoor = true;
                if (isMaster)
                {
                    this.Target.EnableFootprint(PhotoBooth.FootprintPathingHash);
                    this.AcquireStateMachine("photobooth");
                    this.SetActorAndEnter("x", this.Actor, "EnterPhotoBooth");
                    this.SetActorAndEnter("y", this.WooHooee, "EnterPhotoBooth");
                    this.SetActor("PhotoBooth", this.Target);
                    switch (definition.RomanticType)
                    {
                        // TryForBaby sends the WooHoo event for the actor only, runs the
                        // post-WooHoo effects, rolls pregnancy for the chosen partner at
                        // kBabyMadeChance, and rolls the picture chance.
                        case PhotoBoothRomanticType.TryForBaby:
                            this.isWooHooing = true;
                            this.AnimateJoinSims("WooHoo");
                            EventTracker.SendEvent(EventTypeId.kWoohooInPhotoBooth, this.Actor as IActor, this.Target);
                            SocialCallback.RunPostWoohoo(this.Actor, this.WooHooee, this.Target);
                            if (Pregnancy.ShouldImpregnate(this.WooHooee, this.Actor, kBabyMadeChance))
                            {
                                Pregnancy.Start(this.WooHooee, this.Actor); 
                            }
                            if (RandomUtil.RandomChance01(kChanceWooHooPicture))
                            {
                                takeWooHooPicture = true;
                            }
                            break;
                        // WooHoo sends the event for both Sims but makes no pregnancy roll.
                        case PhotoBoothRomanticType.WooHoo:
                            this.isWooHooing = true;
                            this.AnimateJoinSims("WooHoo");
                            EventTracker.SendEvent(EventTypeId.kWoohooInPhotoBooth, this.Actor as IActor, this.Target);
                            EventTracker.SendEvent(EventTypeId.kWoohooInPhotoBooth, this.WooHooee as IActor, this.Target);
                            SocialCallback.RunPostWoohoo(this.Actor, this.WooHooee, this.Target);
                            if (RandomUtil.RandomChance01(kChanceWooHooPicture))
                            {
                                takeWooHooPicture = true;
                            }
                            break;
                        // MakeOut sends a social event in each direction, with the receiving flag
                        // set on the second, and never leads to a picture.
                        case PhotoBoothRomanticType.MakeOut:
                            this.AnimateJoinSims("MakeOut");
                            EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, this.Actor, this.WooHooee, "Make Out", false, true, false, CommodityTypes.Undefined));
                            EventTracker.SendEvent(new SocialEvent(EventTypeId.kSocialInteraction, this.WooHooee, this.Actor, "Make Out", true, true, false, CommodityTypes.Undefined));
                            break;
                        default:
                            break;
                    }
                    this.isWooHooing = false;
                    AnimateSim("ExitPhotoBooth");
                    AnimateNoYield("y", "ExitPhotoBooth");
                }
                this.FinishLinkedInteraction(this.isMaster);
                this.WaitForSyncComplete();
                if (this.isMaster)
                {
                    this.Target.DisableFootprint(PhotoBooth.FootprintPathingHash);
                    // TryForBaby skips the liking gain.
                    if (definition.RomanticType != PhotoBoothRomanticType.TryForBaby)
                    {
                        Relationship relation = Relationship.Get(this.WooHooer, this.WooHooee, true);
                        relation.LTR.UpdateLiking(kLTRIncreaseOnWoohoo);
                    }
                    // A picture taken during WooHoo makes the master leave by tearing it up.
                    if (takeWooHooPicture)
                    {
                        this.Target.RouteOutOfPhotoBooth(this.WooHooer, this, PhotoBoothExitType.ExitAndTear);
                    }
                    else
                    {
                        this.Target.RouteOutOfPhotoBooth(this.WooHooer, this, PhotoBoothExitType.Regular);
                    }
                }
                else
                {
                    this.Target.RouteOutOfPhotoBooth(this.Actor, this, PhotoBoothExitType.Regular);
                }
                this.EndCommodityUpdates(true);
                this.StandardExit(false, false);
                if (isMaster)
                {
                    // The buff and notifications are applied after StandardExit, once both Sims
                    // have left the booth.
                    if (takeWooHooPicture)
                    {
                        this.WooHooer.BuffManager.AddElement(BuffNames.PublicWooHoo, Origin.FromWooHooInPublic);
                        this.WooHooee.BuffManager.AddElement(BuffNames.PublicWooHoo, Origin.FromWooHooInPublic);
                        this.WooHooee.ShowTNSIfSelectable(Localization.LocalizeString(this.WooHooee.IsFemale, "Gameplay/Objects/Entertainment/PhotoBooth:ToreUpPhotoEvidenceTNS", new object[]
                        { 
                            this.WooHooee.FullName 
                        }), StyledNotification.NotificationStyle.kSystemMessage);
                        this.WooHooer.ShowTNSIfSelectable(Localization.LocalizeString(this.WooHooer.IsFemale, "Gameplay/Objects/Entertainment/PhotoBooth:ToreUpPhotoEvidenceTNS", new object[] 
                        { 
                            this.WooHooer.FullName 
                        }), StyledNotification.NotificationStyle.kSystemMessage);
                    }
                }
                return true;
            }

            /// <summary>
            /// Unlocks the booth and leaves the enter line for every instance; when no WooHooer was
            /// ever set, it also empties the booth.
            /// </summary>
            public override void Cleanup()
            {
                if (base.StandardEntryCalled && this.isWooHooing)
                {
                    this.isWooHooing = false;
                }
                this.Target.LockDoor = false;
                if (this.WooHooer == null)
                {
                    this.Target.RemoveSims();
                }
                this.Target.mEnterLine.RemoveFromQueue(base.Actor);
                base.Cleanup();
            }
        }

        /// <summary>
        /// A forced way out that RemoveSimsExceptFor queues for each Sim to be removed; it always
        /// passes its test and does a plain exit.
        /// </summary>
        public class Exit : Interaction<Sim, PhotoBooth>
        {
            private sealed class Definition : InteractionDefinition<Sim, PhotoBooth, Exit>
            {
                protected override bool Test(Sim a, PhotoBooth target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, PhotoBooth target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("EP06/CatalogObjects/Name:PhotoBoothGoogie");
                }
            }
            public static readonly InteractionDefinition Singleton = new PhotoBooth.Exit.Definition();

            protected override bool Run()
            {
                return this.Target.RouteOutOfPhotoBooth(Actor, this, PhotoBoothExitType.Regular);
            }
        }
    }
}
