/*
 * Drives a singer's stage kit: spotlight and speaker visual effects through a show, and three
 * career-gated stage tricks (kisses to the crowd, make a pose, flourish) that can be used while a
 * song is playing. Show events arriving through ProcessEvent switch between static spotlights,
 * animated spotlights with speakers, and no effects. These effects are held in the kit's two
 * effect arrays. Each trick's Run rolls a failure chance built from tunables, skill, trait, buffs
 * and heckling. It then sets parameters on the singer career's song state machine, requests its
 * "FSKEnter" state, and records the segment and a signed meter adjustment on the career. The
 * tricks recolor, flash or stop the same spotlight array that the show events use, so most paths
 * stop the current cones before starting new ones.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Objects.Misc
{
    /// <summary>
    /// Ownership matters throughout: the trick and proxy tests compare SimOwner with the acting
    /// sim's description, so only the owner sees these interactions.
    /// </summary>
    public class FrontStageKit : GenericPerformanceObject, IFrontStageKit, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
    {
        /// <summary>
        /// Number of spotlight cones. StartSpotLightFX parents indexes 0 to 2 one by one, so
        /// changing this count also means changing those parenting lines.
        /// </summary>
        private const int NUMFX = 3;
        /// <summary>
        /// Number of speaker effects. StartSpeakersFX fills both indexes by hand, so the same rule
        /// holds.
        /// </summary>
        private const int NUMSPEAKERS = 2;
        /// <summary>
        /// Task that runs FlashLightsOneShot during a successful flourish. FlashColors sets it, and
        /// the task clears it to null once its flashes finish.
        /// </summary>
        private OneShotFunction mFlashLights;
        /// <summary>
        /// Current spotlight cones, shared by the show events and all three tricks. Every entry is
        /// null after StopSpotLightFX.
        /// </summary>
        protected VisualEffect[] mVfxLightCone = new VisualEffect[NUMFX];
        protected VisualEffect[] mVfxSpeakers = new VisualEffect[NUMSPEAKERS];

        /// <summary>
        /// Built from a literal: dropping the "Sims3." prefix and turning dots into slashes gives
        /// "Gameplay/Objects/PerformanceObjects", and "/FrontStageKit" is then appended.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.PerformanceObjects".Substring( "Sims3.".Length ).Replace( '.', '/' ) + "/FrontStageKit";
        /// <summary>
        /// The bonus and penalty values below become signed meter adjustments on the career. A
        /// success stores the bonus as it is, and a failure stores the negated penalty, so a
        /// penalty of 0.1 is recorded as -0.1.
        /// </summary>
        [Tunable, TunableComment( "Bonus to performance meter on doing the Kisses to crowd interaction. Range 0 - 1" )]
        private static float kKissesToCrowdBonus = .1f;
        [Tunable, TunableComment( "Bonus to performance meter on doing the make a pose interaction. Range 0 - 1" )]
        private static float kMakeAPoseBonus = .1f;
        [Tunable, TunableComment( "Penalty to performance meter on doing the flourish interaction. Range 0 - 1" )]
        private static float kFlourishBonus = .1f;
        [Tunable, TunableComment( "Penalty to performance meter on doing the Kisses to crowd interaction. Range 0 - 1" )]
        private static float kKissesToCrowdPenalty = .1f;
        [Tunable, TunableComment( "Penalty to performance meter on doing the make a pose interaction. Range 0 - 1" )]
        private static float kMakeAPosePenalty = .1f;
        [Tunable, TunableComment( "Bonus to performance meter on doing the flourish interaction. Range 0 - 1" )]
        private static float kFlourishPenalty = .1f;
        /// <summary>
        /// Base failure chances for each trick. Each Run then subtracts the Entertainer skill and
        /// trait terms, applies the elvish buff multiplier and adds the heckle chance.
        /// </summary>
        [Tunable, TunableComment( "Chance of failure on doing the kisses to crowd interaction. Range 0 - 1" )]
        private static float kChangeKissesFailure = .1f;
        [Tunable, TunableComment( "Chance to unsuccessfully performing the Make a pose interaction. Range 0 - 1" )]
        private static float kChanceFailureMakeAPose = 0.5f;
        [Tunable, TunableComment( "Chance to unsuccessfully performing the flourish interaction. Range 0 - 1" )]
        private static float kChanceFailureFlourish = 0.5f;

        /// <summary>
        /// Color scale multipliers passed to SetEffectColorScale on every cone after a successful
        /// kiss. SetToDefaultColor's 1, 1, 1 restores the neutral scale.
        /// </summary>
        [Tunable, TunableComment( "Tunable R value of lights for the kisses to Crowd interaction" )]
        public static float kKissesToCrowd_LightChannelR = .35f;
        [Tunable, TunableComment( "Tunable G value of lights for the kisses to Crowd interaction" )]
        public static float kKissesToCrowd_LightChannelG = .2f;
        [Tunable, TunableComment( "Tunable B value of lights for the kisses to Crowd interaction" )]
        public static float kKissesToCrowd_LightChannelB = .15f;

        /// <summary>
        /// Used by the make-a-pose success handler. With the defaults, red is zeroed and green and
        /// blue stay at full.
        /// </summary>
        [Tunable, TunableComment( "Tunable R value of lights for the kisses to Crowd interaction" )]
        public static float kMakeAPose_LightChannelR = 0.0f;
        [Tunable, TunableComment( "Tunable G value of lights for the kisses to Crowd interaction" )]
        public static float kMakeAPose_LightChannelG = 1.0f;
        [Tunable, TunableComment( "Tunable B value of lights for the kisses to Crowd interaction" )]
        public static float kMakeAPose_LightChannelB = 1.0f;

        /// <summary>
        /// Used by the make-a-pose failure handler. With the defaults, only red is at full.
        /// </summary>
        [Tunable, TunableComment( "Tunable R value of lights for the kisses to Crowd interaction" )]
        public static float kMakeAPose_Fail_LightChannelR = 1.0f;
        [Tunable, TunableComment( "Tunable G value of lights for the kisses to Crowd interaction" )]
        public static float kMakeAPose_Fail_LightChannelG = .0f;
        [Tunable, TunableComment( "Tunable B value of lights for the kisses to Crowd interaction" )]
        public static float kMakeAPose_Fail_LightChannelB = .15f;
        
        /// <summary>
        /// Passed to Simulator.Sleep between turning the cones off and turning them back on in each
        /// flash.
        /// </summary>
        [Tunable, TunableComment( "Time to finish one flash for the Flourish success: Unit: Ticks" )]
        public static uint kTunableFlashTime = 1;

        /// <summary>
        /// Count of off-then-on cycles. The loop always ends with the cones on, so 5 gives five
        /// blinks and a lit stage afterward.
        /// </summary>
        [Tunable, TunableComment( "Number of flashes to do for the flourish success" )]
        public static int kNumFlashes = 5;

        /// <summary>
        /// Subtracted once per Entertainer skill level. With the defaults, a level 4 singer drops
        /// the flourish chance from 0.5 to 0.3.
        /// </summary>
        [Tunable, TunableComment( "Range 0-1. Tunable failure decrease per skill level" )]
        public static float kFailureDecreasePerSkillLevel = .05f;

        /// <summary>
        /// Compared with the performance career level, not the skill level, in each trick's
        /// Definition.Test.
        /// </summary>
        [Tunable, TunableComment( "Level to unlock Make a Pose" )]
        public static int kUnlockMakeAPoseLevel = 6;
        [Tunable, TunableComment( "Level to unlock Kisses to the Crowd" )]
        public static int kUnlockKissesCrowdLevel = 8;
        [Tunable, TunableComment( "Level to unlock The Flourish" )]

        public static int kUnlockFlourishLevel = 10;

        /// <summary>
        /// Prefixes the name with the class key and a colon, so "Flourish" is looked up as
        /// "Gameplay/Objects/PerformanceObjects/FrontStageKit:Flourish".
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString( sLocalizationKey + ":" + name, parameters );
        }

        /// <summary>
        /// Resets the color scale of each live cone to neutral. Null slots left by StopSpotLightFX
        /// are skipped.
        /// </summary>
        public void SetToDefaultColor()
        {
            for ( int x = 0; x < NUMFX; x++ ) {
                if ( mVfxLightCone[x] != null ) {
                    mVfxLightCone[x].SetEffectColorScale( 1, 1, 1 );
                }
            }
        }

        /// <summary>
        /// Creates a fresh cone effect for each slot, parents each one to its own slot on the kit,
        /// then starts them all. Effects already in the array are replaced without being stopped,
        /// which is why most callers run StopSpotLightFX first.
        /// </summary>
        public void StartSpotLightFX( string fxName )
        {
            for ( int x = 0; x < NUMFX; x++ ) {
                mVfxLightCone[x] = VisualEffect.Create( fxName );
            }

            mVfxLightCone[0].ParentTo( this, (Slot)831137836U );
            mVfxLightCone[1].ParentTo( this, (Slot)831137837U );
            mVfxLightCone[2].ParentTo( this, (Slot)831137838U );

            for ( int x = 0; x < NUMFX; x++ ) {
                mVfxLightCone[x].Start();
            }
        }

        /// <summary>
        /// Creates, parents and starts the two speaker effects, each on its own slot. As with the
        /// cones, existing entries are overwritten rather than stopped.
        /// </summary>
        public void StartSpeakersFX( string fxName )
        {
            mVfxSpeakers[0] = VisualEffect.Create( fxName );
            mVfxSpeakers[0].ParentTo( this, (Slot)831137839U );
            mVfxSpeakers[0].Start();

            mVfxSpeakers[1] = VisualEffect.Create( fxName );
            mVfxSpeakers[1].ParentTo( this, (Slot)831137832U );
            mVfxSpeakers[1].Start();
        }

        /// <summary>
        /// Stops and disposes each live speaker effect and nulls its slot. Calling it again, or
        /// before any start, therefore does nothing.
        /// </summary>
        public void StopSpeakersFX()
        {
            for ( int x = 0; x < NUMSPEAKERS; x++ ) {
                if ( mVfxSpeakers[x] != null ) {
                    mVfxSpeakers[x].Stop();
                    mVfxSpeakers[x].Dispose();
                    mVfxSpeakers[x] = null;
                }
            }
        }

        /// <summary>
        /// The same teardown for the cones. The recolor loops in the tricks index this array
        /// directly, so they always start cones before scaling them.
        /// </summary>
        public void StopSpotLightFX()
        {
            for ( int x = 0; x < NUMFX; x++ ) {
                if ( mVfxLightCone[x] != null ) {
                    mVfxLightCone[x].Stop();
                    mVfxLightCone[x].Dispose();
                    mVfxLightCone[x] = null;
                }
            }
        }

        /// <summary>
        /// The singing look: animated cones plus speakers. The cones already running are expected
        /// to be stopped first, as the kShowSoundOn case does.
        /// </summary>
        public void StartSingingOnFrontStage()
        {
            StartSpotLightFX( "ep6KitStageLightAnim_main" );
            StartSpeakersFX( "ep6KitStageKitSpeakers_main" ); 
        }

        /// <summary>
        /// Tears down both effect groups. Both stop methods skip null entries, so this works
        /// whatever was running.
        /// </summary>
        public void StopSingingOnFrontStage()
        {
            StopSpotLightFX();
            StopSpeakersFX();
        }

        /// <summary>
        /// Pairs each of the three tricks with this kit as the target.
        /// </summary>
        public override List<InteractionObjectPair> GetAllProxyInteractions( IGameObject target )
        {
            return new List<InteractionObjectPair>() {
                new InteractionObjectPair(KissesToCrowd.Singleton, this), 
                new InteractionObjectPair(MakeAPose.Singleton, this), 
                new InteractionObjectPair(Flourish.Singleton, this) };
        }

        /// <summary>
        /// The base handler runs first. The effects then follow the show phase: static cones at
        /// start, animated cones and speakers while sound is on, static cones again when sound goes
        /// off, and nothing after the end.
        /// </summary>
        public override void ProcessEvent( ShowEventType eventType )
        {
            base.ProcessEvent( eventType );
            switch ( eventType ) {
                case ShowEventType.kShowStart:
                    // eventType is kShowStart
                    StartSpotLightFX( "ep6KitStageLightStatic_main" );
                    break;
                case ShowEventType.kShowSoundOn:
                    // eventType is kShowSoundOn
                    StopSpotLightFX();
                    // The StopSpotLightFX just above clears the static cones from kShowStart,
                    // because this call replaces the array entries.
                    StartSingingOnFrontStage();
                    break;
                case ShowEventType.kShowSoundOff:
                    // eventType is kShowSoundOff
                    StopSingingOnFrontStage();
                    // Sound off returns the stage to the static cones used before the song.
                    StartSpotLightFX( "ep6KitStageLightStatic_main" );
                    break;
                case ShowEventType.kShowEnd:
                    // The end of the show leaves no cones or speakers running.
                    StopSingingOnFrontStage();
                    break;
            }
        }

        /// <summary>
        /// Looks up the sim created for SimOwner, the description that the trick tests compare
        /// against.
        /// </summary>
        public Sim GetOwner()
        {
            return SimOwner.CreatedSim;
        }

        /// <summary>
        /// Replaces whatever cones are running with fresh animated singing cones, which have no
        /// trick color applied.
        /// </summary>
        public void ReturnLightToNormalColor()
        {
            StopSpotLightFX();
            StartSpotLightFX( "ep6KitStageLightAnim_main" );
        }

        /// <summary>
        /// Trick unlocked at kUnlockKissesCrowdLevel. On success the cones turn static and take the
        /// kisses color; on failure they are switched off.
        /// </summary>
        public sealed class KissesToCrowd : Interaction<Sim, FrontStageKit>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Posts a failure effect event to the stage that the performer's career reports.
            /// Nothing happens if the occupation is not a performance career or no stage is set.
            /// </summary>
            private void StartFailStageEffect()
            {
                    PerformanceCareer physicalPerformer = (this.Actor.Occupation as PerformanceCareer);
                ShowEventType e = ShowEventType.kShowEffectFailure;
                if ( ( physicalPerformer != null ) && ( physicalPerformer.StagePerformingOn != null ) ) {
                    physicalPerformer.StagePerformingOn.PostEvent( e );
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, FrontStageKit, KissesToCrowd>, ISongBoostInteraction, IUsableDuringShow
            {
                protected override string GetInteractionName(Sim actor, FrontStageKit target, InteractionObjectPair iop)
                {
                    return FrontStageKit.LocalizeString( "KissesToCrowd", new object[0] );
                }

                /// <summary>
                /// Offered only to the kit's owner, who must hold a performance career at or above
                /// the unlock level and be mid-song with the song not ending.
                /// </summary>
                protected override bool Test( Sim a, FrontStageKit target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
                {
                    return  a.OccupationAsPerformanceCareer != null && target.SimOwner == a.SimDescription && a.OccupationAsPerformanceCareer.CareerLevel >= FrontStageKit.kUnlockKissesCrowdLevel && SingerCareer.IsPerformingSongThatIsNotEnding(a);
                }
            }

            /// <summary>
            /// The running instance repeats only the song check before the base test. Owner and
            /// level are left to the definition.
            /// </summary>
            public override bool Test()
            {
                if ( !SingerCareer.IsPerformingSongThatIsNotEnding( Actor ) ) {
                    return false;
                }
                return base.Test();
            }

            /// <summary>
            /// All three tricks use this same medium icon from the ProductVersion.EP6 group.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey k = new ThumbnailKey( ResourceKey.CreatePNGKey( "w_chat_with_audience", ResourceUtils.ProductVersionToGroupId ( ProductVersion.EP6 ) ), ThumbnailSize.Medium );
                return k;
            }

            /// <summary>
            /// Returns true on every path. The random roll only decides which animation branch,
            /// light change and meter adjustment are used.
            /// </summary>
            protected override bool Run()
            {
                bool result = true;
                bool isTargetObject = false;

                // When the actor already uses the kit, StandardEntry(false) is used.
                // isTargetObject marks the other case so the exit below matches the entry form.
                if ( Target.IsActorUsingMe( Actor ) ) {
                    StandardEntry( false );
                } else {
                    StandardEntry();
                    isTargetObject = true;
                }

                BeginCommodityUpdates();

                SingerCareer singerCareer = ( Actor.Occupation as SingerCareer );

                // The song state machine lives on the singer career. actionType selects this trick
                // inside it.
                singerCareer.mSongStateMachine.SetParameter( "actionType", SongBoostType.KissesToTheCrowd );

                // Worked example: a base of 0.1 minus 0.05 per Entertainer level gives 0.0 at
                // level 2 and -0.1 at level 4. Unlike the other two tricks, no Math.Max floor is
                // applied before the buff and heckle terms.
                float failCheckValue = kChangeKissesFailure - (kFailureDecreasePerSkillLevel * Actor.SkillManager.GetSkillLevel(SkillNames.Entertainer));
                if (Actor.HasTrait(TraitNames.NaturalBornPerformer)) {
                    // The trait tunable is a percentage, hence the division by 100.
                    failCheckValue -= TraitTuning.kNaturalBornPerformerReducedChanceToFailWhilePerforming / 100.0f;
                }
                if ( Actor.BuffManager.HasElement( BuffNames.FeelingElvish ) ) {
                    // The elvish buff scales the chance rather than subtracting from it.
                    failCheckValue *= BuffFeelingElvish.TunableElvishBuffFailureChance;
                }
                // A sim with the BornToDoThis buff skips the roll and always succeeds. Otherwise
                // the career's heckle chance is added before rolling, so heckling raises the
                // chance of failure.
                if ( !Actor.BuffManager.HasElement( BuffNames.BornToDoThis ) && ( RandomUtil.RandomChance01( failCheckValue + Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail ) ) ) {
                    // isFail and actionType are set before RequestState so the state machine
                    // enters with them. Failure also posts the stage failure event and turns the
                    // cones off.
                    singerCareer.mSongStateMachine.SetParameter( "isFail", true );
                    StartFailStageEffect();
                    FailLightToOff();
                    singerCareer.mSongStateMachine.RequestState( false, "x", "FSKEnter" );
                    singerCareer.LastPerformedSegment = PerformanceTricks.KissesToCrowd;
                    singerCareer.LastPerformanceMeterAdjustment = -kKissesToCrowdPenalty;
                } else {
                    singerCareer.mSongStateMachine.SetParameter( "isFail", false );
                    // Success restarts the cones as static and tints them with the kisses
                    // tunables.
                    TurnTunableKissesColor();
                    singerCareer.mSongStateMachine.RequestState( false, "x", "FSKEnter" );
                    singerCareer.LastPerformedSegment = PerformanceTricks.KissesToCrowd;
                    singerCareer.LastPerformanceMeterAdjustment = kKissesToCrowdBonus;
                }

                // Commodity updates end before the exit, mirroring their start after the entry.
                EndCommodityUpdates( result );

                if ( isTargetObject ) {
                    StandardExit();
                } else {
                    StandardExit( false, false );
                }

                return result;
            }

            /// <summary>
            /// Stops the current cones before starting static ones, because StartSpotLightFX
            /// overwrites the array. It then scales all three with the kisses color.
            /// </summary>
            private void TurnTunableKissesColor()
            {
                Target.StopSpotLightFX();
                Target.StartSpotLightFX( "ep6KitStageLightStatic_main" );
                for ( int x = 0; x < NUMFX; x++ ) {
                    Target.mVfxLightCone[x].SetEffectColorScale ( kKissesToCrowd_LightChannelR, kKissesToCrowd_LightChannelG, kKissesToCrowd_LightChannelB );
                }
            }

            /// <summary>
            /// On failure the stage is left dark until a later show event or trick starts the cones
            /// again.
            /// </summary>
            private void FailLightToOff()
            {
                Target.StopSpotLightFX();
            }
        }

        /// <summary>
        /// Trick unlocked at kUnlockMakeAPoseLevel. Run only turns the cones off; the colors come
        /// from script event handlers that the song state machine fires during the pose.
        /// </summary>
        public sealed class MakeAPose : Interaction<Sim, FrontStageKit>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private void StartFailStageEffect()
            {
                    PerformanceCareer physicalPerformer = (this.Actor.Occupation as PerformanceCareer);
                ShowEventType e = ShowEventType.kShowEffectFailure;
                if ( ( physicalPerformer != null ) && ( physicalPerformer.StagePerformingOn != null ) ) {
                    physicalPerformer.StagePerformingOn.PostEvent( e );
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, FrontStageKit, MakeAPose>, ISongBoostInteraction, IUsableDuringShow
            {
                protected override string GetInteractionName(Sim actor, FrontStageKit target, InteractionObjectPair iop)
                {
                    return FrontStageKit.LocalizeString( "MakeAPose", new object[0] );
                }

                protected override bool Test( Sim a, FrontStageKit target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
                {
                    return a.OccupationAsPerformanceCareer != null && target.SimOwner == a.SimDescription && a.OccupationAsPerformanceCareer.CareerLevel >= FrontStageKit.kUnlockMakeAPoseLevel && SingerCareer.IsPerformingSongThatIsNotEnding(a);
                }
            }

            public override bool Test()
            {
                if ( !SingerCareer.IsPerformingSongThatIsNotEnding( Actor ) ) {
                    return false;
                }
                return base.Test();
            }

            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey k = new ThumbnailKey( ResourceKey.CreatePNGKey( "w_chat_with_audience", ResourceUtils.ProductVersionToGroupId ( ProductVersion.EP6 ) ), ThumbnailSize.Medium );
                return k;
            }

            protected override bool Run()
            {
                bool result = true;
                bool isTargetObject = false;

                if ( Target.IsActorUsingMe( Actor ) ) {
                    StandardEntry( false );
                } else {
                    StandardEntry();
                    isTargetObject = true;
                }

                BeginCommodityUpdates();

                SingerCareer singerCareer = ( Actor.Occupation as SingerCareer );

                singerCareer.mSongStateMachine.SetParameter( "actionType", SongBoostType.MakeAPoseForPerformance );
                // These handlers are one-shot, so each Run registers them again. Event 101 lights
                // the success color, 102 the failure color, and 103 turns the cones off; which
                // events fire depends on the state machine, not on this code.
                singerCareer.mSongStateMachine.AddOneShotScriptEventHandler( 101u, TurnTunableMakeAPoseColor );
                singerCareer.mSongStateMachine.AddOneShotScriptEventHandler( 102u, TurnTunableMakeAFailureColor );
                singerCareer.mSongStateMachine.AddOneShotScriptEventHandler( 103u, TurnoffLights );

                // Worked example: 0.5 minus 0.05 times level 4 is 0.3. The trait reduction is
                // floored at 0 by Math.Max, and the elvish multiplier applies after that.
                float failCheckValue = kChanceFailureMakeAPose - (kFailureDecreasePerSkillLevel * Actor.SkillManager.GetSkillLevel(SkillNames.Entertainer));
                if (Actor.HasTrait(TraitNames.NaturalBornPerformer)) {
                    failCheckValue = Math.Max(failCheckValue - TraitTuning.kNaturalBornPerformerReducedChanceToFailWhilePerforming / 100.0f, 0.0f);
                }
                if ( Actor.BuffManager.HasElement( BuffNames.FeelingElvish ) ) {
                    failCheckValue *= BuffFeelingElvish.TunableElvishBuffFailureChance;
                }
                if ( !Actor.BuffManager.HasElement( BuffNames.BornToDoThis ) && ( RandomUtil.RandomChance01( failCheckValue + Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail ) ) ) {
                    singerCareer.mSongStateMachine.SetParameter( "isFail", true );
                    StartFailStageEffect();
                    // Both branches stop the cones, so handlers 101 and 102 start from an empty
                    // array.
                    Target.StopSpotLightFX();
                    singerCareer.mSongStateMachine.RequestState( false, "x", "FSKEnter" );
                    singerCareer.LastPerformedSegment = PerformanceTricks.MakeAPose;
                    singerCareer.LastPerformanceMeterAdjustment = -kMakeAPosePenalty;
                } else {
                    singerCareer.mSongStateMachine.SetParameter( "isFail", false );
                    Target.StopSpotLightFX();
                    singerCareer.mSongStateMachine.RequestState( false, "x", "FSKEnter" );
                    singerCareer.LastPerformedSegment = PerformanceTricks.MakeAPose;
                    singerCareer.LastPerformanceMeterAdjustment = kMakeAPoseBonus;
                }

                EndCommodityUpdates( result );

                if ( isTargetObject ) {
                    StandardExit();
                } else {
                    StandardExit( false, false );
                }

                return result;
            }

            /// <summary>
            /// Starts static cones without stopping first, relying on Run having cleared them. It
            /// then applies the pose color.
            /// </summary>
            private void TurnTunableMakeAPoseColor(StateMachineClient smc, IEvent evt)
            {
                Target.StartSpotLightFX( "ep6KitStageLightStatic_main" );
                for ( int x = 0; x < NUMFX; x++ ) {
                    Target.mVfxLightCone[x].SetEffectColorScale ( kMakeAPose_LightChannelR, kMakeAPose_LightChannelG, kMakeAPose_LightChannelB );
                }
            }

            /// <summary>
            /// The failure counterpart of the handler above, using the _Fail tunables.
            /// </summary>
            private void TurnTunableMakeAFailureColor(StateMachineClient smc, IEvent evt)
            {
                Target.StartSpotLightFX( "ep6KitStageLightStatic_main" );
                for ( int x = 0; x < NUMFX; x++ ) {
                    Target.mVfxLightCone[x].SetEffectColorScale ( kMakeAPose_Fail_LightChannelR, kMakeAPose_Fail_LightChannelG, kMakeAPose_Fail_LightChannelB );
                }
            }

            /// <summary>
            /// Handler for event 103. It ends the pose with no cones lit.
            /// </summary>
            private void TurnoffLights(StateMachineClient smc, IEvent evt)
            {
                Target.StopSpotLightFX();
             }
        }

        /// <summary>
        /// Trick unlocked at kUnlockFlourishLevel. Success blinks the cones on a separate simulator
        /// task; failure leaves plain static cones on.
        /// </summary>
        public sealed class Flourish : Interaction<Sim, FrontStageKit>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private void StartFailStageEffect()
            {
                    PerformanceCareer physicalPerformer = (this.Actor.Occupation as PerformanceCareer);
                ShowEventType e = ShowEventType.kShowEffectFailure;
                if ( ( physicalPerformer != null ) && ( physicalPerformer.StagePerformingOn != null ) ) {
                    physicalPerformer.StagePerformingOn.PostEvent( e );
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, FrontStageKit, Flourish>, ISongBoostInteraction, IUsableDuringShow
            {
                protected override string GetInteractionName(Sim actor, FrontStageKit target, InteractionObjectPair iop)
                {
                    return FrontStageKit.LocalizeString( "Flourish", new object[0] );
                }

                protected override bool Test( Sim a, FrontStageKit target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
                {
                    return a.OccupationAsPerformanceCareer != null && target.SimOwner == a.SimDescription && a.OccupationAsPerformanceCareer.CareerLevel >= FrontStageKit.kUnlockFlourishLevel && SingerCareer.IsPerformingSongThatIsNotEnding(a);
                }
            }

            public override bool Test()
            {
                if ( !SingerCareer.IsPerformingSongThatIsNotEnding( Actor ) ) {
                    return false;
                }
                return base.Test();
            }

            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey k = new ThumbnailKey( ResourceKey.CreatePNGKey( "w_chat_with_audience", ResourceUtils.ProductVersionToGroupId ( ProductVersion.EP6 ) ), ThumbnailSize.Medium );
                return k;
            }

            protected override bool Run()
            {
                bool result = true;
                bool isTargetObject = false;

                if ( Target.IsActorUsingMe( Actor ) ) {
                    StandardEntry( false );
                } else {
                    StandardEntry();
                    isTargetObject = true;
                }

                BeginCommodityUpdates();

                SingerCareer singerCareer = ( Actor.Occupation as SingerCareer );

                singerCareer.mSongStateMachine.SetParameter( "actionType", SongBoostType.TheFlourish );

                // The same calculation as make a pose, with a 0.5 base. For example, level 10 with
                // the default tunables gives 0.0 before the trait floor and the heckle term.
                float failCheckValue = kChanceFailureFlourish - (kFailureDecreasePerSkillLevel * Actor.SkillManager.GetSkillLevel(SkillNames.Entertainer));
                if (Actor.HasTrait(TraitNames.NaturalBornPerformer)) {
                    failCheckValue = Math.Max(failCheckValue - TraitTuning.kNaturalBornPerformerReducedChanceToFailWhilePerforming / 100.0f, 0.0f);
                }
                if ( Actor.BuffManager.HasElement( BuffNames.FeelingElvish ) ) {
                    failCheckValue *= BuffFeelingElvish.TunableElvishBuffFailureChance;
                }
                if ( !Actor.BuffManager.HasElement( BuffNames.BornToDoThis ) && ( RandomUtil.RandomChance01( failCheckValue + Actor.OccupationAsPerformanceCareer.ChanceOfHeckleFail ) ) ) {
                    singerCareer.mSongStateMachine.SetParameter( "isFail", true );
                    StartFailStageEffect();
                    // Failure replaces any animated cones with plain static ones, alongside the
                    // stage failure event.
                    TurnLightsToStatic();
                    singerCareer.mSongStateMachine.RequestState( false, "x", "FSKEnter" );
                    singerCareer.LastPerformedSegment = PerformanceTricks.Flourish;
                    singerCareer.LastPerformanceMeterAdjustment = -kFlourishPenalty;
                } else {
                    singerCareer.mSongStateMachine.SetParameter( "isFail", false );
                    // The flashing runs on its own task, so Run carries on to RequestState and the
                    // exit while the lights blink.
                    FlashColors();
                    singerCareer.mSongStateMachine.RequestState( false, "x", "FSKEnter" );
                    singerCareer.LastPerformedSegment = PerformanceTricks.Flourish;
                    singerCareer.LastPerformanceMeterAdjustment = kFlourishBonus;
                }

                EndCommodityUpdates( result );

                if ( isTargetObject ) {
                    StandardExit();
                } else {
                    StandardExit( false, false );
                }

                return result;
            }

            /// <summary>
            /// Wraps FlashLightsOneShot in a OneShotFunction and stores it on the kit so the task
            /// can find its own id. It then hands the function to the simulator to run.
            /// </summary>
            private void FlashColors()
            {
                Target.mFlashLights = new OneShotFunction( FlashLightsOneShot );
                Target.mFlashLights.Dispose();
                Simulator.AddObject( Target.mFlashLights );
            }

            [TaskSaveSafe(false)]
            private  void FlashLightsOneShot()
            {
                // The id is read before the loop because mFlashLights is cleared at the end.
                ObjectGuid guid = Target.mFlashLights.ObjectId;
                // Each cycle turns the cones off, waits kTunableFlashTime ticks, then turns static
                // cones on, so the final state is lit.
                for ( int x = 0; x < kNumFlashes; x++ ) {
                    Target.StopSpotLightFX();
                    Simulator.Sleep( kTunableFlashTime );
                    Target.StartSpotLightFX( "ep6KitStageLightStatic_main" );
                }
                // Removes the task object from the simulator, then drops the kit's reference to
                // it.
                Simulator.DestroyObject( guid );
                Target.mFlashLights = null;
            }

            /// <summary>
            /// Stops any running cones first, because StartSpotLightFX overwrites the array.
            /// </summary>
            private void TurnLightsToStatic()
            {
                Target.StopSpotLightFX();
                Target.StartSpotLightFX( "ep6KitStageLightStatic_main" );
            }
        }

        #region PerformanceInteractionProxy
        /// <summary>
        /// Hidden interaction whose only job is to add the performer career's proxy interactions
        /// for this kit. Its name string is never displayed, and Run throws.
        /// </summary>
        private sealed class PerformanceInteractionProxy : Interaction<Sim, FrontStageKit>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, FrontStageKit, PerformanceInteractionProxy>
            {
                protected override string GetInteractionName(Sim a, FrontStageKit target, InteractionObjectPair interaction)
                {
                    return "Never Displayed: PerformanceInteractionProxy";
                }

                protected override bool Test(Sim Actor, FrontStageKit Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Passes for any sim with a performance career. Ownership is checked in
                    // AddInteractions.
                    return Actor.OccupationAsPerformanceCareer != null;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim Actor, FrontStageKit Target, List<InteractionObjectPair> results)
                {
                    // Only the owning sim with a performance career gets the career's interactions
                    // for this kit added to the results.
                    if ( Actor.OccupationAsPerformanceCareer != null && Target.SimOwner == Actor.SimDescription ) {
                        results.AddRange( Actor.OccupationAsPerformanceCareer.GetAllProxyInteractions( (Target as IGameObject) ) );
                    }
                }
            }

            /// <summary>
            /// The proxy is never meant to run; only its AddInteractions contributes anything.
            /// </summary>
            protected override bool Run()
            {
                throw new NotImplementedException("This interaction should never be run");
            }
        }
        #endregion

        public FrontStageKit()
        {
        }

        /// <summary>
        /// Registers the three tricks and the proxy after the base startup.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction( KissesToCrowd.Singleton );
            AddInteraction( MakeAPose.Singleton );
            AddInteraction( Flourish.Singleton );
            AddInteraction( PerformanceInteractionProxy.Singleton );
        }

        /// <summary>
        /// Clears the pending stage setup flag and tears down all cone and speaker effects before
        /// the base reset runs.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            this.PendingStageSetup = false;
            StopSingingOnFrontStage();
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Fixed radius of 0.5 used when routing to this object while carrying.
        /// </summary>
        public override float CarryRouteToObjectRadius
        {
            get {
                return 0.5f;
            }
        }

        /// <summary>
        /// Marks the kit as a singer's performance object.
        /// </summary>
        public override GenericPerformanceObject.kPerformerType PerformerType
        {
            get {
                return GenericPerformanceObject.kPerformerType.Singer;
            }
        }
    }
}
