/*
 * Keeps one modular buy-mode object as a set of section variants, one game object per section
 * index, with a single variant shown in the world and the rest hidden. A section change goes
 * through SwapObject: a unit held on the hand tool gets its model replaced in place, otherwise a
 * SwapTask runs on the simulator, creates the hidden variant, copies patterns and dirt onto it and
 * then trades visibility with the shown unit. Pattern and stencil lists taken from the shown unit
 * are cached so they can be compared with, or reapplied to, other units. When a swap task ends, a
 * two-second alarm disposes the suite, which detaches its units and destroys those marked
 * BuyModeIgnore. Static hooks fix up every unit after world load, save load and before leaving
 * build/buy mode, and a terrain interaction rebuilds all units on a lot.
 */
#define DEBUG
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
	[Persistable(false)]
	public partial class BuyModeSuite<UnitType> : IDisposable where UnitType : class, IModularBuyModeObject<UnitType>
	{
		[Persistable(false)]
		private partial class SwapTask : Task
		{
			/// <summary>
			/// Stages run in declaration order; Restart behaves exactly like Start, so setting it
			/// makes the loop rebuild from CreateObject for a new section.
			/// </summary>
			private enum Stage
			{
				Start,
				Restart,
				CreateObject,
				SlurpComplates,
				SwapObject,
				Done
			}

			/// <summary>
			/// Owning suite; Simulate clears its mSwapTask and arms its dispose alarm when the task
			/// ends.
			/// </summary>
			internal BuyModeSuite<UnitType> mSuite;

			/// <summary>
			/// Shared with the suite, not copied, so units created here are visible to the suite's
			/// lookups by section index.
			/// </summary>
			private UnitType[] mSections;

			/// <summary>
			/// Unit currently shown; it is the pattern source for new sections and is replaced
			/// after each successful swap.
			/// </summary>
			private UnitType mUnitInWorld;

			/// <summary>
			/// Section whose object CreateObject last started to build.
			/// </summary>
			private int mCurrentlyBuildingSection;

			private int mDesiredSection;

			/// <summary>
			/// Captured once in the constructor; every shown unit is placed here, so the suite does
			/// not follow later moves.
			/// </summary>
			private Vector3 mPosition;

			private Vector3 mForward;

			/// <summary>
			/// Set only by the Done stage; the suite treats a task as running until then.
			/// </summary>
			internal bool Done;

			/// <summary>
			/// Set when the created object is missing or is not a UnitType.
			/// </summary>
			internal bool Failed;

			private Stage mStage;

			/// <summary>
			/// If the passed unit is marked BuyModeIgnore, the suite's first non-ignored section is
			/// used as the in-world unit instead.
			/// </summary>
			public SwapTask(BuyModeSuite<UnitType> suite, UnitType[] sections, UnitType swingsetInWorld)
			{
				mSuite = suite;
				mSections = sections;
				if (swingsetInWorld.BuyModeIgnore)
				{
					swingsetInWorld = mSuite.GetUnitInWorld();
				}
				mUnitInWorld = swingsetInWorld;
				mPosition = ((IGameObject)mUnitInWorld).Position;
				mStage = Stage.Start;
			}

			/// <summary>
			/// Only a change of section restarts the pipeline; a new forward alone is stored and
			/// used when the unit is shown.
			/// </summary>
			public void SetDesiredSection(int section, Vector3 forward)
			{
				if (mDesiredSection != section)
				{
					mStage = Stage.Restart;
					mDesiredSection = section;
				}
				mForward = forward;
			}

			public int GetDesiredSection()
			{
				return mDesiredSection;
			}

			public Vector3 GetDesiredForwardVector()
			{
				return mForward;
			}

			/// <summary>
			/// Each stage writes the next stage before doing its work, so a Restart set by
			/// SetDesiredSection or the Done set by a failed CreateObject during that work
			/// overrides the planned step.
			/// </summary>
			public override void Simulate()
			{
				while (!Done)
				{
					switch (mStage)
					{
					case Stage.Restart:
					case Stage.Start:
						mStage = Stage.CreateObject;
						break;
					case Stage.CreateObject:
						mStage = Stage.SlurpComplates;
						CreateObject();
						break;
					case Stage.SlurpComplates:
						mStage = Stage.SwapObject;
						SlurpComplates();
						break;
					case Stage.SwapObject:
						mStage = Stage.Done;
						SwapObject();
						break;
					case Stage.Done:
						Done = true;
						break;
					}
				}
				// Clearing the link lets the next SwapObject start a new task; the alarm then
				// disposes the suite two seconds later unless it is stopped or deferred.
				mSuite.mSwapTask = null;
				mSuite.StartDisposeAlarm();
				Simulator.DestroyObject(base.ObjectId);
			}

			/// <summary>
			/// Reuses an existing object for the section unless ForceRefresh is set; a null model
			/// name leaves the slot empty, so the later stages find nothing and skip.
			/// </summary>
			private void CreateObject()
			{
				mCurrentlyBuildingSection = mDesiredSection;
				int currentlyBuildingSection = mCurrentlyBuildingSection;
				if (!mSuite.ForceRefresh && mSections[currentlyBuildingSection] != null)
				{
					return;
				}
				string sectionModelName = mUnitInWorld.GetSectionModelName(mCurrentlyBuildingSection);
				if (sectionModelName != null)
				{
					ResourceKey[] keyTable = ModularBuyModeObjectRegistry.GetKeyTable(mUnitInWorld);
					ResourceKey objKey = ResourceKey.kInvalidResourceKey;
					IGameObject gameObject = null;
					// Without a registered key table the model key is built from a 24-bit hash of
					// the section model name with a fixed type id and group 1, and passed as the
					// modelKey override.
					if (keyTable == null)
					{
						uint typeID = 23466547u;
						uint groupID = 1u;
						ulong instanceID = ResourceUtils.HashString24(sectionModelName);
						objKey = new ResourceKey(instanceID, typeID, groupID);
						Hashtable hashtable = new Hashtable();
						hashtable["modelKey"] = objKey;
						gameObject = GlobalFunctions.CreateObjectWithOverrides(mUnitInWorld.GetSuiteInstanceName(), mPosition, mUnitInWorld.Level, mForward, hashtable, null);
					}
					else
					{
						// With a key table the section index picks the object's resource key
						// directly, so the table needs an entry for every section.
						objKey = keyTable[mCurrentlyBuildingSection];
						gameObject = GlobalFunctions.CreateObject(objKey, mPosition, mUnitInWorld.Level, mForward);
					}
					// Anything that is not a UnitType is destroyed and ends the task as failed.
					UnitType val = gameObject as UnitType;
					if (val == null)
					{
						if (gameObject != null)
						{
							gameObject.Destroy();
						}
						Failed = true;
						mStage = Stage.Done;
					}
					else
					{
						// The new unit stays hidden with no footprint until the SwapObject stage
						// shows it.
						val.BuyModeSuite = mSuite;
						HideUnit(val);
						val.Section = mCurrentlyBuildingSection;
						mSections[currentlyBuildingSection] = val;
					}
				}
			}

			/// <summary>
			/// Hides the unit, tells it it is hidden and drops its footprint, so hidden sections do
			/// not block placement.
			/// </summary>
			private void HideUnit(UnitType unit)
			{
				((IGameObject)unit).SetHiddenFlags(HiddenFlags.Everything);
				unit.BuyModeHide();
				unit.DisableFootprint();
			}

			/// <summary>
			/// Applies the task's stored position and forward before unhiding; the footprint is
			/// enabled separately by SwapObject.
			/// </summary>
			private void ShowUnit(UnitType unit)
			{
				((IGameObject)unit).SetPosition(mPosition);
				((IGameObject)unit).SetForward(mForward);
				((IGameObject)unit).SetHiddenFlags(HiddenFlags.Nothing);
				unit.BuyModeShow();
			}

			/// <summary>
			/// Copies patterns from the shown unit onto the target section's unit, then its dirty
			/// state when the target is cleanable.
			/// </summary>
			private void SlurpComplates()
			{
				UnitType val = mSections[mDesiredSection];
				if ((object)val != null)
				{
					mSuite.SlurpComplates(val, mUnitInWorld, false);
				}
				if ((object)val != null && ((IGameObject)val).Cleanable != null)
				{
					((IGameObject)val).Cleanable.CopyDirtyState((IGameObject)mUnitInWorld);
				}
			}

			/// <summary>
			/// Skips when the slot is empty, already shown, or the unit refuses the section;
			/// otherwise hides the old unit, shows the new one, and makes it the source for any
			/// later restart.
			/// </summary>
			private void SwapObject()
			{
				UnitType newUnit = mSections[mDesiredSection];
				if ((object)newUnit == null || (object)newUnit == (object)mUnitInWorld || !newUnit.CanSwap(mDesiredSection))
				{
					return;
				}
				UnitType oldUnit = mUnitInWorld;
				HideUnit(oldUnit);
				ShowUnit(newUnit);
				newUnit.EnableFootprint();
				newUnit.CompleteSwap(oldUnit);
				mUnitInWorld = newUnit;
			}
		}

		/// <summary>
		/// Terrain interaction that rebuilds every UnitType object on the clicked lot and reports
		/// progress through notifications.
		/// </summary>
		private sealed class RefreshModularObjects : ImmediateInteractionGameObjectHit<Sim, Terrain>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Terrain, RefreshModularObjects>
			{
				/// <summary>
				/// Appends "s" to the type name unless it ends in "y"; a type named Swing gives
				/// "Refresh All Swings on Lot", one ending in "y" keeps its name unchanged.
				/// </summary>
				protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
				{
					string name = typeof(UnitType).Name;
					if (!name.EndsWith("y"))
					{
						name += "s";
					}
					return "Refresh All " + name + " on Lot";
				}

				protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// Offered only when the lot under the clicked point has at least one UnitType
				/// object.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return InteractionDefinitionUtilities.FromBool(Queries.CountObjects<UnitType>(LotManager.GetLotAtPoint(parameters.Hit.mPoint)) != 0);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Newline-separated copy of each logged notification, shown as the summary at the end.
			/// </summary>
			private string mLog;

			public sealed override Vector3 GetTargetPosition()
			{
				return base.Hit.mPoint;
			}

			public sealed override Lot GetTargetLot()
			{
				return LotManager.GetLotAtPoint(base.Hit.mPoint);
			}

			/// <summary>
			/// Deletes ignored units, forces each remaining unit's suite to swap back into its
			/// effective section, waits, then deletes duplicates; an exception while refreshing a
			/// unit deletes that unit.
			/// </summary>
			protected override bool Run()
			{
				UnitType[] objects = Queries.GetObjects<UnitType>(GetTargetLot());
				ShowTNS("Refreshing " + objects.Length + " objects...");
				UnitType[] array = objects;
				foreach (UnitType val in array)
				{
					try
					{
						val.BuyModeShow();
						if (val.BuyModeIgnore)
						{
							ShowTNS("Deleted bogus unit: " + val + " (" + ((IGameObject)val).Position + ")");
							((IScriptObject)val).Destroy();
							continue;
						}
						// ForceRefresh makes ShouldSwapSection accept the unit's own section and
						// makes CreateObject rebuild sections that already exist.
						val.BuyModeSuite.ForceRefresh = true;
						val.BuyModeSuite.SectionDirty = true;
						val.OnHandToolMovement(false, true);
						string text = val.OnForceRefresh();
						if (!string.IsNullOrEmpty(text))
						{
							ShowTNS(text);
						}
						// A pending swap's desired section wins over the stored one, so a unit
						// caught mid-swap is returned to where it was heading.
						int effectiveSection = val.BuyModeSuite.GetEffectiveSection(val);
						if (effectiveSection != val.Section)
						{
							ShowTNS("Recovered section: " + val + " => " + effectiveSection);
						}
						val.BuyModeSuite.SwapObject(val, effectiveSection, ((IGameObject)val).ForwardVector);
					}
					catch (Exception ex)
					{
						ShowTNS("Exception caught refreshing " + val + ", deleting: " + ex.Message);
						((IScriptObject)val).Destroy();
					}
				}
				int num2;
				// Polls once per simulator tick, counting units from the first query that have not
				// reported HasBeenDestroyed, and loops until that count reaches zero.
				do
				{
					num2 = 0;
					UnitType[] array2 = objects;
					foreach (UnitType val2 in array2)
					{
						if (!((IScriptObject)val2).HasBeenDestroyed)
						{
							num2++;
						}
					}
					if (num2 <= 0)
					{
						continue;
					}
					string message = GetInteractionName() + ": " + num2 + " left to refresh.";
					ShowTNS(message, log: false);
					if (this != null)
					{
						Simulator.Sleep(1u);
					}
					else
					{
						Actor.WaitForExitReason(1f, ExitReason.UserCanceled);
					}
				}
				while (num2 > 0);
				bool flag = false;
				// Re-queries the lot because the swaps replaced units; two units of the same
				// runtime type closer than 0.1 (squared distance under 0.01) count as duplicates
				// and the earlier one in the array is destroyed.
				objects = Queries.GetObjects<UnitType>(GetTargetLot());
				for (int k = 0; k < objects.Length; k++)
				{
					UnitType val3 = objects[k];
					for (int l = k + 1; l < objects.Length; l++)
					{
						UnitType val4 = objects[l];
						if (!val4.GetType().Equals(val3.GetType()))
						{
							continue;
						}
						if ((val3.Position - val4.Position).LengthSqr() < 0.01f)
						{
							ShowTNS("Deleted duplicate unit: " + val3 + " (" + val3.Position + ")");
							flag = true;
							((IScriptObject)val3).Destroy();
						}
					}
				}
				if (flag)
				{
					ShowTNS("Unfortunately we couldn't be sure all patterns were preserved.  Check carefully for mismatched patterns.");
				}
				ShowTNS(GetInteractionName() + " Complete!");
				if (num2 == 0)
				{
					string text2 = GetInteractionName() + " Summary:" + mLog;
					StyledNotification.Format format = new StyledNotification.Format(text2, StyledNotification.NotificationStyle.kSystemMessage);
					StyledNotification.Show(format);
				}
				return num2 == 0;
			}

			/// <summary>
			/// Shows a system notification for four seconds and, unless log is false, adds it to
			/// mLog; progress counts pass false so the summary stays short.
			/// </summary>
			private void ShowTNS(string message, bool log = true)
			{
				StyledNotification.Format val = new StyledNotification.Format(message, StyledNotification.NotificationStyle.kSystemMessage);
				val.mTimeout = 4f;
				StyledNotification.Show(val);
				if (log)
				{
					mLog = mLog + "\n" + message;
				}
			}
		}

		/// <summary>
		/// Number of section variants; fixes the length of mSections and mComplatesSlurped.
		/// </summary>
		public readonly int SectionCount;

		/// <summary>
		/// Indexed by section number with at most one unit per slot; OnCreation sets it to null
		/// outside buy mode and SwapObject rebuilds it.
		/// </summary>
		private UnitType[] mSections;

		/// <summary>
		/// Per section, whether its unit holds the last applied patterns; ApplyDesignModeSwap marks
		/// only the target's slot.
		/// </summary>
		private bool[] mComplatesSlurped;

		/// <summary>
		/// Neighbour units; OnHandToolHidden unlinks them and the static CompleteSwap points them
		/// at a replacement unit.
		/// </summary>
		public UnitType LeftPartner;

		public UnitType RightPartner;

		public ePickupTypeHandTool PickupType;

		/// <summary>
		/// Set on pickup and read by OnHandToolHidden to decide whether partners need re-caching.
		/// </summary>
		public bool SectionDirty;

		public bool ForceRefresh;

		private SwapTask mSwapTask;

		private AlarmHandle mAlarmHandle;

		/// <summary>
		/// Patterns of the shown unit, kept until ClearSavedComplates or a completed design swap on
		/// one of the sections.
		/// </summary>
		private SortedList<string, Complate> mOriginalPatterns;

		private SortedList<string, bool> mOriginalStencils;

		/// <summary>
		/// Last pattern list applied; non-null means RevertComplates has something to undo.
		/// </summary>
		private SortedList<string, Complate> mSlurpedPatterns;

		private List<UnitType> mExtraObjectsToDeleteOnDispose;

		private static bool sPostWorldFixupRegistered;

		/// <summary>
		/// True only while PostWorldFixup runs, making SwapObject just record the section.
		/// </summary>
		private static bool sDoingPostWorldFixup;

		private static bool sPostSaveFixupRegistered;

		/// <summary>
		/// The patterns are cached and extracted from the in-world unit only when none are saved;
		/// stencils are extracted at the same time.
		/// </summary>
		public SortedList<string, Complate> OriginalPatterns
		{
			get
			{
				if (mOriginalPatterns == null)
				{
					mOriginalStencils = new SortedList<string, bool>();
					TrySaveComplates(GetUnitInWorld());
				}
				return mOriginalPatterns;
			}
		}

		/// <summary>
		/// A missing stencil list also discards the patterns so one extraction refills both and
		/// they stay paired.
		/// </summary>
		public SortedList<string, bool> OriginalStencils
		{
			get
			{
				if (mOriginalStencils == null)
				{
					mOriginalPatterns = null;
					mOriginalStencils = new SortedList<string, bool>();
					TrySaveComplates(GetUnitInWorld());
				}
				return mOriginalStencils;
			}
		}

		public SortedList<string, Complate> CurrentPatterns => OriginalPatterns;

		/// <summary>
		/// Builds a bar-separated listing with empty gaps for empty slots; three sections with only
		/// the middle one filled give "||X||".
		/// </summary>
		public string DebugString()
		{
			if (mSections == null)
			{
				return "";
			}
			string text = "|";
			UnitType[] array = mSections;
			foreach (UnitType val in array)
			{
				if ((object)val != null)
				{
					text += val;
				}
				text += "|";
			}
			return text;
		}

		/// <summary>
		/// While a swap task exists its requested section counts, so repeated requests compare
		/// against the pending target rather than the shown unit.
		/// </summary>
		public int GetEffectiveSection(UnitType inWorldUnit)
		{
			if (mSwapTask == null)
			{
				return inWorldUnit.Section;
			}
			return mSwapTask.GetDesiredSection();
		}

		public Vector3 GetEffectiveForwardVector(UnitType inWorldUnit)
		{
			if (mSwapTask == null)
			{
				return ((IGameObject)inWorldUnit).ForwardVector;
			}
			return mSwapTask.GetDesiredForwardVector();
		}

		/// <summary>
		/// Refuses sections the unit cannot take; otherwise a forced refresh always swaps and a
		/// normal request swaps only when the section differs.
		/// </summary>
		public bool ShouldSwapSection(UnitType inWorldUnit, int desiredSection)
		{
			if (!inWorldUnit.CanSwap(desiredSection))
			{
				return false;
			}
			return ForceRefresh || !(GetEffectiveSection(inWorldUnit) == desiredSection);
		}

		/// <summary>
		/// Registers the refresh interaction once for each closed UnitType.
		/// </summary>
		static BuyModeSuite()
		{
			RefreshModularObjectsProxy.Interactions.Add(RefreshModularObjects.Singleton);
		}

		/// <summary>
		/// Calling this static method triggers the static constructor for that UnitType, which
		/// registers the interaction.
		/// </summary>
		public static void StaticInit()
		{
		}

		/// <summary>
		/// The unit's Section must already lie in 0 to sectionCount-1; that unit counts as already
		/// holding the suite's patterns.
		/// </summary>
		public BuyModeSuite(UnitType unit, int sectionCount)
		{
			SectionCount = sectionCount;
			mSections = new UnitType[SectionCount];
			mSections[unit.Section] = unit;
			mComplatesSlurped = new bool[SectionCount];
			mComplatesSlurped[unit.Section] = true;
			DesignModeSwap.DesignModeSwapComplete += DesignModeSwapComplete;
		}

		/// <summary>
		/// A second call pushes the existing alarm back to two seconds instead of adding another,
		/// so frequent swaps keep delaying disposal.
		/// </summary>
		internal void StartDisposeAlarm()
		{
			if (mAlarmHandle == AlarmHandle.kInvalidHandle)
			{
				mAlarmHandle = AlarmManager.Global.AddAlarm(2f, TimeUnit.Seconds, Dispose, "Dispose of BuildBuyCounterSuite", AlarmType.NeverPersisted);
			}
			else
			{
				AlarmManager.Global.SetNewAlarmTime(mAlarmHandle, 2f, TimeUnit.Seconds);
			}
		}

		internal void StopDisposeAlarm()
		{
			if (AlarmManager.Global != null)
			{
				AlarmManager.Global.RemoveAlarm(mAlarmHandle);
				mAlarmHandle = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// Ignores null and units already listed; Dispose passes every listed unit to DisposeUnit.
		/// </summary>
		private void AddExtraObjectToDeleteOnDispose(UnitType unit)
		{
			if ((object)unit == null)
			{
				return;
			}
			if (mExtraObjectsToDeleteOnDispose == null)
			{
				mExtraObjectsToDeleteOnDispose = new List<UnitType>();
			}
			else if (mExtraObjectsToDeleteOnDispose.Contains(unit))
			{
				return;
			}
			mExtraObjectsToDeleteOnDispose.Add(unit);
		}

		public bool HasToBeDisposed(UnitType unit)
		{
			if (mExtraObjectsToDeleteOnDispose != null)
			{
				return mExtraObjectsToDeleteOnDispose.Contains(unit);
			}
			return false;
		}

		/// <summary>
		/// When a design swap finishes on one of this suite's section objects, the cached originals
		/// are dropped and re-read from that object.
		/// </summary>
		private void DesignModeSwapComplete(ObjectGuid objectId)
		{
			if (mSections == null)
			{
				return;
			}
			UnitType[] array = mSections;
			foreach (UnitType val in array)
			{
				if ((object)val != null && ((IScriptObject)val).ObjectId == objectId)
				{
					ClearSavedComplates();
					TrySaveComplates(val);
					break;
				}
			}
		}

		/// <summary>
		/// Extracts only when nothing is cached and a unit is given; the stencil list must already
		/// exist because extraction fills it.
		/// </summary>
		private void TrySaveComplates(UnitType unit)
		{
			if ((object)unit != null && mOriginalPatterns == null)
			{
				mOriginalPatterns = Complate.ExtractPatterns(((IScriptObject)unit).ObjectId, mOriginalStencils);
			}
		}

		/// <summary>
		/// Source and target patterns are compared only when the target is not ignored and the
		/// source belongs to another suite; if every key they share matches, nothing is applied.
		/// </summary>
		public void SlurpComplates(UnitType unitToApplyComplatesTo, UnitType unitToSlurpComplatesFrom, bool bUndoable)
		{
			TrySaveComplates(unitToApplyComplatesTo);
			SortedList<string, bool> propertyStencils = new SortedList<string, bool>();
			SortedList<string, Complate> sortedList = Complate.ExtractPatterns(((IScriptObject)unitToSlurpComplatesFrom).ObjectId, propertyStencils);
			if (!unitToApplyComplatesTo.BuyModeIgnore && unitToSlurpComplatesFrom.BuyModeSuite != this)
			{
				bool flag = true;
				SortedList<string, Complate> originalPatterns = OriginalPatterns;
				SortedList<string, bool> originalStencils = OriginalStencils;
				foreach (KeyValuePair<string, bool> item in propertyStencils)
				{
					// Keys missing from the originals are not compared, so extra stencils on the
					// source never block the early return.
					if (originalStencils.TryGetValue(item.Key, out var value))
					{
						flag = value == item.Value;
						if (!flag)
						{
							break;
						}
					}
				}
				if (flag)
				{
					foreach (KeyValuePair<string, Complate> item2 in sortedList)
					{
						if (originalPatterns.TryGetValue(item2.Key, out var value2))
						{
							flag = value2.Equals(item2.Value);
							if (!flag)
							{
								break;
							}
						}
					}
				}
				if (flag)
				{
					return;
				}
			}
			// A section key from a local package keeps its preset string on the target; every
			// other case clears the target's design preset before the patterns are applied.
			bool flag2 = true;
			ResourceKey[] keyTable = ModularBuyModeObjectRegistry.GetKeyTable(unitToApplyComplatesTo);
			if (keyTable != null)
			{
				ResourceKey resourceKey = keyTable[unitToApplyComplatesTo.Section];
				if (DownloadContent.GetContentSource(resourceKey) == ContentSourceType.LocalPackage)
				{
					string presetString = UserToolUtils.GetPresetString(resourceKey);
					ObjectDesigner.SetPresetInfo(((IScriptObject)unitToApplyComplatesTo).ObjectId, presetString);
					flag2 = false;
				}
			}
			if (flag2)
			{
				ObjectDesigner.ClearObjectDesignPreset(((IScriptObject)unitToApplyComplatesTo).ObjectId);
			}
			DesignModeSwap swap = Complate.SetupDesignSwap(((IScriptObject)unitToApplyComplatesTo).ObjectId, sortedList, bUndoable, propertyStencils);
			ApplyDesignModeSwap(unitToApplyComplatesTo, sortedList, swap);
		}

		/// <summary>
		/// Does nothing until some patterns were applied, then restores the cached originals onto
		/// the given unit.
		/// </summary>
		public void RevertComplates(UnitType suiteCounter)
		{
			if (mSlurpedPatterns != null)
			{
				SortedList<string, Complate> originalPatterns = OriginalPatterns;
				SortedList<string, bool> originalStencils = OriginalStencils;
				DesignModeSwap swap = Complate.SetupDesignSwap(((IScriptObject)suiteCounter).ObjectId, originalPatterns, false, originalStencils);
				ApplyDesignModeSwap(suiteCounter, originalPatterns, swap);
			}
		}

		/// <summary>
		/// A null swap leaves the slurp state unchanged; otherwise the applied list is remembered
		/// and only the section holding suiteCounter is flagged.
		/// </summary>
		private void ApplyDesignModeSwap(UnitType suiteCounter, SortedList<string, Complate> patterns, DesignModeSwap swap)
		{
			if (swap != null)
			{
				ApplySwap(swap);
				mSlurpedPatterns = patterns;
				for (int i = 0; i < mComplatesSlurped.Length; i++)
				{
					mComplatesSlurped[i] = mSections[i] == suiteCounter;
				}
			}
		}

		/// <summary>
		/// Unsubscribing while applying keeps DesignModeSwapComplete, if raised by our own swap,
		/// from replacing the cached originals with the patterns just applied.
		/// </summary>
		private void ApplySwap(DesignModeSwap swap)
		{
			DesignModeSwap.DesignModeSwapComplete -= DesignModeSwapComplete;
			swap.ApplyToObject();
			DesignModeSwap.DesignModeSwapComplete += DesignModeSwapComplete;
		}

		public void ClearSavedComplates()
		{
			mOriginalPatterns = null;
			mOriginalStencils = null;
			mSlurpedPatterns = null;
			for (int i = 0; i < mComplatesSlurped.Length; i++)
			{
				mComplatesSlurped[i] = false;
			}
		}

		public void SwapObject(UnitType unitToReplace, int section)
		{
			SwapObject(unitToReplace, section, ((IGameObject)unitToReplace).ForwardVector);
		}

		/// <summary>
		/// Order matters: blueprint previews are ignored, world-load fixup only records the
		/// section, held units change model in place, and only then is a swap task created or
		/// retargeted.
		/// </summary>
		public void SwapObject(UnitType unitToReplace, int section, Vector3 forward)
		{
			if (BlueprintController.IsPreviewing)
			{
				return;
			}
			if (sDoingPostWorldFixup)
			{
				unitToReplace.Section = section;
				return;
			}
			if (((IGameObject)unitToReplace).IsOnHandTool)
			{
				SwapObjectInHandTool(unitToReplace, section);
				return;
			}
			if (!ShouldSwapSection(unitToReplace, section))
			{
				return;
			}
			// Rebuilds the section table after OnCreation dropped it, starting with the unit being
			// replaced.
			if (mSections == null)
			{
				mSections = new UnitType[SectionCount];
				mSections[unitToReplace.Section] = unitToReplace;
			}
			if (mSwapTask == null)
			{
				mSwapTask = new SwapTask(this, mSections, unitToReplace);
				Simulator.AddObject(mSwapTask);
			}
			// The running task owns the suite again, so a pending disposal is cancelled before
			// retargeting.
			StopDisposeAlarm();
			mSwapTask.SetDesiredSection(section, forward);
		}

		/// <summary>
		/// Patterns are captured before SetModel and reapplied after it, so the held object keeps
		/// its look across the model change.
		/// </summary>
		private void SwapObjectInHandTool(UnitType unitInHandTool, int newSection)
		{
			if (!ShouldSwapSection(unitInHandTool, newSection))
			{
				return;
			}
			ObjectGuid objectId = ((IScriptObject)unitInHandTool).ObjectId;
			SortedList<string, bool> propertyStencils = new SortedList<string, bool>();
			SortedList<string, Complate> patterns = Complate.ExtractPatterns(objectId, propertyStencils);
			ResourceKey[] keyTable = ModularBuyModeObjectRegistry.GetKeyTable(unitInHandTool);
			ResourceKey newResourceKey = ResourceKey.kInvalidResourceKey;
			if (keyTable == null)
			{
				string sectionModelName = unitInHandTool.GetSectionModelName(newSection);
				((IGameObject)unitInHandTool).SetModel(sectionModelName);
			}
			else
			{
				newResourceKey = keyTable[newSection];
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, newResourceKey);
				// A section key with no buy product leaves the held unit unchanged.
				if (product == null)
				{
					product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Object, ((IScriptObject)unitInHandTool).GetResourceKey());
					return;
				}
				ResourceKey modelResourceKey = product.ModelResourceKey;
				((IGameObject)unitInHandTool).SetModel(modelResourceKey);
			}
			ChangeSectionAndReslotObjects(unitInHandTool, newSection);
			ObjectDesigner.ClearObjectDesignPreset(objectId);
			DesignModeSwap designModeSwap = Complate.SetupDesignSwap(objectId, patterns, false, propertyStencils);
			if (designModeSwap != null)
			{
				ApplySwap(designModeSwap);
			}
		}

		public bool Contains(UnitType swingset)
		{
			if ((object)swingset == null || mSections == null)
			{
				return false;
			}
			for (int i = 0; i < mSections.Length; i++)
			{
				if (mSections[i] == swingset)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The finalizer path skips GC.SuppressFinalize but otherwise releases the same way.
		/// </summary>
		~BuyModeSuite()
		{
			Dispose(fromDtor: true);
		}

		/// <summary>
		/// Disposal is deferred by re-arming the alarm while a forced refresh is set or a swap task
		/// is running; the alarm calls this method again.
		/// </summary>
		public void Dispose()
		{
			if (ForceRefresh || SwapTaskRunning)
			{
				StartDisposeAlarm();
			}
			else
			{
				Dispose(fromDtor: false);
			}
		}

		/// <summary>
		/// Stops the alarm, unsubscribes, detaches every section and listed extra unit, and stops
		/// any swap task still running.
		/// </summary>
		private void Dispose(bool fromDtor)
		{
			StopDisposeAlarm();
			DesignModeSwap.DesignModeSwapComplete -= DesignModeSwapComplete;
			if (mSections != null)
			{
				UnitType[] array = mSections;
				foreach (UnitType unit in array)
				{
					DisposeUnit(unit);
				}
			}
			if (mExtraObjectsToDeleteOnDispose != null)
			{
				foreach (UnitType item in mExtraObjectsToDeleteOnDispose)
				{
					DisposeUnit(item);
				}
			}
			if (mSwapTask != null)
			{
				mSwapTask.Stop();
			}
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Skips null or destroyed units; all others lose their suite link, and those marked
		/// BuyModeIgnore are destroyed.
		/// </summary>
		private void DisposeUnit(UnitType unit)
		{
			if ((object)unit != null && !((IScriptObject)unit).HasBeenDestroyed)
			{
				unit.BuyModeSuite = null;
				if (unit.BuyModeIgnore)
				{
					Simulator.DestroyObject(((IScriptObject)unit).ObjectId);
				}
			}
		}

		/// <summary>
		/// Returns the lowest-index section unit not marked BuyModeIgnore, or null when none exists
		/// or the table was dropped.
		/// </summary>
		public UnitType GetUnitInWorld()
		{
			if (mSections == null)
			{
				return null;
			}
			for (int i = 0; i < mSections.Length; i++)
			{
				if ((object)mSections[i] != null && !mSections[i].BuyModeIgnore)
				{
					return mSections[i];
				}
			}
			return null;
		}

		private bool SwapTaskRunning
		{
			get
			{
				if (mSwapTask == null)
				{
					return false;
				}
				return !mSwapTask.Done;
			}
		}

		/// <summary>
		/// Moves the unit to the slot of its current Section; a unit moving from 1 to 3 clears slot
		/// 1 and overwrites slot 3.
		/// </summary>
		public void SectionChanged(UnitType unit)
		{
			if (mSections == null)
			{
				return;
			}
			for (int i = 0; i < SectionCount; i++)
			{
				if (mSections[i] == unit && unit.Section != i)
				{
					mSections[i] = null;
				}
			}
			mSections[unit.Section] = unit;
		}

		public void OnHandToolPickup(UnitType unit, ePickupTypeHandTool pickupType)
		{
			PickupType = pickupType;
			SectionDirty = true;
		}

		/// <summary>
		/// Placing a unit outside its native section forces a swap into its own section so a
		/// matching object is built.
		/// </summary>
		public void OnHandToolPlacement(UnitType unit)
		{
			if (!SwapTaskRunning && !ModularBuyModeObjectRegistry.IsNativeSection(unit))
			{
				ForceRefresh = true;
				SwapObject(unit, unit.Section, ((IGameObject)unit).ForwardVector);
			}
		}

		public void OnHandToolRotated(UnitType unit)
		{
		}

		public void OnHandToolDeleted(UnitType unit)
		{
		}

		/// <summary>
		/// The unit is briefly unhidden so partners can be cached, then its original hidden flags
		/// are restored.
		/// </summary>
		public void OnHandToolHidden(UnitType unit)
		{
			if (PickupType == ePickupTypeHandTool.ePickupTypeHandTool_DirectMove || SectionDirty)
			{
				HiddenFlags hiddenFlags = (unit as Sims3.Gameplay.Abstracts.GameObject).GetHiddenFlags();
				((IGameObject)unit).SetHiddenFlags(HiddenFlags.Nothing);
				unit.CacheModularPartners();
				((IGameObject)unit).SetHiddenFlags(hiddenFlags);
			}
			UnitType val = mSections[unit.Section];
			if ((object)val != unit)
			{
				unit = val;
			}
			// Each former partner loses its link back to this suite and, unless ignored, is marked
			// dirty and moved so it recomputes its section.
			UnitType leftPartner = LeftPartner;
			UnitType rightPartner = RightPartner;
			if ((object)leftPartner != null)
			{
				leftPartner.BuyModeSuite.RightPartner = null;
				if (!leftPartner.BuyModeIgnore)
				{
					leftPartner.BuyModeSuite.SectionDirty = true;
					leftPartner.OnHandToolMovement(false, true);
				}
			}
			if ((object)rightPartner != null)
			{
				rightPartner.BuyModeSuite.LeftPartner = null;
				if (!rightPartner.BuyModeIgnore)
				{
					rightPartner.BuyModeSuite.SectionDirty = true;
					rightPartner.OnHandToolMovement(false, true);
				}
			}
		}

		/// <summary>
		/// Each slotted object is mapped from the old section's slot to the new one; objects with
		/// no matching slot are reset instead of re-parented.
		/// </summary>
		private void ChangeSectionAndReslotObjects(UnitType unitInWorld, int newSection)
		{
			int section = unitInWorld.Section;
			IEnumerable<SlotObjectPair> slottedObjects = unitInWorld.GetSlottedObjects();
			if (slottedObjects != null)
			{
				foreach (SlotObjectPair item in slottedObjects)
				{
					Slot slot = unitInWorld.MapSlot(item.Slot, section, newSection);
					if (slot == Slot.Invalid)
					{
						item.Object.SetObjectToReset();
					}
					else
					{
						item.Object.ParentToSlot(unitInWorld, slot);
					}
				}
			}
			unitInWorld.Section = newSection;
			// Reapplies the "Burnt" material after the model change so a charred unit stays
			// charred.
			if (((IGameObject)unitInWorld).Charred)
			{
				((IGameObject)unitInWorld).SetMaterial("Burnt");
			}
			SectionChanged(unitInWorld);
		}

		/// <summary>
		/// Points both partners at the new unit, re-parents slotted objects through MapSlot, copies
		/// the charred state and lets the new unit finish its own swap.
		/// </summary>
		private static void CompleteSwap(UnitType oldUnit, UnitType newUnit)
		{
			if (oldUnit.BuyModeSuite.LeftPartner != null)
			{
				oldUnit.BuyModeSuite.LeftPartner.BuyModeSuite.RightPartner = newUnit;
			}
			if (oldUnit.BuyModeSuite.RightPartner != null)
			{
				oldUnit.BuyModeSuite.RightPartner.BuyModeSuite.LeftPartner = newUnit;
			}
			IEnumerable<SlotObjectPair> slottedObjects = oldUnit.GetSlottedObjects();
			if (slottedObjects != null)
			{
				foreach (SlotObjectPair item in slottedObjects)
				{
					item.Object.ParentToSlot(newUnit, oldUnit.MapSlot(item.Slot, oldUnit.Section, newUnit.Section));
				}
			}
			newUnit.Charred = oldUnit.Charred;
			newUnit.CompleteSwap(oldUnit);
		}

		/// <summary>
		/// With a key table, the section is the index whose key equals the unit's resource key (the
		/// last match if several), 0 for an invalid key, unchanged when nothing matches.
		/// </summary>
		public static void OnCreation(UnitType unit)
		{
			ResourceKey[] keyTable = ModularBuyModeObjectRegistry.GetKeyTable(unit);
			if (keyTable != null)
			{
				ResourceKey resourceKey = ((IScriptObject)unit).GetResourceKey();
				if (resourceKey == ResourceKey.kInvalidResourceKey)
				{
					unit.Section = 0;
				}
				else
				{
					int num = keyTable.Length;
					for (int i = 0; i < num; i++)
					{
						if (keyTable[i] == resourceKey)
						{
							unit.Section = i;
						}
					}
				}
			}
			// The load and exit hooks are attached once until PostWorldFixup runs and unregisters
			// itself.
			if (!sPostWorldFixupRegistered)
			{
				ModularBuyModeObjectRegistry.PostLoad += PostWorldFixup;
				ModularBuyModeObjectRegistry.PreExit += PreExitFixup;
				sPostWorldFixupRegistered = true;
			}
			// Outside buy mode the section table is dropped before Dispose so DisposeUnit is not
			// called on any section, then the unit loses its suite.
			if (!GameStates.IsBuyState)
			{
				unit.BuyModeSuite.mSections = null;
				unit.BuyModeSuite.Dispose();
				unit.BuyModeSuite = null;
			}
		}

		/// <summary>
		/// One-shot: while the flag is set, swaps triggered by OnHandToolMovement only record
		/// sections; units without a key table are marked dirty and moved first.
		/// </summary>
		private static void PostWorldFixup()
		{
			ModularBuyModeObjectRegistry.PostLoad -= PostWorldFixup;
			sPostWorldFixupRegistered = false;
			sDoingPostWorldFixup = true;
			UnitType[] objects = Queries.GetObjects<UnitType>();
			UnitType[] array = objects;
			foreach (UnitType val in array)
			{
				ResourceKey[] keyTable = ModularBuyModeObjectRegistry.GetKeyTable(val);
				if (keyTable == null)
				{
					val.BuyModeSuite.SectionDirty = true;
					val.OnHandToolMovement(false, true);
				}
				val.OnWorldLoad();
			}
			sDoingPostWorldFixup = false;
		}

		/// <summary>
		/// Arms a one-shot PostSaveFixup that calls OnSaveLoad on every UnitType object.
		/// </summary>
		public static void OnLoad(UnitType unit)
		{
			if (!sPostSaveFixupRegistered)
			{
				ModularBuyModeObjectRegistry.PostLoad += PostSaveFixup;
				ModularBuyModeObjectRegistry.PreExit += PreExitFixup;
				sPostSaveFixupRegistered = true;
			}
		}

		private static void PostSaveFixup()
		{
			ModularBuyModeObjectRegistry.PostLoad -= PostSaveFixup;
			sPostSaveFixupRegistered = false;
			UnitType[] objects = Queries.GetObjects<UnitType>();
			foreach (UnitType obj in objects)
			{
				obj.OnSaveLoad();
			}
		}

		/// <summary>
		/// One-shot: removes itself and tells every UnitType object that build/buy mode is ending.
		/// </summary>
		private static void PreExitFixup()
		{
			ModularBuyModeObjectRegistry.PreExit -= PreExitFixup;
			UnitType[] objects = Queries.GetObjects<UnitType>();
			foreach (UnitType obj in objects)
			{
				obj.OnExitBuildBuyMode();
			}
		}
	}
}
