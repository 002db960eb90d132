/*
 * An abstract, persistable base for occult types. CanAdd decides whether a Sim may take this type,
 * and subclasses supply the type flag, the add and remove logic and the info update.
 * SetupInstantiatedSim calls SetupSimHandlers, so subclasses can hook in either place.
 * CreateUniform builds a cached outfit from a named outfit resource, and OverlayUniform adds that
 * outfit to a Sim's description.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Roles;
using Sims3.UI.Controller;
using Cm = Sims3.Gameplay.Actors.Sim.WalkStyle;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public abstract class OccultBaseClass
	{
		/// <summary>
		/// Any one rule rejects the Sim: the Sim is a styler's job target, holds a proprietor role,
		/// has occult types other than exactly this class's, or is an alien. A Sim with no occult
		/// types, or with only this class's type, passes the occult check.
		/// </summary>
		public virtual bool CanAdd(SimDescription simDes, bool fromRestore)
		{
			Sim createdSim = simDes.CreatedSim;
			// The stylist check needs an instantiated Sim, so it is skipped when none exists.
			if (createdSim != null)
			{
				if (Stylist.IsStyleeJobTargetOfAnyStyler(createdSim))
				{
					return false;
				}
			}
			if (simDes.AssignedRole != null)
			{
				if (simDes.AssignedRole.Type == Role.RoleType.Proprietor)
				{
					return false;
				}
			}
			if (simDes.OccultManager.HasAnyOccultType())
			{
				// This compares the whole set of types, so a Sim holding this type plus another
				// one fails.
				if (simDes.OccultManager.CurrentOccultTypes != ClassOccultType)
				{
					return false;
				}
			}
			if (simDes.IsAlien)
			{
				return false;
			}
			return true;
		}

		public ReactionBroadcaster ReactionBroadcaster;

		public abstract void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore);

		public abstract void OnRemoval(SimDescription simDes);

		public abstract OccultTypes ClassOccultType { get; }

		public List<Sim> SimsReacted;

		public Cm RequestedWalkStyle;

		public abstract void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info);

		public virtual string SleepFX
		{
			get
			{
				return "zzz";
			}
		}

		public virtual void MergeOccultData(OccultBaseClass oldOccult)
		{
		}

		public virtual void FixUpOccult(SimDescription simDescription)
		{
		}

		public virtual void CreateMotives(Sim sim, InteractionScorer scorer)
		{
		}

		public virtual void SetupSimHandlers()
		{
		}

		/// <summary>
		/// An override that does not call the base version leaves SetupSimHandlers unrun.
		/// </summary>
		public virtual void SetupInstantiatedSim(Sim owningSim)
		{
			SetupSimHandlers();
		}

		/// <summary>
		/// Nothing is added when no uniform can be built. Special outfits are stored under the
		/// source uniform name.
		/// </summary>
		protected static void OverlayUniform(SimDescription simDescription, string sourceUniformName, ProductVersion uniformProductVersion, OutfitCategories outfitCategory, CASSkinTones skinTone, float skinToneIndex)
		{
			SimOutfit simOutfit = CreateUniform(sourceUniformName, simDescription.Age, uniformProductVersion, skinTone, skinToneIndex);
			if (simOutfit != null)
			{
				if (outfitCategory == OutfitCategories.Special)
				{
					simDescription.AddSpecialOutfit(simOutfit, sourceUniformName);
				}
				else
				{
					simDescription.AddOutfit(simOutfit, outfitCategory, true);
				}
			}
		}

		protected static SimOutfit CreateUniform(string sourceUniformName, CASAgeGenderFlags uniformAge, ProductVersion uniformProductVersion, CASSkinTones skinTone, float skinToneIndex)
		{
			if (string.IsNullOrEmpty(sourceUniformName))
			{
				return null;
			}
			// The source name "Foo" caches as "OccultManager.CreateOutfit_FooInstance".
			string uniformName = "OccultManager.CreateOutfit_" + sourceUniformName + "Instance";
			ResourceKey origOutfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(sourceUniformName, uniformProductVersion);
			SimOutfit simOutfit = new SimOutfit(origOutfitKey);
			if (simOutfit.IsValid)
			{
				SimBuilder simBuilder = new SimBuilder();
				simBuilder.UseCompression = true;
				simBuilder.Age = uniformAge;
				// A zero skin tone leaves the builder's default skin in place.
				if (skinTone != 0)
				{
					simBuilder.SkinTone = new ResourceKey((ulong)skinTone, 55867754u, 0u);
					simBuilder.SkinToneIndex = skinToneIndex;
				}
				OutfitUtils.SetAutomaticModifiers(simBuilder);
				OutfitUtils.SetOutfit(simBuilder, simOutfit, null);
				ResourceKey outfitKey = simBuilder.CacheOutfit(uniformName);
				// The builder is released once the outfit is cached. The result points only at the
				// cached key.
				simBuilder.Dispose();
				SimOutfit result = new SimOutfit(outfitKey);
				return result;
			}
			// An invalid source outfit resource yields null, as an empty name does.
			return null;
		}
	}
}
