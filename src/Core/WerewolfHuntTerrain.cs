/*
 * Offers werewolf hunting on terrain, both alone and with a pack, and a HuntFor variant that
 * targets gems, insects or metals. Both Definition.Test overloads require a non-pet werewolf Sim
 * with the LycanthropyWerewolf trait, a surface type listed in kValidTerrainTypes, a routable
 * point passing the GoHere checks when a hit exists, and no Fatigued buff. AddInteractions always
 * offers solo entries and adds pack entries only when the Sim is in a pack. CreateInstance sets
 * HuntAlone from the definition's pack flag before Init. HuntFor also needs a minimum Lycanthropy
 * skill level, and its Run sets mForceFind and HuntAlone before passing control to the base Run.
 * The tuning arrays set find chances, rarity weights, price bands and wander limits.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Core
{
    public partial class Terrain : GameObject
    {
        public partial class WerewolfHuntTerrain : TerrainInteraction
        {

            [Tunable, TunableComment("List of possible hunting thought balloons")]
            static string[] kHuntingBalloons = new string[] { "balloon_metal", "balloon_emerald", "balloon_rock" };


            #region Tuning
            //NOTE! In order to be clear to artists we need to start at weight 100 and move from there

            [TunableComment ("Description:  Weight for finding a particular quality Insect {Common, Uncommon, Rare, ExtraordinarilyUnusual}. Does not have to equal 100 percent.")]
            [Tunable]
            public static int[] kInsectRarity = new int[] { 100, 100, 100, 100 };

            /// <summary>
            /// Three relative weights, one per price band in kMetalPriceThreshold.
            /// </summary>
            [Tunable, TunableComment("Description:  Weight for finding a particular priced Metal {Low, Medium, High}. Does not have to equal 100 percent.")]
            public static int[] kMetalRarity = new int[] { 100, 100, 100 };

            /// <summary>
            /// The four bounds make three bands: 0–100 low, 100–500 medium, 500 and up high. A
            /// metal priced 250 is medium, and float.MaxValue leaves the top band open.
            /// </summary>
            [Tunable, TunableComment("Thresholds to determine gem price and type.  Low priced gems are between first and second values.  Medium priced gems are between the second and third values.  High priced gems are are between the third and fourth values.")]
            static float[] kMetalPriceThreshold = new float[] { 0f, 100f, 500f, float.MaxValue };

            /// <summary>
            /// Three relative weights, one per band in kGemPriceThreshold.
            /// </summary>
            [TunableComment("Description:  Weight for finding a particular priced Gem {Low, Medium, High}. Does not have to equal 100 percent.")]
            [Tunable]
            public static int[] kGemRarity = new int[] { 100, 100, 100 };
            
            /// <summary>
            /// Bands are 0–50, 50–200 and 200 and up, so a gem priced 120 falls in the medium band.
            /// </summary>
            [TunableComment("Thresholds to determine gem price and type.  Low priced gems are between first and second values.  Medium priced gems are between the second and third values.  High priced gems are are between the third and fourth values.")]
            [Tunable]
            static float[] kGemPriceThreshold = new float[] { 0, 50f, 200f, float.MaxValue }; 

            /// <summary>
            /// Eleven entries indexed by level, so level 4 allows 2 finds and levels 9 and 10 allow
            /// 4.
            /// </summary>
            [TunableComment("Range: 1-4; Description:  Max number of objects that might be found. Per level; Lvels 0-10")]
            [Tunable]
            public static int[] kMaxObjectsFound = new int[] { 1, 1, 1, 1, 2, 2, 2, 3, 3, 4, 4 };
            
            /// <summary>
            /// As the multiplication factor says, level 5 gives 0.33 × 1.4 = 0.462 and level 0
            /// gives 0.033.
            /// </summary>
            [TunableComment("Range: [0.0 - 1.0] Description:  Base chance to find something irregardless of any modifiers.")]
            [Tunable]
            public static float kBaseFindChance = 0.33f;

            /// <summary>
            /// Eleven entries for levels 0 to 10; the level 0 entry of 0.1 cuts the base chance to
            /// a tenth.
            /// </summary>
            [Tunable, TunableComment("Range: [> 1.0] Description: Modifier applied to the base chance as a multiplication factor. Levels[0-10]")]
            public static float[] kFindChanceLevelModifier = new float[] { 0.1f, 1.0f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.7f, 1.8f, 1.9f };

            /// <summary>
            /// Added to the base chance, so a pack hunt starts from 0.33 + 0.1 = 0.43.
            /// </summary>
            [TunableComment("Range: [0.0 - 1.0] Description: Increase to base chance if hunting in pack")]
            [Tunable]
            public static float kBonusForPackHunt = 0.1f;
            
            /// <summary>
            /// Both Definition.Test methods fail unless the surface type at the hit point equals
            /// one of these.
            /// </summary>
            [TunableComment("Valid terrain types for werewolf hunt.")]
            [Tunable]
            public static TerrainTypes[] kValidTerrainTypes = new TerrainTypes[] { TerrainTypes.Carpet, TerrainTypes.DeepShallowSnow, TerrainTypes.DeepShallowSnowWalk, TerrainTypes.Leaves, TerrainTypes.ThickGround, TerrainTypes.shallow_snow, TerrainTypes.shallow_snow_walk };

           
            /// <summary>
            /// Wander distance lies between this and kMaximumDistanceToWander, 10 to 100.
            /// </summary>
            [Tunable, TunableComment("Minimum distance for werewolf to wander while hunting")]
            static float kMinimumDistanceToWander = 10;
            [Tunable, TunableComment("Maximum distance for werewolf to wander while hunting")]
            static float kMaximumDistanceToWander = 100;
            /// <summary>
            /// Wander time lies between this and kMaximumTimeToWander, 30 to 120 Sim minutes.
            /// </summary>
            [Tunable, TunableComment("Minimum time for werewolf to wander while hunting in sim minutes")]
            static float kMinimumTimeToWander = 30;
            [Tunable, TunableComment("Maximum time for werewolf to wander while hunting in sim minutes")]
            static float kMaximumTimeToWander = 120;
            
            [Tunable, TunableComment("If true the werewolf will wander off the current lot for the hunt")]
            static bool kAllowNonCurrentLots = true;

            /// <summary>
            /// One entry per level from 0 to 10, never decreasing, from 0 up to 70 at level 10.
            /// </summary>
            [Tunable, TunableComment("The change in weights as the levels pass for lycanthropy skill.  e.g. if weights are 100,100,100 and we set it a level to 25 our weights change to 75,100,125")]
            static int[] kWeightChangePerLevel = new int[] { 0, 0, 15, 15, 15, 25, 25, 25, 50, 50, 70 };



            /// <summary>
            /// Applied to four weights of 100, this gives 75, 125, 150 and 110.
            /// </summary>
            [Tunable, TunableComment("Range: positive ints length 4. see WerewolfHuntTerrain's gem rarity, metal rarity, and insect rarity tuning. Description:  with the hunters storm buff, weight of finding each rarity type (common, uncommon, rare, extraordinary) is increased by the corresponding number. if rarity value has less than 4 numbers (like rockgemmetal), the first 3 numbers are used.")]
            static int[] kHunterStormBuffHuntingRarityWeightModifier = new int[] { -25, 25, 50, 10 };
            #endregion

            /// <summary>
            /// Low to Extreme have ordinals 0 to 3, the same range as indexes into the four-entry
            /// weight arrays, while Nothing, at 4, lies past every weight array.
            /// </summary>
            enum CollectibleQuality
            {
                Low,
                Medium,
                High,
                Extreme,
                Nothing
            };

			/// <summary>
			/// Each name is used unchanged as the localization key suffix in HuntFor.Definition.
			/// WWH_Nothing makes HuntFor.Run return false.
			/// </summary>
			public enum FoundTypes
			{
				WWH_Metals,
				WWH_Gems,
				WWH_Insects,
                WWH_Nothing
			}

            /// <summary>
            /// Built with the parameterless constructor, so mPack is false and the hunt is solo.
            /// </summary>
            new public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim,Terrain,WerewolfHuntTerrain>, IOverridesVisualType, IHasTraitIcon
            {
                /// <summary>
                /// True for the "with pack" menu entry; CreateInstance turns it into HuntAlone =
                /// false.
                /// </summary>
                bool mPack;

                public Definition() { }
                public Definition(bool  pack) : base() { mPack= pack;}

                /// <summary>
                /// Checks run in order, and the first failure returns: the base test, then werewolf
                /// status, surface type, routing, and fatigue.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult lResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (!InteractionDefinitionUtilities.IsPass(lResult))
                    {
                        return lResult;
                    }

                    // Pets, non-werewolves and Sims without the LycanthropyWerewolf trait all
                    // fail.
                    if( parameters.Actor.SimDescription.IsPet ||
                    	!parameters.Actor.SimDescription.IsWerewolf||
                    	!parameters.Actor.TraitManager.HasElement( TraitNames.LycanthropyWerewolf )
                    )
                    {
                        return InteractionTestResult.GenericFail ;
                    }

                    
                    //check for a valid terrain type.
					bool isValid = false ;

					
					// A linear scan over kValidTerrainTypes; an empty array would fail every hit.
					TerrainTypes lTypes = World.GetTerrainSurfaceType( parameters.Hit.mPoint ) ;
					foreach (TerrainTypes lType in  kValidTerrainTypes)
					{
						if( lTypes == lType )
						{
							isValid = true ;
							break ;
						}
					}
					
					if( !isValid ) { return InteractionTestResult.GenericFail ; }


                    // Routing checks run only when the pick has a hit type; a hit of type None
                    // skips them.
                    if (parameters.Hit.mType != GameObjectHitType.None)
                    {
                        if (!GoHere.SharedGoHereTests(ref parameters)) { return InteractionTestResult.GenericFail; }


                        //no routing in interaction  if pet or the route fails
                        Route lr = parameters.Actor.CreateRoute();
                        if ( !lr.IsPointRoutable(parameters.Hit.mPoint) ) { return InteractionTestResult.GenericFail; }
                    }

                    // A Fatigued Sim cannot hunt even on valid ground.
                    if( parameters.Actor.BuffManager.HasElement( BuffNames.Fatigued ) )
                    {
                        return InteractionTestResult.GenericFail ;
                    }

                    return InteractionTestResult.Pass ;
                    
                }

                /// <summary>
                /// Always passes, because all gating happens in the parameters overload above.
                /// </summary>
                protected override bool Test(Actors.Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {   
                   return true; 
                }

                protected override string GetInteractionName(Actors.Sim actor, Terrain target, InteractionObjectPair iop)
                {
                    // The pack entry uses its own menu name.
                    if (mPack) return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/WerewolfHuntWithPack:Path");

                    return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/WerewolfHunt:Path");
                }

                /// <summary>
                /// A solo entry is always added. A pack entry is added only when
                /// IsInGroupOrPackSituation returns true and reports a pack.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Actors.Sim actor, Terrain target, List<InteractionObjectPair> results)
                {     
					results.Add(new InteractionObjectPair(new Definition(false), iop.Target));

                    bool inPack = false;
                    if (actor.IsInGroupOrPackSituation(out inPack))
                        if(inPack)results.Add(new InteractionObjectPair(new Definition(true), iop.Target));
                }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    WerewolfHuntTerrain instance = new WerewolfHuntTerrain();
                    // HuntAlone is set before Init, so it is already in place when the instance is
                    // initialised.
                    instance.HuntAlone = !mPack;
                    instance.Init(ref parameters);
                    return instance;
                }



                
                #region IOverridesVisualType


                /// <summary>
                /// Shows the interaction with the trait visual style.
                /// </summary>
                public InteractionVisualTypes GetVisualType { get { return InteractionVisualTypes.Trait; } }

                #endregion

                #region IHasTraitIcon
                /// <summary>
                /// The werewolf trait icon, from the EP7 resource group.
                /// </summary>
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }

                #endregion

            }
           
		}
        /// <summary>
        /// Nested directly in Terrain but derives from WerewolfHuntTerrain, so it reuses the base
        /// hunt and only forces what is found.
        /// </summary>
        sealed class HuntFor : WerewolfHuntTerrain
        {
			/// <summary>
			/// Definition.Test fails when Lycanthropy is below this, so level 5 qualifies and level
			/// 4 does not.
			/// </summary>
			[Tunable, TunableComment("Min Level for Sim to be able to hunt for.")]
			static int kLevelToHuntFor = 5;


            /// <summary>
            /// Set only by Definition.CreateInstance; otherwise it keeps the enum default,
            /// WWH_Metals.
            /// </summary>
            private FoundTypes mHuntFor;
            private bool mPack;

			/// <summary>
			/// After the WWH_Nothing guard, it overwrites mForceFind and HuntAlone, then runs the
			/// ordinary hunt.
			/// </summary>
			protected override bool Run()
			{
				if (mHuntFor == FoundTypes.WWH_Nothing)
				{
					return false;
				}

            	mForceFind = mHuntFor;
            	HuntAlone = !mPack;
                return base.Run();
            }

            /// <summary>
            /// The parameterless Definition leaves mLocalizeStringKey empty and mHuntFor at
            /// WWH_Metals.
            /// </summary>
            new static public readonly InteractionDefinition SingletonHuntFor = new Definition();
            sealed class Definition : InteractionDefinition<Sim, Terrain, HuntFor>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                FoundTypes mHuntFor;
                /// <summary>
                /// Empty only for the parameterless Definition, which switches GetInteractionName
                /// to the generic path name.
                /// </summary>
                string mLocalizeStringKey = string.Empty;
                bool mPack;

                public Definition() { }
                /// <summary>
                /// The key is the enum member name, for example "WWH_Gems".
                /// </summary>
                public Definition(FoundTypes huntFor, bool pack)
                {
                    mLocalizeStringKey = huntFor.ToString();
                    mHuntFor = huntFor;
                    mPack = pack;
                }

                /// <summary>
                /// Performs the same checks as the plain hunt's Test; the skill gate is in the
                /// other overload.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult lResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (!InteractionDefinitionUtilities.IsPass(lResult))
                    {
                        return lResult;
                    }

                    if (parameters.Actor.SimDescription.IsPet ||
                      !parameters.Actor.SimDescription.IsWerewolf ||
                      !parameters.Actor.TraitManager.HasElement(TraitNames.LycanthropyWerewolf)
                    )
                    {
                        return InteractionTestResult.GenericFail;
                    }
					//check for a valid terrain type.
					bool isValid = false ;
					
					TerrainTypes lTypes = World.GetTerrainSurfaceType( parameters.Hit.mPoint ) ;
					foreach (TerrainTypes lType in  kValidTerrainTypes)
					{
						if( lTypes == lType )
						{
							isValid = true ;
							break ;
						}
					}
					
					if( !isValid ) { return InteractionTestResult.GenericFail ; }



                    if (parameters.Hit.mType != GameObjectHitType.None)
                    {
                        if (!GoHere.SharedGoHereTests(ref parameters)) { return InteractionTestResult.GenericFail; }


                        //no routing in interaction  if pet or the route fails
                        Route lr = parameters.Actor.CreateRoute();
                        if (!lr.IsPointRoutable(parameters.Hit.mPoint)) { return InteractionTestResult.GenericFail; }
                    }
                    
                    if( parameters.Actor.BuffManager.HasElement( BuffNames.Fatigued ) )
                    {
                        return InteractionTestResult.GenericFail ;
                    }

                    return InteractionTestResult.Pass;

                }
                /// <summary>
                /// Fails when the Sim has no Lycanthropy skill or its level is below
                /// kLevelToHuntFor.
                /// </summary>
                protected override bool Test(Actors.Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.SkillManager.HasElement(SkillNames.Lycanthropy) ||
                        actor.SkillManager.GetElement(SkillNames.Lycanthropy).SkillLevel < kLevelToHuntFor)
                    {
                        return false;
                    }

                    return true;
                }
    
                /// <summary>
                /// Places the three targets under a solo or pack submenu whose label ends in an
                /// ellipsis.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    string key = "Gameplay/Abstracts/ScriptObject/WerewolfHuntFor:Path";
                    if (mPack) key = "Gameplay/Abstracts/ScriptObject/WerewolfHuntForWithPack:Path";

                    return new string[] { Localization.LocalizeString( key ) + Localization.Ellipsis };
                }

                protected override string GetInteractionName(Actors.Sim actor, Terrain target, InteractionObjectPair iop)
                {
                   
                    // Builds keys such as
                    // "Gameplay/Abstracts/ScriptObject/WerewolfHuntFor:WWH_Insects".
                    if(mLocalizeStringKey  != string.Empty )  return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/WerewolfHuntFor:" + mLocalizeStringKey );

                    return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/WerewolfHuntFor:Path") +Localization.Ellipsis;
                }

                /// <summary>
                /// Always adds three solo entries, plus three pack entries in a pack, for up to
                /// six. WWH_Nothing is never offered.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Actors.Sim actor, Terrain target, List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(FoundTypes.WWH_Gems, false), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(FoundTypes.WWH_Insects, false), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(FoundTypes.WWH_Metals, false), iop.Target));

                    bool inPack = false;
                    if (actor.IsInGroupOrPackSituation(out inPack))
                        if (inPack)
                        {
                            results.Add(new InteractionObjectPair(new Definition(FoundTypes.WWH_Gems, true), iop.Target));
                            results.Add(new InteractionObjectPair(new Definition(FoundTypes.WWH_Insects, true), iop.Target));
                            results.Add(new InteractionObjectPair(new Definition(FoundTypes.WWH_Metals, true), iop.Target));
                        }
                }

                /// <summary>
                /// Copies the target type and pack flag onto the instance; Run turns these into
                /// mForceFind and HuntAlone.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    HuntFor instance = new HuntFor();
                    instance.mHuntFor = mHuntFor;
                    instance.mPack = mPack;
                    instance.Init(ref parameters);
                    return instance;
                }

                #region IOverridesVisualType


                public InteractionVisualTypes GetVisualType { get { return InteractionVisualTypes.Trait; } }

                #endregion

                #region IHasTraitIcon
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }

                #endregion

                #region IHasMenuPathIcon
                /// <summary>
                /// The submenu uses the same werewolf trait icon as the entries.
                /// </summary>
                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_LyncanthropyWerewolf_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                #endregion

            }

        }
    }
}
