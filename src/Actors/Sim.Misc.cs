/*
 * Gathers assorted per-sim services on the partial Sim class: a bit-flag set and a censor mode
 * kept in fields, a self-renewing opportunity phone-call alarm, XML export of the character and
 * its skills, pet reactions and flea spreading, builders for teleport and ask interactions, and
 * static helpers that sweep the visible sims or lock route portals. Most methods are separate
 * entry points called by other game systems. The state they share is mSimFlags, mCensor,
 * mEyeCandy, OpportunitiesAlarmHandle and the static home count. The opportunity methods form a
 * loop: ScheduleOpportunityCall sets an alarm, the alarm runs PlaceOpportunityCall, and that call
 * schedules the next alarm.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Actors
{
    // Flags, censoring, opportunity calls, pets at doors, whole-town reactions and the other
    // odd jobs the game asks of a sim.
    public partial class Sim
    {
        /// <summary>
        /// Bit set read by FlagIsSet and written by FlagSet; OnPortalPathPlan checks the
        /// IgnoreDoorLocks bit in it.
        /// </summary>
        private SimFlags mSimFlags;
        /// <summary>
        /// Starts at None; only EnableCensor and AutoEnableCensor change it.
        /// </summary>
        private CensorType mCensor = CensorType.None;
        /// <summary>
        /// Holds the count from the last CalculateNumSimsAtHomeOrGoingHome run and is shared by all
        /// sims; it is 0 until that runs and does not change between runs.
        /// </summary>
        private static int sCachedNumSimsAtHomeOrGoingHome;

        public bool FlagIsSet(SimFlags flag)
        {
            // True when any bit of flag is set, not all of them: with mSimFlags 0b0100 and flag
            // 0b0110 the mask is 0b0100, so the result is true.
            return (mSimFlags & flag) != 0;
        }

        public void FlagSet(SimFlags flag, bool value)
        {
            // Setting ORs the bits in and clearing masks them out, so other flags are untouched
            // and repeating either call changes nothing.
            if (value)
            {
                mSimFlags |= flag;
            }
            else
            {
                mSimFlags &= ~flag;
            }
        }

        public CensorType GetCensorType
        {
            get { return mCensor; }
        }

        public void EnableCensor(CensorType type)
        {
            mCensor = type;
        }

        public void AutoEnableCensor()
        {
            // Any category but naked clears the censor, including one set earlier through
            // EnableCensor.
            mCensor = mCurrentOutfitCategory == OutfitCategories.Naked ? CensorType.FullBody : CensorType.None;
        }

        public static bool AllowedToDoTwoStoryAnimations(Sim sim)
        {
            // A null sim gives false rather than throwing; pets, children and visibly pregnant
            // sims are refused.
            return sim != null && sim.IsHuman && sim.SimDescription.TeenOrAbove && !sim.SimDescription.IsVisuallyPregnant;
        }

        public bool IsMixologist()
        {
            // A missing skill manager and an unlearned Bartending skill both count as not a
            // mixologist; level 1 is enough.
            Bartending skill = SkillManager != null ? SkillManager.GetSkill<Bartending>(SkillNames.Bartending) : null;
            return skill != null && skill.SkillLevel >= 1;
        }

        public Dictionary<string, ReadBookData> ReadBookDataList
        {
            get { return mSimDescription.ReadBookDataList; }
        }

        public static int GetCachedNumSimsAtHomeOrGoingHome
        {
            get { return sCachedNumSimsAtHomeOrGoingHome; }
        }

        // Counts the sims that are home or on their way, for story progression's pacing.
        public static void CalculateNumSimsAtHomeOrGoingHome()
        {
            int count = 0;
            foreach (Sim sim in VisibleActors)
            {
                // A sim counts once even when it is both home and has GoHome queued; a sim with no
                // interaction queue counts only if it is already home.
                if (sim.IsAtHome || (sim.InteractionQueue != null && sim.InteractionQueue.HasInteractionOfType(GoHome.Singleton)))
                {
                    count++;
                }
            }
            sCachedNumSimsAtHomeOrGoingHome = count;
        }

        // Opportunity calls come by phone at a random time of day, today or tomorrow, as the careers' and celebrities' do.
        public void ScheduleOpportunityCall()
        {
            // Removes any alarm still pending, so each sim tracks at most one opportunity alarm.
            if (OpportunitiesAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(OpportunitiesAlarmHandle);
            }
            float minutes = OpportunityManager.GetMinutesFromNowToPlaceOpportunityCall(RandomUtil.GetInt(0, 1));
            // The handle is kept so the next schedule can remove this alarm and
            // PlaceOpportunityCall can clear it when it fires.
            OpportunitiesAlarmHandle = AddAlarm(minutes, TimeUnit.Minutes, PlaceOpportunityCall, "Opportunity call", AlarmType.AlwaysPersisted);
        }

        /// <summary>
        /// Same replacement as ScheduleOpportunityCall, but at a fixed 60 minutes instead of a
        /// random time.
        /// </summary>
        public void DEBUG_ScheduleOpportunityCallForOneHourFromNow()
        {
            if (OpportunitiesAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(OpportunitiesAlarmHandle);
            }
            OpportunitiesAlarmHandle = AddAlarm(60f, TimeUnit.Minutes, PlaceOpportunityCall, "Opportunity call", AlarmType.AlwaysPersisted);
        }

        public void PlaceOpportunityCall()
        {
            // The alarm that ran this has fired, so its handle is cleared first;
            // ScheduleOpportunityCall then finds no live alarm to remove.
            OpportunitiesAlarmHandle = AlarmHandle.kInvalidHandle;
            // Returning here skips the reschedule at the end, so a sim that is not selectable or
            // lacks an opportunity manager stops getting calls until something schedules one
            // again.
            if (!IsSelectable || mOpportunityManager == null)
            {
                return;
            }
            // Sims with an occupation get career opportunities; all others get skill
            // opportunities.
            OpportunityCategory category = Occupation != null ? OpportunityCategory.Career : OpportunityCategory.Skill;
            // No call is placed while the sim already holds an opportunity of that category or the
            // manager forbids a call, but the alarm is still renewed below.
            if (!HasOpportunity(category) && OpportunityManager.IsAllowedToPlaceOpportunityPhoneCall(category))
            {
                // The empty list excludes no opportunity names from the random pick.
                Opportunity opportunity = OpportunityManager.GetRandomOpportunityForSim(this, OpportunityAvailability.Phone, new List<OpportunityNames>(), category);
                if (opportunity != null)
                {
                    PhoneService.PlaceCall(new OpportunityCall(this, opportunity.Guid), OpportunityManager.PhoneCallTimeout);
                }
            }
            // Renews the alarm whether or not a call went out, which keeps the loop running.
            ScheduleOpportunityCall();
        }

        public void CharacterExport(CustomXmlWriter writer)
        {
            // Writes one Character element with attributes taken from the sim; a sim with no
            // household gets an empty Household value.
            writer.WriteStartElement("Character", new CustomXmlAttribute[]
            {
                new CustomXmlAttribute("Name", FullName),
                new CustomXmlAttribute("Age", mSimDescription.Age.ToString()),
                new CustomXmlAttribute("Gender", mSimDescription.Gender.ToString()),
                new CustomXmlAttribute("Household", Household != null ? Household.Name : string.Empty)
            });
            if (TraitManager != null)
            {
                // Each trait becomes a Trait child element whose text is its Guid, written before
                // the element is closed below.
                foreach (Trait trait in TraitManager.List)
                {
                    writer.WriteElementString("Trait", trait.Guid.ToString());
                }
            }
            // Closes Character, so the writer ends at the same depth it started at.
            writer.WriteEndElement();
        }

        public void DnPExport(CustomXmlWriter writer)
        {
            // With no skill manager, nothing is written.
            if (SkillManager != null)
            {
                SkillManager.DnPExport(writer);
            }
        }

        public void CheckForPetSpreadingFleas(Sim other)
        {
            if (other == null || mBuffManager == null)
            {
                return;
            }
            // The buff depends on what the other sim is: the pet flea buff for pets, the human
            // flea buff for humans.
            BuffNames fleas = other.IsPet ? BuffNames.GotFleasPet : BuffNames.GotFleasHuman;
            // This sim can spread fleas if it carries either buff.
            bool hasFleas = mBuffManager.HasElement(BuffNames.GotFleasPet) || mBuffManager.HasElement(BuffNames.GotFleasHuman);
            // The 25% roll comes last, so it is drawn only when a transfer is possible and the
            // other sim lacks that buff; each call makes a fresh roll.
            if (hasFleas && !other.BuffManager.HasElement(fleas) && RandomUtil.RandomChance01(0.25f))
            {
                other.BuffManager.AddElement(fleas, Origin.FromFleasOnPet);
            }
        }

        public InteractionInstance CreateTeleportInstanceToPosition(Vector3 position, Callback onCompleted, Callback onFailed)
        {
            // Builds a high-priority instance with the sim as actor and the terrain as target,
            // carrying both callbacks, but does not queue it; the caller must add it to a queue.
            Terrain.TeleportMeHere teleport = Terrain.TeleportMeHere.Singleton.CreateInstanceWithCallbacks(Terrain.Singleton, this, new InteractionPriority(InteractionPriorityLevel.High), false, false, null, onCompleted, onFailed) as Terrain.TeleportMeHere;
            if (teleport != null)
            {
                // If the cast fails, null is returned and no destination is reserved.
                teleport.SetAndReserveDestination(position);
            }
            return teleport;
        }

        public InteractionInstance CreateTeleportInstanceToPositionOnLot(Lot lot, Callback onCompleted, Callback onFailed)
        {
            Vector3 position;
            // Falls back to the lot's entry point when no routable spot near the front door is
            // found.
            if (!FindRoutablePointInsideNearFrontDoor(lot, out position))
            {
                position = lot.EntryPoint();
            }
            return CreateTeleportInstanceToPosition(position, onCompleted, onFailed);
        }

        public void PushGetStruckByLightning()
        {
            // The sim is both actor and target, and the interaction goes in at high priority.
            InteractionQueue.AddNext(BuffLightningMagnet.Lightning.Singleton.CreateInstance(this, this, new InteractionPriority(InteractionPriorityLevel.High), false, false));
        }

        public void PetReactToDoorbell(GameObject door)
        {
            // Only dogs allowed to react at autonomy level One bark; other pets never bark here,
            // and the door argument plays no part.
            if (IsADogSpecies && CanReact(AutonomyLevel.One))
            {
                InteractionQueue.Add(DogBark.Singleton.CreateInstance(this, this, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true));
            }
        }

        public void PlayPetDoorReact(GameObject door)
        {
            if (IsPet && door != null)
            {
                // Turns to face the door before reacting; dogs look excited, other pets shocked,
                // and humans or a null door do nothing.
                RouteTurnToFace(door.Position);
                PlayReaction(IsADogSpecies ? ReactionTypes.Excited : ReactionTypes.Shocked, door, ReactionSpeed.Immediate);
            }
        }

        // A pet coming home greets the household members it finds on the lot.
        public void RunPetGreetBehavior(bool onlyActiveHousehold, bool routeToGreet)
        {
            if (!IsPet || LotCurrent == null)
            {
                return;
            }
            foreach (Sim sim in LotCurrent.GetSims())
            {
                // Skips itself, non-humans and sims of other households; onlyActiveHousehold
                // further limits it to members of the active household.
                if (sim == this || !sim.IsHuman || (onlyActiveHousehold && !sim.IsInActiveHousehold) || sim.Household != Household)
                {
                    continue;
                }
                if (routeToGreet)
                {
                    // Routes to within 1.5 of the sim only when routeToGreet asks for it.
                    RouteToDynamicObjectRadius(sim, 1.5f);
                }
                PlayReaction(ReactionTypes.Excited, sim, ReactionSpeed.NowOrLater);
                // Returns after the first qualifying sim, so at most one sim is greeted per call.
                return;
            }
        }

        /// <summary>
        /// Non-null while the eye candy effect runs for this sim; TryStartEyeCandy and
        /// TryStopEyeCandy keep at most one instance.
        /// </summary>
        private TraitFunctions.EyeCandy mEyeCandy;

        public void TryStartEyeCandy()
        {
            // Does nothing when an instance already exists or the sim lacks the trait, so repeated
            // calls do not stack.
            if (mEyeCandy == null && HasTrait(TraitNames.EyeCandy))
            {
                mEyeCandy = new TraitFunctions.EyeCandy(this);
            }
        }

        public void TryStopEyeCandy()
        {
            if (mEyeCandy != null)
            {
                // Disposes the effect before clearing the field, so a later TryStartEyeCandy can
                // make a fresh one.
                mEyeCandy.Dispose();
                mEyeCandy = null;
            }
        }

        public void TrySinging()
        {
            // Only an awake human in the singer career qualifies, and a 10% roll on each call
            // decides whether it sings.
            if (IsHuman && !IsSleeping && Occupation is Sims3.Gameplay.ActiveCareer.ActiveCareers.SingerCareer && RandomUtil.RandomChance01(0.1f))
            {
                PlayReaction(ReactionTypes.Sing, ReactionSpeed.NowOrLater);
            }
        }

        // Sims newly living together know each other: relationships start at roommate liking.
        public void UpdateMergedHouseholdRelationships()
        {
            if (Household == null)
            {
                return;
            }
            foreach (SimDescription member in Household.AllSimDescriptions)
            {
                // The sim's own description is skipped, so it gets no relationship with itself.
                if (member == mSimDescription)
                {
                    continue;
                }
                Relationship r = Relationship.Get(mSimDescription, member, true);
                // Liking is only raised to the roommate value and never lowered: if that value
                // were 20, a liking of 5 would become 20 and 35 would stay 35.
                if (r != null && r.LTR.Liking < InitialLikingValueForRoomies)
                {
                    r.LTR.SetLiking(InitialLikingValueForRoomies);
                }
            }
        }

        public void UpdateVisibleLotsForActiveHousehold(Lot lot)
        {
            // Only sims in the active household change lot visibility.
            if (!IsInActiveHousehold)
            {
                return;
            }
            if (LotHome != null)
            {
                // The home lot is always shown; the given lot is then updated unless it is null or
                // the home lot.
                LotHome.SetVisibility(true, false);
            }
            if (lot != null && lot != LotHome)
            {
                lot.UpdateVisibility();
            }
        }

        public static Sim MakeRandomSim(Vector3 position, CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            // If Genetics returns no description, null comes back before anything is added to a
            // household.
            SimDescription description = Genetics.MakeSim(age, gender, GameUtils.GetCurrentWorld(), uint.MaxValue);
            if (description == null)
            {
                return null;
            }
            // The new description joins the NPC household before it is placed in the world at
            // position.
            Household.NpcHousehold.Add(description);
            return description.Instantiate(position);
        }

        public static void MakeAllSimsReactToPrecipitation(float timeout)
        {
            MakeAllSimsReactOutside(ReactionTypes.Shiver, timeout);
        }

        public static void MakeAllSimsReactToRainbow(float timeout)
        {
            MakeAllSimsReactOutside(ReactionTypes.Awe, timeout);
        }

        private static void MakeAllSimsReactOutside(ReactionTypes reaction, float timeout)
        {
            // Iterates a copy of VisibleActors, so reactions started inside the loop run over a
            // fixed list.
            foreach (Sim sim in new List<Sim>(VisibleActors))
            {
                // Only humans who are outside and may react at autonomy level One react; timeout
                // is passed through to PlayReaction.
                if (sim.IsOutside && sim.IsHuman && sim.CanReact(AutonomyLevel.One))
                {
                    sim.PlayReaction(reaction, new InteractionPriority(InteractionPriorityLevel.Autonomous), null, string.Empty, ResourceKey.kInvalidResourceKey, ThoughtBalloons.ThoughtBalloonAxis.kNeutral, ReactionSpeed.NowOrLater, null, null, false, timeout);
                }
            }
        }

        // Portals into rooms a sim may not enter are locked for its route plans.
        public static void OnPortalPathPlan(PortalPlanEventArgs args)
        {
            // A null args or actor, a missing lot, or the IgnoreDoorLocks flag leaves the portal
            // as it is.
            Sim sim = args != null ? args.Actor : null;
            if (sim == null || args.Lot == null || sim.FlagIsSet(SimFlags.IgnoreDoorLocks))
            {
                return;
            }
            if (!sim.IsAllowedInRoom(args.Lot.LotId, args.RoomTo))
            {
                // This only ever locks; a portal that another handler locked is never unlocked
                // here.
                args.Locked = true;
            }
        }

        public static bool SignAutographTest(Sim celebrity, AutographType type)
        {
            // A null celebrity, a missing celebrity manager, level 0 or a sleeping celebrity gives
            // false; the autograph type does not change the result.
            return celebrity != null && celebrity.CelebrityManager != null && celebrity.CelebrityManager.Level > 0 && !celebrity.IsSleeping;
        }

        public static AskForAutograph PushAskForAutograph(Sim fan, Sim celebrity, AutographType type, InteractionPriority priority, AskForAutographState state)
        {
            // Uses the interaction's default wait time.
            return PushAskForAutograph(fan, celebrity, type, priority, state, AskForAutograph.kTimeToWaitForAutographer);
        }

        public static AskForAutograph PushAskForAutograph(Sim fan, Sim celebrity, AutographType type, InteractionPriority priority, AskForAutographState state, float timeRemaining)
        {
            // The celebrity is the target and the fan the actor, and the instance goes on the
            // fan's queue.
            AskForAutograph ask = AskForAutograph.Singleton.CreateInstance(celebrity, fan, priority, true, true) as AskForAutograph;
            if (ask == null)
            {
                // A failed cast queues nothing and returns null.
                return null;
            }
            ask.Type = type;
            ask.State = state;
            ask.TimeRemaining = timeRemaining;
            fan.InteractionQueue.Add(ask);
            return ask;
        }

        public static AskForVaccination PushAskForVaccination(Sim sim, Sim vaccinator, InteractionPriority priority, AskForVaccinationState state)
        {
            // Uses the vaccination wait time by default; the diagnosis overloads below share that
            // default.
            return PushAskForVaccination(sim, vaccinator, priority, state, AskForVaccination.kTimeToWaitForVaccinator);
        }

        public static AskForVaccination PushAskForVaccination(Sim sim, Sim vaccinator, InteractionPriority priority, AskForVaccinationState state, float timeRemaining)
        {
            return PushAsk(AskForVaccination.Singleton, sim, vaccinator, priority, state, timeRemaining);
        }

        public static AskForDiagnosis PushAskForDiagnosis(Sim sim, Sim vaccinator, InteractionPriority priority, AskForVaccinationState state)
        {
            return PushAskForDiagnosis(sim, vaccinator, priority, state, AskForVaccination.kTimeToWaitForVaccinator);
        }

        public static AskForDiagnosis PushAskForDiagnosis(Sim sim, Sim vaccinator, InteractionPriority priority, AskForVaccinationState state, float timeRemaining)
        {
            // Shares PushAsk with vaccination, and the queued instance is then cast to
            // AskForDiagnosis.
            return PushAsk(AskForDiagnosis.DiagnosisSingleton, sim, vaccinator, priority, state, timeRemaining) as AskForDiagnosis;
        }

        private static AskForVaccination PushAsk(InteractionDefinition definition, Sim sim, Sim vaccinator, InteractionPriority priority, AskForVaccinationState state, float timeRemaining)
        {
            // The vaccinator is the target and the sim the actor; an instance that is not an
            // AskForVaccination returns null and is not queued.
            AskForVaccination ask = definition.CreateInstance(vaccinator, sim, priority, true, true) as AskForVaccination;
            if (ask == null)
            {
                return null;
            }
            // State and timeout are set before the instance is queued, so it starts with them.
            ask.State = state;
            ask.TimeRemaining = timeRemaining;
            sim.InteractionQueue.Add(ask);
            return ask;
        }
    }
}
