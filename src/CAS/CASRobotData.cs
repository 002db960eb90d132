/*
 * Holds the robot part of a sim's supernatural data: body form, hover and face effect names, head
 * part id, quality level and creator id. SetupVFXDataIfNeeded reads the sim's default outfit. Its
 * hair part gives the facial effect map and its lower-body part gives the form, and GetVFXName
 * then answers mood lookups from that map. The fields are saved two ways: through
 * ExportContent/ImportContent as keyed properties, and through Write/Read as an ordered stream.
 * Both start with a version number so older layouts can still be loaded.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.CAS
{
	public class CASRobotData : CASSupernaturalData
	{
		/// <summary>
		/// Written first by both save paths; Read and ImportContent branch on it, and version 3 is
		/// the layout both writers produce.
		/// </summary>
		private static uint sRobotDataVersionNumber = 3U;

		private const uint kDataVersion = 182300979U;

		private const uint kForm = 182300980U;

		private const uint kCustomOutfitName = 2322133428U;

		private const uint kHoverFXName = 182300981U;

		private const uint kFaceFXName = 182300982U;

		private const uint kHeadPartInstanceID = 182300983U;

		private const uint kBotQualityLevel = 182300984U;

		private const uint kCreatorSim = 182300985U;

		protected RobotForms mForm = RobotForms.None;

		protected string mCustomOutfitName = string.Empty;

		protected string mHoverVFXName = string.Empty;

		protected string mIdleFaceVFXName = string.Empty;

		protected ulong mHeadPartInstanceID;

		/// <summary>
		/// Maps each mood commodity to a facial effect name; null until SetupFacialVFXData finds
		/// facial effects, and rebuilt from scratch each time it does.
		/// </summary>
		protected Dictionary<CommodityTypes, string> mFacialVFXMap;

		protected int mBotQualityLevel;

		private ulong mCreatorSim;

		public RobotForms Form
		{
			get
			{
				return mForm;
			}
			set
			{
				mForm = value;
			}
		}

		public string CustomOutfitName
		{
			get
			{
				return mCustomOutfitName;
			}
			set
			{
				mCustomOutfitName = value;
			}
		}

		public string HoverVFXName
		{
			get
			{
				return mHoverVFXName;
			}
			set
			{
				mHoverVFXName = value;
			}
		}

		public string IdleFaceVFXName
		{
			get
			{
				return mIdleFaceVFXName;
			}
			set
			{
				mIdleFaceVFXName = value;
			}
		}

		public ulong HeadPartInstanceID
		{
			get
			{
				return mHeadPartInstanceID;
			}
			set
			{
				mHeadPartInstanceID = value;
			}
		}

		public int BotQualityLevel
		{
			get
			{
				return mBotQualityLevel;
			}
			set
			{
				mBotQualityLevel = value;
			}
		}

		public ulong CreatorSim
		{
			get
			{
				return mCreatorSim;
			}
			set
			{
				mCreatorSim = value;
			}
		}

		internal CASRobotData()
			: base(OccultTypes.Robot)
		{
			// Each new instance gets a random quality from RandomUtil.GetInt(0, 10); Clone and the
			// load paths overwrite it.
			mBotQualityLevel = RandomUtil.GetInt(0, 10);
		}

		public override bool Clone(CASSupernaturalData supernaturalData)
		{
			// Robot fields are copied only when the base clone succeeds and the source is also
			// robot data; otherwise the base result is returned with these fields untouched.
			bool num = base.Clone(supernaturalData);
			if (num)
			{
				CASRobotData cASRobotData = supernaturalData as CASRobotData;
				if (cASRobotData != null)
				{
					Form = cASRobotData.Form;
					HoverVFXName = cASRobotData.HoverVFXName;
					IdleFaceVFXName = cASRobotData.IdleFaceVFXName;
					HeadPartInstanceID = cASRobotData.HeadPartInstanceID;
					BotQualityLevel = cASRobotData.BotQualityLevel;
				}
			}
			return num;
		}

		public void SetupFacialVFXData(ulong instanceID)
		{
			// If the part has no facial effects the existing map is left as it was, so a null map
			// stays null and GetVFXName returns empty.
			if (RobotDataManager.HasFacialVFX(instanceID))
			{
				mFacialVFXMap = new Dictionary<CommodityTypes, string>();
				string vFXName = RobotDataManager.GetVFXName(instanceID, RobotDataManager.RobotParts.IdleVFX);
				IdleFaceVFXName = vFXName;
				// Undefined and Neutral both get the idle effect, so the Neutral fallback used by
				// GetVFXName always exists once the map is built; the mood entries below are added
				// only when the part supplies a non-empty name.
				mFacialVFXMap.Add(CommodityTypes.Undefined, vFXName);
				mFacialVFXMap.Add(CommodityTypes.Neutral, vFXName);
				vFXName = RobotDataManager.GetVFXName(instanceID, RobotDataManager.RobotParts.FriendlyFaceVFX);
				if (!string.IsNullOrEmpty(vFXName))
				{
					mFacialVFXMap.Add(CommodityTypes.Friendly, vFXName);
				}
				vFXName = RobotDataManager.GetVFXName(instanceID, RobotDataManager.RobotParts.AmorousFaceVFX);
				if (!string.IsNullOrEmpty(vFXName))
				{
					mFacialVFXMap.Add(CommodityTypes.Amorous, vFXName);
				}
				vFXName = RobotDataManager.GetVFXName(instanceID, RobotDataManager.RobotParts.AwkwardFaceVFX);
				if (!string.IsNullOrEmpty(vFXName))
				{
					mFacialVFXMap.Add(CommodityTypes.Awkward, vFXName);
				}
				vFXName = RobotDataManager.GetVFXName(instanceID, RobotDataManager.RobotParts.BoringFaceVFX);
				if (!string.IsNullOrEmpty(vFXName))
				{
					mFacialVFXMap.Add(CommodityTypes.Boring, vFXName);
				}
				vFXName = RobotDataManager.GetVFXName(instanceID, RobotDataManager.RobotParts.CreepyFaceVFX);
				if (!string.IsNullOrEmpty(vFXName))
				{
					mFacialVFXMap.Add(CommodityTypes.Creepy, vFXName);
				}
				vFXName = RobotDataManager.GetVFXName(instanceID, RobotDataManager.RobotParts.FunnyFaceVFX);
				if (!string.IsNullOrEmpty(vFXName))
				{
					mFacialVFXMap.Add(CommodityTypes.Funny, vFXName);
				}
				vFXName = RobotDataManager.GetVFXName(instanceID, RobotDataManager.RobotParts.InsultingFaceVFX);
				if (!string.IsNullOrEmpty(vFXName))
				{
					mFacialVFXMap.Add(CommodityTypes.Insulting, vFXName);
				}
				vFXName = RobotDataManager.GetVFXName(instanceID, RobotDataManager.RobotParts.SteamedFaceVFX);
				if (!string.IsNullOrEmpty(vFXName))
				{
					mFacialVFXMap.Add(CommodityTypes.Steamed, vFXName);
				}
			}
		}

		/// <summary>
		/// Returns the effect for a mood, falling back to the Neutral entry when that mood has
		/// none; for example, Creepy on a part with no creepy effect yields the idle effect.
		/// Returns empty when no map was built.
		/// </summary>
		public string GetVFXName(CommodityTypes type)
		{
			string result = string.Empty;
			if (mFacialVFXMap != null)
			{
				if (mFacialVFXMap.ContainsKey(type))
				{
					result = mFacialVFXMap[type];
				}
				else
				{
					result = mFacialVFXMap[CommodityTypes.Neutral];
				}
			}
			return result;
		}

		public void SetupVFXDataIfNeeded(SimDescription robot, bool forceUpdate = false)
		{
			if (robot == null)
			{
				return;
			}
			// The default outfit is the source for both the hair part (facial effects) and the
			// lower-body part (form).
			SimOutfit outfit = new SimOutfit(robot.DefaultOutfitKey);
			// Facial data is built once unless forceUpdate asks for a rebuild.
			if (mFacialVFXMap == null || forceUpdate)
			{
				CASPart partOfBodyType = default(CASPart);
				foreach (CASPart part in outfit.Parts)
				{
					// If several parts match, the last one wins; if none does, the default
					// CASPart's key is passed on.
					if (part.BodyType == BodyTypes.Hair)
					{
						partOfBodyType = part;
					}
				}
				SetupFacialVFXData(partOfBodyType.Key.InstanceId);
			}
			CASPart partOfBodyType2 = default(CASPart);
			foreach (CASPart part2 in outfit.Parts)
			{
				if (part2.BodyType == BodyTypes.LowerBody)
				{
					partOfBodyType2 = part2;
				}
			}
			// Both form traits are removed before one is re-added, so the sim ends with only the
			// trait matching the current form.
			robot.TraitManager.RemoveElement(TraitNames.HoverBot);
			robot.TraitManager.RemoveElement(TraitNames.BipedBot);
			string vFXName = RobotDataManager.GetVFXName(partOfBodyType2.Key.InstanceId, RobotDataManager.RobotParts.InGameHoverVFX);
			// A lower-body part with no in-game hover effect gives Biped form and an empty hover
			// name.
			if (string.IsNullOrEmpty(vFXName))
			{
				Form = RobotForms.Biped;
				HoverVFXName = string.Empty;
				robot.TraitManager.AddHiddenElement(TraitNames.BipedBot);
			}
			else
			{
				Form = RobotForms.Hoverbot;
				HoverVFXName = vFXName;
				robot.TraitManager.AddHiddenElement(TraitNames.HoverBot);
			}
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool num = base.ExportContent(resKeyTable, objIdTable, writer);
			if (num)
			{
				// Keys match the k constants above, so changing a key means changing both the
				// constant and these literals.
				writer.WriteUint32(182300979u, sRobotDataVersionNumber);
				writer.WriteUint32(182300980u, (uint)mForm);
				writer.WriteString(2322133428u, mCustomOutfitName);
				writer.WriteString(182300981u, mHoverVFXName);
				writer.WriteString(182300982u, mIdleFaceVFXName);
				writer.WriteUint64(182300983u, mHeadPartInstanceID);
				writer.WriteInt32(182300984u, mBotQualityLevel);
				writer.WriteUint64(182300985u, mCreatorSim);
			}
			return num;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			if (result)
			{
				reader.ReadUint32(182300979u, out var data, 0u);
				// Unknown versions fail the import. Version 1 stored only the form, version 2
				// added the effect names and head part id, and version 3 adds outfit name, quality
				// and creator. Empty strings leave the current field values in place.
				switch (data)
				{
				default:
					result = false;
					break;
				case 1u:
					reader.ReadUint32(182300980u, out var data3, 0u);
					mForm = (RobotForms)(int)data3;
					break;
				case 2u:
					reader.ReadUint32(182300980u, out var data2, 0u);
					mForm = (RobotForms)(int)data2;
					reader.ReadString(182300981u, out var data6, string.Empty);
					if (!string.IsNullOrEmpty(data6))
					{
						mHoverVFXName = data6;
					}
					reader.ReadString(182300982u, out data6, string.Empty);
					if (!string.IsNullOrEmpty(data6))
					{
						mIdleFaceVFXName = data6;
					}
					reader.ReadUint64(182300983u, out var data5, 0uL);
					break;
				case 3u:
					reader.ReadUint32(182300980u, out var data4, 0u);
					mForm = (RobotForms)(int)data4;
					reader.ReadString(2322133428u, out var data7, string.Empty);
					if (!string.IsNullOrEmpty(data7))
					{
						mCustomOutfitName = data7;
					}
					reader.ReadString(182300981u, out data7, string.Empty);
					if (!string.IsNullOrEmpty(data7))
					{
						mHoverVFXName = data7;
					}
					reader.ReadString(182300982u, out data7, string.Empty);
					if (!string.IsNullOrEmpty(data7))
					{
						mIdleFaceVFXName = data7;
					}
					reader.ReadUint64(182300983u, out var data8, 0uL);
					// Zero defaults apply when these keys are absent.
					reader.ReadInt32(182300984u, out mBotQualityLevel, 0);
					reader.ReadUint64(182300985u, out mCreatorSim, 0uL);
					break;
				}
			}
			return result;
		}

		public override void Read(FastStreamReader reader, IPersistReader persistReader)
		{
			base.Read(reader, persistReader);
			// The stream has no keys, so each case must read fields in exactly the order Write
			// wrote that version; an unknown version reads nothing more and keeps current values.
			uint num = reader.ReadUInt32();
			switch (num)
			{
			case 1u:
				mForm = (RobotForms)(int)reader.ReadUInt32();
				break;
			case 2u:
				mForm = (RobotForms)(int)reader.ReadUInt32();
				mHoverVFXName = reader.ReadString();
				mIdleFaceVFXName = reader.ReadString();
				mHeadPartInstanceID = reader.ReadUInt64();
				break;
			case 3u:
				mForm = (RobotForms)(int)reader.ReadUInt32();
				mCustomOutfitName = reader.ReadString();
				mHoverVFXName = reader.ReadString();
				mIdleFaceVFXName = reader.ReadString();
				mHeadPartInstanceID = reader.ReadUInt64();
				mBotQualityLevel = reader.ReadInt32();
				mCreatorSim = reader.ReadUInt64();
				break;
			}
		}

		public override void Write(FastStreamWriter writer, IPersistWriter persistWriter)
		{
			base.Write(writer, persistWriter);
			// The version goes first so Read can choose the layout; adding a field means raising
			// the version and adding a matching case in Read and ImportContent.
			writer.Write(sRobotDataVersionNumber);
			writer.Write((uint)mForm);
			writer.Write(mCustomOutfitName);
			writer.Write(mHoverVFXName);
			writer.Write(mIdleFaceVFXName);
			writer.Write(mHeadPartInstanceID);
			writer.Write(mBotQualityLevel);
			writer.Write(mCreatorSim);
		}
	}
}
