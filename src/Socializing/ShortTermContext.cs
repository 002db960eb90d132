/*
 * Tracks the short-term social context between two sims: a progress value per commodity, kept once
 * for symmetric commodities and per perceived sim for asymmetric ones, plus the current context,
 * commodity and value derived from them. Every change goes through SetSTC, which clamps values.
 * OnUpdate then zeroes all progress except the entry just changed. UpdateCurrentSTC picks the
 * largest remaining progress as the current context, fires relationship events and updates robot
 * face effects. Decay, apology and undo paths feed the same flow, and persistence saves and
 * restores only the current context, commodity and value.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.TuningValues;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Socializing
{
    [Persistable]
    public class ShortTermContext : IExportableContent
    {
        /// <summary>
        /// Property keys under which ExportContent writes, and ImportContent reads, the current
        /// context, commodity type and commodity value.
        /// </summary>
        private const uint kHashCurrentSTC = 0x2A61B934;
        private const uint kHashCurrentCommodity = 0xFF2AC9DF;
        private const uint kHashCurrentCommodityValue = 0xEBCEBF46;

        public const ShortTermContextTypes InitialContext = ShortTermContextTypes.Ok;

        private ShortTermContextTypes mCurrentStc;
        private CommodityTypes mCurrentCommodityType = CommodityTypes.Friendly;
        private float mCurrentCommodityValue;

        /// <summary>
        /// Progress of each asymmetric commodity, keyed by the sim being perceived; a missing
        /// commodity or sim reads as zero in GetSTC.
        /// </summary>
        private Dictionary<CommodityTypes, Dictionary<SimDescription, float>> mAsymmetricStcProgress = 
            new Dictionary<CommodityTypes, Dictionary<SimDescription, float>>();

        /// <summary>
        /// One progress value per symmetric commodity, shared by both sims; GetSTC reads it with
        /// the indexer, so a commodity never written here throws on read.
        /// </summary>
        private Dictionary<CommodityTypes, float> mSymmetricStcProgress =
            new Dictionary<CommodityTypes, float>();

        /// <summary>
        /// The sim whose side of the context is current; PerceivingSim is whichever of SimA and
        /// SimB this is not.
        /// </summary>
        private SimDescription mPerceivedSim;
        private SimDescription SimA;
        private SimDescription SimB;

        /// <summary>
        /// The perceived sim defaults to a and switches to b only when b is instantiated and is the
        /// active sim; Initialize runs last because it reads mCurrentStc and the pair set above.
        /// </summary>
        public ShortTermContext(SimDescription a, SimDescription b)
        {
            this.mCurrentStc = ShortTermContextTypes.Ok;
            this.mPerceivedSim = a;

            this.SimA = a;
            this.SimB = b;

            if (b.CreatedSim != null && b.CreatedSim.IsActiveSim)
            {
                this.mPerceivedSim = b;
            }

            this.Initialize(a, b);
        }

        /// <summary>
        /// Copies only the current context, commodity, value and the pair; both progress
        /// dictionaries stay as the empty ones from the field initializers.
        /// </summary>
        public ShortTermContext(ShortTermContext copy)
        {
            mCurrentStc = copy.CurrentSTC;
            mCurrentCommodityType = copy.CurrentCommodity;
            mCurrentCommodityValue = copy.CurrentCommodityValue;
            mPerceivedSim = copy.mPerceivedSim;

            SimA = copy.SimA;
            SimB = copy.SimB;
        }

        private ShortTermContext()
        {
        }

        /// <summary>
        /// Writes zero for every playable commodity, once if symmetric and once per sim otherwise.
        /// UpdateCurrentSTC then finds no progress above zero and settles on Ok with Friendly.
        /// </summary>
        private void Initialize(SimDescription a, SimDescription b)
        {
            foreach(var commodity in CommodityData.AllPlayableCommodities)
            {
                if(CommodityData.IsSymmetric(commodity))
                {
                    SetSTC(commodity, null, 0.0f);
                }
                else
                {
                    SetSTC(commodity, a, 0.0f);
                    SetSTC(commodity, b, 0.0f);
                }
            }

            UpdateCurrentSTC(a, b);
        }

        #region Values

        /// <summary>
        /// Adds change to the stored progress and clamps to the commodity's min and max; for
        /// example a stored 900 plus 200 against a max of 1000 returns 1000. Nothing is stored
        /// here.
        /// </summary>
        public float GetNewValue(SimDescription sim, CommodityTypes commodity, float change)
        {
            float currentValue = GetSTC(commodity, sim);
            currentValue += change;

            float min = CommodityData.GetMin(commodity);

            if (currentValue < min)
                currentValue = min;

            float max = CommodityData.GetMax(commodity);

            if (currentValue > max)
                currentValue = max;

            return currentValue;
        }

        #endregion

        #region Modify the Short-Term-Context

        /// <summary>
        /// Converts both sims to their descriptions, so neither argument may be null.
        /// </summary>
        public void Update(Sim perceivedSim, Sim perceivingSim, CommodityTypes commodity, float amount)
        {
            Update(perceivedSim.SimDescription, perceivingSim.SimDescription, commodity, amount);
        }

        public void Set(Sim perceivedSim, Sim perceivingSim, CommodityTypes commodity, float newValue)
        {
            Set(perceivedSim.SimDescription, perceivingSim.SimDescription, commodity, newValue);
        }


        /// <summary>
        /// Writes newValue directly instead of adding to the stored value, then runs the same reset
        /// and recompute as Update; Undefined is ignored.
        /// </summary>
        public void Set(SimDescription perceivedSim, SimDescription perceivingSim, CommodityTypes commodity, float newValue)
        {
            if (commodity == CommodityTypes.Undefined)
                return;

            SetSTC(commodity, perceivedSim, newValue);
            OnUpdate(perceivedSim, perceivingSim, commodity);
        }
        #endregion

        #region Internal

        /// <summary>
        /// Adds amount to the perceived sim's progress for the commodity, clamped by GetNewValue
        /// and SetSTC. After that, every other progress is zeroed and the current context is
        /// recomputed.
        /// </summary>
        public void Update(SimDescription perceivedSim, SimDescription perceivingSim, CommodityTypes commodity, float amount)
        {
            bool updated = true;

            switch (commodity)
            {
                // Don't affect a state:
                case CommodityTypes.Undefined:

                    return;

                // Store the value for the current commoditiy.
                case CommodityTypes.Neutral:

                    // Neutral adds nothing itself: a positive current commodity is stored at half
                    // its current value for mPerceivedSim (Friendly at 400 becomes 200), and that
                    // commodity is then treated as the one changed.
                    var storedCommodityType = mCurrentCommodityType;

                    if (CommodityData.IsPositive(storedCommodityType))
                    {
                        float value = mCurrentCommodityValue;
                        SetSTC(storedCommodityType, mPerceivedSim, value * 0.5f);
                    }

                    commodity = storedCommodityType;
                    // Skips the add below so the halved value is not changed again.
                    updated = false;
                    break;

                case CommodityTypes.Amorous:
                    // The Don Juan factor applies only to gains; the two trait factors below scale
                    // gains and losses alike and stack by multiplication.
                    if ((amount > 0.0f) && (perceivedSim.Reputation == Reputation.DonJuan))
                    {
                        amount *= RomanceVisibilityState.kStcUpdateMultiplerForAmorousContexts;
                    }

                    if (perceivingSim.HasTrait(TraitNames.WishedForBeauty))
                    {
                        amount *= OccultGenie.kStcUpdateMultiplerForAmorousContextsFromWishForBeauty;
                    }

                    if (perceivedSim.HasTrait(TraitNames.Irresistible))
                    {
                        amount *= TraitTuning.STCUpdateMultiplerIrresistibleTrait;
                    }
                    break;
            }

            if(updated)
            {
                var currentValue = GetNewValue(perceivedSim, commodity, amount);
                SetSTC(commodity, perceivedSim, currentValue);
            }

            OnUpdate(perceivedSim, perceivingSim, commodity);
        }

        /// <summary>
        /// At 100 or more the current commodity drops to half for perceivedSim, so Insulting at 300
        /// becomes 150; below 100 the context falls back to Friendly at 10. OnUpdate then zeroes
        /// every other progress.
        /// </summary>
        public void UpdateOnApologize(SimDescription perceivedSim, SimDescription perceivingSim)
        {
            CommodityTypes currentType = CurrentCommodity;
            float currentValue = CurrentCommodityValue;

            if (currentValue >= 100)
            {
                SetSTC(currentType, perceivedSim, currentValue * 0.5f);
            }
            else
            {
                currentType = CommodityTypes.Friendly;
                SetSTC(currentType, perceivedSim, 10);
            }
            OnUpdate(perceivedSim, perceivingSim, currentType);
        }

        /// <summary>
        /// For each playable commodity, zeroes its progress unless it is the commodity just
        /// changed. For asymmetric ones only the perceived sim's entry survives, so the perceiving
        /// sim's entry for the same commodity is zeroed too. Ends by recomputing the current
        /// context.
        /// </summary>
        private void OnUpdate(SimDescription perceivedSim, SimDescription perceivingSim, CommodityTypes commodity)
        {
            foreach (var c in CommodityData.AllPlayableCommodities)
            {
                if (CommodityData.IsSymmetric(c))
                {
                    ConsiderDecayingSTCProgress(c, null, commodity, null);
                }
                else
                {
                    ConsiderDecayingSTCProgress(c, perceivedSim, commodity, perceivedSim);
                    ConsiderDecayingSTCProgress(c, perceivingSim, commodity, perceivedSim);
                }
            }

            UpdateCurrentSTC(perceivedSim, perceivingSim);
        }


        /// <summary>
        /// Returns the first entry in STCData.AllData order whose commodity matches and whose
        /// half-open range RangeMin &lt;= value &lt; RangeMax holds, or Undefined when none does.
        /// </summary>
        public ShortTermContextTypes GetSTCForCommodity(CommodityTypes commodity, float value)
        {
            ShortTermContextTypes result = ShortTermContextTypes.Undefined;

            foreach(var entry in STCData.AllData)
            {
                var aStc = entry.Value;

                if (aStc.Commodity == commodity
                && aStc.RangeMin <= value
                && aStc.RangeMax > value)
                {
                    result =  entry.Key;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// True only when value lies in the closed range of stc and NextSTC returns stc itself,
        /// that is, stc has no further step.
        /// </summary>
        public bool IsMaximumSTCForCommodity(ShortTermContextTypes stc, float value)
        {
            STCData data = STCData.Get(stc);

            if (data.RangeMin <= value && data.RangeMax >= value &&
                stc == STCData.NextSTC(stc))
            {
                return true;
            }

            return false;

        }
        /// <summary>
        /// Returns how far the sim's progress must move to reach the middle of stc's range. The
        /// ranges are integral, so the midpoint is truncated: a range of 100 to 301 with progress
        /// 150 gives 200 - 150 = 50.
        /// </summary>
        public float GetDeltaForDesiredSTC(SimDescription sim, ShortTermContextTypes stc, out CommodityTypes commodity)
        {
            STCData data = STCData.Get(stc);
            commodity = data.Commodity;
            float currentValue = GetSTC(commodity, sim);
            return (data.RangeMax + data.RangeMin) / 2 - currentValue;
        }

        public int GetRangeOfSTC(ShortTermContextTypes stc)
        {
            STCData data = STCData.Get(stc);
            return data.RangeMax - data.RangeMin;
        }

        #endregion

        #region Public Properties

        public bool IsPositive
        {
            get
            {
                STCData data = STCData.Get(mCurrentStc);
                return data.IsPositive;
            }
        }

        public bool IsRomantic
        {
            get
            {
                STCData data = STCData.Get(mCurrentStc);
                return data.Commodity == CommodityTypes.Amorous;
            }
        }

        public bool IsFunny
        {
            get
            {
                STCData data = STCData.Get(mCurrentStc);
                return data.Commodity == CommodityTypes.Funny;
            }
        }

        #endregion

        #region Changing Current STC

        /// <summary>
        /// Moves one step back and puts the value at the new range's midpoint, for example 200 for
        /// a range of 100 to 300. The commodity type and the progress dictionaries are left
        /// unchanged.
        /// </summary>
        public void ChangeToPreviousSTC()
        {
            mCurrentStc = STCData.PreviousSTC(mCurrentStc);
            mCurrentCommodityValue = (STCData.Get(mCurrentStc).RangeMin + STCData.Get(mCurrentStc).RangeMax) * 0.5f;
        }

        /// <summary>
        /// Scales the value by decayRate only while it is above 1 / decayRate; with rate 0.9 a
        /// value of 200 becomes 180. Below 100 the value is cleared and a Neutral set is made,
        /// which through OnUpdate zeroes every playable commodity other than Neutral. Otherwise the
        /// decayed value is written back.
        /// </summary>
        public void DecayCurrentCommodityValue(float decayRate)
        {
            float threshold = 1.0f / decayRate;
            if (mCurrentCommodityValue > (threshold))
            {
                mCurrentCommodityValue *= decayRate;
            }

            if (mCurrentCommodityValue < 100f)
            {
                mCurrentCommodityValue = 0f;
                mPerceivedSim = SimA;

                var perceivingSim = SimB;

                // Both branches make the active sim the perceived one when SimB is instantiated
                // and active, and SimA otherwise.
                if (SimB.CreatedSim != null && SimB.CreatedSim.IsActiveSim)
                {
                    mPerceivedSim = SimB;
                    perceivingSim = SimA;
                }

                Set(mPerceivedSim, perceivingSim, CommodityTypes.Neutral, 1f);
            }
            else
            {
                mPerceivedSim = SimA;
                var perceivingSim = SimB;

                if (SimB.CreatedSim != null && SimB.CreatedSim.IsActiveSim)
                {
                    mPerceivedSim = SimB;
                    perceivingSim = SimA;
                }

                Set(mPerceivedSim, perceivingSim, mCurrentCommodityType, mCurrentCommodityValue);
            }
        }

        /// <summary>
        /// Writes the value and sets the current fields directly, without OnUpdate. Other
        /// commodities keep their progress and no events are sent.
        /// </summary>
        public void UndoCurrentSTC(CommodityTypes commodity, SimDescription sim, float value)
        {
            SetSTC(commodity, sim, value);
            mCurrentCommodityType = commodity;
            mCurrentCommodityValue = value;
            mCurrentStc = GetSTCForCommodity(commodity, value);
        }

        /// <summary>
        /// True for any sim that is not the perceived one, including a sim outside this pair.
        /// </summary>
        public bool IsPerceivingSim(Sim sim)
        {
            return (mPerceivedSim != sim.SimDescription);
        }

        public bool IsPerceivedSim(Sim sim)
        {
            return (mPerceivedSim == sim.SimDescription);
        }

        public bool IsPerceivedSim(SimDescription simDesc)
        {
            return (mPerceivedSim == simDesc);
        }

        public SimDescription PerceivedSim
        {
            get
            {
                return mPerceivedSim;
            }
        }

        public SimDescription PerceivingSim
        {
            get
            {
                return (mPerceivedSim == SimA) ? SimB : SimA;
            }
        }

        public ShortTermContextTypes CurrentSTC
        {
            get
            {
                return this.mCurrentStc;
            }
        }

        public CommodityTypes CurrentCommodity
        {
            get
            {
                return mCurrentCommodityType;
            }
        }

        public float CurrentCommodityValue
        {
            get
            {
                return this.mCurrentCommodityValue;
            }
        }

        /// <summary>
        /// True only for the five negative commodities listed; Friendly, Amorous and every other
        /// type give false.
        /// </summary>
        public bool InNegativeContext
        {
            get
            {
                switch (mCurrentCommodityType)
                {
                    case CommodityTypes.Boring:
                    case CommodityTypes.Creepy:
                    case CommodityTypes.Insulting:
                    case CommodityTypes.Awkward:
                    case CommodityTypes.Steamed:
                        return true;

                    case CommodityTypes.Friendly:
                    case CommodityTypes.Amorous:
                    default:
                        return false;
                }
                
            }
        }

        #endregion

        #region Update floating stc

        /// <summary>
        /// Recomputes the current context from the largest progress strictly above zero. Asymmetric
        /// entries are scanned before symmetric ones, and a later entry wins only when strictly
        /// greater, so ties keep the first found. With no positive progress the context resets to
        /// Ok with Friendly, and the stored value is left as it was.
        /// </summary>
        private void UpdateCurrentSTC(SimDescription actor, SimDescription target)
        {
            // Runs once with the context as it stands before the recompute, so a Flirty context
            // still records the day.
            UpdateCurrentSTCForDnP(actor, target);

            var progress = 0.0f;
            SimDescription perceivedSim = null;
            var commodity = CommodityTypes.Undefined;

            foreach (var item in mAsymmetricStcProgress)
            {
                var c = item.Key;
                var perceivedSimToC = item.Value;
                foreach (var item2 in perceivedSimToC)
                {
                    var changedValue = item2.Value;
                    if (changedValue > progress)
                    {
                        progress = changedValue;
                        commodity = c;
                        perceivedSim = item2.Key;
                    }
                }
            }

            foreach (var item in mSymmetricStcProgress)
            {
                var c = item.Key;
                var changedValue = item.Value;
                if (changedValue > progress)
                {
                    progress = changedValue;
                    commodity = c;
                    perceivedSim = null;
                }
            }

            if (commodity != CommodityTypes.Undefined)
            {
                // For symmetric commodities perceivedSim is null here, which GetSTC ignores.
                var newStc = GetSTCForCommodity(commodity, perceivedSim);
                STCData data = STCData.Get(newStc);
                if (data.Commodity == CommodityTypes.Amorous)
                {
                    // If GroupingSituation refuses the romantic context, the context falls back to
                    // Friendly at its range minimum. The target's Amorous progress is set to 1 and
                    // the method returns early, so the perceived sim is kept and no events or
                    // robot updates happen.
                    if (!GroupingSituation.ContinueRomanticSTC(actor,target, newStc))
                    {
                        mCurrentStc = ShortTermContextTypes.Friendly;
                        data = STCData.Get(mCurrentStc);
                        mCurrentCommodityValue = data.RangeMin;
                        mCurrentCommodityType = data.Commodity;

                        SetSTC(CommodityTypes.Amorous, target, 1f);
                        return;
                    }
                }

                mCurrentCommodityType = commodity;
                mCurrentCommodityValue = progress;
                mPerceivedSim = perceivedSim;

                // A symmetric commodity has no perceived sim of its own, so the active sim is used
                // when it belongs to the pair, and SimA otherwise.
                if (CommodityData.IsSymmetric(commodity))
                {
                    var activeSim = (Sim.ActiveActor == null ? null : Sim.ActiveActor.SimDescription);
                    if (this.SimA == activeSim || this.SimB == activeSim)
                    {
                        mPerceivedSim = activeSim;
                    }
                    else
                    {
                        mPerceivedSim = SimA;
                    }
                }

                if (mCurrentStc != newStc)
                {
                    mCurrentStc = newStc;
                    
                    UpdateCurrentSTCForDnP(actor, target);

                    // Events are sent only when the context actually changed and both sims are
                    // instantiated; the relationship-changed event goes both ways.
                    if (actor.CreatedSim != null && target.CreatedSim != null)
                    {
                        switch (mCurrentCommodityType)
                        {
                            case CommodityTypes.Insulting:
                                EventTracker.SendEvent(EventTypeId.kInsulting, actor.CreatedSim as Sim, target.CreatedSim);
                                break;

                            case CommodityTypes.Amorous:
                                EventTracker.SendEvent(EventTypeId.kFlirting, actor.CreatedSim as Sim, target.CreatedSim);
                                break;

                            case CommodityTypes.Steamed:
                                EventTracker.SendEvent(EventTypeId.kFighting, actor.CreatedSim as Sim, target.CreatedSim);
                                break;
                        }

                        EventTracker.SendEvent(EventTypeId.kRelationshipChanged, actor.CreatedSim as Sim, target.CreatedSim);
                        EventTracker.SendEvent(EventTypeId.kRelationshipChanged, target.CreatedSim as Sim, actor.CreatedSim);
                    }
                }
            }
            else
            {
                mCurrentCommodityType = CommodityTypes.Friendly;
                mCurrentStc = ShortTermContextTypes.Ok;
            }

            if (actor.IsEP11Bot)
            {
                UpdateRobotSTC(actor);
            }

            if (target.IsEP11Bot)
            {
                UpdateRobotSTC(target);
            }
        }

        /// <summary>
        /// Passes the current commodity to the robot occult so its face effects follow the context;
        /// sims without that occult are skipped.
        /// </summary>
        private void UpdateRobotSTC(SimDescription robot)
        {
            OccultRobot roobotOccult = robot.OccultManager.GetOccultType(OccultTypes.Robot) as OccultRobot;
            
            if (roobotOccult != null)
            {
                roobotOccult.UpdateFaceVFXStateFromSTC(mCurrentCommodityType);
            }
        }

        /// <summary>
        /// While the context is Flirty, records today's elapsed calendar day on the pair's
        /// relationship, which Relationship.Get is asked to create if needed.
        /// </summary>
        private void UpdateCurrentSTCForDnP(SimDescription actor, SimDescription target)
        {
            if ((mCurrentStc == ShortTermContextTypes.Flirty))
            {
                Relationship rel = Relationship.Get(actor, target, true);
                rel.LastDayFlirty = (int)SimClock.ElapsedCalendarDays();
            }
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Zeroes progress for commodity and sim unless this is the commodity just changed and
        /// either it is symmetric or sim is the perceived sim.
        /// </summary>
        private void ConsiderDecayingSTCProgress(CommodityTypes commodity, SimDescription sim, CommodityTypes increasedCommodity, SimDescription perceivedSim)
        {                
            if(commodity != increasedCommodity || 
                !CommodityData.IsSymmetric(increasedCommodity) && sim != perceivedSim)
            {
                var currentValue = GetSTC(commodity, sim);
                currentValue = 0;
                SetSTC(commodity, sim, currentValue);
            }
        }

        private ShortTermContextTypes GetSTCForCommodity(CommodityTypes commodity, SimDescription sim)
        {
            var value = GetSTC(commodity, sim);
            return GetSTCForCommodity(commodity, value);
        }
        
        /// <summary>
        /// Reads a symmetric value regardless of sim; for asymmetric commodities a missing
        /// commodity or sim returns 0.
        /// </summary>
        public float GetSTC(CommodityTypes commodity, SimDescription sim)
        {
            var result = 0.0f;

            if (CommodityData.IsSymmetric(commodity))
            {
                // We don't care about the sim asking, it's symmetric.
                result = mSymmetricStcProgress[commodity];
            }
            else
            {
                Dictionary<SimDescription, float> progress;
                if(mAsymmetricStcProgress.TryGetValue(commodity, out progress))
                {
                    progress.TryGetValue(sim, out result);
                }
            }

            return result;
        }

        /// <summary>
        /// Positive values are clamped to 1 through 1000, so 0.4 is stored as 1 and 1500 as 1000,
        /// while zero and negative values pass unchanged. Asymmetric commodities get their inner
        /// dictionary created on first write.
        /// </summary>
        private void SetSTC(CommodityTypes commodity, SimDescription perceivedSim, float value)
        {
            // Clamp values between 0 and 1000. 0 means we're back to Neutral.
            if(value > 0.0f)
            {
                value = MathUtils.Clamp(value, 1f, 1000);
            }

            if(CommodityData.IsSymmetric(commodity))
            {
                // There is just one value for symmetric commodities. They're equal both ways.
                mSymmetricStcProgress[commodity] = value;
            }
            else
            {
                Dictionary<SimDescription, float> progress;
                if(!mAsymmetricStcProgress.TryGetValue(commodity, out progress))
                {
                    progress = new Dictionary<SimDescription, float>();
                    mAsymmetricStcProgress.Add(commodity, progress);
                }

                progress[perceivedSim] = value;
            }
        }

        #endregion

        #region Persistence

        [LoadField("mCurrentSTC")]
        private void LoadFieldCurrentSTC(string currentStc)
        {
            mCurrentStc = Relationship.GetStcEnumValue(currentStc);
        }

        [LoadField("mCurrentCommodity")]
        private void LoadFieldCurrentCommodity(string commodity)
        {
            mCurrentCommodityType = Relationship.GetCommodityEnumValue(commodity);
        }

        /// <summary>
        /// Converts saved string keys to commodity types; Dictionary.Add throws if a converted key
        /// is already present. The inner dictionaries are used as loaded.
        /// </summary>
        [LoadField("mAsymmetricSTCProgress")]
        private void LoadFieldAsymmetricSTCProgress(Dictionary<string, Dictionary<SimDescription, float>> asymmetricStcProgress)
        {
            foreach (var commodityProgress in asymmetricStcProgress)
            {
                CommodityTypes commodityType = Relationship.GetCommodityEnumValue(commodityProgress.Key);
                mAsymmetricStcProgress.Add(commodityType, commodityProgress.Value);
            }
        }

        [LoadField("mSymmetricSTCProgress")]
        private void LoadFieldSymmetricSTCProgress(Dictionary<string, float> symmetricStcProgress)
        {
            foreach (var commodityProgress in symmetricStcProgress)
            {
                CommodityTypes commodityType = Relationship.GetCommodityEnumValue(commodityProgress.Key);
                mSymmetricStcProgress.Add(commodityType, commodityProgress.Value);
            }
        }

        /// <summary>
        /// Writes only the current context, commodity and value; the progress dictionaries are not
        /// part of exported content.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteString(kHashCurrentSTC, mCurrentStc.ToString());
            writer.WriteString(kHashCurrentCommodity, mCurrentCommodityType.ToString());
            writer.WriteFloat(kHashCurrentCommodityValue, mCurrentCommodityValue);
            return true;
        }

        /// <summary>
        /// An empty or missing context string leaves mCurrentStc unchanged, a missing commodity
        /// falls back to Friendly and a missing value to 0. The progress dictionaries are not
        /// touched.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            string str;
            reader.ReadString(kHashCurrentSTC, out str, "");
            if (!string.IsNullOrEmpty(str))
            {
                mCurrentStc = Relationship.GetStcEnumValue(str);
            }

            reader.ReadString(kHashCurrentCommodity, out str, "Friendly");
            mCurrentCommodityType = Relationship.GetCommodityEnumValue(str);
            reader.ReadFloat(kHashCurrentCommodityValue, out mCurrentCommodityValue, 0.0f);
            
            return true;
        }

        /// <summary>
        /// Copies the current fields and takes the same symmetric dictionary instance as stc, so
        /// later symmetric changes through either object show in both. Asymmetric progress stays as
        /// it was.
        /// </summary>
        internal void CopyStc(ShortTermContext stc)
        {
            mCurrentStc = stc.mCurrentStc;
            mCurrentCommodityType = stc.mCurrentCommodityType;
            mCurrentCommodityValue = stc.mCurrentCommodityValue;

            mSymmetricStcProgress = stc.mSymmetricStcProgress;
        }

        #endregion
    }
}
