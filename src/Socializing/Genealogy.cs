/*
 * Keeps one Sim's family-tree links: natural parents, children, one partner with a partner type,
 * and two cached lists (ancestors and siblings) that are built on demand. Static and instance
 * predicates answer kinship questions by walking these lists. The mutators keep links two-way and
 * clear the caches of every record whose derived lists depend on the change.
 * PurgeDistantGenealogyRelations flood-fills outward from chosen roots in priority order and wipes
 * records that lie past each root's allowed distance. Export writes description ids; import parks
 * ids in ImportData until CommitImportData or PostHouseholdImportFixup turns them back into
 * references. A nested set of cheat interactions exposes these operations in a debug menu.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Socializing
{
    /// <summary>
    /// One record per Sim. Relatives point at each other's records, and List lookups match records
    /// through the overridden Equals, so two records carrying the same description id count as the
    /// same relative.
    /// </summary>
    [Persistable]
    public class Genealogy : IExportableContent, IGenealogy
    {
        /// <summary>
        /// Full description. It can be null while only the mini description is known; the
        /// SimDescription getter fills it lazily by id.
        /// </summary>
        private Sims3.Gameplay.CAS.SimDescription mSim;
        private IMiniSimDescription mMiniSim;
        /// <summary>
        /// Returned by ToString. It is set from FullName at construction or read back by
        /// ImportContent.
        /// </summary>
        private string mName;
        /// <summary>
        /// Every entry should list this record in its mNaturalParents; AddChild and
        /// RemoveDirectRelation always update both sides together.
        /// </summary>
        private List<Genealogy> mChildren = new List<Genealogy>();
        /// <summary>
        /// Holds at most two entries when changed through AddChild, which ignores a child that
        /// already has two parents.
        /// </summary>
        private List<Genealogy> mNaturalParents = new List<Genealogy>();
        /// <summary>
        /// The single partner link, whatever the relationship stage; mPartnerType tells married,
        /// engaged or dating apart, and the two records point at each other.
        /// </summary>
        private Genealogy mSpouse;
        private PartnerType mPartnerType;

        /// <summary>
        /// Cache of all natural ancestors, nearest first. Null means stale; the Ancestors getter
        /// rebuilds it and ClearDerivedData drops it.
        /// </summary>
        private List<Genealogy> mAncestors;
        /// <summary>
        /// Has two roles. With parents it caches the parents' other children; without parents it is
        /// the explicit sibling list written by AddSibling, which ClearDerivedData leaves in place.
        /// </summary>
        private List<Genealogy> mSiblings;

        /// <summary>
        /// The description is dereferenced at once, so it must not be null.
        /// </summary>
        public Genealogy(Sims3.Gameplay.CAS.SimDescription sim)
        {
            this.mSim = sim;
            this.mName = sim.FullName;
        }

        /// <summary>
        /// Builds a record that holds only a display name, with no description attached.
        /// </summary>
        private Genealogy(string name)
        {
            this.mName = name;
        }

        /// <summary>
        /// Used by Clone, which then fills every field itself.
        /// </summary>
        private Genealogy()
        {
        }

        #region IGenealogy Members

        /// <summary>
        /// The copy is shallow. The lists are new, but they hold the same relative records, null
        /// lists stay null, and the partner still points back at this original rather than at the
        /// clone.
        /// </summary>
        public IGenealogy Clone()
        {
            return new Genealogy()
            {
                mSim = mSim,
                mMiniSim = mMiniSim,
                mName = mName,
                mSpouse = mSpouse,
                mPartnerType = mPartnerType,
                mChildren = mChildren == null ? null : new List<Genealogy>(mChildren),
                mNaturalParents = mNaturalParents == null ? null : new List<Genealogy>(mNaturalParents),
                mAncestors = mAncestors == null ? null : new List<Genealogy>(mAncestors),
                mSiblings = mSiblings == null ? null : new List<Genealogy>(mSiblings)
            };
        }

        /// <summary>
        /// Pairs with Clone to roll relation state back. Only this record changes: relatives'
        /// reverse links are not touched, and mSim and mMiniSim keep their current values. Input of
        /// any other IGenealogy type is ignored.
        /// </summary>
        public void RestoreGeneology(IGenealogy oldGeneology)
        {
            if (oldGeneology is Genealogy)
            {
                Genealogy old = oldGeneology as Genealogy;
                mName = old.mName;
                mSpouse = old.mSpouse;
                mPartnerType = old.mPartnerType;
                mChildren = old.mChildren == null ? null : new List<Genealogy>(old.mChildren);
                mNaturalParents = old.mNaturalParents == null ? null : new List<Genealogy>(old.mNaturalParents);
                mAncestors = old.mAncestors == null ? null : new List<Genealogy>(old.mAncestors);
                mSiblings = old.mSiblings == null ? null : new List<Genealogy>(old.mSiblings);
            }
        }

        /// <summary>
        /// The SimDescription getter may first resolve the full description through mMiniSim. If
        /// neither description can be found, the Sim counts as not alive.
        /// </summary>
        public bool IsAlive()
        {
            if (SimDescription == null)
            {
                return mMiniSim != null && mMiniSim.IsDead == false;
            }

            return (SimDescription.DeathStyle == SimDescription.DeathType.None);
        }

        /// <summary>
        /// Looks through the grandchild's natural parents only, so step and in-law links never
        /// count.
        /// </summary>
        public static bool IsGrandparent(Genealogy grandparent, Genealogy grandchild)
        {
            foreach (Genealogy parent in grandchild.mNaturalParents)
            {
                if (IsParent(grandparent, parent))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsGrandchild(Genealogy grandchild, Genealogy grandparent)
        {
            return IsGrandparent(grandparent, grandchild);
        }

        /// <summary>
        /// Contains goes through the overridden Equals, so a different record for the same Sim id
        /// also matches.
        /// </summary>
        public static bool IsParent(Genealogy parent, Genealogy child)
        {
            return child.mNaturalParents.Contains(parent);
        }

        /// <summary>
        /// Only a married partner counts. An engaged or dating partner's parents are not
        /// parents-in-law.
        /// </summary>
        public static bool IsParentInLaw(Genealogy parent, Genealogy child)
        {
            if (child.Spouse != null && child.mPartnerType == PartnerType.Spouse)
            {
                return child.mSpouse.mNaturalParents.Contains(parent);
            }
            return false;
        }

        public static bool IsChild(Genealogy child, Genealogy parent)
        {
            return IsParent(parent, child);
        }

        public static bool IsChildInLaw(Genealogy child, Genealogy parent)
        {
            return IsParentInLaw(parent, child);
        }

        /// <summary>
        /// A natural parent is never a step parent. Otherwise the candidate must be the married
        /// partner of one of the natural parents, read from that parent's mSpouse.
        /// </summary>
        public static bool IsStepParent(Genealogy stepparent, Genealogy stepchild)
        {
            if (IsParent(stepparent, stepchild))
            {
                return false;
            }

            foreach (Genealogy parent in stepchild.mNaturalParents)
            {
                if (parent.mSpouse == stepparent && parent.mPartnerType == PartnerType.Spouse)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsStepChild(Genealogy stepchild, Genealogy stepparent)
        {
            return IsStepParent(stepparent, stepchild);
        }

        /// <summary>
        /// Parents whose description is not female form the father's side. A sibling of such a
        /// parent matches, and so does that sibling's partner of any type, so dating or engaged
        /// partners also count as aunts and uncles.
        /// </summary>
        public static bool IsFatherSideUncle(Genealogy uncle, Genealogy nephew)
        {
            foreach (Genealogy parent in nephew.Parents)
            {
                if (!parent.IMiniSimDescription.IsFemale)
                {
                    foreach (Genealogy grandParentSibling in parent.Siblings)
                    {
                        if (grandParentSibling == uncle || grandParentSibling.Spouse == uncle)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of IsFatherSideUncle, restricted to female parents.
        /// </summary>
        public static bool IsMotherSideUncle(Genealogy uncle, Genealogy nephew)
        {
            foreach (Genealogy parent in nephew.Parents)
            {
                if (parent.IMiniSimDescription.IsFemale)
                {
                    foreach (Genealogy grandParentSibling in parent.Siblings)
                    {
                        if (grandParentSibling == uncle || grandParentSibling.Spouse == uncle)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as the two side-specific versions, with both parents checked regardless of
        /// sex.
        /// </summary>
        public static bool IsUncle(Genealogy uncle, Genealogy nephew)
        {
            foreach (Genealogy parent in nephew.Parents)
            {
                foreach (Genealogy grandParentSibling in parent.Siblings)
                {
                    if (grandParentSibling == uncle || grandParentSibling.Spouse == uncle)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool IsNephew(Genealogy nephew, Genealogy uncle)
        {
            return IsUncle(uncle, nephew);
        }

        /// <summary>
        /// Goes down one generation through natural parents and asks IsGrandparent, three natural
        /// generations in all.
        /// </summary>
        public static bool IsGreatGrandparent(Genealogy greatGrandparent, Genealogy greatGrandchild)
        {
            foreach (Genealogy parent in greatGrandchild.mNaturalParents)
            {
                if (IsGrandparent(greatGrandparent, parent))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsGreatGrandchild(Genealogy greatGrandchild, Genealogy greatGrandparent)
        {
            return IsGreatGrandparent(greatGrandparent, greatGrandchild);
        }

        /// <summary>
        /// Reads only sim1's sibling list, which may be built on this call. Explicit lists written
        /// by AddSibling contain every member of the group, so they answer the same either way
        /// round.
        /// </summary>
        public static bool IsSibling(Genealogy sim1, Genealogy sim2)
        {
            return sim1.Siblings.Contains(sim2);
        }

        /// <summary>
        /// Full and half siblings are excluded first. The test then matches when a natural parent
        /// of sim1 is married to a natural parent of sim2; for example, sim1's mother married to
        /// sim2's father.
        /// </summary>
        public static bool IsStepSibling(Genealogy sim1, Genealogy sim2)
        {
            if (IsSibling(sim1, sim2))
            {
                return false;
            }
            foreach (Genealogy parent1 in sim1.mNaturalParents)
            {
                foreach (Genealogy parent2 in sim2.mNaturalParents)
                {
                    if (parent1.mSpouse == parent2 && parent1.mPartnerType == PartnerType.Spouse)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs more than two parents between them and exactly one in common. Parents {M,F1} and
        /// {M,F2} give 4 and 1, so true. {M,F} and {M,F} give 2 in common, so false. {M} and {M,F}
        /// give 3 and 1, so true.
        /// </summary>
        public static bool IsHalfSibling(Genealogy sim1, Genealogy sim2)
        {
            // With two or fewer parents in total, one shared parent could be the only parent
            // either Sim has, so that case is not treated as half.
            if (sim1.mNaturalParents.Count + sim2.mNaturalParents.Count <= 2)
            {
                return false;
            }
            int commonParents = 0;
            foreach (Genealogy parent in sim1.mNaturalParents)
            {
                if (sim2.mNaturalParents.Contains(parent))
                {
                    commonParents++;
                }
            }
            return commonParents == 1;
        }

        /// <summary>
        /// Tried from both sides. The married partner's sibling matches, and so does the partner of
        /// that sibling (of any partner type).
        /// </summary>
        public static bool IsSiblingInLaw(Genealogy sim1, Genealogy sim2)
        {
            if (sim1.Spouse != null && sim1.mPartnerType == PartnerType.Spouse)
            {
                foreach (Genealogy spouseSibling in sim1.mSpouse.Siblings)
                {
                    if (spouseSibling == sim2 || spouseSibling.Spouse == sim2)
                    {
                        return true;
                    }
                }
            }
            if (sim2.Spouse != null && sim2.mPartnerType == PartnerType.Spouse)
            {
                foreach (Genealogy spouseSibling in sim2.mSpouse.Siblings)
                {
                    if (spouseSibling == sim1 || spouseSibling.Spouse == sim1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// First cousins only: some natural parent of sim1 is a sibling of some natural parent of
        /// sim2.
        /// </summary>
        public static bool IsCousin(Genealogy sim1, Genealogy sim2)
        {
            foreach (Genealogy parent1 in sim1.mNaturalParents)
            {
                foreach (Genealogy parent2 in sim2.mNaturalParents)
                {
                    if (parent1.Siblings.Contains(parent2))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool IsBloodRelated(Genealogy sim1, Genealogy sim2)
        {
            return sim1.IsBloodRelated(sim2);
        }

        /// <summary>
        /// Bots are never ruled out. For everyone else the blood, step and future-descendant tests
        /// run in that order and the first true result wins.
        /// </summary>
        public bool IsSufficientlyRelatedToRuleOutRomance(Genealogy other)
        {
            if ((other.SimDescription != null && other.SimDescription.IsEP11Bot) ||
                (mSim != null && mSim.IsEP11Bot))
            {
                return false;
            }

            if (IsBloodRelated(other))
            {
                return true;
            }

            if (this.IsStepRelated(other))
            {
                return true;
            }

            if (this.IsFutureBloodRelated(other))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Three cases count: the two Sims' natural parents are married to each other; other is the
        /// married partner of one of this record's parents; or this record is the married partner
        /// of one of other's parents.
        /// </summary>
        public bool IsStepRelated(Genealogy other)
        {
            foreach (Genealogy parent1 in this.mNaturalParents)
            {
                foreach (Genealogy parent2 in other.mNaturalParents)
                {
                    if (parent1.mSpouse == parent2 && parent1.mPartnerType == PartnerType.Spouse)
                    {
                        return true;
                    }
                }
            }
            foreach (Genealogy parent1 in this.mNaturalParents)
            {
                if (parent1.mSpouse == other && parent1.mPartnerType == PartnerType.Spouse)
                {
                    return true;
                }
            }
            foreach (Genealogy parent2 in other.mNaturalParents)
            {
                if (parent2.mSpouse == this && parent2.mPartnerType == PartnerType.Spouse)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Without a full description on the other record the answer is false. Otherwise
        /// FutureDescendantService is asked in both directions, so ancestry either way counts.
        /// </summary>
        public bool IsFutureBloodRelated(Genealogy other)
        {
            if (other.SimDescription == null) return false;

            //can't compare future /past relatives with anything else other than prev gen or next gen sims
            if (FutureDescendantService.IsAncestorOf(this.SimDescription, other.SimDescription) ||
                FutureDescendantService.IsAncestorOf(other.SimDescription, this.SimDescription))
                return true;

            return false ;

        }
        /// <summary>
        /// Covers direct ancestry either way, siblings, aunts and uncles of any generation (a
        /// sibling of any ancestor, from either side), and first cousins. Second cousins and more
        /// distant ones are not matched. The Ancestors and Siblings caches may be built along the
        /// way.
        /// </summary>
        public bool IsBloodRelated(Genealogy other)
        {
            if (Ancestors.Contains(other))
            {
                return true;
            }
            if (other.Ancestors.Contains(this))
            {
                return true;
            }
            if (Siblings.Contains(other))
            {
                return true;
            }
            foreach (Genealogy ancestor in Ancestors)
            {
                if (ancestor.Siblings.Contains(other))
                {
                    return true;
                }
            }
            foreach (Genealogy ancestor in other.Ancestors)
            {
                if (ancestor.Siblings.Contains(this))
                {
                    return true;
                }
            }
            foreach (Genealogy parent1 in this.mNaturalParents)
            {
                foreach (Genealogy parent2 in other.mNaturalParents)
                {
                    if (parent1.Siblings.Contains(parent2))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when other appears in this record's ancestor list, that is, other is the ancestor.
        /// </summary>
        public bool IsAncestor(Genealogy other)
        {
            if (Ancestors.Contains(other))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Natural parents first, then the married partner of any natural parent.
        /// </summary>
        public bool IsParentOrStepParent(Genealogy other)
        {
            if (mNaturalParents.Contains(other))
            {
                return true;
            }
            foreach (Genealogy parent in mNaturalParents)
            {
                if (parent.mSpouse == other && parent.mPartnerType == PartnerType.Spouse)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A child with two parents is ignored. A parentless child brings along its explicit
        /// siblings, so the whole group gains the parent together. For each Sim not yet a child,
        /// caches are cleared on this record, the child, the existing children and every ancestor.
        /// Links are then made in both directions, and events fire when both records have
        /// descriptions and this Sim is instantiated.
        /// </summary>
        public void AddChild(IGenealogy iChild)
        {
            Genealogy child = iChild as Genealogy;

            if (child.mNaturalParents.Count == 2)
            {
                return;
            }

            List<Genealogy> children = new List<Genealogy>();
            // With parents present, the child's siblings are derived from those parents and are
            // not adopted here.
            if (child.mNaturalParents.Count == 0)
            {
                children.AddRange(child.Siblings);
            }

            children.Add(child);

            foreach (Genealogy thisChild in children)
            {
                if (!this.mChildren.Contains(thisChild))
                {
                    ClearDerivedData();
                    // The parent is linked only after this clear. A parentless child therefore
                    // keeps its explicit mSiblings, because ClearDerivedData drops that list only
                    // when parents exist.
                    thisChild.ClearDerivedData();
                    // Existing children get new siblings through this parent, so their cached
                    // lists go stale.
                    foreach (Genealogy grandChild in this.mChildren)
                    {
                        grandChild.ClearDerivedData();
                    }
                    // Clear marks for our parents and their ancestors.
                    List<Genealogy> pending = new List<Genealogy>();
                    pending.AddRange(this.mNaturalParents);
                    // Breadth-first walk up every line of natural parents. An ancestor reached by
                    // two lines is cleared once for each line.
                    while (pending.Count > 0)
                    {
                        Genealogy parent = pending[0];
                        pending.RemoveAt(0);
                        parent.ClearDerivedData();
                        pending.AddRange(parent.mNaturalParents);
                    }

                    this.mChildren.Add(thisChild);
                    thisChild.mNaturalParents.Add(this);

                    if (thisChild.mSim != null &&
                        thisChild.IMiniSimDescription.IsEP11Bot == false &&
                        this.mSim != null &&
                        this.mSim.CreatedSim != null)
                    {
                        // Both events carry the instantiated child's Sim.
                        EventTracker.SendEvent(new GotChildAndAgeTransitionEvent(this.mSim.CreatedSim, thisChild.mSim.CreatedSim, false));
                        EventTracker.SendEvent(EventTypeId.kChildBornOrAdopted, null, thisChild.mSim.CreatedSim);
                    }
                }
            }
        }

        /// <summary>
        /// Gives up when the two Sims have more than two natural parents between them. Each parent
        /// of one Sim that is missing from the other adopts that other Sim, so the sibling link
        /// comes from shared parents. When neither Sim has a parent, the explicit sibling groups
        /// are merged instead.
        /// </summary>
        public void AddSibling(IGenealogy iSibling)
        {
            Genealogy sim = iSibling as Genealogy;
            int totalParents = this.mNaturalParents.Count + sim.mNaturalParents.Count;
            if (totalParents > 2)
            {
                return;
            }

            // With this {M} and sim {F}, M adopts sim here. The next loop then sees sim's parents
            // {F, M}, and F adopts this Sim, so both end up with {M, F}.
            if (this.mNaturalParents.Count > 0)
            {
                foreach (Genealogy parent in this.mNaturalParents)
                {
                    if (!sim.mNaturalParents.Contains(parent))
                    {
                        parent.AddChild(sim);
                    }
                }
            }

            if (sim.mNaturalParents.Count > 0)
            {
                foreach (Genealogy parent in sim.mNaturalParents)
                {
                    if (!this.mNaturalParents.Contains(parent))
                    {
                        parent.AddChild(this);
                    }
                }
            }


            // totalParents was counted before any adoption, so this branch runs only when neither
            // Sim had a parent to begin with.
            if (totalParents == 0)
            {
                // Union of both groups. If A already lists B and A.AddSibling(C) runs, everyone
                // becomes {A, C, B}, and A gets {C, B}, C gets {A, B} and B gets {A, C}.
                List<Genealogy> everyone = new List<Genealogy>();
                everyone.Add(this);
                everyone.Add(sim);
                foreach (Genealogy me in this.Siblings)
                {
                    if (!everyone.Contains(me))
                    {
                        everyone.Add(me);
                    }
                }
                foreach (Genealogy he in sim.Siblings)
                {
                    if (!everyone.Contains(he))
                    {
                        everyone.Add(he);
                    }
                }
                foreach (Genealogy he in everyone)
                {
                    // The Siblings getter returns the stored list itself, so Clear and AddRange
                    // rewrite each member's mSiblings in place.
                    he.Siblings.Clear();
                    he.Siblings.AddRange(everyone);
                    he.Siblings.Remove(he);
                }
            }
        }

        public void Marry(IGenealogy iOther)
        {
            this.ApplySpouseUpdate(iOther, PartnerType.Spouse);
        }

        public void Engage(IGenealogy iOther)
        {
            this.ApplySpouseUpdate(iOther, PartnerType.Engaged);
        }

        public void Dating(IGenealogy iOther)
        {
            this.ApplySpouseUpdate(iOther, PartnerType.Dating);
        }

        /// <summary>
        /// Sets both records to point at each other and gives both the same partner type.
        /// </summary>
        private void ApplySpouseUpdate(IGenealogy iOther, PartnerType type)
        {
            Genealogy other = iOther as Genealogy;
            this.mSpouse = other;
            this.mPartnerType = type;
            this.mSpouse.mPartnerType = type;
            other.mSpouse = this;
        }

        public PartnerType PartnerType
        {
            get
            {
                return mPartnerType;
            }
            // The setter copies the new type to the partner, keeping both sides equal.
            set
            {
                mPartnerType = value;

                // If we have a spouse, need to update bi-directionally
                if (this.mSpouse != null)
                {
                    this.mSpouse.mPartnerType = mPartnerType;
                }
            }
        }
        /// <summary>
        /// The argument is not read; the current partner is the one unlinked. The record must have
        /// a partner, because mSpouse is dereferenced right away.
        /// </summary>
        public void Divorce(IGenealogy iOther)
        {
            this.mSpouse.mSpouse = null;
            this.mSpouse.mPartnerType = PartnerType.None;
            this.mSpouse = null;
            this.mPartnerType = PartnerType.None;
        }

        /// <summary>
        /// Checks partner, then child, then parent, then sibling, and removes only the first
        /// relation that matches. Caches of both records are cleared at the end whatever branch
        /// ran.
        /// </summary>
        public void RemoveDirectRelation(IGenealogy iOther)
        {
            Genealogy other = iOther as Genealogy;
            if (this.mSpouse == other)
            {
                this.mSpouse.ClearDerivedData();
                this.mSpouse = null;
                other.mSpouse = null;
                this.mPartnerType = PartnerType.None;
                other.mPartnerType = PartnerType.None;
                // Removing a partner also removes this record as parent of each of that partner's
                // children, so shared children lose this parent as well.
                foreach (Genealogy child in other.mChildren)
                {
                    this.mChildren.Remove(child);
                    child.mNaturalParents.Remove(this);
                    child.ClearDerivedData();
                }
            }
            else if (this.mChildren.Contains(other))
            {
                this.mChildren.Remove(other);
                other.mNaturalParents.Remove(this);
            }
            else if (other.mChildren.Contains(this))
            {
                other.mChildren.Remove(this);
                this.mNaturalParents.Remove(other);
            }
            else if (this.Siblings.Contains(other))
            {
                this.Siblings.Remove(other);
                other.Siblings.Remove(this);
                // Remove half sibling relations, too.
                List<Genealogy> parents = new List<Genealogy>(this.mNaturalParents);
                foreach (Genealogy parent in parents)
                {
                    if (parent.mChildren.Contains(other))
                    {
                        parent.mChildren.Remove(this);
                        this.mNaturalParents.Remove(parent);
                    }
                    parent.ClearDerivedData();
                }
            }
            other.ClearDerivedData();
            this.ClearDerivedData();
        }

        /// <summary>
        /// Only the derived caches change; every link stays in place.
        /// </summary>
        public void SimDies()
        {
            this.ClearDerivedData();
        }

        /// <summary>
        /// Roots are pushed with key -Second, and the queue pops the smallest key first, so a root
        /// with a larger Second is expanded first. Each partner, child, sibling or parent link adds
        /// one. A record k steps from a root of value s gets key k - s and is purged once that
        /// exceeds 0; for s = 2, relatives up to 2 steps survive and those 3 or more away are
        /// wiped. Roots themselves are never purged.
        /// </summary>
        public static void PurgeDistantGenealogyRelations(List<Pair<Genealogy, int>> roots)
        {
            // To purge distant genealogy relations, we use a flood fill from User selected Sims
            // but use a priority queue so we travel via the shortest distances from the roots and to purge the maximum spanning tree
            // so that we don't accidently sever a longer route between two immediate sims.
            SortedDictionary<int, List<Genealogy>> expandList = new SortedDictionary<int, List<Genealogy>>();
            // Records are marked when pushed, and pops come in ascending key order, so the first
            // key a record receives is the smallest it can get from any root.
            Dictionary<Genealogy, bool> visited = new Dictionary<Genealogy, bool>();
            List<Genealogy> purgedSims = new List<Genealogy>();

            foreach (Pair<Genealogy, int> pair in roots)
            {
                if (pair.First != null && !visited.ContainsKey(pair.First))
                {
                    PushElement(expandList, -pair.Second, pair.First);
                    visited.Add(pair.First, true);
                }
            }

            while (expandList.Count > 0)
            {
                Pair<int, Genealogy> pair = PopFirst(expandList);
                var depth = pair.First + 1;
                var sim = pair.Second;
                Expand(sim.Spouse, depth, expandList, visited, purgedSims);
                if (sim.Children != null)
                {
                    foreach (Genealogy child in sim.Children)
                    {
                        Expand(child, depth, expandList, visited, purgedSims);
                    }
                }
                if (sim.Siblings != null)
                {
                    foreach (Genealogy sibling in sim.Siblings)
                    {
                        Expand(sibling, depth, expandList, visited, purgedSims);
                    }
                }
                if (sim.Parents != null)
                {
                    foreach (Genealogy parent in sim.Parents)
                    {
                        Expand(parent, depth, expandList, visited, purgedSims);
                    }
                }
            }

            // Links are broken only after the walk, so the traversal always sees the intact graph.
            foreach (Genealogy sim in purgedSims)
            {
                sim.ClearAllGenealogyInformation();
            }
        }

        /// <summary>
        /// Null and already-visited records are skipped. Anything pushed with a key above zero lies
        /// past its nearest root's allowed distance and is listed for purging.
        /// </summary>
        private static void Expand(Genealogy genealogy, int depth, SortedDictionary<int, List<Genealogy>> open, Dictionary<Genealogy, bool> visited, List<Genealogy> purge)
        {
            if (genealogy == null)
            {
                return;
            }

            if (visited.ContainsKey(genealogy))
            {
                return;
            }
            visited.Add(genealogy, true);
            PushElement(open, depth, genealogy);
            if (depth > 0)
            {
                purge.Add(genealogy);
            }
        }

        /// <summary>
        /// Walks the buckets in ascending key order, dropping empty ones it passes. It takes the
        /// last element of the first non-empty bucket and removes that bucket too if it is now
        /// empty. Callers pop only while the queue has entries.
        /// </summary>
        private static Pair<int, T> PopFirst<T>(SortedDictionary<int, List<T>> priorityQueue)
        {
            SortedDictionary<int, List<T>>.Enumerator enumerator = priorityQueue.GetEnumerator();
            List<int> listToRemove = new List<int>();
            int priority = 0;
            T value = default(T);
            while (enumerator.MoveNext())
            {
                List<T> list = enumerator.Current.Value;
                if (list.Count > 0)
                {
                    priority = enumerator.Current.Key;
                    value = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                    if (list.Count == 0)
                    {
                        listToRemove.Add(priority);
                    }
                    break;
                }
                listToRemove.Add(enumerator.Current.Key);
            }
            foreach (int p in listToRemove)
            {
                priorityQueue.Remove(p);
            }
            return new Pair<int, T>(priority, value);
        }

        /// <summary>
        /// Creates the bucket for a key on first use. Elements of equal key pile up and PopFirst
        /// takes them last-in first-out.
        /// </summary>
        private static void PushElement<T>(SortedDictionary<int, List<T>> priorityQueue, int key, T value)
        {
            List<T> list;
            if (!priorityQueue.TryGetValue(key, out list))
            {
                list = new List<T>();
                priorityQueue[key] = list;
            }
            list.Add(value);
        }

        /// <summary>
        /// Returns the field itself, not a copy.
        /// </summary>
        public List<Genealogy> Parents
        {
            get { return mNaturalParents; }
        }

        /// <summary>
        /// Builds a new list on each call, so changing it leaves the record untouched.
        /// </summary>
        public List<IGenealogy> IParents
        {
            get
            {
                List<IGenealogy> list = new List<IGenealogy>();
                foreach (IGenealogy parent in this.mNaturalParents)
                {
                    list.Add(parent);
                }
                return list;
            }
        }

        public List<Genealogy> Children
        {
            get { return mChildren; }
        }

        public List<IGenealogy> IChildren
        {
            get
            {
                List<IGenealogy> list = new List<IGenealogy>();
                foreach (IGenealogy child in this.mChildren)
                {
                    list.Add(child);
                }
                return list;
            }
        }

        /// <summary>
        /// Goes through the Siblings getter, so the cache may be built here.
        /// </summary>
        public List<IGenealogy> ISiblings
        {
            get
            {
                List<IGenealogy> list = new List<IGenealogy>();

                foreach (IGenealogy sibling in this.Siblings)
                {
                    list.Add(sibling);
                }
                return list;
            }
        }

        public bool IsHalfSibling(IGenealogy sim2)
        {
            return Genealogy.IsHalfSibling(this, sim2 as Genealogy);
        }

        /// <summary>
        /// Looks up the full description by the mini description's id the first time it is needed
        /// and keeps it. A failed lookup leaves mSim null and is tried again on the next call.
        /// </summary>
        public Sims3.Gameplay.CAS.SimDescription SimDescription
        {
            get
            {
                if (mSim == null && mMiniSim != null)
                {
                    mSim = Sims3.Gameplay.CAS.SimDescription.Find(mMiniSim.SimDescriptionId);
                }
                return mSim;
            }
        }

        /// <summary>
        /// Fills the description only when none is set; an existing one is never replaced.
        /// </summary>
        public void SetSimDescription(Sims3.Gameplay.CAS.SimDescription desc)
        {
            if (this.mSim == null)
                this.mSim = desc;
        }

        /// <summary>
        /// A full description wins when present. Otherwise, outside travel and other-town editing,
        /// an instantiated MiniSimDescription from the current world, or one whose id is
        /// travelling, is swapped for the full description through the lookup. In every other case
        /// the mini description is returned.
        /// </summary>
        public IMiniSimDescription IMiniSimDescription
        {
            get
            {
                if (mSim != null) return mSim;
                MiniSimDescription msd = (mMiniSim as MiniSimDescription);
                if (!(GameStates.IsTravelling
                     || GameStates.IsEditingOtherTown)
                    && msd != null
                    && (msd.HomeWorld == GameUtils.GetCurrentWorld()
                        || GameStates.IsIdTravelling(msd.SimDescriptionId)))
                {
                    if (msd.Instantiated)
                    {
                        return this.SimDescription;
                    }
                }

                return mMiniSim;
            }
        }

        public IGenealogy ISpouse
        {
            get { return mSpouse; }
        }

        public Genealogy Spouse
        {
            get { return this.mSpouse; }
        }

        public override string ToString()
        {
            return this.mName;
        }

        /// <summary>
        /// Relatives are copied first because RemoveDirectRelation edits the very lists being read.
        /// The raw mSiblings field is used, so siblings never derived are not listed, but links
        /// through the parents are still removed. The mini description is unregistered by id and
        /// both description references are dropped only when a mini description is present.
        /// </summary>
        public void ClearAllGenealogyInformation()
        {
            // Copy the relations.
            List<Genealogy> relations = new List<Genealogy>();
            if (this.Spouse != null)
            {
                relations.Add(this.Spouse);
            }
            if (this.mChildren != null)
            {
                relations.AddRange(this.mChildren);
            }
            if (this.mSiblings != null)
            {
                relations.AddRange(this.mSiblings);
            }
            if (this.mNaturalParents != null)
            {
                relations.AddRange(this.mNaturalParents);
            }
            // Break down each relation.
            foreach (Genealogy relation in relations)
            {
                if (relation != null) RemoveDirectRelation(relation);
            }
            if (this.mMiniSim != null)
            {
                Sims3.Gameplay.CAS.MiniSimDescription.RemoveMSD(this.mMiniSim.SimDescriptionId);
                this.mMiniSim = null;
                this.mSim = null;
            }
        }

        /// <summary>
        /// Compares the mini description registered under this record's id, and the Genealogy that
        /// description refers to, against this record. Each existing comment below marks a case
        /// that ends the check.
        /// </summary>
        public void ValidateGenealogy()
        {
            if (mMiniSim != null)
            {
                Sims3.Gameplay.CAS.MiniSimDescription msd = Sims3.Gameplay.CAS.MiniSimDescription.Find(mMiniSim.SimDescriptionId);

                // If there is no MSD mapped to our id, then this is fine.
                if (msd == null) return;

                // If the found MSD is not _our_ MSD, there is no validation issue, so return.
                if (msd != mMiniSim) return;

                // If the found MSD doesn't reference us, then we're just going to blow the genealogy
                // away, so there is no need to validate more.
                if (msd.Genealogy != this) return;
            }

            // If we don't have an MSD, but we do have a SimDescription, then we need to validate
            // that the SimDescription has the right Genealogy.
            Sims3.Gameplay.CAS.SimDescription sim = this.SimDescription;
            if (sim != null && sim.Genealogy != this)
            {
            }
        }

        /// <summary>
        /// Checks each parent and each child, not this record itself.
        /// </summary>
        public void ValidateParentAndChildrenGenealogy()
        {
            if (Parents != null && Parents.Count > 0)
            {
                foreach (Genealogy parent in Parents)
                {
                    parent.ValidateGenealogy();
                }
            }

            if (Children != null && Children.Count > 0)
            {
                foreach (Genealogy child in Children)
                {
                    child.ValidateGenealogy();
                }
            }
        }

        /// <summary>
        /// After this the SimDescription getter can look the full description up again by the mini
        /// description's id.
        /// </summary>
        public void ClearSimDescAddMiniSimDescription(MiniSimDescription msd)
        {
            mSim = null;
            mMiniSim = msd;
        }

        public void ClearSimDescription()
        {
            mSim = null;
        }

        public void ClearMiniSimDescription()
        {
            mMiniSim = null;
        }

        /// <summary>
        /// Two records are equal when both resolve a description and their ids match; otherwise
        /// object identity decides. The Contains and Remove calls across this class depend on this
        /// rule.
        /// </summary>
        public override bool Equals(object obj)
        {
            Genealogy genealogyObj = (obj as Genealogy);
            if (genealogyObj == null) return false;

            IMiniSimDescription thisMiniSim = genealogyObj.IMiniSimDescription;
            IMiniSimDescription objMiniSim = this.IMiniSimDescription;

            // If we don't have required data, do the default thing
            if (thisMiniSim == null || objMiniSim == null) return base.Equals(obj);

            return (thisMiniSim.SimDescriptionId == objMiniSim.SimDescriptionId);
        }

        public override int GetHashCode()
        {
            // Explicitly ignore warning:
            // "error CS0659: 'Sims3.Gameplay.Socializing.Genealogy' overrides Object.Equals(object o) but does not override Object.GetHashCode()"
            // We override equals, but we can't safely override GetHashCode unless we don't want this item to ever be used in a dictionary.
            return base.GetHashCode();
        }

        /// <summary>
        /// Reads raw fields, so no cache is built. A sibling known only through parents is already
        /// caught by the parent check.
        /// </summary>
        public bool HasAnyGenealogyRelations()
        {
            if (mSiblings != null && mSiblings.Count > 0) return true;
            if (mChildren != null && mChildren.Count > 0) return true;
            if (mNaturalParents != null && mNaturalParents.Count > 0) return true;
            if (mSpouse != null) return true;
            return false;
        }

        #endregion IGenealogy Members

        /// <summary>
        /// The ancestor cache is always dropped. The sibling list is dropped only when parents
        /// exist, so explicit lists of parentless siblings survive. The clear recurses into all
        /// descendants, because their ancestor lists include this record.
        /// </summary>
        private void ClearDerivedData()
        {
            this.mAncestors = null;
            if (mSiblings != null && mNaturalParents.Count > 0)
            {
                this.mSiblings = null;
            }
            if (this.mChildren != null)
            {
                foreach (Genealogy child in this.mChildren)
                {
                    child.ClearDerivedData();
                }
            }
        }

        /// <summary>
        /// Breadth-first over natural parents, nearest generation first. Parents M and F, with M's
        /// parents G1 and G2, give [M, F, G1, G2, then F's parents]. An ancestor reachable through
        /// two lines is listed twice.
        /// </summary>
        private List<Genealogy> Ancestors
        {
            get
            {
                if (this.mAncestors == null)
                {
                    this.mAncestors = new List<Genealogy>();
                    List<Genealogy> ancestors = new List<Genealogy>();
                    ancestors.AddRange(this.mNaturalParents);
                    while (ancestors.Count > 0)
                    {
                        Genealogy ancestor = ancestors[0];
                        ancestors.RemoveAt(0);
                        mAncestors.Add(ancestor);
                        ancestors.AddRange(ancestor.mNaturalParents);
                    }
                }
                return this.mAncestors;
            }
        } // Ancestors

        public List<Genealogy> GetSiblings()
        {
            return this.Siblings;
        }

        /// <summary>
        /// Rebuilt when null or empty, as the union of every parent's children other than this one,
        /// with Equals-based duplicate checks. A parentless Sim with no explicit siblings gets an
        /// empty list that is rebuilt on each call. A non-empty list is returned unchanged until
        /// ClearDerivedData drops it.
        /// </summary>
        private List<Genealogy> Siblings
        {
            get
            {
                if ((this.mSiblings == null) || (this.mSiblings.Count == 0))
                {
                    if (this.mSiblings == null)
                    {
                        this.mSiblings = new List<Genealogy>();
                    }
                    foreach (Genealogy parent in this.mNaturalParents)
                    {
                        foreach (Genealogy child in parent.mChildren)
                        {
                            if (child != this && !this.mSiblings.Contains(child))
                            {
                                this.mSiblings.Add(child);
                            }
                        }
                    }
                }
                return this.mSiblings;
            }
        }

        /// <summary>
        /// A grandchild whose two parents are both this Sim's children appears twice.
        /// </summary>
        public List<Genealogy> GetGrandchildren()
        {
            List<Genealogy> list = new List<Genealogy>();
            foreach (Genealogy child in mChildren)
            {
                list.AddRange(child.Children);
            }
            return list;
        }

        public bool HasGrandchildren()
        {
            foreach (Genealogy child in mChildren)
            {
                if (child.Children.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first parent whose description is female, or null when there is none.
        /// </summary>
        public IMiniSimDescription GetFemaleParent()
        {
            foreach (Genealogy parent in this.Parents)
            {
                IMiniSimDescription parentDesc = parent.IMiniSimDescription;
                if (parentDesc.IsFemale == true)
                {
                    return parentDesc;
                }
            }

            return null;
        }

        public string Name
        {
            get { return this.mName; }
            set { this.mName = value; }
        }

        #region Debugging tools

        /// <summary>
        /// Shared base for the cheat interactions, all placed under kMenuPath. A subclass's Test
        /// returns null to allow the interaction, or a reason that is shown as the greyed-out
        /// tooltip.
        /// </summary>
        [DoesntRequireTuning]
        private abstract class ToolDefinition<TInteraction> : InteractionDefinition<Sim, Sim, TInteraction>
            where TInteraction : InteractionInstance, new()
        {
            /// <summary>
            /// Holds the most recent failure reason. The tooltip callback reads this field when it
            /// is shown, so it reports the latest failed test of this definition.
            /// </summary>
            private string mGreyedOutTooltip = "";

            protected abstract string Test(Sim Actor, Sim Target);

            public override string[] GetPath(bool isFemale)
            {
                return kMenuPath;
            }

            protected override bool Test(Sim Actor, Sim Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                string reason = Test(Actor, Target);
                if (reason != null)
                {
                    mGreyedOutTooltip = reason;
                    greyedOutTooltipCallback = Tooltip;
                    return false;
                }
                return true;
            }

            private string Tooltip()
            {
                return mGreyedOutTooltip;
            }
        }

        /// <summary>
        /// Not registered in AddDebugInteractions; RunSocial queues it after the social.
        /// </summary>
        public class DEBUG_ShowStatus : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Genealogy.ShowRelationshipTooltip(Actor, Target);
                return true;
            }

            private sealed class Definition : ToolDefinition<DEBUG_ShowStatus>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    return "ShowStatus";
                }

                protected override string Test(Sim Actor, Sim Target)
                {
                    return null;
                }
            }
        }

        public class DEBUG_ListAllRelationships : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Describes Target against every other actor. Pairs whose text contains the phrase
            /// GetRelationshipString uses for unrelated Sims are left out.
            /// </summary>
            protected override bool Run()
            {
                string message = "";
                const string kNot = "not related";
                foreach (Sim sim in LotManager.Actors)
                {
                    if (sim != Target)
                    {
                        var relInfo = Genealogy.GetRelationshipString(Target, sim);
                        if (!relInfo.Contains(kNot))
                        {
                            message += relInfo + "\n";
                        }
                    }
                }
                SimpleMessageDialog.Show(Localization.LocalizeString("Gameplay/Debug:GenealogyToolsHeader"), message);
                return true;
            }

            private sealed class Definition : ToolDefinition<DEBUG_ListAllRelationships>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    return "List All Relationships";
                }

                protected override string Test(Sim Actor, Sim Target)
                {
                    return null;
                }
            }
        }

        public class DEBUG_Marry : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Genealogy.RunSocial("Exchange Rings", Actor, Target);
                return true;
            }

            private sealed class Definition : ToolDefinition<DEBUG_Marry>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    return "Marry";
                }

                /// <summary>
                /// Spouse is set for engaged and dating partners too, so any partner at all blocks
                /// this.
                /// </summary>
                protected override string Test(Sim Actor, Sim Target)
                {
                    if (!Actor.SimDescription.TeenOrAbove ||
                        !Target.SimDescription.TeenOrAbove)
                    {
                        return "Too young.";
                    }
                    if (Actor.SimDescription.Genealogy.Spouse != null ||
                        Target.SimDescription.Genealogy.Spouse != null)
                    {
                        return "Already married.";
                    }
                    return null;
                }
            }
        }

        public class DEBUG_Divorce : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Genealogy.RunSocial("Divorce", Actor, Target);
                return true;
            }

            private sealed class Definition : ToolDefinition<DEBUG_Divorce>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    return "Divorce";
                }

                protected override string Test(Sim Actor, Sim Target)
                {
                    // Passes only when Actor's partner record is Target's record.
                    if (Actor.SimDescription.Genealogy.Spouse != Target.SimDescription.Genealogy)
                    {
                        return "Not married.";
                    }
                    return null;
                }
            }
        }

        public class DEBUG_Adopt : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Actor becomes Target's parent. AddChild would ignore a Target that already has two
            /// parents anyway.
            /// </summary>
            protected override bool Run()
            {
                Actor.SimDescription.Genealogy.AddChild(Target.SimDescription.Genealogy);
                Genealogy.ShowRelationshipTooltip(Actor, Target);
                return true;
            }

            private sealed class Definition : ToolDefinition<DEBUG_Adopt>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    return "Adopt";
                }

                /// <summary>
                /// More than one parent is refused to match AddChild's two-parent limit, and a Sim
                /// cannot adopt itself.
                /// </summary>
                protected override string Test(Sim Actor, Sim Target)
                {
                    if (Target.Genealogy.Parents.Count > 1)
                    {
                        return Target.Name + " already has parents.";
                    }
                    if (Actor == Target)
                    {
                        return "Can't make Sim its own parent";
                    }
                    return null;
                }
            }
        }

        public class DEBUG_BeAdopted : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Reverse of Adopt: Target becomes Actor's parent.
            /// </summary>
            protected override bool Run()
            {
                Target.SimDescription.Genealogy.AddChild(Actor.SimDescription.Genealogy);
                Genealogy.ShowRelationshipTooltip(Target, Actor);
                return true;
            }

            private sealed class Definition : ToolDefinition<DEBUG_BeAdopted>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    return "Be Adopted";
                }

                protected override string Test(Sim Actor, Sim Target)
                {
                    if (Actor.Genealogy.Parents.Count > 1)
                    {
                        return Actor.Name + " already has parents.";
                    }
                    if (Actor == Target)
                    {
                        return "Can't make Sim its own parent";
                    }
                    return null;
                }
            }
        }

        public class DEBUG_BecomeSiblings : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Actor may have parents, in which case AddSibling makes them adopt Target; Target
            /// must have none.
            /// </summary>
            protected override bool Run()
            {
                Actor.Genealogy.AddSibling(Target.Genealogy);
                Genealogy.ShowRelationshipTooltip(Actor, Target);
                return true;
            }

            private sealed class Definition : ToolDefinition<DEBUG_BecomeSiblings>
            {
                protected override string GetInteractionName(Sim Actor, Sim Target, Autonomy.InteractionObjectPair interaction)
                {
                    return "Add Sibling";
                }

                protected override string Test(Sim Actor, Sim Target)
                {
                    if (Target.Genealogy.Parents.Count > 0)
                    {
                        return Target.Name + " already has parents.";
                    }
                    return null;
                }
            }
        }

        public class DEBUG_RemoveRelationship : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Target is the record acted on, so the branch order of RemoveDirectRelation is
                // read from Target's side.
                Target.Genealogy.RemoveDirectRelation(Actor.Genealogy);
                Genealogy.ShowRelationshipTooltip(Actor, Target);
                return true;
            }

            private sealed class Definition : ToolDefinition<DEBUG_RemoveRelationship>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    // A refused test keeps the generic label; otherwise the label names the
                    // relationship.
                    if (Test(a, target) != null)
                    {
                        return "Remove Relationship";
                    }
                    string relationshipString = GetFamilialRelationship(a, target);
                    return "Remove " + relationshipString + " Relationship";
                }

                /// <summary>
                /// Reasons are checked in order: no relationship string, not blood related, then
                /// not a child, parent, sibling or partner.
                /// </summary>
                protected override string Test(Sim Actor, Sim Target)
                {
                    string relationship = Genealogy.GetFamilialRelationship(Actor, Target);
                    if (relationship == null)
                    {
                        return "Sims are not related.";
                    }
                    if (!Actor.Genealogy.IsBloodRelated(Target.Genealogy))
                    {
                        return "Sims are not related by blood so have no direct relationship to remove.";
                    }
                    if (!Genealogy.IsChild(Actor.Genealogy, Target.Genealogy) &&
                        !Genealogy.IsParent(Actor.Genealogy, Target.Genealogy) &&
                        !Genealogy.IsSibling(Actor.Genealogy, Target.Genealogy) &&
                        Actor.SimDescription.Genealogy.Spouse != Target.SimDescription.Genealogy)
                    {
                        return "Sims are not immediate relatives.";
                    }
                    return null;
                }
            }
        }

        public class DEBUG_ShowRelationship : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                return true;
            }

            /// <summary>
            /// Test returns an empty string, which is not null, so the entry is always greyed out.
            /// It exists only to show the relationship text as its menu name and never runs.
            /// </summary>
            private sealed class Definition : ToolDefinition<DEBUG_ShowRelationship>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    return Genealogy.GetRelationshipString(a, target);
                }

                protected override string Test(Sim Actor, Sim Target)
                {
                    return "";
                }
            }
        }

        private static string[] kMenuPath = { "Genealogy..." };

        /// <summary>
        /// Registers every debug tool except DEBUG_ShowStatus.
        /// </summary>
        internal static void AddDebugInteractions(List<InteractionDefinition> cheatInteractions)
        {
            cheatInteractions.Add(DEBUG_ShowRelationship.Singleton);
            cheatInteractions.Add(DEBUG_RemoveRelationship.Singleton);
            cheatInteractions.Add(DEBUG_Marry.Singleton);
            cheatInteractions.Add(DEBUG_Divorce.Singleton);
            cheatInteractions.Add(DEBUG_Adopt.Singleton);
            cheatInteractions.Add(DEBUG_BeAdopted.Singleton);
            cheatInteractions.Add(DEBUG_BecomeSiblings.Singleton);
            cheatInteractions.Add(DEBUG_ListAllRelationships.Singleton);
        }

        /// <summary>
        /// Produces "Relationship: {actor} is {target}'s {relation} by blood." The blood suffix is
        /// added only when IsBloodRelated holds, and a separate sentence is used when there is no
        /// relation string.
        /// </summary>
        private static string GetRelationshipString(Sim Actor, Sim Target)
        {
            var relationshipString = GetFamilialRelationship(Actor, Target);
            var actorGenealogy = Actor.Genealogy;
            var targetGenealogy = Target.Genealogy;
            bool isBoodRelated = actorGenealogy.IsBloodRelated(targetGenealogy);

            if (relationshipString == null)
            {
                return String.Format("Relationship: {0} is not related to {1}.", Actor.SimDescription.FullName,
                                     Target.SimDescription.FullName);
            }
            return String.Format("Relationship: {0} is {1}'s {2}{3}.", Actor.SimDescription.FullName, Target.SimDescription.FullName,
                                     relationshipString, isBoodRelated ? " by blood" : "");
        }

        /// <summary>
        /// Same record gives "Self"; otherwise the game's familial description is used. When that
        /// is empty, an engaged or dating partner yields the current long-term relationship name. A
        /// married partner, or a relationship carrying the Marry interaction bit, yields the spouse
        /// label in the actor's gender. Anything else gives null.
        /// </summary>
        private static string GetFamilialRelationship(Sim Actor, Sim Target)
        {
            var actorGenealogy = Actor.Genealogy;
            var targetGenealogy = Target.Genealogy;

            if (actorGenealogy == targetGenealogy) return "Self";

            string family = Target.SimDescription.GetMyFamilialDescriptionFor(Actor.SimDescription);

            if (family == "")
            {
                bool isSpouse = false;
                Relationship rel = Actor.GetRelationship(Target, false);
                if (actorGenealogy.Spouse == targetGenealogy)
                {
                    isSpouse = true;
                    if (actorGenealogy.PartnerType == PartnerType.Engaged || actorGenealogy.PartnerType == PartnerType.Dating)
                    {
                        return LTRData.Get(rel.LTR.CurrentLTR).GetName(Actor.SimDescription, Target.SimDescription);
                    }
                }

                bool hasMarryInteractionBit = false;
                if (rel != null)
                {
                    hasMarryInteractionBit = ((rel.LTR.LTRInteractionBits & LongTermRelationship.InteractionBits.Marry) != 0);
                }

                if (isSpouse || hasMarryInteractionBit)
                {
                    family = Localization.LocalizeString(actorGenealogy.SimDescription.IsFemale, "Gameplay/Socializing:Spouse");
                }
            }

            if (family != "")
            {
                return family;
            }

            return null;
        }

        private static void ShowRelationshipTooltip(Sim Actor, Sim Target)
        {
            SimpleMessageDialog.Show(Localization.LocalizeString("Gameplay/Debug:GenealogyToolsHeader"), GetRelationshipString(Actor, Target));
        }

        /// <summary>
        /// Queues four interactions on Actor at death-level priority: a mood fix on Actor, a mood
        /// fix on Target, the named social aimed at Target, and finally the status dialog, which
        /// follows the social in the queue.
        /// </summary>
        private static void RunSocial(string social, Sim Actor, Sim Target)
        {
            var kHigh = new InteractionPriority(InteractionPriorityLevel.MaxDeath);
            Actor.InteractionQueue.Add(Sim.FixMood.Singleton.CreateInstance(Actor, Actor, kHigh, false, false));
            Actor.InteractionQueue.Add(Sim.FixMood.Singleton.CreateInstance(Target, Actor, kHigh, false, false));
            Actor.InteractionQueue.Add(new NotAutonomousForSelectableSims(social, kMenuPath, null, false).CreateInstance(Target, Actor, kHigh, false, false));
            Actor.InteractionQueue.Add(DEBUG_ShowStatus.Singleton.CreateInstance(Target, Actor, kHigh, false, false));
        }

        #endregion Debugging tools

        #region Serialization

        /// <summary>
        /// After the clear, mSiblings is null for a Sim with parents and is written as -1, while a
        /// parentless Sim's explicit list is written out. The Sim's own id comes from the full
        /// description, else the mini description, else 0.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // Make sure any intermediate state we serialize is clear so we can restore it in a known clean state
            ClearDerivedData();

            writer.WriteString(kHashName, mName);

            ulong simId = 0;
            if (this.mSim == null)
            {
                if (this.mMiniSim != null) simId = this.mMiniSim.SimDescriptionId;
            }
            else
            {
                simId = this.mSim.SimDescriptionId;
            }

            writer.WriteUint64(kHashSim, simId);
            writer.WriteUint64(kHashSpouse, this.mSpouse == null ? 0 : this.mSpouse.IMiniSimDescription.SimDescriptionId);
            writer.WriteInt32(kHashPartnerType, (int)mPartnerType);

            ExportContentList(writer, kHashChildCount, kHashChildren, this.mChildren);
            ExportContentList(writer, kHashParentCount, kHashParents, this.mNaturalParents);
            ExportContentList(writer, kHashSiblingCount, kHashSiblings, this.mSiblings);

            return true;
        }

        /// <summary>
        /// Writes -1 for a null list and 0 for an empty one; otherwise the count, then a child
        /// stream keyed 0, 1, 2 and so on. Entries without a full description are written as 0. A
        /// list of [A with description, B without] writes 2, then A's id and 0, and import turns it
        /// back into [A's id].
        /// </summary>
        private static void ExportContentList(IPropertyStreamWriter writer, uint countKey, uint listKey, List<Genealogy> items)
        {
            if (items == null)
            {
                writer.WriteInt32(countKey, -1);
                return;
            }
            if (items.Count == 0)
            {
                writer.WriteInt32(countKey, 0);
                return;
            }
            writer.WriteInt32(countKey, items.Count);

            IPropertyStreamWriter listWriter = writer.CreateChild(listKey);
            uint itemIndex = 0;
            foreach (Genealogy g in items)
            {
                listWriter.WriteUint64(itemIndex++, g.mSim == null ? 0 : g.mSim.SimDescriptionId);
            }
            writer.CommitChild();
            listWriter = null;
        }

        /// <summary>
        /// Holds raw ids from ImportContent until a fixup step resolves them into records.
        /// </summary>
        private class ImportData
        {
            public ulong mSimDescription;
            public ulong mSpouse;
            public List<ulong> mChildren;
            public List<ulong> mNaturalParents;
            public List<ulong> mSiblings;
            public int mPartnerType;
        }

        /// <summary>
        /// Property keys shared by export and import. A value must not change, or saved data will
        /// no longer be read back.
        /// </summary>
        private static readonly uint kHashName = 797654004;
        private static readonly uint kHashSim = 577793786;
        private static readonly uint kHashSpouse = 1504165408;
        private static readonly uint kHashChildren = 2579240936;
        private static readonly uint kHashParents = 4261315644;
        private static readonly uint kHashSiblings = 3095676884;
        private static readonly uint kHashChildCount = 2579240937;
        private static readonly uint kHashParentCount = 4261315645;
        private static readonly uint kHashSiblingCount = 3095676885;
        private static readonly uint kHashPartnerType = 156004606;

        /// <summary>
        /// Only the name is applied at once. Every link stays untouched until CommitImportData or
        /// PostHouseholdImportFixup consumes mImportData.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadString(kHashName, out mName, null);

            mImportData = new ImportData();
            reader.ReadUint64(kHashSim, out mImportData.mSimDescription);
            reader.ReadUint64(kHashSpouse, out mImportData.mSpouse);
            reader.ReadInt32(kHashPartnerType, out mImportData.mPartnerType);
            ImportContentList(reader, kHashChildCount, kHashChildren, out mImportData.mChildren);
            ImportContentList(reader, kHashParentCount, kHashParents, out mImportData.mNaturalParents);
            ImportContentList(reader, kHashSiblingCount, kHashSiblings, out mImportData.mSiblings);

            return true;
        }

        /// <summary>
        /// -1 gives null and 0 gives an empty list. A missing child stream also leaves an empty
        /// list. Zero ids are skipped, so the list can be shorter than the stored count.
        /// </summary>
        private static void ImportContentList(IPropertyStreamReader reader, uint countKey, uint listKey, out List<ulong> items)
        {
            items = null;

            int childCount;
            reader.ReadInt32(countKey, out childCount);
            if (childCount == -1)
            {
                return;
            }
            items = new List<ulong>(childCount);
            if (childCount == 0)
            {
                return;
            }

            IPropertyStreamReader listReader = reader.GetChild(listKey);
            if (listReader == null)
            {
                return;
            }
            for (uint i = 0; i < childCount; i++)
            {
                ulong simID;
                listReader.ReadUint64(i, out simID);
                if (simID != 0)
                {
                    items.Add(simID);
                }
            }
            listReader = null;
        }

        #endregion Serialization

        #region Import Fixup

        /// <summary>
        /// Resolves ids through the global description lookup. If this Sim's own id is not found, a
        /// previous description is kept; if there was none, the import data is discarded and the
        /// links stay as they were. Only this record's side of the partner link is written. Caches
        /// are cleared after the lists are replaced.
        /// </summary>
        internal void CommitImportData()
        {
            if (mImportData != null)
            {
                Sims3.Gameplay.CAS.SimDescription oldSim = this.mSim;
                this.mSim = Sims3.Gameplay.CAS.SimDescription.Find(mImportData.mSimDescription);

                // Sanity: The sim reference is allowed to go bad only if it had
                //         a value of null before this load. I.e. this Genealogy
                //         is being built from leaf Sims up, rather than from root
                //         Sims down.
                if ((mSim == null) && (oldSim == null))
                {
                    mImportData = null;
                    return;
                }
                if (mSim == null)
                {
                    mSim = oldSim;
                }

                SimDescription spouseDesc = SimDescription.Find(mImportData.mSpouse);
                if (spouseDesc != null)
                {
                    this.mSpouse = spouseDesc.Genealogy;
                    this.mPartnerType = (PartnerType)mImportData.mPartnerType;
                }
                else
                {
                    this.mSpouse = null;
                    this.mPartnerType = PartnerType.None;
                }
                FindGenealogies(mImportData.mChildren, ref mChildren);
                FindGenealogies(mImportData.mNaturalParents, ref mNaturalParents);
                FindGenealogies(mImportData.mSiblings, ref mSiblings);

                ClearDerivedData();

                mImportData = null;
            }
        }

        /// <summary>
        /// A null id list gives a null list. Ids with no matching description are dropped.
        /// </summary>
        private void FindGenealogies(List<ulong> ids, ref List<Genealogy> genealogies)
        {
            if (ids == null)
            {
                genealogies = null;
                return;
            }
            genealogies = new List<Genealogy>(ids.Count);
            for (int i = 0; i < ids.Count; i++)
            {
                Sims3.Gameplay.CAS.SimDescription sim = Sims3.Gameplay.CAS.SimDescription.Find(ids[i]);
                if (sim != null)
                {
                    genealogies.Add(sim.Genealogy);
                }
            }
        }

        /// <summary>
        /// Non-null only between ImportContent and the fixup step that consumes it.
        /// </summary>
        private ImportData mImportData;

        /// <summary>
        /// Alternative to CommitImportData that resolves through a map from old ids to new
        /// descriptions. TryGetValue sets mSim to null when the Sim's own id is absent from the
        /// map. Only the ancestor cache is reset here; the sibling list is exactly what the mapping
        /// produced.
        /// </summary>
        internal void PostHouseholdImportFixup(Dictionary<ulong, Sims3.Gameplay.CAS.SimDescription> oldIdToNewSimDescriptionMap)
        {
            if (mImportData == null)
            {
                return;
            }

            oldIdToNewSimDescriptionMap.TryGetValue(mImportData.mSimDescription, out this.mSim);
            Sims3.Gameplay.CAS.SimDescription simDescription;
            if (oldIdToNewSimDescriptionMap.TryGetValue(mImportData.mSpouse, out simDescription))
            {
                this.mSpouse = simDescription.Genealogy;
                this.mPartnerType = (PartnerType)mImportData.mPartnerType;
            }
            else
            {
                this.mSpouse = null;
                this.mPartnerType = PartnerType.None;
            }

            MapOldIdsToNewGenealogies(oldIdToNewSimDescriptionMap, mImportData.mChildren, ref mChildren);
            MapOldIdsToNewGenealogies(oldIdToNewSimDescriptionMap, mImportData.mNaturalParents, ref mNaturalParents);
            MapOldIdsToNewGenealogies(oldIdToNewSimDescriptionMap, mImportData.mSiblings, ref mSiblings);

            this.mImportData = null;
            this.mAncestors = null;
        }

        /// <summary>
        /// Ids missing from the map are dropped, and a null id list gives a null list.
        /// </summary>
        internal void MapOldIdsToNewGenealogies(Dictionary<ulong, Sims3.Gameplay.CAS.SimDescription> oldIdToNewSimDescriptionMap, List<ulong> ids, ref List<Genealogy> genealogies)
        {
            if (ids == null)
            {
                genealogies = null;
                return;
            }
            genealogies = new List<Genealogy>(ids.Count);
            for (int i = 0; i < ids.Count; i++)
            {
                SimDescription sim;
                if (oldIdToNewSimDescriptionMap.TryGetValue(ids[i], out sim))
                {
                    genealogies.Add(sim.Genealogy);
                }
            }
        }

        #endregion Import Fixup
    }
}
