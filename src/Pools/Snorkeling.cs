/*
 * Runs a snorkeling interaction for a Sim in a swim location. It sets a snorkel or mermaid walk
 * style and pauses athletic skill gain so that scuba diving skill is gained instead. It then
 * loops, routing the Sim along circular paths in oceans and ponds or wandering anywhere else,
 * until a Default exit reason is set. In oceans, a travelling-event callback rolls a skill-scaled
 * chance to find something. A hit sets mFoundObject and a script exit reason that cuts the route
 * short, so the loop can play a find animation and hand out a weighted random item. ProcessCleanup
 * undoes the setup once, whether it is reached from Run or from Cleanup.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using static Sims3.SimIFace.Simulator;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Pools
{
    /// <summary>
    /// One instance drives one snorkeling session; mInOutfit, mFoundObject and the cleanup flags
    /// carry state between passes of Run's loop and the route callback.
    /// </summary>
    internal sealed class Snorkeling : Interaction<Sim, ISwimLocation>, IHasCustomRouteOptions
    {
        public const string kSnorkelOutfitSuffix = "BodyEP10Snorkel";

        public const string kSnorkelOutfitName = "SnorkelOutfit";

        /// <summary>
        /// Holds the same value as the depth argument given to both CreateCircularPath calls in
        /// Run.
        /// </summary>
        private const float kMinSnorkelDepth = 0.54f;

        /// <summary>
        /// AutoSelect is also the value that ProcessCleanup treats as meaning no walk style was
        /// requested.
        /// </summary>
        private const Sim.WalkStyle kNonSnorkelWalkStyle = Sim.WalkStyle.AutoSelect;

        [Tunable, TunableComment("The path length tuning for circular (closed) paths.")]
        private static GameObject.RunAroundPathLengthTuning kPathLengthTuning = new GameObject.RunAroundPathLengthTuning();

        [Tunable, TunableComment("The path length tuning for circular (closed) paths.")]
        private static GameObject.RunAroundPathLengthTuning kPondPathLengthTuning = new GameObject.RunAroundPathLengthTuning();

        /// <summary>
        /// A [low, high] pair: Run draws Wander's minimum distance uniformly between 1 and 3.
        /// </summary>
        [Tunable, TunableComment("The min distance a Sim will snorkel between breaks.")]
        private static float[] kMinDistanceRange = new float[] { 1f, 3f };

        /// <summary>
        /// A [low, high] pair: Run draws Wander's maximum distance uniformly between 5 and 8.
        /// </summary>
        [Tunable, TunableComment("The max distance a Sim will snorkel between breaks.")]
        private static float[] kMaxDistanceRange = new float[] { 5f, 8f };

        /// <summary>
        /// Run uses index 0 only when the posture container is an Ocean; ponds and every other
        /// location get index 1.
        /// </summary>
        [Tunable, TunableComment("SCUBA Diving Skill gain rate.  First value is for ocean, second for pools.")]
        private static float[] kSkillGainRate = new float[] { 15f, 5f };

        /// <summary>
        /// Only the first element is read, as the interval passed when the ocean travelling
        /// callback is registered.
        /// </summary>
        [Tunable, TunableComment("This is the interval range (roughly in Sim minutes) that we check to see if the Sim should find an object.")]
        private static float[] kCheckForObjectInterval = new float[] { 5f, 15f };

        /// <summary>
        /// Interpolated linearly over skill levels 0 to 10 in SnorkelingRouteCallback; at level 5
        /// the base chance is 0.05 + 0.5 * 0.30 = 0.20.
        /// </summary>
        [Tunable, TunableComment("The chance a Sim will find an object while in a pool.  First value represents Diving Skill Level 1, the second Level 10.")]
        private static float[] kObjectChance = new float[] { 0.05f, 0.35f };

        /// <summary>
        /// Indexed in ObjectTypes order; the weights total 5.25, so a shell comes up about 2/5.25 ≈
        /// 38% of the time and a gnome about 0.25/5.25 ≈ 5%.
        /// </summary>
        [Tunable, TunableComment("The weights for getting a paritcular object type: Rock, Gem, Shell, Object, Gnome")]
        private static float[] kObjectTypeWeights = new float[] { 1f, 0.5f, 2f, 1.5f, 0.25f };

        [Tunable, TunableComment("When a Sim finds and object and the type is Rocks, these are the possible options.")]
        private static RockGemMetal[] kRocks = new RockGemMetal[]
        {
            RockGemMetal.SpaceRockSmall,
            RockGemMetal.SpaceRockMedium
        };

        [Tunable, TunableComment("When a Sim finds and object and the type is Gems, these are the possible options.")]
        private static RockGemMetal[] kGems = new RockGemMetal[]
        {
            RockGemMetal.Ruby,
            RockGemMetal.Emerald,
            RockGemMetal.Diamond
        };

        [Tunable, TunableComment("When a Sim finds and object and the type is Sea Shell, these are the possible options.")]
        private static SeashellTypes[] kSeaShells = new SeashellTypes[]
        {
            SeashellTypes.SharkTooth,
            SeashellTypes.Abalone,
            SeashellTypes.Conch
        };

        /// <summary>
        /// Instance names passed to CreateObjectOutOfWorld when GiveObject picks the Object type.
        /// </summary>
        [Tunable, TunableComment("When a Sim finds an object, these are the possible options (base game medator instance names).")]
        private static string[] kObjects = new string[] { "RubberDucky", "ToyBoat", "toyLochNess" };

        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Set by SnorkelingRouteCallback on a successful roll, then read and cleared by the next
        /// pass of Run's loop.
        /// </summary>
        private bool mFoundObject;

        /// <summary>
        /// Stays null until Run adds the skill, which is why ProcessCleanup checks it before
        /// stopping skill gain.
        /// </summary>
        private ScubaDivingSkill mScuba;

        /// <summary>
        /// Records whether athletic gain was actually stopped, so ProcessCleanup restarts it only
        /// in that case.
        /// </summary>
        private bool mSkillGainStopped;

        /// <summary>
        /// Makes ProcessCleanup run once even though both Run and Cleanup call it.
        /// </summary>
        private bool mInteractionCleanedUp;

        /// <summary>
        /// True once the snorkel outfit or tail is on; it lets later loop passes skip
        /// DoOutfitChange and decides whether Run switches back at the end.
        /// </summary>
        private bool mInOutfit;

        /// <summary>
        /// Left at its default of AutoSelect until Run picks a style; ProcessCleanup only
        /// unrequests a style that was set.
        /// </summary>
        private Sim.WalkStyle mRequestedWalkStyle;

        protected override bool Run()
        {
            // The wider avoidance field lasts for the whole session and is reset by
            // DecreaseAvoidance in ProcessCleanup.
            IncreaseAvoidance();
            StandardEntry(false);
            if (OccultMermaid.IsMatureMermaidAndWearingTail(Actor))
            {
                mRequestedWalkStyle = Sim.WalkStyle.MermaidSwim;
            }
            else
            {
                mRequestedWalkStyle = Sim.WalkStyle.Snorkel;
            }
            RequestWalkStyle(mRequestedWalkStyle);
            // Athletic gain at the swimming rate is paused while the scuba skill gains; the
            // returned flag lets cleanup restore it.
            mSkillGainStopped = Actor.SkillManager.StopSkillGain(SkillNames.Athletic, SwimmingInPool.kSkillGainRatePerMinute);
            EventTracker.SendEvent(EventTypeId.kWentSnorkeling, Actor);
            BeginCommodityUpdates();
            // Ocean and pond containers each get their own circular-route branch; any other
            // container falls through to Wander.
            bool flag = Actor.Posture.Container is Ocean;
            bool flag2 = Actor.Posture.Container is WorldPondHelper;
            mScuba = (Actor.SkillManager.AddElement(SkillNames.ScubaDiving) as ScubaDivingSkill);
            mScuba.StartSkillGain(flag ? kSkillGainRate[0] : kSkillGainRate[1]);
            // Marks the start of the first timing interval for HoursSnorkeling.
            DateAndTime dateAndTime = SimClock.CurrentTime();
            if (flag)
            {
                // Only ocean sessions get the find-object callback, so finds happen only there.
                Actor.RoutingComponent.AddTravellingEventCallback(new RoutingComponent.RouteTravelingEventCallback(SnorkelingRouteCallback), kCheckForObjectInterval[0]);
            }
            do
            {
                // Two route flag words are passed to CreateCircularPath, with bits ORed in per
                // branch below.
                ulong num = 565199872uL;
                ulong num2 = 0uL;
                if (Actor.SimDescription.IsMatureMermaid)
                {
                    num2 |= 64uL;
                }
                Route route;
                if (flag)
                {
                    Vector3 position = Actor.Position;
                    Vector3 forwardVector = Actor.ForwardVector;
                    num |= 1152921504606846976uL;
                    num2 |= 1uL;
                    if (Actor.LotCurrent.CommercialLotSubType != CommercialLotSubType.kEP10_Diving)
                    {
                        // On lots that are not diving lots, the second word is replaced outright
                        // by 4, which drops the bits ORed in above, including the mermaid bit.
                        num2 = 4uL;
                    }
                    // Builds a closed loop that starts and ends at the Sim's current position and
                    // heading, inside the current room, with the same 0.54 depth used by the pond
                    // branch.
                    route = Actor.CreateCircularPath(kPathLengthTuning, new int[]
                    {
                        Actor.RoomId
                    }, num, num2, position, Vector3.Invalid, position, forwardVector, 1, 0.54f, true);
                    bool doRoute = false;
                    if (route != null)
                    {
                        // The outfit changes only on the first pass; after that, mInOutfit
                        // short-circuits the call.
                        if (mInOutfit || DoOutfitChange())
                        {
                            doRoute = Actor.DoRoute(route);
                        }
                    }
                    // A missing route, a failed outfit change or a failed route all end the loop
                    // after this pass; if a find cut the route short, the Default reason added
                    // here is removed again below.
                    if (!doRoute)
                    {
                        Actor.PlayRouteFailure(Target);
                        Actor.AddExitReason(ExitReason.Default);
                    }
                }
                else if (flag2)
                {
                    // Pond routes OR different bits into the first word and always use 4 for the
                    // second, so the mermaid bit set above does not survive here.
                    num |= 3458764513854095360uL;
                    num2 = 4uL;
                    route = Actor.CreateCircularPath(kPondPathLengthTuning, new int[]
                    {
                        Actor.RoomId
                    }, num, num2, Actor.Position, Vector3.Invalid, Actor.Position, Actor.ForwardVector, 1, 0.54f, true);
                    bool doRoute2 = false;
                    if (route != null)
                    {
                        if (mInOutfit || DoOutfitChange())
                        {
                            doRoute2 = Actor.DoRoute(route);
                        }
                    }
                    if (!doRoute2)
                    {
                        Actor.PlayRouteFailure(Target);
                        Actor.AddExitReason(ExitReason.Default);
                    }
                }
                else if (!mInOutfit && !DoOutfitChange())
                {
                    Actor.AddExitReason(ExitReason.Default);
                }
                else
                {
                    Actor.Wander(RandomUtil.GetFloat(kMinDistanceRange[0], kMinDistanceRange[1]), RandomUtil.GetFloat(kMaxDistanceRange[0], kMaxDistanceRange[1]), true, RouteDistancePreference.PreferOutdoors, false);
                }
                // Handles a find flagged by the callback: it clears the script exit reason, plays
                // the age-specific animation, gives the item and keeps the loop going.
                if (mFoundObject)
                {
                    Actor.RemoveExitReason(ExitReason.CanceledByScript);
                    mFoundObject = false;
                    // The animation prefix defaults to "a", so young adults, adults and elders all
                    // use the adult clip.
                    string arg = "a";
                    if (Actor.SimDescription.Teen)
                    {
                        arg = "t";
                    }
                    else if (Actor.SimDescription.Child)
                    {
                        arg = "c";
                    }
                    Actor.PlaySoloAnimation(arg + "_snorkeling_findingSomething_x", ProductVersion.EP10);
                    GiveObject();
                    // Clears any Default reason left by the interrupted route, so a find never
                    // ends the session.
                    Actor.RemoveExitReason(ExitReason.Default);
                }
                // Adds the real elapsed time of this pass; for example, a 30 sim-minute route adds
                // 0.5 hours before the interval restarts.
                mScuba.HoursSnorkeling += SimClock.ElapsedTime(TimeUnit.Hours, dateAndTime);
                dateAndTime = SimClock.CurrentTime();
            }
            while (!Actor.HasExitReason(ExitReason.Default));
            EndCommodityUpdates(true);
            StandardExit(false, false);
            // A mermaid still in her tail is left as she is, and a Sim whose outfit never changed
            // is not switched.
            if (mInOutfit && !OccultMermaid.IsMatureMermaidAndWearingTail(Actor))
            {
                Actor.SwitchBackToSwimOutfitWithSwimmingSpin();
            }
            // Cleans up before returning, so the later framework Cleanup call finds
            // mInteractionCleanedUp set and does nothing.
            ProcessCleanup();
            // On cancellation, the posture-cancel exit reason and the posture's HasBeenCanceled
            // flag are both cleared before returning.
            if (Cancelled)
            {
                Actor.RemoveExitReason(ExitReason.CancelledByPosture);
                Actor.Posture.HasBeenCanceled = false;
            }
            return true;
        }

        /// <summary>
        /// Covers paths where Run never reaches its own ProcessCleanup call, so skill gain,
        /// avoidance, walk style and the callback are still restored.
        /// </summary>
        public override void Cleanup()
        {
            ProcessCleanup();
            base.Cleanup();
        }

        /// <summary>
        /// Reverses Run's setup: it stops scuba gain, restores athletic gain if it was paused,
        /// resets avoidance, unrequests the walk style and removes the route callback.
        /// </summary>
        private void ProcessCleanup()
        {
            if (mInteractionCleanedUp)
            {
                return;
            }
            if (mScuba != null)
            {
                mScuba.StopSkillGain();
            }
            if (mSkillGainStopped)
            {
                Actor.SkillManager.StartSkillGain(SkillNames.Athletic, SwimmingInPool.kSkillGainRatePerMinute);
            }
            DecreaseAvoidance();
            if (mRequestedWalkStyle != Sim.WalkStyle.AutoSelect)
            {
                UnrequestWalkStyle(mRequestedWalkStyle);
            }
            // Called whether or not Run registered the callback, which happens only for oceans.
            Actor.RoutingComponent.RemoveTravellingEventCallback(new RoutingComponent.RouteTravelingEventCallback(SnorkelingRouteCallback));
            mInteractionCleanedUp = true;
        }

        /// <summary>
        /// Returns true when the Sim may proceed: clothes changes are disallowed (mInOutfit stays
        /// false, so nothing is switched back later), a mature mermaid gets her tail, or the switch
        /// to the generated athletic outfit succeeds.
        /// </summary>
        private bool DoOutfitChange()
        {
            SimDescription simDescription = Actor.SimDescription;
            if (simDescription.OccultManager.DisallowClothesChange())
            {
                mInOutfit = false;
                return true;
            }
            if (simDescription.IsMatureMermaid)
            {
                OccultMermaid.PutOnTailWithSpin(simDescription);
                mInOutfit = true;
                return true;
            }
            mInOutfit = Actor.SwitchToOutfitWithSwimmingSpin(kSnorkelOutfitName, GenerateSnorkelOutfitName(), OutfitCategories.Athletic);
            return mInOutfit;
        }

        /// <summary>
        /// Builds an age letter, then "u" for children or a gender letter, then the suffix: a teen
        /// female gives "tfBodyEP10Snorkel" and a child gives "cuBodyEP10Snorkel"; ages not listed
        /// get no age letter.
        /// </summary>
        private string GenerateSnorkelOutfitName()
        {
            string text = "";
            CASAgeGenderFlags age = Actor.SimDescription.Age;
            switch (age)
            {
                case CASAgeGenderFlags.Child:
                    text = "c";
                    break;
                case CASAgeGenderFlags.Teen:
                    text = "t";
                    break;
                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                    text = "a";
                    break;
                case CASAgeGenderFlags.Elder:
                    text = "e";
                    break;
            }
            if (Actor.SimDescription.Age == CASAgeGenderFlags.Child)
            {
                text += "u";
            }
            else
            {
                text += (Actor.SimDescription.IsFemale ? "f" : "m");
            }
            text += kSnorkelOutfitSuffix;
            return text;
        }

        /// <summary>
        /// Rolls on each travelling event: the interpolated base chance is multiplied by a diver
        /// gnome's multiplier if one is in the inventory, and the savvy snorkeler bonus is added
        /// after that; a hit adds the script exit reason that ends the current route.
        /// </summary>
        private void SnorkelingRouteCallback(RouteEvent re, Sim.WalkStyle walkStyle)
        {
            uint skillLevel = Skill.GetSkillLevel(Actor, SkillNames.ScubaDiving);
            float num = MathHelpers.LinearInterpolate(0f, 10f, kObjectChance[0], kObjectChance[1], skillLevel);
            IDiverGnome diverGnome = Actor.Inventory.Find<IDiverGnome>();
            if (diverGnome != null)
            {
                num *= diverGnome.GetUnderwaterCollectingMultiplier();
            }
            if (Actor.SkillManager.GetElement(SkillNames.ScubaDiving) is ScubaDivingSkill scubaDivingSkill && scubaDivingSkill.SavvySnorkelerCompleted)
            {
                num += ScubaDivingSkill.kSavvySnorkelerChance;
            }
            if (RandomUtil.RandomChance01(num))
            {
                mFoundObject = true;
                Actor.AddExitReason(ExitReason.CanceledByScript);
            }
        }

        /// <summary>
        /// Picks a weighted ObjectTypes value and creates a matching item, then tries to store it
        /// and records the find.
        /// </summary>
        private void GiveObject()
        {
            IGameObject gameObject = null;
            // The weighted index maps straight onto ObjectTypes, so kObjectTypeWeights has to keep
            // the enum's order and length.
            ObjectTypes objectTypes = (ObjectTypes)RandomUtil.GetWeightedIndex(kObjectTypeWeights);
            int num = 0;
            switch (objectTypes)
            {
                case ObjectTypes.Rock:
                    gameObject = RockGemMetalBase.Make(kRocks[RandomUtil.GetInt(0, kRocks.Length - 1)], true);
                    break;
                case ObjectTypes.Shell:
                    // The shell index is kept in num only for this lookup; MakeSeaShell may return
                    // null, in which case nothing is given.
                    num = RandomUtil.GetInt(0, kSeaShells.Length - 1);
                    gameObject = MakeSeaShell(kSeaShells[num]);
                    break;
                case ObjectTypes.Gem:
                    gameObject = RockGemMetalBase.Make(kGems[RandomUtil.GetInt(0, kGems.Length - 1)], true);
                    break;
                case ObjectTypes.Object:
                    gameObject = GlobalFunctions.CreateObjectOutOfWorld(kObjects[RandomUtil.GetInt(0, kObjects.Length - 1)]);
                    break;
                case ObjectTypes.Gnome:
                    gameObject = GlobalFunctions.CreateObjectOutOfWorld("magicGnomeScuba", ProductVersion.EP10);
                    break;
            }
            if (gameObject != null)
            {
                // The Sim's own inventory is tried first, then the household's shared inventory;
                // if both refuse the item, it is destroyed so it does not linger out of the world.
                if (Actor.Inventory.TryToAdd(gameObject) || (Actor.Household.SharedFamilyInventory != null && Actor.Household.SharedFamilyInventory.Inventory.TryToAdd(gameObject)))
                {
                    EventTracker.SendEvent(EventTypeId.kFoundObjectWhileSnorkeling, Actor, gameObject);
                    Actor.ShowTNSAndPlayStingIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Pools/ISwimLocation/Snorkeling:ObjectFoundTNS", new object[]
                    {
                        Actor,
                        gameObject
                    }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId, "sting_snorkeling_special");
                    if (Actor.SkillManager.GetElement(SkillNames.ScubaDiving) is ScubaDivingSkill scubaDivingSkill)
                    {
                        // ShellsCollected is incremented for every stored item, whatever its type.
                        scubaDivingSkill.ShellsCollected++;
                    }
                    // AddElement makes sure the Collecting skill exists; only shells, rocks and
                    // gems are recorded with it, while toys and gnomes are not.
                    if (Actor.SkillManager.AddElement(SkillNames.Collecting) is Collecting collecting)
                    {
                        switch (objectTypes)
                        {
                            case ObjectTypes.Shell:
                                collecting.CollectSeaShell(gameObject as ISeaShell);
                                break;
                            case ObjectTypes.Rock:
                            case ObjectTypes.Gem:
                                if (gameObject is RockGemMetalBase rockGemMetal)
                                {
                                    collecting.Collected(rockGemMetal, out _);
                                }
                                break;
                        }
                    }
                }
                else
                {
                    gameObject.Destroy();
                }
            }
        }

        /// <summary>
        /// Paired with DecreaseAvoidance, which ProcessCleanup calls.
        /// </summary>
        public void IncreaseAvoidance()
        {
            var actorRoutingComponent = Actor.SimRoutingComponent;
            actorRoutingComponent.SetAvoidanceFieldForSnorkeling();
        }

        public void DecreaseAvoidance()
        {
            var actorRoutingComponent = Actor.SimRoutingComponent;
            actorRoutingComponent.ResetAvoidanceFieldForSnorkeling();
        }

        /// <summary>
        /// Returns null for a shell type with no entry in SeashellData; otherwise it creates the
        /// shell with a random value between the entry's MinValue and MaxValue and marks it as
        /// collected if it is draggable.
        /// </summary>
        public IGameObject MakeSeaShell(SeashellTypes seashellType)
        {
            if (!SeashellData.sData.TryGetValue(seashellType, out var value))
            {
                return null;
            }
            var n = RandomUtil.GetInt(value.MinValue, value.MaxValue);
            var initParams = new SeashellInitParameters(seashellType, n);
            var generalObject = GlobalFunctions.CreateObjectOutOfWorld(value.MedatorName, value.CodeVersion, null, initParams);
            if (generalObject is ICollectedAsDraggable draggable)
            {
                draggable.Collected = true;
            }
            return generalObject;
        }

        /// <summary>
        /// Test accepts every actor and target.
        /// </summary>
        private sealed class Definition : InteractionDefinition<Sim, ISwimLocation, Snorkeling>
        {
            protected override bool Test(Sim a, ISwimLocation target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        /// <summary>
        /// Cast directly from a weighted index in GiveObject, so the order here must match
        /// kObjectTypeWeights.
        /// </summary>
        private enum ObjectTypes
        {
            Rock,
            Gem,
            Shell,
            Object,
            Gnome
        }
    }
}
