/*
 * Runs a bachelor party on top of WildParty by adding topics, social boosts, outfits, dancers and
 * a toast to the standard party flow. When the party starts, the host and co-hosts get the
 * "Bachelor Party" topic and the raised romance effectivenesses. Guests get them on arrival and
 * lose them, along with any party outfit, when they go home, are deleted, or at cleanup. The toast
 * chain works in this order: an accepted request forces MakeToast, which forces ListenToToast on
 * the other participants, waits, gives the speech, ends the listeners and then forces the
 * fizzy-nectar social on the toasted sim. Static lookups by lot let dancer code ask how many
 * dancers to send and register them, using mDancerSituation and the two requested flags as shared
 * state. A nested phone call suggests the party to a sim and, on a button press, queues that sim's
 * throw-party phone call.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using ActiveTopic=Sims3.Gameplay.Socializing.ActiveTopic;
using Queries=Sims3.Gameplay.Queries;
using Math=System.Math;

namespace Sims3.Gameplay.Situations
{
    public class BachelorParty : WildParty
    {
        
        /// <summary>
        /// A call from mActor to mTarget. Answering only shows a notification, and its button
        /// queues the throw-party interaction on mTarget's phone.
        /// </summary>
        public class PhoneCallSuggestBachelorParty : PhoneCall
        {

            public override PhoneCall.AnswerType GetAnswerType()
            {
                return PhoneCall.AnswerType.Chat;
            }

            public override Sim TargetSim
            {
                get
                {
                    return mTarget;
                }
            }

            /// <summary>
            /// The parameterless constructor leaves mActor and mTarget null; only the two-argument
            /// constructor sets them.
            /// </summary>
            private PhoneCallSuggestBachelorParty()
            {
            }

            public PhoneCallSuggestBachelorParty(Sim target, SimDescription actor)
            {
                mActor = actor;
                mTarget = target;
            }

            /// <summary>
            /// Nothing is shown unless the target is selectable. The portrait uses the actor's live
            /// sim when one exists and otherwise a medium thumbnail of the description, so an actor
            /// who is not instantiated still gets a picture.
            /// </summary>
            protected override void OnAnswered()
            {
                if (mTarget.IsSelectable)
                {
                    StyledNotification.Format format = new StyledNotification.Format(BachelorParty.LocalizeString(mTarget.IsFemale, "SuggestPartyTns", new object[]
                    {
                        mTarget, 
                        mActor
                    }), StyledNotification.NotificationStyle.kSimTalking);
                    Sim createdSim = mActor.CreatedSim;
                    if (createdSim != null)
                    {
                        format.mObject1 = createdSim.ObjectId;
                    }
                    else
                    {
                        format.mObject1Key = mActor.GetThumbnailKey(ThumbnailSize.Medium, 0);
                    }
                    format.mButtonText = BachelorParty.LocalizeString(mTarget.IsFemale, "SuggestPartyTnsButton", new object[0]);
                    format.mButtonPressed = new StyledNotification.ButtonPressed(OnThrowBachelorParty);
                    // The notification closes once the button has fired OnThrowBachelorParty.
                    format.mCloseOnCallback = true;
                    StyledNotification.Show(format);
                }
            }

            /// <summary>
            /// Party status is checked again at button time, because the sim may have joined or
            /// hosted a party after the call was answered. If that check fails or the inventory
            /// holds no phone, the press does nothing.
            /// </summary>
            private void OnThrowBachelorParty()
            {
                if (!Party.IsGuestOrHostAtAParty(mTarget))
                {
                    IPhone phone = mTarget.Inventory.Find<IPhone>();
                    if (phone != null)
                    {
                        InteractionDefinition singleton = phone.GetCallThrowPartySingleton();
                        // The call is queued at user-directed priority, as if the player had
                        // picked the phone interaction.
                        InteractionInstance interaction = singleton.CreateInstance(phone, mTarget, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
                        mTarget.InteractionQueue.AddNextIfPossible(interaction);
                    }
                }
            }

            private SimDescription mActor;

            private Sim mTarget;
        }

        /// <summary>
        /// The toast given at the party. Actor is the sim giving the toast; Target is the sim being
        /// toasted, who appears in the speech balloon and is sprayed at the end.
        /// </summary>
        private sealed class MakeToast : Interaction<Sim, Sim>
        {

            /// <summary>
            /// Length of the DoTimedLoop that lets the forced listeners route into place before the
            /// speech begins.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0+  Description:  The time, in Sim minutes, to wait before starting the speech")]
            private static float kTimeToWaitBeforeSpeech = 8f;

            /// <summary>
            /// Only sims within this radius of the toaster count toward the left/right tally that
            /// decides which way to turn.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0+  Description:  The distance, in meters, that Sims consider when couting Sims for the purpose of determining which way to face")]
            private static float kVisionConeRadius = 6f;

            public static readonly InteractionDefinition Singleton = new MakeToast.Definition();

            /// <summary>
            /// Filled by the ListenToToast start callback and trimmed by its failure callback, so
            /// it ends up holding the listeners whose interaction actually started.
            /// </summary>
            private List<Sim> mListeners;

            private void OnListenToToastStarted(Sim actor, float x)
            {
                mListeners.Add(actor);
            }

            private void OnListenToToastFailed(Sim actor, float x)
            {
                mListeners.Remove(actor);
            }

            protected override bool Run()
            {
                BachelorParty party = this.Actor.GetSituationOfType<BachelorParty>();
                if (party == null)
                {
                    return false;
                }
                // The flag is set before anything can fail, so CanAskToMakeAToast refuses further
                // requests even if this toast is later cut short.
                party.mHasToastBeenMade = true;
                int leftCount = 0;
                int rightCount = 0;
                // Heading of the toaster in the horizontal XZ plane, in radians.
                float facingAngle = (float)Math.Atan2((double)this.Actor.ForwardVector.z, (double)this.Actor.ForwardVector.x);
                foreach (Sim sim in Sims3.Gameplay.Queries.GetObjects<Sim>(this.Actor.Position, BachelorParty.MakeToast.kVisionConeRadius))
                {
                    // Only sims other than the toaster and the toasted sim, in the same room and
                    // on the same level, are counted.
                    if (this.Actor != sim && this.Target != sim && Lot.AreInSameRoom(this.Actor, sim))
                    {
                        if (this.Actor.Level == sim.Level)
                        {
                            Vector3 direction = (sim.Position - this.Actor.Position).Normalize();
                            // The sign of the bearing minus the heading picks the side. For
                            // example, with heading 0 (facing +x), a sim straight along +z gives
                            // atan2(1,0)=π/2, which is positive and goes to rightCount.
                            float angle = (float)Math.Atan2((double)direction.z, (double)direction.x) - facingAngle;
                            if (angle < 0f)
                            {
                                leftCount++;
                            }
                            else
                            {
                                rightCount++;
                            }
                        }
                    }
                }
                // A quarter turn of π/2 radians, negated when leftCount is larger. A tie,
                // including no sims nearby, keeps the positive turn.
                float turnAngle = 1.57079637f;
                if (leftCount > rightCount)
                {
                    turnAngle *= -1f;
                }
                Quaternion quaternion = Quaternion.MakeFromEulerAngles(0f, turnAngle, 0f);
                // The forward vector is rotated about the vertical axis by turnAngle, and the
                // toaster turns to face the resulting point.
                this.Actor.RouteTurnToFace(this.Actor.Position + quaternion.ToMatrix().TransformVector(this.Actor.ForwardVector));
                base.EnterStateMachine("social_callOver", "Enter", "x");
                base.AnimateSim("Exit");
                this.mListeners = new List<Sim>();
                // Every participant except the toaster is forced into ListenToToast aimed at the
                // toaster, and that includes the toasted sim. mListeners is reset just before so
                // that only this toast's callbacks fill it.
                foreach (Sim participant in party.AllParticipants())
                {
                    if (participant != this.Actor)
                    {
                        party.ForceSituationSpecificInteraction(this.Actor, participant, BachelorParty.ListenToToast.Singleton, new Callback(this.OnListenToToastStarted), null, new Callback(this.OnListenToToastFailed));
                    }
                }
                // If the wait is interrupted the speech never happens, yet mHasToastBeenMade stays
                // true.
                if (!base.DoTimedLoop(BachelorParty.MakeToast.kTimeToWaitBeforeSpeech))
                {
                    return false;
                }
                // Exit reasons left over from the waiting loop are cleared before the speech
                // section begins.
                this.Actor.ClearExitReasons();
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // The speech balloon pairs the toasted sim's thumbnail with the low icon of the
                // "Bachelor Party" balloon data.
                ThoughtBalloonManager.DoubleBalloonData doubleBalloonData = new ThoughtBalloonManager.DoubleBalloonData(this.Target.GetThoughtBalloonThumbnailKey(), ThoughtBalloonManager.GetBalloonData("Bachelor Party", this.Actor).LowIcon);
                doubleBalloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                doubleBalloonData.Duration = ThoughtBalloonDuration.Short;
                this.Actor.ThoughtBalloonManager.ShowBalloon(doubleBalloonData);
                this.Actor.PlaySoloAnimation("a_bachelorParty_makeAToast_x", true, ProductVersion.EP8);
                // Only listeners still in ListenToToast get Finished. Sims that have already moved
                // on to something else are left alone.
                foreach (Sim listener in this.mListeners)
                {
                    if (listener.CurrentInteraction is BachelorParty.ListenToToast)
                    {
                        listener.AddExitReason(ExitReason.Finished);
                    }
                }
                base.EndCommodityUpdates(true);
                base.StandardExit();
                // After the speech, the toaster sprays the toasted sim through the social itself,
                // which uses the interaction's priority level and cancel setting.
                Sim.ForceSocial(this.Actor, this.Target, "Spray Fizzy Nectar", base.GetPriority().Level, base.CancellableByPlayer, true, true);
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, BachelorParty.MakeToast>
            {

                /// <summary>
                /// Always passes; the interaction is reached only by forcing it from
                /// OnAskToMakeAToastAccepted.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Listening to a toast. Actor is the listener and Target is the sim giving the toast.
        /// </summary>
        private sealed class ListenToToast : Interaction<Sim, Sim>
        {

            /// <summary>
            /// The lower bound of the ring around the toaster that listeners route into.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0+  Description:  The minimum radial distance to route")]
            private static float kDistanceMinimum = 3f;

            /// <summary>
            /// The upper bound of that ring, so listeners end up between 3 and 8 m away by default.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0+  Description:  The maximum radial distance to route")]
            private static float kDistanceMaximum = 8f;

            /// <summary>
            /// Each reaction is picked at random from this list.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  ReactionTypes[]  Description:  Reaction to play during the toast")]
            private static ReactionTypes[] kReactions = new ReactionTypes[]
            {
                ReactionTypes.Cheer,
                ReactionTypes.PumpFist
            };

            /// <summary>
            /// Chance checked on every Update pass once the speech has begun, so a listener usually
            /// reacts repeatedly.
            /// </summary>
            [Tunable]
            [TunableComment("Range:  0+  Description:  The chance that the Sim will react")]
            private static float kReactionChance = 0.9f;

            public static readonly InteractionDefinition Singleton = new ListenToToast.Definition();

            protected override bool Run()
            {
                // The listener gives up unless the toaster is currently running MakeToast.
                MakeToast makeToast = this.Target.CurrentInteraction as MakeToast;
                if (makeToast == null)
                {
                    return false;
                }
                // The toasted sim stays where it is; every other listener must route into the ring
                // and then face the toaster, or the interaction fails.
                if (this.Actor != makeToast.Target)
                {
                    if (!this.Actor.RouteToObjectRadialRange(this.Target, BachelorParty.ListenToToast.kDistanceMinimum, BachelorParty.ListenToToast.kDistanceMaximum))
                    {
                        return false;
                    }
                    this.Actor.RouteTurnToFace(this.Target.Position);
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                // The loop runs Update until an exit reason arrives, normally the Finished that
                // MakeToast adds after the speech.
                bool succeeded = base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.Update), base.mCurrentStateMachine);
                base.EndCommodityUpdates(succeeded);
                base.StandardExit();
                return succeeded;
            }

            /// <summary>
            /// If the toaster has left MakeToast, the listener exits with FailedToStart. Reactions
            /// wait until the toaster's StandardEntry, which happens only after its waiting period.
            /// </summary>
            private void Update(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                MakeToast makeToast = this.Target.CurrentInteraction as MakeToast;
                if (makeToast == null)
                {
                    this.Actor.AddExitReason(ExitReason.FailedToStart);
                    return;
                }
                if (makeToast.StandardEntryCalled && RandomUtil.RandomChance01(BachelorParty.ListenToToast.kReactionChance))
                {
                    ReactionTypes reaction = RandomUtil.GetRandomObjectFromList<ReactionTypes>(BachelorParty.ListenToToast.kReactions);
                    this.Actor.PlayReaction(reaction, ReactionSpeed.ImmediateWithoutOverlay);
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, ListenToToast>
            {

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Lets the player start the fizzy-nectar spray directly, by forcing the "Spray Fizzy
        /// Nectar" social.
        /// </summary>
        public class SprayWithFizzyNectar : Interaction<Sim, Sim>
        {

            public SprayWithFizzyNectar()
            {
            }

            protected override bool Run()
            {
                // MustRun is passed through, unlike the forced call at the end of MakeToast, which
                // always passes true.
                return Sim.ForceSocial(base.Actor, base.Target, "Spray Fizzy Nectar", base.GetPriority().Level, base.CancellableByPlayer, true, base.MustRun);
            }

            public static readonly InteractionDefinition Singleton = new SprayWithFizzyNectar.Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, SprayWithFizzyNectar>
            {

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:SprayFizzyNectar", new object[]
                    {
                        actor, 
                        target
                    });
                }

                /// <summary>
                /// Both sims must hold the "Bachelor Party" topic and the target must not already
                /// be CoveredInNectar. Only then does the social's own check run, and that check
                /// may fill the greyed-out tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !target.BuffManager.HasElement(BuffNames.CoveredInNectar) && (a.SocialComponent.HasActiveTopic("Bachelor Party") && target.SocialComponent.HasActiveTopic("Bachelor Party")) && IUtil.IsPass(SocialInteractionA.Definition.CanSocializeWith("Spray Fizzy Nectar", a, target, isAutonomous, ref greyedOutTooltipCallback));
                }
            }
        }

        [Tunable]
        [TunableComment("Bachelor Party parameters")]
        public static PartyParams kPartyParams = new PartyParams();

        /// <summary>
        /// Applied when caller and target genders differ. For example, a base weight of 10 becomes
        /// 10×0.05=0.5.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The weight multiplier applied to candidate callers of different gender")]
        private static float kCallSuggestPartyGenderMultiplier = 0.05f;

        /// <summary>
        /// Participant count at which GetNumberOfDancersRequested asks for one dancer.
        /// </summary>
        [TunableComment("Range:  0+  Description:  The number of people necessary for a dancer to show up")]
        [Tunable]
        private static int kNumberOfPeopleRequiredForDancer = 5;

        /// <summary>
        /// Participant count at which it asks for two dancers, provided no extra dancer has been
        /// created yet.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The number of people necessary for an exta dancer to show up")]
        private static int kNumberOfPeopleRequiredForExtraDancer = 6;

        /// <summary>
        /// Minutes since the party's StartTime before any dancer is requested.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  How long, in Sim minutes, before a dancer can show up")]
        private static float kAmountOfTimeRequiredBeforeDancer = 60f;

        /// <summary>
        /// GetClothingStyle draws from these on every call.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  OutfitCategories[]  Description:  Outfit categories that are appropriate for bachelor parties")]
        private static OutfitCategories[] kAvailableOutfitCategories = new OutfitCategories[]
        {
            OutfitCategories.Everyday,
            OutfitCategories.Formalwear,
            OutfitCategories.Swimwear
        };

        /// <summary>
        /// A guest's liking toward the host must be at least this for the special outfit to be
        /// considered.
        /// </summary>
        [TunableComment("Range:  0+  Description:  The minimum LTR liking with the host to be able to switch into a special outfit")]
        [Tunable]
        private static float kSpecialOutfitLtrMinimum = 0f;

        [Tunable]
        [TunableComment("Range:  0 - 1  Description:  The chance that a guest will switch into a special party uniform")]
        private static float kSpecialOutfitChance = 0.8f;

        /// <summary>
        /// The constructor fills each gender's outfit pool with indexes 0 to this count minus 1,
        /// and outfit names use the index plus 1.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The number of available special outfits")]
        private static int kSpecialOutfitCount = 1;

        /// <summary>
        /// Upper bound passed to the random number used in the underwear outfit name.
        /// </summary>
        [TunableComment("Range:  0+  Description:  The number of available underwear outfits")]
        [Tunable]
        private static int kUnderwearOutfitCount = 1;

        [Tunable]
        [TunableComment("Range:  SocialEffectiveness[] Description:  Effectivenesses improved by bachelor parties")]
        private static SocialManager.SocialEffectiveness[] kIncreasedEffectivenesses = new SocialManager.SocialEffectiveness[]
        {
            SocialManager.SocialEffectiveness.AcceptingOfRomance,
            SocialManager.SocialEffectiveness.Romance
        };

        [Tunable]
        [TunableComment("Range:  FavorityMusicType[]  Description:  Allowed stations Sims can autonomously listen to")]
        private static FavoriteMusicType[] kAllowedMusicTypes = new FavoriteMusicType[]
        {
            FavoriteMusicType.Club,
            FavoriteMusicType.RB,
            FavoriteMusicType.HipHop,
            FavoriteMusicType.Pop
        };

        /// <summary>
        /// Chance at mood value MoodManager.kMoodMinValue in OnSprayedWithFizzyNectar.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 1  Description:  Chance of spinning into underwear after being sprayed at min mood level")]
        private static float kChanceOfSpinningIntoUnderwearMin = 0f;

        /// <summary>
        /// Chance at mood value MoodManager.kMoodSuperBarEnd.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 1  Description:  Chance of spinning into underwear after being sprayed at max mood level")]
        private static float kChanceOfSpinningIntoUnderwearMax = 1f;

        /// <summary>
        /// Jealousy at or below this level is ruled out for observers who are not the actor's
        /// partner.
        /// </summary>
        [TunableComment("Range:  JealousyLevel  Description:  The maximum jealousy level below which Sims will not react negatively to cheating Sims")]
        [Tunable]
        private static JealousyLevel kMaximumAllowedJealousyLevel = JealousyLevel.Medium;

        /// <summary>
        /// Name tagging the party outfit; RemoveBachelorPartyEffects uses it to tell this outfit
        /// apart from the underwear.
        /// </summary>
        private const string kSpecialOutfitName = "Bachelor Party Outfit";

        private const string kUnderwearOutfitName = "Bachelor Party Underwear";

        private const string kLocalizationKey = "Gameplay/Situations/BachelorParty";

        /// <summary>
        /// Set by the first CreateDancerServiceSituation call; later dancers become helpers of it.
        /// </summary>
        private DancerServiceSituation mDancerSituation;

        /// <summary>
        /// Set by every dancer creation; it stops GetNumberOfDancersRequested from asking for the
        /// first dancer again.
        /// </summary>
        private bool mIsDancerRequested;

        /// <summary>
        /// Set once a second dancer is created; it stops requests for the extra dancer.
        /// </summary>
        private bool mIsExtraDancerRequested;

        private bool mHasToastBeenMade;

        /// <summary>
        /// Outfit indexes not yet handed out to male guests. Each guest takes one and removes it,
        /// so no two guests of a gender share an outfit.
        /// </summary>
        private List<int> mSpecialOutfitMales = new List<int>();

        private List<int> mSpecialOutfitFemales = new List<int>();

        public override PartyParams GetParams()
        {
            return kPartyParams;
        }

        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Situations/BachelorParty:" + name, parameters);
        }

        public DancerServiceSituation DancerServiceSituation
        {
            get
            {
                return this.mDancerSituation;
            }
        }

        public bool HasToastBeenMade
        {
            get
            {
                return this.mHasToastBeenMade;
            }
        }

        public override Party.PartyType TypeOfParty
        {
            get
            {
                return Party.PartyType.BachelorParty;
            }
        }

        private BachelorParty()
        {
        }

        /// <summary>
        /// With the default kSpecialOutfitCount of 1, each pool starts as [0].
        /// </summary>
        public BachelorParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime) : base(lot, host, guests, clothingStyle, startTime)
        {
            for (int i = 0; i < kSpecialOutfitCount; i++)
            {
                this.mSpecialOutfitMales.Add(i);
                this.mSpecialOutfitFemales.Add(i);
            }
        }

        /// <summary>
        /// Applied to each host and guest, and undone by RemoveBachelorPartyEffects.
        /// </summary>
        private void AddBachelorPartyEffects(Sim sim)
        {
            ActiveTopic.AddToSim(sim, "Bachelor Party");
            AddIncreasedEffectivenesses(sim);
        }

        /// <summary>
        /// If the sim is wearing the underwear outfit, it switches out of that and the party outfit
        /// is dropped from the description. Otherwise it switches out of the party outfit and the
        /// underwear is dropped. Either way the switch goes to Everyday.
        /// </summary>
        private void RemoveBachelorPartyEffects(Sim sim)
        {
            ActiveTopic.RemoveTopicFromSim(sim, "Bachelor Party");
            RemoveIncreasedEffectivenesses(sim);
            string outfitName = kSpecialOutfitName;
            string removedOutfit = kUnderwearOutfitName;
            if (sim.IsWearingSpecialOutfit(kUnderwearOutfitName))
            {
                outfitName = kUnderwearOutfitName;
                removedOutfit = kSpecialOutfitName;
            }
            sim.PushSwitchFromSpecialOutfitInteraction(OutfitCategories.Everyday, outfitName);
            sim.SimDescription.RemoveSpecialOutfit(removedOutfit);
        }

        /// <summary>
        /// Does nothing for a sim with no SocialComponent. The same check guards
        /// RemoveIncreasedEffectivenesses.
        /// </summary>
        private void AddIncreasedEffectivenesses(Sim sim)
        {
            SocialComponent socialComponent = sim.SocialComponent;
            if (socialComponent != null)
            {
                foreach (SocialManager.SocialEffectiveness id in kIncreasedEffectivenesses)
                {
                    socialComponent.AddIncreasedEffectiveness(id);
                }
            }
        }

        private void RemoveIncreasedEffectivenesses(Sim sim)
        {
            SocialComponent socialComponent = sim.SocialComponent;
            if (socialComponent != null)
            {
                foreach (SocialManager.SocialEffectiveness id in kIncreasedEffectivenesses)
                {
                    socialComponent.RemoveIncreasedEffectiveness(id);
                }
            }
        }

        /// <summary>
        /// Effects are added before the base class handles the arrival.
        /// </summary>
        public override void OnGuestHasArrived(Sim sim)
        {
            AddBachelorPartyEffects(sim);
            base.OnGuestHasArrived(sim);
        }

        /// <summary>
        /// Effects are removed before the base class sends the sim home.
        /// </summary>
        public override void OnSimGoingHome(Sim sim)
        {
            RemoveBachelorPartyEffects(sim);
            base.OnSimGoingHome(sim);
        }

        protected override void OnParticipantDeleted(Sim sim)
        {
            RemoveBachelorPartyEffects(sim);
            base.OnParticipantDeleted(sim);
        }

        /// <summary>
        /// The host and co-hosts get their effects here rather than on arrival. If the host's
        /// partner is instanced on the party lot, a selectable partner sees a notification from the
        /// host, and any other partner is sent home.
        /// </summary>
        public override void OnHappening()
        {
            AddBachelorPartyEffects(this.Host);
            foreach (Sim sim in this.OtherHosts)
            {
                AddBachelorPartyEffects(sim);
            }
            ActiveTopic.AddToSim(this.Host, "Host At Bachelor Party");
            if (this.Host.Partner != null)
            {
                Sim createdSim = this.Host.Partner.CreatedSim;
                if (createdSim != null && createdSim.LotCurrent == this.Lot)
                {
                    if (createdSim.IsSelectable)
                    {
                        this.Host.ShowTNSIfSelectable(LocalizeString(createdSim.IsFemale, "FianceTns", new object[]
                        {
                            this.Host, 
                            createdSim
                        }), StyledNotification.NotificationStyle.kSimTalking, new ObjectGuid[]
                        {
                            createdSim.ObjectId
                        });
                    }
                    else
                    {
                        Sim.MakeSimGoHome(createdSim, false);
                    }
                }
            }
            base.OnHappening();
        }

        /// <summary>
        /// Undoes what OnHappening added for the hosts before the base cleanup runs.
        /// </summary>
        protected override void CleanUp()
        {
            RemoveBachelorPartyEffects(this.Host);
            foreach (Sim sim in this.OtherHosts)
            {
                RemoveBachelorPartyEffects(sim);
            }
            ActiveTopic.RemoveTopicFromSim(this.Host, "Host At Bachelor Party");
            base.CleanUp();
        }

        /// <summary>
        /// Uses the first BachelorParty found on the lot and returns null when the lot has none.
        /// </summary>
        public static ServiceSituation CreateDancerServiceSituation(Lot lot, Dancer service, Sim dancer)
        {
            foreach (BachelorParty bachelorParty in Situation.GetSituations<BachelorParty>())
            {
                if (bachelorParty.Lot == lot)
                {
                    return bachelorParty.CreateDancerServiceSituation(service, dancer);
                }
            }
            return null;
        }

        /// <summary>
        /// The first call creates the dancer situation. Each later call sets the extra flag and
        /// adds a helper to that same situation.
        /// </summary>
        public ServiceSituation CreateDancerServiceSituation(Dancer service, Sim dancer)
        {
            this.mIsDancerRequested = true;
            if (this.mDancerSituation == null)
            {
                this.mDancerSituation = DancerServiceSituation.CreateFirstSituation(service, this.Lot, dancer);
                return this.mDancerSituation;
            }
            this.mIsExtraDancerRequested = true;
            return this.mDancerSituation.CreateHelperSituation(dancer);
        }

        /// <summary>
        /// Dancers match the gender of the host's partner; the result is None with no host or no
        /// partner.
        /// </summary>
        public CASAgeGenderFlags GetGenderForDancer()
        {
            if (this.Host != null)
            {
                SimDescription partner = this.Host.Partner;
                if (partner != null)
                {
                    return partner.Gender;
                }
            }
            return CASAgeGenderFlags.None;
        }

        /// <summary>
        /// Returns 0 when no BachelorParty is on the lot.
        /// </summary>
        public static int GetNumberOfDancersRequested(Lot lot)
        {
            foreach (BachelorParty bachelorParty in Situation.GetSituations<BachelorParty>())
            {
                if (bachelorParty.Lot == lot)
                {
                    return bachelorParty.GetNumberOfDancersRequested();
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns false when there is no host or the host has no partner, so no dancer qualifies.
        /// </summary>
        public bool IsDancerAppropriate(SimDescription dancer)
        {
            if (this.Host != null)
            {
                SimDescription partner = this.Host.Partner;
                if (partner != null)
                {
                    return dancer.Gender == partner.Gender;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 until the party has started, the host has a partner and
        /// kAmountOfTimeRequiredBeforeDancer minutes have passed. For example, with 5 participants
        /// and nothing requested it returns 1. After one dancer is created it returns 0 until the
        /// count reaches 6, then 2 until a second creation sets the extra flag.
        /// </summary>
        public int GetNumberOfDancersRequested()
        {
            if (this.Started && this.Host.Partner != null)
            {
                int count = this.AllParticipants().Count;
                float elapsedMinutes = SimClock.ElapsedTime(TimeUnit.Minutes, this.StartTime);
                if (elapsedMinutes >= kAmountOfTimeRequiredBeforeDancer)
                {
                    if (count >= kNumberOfPeopleRequiredForExtraDancer && !this.mIsExtraDancerRequested)
                    {
                        return 2;
                    }
                    if (count >= kNumberOfPeopleRequiredForDancer && !this.mIsDancerRequested)
                    {
                        return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Requires the EP8 pack, an engaged sim and no earlier bachelor party.
        /// </summary>
        public static bool CanHaveBachelorParty(Sim actor)
        {
            return GameUtils.IsInstalled(ProductVersion.EP8) && (actor.IsEngaged && !actor.SimDescription.HadBachelorParty);
        }

        public static bool IsAvailableToHaveBachelorPartySuggested(Sim actor)
        {
            return BachelorParty.CanHaveBachelorParty(actor) && !Party.IsGuestOrHostAtAParty(actor);
        }

        /// <summary>
        /// Starts from the general weight for calls and invites and lowers it only for mixed-gender
        /// pairs.
        /// </summary>
        public static float GetWeightToPlaceSuggestBachelorPartyCall(SimDescription actor, SimDescription target)
        {
            float weight = RomanceVisibilityState.GetWeightToPlaceCallOrInviteOver(actor, target);
            if (actor.Gender != target.Gender)
            {
                weight *= kCallSuggestPartyGenderMultiplier;
            }
            return weight;
        }

        /// <summary>
        /// An observer who is the actor's partner always keeps jealousy. For anyone else, jealousy
        /// at or below kMaximumAllowedJealousyLevel is ruled out.
        /// </summary>
        public override bool DoesSituationRuleOutJealousy(Sim observer, Sim actor, Sim target, JealousyLevel level)
        {
            if (observer.SimDescription == actor.Partner)
            {
                return false;
            }
            return level <= kMaximumAllowedJealousyLevel;
        }

        public override CommodityKind BeAtHostedSituationMotive(Sim sim)
        {
            return CommodityKind.BeAtBachelorParty;
        }

        /// <summary>
        /// True while the actor's own BachelorParty has no toast recorded; the target plays no part
        /// in the check.
        /// </summary>
        public static bool CanAskToMakeAToast(Sim actor, Sim target)
        {
            BachelorParty party = actor.GetSituationOfType<BachelorParty>();
            return party != null && !party.HasToastBeenMade;
        }

        /// <summary>
        /// A favorite music type that is on the allowed list is kept; any other favorite is
        /// replaced by a random allowed type.
        /// </summary>
        public static FavoriteMusicType GetMusicType(Sim actor)
        {
            FavoriteMusicType favoriteMusic = actor.SimDescription.FavoriteMusic;
            FavoriteMusicType[] array = kAllowedMusicTypes;
            for (int i = 0; i < array.Length; i++)
            {
                FavoriteMusicType favoriteMusicType = array[i];
                if (favoriteMusic == favoriteMusicType)
                {
                    return favoriteMusic;
                }
            }
            return RandomUtil.GetRandomObjectFromList<FavoriteMusicType>(kAllowedMusicTypes);
        }

        /// <summary>
        /// The roles swap here: the target of the request gives the toast, and the sim who asked is
        /// the one toasted.
        /// </summary>
        public static void OnAskToMakeAToastAccepted(Sim actor, Sim target)
        {
            BachelorParty party = actor.GetSituationOfType<BachelorParty>();
            if (party != null)
            {
                party.ForceSituationSpecificInteraction(target, actor, BachelorParty.MakeToast.Singleton, null, null, null);
            }
        }

        /// <summary>
        /// Shown only when the target is selectable, with portraits of both sims.
        /// </summary>
        public static void OnAskToMakeAToastRejected(Sim actor, Sim target)
        {
            target.ShowTNSIfSelectable(LocalizeString(actor.IsFemale, "RejectMakeAToastTns", new object[]
            {
                actor,
                target
            }), StyledNotification.NotificationStyle.kSimTalking, new ObjectGuid[]
            {
                actor.ObjectId,
                target.ObjectId
            });
        }

        /// <summary>
        /// The chance is interpolated from the actor's mood between the two tunables. The switch
        /// also needs the sim to have no underwear outfit yet and not to be pregnant or an
        /// imaginary friend.
        /// </summary>
        public static void OnSprayedWithFizzyNectar(Sim actor)
        {
            float chance = MathHelpers.LinearInterpolate(MoodManager.kMoodMinValue, MoodManager.kMoodSuperBarEnd, kChanceOfSpinningIntoUnderwearMin, kChanceOfSpinningIntoUnderwearMax, actor.MoodManager.MoodValue);
            if (RandomUtil.RandomChance01(chance) && !actor.SimDescription.HasSpecialOutfit(kUnderwearOutfitName) && CanSwitchIntoOutfit(actor.SimDescription))
            {
                // The outfit resource name is the age prefix, then the gender prefix, then
                // "BachelorUnderwear", then a random number from 1 up to kUnderwearOutfitCount.
                string text = string.Format("{0}{1}BachelorUnderwear{2}", OutfitUtils.GetAgePrefix(actor.SimDescription.Age, true), OutfitUtils.GetGenderPrefix(actor.SimDescription.Gender), RandomUtil.GetInt(1, kUnderwearOutfitCount));
                ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(text, ProductVersion.EP8);
                // The outfit is worn under the Naked category and tagged with the underwear name
                // that RemoveBachelorPartyEffects looks for.
                actor.PushSwitchToSpecialOutfitInteraction(OutfitCategories.Naked, 0, outfitKey, kUnderwearOutfitName);
            }
        }

        /// <summary>
        /// A disastrous result gives a female host BridalMonster and any other host Groomzilla,
        /// before the base class shows the end notification.
        /// </summary>
        public override void ShowPartyEndTNS(Party.PartyOutcomes partyResult)
        {
            if (partyResult == Party.PartyOutcomes.kDisastrous)
            {
                if (this.Host.IsFemale)
                {
                    this.Host.BuffManager.AddElement(BuffNames.BridalMonster, Origin.FromDisastrousBachelorParty);
                }
                else
                {
                    this.Host.BuffManager.AddElement(BuffNames.Groomzilla, Origin.FromDisastrousBachelorParty);
                }
            }
            base.ShowPartyEndTNS(partyResult);
        }

        private static bool CanSwitchIntoOutfit(SimDescription simDescription)
        {
            return !simDescription.IsPregnant && !simDescription.IsImaginaryFriend;
        }

        /// <summary>
        /// Each call makes a new random draw, so two sims switching outfits can get different
        /// categories.
        /// </summary>
        public override OutfitCategories GetClothingStyle()
        {
            return RandomUtil.GetRandomObjectFromList<OutfitCategories>(kAvailableOutfitCategories);
        }

        public override bool IsClothingStyleInappropriate(Sim sim, OutfitCategories clothingStyle)
        {
            return false;
        }

        /// <summary>
        /// Needs an existing relationship with the host with liking at or above the minimum, then
        /// passes the kSpecialOutfitChance roll (0.8 by default).
        /// </summary>
        private bool ShouldSwitchIntoOutfit(Sim sim)
        {
            if (!CanSwitchIntoOutfit(sim.SimDescription))
            {
                return false;
            }
            Relationship relationship = Relationship.Get(sim, this.Host, false);
            return relationship != null && relationship.LTR.Liking >= kSpecialOutfitLtrMinimum && RandomUtil.RandomChance01(kSpecialOutfitChance);
        }

        /// <summary>
        /// Sims younger than young adult get no outfit push at all. A host who is pregnant or an
        /// imaginary friend gets none either, because that branch never falls back to the base
        /// class.
        /// </summary>
        protected override void PushSwitchOutfit(Sim sim)
        {
            if (sim.SimDescription.YoungAdultOrAbove)
            {
                if (sim == this.Host)
                {
                    if (CanSwitchIntoOutfit(sim.SimDescription))
                    {
                        string text = string.Format("{0}{1}BachelorPartyHost", OutfitUtils.GetAgePrefix(sim.SimDescription.Age, true), OutfitUtils.GetGenderPrefix(sim.SimDescription.Gender));
                        ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(text, ProductVersion.EP8);
                        sim.PushSwitchToSpecialOutfitInteraction(this.GetClothingStyle(), 0, outfitKey, kSpecialOutfitName);
                        return;
                    }
                }
                else if (this.ShouldSwitchIntoOutfit(sim))
                {
                    // For example, with a pool of [0] the first qualifying female guest gets
                    // "...BachelorRandom1" and empties the pool. Later female guests then get the
                    // base-class outfit.
                    List<int> availableOutfits = this.mSpecialOutfitMales;
                    if (sim.IsFemale)
                    {
                        availableOutfits = this.mSpecialOutfitFemales;
                    }
                    if (availableOutfits.Count > 0)
                    {
                        int outfitIndex = RandomUtil.GetRandomObjectFromList<int>(availableOutfits);
                        availableOutfits.Remove(outfitIndex);
                        string text2 = string.Format("{0}{1}BachelorRandom{2}", OutfitUtils.GetAgePrefix(sim.SimDescription.Age, true), OutfitUtils.GetGenderPrefix(sim.SimDescription.Gender), outfitIndex + 1);
                        ResourceKey outfitKey2 = ResourceKey.CreateOutfitKeyFromProductVersion(text2, ProductVersion.EP8);
                        sim.PushSwitchToSpecialOutfitInteraction(this.GetClothingStyle(), 0, outfitKey2, kSpecialOutfitName);
                        return;
                    }
                    base.PushSwitchOutfit(sim);
                    return;
                }
                else
                {
                    base.PushSwitchOutfit(sim);
                }
            }
        }
    }
}
