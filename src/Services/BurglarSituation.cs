/*
 * Drives a burglar's visit to a lot as a service situation whose child states each take over the
 * burglar in turn. RouteToLot brings the burglar in, and Stealing repeats, one object per pass,
 * until a value quota is met. From Stealing the burglar can move to ReactToAlarm, ReactToPet,
 * WaitToBeFought, WaitToBeApprehended or WaitByCar, and leaving is handled by LeaveSuccessful or
 * LeaveUnsuccessful. A reaction broadcaster on the burglar makes nearby Sims and pets react, and
 * every Sim that reacts is recorded so its defend motive can be removed at cleanup. StolenObjects,
 * IgnoreObjects, CurrentValue and the quota fields are shared by the child states, and the leave
 * states either pay out the loot or return it to the household.
 */
using static Sims3.Gameplay.Situations.PetGuardSitutation;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Queries = Sims3.Gameplay.Queries;
using Sims3.Gameplay.Controllers;
using ComeAndSeeObject = Sims3.Gameplay.Objects.ComeAndSeeObject;

namespace Sims3.Gameplay.Services
{
    public class BurglarSituation : ServiceSituation
    {
        /// <summary>
        /// Priority tiers for burglar reactions, from a normal reaction up to fainting.
        /// </summary>
        public enum BurglarPriority
        {
            kNormalReact = 0,
            kBePushedPriority = 1,
            kCallPolicePriority = 2,
            kFaintPriority = 3
        }

        private const string sLocalizationKey = "Gameplay/Services/BurglarSituation";
        /// <summary>
        /// Hides the base helper so keys resolve under this situation's localization prefix, as
        /// "Gameplay/Services/BurglarSituation:" followed by the name.
        /// </summary>
        new public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters); ;
        }


        /// <summary>
        /// Tuning for the broadcaster attached to the burglar, which calls BurglarReaction for Sims
        /// it reaches.
        /// </summary>
        [Tunable]
        [TunableComment("Broadcaster for burglar reactions.")]
        static ReactionBroadcasterParams kBurglarReactionBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// Used as the priority value of the alarm freak-out interaction that ReactToAlarm forces.
        /// </summary>
        const float kFreakOutPriorityLevel = 1f;

        /// <summary>
        /// Not saved with the game, so PostLoad rebuilds it from Worker after a load.
        /// </summary>
        [Persistable(false)]
        ReactionBroadcaster mReactToBurglar;

        /// <summary>
        /// Objects already removed from the world by Steal, kept so they can be paid out on a
        /// successful leave or put back into the household inventory on an unsuccessful one.
        /// </summary>
        public List<GameObject> StolenObjects = new List<GameObject>();
        /// <summary>
        /// Objects that CanBeStolen must skip: ones already taken and ones whose steal failed for a
        /// reason other than being cancelled.
        /// </summary>
        public List<GameObject> IgnoreObjects = new List<GameObject>();

        /// <summary>
        /// CurrentValue sums the Value of every stolen object, Quota is the value target and
        /// AbsQuotaThreshhold is how far above or below the target a final pick may land.
        /// </summary>
        public int CurrentValue = 0;
        public int Quota = 0;
        public int AbsQuotaThreshhold = 0;

        /// <summary>
        /// Every Sim given the DefendAgainstBurglar motive by BurglarFirstTimeEncounter, so
        /// RemoveBurglarMotive can take it away again.
        /// </summary>
        List<Sim> mReactingSims = new List<Sim>();

        /// <summary>
        /// Set once WaitByCar's route to the police car ends, whether or not it succeeded;
        /// HasBurglarBeenApprehended reports it.
        /// </summary>
        public bool HasBeenApprehended = false;

        /// <summary>
        /// Chooses between the two leave states in SetToLeave.
        /// </summary>
        public bool HasBeenDefeated = false;

        /// <summary>
        /// Set when an occult Sim scares the burglar away; BurglarReaction then ignores further
        /// reactions and Leave keeps the broadcaster alive.
        /// </summary>
        private bool mIsReactingToOccult = false;
        private Sim mOccultSim;

        public BurglarSituation() { }

        /// <summary>
        /// Sets up the burglar and starts the state chain; the parameterless constructor is for
        /// loading saved games.
        /// </summary>
        public BurglarSituation(Service service, Lot lot, Sim worker, int cost)
            : base(service, lot, worker, 0) {

            // Records the current calendar day as this lot's last burglary, adding an entry the
            // first time and overwriting it after that.
            if (!Burglar.Instance.WhenLastBurgled.ContainsKey(lot.LotId))
                Burglar.Instance.WhenLastBurgled.Add(lot.LotId, SimClock.ElapsedCalendarDays());
            else
               Burglar.Instance.WhenLastBurgled[lot.LotId] = SimClock.ElapsedCalendarDays();

            worker.AssignRole(this);

            // Maxes every motive and freezes all decay (the exception list is empty) so needs
            // never pull the burglar away from the job; meta autonomy and individual reactions are
            // also turned off.
            Worker.Autonomy.Motives.MaxEverything();
            Worker.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[] { });
            Worker.Autonomy.AllowedToRunMetaAutonomy = false;
            Worker.CanIndividualSimReact = false;

            mReactToBurglar = new ReactionBroadcaster((IGameObject)Worker, kBurglarReactionBroadcastParams, BurglarReaction);

            // For example, a household object net worth of 20000 with a stealing quota of 0.1
            // gives 2000, capped at MaxValueOfStolenGoods; with a threshold of 0.1 the leeway is
            // then 200.
            Quota = (int)Math.Min(lot.EffectiveHousehold.NetWorthOfHouseholdObjects * Burglar.StealingQuota, Burglar.MaxValueOfStolenGoods);
            AbsQuotaThreshhold = (int)(Quota * Burglar.QuotaThreshold);

            // Alarms armed here go off when the burglar is detected and are disarmed again in
            // CleanUp or when the burglar leaves the lot.
            lot.ArmAllBurglarAlarms();

            SetState(new RouteToLot(this));

            ScheduleSwitchWorkerToServiceOutfit();
        }

        /// <summary>
        /// Called from RouteToLot.Init to mark the service as started.
        /// </summary>
        public override void OnServiceStarting()
        {
            mbServiceStarted = true;
        }

        /// <summary>
        /// Rebuilds the broadcaster that was not saved, but only if it is missing and the situation
        /// still has a worker.
        /// </summary>
        public override void PostLoad()
        {
            base.PostLoad();

            if (mReactToBurglar == null && Worker != null)
            {
                mReactToBurglar = new ReactionBroadcaster((IGameObject)Worker, kBurglarReactionBroadcastParams, new ReactionBroadcaster.BroadcastCallback(BurglarReaction));
            }
        }

        /// <summary>
        /// Disposing the broadcaster stops all further BurglarReaction calls; the wait states and
        /// Leave call this once the burglar should no longer alarm anyone.
        /// </summary>
        public void RemoveBroadcaster()
        {
            if (mReactToBurglar != null)
            {
                mReactToBurglar.Dispose();
                mReactToBurglar = null;
            }
        }

        /// <summary>
        /// Takes the defend motive away from each Sim recorded in mReactingSims, skipping any whose
        /// Motives is null.
        /// </summary>
        public void RemoveBurglarMotive()
        {
            foreach (Sim c in mReactingSims)
            {
                if (c.Motives != null)
                {
                    c.Motives.RemoveMotive(CommodityKind.DefendAgainstBurglar);
                }
            }
        }

        /// <summary>
        /// Records a Sim as having reacted and gives it the defend motive and a burglary topic to
        /// talk about. BurglarReaction and SetToReactToPetState check mReactingSims before calling
        /// it; the sleeper wake-ups in Stealing and ReactToPet call it directly.
        /// </summary>
        private void BurglarFirstTimeEncounter(Sim s)
        {
            mReactingSims.Add(s);

            // Only Sims that already know the burglar lose liking toward them; strangers have no
            // relationship to hurt.
            if ((!Relationship.AreStrangers(s, Worker)))
            {
                Relationship r = Relationship.Get(s.SimDescription, Worker.SimDescription, true);
                r.LTR.UpdateLiking(Burglar.BurglarReactionRelationshipHit);
            }

            s.Motives.CreateMotive(CommodityKind.DefendAgainstBurglar);

            ActiveTopic.AddToSim(s, "Talk About Burglary");
        }

        /// <summary>
        /// Broadcaster callback run for each Sim in range. It returns early for police and when the
        /// burglar's own burglar situation is already reacting to an occult Sim. Otherwise it
        /// either records a scaring occult Sim or queues a fight or panic reaction for the Sim.
        /// </summary>
        private void BurglarReaction(Sim s, ReactionBroadcaster broadcaster)
        {
            BurglarSituation currentSituation = null;
            // Takes the first BurglarSituation among the burglar's situations to read its occult
            // flag.
            foreach (Situation situation in Worker.Autonomy.SituationComponent.Situations)
            {
                if (situation is BurglarSituation)
                {
                    currentSituation = situation as BurglarSituation;
                    break;
                }
            }

            if (s.Service is Police)
                return;

            if (currentSituation != null)
            {
                if (currentSituation.mIsReactingToOccult)
                    return;
            }

            // A scaring occult Sim only counts when it is in the burglar's room; a steal in
            // progress is cancelled so Steal.Run and the next Stealing.Init can see mOccultSim and
            // leave.
            if (s.OccultManager.ScaresBurglar())
            {
                if (s.RoomId == Worker.RoomId)
                {
                    mOccultSim = s;
                    if (Worker.CurrentInteraction is Stealing.Steal)
                    {
                        Worker.AddExitReason(ExitReason.Canceled);
                    }
                }
            }
            else
            {
                // Sims on another lot only react when both are outside.
                if (Worker.LotCurrent != s.LotCurrent && (Worker.RoomId != 0 || s.RoomId != 0))
                    return;

                // Pets already busy guarding an object or the house are left alone, since their
                // guard interactions handle the burglar.
                if (s.IsPet)
                {
                    InteractionInstance petInteraction = s.InteractionQueue.GetHeadInteraction();

                    if (petInteraction is GuardObject ||
                        petInteraction is GuardTheHouse)
                        return;
                }

                if (!mReactingSims.Contains(s))
                {
                    BurglarFirstTimeEncounter(s);
                }

                // Looks for a queued "Fight!" social aimed at the burglar so a Sim already
                // fighting does not also get a ReactToBurglar.
                bool fightingSomeone = false;
                foreach (InteractionInstance ii in s.InteractionQueue.InteractionList)
                {
                    SocialInteractionA socialInteractionA = ii as SocialInteractionA;
                    if (socialInteractionA != null)
                    {
                        SocialInteractionA.Definition definition = socialInteractionA.InteractionDefinition as SocialInteractionA.Definition;

                        if (definition != null)
                        {
                            if (definition.ActionKey == "Fight!" && ii.Target == Worker)
                            {
                                fightingSomeone = true;
                                break;
                            }
                        }
                    }
                }

                // A sleeping human only reacts if brave, oddly powerful or able to apprehend
                // burglars; awake humans always qualify. The reaction is added once per queue.
                if (s.IsHuman)
                {
                    if (!s.IsSleeping || s.HasTrait(TraitNames.Brave) || s.BuffManager.HasElement(BuffNames.OddlyPowerful) || s.HasTrait(TraitNames.CanApprehendBurglar))
                    {
                        if (!s.InteractionQueue.HasInteractionOfType(ReactToBurglar.Singleton) && !fightingSomeone)
                        {
                            s.InteractionQueue.Add(ReactToBurglar.Singleton.CreateInstance(Worker, s, new InteractionPriority(InteractionPriorityLevel.High, 0f), false, true));
                        }
                    }
                }
                else
                {
                    // A sleeping pet only reacts if it has the brave pet trait; the negative
                    // reaction is added only if the queue does not already hold it.
                    if (!s.IsSleeping || s.HasTrait(TraitNames.BravePet))
                    {
                        s.InteractionQueue.AddAfterCheckingForDuplicates(PetReactions.ReactNegativePet.Singleton.CreateInstance(Worker, s, new InteractionPriority(InteractionPriorityLevel.High, 0f), false, true));
                    }
                }
            }
        }



        /// <summary>
        /// Defeated burglars leave empty-handed and return the loot; any other leave keeps it.
        /// </summary>
        public override void SetToLeave()
        {
            if (HasBeenDefeated)
            {
                SetState(new LeaveUnsuccessful(this));
            }
            else
            {
                SetState(new LeaveSuccessful(this));
            }
        }

        /// <summary>
        /// These static helpers find the burglar situation the actor belongs to and switch its
        /// state; they do nothing when the actor has none.
        /// </summary>
        public static void SetToLeavingUnsuccessfulState(Sim actor)
        {
            BurglarSituation situation = ServiceSituation.FindServiceSituationInvolving(actor) as BurglarSituation;
            if (situation != null)
                situation.SetState(new LeaveUnsuccessful(situation));
        }

        public static void SetToWaitToBeApprehendedState(Sim actor)
        {
            BurglarSituation situation = ServiceSituation.FindServiceSituationInvolving(actor) as BurglarSituation;
            if (situation != null)
                situation.SetState(new WaitToBeApprehended(situation));
        }

        public static void SetToWaitByCarState(Sim actor)
        {
            BurglarSituation situation = ServiceSituation.FindServiceSituationInvolving(actor) as BurglarSituation;
            if (situation != null)
                situation.SetState(new WaitByCar(situation));
        }

        public static void SetToReactToAlarmState(Sim actor, BurglarAlarm alarm)
        {
            BurglarSituation situation = ServiceSituation.FindServiceSituationInvolving(actor) as BurglarSituation;
            if (situation != null)
                situation.SetState(new ReactToAlarm(situation, alarm));
        }

        public static bool HasBurglarBeenApprehended(Sim actor)
        {
            BurglarSituation situation = ServiceSituation.FindServiceSituationInvolving(actor) as BurglarSituation;
            return situation != null && situation.HasBeenApprehended;
        }

        public static void ReturnAllStolenGoods(Sim actor)
        {
            BurglarSituation situation = ServiceSituation.FindServiceSituationInvolving(actor) as BurglarSituation;
            if (situation != null)
                situation.ReturnStolenGoods();
        }

        /// <summary>
        /// Only starts the pet reaction for a pet not yet recorded and only while the burglar is
        /// arriving or stealing, so an ongoing leave or wait is not interrupted.
        /// </summary>
        public static void SetToReactToPetState(Sim actor, Sim pet)
        {
            BurglarSituation situation = ServiceSituation.FindServiceSituationInvolving(actor) as BurglarSituation;
            if (situation != null)
            {
                if (!situation.mReactingSims.Contains(pet))
                {
                    if (situation.Child is Stealing || situation.Child is RouteToLot)
                    {
                        situation.BurglarFirstTimeEncounter(pet);
                        situation.SetState(new ReactToPet(situation, pet));
                    }
                }
            }
        }

        /// <summary>
        /// Also decrements the autonomy-disabled counter that WaitToBeApprehended, WaitToBeFought
        /// and WaitByCar increment.
        /// </summary>
        public override void RestoreMotives()
        {
            base.RestoreMotives();
            Worker.Autonomy.DecrementAutonomyDisabled();
        }

        /// <summary>
        /// Ends the service with the worker kept in the world: mDestroyWorkerOnExit is cleared
        /// before Exit so the Sim is not destroyed.
        /// </summary>
        public override void EndService()
        {
            RestoreMotives();
            Worker.Service = null;
            mDestroyWorkerOnExit = false;
            this.Exit();
        }

        /// <summary>
        /// Undoes what the situation set up: disarms alarms, removes the defend motives, shows
        /// socials on the burglar again and disposes the broadcaster before the base cleanup runs.
        /// </summary>
        protected override void CleanUp()
        {
            Lot.DisarmAllBurglarAlarms();
            RemoveBurglarMotive();
            Worker.SimDescription.ShowSocialsOnSim = true;
            RemoveBroadcaster();
            base.CleanUp();
        }

        /// <summary>
        /// Scans the burglar's queue for an interaction linked to a social interaction whose action
        /// key is "Fight!", meaning another Sim is fighting the burglar right now.
        /// </summary>
        private bool IsBurglarBeingFought()
        {
            bool fightingSomeone = false;
            SocialInteractionA socialInteractionA;

            foreach (InteractionInstance ii in Worker.InteractionQueue.InteractionList)
            {
                socialInteractionA = ii.LinkedInteractionInstance as SocialInteractionA;
                if (socialInteractionA != null)
                {
                    SocialInteractionA.Definition definition = socialInteractionA.InteractionDefinition as SocialInteractionA.Definition;

                    if (definition.ActionKey == "Fight!")
                    {
                        fightingSomeone = true;
                        break;
                    }
                }
            }
            return fightingSomeone;
        }

        /// <summary>
        /// Puts every stolen object into the household's shared family inventory, then empties the
        /// list so the goods cannot be handed back or paid out again.
        /// </summary>
        public void ReturnStolenGoods()
        {
            Inventory inventory = Lot.EffectiveHousehold.SharedFamilyInventory.Inventory;

            foreach (GameObject go in StolenObjects)
            {
                inventory.TryToAdd(go);
            }

            StolenObjects.Clear();
        }

        #region Interactions

        /// <summary>
        /// Interaction queued on a Sim who noticed the burglar; the Sim is the actor and the
        /// burglar is the target.
        /// </summary>
        public sealed class ReactToBurglar : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Both the reacting Sim and the burglar are made to run.
                RequestWalkStyle(Sim.WalkStyle.Run);
                RequestWalkStyle(Target, Sim.WalkStyle.Run);

                // A Sim with the SomeoneToWatchOverMe buff attacks if any other Sim on its lot has
                // the PromiseToProtect buff.
                bool  sleepytime = Actor.BuffManager.HasElement(BuffNames.SomeoneToWatchOverMe);
                // see if Actor is watching over protectee
                bool isWatchingOverProtectee = false;
                if (sleepytime)
                {
                    foreach (Sim s in Actor.LotCurrent.GetSims())
                    {
                        if (s != Actor)
                        {
                            if (s.BuffManager.HasElement(BuffNames.PromiseToProtect))
                            { isWatchingOverProtectee = true; }
                        }
                    }
                }

                bool shouldAttack = Actor.HasTrait(TraitNames.Brave) || Actor.BuffManager.HasElement(BuffNames.OddlyPowerful) || Actor.HasTrait(TraitNames.CanApprehendBurglar) || isWatchingOverProtectee || Actor.SimDescription.IsBonehilda;

                // A coward gets a scared buff pointing at the burglar and then either faints,
                // pushed three priority points above its inherited priority so it runs next, or
                // runs away. This happens even if the Sim later also attacks.
                if (Actor.HasTrait(TraitNames.Coward))
                {
                    Actor.BuffManager.AddElement(BuffNames.Scared, Origin.FromBurglar);

                    BuffScared.BuffInstanceScared bis = Actor.BuffManager.GetElement(BuffNames.Scared) as BuffScared.BuffInstanceScared;
                    if (bis != null)
                        bis.ScaryObject = Target;

                    if (RandomUtil.RandomChance01(TraitTuning.CowardTraitChanceToFaintWhenSeeingBurglar))
                    {
                        InteractionPriority priority = new InteractionPriority(Actor.InheritedPriority().Level, Actor.InheritedPriority().Value + 3f);
                        Actor.InteractionQueue.AddNext(TraitFunctions.CowardTraitFaint.Singleton.CreateInstance(Actor, Actor, priority, false, false));
                    }
                    else
                        TraitFunctions.CowardTraitPushRunAwayInteraction(Actor, Target);
                }

                // Attackers skip the approach route; others panic only if they can route to
                // between 2.5 and 3.5 metres from the burglar.
                if (shouldAttack || Actor.RouteToDynamicObjectRadius(Target, 2.5f, 3.5f, null, null))
                {
                    if (shouldAttack)
                    {
                        // Queues a "Fight!" social with the burglar as target at high priority,
                        // placed next in the queue; IsBurglarBeingFought later detects it.
                        SituationSocial.Definition definition = new SituationSocial.Definition("Fight!", new string[0], null, false);
                        InteractionInstance ii = definition.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.High), false, true);

                        Actor.InteractionQueue.AddNext(ii);
                    }
                    else
                    {
                        Actor.RouteTurnToFace(Target.Position);

                        // The panic reuses the fire reaction state machine's Panic animation.
                        EnterStateMachine("ReactToFire", "Enter", "x");
                        AnimateSim("Panic");
                        AnimateSim("Exit");
                    }
                }

                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, ReactToBurglar>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        #endregion

        #region Service Roles

        /// <summary>
        /// First state: walks the burglar to the lot, sneaking, and then hands over to Stealing.
        /// </summary>
        public class RouteToLot : ChildSituation<BurglarSituation>
        {
            private const string sLocalizationKey = "Gameplay/Services/BurglarSituation/RouteToLot";
            new private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters); ;
            }
            private RouteToLot()
            {
            }

            public RouteToLot(BurglarSituation parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Runs when the state is entered: marks the service started, makes the burglar
            /// visible, plays the arrival sting and sets the game speed to normal before forcing
            /// the route.
            /// </summary>
            public override void Init(BurglarSituation parent)
            {
                parent.OnServiceStarting();
                parent.MakeServiceSimVisible();

                Audio.StartSound("sting_burglar_arrive");
                Gameflow.SetGameSpeed(Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.Gameplay);

                RequestWalkStyle(parent.Worker, Sim.WalkStyle.Sneak);

                ForceSituationSpecificInteraction(Lot, parent.Worker,
                    GoToLot.Singleton, null, OnRoute, OnRouteFailed, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior));
            }

            private void OnRoute(Sim actor, float x)
            {
                CheckForCameraNotification();
                PushBonehilda(actor);
                Parent.SetState(new Stealing(Parent));
            }

            /// <summary>
            /// A failed route still counts as arrival if the burglar already stands on the target
            /// lot; otherwise the state exits.
            /// </summary>
            private void OnRouteFailed(Sim actor, float x)
            {
                if (actor.LotCurrent == Parent.Lot)
                {
                    CheckForCameraNotification();
                    PushBonehilda(actor);
                    Parent.SetState(new Stealing(Parent));
                }
                else
                {
                    Exit();
                }
            }

            /// <summary>
            /// Shows a notification that focuses on the burglar, but only when the camera is not
            /// already on the lot.
            /// </summary>
            void CheckForCameraNotification()
            {
                if (!Camera.CameraTargetWithInLot(Parent.Lot))
                {

                    Camera.CameraNotification.ShowNotificationAndFocusOnSim(Parent.Worker.ObjectId, LocalizeString("BurglarOnLot"), Parent.Worker);
                }
            }

            /// <summary>
            /// Offers the burglar to each Bonehilda coffin on the lot and stops at the first coffin
            /// that accepts.
            /// </summary>
            private void PushBonehilda(Sim actor)
            {
                IBonehildaCoffin[] coffins = actor.LotCurrent.GetObjects<IBonehildaCoffin>();
                // only have first one work for now
                foreach (IBonehildaCoffin coffin in coffins)
                {
                    if (coffin.DealWithBurglar(actor))
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Lets Stealing give the situation to whatever steal interaction an object supplies, so
        /// that interaction can record its loot.
        /// </summary>
        public interface IStealInteraction
        {
            void SetBurglarSituation(BurglarSituation parent);
        }
         
        /// <summary>
        /// One steal pass: picks an object and forces its steal interaction. After a short delay it
        /// re-enters a new Stealing state to pick again, or leaves once nothing fits the quota.
        /// </summary>
        public class Stealing : ChildSituation<BurglarSituation>
        {
            /// <summary>
            /// Default steal interaction: routes to the target, plays the steal animation with an
            /// effect, and then takes the object out of the world.
            /// </summary>
            public class Steal : Interaction<Sim, GameObject>, IStealInteraction
            {
                static Vector3 kEffectOffset = new Vector3(0f, 0.95f, 0f);
                BurglarSituation mBurglarSituation;

                VisualEffect mStealEffect;
                /// <summary>
                /// True only while this interaction is the one that disabled the target's
                /// interactions, so Cleanup re-enables only what it disabled.
                /// </summary>
                bool mbTargetDisabled;

                public static readonly InteractionDefinition Singleton = new Definition();

                public override void Cleanup()
                {
                    if ((mbTargetDisabled) && (Target.InteractionsDisabled))
                    {
                        Target.EnableInteractions();
                        mbTargetDisabled = false;
                    }

                    base.Cleanup();
                }

                /// <summary>
                /// Evicts any Sim using the target or anything in its slots, locks the target,
                /// routes close to it and plays the steal; it returns false if the route fails, the
                /// target is in use again or an occult Sim has scared the burglar.
                /// </summary>
                protected override bool Run()
                {
                    List<Sim> actors = Target.ActorsUsingMe;

                    foreach (Sim actor in actors)
                    {
                        actor.AddExitReason(ExitReason.CanceledByScript);
                    }

                    Slot[] slots = Target.GetContainmentSlots();
                    List<GameObject> c;

                    if (slots != null)
                    {
                        c = Target.GetContainedObjectList<GameObject>(slots);

                        if (c != null)
                        {
                            foreach (GameObject go in c)
                            {
                                foreach (Sim a in go.ActorsUsingMe)
                                {
                                    a.AddExitReason(ExitReason.CanceledByScript);
                                }
                            }
                        }
                    }

                    Target.DisableInteractions();
                    mbTargetDisabled = true;

                    Route r = Actor.CreateRoute();
                    r.DoRouteFail = false;
                    // Plans a route to within kStealRouteRadius of the target, limited to the
                    // target's room on the burglar's current lot; DoRouteFail is off so a failure
                    // plays no route-fail reaction.
                    r.PlanToPointRadius(Target.Position, Burglar.kStealRouteRadius, RouteOrientationPreference.NoPreference, Actor.LotCurrent.LotId, new int[] { Target.RoomId });
                    if (!Actor.DoRoute(r))
                    {
                        return false;
                    }

                    if (Target.InUse || ((mBurglarSituation != null) && (mBurglarSituation.mOccultSim != null)))
                    {
                        return false;
                    }

                    mStealEffect = VisualEffect.Create("burglarSteal");
                    mStealEffect.SetPosAndOrient(Target.Position, Target.ForwardVector, Target.UpVector);

                    StandardEntry();
                    EnterStateMachine("Steal", "Enter", "x");
                    // Event 100 of the steal animation fires StartVFX, which starts the effect and
                    // fades the object out mid-animation.
                    AddOneShotScriptEventHandler(100u, new SacsEventHandler(StartVFX));
                    BeginCommodityUpdates();
                    AnimateSim("Steal");
                    EndCommodityUpdates(true);
                    AnimateSim("Exit");
                    StandardExit();

                    // The object is removed and counted only when a situation was handed in
                    // through SetBurglarSituation; without it the animation plays but nothing is
                    // taken.
                    if (mBurglarSituation != null)
                    {
                        Target.UnParent();
                        Target.RemoveFromWorld();
                        TraitFunctions.ItemStolenCallback(Target.LotCurrent.EffectiveHousehold, Origin.FromBurglar);
                        mBurglarSituation.StolenObjects.Add(Target);
                        // CurrentValue grows by the object's Value, which FindObjectToSteal
                        // compares with Quota.
                        mBurglarSituation.CurrentValue += Target.Value;
                    }

                    if (mStealEffect != null)
                    {
                        mStealEffect.Dispose();
                        mStealEffect = null;
                    }

                    return true;
                }

                public void SetBurglarSituation(BurglarSituation parent)
                {
                    mBurglarSituation = parent;
                }

                /// <summary>
                /// Aims the effect's attractor at a point 0.95 up from the burglar's position and
                /// 0.5 ahead along its facing, so the object appears to be drawn into the burglar's
                /// hands.
                /// </summary>
                private void StartVFX(StateMachineClient sender, IEvent evt)
                {
                    Vector3 effectVector = Actor.Position + kEffectOffset;
                    effectVector += Actor.ForwardVector.Normalize() * 0.5f;

                    mStealEffect.SetAttractorLocation(effectVector, 1f);
                    mStealEffect.Start();

                    Target.FadeOut(true);
                }

                private sealed class Definition : InteractionDefinition<Sim, GameObject, Steal>
                {
                    /// <summary>
                    /// Rejects objects in use, objects not marked stealable and objects in public
                    /// residential rooms.
                    /// </summary>
                    protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        if (target.InUse || !target.IsStealable() || target.IsInPublicResidentialRoom)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }

            /// <summary>
            /// mObjectToSteal is this pass's pick; the two alarm handles belong to this state and
            /// are removed in CleanUp.
            /// </summary>
            GameObject mObjectToSteal;
            AlarmHandle mDelayAlarm = AlarmHandle.kInvalidHandle;
            AlarmHandle mCheckForSteal = AlarmHandle.kInvalidHandle;

            private Stealing()
            {
            }

            public Stealing(BurglarSituation parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Does nothing when the lot has no effective household. During a fire the burglar is
            /// pushed to react to the fire instead. Otherwise police on the lot are told of the
            /// burglar, sleeping light sleepers are woken, and then the burglar either flees an
            /// occult Sim or tries the next object.
            /// </summary>
            public override void Init(BurglarSituation parent)
            {
                RequestWalkStyle(parent.Worker, Sim.WalkStyle.Sneak);

                if (parent.Lot.EffectiveHousehold != null)
                {
                    if (parent.Lot.FireManager.NoFire)
                    {
                        foreach (Sim s in parent.Lot.GetSims())
                        {
                            if (s.Service is Police)
                            {
                                PoliceSituation policeSituation = ServiceSituation.FindServiceSituationInvolving(s) as PoliceSituation;
                                if (policeSituation != null)
                                {
                                    policeSituation.NotifyBurglarArrived(parent.Worker);
                                }
                            }

                            // A sleeping light sleeper gets a burglar balloon shown even in sleep,
                            // is recorded as reacting and is told to call the police if it carries
                            // a phone.
                            if (s.HasTrait(TraitNames.LightSleeper) && s.IsSleeping)
                            {
                                ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData("balloon_burglar");
                                bd.mPriority = ThoughtBalloonPriority.High;
                                bd.Duration = ThoughtBalloonDuration.Medium;
                                bd.LowAxis = ThoughtBalloonAxis.kDislike;
                                bd.mFlags = ThoughtBalloonFlags.ShowIfSleeping;
                                s.ThoughtBalloonManager.ShowBalloon(bd);

                                parent.BurglarFirstTimeEncounter(s);

                                IPhone pp = s.Inventory.Find<IPhone>();

                                if (pp != null)
                                {
                                    InteractionInstance ii = pp.GetCallPoliceSingleton().CreateInstance(pp, s, new InteractionPriority(InteractionPriorityLevel.High), false, true);

                                    // If no call interaction could be created, the Sim's current
                                    // interaction is cancelled instead.
                                    if (ii != null)
                                    {
                                        s.InteractionQueue.AddNext( ii );
                                    }
                                    else
                                    {
                                        s.AddExitReason(ExitReason.CanceledByScript);
                                    }
                                }
                            }
                        }

                        // An occult Sim recorded by BurglarReaction makes the burglar scream and
                        // leave unsuccessfully, and the flag set here blocks further broadcaster
                        // reactions.
                        if (parent.mOccultSim != null)
                        {
                            ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(parent.mOccultSim.GetThoughtBalloonThumbnailKey());
                            bd.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                            bd.LowAxis = ThoughtBalloonAxis.kDislike;
                            parent.Worker.ThoughtBalloonManager.ShowBalloon(bd);
                            parent.mIsReactingToOccult = true;

                            parent.SetState(new LeaveUnsuccessful(parent));
                        }
                        else
                        {
                            mObjectToSteal = FindNextObjectToSteal();

                            if (mObjectToSteal != null)
                            {
                                InteractionDefinition id = mObjectToSteal.GetStealInteraction();

                                // The object's own steal interaction is forced on the burglar with
                                // StealSuccess and StealFailed as callbacks; if it implements
                                // IStealInteraction it receives the situation so it can record its
                                // loot.
                                IStealInteraction ii = base.ForceSituationSpecificInteraction(mObjectToSteal, parent.Worker,
                                    id, null, StealSuccess, StealFailed, InteractionPriorityLevel.NonCriticalNPCBehavior) as IStealInteraction;

                                if (ii != null)
                                {
                                    ii.SetBurglarSituation(parent);
                                }
                            }
                            else
                            {
                                // Nothing left to steal still goes through the delayed check,
                                // which then chooses LeaveSuccessful.
                                CheckIfQuotaMet();
                            }
                        }
                    }
                    else
                    {
                        Lot.FireManager.PushReactToFire(parent.Worker);
                    }
                }
            }

            /// <summary>
            /// Removes both alarms so a replaced Stealing state cannot call back into the
            /// situation.
            /// </summary>
            protected override void CleanUp()
            {
                base.CleanUp();

                AlarmManager.RemoveAlarm(mDelayAlarm);
                mDelayAlarm = AlarmHandle.kInvalidHandle;

                AlarmManager.RemoveAlarm(mCheckForSteal);
                mCheckForSteal = AlarmHandle.kInvalidHandle;
            }

            private void StealSuccess(Sim s, float x)
            {
                Parent.IgnoreObjects.Add(mObjectToSteal);
                CheckIfQuotaMet();
            }

            /// <summary>
            /// A steal that was cancelled, pre-empted or interrupted by a posture change leaves the
            /// object available to retry; any other failure puts it on the ignore list.
            /// </summary>
            private void StealFailed(Sim s, float x)
            {
                if (!Parent.Worker.HasExitReason(ExitReason.HigherPriorityNext | ExitReason.UserCanceled | ExitReason.CanceledByScript | ExitReason.CancelledByPosture))
                {
                    Parent.IgnoreObjects.Add(mObjectToSteal);
                }
                CheckIfQuotaMet();
            }

            /// <summary>
            /// Clears the pick and schedules StealAgain one sim minute later instead of deciding at
            /// once.
            /// </summary>
            private void CheckIfQuotaMet()
            {
                mObjectToSteal = null;

                mDelayAlarm = AlarmManager.AddAlarm(1f, TimeUnit.Minutes, StealAgain, "Burglar Stealing Delay", AlarmType.DeleteOnReset, Parent.Worker);
            }

            /// <summary>
            /// While the burglar is being fought, a repeating three-minute alarm keeps checking;
            /// LeaveOrStealMore runs once the fight is over.
            /// </summary>
            private void StealAgain()
            {
                if (!Parent.IsBurglarBeingFought())
                {
                    LeaveOrStealMore();
                }
                else
                {
                    mCheckForSteal = AlarmManager.AddAlarmRepeating(3, TimeUnit.Minutes, CheckForSteal, 3, TimeUnit.Minutes, "Burglar check for stealing again", AlarmType.DeleteOnReset, Parent.Worker);
                }
            }

            private void CheckForSteal()
            {
                if (!Parent.IsBurglarBeingFought())
                {
                    LeaveOrStealMore();
                }

            }

            /// <summary>
            /// Re-enters a fresh Stealing state, whose Init picks and forces the next object, or
            /// leaves successfully when no object fits.
            /// </summary>
            private void LeaveOrStealMore()
            {
                if (FindNextObjectToSteal() == null)
                {
                    Parent.SetState(new LeaveSuccessful(Parent));
                }
                else
                {
                    Parent.SetState(new Stealing(Parent));
                }
            }

            /// <summary>
            /// An object qualifies if it has positive value, is not in use, is stealable, is not
            /// ignored, is in the world and is on the burglar's lot. An object with containment
            /// slots must also hold nothing.
            /// </summary>
            private bool CanBeStolen(GameObject obj)
            {
                if (obj.Value > 0 && !obj.InUse && obj.IsStealable() && !(Parent.IgnoreObjects.Contains(obj) || !obj.InWorld))
                {
                    if (obj.LotCurrent == Parent.Lot)
                    {
                        Slot[] slots = obj.GetContainmentSlots();

                        if (slots != null)
                        {
                            List<GameObject> c = obj.GetContainedObjectList<GameObject>(slots);
                            return c.Count == 0;
                        }

                            // Objects without containment slots are always stealable.
                            return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Tries a quota-fitting object first. Only if nothing has been stolen yet does it fall
            /// back to the cheapest stealable object, so the burglar takes at least one item even
            /// when every item overshoots the quota.
            /// </summary>
            private GameObject FindNextObjectToSteal()
            {
                GameObject temp = FindObjectToSteal(false);

                if (temp == null && Parent.StolenObjects.Count == 0)
                {
                    temp = FindObjectToSteal(true);
                }

                return temp;
            }

            /// <summary>
            /// Sorts by Value from highest to lowest, so the first fitting object is the most
            /// valuable one and the last element is the cheapest.
            /// </summary>
            private class ObjectValueComparerDescending : IComparer<GameObject>
            {
                #region IComparer<GameObject> Members

                public int Compare(GameObject x, GameObject y)
                {
                    if (x.Value > y.Value)
                        return -1;
                    else if (x.Value < y.Value)
                        return 1;
                    else
                        return 0;
                }

                #endregion
            }

            /// <summary>
            /// Returns null once the object count cap is reached or the remaining quota is within
            /// the leeway. For example, with Quota 2000, leeway 200 and CurrentValue 1850, the
            /// remaining 150 is at most 200, so the search stops.
            /// </summary>
            private GameObject FindObjectToSteal(bool bTakeCheapest)
            {
                if (Parent.StolenObjects.Count >= Burglar.MaxNumberOfObjectsToSteal)
                    return null;

                int remainingQuota = Parent.Quota - Parent.CurrentValue;

                // If the value left to steal is below our threshold of quota leakage there's nothing more to steal.
                if (remainingQuota <= Parent.AbsQuotaThreshhold)
                    return null;

                List<GameObject> objects = Lot.GetObjects<GameObject>(CanBeStolen);

                objects.Sort(new ObjectValueComparerDescending());

                // In cheapest mode the lowest-valued candidate is taken without checking it
                // against the quota.
                if (bTakeCheapest && objects.Count > 0)
                {
                    return objects[objects.Count - 1];
                }

                foreach (GameObject obj in objects)
                {
                    if (obj.Value == 0)
                        continue;

                    // For example, with Quota 2000, leeway 200 and CurrentValue 1200: an object
                    // worth 1100 gives 2300, which is 300 over and is skipped, while an object
                    // worth 950 gives 2150, which is only 150 over and is taken.
                    int totalValue = obj.Value + Parent.CurrentValue;

                    // If adding this object to our stolen goods keeps us below our quota or approaches the quota within our quota leakage.
                    if (totalValue <= Parent.Quota || Math.Abs(Parent.Quota - totalValue) <= Parent.AbsQuotaThreshhold)
                    {
                        return obj;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Makes the burglar freak out at a sounding alarm and then leave, keeping what was stolen.
        /// </summary>
        public class ReactToAlarm : ChildSituation<BurglarSituation>
        {
            BurglarAlarm mAlarm;

            public ReactToAlarm()
            {
            }

            public ReactToAlarm(BurglarSituation parent, BurglarAlarm alarm)
                : base(parent)
            {
                mAlarm = alarm;
            }

            /// <summary>
            /// Only the success callback is given, so the change to LeaveSuccessful happens only
            /// after the freak-out finishes normally.
            /// </summary>
            public override void Init(BurglarSituation parent)
            {
                base.ForceSituationSpecificInteraction(mAlarm, parent.Worker,
                    FreakOutAboutAlarm.Singleton, null, FreakOutFinished, null, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, kFreakOutPriorityLevel));
            }

            public void FreakOutFinished(Sim sim, float x)
            {
                Parent.SetState(new LeaveSuccessful(Parent));
            }
        }

        public class ReactToPet : ChildSituation<BurglarSituation>
        {
            /// <summary>
            /// Panic loop the burglar plays while facing a guarding pet; the actor is the burglar
            /// and the target is the pet.
            /// </summary>
            public class ReactToGuardPet : Interaction<Sim, Sim>
            {
                public static readonly InteractionDefinition Singleton = new Definition();

                float mStartTime;
                float mTotalTimeToFreakOut;

                protected override bool Run()
                {
                    Actor.RouteTurnToFace(Target.Position);

                    EnterStateMachine("ReactToFire", "Enter", "x");
                    AnimateSim("Panic");

                    ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());
                    bd.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    bd.Duration = ThoughtBalloonDuration.Medium;
                    Actor.ThoughtBalloonManager.ShowBalloon(bd);

                    mStartTime = SimClock.ElapsedTime(TimeUnit.Minutes);
                    // The panic lasts a random number of sim minutes within GuardTheHouse's
                    // freak-out range, measured from mStartTime.
                    mTotalTimeToFreakOut = RandomUtil.GetFloat(GuardTheHouse.kBurglarFreakOutTimeRange[0], GuardTheHouse.kBurglarFreakOutTimeRange[1]);

                    bool b = DoLoop(ExitReason.Default, new InsideLoopFunction(ReactLoop), mCurrentStateMachine);

                    AnimateSim("Exit");

                    return b;
                }

                /// <summary>
                /// Each loop turns the burglar to face the pet. Once the time is up the loop ends,
                /// unless police are on the lot, in which case the timer restarts and the panic
                /// continues.
                /// </summary>
                void ReactLoop(StateMachineClient smc, LoopData ld)
                {
                    if (SimClock.ElapsedTime(TimeUnit.Minutes) - mStartTime > mTotalTimeToFreakOut)
                    {
                        if (Actor.LotCurrent.GetPoliceOnLot() != null)
                        {
                            mStartTime = SimClock.ElapsedTime(TimeUnit.Minutes);
                        }
                        else
                        {
                            Actor.AddExitReason(ExitReason.Finished);
                        }
                    }
                    Actor.RouteTurnToFace(Target.Position);
                }

                private sealed class Definition : InteractionDefinition<Sim, Sim, ReactToGuardPet>
                {
                    /// <summary>
                    /// Only a Sim whose service is a burglar can run this interaction.
                    /// </summary>
                    protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return a.Service is Burglar;
                    }
                }
            }

            Sim mPet;

            public ReactToPet()
            {
            }

            public ReactToPet(BurglarSituation parent, Sim pet)
                : base(parent)
            {
                mPet = pet;
            }

            /// <summary>
            /// Wakes every sleeping household member as a light sleeper is woken in Stealing, but
            /// only when there is no fire. Then either forces the panic at the pet or goes straight
            /// back to stealing.
            /// </summary>
            public override void Init(BurglarSituation parent)
            {
                if (parent.Lot.FireManager.NoFire)
                {
                    foreach (Sim sim in parent.Lot.EffectiveHousehold.Sims)
                    {

                        if (sim.IsSleeping)
                        {

                            ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData("balloon_burglar");
                            bd.mPriority = ThoughtBalloonPriority.High;
                            bd.Duration = ThoughtBalloonDuration.Medium;
                            bd.LowAxis = ThoughtBalloonAxis.kDislike;
                            bd.mFlags = ThoughtBalloonFlags.ShowIfSleeping;
                            sim.ThoughtBalloonManager.ShowBalloon(bd);

                            parent.BurglarFirstTimeEncounter(sim);

                            IPhone pp = sim.Inventory.Find<IPhone>();

                            if (pp != null)
                            {
                                InteractionInstance ii = pp.GetCallPoliceSingleton().CreateInstance(pp, sim, new InteractionPriority(InteractionPriorityLevel.High), false, true);

                                if (ii != null)
                                {
                                    sim.InteractionQueue.AddNext(ii);
                                }
                                else
                                {
                                    sim.AddExitReason(ExitReason.CanceledByScript);
                                }
                            }
                        }
                    }
                }

                // An aggressive pet always causes the panic; any other pet causes it only by
                // chance.
                if (mPet.HasTrait(TraitNames.AggressivePet) || RandomUtil.RandomChance01(GuardTheHouse.kChanceForBurglarToFreakOutAtBarkingPet))
                {
                    base.ForceSituationSpecificInteraction(mPet, parent.Worker,
                        ReactToGuardPet.Singleton, null, ReactionFinished, null, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, 3f));
                }
                else
                {
                    Parent.SetState(new Stealing(Parent));
                }
            }

            /// <summary>
            /// After the panic an aggressive pet always drives the burglar off empty-handed;
            /// otherwise it is a second chance roll between leaving and stealing on.
            /// </summary>
            public void ReactionFinished(Sim sim, float x)
            {
                if (mPet.HasTrait(TraitNames.AggressivePet) || RandomUtil.RandomChance01(GuardTheHouse.kChanceForBurglarToRunAwayAfterFreakOut))
                {
                    Parent.SetState(new LeaveUnsuccessful(Parent));
                }
                else
                {
                    Parent.SetState(new Stealing(Parent));
                }
            }
        }

        /// <summary>
        /// Holds the burglar still for an arrest: no more reactions are broadcast and autonomy is
        /// disabled.
        /// </summary>
        public class WaitToBeApprehended : ChildSituation<BurglarSituation>
        {
            public WaitToBeApprehended()
            {
            }

            public WaitToBeApprehended(BurglarSituation parent)
                : base(parent)
            {
            }

            public override void Init(BurglarSituation parent)
            {
                parent.RemoveBroadcaster();
                parent.Worker.Autonomy.IncrementAutonomyDisabled();
            }
        }


        /// <summary>
        /// Keeps the burglar on the lot and open to socials so Sims can fight it, checking every
        /// half hour whether it should still stay.
        /// </summary>
        public class WaitToBeFought : ChildSituation<BurglarSituation>
        {
            AlarmHandle mLotCheckAlarm = AlarmHandle.kInvalidHandle;

            public WaitToBeFought()
            {
            }

            public WaitToBeFought(BurglarSituation parent)
                : base(parent)
            {
            }

            public override void Init(BurglarSituation parent)
            {
                parent.Worker.EnableSocialsOnSim();
                parent.Worker.Autonomy.IncrementAutonomyDisabled();

                if (parent.Worker.LotCurrent != parent.Lot)
                {
                    ForceSituationSpecificInteraction(parent.Lot, parent.Worker,
                        Core.GoToLot.Singleton, null, null, null);
                }

                mLotCheckAlarm = parent.Worker.AddAlarmRepeating(0.5f, TimeUnit.Hours, DoLotCheck, 0.5f, TimeUnit.Hours, "Burglar WaitToBeFought check alarm", AlarmType.DeleteOnReset);
            }

            /// <summary>
            /// Looks up police assigned to the active household's home lot; if there are none, or
            /// no Police service exists, the burglar is sent to leave by way of SetToLeave.
            /// </summary>
            private void DoLotCheck()
            {
                List<Sim> policeHere = new List<Sim>();

                Police police = Police.Instance;

                if (police != null)
                {
                    policeHere = police.GetSimsAssignedToLot(Household.ActiveHousehold.LotHome);
                }

                if (policeHere.Count == 0)
                {
                    Parent.SetToLeave();
                }
            }

            protected override void CleanUp()
            {
                base.CleanUp();
                Parent.Worker.RemoveAlarm(mLotCheckAlarm);
                mLotCheckAlarm = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Sends the caught burglar to the police car with autonomy off and the queue cleared.
        /// </summary>
        public class WaitByCar : ChildSituation<BurglarSituation>
        {
            public WaitByCar()
            {
            }

            public WaitByCar(BurglarSituation parent)
                : base(parent)
            {
            }

            public override void Init(BurglarSituation parent)
            {
                RequestWalkStyle(parent.Worker, Sim.WalkStyle.Walk);

                parent.RemoveBroadcaster();
                parent.Worker.Autonomy.IncrementAutonomyDisabled();
                parent.Worker.InteractionQueue.CancelAllInteractions();

                ForceSituationSpecificInteraction(Lot, parent.Worker,
                    PoliceSituation.GoToPoliceCar.Singleton, null, OnRoute, OnRoute);
            }

            /// <summary>
            /// Used for both route success and failure, so reaching the car or failing to reach it
            /// marks the burglar apprehended.
            /// </summary>
            private void OnRoute(Sim sim, float x)
            {
                Parent.HasBeenApprehended = true;
            }
        }

        /// <summary>
        /// Shared leave logic. The subclasses decide what happens to the loot, add their own
        /// behaviour on leaving and re-enter their own state.
        /// </summary>
        public abstract class Leave : ChildSituation<BurglarSituation>
        {
            EventListener mLeftLotListener;

            protected abstract void CustomLeaveBehavior();
            protected abstract void DealWithStolenGoods();
            protected abstract void DoLeave();

            AlarmHandle mCheckForLeaveAlarm = AlarmHandle.kInvalidHandle;

            public Leave()
            {
            }

            public Leave(BurglarSituation parent)
                : base(parent)
            {
            }

            /// <summary>
            /// The left-lot listener is re-registered after a load only if it had not yet
            /// completed.
            /// </summary>
            public override void PostLoad()
            {
                base.PostLoad();
                if ((mLeftLotListener != null) && (!mLeftLotListener.IsCompleted))
                {
                    EventTracker.AddListener(mLeftLotListener);
                }
            }

            protected override void CleanUp()
            {
                RemoveListeners();
                RemoveAlarm();
                base.CleanUp();
            }

            protected void RemoveListeners()
            {
                if (mLeftLotListener != null)
                {
                    EventTracker.RemoveListener(mLeftLotListener);
                    mLeftLotListener = null;
                }
            }

            protected void RemoveAlarm()
            {
                Parent.Worker.RemoveAlarm(mCheckForLeaveAlarm);
                mCheckForLeaveAlarm = AlarmHandle.kInvalidHandle;
            }

            /// <summary>
            /// While being fought the burglar stays put and polls every three minutes. Otherwise it
            /// registers for its own move to another lot, runs, stops broadcasting unless fleeing
            /// an occult Sim, and routes away.
            /// </summary>
            public override void Init(BurglarSituation parent)
            {
                if (Parent.IsBurglarBeingFought())
                {
                    SetupAlarm();
                }
                else
                {
                    CustomLeaveBehavior();

                    mLeftLotListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, BurglarLeft, parent.Worker);

                    RequestWalkStyle(parent.Worker, Sim.WalkStyle.Run);

                    if (!Parent.mIsReactingToOccult)
                    {
                        parent.RemoveBroadcaster();
                    }
                    LotManager.SetAutoGameSpeed(ServiceType.Burglar);

                    // Prefers the closest hideout rabbit hole; without one it goes to the first
                    // lot that is neither the burglar's target nor a world lot.
                    RabbitHole hideout = RabbitHole.GetClosestRabbitHoleOfType(RabbitHoleType.Hideout, parent.Worker.Position);
                    
                    if (hideout != null)
                    {
                        base.ForceSituationSpecificInteraction(hideout, parent.Worker,
                            EnterRabbitHole.Singleton, null, OnRoute, OnRouteFail, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior));
                    }
                    else
                    {
                        List<Lot> allLots = LotManager.AllLots;
                        foreach(Lot lot in allLots)
                        {
                            if (lot != Lot && !lot.IsWorldLot)
                            {
                                base.ForceSituationSpecificInteraction(lot, parent.Worker,
                                    GoToLot.Singleton, null, OnRoute, OnRouteFail, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior));
                                break;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Only one leave-check alarm exists at a time; the handle check stops a second one
            /// being added.
            /// </summary>
            private void SetupAlarm()
            {
                if (mCheckForLeaveAlarm == AlarmHandle.kInvalidHandle)
                {
                    mCheckForLeaveAlarm = Parent.Worker.AddAlarmRepeating(3, TimeUnit.Minutes, CheckForLeave, 3, TimeUnit.Minutes, "Burglar check for leave alarm", AlarmType.DeleteOnReset);
                }
            }

            /// <summary>
            /// Runs when the burglar moves to a lot. It handles the loot once, disarms the target
            /// lot's alarms and cancels the current interaction of each Sim in the burglar's
            /// ReferenceList. Clearing the listener field here means FadeDone will not handle the
            /// loot a second time.
            /// </summary>
            private ListenerAction BurglarLeft(Event e)
            {
                RemoveListeners();
                RemoveAlarm();

                DealWithStolenGoods();

                Parent.Lot.DisarmAllBurglarAlarms();

                foreach (Sim a in (Parent.Worker.ReferenceList))
                {
                    a.AddExitReason(ExitReason.Canceled);
                }
                return ListenerAction.Remove;
            }

            private void OnRoute(Sim actor, float x)
            {
                Exit();
            }

            /// <summary>
            /// The burglar fades out unless the route was cancelled or pre-empted while it was
            /// still on the target lot; in that case the poll alarm retries the leave later.
            /// </summary>
            private void OnRouteFail(Sim actor, float x)
            {
                if (!actor.HasExitReason(ExitReason.HigherPriorityNext | ExitReason.UserCanceled | ExitReason.CanceledByScript | ExitReason.CancelledByPosture) || (actor.LotCurrent != Parent.Lot))
                {
                    actor.FadeOut(false, GameObject.kGlobalObjectFadeTime, FadeDone);
                }
                else
                {
                    SetupAlarm();
                }
            }

            /// <summary>
            /// Once the fight ends, DoLeave re-enters the same kind of leave state so Init runs
            /// again.
            /// </summary>
            private void CheckForLeave()
            {
                if (!Parent.IsBurglarBeingFought())
                {
                    DoLeave();
                }
            }

            /// <summary>
            /// Handles the loot only if the left-lot listener is still pending, meaning BurglarLeft
            /// never ran.
            /// </summary>
            private void FadeDone()
            {
                if ((mLeftLotListener != null) && (!mLeftLotListener.IsCompleted))
                {
                    DealWithStolenGoods();
                }

                Exit();
            }
        }

        public class LeaveSuccessful : Leave
        {
            public LeaveSuccessful()
            {
            }

            public LeaveSuccessful(BurglarSituation parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Turns each stolen object into a come-and-see object, pays its value to the burglar's
            /// funds and lists it among the household's out-of-world objects, then sends a robbed
            /// event to each household member.
            /// </summary>
            protected override void DealWithStolenGoods()
            {
                List<GameObject>.Enumerator iter = Parent.StolenObjects.GetEnumerator();
                Household houseHold = Parent.Lot.EffectiveHousehold;

                while (iter.MoveNext())
                {
                    ComeAndSeeObject.CreateComeAndSeeObject(iter.Current, ComeAndSeeType.Burglar);
                    Parent.Worker.ModifyFunds(iter.Current.Value);
                    houseHold.ComeAndSeeOutOfWorldObjects.Add(iter.Current);
                }

                if (houseHold != null)
                {
                    foreach (Sim s in houseHold.Sims)
                    {
                        EventTracker.SendEvent(EventTypeId.kWasRobbed, s);
                    }
                }
            }

            protected override void DoLeave()
            {
                Parent.SetState(new LeaveSuccessful(Parent));
            }

            protected override void CustomLeaveBehavior()
            {
            }
        }

        public class LeaveUnsuccessful : Leave
        {
            public LeaveUnsuccessful()
            {
            }

            public LeaveUnsuccessful(BurglarSituation parent)
                : base(parent)
            {
            }

            /// <summary>
            /// A failed burglary puts every stolen object back into the household's shared
            /// inventory.
            /// </summary>
            protected override void DealWithStolenGoods()
            {
                Parent.ReturnStolenGoods();
            }

            protected override void DoLeave()
            {
                Parent.SetState(new LeaveUnsuccessful(Parent));
            }

            /// <summary>
            /// Hides the burglar's socials while it flees empty-handed; the situation's CleanUp
            /// shows them again.
            /// </summary>
            protected override void CustomLeaveBehavior()
            {
                Parent.Worker.DisableSocialsOnSim();
            }
        }
        #endregion
    }
}
