/*
 * Gives each buff instance its own table of decay multipliers, one per commodity. Callers build
 * the table with AddCommodityMultiplier and read it with GetCommodityMultiplier, which returns 1.0
 * for any commodity that has no entry. The table stays with the instance: Clone copies it, and
 * ExportContent and ImportContentSpecial write and read it as a child property stream under a
 * fixed hash. Two nested stream classes share one layout for that stream: a leading int of zero,
 * an entry count, then a key and a value for each entry, all as Int32s. Re-adding the buff removes
 * the existing instance by its buff guid.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ActorSystems {
    public class BuffCommodityDecayModifier : Buff {
        public class BuffInstanceCommodityDecayModifier : BuffInstance {
            /// <summary>
            /// Key under which the multiplier table's child stream is adopted on both export and
            /// import, so both sides must use the same constant.
            /// </summary>
            const uint kHashCommodityDecayMultipliers = 0xf6914d86;

            /// <summary>
            /// Commodities with no entry count as unmodified, because GetCommodityMultiplier
            /// returns 1.0 for them.
            /// </summary>
            Dictionary<CommodityKind, float> mCommodityDecayMultipliers = new Dictionary<CommodityKind, float>();

            public BuffInstanceCommodityDecayModifier() {
            }

            public BuffInstanceCommodityDecayModifier(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount) {
            }

            /// <summary>
            /// The clone gets its own copy of the multipliers held by this instance.
            /// </summary>
            public override BuffInstance Clone() {
                // So that defaults for the new dictionary object aren't used (dictionary create params not being set.
                return new BuffInstanceCommodityDecayModifier(this.mBuff, this.mBuffGuid, this.mEffectValue, 
                    this.mTimeoutCount) { mCommodityDecayMultipliers = new Dictionary<CommodityKind, float>(this.mCommodityDecayMultipliers) };

            }

            public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
                IPropertyStreamWriter writer) {
                bool result = base.ExportContent(resKeyTable, objIdTable, writer);
                // Combined with &=, so a failure in either the base export or the table export
                // makes the whole export report false.
                result &= ExportDictionaryCommodityFloat(writer, mCommodityDecayMultipliers, 
                    kHashCommodityDecayMultipliers);

                return result;
            }

            public override void ImportContentSpecial(ResKeyTable resKeyTable, ObjectIdTable objIdTable, 
                IPropertyStreamReader reader) {
                base.ImportContentSpecial(resKeyTable, objIdTable, reader);

                // Passed by ref because the reader creates a new dictionary when the field is
                // null; entries read from the stream overwrite same-key entries already in the
                // table.
                ImportDictionaryCommodityFloat(reader, ref mCommodityDecayMultipliers, 
                    kHashCommodityDecayMultipliers);
            }

            private bool ExportDictionaryCommodityFloat(IPropertyStreamWriter writer, 
                Dictionary<CommodityKind, float> dict, uint hashVal) {

                // A null table writes no child stream at all and still counts as a successful
                // export.
                if (dict == null) {
                    return true;
                }

                DictionaryCommodityFloatPropertyStreamWriter childWriter =
                    new DictionaryCommodityFloatPropertyStreamWriter();
                // The child writer is adopted under the hash before Export writes into it, and it
                // is committed only after all entries are written.
                writer.AdoptChild(hashVal, childWriter);

                bool result = childWriter.Export(dict);

                writer.CommitChild();

                return result;
            }

            /// <summary>
            /// Returns false when no child stream exists under the hash or its leading int is
            /// positive, and leaves dict as it was in both cases.
            /// </summary>
            private bool ImportDictionaryCommodityFloat(IPropertyStreamReader reader, 
                ref Dictionary<CommodityKind, float> dict, uint hashVal) {

                DictionaryCommodityFloatPropertyStreamReader childReader = new 
                    DictionaryCommodityFloatPropertyStreamReader();
                reader.AdoptChild(hashVal, childReader);

                return childReader.Import(ref dict);
            }

            /// <summary>
            /// Stores the given name behind the fixed BuffList prefix, so "Foo" becomes
            /// "Gameplay/Excel/buffs/BuffList:Foo".
            /// </summary>
            public void SetCustomBuffInstanceName(string buffName) {
                mBuffName = @"Gameplay/Excel/buffs/BuffList:" + buffName ;
            }

            /// <summary>
            /// Uses the same prefixing as SetCustomBuffInstanceName, applied to the description
            /// field.
            /// </summary>
            public void SetCustomBuffInstanceDescription(string buffDesc) {
                mDescription = @"Gameplay/Excel/buffs/BuffList:" + buffDesc;
            }

            /// <summary>
            /// Add a decay modifier for a particular commodity.  This multiplier should be a percentage (i.e. 20%)
            /// or a ratio (i.e. 0.20) but either way because the commodity decays should be negative and considered
            /// bad, anything greater than 100% would be worse not better.
            /// </summary>
            /// <param name="commodity"></param>
            /// <param name="multiplier"></param>
            public void AddCommodityMultiplier(CommodityKind commodity, float multiplier) {
                float decayValue = 1.0f;
                // Repeated calls for one commodity multiply together: adding 0.5 and then 0.8
                // leaves 0.4 stored.
                if (mCommodityDecayMultipliers.TryGetValue(commodity, out decayValue)) {
                    decayValue *= multiplier;
                    
                    mCommodityDecayMultipliers[commodity] = decayValue;
                } else {
                    // On a miss, TryGetValue resets decayValue to 0, so the first multiplier is
                    // stored exactly as given.
                    mCommodityDecayMultipliers.Add(commodity, multiplier);
                }
            }

            /// <summary>
            /// get the current decay modifier for a particular commodity (defaults to 100% modifier).
            /// </summary>
            /// <param name="commodity"></param>
            /// <returns></returns>
            public float GetCommodityMultiplier(CommodityKind commodity) {
                float decayValue = 1.0f;
                if (mCommodityDecayMultipliers.TryGetValue(commodity, out decayValue)) {
                    return decayValue;
                } else {
                    // Commodities without a stored multiplier fall back to 1.0, which leaves their
                    // decay unchanged.
                    return 1.0f;
                }
            }

            #region PropertyStreamWriter
            class DictionaryCommodityFloatPropertyStreamWriter : PropertyStreamWriter {
                public bool Export(Dictionary<CommodityKind, float> data) {
                    // Save nothing if there's nothing to save.
                    if (data == null) {
                        return true;
                    }

                    // The leading int is written as 0, and the reader rejects the stream if it
                    // finds a positive value here.
                    int tempVal = 0;
                    mStream.Write(tempVal);

                    // The count comes before the pairs so the reader knows how many key/value ints
                    // follow.
                    int dictCount = data.Count;
                    mStream.Write(dictCount);
                    foreach (KeyValuePair<CommodityKind, float> entry in data) {
                        // Each entry takes two Int32s: the key as its enum int and the multiplier
                        // converted to int.
                        mStream.Write((int)entry.Key);
                        mStream.Write((int)entry.Value);
                    }

                    return true;
                }
            }
            #endregion

            #region PropertyStreamReader
            class DictionaryCommodityFloatPropertyStreamReader : PropertyStreamReader {
                public bool Import(ref Dictionary<CommodityKind, float> data) {
                    // With no child stream under the hash, nothing is read and the table stays as
                    // it was.
                    if (mStream == null) {
                        return false;
                    }

                    int tempVal = mStream.ReadInt32();

                    if (tempVal > 0) {
                        return false;
                    }

                    // A null table gets a fresh dictionary, and the ref parameter passes it back
                    // to the caller's field.
                    if (data == null) {
                        data = new Dictionary<CommodityKind, float>();
                    }

                    int dictCount = mStream.ReadInt32();
                    for (int x = 0; x < dictCount; ++x) {
                        CommodityKind entryKey = (CommodityKind)mStream.ReadInt32();
                        // Assigned through the indexer, so a key that is repeated, or already in
                        // the table, keeps the last value read; the int widens back to float.
                        data[entryKey] = mStream.ReadInt32();
                    }

                    return true;
                }
            }
            #endregion
        }

        public BuffCommodityDecayModifier(Buff.BuffData info)
            : base(info) {
        }

        /// <summary>
        /// The new instance starts with an empty multiplier table.
        /// </summary>
        public override BuffInstance CreateBuffInstance() {
            return new BuffCommodityDecayModifier.BuffInstanceCommodityDecayModifier(
                this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Only replace if the buffname is exactly the same.  
        /// </summary>
        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff,
            BuffInstance newBuff, BuffNames guid, Sims3.Gameplay.ActorSystems.Origin origin,
            bool timeoutPaused){

            // Takes the existing instance off the Sim by its buff guid before returning false.
            bm.RemoveElement((ulong)existingBuff.mBuff.BuffGuid, false);
            return false;
        }
    }
}
