/*
 * Awards the Parent of Robotics time statue to the Sim who installs the sentience trait chip into
 * a top-quality robot they built themselves. AddEventListeners subscribes OnInstalledTraitChip to
 * trait-chip installation events, and RemoveEventListeners drops it. The handler applies every
 * check and then calls the base MakeSimBreakTheRecord. The static CheckForRoboticistMultiplier
 * needs no instance and reports the relationship gain multiplier for a pair of Sims.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Dialogs;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.TimeTravel
{
    public class ParentOfRoboticsRecordData : TimeStatueRecordData
    {
        [Tunable]
        public static string kTimeStatueIconPngName = "Time_Almanac_Statue02";

        [Tunable]
        public static string kTimeStatueImagePngName = "Time_Almanac_Statue02";

        [Tunable]
        [TunableComment("LTR gains between ServoBots and the Honored Roboticist are multiplied by this amount. For example, 2 means double LTR gains")]
        public static float kLTRGainMultiplier = 2f;

        [Tunable]
        [TunableComment("Price for selling ServoBots while you have the Honored Roboticist buff are multiplied by this amount. For example, 2 means double price")]
        public static float kSellPriceMultiplier = 2f;

        public ParentOfRoboticsRecordData()
        {
            mType = TimeStatueType.ParentOfRobotics;
            mStatueIcon = ResourceKey.CreatePNGKey(kTimeStatueIconPngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
            mStatueImage = ResourceKey.CreatePNGKey(kTimeStatueImagePngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
        }

        public override void AddEventListeners()
        {
            mTraitChipsInstalledListener = EventTracker.AddListener(EventTypeId.kInstalledTraitChip, OnInstalledTraitChip);
        }

        public override void RemoveEventListeners()
        {
            EventTracker.RemoveListener(mTraitChipsInstalledListener);
            mTraitChipsInstalledListener = null;
        }

        /// <summary>
        /// The event's actor is the installer and its target is the robot. Every one of these must
        /// hold: the chip is Sentience, the world is not the future world, the target is a Sim with
        /// CASRobotData, and the installer is older than a teen, is not already the holder and is
        /// the robot's recorded creator. The robot's BotQualityLevel must also be exactly 10.
        /// </summary>
        public ListenerAction OnInstalledTraitChip(Event e)
        {
            TraitChipEvent traitEvent = e as TraitChipEvent;
            if (!(traitEvent.installedChip != TraitChipName.Sentience || GameUtils.IsFutureWorld()))
            {
                Sim botSim = traitEvent.TargetObject as Sim;
                if (botSim != null)
                {
                    CASRobotData data = botSim.SimDescription.SupernaturalData as CASRobotData;
                    if (!(traitEvent.Actor.SimDescription.TeenOrBelow || data == null || traitEvent.Actor.SimDescription.SimDescriptionId == mRecordHolderId || traitEvent.Actor.SimDescription.SimDescriptionId != data.CreatorSim || data.BotQualityLevel != 10))
                    {
                        MakeSimBreakTheRecord(traitEvent.Actor as Sim);
                    }
                }
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// Symmetric in its two arguments. It returns true with kLTRGainMultiplier when either Sim
        /// is instantiated and has the HonoredRoboticist buff while the other is an EP11 bot;
        /// otherwise it returns false with 1. For example, a buffed Sim paired with a bot yields 2
        /// by default, in either argument order.
        /// </summary>
        public static bool CheckForRoboticistMultiplier(SimDescription simA, SimDescription simB, out float multiplier)
        {
            if ((simA.CreatedSim != null && simA.CreatedSim.BuffManager.HasElement(BuffNames.HonoredRoboticist) && simB.IsEP11Bot) || (simB.CreatedSim != null && simB.CreatedSim.BuffManager.HasElement(BuffNames.HonoredRoboticist) && simA.IsEP11Bot))
            {
                multiplier = kLTRGainMultiplier;
                return true;
            }
            // 1 leaves a gain unchanged if a caller multiplies by it without checking the return
            // value.
            multiplier = 1f;
            return false;
        }

        private EventListener mTraitChipsInstalledListener;
    }
}
