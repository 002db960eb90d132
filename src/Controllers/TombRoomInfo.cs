/*
 * Stores the state of one tomb room: its name, owning marker, tomb type, fog status, final-room
 * flag with notification text, and which sims have visited or completed it. Visits and completions
 * are keyed by sim description id. ExportContent and ImportContent write and read the fog status,
 * name, tomb type, final flag and text under fixed property keys. The visit and completion records
 * and the owner are not part of that exported data.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Controllers
{
    [Persistable]
    public class TombRoomInfo
    {
        #region Persistence

        /// <summary>
        /// Each key pairs a value written in ExportContent with its read in ImportContent, so
        /// changing a key means earlier exported data no longer loads that value.
        /// </summary>
        const uint kFogStatus = 0x0887CEBB;
        const uint kName = 0x0898510C;

        const uint kTombType = 0x08A3EA5B;
        const uint kIsFinalRoom = 0x08A3EA5C;
        const uint kTnsText = 0x08A3EA5D;

        #endregion

        #region Attributes

		string mName;
		/// <summary>
		/// Excluded from persistence, so after loading the owner is unset until SetOwner or the
		/// owner-taking constructor supplies it.
		/// </summary>
		[Persistable(false)]
		TombRoomMarker mOwner;
		public TombType TombType = TombType.Normal;

		bool mIsFinalRoom = false;
		string mTnsText = null;

		#endregion

		#region Members

		public string Name
		{
			get { return mName; }
		}
		public TombRoomMarker Owner
		{
			get { return mOwner; }
		}
		public bool IsFinalRoom
		{
			get { return mIsFinalRoom; }
		}
		public string TnsText
		{
			get { return mTnsText; }
		}

		#endregion

		#region Methods

		public void SetName(string name)
		{
			mName = name;
		}
		public void SetOwner(TombRoomMarker owner)
		{
			mOwner = owner;
		}

        #endregion

        public FogStatus FogStatus = FogStatus.EnabledAndDrawing;
        /// <summary>
        /// Only the presence of a key matters; stored values are always true, because clearing a
        /// visit removes the entry.
        /// </summary>
        Dictionary<ulong, bool> mSimsThatHaveBeenToThisRoom = new Dictionary<ulong,bool>();
        List<ulong> mSimsWhoHaveCompletedThisTomb = new List<ulong>();

        public TombRoomInfo()
        {
        }

        public TombRoomInfo(TombRoomMarker owner)
            : this()
        {
            mOwner = owner;
        }

        /// <summary>
        /// A null list does nothing; repeating an id is harmless, since setting and removing are
        /// both idempotent.
        /// </summary>
        public void SetWhetherOrNotHouseholdHasBeenToThisRoom(List<ulong> householdMembers, bool hasBeenToRoom)
        {
            if ( householdMembers == null )
                return;
            foreach (ulong simId in householdMembers)
            {
                if (hasBeenToRoom)
                {
                    mSimsThatHaveBeenToThisRoom[simId] = true;
                }
                else
                {
                    // Note: We used to set the value to false, but that just wastes space, so...
                    mSimsThatHaveBeenToThisRoom.Remove(simId);
                }
            }
        }

        /// <summary>
        /// True as soon as any listed member has visited; a null or empty list gives false.
        /// </summary>
        public bool HasHouseholdBeenToThisRoom(List<ulong> householdMembers)
        {
            if (householdMembers != null)
            {
                foreach (ulong simId in householdMembers)
                {
                    if (mSimsThatHaveBeenToThisRoom.ContainsKey(simId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the current text, so after SetFinalRoom(true, "t") a call to SetFinalRoom(false)
        /// still leaves TnsText as "t".
        /// </summary>
        public void SetFinalRoom(bool isFinalRoom)
        {
            SetFinalRoom(isFinalRoom, mTnsText);
        }
        public void SetFinalRoom(bool isFinalRoom, string tnsText)
        {
            mIsFinalRoom = isFinalRoom;
            mTnsText = tnsText;
        }

        /// <returns>Whether or not the sim has complete the tomb</returns>
        public bool GiveCompletionCredit(Sim s)
        {
            // Credit is given once per sim: the first call for an id returns true, and later calls
            // for that id return false.
            if (!mSimsWhoHaveCompletedThisTomb.Contains(s.SimDescription.SimDescriptionId))
            {
                mSimsWhoHaveCompletedThisTomb.Add(s.SimDescription.SimDescriptionId);
                return true;
            }
            return false;
        }

        #region Persistence

        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteUint32(kFogStatus, (uint)FogStatus);
            writer.WriteString(kName, mName);

            writer.WriteUint32(kTombType, (uint)TombType);
            writer.WriteBool(kIsFinalRoom, mIsFinalRoom);
            writer.WriteString(kTnsText, mTnsText);

            return true;
        }
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            uint fogStatus;
            // A missing value reads as 0, and any number that is not a defined FogStatus falls
            // back to NeverOn.
            reader.ReadUint32(kFogStatus, out fogStatus, 0);
            // Validate our value.
            if (Enum.IsDefined(typeof(FogStatus), fogStatus))
            {
                FogStatus = (FogStatus)fogStatus;
            }
            else
            {
                FogStatus = FogStatus.NeverOn;
            }

            // A missing name becomes an empty string; the TNS text below likewise loads as empty
            // rather than null.
            reader.ReadString(kName, out mName, String.Empty);

            uint tombType;
            reader.ReadUint32(kTombType, out tombType, 0);
            // Validate our value.
            if (Enum.IsDefined(typeof(TombType), tombType))
            {
                TombType = (TombType)tombType;
            }
            else
            {
                // An unrecognized tomb type reverts to Normal, matching the field's default.
                TombType = TombType.Normal;
            }
            reader.ReadBool(kIsFinalRoom, out mIsFinalRoom, false);
            reader.ReadString(kTnsText, out mTnsText, String.Empty);

            return true;
        }

        #endregion
    }
}
