/*
 * Defines the business and real-estate interactions a Sim can run on a rabbit hole: collecting
 * earnings from a stake, investing in or buying out the building, buying a lot, firing a worker
 * and renaming an owned building. It also holds an availability test for sports advertising deals,
 * a daytime wait for non-selectable Sims tied to an opportunity, and the routing step of an
 * opportunity turn-in. Most gates look up the household's PropertyData for the target through
 * RealEstateManager.FindProperty: a null result means no stake, and IsFullOwner separates a
 * partner from an owner. The timed interactions build one TimedStage in ConfigureInteraction.
 * Their InRabbitHole then calls StartStages, BeginCommodityUpdates, DoLoop and EndCommodityUpdates
 * in that order, and applies its effect only when DoLoop reports success.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using static Sims3.SimIFace.Route;
using Sims3.UI;

using ObjectPicker = Sims3.UI.ObjectPicker;
namespace Sims3.Gameplay.Abstracts
{
    public abstract partial class RabbitHole : GameObject, IMetaObject, IHasGuid<RabbitHoleType>, IGenerateCarTraffic, ISupportMapTags
    {
        /// <summary>
        /// Immediate interaction that pays out the funds built up on the household's stake in this
        /// rabbit hole, with no timed wait inside.
        /// </summary>
        public class CollectMoney : ImmediateInteraction<Sim, RabbitHole>
        {
            public sealed class Definition : ImmediateInteractionDefinition<Sim, RabbitHole, RabbitHole.CollectMoney>
            {
                /// <summary>
                /// Offered only where tuning allows investment and the household has a stake with a
                /// positive balance. A stake holding 0 collectible funds hides the interaction.
                /// </summary>
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.RabbitHoleTuning.kCanInvestHere)
                    {
                        return false;
                    }
                    // The null check short-circuits, so CurrentCollectibleFunds is never read when
                    // the household has no stake here.
                    PropertyData propertyData = a.Household.RealEstateManager.FindProperty(target);
                    return propertyData != null && (propertyData.CurrentCollectibleFunds > 0);
                }


                protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
                {
                    // The label embeds the current collectible amount, so it reflects the balance
                    // at the moment the menu is built. With no stake it falls back to an empty
                    // name.
                    PropertyData propertyData = a.Household.RealEstateManager.FindProperty(target);
                    if (propertyData == null)
                    {
                        return "";
                    }
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/RabbitHoles/RabbitHolePartnershipDeed/CollectMoney:CollectMoneyInteractionName", new object[]
                    {
                        propertyData.CurrentCollectibleFunds
                    });
                }
            }


            public static readonly InteractionDefinition Singleton = new RabbitHole.CollectMoney.Definition();
            protected override bool Run()
            {
                // The property is looked up again instead of reusing the Test result because
                // holdings can change between the test and the run. If the stake is gone, nothing
                // is paid but the run still reports success.
                PropertyData propertyData = Actor.Household.RealEstateManager.FindProperty(Target);
                if (propertyData != null)
                {
                    propertyData.CollectedMoney(Actor);
                }
                return true;
            }
        }

        public partial class DoAdvertisingDeal : RabbitHoleInteraction<Sim, RabbitHole>
        {
            /// <summary>
            /// Outcome grades for an advertising deal, ordered from failure to best.
            /// </summary>
            private enum Result
            {
                kFail,
                kMedium,
                kGood
            }

            public sealed partial class Definition : InteractionDefinition<Sim, RabbitHole, RabbitHole.DoAdvertisingDeal>
            {
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Requires level 10 or higher in ProfessionalSports, either in the current
                    // occupation or in the retired career. A Sim now in another job who retired
                    // from sports at level 10 passes through the second clause.
                    if ((a.Occupation == null || a.Occupation.Guid != OccupationNames.ProfessionalSports || a.Occupation.Level < 10) && (a.CareerManager.RetiredCareer == null || a.CareerManager.RetiredCareer.Guid != OccupationNames.ProfessionalSports || a.CareerManager.RetiredCareer.Level < 10))
                    {
                        return false;
                    }
                    DateAndTime currentTime = SimClock.CurrentTime();
                    ExistingAdvertisingDeal advertisingDeal;
                    // sCurrentAdDeals holds one entry per Sim, recording when their last deal
                    // happened and whether it succeeded. A Sim with no entry is always allowed.
                    if (sCurrentAdDeals.TryGetValue(a, out advertisingDeal))
                    {
                        DateAndTime t = currentTime - advertisingDeal.time;
                        // Elapsed time is turned into fractional days. With a cooldown of 3 days,
                        // for example, a deal made 3.5 days ago gives 3.5 > 3, so the Sim may make
                        // a new deal.
                        float num = SimClock.ConvertFromTicks(t.Ticks, TimeUnit.Days);
                        float num2 = advertisingDeal.wasSuccess ? kDaysUnavailableAfterSuccess : kDaysUnavailableAfterFailure;
                        if (num > num2)
                        {
                            // Test has a side effect: an expired entry is removed here, so later
                            // checks pass without recomputing. The comparison is strict, so
                            // elapsed time exactly equal to the cooldown still counts as
                            // unavailable.
                            sCurrentAdDeals.Remove(a);
                            return true;
                        }
                        // The greyed-out tooltip is picked by the outcome of the last deal and
                        // localized by the Sim's gender. It is built lazily through the lambda.
                        if (advertisingDeal.wasSuccess)
                        {
                            greyedOutTooltipCallback = (() => LocalizeString(a.IsFemale, "GrayedTooltipSuccess", new object[0]));
                        }
                        else
                        {
                            greyedOutTooltipCallback = (() => LocalizeString(a.IsFemale, "GreyedTooltipFailure", new object[0]));
                        }
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// One interaction class covers both a partial investment and a full buyout. The mode comes
        /// from the IsBuyout flag on whichever of the two singleton definitions was used.
        /// </summary>
        public class InvestInRabbithole : Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleInteraction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.RabbitHole>
        {
            public sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.RabbitHole, Sims3.Gameplay.Abstracts.RabbitHole.InvestInRabbithole>
            {
                /// <summary>
                /// Read by Test, by the menu name and again in InRabbitHole, so all three agree on
                /// the mode.
                /// </summary>
                public bool IsBuyout;
                /// <summary>
                /// The parameterless constructor is private, so outside code must pick a mode
                /// through the bool constructor.
                /// </summary>
                private Definition()
                {
                }

                public Definition(bool isBuyout)
                {
                    IsBuyout = isBuyout;
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // These gates apply to both modes: tuning must allow investing, the Sim must
                    // not be dead, and the household's real estate must already be fixed up in its
                    // homeworld.
                    if (!target.RabbitHoleTuning.kCanInvestHere || a.SimDescription.DeathStyle != SimDescription.DeathType.None || !a.Household.RealEstateManager.HasBeenFixedupInHomeworld)
                    {
                        return false;
                    }
                    PropertyData propertyData = a.Household.RealEstateManager.FindProperty(target);
                    // A buyout needs an existing stake that is not yet full ownership, plus
                    // kBuyoutCost in funds. An investment needs no stake at all, plus kInvestCost.
                    // So a household progresses from no stake to partner to owner.
                    if (IsBuyout)
                    {
                        if (propertyData == null || propertyData.IsFullOwner || a.FamilyFunds < target.RabbitHoleTuning.kBuyoutCost)
                        {
                            return false;
                        }
                    }
                    else if (propertyData != null || a.FamilyFunds < target.RabbitHoleTuning.kInvestCost)
                    {
                        return false;
                    }
                    return true;
                }

                protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
                {
                    // The label shows the price of the chosen mode, read from the target's tuning.
                    if (IsBuyout)
                    {
                        return LocalizeString("BuyOutInteractionName", new object[]
                        {
                            target.RabbitHoleTuning.kBuyoutCost
                        });
                    }
                    return LocalizeString("InvestInteractionName", new object[]
                    {
                        target.RabbitHoleTuning.kInvestCost
                    });
                }
            }

            /// <summary>
            /// Length of the single timed stage, in sim minutes.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Time to wait inside the rabbithole in sim minutes")]
            private static float kTimeToSpendInside = 30f;

            private const string sLocalizationKey = "Gameplay/Abstracts/RabbitHole/InvestInRabbithole";

            public static readonly InteractionDefinition InvestSingleton = new RabbitHole.InvestInRabbithole.Definition(false);

            public static readonly InteractionDefinition BuyoutSingleton = new RabbitHole.InvestInRabbithole.Definition(true);

            /// <summary>
            /// Prefixes every key with this interaction's localization path. The success
            /// notifications call the gender-aware overload directly, with the same prefix written
            /// out.
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Abstracts/RabbitHole/InvestInRabbithole:" + name, parameters);
            }

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                // Replaces any stage list from the base with exactly one timed stage, which is
                // also made the active stage.
                TimedStage timedStage = new TimedStage(GetInteractionName(), kTimeToSpendInside, false, false, true);
                Stages = new List<Stage>(new Stage[]
                {
                    timedStage
                });
                ActiveStage = timedStage;
            }

            /// <summary>
            /// Returns true when current ownership no longer fits the mode: an investment where a
            /// stake already exists, or a buyout where there is no stake or where the household
            /// already owns the building outright. This mirrors the ownership rules in Test but
            /// leaves out the funds check.
            /// </summary>
            private bool WasPropertyScrewedWithDuringInteraction(RabbitHole target, bool isBuyout)
            {
                PropertyData propertyData = Actor.Household.RealEstateManager.FindProperty(target);
                if (propertyData != null)
                {
                    if (!isBuyout)
                    {
                        return true;
                    }
                    if (propertyData.IsFullOwner)
                    {
                        return true;
                    }
                }
                else
                {
                    if (isBuyout)
                    {
                        return true;
                    }
                }
                return false;
            }

            protected override bool InRabbitHole()
            {
                // Both singletons are of this Definition type, so the cast yields the definition
                // that carries IsBuyout.
                Definition definition = base.InteractionDefinition as Definition;
                // Checked before the wait so the Sim does not sit inside for a purchase that can
                // no longer happen.
                if (WasPropertyScrewedWithDuringInteraction(Target, definition.IsBuyout))
                {
                    return false;
                }
                bool flag = false;
                StartStages();
                BeginCommodityUpdates();
                // The flag from DoLoop decides whether any purchase is attempted.
                // EndCommodityUpdates receives it as the outcome.
                flag = DoLoop(ExitReason.Default);
                EndCommodityUpdates(flag);
                if (flag)
                {
                    // Funds are checked again after the wait because they may have dropped while
                    // the Sim was inside. A shortfall shows a negative notification and fails the
                    // interaction.
                    int num = definition.IsBuyout ? Target.RabbitHoleTuning.kBuyoutCost : Target.RabbitHoleTuning.kInvestCost;
                    if (Actor.FamilyFunds < num)
                    {
                        Actor.ShowTNSIfSelectable(LocalizeString("NotEnoughMoneyTNS", new object[0]), StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid);
                        return false;
                    }
                    // Ownership is rechecked after the wait because the household's holdings can
                    // change during the timed stage.
                    if (WasPropertyScrewedWithDuringInteraction(Target, definition.IsBuyout))
                    {
                        return false;
                    }
                    // The same call handles both a new stake and the upgrade to full ownership. A
                    // result that is null, or is not a PropertyData, counts as failure.
                    PropertyData propertyData = Actor.Household.RealEstateManager.PurchaseorUpgradeRabbitHole(Target) as PropertyData;
                    flag = (propertyData != null);
                    if (flag)
                    {
                        // The notification text differs for a new owner and a new partner. Both
                        // are gendered by the actor and name the building through CatalogName.
                        if (definition.IsBuyout)
                        {
                            Actor.ShowTNSIfSelectable(Sims3.Gameplay.Utilities.Localization.LocalizeString(Actor.IsFemale, "Gameplay/Abstracts/RabbitHole/InvestInRabbithole:OwnerTNS", new object[]
                            {
                                Actor,
                                Target.CatalogName
                            }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                        }
                        else
                        {
                            Actor.ShowTNSIfSelectable(Sims3.Gameplay.Utilities.Localization.LocalizeString(Actor.IsFemale, "Gameplay/Abstracts/RabbitHole/InvestInRabbithole:PartnerTNS", new object[]
                            {
                                Actor,
                                Target.CatalogName
                            }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                        }
                        // The sound plays only for a selectable Sim, matching the selectability
                        // gate on the notification.
                        if (Actor.IsSelectable)
                        {
                            Sims3.SimIFace.Audio.StartSound("sting_career_positive");
                        }
                    }
                }
                return flag;
            }
        }

        /// <summary>
        /// Buys the lot stored on its definition. Each lot to sell needs its own Definition
        /// instance, since the lot is carried by the definition and not by the interaction.
        /// </summary>
        public class PurchaseVenue : RabbitHoleInteraction<Sim, RabbitHole>
        {
            public sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.RabbitHole, Sims3.Gameplay.Abstracts.RabbitHole.PurchaseVenue>
            {
                public Lot LotToBuy;
                private Definition()
                {
                }

                public Definition(Lot toBuy)
                {
                    LotToBuy = toBuy;
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Always available. Which lots are offered depends entirely on which
                    // definitions get created.
                    return true;
                }

                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    // The menu label shows the lot's purchase cost, computed by RealEstateData.
                    int purchaseCost = RealEstateData.GetPurchaseCost(LotToBuy);
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/PurchaseVenue:InteractionName", new object[]
                    {
                        purchaseCost
                    });
                }
            }

            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Time to wait inside the rabbithole in sim minutes")]
            private static float kTimeToSpendInside = 10f;

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                TimedStage timedStage = new TimedStage(GetInteractionName(), kTimeToSpendInside, false, false, true);
                Stages = new List<Stage>(new Stage[]
                {
                    timedStage
                });
                ActiveStage = timedStage;
            }

            protected override bool InRabbitHole()
            {
                bool flag = false;
                StartStages();
                BeginCommodityUpdates();
                flag = DoLoop(ExitReason.Default);
                EndCommodityUpdates(flag);
                if (flag)
                {
                    Definition definition = base.InteractionDefinition as Definition;
                    // Community lots go through PurchaseVenue and all other lots through
                    // PurchasePrivateLot. A non-null return from either means success.
                    if (definition.LotToBuy.IsCommunityLot)
                    {
                        flag = (Actor.Household.RealEstateManager.PurchaseVenue(definition.LotToBuy) != null);
                    }
                    else
                    {
                        flag = (Actor.Household.RealEstateManager.PurchasePrivateLot(definition.LotToBuy) != null);
                    }
                }
                return flag;
            }
        }

        /// <summary>
        /// Keeps a non-selectable Sim waiting inside the target rabbit hole during a daytime window
        /// while an associated opportunity is still open. Its menu name is empty.
        /// </summary>
        public class GetCaught : Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleInteraction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.RabbitHole>
        {
            [DoesntRequireTuning]
            public sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.RabbitHole, Sims3.Gameplay.Abstracts.RabbitHole.GetCaught>
            {
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Test reuses ShouldPushOnSim, so pushing the interaction and testing it
                    // follow the same rules.
                    return GetCaught.ShouldPushOnSim(a, target);
                }

                protected override string GetInteractionName(Sim actor, RabbitHole target, InteractionObjectPair iop)
                {
                    return "";
                }

                public static readonly InteractionDefinition Singleton = new RabbitHole.GetCaught.Definition();
            }

            /// <summary>
            /// Hour of day, on a 0 to 24 scale, at which the wait window opens.
            /// </summary>
            [Tunable]
            [TunableComment("Description:  When the sim should start to go to the rabbithole")]
            private static float kGoToRabbitHoleTimeOfDay = 8f;

            /// <summary>
            /// Hour of day at which the wait window closes.
            /// </summary>
            [Tunable]
            [TunableComment("Description:  When the sim should leave the rabbithole")]
            private static float kLeaveRabbitHoleTimeOfDay = 17f;

            /// <summary>
            /// Opportunity that keeps the Sim waiting. If it is null, the loop delegate cancels the
            /// interaction on its first check.
            /// </summary>
            public Opportunity AssociatedOpportunity;

            public static bool ShouldPushOnSim(Sim sim, RabbitHole target)
            {
                // Selectable Sims are excluded. The window uses strict comparisons, so hour 8.0
                // and hour 17.0 both fall inside it, while 7.5 or 17.25 fall outside.
                if (sim.IsSelectable || SimClock.HoursPassedOfDay < kGoToRabbitHoleTimeOfDay || SimClock.HoursPassedOfDay > kLeaveRabbitHoleTimeOfDay)
                {
                    return false;
                }
                Career career = sim.OccupationAsCareer;
                // A Sim whose career is based in this rabbit hole is left alone while at work or
                // on any work day.
                if (career != null && career.CareerLoc.Owner == target && (sim.IsAtWork || career.IsWorkDay))
                {
                    return false;
                }
                // Skipped when the Sim is already running a rabbit-hole interaction on this target
                // or is already inside it.
                if (sim.CurrentInteraction is RabbitHole.RabbitHoleInteraction<Sim, RabbitHole> && sim.CurrentInteraction.Target == target)
                {
                    return false;
                }
                if (sim.RabbitHoleCurrent == target)
                {
                    return false;
                }
                // Prevents a second copy from being queued for the same target.
                if (sim.InteractionQueue.HasInteractionOfTypeAndTarget(RabbitHole.GetCaught.Definition.Singleton, target))
                {
                    return false;
                }
                return true;
            }

            protected override bool InRabbitHole()
            {
                bool flag = false;
                StartStages();
                // Passing an empty exception list freezes the decay of every motive, so the Sim's
                // needs hold steady while waiting. Cleanup restores them with RestoreDecays.
                Actor.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);
                BeginCommodityUpdates();
                // LoopDelegate is passed into DoLoop so the exit conditions are re-evaluated while
                // the Sim waits.
                flag = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDelegate), null);
                EndCommodityUpdates(flag);
                return flag;
            }

            public override void Cleanup()
            {
                base.Cleanup();
                Actor.Motives.RestoreDecays();
            }

            private void LoopDelegate(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                // Ends the wait when the Sim becomes selectable, the time leaves the window, or
                // the opportunity is missing or complete. The time check uses the same bounds as
                // ShouldPushOnSim.
                if (Actor.IsSelectable || SimClock.HoursPassedOfDay < kGoToRabbitHoleTimeOfDay || SimClock.HoursPassedOfDay > kLeaveRabbitHoleTimeOfDay || AssociatedOpportunity == null || AssociatedOpportunity.IsComplete())
                {
                    Actor.AddExitReason(ExitReason.CanceledByScript);
                }
            }
        }

        /// <summary>
        /// Lets the full owner of a rabbit hole pick one of its workers and fire them, at a cost in
        /// liking between the two.
        /// </summary>
        public class FireWorker : Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleInteraction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.RabbitHole>
        {
            public sealed class Definition : InteractionDefinition<Sim, RabbitHole, RabbitHole.FireWorker>
            {
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only full owners get this interaction, and only where tuning allows
                    // investing.
                    if (target.RabbitHoleTuning.kCanInvestHere)
                    {
                        PropertyData propertyData = a.Household.RealEstateManager.FindProperty(target);
                        if (propertyData != null && propertyData.IsFullOwner)
                        {
                            List<CareerLocation> list = new List<CareerLocation>();
                            // A combo rabbit hole has no direct workers of its own here, so the
                            // career locations of each contained rabbit hole are gathered instead.
                            if (target is ComboRabbitHole)
                            {
                                foreach (RabbitHole current in (target as ComboRabbitHole).ContainedRabbitholes.Keys)
                                {
                                    list.AddRange(current.CareerLocations.Values);
                                }
                            }
                            else
                            {
                                list.AddRange(target.CareerLocations.Values);
                            }
                            using (List<CareerLocation>.Enumerator enumerator2 = list.GetEnumerator())
                            {
                                while (enumerator2.MoveNext())
                                {
                                    CareerLocation current2 = enumerator2.Current;
                                    // The actor is not counted among the workers. The location
                                    // qualifies only if more than one other worker remains: for
                                    // example, 3 workers including the actor gives 2 and passes,
                                    // while 2 workers including the actor gives 1 and fails.
                                    int num = current2.Workers.Count;
                                    if (current2.Workers.Contains(a.SimDescription))
                                    {
                                        num--;
                                    }
                                    if (num > 1)
                                    {
                                        return true;
                                    }
                                }
                            }
                            // Reached only by a full owner with no qualifying location, so they
                            // see a reason in place of a hidden option.
                            greyedOutTooltipCallback = new GreyedOutTooltipCallback(CannotFireLastWorkerDelegate);
                        }
                    }
                    return false;
                }

                private string CannotFireLastWorkerDelegate()
                {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Abstracts/RabbitHole/InvestInRabbithole:CannotFireLastWorker", new object[0]);
                }

                protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
                {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Abstracts/RabbitHole/InvestInRabbithole:FireInteractionName", new object[0]);
                }

                /// <summary>
                /// Builds a single-selection picker from every worker at each location that passes
                /// the same more-than-one-other-worker rule used by Test.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    Sim sim = parameters.Actor as Sim;
                    List<SimDescription> list = new List<SimDescription>();
                    List<CareerLocation> list2 = new List<CareerLocation>();
                    ComboRabbitHole comboRabbitHole = parameters.Target as ComboRabbitHole;
                    if (comboRabbitHole != null)
                    {
                        foreach (RabbitHole current in comboRabbitHole.ContainedRabbitholes.Keys)
                        {
                            list2.AddRange(current.CareerLocations.Values);
                        }
                    }
                    else
                    {
                        RabbitHole rabbitHole = parameters.Target as RabbitHole;
                        list2.AddRange(rabbitHole.CareerLocations.Values);
                    }
                    foreach (CareerLocation current2 in list2)
                    {
                        int num = current2.Workers.Count;
                        if (current2.Workers.Contains(sim.SimDescription))
                        {
                            num--;
                        }
                        if (num > 1)
                        {
                            list.AddRange(current2.Workers);
                        }
                    }
                    PopulateSimPicker(ref parameters, out listObjs, out headers, list, false);
                }
            }

            /// <summary>
            /// Amount subtracted from the owner's liking toward the fired Sim.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0 - 200  Description:  Relationship loss when you fire a sim")]
            private static int kRelationshipLoss = 30;

            /// <summary>
            /// Length of the timed stage, in sim minutes.
            /// </summary>
            [Tunable]
            [TunableComment("Description:  How long you spen inside the rabbithole in minutes")]
            private static float kTimeToSpendInside = 5f;

            public static readonly InteractionDefinition Singleton = new RabbitHole.FireWorker.Definition();

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                TimedStage timedStage = new TimedStage(GetInteractionName(), kTimeToSpendInside, false, false, true);
                Stages = new List<Stage>(new Stage[]
                {
                    timedStage
                });
                ActiveStage = timedStage;
            }

            protected override bool InRabbitHole()
            {
                // The worker comes from the picker selection. With no selection or no occupation,
                // nothing runs, yet the interaction still returns true.
                SimDescription simDescription = GetSelectedObject() as SimDescription;
                if (simDescription != null && simDescription.Occupation != null)
                {
                    StartStages();
                    BeginCommodityUpdates();
                    bool flag = DoLoop(ExitReason.Default);
                    EndCommodityUpdates(flag);
                    // Occupation is checked again after the wait because the worker may have left
                    // the job in the meantime.
                    if (flag && simDescription.Occupation != null)
                    {
                        simDescription.Occupation.FireSim(false);
                        // The true argument makes sure a relationship exists before the liking
                        // penalty is applied.
                        Relationship relationship = Relationship.Get(Actor.SimDescription, simDescription, true);
                        relationship.LTR.UpdateLiking(-kRelationshipLoss);
                        // If the worker currently exists as a Sim, the notification is tied to
                        // that Sim's object. Otherwise a notification is built by hand, with the
                        // worker's large thumbnail as the second image.
                        if (simDescription.CreatedSim != null)
                        {
                            Actor.ShowTNSIfSelectable(Sims3.Gameplay.Utilities.Localization.LocalizeString(simDescription.IsFemale, "Gameplay/Abstracts/RabbitHole/InvestInRabbithole:FireTNS", new object[]
                            {
                                simDescription,
                                Actor
                            }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, simDescription.CreatedSim.ObjectId);
                        }
                        else
                        {
                            StyledNotification.Format format = new StyledNotification.Format(Sims3.Gameplay.Utilities.Localization.LocalizeString(simDescription.IsFemale, "Gameplay/Abstracts/RabbitHole/InvestInRabbithole:FireTNS", new object[]
                            {
                                simDescription,
                                Actor
                            }), StyledNotification.NotificationStyle.kGameMessagePositive);
                            format.mObject2Key = simDescription.GetThumbnailKey(ThumbnailSize.Large, 0);
                            StyledNotification.Show(format);
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Lets the full owner give the building a custom display name.
        /// </summary>
        public class RenameRabbitHole : RabbitHoleInteraction<Sim, RabbitHole>
        {
            public sealed class Definition : InteractionDefinition<Sim, RabbitHole, RabbitHole.RenameRabbitHole>
            {
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    bool result = false;
                    if (target.RabbitHoleTuning.kCanInvestHere)
                    {
                        PropertyData propertyData = a.Household.RealEstateManager.FindProperty(target);
                        if (propertyData != null && propertyData.IsFullOwner)
                        {
                            // Also excluded on two commercial lot subtypes, even for a full owner.
                            result = (target.LotCurrent.CommercialLotSubType != CommercialLotSubType.kEP11_MagicShoppe && target.LotCurrent.CommercialLotSubType != CommercialLotSubType.kEP11_Boho);
                        }
                    }
                    return result;
                }


                protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
                {
                    return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Abstracts/RabbitHole/InvestInRabbithole:RenameInteractionName", new object[]
                    {
                        target.CatalogName
                    });
                }
            }

            private const string sLocalizationKey = "Gameplay/Abstracts/RabbitHole/RenameRabbitHole";

            public static readonly InteractionDefinition Singleton = new RabbitHole.RenameRabbitHole.Definition();

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Abstracts/RabbitHole/RenameRabbitHole:" + name, parameters);
            }

            /// <summary>
            /// Runs immediately on entering, with no timed stage. The name limit is 35 characters,
            /// or 20 when the game locale is ja-jp.
            /// </summary>
            protected override bool InRabbitHole()
            {
                int maxChars = 35;
                if (StringTable.GetLocale() == "ja-jp")
                {
                    maxChars = 20;
                }
                // The dialog is pre-filled with the current CatalogName. An empty entry leaves the
                // name unchanged, and any other text becomes the override name.
                string text = StringInputDialog.Show(LocalizeString("MenuText", new object[0]), LocalizeString("PromptText", new object[0]), this.Target.CatalogName, false, maxChars);
                if (text != string.Empty)
                {
                    this.Target.SetOverrideNameString(text);
                }
                return true;
            }
        }

        public partial class TurnInAtRabbitHole : Sims3.Gameplay.Abstracts.RabbitHole.RabbitHoleInteraction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.RabbitHole>, Sims3.Gameplay.Careers.ITakeSimToWorkLocation
        {
            /// <summary>
            /// Length of the timed stage, copied from the definition in Init.
            /// </summary>
            private float mTimeToWaitInside;

            /// <summary>
            /// Removed in Cleanup when set.
            /// </summary>
            private MotiveDelta mMotiveDelta;

            private OpportunityNames mOpportunityName;

            /// <summary>
            /// Turn-in objects reserved for the actor during routing. Cleanup takes the actor off
            /// each one's use list.
            /// </summary>
            private List<IGameObject> mObjsToRemove;

            private List<Sim> mFollowers;

            private bool mFollowerHasCanceled;

            private bool mbTakeSimToWorkLocation;

            public bool HasStarted;

            /// <summary>
            /// The opportunity Guid captured in Init.
            /// </summary>
            public Sims3.Gameplay.Opportunities.OpportunityNames CurrentOpportunity
            {
                get
                {
                    return this.mOpportunityName;
                }
            }

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                // base.Init must run first, because the next lines read the definition from the
                // parameters and from base.InteractionDefinition.
                base.Init(ref parameters);
                Definition definition = parameters.InteractionDefinition as Definition;
                this.mTimeToWaitInside = definition.TimeToWaitInside;
                this.mOpportunityName = (base.InteractionDefinition as TurnInAtRabbitHole.Definition).Opportunity.Guid;
                this.SetUpFollowersForGig();
            }

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                // Builds one timed stage of mTimeToWaitInside minutes and makes it the active
                // stage.
                TimedStage timedStage = new TimedStage(base.GetInteractionName(), this.mTimeToWaitInside, false, true, true);
                base.Stages = new List<Stage>(new Stage[]
                {
                    timedStage
                });
                base.ActiveStage = timedStage;
            }

            public override void Cleanup()
            {
                base.Cleanup();
                // Undoes the effects set up during the run: the motive delta, and the actor's
                // place on each reserved object's use list.
                if (this.mMotiveDelta != null)
                {
                    this.RemoveMotiveDelta(this.mMotiveDelta);
                }
                if (this.mObjsToRemove != null)
                {
                    foreach (IGameObject current in this.mObjsToRemove)
                    {
                        current.RemoveFromUseList(base.Actor);
                    }
                }
            }

            protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, RouteMetaType routeMetaType)
            {
                Opportunity opportunity = (base.InteractionDefinition as TurnInAtRabbitHole.Definition).Opportunity;
                // When the opportunity says its target items are consumed, the objects to remove
                // come from the opportunity's procedural deletion delegate if it has one.
                // Otherwise they are removed from inventory.
                if (opportunity.TargetInteractionItemsDeleted)
                {
                    if (opportunity.TargetProceduralDeletionDelegate != null)
                    {
                        this.mObjsToRemove = opportunity.TargetProceduralDeletionDelegate(opportunity.Actor, opportunity.TargetObject, opportunity, false);
                    }
                    else
                    {
                        this.mObjsToRemove = opportunity.RemoveTurnInObjectsFromInventory();
                    }
                }
                // Each gathered object gets the actor added to its use list before routing, and
                // Cleanup releases them.
                if (this.mObjsToRemove != null)
                {
                    foreach (IGameObject current in this.mObjsToRemove)
                    {
                        current.AddToUseList(base.Actor);
                    }
                }
                // Followers are pushed before the actor routes, so they head to the rabbit hole
                // together.
                this.PushFollowersToRabbitHole();
                // If routing fails, the actor and followers are canceled with the actor's exit
                // reason, so the followers do not keep going alone.
                if (!base.RouteNearEntranceAndIntoBuilding(canUseCar, routeMetaType))
                {
                    this.CancelOnActorAndFollowers(base.Actor.ExitReason);
                    return false;
                }
                return true;
            }
        }
    }
}
