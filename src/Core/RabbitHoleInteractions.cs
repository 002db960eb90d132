/*
 * Defines menu interactions that act on lots and terrain: debug tools that put generated pictures
 * into a Sim's inventory, rebuild lot compositors, report room restrictions or buy a vacation
 * home, real-estate actions that buy, collect from, check or convert properties, and tools that
 * set or clear a lot's front. Each class pairs a static Singleton definition with an interaction
 * class. The definition's Test decides whether the interaction is offered, and GetInteractionName
 * supplies its label. Several classes resolve a lot from the click data in Init and store it in
 * fields that Run then reads. The real-estate actions all go through a household's
 * RealEstateManager.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Metadata;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.HobbiesSkills;
using System.Collections.Generic;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Core
{

    /// <summary>
    /// Scans the objects on the target lot for the first one used by more than one Sim. It makes a
    /// thumbnail of the Sims using that object, wraps the image in a greeting-card frame, and puts
    /// the frame in the first user's inventory.
    /// </summary>
    internal class GenerateHolidayGreetingCard : ImmediateInteraction<Sim, Lot>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        // Custom instance methods
        protected override bool Run()
        {
            // Filled as an out parameter by the thumbnail call; it identifies the generated image
            // that the frame will show.
            ResourceKey key;

            foreach (GameObject gameObject in Target.GetObjects<GameObject>())
            {
                // Requires at least two users, so an object used by a single Sim is skipped.
                if (gameObject.ActorsUsingMe.Count > 1)
                {
                    // Renders an extra-large thumbnail of the Sims currently using this object and
                    // returns its resource key.
                    ThumbnailManager.GenerateThumbnailForSimsUsingObject(gameObject.ObjectId.mValue, ThumbnailSizeMask.ExtraLarge, out key);
                    // The first user in ActorsUsingMe is both the owner recorded in the frame and
                    // the Sim who receives it.
                    PictureFrameInitParameters that = new PictureFrameInitParameters(gameObject.ActorsUsingMe[0], key);
                    // The frame is created out of the world with the owner and image key as init
                    // parameters, so it can go straight into an inventory.
                    IGameObject fridgeArt = GlobalFunctions.CreateObjectOutOfWorld("frameHolidayGreetingCard", ProductVersion.EP8, "Sims3.Gameplay.Objects.Miscellaneous.HolidayGreetingCard", that as Simulator.ObjectInitParameters);
                    gameObject.ActorsUsingMe[0].Inventory.TryToAdd(fridgeArt);
                    // Stops after the first qualifying object, so one run creates at most one
                    // card.
                    break;
                }
            }
            // Returns true even when no object qualified and nothing was created.
            return true;
        }

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim,Lot,GenerateHolidayGreetingCard>
        {
            protected override bool Test(Sim a, Lot target, bool isAutonomous,ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Offered only when both ProductVersion.EP8 and ProductVersion.EP4 are installed;
                // the actor, target and autonomy flag are not checked.
                return GameUtils.IsInstalled(ProductVersion.EP8) && GameUtils.IsInstalled(ProductVersion.EP4);
            }

            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair iop)
            {
                // The label is a fixed string and is not localized.
                return "DEBUG: Generate Holiday Greeting Card";
            }
        }
    }


    /// <summary>
    /// Resolves a lot from the clicked object in Init. Run pairs that lot's household's first Sim
    /// with the household's first horse, renders a prom-style picture of the two, and adds the
    /// framed picture to that Sim's inventory.
    /// </summary>
    internal class GenerateEquestrianPicture : ImmediateInteraction<Sim, GameObject>
    {
        /// <summary>
        /// Stays null when the hit id does not resolve to a lot, and Run then does nothing.
        /// </summary>
        protected Lot mLot;
        public static readonly InteractionDefinition Singleton = new Definition();

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);
            // The hit id is treated as a lot id; clicks on other objects give no lot.
            ulong id = parameters.Hit.mId;
            this.mLot = LotManager.GetLot(id);
        }

        protected override bool Run()
        {
            // With no lot or no household, nothing is created and Run still returns true.
            if ((mLot != null) && (mLot.Household != null))
            {
                List<Sim> sims = mLot.Household.Sims;
                List<Sim> pets = mLot.Household.Pets;

                // Returns false for an empty household, because sims[0] is used below.
                if (sims.Count == 0)
                {
                    return false;
                }

                Sim pet = null;

                // Takes the first horse in pet-list order; other pets and any further horses are
                // ignored.
                foreach (Sim sim in pets)
                {
                    if (sim.SimDescription.IsHorse)
                    {
                        pet = sim;
                        break;
                    }
                }

                // Returns false when the household owns no horse.
                if (pet == null)
                {
                    return false;
                }

                ResourceKey key;
                // Builds the picture from the horse's id and the first Sim's id; the resulting key
                // is what the frame displays.
                ThumbnailManager.GeneratePromPicture(pet.ObjectId.mValue, sims[0].ObjectId.mValue, ThumbnailSizeMask.ExtraLarge, out key);
                PictureFrameInitParameters that = new PictureFrameInitParameters(sims[0], key);
                IGameObject fridgeArt = GlobalFunctions.CreateObjectOutOfWorld("frameSmallProm", ProductVersion.EP4, "Sims3.Gameplay.Objects.Miscellaneous.PromPictureFrame", that as Simulator.ObjectInitParameters);
                // The first household Sim owns the picture and receives it in their inventory.
                sims[0].Inventory.TryToAdd(fridgeArt);
            }
            // Also returns true when no lot or household was found, so only a missing Sim or horse
            // reports failure.
            return true;
        }

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim,GameObject,GenerateEquestrianPicture>
        {
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Always offered; whether a lot, Sims and a horse exist is only checked in Run.
                return true;
            }

            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
            {
                return "DEBUG: Generate Equestrian Picture for sim pairs";
            }
        }
    }


    /// <summary>
    /// Resolves a lot from the clicked object's hit id and asks the world to rebuild that lot's
    /// compositors, using its LotId.
    /// </summary>
    internal class RebuildLotCompositors : ImmediateInteraction<Sim, GameObject>
    {
        protected Lot mLot;
        public static readonly InteractionDefinition Singleton = new Definition();

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);
            ulong id = parameters.Hit.mId;
            this.mLot = LotManager.GetLot(id);
        }

        protected override bool Run()
        {
            // When the hit id does not name a lot, nothing happens and Run still returns true.
            if (this.mLot != null)
            {
                World.RebuildLotCompositors(this.mLot.LotId);
            }
            return true;
        }

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim,GameObject,RebuildLotCompositors>
        {
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
            {
                return "DEBUG: Rebuild Lot Compositors";
            }
        }
    }

    /// <summary>
    /// Records the lot id and room of the clicked point in Init, then has the actor show a
    /// room-recalculation notification for that lot and room.
    /// </summary>
    internal sealed class CheckRoomRestriction : ImmediateInteraction<Sim,GameObject>
    {
        /// <summary>
        /// Raw hit id, stored without checking that it names a lot.
        /// </summary>
        private ulong mLotId;
        private int mRoomId;

        public static readonly InteractionDefinition Singleton = new Definition();

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);
            mLotId = parameters.Hit.mId;
            // GetLotLocation fills this structure by reference from the world-space hit point;
            // only its room number is kept.
            LotLocation pLoc = new LotLocation();
            World.GetLotLocation(parameters.Hit.mPoint, ref pLoc);
            mRoomId = pLoc.mRoom;
        }
        protected override bool Run()
        {
            // Both values come from Init, so the notification describes the clicked spot, not the
            // actor's position.
            Actor.ShowRoomRecalculationTns(mLotId, mRoomId);
            return true;
        }

        [DoesntRequireTuning]
        private sealed class Definition : ImmediateInteractionDefinition<Sim,GameObject,CheckRoomRestriction>
        {
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair interaction)
            {
                return "DEBUG: Check Room Restriction for Sim";
            }
        }
    }

    /// <summary>
    /// On a terrain click while on vacation, finds the lot under the click and has the active Sim's
    /// household buy it as a vacation home. The interaction succeeds only if the purchase returns a
    /// property.
    /// </summary>
    internal sealed class CreateLocationHomeDeed : ImmediateInteractionGameObjectHit<Sim,Terrain>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private const string sLocalizationKey = "Gameplay/Core/CreateLocationHomeDeed";

        /// <summary>
        /// Prefixes the key and a colon to the name, so "InteractionNameDebug" becomes
        /// "Gameplay/Core/CreateLocationHomeDeed:InteractionNameDebug".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Core/CreateLocationHomeDeed:" + name, parameters);
        }

        protected override bool Run()
        {
            // Uses the active Sim rather than the interaction's Actor, so the active household is
            // always the buyer.
            if (Sim.ActiveActor != null)
            {
                // The lot is looked up again from the hit point, because the target is terrain,
                // not a lot.
                Lot lotAtPoint = LotManager.GetLotAtPoint(GetInteractionParameters().Hit.mPoint);
                if (lotAtPoint != null)
                {
                    return Sim.ActiveActor.Household.RealEstateManager.PurchaseVacationHome(Sim.ActiveActor, lotAtPoint) != null;
                }
            }
            // Returns false when there is no active Sim or no lot lies under the click.
            return false;
        }

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim,Terrain,CreateLocationHomeDeed>
        {
            /// <summary>
            /// This parameter-level test does the real gating: the player must be on vacation and
            /// the clicked lot must be residential with the vacation subtype, otherwise
            /// GenericFail.
            /// </summary>
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                Lot lotAtPoint = LotManager.GetLotAtPoint(parameters.Hit.mPoint);
                if (!GameUtils.IsOnVacation() || lotAtPoint == null || lotAtPoint.ResidentialLotSubType != ResidentialLotSubType.eVacation)
                {
                    return InteractionTestResult.GenericFail;
                }
                return InteractionTestResult.Pass;
            }

            protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Always passes; the parameter-level Test above does the real filtering.
                return true;
            }

            protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
            {
                return LocalizeString("InteractionNameDebug");
            }
        }
    }

    /// <summary>
    /// Lets a player buy an unowned venue or private lot. When a City Hall rabbit hole exists, the
    /// purchase is handed to that rabbit hole's own interaction; otherwise it is bought directly.
    /// </summary>
    internal sealed class PurchaseVenue : Interaction<Sim,Lot>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim,Lot,PurchaseVenue>, IAllowedOnClosedVenues, IOverridesVisualType
        {
            /// <summary>
            /// True only for definitions built by AddInteractions when the purchase cost is exactly
            /// 0; the Singleton keeps false.
            /// </summary>
            private bool mIsFree;

            public Definition() { }
            private Definition(bool isFree)
            {
                this.mIsFree = isFree;
            }

            /// <summary>
            /// Free purchases are shown with the Opportunity visual type; all others use Standard.
            /// </summary>
            public InteractionVisualTypes GetVisualType
            {
                get
                {
                    if (this.mIsFree)
                    {
                        return InteractionVisualTypes.Opportunity;
                    }
                    return InteractionVisualTypes.Standard;
                }
            }

            public string InsufficientFundsDelegate()
            {
                // Returns the localized insufficient-funds text for venues.
                return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/PurchaseVenue:InsufficientFunds");
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Requires a player-directed action in the Sim's home world, a real-estate manager
                // that has been fixed up there, and a lot the household does not already own; any
                // other case returns false without a tooltip.
                if (!isAutonomous && GameUtils.GetCurrentWorld() == a.SimDescription.HomeWorld && a.Household.RealEstateManager.HasBeenFixedupInHomeworld && (a.Household.RealEstateManager.FindProperty(target) == null))
                {
                    // Only lots that are purchasable venues or purchasable private lots go on to
                    // the cost check.
                    if (RealEstateData.IsPurchaseableVenue(target) || RealEstateData.IsPurchaseablePrivateLot(target))
                    {
                        int purchaseCost = RealEstateData.GetPurchaseCost(target);
                        // Passes when the cost is non-negative and funds cover it. For example, a
                        // cost of 5000 with 4000 in funds fails and greys out the option, and a
                        // negative cost fails the same way.
                        if ((purchaseCost >= 0) && (a.FamilyFunds >= purchaseCost))
                        {
                            return true;
                        }
                        // The tooltip wording depends on the lot type: residential lots get the
                        // private-lot message, and others get the venue message.
                        if (target.IsResidentialLot)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/PurchasePrivateLot:InsufficientFunds"));
                        }
                        else
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/PurchaseVenue:InsufficientFunds"));
                        }
                    }
                }
                return false;
            }

            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                // The menu label is formatted with the lot's purchase cost.
                int copyableValue = RealEstateData.GetPurchaseCost(target);
                return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/PurchaseVenue:InteractionName", copyableValue);
            }

            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Lot target, List<InteractionObjectPair> results)
            {
                // Replaces the Singleton's entry with a fresh definition whose free flag is set
                // when the cost is 0. This is how a free lot ends up shown as an Opportunity.
                results.Add(new InteractionObjectPair(new Definition(RealEstateData.GetPurchaseCost(target) == 0), target));
            }
        }

        protected override bool Run()
        {
            RabbitHole rabbitHole = null;

            // Copies the query results into a list before searching them.
            List<RabbitHole> rabbitHoles = new List<RabbitHole>(Queries.GetObjects<RabbitHole>());

            foreach (RabbitHole r in rabbitHoles)
            {
                // Takes the first rabbit hole whose Guid is City Hall; any others are ignored.
                if (r.Guid == RabbitHoleType.CityHall)
                {
                    rabbitHole = r;
                    break;
                }
            }

            if (rabbitHole != null)
            {
                // Hands the purchase to City Hall's own purchase interaction for the same target
                // lot.
                RabbitHole.PurchaseVenue.Definition definition = new RabbitHole.PurchaseVenue.Definition(Target);
                // Pushed as a continuation with this interaction's priority and autonomy. The
                // return value reports whether the push succeeded, not whether the lot was bought.
                return Actor.InteractionQueue.PushAsContinuation(definition.CreateInstance(rabbitHole, Actor, this.GetPriority(), this.Autonomous, true), false);
            }

            // Direct purchase path when no City Hall exists. Entry and commodity updates bracket
            // the purchase, and the matching exit calls run whether or not it succeeds.
            StandardEntry();
            BeginCommodityUpdates();

            bool success;
            // Community lots are bought as venues and all other lots as private lots; in both
            // cases success means a non-null property was returned.
            if (Target.IsCommunityLot)
            {
                success = (Actor.Household.RealEstateManager.PurchaseVenue(Target) != null);
            }
            else
            {
                success = (Actor.Household.RealEstateManager.PurchasePrivateLot(Target) != null);
            }

            EndCommodityUpdates(true);
            StandardExit();
            return success;
        }
    }

    /// <summary>
    /// Collects the money a property has accumulated for its owner. It is offered only to the
    /// player for a property the actor's household owns with funds waiting.
    /// </summary>
    internal sealed class CollectMoney : ImmediateInteraction<Sim,Lot>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : ImmediateInteractionDefinition<Sim,Lot,CollectMoney>, IAllowedOnClosedVenues
        {
            public override string[] GetPath(bool isFemale)
            {
                // Places the interaction under the real-estate submenu path.
                return new string[] { Localization.LocalizeString("Gameplay/Core/Lot:RealEstateInteractionsPath") };
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!isAutonomous)
                {
                    PropertyData data = a.Household.RealEstateManager.FindProperty(target);
                    // A property with zero or negative collectible funds is not offered, and
                    // neither is a lot the household does not own.
                    if ((data != null) && (data.CurrentCollectibleFunds > 0))
                    {
                        return true;
                    }
                }
                return false;
            }

            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                // Defaults to 0 so the label can still be built when the household does not own
                // the lot.
                int currentCollectibleFunds = 0;
                PropertyData data = actor.Household.RealEstateManager.FindProperty(target);
                if (data != null)
                {
                    currentCollectibleFunds = data.CurrentCollectibleFunds;
                }
                return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/CollectMoney:InteractionName", currentCollectibleFunds);
            }
        }

        protected override bool Run()
        {
            PropertyData data = Actor.Household.RealEstateManager.FindProperty(Target);
            // Repeats the Test condition before paying out, so Run does nothing if the funds or
            // ownership no longer qualify.
            if ((data != null) && (data.CurrentCollectibleFunds > 0))
            {
                data.CollectedMoney(Actor);
            }
            // Returns true whether or not any money was collected.
            return true;
        }
    }


    /// <summary>
    /// Shows a dialog listing the upgrade requirements of a property the active household owns,
    /// when that property is an NPC-house rentable unit.
    /// </summary>
    internal sealed class CheckUpgradeRequirements : ImmediateInteraction<Sim,Lot>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim,Lot,CheckUpgradeRequirements>, IAllowedOnClosedVenues
        {
            public override string[] GetPath(bool isFemale)
            {
                return new string[] { Localization.LocalizeString("Gameplay/Core/Lot:RealEstateInteractionsPath") };
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!isAutonomous)
                {
                    // Looks the property up in the active household rather than in the actor's
                    // household.
                    PropertyData data = Household.ActiveHousehold.RealEstateManager.FindProperty(target);

                    // Only the NPC-house rentable unit property type qualifies.
                    if (data != null && data.PropertyType == RealEstatePropertyType.LOTTYPE_RENTABLE_UNITTYPE_NPC_HOUSE)
                    {
                        return true;
                    }
                }
                return false;
            }

            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Core/CheckUpgradeRequirements:InteractionName");
            }
        }

        protected override bool Run()
        {
            PropertyData data = Household.ActiveHousehold.RealEstateManager.FindProperty(Target);
            if (data != null)
            {
                // The dialog body is the text returned by the property's UpgradeRequirements.
                SimpleMessageDialog.Show(Localization.LocalizeString("Ui/Caption/RealEstateDialog/Dialog:CheckRequirementsHeader"), data.UpgradeRequirements());
            }
            return true;
        }
    }


    /// <summary>
    /// After the player confirms a dialog, converts a residential property owned by the active
    /// household into a resort.
    /// </summary>
    internal sealed class ConvertToResort : ImmediateInteraction<Sim,Lot>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim,Lot,ConvertToResort>, IAllowedOnClosedVenues
        {
            public override string[] GetPath(bool isFemale)
            {
                return new string[] { Localization.LocalizeString("Gameplay/Core/Lot:RealEstateInteractionsPath") };
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Not offered unless ProductVersion.EP10 is installed, and not in the future
                // world.
                if (!GameUtils.IsInstalled(ProductVersion.EP10))
                {
                    return false;
                }

                if (GameUtils.IsFutureWorld())
                {
                    return false;
                }

                // Lots containing any Shell object are excluded.
                if (target.CountObjects<Shell>() > 0)
                {
                    return false;
                }

                if (!isAutonomous)
                {
                    if (target.IsResidentialLot)
                    {
                        // Only residential lots, while not on vacation, owned by the active
                        // household, and not already of the resort-town rentable type qualify.
                        if (!GameUtils.IsOnVacation())
                        {
                            PropertyData data = Household.ActiveHousehold.RealEstateManager.FindProperty(target);

                            if (data != null && data.PropertyType != RealEstatePropertyType.LOTTYPE_RENTABLE_NPC_RESORT_TOWN)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }

            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
            {
                return Localization.LocalizeString("Gameplay/Core/ConvertToResort:InteractionName");
            }
        }

        protected override bool Run()
        {
            // The conversion runs only if the player accepts; cancelling leaves the lot unchanged,
            // and Run returns true in both cases.
            if (AcceptCancelDialog.Show(Localization.LocalizeString("Gameplay/Core/ConvertToResort:ConfirmationTitle")))
            {
                Household.ActiveHousehold.RealEstateManager.ConvertToResort(Target);
            }
            return true;
        }
    }

    /// <summary>
    /// Sets the front of a lot
    /// </summary>
    internal class SetFrontOfLot : ImmediateInteraction<Sim,GameObject>
    {
        /// <summary>
        /// Two definitions are built, one with the debug flag and one without; they differ only in
        /// the flag they store.
        /// </summary>
        public static readonly InteractionDefinition DebugSingleton = new Definition(true);
        public static readonly InteractionDefinition Singleton = new Definition(false);

        protected Lot mLot;
        protected Vector3 mHitPt;

        private const string sLocalizationKey = "Gameplay/Core/Terrain/SetFrontOfLot";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Core/Terrain/SetFrontOfLot:" + name, parameters);
        }

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim,GameObject,SetFrontOfLot>, IAllowedOnClosedVenues
        {
            private bool mDebug = false;

            private Definition() { }
            public Definition(bool isDebugInteraction)
            {
                mDebug = isDebugInteraction;
            }

            /// <summary>
            /// Runs the base test first. For any hit that is not Outside, the hit id must also
            /// resolve to a lot. Outside hits pass without that lot check.
            /// </summary>
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);

                if ((result == InteractionTestResult.Pass) && (parameters.Hit.mType != GameObjectHitType.Outside))
                {
                    Lot lot = LotManager.GetLot(parameters.Hit.mId);
                    if (lot == null)
                    {
                        result = InteractionTestResult.GenericFail;
                    }
                }

                return result;
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            public override string[] GetPath(bool isFemale)
            {
                // Defers entirely to the base path.
                return base.GetPath(isFemale);
            }

            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
            {
                return LocalizeString("InteractionName");
            }
        }

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);

            // Resolves the lot from the hit id, falling back to the target when it is itself a
            // Lot; mLot stays null otherwise.
            mLot = LotManager.GetLot(parameters.Hit.mId);
            if (mLot == null)
            {
                mLot = Target as Lot;
            }
            // The clicked point is kept so Run can set the entrance at that spot.
            mHitPt = parameters.Hit.mPoint;
        }

        protected override bool Run()
        {
            if (mLot != null)
            {
                // The front is set from the stored click point, and a notification confirms it.
                // Nothing happens when no lot was resolved.
                mLot.SetEntranceByTargetPoint(mHitPt);
                NotificationSystem.Show(TNSNames.LotFrontSet);
            }
            return true;
        }
    }

    /// <summary>
    /// Unsets a lots front
    /// </summary>
    internal class UnsetFrontOfLot : ImmediateInteraction<Sim,GameObject>
    {
        /// <summary>
        /// As with SetFrontOfLot, the debug and normal definitions differ only in their stored
        /// flag.
        /// </summary>
        public static readonly InteractionDefinition DebugSingleton = new Definition(true);
        public static readonly InteractionDefinition Singleton = new Definition(false);

        protected Lot mLot;
        protected Vector3 mHitPt;

        private const string sLocalizationKey = "Gameplay/Core/Terrain/UnsetFrontOfLot";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Core/Terrain/UnsetFrontOfLot:" + name, parameters);
        }

        [DoesntRequireTuning]
        private sealed class Definition : ActorlessInteractionDefinition<Sim,GameObject,UnsetFrontOfLot>, IAllowedOnClosedVenues
        {
            private bool mDebug = false;

            private Definition() { }
            public Definition(bool isDebugInteraction)
            {
                mDebug = isDebugInteraction;
            }

            /// <summary>
            /// Like the set-front test, except that a non-Outside hit also requires a lot whose
            /// entrance was set from a target point.
            /// </summary>
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);

                if ((result == InteractionTestResult.Pass) && (parameters.Hit.mType != GameObjectHitType.Outside))
                {
                    Lot lot = LotManager.GetLot(parameters.Hit.mId);
                    if ((lot == null) || (!lot.IsEntranceFromTargetPoint()))
                    {
                        result = InteractionTestResult.GenericFail;
                    }
                }

                return result;
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            public override string[] GetPath(bool isFemale)
            {
                return base.GetPath(isFemale);
            }

            protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
            {
                return LocalizeString("InteractionName");
            }
        }

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            base.Init(ref parameters);

            // Resolves the lot the same way as SetFrontOfLot: from the hit id first, then from the
            // target if it is a Lot.
            mLot = LotManager.GetLot(parameters.Hit.mId);
            if (mLot == null)
            {
                mLot = Target as Lot;
            }
            mHitPt = parameters.Hit.mPoint;
        }

        protected override bool Run()
        {
            if (mLot != null)
            {
                // Clears the target-point entrance without needing a point and confirms with a
                // notification; nothing happens when no lot was resolved.
                mLot.ClearEntranceByTargetPoint();
                NotificationSystem.Show(TNSNames.LotFrontUnset);
            }
            return true;
        }
    }
}
