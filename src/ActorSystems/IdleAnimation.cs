/*
 * Idle animations are picked at random from tracks and played on a sim, with optional distress
 * handling and thought balloons. An IdleAnimationTrack holds IIdleAnimationData entries and picks
 * them at random until one reports it may play now. It then calls that entry's Play, which hands
 * the entry and the track's jazz state prefix to the sim's posture. Subclasses decide eligibility
 * and the state name suffix: from a buff the sim still has, a toddler variant that also alerts
 * nearby sims, or the sim's current mood flavor. TimedIdleAnimationTrack adds a deadline in sim
 * minutes so callers can space plays out.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.UI;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// Holds a pool of idle animation candidates for one sim. Candidates that fail their check
    /// while picking are removed from the pool for good, so the pool only shrinks between calls to
    /// Add and Clear.
    /// </summary>
    [Persistable]
    public class IdleAnimationTrack
    {
        public int Count
        {
            get { return mAnims.Count; }
        }
        private string mJazzStateNamePrefix;   // used if the track's animation are dependant on something else
        private List<IIdleAnimationData> mAnims = new List<IIdleAnimationData>();

        /// <summary>
        /// The parameterless constructor leaves the jazz state prefix null, and that null is passed
        /// on to each animation's Play.
        /// </summary>
        protected IdleAnimationTrack()
        {
        }

        public IdleAnimationTrack(string jazzStateNamePrefix)
        {
            mJazzStateNamePrefix = jazzStateNamePrefix;
        }

        public void Add(IIdleAnimationData animData)
        {
            mAnims.Add(animData);
        }
        public void Clear()
        {
            mAnims.Clear();
        }

        /// <summary>
        /// Returns null only when the pool is empty; otherwise the index comes from
        /// RandomUtil.GetInt with count - 1 as its argument.
        /// </summary>
        private IIdleAnimationData PickRandomAnimation()
        {
            int count = mAnims.Count;
            if (count > 0)
            {
                int index = RandomUtil.GetInt(count - 1);
                return mAnims[index];
            }
            return null;
        }
        /// <summary>
        /// Returns true once a candidate passes IsOkToPlayNow, and false if the pool empties first.
        /// Each failing candidate is removed, so with three entries where the first two picks fail,
        /// those two are dropped and the third is played. That leaves one entry for later calls.
        /// </summary>
        public bool PlayRandomAnimation(Sim sim, bool isDistressIdle)
        {
            if (mAnims.Count == 0)
            {
                return false;
            }

            // The loop stops on the first candidate that passes, or when no candidates are left.
            bool played = false;
            while (mAnims.Count > 0 && !played)
            {
                IIdleAnimationData anim = PickRandomAnimation();
                if (anim != null)
                {
                    // IsOkToPlayNow can have side effects: the toddler version alerts other sims
                    // each time it passes. So it is called at most once per pick.
                    if (anim.IsOkToPlayNow(sim, isDistressIdle))
                    {
                        // For distress idles the cane and backpack postures are popped before the
                        // animation and pushed back afterwards, in reverse order.
                        if (isDistressIdle)
                        {
                            sim.PopCanePostureIfNecessary();
                            sim.PopBackpackPostureIfNecessary();

                            // do thought balloon before playing anim so that it is still visible
                            anim.ThoughtBalloon(sim, isDistressIdle);
                        }

                        // The sim's BridgeOrigin is cleared only while Play runs and is then
                        // restored. Any exit between these two steps would leave it null.
                        BridgeOrigin viewerOrigin = sim.BridgeOrigin;
                        sim.BridgeOrigin = null;
                        // While the sim is carrying a child or is being carried, the animation is
                        // skipped. The pick still counts as played, and a distress balloon may
                        // already have been shown.
                        if (!(sim.Posture is CarryingChildPosture) && !(sim.Posture is BeingCarriedPosture))
                        {
                            anim.Play(sim, mJazzStateNamePrefix, isDistressIdle);
                        }
                        sim.BridgeOrigin = viewerOrigin;

                        played = true;

                        if (isDistressIdle)
                        {
                            sim.PushBackpackPostureIfNecessary();
                            sim.PushCanePostureIfNecessary();
                        }
                    }
                    else
                    {
                        mAnims.Remove(anim);
                    }
                }
            }
            return played;
        }
    }


    /// <summary>
    /// Adds a deadline to an idle track, measured in elapsed sim minutes from SimClock.
    /// </summary>
    [Persistable]
    public class TimedIdleAnimationTrack : IdleAnimationTrack
    {
        /// <summary>
        /// Absolute sim-minute time at which the next animation becomes due. It starts at 0, so
        /// before ResetTimer is called the timer is expired whenever the elapsed time is zero or
        /// more.
        /// </summary>
        private float mNextAnimTime;
        protected TimedIdleAnimationTrack()
        {
        }

        public TimedIdleAnimationTrack(string jazzStateNamePrefix)
            : base(jazzStateNamePrefix)
        {
        }

        /// <summary>
        /// Sets the deadline relative to now. For example, at 100 elapsed minutes, ResetTimer(30)
        /// makes the timer expire at 130.
        /// </summary>
        public void ResetTimer(float simMinutesFromNow)
        {
            mNextAnimTime = CurrentTime() + simMinutesFromNow;
        }
        /// <summary>
        /// Compares with &lt;=, so the timer counts as expired exactly at the deadline.
        /// </summary>
        public bool IsTimerExpired()
        {
            return (mNextAnimTime <= CurrentTime());
        }

        private float CurrentTime()
        {
            return Sims3.Gameplay.Utilities.SimClock.ElapsedTime(Sims3.Gameplay.Utilities.TimeUnit.Minutes);
        }
    }

    /// <summary>
    /// Base for idle animation candidates. By default IsOkToPlayNow returns false, so a subclass
    /// that does not override it is dropped from a track the first time it is picked.
    /// </summary>
    public abstract class IdleAnimationData : IIdleAnimationData
    {
        /// <summary>
        /// Ignores a null sim. Playing is done by the sim's posture, which gets this object so it
        /// can ask for the state name suffix.
        /// </summary>
        public void Play(Sim sim, string jazzStateNamePrefix, bool isDistressIdle)
        {
            if (sim == null)
            {
                return;
            }

            if (sim.CarryStateMachine == null) // Don't do distress while carrying objects
            {
                sim.Posture.PlayScheduledIdle(this, jazzStateNamePrefix, isDistressIdle);
            }
        }

        /// <summary>
        /// Subclasses override this to say whether the animation fits the sim's current state; the
        /// base rejects every call.
        /// </summary>
        public virtual bool IsOkToPlayNow(Sim sim, bool isDistressIdle)
        {
            return false;
        }
        /// <summary>
        /// Null by default; subclasses return the part of the jazz state name that picks their
        /// clip.
        /// </summary>
        public virtual string GetJazzStateNameSuffix()
        {
            return null;
        }

        /// <summary>
        /// Shows no balloon by default. PlayRandomAnimation calls this only for distress idles,
        /// before the animation starts.
        /// </summary>
        public virtual void ThoughtBalloon(Sim sim, bool isDistress)
        {

        }
    }

    /// <summary>
    /// Idle candidate tied to one buff instance on the sim. It is eligible only while the sim still
    /// has that exact instance in its buff list.
    /// </summary>
    [Persistable]
    public class BuffIdleAnimationData : IdleAnimationData
    {
        protected BuffInstance mBuffInstance;
        public BuffInstance BuffInstance
        {
            get { return mBuffInstance; }
        }

        protected BuffIdleAnimationData()
        {
        }
        public BuffIdleAnimationData(BuffInstance bi)
        {
            mBuffInstance = bi;
        }

        /// <summary>
        /// A removed buff rejects the candidate, so the track then drops it. Distress idles are
        /// also rejected while the current head interaction raises the commodity the buff's
        /// definition solves, so a sim that is already fixing the problem does not act distressed
        /// about it.
        /// </summary>
        public override bool IsOkToPlayNow(Sim sim, bool isDistressIdle)
        {
            if (!sim.BuffManager.List.Contains(mBuffInstance))
            {
                return false;
            }

            if (isDistressIdle)
            {
                // check if buff is one we're listed to span for
                // get commodity it solves
                CommodityKind solvedCommodity = mBuffInstance.mBuff.SolveCommodity;

                // if we are doing something that solves that commodity, don't allow the distress anim
                InteractionInstance interaction = sim.InteractionQueue.GetHeadInteraction();
                // The head interaction may be null when the queue is empty, in which case the
                // distress idle is allowed.
                if (interaction != null && interaction.GetCommodityUpdate(solvedCommodity, true) > 0)
                {
                    return false;
                }
            }

            return true;
        }

        public override string GetJazzStateNameSuffix()
        {
            return mBuffInstance.mBuff.JazzStateSuffix;
        }

        /// <summary>
        /// Can show up to two balloons. First comes a double balloon with the thumbnail of a missed
        /// sim, for heartbroken, mourning and negligent buff instances. Then comes a balloon chosen
        /// from the buff's guid.
        /// </summary>
        public override void ThoughtBalloon(Sim sim, bool isDistress)
        {
            ThoughtBalloonManager.DoubleBalloonData dii = null;

            // These three buffs show who the sim is missing while in these moods
            if (mBuffInstance is BuffHeartBroken.BuffInstanceHeartBroken)
            {
                BuffHeartBroken.BuffInstanceHeartBroken h = mBuffInstance as BuffHeartBroken.BuffInstanceHeartBroken;

                // If there is no missed sim, no double balloon is built, but the guid-based
                // balloon below still runs.
                if (h.MissedSim != null)
                {
                    ThumbnailKey thumbKey = h.MissedSim.GetThumbnailKey(ThumbnailSize.Small, 0);
                    // Send info to Bubble UI System for kicks and giggles
                    dii = new ThoughtBalloonManager.DoubleBalloonData(thumbKey, h.ThumbString);
                }
            }
            else if (mBuffInstance is BuffMourning.BuffInstanceMourning)
            {
                BuffMourning.BuffInstanceMourning h = mBuffInstance as BuffMourning.BuffInstanceMourning;

                if (h.MissedSim != null)
                {
                    ThumbnailKey thumbKey = h.MissedSim.GetThumbnailKey(ThumbnailSize.Small, 0);
                    // Send info to Bubble UI System for kicks and giggles
                    dii = new ThoughtBalloonManager.DoubleBalloonData(thumbKey, h.ThumbString);
                }
            }
            else if (mBuffInstance is BuffNegligent.BuffInstanceNegligent)
            {
                BuffNegligent.BuffInstanceNegligent bin = mBuffInstance as BuffNegligent.BuffInstanceNegligent;

                // For negligent buffs one missed sim is picked at random. The thumbnail is built
                // from that sim's first everyday outfit.
                if (bin.MissedSims != null && bin.MissedSims.Count > 0)
                {
                    int pick = RandomUtil.GetInt(bin.MissedSims.Count - 1);

                    ThumbnailKey thumbKey = new ThumbnailKey(bin.MissedSims[pick].GetOutfit(OutfitCategories.Everyday, 0), 0, ThumbnailSize.Small, ThumbnailCamera.Medium);
                    // Send info to Bubble UI System for kicks and giggles
                    dii = new ThoughtBalloonManager.DoubleBalloonData(thumbKey, bin.ThumbString);
                }
            }

            // The double balloon is always shown as a high-priority, medium-length scream balloon.
            if (dii != null)
            {
                dii.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                dii.mPriority = ThoughtBalloonPriority.High;
                dii.Duration = ThoughtBalloonDuration.Medium;
                sim.ThoughtBalloonManager.ShowBalloon(dii);
            }

            // This guid may not necessarily be a buff. To reduce complexity and 
            // with some risk of error, we have made the assumption that the guid matches a buff
            // at command level
            ThoughtBalloonManager.BalloonData tb = null;
            // The guid is cast to BuffNames only to match cases. Guids with no case leave tb null
            // and show nothing. The sim, pet and horse variants of a need share one balloon key.
            switch ((BuffNames)mBuffInstance.BuffGuid)   // For readability
            {
                case BuffNames.Starving:
                case BuffNames.StarvingPet:
                case BuffNames.StarvingHorse:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffStarving", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                case BuffNames.VeryHungry:
                case BuffNames.VeryHungryPet:
                case BuffNames.VeryHungryHorse:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffVeryHungry", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                // The mild hunger, sleepy and has-to-pee cases keep the balloon type returned by
                // GetBalloonData. The other cases override it.
                case BuffNames.Hungry:
                case BuffNames.HungryPet:
                case BuffNames.HungryHorse:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffHungry", sim);
                    break;
                case BuffNames.Sleepy:
                case BuffNames.SleepyPet:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffSleepy", sim);
                    break;
                case BuffNames.Tired:
                case BuffNames.TiredPet:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffTired", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                case BuffNames.Exhausted:
                case BuffNames.ExhaustedPet:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffExhausted", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                case BuffNames.HasToPee:
                case BuffNames.HasToPeePet:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffHasToPee", sim);
                    break;
                case BuffNames.ReallyHasToPee:
                case BuffNames.ReallyHasToPeePet:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffReallyHasToPee", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                // The restoration cases use a speech balloon rather than a scream balloon.
                case BuffNames.ABPNeedRestoration:
                case BuffNames.ABPNeedRestorationUrgent:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffABPNeedRestoration", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                    break;
                case BuffNames.ABPMentallyRavenous:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffABPMentallyRavenous", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
            }

            // All guid-based balloons get high priority and medium duration, whatever their type.
            if (tb != null)
            {
                tb.mPriority = ThoughtBalloonPriority.High;
                tb.Duration = ThoughtBalloonDuration.Medium;
                sim.ThoughtBalloonManager.ShowBalloon(tb);
            }
        }
    }

    /// <summary>
    /// Buff idle variant for sims below child age. It uses a single generic clip and alerts sims in
    /// the same room when it is allowed to play.
    /// </summary>
    [Persistable]
    public class ToddlerBuffIdleAnimationData : BuffIdleAnimationData
    {
        private ToddlerBuffIdleAnimationData()
        {
        }
        public ToddlerBuffIdleAnimationData(BuffInstance bi) : base(bi)
        {
        }

        public override string GetJazzStateNameSuffix()
        {
            // Use ToddlerGeneric because toddlers do not lip-sync...we load the same clip for all of the crying buffs
            return "Toddler Generic";
        }

        /// <summary>
        /// Rejects the candidate if the sim is already crying or is a child or older. Otherwise it
        /// applies the buff checks from the base class.
        /// </summary>
        public override bool IsOkToPlayNow(Sim sim, bool isDistressIdle)
        {
            if (sim.IdleManager.IsCrying || sim.SimDescription.ChildOrAbove)
            {
                return false;
            }

            // When the base check passes, every other sim on the sim's current lot who shares its
            // room ID gets a crying-baby noise broadcast. This happens during the eligibility
            // check, so it runs even if the play is later skipped because of a carry posture.
            bool canPlay = base.IsOkToPlayNow(sim, isDistressIdle);
            if (canPlay)
            {
                // baby crying.  broadcast to some other sims in the room that might respond
                foreach (Sim s in sim.LotCurrent.GetSims())
                {
                    if (sim != s && sim.RoomId == s.RoomId)
                    {
                        ReactToDisturbance.NoiseBroadcastCallback(s, sim, true, Origin.FromCryingBaby, false);
                    }
                }
            }
            return canPlay;
        }

        // for toddlers, but we want to bubble!  Depends on which buff we were triggered for though, so we know to show the emotion.
        // This can't just be linked to IdleManager.IsCrying, because there is a larger range of causes...e.g. Marginal buffs
        public static void ThoughtBalloonWithCryingReason(Sim sim, IdleManager.CryingReasons reason)
        {
            // None means the caller gave no reason, so the sim's current crying causes are used
            // instead.
            if (reason == IdleManager.CryingReasons.None)
            {
                reason = sim.IdleManager.cryingCauses;
            }

            // The flags are tested in a fixed priority order and only the first match shows a
            // balloon. For example, Hungry together with Smelly shows only the starving balloon.
            // If no tested flag is set, nothing is shown.
            if((reason & IdleManager.CryingReasons.Hungry) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.Starving);
                return;
            }
            if((reason & IdleManager.CryingReasons.Energy) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.Exhausted);
                return;
            }
            if((reason & IdleManager.CryingReasons.Social) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.Desolate);
                return;
            }
            if((reason & IdleManager.CryingReasons.Smelly) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.Smelly);
                return;
            }
            if((reason & IdleManager.CryingReasons.HungryWarning) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.VeryHungry);
                return;
            }
            if((reason & IdleManager.CryingReasons.EnergyWarning) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.Tired);
                return;
            }
            if((reason & IdleManager.CryingReasons.SocialWarning) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.Lonely);
                return;
            }
            if((reason & IdleManager.CryingReasons.SmellyWarning) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.Grungy);
                return;
            }
            // Falling and stolen candy both show the same generic crying balloon.
            if((reason & IdleManager.CryingReasons.Fell) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.CryingBaby);
                return;
            }
            if((reason & IdleManager.CryingReasons.StolenCandy) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.CryingBaby);
                return;
            }
            if((reason & IdleManager.CryingReasons.Scared) != 0)
            {
                ToddlerBuffIdleAnimationData.ThoughtBalloonBabyCrying(sim, BuffNames.Scared);
                return;
            }
        }

        /// <summary>
        /// Maps a buff name to a balloon key and type, then shows it with high priority and medium
        /// duration. Names with no case show nothing.
        /// </summary>
        public static void ThoughtBalloonBabyCrying(Sim sim, BuffNames buffName)
        {
            ThoughtBalloonManager.BalloonData tb = null;
            switch (buffName)   // for readability, as could use an int (guid) to store the buff type
            {
                case BuffNames.Starving:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffStarving", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                case BuffNames.VeryHungry:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffVeryHungry", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                case BuffNames.Hungry:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffHungry", sim);
                    break;
                case BuffNames.Sleepy:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffSleepy", sim);
                    break;
                case BuffNames.Tired:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffTired", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                case BuffNames.Exhausted:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffExhausted", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                case BuffNames.HasToPee:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffHasToPee", sim);
                    break;
                case BuffNames.ReallyHasToPee:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffReallyHasToPee", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                
                // Beyond this point, which do we show as they exist for adults also, but we also use them for
                // bubbling for baby
                case BuffNames.Lonely:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffLonely", sim);
                    break;
                case BuffNames.Desolate:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffDesolate", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                // Grungy and Smelly share the same balloon key. Only Smelly is turned into a
                // scream balloon.
                case BuffNames.Grungy:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffSmelly", sim);
                    break;
                case BuffNames.Smelly:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffSmelly", sim);
                    tb.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
                    break;
                case BuffNames.Scared:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffScared", sim);
                    break;
                case BuffNames.CryingBaby:
                    tb = ThoughtBalloonManager.GetBalloonData("BuffCryingBaby", sim);
                    break;
            }

            if (tb != null)
            {
                tb.mPriority = ThoughtBalloonPriority.High;
                tb.Duration = ThoughtBalloonDuration.Medium;
                sim.ThoughtBalloonManager.ShowBalloon(tb);
            }
        }

        /// <summary>
        /// Ignores the distress flag and passes the buff instance's Guid through the toddler
        /// mapping. The missed-sim double balloon from the base class is never shown for toddlers.
        /// </summary>
        public override void ThoughtBalloon(Sim sim, bool isDistress)
        {
            ThoughtBalloonBabyCrying(sim, mBuffInstance.Guid);
        }
    }

    /// <summary>
    /// Idle candidate that matches the sim's current mood flavor, for sims older than toddler.
    /// </summary>
    [Persistable]
    public class MoodFlavorIdleAnimationData : IdleAnimationData
    {
        private MoodFlavor mMoodFlavor;

        private MoodFlavorIdleAnimationData()
        {
        }
        public MoodFlavorIdleAnimationData(MoodFlavor mf)
        {
            mMoodFlavor = mf;
        }

        /// <summary>
        /// Toddlers and younger are always rejected. Otherwise it passes only while the sim's
        /// current mood flavor equals the stored one, so a track drops it once the mood changes.
        /// </summary>
        public override bool IsOkToPlayNow(Sim sim, bool isDistressIdle)
        {
            if (sim.SimDescription.ToddlerOrBelow)
            {
                return false;
            }

            return (sim.MoodManager.MoodFlavor == mMoodFlavor);
        }

        /// <summary>
        /// Uses the mood flavor's numeric value as an index into MoodFlavorNames.Names. A value at
        /// or beyond the array length returns null.
        /// </summary>
        public override string GetJazzStateNameSuffix()
        {
            if ((int)mMoodFlavor < MoodFlavorNames.Names.Length)
            {
                return MoodFlavorNames.Names[(int)mMoodFlavor];
            }
            return null;
        }

        /// <summary>
        /// Calls the empty base implementation, so mood flavor idles show no balloon.
        /// </summary>
        public override void ThoughtBalloon(Sim sim, bool isDistress)
        {
            base.ThoughtBalloon (sim, isDistress);
        }
    }
}
