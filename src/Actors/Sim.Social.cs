/*
 * Gives a sim its social side: pushing socials, forming and running group talk, tracking the lots
 * it has been greeted on and the rooms it may enter there, curfew supervision, sight checks, and
 * reactions to ghosts, humans and celebrities. Group talk rests on one List<Sim> shared by
 * reference among all members. RegisterGroupTalk joins or creates that list, DoGroupTalk writes
 * speaker fields on every member, and UnregisterGroupTalk removes the sim and clears references to
 * it. Greeting a lot or removing a greeting empties the allowed-room cache, and IsAllowedInRoom
 * rebuilds it for one lot at a time.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Actors
{
    // The sim among others: conversations and group talk, lots it has been greeted on, rooms
    // it may enter, curfews, what it can see, and reactions to ghosts and celebrities.
    public partial class Sim
    {
        /// <summary>
        /// Distance within which CanBeInSameGroupTalkAsMe lets another sim share this sim's group
        /// talk.
        /// </summary>
        public static float MaxDistanceForGroupTalk = 5f;
        public static float MaxDistanceForSocials = 10f;
        /// <summary>
        /// Liking added to each listener's relationship with the speaker after a positive
        /// group-talk round; the next value is taken away after a negative one.
        /// </summary>
        public static float GroupTalkLTRIncreaseInPositiveContext = 1f;
        public static float GroupTalkLTRDecreaseInNegativeContext = 1f;
        public static float BoardingSchoolLTRIncreaseInPositiveContext = 2f;
        /// <summary>
        /// Percent chance, passed to RandomUtil.RandomChance, that DoGroupTalk flips the response
        /// set by the target's mood; at 20, about one round in five goes against the mood.
        /// </summary>
        public static float GroupTalkPercentageChanceOfResponseFlip = 20f;
        public static float InitialLikingValueForRoomies = 20f;
        public static float kBabyToddlerLikingThresholdToAllowInteractionsWithStrangers = 30f;
        public static float kMinRelationshipToRestoreGhost = 40f;
        /// <summary>
        /// Hours of the day. TeenCurfewIsInEffect passes the teen start and end pair to
        /// SimClock.IsTimeBetweenTimes.
        /// </summary>
        public static float ChildStartCurfewHour = 20f;
        public static float ChildEndCurfewHour = 6f;
        public static float TeenStartCurfewHour = 22f;
        public static float TeenEndCurfewHour = 6f;
        public static float TeenBreakCurfewHour = 1f;
        /// <summary>
        /// Full width of the vision cone in degrees. PointIsInMyVisionCone allows half of it on
        /// each side of the forward vector, out to kVisionDistance.
        /// </summary>
        public static float kVisionConeAngle = 120f;
        public static float kVisionDistance = 20f;
        public static TraitNames[] kAskToBeProtectedTraits = new TraitNames[] { TraitNames.Coward, TraitNames.Loser };
        public static TraitNames[] kMakePromiseToProtectTraits = new TraitNames[] { TraitNames.Brave, TraitNames.Good };
        public static TraitNames[] kConfessToWatchingWhileSleepingTraits = new TraitNames[] { TraitNames.Insane, TraitNames.Inappropriate };

        /// <summary>
        /// Shared by reference: every member of one group talk holds the same list object, so an
        /// add or remove here changes every member's view. Null means the sim is in no group talk.
        /// </summary>
        private List<Sim> mGroupTalkMembers;
        /// <summary>
        /// Lot ids this sim was greeted on itself, kept beside the household's record.
        /// GreetSimOnLot adds each id at most once.
        /// </summary>
        private List<ulong> mGreetedLots = new List<ulong>();
        /// <summary>
        /// Rooms the sim may enter on the lot in mAllowedRoomsLotId. It is filled only for an
        /// ungreeted residential lot, or a lot that cannot be found, and then holds just room 0.
        /// Null means nothing is cached and IsAllowedInRoom works the answer out again.
        /// </summary>
        private List<int> mAllowedRooms;
        /// <summary>
        /// Lot the mAllowedRooms cache belongs to; RecalculateAllowedRooms sets it back to 0.
        /// </summary>
        private ulong mAllowedRoomsLotId;

        /// <summary>
        /// Set on every member while a DoGroupTalk round runs and cleared when it ends.
        /// </summary>
        public Sim GroupTalkCurrentSpeaker { get; set; }
        public Sim GroupTalkSimToTalkTo { get; set; }
        /// <summary>
        /// Unlike the current speaker, this stays set after a round, so members keep who spoke
        /// last.
        /// </summary>
        public Sim GroupTalkLastSpeaker { get; private set; }
        public Sim TalkingTo { get; set; }

        public static bool TeenCurfewIsInEffect
        {
            // True while the current hour of the day falls between the teen curfew start and end
            // hours, as SimClock.IsTimeBetweenTimes decides.
            get { return SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, TeenStartCurfewHour, TeenEndCurfewHour); }
        }

        public static float VisionCone
        {
            get { return kVisionConeAngle; }
        }

        // Another sim's pie menu on this one lists the socials this sim offers it.
        public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor actor)
        {
            // The base list comes first. Socials are added only for another sim, never for this
            // sim itself or for an actor that is not a sim, and only when a social component
            // exists.
            List<InteractionObjectPair> list = base.GetAllInteractionsForActor(actor);
            Sim sim = actor as Sim;
            if (sim != null && sim != this && mSocialComponent != null)
            {
                list.AddRange(mSocialComponent.GetAllInteractionsForSim(sim, false));
            }
            return list;
        }

        public Conversation Conversation
        {
            get { return mSocialComponent != null ? mSocialComponent.Conversation : null; }
        }

        public bool IsSocializing
        {
            // A socializing posture counts even when the sim has no conversation.
            get { return Conversation != null || Posture is SocializingPosture; }
        }

        public bool IsSocializingWith(Sim other)
        {
            Conversation conversation = Conversation;
            return conversation != null && other != null && conversation.ContainsSim(other);
        }

        public float GetSocialRadiusWith(Sim other)
        {
            // Horses on either side win over pets: horse with dog gives 2.5, dog with cat gives
            // 1.2, and two humans give 1.5.
            float radius = 1.5f;
            if (other != null && (other.IsHorse || IsHorse))
            {
                radius = 2.5f;
            }
            else if (other != null && (other.IsPet || IsPet))
            {
                radius = 1.2f;
            }
            return radius;
        }

        public bool ShouldConsiderExitingConversation(ref string balloonKey)
        {
            // With no social component or no conversation there is nothing to leave, and
            // balloonKey keeps the value the caller passed.
            if (mSocialComponent == null || Conversation == null)
            {
                return false;
            }
            // The conversation counts down the socials its members make before they consider leaving; one in which no
            // one has spoken for a while (the turn held by a sim who says nothing) is considered too.
            if (Conversation.NumSocialsLeftInConversationBeforeSimsConsiderAutonomouslyLeaving <= 0 || IsConversationSilent)
            {
                // The key is written only when the answer is true.
                balloonKey = "balloon_leave";
                return true;
            }
            return false;
        }

        // Sim minutes without a social after which a conversation is silent: as long as a sim waits to join one.
        public static float kMinutesBeforeConversationIsSilent = 30f;

        public bool IsConversationSilent
        {
            // Compares sim-clock minutes with the conversation's last social time. With the
            // default 30, a conversation last talked in at minute 100 turns silent after minute
            // 130.
            get { return Conversation != null && SimClock.ElapsedTime(TimeUnit.Minutes) - Conversation.WhenTalkedLast > kMinutesBeforeConversationIsSilent; }
        }

        public void OnSocializedWith()
        {
            // Counts down without going below zero, so further socials at zero leave it at zero.
            if (mSocialComponent != null && mSocialComponent.NumSocialsInConversationBeforeConsideringLeaving > 0)
            {
                mSocialComponent.NumSocialsInConversationBeforeConsideringLeaving--;
            }
        }

        public static bool ForceSocial(Sim actor, Sim target, string socialName, InteractionPriorityLevel priority, bool primaryActorOnly)
        {
            // The short form lets the player cancel the social, and puts it next in the queue only
            // when primaryActorOnly is set.
            return ForceSocial(actor, target, socialName, priority, primaryActorOnly, true, false);
        }

        // Pushes the named social on the actor with the target, ahead of what the actor does.
        public static bool ForceSocial(Sim actor, Sim target, string socialName, InteractionPriorityLevel priority, bool primaryActorOnly, bool cancellableByPlayer, bool addToFront)
        {
            if (actor == null || target == null || actor.HasBeenDestroyed || target.HasBeenDestroyed)
            {
                return false;
            }
            // The definition is built from the social's name and then instanced with the target as
            // the object and the actor as the one acting.
            SocialInteractionA.Definition definition = new SocialInteractionA.Definition(socialName, new string[0], null, false);
            InteractionInstance instance = definition.CreateInstance(target, actor, new InteractionPriority(priority), false, cancellableByPlayer);
            // A null instance ends the call before anything is queued.
            if (instance == null)
            {
                return false;
            }
            // Either flag puts the social next with AddNext; with both false it goes to the end
            // with Add. The result is whatever the queue call returns.
            return addToFront || primaryActorOnly ? actor.InteractionQueue.AddNext(instance) : actor.InteractionQueue.Add(instance);
        }

        public List<Sim> GroupTalkMembers
        {
            get { return mGroupTalkMembers; }
        }

        public bool HasGroupTalk
        {
            get { return mGroupTalkMembers != null; }
        }

        public bool GroupTalkIsValid
        {
            // A group talk holding only this sim is not valid; at least one other member is
            // needed.
            get { return mGroupTalkMembers != null && mGroupTalkMembers.Count > 1; }
        }

        public bool CanGroupTalk
        {
            get { return GroupTalkIsValid && !IsSleeping && IsHuman; }
        }

        public bool CanBeInSameGroupTalkAsMe(Sim other)
        {
            // Both sims must be human and in the same room, the other must be awake, and the two
            // must be within MaxDistanceForGroupTalk.
            return other != null && other != this && other.IsHuman && IsHuman && other.RoomId == RoomId
                && other.GetDistanceToObject(this) <= MaxDistanceForGroupTalk && !other.IsSleeping;
        }

        // Sims sitting or standing close together share one list of group-talk members.
        public void RegisterGroupTalk()
        {
            // Already in a group talk, the call does nothing, so repeated registration keeps a
            // single membership.
            if (mGroupTalkMembers != null)
            {
                return;
            }
            // Joins the first visible sim whose group qualifies. The list is shared, not copied,
            // so the new member shows up for every existing member at once.
            foreach (Sim other in VisibleActors)
            {
                if (other.HasGroupTalk && CanBeInSameGroupTalkAsMe(other))
                {
                    mGroupTalkMembers = other.mGroupTalkMembers;
                    mGroupTalkMembers.Add(this);
                    return;
                }
            }
            // With no group nearby it starts a list holding only this sim, which GroupTalkIsValid
            // rejects until someone joins.
            mGroupTalkMembers = new List<Sim>();
            mGroupTalkMembers.Add(this);
        }

        public void UnregisterGroupTalk()
        {
            if (mGroupTalkMembers != null)
            {
                // Removing from the shared list first means the loop visits only the remaining
                // members, clearing any speaker or target field that still points at this sim.
                mGroupTalkMembers.Remove(this);
                foreach (Sim other in mGroupTalkMembers)
                {
                    if (other.GroupTalkCurrentSpeaker == this)
                    {
                        other.GroupTalkCurrentSpeaker = null;
                    }
                    if (other.GroupTalkSimToTalkTo == this)
                    {
                        other.GroupTalkSimToTalkTo = null;
                    }
                }
            }
            // This sim drops its reference even while others still share the list.
            mGroupTalkMembers = null;
            GroupTalkCurrentSpeaker = null;
            GroupTalkSimToTalkTo = null;
        }

        public bool ShouldDoGroupTalk()
        {
            if (!CanGroupTalk)
            {
                return false;
            }
            // Holds back while another member is marked as the current speaker on its own field.
            foreach (Sim member in mGroupTalkMembers)
            {
                if (member != this && member.GroupTalkCurrentSpeaker == member)
                {
                    return false;
                }
            }
            return GroupTalkLastSpeaker != this || mGroupTalkMembers.Count > 1;
        }

        public bool TryGroupTalk()
        {
            return TryGroupTalk(false);
        }

        // Returns true when the sim waited for someone else to talk instead of talking.
        public bool TryGroupTalk(bool letOtherSimInitiate)
        {
            // A sim that cannot group talk also gets false, the same result as after talking, so
            // false alone does not tell the two cases apart.
            if (!CanGroupTalk)
            {
                return false;
            }
            // With letOtherSimInitiate set, a coin flip gives others half the turns. A sim that
            // does not talk yields with Simulator.Sleep(30) and returns true.
            if (ShouldDoGroupTalk() && !(letOtherSimInitiate && RandomUtil.CoinFlip()))
            {
                DoGroupTalk();
                return false;
            }
            Simulator.Sleep(30u);
            return true;
        }

        public void WaitAndGroupTalk()
        {
            WaitAndGroupTalk(5f, 10f);
        }

        public void WaitAndGroupTalk(float minMinutes, float maxMinutes)
        {
            // The end time is fixed once, a random number of sim minutes between the bounds. With
            // the default 5 to 10, a call at minute 200 ends between minute 205 and minute 210.
            float end = SimClock.ElapsedTime(TimeUnit.Minutes) + RandomUtil.GetFloat(minMinutes, maxMinutes);
            RegisterGroupTalk();
            // Also stops early once HasExitReason(ExitReason.Default) is true.
            while (SimClock.ElapsedTime(TimeUnit.Minutes) < end && !HasExitReason(ExitReason.Default))
            {
                TryGroupTalk();
                // Sleeps between attempts, so TryGroupTalk runs once per pause instead of in a
                // tight loop.
                Simulator.Sleep(10u);
            }
        }

        // One round of group talk: this sim talks to another member, the rest listen, and the
        // listeners' relationships with the speaker move with the mood of the response.
        public void DoGroupTalk()
        {
            // Copies the members, so the target and listeners can leave out the speaker without
            // changing the shared list.
            List<Sim> listeners = new List<Sim>(mGroupTalkMembers);
            listeners.Remove(this);
            if (listeners.Count == 0)
            {
                return;
            }
            Sim target = RandomUtil.GetRandomObjectFromList(listeners);
            GroupTalkCurrentSpeaker = this;
            GroupTalkSimToTalkTo = target;
            // Every member, the speaker included, is marked with this speaker, and the last
            // speaker is recorded on all of them.
            foreach (Sim member in mGroupTalkMembers)
            {
                member.GroupTalkCurrentSpeaker = this;
                member.GroupTalkLastSpeaker = this;
            }
            if (Posture != null)
            {
                Posture.GroupTalkStartTalking();
            }
            ThoughtBalloonAxis axis;
            // Only the balloon icon is used; the axis from GetGroupTalkSpeechBalloonIcon is
            // dropped here.
            CreateSpeechBalloon(GetGroupTalkSpeechBalloonIcon(mSimDescription, out axis));
            // The response follows the target's mood, and a target with no mood manager counts as
            // positive. A mood value of -5 gives a negative response, which the 20% flip may turn
            // positive.
            bool positive = target.MoodManager == null || target.MoodManager.MoodValue >= 0;
            if (RandomUtil.RandomChance(GroupTalkPercentageChanceOfResponseFlip))
            {
                positive = !positive;
            }
            // Every listener, not just the target, reacts and has its relationship with the
            // speaker moved by the same amount.
            foreach (Sim listener in listeners)
            {
                if (listener.Posture != null)
                {
                    listener.Posture.GroupTalkStartListening();
                    listener.Posture.GroupTalkPlayResponse(positive ? ReactionTypes.Smile : ReactionTypes.Bored);
                    listener.Posture.GroupTalkStopListening();
                }
                Relationship r = GetRelationship(listener, true);
                if (r != null)
                {
                    // With default tuning each positive round adds 1 liking and each negative
                    // round takes 1 away.
                    float delta = positive ? GroupTalkLTRIncreaseInPositiveContext : -GroupTalkLTRDecreaseInNegativeContext;
                    r.LTR.UpdateLiking(delta);
                }
            }
            if (Posture != null)
            {
                Posture.GroupTalkStopTalking();
            }
            // The current speaker is cleared on all members at the end, while GroupTalkLastSpeaker
            // keeps this sim.
            foreach (Sim member in mGroupTalkMembers)
            {
                member.GroupTalkCurrentSpeaker = null;
            }
            GroupTalkSimToTalkTo = null;
        }

        public string GetGroupTalkSpeechBalloonIcon(SimDescription description, out ThoughtBalloonAxis axis)
        {
            // Returns the first trait with a thumbnail icon, in the trait manager's order, and
            // sets the axis to like. With no such trait the axis stays neutral and the generic
            // chat balloon is used.
            axis = ThoughtBalloonAxis.kNeutral;
            TraitManager traits = description.TraitManager;
            if (traits != null)
            {
                foreach (Trait trait in traits.List)
                {
                    if (!string.IsNullOrEmpty(trait.ThumbnailIcon))
                    {
                        axis = ThoughtBalloonAxis.kLike;
                        return trait.ThumbnailIcon;
                    }
                }
            }
            return "balloon_chat";
        }

        public bool IsGreetedOnLot(Lot lot)
        {
            // No lot, the sim's own home, community lots and world lots all count as greeted, so
            // greeting matters only on the remaining lots.
            if (lot == null || lot == LotHome || lot.IsCommunityLot || lot.IsWorldLot)
            {
                return true;
            }
            // The household's record for this sim is checked before the sim's own list.
            if (Household != null && Household.IsGreetedOnLot(lot, ObjectId))
            {
                return true;
            }
            return mGreetedLots.Contains(lot.LotId);
        }

        public bool IsOnAGreetedLot
        {
            get { return IsGreetedOnLot(LotCurrent); }
        }

        public void GreetSimOnLot(Lot lot)
        {
            if (lot == null)
            {
                return;
            }
            // Each id is added at most once, so repeated greetings do not duplicate it.
            if (!mGreetedLots.Contains(lot.LotId))
            {
                mGreetedLots.Add(lot.LotId);
            }
            if (Household != null)
            {
                Household.AddGreetedLotToHousehold(lot, ObjectId);
            }
            // Empties the allowed-room cache so the next room check sees the new greeting.
            RecalculateAllowedRooms();
        }

        public void RemoveSimGreetedOnLot(Lot lot)
        {
            if (lot != null)
            {
                // Removes the one entry that GreetSimOnLot keeps per lot, then the household
                // record, then the room cache.
                mGreetedLots.Remove(lot.LotId);
                if (Household != null)
                {
                    Household.RemoveGreetedLotForHousehold(lot, ObjectId);
                }
                RecalculateAllowedRooms();
            }
        }

        public void UngreetLotIfNoOneIsInside(Lot lot)
        {
            // The sim's own home lot is never ungreeted.
            if (lot == null || lot == LotHome)
            {
                return;
            }
            // Another sim on the lot who lives there keeps the greeting; it is removed only when
            // no such sim is found.
            foreach (Sim sim in lot.GetSims())
            {
                if (sim != this && sim.LotHome == lot)
                {
                    return;
                }
            }
            RemoveSimGreetedOnLot(lot);
        }

        // A host on its own lot greets a visitor it knows, so the visitor may come in.
        public void GreetSimOnMyLotIfPossible(Sim visitor)
        {
            // Only a host standing on its own home lot can greet.
            if (visitor == null || LotCurrent == null || LotCurrent != LotHome || LotHome == null)
            {
                return;
            }
            // Strangers stay ungreeted, and an already greeted visitor is skipped.
            if (!visitor.IsGreetedOnLot(LotHome) && !Relationship.AreStrangers(this, visitor))
            {
                visitor.GreetSimOnLot(LotHome);
            }
        }

        // A visitor on another sim's home lot must be greeted before it may do much there.
        public bool NeedsToBeGreeted(Sim host)
        {
            Lot lot = LotCurrent;
            // No greeting is needed without a host or a current lot, on a lot that is not
            // residential, at home, or once greeted.
            if (host == null || lot == null || !lot.IsResidentialLot || lot == LotHome || IsGreetedOnLot(lot))
            {
                return false;
            }
            // Needed only when the host lives on this lot and belongs to another household; a
            // housemate host never calls for it.
            return host.LotHome == lot && host.Household != Household;
        }

        public List<int> GetAllowedRooms(ulong lotId)
        {
            List<int> rooms = new List<int>();
            Lot lot = LotManager.GetLot(lotId);
            if (lot == null)
            {
                return rooms;
            }
            // Rooms are found through the objects on the lot, so a room with no objects never
            // appears. Each id is listed once.
            foreach (GameObject obj in lot.GetObjects<GameObject>())
            {
                int roomId = obj.RoomId;
                if (!rooms.Contains(roomId) && IsAllowedInRoom(lotId, roomId))
                {
                    rooms.Add(roomId);
                }
            }
            return rooms;
        }

        public List<Sim> GetPack()
        {
            List<Sim> pack = new List<Sim>();
            // A grouping situation with participants gives the whole pack; otherwise the pack is
            // this sim alone.
            GroupingSituation situation = GetSituationOfType<GroupingSituation>();
            if (situation != null && situation.Participants != null)
            {
                pack.AddRange(situation.Participants);
            }
            else
            {
                pack.Add(this);
            }
            return pack;
        }

        public bool IsInPublicResidentialRoomOrHome(Lot lot)
        {
            return lot == LotHome;
        }

        public bool IsAllowedInRoom(int roomId)
        {
            // Uses lot id 0 when the sim has no current lot.
            return IsAllowedInRoom(LotCurrent != null ? LotCurrent.LotId : 0ul, roomId);
        }

        // On a lot it does not live on, an ungreeted visitor stays outside (room 0).
        public bool IsAllowedInRoom(ulong lotId, int roomId)
        {
            // Room 0 is always allowed, as is any room for a sim performing a service, and any
            // room on the sim's home lot.
            if (roomId == 0 || IsPerformingAService || (LotHome != null && LotHome.LotId == lotId))
            {
                return true;
            }
            // The answer is worked out again when nothing is cached or the cached list is for
            // another lot.
            if (mAllowedRooms == null || mAllowedRoomsLotId != lotId)
            {
                Lot lot = LotManager.GetLot(lotId);
                mAllowedRoomsLotId = lotId;
                mAllowedRooms = null;
                // Non-residential and greeted lots allow every room and leave nothing cached, so
                // later calls check them again.
                if (lot != null && !lot.IsResidentialLot)
                {
                    return true;
                }
                if (lot != null && IsGreetedOnLot(lot))
                {
                    return true;
                }
                // With lot 7 cached this way, room 0 is allowed and room 3 is not until
                // RecalculateAllowedRooms empties the cache.
                mAllowedRooms = new List<int>();
                mAllowedRooms.Add(0);
            }
            return mAllowedRooms == null || mAllowedRooms.Contains(roomId);
        }

        public void RecalculateAllowedRooms()
        {
            // The next IsAllowedInRoom call rebuilds the cache for whichever lot it is asked
            // about.
            mAllowedRooms = null;
            mAllowedRoomsLotId = 0;
        }

        public void ShowRoomRecalculationTns(ulong lotId, int roomId)
        {
            // Only a selectable sim that is barred from the room gets the negative notification.
            if (IsSelectable && !IsAllowedInRoom(lotId, roomId))
            {
                ShowTNSIfSelectable(LocalizeString(IsFemale, "NotAllowedInRoom", this), StyledNotificationStyleFor(false), ObjectId, ObjectGuid.InvalidObjectGuid);
            }
        }

        private static Sims3.UI.StyledNotification.NotificationStyle StyledNotificationStyleFor(bool positive)
        {
            return positive ? Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive : Sims3.UI.StyledNotification.NotificationStyle.kGameMessageNegative;
        }

        // Children and teens out after curfew without a grown-up are sent home.
        public bool IsSupervised()
        {
            Lot lot = LotCurrent;
            if (lot == null)
            {
                return false;
            }
            // Any young adult or older from the sim's household on the same lot counts as
            // supervision; sims of other households do not.
            foreach (Sim sim in lot.GetSims())
            {
                if (sim != this && sim.SimDescription.YoungAdultOrAbove && sim.Household == Household)
                {
                    return true;
                }
            }
            return false;
        }

        public void EnforceChildCurfew()
        {
            // Sends the sim home only when it is away from home, unsupervised, not selectable and
            // has a home lot.
            if (!IsAtHome && !IsSupervised() && !IsSelectable && LotHome != null)
            {
                MakeSimGoHome(this, false);
            }
        }

        public bool IsGoodTeen()
        {
            return HasTrait(TraitNames.Good) || HasTrait(TraitNames.Perfectionist);
        }

        public bool IsBadTeen()
        {
            return HasTrait(TraitNames.Evil) || HasTrait(TraitNames.Rebellious) || HasTrait(TraitNames.Kleptomaniac);
        }

        public bool PointIsInMyVisionCone(Vector3 point)
        {
            // A point closer than 0.01 counts as seen, and one beyond kVisionDistance does not.
            // Between the two, the unit direction is compared with the forward vector by a dot
            // product.
            Vector3 toPoint = point - Position;
            float distance = toPoint.Length();
            if (distance < 0.01f)
            {
                return true;
            }
            if (distance > kVisionDistance)
            {
                return false;
            }
            Vector3 dir = toPoint / distance;
            Vector3 forward = ForwardVector;
            float cos = dir.x * forward.x + dir.y * forward.y + dir.z * forward.z;
            // With a 120-degree cone the limit is cos 60°, which is 0.5. A point 45 degrees off
            // forward (cosine about 0.71) is inside; one 90 degrees off (cosine 0) is not.
            return cos >= (float)Math.Cos(kVisionConeAngle * 0.5f * Math.PI / 180.0);
        }

        public bool CanSeePoint(Vector3 point)
        {
            return World.CanSeePoint(Position, point, ObjectId);
        }

        public bool CanSeeObject(IGameObject obj)
        {
            // The object must share the sim's room, or both must be outside, before the
            // line-of-sight test from the sim's position.
            return obj != null && (obj.RoomId == RoomId || obj.IsOutside && IsOutside) && CanSeePoint(obj.Position);
        }

        public bool CouldSeeObject(IGameObject obj, Vector3 fromPosition)
        {
            // Skips the room test and checks sight from the given position instead of from where
            // the sim stands.
            return obj != null && World.CanSeePoint(fromPosition, obj.Position, ObjectId);
        }

        public bool IsInGroupingSituation()
        {
            return GetSituationOfType<GroupingSituation>() != null;
        }

        public bool IsInGroupOrDateSituation(out bool partOfDate)
        {
            GroupingSituation situation = GetSituationOfType<GroupingSituation>();
            // A date is a grouping situation flagged as romantic; partOfDate is false when there
            // is no situation.
            partOfDate = situation != null && situation.RomanticGrouping;
            return situation != null;
        }

        public bool IsInGroupOrPackSituation(out bool partOfPack)
        {
            GroupingSituation situation = GetSituationOfType<GroupingSituation>();
            // A pack is a grouping whose leader is not human.
            partOfPack = situation != null && situation.Leader != null && !situation.Leader.IsHuman;
            return situation != null;
        }

        public bool IsAvailableAsFollowerForMetaAutonomy(Sim leader)
        {
            // A follower must be another sim that is not selectable and has no service, on the
            // leader's lot, awake, and either idle or doing something autonomous.
            return leader != null && leader != this && !IsSelectable && Service == null && LotCurrent == leader.LotCurrent
                && !IsSleeping && (CurrentInteraction == null || CurrentInteraction.Autonomous);
        }

        public bool IsSimInSituationWhichRulesOutMetaAutonomy
        {
            // Any situation in the autonomy's situation component rules meta autonomy out.
            get { return mAutonomy != null && mAutonomy.SituationComponent != null && mAutonomy.SituationComponent.Situations.Count > 0; }
        }

        public bool HasReasonToGoToVenue(IMetaObject venue)
        {
            Lot lot = venue as Lot;
            // A venue that is not a lot passes whenever the sim is not at work; a lot passes only
            // if the sim is not already on it.
            return venue != null && !IsAtWork && (lot == null || lot != LotCurrent);
        }

        // A venue is worth a trip when its tuning lets this sim come and the sim is not at work.
        public bool HasReasonToGoToVenue(MetaAutonomyTuning tuning)
        {
            return tuning != null && !IsAtWork && tuning.AllowSimToFollow(this);
        }

        public List<Sim> SimsReactedToGhost { get; set; }
        public ReactionBroadcaster GhostReactionBroadcast { get; set; }
        public ReactionBroadcaster DeathReactionBroadcast { get; set; }

        public void GhostReactionPositive(Sim ghost)
        {
            PlayReaction(ReactionTypes.GhostPositive, ghost, ReactionSpeed.ImmediateWithoutOverlay);
            // The reactor is recorded only when the ghost keeps a list.
            if (ghost.SimsReactedToGhost != null)
            {
                ghost.SimsReactedToGhost.Add(this);
            }
        }

        public void GhostReactionNegative(Sim ghost)
        {
            PlayReaction(ReactionTypes.GhostNegative, ghost, ReactionSpeed.ImmediateWithoutOverlay);
            // The negative reaction also adds the Scared buff with the ghost as its origin.
            mBuffManager.AddElement(BuffNames.Scared, Origin.FromGhost);
            if (ghost.SimsReactedToGhost != null)
            {
                ghost.SimsReactedToGhost.Add(this);
            }
        }

        public void CheckAndAddDislikesChildrenBuff(Sim child)
        {
            // Applies only when the other sim is a teen or younger and this sim has the
            // DislikesChildren trait.
            if (child != null && child.SimDescription.TeenOrBelow && HasTrait(TraitNames.DislikesChildren))
            {
                mBuffManager.AddElement(BuffNames.DislikesChildren, Origin.FromTalkingWithChildren);
            }
        }

        public void CheckRemoveRomanceTopic()
        {
            // Keeps the topic while any romance is active; otherwise an active Romance topic is
            // removed.
            if (HasActiveRomance() || mSocialComponent == null)
            {
                return;
            }
            ActiveTopic topic = mSocialComponent.GetActiveTopic("Romance");
            if (topic != null)
            {
                mSocialComponent.RemoveEventTopic(topic);
            }
        }

        public void IncreaseGenderPreferenceAfterAmorousStuff(Sim other)
        {
            if (other == null)
            {
                return;
            }
            // Raises the preference toward the other sim's sex: female when IsFemale is true, male
            // otherwise.
            if (other.IsFemale)
            {
                mSimDescription.InternalIncreaseGenderPreferenceFemale();
            }
            else
            {
                mSimDescription.InternalIncreaseGenderPreferenceMale();
            }
        }

        public bool IsNeighborOfPlayerWhoIsLastOneAtHome
        {
            get
            {
                Household active = Household.ActiveHousehold;
                // False for a member of the active household, or when either household has no home
                // lot.
                if (active == null || active == Household || active.LotHome == null || LotHome == null)
                {
                    return false;
                }
                // Counts active-household members at home. Two at home give atHome 2 and a false
                // result; only exactly one, known to this sim at least as an acquaintance, gives
                // true.
                int atHome = 0;
                Sim lastAtHome = null;
                foreach (Sim sim in active.Sims)
                {
                    if (sim.IsAtHome)
                    {
                        atHome++;
                        lastAtHome = sim;
                    }
                }
                return atHome == 1 && Relationship.AreAcquaintedOrBetter(this, lastAtHome);
            }
        }

        public void CheckDoReactToHuman(Sim human)
        {
            // Only pets react to humans: strangers draw a shocked reaction and known humans an
            // excited one.
            if (IsPet && human != null && human.IsHuman && CanReact(AutonomyLevel.One))
            {
                PlayReaction(Relationship.AreStrangers(this, human) ? ReactionTypes.Shocked : ReactionTypes.Excited, human, ReactionSpeed.NowOrLater);
            }
        }

        public void NotifySimReactedToCelebrity(Sim reactor, bool positive)
        {
            NotifySimReactedToCelebrityInteraction(reactor, positive, false, false);
        }

        // A celebrity gains standing as others react well to it, and loses some when snubbed.
        public void NotifySimReactedToCelebrityInteraction(Sim reactor, bool positive, bool tookPhoto, bool fromBroadcaster)
        {
            CelebrityManager celebrity = CelebrityManager;
            // A celebrity at level 0 gains nothing.
            if (celebrity == null || reactor == null || celebrity.Level == 0)
            {
                return;
            }
            // A positive reaction with a photo gives 2 points and one without gives 1. A negative
            // reaction gives 0, so nothing is added.
            uint points = positive ? (tookPhoto ? 2u : 1u) : 0u;
            if (points > 0)
            {
                celebrity.AddPoints(points);
            }
        }
    }
}
