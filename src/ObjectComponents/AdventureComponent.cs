/*
 * Ties a string adventure key to the object that owns this component, and keeps a static index
 * from each key to one object's id. Keys arrive by three routes: world-builder data read by
 * LoadAllWorldbuilderData, custom-content import, and LoadAdventureKeys. LoadAdventureKeys
 * rebuilds the index and moves keys held by treasure, tomb-object and tomb-room data onto the
 * AdventureComponent. OnStartup subscribes SaveWorldBuilderData to the world-builder save event
 * and Dispose unsubscribes it, so each live component writes its key back on save. Every Add to
 * the index is guarded by ContainsKey, so the first object registered under a key keeps it.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects;
using Sims3.UI;


namespace Sims3.Gameplay.ObjectComponents
{


	public class AdventureComponent : StaticObjectComponent, CustomContent.IExportableContent
	{
		/// <summary>
		/// Shared by every component and keyed by adventure key; an entry is never replaced, only
		/// dropped when LoadAdventureKeys clears the whole index.
		/// </summary>
		public static Dictionary<string, ObjectGuid> AdventureKeys = new Dictionary<string, ObjectGuid>();

		public const string kWorldBuilderDataName = "AdventureComponent";
		private const uint kAdventureKeyExportKey = 147894401u;
		/// <summary>
		/// Empty means no key, and empty keys are never added to AdventureKeys.
		/// </summary>
		private string mAdventureKey = string.Empty;

		public AdventureComponent()
		{
		}

		public AdventureComponent(GameObject o) : base(o)
		{
		}

		public string AdventureKey => mAdventureKey;

		public override void OnStartup()
		{
			base.OnStartup();
			WorldBuilderUtil.WorldBuilderData.SaveWorldBuilderData += SaveWorldBuilderData;
			// A component that starts with a key another object already holds keeps that key but
			// is not indexed.
			if (!string.IsNullOrEmpty(mAdventureKey) && !AdventureKeys.ContainsKey(AdventureKey))
			{
				AdventureKeys.Add(mAdventureKey, Owner.ObjectId);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			WorldBuilderUtil.WorldBuilderData.SaveWorldBuilderData -= SaveWorldBuilderData;
		}

		public override Type BaseType
		{
			get
			{
				return typeof(AdventureComponent);
			}
		}

		public override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
		{
			base.AddBuildBuyInteractions(buildBuyInteractions);
		}

		public void SaveWorldBuilderData()
		{
			WorldBuilderUtil.WorldBuilderData.Set<string>(kWorldBuilderDataName, Owner.ObjectId, "AdventureKey", mAdventureKey, string.Empty);
		}

		public static void LoadAllWorldbuilderData()
		{
			// Without world-builder data nothing is read, and keys already held stay as they are.
			if (WorldBuilderUtil.WorldBuilderData.HasData)
			{
				GameObject[] objectArray = Queries.GetObjects<GameObject>();
				foreach (GameObject gameObject in objectArray)
				{
					if (gameObject.AdventureComponent != null)
					{
						gameObject.AdventureComponent.mAdventureKey = WorldBuilderUtil.WorldBuilderData.Get<string>(kWorldBuilderDataName, gameObject.ObjectId, "AdventureKey", string.Empty);
					}
				}
			}
		}

		public override bool ExportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteString(kAdventureKeyExportKey, mAdventureKey);
			return base.ExportContent(resKeyTable, objIdTable, writer);
		}

		public override bool ImportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			reader.ReadString(kAdventureKeyExportKey, out mAdventureKey, string.Empty);
			// An imported key that is already indexed is reset to empty, so import never produces
			// a second holder of an indexed key.
			if (AdventureKeys.ContainsKey(mAdventureKey))
			{
				mAdventureKey = string.Empty;
			}
			return base.ImportContent(resKeyTable, objIdTable, reader);
		}

		public static void LoadAllWorldbuilderDataAndAdvendureKeys()
		{
			// On the CastleAdventureIsland world neither the world-builder data nor the key index
			// is loaded.
			if (GameUtils.GetCurrentWorld() == WorldName.CastleAdventureIsland)
			{
				return;
			}
			// Data is read first so that the last branch of LoadAdventureKeys can index the keys
			// it restored.
			LoadAllWorldbuilderData();
			LoadAdventureKeys();
		}

		public static void LoadAdventureKeys()
		{
			// Rebuilds from scratch. For each object only the first source holding a non-empty key
			// is used, in this order: treasure, tomb object, tomb room name, then the component's
			// own key.
			AdventureKeys.Clear();
			GameObject[] objectArray = Queries.GetObjects<GameObject>();
			foreach (GameObject gameObject in objectArray)
			{
				TombRoomMarker tombRoom = gameObject as TombRoomMarker;
				if (gameObject.TreasureComponent != null && !string.IsNullOrEmpty(gameObject.TreasureComponent.AdventureKey))
				{
					if (!AdventureKeys.ContainsKey(gameObject.TreasureComponent.AdventureKey))
					{
						AdventureKeys.Add(gameObject.TreasureComponent.AdventureKey, gameObject.ObjectId);
						gameObject.AdventureComponent.mAdventureKey = gameObject.TreasureComponent.AdventureKey;
					}
					// The treasure key is cleared even when it was a duplicate, so a duplicate is
					// discarded rather than moved.
					gameObject.TreasureComponent.AdventureKey = null;
				}
				else if (gameObject.TombObjectComponent != null && !string.IsNullOrEmpty(gameObject.TombObjectComponent.AdventureKey))
				{
					if (!AdventureKeys.ContainsKey(gameObject.TombObjectComponent.AdventureKey))
					{
						AdventureKeys.Add(gameObject.TombObjectComponent.AdventureKey, gameObject.ObjectId);
						if (gameObject.TombObjectComponent is StaticObjectComponent || gameObject.AdventureComponent != null)
						{
							gameObject.AdventureComponent.mAdventureKey = gameObject.TombObjectComponent.AdventureKey;
							gameObject.TombObjectComponent.AdventureKey = null;
						}
					}
				}
				else if (tombRoom != null && !string.IsNullOrEmpty(tombRoom.TombRoomInfo.Name))
				{
					if (!AdventureKeys.ContainsKey(tombRoom.TombRoomInfo.Name))
					{
						AdventureKeys.Add(tombRoom.TombRoomInfo.Name, tombRoom.ObjectId);
						tombRoom.AdventureComponent.mAdventureKey = tombRoom.TombRoomInfo.Name;
					}
					// As with treasure, the room name is cleared whether or not it was indexed.
					tombRoom.TombRoomInfo.SetName(null);
				}
				else if (gameObject.AdventureComponent != null && !string.IsNullOrEmpty(gameObject.AdventureComponent.mAdventureKey) && !AdventureKeys.ContainsKey(gameObject.AdventureComponent.mAdventureKey))
				{
					AdventureKeys.Add(gameObject.AdventureComponent.mAdventureKey, gameObject.ObjectId);
				}
			}
		}
	}
}
