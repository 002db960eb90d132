/*
 * Casts a restoration spell at a clicked terrain spot, then either restores or damages the objects
 * on the actor's current lot. The Definition accepts only points that lie on a lot, are not water
 * and can be reached by a route. Run prepares a wand and routes near the point. It then enters the
 * shared spell state machine, registers handlers for animation events 101, 102 and 103, drains
 * magic fatigue and rolls the outcome, which chooses the animation to play. The success and
 * epic-failure handlers do the real work while that animation plays: unspoiling, repairing and
 * cleaning on success; spoiling, breaking, dirtying and adding trash piles on epic failure.
 * Cleanup returns the wand and disposes the spell effect.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Fishing;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Pools;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand : GameObject, ICarryable, IBaseCarryable, ICarryableUseGenericSwipe, IPlaceableObject, IHasRouteRadius, INonPurgeableFromNPCInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        public sealed partial class CastRestoration : TerrainInteraction, ICannotStartInPool
        {

            ////////////////////////////////////////////////////////////////////////////
            #region Tunables
            /// <summary>
            /// Amount that this spell drains from motives.  Range: 0-200
            /// </summary>
            [Tunable] [TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 35;

            /// <summary>
            /// The radius to route to the clicked spot on the terrain. 0.0+
            /// </summary>
            [TunableComment("The radius to route to the clicked spot on the terrain. 0.0+")]
            [Tunable]
            private static float kRoutingDistance = 2;

            /// <summary>
            /// How many trash piles to create when this spell epic fails.  Increasing this number may cause a performance hit.
            /// </summary>
            [TunableComment("How many trash piles to create when this spell epic fails.  Increasing this number may cause a performance hit.")]
            [Tunable]
            static float kTrashPilesCreatedOnEpicFail = 5;

            /// <summary>
            /// The single shared definition instance through which this interaction is offered.
            /// </summary>
            public static readonly InteractionDefinition Singleton =
                new Definition();

            private sealed partial class Definition : InteractionDefinition<Sim, Terrain, CastRestoration>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Returns one localized entry ending in an ellipsis, placing the spell under a
                /// cast-spell submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
                    {
                        MagicWand.LocalizeString(isFemale, "CastSpell", new object[0]) + Localization.Ellipsis
                    };
                }

                /// <summary>
                /// The base terrain test runs first, and any non-pass result is returned unchanged.
                /// The checks below then reject, in order, off-lot points, water hits and
                /// unreachable points.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (result != InteractionTestResult.Pass)
                        return result;
                    Vector3 targetVec = (Vector3)parameters.Hit.mPoint;
                    // A point whose lot reports a LotId of ulong.MaxValue fails the test.
                    if (LotManager.GetLotAtPoint(targetVec).LotId == ulong.MaxValue)
                        return InteractionTestResult.Def_TestFailed;
                    // Any water hit, whether terrain water, ocean, pool or fountain, fails with
                    // the bad-terrain result rather than the generic one.
                    if (parameters.Hit.mType == GameObjectHitType.terrainWater ||
                        parameters.Hit.mType == GameObjectHitType.terrainOcean ||
                        parameters.Hit.mType == GameObjectHitType.poolWater ||
                        parameters.Hit.mType == GameObjectHitType.fountainWater)
                        return InteractionTestResult.Gen_BadTerrainType;
                    // A route is built for the actor here only to test whether the clicked point
                    // is reachable.
                    if (!parameters.Actor.CreateRoute().IsPointRoutable(parameters.Hit.mPoint))
                        return InteractionTestResult.GenericFail;
                    return InteractionTestResult.Pass;
                }
            }
            #endregion
            ////////////////////////////////////////////////////////////////////////////
            #region Variables - (member variables)
            private MagicWand mWand;

            #region Animation and FX
            /// <summary>
            /// Holds the wand-tip effect set by whichever animation handler fired last; Cleanup
            /// stops and disposes it.
            /// </summary>
            private VisualEffect mSpellEffect;
            #endregion
            #endregion
            ////////////////////////////////////////////////////////////////////////////
            #region Method overrides
            public override ThumbnailKey GetIconKey()
            {
                // Returns a medium thumbnail made from the "w_cast_spell" PNG in the
                // ProductVersion.EP7 group.
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Medium);
            }
            #endregion
            ////////////////////////////////////////////////////////////////////////////
            #region Interaction Methods
            protected override bool Run()
            {
                // Stays false unless the success roll passes, and is both returned and used to end
                // the commodity updates.
                bool success = false;

                //Has the sim learned the Spellcasting skill yet?
                Actor.SkillManager.AddElement(SkillNames.Spellcasting);

                //Get the Skill object
                SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;

                //Figure out which Magic Wand to use to cast this spell
                mWand = MagicWand.GetWandToUse(Actor, skill);
                if (mWand == null)
                    return false;   // Shouldn't ever be able to get here unless there is no wand, but still, if he has no wand, we can't cast a spell.

                //Pull out the wand we're going to use  
                mWand.PrepareForUse(Actor);

                //Route to the target
                Vector3 targetPos = GetTargetPosition();
                // A failed route ends the run with false. The wand is already prepared at this
                // point, and Cleanup still returns it because mWand is set.
                if (!Actor.RouteToPointRadius(targetPos, kRoutingDistance))
                    return false;

                // StandardEntry comes before the commodity updates and animation; StandardExit
                // closes it after the outcome is settled.
                StandardEntry();

                // Commodity updates stay open through the whole cast and are ended with the
                // success flag.
                BeginCommodityUpdates();

                //Cast Spell mirrors FireIceBlast, but we play Enter first, where we check the skill level.
                EnterStateMachine("FireIceBlast", "Enter", "x"); 

                // MagicHands casts without a wand prop, so the state machine is told to play the
                // no-wand variant.
                if (mWand is MagicHands)
                    SetParameter("noWand", true);
                else
                    SetParameter("noWand", false);

                SetActor("wand", mWand);
                // Passed to the state machine as true once the Spellcasting level reaches
                // kExpertLevel.
                SetParameter("isSkilled", (skill.SkillLevel >= kExpertLevel));

                //Register for animation effects.  There are three points of interest in the animation
                AddOneShotScriptEventHandler(101u, ShowSuccessVfx);
                AddOneShotScriptEventHandler(102u, ShowFailVfx);
                AddOneShotScriptEventHandler(103u, ShowEpicFailVfx);

                //Drain the motive 
                DrainMotives();

                //if we were successful
                if (RandomUtil.RandomChance(mWand.SuccessChance(Actor, SpellType.Restoration, skill.SkillLevel)))
                {
                    success = true;
                    // The lot restoration itself is not done here. It runs when these animations
                    // raise event 101.
                    AnimateSim("SuccessIdle");
                    AnimateSim("Success");
                }
                //if we wern't successful
                else if (RandomUtil.RandomChance(mWand.EpicFailChance(Actor)))
                {
                    success = false;
                    // The lot damage runs from the event 103 handler during this animation.
                    AnimateSim("EpicFail");
                }
                //We were neither
                else
                {
                    success = false;
                    AnimateSim("Fail");

                }
                // Sent for every outcome, whereas the restoration-specific event is sent only from
                // OnSpellSuccess.
                EventTracker.SendEvent(EventTypeId.kCastSpell, Actor);
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }
            #endregion
            ////////////////////////////////////////////////////////////////////////////
            #region Functions
            private void DrainMotives()
            {
                // The tunable is negated before it is passed, so at 35 the wand is asked to apply
                // -35 to magic fatigue.
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            /// <summary>
            /// Runs from the success animation handler and restores the actor's current lot in
            /// three passes: the shared fridge, each idle in-world object, then a general magical
            /// cleanup.
            /// </summary>
            private void OnSpellSuccess()
            {
                // Clean up VFX -- on successful cast
                Actor.LotCurrent.StartLotVfx("ep7WandRestorationLot_main", Actor.Position, Actor.ForwardVector, kRestorationVfxDuration);

                // Get Shared fridge
                SharedFridgeInventory sharedfridge = Actor.LotCurrent.GetSharedFridgeInventory(Actor);
                // A lot without a shared fridge skips straight to the object pass.
                if (sharedfridge != null)
                {
                    // Every spoilable item in the shared fridge is unspoiled, whether or not it is
                    // spoiled.
                    List<ISpoilable> inventory = sharedfridge.Inventory.FindAll<ISpoilable>();
                    foreach (ISpoilable item in inventory)
                    {
                        item.Unspoil();
                    }

                    // Runs once, after the whole fridge inventory has been updated, rather than
                    // once per item.
                    sharedfridge.OnInventoryImportCallback();
                }
                
                    // These locals are reused on every pass of the loop below.
                    Lot lot;
                    RepairableComponent repairableComponent;
                    ISpoilable iSpoilableobject;
                    IFridge fridge;
                // Copies the lot's objects into a new list first, so objects replaced or changed
                // during the loop do not alter the sequence being enumerated.
                List<GameObject> objects = new List<GameObject>(Actor.LotCurrent.GetObjects<GameObject>());
                foreach (GameObject obj in objects)
                {
                    // Objects that are in use or not in the world are left untouched.
                    if (!obj.InUse && obj.InWorld)
                    {
                        lot = obj.LotCurrent;
                        // On a junkyard lot only indoor objects are restored. Objects with no lot,
                        // or on any other lot, are always processed.
                        if (lot == null || (!lot.IsJunkyardLot || !obj.IsOutside))
                        {
                            if (obj.Charred)
                            {
                                // The charred flag is cleared first; a charred window is also
                                // swapped for a replacement object.
                                obj.Charred = false;
                                if (obj is Windows)
                                {
                                    RepairableComponent.CreateReplaceObject(obj);
                                }
                            }

                            repairableComponent = obj.Repairable;
                            if (repairableComponent != null && repairableComponent.Broken)
                            {
                                // Only objects that are currently broken are force-repaired.
                                repairableComponent.ForceRepaired();
                            }
                            if (obj.BoobyTrapComponent != null)
                            {
                                // Any booby trap on the object is disabled.
                                obj.BoobyTrapComponent.ForceDisableTrap();
                            }

                            iSpoilableobject = obj as ISpoilable;
                            if ((iSpoilableobject != null) && iSpoilableobject.IsSpoiled)
                            {
                                // Spoiled items lying on the lot are unspoiled, just as the fridge
                                // contents were above.
                                iSpoilableobject.Unspoil();
                            }

                            fridge = obj as IFridge;
                            if (fridge != null)
                            {
                                // Every fridge has its front stink effect stopped, whatever the
                                // state of its food.
                                fridge.StopFridgeFrontStinkVFX();
                            }
                        }
                    }
                }

                // A lot-wide magical cleanup runs after the object pass and before the restoration
                // event is sent.
                Actor.LotCurrent.MagicallyCleanUp(false, false);

                EventTracker.SendEvent(EventTypeId.kCastRestoration, Actor);
            }

            /// <summary>
            /// Runs from the epic-failure animation handler and reverses the success pass on the
            /// actor's current lot. Fridge food spoils; idle objects break, spoil and get dirty;
            /// then trash piles are added.
            /// </summary>
            private void OnSpellEpicFailure()
            {
                Actor.LotCurrent.StartLotVfx("ep7WandRestorationLotNeg_main", Actor.Position, Actor.ForwardVector, kRestorationVfxDuration);
                
                // Get lot's shared fridge
                SharedFridgeInventory sharedfridge = Actor.LotCurrent.GetSharedFridgeInventory(Actor);
                if (sharedfridge != null)
                {
                    List<ISpoilable> inventory = sharedfridge.Inventory.FindAll<ISpoilable>();
                    foreach (ISpoilable item in inventory)
                    {
                        // Only unspoiled fridge items are forced to spoil; items that are already
                        // spoiled are left as they are.
                        if (!item.IsSpoiled)
                        {
                            item.ForceSpoil();
                        }
                    }
                }
                
                    RepairableComponent repairableComponent;
                    ISpoilable iSpoilableobject;
                    CleanableComponent cleanableComponent;
                // Iterates a copy of the lot's objects. Unlike the success pass, there is no
                // junkyard filter, so every idle in-world object on the lot is affected.
                List<GameObject> objects = new List<GameObject>(Actor.LotCurrent.GetObjects<GameObject>());
                foreach (GameObject obj in objects)
                {
                    if (!obj.InUse && obj.InWorld)
                    {
                        repairableComponent = obj.Repairable;
                        // Only unbroken repairables are broken, with the actor passed to the break
                        // call.
                        if (repairableComponent != null && !repairableComponent.Broken)
                        {
                            repairableComponent.BreakObject(Actor, true);
                        }

                        iSpoilableobject = obj as ISpoilable;
                        if ((iSpoilableobject != null) && !iSpoilableobject.IsSpoiled)
                        {
                            iSpoilableobject.ForceSpoil();
                        }
                        // Every cleanable object is forced dirty.
                        if (obj.IsCleanable)
                        {
                            cleanableComponent = obj.Cleanable;
                            cleanableComponent.ForceDirty();
                        }
                    }
                }

                // The float tunable bounds an int counter, so at 5 the loop runs for i from 0
                // through 4 and tries five piles.
                for (int i = 0; i < kTrashPilesCreatedOnEpicFail; i++)
                {
                    // Sleeps the script for one simulator tick before each pile, spreading the
                    // creation out instead of doing it all at once.
                    Simulator.Sleep(1);

                    // The random lot position is only a starting point; FindGoodLocationNearby may
                    // adjust both the position and the facing.
                    Vector3 vec3 = Actor.LotCurrent.GetRandomPosition(true, true);
                    Vector3 forewardvector3 = Actor.ForwardVector;
                    TrashPile junkpile = GlobalFunctions.CreateObjectOutOfWorld("TrashPileIndoor") as TrashPile;
                    // The first failed placement ends the whole method: that pile is destroyed and
                    // no further piles are tried. A failure on the third attempt, for example,
                    // leaves two piles.
                    if (!GlobalFunctions.FindGoodLocationNearby(junkpile, ref vec3, ref forewardvector3))
                    {
                        if (junkpile != null)
                        {
                            junkpile.Destroy();
                        }
                        return;
                    }
                    // The pile was created out of the world and is added only after its position
                    // and facing are set.
                    junkpile.SetPosition(vec3);
                    junkpile.SetForward(forewardvector3);
                    junkpile.AddToWorld();
                }
            }
            #endregion
            ////////////////////////////////////////////////////////////////////////////
            #region Animation Event Handlers

            private void ShowSuccessVfx(StateMachineClient sender, IEvent evt)
            {
                // The effect is parented to the wand tip and started before the lot restoration
                // runs.
                mSpellEffect = VisualEffect.Create("ep7WandRestoration_main");
                mSpellEffect.ParentTo(mWand, MagicWand.kTipOfWandSlot);
                mSpellEffect.Start();
                OnSpellSuccess();
            }

            private void ShowFailVfx(StateMachineClient sender, IEvent evt)
            {
                // The plain-failure handler only shows an effect; nothing on the lot changes.
                mSpellEffect = VisualEffect.Create("ep7WandFail_main");
                mSpellEffect.ParentTo(mWand, MagicWand.kTipOfWandSlot);
                mSpellEffect.Start();
            }

            private void ShowEpicFailVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandRestorationCriticalFail_main");
                mSpellEffect.ParentTo(mWand, MagicWand.kTipOfWandSlot);
                mSpellEffect.Start();
                // The lot damage, including the per-pile sleeps, runs inside this handler after
                // the effect has started.
                OnSpellEpicFailure();
            }
            #endregion
            ////////////////////////////////////////////////////////////////////////////
            #region Cleanup
            public override void Cleanup()
            {
                // The wand is returned even when Run ended early after a failed route. It is null
                // only when no wand was chosen.
                if (mWand != null)
                    mWand.FinishUsing(Actor);
                if (mSpellEffect != null)
                {
                    // The effect is stopped, disposed and set to null, so a repeated Cleanup
                    // releases nothing twice.
                    mSpellEffect.Stop();
                    mSpellEffect.Dispose();
                    mSpellEffect = null;
                }
                // Base cleanup runs after the wand and the effect have been released.
                base.Cleanup();
            }
            #endregion
        }
    }
}
