/*
 * The magician service. It is a PerformerBase whose shows are made of DoTrickSituation steps,
 * staged with the jig name and routing slot it reports. A single instance is kept in a static
 * field: the constructor registers itself, Create builds one only when the current world allows
 * the magician service and none exists yet, and Destroy tears it down and clears the field. The
 * tunables set story length, trick frequency, audience reactions and the objects a trick can make
 * appear. GetSituation finds the magician's own situation on a Sim.
 */
using System.Collections.Generic;
using ReactionTypes = Sims3.Gameplay.ActorSystems.ReactionTypes;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Metadata;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Services
{
    public class Magician : PerformerBase
    {
        /// <summary>
        /// Returned by the Tuning and PerformerTuning overrides below, so the magician uses these
        /// instead of the defaults in PerformerBase.
        /// </summary>
        [Tunable]
        private static ServiceTuning kServiceTuning = new ServiceTuning();
        [Tunable]
        private static PerformerServiceTuning kPerformerServiceTuning = new PerformerServiceTuning();

        // Magic show tuning: who watches and how they react, how long the story runs, how often
        // a trick is done and which objects a trick can make appear (parallel lists: catalog
        // name, pick weight, whether it is a big reveal).
        [Tunable]
        public static ReactionBroadcasterParams kWatchMagicShowBroadcaster = new ReactionBroadcasterParams();
        [Tunable]
        public static ReactionBroadcasterParams kBystanderReactToTrickBroadcaster = new ReactionBroadcasterParams();
        /// <summary>
        /// Lower than the general kMinimumNumberOfSimsOnLotToAutonomouslyStartShow of 5 in
        /// PerformerBase.
        /// </summary>
        [Tunable]
        public static int kMinimumNumberOfSimsOnLotToAutonomouslyStartMagicShow = 3;
        [Tunable]
        public static float kButterflyChance = 0.25f;
        [Tunable]
        public static string[] kObjectsToMakeAppearInMagicTricks = new string[0];
        [Tunable]
        public static float[] kObjectsToMakeAppearInMagicTrickWeights = new float[0];
        [Tunable]
        public static bool[] kObjectsToMakeAppearInMagicTrickIsBig = new bool[0];
        [Tunable]
        public static List<ReactionTypes> kTrickReactions = new List<ReactionTypes> { ReactionTypes.Amazed, ReactionTypes.Wow, ReactionTypes.Cheer };
        [Tunable]
        public static int kTricksInARowCap = 3;
        [Tunable]
        public static float kTrickChance = 0.5f;
        /// <summary>
        /// Story length bounds in minutes, from minimum to maximum.
        /// </summary>
        [Tunable]
        public static float kStoryLengthMinInMinutes = 10f;
        [Tunable]
        public static float kStoryLengthMaxInMinutes = 30f;
        [Tunable]
        public static List<ReactionTypes> kWatchMagicShowPunchlineReactionsOverlay = new List<ReactionTypes> { ReactionTypes.Giggle, ReactionTypes.Wow, ReactionTypes.Excited };
        [Tunable]
        public static float kWatchMagicShowPeriodicReactionsFullBodyChance = 0.2f;
        [Tunable]
        public static List<ReactionTypes> kWatchMagicShowPeriodicReactionsFullBody = new List<ReactionTypes> { ReactionTypes.Cheer, ReactionTypes.Amazed };
        [Tunable]
        public static float kWatchMagicShowPeriodicReactionsOverlayChance = 0.4f;
        [Tunable]
        public static List<ReactionTypes> kWatchMagicShowPeriodicReactionsOverlay = new List<ReactionTypes> { ReactionTypes.Awe, ReactionTypes.Happy, ReactionTypes.WhatisThis };

        // Where on the lot a show is put on: where the magician stands when on that lot, else the
        // lot's centre.
        public static Vector3 GetPositionForMagicShow(Sim magician, Lot lot)
        {
            // Example: a null lot with a magician gives the magician's position, and a null lot
            // with no magician gives Vector3.Invalid.
            if (lot == null)
            {
                return (magician != null) ? magician.Position : Vector3.Invalid;
            }
            // When the magician is null or on another lot, the lot's centre is used.
            if (magician != null && magician.LotCurrent == lot)
            {
                return magician.Position;
            }
            return lot.GetCenterPosition();
        }

        /// <summary>
        /// Contract for objects used in tricks. OnShowTrickObject and OnHideTrickObject are the
        /// hooks for making such an object appear and vanish.
        /// </summary>
        [PersistableAttribute]
        public interface ITrickObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
        {
            void OnShowTrickObject();
            void OnHideTrickObject();
        }

        public class TrickObjectInitParameters : Simulator.ObjectInitParameters
        {
        }

        protected override ServiceTuning Tuning => kServiceTuning;

        public override PerformerServiceTuning PerformerTuning => kPerformerServiceTuning;

        /// <summary>
        /// Hides PerformerBase.GetSituation with a narrower search. It returns the first situation
        /// on the Sim that is a MagicianSituation, or null if there is none. Target must be
        /// non-null.
        /// </summary>
        public static new MagicianSituation GetSituation(Sim target)
        {
            foreach (Situation situation in target.Autonomy.SituationComponent.Situations)
            {
                MagicianSituation magicianSituation = situation as MagicianSituation;
                if (magicianSituation != null)
                {
                    return magicianSituation;
                }
            }
            return null;
        }

        /// <summary>
        /// Constructing any Magician overwrites the static instance, so Create checks for null
        /// first to keep just one.
        /// </summary>
        public Magician()
        {
            mInstance = this;
        }

        private static Magician mInstance = null;
        public static Magician Instance
        {
            get
            {
                return mInstance;
            }
        }

        /// <summary>
        /// Example: in a world where the service is not valid, Create destroys any existing
        /// instance and leaves Instance null. Otherwise, a second call does nothing because an
        /// instance already exists.
        /// </summary>
        public static void Create()
        {
            if (!ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Magician))
            {
                Destroy();
            }
            else
            {
                if (mInstance == null)
                {
                    new Magician();
                }
            }
        }

        public static void Destroy()
        {
            Service.Destroy(mInstance);
            // Clearing the field lets a later Create build a new instance.
            mInstance = null;
        }

        public override ServiceType ServiceType
        {
            get { return ServiceType.Magician; }
        }

        public override string GetServiceTopic(Sim serviceSim)
        {
            return "Magician Service";
        }

        public override Situation GetTrickSituation(Situation parent)
        {
            // Each trick step is a new DoTrickSituation. The as cast gives null if parent is not a
            // ShowSituation.
            return new DoTrickSituation(parent as PerformerSituation.ShowSituation);
        }

        /// <summary>
        /// Passed to PerformerSituation by InternalCreateSituation in PerformerBase.
        /// </summary>
        public override string JigName
        {
            get
            {
                return "LevitateMagicianSoloJig";
            }
        }

        public override Slot TargetRoutingSlot
        {
            get
            {
                // Slot id passed with the jig to PerformerSituation as the routing target.
                return (Slot)824351308U;
            }
        }
    }
}
