/*
 * Defines a plantable crystal flower, carried in inventory, whose emotional charge sets its
 * material, price, stacking and the buff it grants. Harness lets the holding sim use up a charged
 * flower on itself. Imbue pairs the holder with a chosen sim on the lot, routes both to a
 * two-person social jig and plays a shared animation; BeImbued is the recipient's linked half. In
 * both, animation script event 101 plays the effect, calls GiveSimChargeBuff and sets a success
 * flag, and Cleanup destroys the flower only when that flag is set. The charge is saved and loaded
 * through the export stream under a fixed hash key.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using System;
using System.Collections.Generic;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.Gardening
{
    public class CrystalFlower : PlantableNonIngredient, ICrystalFlower, ICustomCarryable,
                                 IHasRouteRadius, IGameObject, IScriptObject, IScriptLogic, 
                                 IHasScriptProxy, IObjectUI, IExportableContent, ICarryableHasProductVersion
    {
        #region Options

        /// <summary>
        /// GiveSimChargeBuff indexes this by flower quality minus one, so quality 1 gives 30
        /// minutes and each later entry adds 30, up to 330 for the eleventh.
        /// </summary>
        [TunableComment("Range: Ints.  Description: Buff duration (Minutes) from consuming flower based upon flower quality.")]
        [Tunable]
        private static int[] kBuffDurationsQualityBased = new int[] { 30, 60, 90, 120, 150, 180, 210, 240, 270, 300, 330 };

        /// <summary>
        /// Cost returns this while the charge is Neutral.
        /// </summary>
        [TunableComment("Range: Int.  Description: Cost of an uncharged flower.")]
        [Tunable]
        private static int kCrystalFlowerCost = 50;

        /// <summary>
        /// Cost returns this for any charge other than Neutral.
        /// </summary>
        [TunableComment("Range: Int.  Description: Cost of an emotionally charged flower.")]
        [Tunable]
        private static int kCrystalFlowerChargedCost = 100;

        #endregion

        #region Sub-Interactions

        /// <summary>
        /// Consumes a charged flower from the actor's own inventory and gives the actor that
        /// charge's buff; it can only start from inventory.
        /// </summary>
        public sealed class Harness : Interaction<Sim, CrystalFlower>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// EatFlowerCallback uses the flower's numeric charge value as the index into this
            /// array.
            /// </summary>
            private static string[] kVFXNames = new string[] { "ep11PlantCrystalHarnessKind_main", "ep11PlantCrystalHarnessLaugh_main", "ep11PlantCrystalHarnessLove_main", "ep11PlantCrystalHarnessRage_main" };
            /// <summary>
            /// Set by the animation event once the buff is given; it tells Cleanup to destroy the
            /// flower.
            /// </summary>
            private bool mSuccess;
            /// <summary>
            /// Set once the flower has left the inventory; if no success follows, Cleanup puts the
            /// flower back.
            /// </summary>
            private bool mRemoved;

            protected override bool Run()
            {
                // Always refuses, so the interaction only runs through RunFromInventory.
                return false;
            }

            protected override bool RunFromInventory()
            {
                return RunCommon(true);
            }

            public override void Cleanup()
            {
                // Success is checked first, so a consumed flower is destroyed rather than returned
                // to inventory.
                if (mSuccess && Target != null)
                {
                    Target.Destroy();
                }
                else if (mRemoved && Target != null && Actor != null)
                {
                    Actor.Inventory.TryToAdd(Target);
                }
                base.Cleanup();
            }

            private bool RunCommon(bool fromInventory)
            {
                // Removal comes before any other step; on failure mRemoved stays false and Cleanup
                // leaves the inventory alone.
                if (!Actor.Inventory.TryToRemove(Target))
                {
                    return false;
                }
                mRemoved = true;
                Target.SetGeometryState("plantSurface");
                StandardEntry();
                BeginCommodityUpdates();
                EnterStateMachine("crystalplant", "Enter", "x", "crystalFlower");
                // The handler is registered before the Harness clip plays so event 101 fired in it
                // reaches the callback; if the event never fires, mSuccess stays false and Cleanup
                // returns the flower.
                AddOneShotScriptEventHandler(101u, new SacsEventHandler(EatFlowerCallback));
                AnimateSim("Harness");
                AnimateSim("Exit");
                EndCommodityUpdates(true);
                StandardExit();
                return true;
            }

            private void EatFlowerCallback(StateMachineClient smc, IEvent evt)
            {
                // The charge enum's numeric value is used directly as the effect index.
                int i = (int)Target.mChargeType;
                if (i > kVFXNames.Length)
                {
                    return;
                }
                VisualEffect visualEffect = VisualEffect.Create(kVFXNames[i]);
                // The effect is placed at the flower's TorsoExtras slot and faces the actor's
                // forward direction.
                visualEffect.SetPosAndOrient(Target.GetPositionOfSlot(Slot.TorsoExtras), Actor.ForwardVector, Vector3.UnitY);
                visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                // The buff goes to the actor, the sim eating the flower.
                Target.GiveSimChargeBuff(Actor);
                mSuccess = true;
            }

            private sealed class Definition : InteractionDefinition<Sim, CrystalFlower, Harness>
            {
                protected override bool Test(Sim actor, CrystalFlower target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Neutral flowers never offer this; every other charge passes.
                    if (target.ChargeType == CrystalPlant.ChargeTypes.Neutral) return false;
                    return true;
                }

                protected override string GetInteractionName(Sim actor, CrystalFlower target, InteractionObjectPair interaction)
                {
                    // The name key is built from the charge name, so a Love flower looks up
                    // "HarnessLove".
                    return CrystalPlant.LocalizeString("Harness" + target.ChargeType, new object[0]);
                }
            }
        }

        /// <summary>
        /// Gives a charged flower to another sim on the lot: both sims meet at a social jig, and
        /// the recipient receives the buff while the flower leaves the giver's inventory.
        /// </summary>
        public sealed class Imbue : Interaction<Sim, CrystalFlower>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private static string[] kVFXNames = new string[] { "ep11PlantCrystalImbueKind_main", "ep11PlantCrystalImbueLaugh_main", "ep11PlantCrystalImbueLove_main", "ep11PlantCrystalImbueRage_main" };
            /// <summary>
            /// The sim chosen in the pie menu picker, read in RunCommon.
            /// </summary>
            private Sim mRecipient;
            /// <summary>
            /// Created in RunCommon and destroyed in Cleanup whether or not the interaction
            /// succeeded.
            /// </summary>
            private SocialJigTwoPerson mJig;
            /// <summary>
            /// Set in GiveFlowerCallback; Cleanup destroys the flower only when it is true.
            /// </summary>
            private bool mSuccess;

            public override string GetInteractionName()
            {
                // Before a sim is picked the generic name is shown; after that, a gendered string
                // takes the picked sim as its argument.
                Sim simObject = GetSelectedObject() as Sim;
                if (simObject == null)
                {
                    return CrystalPlant.LocalizeString("Imbue" + Target.ChargeType, new object[0]);
                }
                return CrystalPlant.LocalizeString(simObject.IsFemale, "ImbueActive" + Target.ChargeType, new object[] { simObject });
            }

            protected override bool Run()
            {
                // Always refuses, so the interaction only runs through RunFromInventory.
                return false;
            }

            protected override bool RunFromInventory()
            {
                return RunCommon(true);
            }

            public override void Cleanup()
            {
                // The jig is destroyed first so that no failure path leaves it in the world.
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                if (mSuccess && Target != null)
                {
                    Target.Destroy();
                }
                base.Cleanup();
            }

            private bool RunCommon(bool fromInventory)
            {
                // Each early exit below calls StandardExit to undo StandardEntry; the later ones
                // also release the linked recipient before leaving.
                Target.SetGeometryState("plantSurface");
                StandardEntry();
                mRecipient = GetSelectedObject() as Sim;
                if (mRecipient == null || !SafeToSync())
                {
                    StandardExit();
                    return false;
                }
                // The jig is made out of world, placed near the actor where it fits, made fully
                // transparent and then added to the world with both sims as its participants.
                mJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;
                Vector3 position = Actor.Position;
                Vector3 forward = Actor.ForwardVector;
                if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forward))
                {
                    mJig.Destroy();
                    mJig = null;
                    StandardExit();
                    return false;
                }
                mJig.SetPosition(position);
                mJig.SetForward(forward);
                mJig.SetOpacity(0f, 0f);
                mJig.AddToWorld();
                mJig.RegisterParticipants(Actor, mRecipient);
                // The recipient's half is queued next and linked back to this instance, so
                // BeImbued can call RouteRecipient on it; if queueing fails, only that new
                // instance is cleaned up.
                InteractionInstance interactionInstance = BeImbued.Singleton.CreateInstance(Target, mRecipient, GetPriority(), Autonomous, CancellableByPlayer);
                interactionInstance.LinkedInteractionInstance = this;
                if (!mRecipient.InteractionQueue.AddNext(interactionInstance))
                {
                    interactionInstance.Cleanup();
                    StandardExit();
                    return false;
                }
                // The giver loops idle while the recipient's queued interaction starts.
                Actor.LoopIdle();
                // The giver starts the sync as initiator; BeImbued joins with StartSync(false).
                if (!StartSync(true))
                {
                    StandardExit();
                    return false;
                }
                if (!RouteGiver())
                {
                    // After the sync has begun, a failed route must finish the linked interaction
                    // and wait for the sync to end, so the recipient is not left waiting.
                    FinishLinkedInteraction(true);
                    WaitForSyncComplete();
                    StandardExit();
                    return false;
                }
                // Waits, with a limit of 40, for the recipient to reach the Routed level, which
                // RouteRecipient sets after its route succeeds.
                if (!Actor.WaitForSynchronizationLevelWithSim(mRecipient, Sim.SyncLevel.Routed, 40f))
                {
                    FinishLinkedInteraction(true);
                    WaitForSyncComplete();
                    StandardExit();
                    return false;
                }
                BeginCommodityUpdates();
                // The giver enters as actor x and the recipient as actor y in the same state
                // machine, so both animate together.
                EnterStateMachine("crystalplant", "Enter", "x", "crystalFlower");
                SetActor("y", mRecipient);
                mCurrentStateMachine.EnterState("y", "Enter");
                // Event 101 in the Imbue clip gives the buff to the recipient through
                // GiveFlowerCallback.
                AddOneShotScriptEventHandler(101u, new SacsEventHandler(GiveFlowerCallback));
                AnimateSim("Imbue");
                AnimateSim("Exit");
                EndCommodityUpdates(true);
                FinishLinkedInteraction(true);
                WaitForSyncComplete();
                StandardExit();
                // The imbue event is sent only on the fully completed path.
                EventTracker.SendEvent(EventTypeId.kCrystalImbue, Actor, Target);
                return true;
            }

            /// <summary>
            /// Plays the charge's effect and gives the buff to the recipient, not the giver, then
            /// takes the flower out of the giver's inventory, forcing it out if normal removal
            /// fails, before marking success.
            /// </summary>
            private void GiveFlowerCallback(StateMachineClient smc, IEvent evt)
            {
                int i = (int)Target.mChargeType;
                if (i > kVFXNames.Length)
                {
                    return;
                }
                VisualEffect visualEffect = VisualEffect.Create(kVFXNames[i]);
                visualEffect.SetPosAndOrient(Target.GetPositionOfSlot(Slot.TorsoExtras), Actor.ForwardVector, Vector3.UnitY);
                visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                Target.GiveSimChargeBuff(mRecipient);
                if (!Actor.Inventory.TryToRemove(Target))
                {
                    Actor.Inventory.RemoveByForce(Target);
                }
                mSuccess = true;
            }

            /// <summary>
            /// Collects the sims on the actor's current lot who are not children or younger and are
            /// not EP11 bots, and with whom the actor passes the social test; returns null when the
            /// actor or its lot is null.
            /// </summary>
            private static List<Sim> BuildImbueableList(Sim actor)
            {
                if (actor == null || actor.LotCurrent == null)
                {
                    return null;
                }
                List<Sim> list = new List<Sim>();
                GreyedOutTooltipCallback callback = null;
                foreach (Sim current in actor.LotCurrent.GetSims())
                {
                    if (!current.SimDescription.ChildOrBelow && !current.IsEP11Bot)
                    {
                        InteractionTestResult interactionTestResult = SocialInteractionA.Definition.CanSocializeWith(null, actor, current, false, ref callback);
                        if (InteractionDefinitionUtilities.IsPass(interactionTestResult))
                        {
                            list.Add(current);
                        }
                    }
                }
                return list;
            }

            /// <summary>
            /// Routes the giver to the jig's A spot; a failed route records RouteFailed as the exit
            /// reason, and success raises the giver to the Routed sync level.
            /// </summary>
            private bool RouteGiver()
            {
                if (!Actor.DoRoute(mJig.RouteToJigA(Actor)))
                {
                    Actor.AddExitReason(ExitReason.RouteFailed);
                    return false;
                }
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                return true;
            }

            /// <summary>
            /// Public because the recipient's BeImbued calls it on the linked Imbue, so both sims
            /// use the same jig; it routes the recipient to the B spot.
            /// </summary>
            public bool RouteRecipient()
            {
                if (!mRecipient.DoRoute(mJig.RouteToJigB(mRecipient)))
                {
                    mRecipient.AddExitReason(ExitReason.RouteFailed);
                    return false;
                }
                mRecipient.SynchronizationLevel = Sim.SyncLevel.Routed;
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, CrystalFlower, Imbue>
            {
                protected override bool Test(Sim actor, CrystalFlower target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // The option is hidden for Neutral flowers and when no eligible sim is on the
                    // lot.
                    if (target.ChargeType == CrystalPlant.ChargeTypes.Neutral) return false;
                    List<Sim> list = BuildImbueableList(actor);
                    if (list == null || list.Count <= 0) return false;
                    return true;
                }

                protected override string GetInteractionName(Sim actor, CrystalFlower target, InteractionObjectPair interaction)
                {
                    return CrystalPlant.LocalizeString("Imbue" + target.ChargeType, new object[0]);
                }

                /// <summary>
                /// The picker offers the eligible sims and allows one choice when any exist; zero
                /// selectable rows otherwise.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    List<Sim> list = BuildImbueableList(parameters.Actor as Sim);
                    if (list != null && list.Count >= 1)
                    {
                        NumSelectableRows = 1;
                    }
                    else
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                    }
                    PopulateSimPicker(ref parameters, out listObjs, out headers, list, false);
                }
            }
        }

        /// <summary>
        /// The recipient's linked half of Imbue: it joins the sync, routes to the jig through the
        /// giver's instance, then loops until the shared animation ends.
        /// </summary>
        public class BeImbued : Interaction<Sim, CrystalFlower>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                StandardEntry(false);
                // It only works as the linked partner of an Imbue; started any other way it
                // returns false.
                Imbue imbue = LinkedInteractionInstance as Imbue;
                if (imbue == null)
                {
                    return false;
                }
                if (!StartSync(false))
                {
                    StandardExit(false, false);
                    return false;
                }
                // Routing runs through the Imbue instance because that instance owns the jig.
                if (!imbue.RouteRecipient())
                {
                    FinishLinkedInteraction(false);
                    StandardExit(false, false);
                    return false;
                }
                BeginCommodityUpdates();
                // The loop result decides both the commodity update outcome and the value this
                // interaction returns.
                bool result = DoLoop(ExitReason.Default);
                FinishLinkedInteraction(false);
                WaitForSyncComplete();
                EndCommodityUpdates(result);
                StandardExit(false, false);
                return result;
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, CrystalFlower, BeImbued>
            {
                protected override bool Test(Sim a, CrystalFlower target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // No checks are made here; the instance is created directly by Imbue.
                    return true;
                }

                protected override string GetInteractionName(Sim actor, CrystalFlower target, InteractionObjectPair iop)
                {
                    return CrystalPlant.LocalizeString("BeImbued", new object[0]);
                }
            }
        }
        #endregion

        /// <summary>
        /// Flowers start Neutral; assigning through ChargeType also updates the material.
        /// </summary>
        private CrystalPlant.ChargeTypes mChargeType = CrystalPlant.ChargeTypes.Neutral;

        #region Data

        /// <summary>
        /// The setter keeps the look in step with the charge by using the enum name as the material
        /// name, for example Rage becomes "Rage".
        /// </summary>
        public CrystalPlant.ChargeTypes ChargeType
        {
            get
            {
                return mChargeType;
            }
            set
            {
                mChargeType = value;
                SetMaterial(mChargeType.ToString());
            }
        }

        /// <summary>
        /// Property key under which the charge is written and read in the export stream.
        /// </summary>
        private const uint kHashChargeType = 0x0FFBA283;

        #endregion

        public CrystalFlower()
        {
            mKey = "Crystal Flower";
        }

        public override IGameObject Copy(bool movingOut)
        {
            // The copy is made from the same plant data, which is then assigned to it again.
            CrystalFlower crystalFlower = Create(mData) as CrystalFlower;
            if (crystalFlower != null)
            {
                crystalFlower.mData = mData;
            }
            return crystalFlower;
        }

        public override void OnStartup()
        {
            // With no data yet, the crystal plant seed data is looked up by name before base
            // startup runs.
            if (mData == null)
            {
                mData = PlantableNonIngredientData.GetSeedDataForName("Crystal Plant");
            }
            base.OnStartup();
            // Both flower interactions are added as inventory interactions, matching their
            // RunFromInventory-only design.
            AddInventoryInteraction(Harness.Singleton);
            AddInventoryInteraction(Imbue.Singleton);
        }

        public override int Cost
        {
            get
            {
                // Only two price levels exist: uncharged and charged of any kind.
                if (mChargeType == CrystalPlant.ChargeTypes.Neutral)
                {
                    return kCrystalFlowerCost;
                }
                return kCrystalFlowerChargedCost;
            }
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            ResourceKey modelKey = UIUtils.GetModelResourceKey("crystalFlower", ProductVersion.EP11);
            // The thumbnail's material hash comes from the charge name, the same name the
            // ChargeType setter uses as the material.
            uint fullyQualifiedMaterialNameHash = ResourceUtils.HashString32(ChargeType.ToString());
            return new ThumbnailKey(modelKey, ThumbnailSize.Medium, 0u, fullyQualifiedMaterialNameHash);
        }

        protected override uint GetFootprintHash()
        {
            // Uses the first footprint name hash, or 0 when there are none.
            uint[] footprintNameHashes = GetFootprintNameHashes();
            if (footprintNameHashes.Length > 0)
            {
                return footprintNameHashes[0];
            }
            return 0u;
        }

        public override void PostEatNonIngredient(Sim sim, bool isSufficientlyFullForStuffed)
        {
            // Eating the flower adds this buff before the base eating handling runs.
            sim.BuffManager.AddElement(BuffNames.BotinitusMinorous, Origin.FromEatingForbiddenFruit);
            base.PostEatNonIngredient(sim, isSufficientlyFullForStuffed);
        }

        public override bool StacksWith(IGameObject other)
        {
            CrystalFlower crystalFlower = other as CrystalFlower;
            // Flowers stack only when their charges match, so neutral and charged flowers, or two
            // different charges, stay in separate stacks.
            return crystalFlower != null && crystalFlower.ChargeType == ChargeType;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            // The charge is written as an int after the base data, under kHashChargeType.
            writer.WriteInt32(kHashChargeType, (int)mChargeType);
            return result;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            int val;
            // Reads the int stored under the same key as the export and casts it back to the
            // charge type.
            reader.ReadInt32(kHashChargeType, out val, 4);
            mChargeType = (CrystalPlant.ChargeTypes)val;
            return result;
        }

        private void GiveSimChargeBuff(Sim sim)
        {
            // Duration comes from quality: quality 3 gives index 2, which is 90 minutes.
            float num = kBuffDurationsQualityBased[(int)GetQuality() - 1];
            // All four charge buffs are removed first, so the sim ends with at most the newest
            // one; a Neutral flower removes them and adds nothing.
            sim.BuffManager.RemoveElement(BuffNames.HighSpirits);
            sim.BuffManager.RemoveElement(BuffNames.HeightenedHysteria);
            sim.BuffManager.RemoveElement(BuffNames.ExudingLove);
            sim.BuffManager.RemoveElement(BuffNames.FistsofFury);
            switch (mChargeType)
            {
                case CrystalPlant.ChargeTypes.Kindness:
                    sim.BuffManager.AddElement(BuffNames.HighSpirits, num, Origin.None);
                    sim.PlaySoloAnimation("a_buff_highSpirits_x", ProductVersion.EP11);
                    return;
                case CrystalPlant.ChargeTypes.Laughter:
                    sim.BuffManager.AddElement(BuffNames.HeightenedHysteria, num, Origin.None);
                    sim.PlaySoloAnimation("a_buff_heightenedHysteria_x", ProductVersion.EP11);
                    return;
                case CrystalPlant.ChargeTypes.Love:
                    sim.BuffManager.AddElement(BuffNames.ExudingLove, num, Origin.None);
                    sim.PlaySoloAnimation("a_buff_exudingLove_x", ProductVersion.EP11);
                    return;
                case CrystalPlant.ChargeTypes.Rage:
                    sim.BuffManager.AddElement(BuffNames.FistsofFury, num, Origin.None);
                    sim.PlaySoloAnimation("a_buff_fistsOfFury_x", ProductVersion.EP11);
                    return;
                default:
                    return;
            }
        }

        public static string GetEmotionalChargeTooltipText(CrystalPlant.ChargeTypes chargeType)
        {
            // The tooltip nests the localized charge name, such as the "ChargeLove" string, inside
            // the flower tooltip string.
            return CrystalPlant.LocalizeString("ChargeToolTipFlower", new object[] { CrystalPlant.LocalizeString("Charge" + chargeType, new object[0]) });
        }

        public string CustomCarryGraphName
        {
            // Carry animation graph used when a sim holds the flower.
            get
            {
                return "GenericSwipe";
            }
        }

        public string CustomCarryGraphObjectName
        {
            // Name under which the flower is bound in that carry graph.
            get
            {
                return "object";
            }
        }

        public InteractionInstance PutDownHeldObject(Sim actor, Callback onFailureCallback)
        {
            // Putting the held flower down means queuing PutInInventory with the actor's inherited
            // priority, passing the failure callback through.
            return PutInInventory.Singleton.CreateInstanceWithCallbacks(this, actor, actor.InheritedPriority(), false, true, null, null, onFailureCallback);
        }

        public ProductVersion CarryProductVersion
        {
            get
            {
                // The carry animation data is taken from the base game.
                return ProductVersion.BaseGame;
            }
        }
    }
}
