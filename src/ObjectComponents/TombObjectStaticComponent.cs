/*
 * Static-component counterpart of the dynamic tomb component, forwarding the same members to its
 * own TombObjectData. It differs in lifecycle and import. The data is linked to this component in
 * OnStartup, before the base startup runs. No adventure key is registered in
 * AdventureComponent.AdventureKeys, and an imported key is kept as it is.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ObjectComponents
{
    public class TombObjectStaticComponent : StaticObjectComponent, ITombObjectComponent
    {
        /// <summary>
        /// Only the constructor that takes the owner sets this; the parameterless constructor
        /// leaves it null.
        /// </summary>
        private TombObjectData mTombObjectData;

        TombObjectStaticComponent() { }
        public TombObjectStaticComponent(GameObject o)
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
            get { return typeof(TombObjectStaticComponent); }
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

        public List<ActivatedBehavior> GetLinkedActivatedBehaviors()
        {
            return TombObjectData.GetLinkedActivatedBehaviors();
        }

        /// <summary>
        /// Combines the callback into the event with +=, so registering the same callback twice
        /// makes it run twice on each change.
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
        /// Links the data to this component first and then runs the base startup. Unlike the
        /// dynamic form, this happens only at startup and records no adventure key.
        /// </summary>
        public override void OnStartup()
        {

            mTombObjectData.OnAddTombObjectComponent(this);
            base.OnStartup();
        }

        public override void Dispose()
        {
            // Same order as the dynamic form: the base is disposed first, then the tomb data.
            base.Dispose();
            mTombObjectData.Dispose();
        }

        public override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            // The tomb data's build-buy interactions go into the list ahead of the base's.
            mTombObjectData.AddBuildBuyInteractions(buildBuyInteractions);
            base.AddBuildBuyInteractions(buildBuyInteractions);
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            return mTombObjectData.ExportContent(resKeyTable, objIdTable, writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // Returns the data's import result directly; the adventure key is not checked against
            // the shared table here.
            return mTombObjectData.ImportContent(resKeyTable, objIdTable, reader);
        }
    }
}
