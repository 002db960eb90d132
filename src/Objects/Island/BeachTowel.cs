/*
 * Defines a beach towel object that a Sim lies on through a beach towel posture, along with the
 * umbrella class, and lifeguard variants of both. Interactions on the towel let the Sim nap,
 * toggle an umbrella, start a stereo and switch between front and back idle poses. The umbrella
 * and stereo are created out of the world, parented to a random slot on the towel and then shown
 * or hidden by fading rather than destroyed. Only their object GUIDs are saved; the object
 * references are looked up again from those GUIDs on first use. The towel destroys both when it is
 * disposed.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Island
{
    /// <summary>
    /// Also acts as weather and temperature shelter while its umbrella is up, through the
    /// IProtectFromTheWeather members below.
    /// </summary>
    public class BeachTowel : GameObject, IProtectFromTheWeather
    {

        /// <summary>
        /// Uses the non-female string variant. The name is appended to sLocalizationKey, so
        /// "PlayMusic" looks up "Gameplay/Objects/Island/BeachTowel:PlayMusic".
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return BeachTowel.LocalizeString(false, name, parameters);
        }

        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }

        private static readonly string sLocalizationKey = "Gameplay/Objects/Island/BeachTowel:";

        /// <summary>
        /// Only valid while the actor is already in a BeachTowelPosture on this towel; the posture
        /// supplies the state machine the nap animation runs on.
        /// </summary>
        private sealed class NapOnBeachTowel : Interaction<Sim, BeachTowel>
        {

            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Starts at float.MinValue and is passed by ref to TraitFunctions.BedSnore on each
            /// loop tick, which can update it between ticks.
            /// </summary>
            private float NapSoundTime = float.MinValue;
            private VisualEffect mZzz;

            public override void ConfigureInteraction()
            {
                // A single timed stage lasting kNapLength sim minutes, 120 by default, drives the
                // nap's progress.
                TimedStage stage = new TimedStage(GetInteractionName(), (float)BeachTowel.kNapLength, false, true, true);
                this.Stages = new List<Stage>(new Stage[] { stage });
            }

            protected override bool Run()
            {
                BeachTowelPosture posture = Actor.Posture as BeachTowelPosture;
                // If the Sim has left the towel posture before Run starts, the nap fails without
                // entering, so none of the cleanup steps below are needed.
                if (posture == null)
                {
                    return false;
                }
                this.StandardEntry();
                // The posture's state machine is reused so the nap animates on the same rig that
                // already holds the Sim on the towel; the sleep effect is attached to it as the
                // "beachTowelzzzFx" actor.
                this.mCurrentStateMachine = posture.CurrentStateMachine;
                this.mZzz = VisualEffect.Create(Actor.OccultManager.GetSleepFXName());
                this.mCurrentStateMachine.SetEffectActor("beachTowelzzzFx", this.mZzz);
                this.AnimateSim("Loop Nap");
                // Commodity updates and the sleeping flag are switched on before the stages and
                // loop start, and switched off after the loop, so they cover the whole nap.
                this.BeginCommodityUpdates();
                this.Actor.SetIsSleeping(true);
                this.StartStages();
                // Blocks until the loop ends for the default exit reason; the result decides both
                // whether commodity updates end as handled and whether the nap buff is granted.
                bool handledCorrectly = this.DoLoop(ExitReason.Default, new InsideLoopFunction(this.LoopCallback), this.mCurrentStateMachine);
                this.EndCommodityUpdates(handledCorrectly);
                // HadANiceNap is only given when the loop finished normally, not when the nap was
                // cut short.
                if (handledCorrectly)
                {
                    this.Actor.BuffManager.AddElement(BuffNames.HadANiceNap, Origin.FromNapping);
                }
                // Teardown runs in reverse order of setup, and the posture is returned to idle
                // before the effect actor is removed from the shared state machine.
                this.Actor.SetIsSleeping(false);
                posture.Idle();
                this.mCurrentStateMachine.RemoveActor("beachTowelzzzFx");
                this.StandardExit();
                return handledCorrectly;
            }

            /// <summary>
            /// Loop callback
            /// </summary>
            private void LoopCallback(StateMachineClient smc, LoopData data)
            {
                // Once the loop's lifetime passes BuffTiredFromMoving.TimeToRemove times 60,
                // TiredFromMoving is removed. This check runs again on every later tick.
                if (data.mLifeTime > BuffTiredFromMoving.TimeToRemove * 60f)
                {
                    this.Actor.BuffManager.RemoveElement(BuffNames.TiredFromMoving);
                }

                TraitFunctions.BedSnore(Actor, data.mLifeTime, ref NapSoundTime);
            }

            /// <summary>
            /// Disposes the sleep effect even when Run exited early or was interrupted, then clears
            /// the field so a second Cleanup does not dispose it twice.
            /// </summary>
            public override void Cleanup()
            {
                if (mZzz != null)
                {
                    mZzz.Dispose();
                    mZzz = null;
                }
                base.Cleanup();
            }


            private class Definition : InteractionDefinition<Sim, BeachTowel, NapOnBeachTowel>
            {

                protected override bool Test(Sim a, BeachTowel target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    BeachTowelPosture bt = a.Posture as BeachTowelPosture;
                    if (bt == null)
                    {
                        return false;
                    }
                    // A Sim on a different towel's posture cannot nap on this one.
                    if (bt.Container != target)
                    {
                        return false;
                    }
                    // The final check is left to the Sim's own AbleToNap test, which can fill in
                    // the greyed-out tooltip.
                    return a.AbleToNap(isAutonomous, ref greyedOutTooltipCallback, target);
                }
            }
        }


        [Tunable, TunableComment("Range: positive integer value.  Description: Num sim minutes nap interaction will last")]
        static int kNapLength = 120;

        [Tunable, TunableComment("Range: positive floats. When umbrella is up on beach towel it makes sim temperature not rise above this cap.")]
        static float kTemperatureCapWhenUnderUmbrella = 50f;

        [Tunable, TunableComment("Range: positive floats. Mood value for Enjoying Music Buff sim gets from beachtowel stereo.")]
        static int kMoodGainForEnjoyingMusicBuff = 20;

        [Tunable, TunableComment("SimMinutes, Num Sim minutes after sim enters towel posture the sim will prefer to do interactions in this posture over all others")]
        public static int kStayInTowlPostureTime = 25;

        [Tunable, TunableComment("int > 0: After this many towels are on the lot sims will stop autonomously choosing to relax on a beach towel until the number drops below this again.")]
        public static int kNumBeachTowelsToDisallowAutonomy = 5;

        [Tunable, TunableComment("0-100: Chance of an NPC putting up the umbrella when they first enter the beach towel")]
        public static float kChanceNPCPutUpUmbrella = 50f;

        [Tunable, TunableComment("0-100: Chance of a player sim putting up the umbrella when they autonomously enter the beach towel")]
        public static float kChanceAutonomousPutUpUmbrella = 80f;

        [Tunable, TunableComment("0-100: Chance of an NPC Turning on radio when they first enter the beach towel")]
        public static float kChanceNPCTurningOnRadio = 30f;

        [Tunable, TunableComment("0-100: Chance of a player sim Turning on radio when they autonomously enter the beach towel")]
        public static float kChanceAutonomousTurningOnRadio = 80f;

        /// <summary>
        /// Flips the umbrella state at once without a routing or animation step; the actual work is
        /// in PutUpUmbrella and PutAwayUmbrella.
        /// </summary>
        private sealed class ToggleUmbrella : ImmediateInteraction<Sim, BeachTowel>
        {

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (Target.mUmbrellaIsUp)
                {
                    Target.PutAwayUmbrella();
                }
                else
                {
                    Target.PutUpUmbrella();
                }
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, BeachTowel, ToggleUmbrella>
            {

                /// <summary>
                /// The menu label follows the current state, so it reads "PutAwayUmbrella" while
                /// the umbrella is up and "PutUpUmbrella" otherwise.
                /// </summary>
                protected override string GetInteractionName(Sim a, BeachTowel target, InteractionObjectPair interaction)
                {
                    if (target.mUmbrellaIsUp)
                    {
                        return BeachTowel.LocalizeString("PutAwayUmbrella", new object[0]);
                    }
                    else
                    {
                        return BeachTowel.LocalizeString("PutUpUmbrella", new object[0]);
                    }
                }

                protected override bool Test(Sim a, BeachTowel target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Only shows and turns on the stereo; turning it off goes through HideStereo.
        /// </summary>
        private sealed class PlayMusic : ImmediateInteraction<Sim, BeachTowel>
        {

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Target.ShowStereo();
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, BeachTowel, PlayMusic>
            {

                protected override string GetInteractionName(Sim a, BeachTowel target, InteractionObjectPair interaction)
                {
                    return BeachTowel.LocalizeString("PlayMusic", new object[0]);
                }

                protected override bool Test(Sim a, BeachTowel target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Hidden while the stereo is in use, so the interaction can't be queued twice.
                    return !target.mUsingStereo;
                }
            }
        }

        /// <summary>
        /// Public so that code outside this class can push it; PushedByPostureSwitcher is passed
        /// through to the posture's ToggleIdlePose.
        /// </summary>
        public sealed class ToggleIdlePose : Interaction<Sim, BeachTowel>
        {

            public static readonly InteractionDefinition Singleton = new Definition();

            public bool PushedByPostureSwitcher;

            protected override bool Run()
            {
                BeachTowelPosture bt = Actor.Posture as BeachTowelPosture;
                if (bt == null)
                {
                    return false;
                }
                // The pose change itself lives in BeachTowelPosture.
                bt.ToggleIdlePose(PushedByPostureSwitcher);
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, BeachTowel, ToggleIdlePose>
            {

                protected override bool Test(Sim a, BeachTowel target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    BeachTowelPosture bt = a.Posture as BeachTowelPosture;
                    if (bt == null || bt.Container != target)
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Offers the opposite of the current pose: a Sim on its back sees
                /// "SwitchToFrontIdle". When the actor is not in a towel posture, the label falls
                /// back to "SwitchToBackIdle".
                /// </summary>
                protected override string GetInteractionName(Sim actor, BeachTowel target, InteractionObjectPair iop)
                {
                    BeachTowelPosture bt = actor.Posture as BeachTowelPosture;
                    if (bt != null && bt.IsOnBack)
                    {
                        return LocalizeString(actor.IsFemale, "SwitchToFrontIdle", new object[0]);
                    }
                    else
                    {
                        return LocalizeString(actor.IsFemale, "SwitchToBackIdle", new object[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Material names are kBaseMaterialName for index 0 and the base name followed by the index
        /// above 0, for example "BeachTowel3" for index 3.
        /// </summary>
        const int kNumMaterials = 11;
        const string kBaseMaterialName = "BeachTowel";

        /// <summary>
        /// Debug interaction that expands into one menu entry per material so a towel's look can be
        /// set by hand.
        /// </summary>
        private sealed class DEBUG_SetMaterial : ImmediateInteraction<Sim, BeachTowel>
        {

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Definition definition = this.InteractionDefinition as Definition;
                // Each entry carries its own Definition with an Index; index 0 maps to the bare
                // base name, so the names match the ones OnCreation can pick.
                Target.SetMaterial(definition.Index > 0 ? kBaseMaterialName + definition.Index : kBaseMaterialName);
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, BeachTowel, DEBUG_SetMaterial>
            {

                public int Index;

                public Definition() { }

                public Definition(int index)
                {
                    this.Index = index;
                }

                protected override bool Test(Sim a, BeachTowel target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "DEBUG_SetMaterial" };
                }

                protected override string GetInteractionName(Sim a, BeachTowel target, InteractionObjectPair interaction)
                {
                    return (Index > 0) ? (kBaseMaterialName + Index) : kBaseMaterialName;
                }

                /// <summary>
                /// Adds eleven entries, for indexes 0 through 10, each with a new Definition
                /// holding its index, all grouped under the "DEBUG_SetMaterial" path.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, BeachTowel target, List<InteractionObjectPair> results)
                {
                    for (int i = 0; i < kNumMaterials; i++)
                    {
                        results.Add(new InteractionObjectPair(new Definition(i), iop.Target));
                    }
                }
            }
        }

        /// <summary>
        /// The umbrella is parented to one of these six slots, chosen at random in PutUpUmbrella.
        /// </summary>
        private static Slot[] kUmbrellaSlots = new Slot[]
        {
            Slot.BeachTowel_Umbrella_Pos1,
            Slot.BeachTowel_Umbrella_Pos2,
            Slot.BeachTowel_Umbrella_Pos3,
            Slot.BeachTowel_Umbrella_Pos4,
            Slot.BeachTowel_Umbrella_Pos5,
            Slot.BeachTowel_Umbrella_Pos6
        };

        /// <summary>
        /// The stereo is placed in one of these two slots, chosen at random in ShowStereo.
        /// </summary>
        private static Slot[] kStereoSlots = new Slot[]
        {
            Slot.BeachTowelStereo_Pos1,
            Slot.BeachTowelStereo_Pos2
        };

        /// <summary>
        /// Saved state that says whether the umbrella is shown; weather and temperature protection
        /// read only this flag.
        /// </summary>
        private bool mUmbrellaIsUp;
        /// <summary>
        /// The object reference is not saved; after a load it is looked up again from mUmbrellaGUID
        /// by the Umbrella property.
        /// </summary>
        [Persistable(false)]
        private BeachTowelUmbrella mUmbrella;
        /// <summary>
        /// InvalidObjectGuid means no umbrella has been created yet, or that it has been destroyed.
        /// </summary>
        private ObjectGuid mUmbrellaGUID = ObjectGuid.InvalidObjectGuid;
        private bool mUsingStereo;
        private ObjectGuid mStereoGUID = ObjectGuid.InvalidObjectGuid;
        [Persistable(false)]
        private IBeachtowelStereo mStereo;
        /// <summary>
        /// Id of the sim description for the Sim on the towel; 0 means none, and ContainedSim uses
        /// it to find the Sim.
        /// </summary>
        public ulong mContainedSimID;
        [Persistable(false)]
        private SimDescription mContainedSimSD;
        public bool UmbrellaIsUp
        {
            get
            {
                return mUmbrellaIsUp;
            }
        }
        /// <summary>
        /// Lazily resolves and caches the umbrella from its saved GUID. It returns null when the
        /// GUID is invalid or the object is not a BeachTowelUmbrella.
        /// </summary>
        private BeachTowelUmbrella Umbrella
        {
            get
            {
                if (this.mUmbrella != null)
                {
                    return this.mUmbrella;
                }
                // After a failed lookup the field stays null, so the next access tries the lookup
                // again.
                this.mUmbrella = GameObject.GetObject(this.mUmbrellaGUID) as BeachTowelUmbrella;
                return this.mUmbrella;
            }
        }
        /// <summary>
        /// Works the same way as Umbrella, but for the stereo and mStereoGUID.
        /// </summary>
        private IBeachtowelStereo Stereo
        {
            get
            {
                if (this.mStereo != null)
                {
                    return this.mStereo;
                }
                this.mStereo = GameObject.GetObject(this.mStereoGUID) as IBeachtowelStereo;
                return this.mStereo;
            }
        }
        private Sim ContainedSim
        {
            get
            {
                // The cached description is reused only while it is still valid and still matches
                // mContainedSimID, so changing the id forces a new lookup.
                if (mContainedSimSD != null && mContainedSimSD.IsValid && mContainedSimSD.IsValidDescription && mContainedSimSD.SimDescriptionId == mContainedSimID)
                {
                    return mContainedSimSD.CreatedSim;
                }
                // With no contained id, the method returns null without searching.
                if (mContainedSimID == 0)
                {
                    return null;
                }
                // The found description is cached for later calls. Its CreatedSim can still be
                // null if that Sim is not instantiated.
                mContainedSimSD = SimDescription.Find(mContainedSimID);
                if (mContainedSimSD != null)
                {
                    return mContainedSimSD.CreatedSim;
                }
                return null;
            }
        }

        public override void OnCreation()
        {
            base.OnCreation();
            // Picks a material index with RandomUtil.GetInt(0, 10) and maps it to a name the same
            // way the debug entries do.
            int materialIndex = RandomUtil.GetInt(0, kNumMaterials - 1);
            SetMaterial(materialIndex > 0 ? kBaseMaterialName + materialIndex : kBaseMaterialName);
        }

        /// <summary>
        /// Registers the four player-facing interactions; the material interaction is only added
        /// through AddDebugInteractions.
        /// </summary>
        public override void OnStartup()
        {
            base.AddInteraction(NapOnBeachTowel.Singleton);
            base.AddInteraction(ToggleUmbrella.Singleton);
            base.AddInteraction(PlayMusic.Singleton);
            base.AddInteraction(ToggleIdlePose.Singleton);
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_SetMaterial.Singleton);
        }

        /// <summary>
        /// Both forms of protection depend only on the umbrella being up, not on whether a Sim is
        /// on the towel.
        /// </summary>
        public bool CanProtectFromTheWeather()
        {
            return mUmbrellaIsUp;
        }

        public bool CanProtectFromTemperature()
        {
            return mUmbrellaIsUp;
        }

        public float GetSimTemperatureChange(Sim sim, float currentTemperature, float desiredChange)
        {
            // Only warming is capped. If the umbrella is up, desiredChange is above 0 and the
            // temperature is above kTemperatureCapWhenUnderUmbrella (50), the Sim cools at the
            // outdoor rate. At 55 with +2 requested, it returns
            // -SimTemperature.kTemperatureChangeRateOutdoors; at exactly 50, the +2 passes
            // through.
            if (mUmbrellaIsUp && desiredChange > 0.0f && (currentTemperature > kTemperatureCapWhenUnderUmbrella))
            {
                return -SimTemperature.kTemperatureChangeRateOutdoors;
            }
            else
            {
                return desiredChange;
            }
        }

        /// <summary>
        /// Each slot accepts only its matching type: umbrella slots take BeachTowelUmbrella, stereo
        /// slots take IBeachtowelStereo, and the book slot takes Book. Every other slot is refused.
        /// </summary>
        public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
        {
            switch (slot)
            {
                case Slot.BeachTowel_Umbrella_Pos1:
                case Slot.BeachTowel_Umbrella_Pos2:
                case Slot.BeachTowel_Umbrella_Pos3:
                case Slot.BeachTowel_Umbrella_Pos4:
                case Slot.BeachTowel_Umbrella_Pos5:
                case Slot.BeachTowel_Umbrella_Pos6:
                    return objectToPlaceInSlot is BeachTowelUmbrella;
                case Slot.BeachTowelStereo_Pos1:
                case Slot.BeachTowelStereo_Pos2:
                    return objectToPlaceInSlot is IBeachtowelStereo;
                case Slot.BeachTowelBook_Pos0:
                    return objectToPlaceInSlot is Book;
                default:
                    return false;
            }
        }


        /// <summary>
        /// When a beach towel gets removed it is destroyed so must destroy the umbrella on it too. 
        /// </summary>
        public override void Dispose()
        {
            // The child objects are looked up through the properties so they are found even when
            // only the GUID is known. The GUIDs are cleared so that nothing points at the
            // destroyed objects.
            if (this.Umbrella != null)
            {
                this.Umbrella.Destroy();
                mUmbrella = null;
                mUmbrellaGUID = ObjectGuid.InvalidObjectGuid;
            }
            if (Stereo != null)
            {
                Stereo.Destroy();
                mStereo = null;
                mStereoGUID = ObjectGuid.InvalidObjectGuid;
            }
            base.Dispose();
        }

        /// <summary>
        /// Virtual so a subclass can supply a different umbrella class; a null result makes
        /// PutUpUmbrella do nothing.
        /// </summary>
        public virtual BeachTowelUmbrella CreateUmbrellaInstance()
        {
            return GlobalFunctions.CreateObjectOutOfWorld("BeachTowelUmbrella", ProductVersion.EP9) as BeachTowelUmbrella;
        }

        public void PutUpUmbrella()
        {
            // The umbrella is created only the first time. After that, PutAwayUmbrella only fades
            // it out, so the same object and slot are reused.
            if (this.Umbrella == null)
            {
                mUmbrella = CreateUmbrellaInstance();
                if (mUmbrella == null)
                {
                    return;
                }
                mUmbrellaGUID = mUmbrella.ObjectId;
                // Faded out instantly, so the new umbrella stays invisible until the FadeIn below.
                mUmbrella.FadeOut(false, false, 0f);
                Slot newUmbrellaSlot = RandomUtil.GetRandomObjectFromList(kUmbrellaSlots);
                // If it can't be parented to the chosen slot, the new umbrella is destroyed and
                // the towel is left with no umbrella and mUmbrellaIsUp unchanged.
                if (!mUmbrella.ParentToSlot(this, newUmbrellaSlot))
                {
                    mUmbrella.Destroy();
                    mUmbrella = null;
                    mUmbrellaGUID = ObjectGuid.InvalidObjectGuid;
                    return;
                }
            }
            // Reached both for a newly created umbrella and for an existing hidden one; only here
            // does the umbrella count as up.
            this.Umbrella.FadeIn(false);
            mUmbrellaIsUp = true;
        }

        /// <summary>
        /// Does nothing when no umbrella exists; otherwise it hides the umbrella but keeps it
        /// parented for the next PutUpUmbrella.
        /// </summary>
        public void PutAwayUmbrella()
        {
            if (this.Umbrella != null)
            {
                this.Umbrella.FadeOut(false, false);
                mUmbrellaIsUp = false;
            }
        }

        /// <summary>
        /// Turn on the stereo parented to this beach towel. 
        /// </summary>
        public void ShowStereo()
        {
            // Creates the stereo from the named object and class the first time, following the
            // same create, hide, parent and destroy-on-failure steps as PutUpUmbrella.
            if (Stereo == null)
            {
                mStereo = GlobalFunctions.CreateObjectOutOfWorld("StereoCheapContemporary", "Sims3.Gameplay.Objects.Electronics.StereoCheapBeachTowel") as IBeachtowelStereo;
                if (mStereo == null)
                {
                    return;
                }
                mStereoGUID = mStereo.ObjectId;
                (mStereo as GameObject).FadeOut(false, false, 0f);
                // The random slot is chosen only when the stereo is created, so later shows reuse
                // the same position.
                Slot newStereoSlot = RandomUtil.GetRandomObjectFromList(kStereoSlots);
                if (!mStereo.ParentToSlot(this, newStereoSlot))
                {
                    mStereo.Destroy();
                    mStereo = null;
                    mStereoGUID = ObjectGuid.InvalidObjectGuid;
                    return;
                }
            }
            // The stereo is marked in use before being turned on, which hides PlayMusic from the
            // menu.
            Stereo.FadeIn(false);
            mUsingStereo = true;
            Stereo.TurnOn();
            if (ContainedSim != null)
            {
                // The EnjoyingMusic buff is keyed on the stereo's object id, and any earlier copy
                // is removed first so that repeated calls don't stack it. The buff only applies if
                // the towel's contained Sim can be found.
                ContainedSim.BuffManager.RemoveElement(BuffNames.EnjoyingMusic, Stereo.ObjectId.Value);
                ContainedSim.BuffManager.AddElement(BuffNames.EnjoyingMusic, kMoodGainForEnjoyingMusicBuff, Origin.FromStereo, Stereo.ObjectId.Value);
            }
        }

        /// <summary>
        /// When fromStereo is true, the stereo is not told to turn off from the towel; that call is
        /// skipped because the stereo itself started the shutdown.
        /// </summary>
        public void HideStereo(bool fromStereo)
        {
            if (Stereo != null)
            {
                if (!fromStereo)
                {
                    Stereo.TurnOffFromTowel();
                }
                mUsingStereo = false;
                (Stereo as GameObject).FadeOut(false, false);
                // Removes only the EnjoyingMusic buff that this stereo's object id added.
                if (ContainedSim != null)
                {
                    ContainedSim.BuffManager.RemoveElement(BuffNames.EnjoyingMusic, Stereo.ObjectId.Value);
                }
            }
        }
    }



    /// <summary>
    /// The towel's umbrella. It has its own random material, and while it is parented to a towel it
    /// passes the towel's interactions through as its own.
    /// </summary>
    public class BeachTowelUmbrella : GameObject
    {

        const int kNumMaterials = 11;
        const string kBaseMaterialName = "BeachTowelUmbrella";

        public override void OnCreation()
        {
            base.OnCreation();
            int materialIndex = RandomUtil.GetInt(0, kNumMaterials - 1);
            SetMaterial(materialIndex > 0 ? kBaseMaterialName + materialIndex : kBaseMaterialName);
        }

        /// <summary>
        /// Registers no interactions of its own; the towel's interactions are offered through the
        /// two overrides below.
        /// </summary>
        public override void OnStartup()
        {
        }

        public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
        {
            List<InteractionObjectPair> list = base.GetAllInteractionsForActor(s);
            BeachTowel towel = Parent as BeachTowel;
            if (towel != null)
            {
                // Adds the parent towel's interactions to the umbrella's list, so clicking the
                // umbrella offers the same choices as clicking the towel.
                base.AddInteractionsForObject(s, towel, ref list);
            }
            return list;
        }

        public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
        {
            bool hasAny = base.HasAnyInteraction(actor, ref parameters);
            // The towel is asked only when the umbrella has no interaction of its own, and only
            // while it is parented to a towel.
            if (!hasAny)
            {
                BeachTowel towel = Parent as BeachTowel;
                if (towel != null)
                {
                    return towel.HasAnyInteraction(actor, ref parameters);
                }
            }
            return hasAny;
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_SetMaterial.Singleton);
        }

        /// <summary>
        /// Same debug material picker as the towel's, but it uses the umbrella's base name, so
        /// index 2 gives "BeachTowelUmbrella2".
        /// </summary>
        private sealed class DEBUG_SetMaterial : ImmediateInteraction<Sim, BeachTowelUmbrella>
        {

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Definition definition = this.InteractionDefinition as Definition;
                Target.SetMaterial(definition.Index > 0 ? kBaseMaterialName + definition.Index : kBaseMaterialName);
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, BeachTowelUmbrella, DEBUG_SetMaterial>
            {

                public int Index;

                public Definition() { }

                public Definition(int index)
                {
                    Index = index;
                }

                protected override bool Test(Sim a, BeachTowelUmbrella target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "DEBUG_SetMaterial" };
                }

                protected override string GetInteractionName(Sim a, BeachTowelUmbrella target, InteractionObjectPair interaction)
                {
                    return (Index > 0) ? (kBaseMaterialName + Index) : kBaseMaterialName;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, BeachTowelUmbrella target, List<InteractionObjectPair> results)
                {
                    for (int i = 0; i < kNumMaterials; i++)
                    {
                        results.Add(new InteractionObjectPair(new Definition(i), iop.Target));
                    }
                }
            }
        }
    }




    /// <summary>
    /// Lifeguard towel: it keeps every towel behavior but uses a fixed material and a lifeguard
    /// umbrella.
    /// </summary>
    public class BeachTowelLifeguard : BeachTowel
    {

        const string kBaseMaterialName = "BeachTowelLifeguard";

        public override void OnCreation()
        {
            // The base class first sets a random material, which this call then replaces with the
            // fixed lifeguard one.
            base.OnCreation();
            SetMaterial(kBaseMaterialName);
        }

        public override BeachTowelUmbrella CreateUmbrellaInstance()
        {
            // Creates the same umbrella object but with the BeachTowelUmbrellaLifeguard class, so
            // that class's OnCreation sets its material.
            return GlobalFunctions.CreateObjectOutOfWorld("BeachTowelUmbrella", ProductVersion.EP9, "Sims3.Gameplay.Objects.Island.BeachTowelUmbrellaLifeguard") as BeachTowelUmbrella;
		}
    }




    public class BeachTowelUmbrellaLifeguard : BeachTowelUmbrella
    {

        const string kBaseMaterialName = "BeachTowelUmbrellaLifeguard";

        public override void OnCreation()
        {
            // As with the towel, the random material from the base OnCreation is replaced right
            // away by the fixed lifeguard material.
            base.OnCreation();
            SetMaterial(kBaseMaterialName);
        }
    }





}
