/*
 * Holds nested types of the Bartending skill, covering bar venues, the bartender role, bartender
 * performance and drinks. CustomDrinkData saves and loads its fields through a property stream.
 * The Bartender role keeps its sim on the role object's lot and raises its skill to the maximum.
 * BartendingVenueHelper sets daily alarms that open and close every lot of one venue type, send
 * guests out in stages and announce happy hour. LotHelper counts a bartender's bad and good drinks
 * and shows warning, firing or praise notifications. DrinkDescription and Drink describe a drink
 * as a data drink, a custom drink or a mood drink, and Drink reports each mixed drink to its
 * creator's skill.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Metadata;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Skills
{
    public partial class Bartending : Skill
    {
        public partial class CustomDrinkData
        {
            /// <summary>
            /// Writes six fields, each under its own hash key. ImportContent reads the same keys
            /// back, so any key added here needs a matching read there.
            /// </summary>
            public void ExportContent(IPropertyStreamWriter writer)
            {
                writer.WriteString(kHashName, mName);
                writer.WriteInt32(kHashMood, (int)mMood);
                writer.WriteInt32(kHashQuality, (int)mQuality);
                writer.WriteUint64(kHashNamedAfterId, mNamedAfterId);
                writer.WriteString(kHashNamedAfterFullName, mNamedAfterFullName);
                writer.WriteInt32(kHashNumberOfTimesMixed, mNumberOfTimesMixed);
            }

            public void ImportContent(IPropertyStreamReader reader)
            {
                // If the name key is missing, the name falls back to a generated drink name.
                reader.ReadString(kHashName, out mName, GetGeneratedDrinkName());

                int iMood = 0;
                reader.ReadInt32(kHashMood, out iMood, 0);
                // A stored mood that is not a defined DrinkMood value is reset to 0, so a bad save
                // never produces an undefined enum value.
                if (!Enum.IsDefined(typeof(DrinkMood), iMood))
                {
                    iMood = 0;
                }
                mMood = (DrinkMood)iMood;

                // The out parameter overwrites this starting value. Perfect is the real fallback
                // when the key is missing or holds an undefined Quality value.
                int iQuality = (int)Quality.Perfect;
                reader.ReadInt32(kHashQuality, out iQuality, (int)Quality.Perfect);
                if (!Enum.IsDefined(typeof(Quality), iQuality))
                {
                    iQuality = (int)Quality.Perfect;
                }
                mQuality = (Quality)iQuality;

                // If these keys are missing, the fields get 0, an empty string and a mix count of
                // 0.
                reader.ReadUint64(kHashNamedAfterId, out mNamedAfterId, 0);
                reader.ReadString(kHashNamedAfterFullName, out mNamedAfterFullName, string.Empty);
                reader.ReadInt32(kHashNumberOfTimesMixed, out mNumberOfTimesMixed, 0);
            }
        }

        /// <summary>
        /// A role given by a venue object. It keeps the sim on the object's lot and picks a uniform
        /// that matches that lot's venue type.
        /// </summary>
        public class Bartender : Role
        {
            /// <summary>
            /// The venue type the current uniform was built for. UniformKey sets it, and StartRole
            /// compares against it to decide whether the outfit is stale.
            /// </summary>
            private Lot.MetaAutonomyType mOutfitVenueType;

            private Bartender()
            {
            }

            public Bartender(RoleData data, SimDescription s, IRoleGiver roleGiver)
                : base(data, s, roleGiver)
            {
            }

            /// <summary>
            /// Returns true, so the role's sim is reported as protected from story progression.
            /// </summary>
            public override bool IsStoryProgressionProtected
            {
                get
                {
                    return true;
                }
            }
            public override string CareerTitleKey
            {
                get
                {
                    return "Gameplay/Roles/RoleBartender:BartenderCareerTitle";
                }
            }
            public override string TooltipTitleKey
            {
                get
                {
                    return CareerTitleKey;
                }
            }
            /// <summary>
            /// On every simulation pass while the role is active, a sim that has been created but
            /// is off the role object's lot gets the role starting interaction pushed again. This
            /// keeps drawing the sim back to the venue.
            /// </summary>
            public override void SimulateRole(float minPassed)
            {
                if (IsActive)
                {
                    Sim sim = mSim.CreatedSim;
                    if (sim != null && RoleGivingObject != null && sim.LotCurrent != RoleGivingObject.LotCurrent)
                    {
                        RoleGivingObject.PushRoleStartingInteraction(sim);
                    }
                }
            }

            protected override void StartRole()
            {
                // If the role object's lot now has a different venue type than the one the uniform
                // was keyed for, the outfit is invalidated. The next UniformKey call then rebuilds
                // it for the new venue. This check runs before base.StartRole.
                if (RoleGivingObject != null && RoleGivingObject.LotCurrent.GetMetaAutonomyType != mOutfitVenueType)
                {
                    InvalidateOutfit();
                }
                base.StartRole();
                mRoleGivingObject.AddRoleGivingInteraction(mSim.CreatedSim);
                // Adds the Bartending skill if the sim lacks it, then forces it to MaxSkillLevel
                // so a role bartender always mixes at top level.
                Skill skill = mSim.SkillManager.AddElement(SkillNames.Bartending);
                if (skill != null)
                {
                    skill.ForceSkillLevelUp(skill.MaxSkillLevel);
                }
            }

            protected override void EndRole()
            {
                // IsActive is read before base.EndRole runs. The go-home step uses this captured
                // value, not the state after the role has ended.
                bool active = IsActive;
                mRoleGivingObject.RemoveRoleGivingInteraction(mSim.CreatedSim);
                base.EndRole();
                if (active && mSim.CreatedSim != null)
                {
                    Sim.MakeSimGoHome(mSim.CreatedSim, false);
                }
            }

            /// <summary>
            /// Returns the invalid key when there is no sim or role object. Otherwise it records
            /// the lot's venue type in mOutfitVenueType, which is a side effect StartRole depends
            /// on, and looks up the bartender uniform for that type.
            /// </summary>
            protected override ResourceKey UniformKey()
            {
                if (mSim == null || RoleGivingObject == null)
                {
                    return ResourceKey.kInvalidResourceKey;
                }
                mOutfitVenueType = RoleGivingObject.LotCurrent.GetMetaAutonomyType;
                return GetBarUniformKey(mSim, mOutfitVenueType, BarUniform.Bartender);
            }
        }

        /// <summary>
        /// Manages opening and closing for every lot whose meta-autonomy type equals mLotType. All
        /// its alarms are NeverPersisted, so they exist only because this constructor adds them.
        /// </summary>
        public class BartendingVenueHelper : IAlarmOwner
        {
            private Lot.MetaAutonomyType mLotType;
            private BarData mData;
            /// <summary>
            /// Repeating alarm that pushes all guests out after closing. OnClose adds it, OnOpen
            /// removes it, and it removes itself once nothing is left to do.
            /// </summary>
            private AlarmHandle mRemindVenueGuestsToLeave = AlarmHandle.kInvalidHandle;
            /// <summary>
            /// Repeating alarm that sends random NPCs out near closing time. OnBeginStaggeredExit
            /// adds it and OnClose removes it.
            /// </summary>
            private AlarmHandle mRemindVenueNpcGuestsToLeave = AlarmHandle.kInvalidHandle;
            /// <summary>
            /// One-shot alarm that runs OnClose again while a party holds a lot open past closing
            /// time.
            /// </summary>
            private AlarmHandle mExtendedClosingTimeAlarm = AlarmHandle.kInvalidHandle;

            /// <summary>
            /// Daily alarms are added only if the bar has hours. The send-bartender alarm fires
            /// kBartenderStartTimeDelta hours before opening, and staggered exit starts
            /// kStaggeredExitTimeDelta hours before closing. The constructor then brings the lots
            /// into the state the current time calls for. If the clock is inside open hours it
            /// opens them, and if it is also inside the final window it starts the staggered exit.
            /// Otherwise it closes them. For example, with HourClose 2 and a delta of 1, a load at
            /// 1:30 runs both OnOpen and OnBeginStaggeredExit.
            /// </summary>
            public BartendingVenueHelper(Lot.MetaAutonomyType lotType, BarData data)
            {
                mLotType = lotType;
                mData = data;
                if (mData.HasHours())
                {
                    AlarmManager.Global.AddAlarmDay((float)mData.HourOpen - kBartenderStartTimeDelta, DaysOfTheWeek.All, OnSendBartender, "Bar Venue - Send Bartender", AlarmType.NeverPersisted, this);
                    AlarmManager.Global.AddAlarmDay(mData.HourOpen, DaysOfTheWeek.All, OnOpen, "Bar Venue - Open Bar", AlarmType.NeverPersisted, this);
                    AlarmManager.Global.AddAlarmDay(mData.HourClose, DaysOfTheWeek.All, OnClose, "Bar Venue - Close Bar", AlarmType.NeverPersisted, this);
                    AlarmManager.Global.AddAlarmDay((float)mData.HourClose - kStaggeredExitTimeDelta, DaysOfTheWeek.All, OnBeginStaggeredExit, "Bar Venue - Start Staggered Exit", AlarmType.NeverPersisted, this);
                    if (SimClock.IsTimeBetweenTimes(mData.HourOpen, mData.HourClose))
                    {
                        OnOpen();
                        if (SimClock.IsTimeBetweenTimes(mData.HourClose - kStaggeredExitTimeDelta, mData.HourClose))
                        {
                            OnBeginStaggeredExit();
                        }
                    }
                    else
                    {
                        OnClose();
                    }
                }
                // Happy hour only posts notifications at its start and end. These alarms do not
                // touch the lots.
                if (mData.HasHappyHour())
                {
                    AlarmManager.Global.AddAlarmDay(mData.HappyHourStart, DaysOfTheWeek.All, OnHappyHourStart, "Bar Venue - Happy Hour Start", AlarmType.NeverPersisted, this);
                    AlarmManager.Global.AddAlarmDay(mData.HappyHourEnd, DaysOfTheWeek.All, OnHappyHourEnd, "Bar Venue - Happy Hour End", AlarmType.NeverPersisted, this);
                }
            }

            /// <summary>
            /// Starts right away (0 minutes) and repeats every kStaggeredExitTimeInterval minutes
            /// until OnClose removes the handle.
            /// </summary>
            private void OnBeginStaggeredExit()
            {
                mRemindVenueNpcGuestsToLeave = AlarmManager.Global.AddAlarmRepeating(0f, TimeUnit.Minutes, RemindVenueNpcGuestsToLeave, kStaggeredExitTimeInterval, TimeUnit.Minutes, "Bar Venue - Remind NPCs to leave", AlarmType.NeverPersisted, this);
            }

            /// <summary>
            /// On each pass, every NPC not in a conversation on a matching lot gets a
            /// kStaggeredExitChance roll to leave. Guests thin out gradually before closing instead
            /// of all leaving at once. Lots held open by a party are skipped.
            /// </summary>
            private void RemindVenueNpcGuestsToLeave()
            {
                foreach (Lot lot in LotManager.AllLots)
                {
                    if (lot.GetMetaAutonomyType == mLotType && !IsClosingTimeExtended(lot))
                    {
                        foreach (Sim sim in lot.GetSims())
                        {
                            if (sim.IsNPC && sim.Conversation == null && RandomUtil.RandomChance01(kStaggeredExitChance))
                            {
                                MakeSimLeaveVenueIfNecessary(sim, lot);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The alarm keeps running while any matching lot has an extended closing time or any
            /// actor was just sent out. The first pass that finds neither removes the alarm. Unlike
            /// the NPC reminder, it uses GetAllActors with no NPC filter, so selectable sims are
            /// included.
            /// </summary>
            private void RemindVenueGuestsToLeave()
            {
                bool bConcludeAlarm = false;
                foreach (Lot lot in LotManager.AllLots)
                {
                    if (lot.GetMetaAutonomyType == mLotType)
                    {
                        if (IsClosingTimeExtended(lot))
                        {
                            bConcludeAlarm = true;
                        }
                        else
                        {
                            foreach (Sim sim in lot.GetAllActors())
                            {
                                if (MakeSimLeaveVenueIfNecessary(sim, lot))
                                {
                                    bConcludeAlarm = true;
                                }
                            }
                        }
                    }
                }
                if (!bConcludeAlarm)
                {
                    AlarmManager.Global.RemoveAlarm(mRemindVenueGuestsToLeave);
                }
            }

            /// <summary>
            /// Sims in an active bar venue role stay. A sim counts only if IsSimInsideVenue says it
            /// is inside. A non-selectable sim has a kChanceNPCImmediatelyGoesHomeAfterVenueCloses
            /// chance to leave immediately. The return value is whatever MakeSimExitToYard reports.
            /// </summary>
            private static bool MakeSimLeaveVenueIfNecessary(Sim sim, Lot lot)
            {
                if (IsActiveBarVenueRole(sim))
                {
                    return false;
                }
                if (IsSimInsideVenue(sim, lot))
                {
                    bool immediately = (!sim.IsSelectable && RandomUtil.RandomChance(kChanceNPCImmediatelyGoesHomeAfterVenueCloses));
                    return VisitSituation.MakeSimExitToYard(lot, sim, immediately);
                }
                return false;
            }

            /// <summary>
            /// Any sim not outside counts as inside. A sim outside counts as inside only if the lot
            /// has a front door on a different level from the sim. For example, with the door on
            /// level 0, an outdoor sim on level 1 (such as a roof deck) is inside and one on level
            /// 0 is not. With no front door, outdoor sims are never inside.
            /// </summary>
            private static bool IsSimInsideVenue(Sim sim, Lot lot)
            {
                if (!sim.IsOutside)
                {
                    return true;
                }
                Door frontDoor = lot.GetFrontDoor(eFrontDoorType.All);
                if (frontDoor == null)
                {
                    return false;
                }
                if (frontDoor.Level == sim.Level)
                {
                    return false;
                }
                return true;
            }

            private bool IsClosingTimeExtended(Lot lot)
            {
                bool isRequested;
                return IsClosingTimeExtended(lot, out isRequested);
            }

            /// <summary>
            /// Only a started BachelorParty on this lot can extend closing, and the first match
            /// decides the result. isRequested becomes true for that party. The method returns true
            /// only while the clock is between HourOpen and kTimeOfPartyEnd. A party past its end
            /// time therefore gives isRequested true but a return of false, and OnClose uses that
            /// to choose the extended-closing message.
            /// </summary>
            private bool IsClosingTimeExtended(Lot lot, out bool isRequested)
            {
                isRequested = false;
                foreach (BachelorParty party in Situation.GetSituations<BachelorParty>())
                {
                    if (party.Lot == lot && party.Started)
                    {
                        isRequested = true;
                        return SimClock.IsTimeBetweenTimes(mData.HourOpen, kTimeOfPartyEnd);
                    }
                }
                return false;
            }

            /// <summary>
            /// Shuts one lot: lights, music and ambience go off, object caches refresh, the tab
            /// closes, inside guests who are not bar staff have all interactions cancelled, and
            /// velvet ropes get their nightly clean-up. The flag passed in and returned lets
            /// OnClose show at most one notification across all lots, sent to the first selectable
            /// guest found.
            /// </summary>
            private bool Close(Lot lot, bool hasShownTns, string tnsMessage)
            {
                TurnOffAllLightsOnLot(lot);
                TurnOffAllMusicOnLot(lot);
                VenueAmbienceManager ambience = lot.VenueAmbienceManager;
                if (ambience != null)
                {
                    lot.VenueAmbienceManager.StopSounds();
                }
                lot.RefreshObjectCacheUsers();
                CloseTab(lot, true);
                foreach (Sim sim in lot.GetSims())
                {
                    if (!IsActiveBarVenueRole(sim) && IsSimInsideVenue(sim, lot))
                    {
                        sim.InteractionQueue.CancelAllInteractions();
                        if (!hasShownTns && sim.IsSelectable)
                        {
                            hasShownTns = true;
                            ShowBartenderTnsMessage(sim, LocalizeString(tnsMessage), lot);
                        }
                    }
                }
                foreach (IVelvetRopes ropes in lot.GetObjects<IVelvetRopes>())
                {
                    ropes.NightlyCleanUp();
                }
                return hasShownTns;
            }

            /// <summary>
            /// Also serves as the callback for the extended-closing recheck. It clears any pending
            /// recheck first so only one stays queued. Lots not held open are closed. Lots held
            /// open schedule another OnClose.
            /// </summary>
            private void OnClose()
            {
                AlarmManager.Global.RemoveAlarm(mExtendedClosingTimeAlarm);
                mExtendedClosingTimeAlarm = AlarmHandle.kInvalidHandle;
                bool hasShownTns = false;
                foreach (Lot lot in LotManager.AllLots)
                {
                    if (lot.GetMetaAutonomyType == mLotType)
                    {
                        bool isRequested;
                        if (!IsClosingTimeExtended(lot, out isRequested))
                        {
                            string tnsMessage = "VenueClosing";
                            if (isRequested)
                            {
                                tnsMessage = "VenueClosingExtended";
                            }
                            hasShownTns = Close(lot, hasShownTns, tnsMessage);
                        }
                        else
                        {
                            // Tries closing again after kPartyEndCheckInterval minutes. This
                            // repeats until the party no longer holds the lot open.
                            mExtendedClosingTimeAlarm = AlarmManager.Global.AddAlarm(kPartyEndCheckInterval, TimeUnit.Minutes, OnClose, "Venue - Extended Closing Time", AlarmType.NeverPersisted, this);
                        }
                    }
                }
                // Staggered NPC exits end at closing. The general guest reminder is restarted from
                // scratch, running immediately and then every kExitVenueAlarmRepeatTime minutes.
                AlarmManager.Global.RemoveAlarm(mRemindVenueNpcGuestsToLeave);
                mRemindVenueNpcGuestsToLeave = AlarmHandle.kInvalidHandle;
                AlarmManager.Global.RemoveAlarm(mRemindVenueGuestsToLeave);
                mRemindVenueGuestsToLeave = AlarmManager.Global.AddAlarmRepeating(0f, TimeUnit.Minutes, RemindVenueGuestsToLeave, kExitVenueAlarmRepeatTime, TimeUnit.Minutes, "Remind venue guests to leave", AlarmType.NeverPersisted, this);
            }

            /// <summary>
            /// Stops any post-closing guest reminder, then turns on interior lights and venue
            /// objects, starts ambience and refreshes object caches on each matching lot. Music
            /// turned off at closing is not turned back on here.
            /// </summary>
            private void OnOpen()
            {
                AlarmManager.Global.RemoveAlarm(mRemindVenueGuestsToLeave);
                foreach (Lot lot in LotManager.AllLots)
                {
                    if (lot.GetMetaAutonomyType == mLotType)
                    {
                        TurnOnAllLightsOnLot(lot);

                        VenueAmbienceManager ambience = lot.VenueAmbienceManager;
                        if (ambience != null)
                        {
                            ambience.StartSounds();
                        }

                        lot.RefreshObjectCacheUsers();
                    }
                }
            }

            /// <summary>
            /// Only sets RoleManager's static sForceSimulate flag. This alarm fires
            /// kBartenderStartTimeDelta hours before opening.
            /// </summary>
            private void OnSendBartender()
            {
                RoleManager.sForceSimulate = true;
            }

            private void OnHappyHourStart()
            {
                ShowTnsMessage(LocalizeString("VenueHappyHourStart"));
            }

            private void OnHappyHourEnd()
            {
                ShowTnsMessage(LocalizeString("VenueHappyHourEnd"));
            }

            /// <summary>
            /// Shows the message to the first active-household sim found on a matching lot, then
            /// returns. Each call gives at most one notification, and none if no household member
            /// is at a venue.
            /// </summary>
            private void ShowTnsMessage(string tnsText)
            {
                foreach (Lot lot in LotManager.AllLots)
                {
                    if (lot.GetMetaAutonomyType == mLotType)
                    {
                        foreach (Sim sim in Household.ActiveHousehold.Sims)
                        {
                            if (sim.LotCurrent == lot)
                            {
                                ShowBartenderTnsMessage(sim, tnsText, lot);
                                return;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Only lights that are not outside are switched, so exterior lighting is left alone.
            /// Every ITurnOnOffOnVenues object on the lot is turned on.
            /// </summary>
            private static void TurnOnAllLightsOnLot(Lot lot)
            {
                foreach (LightGameObject obj in Queries.GetObjects<LightGameObject>(lot))
                {
                    if (!obj.IsOutside)
                    {
                        obj.SwitchLight(true, false);
                    }
                }
                foreach (ITurnOnOffOnVenues venue in Queries.GetObjects<ITurnOnOffOnVenues>(lot))
                {
                    venue.TurnOn();
                }
            }

            /// <summary>
            /// Mirror of TurnOnAllLightsOnLot: interior lights and every ITurnOnOffOnVenues object
            /// are turned off.
            /// </summary>
            private static void TurnOffAllLightsOnLot(Lot lot)
            {
                foreach (LightGameObject obj in Queries.GetObjects<LightGameObject>(lot))
                {
                    if (!obj.IsOutside)
                    {
                        obj.SwitchLight(false, false);
                    }
                }
                foreach (ITurnOnOffOnVenues venue in Queries.GetObjects<ITurnOnOffOnVenues>(lot))
                {
                    venue.TurnOff();
                }
            }

            /// <summary>
            /// Turns off every IDisturbingElectronicObject on the lot at closing.
            /// </summary>
            private static void TurnOffAllMusicOnLot(Lot lot)
            {
                foreach (IDisturbingElectronicObject obj in Queries.GetObjects<IDisturbingElectronicObject>(lot))
                {
                    obj.TurnOff();
                }
            }
        }

        /// <summary>
        /// Persisted per-lot record of a bartender's performance. It decides when to warn, fire or
        /// praise, and records when bartending work becomes available again after a firing.
        /// </summary>
        [Persistable]
        public class LotHelper
        {
            /// <summary>
            /// Weighted count of bad or unserved drinks. One bad drink can add more than 1 when the
            /// customer is demanding (see IncreaseFailCount).
            /// </summary>
            private int mNumberOfDrinksBelowThreshold;
            private int mNumberOfDrinksAboveThreshold;
            /// <summary>
            /// Makes sure the warning shows only once per counting cycle. It is cleared when the
            /// bartender is fired.
            /// </summary>
            private bool mHasShowedWarningTns;
            /// <summary>
            /// Set at firing to the current time plus kWorkAsBartenderBanishmentPeriod hours. It is
            /// exposed through TimeWhenWorkIsAvailable.
            /// </summary>
            private DateAndTime mTimeWhenWorkIsAvailable;

            public DateAndTime TimeWhenWorkIsAvailable
            {
                get
                {
                    return mTimeWhenWorkIsAvailable;
                }
            }

            public LotHelper()
            {
            }

            /// <summary>
            /// The customer's traits and fame set the penalty. A celebrity level at or above
            /// kFailureDrinkInfractionCelebrityLevel, or any trait in
            /// kFailureDrinkInfractionTraits, replaces the usual 1 with RandomUtil.GetInt(1,
            /// kFailureDrinkInfractionCount).
            /// </summary>
            private void IncreaseFailCount(Sim actor)
            {
                int failmod = 1;
                if ((long)actor.SimDescription.CelebrityLevel >= kFailureDrinkInfractionCelebrityLevel || actor.TraitManager.HasAnyElement(kFailureDrinkInfractionTraits))
                {
                    failmod = RandomUtil.GetInt(1, kFailureDrinkInfractionCount);
                }
                mNumberOfDrinksBelowThreshold += failmod;
            }

            /// <summary>
            /// A drink that was never served counts as a bad drink for that customer, then the
            /// notification thresholds are checked.
            /// </summary>
            public void OnBartenderFailedToServeSim(Sim customer, Sim actor, Sim roleBartender)
            {
                IncreaseFailCount(customer);
                ShowTnsIfNecessary(actor, roleBartender);
            }

            /// <summary>
            /// The two checks are independent. Below QualityMinimum, the drink is unacceptable and
            /// adds to the fail count. Above QualityMaximum, it adds 1 to the good count. Quality
            /// within the range counts toward neither.
            /// </summary>
            public void OnBartenderMadeDrink(Sim customer, Sim actor, Sim roleBartender, Quality adjustedQuality, BarData data, out bool isAcceptableDrink)
            {
                isAcceptableDrink = true;
                if (QualityHelper.ComparesTo(adjustedQuality, data.QualityMinimum, QualityComparison.Worse))
                {
                    isAcceptableDrink = false;
                    IncreaseFailCount(customer);
                }
                if (QualityHelper.ComparesTo(adjustedQuality, data.QualityMaximum, QualityComparison.Better))
                {
                    mNumberOfDrinksAboveThreshold++;
                }
                ShowTnsIfNecessary(actor, roleBartender);
            }

            /// <summary>
            /// The localization key is built from a base name plus suffixes. The sender starts as
            /// the role bartender. An owner adds "Owner", and a residential lot swaps the sender
            /// and adds "Residential", for example "BartenderFiringTnsOwnerResidential". Only one
            /// branch runs, in priority order: firing, then the one-time warning, then praise.
            /// Firing resets the bad count and warning flag but keeps the good count. Praise resets
            /// only the good count.
            /// </summary>
            private void ShowTnsIfNecessary(Sim actor, Sim roleBartender)
            {
                ObjectGuid sender = ObjectGuid.InvalidObjectGuid;
                if (roleBartender != null)
                {
                    sender = roleBartender.ObjectId;
                }
                string extension = string.Empty;
                if (IsOwner(actor, actor.LotCurrent))
                {
                    extension = "Owner";
                }
                if (actor.LotCurrent.IsResidentialLot)
                {
                    sender = GetTnsSpeakerForResidentialLot(actor);
                    extension = extension + "Residential";
                }
                if (mNumberOfDrinksBelowThreshold >= kWorkAsBartenderBadDrinkThreshold)
                {
                    actor.ShowTNSAndPlayStingIfSelectable(LocalizeString(actor.IsFemale, "BartenderFiringTns" + extension, new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive, sender, actor.ObjectId, "sting_bartending_booted");
                    mNumberOfDrinksBelowThreshold = 0;
                    mHasShowedWarningTns = false;
                    mTimeWhenWorkIsAvailable = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, kWorkAsBartenderBanishmentPeriod);
                }
                else if (mNumberOfDrinksBelowThreshold >= kWorkAsBartenderBadDrinkWarningThreshold && !mHasShowedWarningTns)
                {
                    actor.ShowTNSIfSelectable(LocalizeString(actor.IsFemale, "BartenderWarningTns" + extension, new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive, sender, actor.ObjectId);
                    mHasShowedWarningTns = true;
                }
                else if (mNumberOfDrinksAboveThreshold >= kWorkAsBartenderGoodDrinkThreshold)
                {
                    actor.ShowTNSIfSelectable(LocalizeString(actor.IsFemale, "BartenderGoodTns" + extension, new object[0]), StyledNotification.NotificationStyle.kGameMessagePositive, sender, actor.ObjectId);
                    mNumberOfDrinksAboveThreshold = 0;
                }
            }
        }

        /// <summary>
        /// Persisted handler that forwards a state machine event to the glass's OnPoured, so the
        /// fill effect runs when the animation signals the pour.
        /// </summary>
        [Persistable]
        private class CreateFillVisualEffectForGlassHelper
        {
            private IGlassProfessional mGlass;

            private CreateFillVisualEffectForGlassHelper()
            {
            }

            public CreateFillVisualEffectForGlassHelper(IGlassProfessional glass)
            {
                mGlass = glass;
            }

            public void Handler(StateMachineClient smc, IEvent evt)
            {
                mGlass.OnPoured();
            }
        }

        /// <summary>
        /// Describes a drink in one of three ways, chosen by which constructor is used: by mood, by
        /// custom data, or by data key. The fields for the other two ways keep their defaults.
        /// </summary>
        [Persistable]
        public class DrinkDescription
        {
            private DrinkMood mMood;
            private CustomDrinkData mCustomDrinkData;
            private string mDrinkDataKey;

            public DrinkMood Mood
            {
                get
                {
                    return mMood;
                }
            }

            public CustomDrinkData CustomDrinkData
            {
                get
                {
                    return mCustomDrinkData;
                }
            }

            /// <summary>
            /// Looks the data up by key on each access. Nothing is cached.
            /// </summary>
            public DrinkData Data
            {
                get
                {
                    return GetDrinkData(mDrinkDataKey);
                }
            }
            public bool IsDataDrink
            {
                get
                {
                    return !string.IsNullOrEmpty(mDrinkDataKey);
                }
            }
            public bool IsUniqueDrink
            {
                get
                {
                    return mCustomDrinkData != null;
                }
            }

            public bool IsMoodDrink
            {
                get
                {
                    return mMood != DrinkMood.None;
                }
            }

            /// <summary>
            /// Only a custom drink can be a resort drink.
            /// </summary>
            public bool IsResortDrink
            {
                get
                {
                    return mCustomDrinkData != null && mCustomDrinkData.IsResortDrink;
                }
            }

            private DrinkDescription()
            {
            }

            public DrinkDescription(DrinkMood mood)
            {
                mMood = mood;
            }

            public DrinkDescription(CustomDrinkData customDrinkData)
            {
                mCustomDrinkData = customDrinkData;
            }

            public DrinkDescription(string drinkDataKey)
            {
                mDrinkDataKey = drinkDataKey;
            }

            /// <summary>
            /// Name precedence: the custom drink's name first, then the data drink's localized name
            /// if its lookup succeeds, and otherwise the singular mood name. The mood name is also
            /// the fallback when a data key finds no data.
            /// </summary>
            public string GetLocalizedName()
            {
                if (mCustomDrinkData != null)
                {
                    return mCustomDrinkData.Name;
                }
                if (!string.IsNullOrEmpty(mDrinkDataKey))
                {
                    DrinkData data = GetDrinkData(mDrinkDataKey);
                    if (data != null)
                    {
                        return data.GetLocalizedName();
                    }
                }
                return GetLocalizedMoodNameSingular(mMood);
            }
        }

        [Persistable]
        public partial class Drink
        {
            /// <summary>
            /// Only one of mDataKey and mCustomData is set, depending on which constructor built
            /// the drink. A mood drink has neither.
            /// </summary>
            private string mDataKey;
            private CustomDrinkData mCustomData;
            private Quality mQuality;
            private ulong mCreatorId;
            private DrinkMood mMood;
            private DrinkColor mColor;
            private DrinkPick mPick;
            private bool mHasMoodBoost;
            private List<Ingredient> mIngredients;

            public string DataKey
            {
                get
                {
                    return mDataKey;
                }
            }

            public Quality Quality
            {
                get
                {
                    return mQuality;
                }
            }

            public ulong CreatorId
            {
                get
                {
                    return mCreatorId;
                }
            }

            public DrinkMood Mood
            {
                get
                {
                    return mMood;
                }
            }

            public DrinkColor Color
            {
                get
                {
                    return mColor;
                }
            }

            public DrinkPick Pick
            {
                get
                {
                    return mPick;
                }
            }

            /// <summary>
            /// Only data drinks carry buffs. Other drinks return a new empty list each time.
            /// </summary>
            public IEnumerable<BuffNames> Buffs
            {
                get
                {
                    if (IsDataDrink)
                    {
                        return GetDrinkData(mDataKey).Buffs;
                    }
                    return new List<BuffNames>();
                }
            }

            public bool HasMoodBoost
            {
                get
                {
                    return mHasMoodBoost;
                }
            }

            public bool IsDataDrink
            {
                get
                {
                    return !string.IsNullOrEmpty(mDataKey);
                }
            }

            public bool IsUniqueDrink
            {
                get
                {
                    return mCustomData != null;
                }
            }

            /// <summary>
            /// Returns a read-only wrapper over the same list, not a copy.
            /// </summary>
            public IEnumerable<Ingredient> Ingredients
            {
                get
                {
                    return mIngredients.AsReadOnly();
                }
            }

            /// <summary>
            /// Builds a mood drink with DrinkMood.None, no creator and an empty ingredient list.
            /// OnMixed is not called.
            /// </summary>
            public Drink() : this(null, DrinkMood.None, new List<Ingredient>())
            {
            }

            /// <summary>
            /// Shared base for every other constructor. The drink keeps the caller's ingredient
            /// list itself, and Dispose destroys those ingredients. The creator id and mood boost
            /// are set only when a creator is given, and the boost only if that creator's skill
            /// shows LifetimeOpportunityMoodDrinksCompleted.
            /// </summary>
            private Drink(Sim creator, List<Ingredient> ingredients)
            {
                mIngredients = ingredients;
                if (creator != null)
                {
                    mCreatorId = creator.SimDescription.SimDescriptionId;
                    Bartending skill = creator.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
                    if (skill != null && skill.LifetimeOpportunityMoodDrinksCompleted)
                    {
                        mHasMoodBoost = true;
                    }
                }
            }

            /// <summary>
            /// Stores data.Name as the key. Later lookups, such as Buffs and CreateVisualEffect, go
            /// back through GetDrinkData with it.
            /// </summary>
            private Drink(Sim creator, DrinkData data, List<Ingredient> ingredients) : this(creator, ingredients)
            {
                mDataKey = data.Name;
                mMood = data.Mood;
                mQuality = GetQualityForDrink(creator, data, ingredients);
                mColor = data.Color;
                mPick = data.Pick;
            }

            private Drink(Sim creator, CustomDrinkData data, List<Ingredient> ingredients) : this(creator, ingredients)
            {
                mCustomData = data;
                mMood = data.Mood;
                mQuality = GetQualityForDrink(creator, data, ingredients);
                mColor = data.Color;
                mPick = data.Pick;
            }

            private Drink(Sim creator, DrinkMood mood, List<Ingredient> ingredients) : this(creator, ingredients)
            {
                mMood = mood;
                mQuality = GetQualityForDrink(creator, mood, ingredients);
                mColor = GetColorForMood(mood);
                mPick = GetPickForMood(mood);
            }

            /// <summary>
            /// Each Create builds the drink and then reports it to the creator's skill through
            /// OnMixed. The mood overload reports only when countForSkillJournal is true.
            /// </summary>
            public static Drink Create(Sim creator, DrinkData data, List<Ingredient> ingredients)
            {
                Drink drink = new Drink(creator, data, ingredients);
                OnMixed(creator, drink);
                return drink;
            }

            public static Drink Create(Sim creator, CustomDrinkData data, List<Ingredient> ingredients)
            {
                Drink drink = new Drink(creator, data, ingredients);
                OnMixed(creator, drink);
                return drink;
            }

            public static Drink Create(Sim creator, DrinkMood mood, List<Ingredient> ingredients, bool countForSkillJournal)
            {
                Drink drink = new Drink(creator, mood, ingredients);
                if (countForSkillJournal)
                {
                    OnMixed(creator, drink);
                }
                return drink;
            }

            /// <summary>
            /// Returns an effect only for a data drink whose data names one. Every other case
            /// returns null, so callers must handle null.
            /// </summary>
            public VisualEffect CreateVisualEffect()
            {
                if (IsDataDrink)
                {
                    DrinkData data = GetDrinkData(mDataKey);
                    if (data != null && !string.IsNullOrEmpty(data.VisualEffectName))
                    {
                        return VisualEffect.Create(data.VisualEffectName);
                    }
                }
                return null;
            }

            /// <summary>
            /// Does nothing when there is no creator or the creator has no Bartending skill.
            /// </summary>
            private static void OnMixed(Sim creator, Drink drink)
            {
                if (creator != null)
                {
                    Bartending skill = creator.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
                    if (skill != null)
                    {
                        skill.OnMixedDrink(drink);
                    }
                }
            }

            /// <summary>
            /// Destroys every ingredient object the drink holds.
            /// </summary>
            public void Dispose()
            {
                foreach (Ingredient ingredient in mIngredients)
                {
                    ingredient.Destroy();
                }
            }
        }
    }
}
