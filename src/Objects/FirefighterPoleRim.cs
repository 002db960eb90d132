/*
 * Manages a rim object tied to a FirefighterPole: each rim stores its parent pole's guid from its
 * creation parameters, and rims with no stored parent can be destroyed all at once.
 * UpdateVisibility moves the rim to the pole and clears its hidden flags when solid floor is found
 * at the pole's top. ApplyComplateFromObject copies another object's patterns onto the rim through
 * a design swap.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects
{
    public class FirefighterPoleRim : GameObject
    {
        public class RimInitParameters : Simulator.ObjectInitParameters
        {
            public ObjectGuid PoleParentID;

            protected RimInitParameters()
            {
            }
            public RimInitParameters(ObjectGuid guid)
            {
                PoleParentID = guid;
            }
        }

        /// <summary>
        /// Stays InvalidObjectGuid unless RimInitParameters were supplied at creation;
        /// HasPoleParent treats that value as having no parent.
        /// </summary>
        private ObjectGuid mPoleParentID = ObjectGuid.InvalidObjectGuid;

        public FirefighterPoleRim()
        {
        }

        /// <summary>
        /// Reads the parameters before base.OnCreation runs; any other parameter type leaves the
        /// rim without a parent.
        /// </summary>
        public override void OnCreation()
        {
            FirefighterPoleRim.RimInitParameters rimInitParameters = Simulator.GetObjectInitParameters(ObjectId) as FirefighterPoleRim.RimInitParameters;
            if (rimInitParameters != null)
            {
                this.mPoleParentID = rimInitParameters.PoleParentID;
            }
            base.OnCreation();
        }

        /// <summary>
        /// Only checks whether a parent id was stored, not whether that pole still exists, and
        /// destroys each rim without one.
        /// </summary>
        public static void CleanupOrphanedRims()
        {
            FirefighterPoleRim[] objects = Queries.GetObjects<FirefighterPoleRim>();
            FirefighterPoleRim[] array = objects;
            for (int i = 0; i < array.Length; i++)
            {
                FirefighterPoleRim firefighterPoleRim = array[i];
                if (!firefighterPoleRim.HasPoleParent())
                {
                    firefighterPoleRim.Destroy();
                }
            }
        }

        /// <summary>
        /// Returning false reports that nothing was imported for the rim.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            return false;
        }

        public bool HasPoleParent()
        {
            return this.mPoleParentID != ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// Pulls named patterns from obj and builds a swap for this rim; when SetupDesignSwap
        /// returns null, nothing is applied.
        /// </summary>
        public void ApplyComplateFromObject(GameObject obj)
        {
            SortedList<string, bool> namedPatterns = new SortedList<string, bool>();
            SortedList<string, Complate> sortedList = Complate.ExtractPatterns(obj.ObjectId, namedPatterns);
            DesignModeSwap designModeSwap = Complate.SetupDesignSwap(base.ObjectId, sortedList, false, namedPatterns);
            if (designModeSwap != null)
            {
                designModeSwap.ApplyToObject();
            }
        }

        /// <summary>
        /// First tests for floor at the pole's x and z, raised to the height of the first top slot;
        /// if none is found, tests the first eight top slots in turn, so Top must hold at least
        /// eight. When no floor is found, the hidden flags are left as they were, and a destroyed
        /// pole simply unhides the rim. In every case the rim then moves to the pole's position.
        /// </summary>
        public void UpdateVisibility(GameObject pole)
        {
            if (!pole.HasBeenDestroyed)
            {
                LotLocation result = LotLocation.Invalid;
                ulong lotId = pole.LotCurrent.LotId;
                Vector3 position = pole.Position;
                position.y = pole.GetPositionOfSlot(FirefighterPole.RoutingSlots.Top[0]).y;
                World.GetLotLocationAtFloor(position, ref result);
                if (World.HasSolidFloor(lotId, result))
                {
                    this.SetHiddenFlags(HiddenFlags.Nothing);
                }
                else
                {
                    for (int i = 0; i < 8; i++)
                    {
                        position = pole.GetPositionOfSlot(FirefighterPole.RoutingSlots.Top[i]);
                        World.GetLotLocationAtFloor(position, ref result);
                        if (World.HasSolidFloor(lotId, result))
                        {
                            this.SetHiddenFlags(HiddenFlags.Nothing);
                            break;
                        }
                    }
                }
            }
            else
            {
                this.SetHiddenFlags(HiddenFlags.Nothing);
            }
            this.SetPosition(pole.Position);
        }
    }
}
