/*
 * Hands out uniformed driver Sims by type and recycles their descriptions. CreateNpcDriver reuses
 * a pooled description or builds a new young adult wearing a uniform, spawns it out of world with
 * autonomy off, and records its type. ReleaseNpcDriver pushes the description back onto that
 * type's stack for later reuse. Startup must run before any driver is created, because it sizes
 * the pool array and builds the name cache that outfit names rely on.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Household = Sims3.Gameplay.CAS.Household;
namespace Sims3.Gameplay.Objects.Vehicles
{
	[PersistableAttribute]
	public class NpcDriversManager
	{
		#region Constants
		
		/// <summary>
		/// Members are consecutive from Taxi's value, so subtracting Taxi gives the pool index:
		/// Taxi 0, Limo 1, Bus 2, Firefighter 3.
		/// </summary>
		public enum NpcDrivers : ulong
		{
			Taxi = 2513441857ul,
			Limo,
			Bus,
			Firefighter
		}

		#endregion
		#region Methods
		public NpcDriversManager()
		{}
		
		public int NumDrivers()
		{
			return mNpcDrivers.Count;
		}
		public void Startup()
		{
			int numEnums = Enum.GetValues(typeof(NpcDrivers)).Length;
			// When the array length differs from the enum count, the array is rebuilt and existing
			// stacks are copied over by index, so any newly added type starts with a null pool.
			if(mDescPools.Length != numEnums)
			{
				Stack<SimDescription>[] arr_resize = mDescPools;
				mDescPools = new Stack<SimDescription>[numEnums];
				for(int i=0; i<arr_resize.Length; i++)
				{
					mDescPools[i] = arr_resize[i];
				}
			}
			PrecacheNpcDriversEnumToStrings();
		}
		public void Shutdown()
		{}
		
		public Sim CreateNpcDriverWithYieldingRetry(NpcDrivers driver)
		{
			Sim npcDriver=null;
			DateAndTime dtStart=SimClock.CurrentTime();
			float secondsToRetry=30.0f;
			// Tries again until 30 minutes of SimClock time have passed since the start, sleeping
			// between failed attempts, and returns null if every attempt fails.
			while( SimClock.ElapsedTime(TimeUnit.Minutes, dtStart) < secondsToRetry )
			{
				npcDriver = CreateNpcDriver(driver);
				if(npcDriver!=null)
				{
					break;
				}
				Simulator.Sleep(30u);
			}
			return npcDriver;
		}
		
		public Sim CreateNpcDriver(NpcDrivers driverType)
		{
			Sim npcDriver=null;
			SimDescription desc=null;
			SimOutfit outfit=null;
			// For example, Bus is Taxi plus 2, so it maps to pool 2.
			uint pool = (uint)((ulong)driverType - (ulong)NpcDrivers.Taxi);
			Stack<SimDescription> descPool = mDescPools[pool];
			if( null==descPool )
			{
				descPool = new Stack<SimDescription>();
				mDescPools[pool] = descPool;
			}
			if( descPool.Count > 0 )
			{
				// Only the top description is checked, and only if it has no live Sim; otherwise
				// it stays pooled and a new one is built. A popped description with no career
				// outfit is dropped and a new one is created.
				SimDescription descOrig = descPool.Peek();
				if( null == descOrig.CreatedSim )
				{
					desc = descPool.Pop();
					outfit = desc.GetOutfit(OutfitCategories.Career,0);
				}
			}
			// Any failure below (no description, no everyday outfit, an invalid uniform or an
			// invalid merged outfit) leaves outfit null, so no Sim is made and null is returned.
			if(outfit==null)
			{
				bool isMale = RandomUtil.CoinFlip();
				CASAgeGenderFlags gender = isMale ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;
				WorldName currentWorld = GameUtils.GetCurrentWorld();
				string firstName = SimUtils.GetRandomGivenName(CASAgeGenderFlags.Male==gender,currentWorld);
				string lastName = SimUtils.GetRandomFamilyName(currentWorld);
				desc = Service.CreateSimDescription(null, null, firstName, lastName, CASAgeGenderFlags.YoungAdult, gender, currentWorld, out var _);
				if(desc!=null)
				{
					desc.Contactable = false;
					desc.MotivesDontDecay = true;
					SimOutfit famOutfit = desc.GetOutfit(OutfitCategories.Everyday,0);
					if(null!=famOutfit)
					{
						uint group;
						string outfitName = GetOutfitNameForNpcDriver(driverType, CASAgeGenderFlags.Male == gender, out group);
						ResourceKey uniformKey = ResourceKey.CreateOutfitKey(outfitName, group);
						SimOutfit uniformOutfit = new SimOutfit(uniformKey);
						if(uniformOutfit.IsValid)
						{
							ResourceKey outfitKey = OutfitUtils.ApplyUniformToOutfit(famOutfit,uniformOutfit,desc,"NPCDriversManager.CreateNPCDriver");
							outfit = new SimOutfit(outfitKey);
							if(outfit.IsValid)
							{
								desc.AddOutfit(outfit,OutfitCategories.Career,true);
							}
							else
							{
								outfit=null;
							}
						}
					}
				}
			}
			if(outfit!=null)
			{
				// The driver is spawned out of world with autonomy disabled and motives maxed,
				// then tracked so IsNpcDriver and ReleaseNpcDriver recognise it.
				npcDriver = desc.Instantiate(Vector3.OutOfWorld,outfit.Key,false);
				if(npcDriver!=null)
				{
					npcDriver.Autonomy.IncrementAutonomyDisabled();
					npcDriver.Autonomy.Motives.MaxEverything();
					mNpcDrivers.Add(npcDriver,driverType);
					InWorldState.TriggerUpdateDebugDisplayPanelText();
				}
			}
			return npcDriver;
		}
		
		public void ReleaseNpcDriver(Sim npcDriver)
		{
			
			// A Sim that isn't tracked is ignored, apart from the debug panel refresh.
			if(mNpcDrivers.TryGetValue(npcDriver,out NpcDrivers driverType ))
			{
				uint pool = (uint)((ulong)driverType - (ulong)NpcDrivers.Taxi);
				Stack<SimDescription> descPool = mDescPools[pool];
				if( null==descPool )
				{
					descPool = new Stack<SimDescription>();
					mDescPools[pool] = descPool;
				}
				descPool.Push(npcDriver.SimDescription);
				mNpcDrivers.Remove(npcDriver);
			}
			InWorldState.TriggerUpdateDebugDisplayPanelText();
		}
		public bool IsNpcDriver(Sim sim)
		{
			return ((sim!=null) && (mNpcDrivers.ContainsKey(sim)));
		}
		
		private void PrecacheNpcDriversEnumToStrings()
		{
			Array enumArray = Enum.GetValues(typeof(NpcDrivers));
			mNpcDriversEnumToStringDictionary = new Dictionary<NpcDrivers,string>(enumArray.Length);
			foreach(object enumObject in enumArray)
			{
				mNpcDriversEnumToStringDictionary.Add((NpcDrivers)enumObject, enumObject.ToString());
			}
		}
		
		private string GetOutfitNameForNpcDriver(NpcDrivers driver, bool isMale, out uint groupId)
		{
			if(driver == NpcDrivers.Firefighter)
			{
				//We will do it the same way a career does it
				groupId = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2);
				// For example, a female firefighter gets "ActiveCareer_fa_Firefighter01_OffDuty"
				// in the EP2 group.
				return "ActiveCareer_"
					+ (isMale ? "m" : "f")
					+ "a_Firefighter01_OffDuty";
			}
			
			// For example, a male Taxi driver gets "AmDriverTaxi" with group 0; this lookup needs
			// the cache that Startup builds.
			groupId = 0;
			return "A" + (isMale ? "m" : "f")
				+ "Driver"
				+ mNpcDriversEnumToStringDictionary[driver];
		}
		#endregion
		
		#region Members
		
		/// <summary>
		/// Filled only by Startup and null until then.
		/// </summary>
		Dictionary<NpcDrivers,string> mNpcDriversEnumToStringDictionary;
		Dictionary<Sim, NpcDrivers> mNpcDrivers = new Dictionary<Sim, NpcDrivers>();
		Stack<SimDescription>[] mDescPools = new Stack<SimDescription>[Enum.GetValues(typeof(NpcDrivers)).Length];
		#endregion
	}
}
