/*
 * Turns a Sim into a mummy and reverses it again. OnAddition records the instantiated Sim,
 * overlays a randomly chosen mummy outfit, adds a hidden trait and then runs SetupInstantiatedSim.
 * For Sims outside the NPC household, that setup adjusts motives, sets the walk style, hooks a
 * route-finished handler and starts a reaction broadcaster. The broadcaster's callback queues a
 * MummyReaction on each nearby Sim once, tracked in SimsReacted. OnRemoval undoes the outfit,
 * motives, trait, broadcaster, topic and handler. Outfit names are built from an age letter, a
 * gender letter, "mummy" and a variant number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using OccultTypes = Sims3.UI.Hud.OccultTypes;
using SimInfo = Sims3.UI.Hud.SimInfo;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.ActorSystems
{
    public class OccultMummy : OccultBaseClass
    {
        public static readonly string kMummyCannotDoThisKey = "Ui/Tooltip/MummyWarning:CannotDoThis";
        [Tunable, TunableComment("Broadcaster for reacting to a mummy.")]
        private static ReactionBroadcasterParams kMummyReactionParams = new ReactionBroadcasterParams();
        [Tunable, TunableComment("Minimum value the Sim's mood must be to do a positive mummy reaction.")]
        private static int kMinMoodMummyReactionPositive = 0;
        [Tunable, TunableComment(
            "The tunable chance a mummy will catch on fire when starting an interaction with fire.  " +
            "Examples: Lighting fireworks, turning on the fireplace.")]
        public static float kChanceToCatchFire = 50f;

        /// <summary>
        /// Set in OnAddition and FixUpOccult from CreatedSim, so it is null while the description
        /// has no instantiated Sim.
        /// </summary>
        private Sim mOwningSim;

        public override OccultTypes ClassOccultType => OccultTypes.Mummy;

        public override bool CanAdd(SimDescription simDes, bool fromRestore)
        {
            // Robots, pregnant Sims, vampires and imaginary friends are rejected here; every other
            // check is left to the base class.
            if (simDes.IsRobot || simDes.Pregnancy != null || simDes.IsVampire || simDes.IsImaginaryFriend)
                return false;

            return base.CanAdd(simDes, false);
        }

        public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
        {
            // May be null; the outfit switch and SetupInstantiatedSim below are skipped in that
            // case, but the outfit overlay and trait still apply to the description.
            mOwningSim = simDes.CreatedSim;

            // Any running midlife crisis is forced to end before the Sim becomes a mummy.
            if (simDes.MidlifeCrisisManager != null)
                simDes.MidlifeCrisisManager.ForceEndCrisis(true);

            if (addOutfit)
            {
                // CreateUniformName without a variant picks one at random, so repeated additions
                // can give different looks.
                OccultBaseClass.OverlayUniform(simDes, CreateUniformName(simDes.Age, simDes.Gender),
                    ProductVersion.EP1, OutfitCategories.Everyday, CASSkinTones.NoSkinTone, 0f);

                if (mOwningSim != null)
                {
                    mOwningSim.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);
                }
            }

            // The check prevents adding the hidden trait a second time.
            if (!simDes.TraitManager.HasElement(TraitNames.MummyHiddenTrait))
            {
                simDes.TraitManager.AddHiddenElement(TraitNames.MummyHiddenTrait);
            }

            if (mOwningSim != null)
                SetupInstantiatedSim(mOwningSim);
        }

        public override void SetupInstantiatedSim(Sim owningSim)
        {
            base.SetupInstantiatedSim(owningSim);

            // Refreshes the HUD's view of the Sim, since the outfit and occult state have just
            // changed.
            HudModel model = (HudModel)Responder.Instance.HudModel;
            if (model != null)
            {
                model.OnSimAppearanceChanged(owningSim.ObjectId);
            }

            // Only Sims outside the NPC household get the route handler, motive changes, curse
            // removal and reaction broadcaster; NPC-household mummies get only a different walk
            // style.
            if (owningSim.Household != Household.NpcHousehold)
            {
                owningSim.RoutingComponent.OnRouteActionsFinished +=
                    OnSimRouteActionsFinished;

                RequestedWalkStyle = Sim.WalkStyle.MummyWalk;
                owningSim.Motives.DisableMotive(CommodityKind.Bladder);
                owningSim.Motives.DisableMotive(CommodityKind.Energy);
                owningSim.Motives.CreateMotive(CommodityKind.BeMummy);

                owningSim.BuffManager.RemoveElement(BuffNames.MummysCurse);

                ReactionBroadcaster =
                    new ReactionBroadcaster(owningSim, kMummyReactionParams,
                                             MummyReactionCallback,
                                             MummyEscapeCallback);
                // A fresh list on each setup means every nearby Sim can react once more after the
                // Sim is set up again.
                SimsReacted = new List<Sim>();
            }
            else
            {
                RequestedWalkStyle = Sim.WalkStyle.TombMummyWalk;
            }

            // The topic and the requested walk style apply in both branches.
            ActiveTopic.AddToSim(owningSim, "Mummy Topic");
            owningSim.RequestWalkStyle(RequestedWalkStyle);
        }

        public override void FixUpOccult(SimDescription simDescription)
        {
            mOwningSim = simDescription.CreatedSim;
        }

        public override void OnRemoval(SimDescription simDes)
        {
            Sim instance = simDes.CreatedSim;

            // Removes the first Everyday outfit, which is where OverlayUniform placed the mummy
            // look, then switches the live Sim back to Everyday so the change shows.
            simDes.RemoveOutfit(OutfitCategories.Everyday, 0, true);
            if (instance != null)
            {
                instance.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);
                HudModel model = (HudModel)Responder.Instance.HudModel;
                if (model != null)
                {
                    model.OnSimAppearanceChanged(instance.ObjectId);
                }

                instance.SimRoutingComponent.ClearWalkStyle(RequestedWalkStyle);
                instance.Motives.EnableMotive(CommodityKind.Bladder);
                instance.Motives.EnableMotive(CommodityKind.Energy);
                instance.Motives.RemoveMotive(CommodityKind.BeMummy);

                instance.TraitManager.RemoveElement(TraitNames.MummyHiddenTrait);

                SimsReacted = null;

                // Disposing the broadcaster stops further reaction callbacks, which would
                // otherwise read SimsReacted after it has been set to null.
                if (ReactionBroadcaster != null)
                {
                    ReactionBroadcaster.Dispose();
                    ReactionBroadcaster = null;
                }

                ActiveTopic.RemoveTopicFromSim(instance, "Mummy Topic");

                // Unsubscribes under the same household test that SetupInstantiatedSim used when
                // it subscribed.
                if (instance.Household != Household.NpcHousehold)
                {
                    instance.RoutingComponent.OnRouteActionsFinished -=
                        OnSimRouteActionsFinished;
                }
            }
        }

        public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
        {
            info.OccultType = ClassOccultType;
            info.ShowGenderIcon = true;
        }

        /// <summary>
        /// Makes the same motive changes as SetupInstantiatedSim, for cases where the motives are
        /// rebuilt.
        /// </summary>
        public override void CreateMotives(Sim sim, InteractionScorer scorer)
        {
            sim.Motives.DisableMotive(CommodityKind.Bladder);
            sim.Motives.DisableMotive(CommodityKind.Energy);
            sim.Motives.CreateMotive(CommodityKind.BeMummy);
        }

        private void MummyEscapeCallback(Sim s, ReactionBroadcaster rb)
        {
            TraitFunctions.TraitReactionToDanger(s, ReactionSpeed.NowOrLater);
        }

        private void MummyReactionCallback(Sim s, ReactionBroadcaster rb)
        {
            // The broadcaster's source object is the mummy, and it becomes the target of the
            // queued reaction.
            Sim mummy = rb.BroadcastingObject as Sim;
            // SimsReacted makes each Sim react only once per setup, even though the broadcaster
            // may call back repeatedly.
            if (!SimsReacted.Contains(s))
            {
                SimsReacted.Add(s);
                InteractionInstance interaction = MummyReaction.Singleton.CreateInstance(mummy, s, new InteractionPriority(InteractionPriorityLevel.High), false, true);
                s.InteractionQueue.AddNext(interaction);
            }
        }

        public class MummyReaction : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                BeginCommodityUpdates();

                // Cowards get the Scared buff pointing at the mummy and may also faint. The faint
                // is queued next at one priority value above their inherited priority, so it runs
                // ahead of what they were doing.
                if (Actor.HasTrait(TraitNames.Coward))
                {
                    Actor.BuffManager.AddElement(BuffNames.Scared, Origin.FromMummyEncounter);
                    BuffScared.BuffInstanceScared buffInstanceScared = Actor.BuffManager.GetElement(BuffNames.Scared) as BuffScared.BuffInstanceScared;
                    buffInstanceScared.ScaryObject = Target;
                    if (RandomUtil.RandomChance01(TraitTuning.CowardTraitChanceToFaintWhenSeeingGhost))
                    {
                        InteractionPriority priority = new InteractionPriority(Actor.InheritedPriority().Level, Actor.InheritedPriority().Value + 1f);
                        Actor.InteractionQueue.AddNext(TraitFunctions.CowardTraitFaint.Singleton.CreateInstance(Actor, Actor, priority, false, false));
                    }
                }

                // A positive reaction needs both a qualifying trait or buff and enough mood. For
                // example, a Brave Sim with mood -10 against a threshold of 0 still reacts
                // negatively.
                if (Actor.TraitManager.HasAnyElement(TraitNames.Childish, TraitNames.Brave, TraitNames.Daredevil, TraitNames.PartyAnimal) ||
                    Actor.BuffManager.HasAnyElement(BuffNames.OddlyPowerful, BuffNames.Blizzard))
                {
                    if (Actor.MoodManager.MoodValue >= OccultMummy.kMinMoodMummyReactionPositive)
                    {
                        Actor.GhostReactionPositive(Target);
                    }
                    else
                    {
                        Actor.GhostReactionNegative(Target);
                    }
                }
                else
                {
                    Actor.GhostReactionNegative(Target);
                }

                EndCommodityUpdates(true);

                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, MummyReaction>
            {
                /// <summary>
                /// The test always passes; the once-per-Sim filtering happens in
                /// MummyReactionCallback instead.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Builds outfits for variants 1 through 5 and collects their parts without duplicates.
        /// With isHead false it keeps only UpperBody parts; with isHead true it keeps every other
        /// body type.
        /// </summary>
        public static ArrayList GetOccltOutfitParts(bool isHead, CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            ArrayList ret = new ArrayList();

            for (int variant = 1; variant < 6; variant++)
            {
                string uniformName = CreateUniformName(ageFlags, genderFlags, variant);

                SimOutfit outfit = OccultBaseClass.CreateUniform(uniformName, ageFlags, ProductVersion.EP1, CASSkinTones.NoSkinTone, 0f);

                foreach (CASPart part in outfit.Parts)
                {
                    if (!isHead && (part.BodyType == BodyTypes.UpperBody))
                    {
                        if (!ret.Contains(part))
                            ret.Add(part);
                    }

                    if (isHead && (part.BodyType != BodyTypes.UpperBody))
                    {
                        if (!ret.Contains(part))
                            ret.Add(part);
                    }
                }
            }

            return ret;
        }

        public static SimOutfit CreateMummyUniform(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            return OccultBaseClass.CreateUniform(CreateUniformName(ageFlags, genderFlags), ageFlags, ProductVersion.EP1, CASSkinTones.NoSkinTone, 0f);
        }

        private static string CreateUniformName(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
        {
            return CreateUniformName(ageFlags, genderFlags, RandomUtil.GetInt(1, 5));
        }

        private static string CreateUniformName(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags, int variant)
        {

            // "e" is the fallback for any age flag value other than exactly Teen, YoungAdult or
            // Adult, including combined flags.
            string age = "e";

            switch (ageFlags)
            {
                case CASAgeGenderFlags.Teen:
                    age = "t";
                    break;

                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                    age = "a";
                    break;
            }

            // Any gender value other than exactly Male maps to "f". For example, Teen, Male and
            // variant 3 produce "tmmummy3".
            string gender = (genderFlags == CASAgeGenderFlags.Male) ? "m" : "f";

            string uniformName = age + gender + "mummy" + variant;

            return uniformName;

        }

        public void OnSimRouteActionsFinished(GameObject routingObject, bool routeSuccess)
        {
            Sim s = routingObject as Sim;
            if (s != null)
            {
                
                LotLocation location = LotLocation.Invalid;
                // Converts the Sim's floor position into a lot location plus a flag, which
                // HasPuddle and RemovePuddle both need.
                ulong flag = World.GetLotLocation(s.PositionOnFloor, ref location);
                // When a route ends on a puddle, the puddle is removed and the Sim becomes Soaked.
                if (World.HasPuddle(flag, location))
                {

                    PuddleManager.RemovePuddle(flag, location);
                    s.BuffManager.AddElement(BuffNames.Soaked, Origin.None);
                }
            }
        }

        public static void OnMerge(SimDescription simDes)
        {
            // Reapplies the mummy overlay with a newly chosen random variant.
            OccultBaseClass.OverlayUniform(simDes, CreateUniformName(simDes.Age, simDes.Gender),
                ProductVersion.EP1, OutfitCategories.Everyday, CASSkinTones.NoSkinTone, 0f);
        }
    }
}
