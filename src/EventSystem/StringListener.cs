/*
 * Delegate listener that calls its delegate only for string events whose key equals its own key.
 */
using System;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.EventSystem
{
	public class StringListener : DelegateListener
    {
        public string StringKey
        {
            get { return mKey; }
        }

        #region Members

        string mKey;

        #endregion

        #region Constructors

        private StringListener()
        { }

        public StringListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, GameObject target, string key)
            : base(id, d, s, target)
        {
            mKey = key;
        }

        #endregion

        #region EventListener override

        public override ListenerAction ProcessEvent(Event e)
        {

            // A null listener key never matches, not even a null event key. String == compares by
            // value and is case-sensitive.
            StringEvent StringEvt = e as StringEvent;

            //only process if this listener has a key and the keys match.
            if (StringEvt != null && mKey != null && mKey == StringEvt.StringKey)
            {
                return mProcessEvent(e);
            }

            return ListenerAction.Keep;
        }
        public override string ToString()
        {

            // Adds the key to the base description for identification.
            return base.ToString() + " with String key "+mKey;

        }


        #endregion

    }
}
