/*
 * Records appearance edits as undoable operations and replays them on a shared undo/redo stack.
 * Each Operation builds its Step list on its first Apply by running Initialize, applies those
 * steps in order, and undoes them in reverse. CASOperationStack holds a list of operations with
 * two indices: mCurrentIndex is how many are applied and mRequestedIndex is how many should be.
 * Callers Push operations or request undo or redo, then call Sync, which walks the current index
 * toward the requested one, reports the new position through the CASLogic singleton's
 * OnUndoRedoStackChanged, and refreshes CASChangeReporter. Several concrete operations read the
 * part's existing state in their constructors and pass it to their step alongside the new value.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Metadata;

namespace Sims3.Gameplay.CAS
{
    public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
    {
        #region public struct FacialBlendChange
        public struct FacialBlendChange
        {
            public FacialBlend mBlend;
            public float mAmount;
            public uint mRegion;

            public FacialBlendChange(FacialBlend blend, float amount, uint region)
            {
                mBlend = blend;
                mAmount = amount;
                mRegion = region;
            }
        }
        #endregion

        #region CASException
        /// <summary>
        /// Carries a CASErrorCode out of a step or Initialize. Operation.Apply catches it and
        /// forwards the code to the singleton's OnCASError, unless the operation's OperationFailed
        /// override returns true.
        /// </summary>
        public class CASException : Exception
        {
            private CASErrorCode mCASErrorCode;

            public CASException(CASErrorCode errorCode)
            {
                mCASErrorCode = errorCode;
            }

            public CASErrorCode CASErrorCode
            {
                get
                {
                    return mCASErrorCode;
                }
            }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Base for every stack entry. Steps are collected lazily: nothing exists until the first
        /// Apply runs Initialize, and later Applies, such as a redo, replay the same step objects
        /// without calling Initialize again.
        /// </summary>
        private abstract class Operation
        {
            #region Operations.Step
            public abstract class Step
            {
                public abstract void Apply();

                /// <summary>
                /// The default does nothing, so a step that does not override Undo is simply
                /// skipped when its operation is undone.
                /// </summary>
                public virtual void Undo()
                {
                }
            }
            #endregion



            /// <summary>
            /// Steps that Undo reverts. The first initialization creates this list and never
            /// replaces it, so it always holds the steps from that first initialization.
            /// </summary>
            List<Step> mUndoSteps;
            /// <summary>
            /// Steps that Apply runs. After the first initialization it is the same list object as
            /// mUndoSteps. A re-initialization requested through RequestReapply gives it a fresh
            /// list, so the two lists then differ.
            /// </summary>
            List<Step> mApplySteps;

            /// <summary>
            /// When false, the next Apply calls Initialize before running the steps. It is cleared
            /// by RequestReapply.
            /// </summary>
            protected bool mInitialized = false;
            /// <summary>
            /// CASOperationStack.Apply removes an operation that is not undoable from the stack
            /// right after applying it, so its effect stays but cannot be stepped back over.
            /// </summary>
            protected bool mUndoable = true;
            /// <summary>
            /// When true, CASOperationStack.Apply drops every entry below this operation after
            /// applying it, making it the new bottom of the stack.
            /// </summary>
            protected bool mClearsStack = false;
            protected abstract void Initialize();

            public void Undo()
            {
                // Reverses a copy so that mUndoSteps keeps its order for later redo and undo
                // cycles. Steps are reverted last-applied first; for example, with steps [S1, S2],
                // the order is S2.Undo then S1.Undo.
                List<Step> stepsTemp = new List<Step>(mUndoSteps);
                stepsTemp.Reverse();
                foreach (Step step in stepsTemp)
                {
                    step.Undo();
                }
            }

            public void Apply()
            {
                try
                {
                    // The flag is set before Initialize runs. If Initialize throws a CASException,
                    // any steps it had already added stay in the list and Initialize is not
                    // retried on the next Apply.
                    if (!mInitialized)
                    {
                        mInitialized = true;

                        // On the first initialization the apply and undo lists are one shared
                        // list. On a re-initialization only the apply list is replaced, so steps
                        // added by the new Initialize run forward while Undo still reverts the
                        // original steps.
                        if (mApplySteps == null)
                        {
                            mUndoSteps = new List<Step>();
                            mApplySteps = mUndoSteps;
                        }
                        else
                        {
                            mApplySteps = new List<Step>();
                        }

                        Initialize();
                    }

                    // A CASException thrown by any step skips the remaining steps and
                    // OperationComplete. Other exception types are not caught here and propagate
                    // to the caller.
                    foreach (Step step in mApplySteps)
                    {
                        step.Apply();
                    }

                    OperationComplete();
                }
                catch (CASException e)
                {
                    if (!OperationFailed(e))
                    {
                        GetSingleton().OnCASError(e.CASErrorCode);
                    }
                }
            }

            /// <summary>
            /// Bits that UpdateChangeReporter ORs together across every applied operation. The
            /// default of zero contributes nothing.
            /// </summary>
            public virtual uint GetChangeReportFlags()
            {
                return 0;
            }

            protected virtual void OperationComplete()
            {
            }

            /// <summary>
            /// Return true to handle the error yourself and suppress the OnCASError report.
            /// </summary>
            protected virtual bool OperationFailed(CASException e)
            {
                return false;
            }

            public bool Initialized
            {
                get
                {
                    return mInitialized;
                }
            }

            /// <summary>
            /// Meant to be called from Initialize. Before the first Apply, mApplySteps is still
            /// null, so calling it then would throw.
            /// </summary>
            public void AddStep(Step step)
            {
                mApplySteps.Add(step);
            }

            /// <summary>
            /// Only clears the flag. CASOperationStack.RequestReapply pairs this with moving the
            /// indices so that the next Sync re-applies this operation.
            /// </summary>
            public void RequestReapply()
            {
                mInitialized = false;
            }

            /// <summary>
            /// Returns the last step in the current apply list, or null when the list is empty.
            /// </summary>
            public Step Top()
            {
                if (mApplySteps.Count > 0)
                {
                    return mApplySteps[mApplySteps.Count - 1];
                }
                else
                {
                    return null;
                }
            }

            public bool Undoable
            {
                get
                {
                    return mUndoable;
                }
            }

            public bool ClearsStack
            {
                get
                {
                    return mClearsStack;
                }
            }
        }

        /// <summary>
        /// Not undoable, so the stack removes it immediately after Sync applies it.
        /// </summary>
        private abstract class OneShotOperation : Operation
        {
            public OneShotOperation()
            {
                mUndoable = false;
            }
        }

        /// <summary>
        /// Also marked not undoable, but CASOperationStack.Apply checks ClearsStack first. That
        /// means the operation is kept as entry 0, and only the entries below it are removed.
        /// </summary>
        private abstract class BaselineOperation : Operation
        {
            public BaselineOperation()
            {
                mUndoable = false;
                mClearsStack = true;
            }
        }

        #region CASOperationStack
        private class CASOperationStack
        {
            #region CASOperationStack.SyncResult
            /// <summary>
            /// Bit values that Sync ORs into its return. A single Sync returns at most one of them,
            /// because after the undo loop the two indices are equal, so the forward branch cannot
            /// also run.
            /// </summary>
            public enum SyncResult
            {
                UndoOccurred = 1,
                RedoOccurred = 2,
                ApplyOccurred = 4
            }
            #endregion


            /// <summary>
            /// Entries below mCurrentIndex are applied. Entries from mCurrentIndex upward are redo
            /// entries, or entries that have been pushed but not yet applied.
            /// </summary>
            List<Operation> mStack = new List<Operation>();
            int mCurrentIndex;
            /// <summary>
            /// The index that Sync moves mCurrentIndex toward. The Request methods and Push change
            /// only this value, apart from the immediate trimming done in Push and
            /// RequestClearRedo.
            /// </summary>
            int mRequestedIndex;
            /// <summary>
            /// A floor for RequestUndo and RequestUndoAll, and the origin for the positions
            /// reported by NotifyCallbacks. Zero means there is no floor.
            /// </summary>
            int mUndoBlockIndex;
            Operation mActive;
            /// <summary>
            /// Set by RequestRedo so that the next forward Sync reports RedoOccurred instead of
            /// ApplyOccurred. It is cleared only by a forward Sync.
            /// </summary>
            bool mIsRedo;

            /// <summary>
            /// Set by RequestClearRedo when an undo is still pending. Sync then trims the entries
            /// above the undo target once the undo has run.
            /// </summary>
            bool mClearRedoStackAfterUndo;

            /// <summary>
            /// Set by RequestClearStack. The reset happens only at the end of a Sync that applies
            /// at least one operation.
            /// </summary>
            bool mClearStackPending;

            public static CASOperationStack Instance
            {
                get
                {
                    return gSingleton;
                }
            }

            /// <summary>
            /// Reports (applied, total) relative to the undo block. For example, with block 2,
            /// current index 5 and 6 entries, the callback receives (3, 4).
            /// </summary>
            private void NotifyCallbacks()
            {
                if (GetSingleton().OnUndoRedoStackChanged != null)
                {
                    if (mUndoBlockIndex != 0)
                    {
                        GetSingleton().OnUndoRedoStackChanged((mCurrentIndex - mUndoBlockIndex), (mStack.Count - mUndoBlockIndex));
                    }
                    else
                    {
                        GetSingleton().OnUndoRedoStackChanged(mCurrentIndex, mStack.Count);
                    }
                }
            }

            /// <summary>
            /// Called right after Apply has incremented mCurrentIndex, so this removes the
            /// operation that was just applied. For example, with stack [A, B], current 1 and
            /// requested 2, applying B gives current 2; this method then sets current to 1,
            /// requested to 1 and the stack to [A].
            /// </summary>
            private void RemovePreviousOperationFromStack()
            {
                mCurrentIndex--;

                if(mRequestedIndex > mCurrentIndex)
                {
                    mRequestedIndex--;
                }

                mStack.RemoveAt(mCurrentIndex);
            }

            /// <summary>
            /// Called right after Apply's increment, so mCurrentIndex - 1 is the index of the
            /// operation that was just applied, and everything before it is removed. For example,
            /// with [A, B, C, D] where C is applied and requested is 4, the stack becomes [C, D],
            /// requested becomes 2 and current becomes 1, and Sync then applies D.
            /// </summary>
            private void ClearStackToCurrentOperation()
            {
                mStack.RemoveRange(0, mCurrentIndex - 1);

                if (mRequestedIndex >= mCurrentIndex)
                {
                    mRequestedIndex -= (mCurrentIndex - 1);
                }
                else
                {
                    // This assignment is overwritten below, so the else branch leaves
                    // mRequestedIndex unchanged.
                    mCurrentIndex = 0;
                }

                // The current index is set to one, just past the kept baseline, whichever branch runs.
                mCurrentIndex = 1;
            }

            private bool Undo()
            {
                // At index 0 this returns false without changing anything. Sync's loop relies on
                // mRequestedIndex never going below zero to end.
                if (mCurrentIndex > 0)
                {
                    Active = mStack[--mCurrentIndex];
                    Active.Undo();
                    NotifyCallbacks();
                    return true;
                }
                else
                {
                    return false;
                }
            }

            private bool Apply()
            {
                if (mCurrentIndex < mStack.Count)
                {
                    Active = mStack[mCurrentIndex++];

                    Active.Apply();

                    // This check runs before the Undoable check, so a baseline operation stays on
                    // the stack even though it is also marked not undoable. Both branches shrink
                    // mCurrentIndex, and Sync's loop re-reads it on each pass.
                    if (Active.ClearsStack)
                    {
                        ClearStackToCurrentOperation();
                    }
                    else if (!Active.Undoable)
                    {
                        RemovePreviousOperationFromStack();
                    }

                    NotifyCallbacks();

                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Recomputed from scratch after every Sync, using only applied entries, so undone
            /// operations stop contributing flags.
            /// </summary>
            private void UpdateChangeReporter()
            {
                uint changeFlags = 0;

                for (int op = 0; op < mCurrentIndex; op++)
                {
                    changeFlags |= mStack[op].GetChangeReportFlags();
                }

                if (changeFlags != 0)
                {
                    // Bit 0 is added whenever any flag is present. For example, an applied
                    // hair-color operation contributes 4, and the value reported is 5; with no
                    // flags the value stays 0.
                    changeFlags |= (uint)(1 << 0);
                }

                CASChangeReporter.Instance.SetCurrentOutfitChanges(changeFlags);
            }

            
            public bool UpToDate()
            {
                return mRequestedIndex == mCurrentIndex;
            }

            public uint Sync()
            {
                uint ret = 0;

                // Undo runs only when the target is below the current position. Operations are
                // undone one at a time from the top down to the target.
                if (mRequestedIndex < mCurrentIndex)
                {
                    while (mRequestedIndex < mCurrentIndex)
                    {
                        Undo();
                    }
                    ret |= (uint)SyncResult.UndoOccurred;

                    if (mClearRedoStackAfterUndo)
                    {
                        // Drops every entry at or above the undo target. Those entries can no
                        // longer be redone.
                        mStack.RemoveRange(mRequestedIndex, mStack.Count - mRequestedIndex);
                        NotifyCallbacks();
                        mClearRedoStackAfterUndo = false;
                    }

                    UpdateChangeReporter();
                }
                if (mRequestedIndex > mCurrentIndex)
                {
                    // A redo and a fresh apply use the same loop. Only the reported flag differs.
                    if (mIsRedo)
                    {
                        ret |= (uint)SyncResult.RedoOccurred;
                        mIsRedo = false;
                    }
                    else
                    {
                        ret |= (uint)SyncResult.ApplyOccurred;
                    }
                    while (mRequestedIndex > mCurrentIndex)
                    {
                        Apply();
                    }

                    // Runs after the pending operations are applied. This empties the stack and
                    // the undo block while the applied effects remain in place.
                    if (mClearStackPending)
                    {
                        Reset();
                        mClearStackPending = false;
                    }

                    UpdateChangeReporter();
                }

                return ret;
            }

            /// <summary>
            /// Returns the last entry even when it sits above mCurrentIndex, so it can be an undone
            /// or not-yet-applied operation.
            /// </summary>
            public Operation Top()
            {
                if (mStack.Count == 0)
                {
                    return null;
                }
                else
                {
                    return mStack[mStack.Count - 1];
                }
            }

            public Operation Active
            {
                get
                {
                    return mActive;
                }
                set
                {
                    mActive = value;
                }
            }

            /// <summary>
            /// Trims the stack and appends the new operation, then targets the top so the next Sync
            /// applies everything up to the new entry. For example, with [A, B, C], current 1 and
            /// requested 2, the stack becomes [A, B, D] with requested 3, and Sync then applies B
            /// and D.
            /// </summary>
            public void Push(Operation op)
            {
                if (mRequestedIndex == mCurrentIndex)
                {
                    // We're at the top of the stack
                    mStack.RemoveRange(mRequestedIndex, mStack.Count - mRequestedIndex);
                }
                else if (mRequestedIndex > mCurrentIndex)
                {
                    // In a redo state, clear out stale redo entries
                    mStack.RemoveRange(mRequestedIndex, mStack.Count - mRequestedIndex);
                }
                else
                {
                    // Clear out the stale undo entries
                    mStack.RemoveRange(mCurrentIndex, mStack.Count - mCurrentIndex);
                }

                // The operation is not applied here. It is applied only when Sync runs.
                mStack.Add(op);

                // In the undo-pending branch, this overrides the pending undo. With [A, B, C],
                // current 3 and requested 1, the result is [A, B, C, D] with requested 4.
                mRequestedIndex = mStack.Count;
            }

            /// <summary>
            /// Refuses to move at 0 or at the undo block. Only one level is requested per call, and
            /// Sync performs the actual undo.
            /// </summary>
            public bool RequestUndo()
            {
                if ( (mRequestedIndex == 0) || (mRequestedIndex == mUndoBlockIndex) )
                {
                    return false;
                }
                else
                {
                    mRequestedIndex--;
                    return true;
                }
            }

            public void RequestRedo()
            {
                // The redo flag records whether there was an entry to step forward to.
                mIsRedo = RequestApply();
            }

            public bool RequestApply()
            {
                if (mRequestedIndex < mStack.Count)
                {
                    mRequestedIndex++;

                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Forces the last operation to run again. When everything is applied, the current
            /// index steps back one without undoing, and the operation is flagged to re-run
            /// Initialize. For example, with 3 entries and current 3, this sets current to 2 and
            /// requested to 3, and Sync then applies entry 2 again. The stack must not be empty.
            /// </summary>
            public bool RequestReapply()
            {
                if (mCurrentIndex >= mStack.Count)
                {
                    mCurrentIndex = (mStack.Count - 1);
                }

                mRequestedIndex = mStack.Count;
                mStack[(mStack.Count - 1)].RequestReapply();
                return true;
            }

            public void RequestApplyAll()
            {
                mRequestedIndex = mStack.Count;
            }

            public void RequestUndoAll()
            {
                // Undo stops at the block rather than at zero.
                mRequestedIndex = mUndoBlockIndex;
            }

            /// <summary>
            /// If the stack is in sync, redo entries are dropped now. If an undo is pending, the
            /// drop is deferred to Sync. If an apply is pending, nothing is removed and the
            /// deferred flag is cleared.
            /// </summary>
            public void RequestClearRedo()
            {
                if (mRequestedIndex == mCurrentIndex)
                {
                    // We're at the top of the stack
                    mStack.RemoveRange(mRequestedIndex, mStack.Count - mRequestedIndex);
                    NotifyCallbacks();
                    mClearRedoStackAfterUndo = false;
                }
                else
                {
                    mClearRedoStackAfterUndo = (mRequestedIndex < mCurrentIndex);
                }
            }

            public void RequestClearStack()
            {
                mClearStackPending = true;
            }

            /// <summary>
            /// Clears the operations without undoing them and also removes the undo block. The
            /// callback then reports (0, 0).
            /// </summary>
            public void Reset()
            {
                mStack.Clear();
                mCurrentIndex = 0;
                mRequestedIndex = 0;
                mUndoBlockIndex = 0;
                mActive = null;
                NotifyCallbacks();
            }

            public bool IsEmpty()
            {
                return (mStack.Count == 0);
            }

            public bool IsSingleEntry()
            {
                return (mStack.Count == 1);
            }

            /// <summary>
            /// Uses the requested index, not the current one, so a block set while an apply is
            /// pending sits at that pending position.
            /// </summary>
            public void RequestSetUndoBlock()
            {
                mUndoBlockIndex = mRequestedIndex;
                NotifyCallbacks();
            }

            public void RequestClearUndoBlock()
            {
                mUndoBlockIndex = 0;
                NotifyCallbacks();
            }
            
            private static CASOperationStack gSingleton = new CASOperationStack();
        }
        #endregion
        #endregion


        #region CASPartBodyIndexCompare
        /// <summary>
        /// Orders parts by DisplayIndex from highest to lowest. For example, display indexes 1, 5
        /// and 3 sort as 5, 3, 1. The casts throw if an element is not a CASPart.
        /// </summary>
        private class CASPartBodyIndexCompare : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                CASPart part1 = (CASPart)x;
                CASPart part2 = (CASPart)y;

                if (part1.DisplayIndex > part2.DisplayIndex)
                {
                    return -1;
                }

                if (part1.DisplayIndex < part2.DisplayIndex)
                {
                    return 1;
                }

                return 0;
            }
        }
        #endregion


        public struct BlendAmount
        {
            public FacialBlend blend;
            public float amount;

            public BlendAmount(FacialBlend b, float a)
            {
                blend = b;
                amount = a;
            }
        }


        #region CachedWerewolfData
        /// <summary>
        /// Each instance gets its own four-entry color arrays, created by the field initializers.
        /// </summary>
        public class CachedWerewolfData
        {
            public bool mBeardUsesHair = false;
            public bool mEyeUsesHair = false;
            public bool mBodyUsesHair = false;
            public GeneticColor[] mHairColors = new GeneticColor[]{new GeneticColor(), new GeneticColor(),
                                                                    new GeneticColor(), new GeneticColor()};
            public GeneticColor mEyebrowColor = new GeneticColor();
            public GeneticColor[] mFacialHairColors = new GeneticColor[]{new GeneticColor(), new GeneticColor(),
                                                                    new GeneticColor(), new GeneticColor()};
            public GeneticColor mBodyHairColor = new GeneticColor();
        }
        #endregion


        #region ClearBuilderOperation
        /// <summary>
        /// The builder is cleared directly in Initialize and no step is added. As a result, Undo
        /// does nothing and a redo clears nothing; the clear happens only when Initialize runs, on
        /// the first apply or after RequestReapply.
        /// </summary>
        private class ClearBuilderOperation : Operation
        {
            protected override void Initialize()
            {
                GetSingleton().ClearBuilder();
            }
        }
        #endregion

        // Adds a CAS part to the active specifier list and sets a preset entry on the CAS part
        #region AddPartAndCommitPresetEntryOperation
        private class AddPartAndCommitPresetEntryOperation : Operation
        {
            CASPart mPart;
            KeyValuePair<string, Dictionary<string, Complate>> mPreset;

            /// <summary>
            /// ReplacePart is called directly rather than as a step. It therefore runs only when
            /// Initialize runs and is not reverted by Undo. Only the preset step, given a null old
            /// preset, goes through the step lists.
            /// </summary>
            protected override void Initialize()
            {
                string oldPreset = GetSingleton().GetDesignPreset(mPart);

                GetSingleton().ReplacePart(mPart, oldPreset);
                AddStep(new ReplacePresetEntryForPartStep(mPart, mPreset, null));
            }

            public AddPartAndCommitPresetEntryOperation(CASPart part, KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
            {
                mPart = part;
                mPreset = presetEntry;
            }

            public override uint GetChangeReportFlags()
            {
                return (CASChangeReporter.GetChangeFlagsFromCASPart(mPart, false));
            }
        }
        #endregion

        // Set a preset entry to a CAS part
        #region CommitPresetEntryToPartOperation
        private class CommitPresetEntryToPartOperation : Operation
        {
            CASPart mPart;
            KeyValuePair<string, Dictionary<string, Complate>> mPreset;
            string mOldPreset;

            public bool mFinalize;


            protected override void Initialize()
            {
                AddStep(new ReplacePresetEntryForPartStep(mPart, mPreset, mOldPreset));
            }

            public CommitPresetEntryToPartOperation(CASPart part, KeyValuePair<string, Dictionary<string, Complate>> preset)
            {
                mPart = part;
                mPreset = preset;
                // The part's current preset string is read at construction, before any apply. The
                // step receives it so the part's earlier preset is available when the operation is
                // undone.
                mOldPreset = GetSingleton().mBuilder.GetDesignPresetString(part);
                // Set to true on construction. Its only other access in this code is through the
                // Finalize property.
                mFinalize = true;
            }

            /// <summary>
            /// The Part, Preset and Finalize setters change fields that Initialize reads. Changes
            /// therefore reach the step only if they are made before the first Apply, or before a
            /// re-initialization triggered by RequestReapply.
            /// </summary>
            public CASPart Part
            {
                get
                {
                    return mPart;
                }
                set
                {
                    mPart = value;
                }
            }

            public KeyValuePair<string, Dictionary<string, Complate>> Preset
            {
                get
                {
                    return mPreset;
                }
                set
                {
                    mPreset = value;
                }
            }

            public bool Finalize
            {
                get
                {
                    return mFinalize;
                }
                set
                {
                    mFinalize = value;
                }
            }

            public override uint GetChangeReportFlags()
            {
                return (CASChangeReporter.GetChangeFlagsFromCASPart(mPart, true));
            }
        }
        #endregion

        #region CommitPresetStringToPartOperation
        private class CommitPresetStringToPartOperation : Operation
        {
            CASPart mPart;
            string mPreset;
            string mOldPreset;
            
            public bool mFinalize;

            protected override void Initialize()
            {
                AddStep(new ReplacePresetStringForPartStep(mPart, mPreset, mOldPreset));
            }

            /// <summary>
            /// The old preset string is taken from the builder at construction, as in
            /// CommitPresetEntryToPartOperation. The same rule applies: setter changes affect the
            /// step only when Initialize next runs.
            /// </summary>
            public CommitPresetStringToPartOperation(CASPart part, string preset)
            {
                mPart = part;
                mPreset = (string)preset.Clone();
                mOldPreset = GetSingleton().mBuilder.GetDesignPresetString(part);
                mFinalize = true;
            }

            public CASPart Part
            {
                get
                {
                    return mPart;
                }
                set
                {
                    mPart = value;
                }
            }

            public string Preset
            {
                get
                {
                    return mPreset;
                }
                set
                {
                    mPreset = value;
                }
            }

            public bool Finalize
            {
                get
                {
                    return mFinalize;
                }
                set
                {
                    mFinalize = value;
                }
            }

            public override uint GetChangeReportFlags()
            {
                return (CASChangeReporter.GetChangeFlagsFromCASPart(mPart, true));
            }
        }
        #endregion

        #region HueShiftPeltOperation
        private class HueShiftPeltOperation : Operation
        {
            private CASPart mBasePart;
            private Vector3 mTargetHSV;
            private Vector3 mInitialHSVShift;
            private Dictionary<ResourceKey, Vector3[]> mSourceHSVs;

            public bool mFinalize;


            protected override void Initialize()
            {
                AddStep(new HueShiftPeltStep(mTargetHSV, mBasePart, mSourceHSVs, mInitialHSVShift));
            }

            /// <summary>
            /// Reuses the caller's cached HSVs only if they still match the parts. The base key
            /// must be present, the count must equal the parts count (or the parts count plus one
            /// when the base is not in the list), and every part key must be present. Otherwise the
            /// HSVs are extracted again. For example, with base B, parts [P1, P2] and cached keys
            /// {B, P1, P2}, the count check is 2 == 3 - 1, so the cache is kept if P1 and P2 are
            /// found.
            /// </summary>
            public HueShiftPeltOperation(Vector3 targetHSV, CASPart basePart, List<CASPart> partsToShift, Dictionary<ResourceKey, Vector3[]> sourceHSVs, Vector3 initialHSVShift)
            {
                CASLogic logic = GetSingleton();
                mTargetHSV = targetHSV;
                mSourceHSVs = sourceHSVs;
                mBasePart = basePart;
                mInitialHSVShift = initialHSVShift;
                mFinalize = true;

                if (mSourceHSVs == null)
                {
                    // No cache was given, so the HSVs are extracted now. That also replaces the
                    // initialInitialHSVShift argument with the base part's first color.
                    PopulateHSVs(partsToShift);
                }
                else
                {
                    // If these changed in any way we need to repopulate
                    if (!sourceHSVs.ContainsKey(basePart.Key))
                    {
                        PopulateHSVs(partsToShift);
                        return;
                    }
                    else if (partsToShift.Contains(basePart))
                    {
                        if (partsToShift.Count != sourceHSVs.Count)
                        {
                            PopulateHSVs(partsToShift);
                            return;
                        }
                    }
                    else
                    {
                        if (partsToShift.Count != (sourceHSVs.Count - 1))
                        {
                            PopulateHSVs(partsToShift);
                            return;
                        }
                    }

                    // If we didn't repopulate just now, we need to check each part key 
                    // because it's possible that the parts may have changed even when the count didn't.
                    foreach (CASPart part in partsToShift)
                    {
                        if (!sourceHSVs.ContainsKey(part.Key))
                        {
                            PopulateHSVs(partsToShift);
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// The base part's colors go in first, and its first HSV becomes the initial shift, so
            /// ExtractPeltColors must return at least one entry. Parts sharing the base key are
            /// skipped. Two other parts with the same key would make Dictionary.Add throw.
            /// </summary>
            private void PopulateHSVs(List<CASPart> partsToShift)
            {
                mSourceHSVs = new Dictionary<ResourceKey, Vector3[]>();
                Vector3[] hsvs = CASLogic.ExtractPeltColors(mBasePart);

                mSourceHSVs.Add(mBasePart.Key, hsvs);
                mInitialHSVShift = hsvs[0];

                foreach (CASPart part in partsToShift)
                {
                    if (part.Key != mBasePart.Key)
                    {
                        mSourceHSVs.Add(part.Key, CASLogic.ExtractPeltColors(part));
                    }
                }
            }

            public Dictionary<ResourceKey, Vector3[]> SourceHSVs
            {
                get
                {
                    return mSourceHSVs;
                }
                set
                {
                    mSourceHSVs = value;
                }
            }

            public Vector3 TargetHSV
            {
                get
                {
                    return mTargetHSV;
                }
                set
                {
                    mTargetHSV = value;
                }
            }

            public bool Finalize
            {
                get
                {
                    return mFinalize;
                }
                set
                {
                    mFinalize = value;
                }
            }

            public override uint GetChangeReportFlags()
            {
                return (CASChangeReporter.GetChangeFlagsFromCASPart(mBasePart, true));
            }
        }
        #endregion

        #region SetPeltLayersOpacityOperation
        private class SetPeltLayersOpacityOperation : Operation
        {
            CASPart mPart;
            Dictionary<CASPart, float> mLinkedPartOpacities;
            float mOldOpacity;
            float mNewOpacity;
            
            public bool mFinalize;

            protected override void Initialize()
            {
                AddStep(new SetPeltLayersOpacityStep(mPart, mLinkedPartOpacities, mOldOpacity, mNewOpacity));
            }

            /// <summary>
            /// Captures the current opacity of the main part and of each linked part with a
            /// different key, before any change. The step can then restore them on undo. The
            /// dictionary stays null when there are no other linked parts.
            /// </summary>
            public SetPeltLayersOpacityOperation(CASPart part, List<CASPart> linkedParts, float newOpacity)
            {
                mPart = part;
                mNewOpacity = newOpacity;
                mOldOpacity = GetOpacity(mPart);

                foreach (CASPart linkedPart in linkedParts)
                {
                    if (linkedPart.Key != mPart.Key)
                    {
                        if (mLinkedPartOpacities == null)
                        {
                            mLinkedPartOpacities = new Dictionary<CASPart, float>();
                        }

                        mLinkedPartOpacities.Add(linkedPart, GetOpacity(linkedPart));
                    }
                }

                mFinalize = true;
            }

            public CASPart Part
            {
                get
                {
                    return mPart;
                }
                set
                {
                    mPart = value;
                }
            }

            public float Opacity
            {
                get
                {
                    return mNewOpacity;
                }
                set
                {
                    mNewOpacity = value;
                }
            }

            public bool Finalize
            {
                get
                {
                    return mFinalize;
                }
                set
                {
                    mFinalize = value;
                }
            }

            public override uint GetChangeReportFlags()
            {
                return (CASChangeReporter.GetChangeFlagsFromCASPart(mPart, true));
            }

            /// <summary>
            /// Looks up the complate named by the part's preset entry key and parses its "Opacity"
            /// variable. If the complate or the variable is missing, the result is 1.0.
            /// </summary>
            private float GetOpacity(CASPart part)
            {
                KeyValuePair<string, Dictionary<string, Complate>> presetEntry =
                    Sims3.UI.CompositorUtil.GetPatternsFromCASPart(part);

                Complate complate = null;
                
                if (presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
                {
                    Complate.Variable variable = complate.FindVariable("Opacity");

                    if (variable != null)
                    {
                        return float.Parse(variable.Value);
                    }
                }

                return 1.0f;
            }
        }
        #endregion

        #region SetPeltLayersRotationOperation
        private class SetPeltLayersRotationOperation : Operation
        {
            CASPart mPart;
            Dictionary<CASPart, Vector3> mLinkedPartRotations;
            Vector3 mOldRotation;
            float mNewRotation;
            Vector2 mCenterPoint;

            public bool mFinalize;

            protected override void Initialize()
            {
                AddStep(new SetPeltLayersRotationStep(mPart, mLinkedPartRotations, mCenterPoint, mOldRotation, mNewRotation));
            }

            /// <summary>
            /// Captures the rotation of the main part and of each linked part with a different key.
            /// Linked parts whose preset lacks rotation or translation are left out, and the
            /// dictionary stays null if none qualify.
            /// </summary>
            public SetPeltLayersRotationOperation(CASPart part, List<CASPart> linkedParts, Vector2 centerPoint, float newRotation)
            {
                mPart = part;
                mNewRotation = newRotation;

                mOldRotation = GetRotation(mPart);
                foreach (CASPart linkedPart in linkedParts)
                {
                    if (linkedPart.Key != mPart.Key)
                    {
                        Vector3 rotation = GetRotation(linkedPart);

                        if (rotation != Vector3.Invalid)
                        {
                            if (mLinkedPartRotations == null)
                            {
                                mLinkedPartRotations = new Dictionary<CASPart, Vector3>();
                            }

                            mLinkedPartRotations.Add(linkedPart, rotation);
                        }
                    }
                }

                mCenterPoint = centerPoint;

                mFinalize = true;
            }

            public CASPart Part
            {
                get
                {
                    return mPart;
                }
                set
                {
                    mPart = value;
                }
            }

            public float Rotation
            {
                get
                {
                    return mNewRotation;
                }
                set
                {
                    mNewRotation = value;
                }
            }

            public bool Finalize
            {
                get
                {
                    return mFinalize;
                }
                set
                {
                    mFinalize = value;
                }
            }

            public override uint GetChangeReportFlags()
            {
                return (CASChangeReporter.GetChangeFlagsFromCASPart(mPart, true));
            }


            /// <summary>
            /// Packs the translation and rotation into one vector as (x, y, rotation). For example,
            /// Rotation "45" with Translation "0.2,0.3" gives (0.2, 0.3, 45). If the complate,
            /// Rotation or Translation is missing, the result is Vector3.Invalid.
            /// </summary>
            private Vector3 GetRotation(CASPart part)
            {
                KeyValuePair<string, Dictionary<string, Complate>> presetEntry =
                    Sims3.UI.CompositorUtil.GetPatternsFromCASPart(part);

                Complate complate = null;

                if (presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
                {
                    Complate.Variable variable = complate.FindVariable("Rotation");

                    if (variable != null)
                    {
                        float rotation = float.Parse(variable.Value);

                        variable = complate.FindVariable("Translation");

                        if (variable != null)
                        {
                            // Translation is read as comma-separated text, and the first two
                            // fields are parsed as X and Y.
                            string[] values = variable.Value.Split(',');
                            float translationX = float.Parse(values[0]);
                            float translationY = float.Parse(values[1]);

                            return new Vector3(translationX, translationY, rotation);
                        }
                    }
                }

                return Vector3.Invalid;
            }
        }
        #endregion

        #region SetPeltLayersTranslationScaleOperation
        private class SetPeltLayersTranslationScaleOperation : Operation
        {
            #region SetPeltLayersTranslationScaleOperation.TranslationScaleInfo
            /// <summary>
            /// The scale and position that one part had before the change, handed to the step.
            /// </summary>
            public class TranslationScaleInfo
            {
                public CASPart Part;

                public float ScaleX;
                public float ScaleY;
                public Vector2 Position;
            }
            #endregion


            TranslationScaleInfo mMainTranslation;
            List<TranslationScaleInfo> mTranslationScaleInfos;
            float mScaleScaleX;
            float mScaleScaleY;
            Vector2 mNewCenterPoint;
            Vector2 mOldCenterPoint;
            float mRotation;

            public bool mFinalize;


            protected override void Initialize()
            {
                AddStep(new SetPeltLayersTranslationScaleStep(mMainTranslation, mTranslationScaleInfos,
                    mScaleScaleX, mScaleScaleY, mNewCenterPoint, mOldCenterPoint, mRotation));
            }

            /// <summary>
            /// Records the main part's scale, position and rotation, plus the scale and position of
            /// every other linked part that has all three of ScaleX, ScaleY and Translation. The
            /// list stays null when none qualify.
            /// </summary>
            public SetPeltLayersTranslationScaleOperation(CASPart part, List<CASPart> linkedParts,
                float scaleScaleX, float scaleScaleY, Vector2 newCenterPoint, Vector2 oldCenterPoint)
            {
                mScaleScaleX = scaleScaleX;
                mScaleScaleY = scaleScaleY;
                mNewCenterPoint = newCenterPoint;
                mOldCenterPoint = oldCenterPoint;
                // The main part's rotation is stored separately for the step. The linked parts'
                // rotations are read but discarded.
                mMainTranslation = GetTranslationScaleInfo(part, out mRotation);

                TranslationScaleInfo info;
                foreach (CASPart linkedPart in linkedParts)
                {
                    if (linkedPart.Key != part.Key)
                    {
                        float rotDontCare;
                        info = GetTranslationScaleInfo(linkedPart, out rotDontCare);

                        if (info != null)
                        {
                            if (mTranslationScaleInfos == null)
                            {
                                mTranslationScaleInfos = new List<TranslationScaleInfo>();
                            }

                            mTranslationScaleInfos.Add(info);
                        }
                    }
                }

                mFinalize = true;
            }

            /// <summary>
            /// Part and GetChangeReportFlags read through mMainTranslation. They therefore need the
            /// main part's preset to carry ScaleX, ScaleY and Translation; otherwise
            /// GetTranslationScaleInfo returns null.
            /// </summary>
            public CASPart Part
            {
                get
                {
                    return mMainTranslation.Part;
                }
            }

            public float ScaleScaleX
            {
                get
                {
                    return mScaleScaleX;
                }
                set
                {
                    mScaleScaleX = value;
                }
            }

            public float ScaleScaleY
            {
                get
                {
                    return mScaleScaleY;
                }
                set
                {
                    mScaleScaleY = value;
                }
            }

            public Vector2 NewCenterPoint
            {
                get
                {
                    return mNewCenterPoint;
                }
                set
                {
                    mNewCenterPoint = value;
                }
            }

            public bool Finalize
            {
                get
                {
                    return mFinalize;
                }
                set
                {
                    mFinalize = value;
                }
            }

            public override uint GetChangeReportFlags()
            {
                return (CASChangeReporter.GetChangeFlagsFromCASPart(mMainTranslation.Part, true));
            }


            /// <summary>
            /// Rotation is reported whenever it is present, with 0 as the default. The info is
            /// returned only if all three variables ScaleX, ScaleY and Translation exist; otherwise
            /// the result is null.
            /// </summary>
            private TranslationScaleInfo GetTranslationScaleInfo(CASPart part, out float rotation)
            {
                TranslationScaleInfo info = new TranslationScaleInfo();
                info.Part = part;

                KeyValuePair<string, Dictionary<string, Complate>> presetEntry =
                    Sims3.UI.CompositorUtil.GetPatternsFromCASPart(part);

                Complate complate = null;
                rotation = 0;

                if (presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
                {
                    Complate.Variable variable = complate.FindVariable("Rotation");

                    if (variable != null)
                    {
                        rotation = float.Parse(variable.Value);
                    }

                    variable = complate.FindVariable("ScaleX");

                    if (variable != null)
                    {
                        info.ScaleX = float.Parse(variable.Value);

                        variable = complate.FindVariable("ScaleY");

                        if (variable != null)
                        {
                            info.ScaleY = float.Parse(variable.Value);

                            variable = complate.FindVariable("Translation");

                            if (variable != null)
                            {
                                string[] positions = variable.Value.Split(',');
                                info.Position = new Vector2(float.Parse(positions[0]), float.Parse(positions[1]));

                                return info;
                            }
                        }
                    }
                }

                return null;
            }
        }
        #endregion

        #region SkinToneOperation
        private class SkinToneOperation : Operation
        {
            float mValue;


            /// <summary>
            /// The skin tone value is read when Initialize runs, so changes made through the Value
            /// setter before then are the ones that get applied.
            /// </summary>
            protected override void Initialize()
            {
                AddStep(new SkinToneStep(mValue));
            }

            public SkinToneOperation(float value)
            {
                mValue = value;
            }

            public float Value
            {
                get
                {
                    return mValue;
                }
                set
                {
                    mValue = value;
                }
            }
        }
        #endregion

        #region SetSecondaryNormalMapWeightOperation
        private class SetSecondaryNormalMapWeightOperation : Operation
        {
            float mValue;
            uint mIndex;

            protected override void Initialize()
            {
                AddStep(new SetSecondaryNormalMapWeightStep(mIndex, mValue));
            }

            public SetSecondaryNormalMapWeightOperation(uint index, float value)
            {
                mValue = value;
                mIndex = index;
            }

            public float Value
            {
                get
                {
                    return mValue;
                }
                set
                {
                    mValue = value;
                }
            }

            /// <summary>
            /// Returns the uint index converted to float.
            /// </summary>
            public float Index
            {
                get
                {
                    return mIndex;
                }
            }
        }
        #endregion

        #region SetAllHairColorOperation
        private class SetAllHairColorOperation : Operation
        {
            /// <summary>
            /// Unlike the other operations, this one's constructor does not set mFinalize, so it
            /// starts as false.
            /// </summary>
            bool mFinalize;
            BodyTypes mBodyType;
            Color[] mColors;
            bool mIncludeBrows;
            Color mColor;
            bool mbBeardUseHairColor;
            bool mbOldBeardUseHairColor;

            protected override void Initialize()
            {
                 AddStep(new SetAllHairColorStep(mBodyType, mColors, mIncludeBrows, mColor, mbOldBeardUseHairColor, mbBeardUseHairColor));
            }
           


            public SetAllHairColorOperation(BodyTypes bodyType, Color[] colors, bool includeBrows, Color color)
            {
                mBodyType = bodyType;
                mIncludeBrows = includeBrows;
                mColors = colors;
                mColor = color;

                // The sim's current beard-follows-hair setting is kept as the old value. For body
                // type 16, a link that is currently on is switched off in the new value, and the
                // step receives both values.
                mbBeardUseHairColor = GetSingleton().mCurrentSimData.BeardUsesHairColor;
                mbOldBeardUseHairColor = mbBeardUseHairColor;
                if ((bodyType == (BodyTypes)16u) && mbBeardUseHairColor)
                {
                    mbBeardUseHairColor = false;
                }
            }

            public BodyTypes BodyType
            {
                get { return mBodyType; }
            }

            public bool includeBrows
            {
                get{ return mIncludeBrows; }
            }

            public bool Finalize
            {
                get
                {
                    return mFinalize;
                }
                set
                {
                    mFinalize = value;
                }
            }

            public Color Color
            {
                get
                {
                    return mColor;
                }
                set
                {
                    mColor = value;
                }
            }

            public Color[] Colors
            {
                get
                {
                    return mColors;
                }
                set
                {
                    mColors = value;
                }
            }

            /// <summary>
            /// Always reports bit 2, whatever body type or colors are set. UpdateChangeReporter
            /// then adds bit 0, giving 5.
            /// </summary>
            public override uint GetChangeReportFlags()
            {
                return (uint)(1 << 2);
            }
        }
        #endregion
    }
}
