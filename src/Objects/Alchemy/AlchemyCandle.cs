using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using ObjectInitParameters = Sims3.SimIFace.Simulator.ObjectInitParameters;

namespace Sims3.Gameplay.Objects.Alchemy
{
    /// <summary>
    ///   Class of AlchemyCandle.
    /// </summary>
    public class AlchemyCandle : GameObject
    {
        // Every candle has a CandleData associated with it which stores the necessary info and data.
        private CandleData mCandleData = null;
        // Visual Effect to produce the light emitting from candle when it is burning.
        private VisualEffect mLightsUpVFX = null;
        // Visual Effect to show the cases when candle is not burning.
        private VisualEffect mLightsOffVFX = null;
        // If the candle is burning, emits light.
        private bool mIsCandleBurning = false;
        // Burning time left before the candle is burned out.
        private float mBurningTimeLeft = 0;
        // Record the time when the candle is lighted.
        private float mBuringTime = 0;
        // A reaction broadcaster that is active while the candle is burning.
        private ReactionBroadcaster mBroadcaster = null;

        /// <summary>
        /// The localized string of the object.
        /// </summary>
        /// <param name="actor">Sim </param>
        /// <param name="name">key name in localization file</param>
        /// <param name="parameters">params</param>
        /// <returns></returns>
        public static string LocalizeString(Sim actor, string name, params object[] parameters)
        {
            // The sim's gender is passed to the lookup when an actor is given. A null actor is
            // treated as not female.
            return Localization.LocalizeString(((actor != null) && actor.IsFemale), sLocalizationKey + ":" + name, parameters);
        }
        static readonly string sLocalizationKey = "Gameplay/Objects/Alchemy/Candle";

        /// <summary>
        /// The localized string of the object.
        /// </summary>
        /// <param name="name">key name in localization file</param>
        /// <param name="parameters">params</param>
        /// <returns></returns>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        // the name of the current geometry state.
        private string mCurrGeoState = string.Empty;
        // the name of the current material state.
        private string mCurrMaterialState = string.Empty;

        // The interval of alarm.
        static float kAlarmInterval = 5f;
        // A handle to the looping alarm of the candle.
        private AlarmHandle mLoopingAlarm = AlarmHandle.kInvalidHandle;

        // Is candle burning.
        public bool IsLighted
        {
            get { return mIsCandleBurning; }
        }

        /// <summary>
        /// Call when the candle is lighted.
        /// </summary>
        public void StartVFX()
        {
            if (mLightsUpVFX != null)
            {
                mLightsUpVFX.Start();
            }

            if (mLightsOffVFX != null)
            {
                mLightsOffVFX.Stop();
            }

            mIsCandleBurning = true;
        }

        /// <summary>
        /// Call when the candle is extinguished.
        /// </summary>
        public void StopVFX()
        {
            if (mLightsUpVFX != null)
            {
                mLightsUpVFX.Stop();
            }

            if (mLightsOffVFX != null)
            {
                mLightsOffVFX.Start();
            }

            mIsCandleBurning = false;
        }

        /// <summary>
        /// get Valid Inventories.
        /// </summary>
        /// <returns></returns>
        protected virtual List<Type> GetValidInventories()
        {
            // Only sims can hold this candle in their inventory.
            return new List<Type>(new Type[]{ typeof(Sim) });
        }

        /// <summary>
        /// Add this object's component.
        /// </summary>
        protected virtual void AddItemComponent()
        {
            AddComponent<CandleItemComponent>(new object[] { GetValidInventories() });
        }

        /// <summary>
        /// Called after Configuration.
        /// </summary>
        /// <param name="trySetModleToDefault"></param>
        private void PostConfiguration(bool trySetModleToDefault)
        {
            if (mCandleData != null)
            {
                // The model, geometry and material are set only for newly created data. Otherwise
                // the current states stay as they are.
                if (trySetModleToDefault)
                {
                    string model, geostate, material;
                    ParserFunctions.ParseModelGeoStateMaterialNames(mCandleData.ModelGeoMaterial, out model, out geostate, out material);
                    SetModel(model, mCandleData.RequiredDataVersion);

                    // When the combined name lacks a geostate or material, the CandleData defaults
                    // are used, and the chosen name is stored so later comparisons use the real
                    // state.
                    if (geostate != null)
                    {
                        SetGeometryState(geostate);
                        mCurrGeoState = geostate;
                    }
                    else
                    {
                        SetGeometryState(mCandleData.mDefaultGeoState);
                        mCurrGeoState = mCandleData.mDefaultGeoState;
                    }

                    if (material != null)
                    {
                        SetMaterial(material);
                        mCurrMaterialState = material;
                    }
                    else
                    {
                        SetMaterial(mCandleData.mDefaultMeterialState);
                        mCurrMaterialState = mCandleData.mDefaultMeterialState;
                    }
                }
            }

            // Initialize the visual effects when personalizing available materials, models and geostates.
            mLightsUpVFX = VisualEffect.Create("ep7CandleStart_main");
            mLightsUpVFX.ParentTo(this, Slot.RoutingSlot);

            mLightsOffVFX = VisualEffect.Create("ep7CandleStart_main");
            mLightsOffVFX.ParentTo(this, Slot.RoutingSlot);

            // The light and extinguish interactions are added only when candle data exists.
            if (mCandleData != null)
            {
                AddInteraction(LightsUp.Singleton);
                AddInteraction(Extinguish.Singleton);
            }
        }

        /// <summary>
        /// Set broadcaster.
        /// </summary>
        private void StartBroadcaster()
        {
            // A broadcaster is active only while the candle burns. StopBroadcaster disposes it and
            // clears the field so a repeated stop does nothing.
            ReactionBroadcasterParams broadcastingParams = mCandleData.BroadcastingParams;
            StopBroadcaster();
            mBroadcaster = new ReactionBroadcaster(this, broadcastingParams, AddBuffCallback);
        }

        /// <summary>
        /// A callback of broadcaster to add the buff.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="broadcaster"></param>
        private void AddBuffCallback(Sim s, ReactionBroadcaster broadcaster)
        {

        }

        /// <summary>
        /// Call when the buff actually added to sim.
        /// </summary>
        public void OnAddBuffCallback()
        {

        }

        /// <summary>
        /// To stop the broadcaster.
        /// </summary>
        private void StopBroadcaster()
        {
            if (mBroadcaster != null)
            {
                mBroadcaster.Dispose();
                mBroadcaster = null;
            }
        }

        /// <summary>
        /// Call and called by Onstartup.
        /// </summary>
        public override void OnStartup()
        {
            // A candle created with AlchemyCandleParameters always gets fresh data from its recipe
            // name. Otherwise existing data is kept, and "DefaultRecipeName" is used only when
            // none exists yet.
            ObjectInitParameters candleParams = Simulator.GetObjectInitParameters(ObjectId);
            bool trySetModleToDefault = false;

            AlchemyCandleParameters iCandleParams = candleParams as AlchemyCandleParameters;

            // CandleData test
            if (iCandleParams != null)
            {
                trySetModleToDefault = true;
                mCandleData = new CandleData(iCandleParams.mRecipeName);
                // A new data object starts the candle with its full burning time and zero time
                // burned.
                mBurningTimeLeft = mCandleData.DefaultBurningTime;
                mBuringTime = 0;
            }
            else
            {
                if (mCandleData == null)
                {
                    trySetModleToDefault = true;
                    mCandleData = new CandleData("DefaultRecipeName");
                    mBurningTimeLeft = mCandleData.DefaultBurningTime;
                    mBuringTime = 0;
                }
            }

            // The item component must be in place before PostConfiguration adds the interactions.
            AddItemComponent();
            PostConfiguration(trySetModleToDefault);

            // CandleData test
            // When the candle Object is created finish all the works initializing it, add it into the candle list.
            if (mCandleData != null)
            {
                CandleData.mCandleList.Add(this);
            }
        }

        /// <summary>
        /// Call and called by Dispose.
        /// </summary>
        public override void Dispose()
        {
            // The candle leaves the shared list before its effects and broadcaster are torn down,
            // so it is no longer counted once disposal begins.
            CandleData.mCandleList.Remove(this);
            StopVFX();
            StopBroadcaster();

            if (mLightsUpVFX != null)
            {
                mLightsUpVFX.Dispose();
                mLightsUpVFX = null;
            }

            if (mLightsOffVFX != null)
            {
                mLightsOffVFX.Dispose();
                mLightsOffVFX = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Reset
        /// </summary>
        /// <param name="resetInformation"></param>
        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Get catalog name.
        /// </summary>
        public override string CatalogName
        {
            get
            {
                // Without candle data the catalog shows an empty name, a cost of 0 and an invalid
                // thumbnail.
                if(mCandleData == null)
                {
                    return string.Empty;
                }
                return LocalizeString(mCandleData.RecipeName);
            }
        }

        /// <summary>
        /// Get cost.
        /// </summary>
        public override int Cost
        {
            get
            {
                if (mCandleData == null)
                {
                    return 0;
                }

                return mCandleData.Price;
            }
        }

        /// <summary>
        /// No depreciate.
        /// </summary>
        public override void AppreciateDepreciateDailyUpdate()
        {
        }

        /// <summary>
        /// Excessively needed.
        /// </summary>
        /// <returns></returns>
        public override Sims3.SimIFace.ThumbnailKey GetThumbnailKey()
        {
            return GetThumbnailKey(ThumbnailSize.Medium);
        }

        /// <summary>
        /// Get ThumbnailKey.
        /// </summary>
        /// <param name="thumbnailSize"></param>
        /// <returns></returns>
        public Sims3.SimIFace.ThumbnailKey GetThumbnailKey(ThumbnailSize thumbnailSize)
        {
            if (mCandleData == null)
            {
                return Sims3.SimIFace.ThumbnailKey.kInvalidThumbnailKey;
            }

            return mCandleData.GetThumbnailKey(thumbnailSize);
        }

        /// <summary>
        /// Report the sale.
        /// </summary>
        /// <param name="value"></param>
        public override void SoldFor(int value)
        {
            // The sale is reported only when there is an active sim to credit.
            if (Sim.ActiveActor != null)
            {
                EventTracker.SendEvent(new GotPaidEvent(Sim.ActiveActor, value, GotPaidEvent.PayType.kSoldAlchemyItem));
            }
        }

        /// <summary>
        /// Call when the candle is lighted.
        /// </summary>
        public void LightCandle()
        {
            // The visual effects start before the broadcaster does, and IsLighted becomes true
            // immediately.
            StartVFX();

            // An alarm is removed only if its handle is valid.
            if (mLoopingAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mLoopingAlarm);
            }
            mLoopingAlarm = AlarmManager.Global.AddAlarmRepeating(kAlarmInterval, TimeUnit.Minutes, LoopingAlarmCallback, kAlarmInterval, TimeUnit.Minutes, "AlchemyCandle burning alarm", AlarmType.AlwaysPersisted, this);

            StartBroadcaster();
        }

        /// <summary>
        /// Call when the candle is extinguished.
        /// </summary>
        public void ExtinguishCandle()
        {
            StopVFX();
            StopBroadcaster();

            if (mLoopingAlarm != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mLoopingAlarm);
            }
        }

        /// <summary>
        /// Each alarm interval, the candle will burn into the next state.
        /// </summary>
        private void LoopingAlarmCallback()
        {
            // Each tick advances the burned time and reduces the time left by one alarm interval,
            // so the two always move by the same amount in opposite directions.
            mBuringTime += kAlarmInterval;
            mBurningTimeLeft -= kAlarmInterval;
            float DefaultBurningTime = mCandleData.DefaultBurningTime;

            // The geometry state follows the fraction of DefaultBurningTime still left. With a
            // burning time of 100 and an interval of 5: 50 or more left uses state 0, 25 to 49.9
            // uses state 1, 0 to 24.9 uses state 2, and below 0 uses state 3, the burned-out look.
            if (mBurningTimeLeft >= DefaultBurningTime * 0.5)
            {
                // SetGeometryState is only called when the state actually changes, so repeated
                // ticks inside the same band do not reapply the same geometry.
                if (mCurrGeoState != CandleData.kGeoState[0])
                {
                    mCurrGeoState = CandleData.kGeoState[0];
                    SetGeometryState(mCurrGeoState);
                }
            }

            if (mBurningTimeLeft < DefaultBurningTime * 0.5 && mBurningTimeLeft >= DefaultBurningTime * 0.25)
            {
                if (mCurrGeoState != CandleData.kGeoState[1])
                {
                    mCurrGeoState = CandleData.kGeoState[1];
                    SetGeometryState(mCurrGeoState);
                }
            }

            if (mBurningTimeLeft < DefaultBurningTime * 0.25 && mBurningTimeLeft >= 0)
            {
                if (mCurrGeoState != CandleData.kGeoState[2])
                {
                    mCurrGeoState = CandleData.kGeoState[2];
                    SetGeometryState(mCurrGeoState);
                }
            }

            // Only a negative value counts as burned out. A candle with exactly zero time left
            // keeps state 2 until the next tick pushes it below zero.
            if (mBurningTimeLeft < 0)
            {
                if (mCurrGeoState != CandleData.kGeoState[3])
                {
                    mCurrGeoState = CandleData.kGeoState[3];
                    SetGeometryState(mCurrGeoState);
                }

                // The flag check stops ExtinguishCandle from running a second time on a candle
                // that is already out.
                if (mIsCandleBurning == true)
                {
                    ExtinguishCandle();
                }
            }
        }

        /// <summary>
        /// CandleItemComponent is the Component for Candle Objects, It also create the Candles in the Sims' inventory.
        /// </summary>
        public class CandleItemComponent : ItemComponent
        {
            public CandleItemComponent()
            {
            }

            public CandleItemComponent(GameObject o, List<Type> ValidInventories)
                : base(o, ValidInventories)
            {
            }

            protected override void OnAddToInventory(Inventory inventory)
            {
                base.OnAddToInventory(inventory);
            }
        }

        /// <summary>
        /// Interaction for lighting up the candle.
        /// </summary>
        private sealed class LightsUp : Interaction<Sim, AlchemyCandle>
        {
            private const string sLocalizationKey = "Gameplay/Objects/Alchemy/Candle";
            public static string LocalizeString(Sim actor, string name, params object[] parameters)
            {
                return Localization.LocalizeString(((actor != null) && actor.IsFemale), "Gameplay/Objects/Alchemy/Candle" + ":" + name, parameters);
            }
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Objects/Alchemy/Candle" + ":" + name, parameters);
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// definition of the interaction.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, AlchemyCandle, LightsUp>
            {
                protected override bool Test(Sim a, AlchemyCandle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A player can light the candle only while fewer than kMaxNumOfLightedCandles
                    // are burning and the candle is not in the burned-out geometry state.
                    // Autonomous sims always fail this test.
                    if (!isAutonomous
                        && CandleData.GetNumOfLightedCandles() < CandleData.kMaxNumOfLightedCandles
                        && (target.mCurrGeoState != CandleData.kGeoState[3]))
                    {
                        return true;
                    }

                    // The burned-out check runs after the count check, so when both apply the
                    // player sees the burned-out tooltip.
                    if (CandleData.GetNumOfLightedCandles() >= CandleData.kMaxNumOfLightedCandles)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a, "TooManyCandleLighted"));
                    }

                    if (target.mCurrGeoState == CandleData.kGeoState[3])
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a, "CandleBurnedOut"));
                    }
                    return false;
                }
            }

            /// <summary>
            /// When running the interaction, time in the world will asynchronously progress.
            /// </summary>
            /// <returns></returns>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadius(Target, CandleData.kDistanceToCandle))
                {
                    return false;
                }

                Actor.RouteTurnToFace(Target.Position);
                StandardEntry();
                this.EnterStateMachine("AlchemyCandle", "EnterCandle", "x");
                BeginCommodityUpdates();
                AnimateSim("LightsUp");

                // Target.LightCandle runs after the loop whether or not the loop succeeded, so an
                // interrupted interaction still lights the candle.
                bool succeeded = DoLoop(ExitReason.Default);

                Target.LightCandle();
                EndCommodityUpdates(succeeded);
                AnimateSim("ExitCandle");
                StandardExit();
                return succeeded;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
        }

        /// <summary>
        /// Interaction for lighting off the candle.
        /// </summary>
        private sealed class Extinguish : Interaction<Sim, AlchemyCandle>
        {
            private const string sLocalizationKey = "Gameplay/Objects/Alchemy/Candle";

            public static string LocalizeString(Sim actor, string name, params object[] parameters)
            {
                return Localization.LocalizeString(((actor != null) && actor.IsFemale), "Gameplay/Objects/Alchemy/Candle" + ":" + name, parameters);
            }
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Objects/Alchemy/Candle" + ":" + name, parameters);
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// definition of the interaction.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, AlchemyCandle, Extinguish>
            {
                protected override bool Test(Sim a, AlchemyCandle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!isAutonomous)
                    {
                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// When running the interaction, time in the world will asynchronously progress.
            /// </summary>
            /// <returns></returns>
            protected override bool Run()
            {
                if (!Actor.RouteToObjectRadius(Target, CandleData.kDistanceToCandle))
                {
                    return false;
                }

                Actor.RouteTurnToFace(Target.Position);
                StandardEntry();
                this.EnterStateMachine("AlchemyCandle", "EnterCandle", "x");
                BeginCommodityUpdates();
                AnimateSim("LightsOff");

                bool succeeded = DoLoop(ExitReason.Default);

                // Target.ExtinguishCandle runs after the loop whatever its result, just as
                // lighting does.
                Target.ExtinguishCandle();
                EndCommodityUpdates(succeeded);
                AnimateSim("ExitCandle");
                StandardExit();
                return succeeded;
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }
        }
    }
}
