/*
 * Part of the Create-a-Sim logic singleton, which sets up a session, loads its content and keeps a
 * live preview sim in step with the description being edited. Initialize resets the operation
 * stack and loads the part, blend, skin tone and pet breed data. It then builds a fresh SimBuilder
 * and CAS room, and either loads an existing sim description or generates a random one in a new
 * household before loading the UI. MakePreviewSim creates the scripted preview sim and attaches
 * the shared mBuilder to it, while SetPreviewSim and CompleteSimDescription move data between
 * household members, mCurrentSimData and mBuilder. Dispose clears the singleton and tears down the
 * builder, preview sim and room.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.CAS
{
	public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
	{
		#region Private
		/// <summary>
		/// Does nothing when GetModelHandle returns 0. Otherwise it fills a property table for a
		/// CASSim script object rigged for the current age, gender and species, and creates it
		/// through the simulator. Only when the returned handle is valid does it attach mBuilder,
		/// move the object to mPosition and register it with the object manager.
		/// </summary>
		protected void MakePreviewSim()
		{
			uint modelHandle = GetModelHandle();
			if(modelHandle != 0)
			{
				Hashtable props = new Hashtable();				
				// Age, Gender and Species are OR-ed into one flag value, so the rig matches all
				// three at once.
				ResourceKey rigKey = CASUtils.GetRigKeyForAgeGenderSpecies( Age | Gender | Species );

				props["modelPtr"]					= modelHandle;
				props["scriptClass"]				= "Sims3.Gameplay.CAS.CASSim";			
				props["rigKey"]						= rigKey;
				props["enableSimPoseProcessing"]	= 1u;
				props["animationRunsInRealtime"]	= 1u;
				props["canHaveFur"]					= 1u;
				// The slot key reuses the rig key's instance id, so it follows the same
				// age/gender/species choice as the rig.
				props["slotKey"]					= new ResourceKey(rigKey.InstanceId, (uint)0xD3044521, 0);
				
				ResourceKey productKey = GlobalFunctions.CreateProductKey( "CASSim" );
				mPreviewSimScriptHandle = Simulator.CreateObject(productKey, props);
				
				if( mPreviewSimScriptHandle.IsValid == true )
				{
					IScriptProxy simProxy = Simulator.GetProxy( mPreviewSimScriptHandle );		
					ObjectGuid simGuid = simProxy.ObjectId;
					// Attach our Builder to this script object so it will always update its model.
					mBuilder.AttachToSceneObject( simGuid );
					Sims3.SimIFace.Objects.SetPosition( simGuid, mPosition );
					
					// Visual overrides apply only when editing an existing description. Because
					// the checks form an else-if chain, ghost wins over vampire and vampire wins
					// over alien.
					if(mSimDescEditExisting != null)
					{
						uint depth = 0;

						if(mSimDescEditExisting.IsGhost == true)
						{
							// The ghost's DeathStyle, cast to uint, is what gets passed as the
							// ghost state, together with the description's age/gender/species
							// flags.
							depth = (uint)mSimDescEditExisting.DeathStyle;
							World.ObjectSetGhostState(simGuid, depth, (uint)mSimDescEditExisting.AgeGenderSpecies);
						}
						else if(mSimDescEditExisting.IsVampire == true)
						{					
							World.ObjectSetVisualOverride(simGuid, eVisualOverrideTypes.Vampire, null);
						}
						else if(mSimDescEditExisting.IsAlien == true)
						{ 
							World.ObjectSetVisualOverride(simGuid, eVisualOverrideTypes.Alien, null);
						}
					}
					
					// Registration comes last, after the builder, position and any occult visuals
					// are already applied.
					World.AddObjectToObjectManager(mPreviewSimScriptHandle);					
				}
			}
		}
		
		protected void UpdateCASRoom()
		{
			// Skipped when there is no room, and in GeneticsClimate and SimCreation modes. In
			// every other mode it reapplies the stored mCASRoomGeoState to the room geometry.
			if(mCASRoom != null && mCASMode != CASMode.GeneticsClimate && mCASMode != CASMode.SimCreation)
			{
				World.ObjectSetGeometryVisibilityState(mCASRoom.ObjectId, mCASRoomGeoState);				
			}
		}
		#endregion
		
		#region Events
		public event SetHairColorDelegate OnSetHairColor;
		#endregion
		
		#region Internal
		internal void ClearOperationStack()
		{
			// Only requests a clear on the shared stack instance; the clear itself is carried out
			// by the stack.
			CASLogic.CASOperationStack.Instance.RequestClearStack();
		}	
		#endregion
		
		#region Public	
		/// <summary>
		/// Robots get robot names and return early. Humans, and sims whose species is None, get a
		/// given name for the current world. Every other species gets a pet name with
		/// includeFirstName set. All non-robots then get a family name for the current world; for
		/// example, a horse ends up with a pet name plus a world family name.
		/// </summary>
		public void RandomizeName()
		{
			// Any gender value other than Male, including None, is treated as female.
			bool isMale = (this.Gender == CASAgeGenderFlags.Male) ? true : false;
			WorldName currentWorld = GameUtils.GetCurrentWorld();
			if(CurrentOccultType == OccultTypes.Robot)
			{
				FirstName			= SimUtils.GetRandomRobotGivenName(isMale);
				LastName			= SimUtils.GetRandomRobotFamilyName();
				return;
			}
			else if((this.Species == CASAgeGenderFlags.Human) || (this.Species == CASAgeGenderFlags.None))
			{				
				FirstName			= SimUtils.GetRandomGivenName(isMale, currentWorld);
			}
			else
			{
				bool includeFirstName = true;
				FirstName			= SimUtils.GetRandomPetName(isMale, this.Species, includeFirstName);			
			}
			
			LastName			= SimUtils.GetRandomFamilyName(currentWorld);
		}
		
		public string GetLocalizedFullName(string firstName, string lastName)
		{
			// Delegates to the static SimDescription helper and does not use this instance's
			// state.
			return SimDescription.GetLocalizedFullName(firstName, lastName);
		}
		
		protected void CompleteSimDescription(bool bAllCategories, bool bSimSave )
		{
			
			// Commits the builder before anything else, so the outfit counts below see the latest
			// edits.
			CommitBuilder(bAllCategories, bSimSave);
			
			// if it is a full CASCreate set of all categories, that means we do not
			// have one of each category, and need to make some.
			if(bAllCategories == true)
			{
				// Singed outfits are dropped before the missing categories are filled in.
				mCurrentSimData.RemoveOutfits( OutfitCategories.Singed, true );
				
				bool madeNewOutfits		= false;

				// Captured before the loop because MakeCategoryAppropriate rewrites the builder's
				// parts for each generated category; this outfit is used to put them back
				// afterwards.
				SimOutfit newOutfit		= mCurrentSimData.GetOutfit( mCurrentOutfitCategory, mCurrentOutfitIndex );

				foreach(OutfitCategories cat in Enum.GetValues(typeof(OutfitCategories)))
				{
					// Skips the composite, special and sentinel enum values, so that only single
					// outfit categories are tested.
					if((cat==OutfitCategories.None) || (cat==OutfitCategories.PrimaryCategories) ||(cat==OutfitCategories.PrimaryHorseCategories)
					   ||(cat==OutfitCategories.Special) || (cat==OutfitCategories.MermaidTaillight) || (cat==OutfitCategories.All)
					   ||(cat==OutfitCategories.Invalid))
						continue;
					
					// A category is wanted when the sim is human and it is a human primary
					// category, when the sim is a horse and it is in PrimaryHorseCategories, or,
					// for any species, when it is Naked or Everyday. A cat, for example, only gets
					// Naked and Everyday outfits generated.
					if((((mBuilder.Species == CASAgeGenderFlags.Human) && ((cat & OutfitUtils.GetHumanPrimaryOutfitCategories()) != OutfitCategories.None))||
						    ((mBuilder.Species == CASAgeGenderFlags.Horse) &&((cat & OutfitCategories.PrimaryHorseCategories) != OutfitCategories.None)||
							 ((cat & (OutfitCategories.Naked | OutfitCategories.Everyday)) != OutfitCategories.None))))
					{
						// OK, we now know we want this category.
						// does the Sim have one of these outfits?
						if(mCurrentSimData.GetOutfitCount(cat)==0)
						{
							// ok, it seems the Sim does not have one.  Make one.
							madeNewOutfits = true;
							OutfitUtils.MakeCategoryAppropriate(mBuilder, cat, mCurrentSimData);
							// Each generated outfit is cached under a name built from the
							// category's index-0 outfit name.
							SimOutfit tempOutfit = new SimOutfit(mBuilder.CacheOutfit("CASCore.CompleteSimDescription_" + GetOutfitName(cat, 0)));
							mCurrentSimData.AddOutfit( tempOutfit, cat);
						}
					}
				} // end iteration through outfit categories.

				// Restore the outfit
				if(madeNewOutfits == true)
				{
					// Every body type is cleared, then the saved outfit's parts and their presets
					// are re-added. This happens only when the loop above rewrote the builder.
					BodyTypes[] types = Enum.GetValues(typeof(BodyTypes)) as BodyTypes[];
					mBuilder.RemoveParts(types);
					foreach(CASPart part in newOutfit.Parts)
					{
						mBuilder.AddPart(part);
						OutfitUtils.ApplyPresetStringToPart(mBuilder, part, newOutfit.GetPartPreset(part.Key));
					}
				}
					
			} // end if bAllCategories

			// This is tied to SimDescriptionCore so it always writes out...
			mCurrentSimData.ForceSetBodyShape(mBuilder.MorphFat, mBuilder.MorphFit, mBuilder.MorphThin, mBuilder.MorphSpecial);
		}

		protected bool SetPreviewSim( int index, bool toClone )
		{				
			// Returns false when the household handle is invalid, when the index is -1, when the
			// index is past the member count, or when the chosen description has no Everyday
			// outfit.
			if(mHouseholdScriptHandle.IsValid == false)
				return false;
			
			if(index == -1)
				return false;
				
			IScriptProxy itemProxy2		= Simulator.GetProxy(mHouseholdScriptHandle);
			Household myHousehold		= itemProxy2.Target as Household;
			
			if (index >= myHousehold.CurrentMembers.Count)				
			{
				return false;
			}
			
			Household.Member member = myHousehold.CurrentMembers[index];

			if(toClone)
			{
				// Cloning copies the description and its outfits, so edits do not touch the
				// household member. Without cloning, the member's own description is edited
				// directly, and the CAS room is set up for it.
				mCurrentSimData = new SimDescription( member.mSimDescription as SimDescriptionCore );
				CloneOutfits(  member.mSimDescription, mCurrentSimData);
			}
			else
			{
				SetCASRoom( member.mSimDescription );
				mCurrentSimData = member.mSimDescription;
			}

			// Set data to sane value, if null
			if(mCurrentSimData == null)
				mCurrentSimData = new SimDescriptionCore();
			
			// Save this in case they change it later - occult * form * age for occults. 
			mLastOccultType = CurrentOccultType;

			PreviewSim.StopAnimations();

			// Everyday outfit 0 drives the load: the age, gender and species are masked out of its
			// single flag value and applied before the outfit itself.
			if(mCurrentSimData.GetOutfitCount(OutfitCategories.Everyday) > 0)
			{
				mCurrentOutfitCategory	= OutfitCategories.Everyday;
				SimOutfit outfit		= mCurrentSimData.GetOutfit(OutfitCategories.Everyday, 0);
				
				ExecuteSetAge( outfit.AgeGenderSpecies &  CASAgeGenderFlags.AgeMask );
				ExecuteSetGender( outfit.AgeGenderSpecies & CASAgeGenderFlags.GenderMask );
				ExecuteSetSpecies( outfit.AgeGenderSpecies & CASAgeGenderFlags.SpeciesMask );
				ExecuteSetOutfit( outfit );
				
				// Reports the Everyday category together with whatever mCurrentOutfitIndex
				// currently holds, since that index is not changed here.
				CASChangeReporter.Instance.SetCurrentOutfitCategoryAndIndex(mCurrentOutfitCategory, mCurrentOutfitIndex);
				
				InitializeHairColor();
				InitializeBeardColor();

				RequestClearStack();

				// Set the wing type and color, if this is a fairy.
				// MAKE SURE THIS IS AFTER THE ExecuteSetOutfit() CALL!
				if((CurrentOccultType == OccultTypes.Fairy) &&
				   (mCurrentSimData != null) && (mCurrentSimData.SupernaturalData != null))
				{
					PreviewSim.SetWingType(CurrentWingType);
					PreviewSim.SetWingColor(CurrentWingColor);
				}

				return true;
			}
						
			return false;
		}	
		
		protected void CreatePersonasList()
		{
			// The list is built once and cached in the static sPersonasList, so later calls return
			// at once, even from other instances.
			if(sPersonasList != null)
				return;

			sPersonasList = new List<PersonaInfo>();

			XmlDbData data = XmlDbData.ReadData("Personas");
			XmlDbTable personaTable = data.Tables["Personas"];

			foreach (XmlDbRow row in personaTable.Rows)
			{
				// Each name, and each non-empty description, is prefixed with the Personas string
				// table path before it is stored.
				string name = row["Name"];
				//Hard-Code the Name and Description to the proper StringTable values.
				name = "Gameplay/Excel/Personas/Personas:" + name;

				string desc = row["Description"];
				if (desc != String.Empty)
				{
					//Hard-Code the Name and Description to the proper StringTable values.
					desc = "Gameplay/Excel/Personas/Personas:" + desc;
				}

				List<ITraitEntryInfo> traitEntryInfoList = new List<ITraitEntryInfo>();
				// j from 0 to 4 reads columns Trait1 to Trait5; empty cells are skipped, so a
				// persona can have fewer than five traits.
				for (int j = 0; j < 5; ++j)
				{
					string traitName = row["Trait" + (j + 1)];
					if (traitName != String.Empty)
					{
						TraitNames parsedTraitName = TraitManager.sTraitEnumValues.ParseEnumValue(traitName);
						Trait newTrait = TraitManager.GetTraitFromDictionary(parsedTraitName);
						traitEntryInfoList.Add(newTrait);
					}
				}
				
				string fileName = row["IconFilename"];
				// The icon is looked up as a PNG resource key with group 0.
				PersonaInfo persona = new PersonaInfo(name, desc, traitEntryInfoList, ResourceKey.CreatePNGKey(fileName, 0));
				sPersonasList.Add(persona);
			}
		}
		
		private SimBuilder CreateGeneticsSimBuilder( SimDescription simDesc )
		{
			// Always do everyday outfit (whatever that is)
			SimOutfit whichOutfit	= simDesc.GetOutfit( OutfitCategories.Everyday, 0 );
			
			SimBuilder builder		= new SimBuilder();
			builder.UseCompression	= true;
			builder.TextureSize		= 256;
			builder.Clear();
			builder.Age				= simDesc.Age;
			builder.Gender			= simDesc.Gender;
			builder.Species			= simDesc.Species;
			builder.SkinTone		= simDesc.SkinToneKey;
			builder.SkinToneIndex	= simDesc.SkinToneIndex;


			builder.SetSecondaryNormalMapWeights(simDesc.SecondaryNormalMapWeights);

			// go through all the parts in the current Sim
			CASPart[] parts			= whichOutfit.Parts;
			foreach(CASPart part in parts)
			{
				builder.AddPart( part.Key );
			}
			SimOutfit.BlendInfo[] blends= whichOutfit.Blends;
			foreach(SimOutfit.BlendInfo blend in blends)
				builder.SetFacialBlend( blend.key, blend.amount );

			builder.BuildModel(0);
			return builder;
		}
		
		private void CallRemoveOutfitEvent()
		{
			// Raises OnRemoveOutfit only when it has subscribers, which avoids invoking a null
			// delegate.
			if(OnRemoveOutfit != null)
			{
				OnRemoveOutfit();
			}
		}
		
		private string RemoveWhitespace(string str)
		{	  
			// Returns null for null input. Only spaces, tabs, newlines and carriage returns are
			// removed, so "Jo hn\r\n" becomes "John"; other whitespace characters are kept.
			if(str == null)
				return null;
			
			string newStr = (string)str.Clone();
			newStr = newStr.Replace(" ", "");
			newStr = newStr.Replace("\t", "");
			newStr = newStr.Replace("\n", "");
			newStr = newStr.Replace("\r", "");
			return newStr;
		}
		
		private void SetupSupernaturalData(OccultTypes occultType, bool isInHousehold)
		{
			// Returns at once when there is no current description. None strips the supernatural
			// data, and a different type replaces it. The same type keeps the existing data,
			// because the comparison reads CurrentOccultType before any change is made.
			if(mCurrentSimData == null)
				return;
			
			if (occultType == OccultTypes.None)
			{
				mCurrentSimData.RemoveSupernaturalData();
			}
			else if (CurrentOccultType != occultType)
			{
				mCurrentSimData.RemoveSupernaturalData();
				mCurrentSimData.AddSupernaturalData(occultType);
			}
						
			// Fix up the IsGhost flags, which are replicated between SimDescCore and the Household member in order to work
			// with legacy levels.
			if (isInHousehold && mHouseholdScriptHandle.IsValid)
			{
				IScriptProxy itemProxy2		= Simulator.GetProxy(mHouseholdScriptHandle);
				Household myHousehold		= itemProxy2.Target as Household;

				// The member at PreviewSimIndex gets the same IsGhost value as the full
				// description below, so both copies agree.
				if (myHousehold.CurrentMembers[PreviewSimIndex].mSimDescription != null)
				{
					myHousehold.CurrentMembers[PreviewSimIndex].mSimDescription.IsGhost = (occultType == OccultTypes.Ghost);					
				}
			}

			SimDescription fullSimDesc	= mCurrentSimData as SimDescription;
			if(fullSimDesc != null)
			{
				fullSimDesc.IsGhost		= (occultType == OccultTypes.Ghost);
			}
			
			if(occultType != OccultTypes.Mermaid)
			{
				// Any occult type other than Mermaid loses the MermaidTaillight outfit at index 0.
				mCurrentSimData.RemoveOutfit(OutfitCategories.MermaidTaillight, 0, true);
			}

			
		}
		
		private void SetupSupernaturalData(bool useCurrent)
		{
			if(CurrentOccultType != CurrentOccultType)
			{
				mCurrentSimData.RemoveSupernaturalData();
				mCurrentSimData.AddSupernaturalData( CurrentOccultType );
			}

			CASGhostData occultData = mCurrentSimData.SupernaturalData as CASGhostData;
		}
		#endregion
			
		#region APIs
		// ICASModel
		public ISimDescription OriginalRobot
		{
			// Holds the description that RequestRestoreOriginalRobot reloads.
			get
			{
				return mOriginalRobot;
			}
			set
			{
				mOriginalRobot = value;
			}
		}
		
		// ICASModel		
		public SimOutfit RestoreOutfit
		{
			get
			{
				// The outfit is stored and returned as given, with no checks.
				return mRestoreOutfit;
			}
			set
			{
				mRestoreOutfit = value;
			}
		}		
		
		// ICASModel (helper function)
		public void RequestSetOriginalRobot()
		{			
			// Need to make sure the outfit is up to date
			RequestUpdateCurrentSim(true);
			// Pushed after the update request, so CacheRobotForRestoreOp lands on the stack behind
			// it.
			RequestCacheRobot();			
		}
		
		private void RequestCacheRobot()
		{
			CASOperationStack.Instance.Push( new CacheRobotForRestoreOp() );
		}
				
		public void RequestRestoreOriginalRobot()
		{
			// Reloads the stored robot description, forces the Robot occult type, and then clears
			// the operation stack.
			RequestLoadSim( mOriginalRobot, true, true );
			RequestSetOccultType( OccultTypes.Robot );
			RequestClearStack();
		}
		
		public void ToggleFacialAnimation()
		{
			// Both animation helpers do nothing while no preview sim exists.
			CASSim	previewSim = this.PreviewSim;
			if(previewSim!=null)
			{
				previewSim.ToggleFacialAnimation();
			}
			
		}
		
		public void TriggerAdvancedModeAnimation()
		{
			CASSim	previewSim	= this.PreviewSim;
			if(previewSim!=null)
			{
				previewSim.EnterAdvancedAnim();
			}
		}
		
		public static CASLogic GetSingleton()
		{
			// Creates the instance lazily and registers it with the simulator only on first use.
			// Instance, by contrast, never creates one and returns null before the first
			// GetSingleton call or after Dispose.
			if(sSingleton == null)
			{
				sSingleton = new CASLogic();
				Simulator.AddObject(sSingleton);
			}
			return sSingleton;
		}

		public static CASLogic Instance
		{
			get { return sSingleton; }
		}

		public void GenerateHouseholdThumbnails()
		{
			// Does nothing without a valid household. The sim atlases are cached first, and then
			// the large thumbnail is generated, with the household id passed for both id
			// arguments.
			if(mHouseholdScriptHandle.IsValid)
			{
				IScriptProxy itemProxy2		= Simulator.GetProxy(mHouseholdScriptHandle);
				Household myHousehold		= itemProxy2.Target as Household;
				
				// Cache the atlases for all sims in the household.
				ThumbnailHelper.CacheSimAtlasesForHousehold(myHousehold);
				
				// Generate all sizes of the thumbnail so we have it in memory
				ThumbnailManager.GenerateHouseholdThumbnail(myHousehold.HouseholdId, myHousehold.HouseholdId, ThumbnailSizeMask.Large);
			}

		}
		
		// IScriptLogic
		public ScriptExecuteType Init(bool postLoad)
		{
			// Enables custom light rigging and parses the pattern templates on every Init,
			// whatever the value of postLoad.
			World.EnableCustomLightRigging(true);

			// Make sure we have our custom patterns.
			OutfitUtils.ParsePatternComplates();

			return ScriptExecuteType.Logic;
		}
		public void Stop()
		{
			Deactivate();
		}
		
		public void Dispose()
		{
			// The static field is cleared only when this object is the singleton, so disposing any
			// other instance leaves it in place. Builder, preview sim and room are torn down in
			// either case.
			if(this == sSingleton)
			{
				sSingleton = null;
			}
			
			CleanBuilder();
			DestroyPreviewSim();
			DestroyCASRoom();
		}
		
		public static void Shutdown()
		{
			if(CASLogic.sSingleton != null)
			{
				// mShuttingDown is set before the proxy object is destroyed. Nothing happens when
				// there is no singleton.
				CASLogic.sSingleton.mShuttingDown = true;
				Simulator.DestroyObject( CASLogic.sSingleton.Proxy.ObjectId );
			}
		}
		
		// IPersistable
		public void Load(System.IO.Stream stream)
		{}
		/// <summary>
		/// Load and Save are both empty, so no CAS state is persisted through IPersistable.
		/// </summary>
		public void Save(System.IO.Stream stream)
		{}
		
		// CASLogic
		public IScriptProxy Proxy
		{
			get { return mParent; }
			set { mParent = value; }
		}
		
		public void OnReset()
		{}
		#endregion
		
		#region Private
		// only to be called after the database has been loaded
		private void InitUI()
		{
			// Resets the sim offset before CAS loads in full mode.
			mCurrentSimOffset = 0;
			CASController.LoadFullCASMode();
		}
		
		private void LoadDB()
		{
			// Rebuilds mCasParts from a full PartSearch. A part is kept as soon as one check in
			// the chain passes, and the list is then sorted by body index.
			mCasParts.Clear();
			PartSearch matches = new PartSearch();
			
			foreach (CASPart part in matches)
			{
				bool shouldInclude = false;
				
				// Whenever HiddenInCAS is false, every part is kept, so the later checks only
				// matter when it is true.
				if(!HiddenInCAS) 
				{	
					shouldInclude = true;
				}
				//Is this part owned by Starter Pack start
				else if((part.CategoryFlags & 0x01000000) == 0) 
				{
					shouldInclude = true;
				}
				//Does that part live in the videogame cart
				else if(ActiveWardrobeContains(part)) 
				{
					shouldInclude = true;
				}
				//Is that video game unlocked in game?
				else if(mCASMode == CASMode.GeneticsClimate && (part.CategoryFlags & 0x00000400) != 0) 
				{					
					shouldInclude = true;
				}
				//Has the passport been unlocked
				else if(PassportChallenges.Instance.IsObjectUnlocked(part.Key)) 
				{	
					shouldInclude = true;
				}
				
				if(shouldInclude)
				{
					mCasParts.Add(part);
				}
			}
			
			mCasParts.Sort(new CASPartBodyIndexCompare());
			
			// load up the facial blends
			// create a key search for all resources of type blendTRAITdata (sounds kind of dumb to have a TRAIT this deep in...)
			mFacialBlends.Clear();
			// The facial blends, fur blends, skin tone presets and skin tone ramps are each
			// cleared and then refilled from a key search on their own resource type.
			KeySearch search = new KeySearch(0x0358B08A);
			foreach (ResourceKey key in search)
			{
				mFacialBlends.Add(new FacialBlend(key));
			}
			
			// load up the fur blends
			// create a key search for all resources of type blendTRAITdata (sounds kind of dumb to have a TRAIT this deep in...)
			mFurBlends.Clear();
			KeySearch search2 = new KeySearch(0x93D84841);
			foreach (ResourceKey key in search2)
			{
				mFurBlends.Add(new FacialBlend(key));
			}
			
			// load up the skintone presets
			mSkinTonePresets.Clear();
			KeySearch search3 = new KeySearch(0x72683C15);
			foreach (ResourceKey key in search3)
			{
				mSkinTonePresets.Add( CASUtils.GetSkinTonePreset(key));
			}
			
			// load up the skintone textures
			mSkinToneRamps.Clear();
			KeySearch search4 = new KeySearch(0x0354796A);
			foreach (ResourceKey key in search4)
			{
				// After the loop, mSkinToneKey holds the last ramp key the search returned.
				mSkinToneKey = key;
				mSkinToneRamps.Add( key );
			}

			LoadPetBreedsXML();

			// The part search is reset only after the pet breeds have loaded.
			matches.Reset();
		}
		
		public static void LoadPetBreedsXML()
		{
			// Each call replaces the static dictionary with a new one, and it stays empty when EP6
			// is not installed. A Species element starts a new breed list, Breed elements add to
			// the current list, and Coat elements attach keys to the breed added most recently.
			// Each list is sorted by BreedComparison when the next species begins and again at the
			// end.
			sBreedOutfitDict = new Dictionary<CASAgeGenderFlags, List<CASController.BreedOutfit>>();
			if (GameUtils.IsInstalled(ProductVersion.EP6))
			{
				List<CASController.BreedOutfit> currentBreedList = null;
				CASController.BreedOutfit currentBreed = null;
				uint groupId = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6);
				XmlReader breedsReader = Simulator.ReadXml("CAPPetBreeds");
				try
				{
				while (breedsReader.Read())
				{
					if (breedsReader.NodeType == XmlNodeType.Element)
					{
						switch (breedsReader.Name)
						{
							case "Species":
								string speciesType = breedsReader.GetAttribute("type");
								if (string.IsNullOrEmpty(speciesType))
								{
									// Inside the switch, continue skips to the next XML node in
									// the while loop.
									continue;
								}
								
								// The species name is parsed case-insensitively. Enum.Parse throws
								// for a name that is not a CASAgeGenderFlags value, and
								// Dictionary.Add throws when the same species appears twice.
								CASAgeGenderFlags species = (CASAgeGenderFlags)Enum.Parse(typeof(CASAgeGenderFlags), speciesType, true);
								if (currentBreedList != null)
								{
									currentBreedList.Sort(BreedComparison);
								}
								
								currentBreedList = new List<CASController.BreedOutfit>();
								sBreedOutfitDict.Add(species, currentBreedList);
								break;
							case "Breed":
								string outfitName = breedsReader.GetAttribute("outfitName");
								string stringTableEntry = breedsReader.GetAttribute("localizationID");
								if (string.IsNullOrEmpty(outfitName) || string.IsNullOrEmpty(stringTableEntry))
								{
									continue;
								}
								
								ResourceKey outfitKey = ResourceKey.CreateOutfitKey(outfitName, groupId);
								// NOTE: This is the easiest way to test whether a file exists because outfitKey/instance is constructed like an FNV32 and not FNV64, hence, it fails with World.HasResource. 
								if (!World.ResourceExists(outfitKey))
								{
									// A breed whose outfit resource is missing clears
									// currentBreed, so its Coat elements are skipped instead of
									// being attached to the previous breed.
									currentBreed = null;
									continue;
								}
								
								currentBreed = new CASController.BreedOutfit(outfitName, stringTableEntry);
								currentBreedList.Add(currentBreed);
								break;
							case "Coat":
								if (currentBreed == null)
								{
									continue;
								}
								
								string coatName = breedsReader.GetAttribute("coatName");
								string isOutfitString = breedsReader.GetAttribute("outfit");
								bool isOutfit;
								// A coat needs a name and an outfit attribute that bool.TryParse
								// accepts, "true" or "false" in any case; otherwise it is skipped.
								if (string.IsNullOrEmpty(coatName) || !bool.TryParse(isOutfitString, out isOutfit))
								{
									continue;
								}
								
								// Coats marked as outfits use an outfit key. All other coats use a
								// 64-bit hash of coatName with a fixed type. Either kind is added
								// only if its resource exists.
								if (isOutfit)
								{
									ResourceKey coatKey = ResourceKey.CreateOutfitKey(coatName, groupId);
									if (!World.ResourceExists(coatKey))
									{
										continue;
									}
									
									currentBreed.CoatKeys.Add(coatKey);
									continue;
								}
								
								ulong coatInstance = ResourceUtils.HashString64(coatName);
								ResourceKey keeperKey = new ResourceKey(coatInstance, 0xDEA2951C, groupId);
								if (World.ResourceExists(keeperKey))
								{
									currentBreed.CoatKeys.Add(keeperKey);
								}						
								break;
						}
					}
				}
				
				if (currentBreedList != null)
				{
					currentBreedList.Sort(BreedComparison);
				}
				}
				finally
				{
					// The reader is closed even when parsing throws.
					breedsReader.Close();
				}
			}
		}
		
		public void ExtractOutfitHairColor()
		{
			OutfitUtils.ExtractOutfitHairColor(mCurrentSimData, mBuilder);
		}
		
		public void SaveBlendPreset(string packageName)
		{			
			//There will be no packageName for the systems testbed.
			if(packageName == null)
				return;
			// A name that maps to facial region 0 is saved with all region bits set instead.
			uint facialRegion =  GetFacialRegionFromName(packageName);
			if(facialRegion == 0)
				facialRegion = 0xffffffff;
			mBuilder.SaveCompoundBlend( facialRegion, packageName );
		}
		
		public void SavePartPreset(CASPart part, string presetName)
		{
			//There will be no presetName for the systems testbed.
			if(presetName == null)
				return;

			// Saves the part's current design preset string from the builder under the given name.
			mBuilder.SavePartPreset( part.Key, presetName, mBuilder.GetDesignPresetString(part) );
		}	

		public List<CASController.BreedOutfit> GetPetBreeds(CASAgeGenderFlags species)
		{
			// Returns a copy, so callers can change it without touching the cache. Returns null
			// for a species with no entry, or before LoadPetBreedsXML has run.
			if (sBreedOutfitDict != null && sBreedOutfitDict.ContainsKey(species))
			{
				return new List<CASController.BreedOutfit>(sBreedOutfitDict[species]);
			}
			return null;
		}

		private bool SetPosition()
		{
			// The preview point is fixed at (0, -1000, 0), and the camera offset is set to the
			// same point before the lerp to the close-up pose. The method always returns true.
			mPosition.Set(0,-1000,0);
				
			CASUtils.CASCamera(true);
			CASUtils.SetCameraOffset(mPosition.x, mPosition.y, mPosition.z);	
				
			RequestLerpCamera(mBaseCameraPose, mCloseUpCameraPose, mZoom, 0.0f, CASCameraLerp.Smooth, false);
			
			return true;
		}
		
		private bool Initialize()
		{
			// The order matters here: the stack is reset and the data is loaded before the builder
			// and room are created, and the sim is set up before InitUI, whose comment asks for a
			// loaded database.
			World.SetLightingValues(LightTuning.All);
			mActive								= true;
			mbFirstTimeAfterInit				= true;
			mLastBuiltSimOutfit					= null;
			
			if(!SetPosition())				
			{
				return false;
			}		

			// Reset the CASOperationStack
			CASLogic.CASOperationStack.Instance.Reset();			

			// This local only records whether the mode was CASCreate. The field mCASMode is
			// switched to SimCreation and is not switched back here.
			bool mCASCreateModeSaved	= false;
			if(mCASMode == CASMode.CASCreate)
			{
				mCASCreateModeSaved		= true;
				mCASMode				= CASMode.SimCreation;
			}
			
			mAnimationClock = StopWatch.Create(StopWatch.TickStyles.Seconds);
			mAnimationClock.Start();
			
			// load the DB
			LoadDB();
			
			// set up the preview Sim and household
			CleanBuilder();
			mBuilder						= new SimBuilder();

			MakeCASRoom();
			
			SetDefaultBuilderValues();
			
			mCurrentOutfitIndex				= 0;			
			// Editing an existing description in SimCreation mode generates a random robot unless
			// the mode was originally CASCreate, in which case the existing sim is loaded.
			if(mSimDescEditExisting != null && mCASMode == CASMode.SimCreation)
			{
				if(mCASCreateModeSaved == false)
				{
					// When the random description call returns false, missing parts are added for
					// the Robot category combined with the current category.
					if(!SetRandomRobotSimDescription(CASAgeGenderFlags.Adult | mDefaultSimBinGender | mDefaultSpecies))
						OutfitUtils.AddMissingParts( mBuilder, OutfitCategories.Robot | mCurrentOutfitCategory, mCurrentSimData );
				}
				else
				{
					LoadSim( mSimDescEditExisting, mLoadedSimOutfitCategory, mLoadedSimOutfitIndex );
				}
				
				mHouseholdNameToSave		= mSimDescEditExisting.Household.Name;					
			}
			else if(mSimDescEditExisting != null)
			{
				if( GetSingleton().IsEditingMannequin )
				{
					// For mannequins, the builder takes its age, gender and species from the
					// description, its outfit from DefaultOutfitKey and a fixed skin tone, before
					// LoadSim runs.
					mBuilder.Age			= mSimDescEditExisting.Age;
					mBuilder.Gender			= mSimDescEditExisting.Gender;
					mBuilder.Species		= mSimDescEditExisting.Species;
					SimOutfit			tempOutfit64			= new SimOutfit( mSimDescEditExisting.DefaultOutfitKey );

					//Use method to build outfit based upon DefaultOutfitKey generated by Downloaded mannequins - 64bit
					OutfitUtils.SetOutfit(mBuilder, tempOutfit64, mSimDescEditExisting);

					ResourceKey skintoneKey	= new ResourceKey(0x4AC87CCEBDD2B1A2, 0x0354796A, 0);
					mBuilder.SkinTone		= skintoneKey;
					mBuilder.SkinToneIndex	= 0.28f;
				}

				LoadSim( mSimDescEditExisting, mLoadedSimOutfitCategory, mLoadedSimOutfitIndex );
				mHouseholdNameToSave		= mSimDescEditExisting.Household.Name;					
			}			
			else
			{
				if(!SetRandomSimDescription(mDefaultAge | mDefaultSimBinGender | mDefaultSpecies))
					OutfitUtils.AddMissingParts( mBuilder, OutfitCategories.Robot | mCurrentOutfitCategory, mCurrentSimData );
				// -1 means no household member is selected; SetPreviewSim rejects this index.
				PreviewSimIndex = -1;
				ClearIdentity();
				mHouseholdNameToSave		= null;			
				// A brand-new sim gets a newly created household, the sim is added to it, and the
				// added flag is set.
				mHouseholdScriptHandle		= Household.Create().ObjectId;
				AddSimToHousehold();
				mbSimAddedToHousehold		= true;
			}

			// build the UI
			InitUI();

			return true;
		}		
		
		private void OnNewContentInstalled(string message)
		{
			// Reloads all content lists, then raises OnCASContentAdded only if it has subscribers.
			LoadDB();
			if(OnCASContentAdded != null)
			{
				OnCASContentAdded();
			}
		}

		private void UnsetProgressVariables()
		{
			// Clears the flag that marks editing of a transformed werewolf.
			mIsEditingTransformedWerewolf = false;
		}
		#endregion
	}
}
