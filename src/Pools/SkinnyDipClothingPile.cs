/*
 * Manages the pile of clothes a skinny-dipping Sim leaves behind. CreateAndPlaceClothingPile
 * spawns the pile near the Sim and tags it with the Sim's description id, and a persisted alarm
 * fades it out after a tunable number of hours. When the Sim is done, TryToFindAndRouteToClothes
 * looks for that pile on the Sim's current lot; if the pile is there, the Sim gets the previous
 * outfit back and the pile is removed. Other Sims can run HideClothes to sneak up and destroy a
 * pile they do not own. The returning owner then finds nothing and gets a towel outfit, an
 * embarrassed buff, a one-time notification and a trait-based reaction instead.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.SimIFace;
using System;


namespace Sims3.Gameplay.Pools
{
    public class SkinnyDipClothingPile : GameObject
    {
        /// <summary>
        /// Description id of the Sim who left the pile. FindClothingPile matches on it, and
        /// HideClothes uses it for its menu name and to exclude the owner.
        /// </summary>
        private ulong mClothingOwnerId;

        [Tunable, TunableComment("Range:  0+  Description:  The skinny dipping clothing be destroyed after this many hours.")]
        static float kHoursClothingExist = 24;

        /// <summary>
        /// Substring(6) drops the leading "Sims3." and the dots become slashes, giving
        /// "Gameplay/Pools/SkinnyDipClothingPile".
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Gameplay.Pools".Substring(6).Replace('.', '/') + "/SkinnyDipClothingPile";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Together with kMinRadiusForSwipingClothes, this defines the ring (0.2 to 0.7 m by
        /// default) that HideClothes routes into before the swipe animation.
        /// </summary>
        [Tunable, TunableComment("Range:  0+  Description:  How close the sim will try to get before playing clothes swipe animation.")]
        private static float kRadiusForSwipingClothes = 0.7f;

        [Tunable, TunableComment("Range:  0+  Description:  We'll try to be this far or farther away from clothes before we swipe animation (prevents sims from standing right on top of clothes).")]
        private static float kMinRadiusForSwipingClothes = 0.2f;

        /// <summary>
        /// Created lazily in ChangeSimToTowelOutfit; only the keys are checked, and every stored
        /// value is true.
        /// </summary>
        private static PairedListDictionary<ulong, bool> sSimsShownClothingStolenTNS = null;

        private AlarmHandle mDisappearAlarm;

        public ulong ClothingOwnerId
        {
            get
            {
                return mClothingOwnerId;
            }
        }

        /// <summary>
        /// Starts the lifetime countdown: after kHoursClothingExist game hours (24 by default),
        /// FadeOutAndDestroy runs. The tunable is read here, so changing it affects only piles
        /// created later.
        /// </summary>
        public override void OnCreation()
        {
            mDisappearAlarm = AddAlarm(kHoursClothingExist, TimeUnit.Hours, new AlarmTimerCallback(this.FadeOutAndDestroy), "Destroy clothing alarm", AlarmType.AlwaysPersisted);
        }

        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(HideClothes.Singleton);
        }

        public void SetOwner(Sim s)
        {
            // CreateAndPlaceClothingPile calls this only after a spot is found, just before the
            // pile enters the world.
            this.mClothingOwnerId = s.SimDescription.SimDescriptionId;
        }

        public void FadeOutAndDestroy()
        {
            FadeOut(false, true);
        }

        /// <summary>
        /// The outfit change happens in place, and nothing in this method routes the Sim. If the
        /// Sim's own pile is on the current lot, the Sim is added to its use list, switched back to
        /// the previous outfit, and the pile is destroyed. Without a pile, a visibly pregnant Sim
        /// still gets the previous outfit back, and any other Sim gets the towel outfit and its
        /// penalties.
        /// </summary>
        public static void TryToFindAndRouteToClothes(Sim s)
        {
            SkinnyDipClothingPile clothes = SkinnyDipClothingPile.FindClothingPile(s);
            if (clothes != null)
            {
                clothes.AddToUseList(s);
                SkinnyDipClothingPile.SwitchToPreviousOutfit(s);
                clothes.Destroy();
            }
            else
            {
                if (s.SimDescription.IsVisuallyPregnant)
                {                    
                    SkinnyDipClothingPile.SwitchToPreviousOutfit(s);
                }
                else
                {                    
                    SkinnyDipClothingPile.ChangeSimToTowelOutfit(s);
                }
            }
        }

        private static void SwitchToPreviousOutfit(Sim s)
        {           
            // The exit reason is saved and cleared so the outfit spin runs with none set. It is
            // then restored, so the caller still sees why the Sim was asked to stop.
            ExitReason exitReason = s.ExitReason;
            s.ClearExitReasons();
            s.SwitchToPreviousOutfitWithSpin();
            s.AddExitReason(exitReason);
        }

        private static SkinnyDipClothingPile FindClothingPile(Sim s)
        {
            // Only the Sim's current lot is searched, so a pile on another lot is never found. If
            // several piles share the owner id, the first one returned by the query wins.
            SkinnyDipClothingPile[] clothes = Queries.GetObjects<SkinnyDipClothingPile>(s.LotCurrent);
            foreach (SkinnyDipClothingPile pile in clothes)
            {
                if (pile.ClothingOwnerId == s.SimDescription.SimDescriptionId)
                {
                    return pile;
                }
            }
            return null;
        }

        private static void ChangeSimToTowelOutfit(Sim s)
        {
            SimDescription mOwner = s.SimDescription;
            mOwner.RemoveOutfits(OutfitCategories.Swimwear, true);
            // Joins the gender prefix, the age prefix and TowelOutfitSuffix; prefixes P and Q give
            // "PQ_towel".
            string towelOutfitName = string.Format("{0}{1}{2}", OutfitUtils.GetGenderPrefix(mOwner.Gender), OutfitUtils.GetAgePrefix(mOwner.Age, true), SkinnyDipClothingPile.TowelOutfitSuffix);

            SimOutfit towelOutfit = OutfitUtils.CreateOutfitForSim(mOwner, ResourceKey.CreateOutfitKeyFromProductVersion(towelOutfitName, ProductVersion.EP3), OutfitCategories.Swimwear, OutfitCategories.Festive, true);
            // If the outfit cannot be created, the Sim keeps its current clothes, but the buff,
            // notification and reaction below still happen.
            if (towelOutfit != null)
            {
                s.SwitchToOutfitWithSpin(towelOutfit.Key);
            }
            s.BuffManager.AddElement(BuffNames.EmbarrassedClothesHidden, Origin.FromClothingHidden);

            // Only Sims in the active household get the notification, at most once per description
            // id for as long as the static dictionary exists.
            if (s.IsInActiveHousehold)
            {               
                if (sSimsShownClothingStolenTNS == null)
                {
                    sSimsShownClothingStolenTNS = new PairedListDictionary<ulong, bool>();
                }

                if (!sSimsShownClothingStolenTNS.ContainsKey(s.SimDescription.SimDescriptionId))
                {
                    sSimsShownClothingStolenTNS.Add(s.SimDescription.SimDescriptionId, true);
                    NotificationSystem.Show(TNSNames.ClothingHiddenTNS, null, s, null, null, new bool[]
                    {
                        s.IsFemale
                    }, false, null, new object[]
                    {
                        s.SimDescription
                    });
                }
            }

            // Reactions follow a priority order: a Sim with a tantrum trait throws a mild tantrum
            // even if it is also over-emotional or dramatic. Those two traits lead to crying, and
            // every other Sim gets one of three embarrassed reactions at random.
            if (s.HasTrait(TraitNames.HotHeaded) || s.HasTrait(TraitNames.NoSenseOfHumor) || s.HasTrait(TraitNames.Grumpy))
            {
                s.PlayReaction(ReactionTypes.TantrumMild, ReactionSpeed.ImmediateWithoutOverlay);
                return;
            }

            if (s.HasTrait(TraitNames.OverEmotional) || s.HasTrait(TraitNames.Dramatic))
            {
                s.PlayReaction(ReactionTypes.Cry, ReactionSpeed.ImmediateWithoutOverlay);
                return;
            }
            ReactionTypes[] embarrassedReactions = new ReactionTypes[]
                        {
                            ReactionTypes.Annoyed,
                            ReactionTypes.Awkward,
                            ReactionTypes.WhyMe
                        };

            s.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(embarrassedReactions), ReactionSpeed.ImmediateWithoutOverlay);
        }

        public const string TowelOutfitSuffix = "_towel";

        /// <summary>
        /// Lets a Sim sneak up to someone else's pile and destroy it. The owner's later
        /// FindClothingPile search then returns null, which leads to ChangeSimToTowelOutfit.
        /// </summary>
        private sealed class HideClothes : Interaction<Sim, SkinnyDipClothingPile>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private static readonly string sLocalizationKey = "Gameplay/Pools/SkinnyDipClothingPile/HideClothes";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            private sealed class Definition : InteractionDefinition<Sim, SkinnyDipClothingPile, HideClothes>
            {
                protected override string GetInteractionName(Sim actor, SkinnyDipClothingPile target, InteractionObjectPair iop)
                {
                    // Names the owner when their description is found; when Find returns null, a
                    // generic label is used instead.
                    SimDescription desc = SimDescription.Find(target.ClothingOwnerId);
                    if (desc != null)
                    {
                        return HideClothes.LocalizeString("SpecificSimName", new object[]
                        {
                            desc.FullName
                        });
                    }
                    else
                    {
                        return HideClothes.LocalizeString("InteractionName", new object[0]);
                    }
                }

                protected override bool Test(Sim a, SkinnyDipClothingPile target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Excludes only the pile's owner; any other Sim passes, whether autonomous or
                    // not.
                    return target.ClothingOwnerId != a.SimDescription.SimDescriptionId;
                }
            }

            protected override bool Run()
            {
                // The sneak walk style must be released on every exit path, including the routing
                // failure just below.
                RequestWalkStyle(Sim.WalkStyle.Sneak);
                // Routes into the ring between the minimum and maximum swipe radii. A false result
                // ends the interaction before StandardEntry, so nothing else needs undoing.
                if (!Actor.RouteToObjectRadialRangeAndCheckInUse(Target, SkinnyDipClothingPile.kMinRadiusForSwipingClothes, SkinnyDipClothingPile.kRadiusForSwipingClothes))
                {
                    UnrequestWalkStyle(Sim.WalkStyle.Sneak);
                    return false;
                }
                StandardEntry();
                BeginCommodityUpdates();
                if (Actor.HasTrait(TraitNames.Evil))
                {
                    Actor.PlaySoloAnimation("a_react_evilLaugh_x", true);
                }
                else
                {
                    Actor.PlaySoloAnimation("a_react_giggle_x");
                }
                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);
                // Destroying the pile here is what makes the owner come back to no clothes.
                Target.Destroy();
                UnrequestWalkStyle(Sim.WalkStyle.Sneak);
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }
        }

        public static bool CreateAndPlaceClothingPile(Sim s)
        {
            Vector3 position = s.Position;
            Vector3 forward = s.ForwardVector;
            return SkinnyDipClothingPile.CreateAndPlaceClothingPile(s, position, forward);
        }

        /// <summary>
        /// Searches near the given position first, requiring a spot routable to a connected
        /// component. It then tries each lower level, nearest first, and then each higher level.
        /// For a Sim on level 1 of a lot spanning levels 0 to 2, the order is level 1, then 0, then
        /// 2. On failure the pile is destroyed and false is returned.
        /// </summary>
        public static bool CreateAndPlaceClothingPile(Sim s, Vector3 position, Vector3 forward)
        {
            SkinnyDipClothingPile clothes = GlobalFunctions.CreateObjectOutOfWorld("skinnyDipClothingPile", ProductVersion.EP3) as SkinnyDipClothingPile;
            // FindGoodLocationNearby rewrites position and forward through ref, so every retry
            // restores them from these copies.
            Vector3 originalPosition = new Vector3(position);
            Vector3 originalForward = new Vector3(forward);
            bool success = false;

            // the first time, we won't allow routing over obstacles
            FindGoodLocationBooleans goodLocationBools = FindGoodLocationBooleans.HeightTolerance | FindGoodLocationBooleans.RoutableToAConnectedComponent | FindGoodLocationBooleans.InSameRoom | FindGoodLocationBooleans.Flat;
            success = GlobalFunctions.FindGoodLocationNearby(clothes, ref position, ref forward, 0f, GlobalFunctions.FindGoodLocationStrategies.All, goodLocationBools);
           
            // if we couldn't find a place for them, look for a place that is lower and allow routing over obstacles this time
            if (!success)
            {
                // we need the level of the sim so we can use level heights of the lower levels
                position = originalPosition;
                forward = originalForward;
                
                LotLocation simLotLocation = new LotLocation();
                // Fills simLotLocation, whose level is the Sim's starting level, and returns the
                // lot id used to read the lot's lowest and highest display levels.
                ulong lotId = World.GetLotLocation(originalPosition, ref simLotLocation);
                LotDisplayLevelInfo lotLevelInfo = World.LotGetDisplayLevelInfo(lotId);

                int levelOfSim = simLotLocation.mLevel;
                // If the Sim is already on mMin, this loop does not run.
                for (int tryLevel = (levelOfSim-1); tryLevel >= lotLevelInfo.mMin; tryLevel--)
                {
                    forward = originalForward;
                    // we need to wipe out the values in position
                    position = originalPosition;

                    // there is a height for every floor, so we can use the x and z values of the original position plus a different height for each level
                    position.y = World.GetLevelHeight(position.x, position.z, tryLevel);
                    goodLocationBools = FindGoodLocationBooleans.HeightTolerance | FindGoodLocationBooleans.InSameRoom | FindGoodLocationBooleans.Flat;
                    success = GlobalFunctions.FindGoodLocationNearby(clothes, ref position, ref forward, 0f, GlobalFunctions.FindGoodLocationStrategies.All, goodLocationBools);

                    if (success)
                    {
                        break;
                    }
                }

                // if no spot was found yet, search the upper floors
                if (!success)
                {
                    // Upper levels run up to and including mMax, so the top level is tried too.
                    for (int tryLevel = (levelOfSim+1); tryLevel <= lotLevelInfo.mMax; tryLevel++)
                    {
                        forward = originalForward;
                        // we need to wipe out the values in position
                        position = originalPosition;

                        // there is a height for every floor, so we can use the x and z values of the original position plus a different height for each level
                        position.y = World.GetLevelHeight(position.x, position.z, tryLevel);
                        goodLocationBools = FindGoodLocationBooleans.HeightTolerance | FindGoodLocationBooleans.InSameRoom | FindGoodLocationBooleans.Flat; 

                        // Upper levels add DefaultTerrainSpotInfo, which the lower-level search
                        // does not use.
                        goodLocationBools |= FindGoodLocationBooleans.DefaultTerrainSpotInfo;
                        success = GlobalFunctions.FindGoodLocationNearby(clothes, ref position, ref forward, 0f, GlobalFunctions.FindGoodLocationStrategies.All, goodLocationBools);

                        if (success)
                        {
                            break;
                        }
                    }
                }
            }
            if (success)
            {
                clothes.SetPosition(position);
                clothes.SetForward(forward);
                clothes.SetOwner(s);
                // Opacity is zeroed before AddToWorld so that FadeIn starts from fully
                // transparent.
                clothes.SetOpacity(0f, 0f);
                clothes.AddToWorld();
                clothes.FadeIn();
                return true;
            }
            clothes.Destroy();

            return false;
        }
    }
}
