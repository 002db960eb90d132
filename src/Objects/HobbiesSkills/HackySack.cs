/*
 * Implements a hacky sack that sims carry in their inventory and play either alone or with a
 * partner on the same lot. Each sim's athletic skill level picks the chances of dropping the sack
 * and of an epic trick from the tunable tables, and registered watchers react to those outcomes.
 * Solo play moves the sack into the inventory, routes the sim to a one-person jig, takes the sack
 * out to animate it in a state-machine loop, and then puts it back. Partner play runs as two
 * linked PlayHackyWith instances that share one two-person jig. The initiating instance (X)
 * creates the jig, queues the partner's instance and drives the animation and passing loop, while
 * the partner's instance routes to its own side of the jig and watches whether X is still playing.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using Sims3.UI.CAS;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.HobbiesSkills
{
    public class HackySack : GameObject, IAcademicLabObject, INonPurgeableFromNPCInventory, INotHauntable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent, IWatchable
    {
        #region Localization
        /// <summary>
        /// Substring(6) drops the leading "Sims3." and the dots become slashes, so the key is
        /// "Gameplay/Objects/HobbiesSkills/HackySack".
        /// </summary>
        private static readonly string sLocalizationKey = string.Concat("Sims3.Gameplay.Objects.HobbiesSkills".Substring(6).Replace('.', '/'), "/HackySack");
        private static string LocalizeString(string name, params object[] parameters)
        {
            // Builds the full lookup key by joining the class key and the entry name with a colon,
            // for example "…/HackySack:PlayWith".
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Hackey Sack Tunable

        /// <summary>
        /// Indexed directly by athletic skill level, so it needs 11 entries for levels 0 through
        /// 10, and the values are percentages given to RandomUtil.RandomChance. For example, a
        /// level-3 sim drops the sack on 40% of loop ticks.
        /// </summary>
        [TunableComment("Chance to Fail while playing hacky sack based on Athletic Skill 0-10")]
        [Tunable]
        private static float[] kChanceToDropSackWhilePlaying = { 55f, 50f, 45f, 40f, 35f, 30f, 25f, 20f, 15f, 10f, 5f };

        [TunableComment("Chance to Fail passing based on Athletic Skill 0-10")]
        [Tunable]
        private static float[] kChanceToPassFail = { 55f, 50f, 45f, 40f, 35f, 30f, 25f, 20f, 15f, 10f, 5f };

        /// <summary>
        /// Rolled only on ticks where the sack was not dropped. For example, at level 4 the drop
        /// chance is 35% and the epic chance is 20%, so an epic happens on about 0.65 × 0.2 = 13%
        /// of ticks, and a level-0 sim never gets one.
        /// </summary>
        [TunableComment("Chance to perform an epic success based on athletic skill 0-10")]
        [Tunable]
        private static float[] kChanceToEpicSuccess = { 0f, 5f, 10f, 15f, 20f, 25f, 30f, 35f, 40f, 45f, 50f };

        /// <summary>
        /// Measured from the loop lifetime of the last pass (mPassTime). Before this much time has
        /// passed, the holder rolls for drop and epic; after it, each tick rolls only for a pass.
        /// </summary>
        [TunableComment("Duration in Sim mins the Sim will hold onto the Hacky before they start trying to pass")]
        [Tunable]
        private static float kDurationOfHackyBeforeTryToPass = 1.0f * 60.0f; //1 Sim hours

        /// <summary>
        /// Rolled on each tick once the holding time is up. A failed roll means nothing happens
        /// that tick, because drop and epic rolls stop until a pass succeeds.
        /// </summary>
        [TunableComment("Percent Chance they will try and pass the hacky after the duration has passed.")]
        [Tunable]
        private static float kChanceToPassAfterDuration = 20f; //20% chance

        /// <summary>
        /// Compared with the solo loop's lifetime; once the lifetime exceeds this value, Hacky adds
        /// ExitReason.Finished, which ends DoLoop.
        /// </summary>
        [TunableComment("Duration of Play Alone Game in Sim Mins")]
        [Tunable]
        private static float kDurationOfPlayAloneGame = 2.0f * 60.0f;

        /// <summary>
        /// The same limit for the two-sim loop, checked only by the initiating sim's Hacky.
        /// </summary>
        [TunableComment("Duration of Game played with others")]
        [Tunable]
        private static float kDurationOfPlayWithGame = 4.0f * 60.0f;
        #endregion

        /// <summary>
        /// Names the animation state machine entered in RunCommon; subclasses assign their own
        /// value in the constructor.
        /// </summary>
        protected string mJazzGraphName = "KickyBag";
        /// <summary>
        /// Watch interactions added and removed through RegisterWatcher and UnregisterWatcher. Each
        /// drop gives every entry a negative reaction, and each epic success gives every entry a
        /// positive one.
        /// </summary>
        protected List<IGenericWatchInteraction> mWatchers = new List<IGenericWatchInteraction>();

        public HackySack()
        {
        }

        public override void OnStartup()
        {
            // Registers the object as a sim inventory item, which the Inventory.TryToAdd and
            // TryToRemove calls below depend on.
            AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
        }

        /// <summary>
        /// Collects every other sim on the given sim's current lot that passes ValidHackyMate; the
        /// ignoreKids argument plays no part in the filter.
        /// </summary>
        private List<Sim> GetSimsOnLotWithSim(Sim sim, bool ignoreKids)
        {
            List<Sim> list = new List<Sim>();
            foreach (Sim sim2 in sim.LotCurrent.GetSims())
            {
                if (sim2 != sim && this.ValidHackyMate(sim2))
                {
                    list.Add(sim2);
                }
            }
            return list;
        }

        public bool ValidHackyMate(Sim s)
        {
            // A partner must not be performing a service, be pregnant, hold an active role, be
            // asleep, be a passport sim, be a child or younger, have the zombie buff or have the
            // HoverBot trait.
            if (!s.IsPerformingAService && !s.SimDescription.IsPregnant && !s.SimDescription.HasActiveRole && !s.IsSleeping && !Passport.Passport.IsPassportSim(s) && !s.SimDescription.ChildOrBelow && !s.BuffManager.HasElement(BuffNames.Zombie) && !s.SimDescription.TraitManager.HasElement(TraitNames.HoverBot))
            {
                return true;
            }
            return false;
        }

        #region Academic Lab Methods

        public bool IsObjectValidForAssociatedDegree(AcademicDegreeNames degree)
        {
            // Only the PhysEd degree accepts this object as a lab object.
            return degree == AcademicDegreeNames.PhysEd;
        }

        public InteractionDefinition GetRandomLabInteractionForAssociatedDegree(AcademicDegreeNames degree)
        {
            // Academic lab sessions use solo play; any other degree gets null.
            if (degree == AcademicDegreeNames.PhysEd)
            {
                return PlayHacky.Singleton;
            }
            return null;
        }

        #endregion

        #region Intialization Methods

        public void RegisterWatcher(IGenericWatchInteraction watchInteraction)
        {
            // No duplicate check is made, so a watcher added twice gets each reaction twice.
            this.mWatchers.Add(watchInteraction);
        }

        public void UnregisterWatcher(IGenericWatchInteraction watchInteraction)
        {
            // Removes one occurrence; removing a watcher that was never added changes nothing.
            this.mWatchers.Remove(watchInteraction);
        }

        public bool RouteToWatch(Sim sim)
        {
            // A watcher only needs to get within a radius of 5 of the sack, not reach a fixed
            // spot.
            return sim.RouteToObjectRadius(this, 5);
        }

        #endregion

        /// <summary>
        /// Solo play, used from the world, from an inventory and for PhysEd lab sessions.
        /// </summary>
        public class PlayHacky : Interaction<Sim, HackySack>
        {
            /// <summary>
            /// Created in RunCommon and destroyed in Cleanup, so the jig is removed on every exit
            /// path, including the early returns.
            /// </summary>
            public SocialJigOnePerson mJig;

            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }

            protected override bool Run()
            {
                // InUse is checked again after routing because another sim may have claimed the
                // sack while this one walked to it.
                if (!Actor.RouteToObjectRadius(Target, 0.7f)) return false;
                
                if (Target.InUse)
                {
                    return false;
                }

                StandardEntry();
                
                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);

                // The sack is faded out before it goes into the inventory. Its opacity is set back
                // to 1 on both the success and failure paths, so it is visible again when it next
                // appears in the world.
                Target.FadeOut(true);
                if (!Actor.Inventory.TryToAdd(Target))
                {
                    StandardExit();
                    Target.SetOpacity(1.0f, 0f);
                    return false;
                }

                Target.SetOpacity(1.0f, 0f);
                bool results = RunCommon();

                StandardExit();

                return results;
            }

            /// <summary>
            /// The sack is already in the actor's inventory, so the route and pickup steps of Run
            /// are skipped.
            /// </summary>
            protected override bool RunFromInventory()
            {
                StandardEntry();
                
                bool results = RunCommon();

                StandardExit();
                
                return results;
            }

            /// <summary>
            /// Places a hidden jig, routes the sim to its A side, takes the sack out of the
            /// inventory to animate it, and puts it back at the end. Any failure before the loop
            /// returns false, and Cleanup then destroys the jig.
            /// </summary>
            private bool RunCommon()
            {
                mJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson") as SocialJigOnePerson;

                if (mJig == null)
                {
                    return false;
                }
                
                // The jig stays invisible; it only marks a spot near the sim where there is room
                // to play.
                mJig.SetOpacity(0f, 0f);

                Vector3 position = Actor.Position;
                Vector3 forwardVector = Actor.ForwardVector;

                // Moves position and forwardVector to a nearby free spot, starting from the
                // actor's own position and facing.
                if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forwardVector))
                {
                    return false;
                }

                mJig.SetPosition(position);
                mJig.SetForward(forwardVector);
                mJig.AddToWorld();


                Route route = this.Actor.CreateRoute();

                if (!Actor.DoRoute(mJig.PlanRouteToJigA(route, Actor)))
                {
                    return false;
                }

                // Makes sure the Athletic skill element exists, since the loop reads its level to
                // index the chance tables.
                if (Actor.SkillManager != null)
                {
                    Actor.SkillManager.AddElement(SkillNames.Athletic);
                }

                BeginCommodityUpdates();

                // The sack has to leave the inventory to act as the animated KickyBagX prop. If
                // that fails, the commodity updates already started are ended as unsuccessful.
                if (!Actor.Inventory.TryToRemove(Target))
                {
                    EndCommodityUpdates(false);
                    return false;
                }
                
                EnterStateMachine(Target.mJazzGraphName, "Enter", "x");

                SetActor("KickyBagX", Target);

                AnimateSim("x_Play");

                // Calls Hacky on every tick until an exit reason in the Default group appears,
                // such as Finished after kDurationOfPlayAloneGame. The result decides both the
                // commodity outcome and the return value.
                bool flag = DoLoop(ExitReason.Default, new InsideLoopFunction(Hacky), mCurrentStateMachine);

                AnimateSim("Exit");
                EndCommodityUpdates(flag);

                // Puts the sack back into the inventory after the exit animation; a failure to add
                // it is not checked.
                Actor.Inventory.TryToAdd(Target);

                return flag;
            }

            /// <summary>
            /// Runs once per loop tick. Reaching the time limit only flags the exit, so the rest of
            /// this tick still rolls and may play one more animation.
            /// </summary>
            private void Hacky(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if (ld.mLifeTime > kDurationOfPlayAloneGame)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                bool dropped = false;

                // A sim without the Athletic skill plays at level 0, which means a 55% drop chance
                // and no chance of an epic.
                int athleticSkill = 0;
                if (Actor.SkillManager.HasElement(SkillNames.Athletic))
                {
                    athleticSkill = Actor.SkillManager.GetSkillLevel(SkillNames.Athletic);
                }

                if (RandomUtil.RandomChance(kChanceToDropSackWhilePlaying[athleticSkill]))
                {
                    foreach (IGenericWatchInteraction watcher in Target.mWatchers)
                    {
                        watcher.SetWatchReaction(WatchReactions.WatchAndFeelNegative);
                    }

                    // After the fail animation, the sim returns to the looping x_Play state so the
                    // next tick starts from there.
                    AnimateSim("x_Fail");

                    AnimateSim("x_Play");

                    dropped = true;
                }

                if (!dropped && RandomUtil.RandomChance(kChanceToEpicSuccess[athleticSkill]))
                {
                    foreach (IGenericWatchInteraction watcher in Target.mWatchers)
                    {
                        watcher.SetWatchReaction(WatchReactions.WatchAndFeelPositive);
                    }

                    AnimateSim("x_EpicSuccess");

                    AnimateSim("x_Play");
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, HackySack, PlayHacky>
            {
                protected override bool Test(Sim a, HackySack target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only offered when nobody else is using the sack.
                    return (!target.InUse);
                }
            }
        }

        /// <summary>
        /// Partner play; each participant runs one instance. The instance that starts the game acts
        /// as X: it holds the sack first, owns the state machine and creates the partner's (Y's)
        /// instance.
        /// </summary>
        public class PlayHackyWith : Interaction<Sim, HackySack>
        {
            /// <summary>
            /// One jig is shared by both instances: X creates it and gives the same object to Y's
            /// instance.
            /// </summary>
            public SocialJigTwoPerson mJig;
            /// <summary>
            /// Set only on X's instance and points to Y's queued instance; X watches whether Y's
            /// queue still holds it.
            /// </summary>
            public PlayHackyWith mLinkedInteraction;

            /// <summary>
            /// Set to true by X's own RunCommon, and set explicitly to false on the instance X
            /// creates for Y.
            /// </summary>
            public bool mIsSimX = false;
            /// <summary>
            /// True while X holds the sack. Each pass flips it, which chooses the branch in Hacky
            /// and the target in SwitchHackySack.
            /// </summary>
            private bool mSimXHasTheSack = true;
            private Sim mSimX;
            /// <summary>
            /// Stays 0 unless the sim has the Athletic skill when the loop starts; it indexes the
            /// chance tables for X's turns.
            /// </summary>
            private int mSimXAthleticSkill;
            private Sim mSimY;
            private int mSimYAthleticSkill;

            /// <summary>
            /// Loop lifetime at the last pass. It starts at 0, so the first pass can only be tried
            /// once kDurationOfHackyBeforeTryToPass has elapsed.
            /// </summary>
            private float mPassTime;

            public Sim SimX
            {
                get
                {
                    return mSimX;
                }
                set
                {
                    mSimX = value;
                }
            }

            public Sim SimY
            {
                get
                {
                    return mSimY;
                }
                set
                {
                    mSimY = value;
                }
            }

            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                base.Cleanup();
            }

            protected override bool Run()
            {
                // Only the initiator goes through pickup. Y's instance arrives with mSimX already
                // set and mIsSimX false, so it just enters.
                if(this.mIsSimX|| mSimX == null)
                {
                    // If the sack is already in use, the initiator skips routing and pickup and
                    // starts from where it is.
                    if (!Target.InUse)
                    {
                        if (!Actor.RouteToObjectRadius(Target, 0.7f)) return false;

                        if (Target.InUse)
                        {
                            return false;
                        }

                        StandardEntry();

                        Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);

                        Target.FadeOut(true);
                        if (!Actor.Inventory.TryToAdd(Target))
                        {
                            StandardExit();
                            Target.SetOpacity(1.0f, 0f);
                            return false;
                        }

                        // Yields one tick after the pickup. If the sim then has an
                        // ObjectStateChanged exit reason, all of its exit reasons are cleared
                        // before play begins.
                        Simulator.Sleep(0);
                        if (Actor.HasExitReason(ExitReason.ObjectStateChanged))
                        {
                            Actor.ClearExitReasons();
                        }
                    }
                    else
                    {
                        StandardEntry();
                    }
                }
                else
                {
                    StandardEntry();
                }

                bool results = RunCommon();

                StandardExit();

                // Before returning, waits one tick at a time until the sack's use count falls to
                // zero.
                while (Target.UseCount > 0)
                {
                    Simulator.Sleep(0);
                }
                
                return results;
            }

            protected override bool RunFromInventory()
            {
                StandardEntry();
                
                bool results = RunCommon();

                StandardExit();

                // Waits in the same way here, so neither entry point returns while the sack is
                // still counted as in use.
                while (Target.UseCount > 0)
                {
                    Simulator.Sleep(0);
                }
                 
                return results;
            }

            /// <summary>
            /// Sorts out the roles, routes both sims to their sides of the jig, then runs either
            /// the driving loop (X) or the watching loop (Y).
            /// </summary>
            private bool RunCommon()
            {
                
                if(this.mIsSimX|| this.mSimX == null)
                {
                    mIsSimX = true;
                    mSimX = Actor;

                    // An autonomous start picks a random valid partner on the lot and fails if
                    // there is none; a user-directed start takes the sim chosen in the picker.
                    if (Autonomous)
                    {
                        if (mSimY == null)
                        {
                            List<Sim> simList = Target.GetSimsOnLotWithSim(Actor, false);
                            if (simList.Count == 0)
                            {
                                return false;
                            }
                            mSimY = RandomUtil.GetRandomObjectFromList<Sim>(simList);
                        }
                    }
                    else
                    {
                        if (mSimY == null)
                        {
                            mSimY = SelectedObjects[0] as Sim;
                        }
                    }
                }

                if (mSimY == null)
                {
                    return false;
                }

                // X's instance sets up the game: it places the two-person jig near Y, builds and
                // queues Y's linked instance, and routes X to the jig's A side.
                if (Actor == mSimX)
                {
                    mJig = GlobalFunctions.CreateObjectOutOfWorld("kickyBag_dual_jig", ProductVersion.EP9) as SocialJigTwoPerson;
                    mJig.RegisterParticipants(mSimX, mSimY);
                    mJig.SetOpacity(0f, 0f);

                    Vector3 position = mSimY.Position;
                    Vector3 forwardVector = mSimY.ForwardVector;

                    if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forwardVector))
                    {
                        return false;
                    }

                    mJig.SetPosition(position);
                    mJig.SetForward(forwardVector);
                    mJig.AddToWorld();

                    // A soccer variant of this interaction gives the partner an instance of its
                    // own type, so both sides run the same subclass.
                    if (this is SoccerBallObject.PlaySoccerWith)
                    {
                        mLinkedInteraction = SoccerBallObject.PlaySoccerWith.Singleton.CreateInstance(Target as IGameObject, mSimY, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as SoccerBallObject.PlaySoccerWith;
                    }
                    else
                    {
                        mLinkedInteraction = Singleton.CreateInstance(Target as IGameObject, mSimY, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as PlayHackyWith;
                    }
                    // Copies the shared jig and both roles into Y's instance, marks it as the
                    // non-initiator, and queues it next on Y.
                    mLinkedInteraction.LinkedInteractionInstance = this;
                    mLinkedInteraction.mJig = mJig;
                    mLinkedInteraction.mIsSimX = false;
                    mLinkedInteraction.mSimX = mSimX;
                    mLinkedInteraction.mSimY = mSimY;
                    mSimY.InteractionQueue.AddNext(mLinkedInteraction);

                    Route route2 = mSimX.CreateRoute();

                    if (mSimX.DoRoute(mJig.PlanRouteToJigA(route2, mSimX, Target.ObjectId, Vector3.Invalid)))
                    {
                        // Waits one tick at a time until Y reaches the jig (Y sets RouteComplete),
                        // Y's queue no longer holds the linked instance, or X gets an exit reason.
                        while (!Actor.HasExitReason(ExitReason.Default) && mSimY.InteractionQueue.HasInteraction(mLinkedInteraction) && !mJig.RouteComplete)
                        {
                            Simulator.Sleep(0);
                        }

                        // If Y dropped the linked interaction or X was interrupted, the game is
                        // abandoned and Y is cancelled as well.
                        if (!mSimY.InteractionQueue.HasInteraction(mLinkedInteraction) || Actor.HasExitReason(ExitReason.Default))
                        {
                            mSimY.AddExitReason(ExitReason.CanceledByScript);
                            return false;
                        }
                    }
                    else
                    {
                        // When X cannot reach the jig, Y's queued instance is cancelled so Y does
                        // not wait for a partner who will never arrive.
                        mLinkedInteraction.Actor.AddExitReason(ExitReason.CanceledByScript);
                        return false;
                    }
                }
                else
                {
                    Route route = mSimY.CreateRoute();

                    // Y routes to the B side of the jig. Success sets the flag X is waiting on;
                    // failure cancels X.
                    if (mSimY.DoRoute(mJig.RouteToJigB(mSimY, Target.ObjectId, Vector3.Invalid)))
                    {
                        mJig.RouteComplete = true;
                    }
                    else
                    {
                        mSimX.AddExitReason(ExitReason.CanceledByScript);
                        return false;
                    }
                }

                mSimX.SkillManager.AddElement(SkillNames.Athletic);
                mSimY.SkillManager.AddElement(SkillNames.Athletic);

                BeginCommodityUpdates();

                bool flag = false;

                // Only X takes the sack out of the inventory and drives the shared animation state
                // machine, with Y joined into it as actor "y".
                if (mIsSimX)
                {
                    if (!mSimX.Inventory.TryToRemove(Target))
                    {
                        StandardExit();
                        EndCommodityUpdates(false);
                        return false;
                    }
                    
                    EnterStateMachine(Target.mJazzGraphName, "Enter", "x");

                    SetActor("y", mSimY);
                    this.EnterState("y", "Enter");

                    SetActor("KickyBagX", Target);

                    AnimateJoinSims("x_Play");

                    // Registers the handler for script event 101 of the state machine, which moves
                    // the sack to whichever sim does not currently hold it.
                    AddPersistentScriptEventHandler(101, new SacsEventHandler(SwitchHackySack));

                    if (Actor.SkillManager.HasElement(SkillNames.Athletic))
                    {
                        this.mSimXAthleticSkill = Actor.SkillManager.GetSkillLevel(SkillNames.Athletic);
                        // Maps levels to animation variants: 0–1 poor, 2–3 novice, 4–5 normal, 6–7
                        // skilled and 8–10 expert, so for example level 5 plays "normal". A sim
                        // without the skill keeps its level at 0 and gets no parameter.
                        switch (this.mSimXAthleticSkill)
                        {
                            case 0:
                            case 1:
                                SetParameter("x:skill", "poor");
                                break;
                            case 2:
                            case 3:
                                SetParameter("x:skill", "novice");
                                break;
                            case 4:
                            case 5:
                                SetParameter("x:skill", "normal");
                                break;
                            case 6:
                            case 7:
                                SetParameter("x:skill", "skilled");
                                break;
                            case 8:
                            case 9:
                            case 10:
                                SetParameter("x:skill", "expert");
                                break;
                        }
                    }

                    if (mSimY.SkillManager.HasElement(SkillNames.Athletic))
                    {
                        mSimYAthleticSkill = mSimY.SkillManager.GetSkillLevel(SkillNames.Athletic);
                        // Y's skill is stored for the drop and epic rolls, and this parameter is
                        // set on "y:skill", choosing Y's own animation variant.
                        switch (this.mSimYAthleticSkill)
                        {
                            case 0:
                            case 1:
                                SetParameter("y:skill", "poor");
                                break;
                            case 2:
                            case 3:
                                SetParameter("y:skill", "novice");
                                break;
                            case 4:
                            case 5:
                                SetParameter("y:skill", "normal");
                                break;
                            case 6:
                            case 7:
                                SetParameter("y:skill", "skilled");
                                break;
                            case 8:
                            case 9:
                            case 10:
                                SetParameter("y:skill", "expert");
                                break;
                        }
                    }

                    // Calls Hacky on every tick until X gets an exit reason in the Default group.
                    flag = DoLoop(ExitReason.Default, new InsideLoopFunction(Hacky), mCurrentStateMachine);

                    // When X stops, including after Finished from the time limit, Y is cancelled
                    // so its watching loop ends too.
                    if (mSimX.HasExitReason(ExitReason.Default))
                    {
                        mSimY.AddExitReason(ExitReason.CanceledByScript);
                    }
                }
                else
                { 
                    // Y's instance only watches whether X is still playing.
                    flag = DoLoop(ExitReason.Default, new InsideLoopFunction(HackySlave), mCurrentStateMachine);
                }

                // Sent by whichever instance reaches this point, so each participant who finishes
                // the loop gets the event for their own actor.
                EventTracker.SendEvent(EventTypeId.kPlayedHackyWithFriends, Actor as IActor, Actor.LotCurrent as GameObject);
                
                // The exit animation and returning the sack to X's inventory happen only on X's
                // instance, which is the one that owns the state machine and took the sack out.
                if (mIsSimX)
                {
                    AnimateSim("Exit");
                }
                EndCommodityUpdates(flag);

                if (mIsSimX)
                {
                    mSimX.Inventory.TryToAdd(Target);
                }

                return flag;
            }

            /// <summary>
            /// Runs on X's instance once per tick. It ends the game at the time limit or when Y
            /// drops out, and otherwise plays one holder action: a drop, an epic, or a pass once
            /// the holding time is up.
            /// </summary>
            private void Hacky(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if (ld.mLifeTime > kDurationOfPlayWithGame)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                // Y stopping or leaving its linked interaction cancels X and skips the rest of
                // this tick.
                if (mSimY.HasExitReason(ExitReason.Default) || !mSimY.InteractionQueue.HasInteraction(mLinkedInteraction))
                {
                    mSimX.AddExitReason(ExitReason.CanceledByScript);
                    return;
                }

                bool dropped = false;

                if (mSimXHasTheSack)
                {
                    // For example, after a pass at lifetime 90 the new holder rolls for drop and
                    // epic until lifetime 150 (with the 60-minute default), then has a 20% chance
                    // to pass on each later tick.
                    if (ld.mLifeTime - mPassTime >= kDurationOfHackyBeforeTryToPass)
                    {
                        if (RandomUtil.RandomChance(kChanceToPassAfterDuration))
                        {
                            // The passer's animation is followed by the receiver's play state.
                            // Only then is the holder flipped and the pass time recorded.
                            AnimateSim("x_Pass");

                            AnimateSim("y_Play");

                            this.mPassTime = ld.mLifeTime;

                            this.mSimXHasTheSack = !this.mSimXHasTheSack;

                            return;
                        }
                    }
                    else
                    {
                        // Drop and epic rolls use X's stored skill, so their odds do not change if
                        // X's skill changes mid-game.
                        if (RandomUtil.RandomChance(kChanceToDropSackWhilePlaying[mSimXAthleticSkill]))
                        {
                            foreach (IGenericWatchInteraction watcher in Target.mWatchers)
                            {
                                watcher.SetWatchReaction(WatchReactions.WatchAndFeelNegative);
                            }

                            AnimateSim("x_Fail");

                            AnimateSim("x_Play");

                            dropped = true;

                            return;
                        }

                        if (!dropped && RandomUtil.RandomChance(kChanceToEpicSuccess[mSimXAthleticSkill]))
                        {
                            foreach (IGenericWatchInteraction watcher in Target.mWatchers)
                            {
                                watcher.SetWatchReaction(WatchReactions.WatchAndFeelPositive);
                            }

                            AnimateSim("x_EpicSuccess");

                            AnimateSim("x_Play");
                            
                            return;
                        }
                    }
                }
                else
                {
                    if (ld.mLifeTime - mPassTime >= kDurationOfHackyBeforeTryToPass)
                    {
                        if (RandomUtil.RandomChance(kChanceToPassAfterDuration))
                        {
                            AnimateSim("y_Pass");

                            AnimateSim("x_Play");

                            this.mPassTime = ld.mLifeTime;

                            this.mSimXHasTheSack = !this.mSimXHasTheSack;

                            return;
                        }
                    }
                    else
                    {
                        // Y's turns use Y's stored skill and Y's own fail, epic and play states.
                        if (RandomUtil.RandomChance(kChanceToDropSackWhilePlaying[mSimYAthleticSkill]))
                        {
                            foreach (IGenericWatchInteraction watcher in Target.mWatchers)
                            {
                                watcher.SetWatchReaction(WatchReactions.WatchAndFeelNegative);
                            }

                            AnimateSim("y_Fail");

                            AnimateSim("y_Play");

                            dropped = true;

                            return;
                        }

                        if (!dropped && RandomUtil.RandomChance(kChanceToEpicSuccess[mSimYAthleticSkill]))
                        {
                            foreach (IGenericWatchInteraction watcher in Target.mWatchers)
                            {
                                watcher.SetWatchReaction(WatchReactions.WatchAndFeelPositive);
                            }

                            AnimateSim("y_EpicSuccess");

                            AnimateSim("y_Play");
                        }
                    }
                }
            }

            /// <summary>
            /// Y's per-tick check. Both sims are cancelled when X has no PlayHackyWith and no
            /// PlaySoccerWith queued, or when X has any exit reason at all; the &amp;&amp; is
            /// grouped before the ||.
            /// </summary>
            private void HackySlave(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if (!mSimX.InteractionQueue.HasInteractionOfType(Singleton) && !mSimX.InteractionQueue.HasInteractionOfType(SoccerBallObject.PlaySoccerWith.Singleton) || mSimX.HasExitReason())
                {
                    mSimX.AddExitReason(ExitReason.CanceledByScript);
                    mSimY.AddExitReason(ExitReason.CanceledByScript);
                }
            }

            /// <summary>
            /// Places the sack at the sim that does not hold it according to mSimXHasTheSack,
            /// taking that sim's position and facing. Hacky flips the flag only after the pass
            /// animations have run.
            /// </summary>
            private void SwitchHackySack(StateMachineClient sender, IEvent evt)
            {
                if (mSimXHasTheSack)
                {
                    Target.SetPosition(mSimY.Position);
                    Target.SetForward(mSimY.ForwardVector);
                }
                else
                {
                    Target.SetPosition(mSimX.Position);
                    Target.SetForward(mSimX.ForwardVector);
                }
            }

            /// <summary>
            /// After a load, puts the sack back at a sim's position when both roles are known. The
            /// null arguments are fine because SwitchHackySack does not read them.
            /// </summary>
            public override bool OnLoadFixup()
            {
                if (mSimX != null && mSimY != null)
                {
                    SwitchHackySack(null, null);
                }
                
                return base.OnLoadFixup();
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, HackySack, PlayHackyWith>
            {
                protected override string GetInteractionName(Sim actor, HackySack target, InteractionObjectPair iop)
                {
                    // The ellipsis marks that choosing the entry opens a sim picker before the
                    // interaction runs.
                    return LocalizeString("PlayWith", new object[0]) + Localization.Ellipsis;
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    // One sim can be picked; that choice becomes SelectedObjects[0], which
                    // RunCommon reads as the partner for a user-directed start.
                    NumSelectableRows = 1;
                    Sim actor = parameters.Actor as Sim;

                    PopulateSimPicker(ref parameters, out listObjs, out headers, SimsToSackTheHackWith(actor, parameters.Target as HackySack), false);
                }

                /// <summary>
                /// Lists every valid partner on the relevant lot except the actor; it returns an
                /// empty list for a null actor or when no lot is found.
                /// </summary>
                public List<Sim> SimsToSackTheHackWith(Sim actor, HackySack target)
                {
                    if (actor == null)
                    {
                        return new List<Sim>();
                    }

                    List<Sim> list = new List<Sim>();
                    
                    Lot lot = target.LotCurrent;
                    
                    // When the sack is in an inventory, partners are searched on the actor's lot
                    // instead of the lot recorded for the sack.
                    if (target.InInventory && actor.LotCurrent != null)
                    {
                        lot = actor.LotCurrent;
                    }
                    
                    if (lot != null)
                    {
                        // The actor is excluded here, so they cannot appear in their own picker
                        // list or make the Test pass.
                        foreach (Sim sim in lot.GetSims())
                        {
                            if (sim != actor && target.ValidHackyMate(sim))
                            {
                                list.Add(sim);
                            }
                        }
                    }
                    return list;
                }

                protected override bool Test(Sim a, HackySack target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only when at least one valid partner exists and the sack is either
                    // in an inventory or not in use by anyone.
                    return SimsToSackTheHackWith(a, target).Count > 0 && (target.ItemComp.InventoryParent != null || !target.InUse);
                }
            }
        }
    }

    /// <summary>
    /// The concrete sack object: it sets the state-machine name and offers both the solo and
    /// partner interactions in the world and from inventories.
    /// </summary>
    public class HackySackObject : HackySack
    {
        public HackySackObject()
        {
            mJazzGraphName = "KickyBag";
        }

        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(PlayHacky.Singleton);
            AddInventoryInteraction(PlayHacky.Singleton);
            AddInteraction(PlayHackyWith.Singleton);
            AddInventoryInteraction(PlayHackyWith.Singleton);
        }
    }
    
}
