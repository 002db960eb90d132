/*
 * Sheet music that a Sim learns to play on a matching instrument. Its Learn interaction passes
 * only if the Sim hasn't finished this sheet, meets the skill level and has a usable instrument.
 * Running it moves the sheet into the Sim's inventory, finds the instrument again, and pushes that
 * instrument's own learn interaction as a continuation. An instrument in the Sim's inventory is
 * preferred; otherwise the nearest free, uncharred one on the current lot is used. OnStartup
 * registers a BookItemComponent and offers Learn both in the world and from inventory.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects
{
	public class SheetMusic : Book, IOmniPlantFeedable
	{
		private sealed class Learn : Interaction<Sim, SheetMusic>
		{
			private sealed class Definition : InteractionDefinition<Sim, SheetMusic, Learn>
			{
				/// <summary>
				/// Tests run in order. A finished sheet fails with no tooltip. A skill level that
				/// is too low gives an instrument-specific tooltip. A missing instrument gives a
				/// tooltip only if no instrument failed the shared test.
				/// </summary>
				protected override bool Test(Sim a, SheetMusic target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					SheetMusicData sheetMusicData = target.Data as SheetMusicData;
					if (ReadBookData.HasSimFinishedBook(a, sheetMusicData.ID))
					{
						return false;
					}
					if (a.SkillManager.GetSkillLevel(sheetMusicData.SkillName) < sheetMusicData.SkillLevel)
					{
						// The delegate captures a and sheetMusicData, so the text is built only
						// when the tooltip is shown. Skills not listed fall back to the guitar
						// text.
						greyedOutTooltipCallback = delegate
						{
							switch (sheetMusicData.SkillName)
							{
								case SkillNames.Guitar:
									return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NotEnoughSkill", new object[1] { a });
								case SkillNames.BassGuitar:
									return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NotEnoughBassSkill", new object[1] { a });
								case SkillNames.Drums:
									return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NotEnoughDrumsSkill", new object[1] { a });
								case SkillNames.Piano:
									return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NotEnoughPianoSkill", new object[1] { a });
								case SkillNames.LaserHarp:
									return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NotEnoughLaserHarpSkill", new object[1] { a });
								default:
									return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NotEnoughSkill", new object[1] { a });
							}
						};
						return false;
					}
					bool failedSharedTest = false;
					IBandInstrument bandInstrument = FindInstrument(a, target, out failedSharedTest);
					if (bandInstrument == null)
					{
						// When an instrument was found but failed CanUseSharedTest, the test fails
						// with no tooltip set.
						if (!failedSharedTest)
						{
							greyedOutTooltipCallback = delegate
							{
								switch (sheetMusicData.SkillName)
								{
									case SkillNames.Guitar:
										return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NoGuitar", new object[1] { a });
									case SkillNames.BassGuitar:
										return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NoBassGuitar", new object[1] { a });
									case SkillNames.Drums:
										return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NoDrums", new object[1] { a });
									case SkillNames.Piano:
										return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NoPiano", new object[1] { a });
									case SkillNames.LaserHarp:
										return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NoLaserHarp", new object[1] { a });
									default:
										return Localization.LocalizeString("Gameplay/Objects/Book/SheetMusic:NoGuitar", new object[1] { a });
								}
							};
						}
						return false;
					}
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Picks the sheet up and puts it in the Sim's inventory before continuing as if
			/// started from inventory. It returns false if either step fails.
			/// </summary>
			protected override bool Run()
			{
				if (CarrySystem.PickUp(base.Actor, base.Target))
				{
					if (CarrySystem.PutInSimInventory(base.Actor))
					{
						return RunFromInventory();
					}
					return false;
				}
				return false;
			}

			protected override bool RunFromInventory()
			{
				bool failedSharedTest = false;
				// Searches again at run time, because the instrument found during the test may
				// have changed state since.
				IBandInstrument bandInstrument = FindInstrument(base.Actor, base.Target, out failedSharedTest);
				if (bandInstrument == null)
				{
					return false;
				}
				InteractionInstance entry = bandInstrument.CreateLearnInstance(base.Actor, GetPriority(), base.Target);
				// The instrument's learn interaction, at this interaction's priority, continues
				// this one in the Sim's queue.
				base.Actor.InteractionQueue.PushAsContinuation(entry, false);
				return true;
			}

			/// <summary>
			/// Maps the sheet's skill to an instrument interface. Any other skill gives null, with
			/// failedSharedTest left false.
			/// </summary>
			private static IBandInstrument FindInstrument(Sim s, SheetMusic sheetMusic, out bool failedSharedTest)
			{
				failedSharedTest = false;
				SheetMusicData sheetMusicData = sheetMusic.Data as SheetMusicData;
				switch (sheetMusicData.SkillName)
				{
					case SkillNames.Guitar:
						return GetBestInstrument<IGuitar>(s, out failedSharedTest);
					case SkillNames.Piano:
						return GetBestInstrument<IPiano>(s, out failedSharedTest);
					case SkillNames.BassGuitar:
						return GetBestInstrument<IBassGuitar>(s, out failedSharedTest);
					case SkillNames.Drums:
						return GetBestInstrument<IDrums>(s, out failedSharedTest);
					case SkillNames.LaserHarp:
						return GetBestInstrument<ILaserHarp>(s, out failedSharedTest);
				}
				return null;
			}

			/// <summary>
			/// An inventory instrument that passes CanUseSharedTest wins at once. If it fails,
			/// failedSharedTest is set and the actor's RoomId is kept, so lot instruments in that
			/// same room are skipped. int.MinValue means no room filter.
			/// </summary>
			private static IBandInstrument GetBestInstrument<TargetType>(Sim s, out bool failedSharedTest) where TargetType : class, IBandInstrument
			{
				failedSharedTest = false;
				TargetType val = s.Inventory.Find<TargetType>();
				if (val != null)
				{
					if (((IBandInstrument)val).CanUseSharedTest(s, false))
					{
						return val;
					}
					failedSharedTest = true;
					val = null;
				}
				if (val == null)
				{
					int num = int.MinValue;
					if (failedSharedTest)
					{
						num = s.RoomId;
					}
					List<TargetType> objects = new List<TargetType>(s.LotCurrent.GetObjects<TargetType>());
					float num2 = float.MaxValue;
					TargetType val2 = null;
					foreach (TargetType item in objects)
					{
						float distanceToObject = ((IGameObject)item).GetDistanceToObject(s);
						// An item must be closer than the best so far, not in use and not charred.
						// For example, with pianos at 3 m (in use) and 7 m (free), the 7 m piano
						// is chosen.
						if (distanceToObject < num2 && !((IGameObject)item).InUse && !((IGameObject)item).Charred && (num == int.MinValue || num != ((IGameObject)item).RoomId))
						{
							if (((IBandInstrument)item).CanUseSharedTest(s, false))
							{
								val2 = item;
								num2 = distanceToObject;
							}
							else
							{
								// A closer item that fails the shared test flags failedSharedTest
								// even if a usable one is still returned.
								failedSharedTest = true;
							}
						}
					}
					val = val2;
				}
				return val;
			}
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			base.AddDebugInteractions(debugInteractions);
			// Adds three debug interactions after those from the base class.
			debugInteractions.Add(DEBUG_GetBookInfo.Singleton);
			debugInteractions.Add(DEBUG_CreateBooks.Singleton);
			debugInteractions.Add(DEBUG_PrintPosition.Singleton);
		}

		public override void OnLoad()
		{
			SheetMusicData value = null;
			// If no sheet music entry matches mBookId, Data keeps its prior value before
			// base.OnLoad.
			if (BookData.SheetMusicDataList.TryGetValue(mBookId, out value))
			{
				Data = value;
			}
			base.OnLoad();
		}

		public override void OnStartup()
		{
			// The BookItemComponent is built with the Sim and Bookshelf types as its argument
			// list.
			AddComponent<BookItemComponent>(new object[] { new List<Type>
			{
				typeof(Sim),
				typeof(Bookshelf)
			} });
			AddInteraction(Learn.Singleton);
			// Learn is also registered for inventory, since Run itself ends by calling
			// RunFromInventory.
			AddInventoryInteraction(Learn.Singleton);
		}

		public static SheetMusic CreateOutOfWorld(SheetMusicData data)
		{
			SheetMusic sheetMusic = GlobalFunctions.CreateObjectOutOfWorld("SheetMusic") as SheetMusic;
			sheetMusic.InitBookCommon(data);
			return sheetMusic;
		}

		public static ObjectGuid CreateOutOfWorldID(SheetMusicData data, ref Simulator.ObjectInitParameters initData)
		{
			// Makes only the "SheetMusic" object; its data is bound afterwards by ProcessCallback,
			// which also removes it from the world.
			IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("SheetMusic", null, initData);
			if (gameObject == null)
			{
				return ObjectGuid.InvalidObjectGuid;
			}
			return gameObject.ObjectId;
		}

		public static void ProcessCallback(SheetMusicData data, SheetMusic book)
		{
			book.InitBookCommon(data);
			book.RemoveFromWorld();
		}

		public override IGameObject Copy(bool movingOut)
		{
			SheetMusic result = null;
			// Copy returns null unless Data is sheet music data; otherwise it makes a new object
			// from the same record.
			SheetMusicData sheetMusicData = base.Data as SheetMusicData;
			if (sheetMusicData != null)
			{
				result = CreateOutOfWorld(sheetMusicData);
			}
			return result;
		}

		public bool IsFeedable()
		{
			return true;
		}

		public IGameObject CloneForOmniPlant()
		{
			// The omni plant receives a clone of this sheet, not the sheet itself.
			return Clone();
		}
	}
}
