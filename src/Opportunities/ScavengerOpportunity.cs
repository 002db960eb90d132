/*
 * Opportunity that makes sure the world holds enough of each required metal, gem or insect before
 * it starts, spawning the shortfall on random community lots. OnAdded counts the existing matching
 * objects per required item, creates and places the missing ones, records each placed object's id,
 * then runs the base OnAdded. Cleanup destroys whatever recorded objects still exist before
 * running the base cleanup. Order checking of the completion events is inherited from
 * OrderedOpportunity.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Insect;

namespace Sims3.Gameplay.Opportunities
{
    public class ScavengerOpportunity : OrderedOpportunity
    {
        /// <summary>
        /// The private constructor means this class cannot be created with new outside its own
        /// body.
        /// </summary>
        public class ScavengerOpportunitySharedData : OpportunitySharedData
        {
            private ScavengerOpportunitySharedData()
            { }
        }

        /// <summary>
        /// Allocated on the first successful placement, so it stays null when nothing was spawned.
        /// </summary>
        private List<ObjectGuid> mObjectsAdded;

        public ScavengerOpportunity()
            : base()
        { }

        public ScavengerOpportunity(OpportunitySharedData data)
            : base(data)
        { }

        public override Opportunity Clone()
        {
            return new ScavengerOpportunity(mSharedData);
        }

        /// <summary>
        /// Spawning happens before base.OnAdded, so the objects are in the world by the time the
        /// base logic runs.
        /// </summary>
        public override void OnAdded()
        {
            // With no required items, nothing is spawned and only the base runs.
            if ((mSharedData.mRequiredItems != null) && (mSharedData.mRequiredItems.Count > 0))
            {
                int numberOfThingsToAdd = 0;
                int numberOfThingRequired = 0;
                OpportunityTargetInteractionItemTypes itemType = OpportunityTargetInteractionItemTypes.Undefined;
                string targetInteractionItemData = string.Empty;
                bool anyThing = false;
                RockGemMetal rockGemMetalType = RockGemMetal.Undefined;
                InsectType insectType = InsectType.Undefined;

                // Fetched once and reused as the pool of drop lots for every spawned object.
                List<Lot> lots = LotManager.GetAllCommunityLots();

                // Check to see what items need to be added
                foreach (OpportunitySharedData.RequiredItem thingToSpawn in mSharedData.mRequiredItems)
                {
                    itemType = thingToSpawn.mTargetInteractionItemRequiredType;
                    targetInteractionItemData = thingToSpawn.mTargetInteractionItemData;
                    // Any item data containing "Any" is treated as "any type of this kind"; the
                    // test is case sensitive.
                    anyThing = targetInteractionItemData.Contains("Any");

                    numberOfThingRequired = thingToSpawn.mTargetInteractionNumberItemsRequired;
                    switch (itemType)
                    {
                        case OpportunityTargetInteractionItemTypes.Metal:
                            if (anyThing)
                            {
                                // Counts every metal in the world; for 3 required and 1 present, 2
                                // are spawned. A negative result spawns nothing.
                                numberOfThingsToAdd = numberOfThingRequired - Queries.GetObjects<IMetal>().Length;
                            }
                            else
                            {
                                // Unparsable item data skips this required item entirely, spawning
                                // nothing for it.
                                if (!ParserFunctions.TryParseEnum<RockGemMetal>(targetInteractionItemData,
                                    out rockGemMetalType, RockGemMetal.Undefined))
                                {
                                    continue;
                                }

                                List<IMetal> metals = RockGemMetalBase.GetAllMetalsInWorldOfType(rockGemMetalType);

                                // A null list counts as none present, so the full required number
                                // is spawned.
                                int metalCount = (metals == null ? 0 : metals.Count);
                                numberOfThingsToAdd = numberOfThingRequired - metalCount;
                            }
                            break;

                        case OpportunityTargetInteractionItemTypes.Gem:
                            if (anyThing)
                            {
                                numberOfThingsToAdd = numberOfThingRequired - Queries.GetObjects<IGem>().Length;
                            }
                            else
                            {
                                if (!ParserFunctions.TryParseEnum<RockGemMetal>(targetInteractionItemData,
                                    out rockGemMetalType, RockGemMetal.Undefined))
                                {
                                    continue;
                                }

                                List<IGem> gems = RockGemMetalBase.GetAllGemsInWorldOfType(rockGemMetalType);

                                int gemCount = (gems == null ? 0 : gems.Count);
                                numberOfThingsToAdd = numberOfThingRequired - gemCount;
                            }
                            break;

                        case OpportunityTargetInteractionItemTypes.Insect:
                            if (anyThing)
                            {
                                numberOfThingsToAdd = numberOfThingRequired - Queries.GetObjects<IInsectJig>().Length;
                            }
                            else
                            {
                                if (!ParserFunctions.TryParseEnum<InsectType>(targetInteractionItemData,
                                    out insectType, InsectType.Undefined))
                                {
                                    continue;
                                }

                                List<IInsectJig> insects = InsectData.GetAllInsectJigsInWorldOfType(insectType);

                                int insectCount = (insects == null ? 0 : insects.Count);
                                numberOfThingsToAdd = numberOfThingRequired - insectCount;
                            }
                            break;

                        default:
                            break;
                    }

                    if (numberOfThingsToAdd > 0)
                    {
                        IGameObject obj = null;
                        // Each object gets its own random lot, so objects for one item may land on
                        // different lots.
                        for (int i = 0; i < numberOfThingsToAdd; ++i)
                        {
                            Lot lotToPutItemOn = RandomUtil.GetRandomObjectFromList<Lot>(lots);
                            obj = null;
                            switch (itemType)
                            {
                                case OpportunityTargetInteractionItemTypes.Metal:
                                    obj = RockGemMetalBase.Make((anyThing ? RockGemMetalBase.GetRandomMetal() : rockGemMetalType), false);
                                    break;

                                case OpportunityTargetInteractionItemTypes.Gem:
                                    // With "Any", every spawned gem is a fresh random gem type
                                    // rather than one type for the batch.
                                    obj = RockGemMetalBase.Make((anyThing ? RockGemMetalBase.GetRandomGem() : rockGemMetalType), false);
                                    break;

                                case OpportunityTargetInteractionItemTypes.Insect:
#pragma warning disable 0618
                                    // Binds to the static Create method on InsectJig by name at
                                    // run time, and warning 0618 is silenced around this use.
                                    System.Type type_2 = System.Type.GetType("Sims3.Gameplay.Objects.Insect.InsectJig,Sims3GameplayObjects");
                                    string name = "Create";
                                    CreateInsectDelegate createMethod = Delegate.CreateDelegate(typeof(CreateInsectDelegate), type_2, name, false, false) as CreateInsectDelegate;
                                    obj = createMethod(insectType);
#pragma warning restore 0618
                                    break;

                                default:
                                    break;
                            }

                            // obj is reset per attempt, so a null creation places nothing.
                            if (obj != null)
                            {
                                Vector3 position = lotToPutItemOn.Position;
                                Vector3 zero = Vector3.UnitX;
                                // The strategy value is passed as given; only the booleans below
                                // further limit the search to strict, same-level spots.
                                GlobalFunctions.FindGoodLocationStrategies eFindGoodLocationStrategies = (GlobalFunctions.FindGoodLocationStrategies)(-1);

                                // The search starts at the lot's position and rewrites both
                                // position and forward direction on success.
                                if (GlobalFunctions.FindGoodLocationNearby(obj, ref position, ref zero, 0f, eFindGoodLocationStrategies, 
                                     (FindGoodLocationBooleans.HighStrictness 
                                   | FindGoodLocationBooleans.MustBeSameLevel
                                    )))
                                {
                                    // A zero forward vector would give no facing, so it falls back
                                    // to the X axis.
                                    if (zero == Vector3.Zero)
                                    {
                                        zero = Vector3.UnitX;
                                    }
                                    obj.SetPosition(position);
                                    obj.SetForward(zero);
                                    obj.AddToWorld();

                                    // Only objects actually placed are recorded, so Cleanup never
                                    // touches objects destroyed below.
                                    Lazy.Allocate<List<ObjectGuid>>(ref mObjectsAdded);
                                    mObjectsAdded.Add(obj.ObjectId);

                                    // Pauses the script between placements instead of placing
                                    // every object in one step.
                                    Simulator.Sleep(0u);
                                }
                                else
                                {
                                    // An object with no valid spot is destroyed at once, so the
                                    // world may end with fewer than the required number.
                                    obj.Destroy();
                                }
                            }
                        }
                    }
                }
             }

             base.OnAdded();
        }

        /// <summary>
        /// Runs on success and failure alike, removing every recorded object that still exists.
        /// </summary>
        public override void Cleanup(bool bSuccess)
        {
            if ((mObjectsAdded != null) && (mObjectsAdded.Count > 0))
            {
                foreach (ObjectGuid objId in mObjectsAdded)
                {
                    // Get the script proxy from the reference.
                    IScriptProxy scriptProxy = Simulator.GetProxy(objId);

                    // An id whose object is already gone has no proxy and is skipped.
                    if (scriptProxy != null)
                    {         
                        // Trys to get the target as if it were a game object
                        IGameObject gameObj = scriptProxy.Target as IGameObject;
                        if (gameObj != null)
                        {
                            gameObj.Destroy();
                        }
                    }
                }
            }

            // Spawned objects are removed before the base cleanup runs.
            base.Cleanup(bSuccess);
        }

        /// <summary>
        /// Signature the reflected InsectJig Create method must match for the bind to succeed.
        /// </summary>
        public delegate IGameObject CreateInsectDelegate(InsectType insectType); 
    }
}
