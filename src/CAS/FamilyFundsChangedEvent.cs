/*
 * Records a change in a Sim's family funds as a kFamilyFundsChanged event that keeps the amounts
 * before and after the change. Delta is new minus old, so a change from 500 to 350 gives -150.
 */
using System;
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.CAS
{
    public class FamilyFundsChangedEvent : Event
    {
        float mOldFunds;
        float mNewFunds;

        /// <summary>
        /// The parameterless constructor leaves both amounts at 0, so Delta is 0.
        /// </summary>
        protected FamilyFundsChangedEvent() 
        { 
        }

        public FamilyFundsChangedEvent(Sim s, float oldFunds, float newFunds)
            : base(EventTypeId.kFamilyFundsChanged, s, null)
        {
            mOldFunds = oldFunds;
            mNewFunds = newFunds;
        }

        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            // A null builder gets nothing appended, not even the base text.
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine(String.Format("New: {0}\tOld: {1}", mNewFunds.ToString(), mOldFunds.ToString()));
            }
        }

        public float OldFunds
        {
            get { return mOldFunds; }
        }

        public float NewFunds
        {
            get { return mNewFunds; }
        }

        public float Delta
        {
            get { return (mNewFunds - mOldFunds); }
        }
    }
}
