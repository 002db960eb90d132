/*
 * Static helpers that assemble, repair and inspect sim outfits through a SimBuilder. Outfits and
 * uniforms are loaded part by part into a builder, gaps are filled with parts chosen by age,
 * gender, species, category and home-world locale, and the builder's state is cached back into
 * outfit keys. Part queries are cached in sCachedParts until ClearCachedParts runs; blend presets
 * and pattern names are loaded lazily into static lists, and preserved uniforms live in a static
 * table. Presets travel as XML strings or as a top complate name paired with a name-to-Complate
 * lookup, and the static constructor registers the converters between the two forms with
 * SimBuilder. The Make*Appropriate methods replace worn parts and then call AddMissingParts, which
 * dispatches to the bot, human or pet filler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS.Locale;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using CASP = Sims3.SimIFace.CAS;
using Localization = Sims3.Gameplay.Utilities.Localization;

namespace Sims3.Gameplay.CAS
{
    /// <summary>
    /// Every member is static, so the caches below live as long as the class and are shared by
    /// every caller.
    /// </summary>
    public static class OutfitUtils
    {
        /// <summary>
        /// Width added to the outfit picker's header, on top of its base 250, for each extra tab
        /// (martial arts, miscellaneous) the actor qualifies for.
        /// </summary>
        private const int kIncrementalWidth = 50;

        /// <summary>
        /// The low 24 bits of a resource key's group id carry the layer;
        /// ResourceKeyFromBaseKeyAndLayer, BaseKeyFromResourceKey and LayerFromResourceKey split
        /// and join group ids with this mask and kGroupIdMask.
        /// </summary>
        public const uint kLayerMask = 0x00FFFFFF;
        /// <summary>
        /// The top 8 bits of the group id, kept as the base group when a layer is replaced or
        /// stripped; together with kLayerMask it covers all 32 bits without overlap.
        /// </summary>
        private const uint kGroupIdMask = 0xFF000000;

        /// <summary>
        /// The name hashed into the instance id of sTeenHeightModifierKey.
        /// </summary>
        private static string sTeenHeightModiferName = "bodyTeen";
        /// <summary>
        /// Facial blend key that SetOutfit zeroes for non-teen builders when copying blends, and
        /// that SetAutomaticModifiers sets to 1.0 for teens and 0.0 for everyone else, so the blend
        /// is only on while the builder's age is Teen.
        /// </summary>
        public static ResourceKey sTeenHeightModifierKey = new ResourceKey(ResourceUtils.HashString64(sTeenHeightModiferName), 0x0358B08A, 0);

        /// <summary>
        /// Body types whose pattern colors ExtractPatterns collects; parts of any other body type
        /// are skipped.
        /// </summary>
        private static CASP.BodyTypes[] sExtractPatternsParts = new CASP.BodyTypes[] {
            CASP.BodyTypes.Hair,
            CASP.BodyTypes.UpperBody,
            CASP.BodyTypes.LowerBody,
            CASP.BodyTypes.FullBody,
            CASP.BodyTypes.Shoes, };

        /// <summary>
        /// Filled lazily by ParsePatternComplates through the PatternNames property;
        /// GetRandomDesign draws random patterns from it.
        /// </summary>
        private static List<string> sPatternNames = new List<string>();

        /// <summary>
        /// Lazily built list of CompoundBlend objects, sorted by descending SortOrder; see
        /// CompoundBlends.
        /// </summary>
        private static ArrayList sCompoundBlends = new ArrayList();
        /// <summary>
        /// Maps the 64-bit hash of each BlendPresets row's BlendName to its boxed float SortOrder;
        /// BlendSortOrderCompare reads it by the blend key's instance id.
        /// </summary>
        private static Hashtable sBlendPresetsInfoList = new Hashtable();

        /// <summary>
        /// Runs once before the first use of OutfitUtils and hooks the preset converters into
        /// SimBuilder's events, so SimBuilder can turn a preset string into the boxed name/lookup
        /// pair and back through GetPresetEntryFromPresetString and GetPresetStringFromPresetEntry.
        /// </summary>
        static OutfitUtils()
        {
            SimBuilder.PresetEntryFromPresetString += new PresetEntryFromPresetStringDelegate(GetPresetEntryObjectFromPresetString);
            SimBuilder.PresetStringFromPresetEntry += new PresetStringFromPresetEntryDelegate(GetPresetStringFromPresetEntryObject);
        }

        /// <summary>
        /// Lazy accessor for the sorted compound blend list. The load only runs while the list is
        /// empty, so if no resources of the searched type exist, the sort-order table is reread and
        /// the search rerun on every access.
        /// </summary>
        private static ArrayList CompoundBlends
        {
            get
            {
                if (sCompoundBlends.Count == 0)
                {
                    // Sort orders have to be loaded before sorting, because the comparer reads
                    // sBlendPresetsInfoList; blends missing from it sort as 0.
                    LoadBlendPresetsInfo();

                    // Enumerates every resource key with this type id and wraps each one in a
                    // CompoundBlend.
                    KeySearch search = new KeySearch(0x051DF2DD);
                    foreach (ResourceKey key in search)
                    {
                        sCompoundBlends.Add(new CompoundBlend(key));
                    }

                    // Example: blends with sort orders 2.0, 0.5 and none end up ordered 2.0, 0.5,
                    // then the unlisted one at 0.
                    sCompoundBlends.Sort(new BlendSortOrderCompare());
                }

                return sCompoundBlends;
            }
        }
		
	
		/// <summary>
		/// Orders compound blends by the SortOrder stored under their key's instance id, highest
		/// first.
		/// </summary>
		private class BlendSortOrderCompare : IComparer
		{
			/// <summary>
			/// Returns -1 when x has the larger sort order, so it comes first. Equal orders,
			/// including two unlisted blends, compare as 0, and ArrayList.Sort is not stable, so
			/// their relative order is not fixed.
			/// </summary>
			public int Compare( object x , object y )
			{
				CompoundBlend xBlend = (CompoundBlend)x;
				CompoundBlend yBlend = (CompoundBlend)y;
				object sortOrderOfX = sBlendPresetsInfoList[((BaseBlend)xBlend).GetKey().InstanceId];
				object sortOrderOfY = sBlendPresetsInfoList[((BaseBlend)yBlend).GetKey().InstanceId];
				
				// A missing entry reads as null from the Hashtable and counts as sort order 0.
				float xsortOrder = (sortOrderOfX != null) ? (float)sortOrderOfX : 0.0f;
				float ysortOrder = (sortOrderOfY != null) ? (float)sortOrderOfY : 0.0f;
				
				if (xsortOrder > ysortOrder)
				{
					return -1;
				}
				else if (xsortOrder < ysortOrder)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}
		
        public delegate bool GreyedOutOutfitCallback();

        /// <summary>
        /// Reads the BlendPresets XML table and records each row's SortOrder under the 64-bit hash
        /// of its BlendName, the same form as a blend key's instance id.
        /// </summary>
        static private void LoadBlendPresetsInfo()
        {
            const string kBlendPresetsName = "BlendPresets";

            const string kBlendNameColumnName = "BlendName";
            const string kSortOrderColumnName = "SortOrder";

            XmlDbData data = XmlDbData.ReadData(kBlendPresetsName);
            XmlDbTable table = data.Tables[kBlendPresetsName];

            foreach (XmlDbRow row in table.Rows)
            {
                string blend = row[kBlendNameColumnName];
                // A missing or unparsable SortOrder falls back to 0.0.
                float sortOrder = ParserFunctions.ParseFloat(row[kSortOrderColumnName], 0.0f);
                ulong blendKey = ResourceUtils.HashString64(blend);
                // The indexer overwrites, so a blend name listed twice keeps the value of its last
                // row.
                sBlendPresetsInfoList[blendKey] = sortOrder;
            }
        }

        /// <summary>
        /// If you change data for Outfits or CAS you must call this routine.
        /// </summary>
        public static void ClearCachedParts()
        {
            // Drops every cached query from both GetCachedParts overloads; the next query rescans
            // all parts.
            sCachedParts.Clear();
        }

        public static void ClearPreservedUniforms()
        {
            // Forgets all preserved uniform keys, so ApplyPreservedUniform returns false until
            // PreserveUniform stores new ones; the cached outfits themselves are not uncached
            // here.
            sPreservedUniforms.Clear();
        }

        /// <summary>
        /// Cache key for sCachedParts. As a struct without its own Equals it compares all three
        /// fields, so two queries share an entry only when flags, body type and category are all
        /// equal.
        /// </summary>
        [Persistable(false)]
        private struct QueryKey
        {
            CASAgeGenderFlags ageGenderSpecies;
            CASP.BodyTypes type;
            uint categories;

            public QueryKey(CASAgeGenderFlags a, CASP.BodyTypes b, uint c)
            {
                ageGenderSpecies = a;
                type = b;
                categories = c;
            }
        }

        /// <returns>True, if flags1 is flags2 or a subclass of flags2</returns>
        static bool CASAGS_Subset(CASAgeGenderFlags flags1, CASAgeGenderFlags flags2)
        {
            // Only age and gender bits take part in the subset test; species bits have to match
            // exactly.
            const CASAgeGenderFlags kAgeGenderMask = CASAgeGenderFlags.AgeMask | CASAgeGenderFlags.GenderMask;

            // Flags with no species bits are treated as Human on either side, so an unmarked part
            // matches a human query.
            if ((flags1 & CASAgeGenderFlags.SpeciesMask) == 0)
                flags1 |= CASAgeGenderFlags.Human;

            if ((flags2 & CASAgeGenderFlags.SpeciesMask) == 0)
                flags2 |= CASAgeGenderFlags.Human;

            // Example: a part for Teen|YoungAdult|Adult with Female, checked against a query for
            // Adult|Female, passes because every query bit is in the part; against Adult|Male it
            // fails. A Dog part against a LittleDog query fails because the species must be equal.
            bool result = (
                ((flags1 & flags2 & kAgeGenderMask) ==
                (flags2 & kAgeGenderMask)) &&
                ((flags1 & CASAgeGenderFlags.SpeciesMask) ==
                (flags2 & CASAgeGenderFlags.SpeciesMask))
            );
            return result;
        }

        /// <summary>
        /// Shared by both GetCachedParts overloads: a key cached by one is returned by the other
        /// unchanged, whichever filter first built the list.
        /// </summary>
        [Persistable(false)]
        static Dictionary<QueryKey, List<CASP.CASPart>> sCachedParts =
            new Dictionary<QueryKey, List<CASP.CASPart>>();

        /// <summary>
        /// Full-scan query without time slicing. A new array is returned on each call, so callers
        /// can reorder or change it without touching the cached list.
        /// </summary>
        static CASP.CASPart[] GetCachedParts(CASAgeGenderFlags ageGenderSpecies,
            CASP.BodyTypes type, uint category)
        {
            QueryKey key = new QueryKey(ageGenderSpecies, type, category);
            List<CASP.CASPart> parts;
            if (sCachedParts.TryGetValue(key, out parts))
                return parts.ToArray();

            parts = new List<CASP.CASPart>();

            PartSearch search = new PartSearch();
            foreach (CASP.CASPart part in search)
            {
                // The part must cover every requested age and gender bit, have the same species,
                // and be of the requested body type.
                if (CASAGS_Subset(part.AgeGenderSpecies, ageGenderSpecies) && (part.BodyType == type))
                {
                    // Every requested category bit must be set in the part, so flags of
                    // uint.MaxValue always pass. Example: category 0x3 accepts a part with 0x7 but
                    // not one with 0x5.
                    if (part.CategoryFlags == uint.MaxValue || ((part.CategoryFlags & category) == category))
                        parts.Add(part);
                }
            }
            // An empty result list is cached as well, so a query with no matches is not rescanned.
            sCachedParts.Add(key, parts);

            return parts.ToArray();
        }

        /// <summary>
        /// Same query as the private overload, but it yields to the simulator whenever the scan
        /// runs longer than maxTimeSliceInMilliseconds, and it treats pelt layers by species and
        /// region instead of by age and gender.
        /// </summary>
        public static CASP.CASPart[] GetCachedParts(CASAgeGenderFlags ageGenderSpecies,
            CASP.BodyTypes type, uint category, uint maxTimeSliceInMilliseconds )
        {
            QueryKey key = new QueryKey(ageGenderSpecies, type, category);
            List<CASP.CASPart> parts;
            if (sCachedParts.TryGetValue(key, out parts))
                return parts.ToArray();

            parts = new List<CASP.CASPart>();

            StopWatch timer = StopWatch.Create(StopWatch.TickStyles.Milliseconds);
            timer.Start();

            PartSearch search = new PartSearch();
            // Only the species bits of the query take part in the pelt layer test.
            CASAgeGenderFlags species = (ageGenderSpecies & CASAgeGenderFlags.SpeciesMask);
            // Bits 0x1E000000 of the category select a pelt region, and all four set means any
            // region. These bits stay in category, so a pelt's CategoryFlags must carry them as
            // well.
            eCASPeltLayerRegionFlags peltLayer = (eCASPeltLayerRegionFlags)(category & 0x1E000000);
            foreach (CASP.CASPart part in search)
            {
                if (type == CASP.BodyTypes.PeltLayer)
                {
                    if (part.BodyType == type && ((part.CategoryFlags & category) == category) 
                        && IsCompatiblePeltLayerSpecies(part.Species, species)
                        && ((uint)peltLayer == 0x1E000000 || part.PeltRegion == peltLayer))
                    {
                        parts.Add(part);
                    }

                }
                else if (CASAGS_Subset(part.AgeGenderSpecies, ageGenderSpecies) && 
                    part.BodyType == type && (part.CategoryFlags & category) == category)
                {
                    parts.Add(part);
                }

                // The timer is checked after every part; Simulator.Sleep(0) yields, and the slice
                // then restarts from zero.
                if ( timer.GetElapsedTime() > maxTimeSliceInMilliseconds )
                {
                    Simulator.Sleep(0);
                    timer.Restart();
                }
            }
            sCachedParts.Add(key, parts);

            return parts.ToArray();
        }
		
		/// <summary>
		/// Pelt species rule: an exact match, Dog and LittleDog in either direction, or a part
		/// whose species is the whole SpeciesMask, which fits any test species.
		/// </summary>
		private static bool IsCompatiblePeltLayerSpecies(CASAgeGenderFlags partSpecies, CASAgeGenderFlags testSpecies)
		{
			if( testSpecies == partSpecies )
				return true;
			
			switch( partSpecies)
			{
				case CASAgeGenderFlags.LittleDog:
					return (testSpecies == CASAgeGenderFlags.Dog);
				case CASAgeGenderFlags.Dog:
					return (testSpecies == CASAgeGenderFlags.LittleDog);
			}
			
			if( partSpecies == CASAgeGenderFlags.SpeciesMask )
				return true;
			
			return false;
		}

        /// <summary>
        /// Lazy list of pattern names. It parses only while empty, so a missing patternList
        /// resource leaves it empty and it reparses on every access.
        /// </summary>
        public static List<string> PatternNames
        {
            get
            {
                if (sPatternNames.Count == 0)
                    ParsePatternComplates();

                return sPatternNames;
            }
        }

        /// <summary>
        /// Rebuilds sPatternNames from the patternList XML resource: for each &lt;category&gt;
        /// child of the root except the one named "Old", every &lt;pattern&gt; child adds its name
        /// attribute. The list is cleared first, so a second call does not duplicate entries.
        /// </summary>
        public static void ParsePatternComplates()
        {
            sPatternNames.Clear();

            ResourceKey key = new ResourceKey(ResourceUtils.HashString64(@"patternList"), 0xD4D9FBE5, 0);
            System.Xml.XmlDocument xmlDocument = Simulator.LoadFromResourceKey(key);
            if (xmlDocument != null)
            {
                for (System.Xml.XmlNode categoryNode = xmlDocument.DocumentElement.FirstChild; categoryNode != null;
                    categoryNode = categoryNode.NextSibling)
                {
                    if (categoryNode.Name == "category" && categoryNode.Attributes["name"].Value != "Old")
                    {
                        for (System.Xml.XmlNode child = categoryNode.FirstChild; child != null; child = child.NextSibling)
                        {
                            if (child.Name != "pattern") continue;

                            Complate complate = new Complate();

                            sPatternNames.Add(child.Attributes["name"].Value);
                        }
                    }
                }
            }
        }

		#region Age Gender modifiers

		/// <summary>
		/// Gets the age gender specifier.
		/// </summary>
		/// <param name="ageFlags">The age flags.</param>
		/// <returns></returns>
		public static string GetAgePrefix(CASAgeGenderFlags ageFlags, bool ignoreYoungAdult)
		{
			// ignoreYoungAdult folds "y" into "a"; every other prefix passes through unchanged.
			string agePrefix = GetAgePrefix(ageFlags);
			if (ignoreYoungAdult && agePrefix == "y")
			{
				return "a";
			}
			return agePrefix;
		}
		public static string GetAgePrefix(CASAgeGenderFlags ageFlags)
		{
			// A single exact age flag maps directly; combined flags fall to the default branch.
			switch (ageFlags)
			{
				case CASAgeGenderFlags.Baby:        return "b";
				case CASAgeGenderFlags.Toddler:     return "p";
				case CASAgeGenderFlags.Child:       return "c";
				case CASAgeGenderFlags.Teen:        return "t";
				case CASAgeGenderFlags.YoungAdult:  return "y";
				case CASAgeGenderFlags.Adult:       return "a";
				case CASAgeGenderFlags.Elder:       return "e";
				default:
					// For mixed age bits the first hit in the order Adult, Baby, Toddler, Child,
					// Teen, YoungAdult, Elder wins: Teen|YoungAdult gives "t" and YoungAdult|Adult
					// gives "a". No age bits at all also gives "a".
					if( (ageFlags & CASAgeGenderFlags.Adult) != 0 )
					{
						return "a";
					}
					else if( (ageFlags & CASAgeGenderFlags.Baby) != 0 )
					{
						return "b";
					}
					else if( (ageFlags & CASAgeGenderFlags.Toddler) != 0 )
					{
						return "p";
					}
					else if( (ageFlags & CASAgeGenderFlags.Child) != 0 )
					{
						return "c";
					}
					else if( (ageFlags & CASAgeGenderFlags.Teen) != 0 )
					{
						return "t";
					}
					else if( (ageFlags & CASAgeGenderFlags.YoungAdult) != 0 )
					{
						return "y";
					}
					else if( (ageFlags & CASAgeGenderFlags.Elder) != 0 )
					{
						return "e";
					}
					else
					{
						return "a";
					}
			}
		}

		/// <summary>
		/// Like GetAgePrefix, but every age from Teen up maps to "a", so only baby, toddler and
		/// child keep their own letter; AddMissingPartsHuman uses it to build the hairless alien
		/// part names.
		/// </summary>
		public static string GetAgePrefixAdultAgesMerged(CASAgeGenderFlags ageFlags)
		{
			switch (ageFlags)
			{
				case CASAgeGenderFlags.Baby:        return "b";
				case CASAgeGenderFlags.Toddler:     return "p";
				case CASAgeGenderFlags.Child:       return "c";
				case CASAgeGenderFlags.Teen:
				case CASAgeGenderFlags.YoungAdult:
				case CASAgeGenderFlags.Adult:
				case CASAgeGenderFlags.Elder:
					return "a";
				default:
					// Order matters for mixed flags: Child|Teen returns "c" because Child is
					// tested before Teen, while Child|Adult returns "a".
					if( (ageFlags & CASAgeGenderFlags.Adult) != 0 )
					{
						return "a";
					}
					else if( (ageFlags & CASAgeGenderFlags.Baby) != 0 )
					{
						return "b";
					}
					else if( (ageFlags & CASAgeGenderFlags.Toddler) != 0 )
					{
						return "p";
					}
					else if( (ageFlags & CASAgeGenderFlags.Child) != 0 )
					{
						return "c";
					}
					else if( (ageFlags & CASAgeGenderFlags.Teen) != 0 )
					{
						return "a";
					}
					else if( (ageFlags & CASAgeGenderFlags.YoungAdult) != 0 )
					{
						return "a";
					}
					else if( (ageFlags & CASAgeGenderFlags.Elder) != 0 )
					{
						return "a";
					}
					else
					{
						return "a";
					}
			}
		}

		/// <summary>
		/// Gets the gender specifier.
		/// </summary>
		/// <param name="genderFlags">The gender flags.</param>
		/// <returns></returns>
		public static string GetGenderPrefix(CASAgeGenderFlags genderFlags)
		{
			// Only the exact Female flag gives "f"; Male, None and any combination with other bits
			// give "m".
			if (genderFlags == CASAgeGenderFlags.Female)
				return "f";

			return "m";
		}
		#endregion
		
		#region Marriage

		/// <summary>
		/// Builds an outfit name from an upper-case age letter, a gender letter and "Singed", for
		/// example "AfSinged" for an adult female or "EmSinged" for an elder male. Ages without a
		/// letter here, such as baby and toddler, return null.
		/// </summary>
		public static string GetSingedOutfit(Sim sim)
		{
			string age = string.Empty;
			switch (sim.SimDescription.Age)
			{
				case CASAgeGenderFlags.Child:
					age += "C";
					break;
				case CASAgeGenderFlags.Teen:
					age += "T";
					break;
				case CASAgeGenderFlags.YoungAdult:
					age += "Y";
					break;
				case CASAgeGenderFlags.Adult:
					age += "A";
					break;
				case CASAgeGenderFlags.Elder:
					age += "E";
					break;
				default:
					return null;
			}

			if (sim.IsFemale)
			{
				age += "fSinged";
			}
			else
			{
				age += "mSinged";
			}
			return age;
		}

		#endregion

		#region Halloween

		#region New Head/DNA Mannequins
		/// <summary>
		/// Example: baseKey "Fairy" for an adult female gives "afOccultOutfit_Fairy_" followed by
		/// the random variant from RandomUtil.GetInt(2)+1; young adults also get the "a" prefix.
		/// Because baseKey is spliced into the format string, braces in it would be read as format
		/// items.
		/// </summary>
		public static string ComposeNewOccultOutfitName (string baseKey, CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
		{
			string key = "{0}{1}OccultOutfit_" + baseKey + "_{2}";

			// Format arguments: {0} is the age prefix with young adults merged into adults, {1}
			// the gender prefix, {2} the random variant.
			return string.Format(key, GetAgePrefix(ageFlags, true), 
		                    GetGenderPrefix(genderFlags), 
			                RandomUtil.GetInt(2)+1 );      
		}

		/// <summary>
		/// Resolves the composed name in the group of the given product version. Returns null when
		/// no valid key could be created; otherwise a SimOutfit for the key, which callers still
		/// have to check with IsValid.
		/// </summary>
		public static SimOutfit GetNewOccultOutfitByAgeAndGender (string occultName, CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags, ProductVersion version)
		{
			string key = ComposeNewOccultOutfitName(occultName, ageFlags, genderFlags);        
			
			ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(key, version);
			
			SimOutfit outfit = null;
			if (outfitKey != ResourceKey.kInvalidResourceKey)
			{
				outfit = new SimOutfit(outfitKey);
				if (outfit != null) 
				{ 
					bool flag = outfit.IsValid;
				}
			}
			return outfit;
		}

		/// <summary>
		/// Gets a costume outfit for a Genie Sim.
		/// </summary>
		/// <param name="occultName">Name of the occult type whose outfit is returned</param>
		/// <param name="ageFlags">The age flags.</param>
		/// <param name="genderFlags">The gender flags.</param>
		/// <returns>SimOutfit for the Sim.</returns>
		public static SimOutfit GetGenieOutfitByAgeAndGender(string occultName, CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
		{
			// occultName sits between the gender prefix and the random variant from
			// RandomUtil.GetInt(4)+1; for example a young adult male gets "am", then occultName,
			// then the variant.
			string keyString = "{0}{1}" + occultName + "{2}";
			string key = string.Format
				(keyString, GetAgePrefix(ageFlags, true), GetGenderPrefix(genderFlags), RandomUtil.GetInt(4)+1 );       

			// Genie outfits are always looked up in the EP6 product version's group.
			ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(key, ProductVersion.EP6);

			SimOutfit outfit = null;
			if (outfitKey != ResourceKey.kInvalidResourceKey)
			{
				outfit = new SimOutfit(outfitKey);
				if (outfit != null) 
				{ 
					bool flag = outfit.IsValid;
				}
			}
			return outfit;
		}

		/// <summary>
		/// Picks one of the two robot forms by coin flip, asks OccultRobot for a matching outfit
		/// name and resolves it in the EP11 group; an invalid key returns null.
		/// </summary>
		public static SimOutfit GetRandomRobotOutfitByAgeAndGender(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
		{
			RobotForms originalForm = (RandomUtil.CoinFlip()) ? (RobotForms)0 : (RobotForms)1;

			string key = OccultRobot.GetRobotRandomOutfitName(ageFlags, genderFlags, originalForm);

			ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(key, ProductVersion.EP11);

			SimOutfit outfit = null;
			if (outfitKey != ResourceKey.kInvalidResourceKey)
			{
				outfit = new SimOutfit(outfitKey);
				if (outfit != null)
				{
					bool flag = outfit.IsValid;
				}
			}
			return outfit;
		}

		/// <summary>
		/// Old-style name: age and gender prefix followed by baseKey. The random variant is passed
		/// as {2} but only shows up if baseKey contains "{2}"; e.g. "Vampire{2}" for an adult
		/// female yields "afVampire" plus the variant.
		/// </summary>
		public static string ComposeOldOccultOutfitName (string baseKey, CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
		{
			string key = "{0}{1}" + baseKey;

			return string.Format(key, GetAgePrefix(ageFlags, true),  
			                     GetGenderPrefix(genderFlags),  
			                     RandomUtil.GetInt(2)+1 );      
		}

		/// <summary>
		/// Same lookup as GetNewOccultOutfitByAgeAndGender, using the old name layout.
		/// </summary>
		public static SimOutfit GetOldOccultOutfitByAgeAndGender(string occultName, CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags, ProductVersion version)
		{
			string key = ComposeOldOccultOutfitName( occultName, ageFlags, genderFlags );                                  
			ResourceKey outfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(key, version);

			SimOutfit outfit = null;
			if (outfitKey != ResourceKey.kInvalidResourceKey)
			{
				outfit = new SimOutfit(outfitKey);
				if (outfit != null) 
				{ 
					bool flag = outfit.IsValid;
				}
			}
			return outfit;
		}

		#endregion
		#endregion

		#region Uniform Logic

		/// <summary>
		/// Caches the builder's current outfit, restricted to components, under a key built from
		/// category and flags, replacing any earlier uniform for the same slot. Non-human species
		/// are ignored.
		/// </summary>
		public static void PreserveUniform(SimBuilder simBuilder, ulong components, OutfitCategories category, CASAgeGenderFlags gender, CASAgeGenderFlags age, CASAgeGenderFlags species)
		{
			if (species != CASAgeGenderFlags.Human)
			{
				return;
			}

			// category is shifted into bits 16 and up while the flags are ORed in unshifted; e.g.
			// a category value of 2 becomes 0x20000 before the flag bits are added.
			// ApplyPreservedUniformSpecific builds the same key, so both have to keep this layout.
			uint keyValue =  ((uint)category << 16) | (uint)gender | (uint)age | (uint)species;

			if (sPreservedUniforms[keyValue] != null)
			{
				ResourceKey oldKey = (ResourceKey)sPreservedUniforms[keyValue];
				// The outfit previously cached for this slot is uncached before its key is
				// overwritten.
				CASUtils.sSimOutfitUncache(oldKey);
			}
			// CacheOutfit returns the ResourceKey of the newly cached outfit, which is what the
			// table stores.
			sPreservedUniforms[keyValue] = simBuilder.CacheOutfit("PreserveUniform", components, false);
		}

		/// <summary>
		/// Body types FindReplacementHairPart treats as hair: for these it does not add the Random
		/// category to its part search.
		/// </summary>
		private static readonly Sims3.SimIFace.CAS.BodyTypes[] sBodyTypesThatCountAsHair = new Sims3.SimIFace.CAS.BodyTypes[] {
			CASP.BodyTypes.Hair,
			CASP.BodyTypes.Mane,
			CASP.BodyTypes.Tail,
			CASP.BodyTypes.Hoof,
			CASP.BodyTypes.UnicornBeard,
		};

		/// <summary>
		/// Body types AddMissingPartsPet makes sure a dog or little dog wears; the arrays that
		/// follow do the same for cats, horses, deer and raccoons.
		/// </summary>
		private static CASP.BodyTypes[] sRequiredDogCASParts = new CASP.BodyTypes[] {
			CASP.BodyTypes.PetBody, CASP.BodyTypes.Tail, CASP.BodyTypes.PetEars, CASP.BodyTypes.Tongue, CASP.BodyTypes.EyeColor };

		private static CASP.BodyTypes[] sRequiredCatCASParts = new CASP.BodyTypes[] {
			CASP.BodyTypes.PetBody, CASP.BodyTypes.Tail, CASP.BodyTypes.Tongue, CASP.BodyTypes.EyeColor };

		private static CASP.BodyTypes[] sRequiredHorseCASParts = new CASP.BodyTypes[] {
			CASP.BodyTypes.PetBody, CASP.BodyTypes.Tail, CASP.BodyTypes.Mane, CASP.BodyTypes.Tongue,
			CASP.BodyTypes.EyeColor, CASP.BodyTypes.Forelock, CASP.BodyTypes.Fetlock };

		private static CASP.BodyTypes[] sRequiredDeerCASParts = new CASP.BodyTypes[] {
			CASP.BodyTypes.PetBody };

		private static CASP.BodyTypes[] sRequiredRaccoonCASParts = new CASP.BodyTypes[] {
			CASP.BodyTypes.PetBody, CASP.BodyTypes.Tail };

		/// <summary>
		/// Maps the key built in PreserveUniform to the ResourceKey of a cached outfit; empty until
		/// PreserveUniform runs, and emptied by ClearPreservedUniforms.
		/// </summary>
		static Hashtable sPreservedUniforms = new Hashtable();

		public static bool ApplyPreservedUniformSpecific(SimBuilder simBuilder, SimDescriptionCore simDescCore,
			OutfitCategories category, CASAgeGenderFlags gender, CASAgeGenderFlags age, CASAgeGenderFlags species)
		{
			// Must match the key layout in PreserveUniform exactly. The age has to match exactly
			// here; the fallback between adult ages lives in ApplyPreservedUniform.
			uint keyValue =  ((uint)category << 16) | (uint)gender | (uint)age | (uint)species;

			if (sPreservedUniforms[keyValue] != null)
			{
				SimOutfit outfit = new SimOutfit((ResourceKey)sPreservedUniforms[keyValue]);

				// A reset mannequin uniform clears the preserved uniforms and the builder first
				if (outfit.GetComponents() == 0xFFFFFFFFFFFFFFFF)
				{
					ClearPreservedUniforms();
					simBuilder.Clear(false);
				}

				// After a reset the same outfit is still applied to the now empty builder, and
				// true is returned.
				SetOutfit(simBuilder, outfit, simDescCore);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Looks up a preserved uniform, letting adult ages stand in for each other; any other age
		/// needs an exact match.
		/// </summary>
		public static bool ApplyPreservedUniform(SimBuilder simBuilder, SimDescriptionCore simDescCore,
			OutfitCategories category, CASAgeGenderFlags gender, CASAgeGenderFlags age, CASAgeGenderFlags species)
		{
			CASAgeGenderFlags[] ageTestOrderForYA = { CASAgeGenderFlags.YoungAdult, CASAgeGenderFlags.Adult, CASAgeGenderFlags.Elder };
			CASAgeGenderFlags[] ageTestOrderForAdult = { CASAgeGenderFlags.Adult, CASAgeGenderFlags.YoungAdult, CASAgeGenderFlags.Elder };
			CASAgeGenderFlags[] ageTestOrderForElder = { CASAgeGenderFlags.Elder, CASAgeGenderFlags.Adult, CASAgeGenderFlags.YoungAdult };

			const CASAgeGenderFlags kAdultAges = CASAgeGenderFlags.YoungAdult |
				CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder;

			// Any age without YoungAdult, Adult or Elder bits goes straight to the exact lookup.
			if ((age & kAdultAges) == 0)
				return ApplyPreservedUniformSpecific(simBuilder, simDescCore, category, gender, age, species);

			CASAgeGenderFlags[] ageTestOrder;			
			// Example: for Adult the order is Adult, then YoungAdult, then Elder; the first age
			// with a preserved uniform is applied and the rest are not tried. Mixed adult flags
			// such as YoungAdult|Adult fall into the Elder order.
			if (age == CASAgeGenderFlags.YoungAdult)
				ageTestOrder = ageTestOrderForYA;
			else if (age == CASAgeGenderFlags.Adult)
				ageTestOrder = ageTestOrderForAdult;
			else
				ageTestOrder = ageTestOrderForElder;

			foreach(CASAgeGenderFlags testAge in ageTestOrder)
			{
				if (ApplyPreservedUniformSpecific(simBuilder, simDescCore, category, gender, testAge, species))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the part's naked variant key, or the part's own key when it has none, so the
		/// result can always be compared between hair styles.
		/// </summary>
		public static ResourceKey GetNakedKey(CASP.CASPart part)
		{
			return (part.NakedKey == ResourceKey.kInvalidResourceKey) ? part.Key : part.NakedKey;
		}

		/// <summary>
		/// Applies a uniform to an outfit, modifying the uniforms parts as needed to fit the outfit.
		/// </summary>
		/// <param name="source">Source outfit being modified.</param>
		/// <param name="uniform">Uniform to apply to the outfit.</param>
		/// <param name="simDesc">SimDescription of the Sim wearing the uniform.</param>
		/// <param name="uniformLogName">Name that occurs on the uniforms key in the cache.</param>
		/// <returns>The ResourceKey of the resulting outfit.</returns>
		/// <remarks>This method will erase any existing outfit parts that occur in the uniform.</remarks>
		public static ResourceKey ApplyUniformToOutfit(SimOutfit source, SimOutfit uniform, SimDescription simDesc, string uniformLogName)
		{
			// ulong.MaxValue applies every component of the uniform; a null builder makes the
			// six-argument overload create and dispose its own.
			return ApplyUniformToOutfit(source, uniform, simDesc, ulong.MaxValue, uniformLogName, null);
		}

		/// <summary>
		/// Applies a uniform to an outfit, modifying the uniforms parts as needed to fit the outfit.
		/// </summary>
		/// <param name="source">Source outfit being modified.</param>
		/// <param name="uniform">Uniform to apply to the outfit.</param>
		/// <param name="simDesc">SimDescription of the Sim wearing the uniform.</param>
		/// <param name="uniformLogName">Name that occurs on the uniforms key in the cache.</param>
		/// <param name="builder">the sim builder for generate a new outfit.</param>
		/// <returns>The ResourceKey of the resulting outfit.</returns>
		/// <remarks>This method will erase any existing outfit parts that occur in the uniform.</remarks>
		public static ResourceKey ApplyUniformToOutfit(SimOutfit source, SimOutfit uniform, SimDescription simDesc, string uniformLogName, SimBuilder builder)
		{
			return ApplyUniformToOutfit(source, uniform, simDesc, ulong.MaxValue, uniformLogName, builder);
		}

		/// <summary>
		/// Applies a uniform to an outfit, modifying the uniforms parts as needed to fit the outfit.
		/// </summary>
		/// <param name="source">Source outfit being modified.</param>
		/// <param name="uniform">Uniform to apply to the outfit.</param>
		/// <param name="simDesc">the simdesription of the person to apply uniform.</param>
		/// <param name="uniformComponentMask">this component mask the uniform used.</param>
		/// <param name="uniformLogName">the uniform name will log to cas cache.</param>
		/// <param name="builder">the sim builder to generate the new outfit.</param>
		/// <returns>the apply uniform's key.</returns>
		public static ResourceKey ApplyUniformToOutfit(SimOutfit source, SimOutfit uniform, SimDescription simDesc, ulong uniformComponentMask, string uniformLogName, SimBuilder builder)
		{
			// Returns the source key unchanged, without building anything, when the uniform is
			// invalid or the sim's occult state forbids clothes changes.
			if (!uniform.IsValid || (simDesc != null && simDesc.OccultManager.DisallowClothesChange()))
			{
				return source.Key;
			}

			// Only a builder created here is disposed; a caller's builder is left holding the
			// combined outfit.
			bool ownsBuilder = (builder == null);
			if (builder == null)
			{
				builder = new SimBuilder();
			}
			// Compression is switched on even for a caller's builder and stays on after return.
			builder.UseCompression = true;

			// Set up outfit
			SetOutfit(builder, source, null);

			// Set up uniform
			SetOutfit(builder, uniform, simDesc, uniformComponentMask);

			// The sim's name goes into the cache name so outfits cached for different sims get
			// distinct names; a null description leaves it empty.
			string simName = (simDesc != null) ? simDesc.FullName : "";
			ResourceKey key = builder.CacheOutfit("ApplyUniformToOutfit_" + uniformLogName + "_" + simName);
			if (ownsBuilder)
			{
				builder.Dispose();
			}

			return key;
		}

		/// <summary>
		/// Applies a uniform to an outfit, modifying the uniforms parts as needed to fit the outfit.
		/// </summary>
		/// <param name="source">Source outfit being modified.</param>
		/// <param name="uniform">Uniform to apply to the outfit.</param>
		/// <param name="simDescription">SimDescription of the Sim wearing the uniform.</param>
		/// <param name="uniformLogName">Name that occurs on the uniforms key in the cache.</param>
		/// <param name="resultOutfit">The resulting outfit.</param>		
		/// <returns>True if the method successfully modified the outfit according to the uniform.</returns>		
		/// <remarks>This method will erase any existing outfit parts that occur in the uniform.</remarks>
		public static bool TryApplyUniformToOutfit(SimOutfit source, SimOutfit uniform, SimDescription simDescription, string uniformLogName, out SimOutfit resultOutfit)
		{
			// Passes a null builder, so a temporary one is created and disposed.
			return TryApplyUniformToOutfit(source, uniform, simDescription, uniformLogName, out resultOutfit, null);
		}

		/// <summary>
		/// Applies a uniform to an outfit, modifying the uniforms parts as needed to fit the outfit.
		/// </summary>
		/// <param name="source">Source outfit being modified.</param>
		/// <param name="uniform">Uniform to apply to the outfit.</param>
		/// <param name="simDescription">SimDescription of the Sim wearing the uniform.</param>
		/// <param name="uniformLogName">Name that occurs on the uniforms key in the cache.</param>
		/// <param name="resultOutfit">The resulting outfit.</param>
		/// <param name="builder">the sim builder</param>
		/// <returns>True if the method successfully modified the outfit according to the uniform.</returns>
		/// <remarks>This method will erase any existing outfit parts that occur in the uniform.</remarks>
		public static bool TryApplyUniformToOutfit(SimOutfit source, SimOutfit uniform, SimDescription simDescription, string uniformLogName, out SimOutfit resultOutfit, SimBuilder builder)
		{
			// A null description skips the occult check and goes straight to building.
			if (simDescription == null || !simDescription.OccultManager.DisallowClothesChange())
			{
				ResourceKey key = ApplyUniformToOutfit(source, uniform, simDescription, uniformLogName, builder);
				return TryGenerateSimOutfit(key, out resultOutfit);
			}

			// With clothes changes disallowed nothing is built and the out value is null.
			resultOutfit = null;
			return false;
		}

		/// <summary>
		/// Applies a uniform to an outfit, modifying the uniforms parts as needed to fit the outfit.
		/// </summary>
		/// <param name="source">Source outfit being modified.</param>
		/// <param name="uniform">Uniform to apply to the outfit.</param>
		/// <param name="simDesc">the simdesription of the person to apply uniform.</param>
		/// <param name="uniformLogName">the uniform name will log to cas cache.</param>
		/// <param name="builder">the sim builder to generate the new outfit.</param>
		/// <returns>the apply uniform's key.</returns>
		/// <remarks>This method will erase any existing outfit parts that occur in the uniform.</remarks>
		public static ResourceKey ApplyUniformToOutfit(SimOutfit source, SimOutfit uniform, SimDescriptionCore simDesc, string uniformLogName, SimBuilder builder)
		{
           // Core-description variant that applies every component of the uniform.
           return ApplyUniformToOutfit(source, uniform, simDesc, ulong.MaxValue, uniformLogName, builder);              
        }

        /// <summary>
        /// Applies a uniform to an outfit, modifying the uniforms parts as needed to fit the outfit.
        /// </summary>
        /// <param name="source">Source outfit being modified.</param>
        /// <param name="uniform">Uniform to apply to the outfit.</param>
        /// <param name="simDesc">the simdesription of the person to apply uniform.</param>
        /// <param name="uniformComponentMask">this component mask the uniform used.</param>
        /// <param name="uniformLogName">the uniform name will log to cas cache.</param>
        /// <param name="builder">the sim builder to generate the new outfit.</param>
        /// <returns>the apply uniform's key.</returns>
        public static ResourceKey ApplyUniformToOutfit(SimOutfit source, SimOutfit uniform, SimDescriptionCore simDesc, ulong uniformComponentMask, string uniformLogName, SimBuilder builder)
		{
            // Unlike the SimDescription overload there is no occult check here; only an invalid
            // uniform returns early.
            if (!uniform.IsValid)
            {
                return source.Key;
            }

            bool ownsBuilder = (builder == null);
            if (builder == null)
            {
				builder = new SimBuilder();
			}
			builder.UseCompression = true;

			// Set up outfit
			SetOutfit(builder, source, null);

			// Set up uniform
			SetOutfit(builder, uniform, simDesc, uniformComponentMask);

			// simDesc's FullName is read for the cache name, so this path needs a non-null
			// simDesc.
			ResourceKey key = builder.CacheOutfit("ApplyUniformToOutfit_" + uniformLogName + "_" + simDesc.FullName);
			if (ownsBuilder)
			{
				builder.Dispose();
			}

			return key;
		}

		/// <summary>
		/// Applies a uniform to an outfit, modifying the uniforms parts as needed to fit the outfit.
		/// </summary>
		/// <param name="source">Source outfit being modified.</param>
		/// <param name="uniform">Uniform to apply to the outfit.</param>
		/// <param name="simDescription">SimDescription of the Sim wearing the uniform.</param>
		/// <param name="uniformLogName">Name that occurs on the uniforms key in the cache.</param>
		/// <param name="resultOutfit">The resulting outfit.</param>
		/// <param name="builder">the sim builder</param>
		/// <returns>True if the method successfully modified the outfit according to the uniform.</returns>
		/// <remarks>This method will erase any existing outfit parts that occur in the uniform.</remarks>
		public static bool TryApplyUniformToOutfit(SimOutfit source, SimOutfit uniform, SimDescriptionCore simDescription, string uniformLogName, out SimOutfit resultOutfit, SimBuilder builder)
		{
			// No occult check happens on this path; the result is valid whenever the built key
			// resolves to a valid outfit.
			ResourceKey key = ApplyUniformToOutfit(source, uniform, simDescription, uniformLogName, builder);
			return TryGenerateSimOutfit(key, out resultOutfit);
		}

        /// <summary>
        /// Try to generate the resulting outfit by key.
        /// </summary>
        /// <param name="key">the key you wananted to generate the outfit.</param>
        /// <param name="outfit">the outfit that generated.</param>
        /// <returns>if have generated return true otherwise return false.</returns>
        public static bool TryGenerateSimOutfit(ResourceKey key, out SimOutfit outfit)
		{
			// The out outfit is always assigned, even when invalid, so callers must check the
			// return value before using it.
			outfit = new SimOutfit(key);
			return outfit.IsValid;
		}

        /// <summary>
        /// Try to generate the resulting outfit by outfit name and product version.
        /// </summary>
        /// <param name="outfitName">the name of the outfit you wanted to generate.</param>
        /// <param name="productVersion">the product version that used by the outfit.</param>
        /// <param name="outfit">the resulting outfit</param>
        /// <returns>if have generate the outfit return true otherwise return false.</returns>
        /// <remarks><BR> the next example show you how to use this method.
        /// 	<para> <BR> SimOutfit outfit = null;
        /// 		<BR> bool result = OutfitUtils.TryGenerateSimOutfit("elfRobeFairy", ProductVersion.EP5, out outfit);
        /// 		<para> <BR> if (result == true) {
        /// 			<BR>	// generate successfully, do something with outfit.
        /// 		<BR>} else {
        /// 			<BR>	// something wrong to generate, and you must not use the outfit here
        /// 	<BR> 	}
        /// 	</para>
        /// </para>
        /// </remarks>
        public static bool TryGenerateSimOutfit(string outfitName, ProductVersion productVersion, out SimOutfit outfit)
		{
			outfit = null;
			
			// the group id of the outfit key follows from the product version
			uint groupId = ResourceUtils.ProductVersionToGroupId(productVersion);

			ResourceKey key = ResourceKey.CreateOutfitKey(outfitName, groupId);

			bool result = TryGenerateSimOutfit(key, out outfit);
            return result;
		}
	
		/// <summary>
		/// Same key construction as TryGenerateSimOutfit(string, ...), without loading the outfit.
		/// </summary>
		public static ResourceKey GenerateSimOutfitKey(string outfitName, ProductVersion productVersion)
		{
			uint groupId = ResourceUtils.ProductVersionToGroupId(productVersion);
			return ResourceKey.CreateOutfitKey(outfitName, groupId);
		}

		/// <summary>
		/// Applies the uniform at key to the sim's first outfit in outfitToApplyUniformTo, falling
		/// back to the first Everyday outfit. Returns null when the uniform is invalid or the apply
		/// fails; with addOutfit the result is also stored under category.
		/// </summary>
		public static SimOutfit CreateOutfitForSim(SimDescription sim, ResourceKey key, OutfitCategories category, OutfitCategories outfitToApplyUniformTo, bool addOutfit)
		{
			SimOutfit baseOutfit = sim.GetOutfit(outfitToApplyUniformTo, 0);

			// If we don't have any outfit in the category, grab the first normal outfit
			if (baseOutfit == null)
			{
				baseOutfit = sim.GetOutfit(OutfitCategories.Everyday, 0);
			}

			SimOutfit uniform = new SimOutfit(key);
			if (uniform.IsValid)
			{
				SimOutfit result;
				if (TryApplyUniformToOutfit(baseOutfit, uniform, sim, "CreateOutfitForSim", out result))
				{
					if (addOutfit)
					{
						sim.AddOutfit(result, category, false);
					}

					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// Uses the sim's Everyday outfit as the base for the uniform.
		/// </summary>
		public static SimOutfit CreateOutfitForSim(SimDescription sim, ResourceKey key, OutfitCategories category, bool addOutfit)
		{
			return CreateOutfitForSim(sim, key, category, OutfitCategories.Everyday, addOutfit);
		}

		public static void ValidateParsedSimUniforms()
		{
		}

		#region Metadata
		/// <summary>
		/// Collects color info per body type from an outfit's part presets. Each listed body type
		/// yields at most one entry, taken from the first of its parts whose preset yields fabrics;
		/// later parts of a type already stored are skipped.
		/// </summary>
		public static Dictionary<CASP.BodyTypes, ColorInfo> ExtractPatterns(SimOutfit outfit)
		{
			Dictionary<CASP.BodyTypes, ColorInfo> colorInfos = new Dictionary<CASP.BodyTypes, ColorInfo>();

			foreach (CASP.CASPart part in outfit.Parts)
			{
				CASP.BodyTypes type = part.BodyType;
				if (!colorInfos.ContainsKey(type) && 
					Array.IndexOf(sExtractPatternsParts, type) != -1)
				{
					Dictionary<string, Complate> complateLookup = new Dictionary<string, Complate>();
					// The outfit's own preset wins; the part data's default preset is the
					// fallback, and a part with neither is skipped.
					string patternXML = outfit.GetPartPreset(part.Key);
					if (patternXML == null || patternXML == string.Empty)
					{
						patternXML = CASUtils.PartDataGetMedatorPreset(part.Key);
						if (patternXML == null || patternXML == string.Empty) continue;
					}

					// ProcessPreset fills complateLookup and returns the top complate's name; an
					// empty name means nothing usable was parsed.
					string descName = Complate.ProcessPreset(patternXML, complateLookup);
					if (descName != null && descName != string.Empty)
					{
						ColorInfo colorInfo = ColorInfo.ExtractColorInfo(complateLookup);
						if (colorInfo != null && colorInfo.Fabrics.Length > 0)
						{
							colorInfos[type] = colorInfo;
						}
					}
				}
			}

			return colorInfos;
		}

		/// <summary>
		/// Single-part version of the loop above; returns null when there is no preset, no parsed
		/// name or no fabrics.
		/// </summary>
		public static ColorInfo ExtractPatterns(SimOutfit outfit, ResourceKey partKey)
		{
			Dictionary<string, Complate> complateLookup = new Dictionary<string, Complate>();
			string patternXML = outfit.GetPartPreset(partKey);
			if (patternXML == null || patternXML == string.Empty)
			{
				patternXML = CASUtils.PartDataGetMedatorPreset(partKey);
				if (patternXML == null || patternXML == string.Empty) return null;
			}

			string descName = Complate.ProcessPreset(patternXML, complateLookup);
			if (descName != null && descName != string.Empty)
			{
				ColorInfo colorInfo = ColorInfo.ExtractColorInfo(complateLookup);
				if (colorInfo != null && colorInfo.Fabrics.Length > 0)
				{
					return colorInfo;
				}
			}

			return null;
		}
		#endregion

		#region Builder -> Outfit

		/// <summary>
		/// Caches the builder's current state as an outfit, wraps the key in a SimOutfit and calls
		/// Uncache on that outfit before returning it.
		/// </summary>
		public static SimOutfit GetCurrentOutfit(SimBuilder builder)
		{
			Sims3.SimIFace.ResourceKey key = builder.CacheOutfit("SimBuilder_GetCurrentOutfit");
			Sims3.SimIFace.CAS.SimOutfit outfit = new Sims3.SimIFace.CAS.SimOutfit(key);
			outfit.Uncache();
			return outfit;
		}
		#endregion

		#region Declutter part body and matching sim
		/// <summary>
		/// Inclusive matching: the part only has to share one bit with categories.
		/// </summary>
		public static bool PartMatchesSim(SimBuilder builder, uint categories, CASP.CASPart part)
		{
			return PartMatchesSim(builder, categories, part, true);
		}

		/// <summary>
		/// Check whether this builder's species matches the part's species.
		/// </summary>
		/// <param name="builderSpecies">The specific species that this builder is using.</param>
		/// <param name="partSpecies">The species that this part says it can be used by.</param>
		/// <returns>True if the part can be used by the builder.</returns>
		private static bool PartMatchesSpecies(CASAgeGenderFlags builderSpecies, CASAgeGenderFlags partSpecies) {

  		// A raccoon builder may use cat parts, but not the reverse; any other pair must be equal.
  		if (builderSpecies == partSpecies) { return true; }

			if (builderSpecies == CASAgeGenderFlags.Raccoon
				&& partSpecies == CASAgeGenderFlags.Cat) { return true; }

			return false;
		}
		
		/// <summary>
		/// Tests in order: age, gender, the dog tongue shortcut, category adjustment, species
		/// (human builders never match pelt layers), then category bits; the first failed test
		/// returns false.
		/// </summary>
		public static bool PartMatchesSim(SimBuilder builder, uint categories, CASP.CASPart part, bool inclusive)
		{
			CASAgeGenderFlags partSpecies = part.Species;
			CASAgeGenderFlags builderSpecies = builder.Species;

			// Every bit of builder.Age must be in the part; e.g. an Adult builder fails a part
			// flagged only for Teen|YoungAdult.
			if( (builder.Age & part.AgeGenderSpecies) != builder.Age )
				return false;

			if( (builder.Gender & part.AgeGenderSpecies) != builder.Gender )
				return false;

			// A dog or little dog tongue fits either dog builder and returns true here, skipping
			// the species and category tests.
			if (part.BodyType == CASP.BodyTypes.Tongue)
			{
				if (partSpecies == CASAgeGenderFlags.LittleDog || partSpecies == CASAgeGenderFlags.Dog)
				{
					if (builderSpecies == CASAgeGenderFlags.Dog || builderSpecies == CASAgeGenderFlags.LittleDog)
					{
						return true;
					}
				}
			}
			
			// The condition below holds when categories has bit 0x00040000 but not bit 0x00000002
			// and the part's low 20 category bits are not exactly 0x00040000. Only this call's
			// copy of categories changes.
			const uint excludedFromSimMask = 0x00040000;
			//check if the excluded from Mask flag is set 
			if( (categories & excludedFromSimMask) != 0 && (categories & 0x00000002) == 0 && (part.CategoryFlags & 0x000FFFFF) != excludedFromSimMask )
			{
				//do not declutter if the part belongs to these body types
				switch (part.BodyType)
				{
				case CASP.BodyTypes.FullBody:
				case CASP.BodyTypes.UpperBody:
				case CASP.BodyTypes.LowerBody:
				case CASP.BodyTypes.Shoes:
					break;
				default:
					//if this is not a clothing part declutter it.
					if (!inclusive)
						categories &= (~excludedFromSimMask);
					// For non-clothing parts bit 0x00000002 is added, and in exclusive mode
					// 0x00040000 is removed, so such parts are judged against the adjusted set;
					// clothing body types keep categories as given.
					categories |= 0x00000002;
					break;
				}
			}

			//for pelts all species can mix
			if ( part.BodyType == CASP.BodyTypes.PeltLayer)
			{
				//no category pelts
				if( builderSpecies == CASAgeGenderFlags.Human )
					return false;
				
				//do not mix species pelts
				//let the category flag(cat, dog coat) handle that
				if( part.PeltRegion != 0 &&
					builderSpecies != partSpecies)
				{
					//coat could switch between dog and little dog
					if (builderSpecies == CASAgeGenderFlags.LittleDog || builderSpecies == CASAgeGenderFlags.Dog)
					{
						// Pelts bound to a region and made for another species: dog builders
						// accept only dog or little dog pelts, raccoons accept cat pelts, and
						// every other species is refused. Pelts with region 0 skip this test.
						if (partSpecies != CASAgeGenderFlags.LittleDog && partSpecies != CASAgeGenderFlags.Dog)
						{
							return false;
						}
					}
					//a raccoon can use the cat's parts
					else if (builderSpecies == CASAgeGenderFlags.Raccoon)
					{
						if (partSpecies != CASAgeGenderFlags.Cat)
						{
							return false;
						}
					}
					//For any other species
					else
					{
						return false;
					}
				}
			}
			else if (!PartMatchesSpecies(builderSpecies, partSpecies)) { return false; }

			// Example with categories 0x5: inclusive mode accepts a part with flags 0x4 because
			// one bit overlaps; exclusive mode rejects it because bit 0x1 is missing.
			if( inclusive ) 
			{//Added* for mannequin filter logic*
					if ((part.CategoryFlags & categories) == 0) 
					{ return false; }
			}
			else 
			{ 
				// Added* for core categories (Top + Bottom, Shoes, and Full Body)
				if ((part.CategoryFlags & categories) != categories) 
			{ return false; }
			}

			return true;
		}
		#endregion

		#region Parts builder
		/// <summary>
		/// Pass-through to SimBuilder.SetPartCompositor; isSpecular picks the diffuse or specular
		/// slot for the texture named varName.
		/// </summary>
		public static void SetPartCompositor(SimBuilder builder, CASP.CASPart part, CASP.CASPartFlags partFlags, bool isSpecular, string varName, byte[] data)
		{
			builder.SetPartCompositor(part, partFlags, isSpecular, varName, data);
		}

		/// <summary>
		/// Processes the complate, then exports every texture compositor whose lower-cased name
		/// contains "diffuse" or "specular" and hands the bytes to the builder under that name.
		/// Names containing neither are ignored, and a name containing both is treated as diffuse.
		/// </summary>
		public static void BuildPartCompositors(SimBuilder builder, CASP.CASPart part, Complate objectComplate)
		{
			objectComplate.Process();

			// The hashtable is a key=string/value=TextureCompositor
			Hashtable compositorTextures = objectComplate.CreateTextureCompositors(0);
			foreach (DictionaryEntry de in compositorTextures)
			
			{
				// Lower-casing makes the substring tests case-insensitive; the lower-cased name is
				// also what the builder receives.
				string keyName = (de.Key as string).ToLower();

				if (keyName.Contains("diffuse"))
				{
					TextureCompositor compositor = de.Value as TextureCompositor;

					byte[] diffuse = compositor.ExportData(null, null, null);
					SetPartCompositor(builder, part, (CASPartFlags)compositor.PartType, false, keyName, diffuse);
				}
				else if (keyName.Contains("specular"))
				{
					TextureCompositor compositor = de.Value as TextureCompositor;

					byte[] specular = compositor.ExportData(null, null, null);
					SetPartCompositor(builder, part, (CASPartFlags)compositor.PartType, true, keyName, specular);
				}
			}
		}

		/// <summary>
		/// Pass-through; RegisterPatternKeys calls it for every DrawFabric step.
		/// </summary>
		public static ResourceKey GetPatternKey(SimBuilder builder, CASP.CASPart part, string varName)
		{
			return builder.GetPatternKey(part, varName);
		}

		/// <summary>
		/// Walks the parts, destinations and steps of the complate and, for each DrawFabric step,
		/// asks the builder for the key of its pattern and stores it as the step's "patternkey"
		/// attribute, overwriting any earlier value.
		/// </summary>
		public static void RegisterPatternKeys(SimBuilder builder, CASP.CASPart part, Complate topComplate)
		{
			const string kDaeFileNameTag = "($daeFileName)";

			foreach (Complate.TexturePart texturePart in topComplate.Parts)
			{
				foreach (Complate.TextureDestination destination in texturePart.Destinations)
				{
					foreach (Complate.TextureStep step in destination.Steps)
					{
						if (step[Complate.kTypeAttribute] == "DrawFabric")
						{
							// Register DrawFabric patterns with the builder
							string patternName = step["pattern"];

							// remove the variable tag we sometimes see at the beginning of requested pattern names
							if (patternName.StartsWith(kDaeFileNameTag))
							{
								// Example: "($daeFileName)Stripes" is looked up as "Stripes".
								patternName = patternName.Remove(0, kDaeFileNameTag.Length);
							}

							// pass the variable prefix - since complates store only the modified part name in the step
							ResourceKey key = GetPatternKey(builder, part, patternName);
							step["patternkey"] = key.ToString();
						}
					}
				}
			}

		}

		public static void ApplyComplateToPart(SimBuilder builder, CASP.CASPart part, Complate topComplate, Dictionary<string, Complate> complateLookup)
		{
			// Stores an empty preset string alongside the complate data.
			ApplyComplateToPart(builder, part, topComplate, complateLookup, string.Empty);
		}

		/// <summary>
		/// Order: pattern keys are registered, each pattern variable found in the lookup gets its
		/// own diffuse compositor, the top complate's compositors are built, and finally the preset
		/// is stored on the builder. Pattern variables missing from the lookup or mapped to null
		/// are skipped.
		/// </summary>
		public static void ApplyComplateToPart(SimBuilder builder, CASP.CASPart part, Complate topComplate, Dictionary<string, Complate> complateLookup, string preset)
		{
			RegisterPatternKeys(builder, part, topComplate);

			foreach (Complate.Variable variable in topComplate.Variables)
			{
				if (variable.Type == Complate.Variable.Types.Pattern)
				{
					if (complateLookup.ContainsKey(variable.Name)) 
					{
						Complate pattern = complateLookup[variable.Name];
						if (pattern != null) 
						{
							// Combined pattern preset
							pattern.Process();
							TextureCompositor compositor = pattern.CreateTextureCompositor(null, null, 0);

							if (compositor != null) 
							{
								byte[] diffuse = compositor.ExportData(null, null, null);
								// Pattern compositors are stored with part flags 0, under the
								// variable's name.
								SetPartCompositor(builder, part, (CASP.CASPartFlags)0, false, variable.Name, diffuse);
							}
						}
					}
				}
			}

			// Combined part compositors
			BuildPartCompositors(builder, part, topComplate);

			// Save the preset
			builder.SetPartPreset(part.Key, new KeyValuePair<string, Dictionary<string, Complate>>(topComplate.Name, CloneComplateLookup(complateLookup)), preset);
		}

		/// <summary>
		/// Serializes a name/lookup pair back to a preset XML string. Returns empty when the lookup
		/// is null or lacks the complate named by the key; otherwise that complate writes itself,
		/// with the lookup, into a fresh "&lt;preset /&gt;" document, which
		/// Complate.ConvertPresetToResourceKeys then rewrites before it is returned as XML.
		/// </summary>
		public static string GetPresetStringFromPresetEntry(System.Collections.Generic.KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
		{
			Complate c = null;
			if (presetEntry.Value == null || !presetEntry.Value.TryGetValue(presetEntry.Key, out c))
			{
				return string.Empty;
			}

			XmlDocument preset = new XmlDocument();
			preset.LoadXml("<preset />");
			c.AddToPreset(preset, presetEntry.Value);
			Complate.ConvertPresetToResourceKeys(preset, null);
			string content = preset.OuterXml;
			return content;
		}

		/// <summary>
		/// Inverse of GetPresetStringFromPresetEntry. A null or empty string yields an empty name
		/// with a null lookup, which callers test through Value; otherwise the XML is parsed and
		/// ProcessPreset fills a new lookup and names the top complate. Malformed XML throws from
		/// LoadXml.
		/// </summary>
		public static KeyValuePair<string, Dictionary<string, Complate>> GetPresetEntryFromPresetString(string preset)
		{
			if (preset == null || preset.Equals(""))
			{
				return new KeyValuePair<string, Dictionary<string, Complate>>("", null);
			}

			Dictionary<string, Complate> complateLookup = new Dictionary<string, Complate>();
			XmlDocument presetDoc = new XmlDocument();
			presetDoc.LoadXml(preset);

			string topLevelComplateName = Complate.ProcessPreset(presetDoc, complateLookup);

			KeyValuePair<string, Dictionary<string, Complate>> presetEntry = new KeyValuePair<string, Dictionary<string, Complate>>(topLevelComplateName, complateLookup);

			return presetEntry;
		}

		#region delegates
		/// <summary>
		/// Registered on SimBuilder in the static constructor; the returned pair is boxed to
		/// object.
		/// </summary>
		public static object GetPresetEntryObjectFromPresetString(string preset)
		{
			return GetPresetEntryFromPresetString(preset);
		}

		public static string GetPresetStringFromPresetEntryObject(object presetEntryObject)
		{
			// The unboxing cast throws if the object is not exactly this pair type.
			return GetPresetStringFromPresetEntry((KeyValuePair<string, Dictionary<string, Complate>>)presetEntryObject);
		}
		#endregion

		/// <summary>
		/// Applies an already parsed preset pair; does nothing when the lookup lacks the top
		/// complate named by the key.
		/// </summary>
		public static void ApplyPresetEntryToPart(SimBuilder builder, CASP.CASPart part, KeyValuePair<string, Dictionary<string, Complate>> preset)
		{
			string s = preset.Key;
			Complate c;
			if(!preset.Value.TryGetValue(s, out c))
				return;

			ApplyComplateToPart(builder, part, c, preset.Value);
		}


		/// <summary>
		/// Null or empty presets are ignored, and the string is recorded as the part's preset only
		/// when CASUtils.ApplyPresetToPart reports success.
		/// </summary>
		public static void ApplyPresetStringToPart(SimBuilder builder, CASP.CASPart part, string preset)
		{
			if (preset == null || preset.Length == 0)
			{
				return;
			}

			// Try native preset first...
			if (CASUtils.ApplyPresetToPart(builder, part, preset))
			{
				builder.SetPartPreset(part.Key, null, preset);
			}
		}

		/// <returns>True if the part was added and default preset was applied, false if nothing was done.</returns>
		public static bool AddPartAndPreset(SimBuilder builder, CASP.CASPart part, bool randomizePreset)
		{
			// Returns false when the builder refuses the part.
			if (!builder.AddPart(part))
				return false;

			// Try Complate preset
			uint numPresets = CASUtils.PartDataNumPresets(part.Key);
			if (numPresets > 0)
			{
				// Without randomizing preset 0 is used; otherwise the index comes from
				// RandomUtil.GetInt(numPresets - 1), e.g. GetInt(2) for three presets.
				uint presetIndex = (uint)(randomizePreset ? RandomUtil.GetInt((int)numPresets - 1) : 0);

				ApplyPresetStringToPart(builder, part, CASUtils.PartDataGetPreset(part.Key, presetIndex));
				return true;
			}
			else
			{
				// With no presets the part stays added, yet false is returned.
				return false;
			}
		}

		/// <returns>True if the part was added and default preset was applied, false if something went wrong</returns>
		public static bool AddPartAndPreset(SimBuilder builder, CASP.CASPart part, uint presetIndex)
		{
			if (!builder.AddPart(part))
				return false;

			// An index out of range returns false, but the part has already been added by then.
			if (presetIndex >= CASUtils.PartDataNumPresets(part.Key))
				return false;

			string preset = CASUtils.PartDataGetPreset(part.Key, presetIndex);

			ApplyPresetStringToPart(builder, part, preset);
			return true;
		}
		#endregion

		/// <summary>
		/// Builds a new dictionary in which every key and complate is copied through Clone, so
		/// ApplyComplateToPart stores a lookup separate from the caller's dictionary.
		/// </summary>
		public static Dictionary<string, Complate> CloneComplateLookup(Dictionary<string, Complate> lookup)
		{
			Dictionary<string, Complate> newLookup = new Dictionary<string, Complate>();

			foreach (KeyValuePair<string, Complate> entry in lookup)
			{
				newLookup.Add(entry.Key.Clone() as string, entry.Value.Clone() as Complate);
			}

			return newLookup;
		}
		#endregion

		/// <summary>
		/// Bit n of the component mask selects body type n; e.g. a body type with value 5 tests 1UL
		/// &lt;&lt; 5 = 0x20, and ulong.MaxValue selects every body type. SetOutfit reads bits 60
		/// to 63 for blends, morphs, skin tone and hair color.
		/// </summary>
		static private bool AppliesToBodyType(ulong uniformComponents, CASP.BodyTypes bodyType)
		{
			return (0 != (uniformComponents & (1UL << ((int)bodyType))));
		}

		/// <summary>
		/// Each channel is 0.25 plus RandomUtil.GetFloat(0.5f).
		/// </summary>
		public static Vector3 GetRandomColor()
		{
			float x = RandomUtil.GetFloat(0.5f) + 0.25f;
			float y = RandomUtil.GetFloat(0.5f) + 0.25f;
			float z = RandomUtil.GetFloat(0.5f) + 0.25f;
			return new Vector3(x, y, z);
		}

		/// <summary>
		/// Formats a color as "x,y,z,1.0" with alpha fixed at 1.0; e.g. (0.5, 0.25, 1) gives
		/// "0.5,0.25,1,1.0". The numbers use StringBuilder's default float formatting.
		/// </summary>
		static public string VectorToColorVarValue(Vector3 color)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(color.x);
			sb.Append(",");
			sb.Append(color.y);
			sb.Append(",");
			sb.Append(color.z);
			sb.Append(",1.0");
			return sb.ToString();
		}

		/// <summary>
		/// Hue and value come from RandomGen.NextDouble and saturation from 0.25 plus
		/// RandomUtil.GetFloat(.25f); ColorWheelSelector builds analogous colors from them, and its
		/// array is what is returned.
		/// </summary>
		public static Vector3[] RandomizeColors()
		{
			Vector3[] triadic = new Vector3[5];

			float hue = (float)RandomGen.NextDouble();
			float value = (float)RandomGen.NextDouble();
			float saturation = 0.25f + RandomUtil.GetFloat(.25f);

			Vector2[] points = null;
			triadic = ColorWheelSelector.GetAnalogousColors(hue, saturation, value, ref points);
			return triadic;
		}

		/// <summary>
		/// Loads the named pattern XML into a processed Complate, setting assetRoot to "X:" before
		/// parsing. A missing document yields an empty, unparsed Complate rather than null.
		/// </summary>
		public static Complate GetComplateByName(string patternName)
		{
			Complate c = new Complate();
			XmlDocument doc = Simulator.LoadXML(patternName);
			if (doc == null)
				return c;

			c["assetRoot"] = "X:";
			c.Parse(doc);
			c.Process();

			return c;
		}

		/// <summary>
		/// Randomizes the design currently on a part: the top complate's color, float and pattern
		/// variables get new values, then everything is reprocessed. The returned entry is the
		/// builder's design entry with its lookup changed in place; if the lookup lacks the top
		/// complate, the entry comes back untouched.
		/// </summary>
		public static System.Collections.Generic.KeyValuePair<string, Dictionary<string, Complate>> GetRandomDesign(SimBuilder builder, CASP.CASPart part)
		{
			Complate randomLink = null;
			System.Collections.Generic.KeyValuePair<string, Dictionary<string, Complate>> presetEntry =
				(KeyValuePair<string, Dictionary<string, Complate>>)builder.GetDesignPresetEntry(part);
			
			Complate topComplate;
			if(!presetEntry.Value.TryGetValue(presetEntry.Key, out topComplate))
				return presetEntry;
			
			// Pattern keys are registered before any variable changes, as in ApplyComplateToPart.
			RegisterPatternKeys(builder, part, topComplate);

			Vector3[] triadicColors = RandomizeColors();

			int colIndex = 0;
			foreach (Complate.Variable variable in topComplate.Variables)
			{
				if (variable.Type == Complate.Variable.Types.Color)
				{
                    // Color variables take the analogous colors in order of appearance, one per
                    // variable.
                    variable.Value = VectorToColorVarValue(triadicColors[colIndex++]);
				}

				if (variable.Type == Complate.Variable.Types.Float)
				{
					// Float variables get a random value from RandomGen.NextDouble, formatted by
					// CASLogic.MakeRenderSafeFloatString.
					variable.Value = CASLogic.MakeRenderSafeFloatString((float)RandomGen.NextDouble());
				}
				else if (variable.Type == Complate.Variable.Types.Pattern)
				{
					// The enabled attribute names another top-level variable; the pattern is left
					// alone unless that variable parses as true.
					string enabled = variable[Complate.kEnabledAttribute];
					if (enabled != string.Empty)
					{
						enabled = topComplate[enabled];
						bool isTrue = false;
						if(!bool.TryParse(enabled, out isTrue))
							continue;
						
						if(!isTrue)
							continue;
					}
					
					bool isLinking = false;
					// Linked pattern variables share one random pattern: the first linked variable
					// picks it and later ones get clones of it.
					string linked = variable[Complate.kLinkedAttribute];
					if (linked != string.Empty)
					{
						linked = topComplate[linked];
						bool.TryParse(linked, out isLinking);
					}

					Complate p;
					if (isLinking && randomLink != null)
					{
						p = randomLink.Clone() as Complate;
					}
					else if (variable.Name == "Logo")
					{
						// The Logo pattern keeps its existing complate from the lookup and is only
						// reprocessed.
						p = presetEntry.Value[variable.Name];
		
						p.Process();
					}
					else
					{
						Vector3[] colors = RandomizeColors();
						int index = 0;
						// A random name from PatternNames is loaded, its name written into the
						// variable, and its own color variables filled from a fresh analogous set.
						p = GetComplateByName(PatternNames[RandomUtil.GetInt(PatternNames.Count-1)]);
                        variable.Value = p.Name;
						foreach (Complate.Variable subvar in p.Variables)
						{
							if (subvar.Type == Complate.Variable.Types.Color)
							{
								subvar.Value =VectorToColorVarValue(colors[index++]);
							}						
						}

						if (isLinking)
						{
							randomLink = p;
						}
					}

					// The chosen complate replaces the variable's entry in the lookup, which is
					// what later serialization reads.
					presetEntry.Value[variable.Name] = p;
					if (isLinking && randomLink == null)
					{
						randomLink = p;
					}

					p.Process();
				}
			}

			topComplate.Process();

			return presetEntry;
		}
		
		/// <summary>
		/// Applies the whole outfit, every component, and allows yielding.
		/// </summary>
		public static void SetOutfit(SimBuilder builder, SimOutfit outfit, SimDescriptionCore simDesc)
		{
			SetOutfit(builder, outfit, simDesc, ulong.MaxValue, true);
		}

        public static void SetOutfit(SimBuilder builder, SimOutfit outfit, SimDescriptionCore simDesc, bool allowYield)
        {
            SetOutfit(builder, outfit, simDesc, ulong.MaxValue, allowYield);
        }

		public static void SetOutfit(SimBuilder builder, SimOutfit outfit, SimDescriptionCore simDesc, ulong uniformComponentMask)
        {
            SetOutfit(builder, outfit, simDesc, uniformComponentMask, true);
        }

        /// <summary>
        /// Loads the outfit into the builder. With a full mask parts are simply added on top; with
        /// a partial mask, as uniforms use, conflicting parts are removed first and missing halves
        /// are filled at the end. Attributes follow component bits 60 to 63.
        /// </summary>
        public static void SetOutfit(SimBuilder builder, SimOutfit outfit, SimDescriptionCore simDesc, ulong uniformComponentMask, bool allowYield)
		{
			// The effective mask is what the outfit contains and the caller allows; e.g. a uniform
			// holding only shoes and hair yields only those bits.
			ulong componentMask = outfit.GetComponents() & uniformComponentMask;

            bool dressingPartsAdded = false;

            // Yielding needs both a context that can yield and the caller's permission.
            bool canYield = Simulator.CheckYieldingContext(false) && allowYield;

			foreach (CASP.CASPart part in outfit.Parts)
			{
                if (AppliesToBodyType(componentMask, part.BodyType))
				{
                    // Partial masks replace rather than stack: single-instance body types are
                    // cleared first, and tops or bottoms remove a full-body part and vice versa.
                    if (componentMask != ulong.MaxValue)
					{
                        if (!CASLogic.BodyTypeCanHaveMultiples(part.BodyType))
                        {
                            builder.RemoveParts(new CASP.BodyTypes[] { part.BodyType });
                        }

                        switch (part.BodyType)
                        {
                            case CASP.BodyTypes.UpperBody:
                            case CASP.BodyTypes.LowerBody:
                                builder.RemoveParts(new CASP.BodyTypes[] { CASP.BodyTypes.FullBody });
                                // Records that tops or bottoms came from the mask, so the other
                                // half can be filled at the end.
                                dressingPartsAdded = true;
                                break;

                            case CASP.BodyTypes.FullBody:
                                builder.RemoveParts(new CASP.BodyTypes[] { CASP.BodyTypes.UpperBody, CASP.BodyTypes.LowerBody });
                                break;
                        }
                    }

					builder.AddPart(part);
					// A null preset leaves the part with an empty preset string; a non-null one is
					// stored only when native application succeeds.
					string preset = outfit.GetPartPreset(part.Key);
					
					//apply parts preset
					if (preset != null)
					{
						if(CASUtils.ApplyPresetToPart(builder, part, preset))
							builder.SetPartPreset(part.Key, null, preset);
						
						//fix to Yield on slow loading outfit on collection authoring
						if (canYield) // This loop more likely to yield since this could be very long
							Simulator.Sleep(0);
					}
					else
					{
						builder.SetPartPreset(part.Key, null, string.Empty);
					}
					// When the mask does not take hair color from the outfit (bit 63 clear), the
					// sim's own colors are injected into hair-like parts instead.
					if ((long)(componentMask & (1UL << 63)) == 0)
					{
						AdjustPresetForHairColor(builder, part, simDesc);
					}
				}
			}

			// Attributes
			{
				// Age, gender and species come from the outfit when the builder lacks any of them
				// or when the full outfit is applied; a partial uniform keeps the builder's own.
				if (builder.Age == CASAgeGenderFlags.None ||
					builder.Gender == CASAgeGenderFlags.None ||
					builder.Species == CASAgeGenderFlags.None ||
					componentMask == ulong.MaxValue)
				{
					CASAgeGenderFlags ageGenderSpecies = outfit.AgeGenderSpecies;
					builder.Age = (CASAgeGenderFlags)(uint)(ageGenderSpecies & CASAgeGenderFlags.AgeMask);
					builder.Gender = (CASAgeGenderFlags)(uint)(ageGenderSpecies & CASAgeGenderFlags.GenderMask);
					builder.Species = (CASAgeGenderFlags)(uint)(ageGenderSpecies & CASAgeGenderFlags.SpeciesMask);
				}

				// Skin tone
				if ((long)(componentMask & (1UL << 62)) != 0)
				{
					// Bit 62 copies the skin tone and its index.
					builder.SkinTone = outfit.SkinToneKey;
					builder.SkinToneIndex = outfit.SkinToneIndex;
				}

				// Hair base color
				if ((long)(componentMask & (1UL << 63)) != 0)
				{
					// Bit 63 copies the outfit's base hair color and both halo colors.
					builder.HairBaseColor = outfit.HairBaseColor;
					builder.HairHaloLowColor = outfit.HairHaloLowColor;
					builder.HairHaloHighColor = outfit.HairHaloHighColor;
				}

				// Morph value
				if ((long)(componentMask & (1UL << 61)) != 0)
				{
					// Bit 61 copies the three morph weights and the secondary normal map weights.
					builder.MorphFat = outfit.MorphWeightA;
					builder.MorphFit = outfit.MorphWeightB;
					builder.MorphThin = outfit.MorphWeightC;

					builder.SetSecondaryNormalMapWeights(outfit.SecondaryNormalMapWeights);
				}

				// Blend preset
				if ((long)(componentMask & (1UL << 60)) != 0)
				{
					// Bit 60 replaces all facial blends with the outfit's.
					builder.ClearBlends();
					foreach (SimOutfit.BlendInfo blend in outfit.Blends)
					{
						// For any builder age other than Teen the teen height blend is set to 0,
						// so an outfit saved on a teen does not carry teen height to another age.
						if (builder.Age != CASAgeGenderFlags.Teen)
						{
							if (blend.key == OutfitUtils.sTeenHeightModifierKey)
							{
								builder.SetFacialBlend(blend.key, 0);
								continue;
							}
						}

						builder.SetFacialBlend(blend.key, blend.amount);
					}
				}

				// Fix up
				if (componentMask != ulong.MaxValue)
				{
					if (dressingPartsAdded)
					{
						// Only after tops or bottoms came from a partial mask: e.g. a uniform with
						// only an upper body removes the full-body part, and this call then adds a
						// lower body.
						AddMissingParts(builder, OutfitCategories.Everyday | OutfitCategories.Random, simDesc);
					}
				}

				// Curl and fur settings are copied whatever the mask.
				builder.NumCurls = outfit.NumCurls;

				builder.CurlPixelRadius = outfit.CurlPixelRadius;

				builder.FurMap = outfit.FurMap;
			}
		}
		
		/// <summary>
		/// Keeps the part when it matches the sim in exclusive mode, with every category bit.
		/// Otherwise faces are rebuilt from age and gender, a locale part for the home world is
		/// preferred, and CASUtils searches by the part's naked key as a last resort.
		/// </summary>
		private static CASP.CASPart FindReplacementPartForCategory(SimBuilder builder, OutfitCategories category, CASP.CASPart previousPart, SimDescriptionCore simDesc)
		{			
			// first look for a part in the selected category that may be present in the outfit
			if (PartMatchesSim(builder, (uint)category, previousPart, false))
			{
				// original is from my category and matches the sim - same outfit - don't change it
				return previousPart;
			}
			if (previousPart.BodyType == CASP.BodyTypes.Face) return GetFacePart(builder);

			// Without a description, world -1 is passed to LocaleConstraints.
			WorldName homeWorld = simDesc == null ? (WorldName)(-1) : simDesc.HomeWorld;
			
			ResourceKey nakedKey = previousPart.NakedKey;
			// Only hair looks up its naked key with a fallback to its own key; other body types
			// pass NakedKey as it is.
			if (previousPart.BodyType == CASP.BodyTypes.Hair)
			{
				nakedKey = GetNakedKey(previousPart);
			}
																			
			CASP.CASPart cpart = new CASP.CASPart();

			if (LocaleConstraints.GetCASPart(ref cpart, homeWorld,
                builder.Age, builder.Gender, category, previousPart.BodyType))
			{
				return cpart;
			}
			else
			{
                return CASUtils.FindReplacementPartForCategory(nakedKey,
                    (uint)builder.Age | (uint)builder.Gender | (uint)builder.Species, (uint)category, (uint)previousPart.BodyType);
			}
							
		}

		/// <summary>
		/// An inclusive match keeps the part. Otherwise faces are rebuilt, a locale part is tried,
		/// and then a random cached part for the builder's age, gender and species in category plus
		/// Random. With no candidates the default part comes back, which callers drop without
		/// replacement.
		/// </summary>
		public static CASP.CASPart FindReplacementPartForGender(SimBuilder builder, OutfitCategories category, CASP.CASPart previousPart, SimDescriptionCore simDesc)
		{			
			// first look for a part in the selected category that may be present in the outfit
			if (PartMatchesSim(builder, (uint)category, previousPart))
			{
				// original is from my category and matches the sim - same outfit - don't change it
				return previousPart;
			}
			if (previousPart.BodyType == CASP.BodyTypes.Face) return GetFacePart(builder);
																			
			CASP.CASPart cpart = new CASP.CASPart();

			WorldName homeWorld = simDesc == null ? (WorldName)(-1) : simDesc.HomeWorld;
			
			// check that our constrained locale list does not have a suitable part!
			if (!LocaleConstraints.GetCASPart(ref cpart, homeWorld,
				builder.Age, builder.Gender, category, previousPart.BodyType))
			{
				CASP.CASPart[] parts = GetCachedParts(builder.Age | builder.Gender | builder.Species, 
				                                      previousPart.BodyType, 
				                                      (uint)category | (uint)OutfitCategories.Random);

				if (parts.Length > 0)
				{
					cpart = parts[RandomUtil.GetInt(parts.Length-1)];
				}
			}
					
			return cpart;
		}
	
		/// <summary>
		/// Scans every outfit of every category and returns true at the first part of the given
		/// body type.
		/// </summary>
		static public bool HasPart(Sim sim, CASP.BodyTypes type)
		{
			foreach(ArrayList outfitList in sim.SimDescription.Outfits.Values)
			{
				for (int i = 0; i < outfitList.Count; i++)
				{
					SimOutfit outfit = outfitList[i] as SimOutfit;

					foreach (CASP.CASPart part in outfit.Parts)
					{
						if (part.BodyType == type)
						{
							return true;
						}
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// Checks every outfit except the special outfits for a body hair part.
		/// </summary>
		/// <param name="sim"></param>
		/// <returns></returns>
		static public bool HasBodyHair(Sim sim)
		{
			// The SpecialOutfit list is skipped by reference, so its outfits never count; every
			// other category is searched for a part IsBodyHairPart accepts.
			ArrayList currentOutfits = sim.SimDescription.Outfits[OutfitCategories.SpecialOutfit] as ArrayList;
			foreach(ArrayList outfitList in sim.SimDescription.Outfits.Values)
			{
				if(currentOutfits != outfitList)
				{
					for (int i = 0; i < outfitList.Count; i++)
					{
						SimOutfit outfit = outfitList[i] as SimOutfit;

						foreach (CASP.CASPart part in outfit.Parts)
						{
							if (IsBodyHairPart(part))
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// True when the part's body type is listed in Sim.kHairBodyTypes.
		/// </summary>
		static public bool IsBodyHairPart(CASP.CASPart part)
		{
			bool returnValue = false;
			foreach(CASP.BodyTypes hairType in Sims3.Gameplay.Actors.Sim.kHairBodyTypes)
			{
				if (part.BodyType == hairType)
				{
					returnValue = true;
					break;
				}
			}
			return returnValue;
		}
		
		
		
		/// <summary>
		/// Tests whether ancestor lies on descendant's parent chain. A descendant with category bit
		/// 0x01000000 cannot descend from a part lacking it. The walk follows ParentKey only while
		/// each parent's Age is lower than its child's and stops once it reaches an age at or below
		/// the ancestor's, so it always ends.
		/// </summary>
		public static bool IsAncestorPart(CASP.CASPart ancestor, CASP.CASPart descendant)
		{
			if( (descendant.CategoryFlags & 0x01000000) != 0 &&
				(ancestor.CategoryFlags & 0x01000000) == 0 )
				return false;

			CASP.CASPart part = descendant;
			for(;;)
			{						
				ResourceKey parentKey = part.ParentKey;
				if (parentKey == ResourceKey.kInvalidResourceKey) break;
				// Found: the current part's parent is the ancestor itself.
				if (parentKey == ancestor.Key) return true;
			
				CASP.CASPart parent = new CASP.CASPart(parentKey);
				if (parent.Age >= part.Age) break;
				part = parent;
				if (part.Age <= ancestor.Age) break;
			}
			
			return false;			
		}
        /// <summary>
        /// A bot part has to come from the EP11 group and carry category bit 0x00080000; the same
        /// bit in another group does not count.
        /// </summary>
        public static bool IsBotPart(CASP.CASPart part)
        {
            bool isBot = false;
            if (part.Key.GroupId == ResourceUtils.ProductVersionToGroupId(ProductVersion.EP11))
            {
                isBot = ((part.CategoryFlags & 0x00080000) != 0);
            }
            return isBot;
        }

        /// <summary>
        /// Horses: horns get the fixed adult horn, and every other part goes through
        /// FindReplacementHairPart. Other pets: ears and tails come from GeneticsPet, and any other
        /// body type gets the default part, which callers drop.
        /// </summary>
        private static CASP.CASPart FindReplacementPartForAgePet(SimBuilder builder, OutfitCategories category, CASP.CASPart previousPart, ResourceKey nakedKey, SimDescriptionCore simDesc)
		{
		 	// first look for a part in the selected category that may be present in the outfit
			if (PartMatchesSim(builder, (uint)category, previousPart))
			{
				// original is from my category and matches the sim - same outfit - don't change it
				return previousPart;
			}

            if (builder.Species == CASAgeGenderFlags.Horse)
            {
                // if a replacement valid part does not exist, make one
                if (previousPart.BodyType == CASP.BodyTypes.Horns)
                {
                    return FindReplacementPetHorn();
                }
                else
                {
                    return FindReplacementHairPart(builder, category, previousPart, nakedKey, simDesc);
                }
            }
            else
            {
			    switch (previousPart.BodyType)
			    {
				    case CASP.BodyTypes.PetEars:
					    return GeneticsPet.GetAgeAppropriateEars(builder, previousPart);
					
				    case CASP.BodyTypes.Tail:
					    return GeneticsPet.GetAgeAppropriateTail(builder, previousPart);
			    }
			
			    return new CASP.CASPart();
			}
		}

        /// <summary>
        /// Looks for an age-appropriate descendant of previousPart among cached parts for the
        /// builder's age, gender and species. A valid nakedKey admits only parts with the same
        /// naked key; an invalid one admits any. A random descendant is returned, or the default
        /// part when none exists.
        /// </summary>
        private static CASP.CASPart FindReplacementHairPart(SimBuilder builder, OutfitCategories category, CASP.CASPart previousPart, ResourceKey nakedKey, SimDescriptionCore simDesc)
        {
            CASP.CASPart cpart = new CASP.CASPart();

            // need to check isBot flag, some of bot's parts can be recognized as hair parts (or may be something else)
            List<CASP.CASPart> ancestors = new List<CASP.CASPart>();
            uint categories = (uint)category;
            bool isBot = ((previousPart.CategoryFlags & 0x00080000) != 0 ? true : false);
            bool bodyTypeIsNotHair = (Array.IndexOf(OutfitUtils.sBodyTypesThatCountAsHair, previousPart.BodyType) < 0 ? true : false);
            bodyTypeIsNotHair &= !isBot;
            // Non-hair, non-bot body types also require the Random category bit, which narrows the
            // search because every requested bit has to be set.
            if (bodyTypeIsNotHair)
            {
                categories |= (uint)OutfitCategories.Random;
            }
			CASP.CASPart[] parts = GetCachedParts(builder.Age | builder.Gender | builder.Species, 
				previousPart.BodyType, 
				categories);
			List<CASP.CASPart> replacements = new List<CASP.CASPart>();
			foreach(CASP.CASPart part in parts)
			{
				if (nakedKey == ResourceKey.kInvalidResourceKey || GetNakedKey(part) == nakedKey)
				{    
					replacements.Add(part);
				}						
			}
			
			foreach(CASP.CASPart part in replacements)
			{
				// Keeps only candidates that descend from previousPart through the parent chain.
				if (IsAncestorPart(previousPart, part))
				{
					ancestors.Add(part);
				}
			}
			
			if (ancestors.Count > 0)
			{
				cpart = ancestors[RandomUtil.GetInt(ancestors.Count-1)];  
			}

			return cpart;
        }

        /// <summary>
        /// Builds the adult horn key from OccultUnicorn.AdultHornHash in the EP5 group; the check
        /// on the key guards against an invalid one.
        /// </summary>
        private static CASP.CASPart FindReplacementPetHorn()
        {
            ResourceKey key = new ResourceKey(OccultUnicorn.AdultHornHash,
                0x034aeecb, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));

            if (key != ResourceKey.kInvalidResourceKey)
            {
                CASP.CASPart part = new CASP.CASPart(key);
                return part;
            }
            else
            {
                return new CASP.CASPart();
            }
        }
	
		/// <summary>
		/// Age replacement for humans. A matching part is kept and faces are rebuilt. A part that
		/// already covers the builder's age but failed matching yields the default part, so
		/// MakePartsAgeAppropriate removes it. A younger part looks for an aged-up descendant; an
		/// older part climbs its parents. The result is then checked against home-world locale
		/// rules.
		/// </summary>
		private static CASP.CASPart FindReplacementPartForAge(SimBuilder builder, OutfitCategories category, CASP.CASPart previousPart, ResourceKey nakedKey, SimDescriptionCore simDesc)
		{
		 	// first look for a part in the selected category that may be present in the outfit
			if (PartMatchesSim(builder, (uint)category, previousPart))
			{
				// original is from my category and matches the sim - same outfit - don't change it
				return previousPart;
			}

			if (previousPart.BodyType == CASP.BodyTypes.Face) return GetFacePart(builder);

			WorldName homeWorld = simDesc == null ? (WorldName)(-1) : simDesc.HomeWorld;

			CASP.CASPart cpart = new CASP.CASPart();

			if ((previousPart.AgeGenderSpecies & builder.Age) != 0)
			{
				return cpart;
			}

			// a younger part looks for an aged-up descendant
			if ((uint)(previousPart.AgeGenderSpecies & CASAgeGenderFlags.AgeMask) < (uint)builder.Age)
			{
				cpart = FindReplacementHairPart(builder, category, previousPart, nakedKey, simDesc);
			}
			else
			{
				if (previousPart.ParentKey == ResourceKey.kInvalidResourceKey)
				{
					return cpart;
				}

				// an older part walks up its parent chain for a part fitting this sim
				CASP.CASPart ancestor = new CASP.CASPart(previousPart.ParentKey);
				// Each ancestor must fit age, gender and species. If its categories miss,
				// FindReplacementPartForCategory is tried on it, and a valid result ends the walk.
				// The walk stops when a parent is not younger than its child.
				while(ancestor.Key != ResourceKey.kInvalidResourceKey)
				{
					if ((ancestor.AgeGenderSpecies & builder.Age) != 0 &&
						(ancestor.AgeGenderSpecies & builder.Gender) != 0 &&
						(ancestor.AgeGenderSpecies & builder.Species) != 0)
					{
						if ((ancestor.CategoryFlags & (uint)category) != 0)
						{
							cpart = ancestor;
							break;
						}
						else
						{
							ancestor = FindReplacementPartForCategory(builder, category, ancestor, simDesc);
							if (ancestor.Key != ResourceKey.kInvalidResourceKey)
							{
								cpart = ancestor;
								break;
							}
						}
					}

					CASP.CASPart parent = new CASP.CASPart(ancestor.ParentKey);
					if (parent.Age >= ancestor.Age) break;
					ancestor = parent;						
				}
			}
			
			// A result the locale forbids is swapped, through the ref parameter, for a locale part
			// of the same body type.
			if (!LocaleConstraints.ValidPartForLocale(cpart, homeWorld, builder.Age, builder.Gender, category))
			{
				LocaleConstraints.GetCASPart(ref cpart, homeWorld,
					builder.Age, builder.Gender, category, cpart.BodyType);
			}
						
			return cpart;
		}
		

		/// <summary>
		/// Builds the name age letter + species letter + "ears" + Up or Down and returns the part
		/// with that hashed key in the EP5 group. Example: a child little dog with up ears gives
		/// "clearsUp"; an adult dog with down ears gives "adearsDown".
		/// </summary>
		public static CASP.CASPart GetDogEarsPart(CASAgeGenderFlags ageGenderSpecies, bool up)
		{
			string prefixA = "d";
			string prefixB = "a";

			// Child
			if (CASAgeGenderFlags.Child == (ageGenderSpecies & CASAgeGenderFlags.AgeMask))
			{
				prefixB = "c";
			}

			// Little dog
			if (CASAgeGenderFlags.LittleDog == (ageGenderSpecies & CASAgeGenderFlags.SpeciesMask))
			{
				prefixA = "l";
			}

			string xmlName = prefixB + prefixA + "ears" + ((up) ? "Up" : "Down");

			ResourceKey partKey = new ResourceKey(ResourceUtils.HashString64(xmlName), 0x034aeecb, 
				ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));

			return new CASP.CASPart(partKey);
		}
		
		
		
		/// <summary>
		/// Tries the gendered face first (e.g. "afFace" for an adult female), then the unisex one
		/// ("auFace"); an instance id of 0 means not found, and the default part is returned when
		/// neither exists.
		/// </summary>
		private static CASP.CASPart GetFacePart( SimBuilder builder )
		{
			string name = GetAgePrefix(builder.Age) + GetGenderPrefix(builder.Gender) + @"Face";
			string uname = GetAgePrefix(builder.Age) + @"uFace";
			ResourceKey key = new ResourceKey(ResourceUtils.HashString64(name), 0x034aeecb, 0);
			ResourceKey ukey = new ResourceKey(ResourceUtils.HashString64(uname), 0x034aeecb, 0);
			
			CASP.CASPart part = new CASP.CASPart(key);
			if( part.Key.InstanceId != 0 )
				return part;
			
			part = new CASP.CASPart(ukey);
			if( part.Key.InstanceId != 0 )
				return part;

			return new CASP.CASPart();
		}
		
		/// <summary>
		/// Index 0 unless randomizing, in which case RandomUtil.GetInt(maxLength - 1) picks it.
		/// </summary>
		private static int GetPartIndex(int maxLength, bool randomizeParts)
		{
			int index = randomizeParts ? RandomUtil.GetInt( maxLength - 1) : 0;
			return index;
		}
		
		/// <summary>
		/// Without randomizing, the default thumbnail part is looked up for the category, then for
		/// Everyday, then for category 0, and the first found key wins. Otherwise an entry of
		/// partList is used, chosen by GetPartIndex.
		/// </summary>
		private static CASP.CASPart GetPart(CASP.CASPart[] partList, CASAgeGenderFlags ageGenderSpecies,
					OutfitCategories category, CASP.BodyTypes bodyType, bool randomize)
		{
			if (!randomize)
			{
				uint ageGender = (uint)ageGenderSpecies & (uint)(CASAgeGenderFlags.AgeMask | CASAgeGenderFlags.GenderMask);

				ResourceKey defaultKey = CASUtils.GetDefaultThumbnailCASPartKey( ageGender, (uint)category, (uint)bodyType);

				if( defaultKey.InstanceId == 0 )
				{
                    defaultKey = CASUtils.GetDefaultThumbnailCASPartKey(ageGender, (uint)OutfitCategories.Everyday, (uint)bodyType);
				}

				if( defaultKey.InstanceId == 0 )
				{
					defaultKey = CASUtils.GetDefaultThumbnailCASPartKey(ageGender, 0, (uint)bodyType);
				}

				if (defaultKey.InstanceId != 0)
				{
					CASP.CASPart part = new CASP.CASPart(defaultKey);
					return part;
				}
			}

			return partList[GetPartIndex(partList.Length, randomize)];
		}
	
		/// <summary>
		/// A locale part for the home world wins; otherwise CASUtils picks one. The 0x7F and 0x3000
		/// masks split ageGenderSpecies into the age and gender arguments that
		/// LocaleConstraints.GetCASPart takes.
		/// </summary>
		private static CASP.CASPart GetCASPart(uint ageGenderSpecies, 
			OutfitCategories category, CASP.BodyTypes bodyType, WorldName homeWorld, bool randomize)
		{
			CASP.CASPart retPart = new CASP.CASPart();
			if(LocaleConstraints.GetCASPart(ref retPart, homeWorld, 
				(CASAgeGenderFlags)(ageGenderSpecies & 0x7F), (CASAgeGenderFlags)(ageGenderSpecies & 0x3000),
				category, bodyType))
				return retPart;
			
			return CASUtils.GetCASPart(ageGenderSpecies, (uint)category, (uint)bodyType, randomize);
		}
	
		/// <summary>
		/// Locale hair is used only when it carries every requested category bit; otherwise its
		/// naked variant is returned. Without locale hair CASUtils picks one.
		/// </summary>
		private static CASP.CASPart GetHairCASPart(uint ageGenderSpecies, 
			OutfitCategories category, CASP.BodyTypes bodyType, WorldName homeWorld, bool randomize)
		{
			CASP.CASPart retPart = new CASP.CASPart();
			if(LocaleConstraints.GetHair(ref retPart, homeWorld, 
				(CASAgeGenderFlags)(ageGenderSpecies & 0x7F), (CASAgeGenderFlags)(ageGenderSpecies & 0x3000)))
			{
				if( ((uint)category & retPart.CategoryFlags) != (uint)category )
					return new CASP.CASPart(GetNakedKey(retPart));
				
				return retPart;
				
			}
			
			return CASUtils.GetCASPart(ageGenderSpecies, (uint)category, (uint)bodyType, randomize);
		}

		/// <summary>
		/// Randomized fill without alien parts.
		/// </summary>
		public static void AddMissingParts(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc)
		{
			AddMissingParts(builder, category, true, simDesc, false);
		}
		
		/// <summary>
		/// Chooses the filler: robots, recognized by occult type or by the first worn shoe being a
		/// bot part, take the bot path; humans the human path; everything else the pet path.
		/// </summary>
		public static void AddMissingParts(SimBuilder builder, OutfitCategories category, bool randomize, SimDescriptionCore simDesc, 
                                           bool isAlien)
		{
			List<CASP.CASPart> shoes = builder.GetWornParts( new CASP.BodyTypes[]{CASP.BodyTypes.Shoes} );
			bool isBot = (simDesc != null && simDesc.SupernaturalData != null && simDesc.SupernaturalData.OccultType == OccultTypes.Robot) ||
				         ((shoes.Count > 0 && OutfitUtils.IsBotPart(shoes[0])));
			if (isBot)
			{
				AddMissingPartsBots(builder, category, randomize, simDesc);
				return;
			}
			else if (builder.Species == CASAgeGenderFlags.Human)
			{
				AddMissingPartsHuman(builder, category, randomize, simDesc, isAlien);
				return;
			}
			AddMissingPartsPet(builder, category, randomize, simDesc);
		}
		
		/// <summary>
		/// Default body types a bot must wear: upper and lower body, hair and shoes.
		/// </summary>
		public static void AddMissingPartsBots(SimBuilder builder, OutfitCategories category, bool randomize, SimDescriptionCore simDesc)	
		{
			CASP.BodyTypes[] requiredParts = new CASP.BodyTypes[]
			{
				CASP.BodyTypes.UpperBody,
				CASP.BodyTypes.LowerBody,
				CASP.BodyTypes.Hair,
				CASP.BodyTypes.Shoes,
			};
			AddMissingPartsBots(builder, category, randomize, simDesc, requiredParts);
		}
		
		/// <summary>
		/// Bots wear no face or scalp, so those are removed first. Eye color is forced to the
		/// natural eye color part, and each required body type not worn is filled from parts with
		/// category 0x00080000, the same bit IsBotPart tests.
		/// </summary>
		public static void AddMissingPartsBots(SimBuilder builder, OutfitCategories category, bool randomize, SimDescriptionCore simDesc, 
			CASP.BodyTypes[] requiredParts)	
		{
			uint ageGenderSpecies = (uint)builder.Age | (uint)builder.Gender 
					| (uint)builder.Species;
						
			WorldName homeWorld = simDesc == null ? (WorldName)(-1) : simDesc.HomeWorld;
			
			builder.RemoveParts(new CASP.BodyTypes[] { CASP.BodyTypes.Face, CASP.BodyTypes.Scalp });
			
			// The natural eye color part is looked up by its hashed name; a TypeId of 0 means it
			// was not found and no eye color is added.
			CASP.CASPart naturalEyeColorPart = new CASP.CASPart(new ResourceKey((ResourceUtils.HashString64(@"amFaceEyeColor")),0x034aeecb,0));
			
			List<CASP.CASPart> existingParts = builder.GetWornParts(new CASP.BodyTypes[] {CASP.BodyTypes.EyeColor});
			if (existingParts.Count == 0)
			{
				if (naturalEyeColorPart.Key.TypeId != 0)
				{			
					uint index = 0;
					// A locale eye color preset index wins; otherwise the preset is random or the
					// default according to randomize.
					if(LocaleConstraints.GetEyeColor(ref index, homeWorld))
					{
						AddPartAndPreset(builder, naturalEyeColorPart, index);
					}
					else
						AddPartAndPreset(builder, naturalEyeColorPart, randomize);	
				}					
			}
			else 
			{
				// Any other eye color part is replaced by the natural one.
				if (existingParts[0].Key != naturalEyeColorPart.Key)
				{
					builder.RemoveParts(new CASP.BodyTypes[] { CASP.BodyTypes.EyeColor } );
				
					if (naturalEyeColorPart.Key.TypeId != 0)
					{			
						AddPartAndPreset(builder, naturalEyeColorPart, randomize);
					}
				}
			}

			if (requiredParts != null)
			{
				foreach(CASP.BodyTypes requiredPart in requiredParts)
				{
					existingParts = builder.GetWornParts( new CASP.BodyTypes[]{requiredPart} );
					if (existingParts.Count == 0)
					{
						CASP.CASPart part = CASUtils.GetCASPart(ageGenderSpecies,
																0x00080000,
																(uint)requiredPart,
																randomize);

						if (part.Key.TypeId != 0)
						{				
							// Bot parts always get a random preset, whatever randomize says.
							AddPartAndPreset(builder, part, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills gaps in a human outfit in a fixed order: face, scalp, hair, clothing, shoes, eye
		/// color, eyebrows, then optional winter gloves. Each step acts only when its body type is
		/// not worn, except eye color, which is also normalized. Nothing happens while a mannequin
		/// is being edited.
		/// </summary>
		private static void AddMissingPartsHuman(SimBuilder builder, OutfitCategories category, bool randomize, SimDescriptionCore simDesc, bool isAlien)
		{
			uint ageGenderSpecies = (uint)builder.Age | (uint)builder.Gender 
					| (uint)builder.Species;
			
			WorldName homeWorld = simDesc == null ? (WorldName)(-1) : simDesc.HomeWorld;
			
			if (CASLogic.GetSingleton().IsEditingMannequin)
			{
				return;
			}
			
			if( (builder.Species & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Human)
			{
				CASP.CASPart facePart = GetFacePart(builder);
				if( facePart.Key.InstanceId != 0 )
				{
					// The face is added only if none is worn and the generated face exists.
					if( builder.GetWornParts(new CASP.BodyTypes[]{CASP.BodyTypes.Face}).Count == 0 )
						builder.AddPart(facePart);
				}
			}

			if( builder.GetWornParts( new CASP.BodyTypes[]{CASP.BodyTypes.Scalp} ).Count == 0 )
			{
				CASP.CASPart scalpPart = CASUtils.GetCASPart(ageGenderSpecies, (uint)category, (uint)CASP.BodyTypes.Scalp, randomize);

				if (scalpPart.Key.TypeId != 0)
				{
					builder.AddPart(scalpPart);
				}
			}
			
			if ( builder.GetWornParts( new CASP.BodyTypes[] {CASP.BodyTypes.Hair} ).Count == 0 )
			{
				//for alien don't add hair from EP05 pack use EP08's hairless
                CASP.CASPart hairPart;
                // Aliens get hairless hair from a fixed name: "puHairNone" for toddlers, otherwise
                // e.g. "amHairEP08Hairless" for an adult or elder male, since teen and older ages
                // merge into "a".
                if (isAlien)
                {
                    string key = (builder.Age == CASAgeGenderFlags.Toddler) ? @"puHairNone" :
                        GetAgePrefixAdultAgesMerged(builder.Age) + GetGenderPrefix(builder.Gender) + "HairEP08Hairless";

                    hairPart = new CASP.CASPart(new ResourceKey(ResourceUtils.HashString64(key), 0x034aeecb, 0));
                }
                else 
                {
                    // Only the low 20 category bits reach the hair search.
                    hairPart = GetHairCASPart(ageGenderSpecies, 
			            category & (OutfitCategories)0x000FFFFF, CASP.BodyTypes.Hair, homeWorld, randomize);
                }

				if (hairPart.Key.TypeId != 0)
				{				
					builder.AddPart(hairPart);
					AdjustPresetForHairColor(builder, hairPart, simDesc);
				}
			}
			
			bool constrainedLocale = LocaleConstraints.IsConstainedLocale(homeWorld);
			bool fullBodyPresent = builder.GetWornParts( new CASP.BodyTypes[]{ CASP.BodyTypes.FullBody } ).Count > 0;
			bool upperBodyPresent = builder.GetWornParts( new CASP.BodyTypes[]{ CASP.BodyTypes.UpperBody } ).Count > 0;
			bool lowerBodyPresent = builder.GetWornParts( new CASP.BodyTypes[]{ CASP.BodyTypes.LowerBody } ).Count > 0;
			
			//a random outfit without any clothing may get a full body part
			if (randomize && 
				!fullBodyPresent &&
				!upperBodyPresent &&
				!lowerBodyPresent
			   )
			{
				CASP.CASPart fullBodyPart = new CASP.CASPart();
				// With no clothing at all and randomize on, a constrained locale supplies its own
				// full-body part; elsewhere a full-body part is tried only when
				// RandomUtil.GetInt(3) returns 0.
				if (constrainedLocale) 
				{
					if (LocaleConstraints.GetCASPart(ref fullBodyPart, homeWorld,
					    (CASAgeGenderFlags)(ageGenderSpecies & 0x7f), (CASAgeGenderFlags)(ageGenderSpecies & 0x3000), 
                        category, CASP.BodyTypes.FullBody))
					{
						AddPartAndPreset(builder, fullBodyPart, true);
						fullBodyPresent = true;
					}
				} else if (RandomUtil.GetInt(3) == 0) {
				
					fullBodyPart = CASUtils.GetCASPart(ageGenderSpecies, (uint)category, (uint)CASP.BodyTypes.FullBody, randomize);
					if (fullBodyPart.Key.TypeId != 0)
					{				
						AddPartAndPreset(builder, fullBodyPart, true);
						fullBodyPresent = true;
					}
				}
			}
			
			if (!fullBodyPresent)
			{
				// A missing lower body is filled; if none can be found, a full-body part is tried
				// and replaces any top already worn.
				if (!lowerBodyPresent)
				{
					CASP.CASPart lowerBodyPart = GetCASPart(
						ageGenderSpecies, category, CASP.BodyTypes.LowerBody, homeWorld, randomize);

					if (lowerBodyPart.Key.TypeId != 0)
					{
						AddPartAndPreset(builder, lowerBodyPart, true);
						lowerBodyPresent = true;
					}
					else
					{
						CASP.CASPart fullBodyPart = CASUtils.GetCASPart(ageGenderSpecies, (uint)category, (uint)CASP.BodyTypes.FullBody, randomize);
						if (fullBodyPart.Key.TypeId != 0)
						{
							if (upperBodyPresent)
							{
								builder.RemoveParts( new CASP.BodyTypes[]{CASP.BodyTypes.UpperBody} );
								upperBodyPresent = false;
							}

							AddPartAndPreset(builder, fullBodyPart, true);
							fullBodyPresent = true;
						}
					}
				}

				// Same for the top. Example: only a top is worn, no lower body part exists but a
				// full-body part does; the top is removed, the full-body part added, and this
				// block is then skipped.
				if (!upperBodyPresent && !fullBodyPresent)
				{
					CASP.CASPart upperBodyPart = GetCASPart(
						ageGenderSpecies, category, CASP.BodyTypes.UpperBody, homeWorld, randomize);

					if (upperBodyPart.Key.TypeId != 0)
					{
						AddPartAndPreset(builder, upperBodyPart, true);
						upperBodyPresent = true;
					}
					else
					{
						CASP.CASPart fullBodyPart = CASUtils.GetCASPart(ageGenderSpecies, (uint)category, (uint)CASP.BodyTypes.FullBody, randomize);
						if (fullBodyPart.Key.TypeId != 0)
						{
							if (lowerBodyPresent)
							{
								builder.RemoveParts(new CASP.BodyTypes[]{CASP.BodyTypes.LowerBody});
								lowerBodyPresent = false;
							}

							AddPartAndPreset(builder, fullBodyPart, true);
							fullBodyPresent = true;
						}
					}
				}
			}

			// Shoes
			if (builder.GetWornParts(new CASP.BodyTypes[] { CASP.BodyTypes.Shoes }).Count == 0)
			{
				// A mermaid counts as wearing her tail when the low 20 category bits equal
				// SpecialOutfit.
				bool isMermaid = (simDesc != null && simDesc.SupernaturalData != null && simDesc.SupernaturalData.OccultType == OccultTypes.Mermaid);
				bool wearingTail = false;
				if (isMermaid)
				{
					OutfitCategories primaryCategory = category & (OutfitCategories)0x000FFFFF;
					if (primaryCategory == OutfitCategories.SpecialOutfit)
					{
						wearingTail = true;
					}
				}

				if (!wearingTail)
				{
					//a mermaid in her special outfit gets no shoes
					CASP.CASPart shoesPart = GetCASPart(ageGenderSpecies, category, CASP.BodyTypes.Shoes, homeWorld, randomize);
					if (shoesPart.Key.TypeId != 0)
					{
						// Shoes take a random preset only when randomizing.
						AddPartAndPreset(builder, shoesPart, randomize);
					}
				}
			}
			
			CASP.CASPart naturalEyeColorPart = new CASP.CASPart(new ResourceKey((ResourceUtils.HashString64(@"amFaceEyeColor")),0x034aeecb,0));
			List<CASP.CASPart> existingParts = builder.GetWornParts(new CASP.BodyTypes[] {CASP.BodyTypes.EyeColor});
			if (existingParts.Count == 0)
			{
				if (naturalEyeColorPart.Key.TypeId != 0)
				{			
					uint index = 0;
					if(LocaleConstraints.GetEyeColor(ref index, homeWorld))
					{
						AddPartAndPreset(builder, naturalEyeColorPart, index);
					}
					else
						AddPartAndPreset(builder, naturalEyeColorPart, randomize);
				}					
			}
			else 
			{
				if (existingParts[0].Key != naturalEyeColorPart.Key)
				{
					builder.RemoveParts(new CASP.BodyTypes[] { CASP.BodyTypes.EyeColor } );
				
					if (naturalEyeColorPart.Key.TypeId != 0)
					{			
						AddPartAndPreset(builder, naturalEyeColorPart, randomize);
					}
				}
			}
			
			if ( builder.GetWornParts( new CASP.BodyTypes[] {CASP.BodyTypes.Eyebrows} ).Count == 0 )
			{
                CASP.CASPart eyebrowPart;
                // Aliens get hairless eyebrows built from the merged-age name, and their colors
                // are not adjusted.
                if (isAlien)
                {
                    string key = GetAgePrefixAdultAgesMerged(builder.Age) + 
                                 GetGenderPrefix(builder.Gender) + "MakeupEyebrowsEP08Hairless";

                    eyebrowPart = new CASP.CASPart(new ResourceKey(ResourceUtils.HashString64(key), 0x034aeecb, 0));
                }
                else 
                {
                    eyebrowPart = CASUtils.GetCASPart(ageGenderSpecies, (uint)category, (uint)CASP.BodyTypes.Eyebrows, randomize);
                }
                builder.AddPart(eyebrowPart);

                if (!isAlien) AdjustPresetForHairColor(builder, eyebrowPart, simDesc);
                
			}

			// Only randomized Outerwear outfits with seasons enabled may get gloves, with chance
			// Sim.kChanceRandomGenOuterwearHasWinterGloves, and only when none are worn.
			if ((randomize) && (SeasonsManager.Enabled) && ((uint)category & 0x000FFFFF) == (uint)OutfitCategories.Outerwear)
			{
				if (builder.GetWornParts(new CASP.BodyTypes[] { CASP.BodyTypes.Gloves }).Count == 0
					&& RandomUtil.RandomChance(Sim.kChanceRandomGenOuterwearHasWinterGloves))
				{
					CASP.CASPart glovesPart = GetCASPart(ageGenderSpecies, category, CASP.BodyTypes.Gloves, homeWorld, true);
					if ( glovesPart.Key.TypeId != 0 )
					{
						AddPartAndPreset(builder, glovesPart, true);
					}
				}
			}
		}
				
		/// <summary>
		/// Returns null for descriptions that are not SimDescription. Otherwise a new data object
		/// that holds horse colors and genetic keys when the sim has a HorseManager, plus beard
		/// colors for unicorns; other sims get it with nothing filled in.
		/// </summary>
		private static GeneticsPet.SpeciesSpecificData GetSpeciesSpecificData(SimDescriptionCore simDesc)
		{
			SimDescription sim = simDesc as SimDescription;
			GeneticsPet.SpeciesSpecificData speciesData = null;
			if (sim != null)
			{
                speciesData = new GeneticsPet.SpeciesSpecificData();
				Sims3.Gameplay.ActorSystems.HorseManager horseManager = sim.PetManager as Sims3.Gameplay.ActorSystems.HorseManager;
				if (horseManager != null)
				{
					speciesData.HorseManeHairColors = horseManager.ActiveManeHairColors;
					speciesData.HorseTailHairColors = horseManager.ActiveTailHairColors;
					speciesData.HorseHoofHairColors = horseManager.ActiveHoofHairColors;

					speciesData.HorseGeneticManeKey = horseManager.GeneticManeKey;
					speciesData.HorseGeneticTailKey = horseManager.GeneticTailKey;
					speciesData.HorseGeneticHoofKey = horseManager.GeneticHoofKey;

                    if (sim.IsUnicorn)
                    {
                        speciesData.UnicornBeardHairColors = horseManager.ActiveUnicornBeardHairColors;
                    }
				}
			}

			return speciesData;
		}

        /// <summary>
        /// Gathers the species data from the description before filling.
        /// </summary>
        private static void AddMissingPartsPet(SimBuilder builder, OutfitCategories category, bool randomize, SimDescriptionCore simDesc)
        {
            AddMissingPartsPet(builder, category, randomize, simDesc, GetSpeciesSpecificData(simDesc));
        }
		
		/// <summary>
		/// Each species has a fixed list of body types, and any that is not worn is filled from
		/// CASUtils. Unknown species return at once. With species data, horse parts get their
		/// stored mane, tail, hoof or beard colors.
		/// </summary>
		public static void AddMissingPartsPet(SimBuilder builder, OutfitCategories category, bool randomize, SimDescriptionCore simDesc, GeneticsPet.SpeciesSpecificData speciesData)
		{
			uint ageGenderSpecies = (uint)builder.Age | (uint)builder.Gender 
					| (uint)builder.Species;
			
			CASP.BodyTypes[] requiredParts = null;
			switch ((uint)builder.Species)
			{
				case (uint)CASAgeGenderFlags.Dog:
				case (uint)CASAgeGenderFlags.LittleDog:
					requiredParts = sRequiredDogCASParts;
					break;	
				case (uint)CASAgeGenderFlags.Cat:
					requiredParts = sRequiredCatCASParts;
					break;
				case (uint)CASAgeGenderFlags.Horse:
					requiredParts = sRequiredHorseCASParts;
					break;
				case (uint)CASAgeGenderFlags.Deer:
					requiredParts = sRequiredDeerCASParts;
					break;
				case (uint)CASAgeGenderFlags.Raccoon:
					requiredParts = sRequiredRaccoonCASParts;
					// Raccoons search as cats: the species bits are replaced by Cat, so raccoons
					// are given cat body parts.
					ageGenderSpecies = (uint)builder.Age | (uint)builder.Gender                 
                                        | (uint)CASAgeGenderFlags.Cat;
					break;
				default:
					return;
			}	
			
			foreach (CASP.BodyTypes bodyType in requiredParts)
			{
				if (builder.GetWornParts( new CASP.BodyTypes[] {bodyType} ).Count == 0)
				{
					CASP.CASPart part = CASUtils.GetCASPart(ageGenderSpecies, (uint)category, (uint)bodyType, randomize);
					if (part.Key.TypeId != 0)
					{
						// The part is added without a preset; only horse parts get colors injected
						// afterwards.
						builder.AddPart(part);
						if (builder.Species == CASAgeGenderFlags.Horse && speciesData != null)
						{
                            AdjustPresetForHorseHairColor(builder, part, speciesData);
						}
					}
				}	
			}
		}

		/// <summary>
		/// Pet age pass; simDesc must not be null, since its PropagateHairStyle is read. An adult
		/// unicorn horse gets its beard first; then each worn part of each body type is replaced as
		/// needed, and missing parts are filled twice, with Random added to the category and
		/// without.
		/// </summary>
		private static void MakePartsAgeAppropriatePet(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc)
		{	
			GeneticsPet.SpeciesSpecificData speciesData = GetSpeciesSpecificData(simDesc);

			bool propagateHairStylesForHorses = simDesc.PropagateHairStyle && builder.Species == CASAgeGenderFlags.Horse && speciesData != null;

			if (builder.Species == CASAgeGenderFlags.Horse && builder.Age == CASAgeGenderFlags.Adult)
			{
				SimDescription sim = simDesc as SimDescription;
				if (sim != null && sim.IsUnicorn)
				{
					ResourceKey unicornBeardKey = new ResourceKey(OccultUnicorn.UnicornBeardHash,
						0x034aeecb, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));

					if (unicornBeardKey != ResourceKey.kInvalidResourceKey)
					{
						CASP.CASPart part = new CASP.CASPart(unicornBeardKey);
						AddPartAndPreset(builder, part, false);
					}
				}
			}

			foreach (CASP.BodyTypes bodyType in System.Enum.GetValues(typeof(CASP.BodyTypes)))
			{
				List<CASP.CASPart> parts = builder.GetWornParts( new CASP.BodyTypes[] {bodyType} );
				foreach (CASP.CASPart wornPart in parts)
				{		
					// When a horse propagates its hair style, mane, tail and hoof must keep the
					// genetic key stored for that body type; other parts accept any key.
					ResourceKey requiredHairKey = ResourceKey.kInvalidResourceKey;
					if (propagateHairStylesForHorses)
					{
						if (wornPart.BodyType == CASP.BodyTypes.Mane) 
						{
							requiredHairKey = speciesData.HorseGeneticManeKey;
						}
						else if (wornPart.BodyType == CASP.BodyTypes.Tail) 
						{
							requiredHairKey = speciesData.HorseGeneticTailKey;
						}
						else if (wornPart.BodyType == CASP.BodyTypes.Hoof) 
						{
							requiredHairKey = speciesData.HorseGeneticHoofKey;
						}
					}

					CASP.CASPart foundPart = FindReplacementPartForAgePet(builder, category, wornPart, requiredHairKey, simDesc);
					if (wornPart.Key != foundPart.Key)
					{
                        builder.RemovePart(wornPart);

						if (foundPart.Key != ResourceKey.kInvalidResourceKey)
						{
                            // A new horn takes its colors from the replaced horn's design preset
                            // instead of a random preset, and only if the builder accepts it.
                            if (wornPart.BodyType == CASP.BodyTypes.Horns)
                            {
                                if (builder.AddPart(foundPart))
                                {
	                                AdjustPresetForUnicornHornColor(builder, wornPart, foundPart);
                                }
                            }
                            else
                            {
								AddPartAndPreset(builder, foundPart, true);
                            }
						}

					}

                    // Colors are reapplied even when the worn part was kept.
                    if (propagateHairStylesForHorses)
                    {
                        AdjustPresetForHorseHairColor(builder, foundPart, speciesData);
                    }
				}
			}

			OutfitCategories random_category = (OutfitCategories)((uint)category | (uint)OutfitCategories.Random);

			// The Random pass runs first; the plain category pass then fills what no Random part
			// covered.
			AddMissingPartsPet(builder, random_category, true, simDesc, speciesData);
			AddMissingPartsPet(builder, category, true, simDesc, speciesData);
		}
		
		/// <summary>
		/// Human age pass: each worn part goes through FindReplacementPartForAge and is swapped
		/// when the result differs. Hair is bound to requiredNakedHairKey only when the sim
		/// propagates its hair style. AdjustPresetForHairColor runs on every result but changes
		/// only hair-like parts. Missing parts are then filled with and without Random, with
		/// hairless parts for sims at or above the alien DNA threshold.
		/// </summary>
		private static void MakePartsAgeAppropriate(SimBuilder builder, OutfitCategories category, ResourceKey requiredNakedHairKey, SimDescriptionCore simDesc)
		{
			foreach (CASP.BodyTypes bodyType in System.Enum.GetValues(typeof(CASP.BodyTypes)))
			{
				List<CASP.CASPart> parts = builder.GetWornParts( new CASP.BodyTypes[] {bodyType} );
				foreach (CASP.CASPart wornPart in parts)
				{				
					bool needNaturalHair = (bodyType == CASP.BodyTypes.Hair && simDesc.PropagateHairStyle);
					ResourceKey requiredHairKey = ResourceKey.kInvalidResourceKey;
					if (needNaturalHair)
					{
						requiredHairKey = requiredNakedHairKey;
					}

					CASP.CASPart foundPart = FindReplacementPartForAge(builder, category, wornPart, requiredHairKey, simDesc);
					if (wornPart.Key != foundPart.Key)
					{
						builder.RemovePart(wornPart);
						if (foundPart.Key != ResourceKey.kInvalidResourceKey)
							AddPartAndPreset(builder, foundPart, true);                        
					}                      

                    AdjustPresetForHairColor(builder, foundPart, simDesc);
				}
			}
			
			OutfitCategories random_category = (OutfitCategories)((uint)category | (uint)OutfitCategories.Random);
			bool isAlien = simDesc.AlienDNAPercentage >= SimDescription.kMinAlienDNAPercentToBeAlien;
			AddMissingParts(builder, random_category, true, simDesc, isAlien);		
			AddMissingParts(builder, category, true, simDesc, isAlien);			
		}	
		
		/// <summary>
		/// Replaces every worn part that does not carry all bits of category. Removals and
		/// additions are collected first and applied after the loop, so builder.Parts is not
		/// changed while it is being enumerated.
		/// </summary>
		public static void MakePartsCategoryAppropriate(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc)
		{	
			List<CASP.CASPart> objectsToRemove = new List<CASP.CASPart>();
			List<CASP.CASPart> partsToAdd = new List<CASP.CASPart>();

			foreach (CASP.CASPart wornPart in builder.Parts)
			{												
				CASP.CASPart foundPart = FindReplacementPartForCategory(builder, category, wornPart, simDesc);
				if (wornPart.Key != foundPart.Key)
				{
					objectsToRemove.Add(wornPart);
					// Replacements with a TypeId of 0 are dropped, leaving that body type for
					// AddMissingParts.
					if (foundPart.Key.TypeId != 0)
					{
						partsToAdd.Add(foundPart);
					}
				}				
			}

			foreach (CASP.CASPart part in objectsToRemove)
			{
				builder.RemovePart(part);
			}

			foreach (CASP.CASPart part in partsToAdd)
			{
				AddPartAndPreset(builder, part, true);				
                AdjustPresetForHairColor(builder, part, simDesc);

			}
			
			OutfitCategories random_category = category | OutfitCategories.Random;
			AddMissingParts(builder, random_category, true, simDesc, false);
		}
		
		/// <summary>
		/// Gender pass: worn parts are checked one body type at a time with inclusive matching,
		/// replacements get a random preset and hair colors, and the two AddMissingParts calls then
		/// fill gaps.
		/// </summary>
		public static void MakePartsGenderAppropriate(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc)
		{	
			foreach (CASP.BodyTypes bodyType in System.Enum.GetValues(typeof(CASP.BodyTypes)))
			{
				List<CASP.CASPart> parts = builder.GetWornParts( new CASP.BodyTypes[] {bodyType} );
				foreach (CASP.CASPart wornPart in parts)
				{				
					CASP.CASPart foundPart = FindReplacementPartForGender(builder, category, wornPart, simDesc);
					if (wornPart.Key != foundPart.Key)
					{
						builder.RemovePart(wornPart);
						if (foundPart.Key.InstanceId != 0)
						{
							AddPartAndPreset(builder, foundPart, true);
                            AdjustPresetForHairColor(builder, foundPart, simDesc);
						}
					}
				}
			}
			
			AddMissingParts(builder, category | OutfitCategories.Random, simDesc);
			AddMissingParts(builder, category, simDesc); // fill in parts that none of the random ones are appropriate for a particular age and species combination
		}
		
		

        public static void MakePartsCategoryAppropriateForMaternity(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc)
        {
            // Adds bit 1048576 (0x100000) to the requested category for every lookup below.
            OutfitCategories outfitCat = ((OutfitCategories)(1048576 /*OutfitCategories.Maternity*/ | (uint)category));
            foreach (CASP.BodyTypes bodyType in System.Enum.GetValues(typeof(CASP.BodyTypes)))
            {
                // Only full body, upper body and lower body are replaced; all other parts keep
                // their category.
                if (bodyType == CASP.BodyTypes.FullBody || bodyType == CASP.BodyTypes.UpperBody || bodyType == CASP.BodyTypes.LowerBody)
                {
                    List<CASP.CASPart> parts = builder.GetWornParts(new CASP.BodyTypes[] { bodyType });
                    foreach (CASP.CASPart wornPart in parts)
                    {
                        CASP.CASPart foundPart = FindReplacementPartForCategory(builder, outfitCat, wornPart, simDesc);
                        if (wornPart.Key != foundPart.Key)
                        {
                            builder.RemovePart(wornPart);
                            if (foundPart.Key.InstanceId != 0)
                            {
                                AddPartAndPreset(builder, foundPart, true);
                                AdjustPresetForHairColor(builder, foundPart, simDesc);
                            }
                        }
                    }

                }
            }

            AddMissingParts(builder, outfitCat | OutfitCategories.Random, simDesc);
        }
      
        /// <summary>
        /// Set the hair preset for the specific parts according to the specific colors: horses, unicorns
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="part"></param>
        /// <param name="speciesData"></param>
        public static void AdjustPresetForHorseHairColor(SimBuilder builder, CASP.CASPart part, GeneticsPet.SpeciesSpecificData speciesData)
        {
            // Only horses with species data change. Mane, tail, hoof and unicorn beard get their
            // stored color arrays injected into the part's current design preset; other body
            // types, null colors or an empty preset leave the part as it is.
            if (speciesData != null && builder.Species == CASAgeGenderFlags.Horse)
            {
                string preset = null;
                Color[] hairColor = null;

                switch (part.BodyType)
                {
                    case CASP.BodyTypes.Mane:
                        hairColor = speciesData.HorseManeHairColors;
                        break;
                    case CASP.BodyTypes.Tail:
                        hairColor = speciesData.HorseTailHairColors;
                        break;
                    case CASP.BodyTypes.Hoof:
                        hairColor = speciesData.HorseHoofHairColors;
                        break;
                    case CASP.BodyTypes.UnicornBeard:
                        hairColor = speciesData.UnicornBeardHairColors;
                        break;
                    default:
                        break;
                }

                if (hairColor != null)
                {
                    preset = builder.GetDesignPresetString(part);

                    if (!string.IsNullOrEmpty(preset))
                    {
                        // multi-target preset injection
                        preset = CASUtils.InjectHairColors(builder, part, preset, hairColor);
                        ApplyPresetStringToPart(builder, part, preset);
                    }
                }

            }
        }

		/// <summary>
		/// Copies parentPart's design preset onto part, for horses only; MakePartsAgeAppropriatePet
		/// uses it to keep the old horn's colors on its replacement.
		/// </summary>
		public static void AdjustPresetForUnicornHornColor(SimBuilder builder, CASP.CASPart parentPart, CASP.CASPart part)
		{
			if (builder.Species == CASAgeGenderFlags.Horse)
			{
				string preset = null;
				
                preset = builder.GetDesignPresetString(parentPart);

				if (!string.IsNullOrEmpty(preset))
				{
					ApplyPresetStringToPart(builder, part, preset);
				}
			}
        }

        /// <summary>
        /// With a description, hair, eyebrow, beard and body-hair parts get the sim's colors
        /// injected into their design preset: hair and beards take full color arrays, eyebrows and
        /// body hair a single color. Body hair first loses its stored preset so the part's default
        /// is what gets colored. Other parts, or a null description, are left alone.
        /// </summary>
        public static void AdjustPresetForHairColor(SimBuilder builder, CASP.CASPart part, SimDescriptionCore simDesc)
        {
            bool isbodyHairPart = OutfitUtils.IsBodyHairPart(part);
            bool isHairPart = (isbodyHairPart || (part.BodyType == CASP.BodyTypes.Hair ||
				part.BodyType == CASP.BodyTypes.Eyebrows || part.BodyType == CASP.BodyTypes.Beard));

            if (simDesc != null)
            {
                if (isHairPart)
                {
                    if (isbodyHairPart)
                    {
                        //Its hair part so always clear its preset to take default one
                        builder.SetPartPreset(part.Key, null, string.Empty);
                    }

                    // Finally see if preset has ability to set the color
                    string preset = builder.GetDesignPresetString(part);

                    if (preset != string.Empty)
                    {
                        switch (part.BodyType)
                        {
                            case CASP.BodyTypes.Hair:
                                preset = CASUtils.InjectHairColors(builder, part, preset, simDesc.ActiveHairColors);
                                break;
                            case CASP.BodyTypes.Beard:
                                preset = CASUtils.InjectHairColors(builder, part, preset, simDesc.ActiveFacialHairColors);
                                break;
                            case CASP.BodyTypes.Eyebrows:
                                preset = CASUtils.InjectEyebrowColor(builder, part, preset, simDesc.ActiveEyebrowColor);
                                break;
                            default:
                                if (isbodyHairPart)
                                {
                                    preset = CASUtils.InjectEyebrowColor(builder, part, preset, simDesc.ActiveBodyHairColor);
                                }
                                break;
                        }

                        ApplyPresetStringToPart(builder, part, preset);
                    }
                }

            }

        }

		/// <summary>
		/// The teen height blend is 1.0 only for Teen builders and 0.0 for every other age.
		/// </summary>
		public static void SetAutomaticModifiers(SimBuilder builder)
		{
			if (builder.Age == CASAgeGenderFlags.Teen)
			{
				builder.SetFacialBlend(sTeenHeightModifierKey, 1.0f);
			}
			else
			{
				builder.SetFacialBlend(sTeenHeightModifierKey, 0.0f);
			}
		}

		/// <summary>
		/// Runs the age pass without a required hair key.
		/// </summary>
		public static void MakeAgeAppropriate(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc)
		{
			MakeAgeAppropriate(builder, category, ResourceKey.kInvalidResourceKey, simDesc);
		}
		
		/// <summary>
		/// Humans get the automatic modifiers before the part pass; every other species takes the
		/// pet pass without modifiers.
		/// </summary>
		public static void MakeAgeAppropriate(SimBuilder builder, OutfitCategories category, ResourceKey requiredNakedHairKey, SimDescriptionCore simDesc)
		{
			if (builder.Species == CASAgeGenderFlags.Human)
			{
				SetAutomaticModifiers(builder);
				MakePartsAgeAppropriate(builder, category, requiredNakedHairKey, simDesc);
			}
			else
			{
				MakePartsAgeAppropriatePet(builder, category, simDesc);
			}
		}

		public static void MakeCategoryAppropriate(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc)
		{
			MakePartsCategoryAppropriate(builder, category, simDesc);
		}

		public static void MakeGenderAppropriate(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc)
		{
			MakePartsGenderAppropriate(builder, category, simDesc);
		}

		public static void MakeSpeciesAppropriate(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc)	
		{
            // Unlike MakeAgeAppropriate, species None is treated as human, and the modifiers are
            // set after the part pass.
            if (builder.Species == CASAgeGenderFlags.Human || builder.Species == CASAgeGenderFlags.None)
			{
                MakePartsAgeAppropriate(builder, category, ResourceKey.kInvalidResourceKey, simDesc);
				SetAutomaticModifiers(builder);
			}
			else
			{
				MakePartsAgeAppropriatePet(builder, category, simDesc);
			}
		}

        /// <summary>
        /// Builds an outfit for category from the sim's first Everyday outfit: loads it, replaces
        /// parts that miss the category, caches the result under a name made from age, elapsed
        /// ticks and category, and adds it to the description. Returns false, adding nothing, when
        /// the Everyday outfit is invalid.
        /// </summary>
        public static bool MakeCategoryOutfitUsingEveryday(SimBuilder builder, OutfitCategories category, SimDescriptionCore simDesc, ref SimOutfit newOutfit)
	    {
            SimOutfit everydayOutfit = simDesc.GetOutfit(OutfitCategories.Everyday, 0);
            
            if (everydayOutfit.IsValid)
            {
                SetOutfit(builder, everydayOutfit, simDesc);
                MakeCategoryAppropriate(builder, category, simDesc);

	            ResourceKey key =
	                builder.CacheOutfit(string.Format("MakeCategoryOutfitUsingEveryday_{0}_{1}_{2}", builder.Age,
	                                                  Simulator.TicksElapsed(), category));
	            newOutfit = new SimOutfit(key);
	            simDesc.AddOutfit(newOutfit, category);
                return true;
            }

            return false;        
        }

		/// <summary>
		/// Same as the overload below, with the part key discarded.
		/// </summary>
		public static Color[] ExtractHairColor(SimBuilder builder, CASP.BodyTypes bodyType)
		{
			ResourceKey partKey = ResourceKey.kInvalidResourceKey;
			return ExtractHairColor(builder, bodyType, ref partKey);
		}

        /// <summary>
        /// Reads colors from the first worn part of bodyType and reports its key through key.
        /// Returns null when no such part is worn or its design preset is empty; key stays
        /// unchanged when no part is worn.
        /// </summary>
        public static Color[] ExtractHairColor(SimBuilder builder, CASP.BodyTypes bodyType, ref ResourceKey key)
        {
            List<CASP.CASPart> parts = builder.GetWornParts(new CASP.BodyTypes[] { bodyType });
            if (parts.Count < 1) return null;

            CASP.CASPart part = parts[0];
            key = part.Key;

            string preset = builder.GetDesignPresetString(part);
            if (preset == string.Empty) return null;

            return CASUtils.ExtractHairColor(preset);
        }

        /// <summary>
        /// Colors from the first worn eyebrow part's preset, or null when none is worn or its
        /// preset is empty.
        /// </summary>
        public static Color[] ExtractEyebrowColor(SimBuilder builder)
        {
            List<CASP.CASPart> parts = builder.GetWornParts(new CASP.BodyTypes[] { CASP.BodyTypes.Eyebrows });
            if (parts.Count < 1) return null;

            CASP.CASPart part = parts[0];
            string preset = builder.GetDesignPresetString(part);
            if (preset == string.Empty) return null;

            return CASUtils.ExtractEyebrowColor(preset);
        }

        /// <summary>
        /// Returns colors from the first body-hair body type, in enum order, whose first worn part
        /// has a preset, read with the eyebrow color extractor; null if none qualifies.
        /// </summary>
        public static Color[] ExtractBodyHairColor(SimBuilder builder)
        {
            foreach (CASP.BodyTypes bodyType in System.Enum.GetValues(typeof(CASP.BodyTypes)))
            {
                if (CASP.BodyTypeCategoryUtils.IsTypeBodyHair(bodyType))
                {
                    List<CASP.CASPart> parts = builder.GetWornParts(new CASP.BodyTypes[] { bodyType });
                    if (parts.Count == 0) continue;

                    CASP.CASPart part = parts[0];
                    string preset = builder.GetDesignPresetString(part);
                    if (preset == string.Empty) continue;

                    return CASUtils.ExtractEyebrowColor(preset);

                }

            }

            return null;
        }

        /// <summary>
        /// Reapplies extracted color info: for each body type, every worn part with a design preset
        /// has its complates recolored through ColorInfo.ApplyColorInfo and rebuilt. Body types not
        /// worn are skipped.
        /// </summary>
        public static void InjectPatterns(SimBuilder builder, Dictionary<CASP.BodyTypes, ColorInfo> colorInfos)
        {
            foreach (KeyValuePair<CASP.BodyTypes, ColorInfo> entry in colorInfos)
            {
                CASP.BodyTypes bodyType = entry.Key;
                List<CASP.CASPart> parts = builder.GetWornParts(new CASP.BodyTypes[] { bodyType });
                if (parts.Count == 0)
                {
                    // an upper body pattern may go onto a full body part instead
                    if (bodyType != CASP.BodyTypes.UpperBody) continue;

                    bodyType = CASP.BodyTypes.FullBody;
                    parts = builder.GetWornParts(new CASP.BodyTypes[] { bodyType });
                    if (parts.Count == 0) continue;
                }

                for (int i = 0; i < parts.Count; i++)
                {
                    CASP.CASPart part = parts[i];
                    string preset = builder.GetDesignPresetString(part);
                    if (preset == string.Empty) continue;

                    Dictionary<string, Complate> complateLookup = new Dictionary<string, Complate>();
                    string descName = Complate.ProcessPreset(preset, complateLookup);
                    if (descName != null && descName != string.Empty)
                    {
                        Complate complate = ColorInfo.ApplyColorInfo(complateLookup, entry.Value);
                        if (complate != null)
                        {
                            BuildPartCompositors(builder, part, complate);
                            ApplyComplateToPart(builder, part, complate, complateLookup);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Derives halo colors from the hair's base color in HSV. The low halo is grey (saturation
		/// 0) and 0.5 darker, but not below 0.3; the high halo keeps hue and saturation, is 0.5
		/// brighter, at least 0.5 above the low halo and at most 1.0. Example: value 0.2 gives low
		/// 0.3 and high 0.8; value 0.9 gives low 0.4 and high 1.0.
		/// </summary>
		static private void ComputeHairHaloColors(Vector3 diffuse, out Vector3 haloLow, out Vector3 haloHigh)
		{
			Vector3 hsvDiffuse = Pattern.ColorToHsv(diffuse);
			float threshold = 0.50f;
			float lowLimit = 0.30f;

			haloLow = hsvDiffuse;
			haloLow.y = 0.0f;
			haloLow.z -= threshold;
			if (haloLow.z < lowLimit)
			{
				haloLow.z = lowLimit;
			}
						
			haloHigh = hsvDiffuse;
			haloHigh.z += threshold;
			if ((haloHigh.z - haloLow.z) < threshold)
			{
				haloHigh.z = haloLow.z + threshold;
			}
			if (haloHigh.z > 1.0f)
			{
				haloHigh.z = 1.0f;
			}

			haloLow = Pattern.HsvToColor(haloLow);
			haloHigh = Pattern.HsvToColor(haloHigh);
		}

        /// <summary>
        /// Should only be used for EyeBrows
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="hairColor"></param>
		public static void InjectEyeBrowHairColor(SimBuilder builder, Color hairColor)
		{            
            // Injects one color into every worn eyebrow part that has a design preset.
            List<CASP.CASPart> parts = builder.GetWornParts(new CASP.BodyTypes[] { CASP.BodyTypes.Eyebrows });
			for (int i = 0; i < parts.Count; i++)
			{
				CASP.CASPart body = parts[i];

                string preset = builder.GetDesignPresetString(body);
				if (preset == string.Empty) continue;
				string postInject = CASUtils.InjectEyebrowColor(builder, body, preset, hairColor);

                ApplyPresetStringToPart(builder, body, postInject);
			}
		}

        /// <summary>
        /// Gathers worn parts of every body-hair body type, then injects the color into each one
        /// whose preset and injected result are non-empty. Returns at once when none is worn.
        /// </summary>
        public static void InjectBodyHairColor(SimBuilder builder, Color hairColor)
        {
            List<CASP.CASPart> wornParts = null;
            foreach (CASP.BodyTypes bodyType in System.Enum.GetValues(typeof(CASP.BodyTypes)))
            {
                if (CASP.BodyTypeCategoryUtils.IsTypeBodyHair(bodyType))
                {
                    List<CASP.CASPart> parts = builder.GetWornParts(new CASP.BodyTypes[] { bodyType });
                    if (parts.Count > 0)
                    {
                        if (wornParts == null)
                        {
                            wornParts = new List<CASP.CASPart>();
                        }
                        wornParts.AddRange(parts);
                    }
                }
            }

            if (wornParts == null) return;

            foreach (CASP.CASPart body in wornParts)
            {
                string preset = builder.GetDesignPresetString(body);
                if (preset == string.Empty) continue;

                string postInject = CASUtils.InjectEyebrowColor(builder, body, preset, hairColor);
                if (postInject == string.Empty) continue;

                ApplyPresetStringToPart(builder, body, postInject);
            }
        }

		/// <summary>
		/// hairColors needs at least one entry. For Hair, its first color, scaled from 0–255 to
		/// 0–1, becomes the builder's base color along with derived halo colors; e.g. red 255,
		/// green 128, blue 0 becomes (1.0, about 0.502, 0.0). The full array is then injected into
		/// every worn part of bodyType.
		/// </summary>
		public static void InjectHairColor(SimBuilder builder, Color[] hairColors, CASP.BodyTypes bodyType)
		{
			Color locationColor = (Color)hairColors[0];
			Vector3 locVector = new Vector3((locationColor.Red)/255.0f, (locationColor.Green)/255.0f, (locationColor.Blue)/255.0f);

			if (bodyType == CASP.BodyTypes.Hair)
			{
				builder.HairBaseColor = locVector;
				Vector3 hairHaloLow, hairHaloHigh;
				ComputeHairHaloColors(locVector, out hairHaloLow, out hairHaloHigh);
				builder.HairHaloLowColor = hairHaloLow;
				builder.HairHaloHighColor = hairHaloHigh;
			}
			
			List<CASP.CASPart> parts = builder.GetWornParts( new CASP.BodyTypes[] { bodyType } );
			for (int i = 0; i < parts.Count; i++)
			{
				CASP.CASPart body = parts[i];

                string preset = builder.GetDesignPresetString(body);
                if (preset == string.Empty) continue;
				string postInject = CASUtils.InjectHairColors(builder, body, preset, hairColors);

                ApplyPresetStringToPart(builder, body, postInject);
            }
        }
		#region Pie menu picker

        /// <summary>
        /// Adds one thumbnail row per outfit of category, except the one being worn, to both the
        /// category tab and the All tab. A null tab adds nothing. Labels count every outfit
        /// including the worn one, so with three outfits and the second worn the rows read "label
        /// 1" and "label 3".
        /// </summary>
        public static void PopulatePieMenuPickerWithCategoryOutfits(SimDescription simDesc,
			ResourceKey currentOutfitKey, TabInfo allTab,
			OutfitCategories category, string textLabel, TabInfo tab, GreyedOutOutfitCallback greyed)
		{
			if (tab == null) return;

			int index = 1;
			foreach (SimOutfit outfit in simDesc.GetOutfits(category))
			{
				if (outfit.Key != currentOutfitKey)
				{
					RowInfo row = new RowInfo(outfit.Key, new List<ColumnInfo>());
					// Horses use a different thumbnail camera from other sims.
					ThumbnailKey thumb = new ThumbnailKey(outfit, -4, ThumbnailSize.Medium,
						simDesc.IsHorse ? ThumbnailCamera.Paperdoll_Nopose_seFocus : ThumbnailCamera.Portrait,
						(uint)simDesc.AgeGenderSpecies);
					row.ColumnInfo.Add(new ThumbAndTextColumn(thumb, textLabel + " " + index));
					allTab.RowInfo.Add(row);
					tab.RowInfo.Add(row);
				}

				++index;
			}
		}

		public static void PopulatePieMenuPickerWithOutfits(ref InteractionInstanceParameters parameters,
			out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
		{
			// The actor comes from an as-cast and may be null; the picker then holds only its
			// header.
			PopulatePieMenuPickerWithOutfits(parameters.Actor as Sim, out listObjs, out headers, out NumSelectableRows, null);
		}

		/// <summary>
		/// Builds the outfit picker: one header and an All tab, then a tab per category the actor
		/// can wear. Tabs the actor does not qualify for stay null, so
		/// PopulatePieMenuPickerWithCategoryOutfits adds nothing for them; only non-empty tabs
		/// reach listObjs, with All always first.
		/// </summary>
		public static void PopulatePieMenuPickerWithOutfits(Sim actor, out List<TabInfo> listObjs, out List<HeaderInfo> headers,
			out int NumSelectableRows, GreyedOutOutfitCallback greyed)
		{
			NumSelectableRows = 1;
			headers = new List<HeaderInfo>();
			listObjs = new List<TabInfo>();
			headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Outfit", "Ui/Tooltip/ObjectPicker:Outfit"));
			headers[0].Width = 250;

			if (actor != null)
			{
				SimDescription simDesc = actor.SimDescription;

				ResourceKey currentOutfitKey = Sims3.SimIFace.CAS.CASUtils.GetOutfitInGameObject(actor.ObjectId);

				// While a supernatural outfit is worn, the current outfit is taken from the
				// created sim's category and index, so the regular outfit in that slot is the one
				// left out of the list.
				if (simDesc.HasSupernaturalOutfit(currentOutfitKey)
					&& simDesc.CreatedSim != null) 
				{
					Sims3.SimIFace.CAS.OutfitCategories category = simDesc.CreatedSim.CurrentOutfitCategory;
					int index = simDesc.CreatedSim.CurrentOutfitIndex;

					Sims3.SimIFace.CAS.SimOutfit outfit = simDesc.GetOutfit(category, index);

					if ((outfit != null) && (outfit.Key != Sims3.SimIFace.ResourceKey.kInvalidResourceKey)) 
					{
						currentOutfitKey = outfit.Key;
					}
				}

				TabInfo all = new TabInfo("glb_all_r2", Localization.LocalizeString("Ui/Caption/ObjectPicker:All"), new List<RowInfo>());

				string everyday = Localization.LocalizeString("Ui/Caption/ObjectPicker:Everyday");
				string formal = Localization.LocalizeString("Ui/Caption/ObjectPicker:Formalwear");
				string sleep = Localization.LocalizeString("Ui/Caption/ObjectPicker:Sleepwear");
				string swim = null;
				string athl = null;
				string skat = null;
				string misc = null;
				string race = null;
				string jums = null;
				string brid = null;
				string outr = null;

				TabInfo everydayTab = new TabInfo((actor.IsHorse) ? "cas_acc_riding" : "shopping_clothing_everyday_r2", everyday, new List<RowInfo>());
				TabInfo formalTab = new TabInfo("shopping_clothing_formal_r2", formal, new List<RowInfo>());
				TabInfo sleepTab = new TabInfo("shopping_clothing_sleepwear_r2", sleep, new List<RowInfo>());
				TabInfo swimTab = null;
				TabInfo athlTab = null;
				TabInfo skatingTab = null;
				TabInfo miscTab = null;
				TabInfo racingTab = null;
				TabInfo jumpingTab = null;
				TabInfo bridleTab = null;
				TabInfo outerwearTab = null;

				// Toddlers and older can get an outerwear tab when EP8 is installed; swimwear and
				// athletic tabs start above toddler.
				if (simDesc.ToddlerOrAbove)
				{
					if (!simDesc.Toddler)
					{
						swim = Localization.LocalizeString("Ui/Caption/ObjectPicker:Swimwear");
						athl = Localization.LocalizeString("Ui/Caption/ObjectPicker:Athletic");
						swimTab = new TabInfo("shopping_clothing_swimwear_r2", swim, new List<RowInfo>());
						athlTab = new TabInfo("shopping_clothing_athletic_r2", athl, new List<RowInfo>());
					}

					// Outerwear needs EP8
					if (GameUtils.IsInstalled(ProductVersion.EP8)) 
					{
						outr = Localization.LocalizeString("Ui/Caption/ObjectPicker:Outerwear");
						outerwearTab = new TabInfo("cas_clothing_i_outerwear", outr, new List<RowInfo>());
					}
				}

				if (simDesc.IsHorse)
				{
					race = Localization.LocalizeString("Ui/Caption/ObjectPicker:Racing");
					racingTab = new TabInfo("cas_acc_racing", race, new List<RowInfo>());
					jums = Localization.LocalizeString("Ui/Caption/ObjectPicker:Jumping");
					jumpingTab = new TabInfo("cas_acc_jumping", jums, new List<RowInfo>());
					brid = Localization.LocalizeString("Ui/Caption/ObjectPicker:BridleOnly");
					bridleTab = new TabInfo("cas_acc_horse_bridles", brid, new List<RowInfo>());
				}

				SkillManager manager = actor.SkillManager;
				// The martial arts tab, whose rows come from Special outfits, needs the skill and
				// a sim that is not visibly pregnant; it widens the header by kIncrementalWidth.
				if (manager != null && manager.HasElement(SkillNames.MartialArts) && !simDesc.IsVisuallyPregnant)
				{
					headers[0].Width += kIncrementalWidth;
					skat = Localization.LocalizeString("Ui/Caption/ObjectPicker:MartialArts");
					skatingTab = new TabInfo("w_simple_martialarts_skill_s", skat, new List<RowInfo>());
				}

				if (actor.Occupation != null)
				{
					// The Miscellaneous tab holds Career outfits and needs an occupation plus at
					// least one Career outfit.
					SimOutfit small = simDesc.GetOutfit(OutfitCategories.Career, 0);
					if (small != null)
					{
						headers[0].Width += kIncrementalWidth;
						misc = Localization.LocalizeString("Ui/Caption/ObjectPicker:Miscellaneous");
						miscTab = new TabInfo("glb_i_options32", misc, new List<RowInfo>());
					}
				}

				string career = Localization.LocalizeString("Ui/Caption/ObjectPicker:Career");

				// Foals get no Everyday rows.
				if (!actor.IsFoal)
					PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.Everyday, everyday, everydayTab, greyed);

				PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.FormalWear, formal, formalTab, greyed);
				PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.Sleepwear, sleep, sleepTab, greyed);
				PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.Swimwear, swim, swimTab, greyed);
				PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.Athletic, athl, athlTab, greyed);
				
                if (outerwearTab != null)
                {
					PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.Outerwear, outr, outerwearTab, greyed);
                }

				PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.Special, skat, skatingTab, greyed);
				PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.Career, career, miscTab, greyed);
				PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.HorseBridle, brid, bridleTab, greyed);

				// Racing and jumping saddle rows appear only when the skill reports that the
				// outfit exists.
				Racing racingSkill = (manager != null) ? manager.GetElement(SkillNames.Racing) as Racing : null;
				if (racingSkill != null)
				{
					if (racingSkill.HasRacingSaddleOutfit == true)
					{
						PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.HorseRacingSaddle, race, racingTab, greyed);
					}
				}

				Jumping jumpingSkill = (manager != null) ? manager.GetElement(SkillNames.Jumping) as Jumping : null;
				if (jumpingSkill != null)
				{
					if (jumpingSkill.HasJumpOutfit == true)
					{
						PopulatePieMenuPickerWithCategoryOutfits(simDesc, currentOutfitKey, all, OutfitCategories.HorseJumpSaddle, jums, jumpingTab, greyed);
					}
				}

				listObjs.Add(all);
				if (everydayTab.RowInfo.Count > 0) listObjs.Add(everydayTab);
				if (formalTab.RowInfo.Count > 0) listObjs.Add(formalTab);
				if (sleepTab.RowInfo.Count > 0) listObjs.Add(sleepTab);
				if (swimTab != null && swimTab.RowInfo.Count > 0) listObjs.Add(swimTab);
				if (athlTab != null && athlTab.RowInfo.Count > 0) listObjs.Add(athlTab);
				if (outerwearTab != null && outerwearTab.RowInfo.Count > 0) listObjs.Add(outerwearTab);
				if (skatingTab != null && skatingTab.RowInfo.Count > 0) listObjs.Add(skatingTab);
				if (bridleTab != null && bridleTab.RowInfo.Count > 0) listObjs.Add(bridleTab);
				if (racingTab != null && racingTab.RowInfo.Count > 0) listObjs.Add(racingTab);
				if (jumpingTab != null && jumpingTab.RowInfo.Count > 0) listObjs.Add(jumpingTab);
				if (miscTab != null && miscTab.RowInfo.Count > 0) listObjs.Add(miscTab);
			}
		}

		#endregion


		#region Halloween Utils
		/// <summary>
		/// The change-clothes interaction name, localized for the actor's gender.
		/// </summary>
		public static string GetChangeClothesInteractionName(Sim actor)
		{
			return Localization.LocalizeString(actor.IsFemale,"Gameplay/Objects/ShelvesStorage/Dresser/ChangeClothes:InteractionName");
		}
		#endregion

        /// <summary>
        /// Counts parts whose category flags include Revealing.
        /// </summary>
        public static int CountRevealingParts(SimOutfit outfit)
		{
			int count = 0;
			foreach (Sims3.SimIFace.CAS.CASPart part in outfit.Parts)
			{
				if ((part.CategoryFlags & (uint)Sims3.SimIFace.CAS.OutfitCategories.Revealing) != 0)
				{
					count++;
				}
			}
			return count;
		}

		#region Traits
		/// <summary>
		/// Sets the UseDye flag of four hair colors, four facial hair colors and the eyebrow color
		/// to true for Elder builders and false otherwise, writing back only when something
		/// differs. Each color array needs at least four entries. Returns whether anything was
		/// written.
		/// </summary>
		public static bool ExtractOutfitUseDye(SimDescriptionCore description, SimBuilder builder)
		{
			bool revealingBodyHair =
				(builder.Age == CASAgeGenderFlags.Elder);

			int i;
			bool dirty = false;
			GeneticColor[] hairColors = description.HairColors;
			GeneticColor[] facialHairColors = description.FacialHairColors;
			for (i = 0; i < 4; i ++)
			{
				if (description.HairColors[i].UseDye != revealingBodyHair)
				{
					hairColors[i].UseDye = revealingBodyHair;
					dirty = true;
				}

				if (description.FacialHairColors[i].UseDye != revealingBodyHair)
				{
					facialHairColors[i].UseDye = revealingBodyHair;
					dirty = true;
				}
			}
			if (dirty)
			{
				description.HairColors = hairColors;
				description.FacialHairColors = facialHairColors;
			}

			GeneticColor eyebrowColor = description.EyebrowColor;
			if (eyebrowColor.UseDye != revealingBodyHair)
			{
				eyebrowColor.UseDye = revealingBodyHair;
				description.EyebrowColor = eyebrowColor;
				dirty = true;
			}

			return dirty;
		}

        /// <summary>
        /// Copies colors read from the builder's worn parts back into the description (hair, beard,
        /// eyebrows, body hair) and, for horses, into the HorseManager (mane, hoof, tail, unicorn
        /// beard). Types whose part or preset is missing keep their stored colors. Returns whether
        /// anything was assigned.
        /// </summary>
        public static bool ExtractOutfitHairColor(SimDescriptionCore description, SimBuilder builder)
        {
            bool changed = false;

            // Hair Colors
            Color[] hairColor = ExtractHairColor(builder, CASP.BodyTypes.Hair);
            if (hairColor != null && description.ActiveHairColors != hairColor)
            {
                description.ActiveHairColors = hairColor;
                changed = true;
            }

            // Beard Hair Colors
            Color[] facialHairColor = ExtractHairColor(builder, CASP.BodyTypes.Beard);
            if (facialHairColor != null && description.ActiveFacialHairColors != facialHairColor)
            {
                description.ActiveFacialHairColors = facialHairColor;
                changed = true;
            }

            // Eyebrows Color
            Color[] eyebrowColors = ExtractEyebrowColor(builder);
            if (eyebrowColors != null && description.ActiveEyebrowColor != eyebrowColors[0])
            {
                description.ActiveEyebrowColor = eyebrowColors[0];
                changed = true;
            }

            Color[] bodyHairColor = ExtractBodyHairColor(builder);
            if (bodyHairColor != null && description.ActiveBodyHairColor != bodyHairColor[0])
            {
                description.ActiveBodyHairColor = bodyHairColor[0];
                changed = true;
            }

        	SimDescription sim = description as SimDescription;
        	if (sim != null)
        	{
        		Sims3.Gameplay.ActorSystems.HorseManager horseManager = sim.PetManager as Sims3.Gameplay.ActorSystems.HorseManager;
				if (horseManager != null) 
				{
					// Mane Colors
					Color[] maneColor = ExtractHairColor(builder, CASP.BodyTypes.Mane);
					if (maneColor != null
						&& horseManager.ActiveManeHairColors != maneColor)
					{
						horseManager.ActiveManeHairColors = maneColor;
						changed = true;
					}

					// Hoof Colors
					Color[] hoofColor = ExtractHairColor(builder, CASP.BodyTypes.Hoof);
					if (hoofColor != null
						&& horseManager.ActiveHoofHairColors != hoofColor)
					{
						horseManager.ActiveHoofHairColors = hoofColor;
						changed = true;
					}

					// Tail Colors
					Color[] tailColor = ExtractHairColor(builder, CASP.BodyTypes.Tail);
					if (tailColor != null
						&& horseManager.ActiveTailHairColors != tailColor)
					{
						horseManager.ActiveTailHairColors = tailColor;
						changed = true;
					}

					//Unicorn beard Colors
					if (sim.IsUnicorn)
					{
                        Color[] magicBeardColor = ExtractHairColor(builder, CASP.BodyTypes.UnicornBeard);
						if (magicBeardColor != null
							&& horseManager.ActiveUnicornBeardHairColors != magicBeardColor)
						{
							horseManager.ActiveUnicornBeardHairColors = magicBeardColor;
							changed = true;
						}
					}
				}
        	}

        	return changed;
        }

		public static bool ExtractOutfitHairColorAndDyeUsage(SimDescriptionCore description, SimBuilder builder)
        {
            bool changed = false;
            // The |= assignment always evaluates its right side, so hair colors are extracted even
            // when the dye pass already reported a change.
            changed |= ExtractOutfitUseDye(description, builder);
            changed |= ExtractOutfitHairColor(description, builder);
            return changed;
        }

		#endregion
		
		#region Extract blend region
		
		/// <summary>
		/// The blend's own region plus the region flags of each sub-blend with a non-zero amount.
		/// </summary>
		public static uint GetCompoundBlendRegions(CompoundBlend compoundBlend)
		{
			uint compoundRegions = compoundBlend.Region;
			foreach(CompoundBlend.BlendInfo blend in compoundBlend.Blends)
			{
				FacialBlend nativeBlend = new FacialBlend (blend.key);
				if (nativeBlend != null && blend.amount != 0)
				{
					compoundRegions |= (uint)nativeBlend.GetRegionFlags();
				}
			}
			return compoundRegions;
		}
		
		
		/// <summary>
		/// Returns blends whose Region equals region exactly, not blends that merely overlap it.
		/// With EP5 installed the bits of each blend's AgeGender under mask 0xcf00 must equal
		/// species, except that a Human or None query also accepts Human and None blends; without
		/// EP5 species is ignored.
		/// </summary>
		public static ArrayList GetPresetBlendsForRegion(FacialBlend.PresetFacialRegions region, CASAgeGenderFlags species)
		{
			int i, n;
			n = CompoundBlends.Count;
			
			uint reg = (uint)region;
			ArrayList presetBlendsForRegion = new ArrayList();

			for (i = 0; i < n; i++)
			{
				CompoundBlend currentBlend = CompoundBlends[i] as CompoundBlend;
				
				if (currentBlend != null)
				{
					bool add = true;
					if (GameUtils.IsInstalled(ProductVersion.EP5))
					{
						CASAgeGenderFlags ags= (CASAgeGenderFlags)(currentBlend.AgeGender & (uint)0xcf00);
						add = ags == species;
						if (!add)
						{
							if (species == CASAgeGenderFlags.Human || species == CASAgeGenderFlags.None)
								add = ags == CASAgeGenderFlags.Human || ags == CASAgeGenderFlags.None;
						}
					}
					
					if (reg == currentBlend.Region)
					{
						if( add )
							presetBlendsForRegion.Add(currentBlend);							
					}
				}
			}
			return presetBlendsForRegion;
		}
		 		
		#endregion
		
		#region Face randomization
		/// <summary>
		/// Saves the current face only when no pre-surgery blends are stored, so repeated
		/// randomizing keeps the original for RestoreFace, then injects random blends into the
		/// sim's outfits.
		/// </summary>
		public static void RandomizeFace(Sim sim)
		{
			SimOutfit.BlendInfo[] preSurgeryFacialBlends = sim.SimDescription.PreSurgeryFacialBlends;
			if(preSurgeryFacialBlends == null)
			{
				SaveFacialBlends(sim);
			}
			
			List<CASLogic.BlendAmount> blends = OutfitUtils.GetRandomFacialBlends();
			
			OutfitUtils.InjectBlends(sim, blends);
		}

		/// <summary>
		/// A PreSurgeryBodyFitness of -1 means nothing is saved; only then are weight and fitness
		/// stored, so the first pre-surgery shape survives later randomizing.
		/// </summary>
		public static void RandomizeBody(Sim sim)
		{
			SimDescription desc = sim.SimDescription;
			if (desc.PreSurgeryBodyFitness == -1.0f)
			{
				desc.PreSurgeryBodyWeight = desc.Weight;
				desc.PreSurgeryBodyFitness = desc.Fitness;
			}

			desc.SetBodyShape(GetRandomExtremeValue(desc.Weight), GetRandomExtremeValue(desc.Fitness));
		}

		/// <summary>
		/// Pushes a value to the opposite extreme: above 0.9 gives 0.0–0.1, below 0.1 gives
		/// 0.9–1.0, and anything between picks either end by coin flip. Example: a weight of 0.95
		/// becomes a value from 0.0 to 0.1.
		/// </summary>
		private static float GetRandomExtremeValue (float value)
		{
			if (value > 0.9)
			{
				return RandomUtil.GetFloat(0.0f, 0.1f);
			}
			else if (value < 0.1f)
			{
				return RandomUtil.GetFloat(0.9f, 1.0f);
			}
			else
			{
				if (RandomUtil.CoinFlip())
				{
					return RandomUtil.GetFloat(0.9f, 1.0f);
				}
				else
				{
					return RandomUtil.GetFloat(0.0f, 0.1f);
				}
			}
		}

		/// <summary>
		/// Loads the current outfit into a temporary builder and records the builder's amount for
		/// every sub-blend of the preset region blends. The array is sized in a first pass and
		/// filled in a second; both walk the same regions through the same cached list, so counts
		/// and order agree.
		/// </summary>
		public static void SaveFacialBlends(Sim sim)
		{
			SimDescription simDesc = sim.SimDescription;
			SimBuilder builder = new SimBuilder();
			builder.UseCompression = true;
			builder.Age = simDesc.Age;
			SetOutfit(builder, sim.CurrentOutfit, simDesc);
			
			// save all of the facial blends into the sim description
			int totalNumBlends = 0;
			FacialBlend.PresetFacialRegions[] regions = new FacialBlend.PresetFacialRegions[]
				{
					FacialBlend.PresetFacialRegions.Head, 
					FacialBlend.PresetFacialRegions.Chin, 
					FacialBlend.PresetFacialRegions.Cheek, 
					FacialBlend.PresetFacialRegions.Eye | FacialBlend.PresetFacialRegions.Brow
				};
				
			foreach (FacialBlend.PresetFacialRegions region in regions)
			{
				ArrayList blendsForRegion = GetPresetBlendsForRegion(region, simDesc.AgeGenderSpecies);
				int numBlends = blendsForRegion.Count;
				
				
				for (int i = 0; i < numBlends; i++)
				{
					CompoundBlend compoundBlend = blendsForRegion[i] as CompoundBlend;
					
					foreach (CompoundBlend.BlendInfo blendInfo in compoundBlend.Blends)
					{
						totalNumBlends++;
					}
				}
			}
			
		    SimOutfit.BlendInfo[] nativeFacialBlends = new SimOutfit.BlendInfo[totalNumBlends];
			
			totalNumBlends = 0;
			foreach (FacialBlend.PresetFacialRegions region in regions)
			{
				ArrayList blendsForRegion = GetPresetBlendsForRegion(region, simDesc.AgeGenderSpecies);
				int numBlends = blendsForRegion.Count;
				for (int i = 0; i < numBlends; i++)
				{
					CompoundBlend compoundBlend = blendsForRegion[i] as CompoundBlend;
					foreach (CompoundBlend.BlendInfo blendInfo in compoundBlend.Blends)
					{
						nativeFacialBlends[totalNumBlends].key = blendInfo.key;
						nativeFacialBlends[totalNumBlends].amount = builder.GetFacialBlend(blendInfo.key);
						totalNumBlends++;
					}
				}
			}
			sim.SimDescription.PreSurgeryFacialBlends = nativeFacialBlends; 
			builder.Dispose();
		}
		
		/// <summary>
		/// Reapplies the saved blends to the sim's outfits and clears them; without saved blends
		/// nothing happens.
		/// </summary>
		public static void RestoreFace(Sim sim)
		{
			SimOutfit.BlendInfo[] preSurgeryFacialBlends = sim.SimDescription.PreSurgeryFacialBlends;
			if(preSurgeryFacialBlends != null)
			{
				List<CASLogic.BlendAmount> blends = new List<CASLogic.BlendAmount>();
				int number = preSurgeryFacialBlends.Length;
				for (int i = 0; i < number; i++)
				{
					FacialBlend blend = new FacialBlend(preSurgeryFacialBlends[i].key);
					CASLogic.BlendAmount blendAmount = new CASLogic.BlendAmount(blend, preSurgeryFacialBlends[i].amount);
					blends.Add(blendAmount);
				}
				
				OutfitUtils.InjectBlends(sim, blends);
				
				sim.SimDescription.PreSurgeryFacialBlends = null;
			}
		}

		/// <summary>
		/// Applies the saved weight and fitness, then resets both to -1, the value RandomizeBody
		/// reads as nothing saved.
		/// </summary>
		public static void RestoreBody(Sim sim)
		{
			SimDescription simDesc = sim.SimDescription;

			//restore body
			simDesc.SetBodyShape(simDesc.PreSurgeryBodyWeight, simDesc.PreSurgeryBodyFitness);
			simDesc.PreSurgeryBodyFitness = -1.0f;
			simDesc.PreSurgeryBodyWeight = -1.0f;
		}
		
		/// <summary>
		/// For every sub-blend of the human preset regions, draws an amount from 0.8–1.0 or from
		/// 0.0–0.2 with even odds.
		/// </summary>
		public static List<CASLogic.BlendAmount> GetRandomFacialBlends()
		{
			List<CASLogic.BlendAmount> blends = new List<CASLogic.BlendAmount>();
			FacialBlend.PresetFacialRegions[] regions = new FacialBlend.PresetFacialRegions[]
				{
					FacialBlend.PresetFacialRegions.Head, 
					FacialBlend.PresetFacialRegions.Chin, 
					FacialBlend.PresetFacialRegions.Cheek, 
					FacialBlend.PresetFacialRegions.Eye | FacialBlend.PresetFacialRegions.Brow
				};
				
			foreach (FacialBlend.PresetFacialRegions region in regions)
			{
                ArrayList blendsForRegion = GetPresetBlendsForRegion(region, CASAgeGenderFlags.Human);
				int numBlends = blendsForRegion.Count;
				for (int i = 0; i < numBlends; i++)
				{
					CompoundBlend compoundBlend = blendsForRegion[i] as CompoundBlend;
					
					foreach(CompoundBlend.BlendInfo blendInfo in compoundBlend.Blends)
					{
						FacialBlend blend = new FacialBlend(blendInfo.key);
						float blendAmount = 0.0f;
						float nextValue = RandomUtil.GetFloat(0.0f, 1.0f);
						if (nextValue >= 0.50f)
						{
							blendAmount = RandomUtil.GetFloat(0.8f, 1.0f);
						}
						else 
						{
							blendAmount = RandomUtil.GetFloat(0.0f, 0.2f);
						}
						CASLogic.BlendAmount ba = new CASLogic.BlendAmount(blend, blendAmount);
						blends.Add(ba);
					}
				}
			}
			return blends;
		}
		
		/// <summary>
		/// Rebuilds the sim's outfits with the given facial blends. First pass: each outfit is
		/// loaded, its blends replaced, the model built and cached as a new outfit; mummies whose
		/// outfit has fewer than three parts get a fresh mummy uniform. Second pass: old outfits
		/// are removed and the new ones added in the same order. Finally the Everyday outfit is
		/// rebuilt and the sim switched to it.
		/// </summary>
		public static void InjectBlends(Sim sim, List<CASLogic.BlendAmount> blends)
		{
			SimDescription simDesc = sim.SimDescription;
			SimBuilder builder = new SimBuilder();
			Dictionary<OutfitCategories, List<SimOutfit>> surgeryReplacementOutfits = new Dictionary<OutfitCategories, List<SimOutfit>>();
			builder.UseCompression = true;
			builder.Age = simDesc.Age;
			SetOutfit(builder, sim.CurrentOutfit, simDesc);

			foreach (OutfitCategories type in System.Enum.GetValues(typeof(OutfitCategories)))
			{
				// Only categories with any of the low 20 bits set are rebuilt.
				if (((uint)type & 0x000FFFFF) != 0)
				{
					surgeryReplacementOutfits[type] = new List<SimOutfit>();
					foreach(SimOutfit outfit in simDesc.GetOutfits(type))
					{
						SimOutfit replacementOutfit = outfit;
						if (simDesc.IsMummy && outfit.Parts.Length < 3)
						{
							replacementOutfit = OccultMummy.CreateMummyUniform(simDesc.Age, simDesc.Gender);
						}
						else
						{
							builder.Clear();
							builder.UseCompression = true;
							builder.Age = simDesc.Age;
							SetOutfit(builder, outfit, simDesc);
							builder.ClearBlends();
							foreach (CASLogic.BlendAmount blendAmount in blends)
							{
								builder.SetFacialBlend(((BaseBlend)blendAmount.blend).GetKey(), blendAmount.amount);
							}
							
							builder.BuildModel(0);
							ResourceKey key = builder.CacheOutfit("Surgery_" + simDesc.FullName + type.ToString());
							replacementOutfit = new SimOutfit(key);
						}

						surgeryReplacementOutfits[type].Add(replacementOutfit);
					}
				}
			}

			foreach (OutfitCategories type in System.Enum.GetValues(typeof(OutfitCategories)))
			{
				if (((uint)type & 0x000FFFFF) != 0)
				{
					int index;
					int count = simDesc.GetOutfitCount(type);
					if (type == OutfitCategories.SpecialOutfit)
					{
						// Special outfits are keyed by uint: the keys are saved before removal,
						// and each replacement is added back under the key at its index, skipping
						// key 0.
						uint[] specialOutfits = new uint[count];
						for (index = 0; index < count; index++)
						{
							specialOutfits[index] = simDesc.GetSpecialOutfitKeyForIndex(index);
						}
						for (index = 0; index < count; index++)
						{
							if (specialOutfits[index] != 0)
							{
								simDesc.RemoveSpecialOutfit(specialOutfits[index]);
							}
						}
						List<SimOutfit> outfits;						
						if (surgeryReplacementOutfits.TryGetValue(type, out outfits))
						{
							index = 0;
							foreach(SimOutfit outfit in outfits)
							{
								if (specialOutfits[index] != 0)
								{
									simDesc.AddSpecialOutfit(outfit, specialOutfits[index]);
									Simulator.Sleep(0);
								}
								index++;
							}
						}
					}
					else
					{
						// Removing index 0 count times empties the category, since each removal
						// shifts the rest down.
						for (index = 0; index < count; index++)
						{
							simDesc.GetOutfit(type, 0);
							simDesc.RemoveOutfit(type, 0, true);
						}
						List<SimOutfit> outfits;							
						if (surgeryReplacementOutfits.TryGetValue(type, out outfits))
						{
							foreach(SimOutfit outfit in outfits)
							{
								simDesc.AddOutfit(outfit, type, false);
								// Sleep(0) yields between additions.
								Simulator.Sleep(0);
							}
						}
					}			       
				}
			}
			SimOutfit baseOutfit = simDesc.GetOutfit(OutfitCategories.Everyday, 0);
			
			builder.Clear();
			builder.UseCompression = true;
			builder.Age = simDesc.Age;
			SetOutfit(builder, baseOutfit, simDesc);

			Simulator.Sleep(0);

			builder.BuildModel(0);
			Simulator.Sleep(0);
			builder.Dispose();
			sim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Everyday, true);
		}

		#endregion

		#region Outfit "Fixing"

		/// <summary>
		/// Examine a SimOutfit for bugs that may have sneaked in through the Asset process.
		/// </summary>
		/// <param name="outfit"></param>
		public static bool FixOutfit(SimOutfit outfit, SimFixes simFixes)
        {
			// Repairs part presets according to simFixes and returns whether any change was found.
			// For blends, a repeated key counts as a change unless its amount has a larger
			// magnitude than the earlier one, and a key that resolves to no blend always counts;
			// the outfit's blends are not rewritten. Example: amounts 0.3 then 0.6 for one key
			// pass, 0.6 then 0.3 mark a change.
			Hashtable blends = new Hashtable();
			bool changed = false;
			// Facial Blend Amounts
			if ((simFixes & SimFixes.Blends) == SimFixes.Blends)
			{
				foreach(SimOutfit.BlendInfo blendInfo in outfit.Blends)
				{
					FacialBlend blend = new FacialBlend(blendInfo.key);
					if (((BaseBlend)blend).GetKey() != ResourceKey.kInvalidResourceKey)
					{
						if (!blends.Contains(blendInfo.key) || Math.Abs((float)blends[blendInfo.key]) < Math.Abs(blendInfo.amount))
						{
							blends[blendInfo.key] = blendInfo.amount;
							continue;
						}
					}

					changed = true;
				}
			}
			
			foreach (CASP.CASPart part in outfit.Parts)
			{
				string preset = outfit.GetPartPreset(part.Key);
				bool fixedPart = false;
				if (string.IsNullOrEmpty(preset))
				{
					preset = CASUtils.PartDataGetMedatorPreset(part.Key);
				}
				// A part with no stored preset is checked against its default preset; an empty
				// result gives a null lookup and the part is skipped.
				KeyValuePair<string, Dictionary<string, Complate>> presetEntry = GetPresetEntryFromPresetString(preset);
				if (presetEntry.Value != null)
				{
					foreach (KeyValuePair<string, Complate> nameComplatePair in presetEntry.Value)
					{
						Complate complate = nameComplatePair.Value;

						if ((simFixes & SimFixes.Patterns) == SimFixes.Patterns)
						{
							// Patterns: "Flat Color" complates and pattern variables are pointed
							// at the solid color material.
							if (complate.Name == "Flat Color" || complate.Key == ResourceKey.CreateXMLKey(@"Flat Color", 0))
							{
								complate.SetFilename(@"Materials\Miscellaneous\solidColor_1");
								fixedPart = true;
							}

							foreach(Complate.Variable variable in complate.Variables)
							{
								if (variable.Type == Complate.Variable.Types.Pattern)
								{
									string varValue = variable.Value.Substring(variable.Value.LastIndexOf('\\')+1);
									if (varValue == "Flat Color")
									{
										complate[variable.Name] = @"Materials\Miscellaneous\solidColor_1";
										fixedPart = true;
									}
								}
							}
						}

						if ((simFixes & SimFixes.Composite) == SimFixes.Composite)
						{
							// get original preset for item
							string preOption = CASUtils.PartDataGetDefaultPreset(part.Key);
							KeyValuePair<string, Dictionary<string,Complate>> preEntry = OutfitUtils.GetPresetEntryFromPresetString(preOption);
							// extract # patterns from original preset for item - represents maximum number of valid patterns
							int numPatternsInOriginalPart = CompositorUtil.GetNumPatternsInPart(preEntry);
							// the four pattern switches A-D are enabled only up to the
							// number of patterns the original preset has
							int validPatterns = 0;
							// Composite: the Pattern A to D switches are turned on for indices
							// below the default preset's pattern count and off at or above it.
							// Example: with two patterns in the default preset, "Pattern C
							// Enabled" True becomes False and "Pattern B Enabled" False becomes
							// True; missing switches stay as they are.
							for (int p = 0; p < 4; ++p)
							{
								char what = (char)(((int)'A') + p);
								string valid = string.Format("Pattern {0} Enabled", what);
								string ispossible = complate[valid];
								if (!string.IsNullOrEmpty(ispossible))
								{
									if (ispossible.ToLower() == "true")
									{
										// if we got more than the maximum valid we invalidate this one
										if(p >= numPatternsInOriginalPart)
										{
											complate[valid] = "False";
											fixedPart = true;
										}
									}
									else
									{
										// enable the patterns up to the number in the original preset
										if(p < numPatternsInOriginalPart)
										{
											complate[valid] = "True";
											fixedPart = true;
										}
									}
								}
							}
						}
					}
					// A repaired preset is serialized and written back to the outfit.
					if (fixedPart)
					{
						changed = true;
						string setPreset = OutfitUtils.GetPresetStringFromPresetEntry(presetEntry); 
						outfit.SetPartPreset(part.Key,
							setPreset);
					}
				}
			}

			return changed;
        }
        
		/// <summary>
		/// Loads the outfit into the cleared builder and walks its blends, parts and enabled
		/// pattern variables; it returns true in every case.
		/// </summary>
		public static bool TestOutfit(SimBuilder builder, SimOutfit outfit, string name)
		{

			builder.Clear();
			SetOutfit(builder, outfit, null);
			Hashtable hash = new Hashtable();

			foreach (SimOutfit.BlendInfo blendData in outfit.Blends)
			{
				Sims3.SimIFace.CAS.FacialBlend blend = new Sims3.SimIFace.CAS.FacialBlend(blendData.key);
				if (((BaseBlend)blend).GetKey() != Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
				{
					if (!hash.Contains(blendData.key))
					{
						hash.Add(blendData.key, null);
					}
				}
			}

			foreach (Sims3.SimIFace.CAS.CASPart part in outfit.Parts)
			{
				if (part.Key == ResourceKey.kInvalidResourceKey)
				{
					continue;
				}

				CASAgeGenderFlags ageGenderSpecies = (CASAgeGenderFlags)((uint)outfit.AgeGenderSpecies & 0x0000007f);
				CASAgeGenderFlags genderGenderSpecies = (CASAgeGenderFlags)((uint)outfit.AgeGenderSpecies & 0x3000);


				string partName = CASUtils.PartDataGetName(part.Key);

				KeyValuePair<string, Dictionary<string, Complate>> presetEntry = (KeyValuePair<string, Dictionary<string, Complate>>)builder.GetDesignPresetEntry(part);
				int numPatternsInOriginalPart = CompositorUtil.GetNumPatternsInPart(presetEntry);

				Complate topLevelComplate;
				if (presetEntry.Value.TryGetValue(presetEntry.Key, out topLevelComplate))
				{
					foreach (KeyValuePair<string, Complate> nameComplatePair in presetEntry.Value)
					{
						Complate complate = nameComplatePair.Value;
						string keyEnablingVariable = topLevelComplate[nameComplatePair.Key + " Enabled"];
						bool enabled = false;
						if (bool.TryParse(keyEnablingVariable, out enabled))
						{
							if (enabled)
							{
								if (complate.Name != presetEntry.Key)
								{
									if (complate.Name.ToLower() != "none")
									{
										PatternNames.Contains(complate.Name);
									}
								}
							}
						}
					}

					foreach (Complate.Variable variable in topLevelComplate.Variables)
					{
						if (variable.Type == Complate.Variable.Types.Pattern)
						{
							string enabled = variable[Complate.kEnabledAttribute];
							if (enabled != string.Empty)
							{
								enabled = topLevelComplate[enabled];
								bool isEnabled = false;
								if (bool.TryParse(enabled, out isEnabled))
								{
									if (isEnabled)
									{
										string varValue = variable.Value.Substring(variable.Value.LastIndexOf('\\')+1);
										if (varValue.ToLower() != "none")
										{
											PatternNames.Contains(varValue);
										}
									}
								}
							}
						}
					}

					string preOption = CASUtils.PartDataGetDefaultPreset(part.Key);
					KeyValuePair<string, Dictionary<string, Complate>> preEntry = OutfitUtils.GetPresetEntryFromPresetString(preOption);
					int numPatternsInOriginalPartt = CompositorUtil.GetNumPatternsInPart(preEntry);
				}
			}

			return true;
		}

		/// <summary>
		/// Compares the hair in the sim's Naked outfits with the hair its other outfits imply.
		/// Propagating sims expect the naked variant of their Everyday hair; others expect the last
		/// hair found across six categories that carries category bit 1, or else the naked variant
		/// of the last hair found. Returns false when there are no Naked outfits or the two differ.
		/// </summary>
		static bool TestForProperNakedHair(SimDescription desc, string descName)
		{

			CASP.CASPart originalHairKey = new CASP.CASPart();
			CASP.CASPart topHairKey = new CASP.CASPart();
			CASP.CASPart darkHairKey = new CASP.CASPart();
			object[] naked = desc.GetOutfits(OutfitCategories.Naked).ToArray();
			if(naked == null || naked.Length == 0)
			{
				return false;		
			}
									
			foreach(SimOutfit s in naked)
			{
				foreach(CASP.CASPart p in s.Parts)
				{
					if(p.BodyType == CASP.BodyTypes.Hair)
					{
						originalHairKey = p;
					}
				}
			}
			
			if(desc.PropagateHairStyle)
			{
				//do the "propagate" way
				ArrayList norm = desc.GetOutfits(OutfitCategories.Everyday);
				// The break only leaves the part loop, so a later Everyday outfit with hair
				// overrides an earlier one.
				foreach(SimOutfit s in norm)
				{
					foreach(CASP.CASPart p in s.Parts)
					{
						if(p.BodyType == CASP.BodyTypes.Hair)
						{
							topHairKey = new CASP.CASPart(OutfitUtils.GetNakedKey(p));
							break;
						}						
					}
				}
			}
			else
			{
				// Check to see what is actually in each outfit we are actually wearing.
				// This way we know specifically what is needed...
				OutfitCategories[] cats = new OutfitCategories[]
				{
					OutfitCategories.Career,
					OutfitCategories.FormalWear,
					OutfitCategories.Athletic,
					OutfitCategories.Swimwear,
					OutfitCategories.Sleepwear,
					OutfitCategories.Everyday,
				};
				
				foreach (OutfitCategories c in cats)
				{
					object[] s = desc.GetOutfits(c).ToArray();
					foreach(SimOutfit o in s)
					{
						foreach(CASP.CASPart p in o.Parts)
						{
							if(p.BodyType == CASP.BodyTypes.Hair)
							{
								darkHairKey = p;
								if((p.CategoryFlags & 1) != 0)
								{
									topHairKey = p;
									break;
								}
							}
						}
					}
				}
			}

			//fall back to the naked version of the last hair found
			if(topHairKey.Key == ResourceKey.kInvalidResourceKey)
			{
				topHairKey = new CASP.CASPart(OutfitUtils.GetNakedKey(darkHairKey));
			}
			
			if (topHairKey.Key != originalHairKey.Key)
			{
				string s = originalHairKey.Key.ToString();
				string k = topHairKey.Key.ToString();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs the naked hair check and TestOutfit on every non-null outfit of every category, and
		/// returns true in every case.
		/// </summary>
		static bool TestSimDescription(SimBuilder builder, SimDescription desc, string descName)
		{
			TestForProperNakedHair(desc, descName);
			foreach (OutfitCategories category in System.Enum.GetValues(typeof(OutfitCategories)))
			{
				int number = 0;
				object outfits = desc.GetCurrentOutfits()[category];
				if (outfits == null)
				{
					continue;
				}
				else foreach (SimOutfit outfit in outfits as ArrayList)
				{
					string outfitName = descName + "." + category.ToString() + "#" + number.ToString();
					if (outfit == null)
					{
						number ++;
						continue;
					}

					CASAgeGenderFlags ageGenderSpecies = (CASAgeGenderFlags)((uint)outfit.AgeGenderSpecies & 0x0000007f);
					CASAgeGenderFlags genderGenderSpecies = (CASAgeGenderFlags)((uint)outfit.AgeGenderSpecies & 0x3000);

					bool ageMatches = ( ageGenderSpecies & desc.Age ) != 0;
					bool genderMatches = ( genderGenderSpecies & desc.Gender ) != 0;


					bool hairMatches = false;
					if (	Math.Abs((outfit.HairBaseColor).x * 255.0f - desc.ActiveHairColors[0].Red) <= 0.1f
						&&  Math.Abs((outfit.HairBaseColor).y * 255.0f - desc.ActiveHairColors[0].Green) <= 0.1f
						&&  Math.Abs((outfit.HairBaseColor).z * 255.0f - desc.ActiveHairColors[0].Blue) <= 0.1f)
					{
						hairMatches = true;
					}

					TestOutfit(builder, outfit, outfitName);
					number ++;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Queues a one-shot task that creates one builder and tests outfits from the sources
		/// selected in outfitSources: global outfit resources, household sims, export bin entries
		/// (importing unloaded ones) and downloaded sims. A dialog reports completion.
		/// </summary>
		public static void ReportBrokenOutfits(OutfitSources outfitSources)
		{
			Simulator.AddObject(new Sims3.UI.OneShotFunctionTask(delegate { 
				SimBuilder builder = new SimBuilder();

				if((outfitSources & OutfitSources.Global) != 0)
				{
					KeySearch search = new KeySearch(0x025ED6F4);
					foreach (ResourceKey key in search)
					{
						string outfitName = key.ToString();
						SimOutfit outfit = new SimOutfit(key);

						if (outfit.Key == ResourceKey.kInvalidResourceKey)
						{
							continue;
						}

						// Outfits that hold every component are skipped.
						if (outfit.GetComponents() == ulong.MaxValue)
						{
							continue;
						}

						TestOutfit(builder, outfit, outfitName);
					}
				}
				
				if((outfitSources & OutfitSources.Packaged) != 0)
				{
					foreach (Household household in Household.sHouseholdList)
					{
						foreach (SimDescription simDesc in household.AllSimDescriptions)
						{
							TestSimDescription(builder, simDesc, simDesc.FullName);	
						}
					}							
				}
				
				if((outfitSources & OutfitSources.CAX) != 0)
				{

					foreach (Sims3.UI.GameEntry.IExportBinContents contentItem in BinModel.Singleton.ExportBinContents)
					{
						ExportBinContents exportBinItem = contentItem as ExportBinContents;
						if(exportBinItem != null)
						{
							switch(exportBinItem.Type)
							{
								case ExportBinType.Household:
								case ExportBinType.SimDescription:
									bool loaded = exportBinItem.IsLoaded();
									if (!loaded)
									{
										exportBinItem.Import(true);
									}
									
									Household household = exportBinItem.Household;
									if(household != null)
									{
										foreach (SimDescription simDesc in household.AllSimDescriptions)
										{										
											TestSimDescription(builder, simDesc, simDesc.FullName);	
										}
									}							
									break;
							}
						}
					}
				}
				
				if((outfitSources & OutfitSources.DownloadFolder) != 0)
				{
					ResKeyTable downloaded = DownloadContent.GetImportedSimResourceKeys(false);
					// One SimDescription is reused for all downloaded sims, each import
					// overwriting it.
					SimDescription sim = new SimDescription();
					foreach (ResourceKey resourceKey in downloaded)
					{
						ResourceKeyContentCategory category = ResourceKeyContentCategory.None;
						if (DownloadContent.ImportSimDescription(resourceKey, sim, ref category))
						{
							if (sim != null)
							{

								string name = (string.IsNullOrEmpty(sim.FirstName)) ? resourceKey.ToString() : sim.FullName;
								TestSimDescription(builder, sim, name);								
							}
						}
					}					
				}

				SimpleMessageDialog.Show("ReportBroken Outfits", "Complete!", ModalDialog.PauseMode.PauseSimulator);
				}
			));
		}
		#endregion

		/// <summary>
		/// Correct the coat texture
		/// </summary>
		/// <param name="builder"></param>
		/// <param name="location">the pet's body type</param>
		public static void ValidatePetCoat(SimBuilder builder, string location)
		{
		}


		#region General Utilities
		/// <summary>
		/// Replaces the low 24 bits of the base group with the layer. Example: group 0x12345678
		/// with layer 0xABC gives 0x12000ABC; layer bits above 24 are dropped.
		/// </summary>
		public static ResourceKey ResourceKeyFromBaseKeyAndLayer(ResourceKey baseKey, uint layer)
		{
			uint outputGroup = (baseKey.GroupId & kGroupIdMask) | (layer & kLayerMask);
			return new ResourceKey(baseKey.InstanceId, baseKey.TypeId, outputGroup);
		}

		/// <summary>
		/// Clears the layer bits, keeping only the top byte of the group.
		/// </summary>
		public static ResourceKey BaseKeyFromResourceKey(ResourceKey key)
		{
			uint outputGroup = (key.GroupId & kGroupIdMask) ;
			return new ResourceKey(key.InstanceId, key.TypeId, outputGroup);
		}

		/// <summary>
		/// The low 24 bits of the group id.
		/// </summary>
		public static uint LayerFromResourceKey(ResourceKey key)
		{
			return key.GroupId & kLayerMask;
		}
		#endregion

		#region CASPart

		public static uint GetCASPartLayer(CASP.CASPart part)
		{
			return OutfitUtils.LayerFromResourceKey(part.Key);
		}

		/// <summary>
		/// Rewrites the key through ref, so the caller's part gets the new layer.
		/// </summary>
		public static void SetCASPartLayer(ref CASP.CASPart part, uint layer)
		{
			part.Key = OutfitUtils.ResourceKeyFromBaseKeyAndLayer(OutfitUtils.BaseKeyFromResourceKey(part.Key), layer);
		}
		#endregion

		#region CaptureObject
		// This function is not intended to be used other than when building the outfit associated with 
		// the Capture object. It assumes that all parts are worn and all colors are up to date. The 
		// mask arguments determine which model components from the incoming outfit will be used when 
		// creating this outfit. We remove parts outside the source component mask before applying
		// the outfit with the uniform component mask.
		public static void SetOutfitWithSourceMask(SimBuilder builder, SimOutfit outfit, SimDescriptionCore simDesc, ulong sourceComponentMask, ulong uniformComponentMask)
		{	
			// Copying the parts first lets parts be removed from the builder while the copy is
			// walked.
			CASP.CASPart[] parts = new CASP.CASPart[builder.Parts.Count];
			builder.Parts.CopyTo(parts, 0);
		
            bool remove;
			foreach (CASP.CASPart part in parts)
			{  
                // A part is removed when its body-type bit is clear in sourceComponentMask, the
                // same bit per body type as AppliesToBodyType; a full mask removes nothing.
                remove = (((long)sourceComponentMask & (1L << (int)(part.BodyType))) == 0) && !(sourceComponentMask == ulong.MaxValue);
				if (remove)
				{
					builder.RemovePart(part);
				}
			}
			
			SetOutfit(builder, outfit, simDesc, uniformComponentMask);
		}
		#endregion

		#region Hair color synchronization

		/// <summary>
		/// Initializes the description's hair colors from the outfit, then updates builder and
		/// description colors once per hair-type part in the outfit.
		/// </summary>
		public static void SynchronizeSimAndBuilderHairColorToOutfit(SimOutfit outfit, SimDescriptionCore descCore, SimBuilder builder)
		{
			descCore.InitHairColors(outfit);
			foreach (CASP.CASPart part in outfit.Parts)
			{
				if (CASP.BodyTypeCategoryUtils.IsTypeHair(part.BodyType))
				{
					CASLogic.ExecuteUpdateHairColors(part.BodyType, builder, descCore); 
				}
			}
		}
		#endregion

		/// <summary>
		/// The primary human categories; Outerwear is included only when EP8 is installed.
		/// </summary>
		public static OutfitCategories GetHumanPrimaryOutfitCategories()
		{
			OutfitCategories result;
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				result = OutfitCategories.Everyday | OutfitCategories.FormalWear | OutfitCategories.Sleepwear |
					OutfitCategories.Swimwear | OutfitCategories.Athletic | OutfitCategories.Career |
					OutfitCategories.Outerwear;
			}
			else
			{
				result = OutfitCategories.Everyday | OutfitCategories.FormalWear | OutfitCategories.Sleepwear |
					OutfitCategories.Swimwear | OutfitCategories.Athletic | OutfitCategories.Career;
			}
			return result;
		}
	}
}
