/*
 * Sits between the main menu screen and the game: it starts transitions into a world, a save game,
 * town editing or quitting, and fills in metadata records for world and save files from the
 * engine's metadata calls. Missing text and images in those records get defaults. Featured-world
 * purchase and view events are counted in instance fields. ReportTelemetryData sends those counts
 * as length-limited telemetry events and then resets them. Subscribers to UpdateSimPoints are
 * stored in a delegate field, and RequestUpdateSimPoints calls them.
 */
namespace Sims3.Gameplay.UI
{
	using Sims3.SimIFace;
	using Sims3.UI;
	using Sims3.UI.GameEntry;
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	internal class MainMenuModel : IMainMenuModel
	{
		// Telemetry counters.  These are accumulated during the main menu and reset once they are reported.
		private int mBuyFeaturedWorldClicked = 0;
		private int mBuyFeaturedWorldDialogCanceled = 0;
		private int mBuyFeaturedWorldSuccess = 0;
		private int mBuyFeaturedWorldNotEnoughSimPoints = 0;
		private int mBuyFeaturedWorldAlreadyOwned = 0;
		private int mBuyFeaturedWorldUnknownFailure = 0;
		private int mBuySimPointsOkClicked = 0;
		private int mBuySimPointsCancelClicked = 0;
		/// <summary>
		/// Per-world view counts, keyed by world name; stays null until the first Viewed event with
		/// a non-empty name, and is set back to null after each report.
		/// </summary>
		private Dictionary<string, int> mFeaturedWorldsViewed = null;

		#region Telemetry reporting

		/// <summary>
		/// Splits long strings so each event sent is at most 15 characters. Each pass sends the
		/// first 14 characters plus "~" and keeps "~" plus the rest. For example,
		/// "BuySimPointsOkClicked:3" (23 chars) goes out as "BuySimPointsOk~" and then
		/// "~Clicked:3". The recursive call always gets exactly 15 characters, so it skips the loop
		/// and sends directly.
		/// </summary>
		private static void LogTelemetryEvent(TelemetryGroupId groupId, string telString)
		{
			while (telString.Length > 15)
			{
				// Max 15 chars per event!  If the string is longer than that, send out multiple events.  
				LogTelemetryEvent(groupId, telString.Substring(0, 14) + "~");
				telString = "~" + telString.Substring(14);
			}

			OnlineFeatures.LogTelemetryEvent(TelemetryModuleId.BasicGameplay, groupId, telString);
		}
	#endregion

	#region Implementation of IMainMenuModel
		public void LoadAndTransitionToWorld(string worldFile, string savename, WorldFileMetadata metadata)
		{
			// An empty file name does nothing at all; no transition happens and nothing reports
			// the failure.
			if (worldFile.Length > 0)
			{
				GameStates.TransitionToGameStateToInWorld(worldFile, metadata, InWorldState.SubState.PlayFlow, false);
			}
		}

		public bool LoadAndTransitionToSaveGame(string saveFile, SaveGameMetadata metadata)
		{
			if (saveFile.Length == 0)
			{
				return false;
			}
			string src = null;
			UIImage lotThumb = null;
			UIImage householdThumb = null;
			// The metadata read only checks that the save can be read; the values it fills in are
			// discarded, and a failure returns false before any state change.
			if (!UIManager.GetSaveGameMetadata(saveFile, ref src, ref lotThumb, ref householdThumb))
			{
				return false;
			}
			GameStates.TransitionToGameStateToInWorld(saveFile, metadata, InWorldState.SubState.LiveMode, false);
			return true;
		}

		/// <summary>
		/// Same checks as LoadAndTransitionToSaveGame, but the world is entered in town-editing
		/// mode rather than live mode.
		/// </summary>
		public bool LoadAndTransitionToEditWorld(string saveFile, SaveGameMetadata metadata)
		{
			if (saveFile.Length == 0)
			{
				return false;
			}
			string src = null;
			UIImage lotThumb = null;
			UIImage householdThumb = null;
			if (!UIManager.GetSaveGameMetadata(saveFile, ref src, ref lotThumb, ref householdThumb))
			{
				return false;
			}
			GameStates.TransitionToGameStateToInWorld(saveFile, metadata, InWorldState.SubState.EditTown, false);
			return true;
		}

		public void TransitionToQuit()
		{
			GameStates.TransitionToGameStateQuit();
		}

		public bool GetWorldFileDetails(ref WorldFileMetadata info)
		{
			string worldFile = info.mWorldFile;
			// Case-insensitive, so "Town.WORLD" is left as is; any other name gets ".world"
			// appended before the engine lookup.
			if (!worldFile.ToLower().EndsWith(".world"))
			{
				worldFile = worldFile + ".world";
			}
			info.mDescription = null;
			info.mWorldThumb = null;
			info.mLotCount = 0;
			WorldName worldName = (WorldName)(-1);
			ulong description = 0L;
			// The returned string is a description that may be a localization key; the numeric
			// description is a separate localization id used for the caption.
			string src = UIManager.GetWorldMetadata(worldFile, ref info.mLotCount, ref info.mWorldThumb, ref description, ref info.mWorldType, ref worldName);
			// The first world type seen for a world name is kept; later calls never overwrite an
			// existing entry.
			if (!GameUtils.WorldNameToType.ContainsKey(worldName))
			{
				GameUtils.WorldNameToType.Add(worldName, info.mWorldType);
			}
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			if (src != null)
			{
				// Keys that have a localization are translated; anything else is shown as raw
				// text.
				if (localizationModel.HasLocalizationString(src))
				{
					info.mDescription = localizationModel.LocalizeString(src, new object[0]);
				}
				else
				{
					info.mDescription = src;
				}
			}
			// A zero id is skipped. mCaption is not cleared beforehand, so a caption already in
			// info survives when the id gives nothing.
			if ((description != 0L) && localizationModel.HasLocalizationString(description))
			{
				info.mCaption = localizationModel.LocalizeString(description);
			}
			if (string.IsNullOrEmpty(info.mCaption))
			{
				if (worldFile.ToLower().EndsWith(".world"))
				{
					// Fallback caption from the path. For "C:\Worlds\Town.world", num points to
					// the last backslash, giving "Town.world". With no separator, "Town.world"
					// drops its 6-character extension and gives "Town".
					int num = worldFile.LastIndexOfAny(new char[] { '\\', '/' });
					info.mCaption = ((num >= 0) && (worldFile.Length > 0)) ? worldFile.Substring(num + 1) : worldFile.Substring(0, worldFile.Length - 6);
				}
				else
				{
					info.mCaption = worldFile;
				}
			}
			if (info.mDescription == null)
			{
				info.mDescription = "Lorem ipsum dolor sit amet, consectetuer adipiscing elit. Fusce pulvinar. Donec faucibus, dolor eu porta lobortis ante nibh vulputate justo, velvolutpat odio sapien venenatis justo. Quisque sit amet felis acelit imperdiet hendrerit. Nam ut mauris et nisi varius portitor. Fusce blandit, diam id varius portitor, sem elit bibendum dolor, congue molestie sapien lorem vel dolor. Fusce laoreet est non urna euismod commodo. Donec enim quam, blandit at, placerat in, eleifend vitae, justo. Suspendisse potenti. In blandit pede sit amet sem. Nam condimentum sapien sit amet erat.";
			}
			// Without a thumbnail from the engine, a placeholder image from a PNG resource is
			// used.
			if (info.mWorldThumb == null)
			{
				info.mWorldThumb = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("game_entry_town_placeholder", 0));
			}
			return true;
		}

		public bool GetSaveFileDetails(ref SaveGameMetadata metadata)
		{
			string src = null;
			// The return value is ignored; if the read fails, src stays null and the defaults
			// below apply.
			UIManager.GetSaveGameMetadata(metadata.mSaveFile, ref src, ref metadata.mHouseholdThumbnail, ref metadata.mLotThumbnail);
			if (metadata.mSaveFile.ToLower().EndsWith(".sims3"))
			{
				metadata.mCaption = metadata.mSaveFile.Substring(0, metadata.mSaveFile.Length - 6);
			}
			else
			{
				metadata.mCaption = metadata.mSaveFile;
			}
			char[] separator = new char[] { '|' };
			// The metadata string holds '|'-separated fields in a fixed order. When src is null,
			// five null entries stand in, so fields 0 to 4 become null rather than their ""
			// defaults, and fields 5 onward take their defaults.
			string[] strArray = (src != null) ? src.Split(separator) : new string[5];
			if (strArray.Length > 0)
			{
				metadata.mWorldFile = strArray[0];
			}
			else
			{
				metadata.mWorldFile = null;
			}
			if (strArray.Length > 1)
			{
				metadata.mHouseholdName = strArray[1];
			}
			else
			{
				metadata.mHouseholdName = "";
			}
			if (strArray.Length > 2)
			{
				metadata.mHouseholdBio = strArray[2];
			}
			else
			{
				metadata.mHouseholdBio = "";
			}
			if (strArray.Length > 3)
			{
				metadata.mTimeStamp = strArray[3];
			}
			else
			{
				metadata.mTimeStamp = "";
			}
			if (strArray.Length > 4)
			{
				metadata.mDateStamp = strArray[4];
			}
			else
			{
				metadata.mDateStamp = "";
			}
			if (strArray.Length > 5)
			{
				// Field 5 is parsed strictly, so a non-numeric value throws out of this method.
				metadata.mTime = ulong.Parse(strArray[5]);
			}
			else
			{
				metadata.mTime = 0L;
			}
			if (strArray.Length > 6)
			{
				metadata.mCodeVersion = strArray[6];
			}
			else
			{
				metadata.mCodeVersion = "Unknown";
			}
			if (strArray.Length > 7)
			{
				metadata.mContentVersion = strArray[7];
			}
			else
			{
				metadata.mContentVersion = "Unknown";
			}
			if (strArray.Length > 8)
			{
				metadata.mEPContentVersion = strArray[8];
			}
			else
			{
				metadata.mEPContentVersion = "Unknown";
			}
			if (strArray.Length > 9)
			{
				metadata.mGameVersion = strArray[9];
			}
			else
			{
				metadata.mGameVersion = "Unknown";
			}
			if (strArray.Length > 10)
			{
				// Field 10 is parsed strictly and holds error flag bits; further bits are OR-ed in
				// below.
				metadata.mErrorFlags = uint.Parse(strArray[10]);
			}
			else
			{
				metadata.mErrorFlags = 0;
			}
			if (strArray.Length > 11)
			{
				metadata.mHomeworldFile = strArray[11];
			}
			else
			{
				metadata.mHomeworldFile = "Unknown";
			}
			// Each thumbnail the engine didn't supply is replaced with a PNG resource image.
			if (metadata.mLotThumbnail == null)
			{
				metadata.mLotThumbnail = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("game_entry_house", 0));
			}
			if (metadata.mHouseholdThumbnail == null)
			{
				metadata.mHouseholdThumbnail = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("game_entry_household", 0));
			}
			bool flag = GameUtils.IsValidSavegame(metadata.mSaveFile);
			if (!flag)
			{
				// Bit 2 marks a save that failed validation; bit 4 is added only when the
				// expansion-corruption check also matches.
				metadata.mErrorFlags |= 2;
				if (GameUtils.IsSaveGameCorruptedByEP1(metadata.mSaveFile))
				{
					metadata.mErrorFlags |= 4;
				}
			}
			return true;
		}

		/// <summary>
		/// Each purchase-flow state bumps its own counter. Viewed is counted per world name
		/// instead, and is ignored when the name is null or empty.
		/// </summary>
		public void SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates state, string worldName)
		{
			switch (state)
			{
				case FeaturedWorldTelemetryStates.BuyClicked: mBuyFeaturedWorldClicked++; break;
				case FeaturedWorldTelemetryStates.BuyDialogCanceled: mBuyFeaturedWorldDialogCanceled++; break;
				case FeaturedWorldTelemetryStates.BuySuccess: mBuyFeaturedWorldSuccess++; break;
				case FeaturedWorldTelemetryStates.NotEnoughSimPoints: mBuyFeaturedWorldNotEnoughSimPoints++; break;
				case FeaturedWorldTelemetryStates.AlreadyOwned: mBuyFeaturedWorldAlreadyOwned++; break;
				case FeaturedWorldTelemetryStates.UnknownFailure: mBuyFeaturedWorldUnknownFailure++; break;

				case FeaturedWorldTelemetryStates.Viewed: 
					if (!string.IsNullOrEmpty(worldName))
					{
						// Lazy.Allocate is called on the field before the dictionary is read, so
						// the first view after a reset works on the null field.
						Lazy.Allocate(ref mFeaturedWorldsViewed);
						if (!mFeaturedWorldsViewed.ContainsKey(worldName))
						{
							// Starts a new name at 0 so the increment below counts this view as 1.
							mFeaturedWorldsViewed.Add(worldName, 0);
						}
						mFeaturedWorldsViewed[worldName]++;
					}
					break;

				case FeaturedWorldTelemetryStates.BuySimPointsOkClicked: mBuySimPointsOkClicked++; break;
				case FeaturedWorldTelemetryStates.BuySimPointsCancelClicked: mBuySimPointsCancelClicked++; break;
			}
		}

		/// <summary>
		/// Counters at zero send nothing. Each other counter goes out as "Name:count", run through
		/// the 15-character splitting in LogTelemetryEvent.
		/// </summary>
		public void ReportTelemetryData()
		{
			if (mBuyFeaturedWorldClicked > 0) LogTelemetryEvent(TelemetryGroupId.MainMenu, "BuyFeaturedWorldClicked:" + mBuyFeaturedWorldClicked);
			if (mBuyFeaturedWorldDialogCanceled > 0) LogTelemetryEvent(TelemetryGroupId.MainMenu, "BuyFeaturedWorldDialogCanceled:" + mBuyFeaturedWorldDialogCanceled);
			if (mBuyFeaturedWorldSuccess > 0) LogTelemetryEvent(TelemetryGroupId.MainMenu, "BuyFeaturedWorldSuccess:" + mBuyFeaturedWorldSuccess);
			if (mBuyFeaturedWorldNotEnoughSimPoints > 0) LogTelemetryEvent(TelemetryGroupId.MainMenu, "BuyFeaturedWorldNotEnoughSimPoints:" + mBuyFeaturedWorldNotEnoughSimPoints);
			if (mBuyFeaturedWorldAlreadyOwned > 0) LogTelemetryEvent(TelemetryGroupId.MainMenu, "BuyFeaturedWorldAlreadyOwned:" + mBuyFeaturedWorldAlreadyOwned);
			if (mBuyFeaturedWorldUnknownFailure > 0) LogTelemetryEvent(TelemetryGroupId.MainMenu, "BuyFeaturedWorldUnknownFailure:" + mBuyFeaturedWorldUnknownFailure);

			if (mFeaturedWorldsViewed != null && mFeaturedWorldsViewed.Count > 0)
			{
				foreach (KeyValuePair<string, int> entry in mFeaturedWorldsViewed)
				{
					// One event per world viewed, for example "FeaturedWorldsViewed:Town:2", split
					// like the others.
					LogTelemetryEvent(TelemetryGroupId.MainMenu, "FeaturedWorldsViewed:" + entry.Key + ":" + entry.Value);
				}
			}

			if (mBuySimPointsOkClicked > 0) LogTelemetryEvent(TelemetryGroupId.MainMenu, "BuySimPointsOkClicked:" + mBuySimPointsOkClicked);
			if (mBuySimPointsCancelClicked > 0) LogTelemetryEvent(TelemetryGroupId.MainMenu, "BuySimPointsCancelClicked:" + mBuySimPointsCancelClicked);

			// Reset the counters.
			mBuyFeaturedWorldClicked = 0;
			mBuyFeaturedWorldDialogCanceled = 0;
			mBuyFeaturedWorldSuccess = 0;
			mBuyFeaturedWorldNotEnoughSimPoints = 0;
			mBuyFeaturedWorldAlreadyOwned = 0;
			mBuyFeaturedWorldUnknownFailure = 0;

			mBuySimPointsOkClicked = 0;
			mBuySimPointsCancelClicked = 0;

			// Clearing the dictionary means a later Viewed event starts a fresh set of counts.
			mFeaturedWorldsViewed = null;
		}

		private UpdateSimPointsCallback mUpdateSimPoints;

		public event UpdateSimPointsCallback UpdateSimPoints
		{
			// Synchronized add and remove lock on this instance, so concurrent subscriptions don't
			// lose handlers when combining delegates.
			[MethodImpl(MethodImplOptions.Synchronized)] add { mUpdateSimPoints = (UpdateSimPointsCallback)Delegate.Combine(mUpdateSimPoints, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { mUpdateSimPoints = (UpdateSimPointsCallback)Delegate.Remove(mUpdateSimPoints, value); }
		}

		public void RequestUpdateSimPoints()
		{
			// Calls every subscribed handler in order; with no subscribers it does nothing.
			if (mUpdateSimPoints != null) mUpdateSimPoints();
		}
		#endregion
	}
}
