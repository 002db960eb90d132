/*
 * Attaches to a game object the name of the opportunity it belongs to, readable and settable
 * through the Opportunity property. The name is saved and restored only while travelling. An
 * export outside travel writes nothing and returns false, and an import outside travel destroys
 * the owning object.
 */
using System;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.CelebritySystem;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.Opportunities
{
    public class OpportunitySetupObjectComponent
        : DynamicObjectComponent
    {
        private OpportunityNames mOpportunity;

        /// <summary>
        /// Key under which the opportunity name is stored in the save stream.
        /// </summary>
        const uint kOpportunityName = 0x08E162EFU;

        public override Type BaseType
        {
            get { return typeof(OpportunitySetupObjectComponent); }
        }

        private OpportunitySetupObjectComponent() : base() { }
        public OpportunitySetupObjectComponent(GameObject o) : base(o) {}
        public OpportunitySetupObjectComponent(GameObject o, OpportunityNames op) : base(o) 
        {
            mOpportunity = op;
        }
    
        #region Persistence
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            if (!GameStates.IsTravelling)
                return false;

            bool success = base.ExportContent(resKeyTable, objIdTable, writer);
            // The name is written after the base component's data, and the result of the base
            // export is returned.
            writer.WriteUint64(kOpportunityName, (ulong)mOpportunity);
            return success;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // Outside travel the object is not kept: its owner is destroyed and the import reports
            // failure.
            if (!GameStates.IsTravelling)
            {
                Simulator.DestroyObject(Owner.ObjectId);
                return false;
            }
            bool success = base.ImportContent(resKeyTable, objIdTable, reader);

            ulong opportunity;
            // An absent value reads as 0, which becomes the opportunity name with value 0.
            reader.ReadUint64(kOpportunityName, out opportunity, 0);
            mOpportunity = (OpportunityNames)opportunity;
            return success;
        }
        #endregion

        public OpportunityNames Opportunity
        {
            get { return mOpportunity; }
            set { mOpportunity = value; }
        }
    }
}
