/*
 * Models the remains left after a plant is eaten as a trash pile that remembers who ate it and, if
 * the player already knows the plant, which plant it was. SetNames records both values,
 * ExportContent and ImportContent carry them through a save, and CreateTooltip turns them into
 * hover text, using generic wording when either is missing. OnStartup registers the item
 * component, the dispose interaction and a repeating decay alarm. When the alarm fires while the
 * pile is not in use, the pile fades out and the alarm is removed; Dispose also removes it.
 */
using System;
using System.Collections.Generic;
using Sims3;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Passport;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    public class HarvestableShreds : TrashPile 
    {
        /// <summary>
        /// Property stream key for the eater id; ImportContent and ExportContent must use the same
        /// key or the value is lost on load.
        /// </summary>
        private const uint kEaterIdKey = 202395584;

        private const uint kOldPlantLocKey = 202395638;

        /// <summary>
        /// Sets how long the first decay alarm waits after it is created.
        /// </summary>
        [Tunable]
        [TunableComment("How many sim hours it takes for the plant remains to decay into nothingness.")]
        private static float kDecayTime = 48;

        /// <summary>
        /// Passed to AddAlarmRepeating as the repeat interval, so a decay that was skipped because
        /// the pile was in use is retried this many minutes later.
        /// </summary>
        [Tunable]
        [TunableComment("How many sim minutes it should wait before trying to decay again, if the object was in use when it tried to decay previously.")]
        private static float kDecaySnoozeTime = 5f;

        /// <summary>
        /// Zero means no known eater, and CreateTooltip then shows the generic animal text.
        /// </summary>
        private ulong mEaterId;

        private AlarmHandle mDecayAlarm = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Stays empty unless the plant type was exposed to the player, in which case CreateTooltip
        /// shows the generic plant text.
        /// </summary>
        private string mOldPlantLocKey = String.Empty;

        /// <summary>
        /// plant must be non-null because its disclosure state is read without a check.
        /// </summary>
        public void SetNames(ulong eaterId, HarvestPlant plant)
        {
            mEaterId = eaterId;
            // The plant's name key is stored only when its type is already exposed, so the tooltip
            // never names a plant the player has not learned.
            if (plant.GetPlayerKnowledgeOfPlantType() == PlayerDisclosure.Exposed)
            {
                mOldPlantLocKey = plant.PlantDef.LocalizationKeyPlantName;
            }
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            // The &= keeps result false if the base import or any read fails, while still
            // attempting every read.
            result &= reader.ReadUint64(kEaterIdKey, out mEaterId, 0uL);
            result &= reader.ReadString(kOldPlantLocKey, out mOldPlantLocKey, string.Empty);
            // An id with no matching SimDescription is cleared, so the tooltip falls back to the
            // generic animal text.
            SimDescription simDescription = SimDescription.Find(mEaterId);
            if (simDescription == null) {
                mEaterId = 0UL;
            }
            
            return result;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            result &= writer.WriteUint64(kEaterIdKey, mEaterId);
            result &= writer.WriteString(kOldPlantLocKey, mOldPlantLocKey);
            return result;
        }

        protected override void CreateAlarmAndStartAgeEffects()
        {
            // The guard prevents a second alarm when this runs again while one is already
            // scheduled.
            if (mDecayAlarm == AlarmHandle.kInvalidHandle)
            {
                // For example, with the defaults the first decay attempt comes 48 sim hours after
                // startup, then every 5 sim minutes until one succeeds.
                mDecayAlarm = AddAlarmRepeating(kDecayTime, TimeUnit.Hours, AlarmCallbackDecay, kDecaySnoozeTime, TimeUnit.Minutes, "HarvestableShredsDecay", AlarmType.AlwaysPersisted);
            }
        }

        public override void OnStartup()
        {
            AddComponent<ItemComponent>(new List<Type>
            {
                typeof(Trashcan),
                typeof(Sim)
            });
            UpdateVisualState();
            CreateAlarmAndStartAgeEffects();
            AddInteraction(DisposeTrash.Singleton);
        }

        public override void Dispose()
        {
            // The alarm is removed before base disposal so its callback cannot run on a disposed
            // object.
            if (mDecayAlarm != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mDecayAlarm);
                mDecayAlarm = AlarmHandle.kInvalidHandle;
            }

            base.Dispose();
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            string eaterName = String.Empty;
            string eatenPlantName = String.Empty;
            SimDescription simDescription = SimDescription.Find(mEaterId);
            if (simDescription != null)
            {
                eaterName = simDescription.FullName;
            }
            else
            {
                eaterName = Localization.LocalizeString("Gameplay/Objects/Miscellaneous/HarvestableShreds:Animal", new object[0]);
            }
            if (!string.IsNullOrEmpty(mOldPlantLocKey))
            {
                eatenPlantName = Localization.LocalizeString(mOldPlantLocKey, new object[0]);
            }
            else
            {
                eatenPlantName = Localization.LocalizeString("Gameplay/Objects/Miscellaneous/HarvestableShreds:Plant", new object[0]);
            }
            string eatenTooltipText = Localization.LocalizeString("Gameplay/Objects/Miscellaneous/HarvestableShreds:Tooltip", new object[2]
            {
                eaterName,
                eatenPlantName
            });
            // The text is built once when the tooltip is created, and the lambda keeps returning
            // that same string.
            return new LiveUpdateSimpleTextTooltip(() => eatenTooltipText);
        }

        private void AlarmCallbackDecay()
        {
            // While the pile is in use the alarm is left alone and fires again after the repeat
            // interval.
            if (!InUse)
            {
                FadeOut(false, true);
                // Removing the alarm after fading stops the repeating alarm from firing again.
                RemoveAlarm(mDecayAlarm);
                mDecayAlarm = AlarmHandle.kInvalidHandle;
            }
        }
    }
}
