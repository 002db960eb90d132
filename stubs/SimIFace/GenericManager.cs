// Stand-in for the engine's GenericManager: a per-owner table of instances by guid, beside a shared static table of their static data, with a hook run when an instance is removed.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sims3.SimIFace
{
    public abstract class GenericManager<TGuid, TStatic, TInstance>
    {
        protected static Dictionary<ulong, TStatic> sDictionary = new Dictionary<ulong, TStatic>();

        protected Dictionary<ulong, TInstance> mValues = new Dictionary<ulong, TInstance>();

        public List<TInstance> List
        {
            get { return new List<TInstance>(mValues.Values); }
        }

        public bool HasElement(ulong guid)
        {
            return mValues.ContainsKey(guid);
        }

        public TInstance GetElement(ulong guid)
        {
            TInstance value;
            return mValues.TryGetValue(guid, out value) ? value : default(TInstance);
        }

        public virtual void RemoveElement(ulong guid)
        {
            TInstance value;
            if (mValues.TryGetValue(guid, out value))
            {
                mValues.Remove(guid);
                OnRemoved(value);
            }
        }

        protected virtual void OnRemoved(TInstance value)
        {
        }

        // A guid column holds an enum name of TGuid, a hex value (0x...) or a decimal value.
        public static ulong ParseGuid(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0uL;
            }
            text = text.Trim();
            ulong value;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && ulong.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            if (ulong.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            object parsed;
            if (typeof(TGuid).IsEnum && Enum.TryParse(typeof(TGuid), text, true, out parsed))
            {
                return Convert.ToUInt64(parsed, CultureInfo.InvariantCulture);
            }
            return 0uL;
        }
    }
}
