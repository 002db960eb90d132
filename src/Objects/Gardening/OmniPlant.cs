/*
 * Runs a harvest plant that, once Mature, stays short of harvest until a Sim feeds it an object
 * from inventory, and then yields a copy of that object as its harvest. Feed builds a picker of
 * inventory items that implement IOmniPlantFeedable, marks the chosen one in use and queues
 * DoFeed. DoFeed routes the Sim, takes the item out of inventory and stores it, out of the world,
 * in FedObject. While FedObject is null, UpdateGrowthProgress holds a Mature plant below 100
 * percent growth. Once the plant is fed, CreateHarvestableAndParentToSelf clones the stored object
 * and PostHarvest destroys it, so the next cycle needs a new feeding. FedObject is carried through
 * save and load by ExportContent and ImportContent, and StatusCheck reports it in a notification.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using ObjectPicker = Sims3.UI.ObjectPicker;


namespace Sims3.Gameplay.Objects.Gardening
{
    public class OmniPlant : HarvestPlantFrostable
    {
        /// <summary>
        /// Same string that OmniPlantSeed passes to GetSeedDataForName when it looks up its seed
        /// data.
        /// </summary>
        public const string kKey = "Omni Plant";
        /// <summary>
        /// Value that growth progress is parked at while an unfed Mature plant would otherwise
        /// reach the 100 threshold checked in UpdateGrowthProgress.
        /// </summary>
        private const float kPerformanceSubMax = 99.9f;
        /// <summary>
        /// Property-stream key under which FedObject's object-table index is written on export and
        /// read back on import.
        /// </summary>
        private const uint kFedObjectKey = 0x7B247F9;
        /// <summary>
        /// Null until DoFeed stores an item here, and set back to null by PostHarvest; while set,
        /// the object is kept out of the world but positioned at the plant.
        /// </summary>
        public IOmniPlantFeedable FedObject;
		
		[Tunable, TunableComment("The name of the Opportunity that a Sim must have successfully completed to be able to order Omni Plant Seeds from the Mailbox.")]
		private static OpportunityNames kOrderOmniSeedsFromMailboxPrerequisite = OpportunityNames.GardeningSkill_Apple;
		
		public static OpportunityNames OrderOmniSeedsFromMailboxPrerequisite
		{
			get
			{ 
				return kOrderOmniSeedsFromMailboxPrerequisite; 
			}
		}
		
		[Tunable, TunableComment("Number of Omni Plant Seeds that are delivered each time a Sim orders Omni Plant Seeds.")]
		private static int kNumOmniSeedsPerMailboxOrder = 3;
		
		public static int NumOmniSeedsPerMailboxOrder
		{
			get
			{ 
				return kNumOmniSeedsPerMailboxOrder; 
			} 
		}

        public OmniPlant()
        {

        }

        /// <summary>
        /// Base startup runs first, then the Feed and StatusCheck interactions are registered on
        /// this plant.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();

            base.AddInteraction(OmniPlant.Feed.Singleton);
            base.AddInteraction(OmniPlant.StatusCheck.Singleton);
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // The base result is returned unchanged; the fed-object entry is only an addition to
            // what base wrote.
            bool flag = base.ExportContent(resKeyTable, objIdTable, writer);
            // With no fed object nothing is written under kFedObjectKey, so a later import leaves
            // FedObject as it was.
            if (this.FedObject != null)
            {
                writer.WriteInt32(OmniPlant.kFedObjectKey, objIdTable.GetIndex(this.FedObject.ObjectId));
            }
            return flag;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // If base import fails, the method stops at once and FedObject is not read.
            if (!base.ImportContent(resKeyTable, objIdTable, reader))
            {
                return false;
            }
            int id;
            // The fed object's reference only comes back when the key is present in the stream.
            if (reader.ReadInt32(OmniPlant.kFedObjectKey, out id, 0))
            {
                ObjectGuid id2 = objIdTable[id];
                // The as-cast gives null when the looked-up object is missing or doesn't implement
                // IOmniPlantFeedable, so the plant then loads as unfed.
                this.FedObject = (GameObject.GetObject(id2) as IOmniPlantFeedable);
            }
            return true;
        }

        public sealed class Feed : ImmediateInteraction<Sim, OmniPlant>
        {
            private sealed class Definition : InteractionDefinition<Sim, OmniPlant, OmniPlant.Feed>
            {
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    // Only one row can be chosen, which is the item Run later reads with
                    // GetSelectedObject.
                    NumSelectableRows = 1;
                    headers = new List<ObjectPicker.HeaderInfo>();
                    listObjs = new List<ObjectPicker.TabInfo>();
                    headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:OmniFeedObject", "Ui/Caption/ObjectPicker:OmniFeedObjectTooltip", 215));
                    headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:OmniFeedQuality", "Ui/Caption/ObjectPicker:OmniFeedQualityTooltip"));
                    Sim actor = parameters.Actor as Sim;
                    // Only inventory items that pass IsObjectFeedable are listed, the same filter
                    // Test uses.
                    List<GameObject> list = actor.Inventory.FindAll<GameObject>(true, new ItemTestFunction(OmniPlant.Feed.IsObjectFeedable));
                    List<ObjectPicker.RowInfo> list2 = new List<ObjectPicker.RowInfo>();
                    ObjectPicker.RowInfo item = null;
                    // With nothing feedable, a single placeholder row with a null object carries
                    // the message naming the actor.
                    if (list == null || list.Count <= 0)
                    {
                        List<ObjectPicker.ColumnInfo> list3 = new List<ObjectPicker.ColumnInfo>();
                        list3.Add(new ObjectPicker.ThumbAndTextColumn("", OmniPlant.Feed.LocalizeString(actor.IsFemale, "NoFeedablesInInventory", new object[]
                        {
                            actor
                        })));
                        list3.Add(new ObjectPicker.TextColumn(""));
                        item = new ObjectPicker.RowInfo(null, list3);
                        list2.Add(item);
                    }
                    foreach (GameObject current in list)
                    {
                        List<ObjectPicker.ColumnInfo> list3 = new List<ObjectPicker.ColumnInfo>();
                        list3.Add(new ObjectPicker.ThumbAndTextColumn(current.GetThumbnailKey(), current.GetLocalizedName()));
                        string text = "";
                        // Only Ingredient items have a quality; any other feedable keeps an empty
                        // quality text.
                        Ingredient ingredient = current as Ingredient;
                        if(ingredient != null)
                        {
                            text = QualityHelper.GetQualityLocalizedString(ingredient.GetQuality());
                        }
                        list3.Add(new ObjectPicker.TextColumn(text));
                        // The quality column sorts by the numeric quality, with every
                        // non-ingredient sorted as 0.
                        list3[1].SortValue = (ingredient != null ? (int)ingredient.GetQuality() : 0);
                        item = new ObjectPicker.RowInfo(current, list3);
                        list2.Add(item);
                    }
                    // All rows go into one tab.
                    ObjectPicker.TabInfo item2 = new ObjectPicker.TabInfo("Coupon", Localization.LocalizeString("Ui/Caption/ObjectPicker:OmniFeedTab", new object[0]), list2);
                    listObjs.Add(item2);
                }
                protected override string GetInteractionName(Sim actor, OmniPlant target, InteractionObjectPair iop)
                {
                    // An already fed plant shows ReFeed, since feeding it again replaces and
                    // destroys the current object.
                    if (target.FedObject != null)
                    {
                        return OmniPlant.Feed.LocalizeString(actor.IsFemale, "ReFeed", new object[0]);
                    }
                    return OmniPlant.Feed.LocalizeString(actor.IsFemale, "Feed", new object[0]);
                }
                /// <summary>
                /// Dead or not-yet-Mature plants fail without a tooltip; only a missing feedable
                /// item greys the option out with an explanation.
                /// </summary>
                protected override bool Test(Sim a, OmniPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.Alive)
                    {
                        return false;
                    }
                    if (target.GrowthState != PlantGrowthState.Mature)
                    {
                        return false;
                    }
                    List<IGameObject> list = new List<IGameObject>();
                    if (!OmniPlant.Feed.GetFeedablesInSimInventory(a, ref list))
                    {
                        greyedOutTooltipCallback = (() => OmniPlant.Feed.LocalizeString(a.IsFemale, "NoFeedablesInInventory", new object[]
						{
                        	a
						}));
                        return false;
                    }
                    return true;
                }
            }
            private const string sLocalizationKey = "Gameplay/Objects/Gardening/OmniPlant/Feed";
            public static readonly InteractionDefinition Singleton = new OmniPlant.Feed.Definition();
            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, "Gameplay/Objects/Gardening/OmniPlant/Feed:" + name, parameters);
            }
            /// <summary>
            /// Returns false when the picker yielded nothing feedable or the item can't be marked
            /// in use.
            /// </summary>
            protected override bool Run()
            {
                IOmniPlantFeedable omniPlantFeedable = this.GetSelectedObject() as IOmniPlantFeedable;
                if (omniPlantFeedable == null)
                {
                    return false;
                }
                // The in-use mark stays on the item while DoFeed waits in the queue; DoFeed clears
                // it before removal, or in Cleanup if it never gets that far.
                if (!base.Actor.Inventory.SetInUse(omniPlantFeedable))
                {
                    return false;
                }
                // DoFeed inherits this interaction's priority and autonomy, and receives the
                // chosen item before it is queued.
                OmniPlant.DoFeed doFeed = OmniPlant.DoFeed.Singleton.CreateInstance(this.Target, this.Actor, this.mPriority, this.Autonomous, true) as OmniPlant.DoFeed;
                doFeed.Feedable = omniPlantFeedable;
                this.Actor.InteractionQueue.Add(doFeed);
                return true;
            }
            /// <summary>
            /// Overwrites the passed list with the search result and reports whether it holds at
            /// least one item.
            /// </summary>
            private static bool GetFeedablesInSimInventory(Sim sim, ref List<IGameObject> feedables)
            {
                feedables = sim.Inventory.FindAll<IGameObject>(true, new ItemTestFunction(OmniPlant.Feed.IsObjectFeedable));
                return feedables.Count > 0;
            }
            /// <summary>
            /// An object qualifies only if it implements IOmniPlantFeedable and its own IsFeedable
            /// returns true; customData is not used.
            /// </summary>
            public static bool IsObjectFeedable(IGameObject obj, object customData)
            {
                IOmniPlantFeedable omniPlantFeedable = obj as IOmniPlantFeedable;
                return omniPlantFeedable != null && omniPlantFeedable.IsFeedable();
            }
        }
        /// <summary>
        /// Example for an unfed Mature plant: progress 95 plus a performance of 6 gives 101, so
        /// progress is set to 99.9 and the base update is skipped. At 90 plus 6 the base update
        /// runs normally. Fed or non-Mature plants always use the base update.
        /// </summary>
        public override void UpdateGrowthProgress()
        {
            if (this.FedObject == null && base.GrowthState == PlantGrowthState.Mature)
            {
                float num = this.CalculateGrowthPerformance();
                if (base.GrowthProgress + num >= 100f)
                {
                    base.GrowthProgress = OmniPlant.kPerformanceSubMax;
                    return;
                }
            }
            base.UpdateGrowthProgress();
        }
        /// <summary>
        /// Yields a clone of the fed object parented to the given slot, or null when the plant is
        /// unfed or CloneForOmniPlant returns null.
        /// </summary>
        public override IGameObject CreateHarvestableAndParentToSelf(Slot slotToParentTo)
        {
            IGameObject gameObject = null;
            if (this.FedObject != null)
            {
                gameObject = this.FedObject.CloneForOmniPlant();
                if (gameObject != null)
                {
                    gameObject.ParentToSlot(this, slotToParentTo);
                }
            }
            return gameObject;
        }
        /// <summary>
        /// Base harvest handling runs before the fed object is destroyed and cleared, which puts
        /// the plant back to waiting for a new feeding.
        /// </summary>
        public override void PostHarvest()
        {
            base.PostHarvest();
            IScriptObject scriptObject = this.FedObject;
            scriptObject.Destroy();
            this.FedObject = null;
        }
        /// <summary>
        /// Each harvested object is reported to the skill with the quality from its Plantable
        /// component, or Quality.Any when it has none.
        /// </summary>
        protected override void UpdateGardeningSkillJournal(Sims3.Gameplay.Skills.Gardening gardeningSkill, PlantDefinition harvestPlantDef, List<GameObject> objectsHarvested)
        {
            foreach (GameObject current in objectsHarvested)
            {
                Quality quality = Quality.Any;
                PlantableComponent plantableComponent = current.Plantable;
                if (plantableComponent != null)
                {
                    quality = Plant.GetQuality(plantableComponent.QualityLevel);
                }
                gardeningSkill.Harvested(quality, harvestPlantDef);
            }
        }
        /// <summary>
        /// Keeps the hidden fed object's position in step with the plant whenever the plant's room
        /// or level is set.
        /// </summary>
        public override void InternalOnSetRoomAndLevel(int roomId, int level, int previousRoomId, Lot previousLot)
        {
            base.InternalOnSetRoomAndLevel(roomId, level, previousRoomId, previousLot);
            if (this.FedObject != null)
            {
                this.FedObject.SetPosition(base.Position);
            }
        }
        /// <summary>
        /// Queued only by Feed.Run, which fills in Feedable; its Test always passes because Feed
        /// already checked the plant and the item.
        /// </summary>
        private sealed class DoFeed : Interaction<Sim, OmniPlant>
        {
            private sealed class Definition : InteractionDefinition<Sim, OmniPlant, OmniPlant.DoFeed>
            {
                protected override string GetInteractionName(Sim actor, OmniPlant target, InteractionObjectPair iop)
                {
                    // Uses Feed's name so the queued action reads Feed or ReFeed in the same way.
                    return OmniPlant.Feed.Singleton.GetInteractionName(actor, target, iop);
                }
                protected override bool Test(Sim a, OmniPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new OmniPlant.DoFeed.Definition();
            public IOmniPlantFeedable Feedable;
            /// <summary>
            /// Soil handed back by GetStateMachine alongside the state machine; it is held here
            /// only so Cleanup can destroy it.
            /// </summary>
            private Soil mDummyIk;
            /// <summary>
            /// Destroys the dummy soil and releases the in-use mark that Feed.Run set, if it is
            /// still set, covering runs that were canceled before the item left the inventory.
            /// </summary>
            public override void Cleanup()
            {
                if (this.mDummyIk != null)
                {
                    this.mDummyIk.Destroy();
                    this.mDummyIk = null;
                }
                if (this.Feedable != null && base.Actor.Inventory != null)
                {
                    if (base.Actor.Inventory.GetInUse(this.Feedable))
                    {
                        base.Actor.Inventory.SetNotInUse(this.Feedable);
                    }
                    this.Feedable = null;
                }
                base.Cleanup();
            }
            protected override bool Run()
            {
                if (!base.Target.RouteSimToMeAndCheckInUse(base.Actor))
                {
                    return false;
                }
                base.StandardEntry();
                // The in-use mark from Feed.Run is cleared before removal is tried; if either step
                // fails, the interaction is canceled and the plant's FedObject is not touched.
                if (!base.Actor.Inventory.SetNotInUse(this.Feedable) || !base.Actor.Inventory.TryToRemove(this.Feedable))
                {
                    base.Actor.AddExitReason(ExitReason.Canceled);
                    base.StandardExit();
                    return false;
                }
                // Any previously fed object is destroyed here before it is replaced.
                if (base.Target.FedObject != null)
                {
                    IScriptObject previousFedObject = base.Target.FedObject;
                    previousFedObject.Destroy();
                }
                // The item now belongs to the plant: it is placed at the plant's position and
                // taken out of the world until harvest clones it.
                base.Target.FedObject = this.Feedable;
                this.Target.FedObject.SetPosition(base.Target.Position);
                this.Target.FedObject.RemoveFromWorld();
                base.BeginCommodityUpdates();
                Soil soil;
                // GetStateMachine also gives back a soil object, which is kept so Cleanup can
                // destroy it later.
                this.mCurrentStateMachine = base.Target.GetStateMachine(base.Actor, out soil);
                this.mDummyIk = soil;
                // Each animation request is skipped when no state machine was returned; the
                // feeding has already happened either way.
                if (this.mCurrentStateMachine != null)
                {
                    this.mCurrentStateMachine.RequestState("x", "Plant");
                }
                if (this.mCurrentStateMachine != null)
                {
                    this.mCurrentStateMachine.RequestState("x", "Exit Standing");
                }
                base.EndCommodityUpdates(true);
                base.StandardExit();
                return true;
            }
        }
        /// <summary>
        /// User-only check that reports, in a notification, what the plant has been fed.
        /// </summary>
        private sealed class StatusCheck : ImmediateInteraction<Sim, OmniPlant>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, OmniPlant, OmniPlant.StatusCheck>
            {
                protected override string GetInteractionName(Sim a, OmniPlant target, InteractionObjectPair interaction)
                {
                    return OmniPlant.StatusCheck.LocalizeString("OmniPlantCheckStatus", new object[0]);
                }
                protected override bool Test(Sim a, OmniPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only when a player chooses it, and only on a live plant that is
                    // Mature or ready to harvest.
                    if (isAutonomous)
                    {
                        return false;
                    }
                    if (target.Alive)
                    {
                        if (target.GrowthState == PlantGrowthState.Mature || target.GrowthState == PlantGrowthState.Harvest)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            private const string sLocalizationKey = "Gameplay/Objects/Gardening/OmniPlant/StatusCheck";
            public static readonly InteractionDefinition Singleton = new OmniPlant.StatusCheck.Definition();
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Gardening/OmniPlant/StatusCheck:" + name, parameters);
            }
            protected override bool Run()
            {
                // An unfed plant gets the no-object message; otherwise the fed object is passed as
                // the localization parameter.
                if (this.Target.FedObject == null)
                {
                    string description = OmniPlant.StatusCheck.LocalizeString("OmniPlantCheckStatusDescNone", new object[0]);
                    base.Actor.ShowTNSIfSelectable(description, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid);
                }
                else
                {
                    string description = OmniPlant.StatusCheck.LocalizeString("OmniPlantCheckStatusDescription", new object[]
					{
						this.Target.FedObject
					});
                    base.Actor.ShowTNSIfSelectable(description, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid);
                }
                return true;
            }
        }
    }
}
