using System;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    // The LotFormatter is called to read and write all references to Lot objects. 
    // The ID is only written if the reference is to a valid Lot (otherwise 0 is written out).
    // The ID of the Lot is used to look it up once it's been loaded.
    public class LotFormatter : IPersistFormatter
    {
        public object Precreate(FastStreamReader reader, IPersistReader persistReader, Type type)
        {
            object obj = null;
            Read(ref obj, reader, persistReader, type);
            return obj;
        }

        /// <summary>
        /// Does nothing if the object is already resolved, so a read retried on a later tick
        /// doesn't overwrite a result.
        /// </summary>
        public void Read(ref object obj, FastStreamReader reader, IPersistReader persistReader, Type type)
        {
            if (obj != null)
            {
                return;
            }

            // Zero stands for a null Lot reference, matching what Write emits.
            ulong lotId = reader.ReadUInt64();
            if (lotId != 0)
            {
                Lot lot = LotManager.GetLot(lotId);
                if (lot == null)
                {
                    // We can't find the Lot we are supposed to reference yet. Stop loading this object
                    // until we get the next tick, when the Lot may be added to the LotManager.
                    // (Lots are added to the list by LotManager.AddObjectResourceCallback.)
                    return;
                }
                obj = lot;
            }
            else
            {
                obj = null;
            }
        }

        public void Write(object obj, FastStreamWriter writer, IPersistWriter persistWriter)
        {
            Lot lot = obj as Lot;
            if (lot != null)
            {
                // Only the id is saved; the Lot is looked up again on load rather than serialized.
                writer.Write(lot.LotId);
            }
            else
            {
                writer.Write((ulong)0);
            }
        }
    }
}
