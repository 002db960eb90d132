/*
 * Runs a timed visit inside a rabbit hole that two sims may turn into a woohoo and that a tour
 * group may share. The interaction sets up a visit stage and a woohoo stage. During DoLoop, a loop
 * callback adds the woohoo motive deltas once, raises liking with tour members at set intervals,
 * and, for the woohooer, rolls whether the couple is caught. After the loop, the woohooer's
 * interaction applies the relationship, first-woohoo, buff and pregnancy results, and then a visit
 * buff is given on a normal finish. On leaving the rabbit hole, caught sims are dressed again and
 * the treatment event is sent.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class RabbitHole
    {
        public class VisitRabbitHoleBase<TInteraction> : RabbitHoleInteraction<Sim, RabbitHole>, IGroupAllowedRabbitholeInteraction where TInteraction : InteractionInstance, new()
        {
            /// <summary>
            /// Holds the localization key for the name, the visit tuning, the origin used for every
            /// buff given, and an optional visit length.
            /// </summary>
            public class BaseDefinition : InteractionDefinition<Sim, RabbitHole, TInteraction>
            {
                public string InteractionName;

                public VisitRabbitHoleTuningClass VisitTuning;

                public Origin VisitBuffOrigin;

                /// <summary>
                /// A value of 0 means the tuning's VisitLength is used instead.
                /// </summary>
                public float ActiveCareerVisitLength;

                public BaseDefinition()
                {
                }

                /// <summary>
                /// Leaves ActiveCareerVisitLength at 0, so the visit lasts the tuning's
                /// VisitLength.
                /// </summary>
                public BaseDefinition(string interactionName, VisitRabbitHoleTuningClass visitTuning, Origin visitBuffOrigin)
                    : this(interactionName, visitTuning, visitBuffOrigin, 0f)
                {
                }

                public BaseDefinition(string interactionName, VisitRabbitHoleTuningClass visitTuning, Origin visitBuffOrigin, float activeCareerVisitLength)
                {
                    InteractionName = interactionName;
                    VisitTuning = visitTuning;
                    VisitBuffOrigin = visitBuffOrigin;
                    ActiveCareerVisitLength = activeCareerVisitLength;
                }

                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, InteractionName);
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// The woohoo results after the loop are applied only in the interaction whose Actor is
            /// WooHooer, so each pair receives them once.
            /// </summary>
            public bool IsGettingItOn;

            public RabbitHoleRomanticType RomanticType;

            public bool Caught;

            public Sim WooHooer;

            public Sim WooHooee;

            /// <summary>
            /// LoopTimes and LTRLoopTimes count the caught checks and the tour liking updates that
            /// have already run, so each interval is handled once.
            /// </summary>
            private int LoopTimes;

            private int LTRLoopTimes;

            /// <summary>
            /// A member is dropped from mTourGroup once it is no longer visiting the same target.
            /// </summary>
            private List<Sim> mTourGroup = new List<Sim>();

            /// <summary>
            /// Set once the woohoo motive deltas are added, so LoopDel adds them only once and
            /// Cleanup removes them only if they were added.
            /// </summary>
            private bool mReceivedWooHooMotiveDeltas;

            public List<Sim> TourGroup
            {
                get
                {
                    return mTourGroup;
                }
            }

            public override bool CanWooHooDuringInteraction
            {
                get
                {
                    return true;
                }
            }

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                BaseDefinition baseDefinition = InteractionDefinition as BaseDefinition;
                // For example, an ActiveCareerVisitLength of 0 with a tuned VisitLength of 120
                // gives 120, while an ActiveCareerVisitLength of 90 gives 90 whatever the tuning
                // says.
                float timedStageDuration = ((baseDefinition.ActiveCareerVisitLength != 0f) ? baseDefinition.ActiveCareerVisitLength : baseDefinition.VisitTuning.VisitLength);
                // The first stage is the visit and the second the woohoo. Neither can be picked,
                // and the visit shows its progress only when it lasts 60 or more.
                TimedStage timedStage = new TimedStage(Localization.LocalizeString(Actor.IsFemale, baseDefinition.InteractionName), timedStageDuration, false, false, timedStageDuration >= 60f);
                TimedStage timedStage2 = new TimedStage(Localization.LocalizeString(Actor.IsFemale, baseDefinition.InteractionName), baseDefinition.VisitTuning.VisitWooHooLength, false, false, true);
                Stages = new List<Stage>(new Stage[2] { timedStage, timedStage2 });
                ActiveStage = timedStage;
            }

            public override void Cleanup()
            {
                // The woohoo effect is turned off here as well as after the loop, so it is also
                // cleared when the interaction ends before reaching that point.
                Target.TurnOffWooHooEffect();
                if (mReceivedWooHooMotiveDeltas)
                {
                    RemoveMotiveDelta(CommodityKind.Fun);
                    RemoveMotiveDelta(CommodityKind.Social);
                }
                base.Cleanup();
            }

            protected override bool InRabbitHole()
            {
                BaseDefinition baseDefinition = InteractionDefinition as BaseDefinition;
                StartStages();

                BeginCommodityUpdates();
                // LoopDel is called during the loop to handle the woohoo deltas, the tour liking
                // and the caught check.
                bool result = DoLoop(ExitReason.Default, LoopDel, null);
                EndCommodityUpdates(result);

                if (IsGettingItOn)
                {
                    if (Actor == WooHooer)
                    {
                        // First woohoo is recorded only for the two woohoo romantic types, while
                        // first kiss is recorded for every romantic type.
                        if (RomanticType == RabbitHoleRomanticType.TryForBaby || RomanticType == RabbitHoleRomanticType.WooHoo)
                        {
                            if (!WooHooer.SimDescription.HadFirstWooHoo)
                            {
                                WooHooer.SimDescription.SetFirstWooHoo();
                                EventTracker.SendEvent(EventTypeId.kHadFirstWoohoo, WooHooer, WooHooee);
                            }
                            if (!WooHooee.SimDescription.HadFirstWooHoo)
                            {
                                WooHooee.SimDescription.SetFirstWooHoo();
                                EventTracker.SendEvent(EventTypeId.kHadFirstWoohoo, WooHooee, WooHooer);
                            }
                        }
                        WooHooer.SimDescription.SetFirstKiss(WooHooee.SimDescription);
                        WooHooee.SimDescription.SetFirstKiss(WooHooer.SimDescription);
                        if (Target is IStellarObservatory)
                        {
                            WooHooer.BuffManager.AddElement(BuffNames.WholeNewWorld, Origin.FromStellarObservatory);
                            WooHooee.BuffManager.AddElement(BuffNames.WholeNewWorld, Origin.FromStellarObservatory);
                        }
                        // Passing true lets the relationship be created when none exists; the
                        // result is still checked for null.
                        Relationship relationship = Relationship.Get(WooHooer, WooHooee, true);
                        if (relationship != null)
                        {
                            relationship.UpdateSTCFromOutsideConversation(WooHooer, WooHooee, baseDefinition.VisitTuning.WooHooingCommodity, baseDefinition.VisitTuning.WooHooingSTCIncrement);
                            relationship.LTR.UpdateLiking(baseDefinition.VisitTuning.WooHooingLTRIncrement);
                            if (RomanticType == RabbitHoleRomanticType.TryForBaby || RomanticType == RabbitHoleRomanticType.WooHoo)
                            {
                                relationship.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.WooHoo);
                            }
                        }
                    }
                    // Pregnancy is rolled only in the woohooer's interaction.
                    if (Actor == WooHooer && RomanticType == RabbitHoleRomanticType.TryForBaby && RandomUtil.RandomChance(baseDefinition.VisitTuning.VisitTryForBabySuccessRate))
                    {
                        Pregnancy.Start(WooHooer, WooHooee);
                    }
                    Target.TurnOffWooHooEffect();
                }

                // The && binds first, so this means StageComplete, or Finished while not
                // woohooing; a woohoo that ends with Finished gets no visit buff.
                if (Actor.HasExitReason(ExitReason.StageComplete) || Actor.HasExitReason(ExitReason.Finished) && !IsGettingItOn)
                {
                    Career occupationAsCareer = Actor.OccupationAsCareer;
                    // Visiting the rabbit hole where the actor's career is located always gives
                    // Bored.
                    if (occupationAsCareer != null && occupationAsCareer.CareerLoc.Owner == Target)
                    {
                        Actor.BuffManager.AddElement(BuffNames.Bored, baseDefinition.VisitBuffOrigin);
                    }
                    else
                    {
                        // Otherwise the chance of Bored depends on age: the adult chance is used
                        // by default and is replaced for teens and for children.
                        float num = baseDefinition.VisitTuning.VisitBoredomChanceAdult;
                        if (Actor.SimDescription.Teen)
                        {
                            num = baseDefinition.VisitTuning.VisitBoredomChanceTeen;
                        }
                        else if (Actor.SimDescription.Child)
                        {
                            num = baseDefinition.VisitTuning.VisitBoredomChanceChild;
                        }
                        if (RandomUtil.RandomChance(num))
                        {
                            Actor.BuffManager.AddElement(BuffNames.Bored, baseDefinition.VisitBuffOrigin);
                        }
                        else
                        {
                            // When the sim isn't bored, one buff is picked at random from this
                            // array.
                            BuffNames[] array = new BuffNames[5]
                            {
                            BuffNames.Excited,
                            BuffNames.Fascinated,
                            BuffNames.Intrigued,
                            BuffNames.Impressed,
                            BuffNames.Educated
                            };
                            Actor.BuffManager.AddElement(array[RandomUtil.GetInt(4)], baseDefinition.VisitBuffOrigin);
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Loop callback, run repeatedly during DoLoop with the loop's elapsed lifetime in
            /// loopData.
            /// </summary>
            private void LoopDel(StateMachineClient smc, LoopData loopData)
            {
                BaseDefinition baseDefinition = Actor.CurrentInteraction.InteractionDefinition as BaseDefinition;
                if (IsGettingItOn && !mReceivedWooHooMotiveDeltas)
                {
                    AddMotiveDelta(CommodityKind.Fun, baseDefinition.VisitTuning.WooHooingFunDelta);
                    AddMotiveDelta(CommodityKind.Social, baseDefinition.VisitTuning.WooHooingSocialDelta);
                    mReceivedWooHooMotiveDeltas = true;
                }
                // Whenever the elapsed lifetime divided by VisitTourGroupMinutesLTR is greater
                // than the number of updates done so far, one more update runs and the count goes
                // up by one. At most one step runs per call.
                if (loopData.mLifeTime / baseDefinition.VisitTuning.VisitTourGroupMinutesLTR > LTRLoopTimes)
                {
                    LTRLoopTimes++;
                    // Members who left are gathered first and removed afterwards, because
                    // mTourGroup can't be changed while it is being enumerated.
                    List<Sim> list = new List<Sim>();
                    foreach (Sim item in mTourGroup)
                    {
                        VisitRabbitHoleBase<TInteraction> visitRabbitHoleBase = item.CurrentInteraction as VisitRabbitHoleBase<TInteraction>;
                        if (visitRabbitHoleBase != null && visitRabbitHoleBase.Target == Target)
                        {
                            Relationship relationship = Relationship.Get(Actor, item, false);
                            if (relationship != null)
                            {
                                relationship.LTR.UpdateLiking(baseDefinition.VisitTuning.VisitTourGroupLTRGain);
                            }
                        }
                        else
                        {
                            list.Add(item);
                        }
                    }
                    foreach (Sim item2 in list)
                    {
                        mTourGroup.Remove(item2);
                    }
                }
                // The caught check uses the same counter pattern, with VisitWooHooCheckForCaught
                // and LoopTimes.
                if (loopData.mLifeTime / baseDefinition.VisitTuning.VisitWooHooCheckForCaught <= LoopTimes)
                {
                    return;
                }
                LoopTimes++;
                // Only the woohooer's interaction rolls, so the couple gets a single roll per
                // check.
                if (!IsGettingItOn || !(WooHooer == Actor) || !RandomUtil.RandomChance(baseDefinition.VisitTuning.VisitWooHooChanceForCaught))
                {
                    return;
                }
                // Being caught cancels both sims, embarrasses them, makes them run and switches
                // them to the naked outfit; Caught tells AfterExitingRabbitHole to dress them
                // again.
                Caught = true;
                Actor.AddExitReason(ExitReason.Canceled);
                Actor.BuffManager.AddElement(BuffNames.Embarrassed, baseDefinition.VisitBuffOrigin);
                RequestWalkStyle(Sim.WalkStyle.Run);
                Actor.SwitchToOutfitWithoutSpin(OutfitCategories.Naked);
                if (WooHooee != null)
                {
                    WooHooee.BuffManager.AddElement(BuffNames.Embarrassed, baseDefinition.VisitBuffOrigin);
                    VisitRabbitHoleBase<TInteraction> wooHooeeInteraction = WooHooee.CurrentInteraction as VisitRabbitHoleBase<TInteraction>;
                    wooHooeeInteraction.Caught = true;
                    WooHooee.AddExitReason(ExitReason.Canceled);
                    wooHooeeInteraction.RequestWalkStyle(Sim.WalkStyle.Run);
                    WooHooee.SwitchToOutfitWithoutSpin(OutfitCategories.Naked);
                }

                // The localization key ends in a number picked by RandomUtil.GetInt(1, 2), and the
                // notification is shown only if the actor is selectable.
                Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/RabbitHoles:CaughtWooHooing" + RandomUtil.GetInt(1, 2), Actor, Target.GetLocalizedName()), StyledNotification.NotificationStyle.kGameMessageNegative, Target.ObjectId, Actor.ObjectId);
            }
            /// <summary>
            /// A caught sim is forced back into everyday clothes, and the treatment event is sent
            /// for every visit, caught or not.
            /// </summary>
            protected override bool AfterExitingRabbitHole()
            {
                if (Caught)
                {
                    Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday);
                }
                EventTracker.SendEvent(EventTypeId.kReceivedRabbitHoleTreatment, Actor, Target);
                return base.AfterExitingRabbitHole();
            }

        }

        public partial class VisitRabbitHole : VisitRabbitHoleBase<VisitRabbitHole>, ITakeSimToWorkLocation
        {
            public sealed partial class Definition : BaseDefinition
            {
                public bool IsGroupAddition;

                public Definition()
                {
                }
            }
            /// <summary>
            /// Set by SetTakingSimToWork and reported by IsTakingSimToWork.
            /// </summary>
            private bool mbTakingSimToWorkLocation = false;

            public void SetTakingSimToWork()
            {
                mbTakingSimToWorkLocation = true;
            }

            public bool IsTakingSimToWork()
            {
                return mbTakingSimToWorkLocation;
            }
        }
    }
}
