/*
 * Keeps the set of distinct lots a Sim has visited for the broom-riding skill and carries it
 * through cloning, saving, loading and travel. Lots enter only through AddLotVisited, which skips
 * duplicates; export stores their ids under one key, import rebuilds the list from ids that still
 * resolve to lots, and travel merges reuse the same duplicate check.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Generic hobby for brooms.
    /// </summary>
    public class BroomRidingSkill : Skill
    {
        private const uint kHashBroomRidingSkill = 0xFD9F00EA;
        private const uint kHashLotIDsVisited = 0x11C55D22;

        private List<Lot> mLotsVisited = new List<Lot>();

        public BroomRidingSkill() { }
        public BroomRidingSkill(SkillNames skill) : base(skill) { }

        public void AddLotVisited(Lot lot)
        {
            // Contains is a linear scan, so visiting lots A, B, A leaves a count of 2.
            if (!mLotsVisited.Contains(lot))
            {
                mLotsVisited.Add(lot);
            }
        }

        public int GetNumLotsVisited()
        {
            return mLotsVisited.Count;
        }

        /// <summary>
        ///  Cloning skill. You need to assign owner
        /// </summary>
        /// <param name="owner">skill is associated with</param>
        /// <returns></returns>
        public override Skill Clone(SimDescription owner)
        {
            BroomRidingSkill clonedSkill = base.Clone(owner) as BroomRidingSkill;
            // The clone starts with an empty visit list, whatever the base clone carried over.
            clonedSkill.mLotsVisited = new List<Lot>();
            return clonedSkill;
        }

        public override uint GetSkillHash()
        {
            return kHashBroomRidingSkill;
        }

        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);

            // Export lots visited
            ulong[] lotIds = new ulong[mLotsVisited.Count];
            for (int i = 0; i < mLotsVisited.Count; i++)
            {
                lotIds[i] = mLotsVisited[i].LotId;
            }
            // Written even when no lots were visited, as a zero-length array.
            writer.WriteUint64(kHashLotIDsVisited, lotIds);

            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);

            // Import lots visited
            ulong[] lotIds;
            if (reader.ReadUint64(kHashLotIDsVisited, out lotIds) && lotIds != null)
            {
                // Clearing happens only when the key was read and non-null; otherwise lots already
                // in the list are kept.
                mLotsVisited.Clear();

                for (int i = 0; i < lotIds.Length; i++)
                {
                    Lot lot = LotManager.GetLot(lotIds[i]);
                    // Ids whose lot no longer resolves are dropped, so the count can shrink after
                    // a load.
                    if (lot != null)
                    {
                        mLotsVisited.Add(lot);
                    }
                }
            }

            return true;
        }

        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            BroomRidingSkill broomSkill = skill as BroomRidingSkill;
            if (broomSkill == null) return;

            // The merged lots go through AddLotVisited, so a lot seen on both sides is counted once.
            foreach (Lot lot in broomSkill.mLotsVisited)
            {
                AddLotVisited(lot);
            }
        }
    }
}
