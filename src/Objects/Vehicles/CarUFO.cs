using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using static Sims3.Gameplay.Skills.Handiness;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.EventSystem;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.MapTags;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.Vehicles
{
    /// <summary>
    /// A vehicle that hovers instead of driving. Of the interfaces it implements, only the indoor
    /// one needs a member here: IsInteractionConsideredIndoors, near the end of the class.
    /// </summary>
    public class CarUFO : CarOwnable, ICanCountAsBeingIndoors, ICantBeDetonated, INotHauntable
    {
        /// <summary>
        /// Builds the full key by prefixing the name with sLocalizationKey and a colon, so
        /// "TravelTo" becomes "Gameplay/Objects/Vehicles/CarUFO:TravelTo". The parameters are
        /// passed through for substitution, and isFemale selects the gendered text.
        /// </summary>
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Hands the static tunable to the base vehicle code, so the shared car logic uses
        /// UFO-specific tuning.
        /// </summary>
        public override CarTunables CarTuning
        {
            get { return kCarTuning; }
        }

        /// <summary>
        /// Instance wrappers over the static upgrade tunables. The two upgrade interactions pass
        /// them to UpgradableComponent for stage setup, start and stop.
        /// </summary>
        public UpgradeTuning UpgradeSpaceTravelTuning
        {
            get { return kUpgradeSpaceTravelTuning; }
        }

        public UpgradeTuning UpgradeLaserCannonsTuning
        {
            get { return kUpgradeLaserCannonsTuning; }
        }

        protected override string GetInChirpSoundName
        {
            get { return "ufo_keys_open"; }
        }

        protected override string GetOutChirpSoundName
        {
            get { return "ufo_keys_close"; }
        }

        protected override bool ShouldAddNewCarSmell
        {
            get { return true; }
        }

        protected override string CarAudioSuffix
        {
            get { return ""; }
        }

        protected override string IdleAudioName
        {
            get { return null; }
        }

        /// <summary>
        /// The prefix for every key built by LocalizeString. The two const keys further down spell
        /// out the full key because they go straight to ChooseLot without passing through
        /// LocalizeString.
        /// </summary>
        static readonly string sLocalizationKey = "Gameplay/Objects/Vehicles/CarUFO";

        /// <summary>
        /// GiveReward indexes this array with the value drawn from kTravelToSpaceRockRewardWeights.
        /// Both arrays must therefore stay three long and keep the same small, medium, large order.
        /// </summary>
        static Sims3.Gameplay.Abstracts.RockGemMetal[] kSpaceRockGuids = {
            Sims3.Gameplay.Abstracts.RockGemMetal.SpaceRockSmall,
            Sims3.Gameplay.Abstracts.RockGemMetal.SpaceRockMedium,
            Sims3.Gameplay.Abstracts.RockGemMetal.SpaceRockLarge
        };


        [Tunable]
        public static CarTunables kCarTuning = new CarTunables();

        [Tunable]
        [TunableComment("Space Travel Upgrade tuning for UFO.")]
        static UpgradeTuning kUpgradeSpaceTravelTuning = new UpgradeTuning();

        [TunableComment("Laser Cannon Upgrade tuning for UFO.")]
        [Tunable]
        static UpgradeTuning kUpgradeLaserCannonsTuning = new UpgradeTuning();

        [Tunable]
        [TunableComment("[Min,Max] time between TNS's when doing 'travel to' interaction in sim minutes")]
        static float[] kTravelToMinMaxTNSFrequency = new float[] { 5, 10 };

        [TunableComment("[Min,Max] time sim is gone 'traveling in space' in sim minutes.  A random time will be picked form these numbers at the beginning of the interaction.")]
        [Tunable]
        static int[] kTravelToMinMaxInteractionLength = new int[] { 30, 45 };

        /// <summary>
        /// RandomChance reads this as a percentage, so with 60 about three successful trips in five
        /// end in GiveReward.
        /// </summary>
        [Tunable]
        [TunableComment("Range 0-100: Chance Sim will get something when they return from space Travel")]
        static int kTravelToChanceGetReward = 60;

        /// <summary>
        /// The index drawn from these weights is cast straight to RewardType. The array must
        /// therefore keep five entries in that enum's order.
        /// </summary>
        [Tunable]
        [TunableComment("[Space Rock, Gem, Metal, Gnome, Cheese] Reward Category Weighting for Space travel to the Moon.")]
        static float[] kTravelToMoonRewardWeights = new float[] { 1, 1, 1, 1, 1 };

        /// <summary>
        /// Weights are relative. Here each of the first four categories takes a quarter of the
        /// total, and Cheese, at 0, gets no share.
        /// </summary>
        [TunableComment("[Space Rock, Gem, Metal, Gnome, Cheese] Reward Category Weighting for Space travel to Asteroid Belt.")]
        [Tunable]
        static float[] kTravelToAsteroidBeltRewardWeights = new float[] { 1, 1, 1, 1, 0 };

        [TunableComment("[Space Rock, Gem, Metal, Gnome, Cheese] Reward Category Weighting for Space travel to Planet SimX.")]
        [Tunable]
        static float[] kTravelToPlanetSimXRewardWeights = new float[] { 1, 1, 1, 1, 0 };

        [Tunable]
        [TunableComment("[Small, Medium, Large] Weighted chance of getting each space rock size if Space Rock reward is given during 'Travel To' interaction.")]
        static float[] kTravelToSpaceRockRewardWeights = new float[] { 1, 1, 1 };

        [Tunable]
        [TunableComment("[GemGuid, GemGuid, ...] Guid Name of each Gem from RockGemMetal.xls Sim can get as reward during 'travel to' interaction.  Must match coresponding weight tuning.")]
        static RockGemMetal[] kTravelToSpaceGemRewardGuids = new RockGemMetal[] {
            RockGemMetal.Aqua,
            RockGemMetal.Smoky,
            RockGemMetal.Emerald,
            RockGemMetal.Ruby,
            RockGemMetal.Yellow,
            RockGemMetal.Tanzanite,
            RockGemMetal.Diamond,
            RockGemMetal.Rainbow,
            RockGemMetal.Crazy,
            RockGemMetal.Pink
        };

        /// <summary>
        /// Ten weights for the ten gems above, all set to 1, so each gem is equally likely: one
        /// chance in ten on a Gem reward.
        /// </summary>
        [Tunable]
        [TunableComment("[GemWeight, GemWeight, ...] Weighted chance of getting coresponding gem Guid as reward for 'Travel To' interaction.")]
        static float[] kTravelToSpaceGemRewardWeights = new float[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

        [TunableComment("[MetalGuid, MetalGuid, ...] Guid Name of each Metal from RockGemMetal.xls Sim can get as reward during 'travel to' interaction.  Must match coresponding weight tuning.")]
        [Tunable]
        static RockGemMetal[] kTravelToSpaceMetalRewardGuids = new RockGemMetal[] {
            RockGemMetal.Iron, 
            RockGemMetal.Silver, 
            RockGemMetal.Gold, 
            RockGemMetal.Palladium, 
            RockGemMetal.Plutonium
        };

        /// <summary>
        /// Five equal weights for the five metals, so each comes up one time in five on a Metal
        /// reward.
        /// </summary>
        [TunableComment("[MetalWeight, MetalWeight, ...] Weighted chance of getting coresponding Metal Guid as reward for 'Travel To' interaction.")]
        [Tunable]
        static float[] kTravelToSpaceMetalRewardWeights = new float[] { 1, 1, 1, 1, 1 };

        /// <summary>
        /// InitTNSKeys indexes this with (int)TravelChoice. A value of 3 produces the key suffixes
        /// _1, _2 and _3 for that destination.
        /// </summary>
        [Tunable]
        [TunableComment("[Moon, AsteroidBelt, PlanetSimX] Number of TNS string variations for each respective travel destination for 'Travel to' interaction.")]
        static float[] kTravelToTNSVariations = new float[] { 3, 3, 3 }; // should match number of enums in TravelToChoices

        [TunableComment("Num sim minutes sim who's being upducted should play abductee lookaround idles before UFO fades in and abducts them.")]
        [Tunable]
        static int kAbductIdleTime = 5;

        /// <summary>
        /// Passed to DoTimedLoop in AbductSim while the UFO hovers over the abductee before the
        /// beam-up exit.
        /// </summary>
        [Tunable]
        [TunableComment("Num sim minutes UFO will hover above sim before starting to abduct them.")]
        static float kAbductUFOHoverTime = 2;

        [TunableComment("Camera Lerp params for Lerp that happens between abducting sim taking off and abduction site.")]
        [Tunable]
        static Camera.LerpParams kAbductLerpParams = new Camera.LerpParams(0.5f);

        /// <summary>
        /// TryLandUFOAndExitSims uses this when it moves the camera to the landing spot.
        /// </summary>
        [Tunable, TunableComment("Camera Lerp params used when Sim lands and Exits UFO for non routing interactions such as Abduct Sim, Invade Lot, etc.")]
        static Camera.LerpParams kLandLerpParams = new Camera.LerpParams(0.5f);

        /// <summary>
        /// IsInvadableLotType compares a lot's CommercialLotSubType against this list. Lots of any
        /// other subtype never reach the invasion picker.
        /// </summary>
        [TunableComment("[MetaAutonomyVenueType, MetaAutonomyVenueType, ...] List of venu types that can be invaded.")]
        [Tunable]
        static CommercialLotSubType[] kInvadableLotSubtypes = new CommercialLotSubType[] { CommercialLotSubType.kEP8_MovieTheater, CommercialLotSubType.EP8_Pub, CommercialLotSubType.kEP8_Barista, CommercialLotSubType.kEP8_Restaurant, CommercialLotSubType.EP8_MuseumOrGallery };

        /// <summary>
        /// Added to the terrain height at the jig. For example, terrain at height 4 puts the UFO at
        /// y 19, five floors up.
        /// </summary>
        [Tunable]
        [TunableComment("Distance above terrain UFO should be at on a lot during an invasion. Note 3 is the height of 1 sim floor")]
        static float kInvadeLotUFOHeight = 15;

        [TunableComment("broadcaster attracting sims to check out the UFO on the lot. Used during Pre-Invasion period when UFO is wondering around lot")]
        [Tunable]
        public static ReactionBroadcasterParams kPreInvadeLotBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// With the values 15, 30 and 10 here and below, wandering stops after minute 15 once 10
        /// Sims take part, or at minute 30 regardless. See WanderAroundInvasionLot.LoopCallback.
        /// </summary>
        [Tunable]
        [TunableComment("Num sim minutes sim should wander around lot they are invading even if enough people have arrived to start the invasion.")]
        static int kInvadeLotMinWaitTime = 15;

        [TunableComment("Num sim minutes sim should wander around lot they are invading before giving up on enough people to arriving to start the invasion.")]
        [Tunable]
        static int kInvadeLotMaxWaitTime = 30;

        [Tunable]
        [TunableComment("Num sims required on lot to start attack.")]
        static int kInvadeLotNumSimsToStart = 10;

        [TunableComment("Max Number of sims that should show up on lot.")]
        [Tunable]
        public static int kInvadeLotMaxNumSims = 15;

        /// <summary>
        /// WreakHavokOnInvasionLot draws mAttackTime once per run from this range.
        /// </summary>
        [Tunable]
        [TunableComment("[Min,Max] Num sim minutes sim should wreak havok on sims below before returning home.")]
        static float[] kInvadeLotMinMaxAttackTime = new float[] { 60, 70 };

        [Tunable]
        [TunableComment("[Min, Max] Num sim minutes UFO sits in place before warping to another location during wreak havok part of invasion.")]
        static float[] kInvadeLotMinMaxTimeBetweenWarpsInvade = new float[] { 8, 10 };

        /// <summary>
        /// Every warp also redraws the zap timer from this range, so the first zap after a warp
        /// comes 0.5 to 1 minute later.
        /// </summary>
        [Tunable]
        [TunableComment("[Min,Max] Num Sim minutes between laser zaps when UFO is hovering over a spot during invasion.")]
        static float[] kInvadeLotMinMaxTimeBetweenZaps = new float[] { 0.5f, 1 };

        [TunableComment("broadcaster used during wreak havok part of invasion to make sure all sims on the lot react")]
        [Tunable]
        public static ReactionBroadcasterParams kInvadeLotBroadcastParams = new ReactionBroadcasterParams();

        [Tunable]
        [TunableComment("The path length tuning for sims runing around panicing during the invasion.")]
        public static GameObject.RunAroundPathLengthTuning kInvadeLotPanicPathLengthTuning = new GameObject.RunAroundPathLengthTuning();

        /// <summary>
        /// This is both the search radius for Sims under the UFO and the half-width of the square
        /// where a missed zap burns the ground. A ground zap can therefore land up to about 14.1
        /// units away at a corner.
        /// </summary>
        [Tunable]
        [TunableComment("Float > 0 Max radius from center of UFO that laser can try to zap.")]
        static float kInvadeLotMaxZapRadius = 10;

        /// <summary>
        /// If no eligible Sim is found, or this roll fails, ZapSomething burns a ground spot
        /// instead.
        /// </summary>
        [TunableComment("Range[0-100] If Sim is within kInvadeLotMaxZapRadius of ship when its time to zap something, this is the chance they will get zapped")]
        [Tunable]
        static int kInvadeLotChanceToZapSim = 80;

        /// <summary>
        /// ZapSim rolls this only for young adults and older who are not already naked. Everyone
        /// else gets the clothed burn.
        /// </summary>
        [Tunable]
        [TunableComment("Range[0-100] Chance of sim being zapped getting naked clothing version of zap instead of fire.  Only for Ages Y,A,E")]
        static int kInvadeLotChanceZappedNaked = 50;

        [TunableComment("Float > 0 Num Sim Minutes Babies and Toddlers should run Cry Interaction for.  Note cry can get pushed on them again if they finish before invasion does.")]
        [Tunable]
        public static float kCryingFromInvasionDuration = 30;

        /// <summary>
        /// GetStormWeights picks one of these four arrays by season. In StartStorm, index 0 forces
        /// rain, 1 snow and 2 hail.
        /// </summary>
        [Tunable]
        [TunableComment("[Rain, Snow, Hail] Weighted chance of picking each storm type during Summer Season.")]
        static float[] kCreateStormWeightsSummer = new float[] { 1, 1, 1};

        [TunableComment("[Rain, Snow, Hail] Weighted chance of picking each storm type during Fall Season.")]
        [Tunable]
        static float[] kCreateStormWeightsFall = new float[] { 1, 1, 1 };

        [TunableComment("[Rain, Snow, Hail] Weighted chance of picking each storm type during Winter Season.")]
        [Tunable]
        static float[] kCreateStormWeightsWinter = new float[] { 1, 1, 1 };

        [Tunable]
        [TunableComment("[Rain, Snow, Hail] Weighted chance of picking each storm type during Spring Season.")]
        static float[] kCreateStormWeightsSpring = new float[] { 1, 1, 1 };

        /// <summary>
        /// Drawn as a float, so a storm can last a fractional number of hours, for example 3.7
        /// within the range 2 to 6.
        /// </summary>
        [Tunable]
        [TunableComment("[Min,Max] Time storm should last in sim hours. A random time will be picked from these numbers.")]
        static int[] kCreateStormMinMaxLength = new int[] { 2, 6 };

        [Tunable]
        [TunableComment("[Min,Max] Temperature override for rain. A random temp will be picked from these numbers.")]
        static int[] kCreateStormMinMaxRainTemp = new int[] { 60, 80 };

        [Tunable]
        [TunableComment("[Min,Max] Temperature override for snow. A random temp will be picked from these numbers.")]
        static int[] kCreateStormMinMaxSnowTemp = new int[] { 0, 30 };

        /// <summary>
        /// The length of the DoTimedLoop in CreateStorm.Run between take-off and StartStorm.
        /// </summary>
        [TunableComment("Num sim minutes after takeoff sim will remain hidden in the clouds before storm is actually triggered and sim lands.")]
        [Tunable]
        static int kCreateStormIdleTime = 5;

        /// <summary>
        /// Declared with new, so it hides a base-class member of the same name. PlayGetInFXOnActor
        /// and PlayGetOutFXOnActor use it for the Sim teleport effect.
        /// </summary>
        new const string kTeleportSimFXName = "ep8SimTeleportFx";
        /// <summary>
        /// The fade time for Sims appearing or vanishing as they enter or leave the UFO.
        /// </summary>
        public const float kTeleportSimFadeTime = 1.5f;
        const string kTeleportUFOFXName = "ep8UfoWarpFx";
        /// <summary>
        /// Used for the warp fades and for the Simulator.Sleep between WarpOut and WarpIn in
        /// WarpToRandomLocation.
        /// </summary>
        const float kTeleportUFOFadeTime = 1f;
        const string kSpotlightFXName = "ep8UfoSpotlight";
        const string kSpinningFXName = "ep8UfoCar";
        public const string kLaserFXName = "ep8UfoLaser";
        public const string kNakedLaserFXName = "ep8UfoLaserDeclothe";

        /// <summary>
        /// The idle hover machine. StartHover creates it and StopHover releases it.
        /// </summary>
        StateMachineClient mHoverSMC;
        /// <summary>
        /// The take-off and landing machine for normal routes. It exists only between
        /// PlayTakeOffForRouteActionCallback and PlayLandingForRouteActionCallback.
        /// </summary>
        StateMachineClient mRoutingSMC;
        /// <summary>
        /// Shared by interaction flights. It is set at take-off, reused for landing and the
        /// invasion states, and released by CleanupInteractionStateMachine.
        /// </summary>
        StateMachineClient mSMC;

        /// <summary>
        /// The invasion spotlight and spinning effects. Each is created on first start, and either
        /// can be stopped without being disposed so it can start again later.
        /// </summary>
        VisualEffect mSpotlightFX;
        VisualEffect mSpinningFX;

        /// <summary>
        /// Marks invasion positions. InvadeCommunityLot creates it, TryPlaceInvasionJigAtRandomSpot
        /// moves it, and CleanupInvasionJig destroys it.
        /// </summary>
        CarUFO.InvasionJig mInvasionJig;

        /// <summary>
        /// Where the Sim stood before boarding; most flights land near this point. It stays
        /// Vector3.Invalid until an interaction sets it.
        /// </summary>
        Vector3 mTakeOffPos = Vector3.Invalid;

        /// <summary>
        /// Full keys rather than names for LocalizeString, because ChooseLot takes the key itself.
        /// </summary>
        private const string kPickDestinationTitleLocKey = "Gameplay/Objects/Vehicles/CarUFO:PickADestination";

        private const string kPickDestinationConfirmLocKey = "Gameplay/Objects/Vehicles/CarUFO:ConfirmDestination";

        /// <summary>
        /// The TravelTo destination. Member names become text keys, such as "InteractionNameMoon"
        /// and "TravelToTNSMoon_2", and the numeric values index kTravelToTNSVariations. Renaming
        /// or reordering members changes both.
        /// </summary>
        enum TravelChoice : short
        {
            Moon,
            AsteroidBelt,
            PlanetSimX
        }

        #region Interactions
        
        /// <summary>
        /// The abductor's side of a paired abduction. The actor flies the UFO to a jig near the
        /// victim, while AbductSimB, queued on the victim, runs them to the jig's other spot. Both
        /// sync before the beam-up animation.
        /// </summary>
        public sealed class AbductSimA : Interaction<Sim, CarUFO>,ICountsAsIndoorInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Preset by whoever pushes an NPC abduction. When it is null, Run takes the Sim chosen
            /// in the picker and follows the player flow.
            /// </summary>
            public Sim SimToAbduct;

            /// <summary>
            /// A two-person jig placed near the victim's mailbox or on a road. It is shared with
            /// AbductSimB and destroyed in Cleanup.
            /// </summary>
            private SocialJigTwoPerson mJig;

            VisualEffect mPreAbductFX; 
            VisualEffect mCarFX;

            /// <summary>
            /// mFromInventory marks a run started from the actor's inventory. mNPCAbductor is true
            /// when SimToAbduct was preset.
            /// </summary>
            bool mFromInventory;
            bool mNPCAbductor;

            protected override bool Run()
            {
                // Refuses at once if another interaction holds the UFO. Nothing has been set up
                // yet, so Cleanup has nothing to undo.
                if (Target.InUse)
                {
                    return false;
                }

                mNPCAbductor = SimToAbduct != null;
                if (!mNPCAbductor)
                {
                    SimToAbduct = GetSelectedObject() as Sim;
                }

                // With no target Sim the interaction ends without StandardEntry, so Cleanup skips
                // its restore block.
                if (SimToAbduct != null)
                {
                    StandardEntry();

                    // Places the jig and queues AbductSimB on the victim. If either fails, the
                    // interaction ends before the UFO is moved.
                    if (!SetupAbductee())
                    {
                        StandardExit();
                        return false;
                    }

                    // force animations so walkstyle doesnt mess up route.
                    Animation.ForceAnimation(Actor.ObjectId, true);
                    Animation.ForceAnimation(Target.ObjectId, true);

                    // Recorded before take-off. In the player flow, GetLandingRefPos may later
                    // replace it with the home mailbox position.
                    Target.mTakeOffPos = Actor.Position;

                    // Routes the actor to a road, pulls the UFO out of parking or inventory and
                    // starts the take-off. A false result means the actor never boarded.
                    if (!Target.RouteToUFOAndTakeOff(Actor))
                    {
                        StandardExit();
                        return false;
                    }

                    // Moves the camera to the abduction site using kAbductLerpParams.
                    Camera.FocusOnGivenPosition(mJig.Position, kAbductLerpParams, true);

                    BeginCommodityUpdates();
                    // Blocks through the sync, the hover and the exit request. It returns false if
                    // the pair never synced.
                    bool success = AbductSim();
                    EndCommodityUpdates(true);
                    
                    // Only a successful abduction carries the victim. On failure the actor lands
                    // alone.
                    Sim[] sims;
                    if (success)
                    {
                        EventTracker.SendEvent(EventTypeId.kAbductSimUFO, Actor, SimToAbduct);
                        sims = new Sim[] { Actor, SimToAbduct };
                        // An NPC abductor keeps the victim aboard for AlienUtils.kAbductionLength
                        // before landing. A player abductor lands straight away.
                        if (mNPCAbductor)
                        {
                            DoTimedLoop(AlienUtils.kAbductionLength, ExitReason.None);
                        }
                    }
                    else
                    {
                        sims = new Sim[] { Actor };
                    }

                    DateAndTime currentTime = SimClock.CurrentTime();
                    // NPCs land back at the jig near the victim. Players land near their home
                    // mailbox or, if there is none, where they took off.
                    Vector3 refPos = GetLandingRefPos(mNPCAbductor);
                    // Landing fails only when no road spot is found. It retries every 30 ticks,
                    // and after more than 30 sim minutes it gives up and drops the Sims at safe
                    // locations.
                    while (!Target.TryLandUFOAndExitSims(sims, refPos, true))
                    {
                        Simulator.Sleep(30);

                        if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime) > 30.0f)
                        {
                            Target.ForceExitUFODueToLandingFailure(sims);
                            break;
                        }
                    }
                    
                    // An NPC abductor's UFO always tries to go back into an inventory, whatever
                    // started the run. If adding fails, the flag turns false and the UFO is parked
                    // at the actor's home lot instead.
                    mFromInventory |= mNPCAbductor;
                    if (mFromInventory)
                    {
                        mFromInventory = Actor.Inventory.TryToAdd(Target);
                    }

                    if (!mFromInventory)
                    {
                        Target.ParkUFO(Actor.LotHome, Actor);
                    }

                    if (success)
                    {
                        // NPC abduction aftermath: the victim gets the Abducted buff, a dislike
                        // thought balloon showing the abductor, a random reaction and a
                        // notification if the victim is selectable.
                        if(mNPCAbductor)
                        {
                            SimToAbduct.BuffManager.AddElement(BuffNames.Abducted, Origin.FromAbduction);

                            ThoughtBalloonManager.BalloonData lbData = new ThoughtBalloonManager.BalloonData(Actor.GetThumbnailKey());
                            lbData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                            lbData.LowAxis = ThoughtBalloonAxis.kDislike;
                            lbData.Duration = ThoughtBalloonDuration.Medium;
                            lbData.mPriority = ThoughtBalloonPriority.High;
                            SimToAbduct.ThoughtBalloonManager.ShowBalloon(lbData);

                            // The bounds passed to GetInt are 0 and Length - 1, so with four
                            // reactions the index is drawn from 0 to 3.
                            SimToAbduct.PlayReaction(AlienUtils.kAbductionReactions[RandomUtil.GetInt(0, AlienUtils.kAbductionReactions.Length - 1)], ReactionSpeed.NowOrLater);
                            SimToAbduct.ShowTNSIfSelectable(CarUFO.LocalizeString(SimToAbduct.IsFemale, "NPCAbductionTNS", new object[] { SimToAbduct }), StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, SimToAbduct.ObjectId);
                        }
                        else
                        {
                            // A player abduction ends in a forced "Reveal Prank" social between
                            // the two Sims.
                            Sim.ForceSocial(Actor, SimToAbduct, "Reveal Prank", InteractionPriorityLevel.High, true);
                        }
                        // Finishes AbductSimB on the victim, releasing it from its waiting loop.
                        FinishLinkedInteraction(true);
                    }

                    StandardExit();

                    // Waits for the victim's side to complete the sync before returning.
                    if (success)
                    {
                        WaitForSyncComplete();                        
                    }

                    return success;
                }

                return false;
            }

            /// <summary>
            /// The same flow as Run, except the flag makes the UFO try to return to the inventory
            /// afterwards.
            /// </summary>
            protected override bool RunFromInventory()
            {
                mFromInventory = true;
                return Run();
            }

            /// <summary>
            /// Releases the jig and the effects if they exist. The rest undoes only what happens
            /// after StandardEntry.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                if (mPreAbductFX != null)
                {
                    mPreAbductFX.Dispose();
                    mPreAbductFX = null;
                }

                if (mCarFX != null)
                {
                    mCarFX.Dispose();
                    mCarFX = null;
                }

                // Restores normal animation and the actor's map tag, drops mSMC and unhides the
                // UFO, in case Run stopped partway through while these were changed.
                if (StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                    CarUFO.HideMapTag(Actor, false);

                    Target.CleanupInteractionStateMachine();

                    Target.SetHiddenFlags(HiddenFlags.None);
                    Target.FadeIn(false, 0);

                    // An NPC's UFO is put back into the actor's inventory if needed and loses its
                    // home and owner lot, so it is not left tied to a lot.
                    if(mNPCAbductor)
                    {
                        if (!Target.InInventory)
                        {
                            Actor.Inventory.TryToAdd(Target);
                        }

                        Target.LotHome = null;
                        Target.mOwnerLot = null;
                    }
                }

                base.Cleanup();
            }

            /// <summary>
            /// Prepares the victim's side. It places the jig, cancels everything the victim is
            /// doing, and queues AbductSimB next at high priority, linked back to this instance and
            /// sharing the jig.
            /// </summary>
            private bool SetupAbductee()
            {
                if (!CreateAndPlaceJig())
                {
                    return false;
                }

                // Clears the victim's queue, so the abductee interaction added below runs next.
                SimToAbduct.InteractionQueue.CancelAllInteractions();

                InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High);
                AbductSimB interaction = AbductSimB.Singleton.CreateInstance(Actor, SimToAbduct, priority, false, false) as AbductSimB;
                
                // The link lets AbductSim read the victim's state machine and lets
                // FinishLinkedInteraction end the victim's loop.
                interaction.LinkedInteractionInstance = this;
                interaction.mJig = mJig;
                interaction.mCurrentStateMachine = mCurrentStateMachine;

                // If the victim will not take the interaction, the actor sees the failed-abduction
                // notification.
                if (!SimToAbduct.InteractionQueue.AddNext(interaction))
                {
                    Actor.ShowTNSIfSelectable(TNSNames.FailedToAbductTNS, Actor, SimToAbduct, new object[] { Actor, SimToAbduct });
                    return false;
                }

                return true;
            }

            /// <summary>
            /// The host side of the sync. It moves the cloaked UFO onto the jig and waits for the
            /// victim to reach their spot. It then drives the shared animation: a hover for
            /// kAbductUFOHoverTime, then the exit-abduct states for UFO, victim and actor.
            /// </summary>
            private bool AbductSim()
            {
                // StartSync(true) makes this the host side; AbductSimB calls StartSync(false).
                if (!StartSync(true))
                {
                    return false;
                }

                Target.SetPosition(mJig.Position);
                Target.SetForward(mJig.ForwardVector);
                mPreAbductFX = VisualEffect.Create("ep8UfoCloaked");
                mPreAbductFX.SetPosAndOrient(Target.Position, Target.ForwardVector, Target.UpVector);
                mPreAbductFX.Start();

                // Waits up to 60 for the victim to reach Routed as well. On timeout the victim's
                // interaction is finished and the abduction fails.
                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                if (!Actor.WaitForSynchronizationLevelWithSim(SimToAbduct, Sim.SyncLevel.Routed, 60))
                {
                    FinishLinkedInteraction(true);
                    return false;
                }               

                // The victim's interaction acquired this state machine and registered itself as
                // actor "y", so the abductor and the UFO join the same machine.
                StateMachineClient smc = LinkedInteractionInstance.mCurrentStateMachine;

                smc.SetActor("x", Actor);
                smc.SetActor("UFO", Target);

                smc.EnterState("x", "Enter Abducter");
                smc.EnterState("UFO", "Enter Abducter");

                // Events 100 to 102 drive the visuals in OnAnimationEvent: the victim vanishes,
                // the UFO appears, then the UFO and actor hide again.
                smc.AddOneShotScriptEventHandler(100, new SacsEventHandler(OnAnimationEvent));
                smc.AddOneShotScriptEventHandler(101, new SacsEventHandler(OnAnimationEvent));
                smc.AddOneShotScriptEventHandler(102, new SacsEventHandler(OnAnimationEvent));

                smc.RequestState(false, "UFO", "UFO idle");
                smc.RequestState(true, "x", "UFO idle");
                DoTimedLoop(kAbductUFOHoverTime, ExitReason.None);

                // All three actors leave the machine together; "y" is the victim registered by
                // AbductSimB.
                smc.RequestState(false, "UFO", "Exit Abduct");
                smc.RequestState(false, "y", "Exit Abduct");
                smc.RequestState(true, "x", "Exit Abduct");
                
                return true;
            }

            /// <summary>
            /// Chooses where to look for a landing road. For a player abductor, a home mailbox
            /// overrides mTakeOffPos and is written back into it. A Sim who took off at a friend's
            /// house therefore lands at home if home has a mailbox.
            /// </summary>
            private Vector3 GetLandingRefPos(bool isNPCAbductor)
            {
                if (isNPCAbductor)
                {
                    return mJig.Position;
                }
                else
                {
                    // Actor.LotHome is dereferenced here, so the player flow expects the actor to
                    // have a home lot.
                    Mailbox mb = Actor.LotHome.FindMailbox();
                    if (mb != null)
                    {
                        Target.mTakeOffPos = mb.Position;
                    }
                    return Target.mTakeOffPos;
                }
            }

            /// <summary>
            /// Creates the jig out of world and registers both Sims. It tries the victim's lot near
            /// its mailbox first, then a road near the mailbox or the victim. If both fail, the
            /// actor is told there is not enough space and the jig is destroyed.
            /// </summary>
            private bool CreateAndPlaceJig()
            {
                mJig = GlobalFunctions.CreateObjectOutOfWorld("vehicleUFO_jig", ProductVersion.EP8) as SocialJigTwoPerson;
                if (mJig == null)
                {
                    return false;
                }

                mJig.RegisterParticipants(Actor, SimToAbduct);

                if (TryPlaceJigOnLot())
                {
                    return true;
                }

                if (TryPlaceJigOnRoad())
                {
                    return true;
                }

                Actor.ShowTNSIfSelectable(TNSNames.AbductNotEnoughSpace, null, null, new object[] { SimToAbduct });
                mJig.Destroy();
                mJig = null;
                return false;
            }

            /// <summary>
            /// Needs a mailbox on the victim's current lot. It searches around it, with a random
            /// facing, for a spot that fits the jig, ignoring room enclosure and allowing invisible
            /// Sims.
            /// </summary>
            private bool TryPlaceJigOnLot()
            {
                Mailbox mailbox = SimToAbduct.LotCurrent.FindMailbox();
                if (mailbox == null)
                {
                    return false;
                }

                Vector3 testPos = mailbox.Position;
                Vector3 refDir = RandomUtil.GetRandomDirXZ();
                FindGoodLocationBooleans flags = FindGoodLocationBooleans.UseEdgeAlignedPlacementMode
                                                | FindGoodLocationBooleans.AllowInvisibleSims
                                                | FindGoodLocationBooleans.IgnoreRoomEnclosureTest
                                                | FindGoodLocationBooleans.IgnoreRoomVerifyInRoute;

                if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref testPos, ref refDir, 0, GlobalFunctions.FindGoodLocationStrategies.All, flags))
                {
                    return false;
                }

                mJig.SetPosition(testPos);
                mJig.SetForward(refDir);
                // Added at zero opacity; the jig only marks positions.
                mJig.SetOpacity(0, 0);
                mJig.AddToWorld();

                return true;
            }

            /// <summary>
            /// The fallback when lot placement fails. It asks for a road spot near the mailbox, or
            /// near the victim if the lot has none, and faces the jig along the forward axis of the
            /// road rotation.
            /// </summary>
            private bool TryPlaceJigOnRoad()
            {
                Mailbox mailbox = SimToAbduct.LotCurrent.FindMailbox();
                Vector3 searchPos = mailbox != null ? mailbox.Position : SimToAbduct.Position;

                Vector3 roadPos = Vector3.Zero;
                Quaternion roadRot = Quaternion.Identity;
                if (!World.FindPlaceOnRoad(mJig.Proxy, searchPos, 0, ref roadPos, ref roadRot))
                {
                    return false;
                }

                mJig.SetPosition(roadPos);
                Matrix44 rot = roadRot.ToMatrix();
                Vector3 refDir = rot.at.V3;

                mJig.SetForward(refDir);

                mJig.SetOpacity(0, 0);

                mJig.AddToWorld();

                return true;
            }

            /// <summary>
            /// Handles the three script events registered in AbductSim.
            /// </summary>
            public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 100:
                        // Event 100: the victim fades out and joins mPassengers, so landing later
                        // unloads them together with the actor.
                        SimToAbduct.FadeOut();
                        Target.mPassengers.Add(SimToAbduct);
                        break;
                    // Event 101: the cloak effect ends, and the UFO, the actor and the spinning
                    // car effect appear, with the plumb bob shown for the active Sim.
                    case 101:
                        if (mPreAbductFX != null)
                        {
                            mPreAbductFX.Stop();
                        }

                        if (Actor.IsActiveSim)
                        {
                            PlumbBob.ShowPlumbBob();
                        }
                        Target.FadeIn();
                        Actor.FadeIn();
                        VisualEffect.FireOneShotEffect(kTeleportUFOFXName, Target, Slot.SatelliteDish, VisualEffect.TransitionType.HardTransition);
                        mCarFX = VisualEffect.Create("ep8ufocar");
                        mCarFX.ParentTo(Target, Slot.SatelliteDish);
                        mCarFX.Start();
                        break;
                    // Event 102: the UFO and actor fade out again and the car effect stops,
                    // leaving both hidden until landing.
                    case 102:
                        if (Actor.IsActiveSim)
                        {
                            PlumbBob.HidePlumbBob();
                        }
                        Actor.FadeOut(false, false, 0);
                        Target.FadeOut(false, false, 0);
                        mCarFX.Stop();
                        break;
                }
            }

            public sealed class Definition : InteractionDefinition<Sim, CarUFO, AbductSimA>
            {
                /// <summary>
                /// Greys out when the UFO is in use, and, for non-alien households, when no related
                /// Sim qualifies. Alien households skip the candidate check.
                /// </summary>
                protected override bool Test(Sim a, CarUFO target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.CanBeUsedBy(a)) return false;

                    if (target.InUse)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltip:ObjectInUse"));
                        return false;
                    }

                    if (!a.Household.IsAlienHousehold)
                    {
                        List<Sim> candidates = GetValidCandidates(a, target);
                        if (candidates.Count == 0)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CarUFO.LocalizeString(a.IsFemale, "AbductSimNoSimsTooltip"));
                            return false;
                        }
                    }

                    return true;
                }

                /// <summary>
                /// Alien households get the base picker. Everyone else gets a one-row Sim picker
                /// built from the same candidates as Test.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    if (parameters.Actor.Household.IsAlienHousehold)
                    {
                        base.PopulatePieMenuPicker(ref parameters, out listObjs, out headers, out NumSelectableRows);
                        return;
                    }

                    NumSelectableRows = 1;
                    List<Sim> candidates = GetValidCandidates(parameters.Actor as Sim, parameters.Target as CarUFO);
                    PopulateSimPicker(ref parameters, out listObjs, out headers, candidates, false);
                }

                /// <summary>
                /// Candidates are Sims the actor has a relationship with who are instantiated, live
                /// in another household and pass CanBeAbducted.
                /// </summary>
                private static List<Sim> GetValidCandidates(Sim actor, CarUFO target)
                {
                    List<Sim> candidates = new List<Sim>();

                    foreach (Relationship relationship in Relationship.GetRelationships(actor))
                    {
                        Sim other = relationship.GetOtherSim(actor);
                        if (other != null && actor.Household != other.Household && CanBeAbducted(actor, other))
                        {
                            candidates.Add(other);
                        }
                    }

                    return candidates;
                }

                /// <summary>
                /// Each check excludes a victim who cannot be taken: a service that blocks
                /// socializing, child age or younger, alien, not human, standing on a world lot,
                /// celebrity rules, a home houseboat that is not docked, or failing the general
                /// social test.
                /// </summary>
                public static bool CanBeAbducted(Sim abductor, Sim abductee)
                {
                    if (SocialComponent.IsInServicePreventingSocialization(abductee))
                    {
                        return false;
                    }

                    if (abductee.SimDescription.ChildOrBelow)
                    {
                        return false;
                    }

                    if (abductee.SimDescription.IsAlien)
                    {
                        return false;
                    }

                    if (!abductee.IsHuman)
                    {
                        return false;
                    }

                    if (abductee.LotCurrent.IsWorldLot)
                    {
                        return false;
                    }

                    if (!CelebrityManager.CanSocialize(abductor, abductee))
                    {
                        return false;
                    }

                    Lot homeLot = abductee.LotHome;
                    if (AlienUtils.IsHouseboatAndNotDocked(homeLot))
                    {
                        return false;
                    }

                    // Filled only because CanSocializeWith requires it; the tooltip is discarded.
                    GreyedOutTooltipCallback callback = null;
                    if (!InteractionDefinitionUtilities.IsPass(SocialInteractionA.Definition.CanSocializeWith(null, abductor, abductee, false, ref callback, false, false, false)))
                    {
                        return false;
                    }

                    return true;
                }
            }
        }


        /// <summary>
        /// The victim's side, queued by AbductSimA.SetupAbductee. Actor is the victim and Target is
        /// the abductor.
        /// </summary>
        sealed class AbductSimB : Interaction<Sim, Sim>, IPreventsDeath
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public SocialJigTwoPerson mJig;
            
            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey key = new ThumbnailKey(ResourceKey.CreatePNGKey("iq_investigate_anomaly", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)), ThumbnailSize.Medium);
                return key;
            }

            protected override bool Run()
            {
                // The guest side of the sync started in AbductSimA.AbductSim.
                if (!StartSync(false))
                {
                    return false;
                }

                // The victim runs to the jig's second spot. The abductor is ignored as an obstacle
                // so it cannot block the route.
                RequestWalkStyle(Actor, Sim.WalkStyle.Run);
                // The second argument is the UFO's id, taken from the linked AbductSimA's Target.
                Route route = mJig.RouteToJigB(Actor, ((LinkedInteractionInstance as AbductSimA).Target as IScriptObject).ObjectId);
                route.AddObjectToIgnoreForRoute(Target.ObjectId);
                // On a routing failure the abductor sees the failed-abduction notification. Either
                // way the link is finished so AbductSimA stops waiting.
                if (!Actor.DoRoute(route))
                {
                    if (Actor.HasExitReason(ExitReason.RouteFailed))
                    {
                        Target.ShowTNSIfSelectable(TNSNames.FailedToAbductTNS, Target, Actor, new object[] { Target, Actor });
                    }

                    FinishLinkedInteraction(false);
                    return false;
                }
                UnrequestWalkStyle(Actor, Sim.WalkStyle.Run);

                StandardEntry(false);

                // AbductSimA.AbductSim later reads this state machine through the link to add the
                // abductor and the UFO.
                mCurrentStateMachine = StateMachineClient.Acquire(Actor, "carUFO", unchecked((AnimationPriority)(-2)));
                this.SetActor("y", Actor);
                EnterState("y", "Enter Abductee");
                Animate("y", "Loop Abduct Idle");

                // The victim plays the look-around idle for kAbductIdleTime before syncing.
                DoTimedLoop(kAbductIdleTime);

                Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
                // Waits up to 60 for the abductor. On timeout the victim plays the cancel exit and
                // the link is finished.
                if (!Actor.WaitForSynchronizationLevelWithSim(Target, Sim.SyncLevel.Routed, 60))
                {
                    Animate("y", "Exit Abduct Cancel");
                    FinishLinkedInteraction(false);
                    StandardExit(false, false);
                    return false;
                }

                BeginCommodityUpdates();
                // Holds in the loop until an exit reason arrives, such as AbductSimA finishing the
                // link after landing.
                bool retVal = DoLoop(ExitReason.Default);
                FinishLinkedInteraction(false);
                EndCommodityUpdates(retVal);

                StandardExit(false, false);

                WaitForSyncComplete();

                return retVal;
            }

            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    CarUFO.HideMapTag(Actor, false);
                }
                base.Cleanup();
            }

            sealed class Definition : InteractionDefinition<Sim, Sim, AbductSimB>
            {
                /// <summary>
                /// Always passes. The class is private, and within this class only
                /// AbductSimA.SetupAbductee creates it.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
 
        #region Travel To interaction

        /// <summary>
        /// Flies the actor away for a random time and shows shuffled flavour notifications along
        /// the way. A completed trip grants a buff and possibly a reward.
        /// </summary>
        sealed class TravelTo : Interaction<Sim, CarUFO>, ICountsAsIndoorInteraction
        {
            /// <summary>
            /// The values follow the order of the reward weight arrays; GiveReward casts the drawn
            /// index straight to this type.
            /// </summary>
            public enum RewardType : short
            {
                SpaceRock = 0,
                Gem,
                Metal,
                Gnome,
                Cheese
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// mTimeUntilNextTNS counts down in sim minutes. mTotalTravelTime is the trip length in
            /// sim minutes. mTNSLocKey and mTnsIndecies hold the key prefix and the shuffled
            /// suffixes not yet shown.
            /// </summary>
            TravelChoice mChosenLocation;
            float mTimeUntilNextTNS;
            int mTotalTravelTime;
            string mTNSLocKey;
            List<int> mTnsIndecies = new List<int>();

            bool mFromInventory;

            /// <summary>
            /// For example, "InteractionNameAsteroidBelt" for an asteroid belt trip.
            /// </summary>
            public override string GetInteractionName()
            {                
               return CarUFO.LocalizeString(Actor.IsFemale, "InteractionName" + mChosenLocation.ToString());
            }

            /// <summary>
            /// Copies the destination from the definition built in AddInteractions before Run
            /// starts.
            /// </summary>
            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
                mChosenLocation = (InteractionDefinition as TravelTo.Definition).ChosenLocation;
            }

            protected override bool RunFromInventory()
            {
                mFromInventory = true;
                return Run();
            }

            protected override bool Run()
            {
                if (Target.InUse)
                {
                    return false;
                }

                StandardEntry();

                Animation.ForceAnimation(Actor.ObjectId, true);
                Animation.ForceAnimation(Target.ObjectId, true);

                Target.mTakeOffPos = Actor.Position;

                if (!Target.RouteToUFOAndTakeOff(Actor))
                {
                    StandardExit();
                    return false;
                }

                // Both values are drawn once per trip, for example a first notification after 7.3
                // minutes and a trip of 38 minutes.
                mTimeUntilNextTNS = RandomUtil.GetFloat(kTravelToMinMaxTNSFrequency[0], kTravelToMinMaxTNSFrequency[1]);
                mTotalTravelTime = RandomUtil.GetInt(kTravelToMinMaxInteractionLength[0], kTravelToMinMaxInteractionLength[1]);

                InitTNSKeys();

                BeginCommodityUpdates();
                // LoopCallback ends the loop with ExitReason.Finished once the trip time is
                // reached. Any other exit, such as a cancel, makes res false and skips the buff
                // and the reward.
                bool res = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(LoopCallback), mCurrentStateMachine);
                EndCommodityUpdates(res);

                if(res)
                {
                    EventTracker.SendEvent(EventTypeId.kTravelToSpaceUFO, Actor, Target);
                    Actor.BuffManager.AddElement(BuffNames.HadASpaceAdventure, Origin.FromUFOTravel);

                    // The percentage roll; at 60, about three completed trips in five give
                    // something.
                    if (RandomUtil.RandomChance(kTravelToChanceGetReward))
                    {
                        GiveReward();
                    }                    
                }

                Sim[] sims = new Sim[] { Actor };
                DateAndTime currentTime = SimClock.CurrentTime();
                // Lands back near where the actor boarded, with the same retry and give-up rule as
                // the other flights.
                while (!Target.TryLandUFOAndExitSims(sims, Target.mTakeOffPos, false))
                {
                    Simulator.Sleep(30);

                    if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime) > 30.0f)
                    {
                        Target.ForceExitUFODueToLandingFailure(sims);
                        break;
                    }
                }

                // A UFO that came from the inventory goes back if it fits. Otherwise, or if it
                // came from a parking space, it is parked at the actor's home lot.
                if (mFromInventory)
                {
                    mFromInventory = Actor.Inventory.TryToAdd(Target);
                }

                if (!mFromInventory)
                {
                    Target.ParkUFO(Actor.LotHome, Actor);
                }

                StandardExit();

                return res;
            }

            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                    CarUFO.HideMapTag(Actor, false);

                    Target.CleanupInteractionStateMachine();
                }

                base.Cleanup();
            }

            /// <summary>
            /// Runs every loop tick. Once mLifeTime passes mTotalTravelTime the trip ends.
            /// Otherwise the timer counts down by mDeltaTime, and when it reaches zero with keys
            /// left, the next notification shows and a new gap is drawn. With three keys no fourth
            /// notification appears, however long the trip lasts.
            /// </summary>
            void LoopCallback(StateMachineClient smc, LoopData loopData)
            {
                if(loopData.mLifeTime > mTotalTravelTime)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                mTimeUntilNextTNS -= loopData.mDeltaTime;

                if (mTimeUntilNextTNS <= 0 && mTnsIndecies.Count > 0)
                {
                    int key = mTnsIndecies[0];
                    mTnsIndecies.RemoveAt(0);
                    string tns = CarUFO.LocalizeString(Actor.IsFemale, mTNSLocKey + key, new object[] { Actor.SimDescription });
                    Actor.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId);
                    mTimeUntilNextTNS = RandomUtil.GetFloat(kTravelToMinMaxTNSFrequency[0], kTravelToMinMaxTNSFrequency[1]);
                }
            }

            /// <summary>
            /// Builds the key prefix, for example "TravelToTNSMoon_". It then fills the list with 1
            /// to N, where N is the destination's variation count, and shuffles it so each trip
            /// shows them in a new order without repeats.
            /// </summary>
            void InitTNSKeys()
            {
                mTNSLocKey = "TravelToTNS" + mChosenLocation.ToString() + "_";

                // The bound is a float, so the int counter is compared as a float; a value of 3
                // yields 1, 2 and 3.
                for (int i = 1; i <= kTravelToTNSVariations[(int)mChosenLocation]; ++i)
                {
                    mTnsIndecies.Add(i);
                }

                RandomUtil.RandomizeListOfObjects(mTnsIndecies);
            }


            /// <summary>
            /// Picks a reward category from the destination's weights, then a specific item within
            /// that category. The item goes into the actor's inventory with a notification, or is
            /// destroyed if it does not fit.
            /// </summary>
            void GiveReward()
            {
                float[] rewardWeights;
                switch (mChosenLocation)
                {
                    // Any unexpected value falls through to the Planet SimX weights.
                    case TravelChoice.PlanetSimX:
                    default:
                        rewardWeights = kTravelToPlanetSimXRewardWeights;
                        break;
                    case TravelChoice.AsteroidBelt:
                        rewardWeights = kTravelToAsteroidBeltRewardWeights;
                        break;
                    case TravelChoice.Moon:
                        rewardWeights = kTravelToMoonRewardWeights;
                        break;
                }
                
                // pick reward category
                RewardType reward = (RewardType)RandomUtil.GetWeightedIndex(rewardWeights);

                int index;
                GameObject createObject = null;
                switch (reward)
                {
                    // Each category draws an index from its weight array and uses it on the
                    // matching guid array. For example, a gem index of 6 makes Diamond, the
                    // seventh gem.
                    case RewardType.SpaceRock:
                        index = RandomUtil.GetWeightedIndex(kTravelToSpaceRockRewardWeights);
                        createObject = RockGemMetalBase.Make(kSpaceRockGuids[index], true) as GameObject;
                        break;
                    case RewardType.Gem:
                        index = RandomUtil.GetWeightedIndex(kTravelToSpaceGemRewardWeights);
                        createObject = RockGemMetalBase.Make(kTravelToSpaceGemRewardGuids[index], true) as GameObject;
                        break;

                    case RewardType.Metal:
                        index = RandomUtil.GetWeightedIndex(kTravelToSpaceMetalRewardWeights);
                        createObject = RockGemMetalBase.Make(kTravelToSpaceMetalRewardGuids[index], true) as GameObject;
                        break;

                    case RewardType.Gnome:
                        // EvilMagicGnomeUtil decides, per actor, whether the gnome is the evil
                        // variant.
                        if (EvilMagicGnomeUtil.ShouldSimGetEvilGnomeInsteadOfRegular(Actor))
                        {
                            createObject = GlobalFunctions.CreateObjectOutOfWorld("MagicGnomeEvil", ProductVersion.EP8) as GameObject;
                        }
                        else
                        {
                            createObject = GlobalFunctions.CreateObjectOutOfWorld("MagicGnome") as GameObject;                            
                        }
                        break;
                    case RewardType.Cheese:
                        // Made from the ingredient data stored under the name "Cheese".
                        createObject = Ingredient.Create(IngredientData.NameToDataMap["Cheese"]);
                        break;
                }

                // createObject stays null if creation failed; in that case nothing is added or
                // shown.
                if (createObject != null)
                {
                    // A reward that does not fit the inventory is destroyed, so it is not left out
                    // of the world.
                    if (Actor.Inventory.TryToAdd(createObject))
                    {
                        string tns = CarUFO.LocalizeString(Actor.IsFemale, "TravelToRewardTNS", new object[] { Actor.SimDescription, createObject.GetLocalizedName() });
                        Actor.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, Actor.ObjectId, createObject.ObjectId);
                    }
                    else
                    {
                        createObject.Destroy();
                        createObject = null;
                    }
                }
            }

            /// <summary>
            /// Each instance is one menu entry: either a destination, or a greyed placeholder whose
            /// TooltipType says why travel is unavailable.
            /// </summary>
            sealed class Definition : InteractionDefinition<Sim, CarUFO, TravelTo>
            {
                public TravelChoice ChosenLocation;
                /// <summary>
                /// The greyed reason this entry stands for; None marks a real destination.
                /// </summary>
                TooltipType mTTT;

                public enum TooltipType : short
                {
                    None,
                    InUse,
                    NeedUpgrade,
                    HaveBuff
                }

                /// <summary>
                /// Used for Singleton. The default field values mean Moon with no tooltip.
                /// </summary>
                public Definition()
                { }

                public Definition(TravelChoice chosenLocation, TooltipType ttt)
                {
                    ChosenLocation = chosenLocation;
                    mTTT = ttt;
                }

                /// <summary>
                /// Placeholders always fail with their tooltip. Real destinations pass once
                /// CanBeUsedBy does.
                /// </summary>
                protected override bool Test(Sim a, CarUFO target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.CanBeUsedBy(a)) return false;

                    switch (mTTT)
                    {
                        case TooltipType.InUse:
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltip:ObjectInUse"));
                            return false;
                        case TooltipType.NeedUpgrade:
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CarUFO.LocalizeString(a.IsFemale, "NeedSpaceTravelUpgradeTooltip"));
                            return false;
                        case TooltipType.HaveBuff:
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CarUFO.LocalizeString(a.IsFemale, "HaveSpaceAdventureBuffGreyedTooltip"));
                            return false;
                        default:
                            return true;
                    }
                }

                /// <summary>
                /// Real destinations sit under a "TravelTo" submenu. Placeholders have no path and
                /// appear as a single greyed "TravelTo" entry.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    switch (mTTT)
                    {
                        case TooltipType.None:
                            return new string[] { CarUFO.LocalizeString(isFemale, "TravelTo") };
                        default :
                            return new string[] { };
                    }
                }

                protected override string GetInteractionName(Sim actor, CarUFO target, InteractionObjectPair iop)
                {
                    if (mTTT == TooltipType.None)
                    {
                        return CarUFO.LocalizeString(actor.IsFemale, ChosenLocation.ToString());
                    }
                    else
                    {
                        return CarUFO.LocalizeString(actor.IsFemale, "TravelTo");
                    }
                }

                /// <summary>
                /// Builds the menu per actor. If the UFO is in use, lacks the space travel upgrade,
                /// or the actor still has HadASpaceAdventure, the menu gets one greyed Moon
                /// placeholder; otherwise all three destinations. The checks run in that order, so
                /// an in-use UFO shows the in-use reason even without the upgrade.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, CarUFO target, List<InteractionObjectPair> results)
                {
                    if (target.InUse)
                    {
                        results.Add(new InteractionObjectPair(new TravelTo.Definition(TravelChoice.Moon, TooltipType.InUse), iop.Target));
                        return;
                    }

                    if (!(target.UpgradableComponent.SpaceTravel))
                    {
                        results.Add(new InteractionObjectPair(new TravelTo.Definition(TravelChoice.Moon, TooltipType.NeedUpgrade), iop.Target));
                        return;
                    }

                    bool haveBuff = actor.BuffManager.HasElement(BuffNames.HadASpaceAdventure);
                    if (haveBuff)
                    {
                        results.Add(new InteractionObjectPair(new TravelTo.Definition(TravelChoice.Moon, TooltipType.HaveBuff), iop.Target));
                        return;
                    }

                    results.Add(new InteractionObjectPair(new TravelTo.Definition(TravelChoice.Moon, TooltipType.None), iop.Target));
                    results.Add(new InteractionObjectPair(new TravelTo.Definition(TravelChoice.AsteroidBelt, TooltipType.None), iop.Target));
                    results.Add(new InteractionObjectPair(new TravelTo.Definition(TravelChoice.PlanetSimX, TooltipType.None), iop.Target));
                }
            }
        }
        #endregion

        #region Storm interaction

        /// <summary>
        /// Takes off, waits kCreateStormIdleTime in the air, forces a random storm and lands where
        /// the actor boarded.
        /// </summary>
        sealed class CreateStorm : Interaction<Sim, CarUFO>, ICountsAsIndoorInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            bool mFromInventory;

            protected override bool RunFromInventory()
            {
                mFromInventory = true;
                return Run();
            }

            protected override bool Run()
            {
                if (Target.InUse)
                {
                    return false;
                }

                StandardEntry();

                Target.mTakeOffPos = Actor.Position;

                Animation.ForceAnimation(Actor.ObjectId, true);
                Animation.ForceAnimation(Target.ObjectId, true);

                if (!Target.RouteToUFOAndTakeOff(Actor))
                {
                    StandardExit();
                    return false;
                }

                BeginCommodityUpdates();
                // A cancelled wait returns false, which skips the storm but still lands and stores
                // the UFO.
                bool success = DoTimedLoop(kCreateStormIdleTime);
                EndCommodityUpdates(success);

                if (success)
                {
                    StartStorm();
                }

                Sim[] sims = new Sim[] { Actor };
                DateAndTime currentTime = SimClock.CurrentTime();
                while (!Target.TryLandUFOAndExitSims(sims, Target.mTakeOffPos, false))
                {
                    Simulator.Sleep(30);

                    if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime) > 30.0f)
                    {
                        Target.ForceExitUFODueToLandingFailure(sims);
                        break;
                    }
                }

                if (mFromInventory)
                {
                    mFromInventory = Actor.Inventory.TryToAdd(Target);
                }

                if (!mFromInventory)
                {
                    Target.ParkUFO(Actor.LotHome, Actor);
                }

                StandardExit();

                return success;
            }

            /// <summary>
            /// Picks the storm type from the current season's weights, a duration in hours and an
            /// intensity. Rain and snow also draw a temperature from their ranges; hail goes
            /// through ForceRequestWeather with only a duration. For example, index 1 with a drawn
            /// temperature of 12 forces snow at 12.
            /// </summary>
            private void StartStorm()
            {
                int storm = RandomUtil.GetWeightedIndex(GetStormWeights());

                float duration = RandomUtil.GetFloat(kCreateStormMinMaxLength[0], kCreateStormMinMaxLength[1]);
                // Casts a random 0, 1 or 2 straight to PrecipitationIntensity.
                PrecipitationIntensity intensity = (PrecipitationIntensity)RandomUtil.GetInt(0, 2);
                switch (storm)
                {
                    case 0:
                        float rainTemp = RandomUtil.GetFloat(kCreateStormMinMaxRainTemp[0], kCreateStormMinMaxRainTemp[1]);
                        SeasonsManager.ForceRequestWeatherWithIntensityAndTemperature(Weather.Rain, intensity, duration, rainTemp);
                        break;
                    case 1:
                        float snowTemp = RandomUtil.GetFloat(kCreateStormMinMaxSnowTemp[0], kCreateStormMinMaxSnowTemp[1]);
                        SeasonsManager.ForceRequestWeatherWithIntensityAndTemperature(Weather.Snow, intensity, duration, snowTemp);
                        break;
                    case 2:
                        SeasonsManager.ForceRequestWeather(Weather.Hail, duration);
                        break;

                }  

                EventTracker.SendEvent(EventTypeId.kCreateStormWithUFO, Actor, Target);
            }

            /// <summary>
            /// Spring, and any season not listed here, use the spring weights.
            /// </summary>
            private float[] GetStormWeights()
            {
                switch (SeasonsManager.CurrentSeason)
                {
                    case Season.Summer:
                        return kCreateStormWeightsSummer;
                    case Season.Fall:
                        return kCreateStormWeightsFall;
                    case Season.Winter:
                        return kCreateStormWeightsWinter;
                    case Season.Spring:
                    default:
                        return kCreateStormWeightsSpring;
                }
            }

            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                    CarUFO.HideMapTag(Actor, false);

                    Target.CleanupInteractionStateMachine();
                }
                base.Cleanup();
            }

            sealed class Definition : InteractionDefinition<Sim, CarUFO, CreateStorm>
            {
                /// <summary>
                /// Offered only when seasons are enabled, because the storm is forced through
                /// SeasonsManager.
                /// </summary>
                protected override bool Test(Sim a, CarUFO target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.CanBeUsedBy(a)) return false;

                    if (target.InUse)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltip:ObjectInUse"));
                        return false;
                    }

                    return SeasonsManager.Enabled;
                }
            }
        }
        #endregion

        #region InvadeCommunityLot

        /// <summary>
        /// Starts an invasion by creating a UFOInvasionSituation for a lot the player picks. Unlike
        /// the other flights, it does not board or move the UFO itself.
        /// </summary>
        sealed class InvadeCommunityLot : OwnableVehicleInteraction, ICountsAsIndoorInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            
            bool mFromInventory;

            protected override bool RunFromInventory()
            {
                mFromInventory = true;
                return Run();
            }
            
            protected override bool Run()
            {
                // Only one invasion may run at a time; the check repeats after the lot picker.
                if (!CheckForInvasionInProgress())
                {
                    return false;
                }

                CarUFO target = Target as CarUFO;

                // The jig must exist before GetInvadableCommunityLots runs, because that method
                // test-places it on each lot.
                if (!target.CreateInvasionJig())
                {
                    return false;
                }

                ICollection<Lot> invadableLots = GetInvadableCommunityLots();

                if (invadableLots.Count > 0)
                {
                    // Shows a picker of the qualifying lots; null means the player cancelled.
                    Lot lot = CarOwnable.ChooseLot(invadableLots, kPickDestinationTitleLocKey, kPickDestinationConfirmLocKey);

                    if (lot != null)
                    {
                        // Checked again because the picker waits for input, and an invasion may
                        // have started in the meantime.
                        if (CheckForInvasionInProgress())
                        {
                            // Hands the lot, actor, UFO and inventory origin to the situation. The
                            // jig is kept, because GotoInvasionLot places it on this lot.
                            UFOInvasionSituation.Create(lot, Actor, Target as CarUFO, mFromInventory);
                            return true;
                        }
                    }
                }
                else
                {
                    Actor.ShowTNSIfSelectable(TNSNames.InvadeNoLotsWithEnoughSpace, null, null, new object[] { });
                }

                // Every path that does not start an invasion destroys the jig.
                target.CleanupInvasionJig();

                return false;
            }
            
            /// <summary>
            /// A cheaper form of the lot filter, used by Test. It runs the same checks without the
            /// jig placement and stops at the first match.
            /// </summary>
            private static bool DoesLotExistToInvade()
            {
                foreach (Lot lot in LotManager.AllLots)
                {
                    if (lot.IsCommunityLot
                        && IsInvadableLotType(lot)
                        && !DoesLotHaveShellOnIt(lot)
                        && !UnchartedIslandMarker.DoesLotHaveUnchartedIslandMarker(lot))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// The full filter for Run: a community lot, a listed subtype, no Shell object, no
            /// uncharted island marker, and a random spot the jig fits. Placement runs with
            /// testOnly, so the jig is not moved.
            /// </summary>
            private ICollection<Lot> GetInvadableCommunityLots()
            {
                CarUFO target = Target as CarUFO;
                ICollection<Lot> invadableLots = new List<Lot>();

                foreach(Lot lot in LotManager.AllLots)
                {
                    if (lot.IsCommunityLot 
                        && IsInvadableLotType(lot)
                        && !DoesLotHaveShellOnIt(lot)
                        && !UnchartedIslandMarker.DoesLotHaveUnchartedIslandMarker(lot)
                        && target.TryPlaceInvasionJigAtRandomSpot(lot, true))
                    {
                        invadableLots.Add(lot);
                    }   
                }

                return invadableLots;
            }

            private static bool IsInvadableLotType(Lot lot)
            {
                CommercialLotSubType type = lot.CommercialLotSubType;

                foreach(CommercialLotSubType subtype in kInvadableLotSubtypes)
                {
                    if(subtype == type)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// A lot with even one Shell object is skipped.
            /// </summary>
            private static bool DoesLotHaveShellOnIt(Lot lot)
            {
                return Queries.CountObjects<Shell>(lot) != 0;
            }

            private bool CheckForInvasionInProgress()
            {
                if (UFOInvasionSituation.DoesUFOInvasionSituationExist())
                {
                    Actor.ShowTNSIfSelectable(CarUFO.LocalizeString(Actor.IsFemale, "AlreadyInvasionInProgress"), StyledNotification.NotificationStyle.kGameMessageNegative);
                    return false;
                }

                return true;
            }

            sealed class Definition : InteractionDefinition<Sim, IOwnableVehicle, InvadeCommunityLot>
            {
                /// <summary>
                /// Checks in order: usable by the actor, not in use, laser cannons upgraded, some
                /// lot invadable, no invasion running, and the vehicle usable right now. The first
                /// failure supplies the tooltip.
                /// </summary>
                protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.CanBeUsedBy(a)) return false;

                    if (target.InUse)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Ui/Tooltip:ObjectInUse"));
                        return false;
                    }

                    if (!target.UpgradableComponent.LaserCannons)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CarUFO.LocalizeString(a.IsFemale, "NeedLaserUpgradeTooltip"));
                        return false;
                    }

                    if (!DoesLotExistToInvade())
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CarUFO.LocalizeString(a.IsFemale, "NoLotsToInvadeToolTip"));
                        return false;
                    }

                    if (UFOInvasionSituation.DoesUFOInvasionSituationExist())
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CarUFO.LocalizeString(a.IsFemale, "AlreadyInvasionInProgress"));
                        return false;
                    }

                    if (!a.CanUseVehicleRightNow(target, ref greyedOutTooltipCallback))
                    {
                        return false;
                    }

                    return true;
                }
            }
        }
        #endregion

        #region GotoInvasionLot

        /// <summary>
        /// Flies the UFO to the situation's lot. It places the jig there for real and takes off
        /// from the actor's position. It then sets the UFO kInvadeLotUFOHeight above the terrain at
        /// the jig and warps it in with the spotlight and spinning effects.
        /// </summary>
        public sealed class GotoInvasionLot : OwnableVehicleInteraction, ICountsAsIndoorInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, IOwnableVehicle, CarUFO.GotoInvasionLot>
            {
                /// <summary>
                /// Run reads the lot from this, so an instance used for Run must be built with a
                /// situation.
                /// </summary>
                public UFOInvasionSituation InvasionSituation;

                public Definition()
                { }

                public Definition(UFOInvasionSituation situation)
                {
                    InvasionSituation = situation;
                }

                /// <summary>
                /// Always passes. These invasion definitions carry their situation and are not
                /// added to the UFO's menus in OnStartup.
                /// </summary>
                protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                if (Target.InUse)
                {
                    return false;
                }

                StandardEntry();

                CarUFO ufo = Target as CarUFO;

                Definition definition = InteractionDefinition as Definition;
                Lot targetLot = definition.InvasionSituation.Lot;

                // Placement happens before take-off, so a full lot ends the interaction with the
                // UFO still parked.
                if (!ufo.TryPlaceInvasionJigAtRandomSpot(targetLot, false))
                {
                    Actor.ShowTNSIfSelectable(TNSNames.InvadeNotEnoughSpace, null, null, new object[] { Actor });
                    ufo.CleanupInvasionJig();
                    StandardExit();
                    return false;
                }

                Animation.ForceAnimation(Actor.ObjectId, true);
                Animation.ForceAnimation(Target.ObjectId, true);

                // Recorded so that ReturnHome later lands near this point.
                ufo.mTakeOffPos = Actor.Position;

                if (!ufo.RouteToUFOAndTakeOff(Actor))
                {
                    StandardExit();
                    return false;
                }

                // For example, a jig at terrain height 2 puts the UFO at y 17.
                Vector3 invadeLotPos = ufo.mInvasionJig.Position;

                float invadeLotTerrainHeight =
                    World.GetTerrainHeight(invadeLotPos.x, invadeLotPos.z);

                invadeLotTerrainHeight += kInvadeLotUFOHeight;
                invadeLotPos.y = invadeLotTerrainHeight;

                Target.SetPosition(invadeLotPos);
                Target.SetForward(ufo.mInvasionJig.ForwardVector);

                // Builds on the take-off machine in mSMC and enters the invasion loop.
                EnterInvasionStateMachine();

                ufo.StartSpinningFX();

                ufo.WarpIn();

                StandardExit(false, false);

                return true;
            }

            /// <summary>
            /// mSMC normally still holds the machine acquired in EnterSimIntoUFOAndTakeOff. A new
            /// one is acquired on the UFO only if it is gone.
            /// </summary>
            private void EnterInvasionStateMachine()
            {
                CarUFO ufo = Target as CarUFO;

                if (ufo.mSMC == null)
                {
                    ufo.mSMC = StateMachineClient.Acquire(ufo.ObjectId, "carUFO");
                    ufo.mSMC.SetActor("x", Actor);
                    ufo.mSMC.SetActor("UFO", Target);
                }

                ufo.mSMC.EnterState("x", "Enter Invade");
                ufo.mSMC.RequestState("x", "Loop Invade");
            }

            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                    CarUFO.HideMapTag(Actor, false);
                }
                base.Cleanup();
            }
        }
        #endregion

        #region ReturnHome

        /// <summary>
        /// Ends the invasion flight. It warps out, drops the jig and the effects, plays the
        /// invasion exit and lands near mTakeOffPos. It then returns the UFO to the inventory or
        /// parks it, according to the situation's FromInventory.
        /// </summary>
        public class ReturnHome : OwnableVehicleInteraction, ICountsAsIndoorInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, IOwnableVehicle, CarUFO.ReturnHome>
            {
                public UFOInvasionSituation InvasionSituation;

                public Definition()
                { }

                public Definition(UFOInvasionSituation situation)
                {
                    InvasionSituation = situation;
                }

                protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                StandardEntry(false);

                CarUFO ufo = Target as CarUFO;

                ufo.WarpOut();
                ufo.CleanupInvasionJig();
                ufo.StopSpotlightFX(true);
                ufo.StopSpinningFX(true);

                // Needs mSMC from the earlier take-off and invasion entry.
                ufo.mSMC.RequestState("x", "Exit Invade");

                Animation.ForceAnimation(Actor.ObjectId, true);
                Animation.ForceAnimation(Target.ObjectId, true);

                Sim[] sims = new Sim[] { Actor };
                DateAndTime currentTime = SimClock.CurrentTime();
                while (!ufo.TryLandUFOAndExitSims(sims, ufo.mTakeOffPos, false))
                {
                    Simulator.Sleep(30);

                    if (SimClock.ElapsedTime(TimeUnit.Minutes, currentTime) > 30.0f)
                    {
                        ufo.ForceExitUFODueToLandingFailure(sims);
                        break;
                    }
                }

                Definition definition = InteractionDefinition as Definition;
                // The inventory origin comes from the situation, as recorded when
                // InvadeCommunityLot created it.
                bool fromInventory = definition.InvasionSituation.FromInventory;
                if (fromInventory)
                {
                    fromInventory = Actor.Inventory.TryToAdd(Target);
                }

                if (!fromInventory)
                {
                    ufo.ParkUFO(Actor.LotHome, Actor);
                }

                StandardExit();

                return true;
            }

            public override void Cleanup()
            {
                CarUFO ufo = Target as CarUFO;

                if (StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                    CarUFO.HideMapTag(Actor, false);

                    ufo.CleanupInteractionStateMachine();
                }

                // The jig is destroyed here even without StandardEntry, so an interrupted return
                // still frees it.
                ufo.CleanupInvasionJig();

                base.Cleanup();
            }
        }
        #endregion

        #region WanderAroundInvasionLot
        /// <summary>
        /// The pre-attack phase. The UFO stays over the lot while Sims gather, and LoopCallback
        /// ends the phase based on time and NumParticipants.
        /// </summary>
        public sealed class WanderAroundInvasionLot : OwnableVehicleInteraction, ICountsAsIndoorInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, IOwnableVehicle, CarUFO.WanderAroundInvasionLot>
            {
                public UFOInvasionSituation InvasionSituation;

                public Definition()
                { }

                public Definition(UFOInvasionSituation situation)
                {
                    InvasionSituation = situation;
                }

                protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            UFOInvasionSituation mSituation;
            CarUFO mUFO;

            protected override bool Run()
            {
                StandardEntry(false);

                Animation.ForceAnimation(Actor.ObjectId, true);
                Animation.ForceAnimation(Target.ObjectId, true);

                mSituation = (InteractionDefinition as Definition).InvasionSituation;
                mUFO = Target as CarUFO;

                BeginCommodityUpdates();
                bool success = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(LoopCallback), mCurrentStateMachine);
                EndCommodityUpdates(success);

                StandardExit(false, false);

                return success;
            }

            /// <summary>
            /// For example, with 10 participants at minute 16 the phase ends; with 9 it runs on
            /// until minute 30.
            /// </summary>
            private void LoopCallback(StateMachineClient smc, LoopData loopData)
            {
                if(loopData.mLifeTime > kInvadeLotMaxWaitTime ||
                    (mSituation.NumParticipants >= kInvadeLotNumSimsToStart && loopData.mLifeTime > kInvadeLotMinWaitTime))
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                    CarUFO.HideMapTag(Actor, false);
                }
                base.Cleanup();
            }
        }
        #endregion

        #region WreakHavokOnInvasionLot

        /// <summary>
        /// The attack phase. For mAttackTime minutes the UFO zaps Sims or the ground every 0.5 to 1
        /// minutes and warps to a new spot on the lot every 8 to 10 minutes.
        /// </summary>
        public sealed class WreakHavokOnInvasionLot : OwnableVehicleInteraction, ICountsAsIndoorInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public sealed class Definition : InteractionDefinition<Sim, IOwnableVehicle, CarUFO.WreakHavokOnInvasionLot>
            {
                public UFOInvasionSituation InvasionSituation;

                public Definition()
                { }

                public Definition(UFOInvasionSituation situation)
                {
                    InvasionSituation = situation;
                }

                protected override bool Test(Sim a, IOwnableVehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            UFOInvasionSituation mSituation;
            CarUFO mUFO;
            /// <summary>
            /// mLoopTimeStamp marks the previous tick, so each tick subtracts the sim time that has
            /// actually passed from the warp and zap timers.
            /// </summary>
            DateAndTime mLoopTimeStamp;
            float mTimeUntilNextWarp;
            float mTimeUntilNextZap;
            float mAttackTime;

            protected override bool Run()
            {
                StandardEntry(false);

                Animation.ForceAnimation(Actor.ObjectId, true);
                Animation.ForceAnimation(Target.ObjectId, true);

                mSituation = (InteractionDefinition as Definition).InvasionSituation;
                mUFO = Target as CarUFO;

                // The wander phase's spotlight is disposed before the attack begins.
                mUFO.StopSpotlightFX(true);

                BeginCommodityUpdates();

                // For example, an attack time of 64.2 ends the phase on the first tick after 64.2
                // minutes.
                mAttackTime = RandomUtil.GetFloat(kInvadeLotMinMaxAttackTime[0], kInvadeLotMinMaxAttackTime[1]);
                mTimeUntilNextWarp = RandomUtil.GetFloat(kInvadeLotMinMaxTimeBetweenWarpsInvade[0], kInvadeLotMinMaxTimeBetweenWarpsInvade[1]);
                mTimeUntilNextZap = RandomUtil.GetFloat(kInvadeLotMinMaxTimeBetweenZaps[0], kInvadeLotMinMaxTimeBetweenZaps[1]);
                mLoopTimeStamp = SimClock.CurrentTime();
                bool success = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(LoopCallback), mCurrentStateMachine);
                EndCommodityUpdates(success);

                StandardExit(false, false);

                return success;
            }

            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    Animation.ForceAnimation(Actor.ObjectId, false);
                    Animation.ForceAnimation(Target.ObjectId, false);
                    CarUFO.HideMapTag(Actor, false);
                }
                base.Cleanup();
            }

            /// <summary>
            /// The timers still run on the tick that adds ExitReason.Finished, so one last warp or
            /// zap can happen then.
            /// </summary>
            void LoopCallback(StateMachineClient smc, LoopData loopData)
            {
                if (loopData.mLifeTime > mAttackTime)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                // The time elapsed since the previous tick. Its Minute part is subtracted from
                // both timers; for example, 1 minute takes a 0.7 zap timer to -0.3 and fires a
                // zap.
                DateAndTime time = SimClock.CurrentTime() - mLoopTimeStamp;

                mTimeUntilNextWarp -= time.Minute;
                mTimeUntilNextZap -= time.Minute;

                // A warp resets both timers, so zapping resumes 0.5 to 1 minute after arriving.
                if (mTimeUntilNextWarp <= 0.0)
                {
                    mUFO.WarpToRandomLocation(mSituation.Lot);
                    mTimeUntilNextWarp = RandomUtil.GetFloat(kInvadeLotMinMaxTimeBetweenWarpsInvade[0], kInvadeLotMinMaxTimeBetweenWarpsInvade[1]);
                    mTimeUntilNextZap = RandomUtil.GetFloat(kInvadeLotMinMaxTimeBetweenZaps[0], kInvadeLotMinMaxTimeBetweenZaps[1]);
                }

                if (mTimeUntilNextZap <= 0)
                {
                    ZapSomething();
                    mTimeUntilNextZap = RandomUtil.GetFloat(kInvadeLotMinMaxTimeBetweenZaps[0], kInvadeLotMinMaxTimeBetweenZaps[1]);
                }

                mLoopTimeStamp = SimClock.CurrentTime();
            }

            /// <summary>
            /// Starts from the ground point under the UFO. It zaps a nearby panicking Sim if the
            /// roll allows, and otherwise burns a random ground spot.
            /// </summary>
            private void ZapSomething()
            {
                Vector3 zapperPos = Target.Position;
                zapperPos.y = World.GetTerrainHeight(zapperPos.x, zapperPos.z);

                Sim simToZap = TryFindSimInZapZone(zapperPos);
                // With no eligible Sim the roll is skipped. At 80, one eligible case in five still
                // hits the ground instead.
                if (simToZap != null && RandomUtil.RandomChance(kInvadeLotChanceToZapSim))
                {
                    ZapSim(simToZap);
                    return;
                }

                // Offsets are drawn per axis, so the spot falls in a 20 by 20 square around the
                // point.
                zapperPos.x += RandomUtil.GetFloat(-kInvadeLotMaxZapRadius, kInvadeLotMaxZapRadius);
                zapperPos.z += RandomUtil.GetFloat(-kInvadeLotMaxZapRadius, kInvadeLotMaxZapRadius);

                zapperPos.y = World.GetTerrainHeight(zapperPos.x, zapperPos.z);

                ZapLocation(zapperPos);
            }

            /// <summary>
            /// Eligible targets within kInvadeLotMaxZapRadius of the point are older than child,
            /// not on fire, currently running PanicAboutUFO and not already singed. One is picked
            /// at random, or null is returned if none qualify.
            /// </summary>
            private Sim TryFindSimInZapZone(Vector3 pos)
            {
                Sim sim = null;

                Sim[] sims = Queries.GetObjects<Sim>(pos, kInvadeLotMaxZapRadius);
                List<Sim> validSims = new List<Sim>();
                if (sims.Length > 0)
                {
                    for (int i = 0; i < sims.Length; ++i)
                    {
                        Sim s = sims[i];

                        if (s.SimDescription.ChildOrBelow)
                        {
                            continue;
                        }

                        if (FirefighterSituation.IsSimOnFire(s))
                        {
                            continue;
                        }

                        // Only panicking Sims qualify, because ZapSim works by changing that
                        // interaction's state.
                        if (!(s.CurrentInteraction is UFOInvasionSituation.PanicAboutUFO))
                        {
                            continue;
                        }

                        if(s.CurrentOutfitCategory == OutfitCategories.Singed)
                        {
                            continue;
                        }

                        validSims.Add(s);
                    }
                }

                if (validSims.Count > 0)
                {
                    sim = RandomUtil.GetRandomObjectFromList(validSims);
                }

                return sim;
            }

            /// <summary>
            /// Does not fire the laser here. It switches the victim's PanicAboutUFO interaction to
            /// a clothed or naked burn state.
            /// </summary>
            private void ZapSim(Sim s)
            {
                bool nakedZap = false;
                // The naked version needs young adult or older and a current outfit that is not
                // already naked.
                if (s.SimDescription.YoungAdultOrAbove)
                {
                    if (s.CurrentOutfitCategory != OutfitCategories.Naked && RandomUtil.RandomChance(kInvadeLotChanceZappedNaked))
                    {
                        nakedZap = true;
                    }
                }

                UFOInvasionSituation.PanicAboutUFO uip = s.CurrentInteraction as UFOInvasionSituation.PanicAboutUFO;
                uip.CurrentPanicState = nakedZap ? UFOInvasionSituation.PanicAboutUFO.PanicState.BurnNaked : UFOInvasionSituation.PanicAboutUFO.PanicState.BurnClothed;
            }
            /// <summary>
            /// Fires a one-shot laser from the dish toward the point and marks that spot burnt on
            /// the invaded lot.
            /// </summary>
            private void ZapLocation(Vector3 pos)
            {
                VisualEffect ve = VisualEffect.Create(kLaserFXName);
                ve.ParentTo(Target, Slot.SatelliteDish);
                ve.SetAttractorLocation(pos, 1f);
                ve.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);

                LotLocation location;
                location = default (LotLocation);
                // Converts the world point to a lot location, which SetBurnt needs along with the
                // invaded lot's id.
                World.GetLotLocation(pos, ref location);
                World.SetBurnt(mSituation.Lot.LotId, location, true);
            }
        }
        #endregion

        #region UpgradeSpaceTravel

        /// <summary>
        /// Has the actor sit inside a parked UFO and work on the space travel upgrade. Progress and
        /// completion are handled by UpgradableComponent using UpgradeSpaceTravelTuning.
        /// </summary>
        public class UpgradeSpaceTravel : Interaction<Sim, CarUFO>, ICountsAsIndoorInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private ObjectSound mUpgradeSound;

            public override string GetInteractionName()
            {
                return Target.Upgradable.GetInteractionQueueName(Upgrade.SpaceTravel);
            }

            public override void ConfigureInteraction()
            {
                Target.Upgradable.ConfigureStages(this, Target.UpgradeSpaceTravelTuning, Upgrade.SpaceTravel);
            }

            protected override bool Run()
            {
                // Walks within 2 units of the UFO; fails if it cannot reach it or it is in use.
                if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, 2.0f))
                {
                    return false;
                }

                UpgradableComponent upgradable = Target.Upgradable;

                // Checked again after routing, since the upgrade may have finished while the actor
                // walked.
                if (upgradable.SpaceTravel) return false;

                StandardEntry();

                EnterSimIntoUFOForUpgrade();

                AnimateSim("Loop Upgrade");

                upgradable.StartUpgrade(Upgrade.SpaceTravel, this, Target.UpgradeSpaceTravelTuning);

                BeginCommodityUpdates();
                // Loops until an exit reason arrives. StopUpgrade then reports whether the upgrade
                // completed, and only completion sends the event.
                bool success = DoLoop(ExitReason.Default);
                EndCommodityUpdates(success);

                AnimateSim("Exit Upgrade");

                UpgradeResult upgradeResult = upgradable.StopUpgrade(this, Target.UpgradeSpaceTravelTuning);
                if (upgradeResult == UpgradeResult.UpgradeComplete)
                {
                    EventTracker.SendEvent(EventTypeId.kUpgradeSpaceTravelUFO, Actor, Target);
                }

                // Unparents the actor and places them near the UFO, or somewhere safe if no spot
                // is found.
                Target.UpgradePostExitAnimFadeIn(Actor);

                StandardExit();

                return success;
            }

            public override void Cleanup()
            {
                if (mUpgradeSound != null)
                {
                    mUpgradeSound.Stop();
                    mUpgradeSound.Dispose();
                    mUpgradeSound = null;
                }

                base.Cleanup();
            }

            /// <summary>
            /// Teleports the actor into the driver slot, hidden, then enters the upgrade state
            /// machine and hooks the four animation events.
            /// </summary>
            private void EnterSimIntoUFOForUpgrade()
            {
                Target.PlayGetInFXOnActor(Actor);
                Actor.FadeOut(true, false, kTeleportSimFadeTime);
                Actor.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
                Actor.ParentToSlot(Target, Target.DriverSlot);
                EnterStateMachine("carUFO", "Enter Upgrade", "x");
                SetActor("UFO", Target);
                AddOneShotScriptEventHandler(100, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(101, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(1001, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(1002, new SacsEventHandler(OnAnimationEvent));

                AnimateSim("Sit Upgrade");
            }

            /// <summary>
            /// Event 100 fades the actor in, 101 fades and hides them, 1001 starts the idle sound
            /// loop and 1002 stops it. Cleanup disposes the sound if it is still held.
            /// </summary>
            public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 100:
                        Target.UpgradeEnterAnimCallback(Actor);
                        break;
                    case 101:
                        Target.UpgradeExitAnimCallback(Actor);
                        break;
                    case 1001:
                        mUpgradeSound = new ObjectSound(Target.ObjectId, "ufo_idle_lp");
                        mUpgradeSound.StartLoop();
                        break;
                    case 1002:
                        mUpgradeSound.Stop();
                        break;
                }
            }

            sealed class Definition : InteractionDefinition<Sim, CarUFO, UpgradeSpaceTravel>
            {
                protected override string GetInteractionName(Sim a, CarUFO target, InteractionObjectPair interaction)
                {
                    return target.Upgradable.GetInteractionName(Upgrade.SpaceTravel);
                }

                /// <summary>
                /// Offered only while the UFO is parked in a ParkingSpace and not yet upgraded.
                /// </summary>
                protected override bool Test(Sim a, CarUFO target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.CanBeUsedBy(a))
                    {
                        return false;
                    }

                    if (!(target.Parent is ParkingSpace))
                    {
                        return false;
                    }

                    return !target.Upgradable.SpaceTravel;
                }
            }
        }

        #endregion
        #region UpgradeLaserCannons

        /// <summary>
        /// The same flow as UpgradeSpaceTravel, but for LaserCannons, which InvadeCommunityLot
        /// requires.
        /// </summary>
        public class UpgradeLaserCannons : Interaction<Sim, CarUFO>, ICountsAsIndoorInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private ObjectSound mUpgradeSound;

            public override string GetInteractionName()
            {
                return Target.Upgradable.GetInteractionQueueName(Upgrade.LaserCannons);
            }

            public override void ConfigureInteraction()
            {
                Target.Upgradable.ConfigureStages(this, Target.UpgradeLaserCannonsTuning, Upgrade.LaserCannons);
            }

            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, 2.0f))
                {
                    return false;
                }
                

                UpgradableComponent upgradable = Target.Upgradable;

                // Checked again after routing, so an already upgraded UFO ends the interaction
                // before the actor boards.
                if (upgradable.LaserCannons) return false;

                StandardEntry();

                EnterSimIntoUFOForUpgrade();

                AnimateSim("Loop Upgrade");

                upgradable.StartUpgrade(Upgrade.LaserCannons, this, Target.UpgradeLaserCannonsTuning);

                BeginCommodityUpdates();
                bool success = DoLoop(ExitReason.Default);
                EndCommodityUpdates(success);

                AnimateSim("Exit Upgrade");

                UpgradeResult upgradeResult = upgradable.StopUpgrade(this, Target.UpgradeLaserCannonsTuning);
                if (upgradeResult == UpgradeResult.UpgradeComplete)
                {
                    EventTracker.SendEvent(EventTypeId.kUpgradeLaserCAnnonsUFO, Actor, Target);
                }

                Target.UpgradePostExitAnimFadeIn(Actor);

                StandardExit();

                return success;
            }

            public override void Cleanup()
            {
                if (mUpgradeSound != null)
                {
                    mUpgradeSound.Stop();
                    mUpgradeSound.Dispose();
                    mUpgradeSound = null;
                }

                base.Cleanup();
            }

            private void EnterSimIntoUFOForUpgrade()
            {
                Target.PlayGetInFXOnActor(Actor);
                Actor.FadeOut(true, false, kTeleportSimFadeTime);
                Actor.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
                Actor.ParentToSlot(Target, Target.DriverSlot);
                EnterStateMachine("carUFO", "Enter Upgrade", "x");
                SetActor("UFO", Target);
                AddOneShotScriptEventHandler(100, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(101, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(1001, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(1002, new SacsEventHandler(OnAnimationEvent));

                AnimateSim("Sit Upgrade");
            }

            public void OnAnimationEvent(StateMachineClient sender, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 100:
                        Target.UpgradeEnterAnimCallback(Actor);
                        break;
                    case 101:
                        Target.UpgradeExitAnimCallback(Actor);
                        break;
                    case 1001:
                        mUpgradeSound = new ObjectSound(Target.ObjectId, "ufo_idle_lp");
                        mUpgradeSound.StartLoop();
                        break;
                    case 1002:
                        mUpgradeSound.Stop();
                        break;
                }
            }


            sealed class Definition : InteractionDefinition<Sim, CarUFO, UpgradeLaserCannons>
            {
                protected override string GetInteractionName(Sim a, CarUFO target, InteractionObjectPair interaction)
                {
                    return target.Upgradable.GetInteractionName(Upgrade.LaserCannons);
                }

                protected override bool Test(Sim a, CarUFO target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.CanBeUsedBy(a))
                    {
                        return false;
                    }

                    if (!(target.Parent is ParkingSpace))
                    {
                        return false;
                    }

                    return !target.Upgradable.LaserCannons;
                }
            }
        }
        #endregion

        #endregion

        #region Jigs

        /// <summary>
        /// A placement marker for invasions. HandToolAllowIntersection lets it overlap Sims, other
        /// jigs and UFOs, so none of those block a spot.
        /// </summary>
        public class InvasionJig : Jig
        {
            public override bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
            {
                if (objectToIntersect is Sim || objectToIntersect is Jig || objectToIntersect is CarUFO)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Offers no passenger slots. Riders other than the driver, such as the abductee, are
        /// tracked only in mPassengers.
        /// </summary>
        public override Slot[] GetPassengerSlots()
        {
            return kEmptySlots;
        }

        static Slot[] kEmptySlots = new Slot[0];

        /// <summary>
        /// Adds the upgrade component, registers the interactions and starts the hover.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();

            List<Upgrade> available = new List<Upgrade>();
            available.Add(Upgrade.SpaceTravel);
            available.Add(Upgrade.LaserCannons);

            // Both upgrades are registered as available on the component.
            AddComponent<UpgradableComponent>(new object[] { available });

            // Flights can start from the world or the inventory. The upgrades are added only to
            // the world menu, and their Test also requires a parking space.
            AddInteraction(TravelTo.Singleton);
            AddInventoryInteraction(TravelTo.Singleton);
            
            AddInteraction(AbductSimA.Singleton);
            AddInventoryInteraction(AbductSimA.Singleton);

            AddInteraction(InvadeCommunityLot.Singleton);
            AddInventoryInteraction(InvadeCommunityLot.Singleton);

            AddInteraction(UpgradeSpaceTravel.Singleton);
            AddInteraction(UpgradeLaserCannons.Singleton);

            AddInteraction(CreateStorm.Singleton);
            AddInventoryInteraction(CreateStorm.Singleton);

            StartHover();
        }

        
        /// <summary>
        /// Adding to the world, importing, parking and resetting all restart the hover, as startup
        /// does.
        /// </summary>
        public override void AddToWorld()
        {
            base.AddToWorld();
            StartHover();
        }

        /// <summary>
        /// Releases the hover machine before the base dispose.
        /// </summary>
        public override void Dispose()
        {
            StopHover();

            base.Dispose();
        }

        /// <summary>
        /// After the base reset, the hover is restarted fresh, any routing or interaction machine
        /// is dropped and both invasion effects are disposed, so no flight animation or effect
        /// outlasts the reset.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);

            StopHover();
            StartHover();

            DisposeRoutingStateMachine();
            CleanupInteractionStateMachine();

            StopSpotlightFX(true);
            StopSpinningFX(true);
        }

        public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            StartHover();

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        public override void EnterParkingSpace()
        {
            StartHover();
        }

        public override void PlayGetInFXOnActor(Sim actor)
        {
            VisualEffect fx = VisualEffect.Create(kTeleportSimFXName);
            fx.SetPosAndOrient(actor.Position, actor.ForwardVector, actor.UpVector);
            fx.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
        }

        public override void PlayGetOutFXOnActor(Sim actor)
        {
            VisualEffect fx = VisualEffect.Create(kTeleportSimFXName);
            fx.SetPosAndOrient(actor.Position, actor.ForwardVector, actor.UpVector);
            fx.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
        }

        /// <summary>
        /// Can be packed or sold only while on its home lot; anywhere else it refuses.
        /// </summary>
        public override bool CanObjBePackedOrSold()
        {
            if (LotCurrent != LotHome)
            {
                return false;
            }

            return base.CanObjBePackedOrSold();
        }

        /// <summary>
        /// Runs only for a valid object. It starts the float idle pose and enters "Hover" on
        /// mHoverSMC, acquiring the machine the first time. Later calls reuse it and re-enter the
        /// state.
        /// </summary>
        void StartHover()
        {
            if (Sims3.SimIFace.Objects.IsValid(ObjectId))
            {
                ulong poseClipInstanceId = Animation.GetClipInstanceId("o_ufo_float_idle_ufo");
                Animation.StartPose(this.ObjectId, 6000, new ResourceKey(poseClipInstanceId, 0x6B20C4F3, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP8)));

                if (mHoverSMC == null)
                {
                    mHoverSMC = StateMachineClient.Acquire(ObjectId, "carUFO", AnimationPriority.kAPIdleBase);
                    mHoverSMC.SetActor("UFO", this);
                }

                mHoverSMC.EnterState("UFO", "Hover");
            }
        }

        /// <summary>
        /// Clears the actor before disposing, so the machine holds no reference to the UFO.
        /// </summary>
        void StopHover()
        {
            if (mHoverSMC != null)
            {
                mHoverSMC.SetActor("UFO", null);
                mHoverSMC.Dispose();
                mHoverSMC = null;
            }
        }

        /// <summary>
        /// Called from the interaction cleanups and DoReset; does nothing when no machine is held.
        /// </summary>
        public void CleanupInteractionStateMachine()
        {
            if (mSMC != null)
            {
                mSMC.SetActor("x", null);
                mSMC.SetActor("UFO", null);
                mSMC.Dispose();
                mSMC = null;
            }
        }

        /// <summary>
        /// Moves the actor to a road, then brings the UFO out from its parking space or the actor's
        /// inventory onto a road spot near them and boards the actor. Returns false if any road
        /// search or the route fails.
        /// </summary>
        private bool RouteToUFOAndTakeOff(Sim Actor)
        {
            Vector3 refPos = Actor.Position;
            Quaternion refRot = Quaternion.Identity;
            // Finds a road spot near where the actor stands; the actor then walks there.
            if (!World.FindPlaceOnRoad(Actor.Proxy, Actor.Position, 2, ref refPos, ref refRot))
            {
                return false;
            }

            if (!Actor.RouteToPoint(refPos))
            {
                return false;
            }

            Vector3 roadPos = Vector3.Zero;
            Quaternion roadRot = Quaternion.Identity;
            // Uses the UFO's own proxy, so this spot must fit the UFO rather than the Sim.
            if (!World.FindPlaceOnRoad(Proxy, Actor.Position, 0, ref roadPos, ref roadRot))
            {
                return false;
            }

            // The UFO must come from a parking space or the actor's inventory. Anywhere else,
            // take-off fails even though the actor has already routed.
            ParkingSpace pSpace = Parent as ParkingSpace;

            if (pSpace != null)
            {
                // Parked: fades out, leaves the spot and frees its reservation.
                FadeOut(true);
                UnParent();
                pSpace.UnReserveSpot(this);
            }
            else if (Actor.Inventory.Contains(this))
            {
                // In the inventory: removed, hidden at once and added to the world.
                Actor.Inventory.RemoveByForce(this);
                FadeOut(true, false, 0);
                AddToWorld();
            }
            else
            {
                return false;
            }

            this.SetPosition(roadPos);
            Matrix44 rot = roadRot.ToMatrix();
            Vector3 refDir = rot.at.V3;
            this.SetForward(refDir);

            // Fades in at the road spot before the Sim boards.
            FadeIn(true);

            EnterSimIntoUFOAndTakeOff(Actor);

            return true;
        }

        /// <summary>
        /// The actor teleports in hidden, sits in the driver slot and is added to mPassengers. mSMC
        /// is acquired fresh on the actor and plays Sit then Exit Take Off, with events 100 and 102
        /// sent to OnTakeOffAnimCallbacks.
        /// </summary>
        void EnterSimIntoUFOAndTakeOff(Sim actor)
        {
            PlayGetInFXOnActor(actor);
            actor.FadeOut(true, false, kTeleportSimFadeTime);
            actor.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
            actor.ParentToSlot(this, DriverSlot);
            mPassengers.Add(actor);

            mSMC = StateMachineClient.Acquire(actor, "carUFO", unchecked((AnimationPriority)(-2)));

            mSMC.SetActor("x", actor);
            mSMC.SetActor("UFO", this);
            mSMC.EnterState("x", "Enter");
            mSMC.AddOneShotScriptEventHandler(100, new SacsEventHandler(OnTakeOffAnimCallbacks));
            mSMC.AddOneShotScriptEventHandler(102, new SacsEventHandler(OnTakeOffAnimCallbacks));

            mSMC.RequestState("x", "Sit");
            mSMC.RequestState("x", "Exit Take Off");
        }

        /// <summary>
        /// Reads the driver from the driver slot. Event 100 hides the UFO, the driver, the plumb
        /// bob and the occupants' map tags as the UFO leaves. Event 102 fades the driver back in,
        /// and 101 is ignored.
        /// </summary>
        public void OnTakeOffAnimCallbacks(StateMachineClient sender, IEvent evt)
        {
            Sim actor = GetContainedObject(DriverSlot) as Sim;
            switch (evt.EventId)
            {
                case 100:
                    FadeOut();
                    if (actor != null)
                    {
                        if (actor.IsActiveSim)
                        {
                            PlumbBob.HidePlumbBob();
                        }
                        actor.FadeOut(false, false, 0);
                    }
                    HideMapTagForAllOccupants(true);
                    break;
                case 102:
                    if (actor != null)
                    {
                        actor.FadeIn();
                    }
                    break;
                case 101:
                    break;
            }
        }

        /// <summary>
        /// sims[0] is the driver, and mSMC is reacquired on them if it was cleared. Returns false
        /// only when no road spot near refPos fits the UFO, leaving everything untouched so the
        /// caller can retry.
        /// </summary>
        private bool TryLandUFOAndExitSims(Sim[] sims, Vector3 refPos, bool forceCameraLerp)
        {
            Sim driver = sims[0];
            if (mSMC == null)
            {
                mSMC = StateMachineClient.Acquire(driver, "carUFO", unchecked((AnimationPriority)(-2)));
                mSMC.SetActor("x", driver);
                mSMC.SetActor("UFO", this);
            }

            Vector3 roadPos = Vector3.Zero;
            Quaternion roadRot = Quaternion.Identity;
            if (!World.FindPlaceOnRoad(Proxy, refPos, 0, ref roadPos, ref roadRot))
            {
                return false;
            }

            SetPosition(roadPos);
            Matrix44 rot = roadRot.ToMatrix();
            Vector3 refDir = rot.at.V3;
            SetForward(refDir);

            // The camera moves when forced, as in abductions, or when the driver is being
            // followed.
            if (forceCameraLerp || Camera.sCameraFollow.IsSimBeingFollowed(driver))
            {
                Camera.FocusOnGivenPosition(roadPos, kLandLerpParams, true);
            }

            mSMC.EnterState("x", "Enter");
            // Event 101 of Exit Land shows the driver and the UFO again in OnLandAnimCallbacks.
            mSMC.AddOneShotScriptEventHandler(101, new SacsEventHandler(OnLandAnimCallbacks));
            mSMC.RequestState("x", "Exit Land");

            ExitUFO(sims);

            return true;
        }


        /// <summary>
        /// Shows the driver and the plumb bob again, fades the UFO in and restores the map tags
        /// hidden at take-off.
        /// </summary>
        public void OnLandAnimCallbacks(StateMachineClient sender, IEvent evt)
        {
            Sim actor = GetContainedObject(DriverSlot) as Sim;
            if (actor != null)
            {
                if (actor.IsActiveSim)
                {
                    PlumbBob.ShowPlumbBob();
                }
                actor.FadeIn(false, 0);
                actor.SetHiddenFlags(HiddenFlags.None);
            }
            FadeIn();
            HideMapTagForAllOccupants(false);
        }

        /// <summary>
        /// Gets one sidewalk spot per Sim, computed from the driver, and unloads each Sim in turn.
        /// Only the driver fades out first.
        /// </summary>
        private void ExitUFO(Sim[] sims)
        {
            int numPeshes = sims.Length;
            if (numPeshes > 0)
            {
                Matrix44[] exitSpots;
                GetSidewalkPositions(sims[0], numPeshes, out exitSpots);

                for (int i = 0; i < numPeshes; ++i)
                {
                    ExitUFO(sims[i], exitSpots[i], (i == 0));
                }
            }
        }

        /// <summary>
        /// Searches from the sidewalk spot for a valid get-out place clear of other Sims. The found
        /// position and facing replace the random direction.
        /// </summary>
        private void ExitUFO(Sim sim, Matrix44 getOutMatrix, bool fadeOut)
        {
            Vector3 pos = getOutMatrix.pos.V3;
            Vector3 dir = RandomUtil.GetRandomDirXZ();

            World.FindGoodLocationParams fglp = new World.FindGoodLocationParams(pos);
            fglp.PlacementCheckFunc = new ValidatePlacementDelegate(IsValidGetOutPosition);
            fglp.BooleanConstraints |= FindGoodLocationBooleans.UseEdgeAlignedPlacementMode |
                FindGoodLocationBooleans.MustAvoidSims | FindGoodLocationBooleans.UseFullObjectFootprint;
            GlobalFunctions.FindGoodLocationOnWorld(sim, fglp, out pos, out dir);

            if (fadeOut)
            {
                sim.FadeOut(true);
            }

            // Removed from mPassengers before being unparented, so the UFO no longer counts this
            // Sim.
            mPassengers.Remove(sim);
            sim.UnParent();
            sim.SetPosition(pos);
            sim.SetForward(dir);
            sim.StartDefaultPose();

            PlayGetOutFXOnActor(sim);
            sim.FadeIn(false, kTeleportSimFadeTime);
        }

        /// <summary>
        /// Used when landing keeps failing. Each Sim is unparented, dropped from mPassengers if
        /// present and put somewhere safe; the UFO itself is not moved.
        /// </summary>
        private void ForceExitUFODueToLandingFailure(Sim[] sims)
        {
            int numPeshes = sims.Length;
            if (numPeshes > 0)
            {
                for (int i = 0; i < numPeshes; ++i)
                {
                    Sim sim = sims[i];
                    sim.UnParent();
                    if (mPassengers.Contains(sim))
                    {
                        mPassengers.Remove(sim);
                    }
                    sim.AttemptToPutInSafeLocation(true);
                }
            }
        }
        
        /// <summary>
        /// If the driver's home differs from the owner lot, ownership moves there before parking.
        /// Callers pass Actor.LotHome, so the UFO ends up parked at, and owned by, the driver's
        /// home.
        /// </summary>
        void ParkUFO(Lot targetlot, Sim driver)
        {

            if (mOwnerLot != driver.LotHome)
            {
                SetOwnerLot(driver.LotHome);
            }

            Park(targetlot, driver);
        }

        void UpgradeEnterAnimCallback(Sim actor)
        {
            actor.FadeIn(false, 0.2f);
        }

        /// <summary>
        /// Hides the actor fully after the upgrade's exit animation, until
        /// UpgradePostExitAnimFadeIn places them.
        /// </summary>
        void UpgradeExitAnimCallback(Sim actor)
        {
            actor.FadeOut(false, false, 0.2f);
            actor.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
        }

        void UpgradePostExitAnimFadeIn(Sim actor)
        {
            actor.UnParent();

            World.FindGoodLocationParams fglp = new World.FindGoodLocationParams(Position);
            Vector3 pos;
            Vector3 dir;
            if (GlobalFunctions.FindGoodLocation(actor, fglp, out pos, out dir))
            {
                actor.SetPosition(pos);
                actor.SetForward(dir);
                actor.StartDefaultPose();
                PlayGetOutFXOnActor(actor);
                actor.FadeIn(true, kTeleportSimFadeTime);
            }
            else
            {
                actor.AttemptToPutInSafeLocation(false);
                actor.FadeIn(true, 0.2f);
            }
        }

        public void DisposeRoutingStateMachine()
        {
            if (mRoutingSMC != null)
            {
                mRoutingSMC.SetActor("x", null);
                mRoutingSMC.SetActor("UFO", null);
                mRoutingSMC.Dispose();
                mRoutingSMC = null;
            }
        }

        /// <summary>
        /// Take-off during a normal route. If no routing machine exists yet, it forces animation
        /// and plays the same take-off states as interaction flights on a new mRoutingSMC. Calls
        /// made while one exists do nothing.
        /// </summary>
        public void PlayTakeOffForRouteActionCallback(Sim actor)
        {
            if(mRoutingSMC == null)
            {
                Animation.ForceAnimation(actor.ObjectId, true);
                Animation.ForceAnimation(ObjectId, true);

                mRoutingSMC = StateMachineClient.Acquire(ObjectId, "carUFO");
                mRoutingSMC.SetActor("x", actor);
                mRoutingSMC.SetActor("UFO", this);
                mRoutingSMC.EnterState("x", "Enter");
                mRoutingSMC.AddOneShotScriptEventHandler(100, new SacsEventHandler(OnTakeOffAnimCallbacks));
                mRoutingSMC.AddOneShotScriptEventHandler(102, new SacsEventHandler(OnTakeOffAnimCallbacks));

                mRoutingSMC.RequestState("x", "Sit");
                mRoutingSMC.RequestState("x", "Exit Take Off");
            }
        }

        /// <summary>
        /// Expects mRoutingSMC from PlayTakeOffForRouteActionCallback. It requests the landing,
        /// restores normal animation and drops the routing machine.
        /// </summary>
        public void PlayLandingForRouteActionCallback(Sim actor)
        {
            mRoutingSMC.EnterState("x", "Enter");
            mRoutingSMC.AddOneShotScriptEventHandler(101, new SacsEventHandler(OnLandAnimCallbacks));
            mRoutingSMC.RequestState("x", "Exit Land");
            
            Animation.ForceAnimation(actor.ObjectId, false);
            Animation.ForceAnimation(ObjectId, false);

            DisposeRoutingStateMachine();
        }

        /// <summary>
        /// Creates the spotlight on first use, attached to the dish, and starts it.
        /// </summary>
        void StartSpotlightFX()
        {
            if (mSpotlightFX == null)
            {
                mSpotlightFX = VisualEffect.Create(kSpotlightFXName);
                mSpotlightFX.ParentTo(this, Slot.SatelliteDish);
            }
            mSpotlightFX.Start();
        }

        /// <summary>
        /// Passing false for dispose only stops the effect, so StartSpotlightFX can restart the
        /// same one.
        /// </summary>
        void StopSpotlightFX(bool dispose)
        {
            if (mSpotlightFX != null)
            {
                mSpotlightFX.Stop(VisualEffect.TransitionType.SoftTransition);
                if (dispose)
                {
                    mSpotlightFX.Dispose();
                    mSpotlightFX = null;
                }
            }
        }

        void StartSpinningFX()
        {
            if (mSpinningFX == null)
            {
                mSpinningFX = VisualEffect.Create(kSpinningFXName);
                mSpinningFX.ParentTo(this, Slot.SatelliteDish);
            }
            mSpinningFX.Start();
        }

        void StopSpinningFX(bool dispose)
        {
            if (mSpinningFX != null)
            {
                mSpinningFX.Stop();
                if (dispose)
                {
                    mSpinningFX.Dispose();
                    mSpinningFX = null;
                }
            }
        }

        /// <summary>
        /// Moves the UFO to a new random spot on the lot between a warp out and a warp in. The
        /// spotlight is stopped but kept, because WarpIn restarts it.
        /// </summary>
        void WarpToRandomLocation(Lot lot)
        {
            StopSpotlightFX(false);
            WarpOut();

            // If no spot fits, the UFO warps back in where it was.
            if (TryPlaceInvasionJigAtRandomSpot(lot, false))
            {
                Vector3 invadeLotPos = mInvasionJig.Position;

                float invadeLotTerrainHeight =
                    World.GetTerrainHeight(invadeLotPos.x, invadeLotPos.z);

                invadeLotTerrainHeight += kInvadeLotUFOHeight;
                invadeLotPos.y = invadeLotTerrainHeight;

                SetPosition(invadeLotPos);
                SetForward(mInvasionJig.ForwardVector);
            }

            // Waits the warp fade time, converted from sim minutes to ticks, so the fade-out
            // finishes before the warp in.
            Simulator.Sleep((uint)SimClock.ConvertToTicks(kTeleportUFOFadeTime, TimeUnit.Minutes));

            WarpIn();
        }

        /// <summary>
        /// Fires the warp effect, hides the driver's map tag and plumb bob, fades the driver and
        /// the UFO over kTeleportUFOFadeTime and hides the driver. Expects a Sim in the driver
        /// slot.
        /// </summary>
        void WarpOut()
        {
            VisualEffect.FireOneShotEffect(kTeleportUFOFXName, this, Slot.SatelliteDish, VisualEffect.TransitionType.HardTransition);

            Sim actor = GetContainedObject(DriverSlot) as Sim;
            HideMapTag(actor, true);
            if (actor.IsActiveSim)
            {
                PlumbBob.HidePlumbBob();
            }

            actor.FadeOut(false, false, kTeleportUFOFadeTime);
            FadeOut(true, false, kTeleportUFOFadeTime);

            actor.SetHiddenFlags(unchecked((HiddenFlags)(-1)));

            if (actor.IsActiveSim)
            {
                PlumbBob.HidePlumbBob();
            }
        }

        /// <summary>
        /// Fires the warp effect at the dish, shows the plumb bob, starts the spotlight, fades the
        /// UFO and driver in, unhides both and restores the map tag. Expects a Sim in the driver
        /// slot.
        /// </summary>
        void WarpIn()
        {
            VisualEffect ve = VisualEffect.Create(kTeleportUFOFXName);
            Vector3 pos = this.GetPositionOfSlot(Slot.SatelliteDish);
            ve.SetPosAndOrient(pos, ForwardVector, UpVector);
            ve.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);

            Sim actor = GetContainedObject(DriverSlot) as Sim;
            if (actor.IsActiveSim)
            {
                PlumbBob.ShowPlumbBob();
            }

            StartSpotlightFX();

            FadeIn(false, kTeleportUFOFadeTime);
            actor.FadeIn(true, kTeleportUFOFadeTime);

            SetHiddenFlags(HiddenFlags.None);
            actor.SetHiddenFlags(HiddenFlags.None);

            HideMapTag(actor, false);
        }

        /// <summary>
        /// Returns false if the jig cannot be created. It stays out of the world until
        /// TryPlaceInvasionJigAtRandomSpot places it.
        /// </summary>
        bool CreateInvasionJig()
        {
            mInvasionJig = GlobalFunctions.CreateObjectOutOfWorld("vehicleUFO_invasion_jig", ProductVersion.EP8) as InvasionJig;
            if (mInvasionJig == null)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Takes a random position on good, unoccupied terrain of the lot, then searches near it
        /// for an outdoor spot that fits the jig. Returns false if either step finds nothing.
        /// </summary>
        bool TryPlaceInvasionJigAtRandomSpot(Lot lot, bool testOnly)
        {
            Lot targetLot = lot;
            bool onlyGoodTerrain = true;
            bool onlyUnoccupiedSquares = true;
            int allowedNoise = 255;

            sbyte[] testType = new sbyte[1];

            Vector3 targetPos;
            targetPos = targetLot.GetRandomPosition(onlyGoodTerrain, onlyUnoccupiedSquares, (TerrainType)allowedNoise, testType);

            if (targetPos == Vector3.Invalid)
            {
                return false;
            }

            Vector3 refDir = RandomUtil.GetRandomDirXZ();

            FindGoodLocationBooleans flags = FindGoodLocationBooleans.AllowGoingOutOfBounds
                                                    | FindGoodLocationBooleans.IgnoreRoomEnclosureTest;

            // Outdoor spots only, in any room, with facing snapped to squares and allowed to leave
            // the lot bounds.
            World.FindGoodLocationParams fglp = new World.FindGoodLocationParams(targetPos, flags);
            fglp.RequiredRoomID = -1;
            fglp.PlacementCheckFunc = new ValidatePlacementDelegate(GlobalFunctions.IsOutside);
            fglp.FacingMask = World.FacingMaskForSquares;
            
            if (!World.FindGoodLocation(mInvasionJig.ObjectId, fglp, out targetPos, out refDir))
            {
                return false;
            }

            // With testOnly, the fit is checked without moving the jig, as
            // GetInvadableCommunityLots needs. Otherwise the jig moves there and, the first time,
            // is added to the world at zero opacity.
            if (!testOnly)
            {
                mInvasionJig.SetPosition(targetPos);
                mInvasionJig.SetForward(refDir);

                if (!mInvasionJig.InWorld)
                {
                    mInvasionJig.SetOpacity(0f, 0);
                    mInvasionJig.AddToWorld();
                }
            }

            return true;
        }

        public void CleanupInvasionJig()
        {
            if (mInvasionJig != null)
            {
                mInvasionJig.Destroy();
                mInvasionJig = null;
            }
        }

        /// <summary>
        /// Applies HideMapTag to every Sim in Occupants.
        /// </summary>
        public void HideMapTagForAllOccupants(bool hide)
        {
            foreach(Sim s in Occupants)
            {
                HideMapTag(s, hide);
            }
        }

        /// <summary>
        /// Toggles only selected-Sim map tags; Sims without a map tag manager are skipped.
        /// </summary>
        private static void HideMapTag(Sim sim, bool hide)
        {
            if (sim.MapTagManager != null)
            {
                foreach (IMapTag mapTag in sim.MapTagManager.GetCurrentMapTags())
                {
                    if (mapTag.TagType == MapTagType.SelectedSim)
                    {
                        SelectedSimMapTag selectedSimMapTag = mapTag as SelectedSimMapTag;
                        if (selectedSimMapTag != null)
                        {
                            selectedSimMapTag.HideMapTag(hide);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every interaction class here except AbductSimB implements ICountsAsIndoorInteraction, so
        /// flights, invasions and upgrades count as indoors.
        /// </summary>
        public bool IsInteractionConsideredIndoors(InteractionInstance instance)
        {
            return( instance is ICountsAsIndoorInteraction );
        }
    }
}
