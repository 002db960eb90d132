/*
 * Runs one daycare workday on the owner's lot. Each child added to the situation gets a
 * DaycareChildMonitor, stored under the child's SimDescriptionId. A repeating alarm may lower a
 * toddler's motive now and then. Removing a child scores it from its monitor, records the score,
 * disposes the monitor, and exits the situation once no monitors remain. EndWorkday sends each
 * child home through HandleRemoval, except toddlers picked for a late parent, whose removal is
 * deferred by an alarm. A nested tooltip reads the same monitors to show a child's mood and worst
 * motive while the workday runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;


namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class DaycareWorkdaySituation : DaycareSituation
    {
        /// <summary>
        /// Entries are added in AddPerson and removed in RemovePerson or HandleRemoval; an empty
        /// map makes the situation exit.
        /// </summary>
        private Dictionary<ulong, DaycareChildMonitor> mChildMonitors = new Dictionary<ulong, DaycareChildMonitor>();

        /// <summary>
        /// Filled by EndWorkday for toddlers given a delayed pickup; IsLateParentChild reads it
        /// when HandleRemoval creates the pickup situation.
        /// </summary>
        private List<ulong> mLateParentChildren = new List<ulong>();

        /// <summary>
        /// Running total of ScoreChild results for children removed while not terminating.
        /// </summary>
        private int mScore;

        /// <summary>
        /// EvaluateMotiveFail stops causing accidents once this reaches
        /// Daycare.kNumMotiveAccidentsMax.
        /// </summary>
        private int mMotiveAccidents;

        /// <summary>
        /// Set by Init and cleared in CleanUp.
        /// </summary>
        private AlarmHandle mMotiveFailAlarmHandle = AlarmHandle.kInvalidHandle;

        private bool mSuccessfullyFinishedDay;

        /// <summary>
        /// True only while TerminateSituation runs, so RemovePerson skips scoring during forced
        /// teardown.
        /// </summary>
        private bool mTerminating;

        public Dictionary<ulong, ulong> BabysitterToDaycareChildMap = new Dictionary<ulong, ulong>();

        /// <summary>
        /// Written by ScoreChild through Dictionary.Add, which throws if the same child is scored
        /// twice; HandleRemoval reads it and uses 0 when no record exists.
        /// </summary>
        public Dictionary<ulong, ScoringRecord> ScoringRecords = new Dictionary<ulong, ScoringRecord>();

        public static Dictionary<Rating, RatingTuning<int>> sScoreMotiveData;

        public static Dictionary<Rating, RatingTuning<int>> sScoreMoodData;

        public bool SuccessfullyFinishedDay
        {
            get
            {
                return mSuccessfullyFinishedDay;
            }
        }

        public int MotiveAccidents
        {
            get
            {
                return mMotiveAccidents;
            }
            set
            {
                mMotiveAccidents = value;
            }
        }

        /// <summary>
        /// This is a live view of the monitor keys, so callers that remove children while looping,
        /// such as EndWorkday, copy it first.
        /// </summary>
        public IEnumerable<ulong> ChildSimDescriptionIds
        {
            get
            {
                return mChildMonitors.Keys;
            }
        }

        /// <summary>
        /// Builds a new list and skips ids whose description can't be found or has no instantiated
        /// sim.
        /// </summary>
        public IEnumerable<Sim> ChildSims
        {
            get
            {
                List<Sim> list = new List<Sim>(mChildMonitors.Count);
                foreach (ulong item in ChildSimDescriptionIds)
                {
                    SimDescription simDescription = SimDescription.Find(item);
                    if (simDescription != null && simDescription.CreatedSim != null)
                    {
                        list.Add(simDescription.CreatedSim);
                    }
                }

                return list;
            }
        }

        public class ScoringRecord
        {
            public int Score;

            public string ScoreDebugString;

            public ScoringRecord()
            {
            }
        }


        protected DaycareWorkdaySituation()
        {
        }


        protected DaycareWorkdaySituation(Daycare daycare)
            :
            base(daycare)
        {
        }

        /// <summary>
        /// Holds the arguments for a deferred removal; alarm callbacks are bound to TriggerRemoval,
        /// and the class is marked persistable like the AlwaysPersisted alarms that reference it.
        /// </summary>
        [PersistableAttribute]
        class RemoveChildHelper
        {
            private DaycareWorkdaySituation mSituation;


            private ulong mChildSimDescId;


            private bool mForceRemove;


            private RemoveChildHelper()
            {
            }

            public RemoveChildHelper(DaycareWorkdaySituation situation,
                             ulong childSimDescId,
                             bool bForceRemove)
            {
                mSituation = situation;
                mChildSimDescId = childSimDescId;
                mForceRemove = bForceRemove;
            }

            /// <summary>
            /// The forced path does nothing if the sim is no longer instantiated; the normal path
            /// leaves that case to HandleRemoval, which still cleans up the monitor.
            /// </summary>
            public void TriggerRemoval()
            {
                if (mForceRemove)
                {
                    SimDescription simDescription = SimDescription.Find(mChildSimDescId);
                    if (simDescription != null && simDescription.CreatedSim != null)
                    {
                        mSituation.ForceRemovePerson(simDescription.CreatedSim);
                    }
                }
                else
                {
                    // Handle this as a normal removal.
                    mSituation.HandleRemoval(mChildSimDescId);
                }
            }
        }


        /// <summary>
        /// Returns the first situation whose Lot matches, or null if none does.
        /// </summary>
        public static DaycareWorkdaySituation GetDaycareWorkdaySituationForLot(
            Lot lot)
        {
            List<DaycareWorkdaySituation> list = Situation.GetSituations<DaycareWorkdaySituation>();
            foreach (DaycareWorkdaySituation situation in list)
            {
                if (situation.Lot == lot)
                {
                    return situation;
                }
            }
            return null;
        }


        /// <summary>
        /// Init runs here and not in the constructor, so the protected constructor alone sets up no
        /// role, motives or alarm.
        /// </summary>
        public static DaycareWorkdaySituation CreateSituation(Daycare daycare)
        {
            DaycareWorkdaySituation daycareWorkdaySituation =
                new DaycareWorkdaySituation(daycare);
            daycareWorkdaySituation.Init();
            return daycareWorkdaySituation;
        }

        protected override void Init()
        {
            Sim ownerSim = Daycare.OwnerSim;
            ownerSim.AssignRole(this);

            // Add motives for Look After before anyone is on the lot to ensure
            // persistence.
            ownerSim.Motives.CreateMotive(CommodityKind.LookAfterBabyOrToddler);
            ownerSim.Motives.CreateMotive(CommodityKind.LookAfterChild);

            // Fires every kMotiveAccidentEvaluationFrequencyMinutes minutes, converted to float.
            // The handle is kept so CleanUp can remove the alarm.
            mMotiveFailAlarmHandle = ownerSim.AddAlarmRepeating(
              Daycare.kMotiveAccidentEvaluationFrequencyMinutes*1.0f,
              TimeUnit.Minutes,
              new AlarmTimerCallback(EvaluateMotiveFail),
              "DaycareWorkdaySituation Motive Fail Evaluation Alarm for " +
              ownerSim,
              AlarmType.AlwaysPersisted);
        }

        protected override void CleanUp()
        {
            base.CleanUp();

            Sim ownerSim = Daycare.OwnerSim;
            // If the owner is gone, the role, motives and alarm are left as they are.
            if ((ownerSim != null) && !ownerSim.HasBeenDestroyed)
            {
                ownerSim.RemoveRole(this);

                // Only remove this if nobody is left on the lot!
                if ((ownerSim.Household != null) &&
                  !ownerSim.Household.IsThereABabyOrToddlerOnLot())
                {
                    ownerSim.Motives.RemoveMotive(
                      CommodityKind.LookAfterBabyOrToddler);
                }
                ownerSim.Motives.RemoveMotive(CommodityKind.LookAfterChild);

                ownerSim.RemoveAlarm(mMotiveFailAlarmHandle);
                mMotiveFailAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }


        public override void PostLoad()
        {
            base.PostLoad();

            // Monitors are saved inside this situation, so each one gets its own PostLoad.
            foreach (DaycareChildMonitor childMonitor in mChildMonitors.Values)
            {
                childMonitor.PostLoad();
            }
        }

        public override void OnChildAgedUp(Sims3.Gameplay.CAS.SimDescription childSimDesc)
        {
            // Necessary to push this to alarm so we don't update while
            // still actively mourning, etc.
            RemoveChildHelper removal = new RemoveChildHelper(
              this, childSimDesc.SimDescriptionId, true);
            // A zero-minute delay only defers the removal to the alarm manager; it happens at once
            // after that. The helper forces it, so the child is pulled without scoring or a leave
            // situation.
            AlarmManager.Global.AddAlarm(0.0f, TimeUnit.Minutes,
              new AlarmTimerCallback(removal.TriggerRemoval),
              "DaycareWorkdaySituation - OnChildAgedUp Removal for " + childSimDesc,
              AlarmType.AlwaysPersisted, this);
        }

        public override void TerminateSituation()
        {
            mTerminating = true;
            // Removes from a copied list. Exit is called only if no removal has already exited the
            // situation, which RemovePerson does once the last monitor is gone.
            List<Sim> removeList = new List<Sim>(ChildSims);
            for (int i = 0; i < removeList.Count; i++)
            {
                Sim sim = removeList[i];
                ForceRemovePerson(sim);
            }
            if (!SituationExited)
            {
                Exit();
            }
            mTerminating = false;
        }

        public void EndWorkday(bool successfullyFinishedDay)
        {
            // The ids are copied because HandleRemoval removes monitors during the loop. With no
            // children, the situation exits at once and mSuccessfullyFinishedDay is never set.
            List<ulong> powerList = new List<ulong>(ChildSimDescriptionIds);
            if (powerList.Count == 0)
            {
                Exit();
                return;
            }

            mSuccessfullyFinishedDay = successfullyFinishedDay;

            StringBuilder lateParentNames = new StringBuilder();
            // The static is zeroed both before and after the pass, so the pickup situations
            // created in this loop start from zero and leave nothing behind.
            DaycareToddlerPickupSituation.PickupIndex = 0;
            foreach (ulong childId in powerList)
            {
                if (successfullyFinishedDay)
                {
                    SimDescription simDescription =
                      SimDescription.Find(childId);
                    // Missing SimDesc is not a problem here since we are
                    // only removing toddlers on lateparent.
                    if (simDescription != null && simDescription.Toddler &&
                      RandomUtil.RandomChance(
                        Daycare.kDaycareChildChanceLateParent))
                    {
                        RemoveChildHelper removal = new RemoveChildHelper(
                          this, childId, false);
                        // The delay is drawn between the min and max tuning hours; when the alarm
                        // fires, it runs the normal, unforced removal.
                        float lateParentTime = RandomUtil.GetFloat(
                          Daycare.kDaycareChildLateParentTimeMinHours,
                          Daycare.kDaycareChildLateParentTimeMaxHours);
                        Daycare.OwnerSim.AddAlarm(
                          lateParentTime,
                          TimeUnit.Hours,
                          new AlarmTimerCallback(removal.TriggerRemoval),
                          "Daycare - Late Parent Pickup Trigger - " + Daycare.OwnerSim,
                          AlarmType.AlwaysPersisted);

                        // Recorded so HandleRemoval passes isLateParent = true when the delayed
                        // pickup happens.
                        mLateParentChildren.Add(childId);
                        // Builds a comma-separated list: the first name goes in bare and later
                        // ones get ", ", giving for example "Ann, Bo".
                        if (lateParentNames.ToString() == string.Empty)
                        {
                            lateParentNames.Append(simDescription.FullName);
                        }
                        else
                        {
                            lateParentNames.Append(", " + simDescription.FullName);
                        }
                    }
                    else
                    {
                        HandleRemoval(childId);
                    }
                }
                else
                {
                    HandleRemoval(childId);
                }
            }
            DaycareToddlerPickupSituation.PickupIndex = 0;

            if (successfullyFinishedDay)
            {
                int num = mLateParentChildren.Count;
                if (num > 0)
                {
                    // Picks singular or plural wording; the message is prefix + names + postfix.
                    string stringId = (num == 1) ? "Single" : "Multiple";
                    SimDescription simDescription18 = Daycare.OwnerDescription;
                    StringBuilder notification = new StringBuilder();
                    notification.Append(Daycare.LocalizeDaycareString(
                      simDescription18.IsFemale,
                      "TnsMessage_LateParentWarningPrefix" + stringId,
                      simDescription18));
                    notification.Append(lateParentNames.ToString());
                    notification.Append(Daycare.LocalizeDaycareString(
                      simDescription18.IsFemale,
                      "TnsMessage_LateParentWarningPostfix" + stringId,
                      simDescription18));
                    Daycare.ShowOccupationTNS(notification.ToString());
                }
            }
        }

        /// <summary>
        /// A child with no description or sim only loses its monitor. Otherwise RemovePerson runs
        /// first, because its ScoreChild call writes the record that is read next. If scoring was
        /// skipped, the toddler pickup gets 0.
        /// </summary>
        private void HandleRemoval(ulong childSimDescId)
        {
            SimDescription childSimDesc = SimDescription.Find(childSimDescId);
            if (childSimDesc == null || childSimDesc.CreatedSim == null)
            {
                DaycareChildMonitor monitor;
                if (mChildMonitors.TryGetValue(childSimDescId, out monitor))
                {
                    monitor.Dispose();
                    mChildMonitors.Remove(childSimDescId);
                }
                if (mChildMonitors.Count == 0 && !SituationExited)
                {
                    Exit();
                }
                return;
            }
            RemovePerson(childSimDesc.CreatedSim);
            int score;
            ScoringRecord record;
            if (ScoringRecords.TryGetValue(childSimDesc.SimDescriptionId,
              out record))
            {
                score = record.Score;
            }
            else
            {
                score = 0;
            }
            // Toddlers wait for a pickup situation, which is told whether this is a late-parent
            // child; older children get a leave situation.
            if (childSimDesc.Age == CASAgeGenderFlags.Toddler)
            {
                DaycareToddlerPickupSituation.CreateSituation(
                  Daycare, childSimDesc,
                  IsLateParentChild(childSimDesc), score);
            }
            else
            {
                DaycareChildLeaveSituation.CreateSituation(
                  Daycare, childSimDesc);
            }
        }

        /// <summary>
        /// Does nothing for a child without a monitor; otherwise it shows a notification naming the
        /// child's parent.
        /// </summary>
        public void OnDoYourHomeworkRejected(Sim adultSim, Sim childSim)
        {
            DaycareChildMonitor monitor = null;
            mChildMonitors.TryGetValue(childSim.SimDescription.SimDescriptionId, out monitor);
            if (monitor != null)
            {
                DaycareChildManager manager =
                    Daycare.GetChildManager(childSim.SimDescription.SimDescriptionId);
                SimDescription desc = manager.GetParentSimDesc();
                adultSim.ShowTNSAndPlayStingIfSelectable(
                    Daycare.LocalizeDaycareString("TnsMessage_DoHomeworkRejected",
                        desc, childSim.SimDescription, adultSim.SimDescription), StyledNotification.NotificationStyle.kGameMessagePositive,
                                      childSim.SimDescription, desc, string.Empty);
            }
        }

        public float GetTotalScore()
        {
            return (float)mScore;
        }

        /// <summary>
        /// Toddlers get a toddler monitor and all other ages a child monitor. Dictionary.Add throws
        /// if the child is already monitored.
        /// </summary>
        public override void AddPerson(Sim sim)
        {
	      base.AddPerson(sim);

            DaycareChildMonitor monitor;
            if (sim.SimDescription.Age == CASAgeGenderFlags.Toddler)
            {
                monitor = new ToddlerDaycareChildMonitor(sim, Daycare, this);
            }
            else
            {
                monitor = new ChildDaycareChildMonitor(sim, Daycare, this);
            }
            mChildMonitors.Add(sim.SimDescription.SimDescriptionId, monitor);

            // If it turns out this child is a problem child, turn the toggle off.
            if (Daycare.IsProblemChildStatic(sim.SimDescription.SimDescriptionId))
            {
                DaycareChildManagerProblemChild manager =
                    Daycare.GetChildManager(sim.SimDescription.SimDescriptionId) as DaycareChildManagerProblemChild;
                if (manager != null)
                {
                    Sim owner = Daycare.OwnerSim;
                    SimDescription parent = manager.GetParentSimDesc();
                    if (manager.FirstDaycareDay == true)
                    {
                        owner.ShowTNSAndPlayStingIfSelectable(
                            Daycare.LocalizeDaycareString("TnsMessage_FirstDayProblemChild",
                                parent, sim.SimDescription, owner.SimDescription), StyledNotification.NotificationStyle.kGameMessagePositive,
                                          parent, owner.SimDescription, string.Empty);
                        manager.FirstDaycareDay = false;
                    }
                }
            }
        }

        /// <summary>
        /// Scores the child only if the sim still exists, the situation isn't terminating, and a
        /// child manager exists. The monitor lookup uses the indexer, so the sim must already have
        /// a monitor.
        /// </summary>
        public override void RemovePerson(Sim sim)
        {
            base.RemovePerson(sim);

            DaycareChildManager manager = Daycare.GetChildManager(sim.SimDescription.SimDescriptionId);
            if (!sim.HasBeenDestroyed && !mTerminating && (manager != null))
            {
                int score = ScoreChild(sim);
                mScore += score;
            }
            mChildMonitors[sim.SimDescription.SimDescriptionId].Dispose();
            mChildMonitors.Remove(sim.SimDescription.SimDescriptionId);
            if (mChildMonitors.Count == 0 && !SituationExited)
            {
                Exit();
            }
        }

        /// <summary>
        /// A provider must be in the owner's household and be a teen or older.
        /// </summary>
        public bool IsValidDaycareProvider(Sim sim)
        {
            return (Daycare.OwnerDescription.Household == sim.Household)
                    && sim.SimDescription.TeenOrAbove;
        }

        public bool IsLateParentChild(SimDescription daycareChild)
        {
            return mLateParentChildren.Contains(
                daycareChild.SimDescriptionId);
        }

        /// <summary>
        /// True if any monitored child with a findable description belongs to the household.
        /// </summary>
        public bool IsServingHousehold(Household household)
        {
            foreach (ulong simDescId in ChildSimDescriptionIds)
            {
                SimDescription simDesc = SimDescription.Find(simDescId);
                if (simDesc != null && simDesc.Household == household)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Three gates come first: the accident cap, Daycare.CanMotiveAccidentOccur, and a random
        /// roll. Then one random toddler monitor is picked; child monitors are never chosen.
        /// </summary>
        private void EvaluateMotiveFail()
        {
            if (MotiveAccidents >= Daycare.kNumMotiveAccidentsMax)
            {
                return;
            }
            if (!Daycare.CanMotiveAccidentOccur())
            {
                return;
            }
            if (!RandomUtil.RandomChance(Daycare.kMotiveAccidentChance))
            {
                return;
            }

            List<DaycareChildMonitor> toddlersOnly = new List<DaycareChildMonitor>();
            foreach (KeyValuePair<ulong, DaycareChildMonitor> pair in mChildMonitors)
            {
                if (pair.Value is ToddlerDaycareChildMonitor)
                {
                    toddlersOnly.Add(pair.Value);
                }
            }

            if (toddlersOnly.Count == 0)
            {
                return;
            }

            DaycareChildMonitor monitor = RandomUtil.GetRandomObjectFromList(toddlersOnly);

            SimDescription simDesc = monitor.ChildSimDesc;
            Dictionary<CommodityKind, Daycare.DaycareMotiveStaticData> dict = monitor.GetMotiveDataDictionary();

            List<CommodityKind> eligibleMotives =
                Daycare.DaycareMotiveStaticData.GetMotiveFailCommodities(dict);
            // The accident counter only goes up when an eligible motive exists.
            if (eligibleMotives.Count > 0)
            {
                MotiveAccidents++;
                CommodityKind cm = RandomUtil.GetRandomObjectFromList(eligibleMotives);
                Daycare.DaycareMotiveStaticData data = dict[cm];
                float motiveDropTo = data.MotiveAccidentValue;
                // The motive is only lowered, never raised. If the accident value is -40, a motive
                // at 50 drops to -40, while one at -60 stays.
                if (simDesc.CreatedSim.Motives.GetValue(cm) > motiveDropTo)
                {
                    simDesc.CreatedSim.Motives.SetValue(cm,
                      motiveDropTo);
                }
            }
        }

        /// <summary>
        /// Returns null for null or the owner, and a live child tooltip for anyone else.
        /// </summary>
        public Tooltip GetTooltipOverride(SimDescription simDesc)
        {
            if (simDesc != null && simDesc != Daycare.OwnerDescription)
            {
                return new DaycareChildTooltip(simDesc.SimDescriptionId);
            }
            return null;
        }

        /// <summary>
        /// The total is the sum of the scores of motives marked Scored, plus the mood score and the
        /// bonus score. The debug string also lists motives that aren't scored. The record is
        /// stored before returning, and storing a second record for the same child throws.
        /// </summary>
        public int ScoreChild(Sim daycareChild)
        {
            StringBuilder debugScore = new StringBuilder();
            ulong simId = daycareChild.SimDescription.SimDescriptionId;
            DaycareChildMonitor monitor;
            mChildMonitors.TryGetValue(simId, out monitor);
            int score = 0;
            Dictionary<CommodityKind, Daycare.DaycareMotiveStaticData> dictionary = monitor.GetMotiveDataDictionary();
            foreach (Daycare.DaycareMotiveStaticData motiveData in dictionary.Values)
            {
                if (motiveData.Scored)
                {
                    int motiveScore = monitor.GetScoreForMotive(motiveData.CommodityKind);
                    score += motiveScore;
                }
                debugScore.AppendLine(monitor.GetScoreForMotiveDebugString(motiveData.CommodityKind));
            }

            int moodScore = monitor.GetScoreForMood();
            score += moodScore;
            debugScore.AppendLine(monitor.GetScoreForMoodDebugString());

            // Add any bonus score this child has accrued.
            score += monitor.GetBonusScore();
            string bonusDebug = monitor.GetBonusScoreDebugString();
            if (bonusDebug != string.Empty)
            {
                debugScore.AppendLine(bonusDebug);
            }

            debugScore.AppendLine("======================");
            debugScore.AppendLine("Total score = " + score + "\n");
            ScoringRecord record = new ScoringRecord();
            record.Score = score;
            record.ScoreDebugString = debugScore.ToString();
            ScoringRecords.Add(simId, record);
            return score;
        }

        /// <summary>
        /// Sets the name and thumbnail once, then calls UpdateTooltip at once and again after every
        /// kUpdateInterval Simulator.Sleep, in a task that runs until Dispose clears mOneShot.
        /// </summary>
        private class DaycareChildTooltip : Tooltip
        {
            private enum ControlID : uint
            {
                kSimFullNameTooltip = 0x5E02400,
                kMoodRatingID = 0x5E02401,
                kMotiveRatingID = 0x5E02402,
                kIconID = 0x5E02403,
                kProblemChildID = 0x5E02404,
                kAutoSizeController = 0x5E12A0A
            }

            private const string kLayoutName = "DaycareChildTooltip";

            private const int kTooltipWinExportID = 1;

            private const int kUpdateInterval = 30;

            private ulong mSimDescId;

            private OneShotFunctionTask mOneShot;

            public DaycareChildTooltip(ulong simDescId)
                : base("DaycareChildTooltip", kTooltipWinExportID)
            {
                mSimDescId = simDescId;
                SimDescription childSimDesc = SimDescription.Find(mSimDescId);
                Text nameText =
                  mTooltipWindow.GetChildByID((uint)ControlID.kSimFullNameTooltip, true)
                  as Text;
                if (nameText != null)
                {
                    nameText.Caption = childSimDesc.FullName;
                }

                Window iconWnd =
                  mTooltipWindow.GetChildByID((uint)ControlID.kIconID, true) as Window;
                ImageDrawable d = iconWnd.Drawable as ImageDrawable;
                d.Image = UIManager.GetThumbnailImage(childSimDesc.GetThumbnailKey(ThumbnailSize.Medium, 0));
                iconWnd.Invalidate();

                UpdateTooltip();

                mOneShot = new OneShotFunctionTask(new Function(Update));
                Simulator.AddObject(mOneShot);
            }

            /// <summary>
            /// Destroying the task and clearing mOneShot both ends the Update loop.
            /// </summary>
            public override void Dispose()
            {
                if (mOneShot != null)
                {
                    Simulator.DestroyObject(mOneShot.ObjectId);
                    mOneShot = null;
                }
                base.Dispose();
            }

            /// <summary>
            /// Loops until mOneShot becomes null, which only Dispose does.
            /// </summary>
            private void Update()
            {
                while (mOneShot != null)
                {
                    UpdateTooltip();
                    Simulator.Sleep(kUpdateInterval);
                }
            }

            /// <summary>
            /// Returns without changes if the child, its sim, its workday situation, its monitor or
            /// the window is missing, so the tooltip keeps its last values.
            /// </summary>
            private void UpdateTooltip()
            {
                SimDescription childSimDesc = SimDescription.Find(mSimDescId);
                if (childSimDesc == null)
                {
                    return;
                }

                Sim childSim = childSimDesc.CreatedSim;
                if (childSim == null)
                {
                    return;
                }

                DaycareWorkdaySituation situation = DaycareSituation.GetDaycareSituationForChild(childSim) as
        DaycareWorkdaySituation;
                if (situation == null)
                {
                    return;
                }

                DaycareChildMonitor childMonitor;
                situation.mChildMonitors.TryGetValue(mSimDescId,
                  out childMonitor);
                if (childMonitor == null)
                {
                    return;
                }

                if (mTooltipWindow == null)
                {
                    return;
                }

                Text problemChild =
                  mTooltipWindow.GetChildByID((uint)ControlID.kProblemChildID, true) as Text;
                if (problemChild != null)
                {
                    problemChild.Caption = Daycare.LocalizeDaycareString(childSimDesc.IsFemale,
                      "Tooltip_ProblemChild", childSimDesc);
                    problemChild.Visible = Daycare.IsProblemChildStatic(mSimDescId);
                }

                // String keys follow the pattern prefix + "Mood_" + rating, or prefix + motive +
                // "_" + rating, for example "Tooltip_Toddler_Mood_" followed by the rating name.
                string baseStringKey;
                if (childSimDesc.Toddler)
                {
                    baseStringKey = "Tooltip_Toddler_";
                }
                else
                {
                    baseStringKey = "Tooltip_Child_";
                }

                Text moodText =
                  mTooltipWindow.GetChildByID((uint)ControlID.kMoodRatingID, true) as Text;
                if (moodText != null)
                {
                    Rating moodRating = childMonitor.GetRatingForMood();
                    string moodStringId = baseStringKey + "Mood_" + moodRating;
                    moodText.Caption =
                      Daycare.LocalizeDaycareString(childSimDesc.IsFemale, moodStringId, childSimDesc);
                    moodText.TextColor = RatingTuningUtil.GetRatingColor(moodRating);
                }

                Text worstMotiveText =
                  mTooltipWindow.GetChildByID((uint)ControlID.kMotiveRatingID, true) as Text;
                if (worstMotiveText != null)
                {
                    // CommodityKind.None means no motive is at or below the display threshold, so
                    // a positive message is shown in the Great color.
                    CommodityKind motive =
                        childMonitor.GetLowestBadMotive(Daycare.kTooltipMotiveDisplayRatingAtOrBelow);
                    if (motive == CommodityKind.None)
                    {
                        worstMotiveText.Caption = Daycare.LocalizeDaycareString(childSimDesc.IsFemale,
                          "Tooltip_AllMotivesOk", childSimDesc);
                        worstMotiveText.TextColor = RatingTuningUtil.GetRatingColor(Rating.Great);
                    }
                    else
                    {
                        Rating motiveRating = childMonitor.GetRatingForMotive(motive);
                        string motiveStringId = baseStringKey + motive + "_" +
                          motiveRating;
                        worstMotiveText.Caption = Daycare.LocalizeDaycareString(childSimDesc.IsFemale,
                          motiveStringId, childSimDesc);
                        worstMotiveText.TextColor = RatingTuningUtil.GetRatingColor(motiveRating);
                    }
                }

                // Runs after the captions change, so the fields are resized to fit the new text.
                AutosizeBaseController autosizeController =
                  mTooltipWindow.GetChildByID((uint)ControlID.kAutoSizeController, true) as
                  AutosizeBaseController;
                if (autosizeController != null)
                {
                    autosizeController.AutosizeFields();
                }
            }


        }
    }
}
