/*
 * Dynamic-component form of a tomb object. Nearly every member forwards to a TombObjectData built
 * from the owning object, which holds triggers, activated behaviors, the change event and the
 * adventure key. Each time AddInteractions runs, it links the data to this component and records
 * the adventure key in the shared AdventureComponent.AdventureKeys table if that key is not
 * already there. Import clears an incoming adventure key that the table already holds, so the
 * imported object does not take over an existing key.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ObjectComponents
{
    public class TombObjectDynamicComponent : DynamicObjectComponent, ITombObjectComponent
    {
        /// <summary>
        /// Only the constructor that takes the owner sets this; the parameterless constructor
        /// leaves it null.
        /// </summary>
        private TombObjectData mTombObjectData;

        TombObjectDynamicComponent() { }
        public TombObjectDynamicComponent(GameObject o)
            : base(o)
        {
            mTombObjectData = new TombObjectData(o);
        }

        public TombObjectData TombObjectData
        {
            get
            {
                return mTombObjectData;
            }
        }

        public override System.Type BaseType
        {
            get { return typeof(TombObjectDynamicComponent); }
        }

        public void RegisterTrigger(Trigger trigger)
        {
            mTombObjectData.RegisterTrigger(trigger);
        }

        public void RegisterBehavior(ActivatedBehavior activatedBehavior, ActivatedBehaviorCallback callback)
        {
            mTombObjectData.RegisterBehavior(activatedBehavior, callback);
        }

        public bool ActivateTrigger(Trigger trigger, Sim sim)
        {
            return mTombObjectData.ActivateTrigger(trigger, sim);
        }

        public bool DeactivateTrigger(Trigger trigger, Sim sim)
        {
            return mTombObjectData.DeactivateTrigger(trigger, sim);
        }

        public bool IsTriggerLinkedToAnyActivatedBehavior(Trigger trigger)
        {
            return mTombObjectData.IsTriggerLinkedToAnyActivatedBehavior(trigger);
        }

        public bool IsActivatedBehaviorLinkedFromObjectType<T>(params ActivatedBehavior[] activatedBehaviors) where T : class, ICanHasTombObjectComponent
        {
            return mTombObjectData.IsActivatedBehaviorLinkedFromObjectType<T>(activatedBehaviors);
        }

        /// <summary>
        /// Goes through the TombObjectData property, which returns this same field.
        /// </summary>
        public List<ActivatedBehavior> GetLinkedActivatedBehaviors()
        {
            return TombObjectData.GetLinkedActivatedBehaviors();
        }


        /// <summary>
        /// Combines the callback into the event with +=, so a callback registered twice runs twice
        /// on each change.
        /// </summary>
        public void RegisterOnTombObjectComponentChangedCallback(VoidEventHandler callback)
        {
            mTombObjectData.TombObjectComponentChanged += callback;
        }

        public void OnHover()
        {
            mTombObjectData.OnHover();
        }

        public string AdventureKey
        {
            get
            {
                return mTombObjectData.AdventureKey;
            }
            set
            {
                mTombObjectData.AdventureKey = value;
            }
        }

        /// <summary>
        /// Runs from both OnCreation and OnStartup through the base class, so
        /// OnAddTombObjectComponent can run more than once. The ContainsKey check stops a repeat
        /// call from adding the key again and leaves a key that is already present mapped to the
        /// object that added it first.
        /// </summary>
        public override void AddInteractions()
        {
            mTombObjectData.OnAddTombObjectComponent(this);
            if (!string.IsNullOrEmpty(AdventureKey) && !AdventureComponent.AdventureKeys.ContainsKey(AdventureKey))
            {
                AdventureComponent.AdventureKeys.Add(AdventureKey, Owner.ObjectId);
            }

            base.AddInteractions();
        }

        public override void Dispose()
        {
            // Disposes the component base first and the tomb data second.
            base.Dispose();
            mTombObjectData.Dispose();
        }

        public override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            // The tomb data adds its build-buy interactions before the base does, so they come
            // first in the list.
            mTombObjectData.AddBuildBuyInteractions(buildBuyInteractions);
            base.AddBuildBuyInteractions(buildBuyInteractions);
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            return mTombObjectData.ExportContent(resKeyTable, objIdTable, writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // The import result is kept, and the key check below runs even when import returned
            // false.
            bool result = mTombObjectData.ImportContent(resKeyTable, objIdTable, reader);
            
            // A key already in the shared table belongs to another object, so this copy's key is
            // blanked.
            if (!string.IsNullOrEmpty(AdventureKey) && AdventureComponent.AdventureKeys.ContainsKey(AdventureKey))
            {
                AdventureKey = string.Empty;
            }

            return result;
        }
    }
}
