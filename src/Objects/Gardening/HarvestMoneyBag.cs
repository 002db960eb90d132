/*
 * Models a bag of money that can hang from a plant or rest on a surface, be carried in a Sim's
 * inventory, and be cashed in for funds. Its value comes from the creation init parameters and is
 * saved and loaded with the object, together with a spawner flag and a collected flag. The spawner
 * flag blocks hand-tool pickup and the cash-in test, and it is cleared when the bag starts up
 * inside an inventory. The nested CashIn interaction has two paths. In the world it routes to the
 * bag and pays out on an animation event. From the inventory it pays out one bag or a whole stack
 * at once.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.Objects.Gardening
{
    public class HarvestMoneyBag : GameObject, ITreasureSpawnableObject, IPlaySpecialAcquisitionBehavior
    {
        /// <summary>
        /// Model name that GetThumbnailKey turns into a resource key, so every bag shows the same
        /// thumbnail whatever its current look.
        /// </summary>
        const string kModelName = "harvestMoney";

        /// <summary>
        /// Passed as the state argument of the thumbnail key, so the thumbnail always uses this
        /// fixed state rather than the bag's current geometry.
        /// </summary>
        private const uint kSurfaceGeometryState = 522298117;

        /// <summary>
        /// The value and both flags are written and read under these property keys. A key that
        /// differs between ExportContent and ImportContent makes import fall back to that field's
        /// default.
        /// </summary>
        private const uint kMoneyBagValue = 122058237;
        private const uint kExportGuidIsOnSpawner = 148568335;
        private const uint kExportGuidHasBeenCollected = 149274533;

        /// <summary>
        /// Money value of the bag. OnCreation sets it from the init parameters and ImportContent
        /// sets it from saved data; without either it stays 0.
        /// </summary>
        private int mCost;

        public override int Cost
        {
            get
            {
                return mCost;
            }
        }

        /// <summary>
        /// While true, HandToolAllowUserPickup refuses pickup and the CashIn test fails. It is set
        /// from outside through IsOnSpawner and cleared by OnStartup for bags in an inventory.
        /// </summary>
        private bool mIsOnSpawner = false;

        /// <summary>
        /// Set to true by OnTreasureCollected and restored by ImportContent. Nothing else here
        /// changes it.
        /// </summary>
        private bool mHasBeenCollected = false;

        // Constructors
        public HarvestMoneyBag()
        {
        }

        // Methods
        public override void OnCreation()
        {
            base.OnCreation();
            // The cast yields null when no parameters were supplied or they are of another type.
            // The bag then keeps a cost of 0 and starts with the hanging look.
            HarvestMoneyBagInitParameters initParams = Simulator.GetObjectInitParameters(base.ObjectId) as HarvestMoneyBagInitParameters;
            bool startsHanging = true;
            if (initParams != null)
            {
                mCost = initParams.Money;
                startsHanging = initParams.StartsHanging;
            }
            
            // The two looks are plantHarvest, hanging on a plant, and plantSurface, lying loose.
            if (startsHanging)
            {
                SetGeometryState("plantHarvest");
            }
            else
            {
                SetGeometryState("plantSurface");
            }
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // Component: Make this into an inventory object
            AddComponent<ItemComponent>(new object[]{ItemComponent.SimInventoryItem});
            // Registering CashIn both in the world and in the inventory makes both Run and
            // RunFromInventory reachable.
            AddInteraction(CashIn.Singleton);
            AddInventoryInteraction(CashIn.Singleton);
            AddInteraction(PetGuardSitutation.GuardObject.Singleton);

            // A bag that starts up inside an inventory cannot still be on a spawner, so the flag
            // is cleared and pickup and cash-in are allowed again.
            if (InInventory)
            {
                mIsOnSpawner = false;
            }
        }

        public override bool IsStealable()
        {
            // A bag still hanging on a money tree cannot be stolen. Once detached, it follows the
            // general rule of returning true.
            if (base.Parent is MoneyTree)
            {
                return false;
            }

            return true;
        }

        public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
        {
            base.OnHandToolPickup(pickupType);

            // Leaving a plant switches to the surface look. Only a bag whose parent is still a
            // Plant keeps the hanging look.
            if (Parent == null || (Parent is Plant) == false)
            {
                SetGeometryState("plantSurface");
            }
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            return new ThumbnailKey(UIUtils.GetModelResourceKey(kModelName), ThumbnailSize.Medium, kSurfaceGeometryState, 0u);
        }

        public override bool HandToolAllowUserPickup()
        {
            // Pickup is refused while the bag is on a spawner or sits on a treasure pedestal.
            // Otherwise the base rule decides.
            if (mIsOnSpawner)
            {
                return false;
            }            

            if (Parent is Sims3.Gameplay.Interfaces.ITreasurePedestal)
            {
                return false;
            }

            return base.HandToolAllowUserPickup();            
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // The base content is written first and the three bag properties are appended to it.
            // The base result is returned unchanged.
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            writer.WriteInt32(kMoneyBagValue, mCost);
            writer.WriteBool(kExportGuidIsOnSpawner, mIsOnSpawner);
            writer.WriteBool(kExportGuidHasBeenCollected, mHasBeenCollected);
            return result;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            // Saves without the value key get the first entry of the money tree's value table.
            // Missing flags default to false.
            reader.ReadInt32(kMoneyBagValue, out mCost, MoneyTree.kMoneyBagValueForSubNeutralMoneyTree[0]);
            reader.ReadBool(kExportGuidIsOnSpawner, out mIsOnSpawner, false);
            reader.ReadBool(kExportGuidHasBeenCollected, out mHasBeenCollected, false);

            // The geometry state itself is not saved. A bag loaded under a Plant is put back into
            // the hanging look, and any other bag keeps the look it got at creation.
            if (Parent is Plant)
            {
                SetGeometryState("plantHarvest");
            }

            return result;
        }

        /// <summary>
        /// The notification is optional, but the bag is marked collected either way.
        /// </summary>
        public void OnTreasureCollected(Sim s, bool playCollectionBehavior)
        {
            if (playCollectionBehavior)
            {
                PlayAcquisitionBehavior(s);
            }

            mHasBeenCollected = true;
        }

        public bool HasBeenCollected
        {
            get
            {
                return mHasBeenCollected;
            }
        }

        public bool IsOnSpawner
        {
            get
            {
                return mIsOnSpawner;
            }
            set
            {
                mIsOnSpawner = value;
            }
        }

        public void PlayAcquisitionBehavior(Sim actor)
        {
            // Reuses the gem acquisition text, gendered by the actor, with the actor and the bag's
            // CatalogName as arguments. The sting plays only if the actor is selectable.
            string acquireMsg = Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Spawners/Gem:GemAcquisitionTNS", new object[] { actor, CatalogName });
            actor.ShowTNSAndPlayStingIfSelectable(acquireMsg, StyledNotification.NotificationStyle.kGameMessagePositiveWithSkewer, ObjectGuid.InvalidObjectGuid, actor.ObjectId, "sting_treasure_med");
        }

        /// <summary>
        /// Cash-in interaction. Run handles a bag in the world and pays out through the swipe
        /// event. RunFromInventory pays out immediately for one bag or a whole stack.
        /// </summary>
        private sealed class CashIn : Sims3.Gameplay.Interactions.Interaction<Sim, HarvestMoneyBag>
        {
            /// <summary>
            /// Run routes the Sim to a point between these two distances from the bag before
            /// animating.
            /// </summary>
            private const float kMinRouteRange = 0.25f;
            private const float kMaxRouteRange = 0.75f;

            private const string sLocalizationKey = "Gameplay/Objects/Gardening/HarvestMoneyBag/CashIn";

            /// <summary>
            /// Builds the full string key by joining the CashIn path, a colon and the given name.
            /// </summary>
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Objects/Gardening/HarvestMoneyBag/CashIn:" + name, parameters);
            }

            /// <summary>
            /// Set only by the swipe handler. Cleanup uses it so that the world bag is destroyed
            /// only once it has actually paid out.
            /// </summary>
            private bool mCashedIn;

            /// <summary>
            /// Default definition, which cashes in a single bag. The stack variant is built per
            /// target in Definition.AddInteractions.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new HarvestMoneyBag.CashIn.Definition();

            /// <summary>
            /// Changes the actor's funds by the delta. Only a positive amount is also reported to
            /// the Gardening skill, and only if the Sim has that skill. For example, 0 changes
            /// nothing in the skill.
            /// </summary>
            private void AdjustFunds(int moneyDelta)
            {
                base.Actor.ModifyFunds(moneyDelta);

                if (moneyDelta > 0)
                {
                    Sims3.Gameplay.Skills.Gardening gardeningSkill = base.Actor.SkillManager.GetElement(SkillNames.Gardening) as Sims3.Gameplay.Skills.Gardening;
                    if (gardeningSkill != null)
                    {
                        gardeningSkill.MoneyEarned(moneyDelta);
                    }
                }
            }

            /// <summary>
            /// Fires once, mid-animation. It marks the interaction as cashed in, fades the bag out
            /// and pays its Value to the actor.
            /// </summary>
            private void EventHandlerSwipe(StateMachineClient sender, IEvent evt)
            {
                mCashedIn = true;

                base.Target.FadeOut();

                AdjustFunds(base.Target.Value);
            }

            private void CashInReaction()
            {
                // Even odds between a happy reaction and a victory dance, played immediately.
                ReactionTypes reaction = (ReactionTypes)(RandomUtil.CoinFlip() ? ReactionTypes.Happy : ReactionTypes.VictoryDance);
                Actor.PlayReaction(reaction, Sims3.Gameplay.ActorSystems.ReactionSpeed.Immediate);
            }

            #region Overrides
            public override void Cleanup()
            {
                // If the interaction ends before the swipe event, mCashedIn stays false and the
                // bag remains in the world unpaid. After a payout the bag is destroyed and the
                // Target reference cleared.
                if (mCashedIn && Target != null)
                {
                    Target.Destroy();
                    Target = null;
                }

                base.Cleanup();
            }

            protected override bool Run()
            {
                // If the route fails, nothing is animated or paid.
                if (!Actor.RouteToPointRadialRange(Target.Position, kMinRouteRange, kMaxRouteRange))
                {
                    return false;
                }

                base.StandardEntry();

                base.EnterStateMachine("single_animation", "Enter", "x");

                base.mCurrentStateMachine.SetParameter("AnimationClip", "a2o_object_genericSwipe_x");

                // Event 101 must be hooked before AnimateSim runs, or the payout would never fire
                // during the swipe.
                base.mCurrentStateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(EventHandlerSwipe));

                base.AnimateSim("Animate");
                base.AnimateSim("Exit");

                // The reaction plays after the Exit state, whether or not the event fired.
                CashInReaction();

                base.StandardExit();

                return true;
            }

            protected override bool RunFromInventory()
            {
                base.StandardEntry();

                int totalMoney = 0;
                List<IGameObject> moneyBags = new List<IGameObject>();

                // Only the stack variant of Definition has CashInMany set.
                if ((InteractionDefinition as HarvestMoneyBag.CashIn.Definition).CashInMany)
                {
                    // Every object in the bag's stack is summed and removed. For example, bags
                    // worth 100, 100 and 250 give 450, paid in one AdjustFunds call. With no stack
                    // number the total stays 0.
                    uint stackNumber = Actor.Inventory.GetStackNumber(Target);
                    if (stackNumber != 0)
                    {
                        moneyBags = Actor.Inventory.GetStackObjects(stackNumber, false);

                        foreach (IGameObject money in moneyBags)
                        {
                            totalMoney += money.Value;
                            Actor.Inventory.TryToRemove(money);
                        }
                    }
                }
                else
                {
                    // Single path: only the target's value is paid, and the target is removed from
                    // the inventory.
                    totalMoney += base.Target.Value;
                    moneyBags.Add(Target);
                    Actor.Inventory.TryToRemove(Target);
                }

                // The whole total is paid at once, so the skill sees one combined amount.
                AdjustFunds(totalMoney);

                CashInReaction();

                base.StandardExit();

                // Objects are destroyed only after StandardExit. Target is skipped in the loop so
                // that the final Destroy handles it exactly once.
                foreach (IGameObject money in moneyBags)
                {
                    if (money != Target)
                    {
                        money.Destroy();
                    }
                }

                Target.Destroy();
                return true;
            }
            #endregion

            /// <summary>
            /// Definition for both variants. CashInMany selects whether one bag or the whole stack
            /// is cashed in.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, HarvestMoneyBag, CashIn>
            {
                public bool CashInMany = false;

                public Definition()
                {
                }

                Definition(bool cashInMany)
                {
                    CashInMany = cashInMany;
                }

                /// <summary>
                /// The stack variant shows the summed value only when the stack holds more than one
                /// bag. Otherwise the single name with the target's value is shown.
                /// </summary>
                protected override string GetInteractionName(Sim a, HarvestMoneyBag target, InteractionObjectPair interaction)
                {
                    if (CashInMany)
                    {
                        uint stackNumber = a.Inventory.GetStackNumber(target);
                        if (stackNumber != 0)
                        {
                            List<IGameObject> moneyBags = a.Inventory.GetStackObjects(stackNumber, false);
                            if (moneyBags.Count > 1)
                            {
                                int totalMoney = 0;
                                foreach (IGameObject money in moneyBags)
                                {
                                    totalMoney += money.Value;
                                }

                                return LocalizeString("CashInMany", new object[]
                                {
                                    totalMoney
                                });
                            }
                        }
                    }

                    return LocalizeString("CashIn", new object[]
                    {
                        target.Value
                    });
                }

                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Pairs each variant with how the bag was picked. The stack variant passes
                    // only when a stack was picked, and the single variant only when it was not.
                    if (CashInMany != parameters.WasInventoryStackOfObjectsPicked)
                    {
                        return InteractionTestResult.Def_TestFailed;
                    }

                    return base.Test(ref parameters, ref greyedOutTooltipCallback);
                }

                protected override bool Test(Sim a, HarvestMoneyBag target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A bag still on a spawner cannot be cashed in.
                    if (target is ITreasureSpawnableObject && (target as ITreasureSpawnableObject).IsOnSpawner)
                    {
                        return false;
                    }
                    return true;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, HarvestMoneyBag target, List<InteractionObjectPair> results)
                {
                    // When the bag's inventory stack has two or more objects, a stack variant is
                    // added next to whatever the base adds for this pair.
                    uint stackNumber = actor.Inventory.GetStackNumber(target);
                    if (stackNumber != 0)
                    {
                        List<IGameObject> moneyBags = actor.Inventory.GetStackObjects(stackNumber, false);
                        if (moneyBags.Count > 1)
                        {
                            CashIn.Definition interaction = new CashIn.Definition(true);
                            InteractionObjectPair localIop = new InteractionObjectPair(interaction, target);

                            results.Add(localIop);
                        }
                    }

                    base.AddInteractions(iop, actor, target, results);
                }
            }
        }
    }
}
