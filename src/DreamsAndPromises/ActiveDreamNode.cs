/*
 * Represents one live wish in a sim's dreams-and-promises tree. Each node wraps a shared
 * DreamNodeInstance and holds its own subject, timers and flag bits. It also registers an
 * EventTracker listener whose callback runs the node's feedback function and hands a satisfied
 * node to the owner's DreamsAndPromisesManager. Callers use Test (RunCheckFunction) to decide
 * whether a node may appear, CalculateAdvertisement to rank it, Update each tick to detect timeout
 * or completion, and OnCompletion to grant the Fulfilled buff and lifetime happiness when a
 * promised node finishes. Names, tooltips and icons are built on demand from the subject type,
 * using the game's static tables for careers, skills, fish, recipes and other subjects. Several
 * booleans and the debug completion reasons live in bits of the base class flag field, and
 * LoadField handlers move saved fields of the same names into those bits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.GameEntry;
using Sims3.UI.CAS;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.DreamsAndPromises;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.DreamsAndPromises
{
    /// <summary>
    /// The IDreamAndPromise members the wish UI reads (Name, ToolTipText, icons, bullets,
    /// AmountCompleted) read through NodeInstance, so they expect SetupNodeInstance to have run
    /// first.
    /// </summary>
    public class ActiveDreamNode : ActiveNodeBase, IDreamAndPromise, IPersistPostLoad
    {
        /// <summary>
        /// Leaves every field at its default, so NodeInstance stays null until SetupNodeInstance is
        /// called, as OnLoadFixup does.
        /// </summary>
        protected ActiveDreamNode()
        { }

        /// <summary>
        /// Core constructor shared by the public overloads and CreateNodeForPotentialStartTesting.
        /// It records the ids that locate the instance in its tree, caches the instance, and for
        /// two money-based primitives turns the configured target into one measured from the
        /// household's current wealth. It neither picks a subject nor registers a listener.
        /// </summary>
        private ActiveDreamNode(Sim owner, DreamNodeInstance instance)
        {
            mOwner = owner;
            mNodeInstanceId = instance.NodeId;
            mNodeInstanceTreeOwnerId = instance.OwnerTreeId;
            SetupNodeInstance(instance);

            // These two primitive ids are the same ones DescriptionBullets handles specially; for
            // them InternalCount, not InputNumber alone, is the goal shown to the player.
            if (NodeInstance.PrimitiveId == 2004388412u || 
                NodeInstance.PrimitiveId == 3609988628u)
            {
                InternalCount = (float)NodeInstance.InputNumber;
                // Without a household the target stays at the raw InputNumber.
                if (owner.Household != null)
                {
                    // Starts at int.MaxValue so that, had starting funds not been computed, the
                    // totalWorth comparison below could never pass and no offset would be added.
                    int startingFunds = int.MaxValue;
                    if (Owner.Household != null)
                    {
                        // GetHouseholdStartingFunds takes a list of ISimDescription, so the
                        // household's descriptions are copied into one first.
                        List<ISimDescription> simDescriptions = new List<ISimDescription>();
                        foreach (SimDescription description in owner.Household.AllSimDescriptions)
                        {
                            simDescriptions.Add(description);
                        }
                        startingFunds = CASLogic.GetHouseholdStartingFunds(simDescriptions);
                    }
                    int totalWorth = owner.Household.CalculateTotalWorth();
                    // Only a household that has grown past its starting funds gets an offset; a
                    // household at or below its starting funds keeps the plain InputNumber target.
                    if (totalWorth > startingFunds)
                    {
                        // The first id offsets the target by the household's total worth, the
                        // second by FamilyFunds, although the gate above tests total worth for
                        // both.
                        if (NodeInstance.PrimitiveId == 2004388412u)
                        {
                            this.InternalCount += totalWorth;
                        }
                        else if (NodeInstance.PrimitiveId == 3609988628u)
                        {
                            this.InternalCount += owner.FamilyFunds;
                        }
                        // Rounds down to whole thousands: an InputNumber of 5000 plus a worth of
                        // 23456 gives 28456, and subtracting 28456 % 1000 = 456 leaves 28000.
                        this.InternalCount -= this.InternalCount % 1000f;
                    }
                }
            }
        }

        /// <summary>
        /// Supplies NodeSubject.Create() as the last-resort subject, used when neither the parent
        /// nor the instance provides one.
        /// </summary>
        public ActiveDreamNode(Sim owner, DreamNodeInstance instance, ActiveNodeBase parent, bool activateListener)
            : this(owner, instance, parent, activateListener, NodeSubject.Create())
        { }

        /// <summary>
        /// Builds a node under a parent, or as a root when parent is null, chooses its subject,
        /// then calls Reset, which clears promise, debug and repeat state and registers the
        /// listener only when activateListener is true.
        /// </summary>
        public ActiveDreamNode(Sim owner, DreamNodeInstance instance, ActiveNodeBase parent, bool activateListener, NodeSubject subject)
            : this(owner, instance)
        {
            if (parent != null)
            {
                // A child points at its parent's PromiseParent rather than at the parent itself,
                // so the whole chain below a node shares one promise parent.
                PromiseParent = parent.PromiseParent;

                // The subject is taken from the parent when the node declares no subject type of
                // its own or is flagged to inherit one.
                if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.None || NodeInstance.InheritsSubject)
                {
                    // This node will defer to its parent for its subject, but if the subject of the parent is an out of world sim, and there is a sim node we want to make sure that the 
                    // sim node tests all sims and not the One out of world sim as the subject will over ride that
                    if (parent.Subject != null && parent.Subject.mType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim && instance.Primitive.SubjectType == DreamNodePrimitive.InputSubjectType.Sim)
                    {
                        // Find resolves the id to a full SimDescription; when it returns null no
                        // subject is set here and the fallback after this block applies.
                        SimDescription subjectSim = SimDescription.Find(parent.Subject.mSimDescriptionId);
                        if (subjectSim != null)
                        {
                            SetSubject(subjectSim);
                        }
                    }
                    else if (parent.Subject != null && parent.Subject.mType == DreamNodePrimitive.InputSubjectType.Sim && instance.Primitive.SubjectType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim)
                    {
                        // if we have an out of world sim node that inherits its subject we want to inheritng the sim, not sim or out of world 
                        MiniSimDescription subjectSim = parent.Subject.SimDescription as MiniSimDescription;
                        // The as-cast gives null when the parent's subject is not a
                        // MiniSimDescription, and then no subject is set here.
                        if (subjectSim != null)
                        {
                            // Rewraps the same description with the OutOfWorldSim type so the
                            // subject's type matches this node's subject type, which
                            // RunCheckFunction compares before running its sim checks.
                            NodeSubject subject2 = NodeSubject.Create(DreamNodePrimitive.InputSubjectType.OutOfWorldSim, subjectSim);
                            SetSubject(subject2);
                        }
                    }
                    else
                    {
                        // Every other combination shares the parent's subject object as it is.
                        SetSubject(parent.Subject);
                    }
                }
            }
            else if (NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.None ||
                    NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.Sim &&
                    NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.Pet &&
                    NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.SimOrPet &&
                    NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.Object)
            {
                // The subject configured on the instance is used only when it actually names a
                // type; otherwise the node falls through to the caller's subject below.
                if (NodeInstance.InputSubject.mType != DreamNodePrimitive.InputSubjectType.None)
                {
                    SetSubject(NodeInstance.InputSubject);
                }
            }

            // Last resort: the subject passed by the caller, which the shorter overload creates
            // with NodeSubject.Create().
            if (Subject.mType == DreamNodePrimitive.InputSubjectType.None)
            {
                SetSubject(subject);
            }

            // Reset runs after the subject is chosen. For a node that does not inherit and has a
            // subject type, Reset sets the subject to NodeSubject.Create() and then to
            // InputSubject when that has a type, so for such nodes the subject picked above is
            // replaced.
            Reset(activateListener);
        }

        /// <summary>
        /// Not persisted; it is re-resolved from the base class ids by SetupNodeInstance in
        /// OnLoadFixup, so save data never carries the shared instance.
        /// </summary>
        [PersistableAttribute(false)]
        private DreamNodeInstance mNodeInstance;

        /// <summary>
        /// Maps a saved field named WasPromisedAndBroken onto the flag bit that now backs the
        /// property of that name.
        /// </summary>
        [LoadField("WasPromisedAndBroken")]
        private void LoadFieldWasPromisedAndBroken(bool value)
        {
            WasPromisedAndBroken = value;
        }

        /// <summary>
        /// Registration created by ResetListener and cleared by RemoveListenerFromTracker; while it
        /// is null, IsComplete depends only on debug reasons and CompletionEvent returns null.
        /// </summary>
        private EventListener mEventListener;

        /// <summary>
        /// Per-node counter or target: the constructor sets it for the two money primitives,
        /// SetupFromExport restores it, and DescriptionBullets passes it as the format argument.
        /// </summary>
        public float InternalCount;
        public object MiscData;

        /// <summary>
        /// Recomputed through GetName on every read; nothing is cached, so a subject change shows
        /// up at once.
        /// </summary>
        public string Name
        {
            get
            {
                string name = GetName();
                return name;
            }
        }

        /// <summary>
        /// Recomputed through GetDescription on every read.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                string description = GetDescription();
                return description;
            }
        }

        /// <summary>
        /// Stored in the HasTriggered bit of the base flag field rather than in a bool field;
        /// BreakPromise sets it when it clears a promise.
        /// </summary>
        public bool WasPromisedAndBroken
        {
            get
            {
                return HasFlags(FlagField.HasTriggered);
            }
            set
            {
                SetFlags(FlagField.HasTriggered, value);
            }
        }

        /// <summary>
        /// Returns the raw icon name from the instance, without the fallbacks PrimaryIcon applies.
        /// </summary>
        public string GetBalloonIcon()
        {
            return NodeInstance.PrimaryIconName;
        }

        /// <summary>
        /// Resolution order: an icon named on the primitive; otherwise one derived from the
        /// subject; otherwise a default per subject type from sDefaultPrimaryIcons; otherwise a
        /// fixed icon name.
        /// </summary>
        public ThumbnailKey PrimaryIcon
        {
            get
            {
                // An unset instance gives the invalid key rather than reading through null.
                if (NodeInstance == null || NodeInstance.Primitive == null)
                {
                    return ThumbnailKey.kInvalidThumbnailKey;
                }

                string name = NodeInstance.Primitive.PrimaryIcon;
                ThumbnailSize size = ThumbnailSize.Medium;
                // Group id from the primitive's required product versions; it is used only for an
                // explicitly named icon.
                uint product = ResourceUtils.ProductVersionToGroupId(NodeInstance.Primitive.RequiredProductVersions);

                // No explicit icon, so one is derived from the subject. Most branches also require
                // Subject.mType to match the declared type, because an inherited subject can be of
                // a different type; a mismatch drops to the default table.
                if (string.IsNullOrEmpty(name))
                {
                    if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Object)
                    {
                        GameObject subject = Subject.mObject;
                        if (subject != null)
                        {
                            // The object's own thumbnail at index 0 and medium size.
                            return new ThumbnailKey(subject.ObjectId, 0, size);
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Sim ||
                        NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Pet ||
                        NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.SimOrPet)
                    {
                        if (Subject.SimDescription != null)
                        {
                            // Sims use a large thumbnail with the default camera, while the other
                            // subject types here use medium.
                            ThumbnailKey simKey = Subject.SimDescription.GetThumbnailKey(ThumbnailSize.Large, 0);
                            simKey.mCamera = ThumbnailCamera.Default;
                            return simKey;
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.ObjectCategory)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.ObjectCategory)
                        {
                            // Object categories are keyed by the string in Subject.KeyValue.
                            ObjectCategoryInfo catInfo = ObjectCategoryInfo.GetObjectCategoryInfo(Subject.KeyValue);
                            if (catInfo != null)
                            {
                                ResourceKey key = catInfo.DreamsAndPromisesIconKey;
                                // If dnp_ICon is "", use invisible instead.
                                if (key.InstanceId == ResourceUtils.HashString64(""))
                                {
                                    key = ResourceKey.CreatePNGKey("glb_misc_invisible_r2", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
                                }
                                return new ThumbnailKey(key, size);
                            }
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Career)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.Career)
                        {
                            // EnumValue holds the occupation. Static careers are tried first, then
                            // XP-based occupation data; an occupation with neither falls to the
                            // default table.
                            OccupationNames careerType = (OccupationNames)Subject.EnumValue;
                            Career career = CareerManager.GetStaticCareer(careerType);
                            if (career != null)
                            {
                                // Career icon names are resolved with group 0, not the primitive's
                                // product group.
                                return new ThumbnailKey(ResourceKey.CreatePNGKey(career.DreamsAndPromisesIcon, 0), size);
                            }
                            else
                            {
                                XpBasedCareerStaticData xpCData = Occupation.GetOccupationStaticData(careerType) as XpBasedCareerStaticData;
                                if (xpCData != null)
                                {
                                    return new ThumbnailKey(ResourceKey.CreatePNGKey(xpCData.DreamsAndPromisesIcon, 0), size);
                                }
                            }
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Skill)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.Skill)
                        {
                            SkillNames skillType = (SkillNames)Subject.EnumValue;
                            Skill skill = SkillManager.GetStaticSkill(skillType);
                            if (skill != null)
                            {
                                return new ThumbnailKey(skill.DreamsAndPromisesIconKey, size);
                            }
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Fish)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.Fish)
                        {
                            FishType type = (FishType)Subject.EnumValue;
                            FishData data;
                            // A fish type with no entry in sFishData falls to the default table.
                            if (Fish.sFishData.TryGetValue(type, out data))
                            {
                                return data.IngredientData.GetThumbnailKey();
                            }
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Meal)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.Meal)
                        {
                            Recipe currentRecipe;
                            // Recipes are found by name and return a large thumbnail.
                            if (Recipe.NameToRecipeHash.TryGetValue(Subject.KeyValue, out currentRecipe))
                            {
                                return currentRecipe.GetThumbnailKey(ThumbnailSize.Large);
                            }
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Plantable)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.Plantable)
                        {
                            PlantDefinition plant;
                            // Plants are found by the name in KeyValue.
                            if (PlantDefinition.mDictionary.TryGetValue(Subject.KeyValue, out plant))
                            {
                                return plant.GetThumbnailIcon();
                            }
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Harvestable)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.Harvestable)
                        {
                            IngredientData ingredientData;
                            // Ingredients are tried before non-ingredient plantables;
                            // GetLocalizedSubjectName and GetLocalizedName check the two tables in
                            // the opposite order.
                            if (IngredientData.NameToDataMap.TryGetValue(Subject.KeyValue, out ingredientData))
                            {
                                return ingredientData.GetThumbnailKey();
                            }
                            else
                            {
                                PlantableNonIngredientData harvestable;
                                if (PlantableNonIngredientData.NameToDataMap.TryGetValue(Subject.KeyValue, out harvestable))
                                {
                                    return harvestable.GetDnPIcon();
                                }
                            }
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.JobType)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.JobType)
                        {
                            // EnumValue is cast to JobId; unknown jobs fall to the default table.
                            JobTypeData jobType = JobTypeData.GetJobTypeData((JobId)Subject.EnumValue);
                            if (jobType != null)
                            {
                                ResourceKey key = jobType.DreamsAndPromisesIconKey;
                                // If dnp_ICon is "", use invisible instead.
                                if (key.InstanceId == ResourceUtils.HashString64(""))
                                {
                                    key = ResourceKey.CreatePNGKey("glb_misc_invisible_r2", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
                                }
                                return new ThumbnailKey(key, size);
                            }
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Trick)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.Trick)
                        {
                            TrickData trick = TrickData.GetTrickData((PerformanceTricks)Subject.EnumValue);
                            if (trick != null)
                            {
                                ResourceKey key = trick.DreamsAndPromisesIconKey;
                                // If dnp_ICon is "", use invisible instead.
                                if (key.InstanceId == ResourceUtils.HashString64(""))
                                {
                                    key = ResourceKey.CreatePNGKey("glb_misc_invisible_r2", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
                                }
                                return new ThumbnailKey(key, size);
                            }
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.AlchemyObject)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.AlchemyObject)
                        {
                            AlchemyRecipe retVal;
                            // Potion recipes are found by name.
                            if (AlchemyRecipe.NameToRecipeMap.TryGetValue(Subject.KeyValue, out retVal))
                            {
                                return retVal.GetThumbnailKey(size, 0);
                            }
                        }
                        // in case the alchemy potion was erase this will still give an icon.

                        ResourceKey key2 = ResourceKey.CreatePNGKey("w_potion_bg", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
                        // Both paths of this branch return, so alchemy subjects never reach the
                        // default table below, even when the subject type does not match.
                        return new ThumbnailKey(key2, size);
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Soda)
                    {
                        // Invalid soda types fall to the default table.
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.Soda && (Soda.SodaType)Subject.EnumValue != Soda.SodaType.Invalid)
                        {
                            return Soda.GetThumbnailKey((Soda.SodaType)Subject.EnumValue);
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.CandyBar)
                    {
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.CandyBar && (CandyBar.CandyBarType)Subject.EnumValue != CandyBar.CandyBarType.Invalid)
                        {
                            return CandyBar.GetThumbnailKey((CandyBar.CandyBarType)Subject.EnumValue);
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.TraitChip)
                    {
                        // TraitChipName.Undefined is excluded before the lookup.
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.TraitChip && Subject.EnumValue != (ulong)TraitChipName.Undefined)
                        {
                            return TraitChipStaticData.GetThumbnailKey((TraitChipName)Subject.EnumValue);
                        }
                    }
                    else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.TimeStatue)
                    {
                        // Statue thumbnails are requested without a validity check on the type.
                        if (Subject.mType == DreamNodePrimitive.InputSubjectType.TimeStatue)
                        {
                            return TimeStatueRecordData.GetStatueThumbnail((TimeStatueType)Subject.EnumValue);
                        }
                    }

                    //Fallback
                    string fallback;
                    // Keyed by the node's declared subject type. Every branch above that did not
                    // return ends here, including mismatched subject types and failed lookups.
                    if(!DreamsAndPromisesManager.sDefaultPrimaryIcons.TryGetValue(NodeInstance.SubjectType, out fallback))
                    {
                        fallback = "dr_i_plan_a_party";
                    }

                    return new ThumbnailKey(ResourceKey.CreatePNGKey(fallback, 0), size);
                }
                else
                {
                    // An explicitly named icon is tried in the product-specific group first.
                    ResourceKey key2 = ResourceKey.CreatePNGKey(name, product);
                    if (!World.ResourceExists(key2))
                    {
                        // Only the product group is checked for existence; the group 0 key is
                        // returned without checking.
                        key2.GroupId = 0; // emergency fallback on local dir png
                    }

                    return new ThumbnailKey(key2, size);
                }
            }
        }

        /// <summary>
        /// Same lookup as PrimaryIcon for a named icon, without any subject-based derivation.
        /// </summary>
        public ThumbnailKey SecondaryIcon
        {
            get
            {
                if (NodeInstance == null || NodeInstance.Primitive == null)
                {
                    return ThumbnailKey.kInvalidThumbnailKey;
                }

                // easy out
                string name = NodeInstance.Primitive.SecondaryIcon;
                if (string.IsNullOrEmpty(name))
                {
                    // An empty name gives default(ThumbnailKey), not kInvalidThumbnailKey as the
                    // null-instance case above does.
                    return default(ThumbnailKey);
                }

                // This marker name asks for an icon that pictures the node's InputNumber, taken
                // from sDefaultSecondaryIcons.
                if (NodeInstance.SecondaryIconName == "[Dynamic Number Icon]")
                {
                    int value = NodeInstance.InputNumber;
                    // Clamping keeps the lookup inside the table: with a cap of 5, an InputNumber
                    // of 8 maps to the icon for 5 and a negative number to the icon for 0.
                    value = MathUtils.Clamp(value, 0, DreamsAndPromisesManager.sManySecondaryIconKey);

                    string icon = "";
                    DreamsAndPromisesManager.sDefaultSecondaryIcons.TryGetValue(value, out icon);
                    return new ThumbnailKey(ResourceKey.CreatePNGKey(icon, 0), ThumbnailSize.Medium);
                }

                // The key is built from the primitive's icon name and the group of its required
                // product versions.
                ResourceKey key = ResourceKey.CreatePNGKey(NodeInstance.Primitive.SecondaryIcon, ResourceUtils.ProductVersionToGroupId(NodeInstance.Primitive.RequiredProductVersions));
                // if the icon doesn't exist, revert back to the fun/dnp package
                if (!World.ResourceExists(key))
                {
                    key.GroupId = 0; // emergency fallback on local dir png
                }

                return new ThumbnailKey(key, ThumbnailSize.Medium);
            }
        }

        public bool IsSecondaryIconFullSize
        {
            get
            {
                // Secondary icons are never shown at full size.
                return false;
            }
        }

        public bool IsMajorWish
        {
            get
            {
                // A major wish is any node whose primitive id is a key in sMajorWishes; an unset
                // instance gives false.
                return NodeInstance != null && DreamsAndPromisesManager.sMajorWishes.ContainsKey(NodeInstance.PrimitiveId);
            }
        }

        public bool IsHelperDream
        {
            get
            {
                // Reads the flag bit that UpdateLink sets.
                return this.mIsHelperDream;
            }
        }

        public bool IsMLCrisisDream
        {
            get
            {
                // True only while the owner is actually in a midlife crisis; RunCheckFunction
                // applies the same pair of tests to hide such dreams.
                return DreamsAndPromisesManager.IsMLCrisisDream(this) && MidlifeCrisisManager.IsHavingMidlifeCrisis(this.Owner.SimDescription);
            }
        }

        public bool IsTeenMoodSwingDream
        {
            get
            {
                Sim sim = Owner;
                if (sim == null)
                {
                    return false;
                }

                // Requires the TeenMoodSwing buff as well; a null owner gives false.
                return DreamsAndPromisesManager.IsTeenMoodSwingDream(this) && sim.BuffManager.HasElement(BuffNames.TeenMoodSwing);
            }
        }

        public bool IsHolidayDream
        {
            get
            {
                // True when any one of the four seasonal checks holds.
                return (IsSummerHolidayDream || IsWinterHolidayDream || IsSpringHolidayDream || IsFallHolidayDream);
            }
        }

        public bool IsSummerHolidayDream
        {
            get
            {
                // Unlike the matching test in RunCheckFunction, these seasonal properties do not
                // require the season's buff, only an owner.
                Sim sim = Owner;
                if (sim == null)
                {
                    return false;
                }

                return DreamsAndPromisesManager.IsSummerHolidayDream(this);
            }
        }

        public bool IsWinterHolidayDream
        {
            get
            {
                Sim sim = Owner;
                if (sim == null)
                {
                    return false;
                }

                return DreamsAndPromisesManager.IsWinterHolidayDream(this);
            }
        }

        public bool IsSpringHolidayDream
        {
            get
            {
                Sim sim = Owner;
                if (sim == null)
                {
                    return false;
                }

                return DreamsAndPromisesManager.IsSpringHolidayDream(this);
            }
        }

        public bool IsFallHolidayDream
        {
            get
            {
                Sim sim = Owner;
                if (sim == null)
                {
                    return false;
                }

                return DreamsAndPromisesManager.IsFallHolidayDream(this);
            }
        }

        /// <summary>
        /// Fulfillment times an Ambitious-trait multiplier times a helper-dream multiplier, rounded
        /// down to a step that grows with the size of the number.
        /// </summary>
        public float AchievementPoints
        {
            get
            {
                // Ambitious owners get the trait's lifetime happiness multiplier; everyone else
                // gets 1.
                float lifetimeWishMultiplier = mOwner.HasTrait(TraitNames.Ambitious) ? TraitTuning.AmbitiousTraitLifetimeHappinessMultiplier : 1.0f;
                float dreamMultiplier = this.IsHelperDream ? DreamsAndPromisesManager.kLinkedDreamHappinessMultiplier : 1.0f;
                // Worked rounding below, where the step is 0.025 × 10^(digit count) clamped to
                // 5..500: 1234 has 4 digits, step 250, result 1000; 160 gives step 25 and 150; 7
                // gives step 5 and 5; 15300 gives 2500 capped to 500 and 15000; 0 makes Log10
                // negative infinity, step 5, and stays 0.
                float points = GetFulfillment() * lifetimeWishMultiplier * dreamMultiplier;

                // modulo the points into a sensible value.  tens at steps of 10k.  hundreds at steps of 40k.  thousands at steps of 400k.
                points -= points % System.Math.Min(500f, System.Math.Max(5f, (float)(System.Math.Pow(10, 1 + System.Math.Floor(System.Math.Log10(points))) * .025)));  
                return points;
            }
        }

        public bool IsOneOffDream
        {
            get
            {
                // One-off nodes do not accumulate time in Update.
                return IsOneOffNode;
            }
        }

        /// <summary>
        /// Returns null if there are no major wish text bullets, else returns string[0] for the only existing bullet if one exists or string[0] for the first bullet, string[1] for the second bullet if both bullets exist.
        /// </summary>
        public string[] DescriptionBullets
        {
            get 
            {
                // When bullet2 is usable both bullets are returned, even if bullet1 is empty or a
                // placeholder. A string containing "****" counts as unusable.
                string bullet1; string bullet2;
                // Special handling for the family funds and simolean count wishes.
                if (NodeInstance.PrimitiveId == 2004388412u || NodeInstance.PrimitiveId == 3609988628u)
                {
                    // For the two money primitives the name keys double as bullets with
                    // InternalCount as the format argument: female key first, male key second,
                    // each localized with the owner's gender.
                    bullet1 = Localization.LocalizeString(Owner.IsFemale, NodeInstance.FemaleNameKey, new object[] { this.InternalCount });
                    bullet2 = Localization.LocalizeString(Owner.IsFemale, NodeInstance.MaleNameKey, new object[] { this.InternalCount });
                }
                else
                {
                    // Other nodes take both bullets from the instance's major wish text for the
                    // owner.
                    bullet1 = NodeInstance.GetMajorWishBullet1(Owner.SimDescription);
                    bullet2 = NodeInstance.GetMajorWishBullet2(Owner.SimDescription);
                }

                if (!String.IsNullOrEmpty(bullet2) && bullet2.Contains("****") == false)
                {
                    return new string[] { bullet1, bullet2 };
                }

                if (!String.IsNullOrEmpty(bullet1) && bullet1.Contains("****") == false)
                {
                    return new string[] { bullet1 };
                }

                return null;
            }
        }

        public string AmountCompleted
        {
            get
            {
                // Null when the instance has no count text function.
                return RunCountTextFunction();
            }
        }

        /// <summary>
        /// After load, NodeInstance is rebuilt first, then the listener is re-registered only when
        /// a listener object came back with the save and either the primitive is satisfiable by a
        /// third party or that listener still has a ScriptObject; otherwise the loaded listener
        /// object is left as it is.
        /// </summary>
        public override void OnLoadFixup()
        {
            base.OnLoadFixup();

            // Must come before the listener test, which reads NodeInstance.
            SetupNodeInstance();

            // On Load fixup, reset the listener if the instance actually supports it, or if we've somehow still got a listener from last save.
            if (this.NodeInstance != null && this.NodeInstance.Primitive != null && mEventListener != null)
            {
                if (this.NodeInstance.Primitive.IsSatisfiableByThirdParty || mEventListener.ScriptObject != null)
                {
                    this.ResetListener();
                }
            }
        }

        public override ICollection<DreamNodeInstanceBase> Children
        {
            get
            {
                // Children come from the shared instance tree, not from this active node.
                return NodeInstance.Children;
            }
        }

        public override Event CompletionEvent
        {
            get
            {
                if (mEventListener != null)
                {
                    // Set by RunFeedbackFunction to the event that satisfied the node; null before
                    // that.
                    return mEventListener.CompletionEvent;
                }

                return null;
            }
        }

        public override bool IsComplete
        {
            get
            {
                // Any debug completion reason counts, even with no listener registered.
                return DebugCompleteFlags != DebugCompleteReasons.kNone || (mEventListener != null && mEventListener.IsCompleted);
            }
        }

        public override bool IsRepeatable
        {
            get
            {
                // Repeatability is a property of the shared instance.
                return NodeInstance.IsRepeatable;
            }
        }

        public override uint PrimitiveId
        {
            get 
            {
                return NodeInstance.PrimitiveId; 
            }
        }

        public override bool IsVisible 
        {
            get
            { 
                // Visibility is a property of the shared instance.
                return NodeInstance.IsVisible; 
            }
        }

        public override bool IsPromised
        {
            get
            {
                return mPromised;
            }
        }

        public override bool IsNullNode
        {
            get
            {
                // The null node is recognised only by this primitive id.
                return NodeInstance.PrimitiveId == 11712587u;
            }
        }

        public override bool IsTimerNode
        {
            get
            {
                // Dream nodes are never timer nodes.
                return false;
            }
        }

        /// <summary>
        /// Clears the promised flag, all debug reasons and the repeat timer, but leaves
        /// mTimeActive, DataListNew and InternalCount as they are.
        /// </summary>
        public override void Reset(bool resetListener)
        {
            mPromised = false;
            DebugCompleteFlags = DebugCompleteReasons.kNone;
            mRepeatTimer = 0f;

            if (!NodeInstance.InheritsSubject && NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.None)
            {
                // A non-inheriting node with a subject type starts from NodeSubject.Create()
                // before the configured subject is applied.
                SetSubject(NodeSubject.Create());

                if (NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.Object ||
                    NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.Pet &&
                    NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.Sim &&
                    NodeInstance.SubjectType != DreamNodePrimitive.InputSubjectType.SimOrPet)
                {
                    // The instance's input subject is applied only when it names a type; otherwise
                    // the fresh subject stays.
                    if (NodeInstance.InputSubject.mType != DreamNodePrimitive.InputSubjectType.None)
                    {
                        SetSubject(NodeInstance.InputSubject);
                    }
                }
            }

            // The listener is registered only on request, so a node can be reset without hooking
            // into events.
            if (resetListener)
            {
                ResetListener();
            }
        }

        public override void UpdateLink(Sim sim)
        {
            // Cleared first so that a change of lifetime wish can also turn the flag off.
            mIsHelperDream = false;
            if (DreamsAndPromisesManager.IsHelperDream(this, sim.SimDescription.LifetimeWish))
            {
                mIsHelperDream = true;
            }
        }

        public override void ActivateListener()
        {
            // Re-registers from scratch through ResetListener rather than reusing a registration.
            ResetListener();
        }

        /// <summary>
        /// Unregisters and drops the reference; afterwards IsComplete is false unless a debug
        /// reason is set. Calling it with no listener does nothing.
        /// </summary>
        public override void RemoveListenerFromTracker()
        {
            if (mEventListener != null)
            {
                EventTracker.RemoveListener(mEventListener);
                mEventListener = null;
            }
        }

        /// <summary>
        /// After the base kill, elapsed time is set to exactly SatisfyTime. Update's strict
        /// greater-than test then does not time the node out, while CalculateAdvertisement for a
        /// non-repeatable child sees no time left and gives it a lifetime weight of 0 unless the
        /// child is promised.
        /// </summary>
        public override void KillNode()
        {
            base.KillNode();
            mTimeActive = NodeInstance.SatisfyTime;
        }

        /// <summary>
        /// The old registration is removed first, so re-registering does not leave two listeners
        /// calling RunFeedbackFunction.
        /// </summary>
        public void ResetListener()
        {
            RemoveListenerFromTracker();

            // Primitives satisfiable by a third party listen with no target sim; the rest listen
            // on the owner.
            Sim listenerTarget = NodeInstance.Primitive.IsSatisfiableByThirdParty ? null : mOwner;
            // The event type comes from the instance's TriggerEvent, and RunFeedbackFunction
            // receives each matching event.
            mEventListener = EventTracker.AddListener(NodeInstance.TriggerEvent, new ProcessEventDelegate(RunFeedbackFunction), listenerTarget);
        }

        public override CheckResult Test()
        {
            // Test is simply RunCheckFunction.
            return RunCheckFunction();
        }

        /// <summary>
        /// Score is weight × (MaxAdvertisement − MinAdvertisement) × lifeTimeWeight +
        /// MinAdvertisement, or −1 when an exclusion check in CalculateWeight fails. The time
        /// factor comes from the parent dream's timers, not this node's.
        /// </summary>
        public override float CalculateAdvertisement(ActiveNodeBase parentNode, out float weight, out float lifeTimeWeight, out ActiveDreamNode.WeightData weightData)
        {
            float totalTime = 0f;
            float elapsedTime = 0f;

            ActiveDreamNode parentDream = parentNode as ActiveDreamNode;
            if (parentDream != null)
            {
                // Repeatable children measure against the parent's repeat window; the others
                // against its satisfy window.
                if (IsRepeatable)
                {
                    totalTime = parentDream.NodeInstance.RepeatTime;
                    elapsedTime = parentDream.mRepeatTimer;
                }
                else
                {
                    totalTime = parentDream.NodeInstance.SatisfyTime;
                    elapsedTime = parentDream.mTimeActive;
                }
            }

            // No time window (including a parent that is not an ActiveDreamNode, which leaves
            // totalTime at 0) or a promised node gives the full factor of 1.
            if (totalTime == 0f || IsPromised)
            {
                lifeTimeWeight = 1f;
            }
            else
            {
                // Remaining fraction of the parent's window: SatisfyTime 48 hours with 12 elapsed
                // gives (48 − 12) / 48 = 0.75.
                lifeTimeWeight = (totalTime - elapsedTime) / totalTime;
            }

            float advertisementRange = NodeInstance.MaxAdvertisement - NodeInstance.MinAdvertisement;
            weight = CalculateWeight(parentNode, out weightData);
            if (weight < 0f)
            {
                return -1f;
            }

            // Example: Min 10, Max 50, weight 0.8 and lifetime weight 0.75 give 0.8 × 40 × 0.75 +
            // 10 = 34; a weight of 0 gives exactly MinAdvertisement.
            return weight * advertisementRange * lifeTimeWeight + NodeInstance.MinAdvertisement;
        }

        /// <summary>
        /// Major wishes take their fulfillment from the instance registered in sMajorWishes rather
        /// than from this node's own instance.
        /// </summary>
        private float GetFulfillment()
        {
            DreamNodeInstance instance = NodeInstance;
            DreamNodeInstance majorWishInstance;
            if (IsMajorWish && DreamsAndPromisesManager.sMajorWishes.TryGetValue(instance.PrimitiveId, out majorWishInstance))
            {
                instance = majorWishInstance;
            }

            return instance.Fulfillment;
        }

        public override UpdateStatus Update(float simMinutesPassed)
        {
            DreamNodeInstance instance = NodeInstance;
            // Minutes become hours, so 90 sim minutes add 1.5 to both timers; one-off nodes keep
            // their timers still.
            if (!IsOneOffDream)
            {
                float hoursPassed = simMinutesPassed / 60f;
                mTimeActive += hoursPassed;
                mRepeatTimer += hoursPassed;
            }

            // Timeout is tested before completion, so a node that is both past its time and
            // complete reports TimedOut. Root nodes, promised nodes and nodes with a SatisfyTime
            // of 0 never time out here, and the test is strictly greater-than.
            if (mTimeActive > instance.SatisfyTime && !instance.IsRootNode && !IsPromised && instance.SatisfyTime != 0f)
            {
                return UpdateStatus.TimedOut;
            }

            if (IsComplete)
            {
                return UpdateStatus.Completed;
            }

            return UpdateStatus.NoNews;
        }

        /// <summary>
        /// Only promised nodes pay out; completing an unpromised node does nothing here.
        /// </summary>
        public void OnCompletion()
        {
            if (IsPromised)
            {
                bool completedLifetimeWish = false;

                // The first promised major wish to complete counts as the lifetime wish, at most
                // once per SimDescription because of the HasCompletedLifetimeWish flag.
                if (IsMajorWish && !mOwner.SimDescription.HasCompletedLifetimeWish)
                {
                    completedLifetimeWish = true;
                    mOwner.SimDescription.HasCompletedLifetimeWish = true;
                    mOwner.BuffManager.AddElement(BuffNames.Fulfilled, DreamsAndPromisesManager.kVeryFulfilledMoodValue, DreamsAndPromisesManager.kVeryFulfilledDuration, Origin.FromLifetimeWish);
                    // The buff just added is fetched again as BuffInstanceFulfilled so its
                    // very-fulfilled text can be set.
                    BuffFulfilled.BuffInstanceFulfilled veryFulfilled = mOwner.BuffManager.GetElement(BuffNames.Fulfilled) as BuffFulfilled.BuffInstanceFulfilled;
                    veryFulfilled.SetVeryFulfilledText();
                }
                else
                {
                    // Otherwise the Fulfilled buff stacks one step per completed promise, up to a
                    // cap.
                    BuffFulfilled.BuffInstanceFulfilled fulfilled = mOwner.BuffManager.GetElement(BuffNames.Fulfilled) as BuffFulfilled.BuffInstanceFulfilled;
                    if (fulfilled != null)
                    {
                        // Cap example: with a base effect of 10, 3 stack times and a stack value
                        // of 5 the cap is 25; at 20 the buff goes to 25, and at 25 it is left
                        // unchanged.
                        float maxEffectValue = fulfilled.mBuff.EffectValue + BuffFulfilled.kFulfilledBuffStackTimes * BuffFulfilled.kFulfilledBuffStackMoodValue;
                        if (fulfilled.mEffectValue < maxEffectValue)
                        {
                            mOwner.BuffManager.AddElement(BuffNames.Fulfilled, fulfilled.mEffectValue + BuffFulfilled.kFulfilledBuffStackMoodValue, Origin.FromCompletingPromisedWish);
                        }
                    }
                    else
                    {
                        // With no Fulfilled buff yet, the buff is added with its default values.
                        mOwner.BuffManager.AddElement(BuffNames.Fulfilled, Origin.FromCompletingPromisedWish);
                    }
                }

                DreamsAndPromisesManager manager = Owner.DreamsAndPromisesManager;
                // Midlife crisis bookkeeping runs only when the node was one of the displayed
                // promises and was removed.
                if (manager.RemoveDisplayedPromiseNode(this) && DreamsAndPromisesManager.IsMLCrisisDream(this))
                {
                    MidlifeCrisisManager.MidlifeCrisisPromiseCompleted(Owner.SimDescription);
                    MidlifeCrisisManager.UpdateCrisisType(Owner.SimDescription);
                }

                // The UI hears about it only for the active household's manager and only when the
                // model exists.
                if (manager == DreamsAndPromisesManager.ActiveDreamsAndPromisesManager && DreamsAndPromisesModel.Singleton != null)
                {
                    DreamsAndPromisesModel.Singleton.FireFulfillPromise(this);
                }

                // The WishMaster buff multiplies the already rounded AchievementPoints, so the
                // result is not rounded again.
                float points = AchievementPoints;
                if (mOwner.BuffManager.HasElement(BuffNames.WishMaster))
                {
                    points *= DreamsAndPromisesManager.kWishMasterMultiple;
                }

                // Lifetime happiness is added even while loading; only the visual reward effect
                // below is skipped then.
                Owner.SimDescription.IncrementLifetimeHappiness(points);

                if (!Responder.Instance.EditTownModel.IsLoading)
                {
                    manager.PopRewardEffect(points, completedLifetimeWish);
                }

                if (completedLifetimeWish)
                {
                    // For EP11 bots the notice also requires the trait chip manager to hold
                    // element 11ul; every other sim gets it, shown only if selectable.
                    if (Owner.IsEP11Bot)
                    {
                        if (Owner.SimDescription.TraitChipManager != null && Owner.SimDescription.TraitChipManager.HasElement(11ul))
                        {
                            Owner.ShowTNSIfSelectable(Localization.LocalizeString(Owner.IsFemale, "Gameplay/DreamsAndPromises/DreamsAndPromisesManager:LifetimeWishSuccessTNS", new object[] { Owner }), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Owner.ObjectId);
                        }
                    }
                    else
                    {
                        Owner.ShowTNSIfSelectable(Localization.LocalizeString(Owner.IsFemale, "Gameplay/DreamsAndPromises/DreamsAndPromisesManager:LifetimeWishSuccessTNS", new object[] { Owner }), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Owner.ObjectId);
                    }
                }

                // Two events in this order: conditions satisfied, then promised dream completed.
                EventTracker.SendEvent(new DreamEvent(EventTypeId.kDreamConditionsSatisfied, this, true));
                EventTracker.SendEvent(new DreamEvent(EventTypeId.kPromisedDreamCompleted, this, true));
            }
        }

        /// <summary>
        /// Used while the node sleeps: only the repeat timer advances, and it returns true once
        /// TimeBetweenRepeats hours have passed. With a gap of 6 hours, four calls of 90 minutes
        /// reach 6 and return true on the fourth.
        /// </summary>
        public bool UpdateSleeping(float simMinutesPassed)
        {
            float hoursPassed = simMinutesPassed / 60f;
            mRepeatTimer += hoursPassed;

            if (NodeInstance != null && mRepeatTimer >= NodeInstance.TimeBetweenRepeats)
            {
                // Resets to 0 and drops any overshoot: a timer at 7 against a 6-hour gap starts
                // again from 0, not 1.
                mRepeatTimer = 0f;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes an ActiveNode element holding name, promised state and active time, with the base
        /// class content nested inside before the element closes.
        /// </summary>
        public override void DnPExport(CustomXmlWriter writer)
        {
            writer.WriteStartElement("ActiveNode");
            // Reads the name through GetNodeInstance rather than the cached NodeInstance.
            writer.WriteElementString("Name", GetNodeInstance().Primitive.Name);
            writer.WriteElementString("Promised", mPromised.ToString());
            writer.WriteElementString("TimeActive", mTimeActive.ToString());
            base.DnPExport(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Empty when the node or its subject has no type. With getFullName only Sim, Pet and
        /// SimOrPet subjects get a name; OutOfWorldSim is excluded by that test even though the
        /// switch handles it.
        /// </summary>
        public string GetLocalizedSubjectName(bool getFullName)
        {
            if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.None || Subject.mType == DreamNodePrimitive.InputSubjectType.None)
            {
                return string.Empty;
            }

            if (getFullName)
            {
                if (Subject.mType != DreamNodePrimitive.InputSubjectType.Sim &&
                    Subject.mType != DreamNodePrimitive.InputSubjectType.Pet &&
                    Subject.mType != DreamNodePrimitive.InputSubjectType.SimOrPet)
                {
                    return string.Empty;
                }
            }

            switch (Subject.mType)
            {
                case DreamNodePrimitive.InputSubjectType.Sim:
                case DreamNodePrimitive.InputSubjectType.Pet:
                case DreamNodePrimitive.InputSubjectType.SimOrPet:
                case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
                    IMiniSimDescription sim = Subject.SimDescription;
                    if (sim != null)
                    {
                        if (!getFullName)
                        {
                            // Without getFullName sims are named by first name only.
                            return sim.FirstName;
                        }
                        return sim.FullName;
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Object:
                    GameObject targetObject = Subject.mObject;
                    if (targetObject != null)
                    {
                        return targetObject.GetLocalizedName();
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Career:
                    OccupationNames careerType = (OccupationNames)Subject.EnumValue;
                    if (careerType != OccupationNames.Undefined)
                    {
                        // Career names are localized for the owner.
                        return Occupation.GetLocalizedCareerName(careerType, Owner.SimDescription);
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Skill:
                    SkillNames skillType = (SkillNames)Subject.EnumValue;
                    if (skillType != SkillNames.None)
                    {
                        return Skill.GetLocalizedSkillName(skillType, Owner.SimDescription);
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Fish:
                    FishType fishType = (FishType)Subject.EnumValue;
                    FishData fishData;
                    if (fishType != FishType.None && Fish.sFishData.TryGetValue(fishType, out fishData))
                    {
                        // Returns the fish's StringKeyName as stored, without a localization call
                        // here.
                        return fishData.StringKeyName;
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Plantable:
                    PlantDefinition plant;
                    if (!string.IsNullOrEmpty(Subject.KeyValue) && PlantDefinition.mDictionary.TryGetValue(Subject.KeyValue, out plant))
                    {
                        return plant.Name;
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Harvestable:
                    if (!string.IsNullOrEmpty(Subject.KeyValue))
                    {
                        PlantableNonIngredientData harvestable;
                        // Non-ingredient plantables are tried before ingredients, the opposite
                        // order to PrimaryIcon.
                        if (PlantableNonIngredientData.NameToDataMap.TryGetValue(Subject.KeyValue, out harvestable))
                        {
                            return harvestable.Name;
                        }

                        IngredientData ingredientData;
                        if (IngredientData.NameToDataMap.TryGetValue(Subject.KeyValue, out ingredientData))
                        {
                            return ingredientData.Name;
                        }
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Meal:
                    {
                        Recipe recipe;
                        if (!string.IsNullOrEmpty(Subject.KeyValue) && Recipe.NameToRecipeHash.TryGetValue(Subject.KeyValue, out recipe))
                        {
                            string recipeName = null;
                            // Vegetarian owners get the vegetarian generic name when the recipe
                            // has one, and the plain generic name otherwise.
                            if (Owner.HasTrait(TraitNames.Vegetarian))
                            {
                                recipeName = recipe.GenericVegetarianName;
                            }

                            if (string.IsNullOrEmpty(recipeName))
                            {
                                recipeName = recipe.GenericName;
                            }
                            return recipeName;
                        }
                        break;
                    }

                case DreamNodePrimitive.InputSubjectType.ObjectCategory:
                    {
                        ObjectCategoryInfo catInfo = ObjectCategoryInfo.GetObjectCategoryInfo(Subject.KeyValue);
                        if (catInfo != null)
                        {
                            return catInfo.GetLocalizedName();
                        }
                        break;
                    }

                case DreamNodePrimitive.InputSubjectType.PhotoSubject:
                    if (!string.IsNullOrEmpty(Subject.KeyValue))
                    {
                        string definitionName = PhotographySubjects.GetDefinitionName(Subject.KeyValue);
                        if (!string.IsNullOrEmpty(definitionName))
                        {
                            return definitionName;
                        }
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
                    {
                        ImprovedProtestSituationType protestType = (ImprovedProtestSituationType)Subject.EnumValue;
                        // Value 1 maps to the Standard key and every other value appends its enum
                        // name; this returns the localization key itself, unlike the other cases,
                        // which return display text.
                        if (protestType == (ImprovedProtestSituationType)1)
                        {
                            return "UI/Caption/AnnounceProtestDialog:ImprovedProtestSituationType_Standard";
                        }
                        return "UI/Caption/AnnounceProtestDialog:ImprovedProtestSituationType_" + protestType.ToString();
                    }
            }

            // Any subject that could not be resolved gives an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Uses one key as generic, male and female key and passes no node, so gender only affects
        /// formatting, not key choice.
        /// </summary>
        public static string GetLocalizedName(ISimDescription actor, NodeSubject subject, string key, int inputNumber)
        {
            return GetLocalizedName(actor, subject, subject.mType, key, key, key, inputNumber, null);
        }

        /// <summary>
        /// Formats the description with InputNumber; for the Tofu harvestable the key gets the
        /// KeyValue appended, and only when Tofu is in the ingredient table.
        /// </summary>
        private static string GetLocalizeDescription(Sim actor, NodeSubject subject, DreamNodeInstance instance)
        {
            switch (subject.mType)
            {
                case DreamNodePrimitive.InputSubjectType.Harvestable:
                    IngredientData ingredientData;
                    if (!string.IsNullOrEmpty(subject.KeyValue) &&
                        IngredientData.NameToDataMap.TryGetValue(subject.KeyValue, out ingredientData) &&
                        subject.KeyValue == "Tofu")
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, instance.DescriptionKey + subject.KeyValue, new object[] { instance.InputNumber });
                    }
                    break;
            }

            return Localization.LocalizeSpeciesString(actor, actor.IsFemale, instance.DescriptionKey, new object[] { instance.InputNumber });
        }

        /// <summary>
        /// Picks the key by the actor's gender, then formats it with a subject-specific argument.
        /// Arguments are usually inputNumber, subject text, actor and node; some cases pass fewer.
        /// Any case that cannot resolve its subject breaks out to the generic key at the end.
        /// </summary>
        private static string GetLocalizedName(ISimDescription actor, NodeSubject subject, DreamNodePrimitive.InputSubjectType type, string genericKey, string maleKey, string femaleKey, int inputNumber, ActiveDreamNode node)
        {
            string key = maleKey;
            if (actor.IsFemale)
            {
                key = femaleKey;
            }

            switch (type)
            {
                case DreamNodePrimitive.InputSubjectType.None:
                    // With no subject type the generic key is used and the actor fills the subject
                    // slot.
                    return Localization.LocalizeSpeciesString(actor, actor.IsFemale, genericKey, new object[] { inputNumber, actor, actor, node });

                case DreamNodePrimitive.InputSubjectType.Sim:
                case DreamNodePrimitive.InputSubjectType.Pet:
                case DreamNodePrimitive.InputSubjectType.SimOrPet:
                case DreamNodePrimitive.InputSubjectType.OutOfWorldSim:
                    INameProxy nameProxy = subject.NameProxy;
                    if (nameProxy != null)
                    {
                        // The gender array holds the actor first and the subject second so the
                        // text can agree with both.
                        bool[] genders = new bool[] { actor.IsFemale, nameProxy.IsFemale };
                        // Here the subject's gender, not the actor's, chooses between the male and
                        // female keys.
                        return Localization.LocalizeSpeciesString(actor, genders, nameProxy.IsFemale ? femaleKey : maleKey, new object[] { inputNumber, nameProxy, actor, node });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Object:
                    if (subject.mObject != null)
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, subject.mObject, actor, node });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Career:
                    OccupationNames careerType = (OccupationNames)subject.EnumValue;
                    if (careerType != OccupationNames.Undefined)
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, Occupation.GetLocalizedCareerName(careerType, actor), actor, node });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Quality:
                    Quality quality = QualityHelper.GetQualityFromUlong(subject.EnumValue);
                    // Quality always formats, with no validity check and no node argument.
                    return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, QualityHelper.GetQualityLocalizedString(quality), actor });

                case DreamNodePrimitive.InputSubjectType.Skill:
                    SkillNames skillType = (SkillNames)subject.EnumValue;
                    if (skillType != SkillNames.None)
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, Skill.GetLocalizedSkillName(skillType, actor), actor, node });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Fish:
                    FishType fishType = (FishType)subject.EnumValue;
                    FishData fishData;
                    if (fishType != FishType.None && Fish.sFishData.TryGetValue(fishType, out fishData))
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, fishData, actor, node });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Plantable:
                    if (!string.IsNullOrEmpty(subject.KeyValue))
                    {
                        PlantDefinition plant;
                        if (PlantDefinition.mDictionary.TryGetValue(subject.KeyValue, out plant))
                        {
                            return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, plant.Name, actor, node });
                        }
                        // A plantable key that is not in the dictionary returns an empty string
                        // instead of falling to the generic key.
                        return string.Empty;
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Harvestable:
                    if (!string.IsNullOrEmpty(subject.KeyValue))
                    {
                        PlantableNonIngredientData harvestable;
                        if (PlantableNonIngredientData.NameToDataMap.TryGetValue(subject.KeyValue, out harvestable))
                        {
                            return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, harvestable.Name, actor, node });
                        }

                        IngredientData ingredientData;
                        if (IngredientData.NameToDataMap.TryGetValue(subject.KeyValue, out ingredientData))
                        {
                            return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, ingredientData.Name, actor, node });
                        }
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Meal:
                    Recipe recipe;
                    if (!string.IsNullOrEmpty(subject.KeyValue) && Recipe.NameToRecipeHash.TryGetValue(subject.KeyValue, out recipe))
                    {
                        Localization.VegitarianRecipieStruct recipeData;
                        recipeData.recipe = recipe;
                        recipeData.useVegitarianString = actor.HasTrait((ulong)TraitNames.Vegetarian);
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, recipeData, actor, node });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.ObjectCategory:
                    ObjectCategoryInfo catInfo = ObjectCategoryInfo.GetObjectCategoryInfo(subject.KeyValue);
                    if (catInfo != null)
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, catInfo.GetLocalizedName(), actor, node });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.PhotoSubject:
                    if (!string.IsNullOrEmpty(subject.KeyValue))
                    {
                        string definitionName = PhotographySubjects.GetDefinitionName(subject.KeyValue);
                        if (!string.IsNullOrEmpty(definitionName))
                        {
                            return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, definitionName, actor, node });
                        }
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Trick:
                    PerformanceTricks trick = (PerformanceTricks)subject.EnumValue;
                    // −1 is treated as no trick.
                    if ((int)trick != -1)
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, PerformanceCareer.GetLocalizedTrickName(trick), actor });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.Song:
                    SingerSongType song = (SingerSongType)subject.EnumValue;
                    return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, SingerCareer.GetSongName(song), actor });

                case DreamNodePrimitive.InputSubjectType.JobType:
                    JobId jobId = (JobId)subject.EnumValue;
                    // JobId 0 is treated as no job.
                    if (jobId != 0)
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, PerformanceCareer.GetJobName(jobId), actor });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.AlchemyObject:
                    AlchemyRecipe alchemyRecipe;
                    if (!string.IsNullOrEmpty(subject.KeyValue) && AlchemyRecipe.NameToRecipeMap.TryGetValue(subject.KeyValue, out alchemyRecipe))
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, alchemyRecipe.Name, actor });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.OccultType:
                    OccultTypesAll occultType = (OccultTypesAll)subject.EnumValue;
                    if ((int)occultType != -1)
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, OccultManager.GetSingularOccultName(occultType), actor });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.GemCutObject:
                    if (!string.IsNullOrEmpty(subject.KeyValue))
                    {
                        RockGemMetalBase.CutData cutData = RockGemMetalBase.GetGemCutData(subject.KeyValue);
                        if (cutData != null)
                        {
                            return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, Localization.LocalizeString(cutData.Name), actor });
                        }
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.MagicFateBallQuestion:
                    // This subject type gets a fixed literal string rather than localized text.
                    return "IF YOU SEE THIS TELL JANE DOE";

                case DreamNodePrimitive.InputSubjectType.ImprovedProtestType:
                    ImprovedProtestSituationType protestType = (ImprovedProtestSituationType)subject.EnumValue;
                    string protestKey = string.Empty;
                    if (protestType == (ImprovedProtestSituationType)1)
                    {
                        protestKey = "UI/Caption/AnnounceProtestDialog:ImprovedProtestSituationType_Standard";
                    }
                    else
                    {
                        protestKey = "UI/Caption/AnnounceProtestDialog:ImprovedProtestSituationType_" + protestType.ToString();
                    }
                    // The protest key is built as in GetLocalizedSubjectName and then localized
                    // before formatting.
                    return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, Localization.LocalizeString(protestKey), actor });

                case DreamNodePrimitive.InputSubjectType.Soda:
                    Soda.SodaType sodaType = (Soda.SodaType)subject.EnumValue;
                    // Both Invalid and 0 are skipped; soda, candy, trait chip and statue cases
                    // pass only the number and the name.
                    if (sodaType != Soda.SodaType.Invalid && sodaType != 0)
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, Localization.LocalizeString("Gameplay/Objects/FoodObjects/Soda:" + sodaType.ToString() + "SodaName") });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.CandyBar:
                    CandyBar.CandyBarType candyType = (CandyBar.CandyBarType)subject.EnumValue;
                    if (candyType != CandyBar.CandyBarType.Invalid && candyType != 0)
                    {
                        return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, Localization.LocalizeString("Gameplay/Objects/FoodObjects/CandyBar:" + candyType.ToString() + "CandyName") });
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.TraitChip:
                    TraitChipName chipName = (TraitChipName)subject.EnumValue;
                    if (chipName != TraitChipName.Undefined)
                    {
                        TraitChipStaticData chipData = TraitChipManager.GetStaticElement(chipName);
                        if (chipData != null)
                        {
                            return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, Localization.LocalizeString(chipData.TraitChipNameKey) });
                        }
                    }
                    break;

                case DreamNodePrimitive.InputSubjectType.TimeStatue:
                    TimeStatueType statueType = (TimeStatueType)subject.EnumValue;
                    return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, Localization.LocalizeString(TimeStatueRecordData.GetStatueNameKey(statueType)) });

                case DreamNodePrimitive.InputSubjectType.DreamTheme:
                    if (!string.IsNullOrEmpty(subject.KeyValue))
                    {
                        INonPersistableDreamData themeData = DreamThemeMap.GetDataFromKey(subject.KeyValue);
                        if (themeData != null)
                        {
                            return Localization.LocalizeSpeciesString(actor, actor.IsFemale, key, new object[] { inputNumber, Localization.LocalizeString(themeData.GetDreamThemeKey()), actor });
                        }
                    }
                    break;
            }

            // Generic fallback for every case that broke out of the switch, with the actor in the
            // subject slot.
            return Localization.LocalizeSpeciesString(actor, actor.IsFemale, genericKey, new object[] { inputNumber, actor, actor, node });
        }

        /// <summary>
        /// The generic key is used when the node has no subject, and for major wishes regardless of
        /// subject; it receives InputNumber and the node itself.
        /// </summary>
        public string GetName()
        {
            DreamNodeInstance instance = NodeInstance;
            if (Subject.mType == DreamNodePrimitive.InputSubjectType.None || instance.SubjectType == DreamNodePrimitive.InputSubjectType.None || IsMajorWish)
            {
                return Localization.LocalizeSpeciesString(Owner, Owner.IsFemale, instance.GenericNameKey, new object[] { instance.InputNumber, this });
            }

            // Otherwise the subject-aware overload picks between generic, male and female keys.
            return GetLocalizedName(mOwner.SimDescription, Subject, instance.SubjectType, instance.GenericNameKey, instance.MaleNameKey, instance.FemaleNameKey, instance.InputNumber, this);
        }

        public string GetDescription()
        {
            return GetLocalizeDescription(Owner, Subject, NodeInstance);
        }

        public override void SetupNodeInstance()
        {
            // Re-resolves the instance from the ids held by the base class; the cast throws
            // InvalidCastException if that instance is not a DreamNodeInstance.
            mNodeInstance = (DreamNodeInstance)GetNodeInstance();
        }

        public override void SetupNodeInstance(DreamNodeInstanceBase instance)
        {
            mNodeInstance = (DreamNodeInstance)instance;
        }

        public override ulong OwnerTreeId
        {
            get
            {
                // Returns 0 when no instance is set up instead of reading through null.
                if (NodeInstance == null)
                {
                    return 0;
                }
                else
                {
                    return NodeInstance.OwnerTreeId;
                }
            }
        }

        public override uint InstanceId
        {
            get 
            { 
                return NodeInstance.NodeId; 
            }
        }

        public override DreamExport CreateExportFromNode()
        {
            // The export captures timers, count and promise state that SetupFromExport reads back.
            return new ActiveDreamExport(this);
        }

        public int InputNumber
        {
            get
            {
                return NodeInstance.InputNumber;
            }
        }

        /// <summary>
        /// Initializes this node based on the parameter.
        /// </summary>
        /// <param name="d">The dream export to use for initialization.</param>
        public override void SetupFromExport(DreamExport d)
        {
            ActiveDreamExport export = d as ActiveDreamExport;
            if (export != null)
            {
                mTimeActive = export.TimeActive;
                mRepeatTimer = export.RepeatTimer;
                InternalCount = export.InternalCount;

                // A PromiseIndex of −1 means not promised; otherwise the node is put back into
                // that promise slot and flagged. The UI-staged case is checked only for unpromised
                // nodes.
                if (export.PromiseIndex != -1)
                {
                    Owner.DreamsAndPromisesManager.DebugSetPromise(export.PromiseIndex, this);
                    mPromised = true;
                }
                else if(export.IsUiStagedDream)
                {
                    Owner.DreamsAndPromisesManager.DebugSetAsVisibleDream(this);
                }
            }
        }

        public float TimeActive
        {
            get { return mTimeActive; }
        }

        public float RepeatTimer
        {
            get { return mRepeatTimer; }
        }

        /// <summary>
        /// Named like a field but backed by the Promised flag bit; the LoadField handler below maps
        /// a saved field of this name into it.
        /// </summary>
        public bool mPromised
        {
            get
            {
                return HasFlags(FlagField.Promised);
            }
            set
            {
                SetFlags(FlagField.Promised, value);
            }
        }

        [LoadField("mPromised")]
        private void LoadFieldPromised(bool value)
        {
            mPromised = value;
        }

        /// <summary>
        /// Backed by the IsHelperDream flag bit.
        /// </summary>
        public bool mIsHelperDream
        {
            get
            {
                return HasFlags(FlagField.IsHelperDream);
            }
            set
            {
                SetFlags(FlagField.IsHelperDream, value);
            }
        }

        [LoadField("mIsHelperDream")]
        private void LoadFieldIsHelperDream(bool value)
        {
            this.mIsHelperDream = value;
        }
               
        public DreamNodeInstance NodeInstance
        {
            get
            { 
                return mNodeInstance; 
            }
        }

        /// <summary>
        /// Contains compares with DataListEntry.Equals, so lookups scan the list one entry at a
        /// time.
        /// </summary>
        public List<DataListEntry> DataListNew = new List<DataListEntry>();

        public void AddToDataList(string s)
        {
            DataListNew.Add(new DataListEntry(s));
        }

        public bool DataListContains(string s)
        {
            return DataListNew.Contains(new DataListEntry(s));
        }

        public void AddToDataList(ulong guid)
        {
            DataListNew.Add(new DataListEntry(guid));
        }

        public bool DataListContains(ulong guid)
        {
            return DataListNew.Contains(new DataListEntry(guid));
        }

        public int DataListCount
        {
            get { return DataListNew.Count;  }
        }

        /// <summary>
        /// Converts a saved untyped DataList into DataListEntry values: non-empty strings stay
        /// strings, SimDescriptions become their ids, interaction instances are dropped, and
        /// anything else is tried as a boxed ulong.
        /// </summary>
        [LoadField("DataList")]
        public void LoadFieldDataList(ArrayList DataList)
        {
            if (DataList != null)
            {
                // convert this to proper structure.
                foreach (object obj in DataList)
                {
                    string str = obj as string;
                    // An empty string falls through: it is neither a SimDescription nor an
                    // interaction, so the ulong unbox throws InvalidCastException, which the catch
                    // swallows, and the entry is dropped.
                    if (!string.IsNullOrEmpty(str))
                    {
                        AddToDataList(str);
                    }
                    else
                    {
                        SimDescription desc = obj as SimDescription;
                        if (desc != null)
                        {
                            AddToDataList(desc.SimDescriptionId);
                        }
                        else
                        {

                            InteractionInstance ii = obj as InteractionInstance;
                            if (ii == null)
                            {
                                try
                                {
                                    // Unboxing succeeds only for a boxed ulong; a boxed int or any
                                    // other object throws and is dropped by the catch.
                                    ulong guid = (ulong)obj;
                                    // Zero ids are skipped.
                                    if (guid != 0)
                                    {
                                        AddToDataList(guid);
                                    }
                                }
                                catch
                                {
                                    // don't care, we had some non sim object in the datalist that could not be translated.
                                }
                              }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The debug reasons are packed into masked bits of the flag field and converted between
        /// the two enum types on each read and write.
        /// </summary>
        public override DebugCompleteReasons DebugCompleteFlags
        {
            get
            {
                return (DebugCompleteReasons)GetFlags(FlagField.DebugCompleteReasonsMask);
            }
            set
            {
                SetFlags(FlagField.DebugCompleteReasonsMask, (FlagField)value);
            }
        }

        [LoadField("mDebugComlpeteFlags")]
        private void LoadFieldDebugCompleteFlags(DebugCompleteReasons value)
        {
            // Maps a saved field of this name onto the flag bits.
            DebugCompleteFlags = value;
        }

        /// <summary>
        /// Sets the subject of this node.
        /// </summary>
        /// <param name="subject">The new subject node.</param>
        public override void SetSubject(NodeSubject subject)
        {
            // Forwards to the base implementation unchanged.
            base.SetSubject(subject);
        }

        /// <summary>
        /// Wrapper method to set the subject for a node using a sim object.
        /// </summary>
        /// <param name="s">The sim to set the subject to.</param>
        public void SetSubject(Sim s)
        {
            // Goes through the SimDescription overload, which sets the subject type from the
            // species.
            SetSubject(s.SimDescription);
        }

        public void SetSubject(SimDescription s)
        {
            // Humans become Sim subjects and everyone else Pet subjects, never SimOrPet.
            NodeSubject subject = NodeSubject.Create(s.IsHuman ? DreamNodePrimitive.InputSubjectType.Sim : DreamNodePrimitive.InputSubjectType.Pet, s);
            SetSubject(subject);
        }

        /// <summary>
        /// Sets the DebugCompleteReason for this node.  By setting this the node is considered complete.
        /// </summary>
        /// <param name="reason">Why the node should be considered complete.</param>
        public void SetDebugComplete(DebugCompleteReasons reason)
        {
            // Reasons accumulate with OR, and any non-zero value makes IsComplete true until Reset
            // clears them.
            DebugCompleteFlags |= reason;
        }

        /// <summary>
        /// Clears the promised status of this node and marks it as promised and broken.
        /// </summary>
        public void BreakPromise()
        {
            // Has no effect on an unpromised node, so WasPromisedAndBroken is set only for a node
            // that was promised.
            if (mPromised)
            {
                mPromised = false;
                WasPromisedAndBroken = true;
            }
        }

        /// <summary>
        /// Per-factor scores recorded by CalculateWeight; a factor that was not evaluated stays 0.
        /// </summary>
        public class WeightData
        {
            public float SkillScore;
            public float AgeScore;
            public float CareerScore;
            public float TraitScore;
            public float MoodScore;
            public float RelationshipScore;

            public WeightData()
            { }
        }

        /// <summary>
        /// Holds either a string or an id; ExportContent writes both values, so the unused one is
        /// stored as null or 0.
        /// </summary>
        [Persistable]
        public class DataListEntry : IExportableContent
        {
            /// <summary>
            /// Property keys shared by ExportContent and ImportContent; the two must use the same
            /// keys for a value to round-trip.
            /// </summary>
            private const uint kStringKey = 143317547u;
            private const uint kGuidKey = 143317584u;

            private string mStringData;
            private ulong mGuidOrSimdescriptionIdData;

            public DataListEntry()
            { }

            public DataListEntry(string s)
            {
                mStringData = s;
            }

            public DataListEntry(ulong guid)
            {
                mGuidOrSimdescriptionIdData = guid;
            }

            public ulong GuidOrSimDescriptionIdData
            {
                get { return mGuidOrSimdescriptionIdData; }
                set { mGuidOrSimdescriptionIdData = value; }
            }

            public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
            {
                writer.WriteString(kStringKey, mStringData);
                writer.WriteUint64(kGuidKey, mGuidOrSimdescriptionIdData);
                return true;
            }

            public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
            {
                // Missing properties load as "" and 0.
                reader.ReadString(kStringKey, out mStringData, "");
                reader.ReadUint64(kGuidKey, out mGuidOrSimdescriptionIdData, 0);
                return true;
            }

            public override bool Equals(object obj)
            {
                DataListEntry other = obj as DataListEntry;
                if (other == null)
                {
                    return false;
                }

                if (object.ReferenceEquals(other, this))
                {
                    return true;
                }

                // Strings are compared when this entry has a non-empty string; otherwise the ids
                // are compared, so two string-less entries with the same id are equal.
                if (!string.IsNullOrEmpty(mStringData))
                {
                    return mStringData == other.mStringData;
                }

                return mGuidOrSimdescriptionIdData == other.mGuidOrSimdescriptionIdData;
            }

            public override int GetHashCode()
            {
                // Hash codes are per instance, not derived from the data that Equals compares.
                return base.GetHashCode();
            }
        }

        private string RunCountTextFunction()
        {
            // Null when the instance has no count text function.
            if (NodeInstance.CountTextFunction != null)
            {
                return NodeInstance.CountTextFunction(this);
            }

            return null;
        }

        /// <summary>
        /// Runs the gates in order: install support, an instantiated owner, age and gender flags,
        /// seasonal and life-event gates, subject validity, vacation, then the instance's own check
        /// function. A Pass is downgraded to BecomeActiveButNonVisible when a gate only asked to
        /// hide the node.
        /// </summary>
        public CheckResult RunCheckFunction()
        {
            bool outOfWorldSim = false;

            // Bleh, this could happen if TRans data gets messed up.
            if (!IsSupportedWithCurrentInstall)
            {
                return CheckResult.kNotSupported;
            }

            if (Owner == null || Owner.SimDescription.CreatedSim == null)
            {
                // An owner with no instantiated sim discards the node.
                return CheckResult.kThrowAway;
            }

            // AgeGender flags on the PRIMItive should not be empty unless the intention is to discard the node from any testing.
            CASAGSAvailabilityFlags requiredFlags = NodeInstance.Primitive.AvailabilityFlags;
            CASAGSAvailabilityFlags ownerFlags;
            if (requiredFlags != CASAGSAvailabilityFlags.None)
            {
                ownerFlags = Owner.SimDescription.GetCASAGSAvailabilityFlags();
                // The owner must share at least one bit with the primitive's flags; a primitive
                // with no flags skips this test.
                if ((ownerFlags & requiredFlags) == CASAGSAvailabilityFlags.None)
                {
                    return CheckResult.kThrowAway;
                }
            }

            // Certain UI sims get mid-life crisis dreams they can never accomplish, make sure that doesn't happen.
            if (DreamsAndPromisesManager.IsMLCrisisDream(this) &&
                !MidlifeCrisisManager.IsHavingMidlifeCrisis(Owner.SimDescription))
            {
                return CheckResult.kBecomeActiveButNonVisible;
            }

            if (DreamsAndPromisesManager.IsTeenMoodSwingDream(this) &&
                !Owner.BuffManager.HasElement(BuffNames.TeenMoodSwing))
            {
                return CheckResult.kBecomeActiveButNonVisible;
            }

            if (DreamsAndPromisesManager.IsSummerHolidayDream(this) &&
               !Owner.BuffManager.HasElement(BuffNames.SummerFun))
            {
                return CheckResult.kBecomeActiveButNonVisible;
            }

            if (DreamsAndPromisesManager.IsWinterHolidayDream(this) &&
               !Owner.BuffManager.HasElement(BuffNames.HolidayCheer))
            {
                return CheckResult.kBecomeActiveButNonVisible;
            }

            if (DreamsAndPromisesManager.IsSpringHolidayDream(this) &&
               !Owner.BuffManager.HasElement(BuffNames.SpringFling))
            {
                return CheckResult.kBecomeActiveButNonVisible;
            }

            if (DreamsAndPromisesManager.IsFallHolidayDream(this) &&
               !Owner.BuffManager.HasElement(BuffNames.SpookyTime))
            {
                return CheckResult.kBecomeActiveButNonVisible;
            }

            DreamNodePrimitive.InputSubjectType subjectType = NodeInstance.SubjectType;
            // Subject checks run only when the actual subject has the type the node declares.
            if ((subjectType == DreamNodePrimitive.InputSubjectType.Sim && Subject.mType == DreamNodePrimitive.InputSubjectType.Sim) ||
                (subjectType == DreamNodePrimitive.InputSubjectType.Pet && Subject.mType == DreamNodePrimitive.InputSubjectType.Pet) ||
                (subjectType == DreamNodePrimitive.InputSubjectType.SimOrPet && Subject.mType == DreamNodePrimitive.InputSubjectType.SimOrPet) ||
                (subjectType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim && Subject.mType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim))
            {
                IMiniSimDescription sim = Subject.SimDescription;
                // A subject that cannot be resolved, or that is the owner, discards the node.
                if (sim == null || sim.SimDescriptionId == Owner.SimDescription.SimDescriptionId)
                {
                    return CheckResult.kThrowAway;
                }
                if (sim.IsContactable == false)
                {
                    return CheckResult.kThrowAway;
                }

                // Pet nodes need a non-human species; Sim and OutOfWorldSim nodes need a human or
                // unset species; SimOrPet nodes are not checked.
                CASAgeGenderFlags flags = sim.Species;
                if (subjectType == DreamNodePrimitive.InputSubjectType.Pet)
                {
                    if (flags == CASAgeGenderFlags.Human || flags == CASAgeGenderFlags.None)
                    {
                        return CheckResult.kThrowAway;
                    }
                }
                else if (subjectType == DreamNodePrimitive.InputSubjectType.Sim || subjectType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim)
                {
                    if (flags != CASAgeGenderFlags.Human && flags != CASAgeGenderFlags.None)
                    {
                        return CheckResult.kThrowAway;
                    }
                }

                if (sim.IsDead)
                {
                    // A dead subject is kept only as a playable ghost or when the primitive is
                    // listed in sValidAfterDeathNodes.
                    if (sim.IsPlayableGhost == false && !IsValidAfterSubjectDeath())
                    {
                        return CheckResult.kThrowAway;
                    }
                }

                if (this.Subject.mSimDescriptionId == 0)
                {
                    return CheckResult.kThrowAway;
                }

                if (sim.IsMummy && sim.IsServicePerson)
                {
                    return CheckResult.kThrowAway;
                }

                SimDescription desc = sim as SimDescription;
                // In a travel-based world a subject with no full description only hides the node
                // instead of discarding it.
                if (GameUtils.IsAnyTravelBasedWorld() && desc == null && subjectType != DreamNodePrimitive.InputSubjectType.OutOfWorldSim)
                {
                    // in a travel based world, a none-matching node returns true, just for basic testing
                    outOfWorldSim = true;
                }

                if (desc != null)
                {
                    // A subject away at boarding school without an instantiated sim hides the node
                    // unless the primitive is listed as valid then.
                    if (desc.IsEnrolledInBoardingSchool() && desc.CreatedSim == null && !IsValidWhileSubjectInBoardingSchool())
                    {
                        outOfWorldSim = true;
                    }

                    // An OutOfWorldSim node whose subject lives in the current world is hidden.
                    if (desc.HomeWorld == GameUtils.GetCurrentWorld() && subjectType == DreamNodePrimitive.InputSubjectType.OutOfWorldSim)
                    {
                        outOfWorldSim = true;
                    }
                }
            }
            else if (NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.Object && Subject.mType == DreamNodePrimitive.InputSubjectType.Object)
            {
                GameObject targetObject = Subject.mObject;
                // check if the subject of this promise is still valid for the household we are considering
                if (targetObject == null || targetObject.HasBeenDestroyed || !targetObject.IsObjectValidSubjectForHouseholdDnP(Owner.Household))
                {
                    return CheckResult.kThrowAway;
                }
            }

            // Primitives not valid in vacation worlds are hidden while on vacation rather than
            // discarded.
            if (NodeInstance.Primitive.IsValidInVacationWorld == false && GameUtils.IsOnVacation())
            {
                outOfWorldSim = true;
            }

            // Results other than Pass, including Pass when no hiding was requested, are returned
            // unchanged.
            CheckResult result = NodeInstance.CheckFunction(this);
            if (result == CheckResult.kPass && outOfWorldSim)
            {
                return CheckResult.kBecomeActiveButNonVisible;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Bound once for the class by reflection to a static FeedBackFunctionWrapper method in
        /// another assembly, and shared by every node.
        /// </summary>
        private static DreamsAndPromisesFeedbackFunctionWrapperDelegate sFeedbackWrapper = (DreamsAndPromisesFeedbackFunctionWrapperDelegate)Delegate.CreateDelegate(typeof(DreamsAndPromisesFeedbackFunctionWrapperDelegate), Type.GetType("Sims3.Gameplay.Objects.DreamsAndPromises.DreamsAndPromisesDelegateFunctions,Sims3GameplayObjects"), "FeedBackFunctionWrapper");

        /// <summary>
        /// Listener callback: the listener stays registered until the feedback function accepts an
        /// event.
        /// </summary>
        private ListenerAction RunFeedbackFunction(Event e)
        {
            // While the owner has no instantiated sim the event is ignored and the listener kept.
            if (Owner.SimDescription.CreatedSim == null)
            {
                return ListenerAction.Keep;
            }

            if (Owner.DreamsAndPromisesManager != null)
            {
                // The wrapper runs the instance's FeedbackFunction for this node and event; false
                // means the event did not satisfy the node.
                bool listenerValid = sFeedbackWrapper(e, this, NodeInstance.FeedbackFunction);
                if (!listenerValid)
                {
                    return ListenerAction.Keep;
                }

                // Stored so CompletionEvent can report which event completed the node.
                mEventListener.CompletionEvent = e;
                // Schedules a manager update and queues this node so the manager can handle its
                // completion.
                mOwner.DreamsAndPromisesManager.SetToUpdate(false, false);
                mOwner.DreamsAndPromisesManager.AddCompletedNode(this);
            }
            // Also returned when the owner has no manager, in which case the listener is removed
            // without any completion being recorded.
            return ListenerAction.Remove;
        }

        public bool RunStandaloneFeedbackFunction(Event e)
        {
            // Same feedback test with no listener or manager side effects.
            return sFeedbackWrapper(e, this, NodeInstance.FeedbackFunction);
        }

        public List<NodeSubject> RunPotentialStartFunction()
        {
            // The instance's start function proposes candidate subjects for this node.
            return NodeInstance.PotentialStartFunction(this);
        }

        public bool IsValidAfterSubjectDeath()
        {
            // Membership in sValidAfterDeathNodes, read by RunCheckFunction for dead subjects.
            return DreamsAndPromisesManager.sValidAfterDeathNodes.ContainsKey(NodeInstance.PrimitiveId);
        }

        public bool IsValidWhileSubjectInBoardingSchool()
        {
            // Membership in sValidWhileInBoardingSchool, read by RunCheckFunction.
            return DreamsAndPromisesManager.sValidWhileInBoardingSchool.ContainsKey(NodeInstance.PrimitiveId);
        }

        #region ActiveNode Data

        /// <summary>
        /// Hours, advanced by Update; KillNode sets it to SatisfyTime.
        /// </summary>
        private float mTimeActive = 0f;            // How long this node has been active.

        /// <summary>
        /// Hours since the last repeat; Reset and UpdateSleeping set it back to 0.
        /// </summary>
        private float mRepeatTimer = 0;

        public struct PluralLocalizationData
        {
            public int number;
            public string key;
        }

        #endregion

        /// <summary>
        /// Creates a node for the given owner and instance that is used to test potential start subjects.
        /// </summary>
        /// <param name="owner">The sim owning the node.</param>
        /// <param name="instance">The node instance this active node represents.</param>
        public static ActiveDreamNode CreateNodeForPotentialStartTesting(Sim owner, DreamNodeInstance instance)
        {
            // Uses the private constructor, so the node has no subject, no listener and has not
            // been through Reset.
            return new ActiveDreamNode(owner, instance);
        }

        public void PromiseDream()
        {
            // Only sets the flag; it does not place the node in a promise slot as SetupFromExport
            // does.
            mPromised = true;
        }

        /// <summary>
        /// Each enabled factor adds its weight times its score; a score of zero or less on a factor
        /// with its zero-exclusion check returns −1. The total is divided by 100: skill weight 60
        /// with score 1 plus trait weight 40 with score 0.5 gives (60 + 20) / 100 = 0.8.
        /// </summary>
        private float CalculateWeight(ActiveNodeBase parentNode, out ActiveDreamNode.WeightData weightData)
        {
            weightData = new ActiveDreamNode.WeightData();
            DreamNodeInstance node = NodeInstance;
            float weight = 0f;

            if (node.SkillsWeight + node.AgeWeight + node.CareersWeight + node.TraitsWeight + node.MoodWeight + node.RelationshipWeight == 0f)
            {
                // When all weights are 0 we should just give all nodes a weight of 1 and let them spawn deterministically
                // But do not do this if the node has exclusion data we need to test for.
                weight = 1f;

                // When this does not return, weight stays 1 and the checks below run; with all
                // weights zero they add nothing, so a node that passes ends at 1 / 100 = 0.01, not
                // 1.
                if (node.ZeroCheckFlags == 0x0 && node.HasRequiredOrExcludedTraits == false)
                {
                    return weight;
                }
            }

            if (node.SkillsWeight > 0 || node.ZeroSkillsExclusionCheck)
            {
                SkillNames parentSkill = SkillNames.None;

                if (node.InheritsSkill)
                {
                    // parentNode is dereferenced here, so nodes that inherit skill or career need
                    // a parent with a subject.
                    parentSkill = (SkillNames)parentNode.Subject.EnumValue;
                }

                weightData.SkillScore = node.SkillScore(mOwner, parentSkill);
                if (weightData.SkillScore <= 0f && node.ZeroSkillsExclusionCheck)
                {
                    return -1f;
                }

                weight += node.SkillsWeight * weightData.SkillScore;
            }

            // run age calc before trait/career/mood calces because those weights are sensitive to zero age due to possible child careers/traits.
            if (node.AgeWeight > 0 || node.ZeroAgeExclusionCheck)
            {
                weightData.AgeScore = node.AgeScore(mOwner);
                // Age excludes only on exactly 0, whereas the other factors exclude on 0 or less.
                if (weightData.AgeScore == 0f && node.ZeroAgeExclusionCheck)
                {
                    return -1f;
                }
                weight += node.AgeWeight * weightData.AgeScore;
            }

            if (node.CareersWeight > 0 || node.ZeroCareersExclusionCheck)
            {
                OccupationNames parentCareerType = OccupationNames.Undefined;

                if (node.InheritsCareer)
                {
                    parentCareerType = (OccupationNames)parentNode.Subject.EnumValue;
                }

                weightData.CareerScore = node.CareerScore(mOwner, parentCareerType);
                if (weightData.CareerScore <= 0f && node.ZeroCareersExclusionCheck)
                {
                    return -1f;
                }

                weight += node.CareersWeight * weightData.CareerScore;
            }

            if (node.TraitsWeight > 0.0f || node.ZeroTraitsExclusionCheck || node.HasRequiredOrExcludedTraits == true)
            {
                weightData.TraitScore = node.TraitsScore(mOwner);
                // A negative trait score always excludes, whether or not the zero check is set.
                if (weightData.TraitScore < 0 || (weightData.TraitScore == 0 && node.ZeroTraitsExclusionCheck))
                {
                    return -1f;
                }

                weight += node.TraitsWeight * weightData.TraitScore;
            }

            if (node.MoodWeight > 0 || node.ZeroMoodExclusionCheck)
            {
                weightData.MoodScore = node.MoodScore(mOwner);
                if (weightData.MoodScore <= 0f && node.ZeroMoodExclusionCheck)
                {
                    return -1f;
                }
                weight += node.MoodWeight * weightData.MoodScore;
            }

            if (node.RelationshipWeight > 0 || node.ZeroRelationshipExclusionCheck)
            {
                // We can't currently say what subjects we should relate to, so we're actually going to check relationship from a sim for their own parents subject
                IMiniSimDescription parentSubject = parentNode.Subject.SimDescription;
                // Without a parent sim subject the relationship factor is skipped entirely, even
                // when its exclusion check is set.
                if (parentSubject != null)
                {
                    weightData.RelationshipScore = node.RelationshipScore(Owner.SimDescription, parentSubject);
                    if (weightData.RelationshipScore <= 0f && node.ZeroRelationshipExclusionCheck)
                    {
                        return -1f;
                    }
                    weight += node.RelationshipWeight * weightData.RelationshipScore;
                }
            }

            weight /= 100f; // since the node weights are on a basis for nodes of 100 points.

            return weight;
        }

        public enum EquivalentType
        {
            kNotEquivalent,
            kExactMatch,
            kEquivalantMatch
        }

        /// <summary>
        /// Exact when the primitives match; equivalent when this primitive's list in
        /// sEquivalentNodeMap contains the other's id and that id is itself a key of the map. Both
        /// first need equal InputNumber and equivalent subjects.
        /// </summary>
        public EquivalentType IsNodeEquivalent(ActiveDreamNode toTest)
        {
            if (this.EquivalentHelper(toTest))
            {
                if (this.NodeInstance.PrimitiveId == toTest.NodeInstance.PrimitiveId)
                {
                    return EquivalentType.kExactMatch;
                }
                List<uint> equivalentNodes = null;
                // The test reads only this node's list, so it is symmetric only when the map lists
                // each pair both ways.
                if (DreamsAndPromisesManager.sEquivalentNodeMap.TryGetValue(this.NodeInstance.PrimitiveId, out equivalentNodes))
                {
                    if (DreamsAndPromisesManager.sEquivalentNodeMap.ContainsKey(toTest.NodeInstance.PrimitiveId))
                    {
                        foreach (uint u in equivalentNodes)
                        {
                            if (u == toTest.NodeInstance.PrimitiveId)
                            {
                                return EquivalentType.kEquivalantMatch;
                            }
                        }
                    }
                }
            }
            return EquivalentType.kNotEquivalent;
        }

        private bool EquivalentHelper(ActiveDreamNode toTest)
        {
            // A node with no subject type matches on InputNumber alone; otherwise its subject must
            // also be equivalent to the other node's.
            if (this.NodeInstance.InputNumber == toTest.NodeInstance.InputNumber &&
                (this.NodeInstance.SubjectType == DreamNodePrimitive.InputSubjectType.None || this.Subject.IsEquivalent(toTest.Subject)))
            {
                return true;
            }
            return false;
        }
    }
}
