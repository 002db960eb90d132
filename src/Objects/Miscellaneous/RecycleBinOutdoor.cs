/*
 * Outdoor recycle bin that sims can rummage like an outdoor trashcan, and that resets its trash
 * count weekly through an alarm. Rummaging picks a random entry from two parallel tables of object
 * and recipe names, creates that object and puts it in the rummager's inventory. The bin also
 * tracks the rummaging sim and whether the player has rummaged it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    internal class RecycleBinOutdoor : RecycleBin, IOutdoorAcceptsGarbage
    {
        public override void OnStartup()
        {
            base.OnStartup();
            AddInteraction(TrashcanOutside.Rummage.Singleton);
            // Adds a Sunday day-alarm with time argument 4 that calls EmptyBin, and keeps the
            // handle so Destroy can remove it; the alarm is re-added on every startup.
            this.mWeeklyEmptyAlarm = base.AddAlarmDay(4f, Sims3.Gameplay.Utilities.DaysOfTheWeek.Sunday, new AlarmTimerCallback(this.EmptyBin), "Weekly outdoor recyle bin empty alarm", Sims3.Gameplay.Utilities.AlarmType.NeverPersisted);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Removes the alarm only if one was registered, then resets the handle so a repeated
            // Destroy does nothing more.
            if (this.mWeeklyEmptyAlarm != Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle)
            {
                Sims3.Gameplay.Utilities.AlarmManager.Global.RemoveAlarm(this.mWeeklyEmptyAlarm);
                this.mWeeklyEmptyAlarm = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
            }
        }

        private void EmptyBin()
        {
            TrashUnitsUsed = 0;
        }

        #region IEnterable implementation

        /// <summary>
        /// Eight entry slots, four more than the indoor bin.
        /// </summary>
        public override Slot[] RouteEnterSlots
        {
            get
            {
                return new Slot[]
                {
                (Slot)0x31229A4Cu,
                (Slot)0x31229A4Du,
                (Slot)0x31229A4Eu,
                (Slot)0x31229A4Fu,
                (Slot)0x31229A48u,
                (Slot)0x31229A49u,
                (Slot)0x31229A4Au,
                (Slot)0x31229A4Bu
                };
            }
        }
        #endregion

        #region IOutdoorAcceptsGarbage implementation

        /// <summary>
        /// Handle of the weekly empty alarm; kInvalidHandle when none is registered.
        /// </summary>
        private AlarmHandle mWeeklyEmptyAlarm = AlarmHandle.kInvalidHandle;

        public bool HasBeenRummagedByPlayer
        {
            get { return this.mRummagedByPlayer; }
            set { this.mRummagedByPlayer = value; }
        }

        private bool mRummagedByPlayer = false;

        public Sim GetRummagingSim()
        {
            return this.mRummagingSim;
        }

        public void SetRummagingSim(Sim sim)
        {
            this.mRummagingSim = sim;
        }

        private Sim mRummagingSim = null;

        public void RummageBroadcasterCreate()
        {
        }

        public void RummageBroadcasterDestroy()
        {
        }

        /// <summary>
        /// Tunable interval handed to the rummage logic, 3 by default.
        /// </summary>
        public int RevealItemEveryXMinutes
        {
            get { return RecycleBinOutdoor.kRevealItemEveryXMinutes; }
        }

        public float RummageSTCInsultingChange
        {
            get { return RecycleBinOutdoor.kRummageSTCInsultingChange; }
        }

        [Tunable]
        private static int kRevealItemEveryXMinutes = 3;

        [Tunable]
        private static float kRummageSTCInsultingChange = 5f;

        /// <summary>
        /// Parallel to sRummagingFindsRecipeNames: GiveObject uses the same index in both, so the
        /// two arrays must keep matching length and order.
        /// </summary>
        private static readonly string[] sRummagingFindsMedatorNames = new string[]
        {
                "recyclingPile",
                "FoodSnackJuice",
                "IceCreamCarton"
        };

        private static readonly string[] sRummagingFindsRecipeNames = new string[]
        {
                "",
                "Juice",
                "IceCream"
        };

        /// <summary>
        /// Picks an index with RandomUtil.GetInt(Length - 1), creates that object with
        /// TrashPileInitParameters(true) and, if it is rummageable, passes it the recipe name at
        /// the same index. The item's owner is set to the actor's home lot, and it is destroyed if
        /// the actor's inventory will not take it.
        /// </summary>
        public void GiveObject(float netWorth, Sim actor)
        {
            int i = RandomUtil.GetInt(sRummagingFindsMedatorNames.Length - 1);
            string medName = sRummagingFindsMedatorNames[i];

            TrashPileInitParameters parameters = new TrashPileInitParameters(true);
            IGameObject o = GlobalFunctions.CreateObjectOutOfWorld(medName, null, parameters);

            IRecycleBinRummagable r = o as IRecycleBinRummagable;

            // IRecycleBinRummagable is implemented
            if (r != null)
            {
                r.OnRummaged(actor, sRummagingFindsRecipeNames[i]);
            }
            o.SetOwnerLot(actor.LotHome);

            if (!actor.Inventory.TryToAdd(o))
            {
                ((IScriptObject)o).Destroy();
            }
        }
        #endregion
    }
}
