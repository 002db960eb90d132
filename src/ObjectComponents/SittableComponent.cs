/*
 * Makes a game object sittable: it picks and routes a sim to a free seat part, runs the sim
 * through the "sit_template" animation state machine, and registers the sit-related interactions
 * when the object starts up. Seats are the SitData parts held by the base part component; if the
 * owner belongs to a seating group, routing also considers the group's nearby seats, even ones on
 * other objects. StateMachineAcquireAndInit creates the client that StateMachineEnterAndSit and
 * StateMachineStandAndExit then drive. Sitting adds a foot-discouragement footprint keyed by the
 * seated sim's id, and standing removes it by the same id.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems.Children;
using static Sims3.Gameplay.ChildAndTeenUpdates.Punishment;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Environment;

namespace Sims3.Gameplay.ObjectComponents
{
    #region SittableComponent
	[Version(6)]
    public class SittableComponent : PartComponent<SitData>, ISittable, ISmashableObjectWhileBurning, IGiveComfort
    {
        /// <summary>
        /// Routing state handed back to the caller as an untyped object; it records the seat
        /// resolved from the caller's preferred slot.
        /// </summary>
        [Persistable]
        public class SitContext
        {
            public SitData PreferredSeat;
        }

        private const float kSitOnOtherSeatThreshold = 6;
        /// <summary>
        /// Set once by the constructor and only read back through ComfyScore.
        /// </summary>
        private int mComfyBuffScore;
        /// <summary>
        /// Lowest SitStyle across all parts; GetIdleStateName uses it to choose the idle animation
        /// for every seat on the object.
        /// </summary>
        private SitStyle mSitStyle;
        private string mInteractionName;

        public override Type BaseType
        {
            get { return typeof(SittableComponent); }
        }

        protected SittableComponent()
        {
        }

        /// <summary>
        /// mSitStyle starts at Living and drops to any part's style that compares lower, so a mix
        /// of styles keeps the lowest one; an empty part list leaves it at Living.
        /// </summary>
        public SittableComponent(GameObject o, int comfyBuffScore, string interactionName, List<SitData> partList)
            : base(o, partList)
        {
            mComfyBuffScore = comfyBuffScore;
            mSitStyle = SitStyle.Living;
            mInteractionName = interactionName;
            foreach (SitData data in partList)
            {
                if (data.SitStyle < mSitStyle)
                {
                    mSitStyle = data.SitStyle;
                }
            }
        }

        /// <summary>
        /// Returns the routing result itself, so it can return true while sitDataToSitDownIn is
        /// null if routing produced no part.
        /// </summary>
        public bool RouteToForSitting(Sim s, Slot preferredSlot, bool bCheckScootBack, out SitData sitDataToSitDownIn, out Slot slotRoutedTo, out object sitContext)
        {
            SittableComponent.SitContext context = new SittableComponent.SitContext();
            sitContext = context;
            IEnumerable<SitData> values = PartDataList.Values;
            // Seating groups replace the candidate set, so seats on neighbouring objects in the
            // group can be chosen as well.
            if (Owner is IHasSeatingGroup)
            {
                values = ((IHasSeatingGroup)Owner).SeatingGroup.SitDataArray;
            }
            List<PartData> list = new List<PartData>();
            foreach (SitData item in values)
            {
                // Keeps seats on this object, plus group seats whose container is within a squared
                // distance of 6 (about 2.45 units) of the owner.
                if ((item.Container == Owner) || (item.Container.GetDistanceToObjectSquared(Owner) < 6f))
                {
                    list.Add(item);
                    if ((item.ContainmentSlot == preferredSlot) && (item.Container == Owner))
                    {
                        // A caller's containment slot on this object is turned into that seat's
                        // routing slot (the middle one when there are three, otherwise the first),
                        // so the GetPart lookup below receives a routing slot.
                        preferredSlot = item.RoutingSlot[(item.RoutingSlot.Length == 3) ? 1 : 0];
                    }
                }
            }
            values = null;
            context.PreferredSeat = GetPart(preferredSlot);
            PartData data2 = null;
            bool flag = s.RouteToUnusedPart(list, context.PreferredSeat, out slotRoutedTo, out data2);
            sitDataToSitDownIn = null;
            if (data2 != null)
            {
                // The chosen part may belong to another object in the group, so its SitData is
                // looked up through that container's own sittable component.
                sitDataToSitDownIn = data2.Container.Sittable.GetPart(slotRoutedTo);
            }
            return flag;
        }

        public bool CanGetInAndOut(Sim s)
        {
            return true;
        }

        public StateMachineClient StateMachineAcquireAndInit(Sim s)
        {
            // Returns null when the sim has no proxy or no client can be acquired, and callers
            // must check for it.
            if ((s == null) || (s.Proxy == null))
            {
                return null;
            }
            StateMachineClient client = StateMachineClient.Acquire(s.Proxy.ObjectId, "sit_template");
            if (client == null)
            {
                return null;
            }
            client.SetActor("x", s);
            client.SetActor("sitTemplate", Owner);
            client.AddInterests<TraitNames>(new TraitNames[] { TraitNames.CouchPotato, TraitNames.Neurotic });
            return client;
        }

        public bool StateMachineEnterAndSit(StateMachineClient smc, SittingPosture sitPosture, Slot routingSlot, object sitContext)
        {
            if ((smc == null) || (sitPosture == null))
            {
                return false;
            }
            SitData target = sitPosture.Part.Target;
            // flag means the trap fires for this sim; isFairyTrap becomes the animation parameter
            // and flag3 marks a trap set by a fairy.
            bool flag = Owner.BoobyTrapComponent != null ? Owner.BoobyTrapComponent.CanTriggerTrap(sitPosture.Sim.SimDescription) : false;
            bool isFairyTrap = flag;
            bool flag3 = false;
            if (Owner.BoobyTrapComponent != null)
            {
                // A setter id of 0 means there is no setter to look up.
                SimDescription trapSetter = Owner.BoobyTrapComponent.TrapSetter != 0L ? SimDescription.Find(Owner.BoobyTrapComponent.TrapSetter) : null;
                if ((trapSetter != null) && trapSetter.IsFairy)
                {
                    isFairyTrap = false;
                    flag3 = true;
                }
            }
            // The trapped animation plays only for a trap that will fire and was not set by a
            // fairy; fairy traps instead request the "TriggerFairyTrap" state below.
            smc.SetParameter("isBoobyTrapped", isFairyTrap);
            smc.SetParameter("sitTemplateSuffix", target.IKSuffix);
            // The enter state comes from the direction of the routing slot the sim approached
            // from, and only after it is the Sit state requested.
            smc.EnterState("x", GetEnterStateName(routingSlot));
            smc.RequestState("x", GetSitStateName());
            if (flag)
            {
                if (flag3)
                {
                    smc.RequestState("x", "TriggerFairyTrap");
                }
                ((IBoobyTrap)Owner).TriggerTrap(sitPosture.Sim);
                // Cleared after the trap fires so states requested later through this client do
                // not play the trapped variant.
                smc.SetParameter("isBoobyTrapped", false);
            }
            TurnOnFootDiscouragmentArea(target);
            return true;
        }

        /// <summary>
        /// Expects the seat to already hold a sim, because that sim's id keys the footprint;
        /// nothing is added when the containment slot is 0 or there is no owner.
        /// </summary>
        private void TurnOnFootDiscouragmentArea(SitData seat)
        {
            Slot containmentSlot = seat.ContainmentSlot;
            if ((containmentSlot != 0) && (Owner != null))
            {
                Vector3 slotPosition = Owner.GetSlotPosition(containmentSlot);
                Vector3 forwardOfSlot = Slots.GetForwardOfSlot(Owner.ObjectId, containmentSlot);
                Vector3 sideOfSlot = Slots.GetSideOfSlot(Owner.ObjectId, containmentSlot);
                Vector3[] array = new Vector3[4];
                for (int i = 0; i < array.Length; i++)
                {
                    // Each corner starts at the quad's centre, half a unit ahead of the seat slot.
                    array[i] = slotPosition + (forwardOfSlot * 0.5f);
                }
                Vector3 vector4 = sideOfSlot * 0.25f;
                Vector3 vector5 = forwardOfSlot * 0.2f;
                // The corners sit ±0.2 along the forward axis and ±0.25 to the side, making a 0.4
                // by 0.5 rectangle in front of the seat.
                array[0] += vector5 + vector4;
                array[1] += vector5 - vector4;
                array[2] += (-vector5 - vector4);
                array[3] += (-vector5 + vector4);
                Sim containedSim = seat.ContainedSim;
                global::Sims3.SimIFace.Route.AddDiscourageFootprint(containedSim.ObjectId.Value, array, false, false);
            }
        }

        public void StateMachineStandAndExit(Sim sim, StateMachineClient smc)
        {
            SitData partSimIsIn = GetPartSimIsIn(sim);
            if (partSimIsIn == null)
            {
                // A sim that is not in any seat of this object cannot play an exit, so it is reset
                // instead.
                sim.SetObjectToReset();
            }
            else
            {
                Slot slot = 0;
                // Keeps the last unobstructed routing slot but stops at the first unobstructed one
                // facing N; if every slot is blocked, slot stays 0.
                foreach (Slot slot2 in partSimIsIn.RoutingSlot)
                {
                    if (!partSimIsIn.Container.IsRoutingSlotObstructed(sim, slot2))
                    {
                        slot = slot2;
                        if (partSimIsIn.GetSitDirection(slot) == SitDirection.N)
                        {
                            break;
                        }
                    }
                }
                try
                {
                    // The exit slot's footprint is turned on to push other sims out of the way
                    // while the exit animation plays.
                    Owner.EnableFootprintAndPushSims((uint)slot, sim);
                    smc.RequestState("x", GetExitStateName(slot));
                    sim.PopPosture();
                }
                finally
                {
                    // Runs even if the exit throws, so the exit footprint and the discouragement
                    // area added on sitting are always removed.
                    Owner.DisableFootprint((uint)slot);
                    global::Sims3.SimIFace.Route.RemoveDiscourageFootprint(sim.ObjectId.Value);
                }
            }
        }

        public InteractionInstance GetSitAngleTransition(InteractionInstance interaction)
        {
            return null;
        }

        public string GetEnterStateName(Slot routingSlot)
        {
            // A slot that maps to no part falls back to direction N, giving "Enter_N".
            SitData part = GetPart(routingSlot);
            SitDirection direction = SitDirection.N;
            if (part != null)
            {
                direction = part.GetSitDirection(routingSlot);
            }
            return ("Enter_" + direction);
        }

        public string GetExitStateName(Slot routingSlot)
        {
            SitData part = GetPart(routingSlot);
            SitDirection direction = SitDirection.N;
            if (part != null)
            {
                direction = part.GetSitDirection(routingSlot);
            }
            return ("Exit_" + direction);
        }

        public string GetSitStateName()
        {
            return "Sit";
        }

        public string GetIdleStateName(Sim actor)
        {
            // Dining always uses the dining idle; Living switches to it while the sim carries an
            // object or has just done so; any other style throws.
            switch (mSitStyle)
            {
                case SitStyle.Dining:
                    return "sitting_idle_dining";

                case SitStyle.Living:
                    if ((actor.Posture is SimCarryingObjectPosture) || (actor.Posture.PreviousPosture is SimCarryingObjectPosture))
                    {
                        return "sitting_idle_dining";
                    }
                    return "sitting_idle_living";
            }
            throw new ArgumentOutOfRangeException("Unexpected SitStyle");
        }

        public float GetCouchPotatoMultiplier(Sim sim)
        {
            return 1f;
        }

        public override void OnStartup()
        {
            Owner.AddInteraction(Sit.Singleton);
            Owner.AddInteraction(SitAndWait.MySingleton);
            Owner.AddInteraction(Sulk.Singleton);
        }

        public PartComponent PartComponent
        {
            get { return this; }
        }

        public string InteractionName
        {
            get { return mInteractionName; }
        }

        /// <summary>
        /// Checks only this object's own parts, not other seats in a seating group.
        /// </summary>
        public bool BeingUsed
        {
            get
            {
                foreach (SitData data in PartDataList.Values)
                {
                    if (data.InUse)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public int ComfyScore
        {
            get { return mComfyBuffScore; }
        }
    }
    #endregion
}
