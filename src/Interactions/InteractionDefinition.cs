/*
 * Provides the typed base for interaction definitions. Callers pass IActor and IGameObject values,
 * and the code casts them to TActor and TTarget before handing them to the protected typed hooks.
 * Test runs tuning, availability, common and special-case checks in a fixed order and stops at the
 * first nonzero result. The CreateInstance variants build a TInteraction, initialize it from the
 * parameters and then configure it. Helper methods fill object-picker headers and an All tab plus
 * an optional Friends tab. Each Sim row gets a thumbnail-and-name column, a relationship column
 * and any extra text columns.
 */
using System;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Autonomy;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.UI.Hud;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.UI.Store;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.TuningValues;

using ObjectPicker = Sims3.UI.ObjectPicker;
namespace Sims3.Gameplay.Interactions
{
    [Persistable]
    public abstract class InteractionDefinition<TActor, TTarget, TInteraction> : InteractionDefinition
        where TActor : class, IActor
        where TTarget : class, IGameObject
        where TInteraction : InteractionInstance, new()
    {
        /// <summary>
        /// Subclasses supply their own check here. The full Test calls it only after every generic
        /// check has passed, and the actorless Test may pass a null actor.
        /// </summary>
        protected abstract bool Test(TActor actor, TTarget target, bool isAutonomous,
                                     ref GreyedOutTooltipCallback greyedOutTooltipCallback);

        /// <summary>
        /// When tuning is present, the name is localized with a key built from the target's runtime
        /// type. Without tuning, a short name is guessed from the definition's type.
        /// </summary>
        protected virtual string GetInteractionName(TActor actor, TTarget target, InteractionObjectPair iop)
        {
            InteractionTuning interactionTuning = iop.Tuning;
            string text = string.Empty;
            if (interactionTuning != null)
            {
                // A null target falls back to the declared TTarget type so that a key can still be
                // built.
                Type targetType = (target == null) ? typeof(TTarget) : target.GetType();
                string localizationKey = InteractionDefinitionUtilities.GetInteractionLocalizationKey(targetType, iop);
                // Only a Sim actor can choose the female text. Any other actor gets the non-female
                // form.
                bool isFemale = ((actor is Sim) ? ((Sim)(object)actor).IsFemale : false);
                return Localization.LocalizeString(isFemale, localizationKey, new object[]
				{
				});
			}
			else
			{
				text = InteractionDefinitionUtilities.GuessShortInteractionNameFromType(iop);
				bool flag = Attribute.IsDefined(iop.InteractionDefinition.GetType(), typeof(DoesntRequireTuningAttribute));
				return text;
			}
		}

		/// <summary>
		/// The base returns an empty path. Overrides return the submenu path, and isFemale selects
		/// the gendered text.
		/// </summary>
		public virtual string[] GetPath(bool isFemale)
		{
			return new string[] { };
		}

		/// <summary>
		/// Typed hook that adds the pair only when it is still valid. Overrides may add more pairs
		/// or different pairs.
		/// </summary>
		protected virtual void AddInteractions(InteractionObjectPair iop, TActor actor, TTarget target, List<InteractionObjectPair> results)
		{
			if (iop.CheckIfInteractionValid())
			{
				results.Add(iop);
			}
		}

		public virtual void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
		{
			listObjs = null;
			headers = null;
			NumSelectableRows = 0;
		}

		public virtual MenuItem.ObjectPickerTitleDelegate GetPickerTitleDelegate()
		{
			return null;
		}

		/// <summary>
		/// The pair is checked twice, here and again in the typed hook. A null target returns
		/// before the casts, which would throw on wrongly typed arguments.
		/// </summary>
		public void AddInteractions(InteractionObjectPair iop, IActor actor, List<InteractionObjectPair> results)
		{
			if (iop.Target == null || !iop.CheckIfInteractionValid())
			{
				return;
			}
			AddInteractions(iop, (TActor)actor, (TTarget)iop.Target, results);
		}

		/// <summary>
		/// Same as PopulateSimPicker, but only the All tab is produced.
		/// </summary>
		protected void PopulateSimPickerAndHideTabs(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, List<Sim> sims, bool includeActor)
		{
			PopulateSimPicker(parameters.Actor as Sim, ref parameters, out listObjs, out headers, sims, includeActor, true);
		}

		protected void PopulateSimPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, List<Sim> sims, bool includeActor)
		{
			PopulateSimPicker(parameters.Actor as Sim, ref parameters, out listObjs, out headers, sims, includeActor, false);
		}

		/// <summary>
		/// Builds rows only when an actor is given. With a null actor, both lists stay empty but
		/// not null.
		/// </summary>
		protected void PopulateSimPicker(Sim actor, ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, List<Sim> sims, bool includeActor, bool hideTabs)
		{
			headers = new List<ObjectPicker.HeaderInfo>();
			listObjs = new List<ObjectPicker.TabInfo>();
			// The Sim column is 230 wide and the relationship column is 40 wide.
			headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:LastName", 230));
			headers.Add(new ObjectPicker.HeaderInfo("glb_i_relationship_sort_r2", "Ui/Tooltip/ObjectPicker:Relationship", 40, true));
			if (actor != null)
			{
				ObjectPicker.TabInfo friendlyTab = new ObjectPicker.TabInfo("shop_all_r2", Localization.LocalizeString("Ui/Caption/ObjectPicker:All", new object[0]), new List<ObjectPicker.RowInfo>());
				ObjectPicker.TabInfo tabInfo = new ObjectPicker.TabInfo("glb_i_friends_r2", Localization.LocalizeString("Ui/Caption/ObjectPicker:Friends", new object[0]), new List<ObjectPicker.RowInfo>());
				SimDescription simDescription = actor.SimDescription;
				ulong simDescriptionId = simDescription.SimDescriptionId;
				foreach (Sim sim in sims)
				{
					// The actor is skipped before the null check, so a null entry is skipped by
					// the next test either way.
					if (!includeActor && sim == actor)
					{
						continue;
					}
					if (sim == null)
					{
						continue;
					}
					OccultImaginaryFriend occultImaginaryFriend;
					// Imaginary friends that are not real are listed only for their owner. When
					// the target is in the world, they must also be on the target's lot.
					if (OccultImaginaryFriend.TryGetOccultFromSim(sim, out occultImaginaryFriend) && !occultImaginaryFriend.IsReal)
					{
						if (occultImaginaryFriend.OwnerSimDescriptionId != simDescriptionId)
						{
							continue;
						}
						IGameObject target = parameters.Target;
						if (target != null && target.InWorld && target.LotCurrent != sim.LotCurrent)
						{
							continue;
						}
					}
					ObjectPicker.RowInfo row = new ObjectPicker.RowInfo(sim, new List<ObjectPicker.ColumnInfo>());
					// The row fills itself and, if the Sims are friends, adds itself to the
					// Friends tab. The same row object can therefore appear in both tabs.
					PopulateSimPickerRowInfo(ref row, simDescription, sim.SimDescription, ref tabInfo, includeActor);
					friendlyTab.RowInfo.Add(row);
				}
				listObjs.Add(friendlyTab);
				// The Friends tab is added only when tabs are shown and it has at least one row.
				if (!hideTabs && tabInfo.RowInfo.Count > 0)
				{
					listObjs.Add(tabInfo);
				}
			}
		}

		protected void PopulateSimPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, List<SimDescription> sims, bool includeActor)
		{
			PopulateSimPicker(ref parameters, out listObjs, out headers, sims, includeActor, null);
		}

		/// <summary>
		/// This overload works on SimDescriptions and accepts a null actor. With no actor, only the
		/// Sim column is shown.
		/// </summary>
		protected void PopulateSimPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, List<SimDescription> sims, bool includeActor, List<SimPickerAdditionalTextColumn> additionalColumns)
		{
			headers = new List<ObjectPicker.HeaderInfo>();
			listObjs = new List<ObjectPicker.TabInfo>();
			// With an actor, the columns are 230 plus 40, giving the same 270 total as the single
			// column used without one.
			if (parameters.Actor != null)
			{
				headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:LastName", 230));
				headers.Add(new ObjectPicker.HeaderInfo("glb_i_relationship_sort_r2", "Ui/Tooltip/ObjectPicker:Relationship", 40, true));
			}
			else
			{
				headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Sim", "Ui/Tooltip/ObjectPicker:LastName", 270));
			}
			if (additionalColumns != null)
			{
				foreach (SimPickerAdditionalTextColumn tag in additionalColumns)
				{
					headers.Add(new ObjectPicker.HeaderInfo(tag.HeaderTextId, tag.HeaderTooltipId, tag.Width));
				}
			}
			Sim sim = parameters.Actor as Sim;
			SimDescription simDescription = sim == null ? null : sim.SimDescription;
			ObjectPicker.TabInfo tabInfo = new ObjectPicker.TabInfo("shop_all_r2", Localization.LocalizeString("Ui/Caption/ObjectPicker:All", new object[0]), new List<ObjectPicker.RowInfo>());
			ObjectPicker.TabInfo tabInfo2 = new ObjectPicker.TabInfo("glb_i_friends_r2", Localization.LocalizeString("Ui/Caption/ObjectPicker:Friends", new object[0]), new List<ObjectPicker.RowInfo>());
			foreach (SimDescription simDescription2 in sims)
			{
				if (!includeActor && simDescription2 == simDescription)
				{
					continue;
				}
				if (simDescription2 == null)
				{
					continue;
				}
				ObjectPicker.RowInfo row = new ObjectPicker.RowInfo(simDescription2, new List<ObjectPicker.ColumnInfo>());
				// The optional extra columns add one header above and one cell per row, so the
				// header list and each row line up.
				PopulateSimPickerRowInfo(ref row, simDescription, simDescription2, ref tabInfo2, includeActor, additionalColumns);
				tabInfo.RowInfo.Add(row);
			}
			listObjs.Add(tabInfo);
			if (tabInfo2.RowInfo.Count > 0)
			{
				listObjs.Add(tabInfo2);
			}
		}

		protected delegate string CellTextCallback(SimDescription actor, SimDescription simDescription);

		/// <summary>
		/// Describes an extra text column: its header text, tooltip and width, and the callback
		/// that supplies each row's cell text.
		/// </summary>
		protected struct SimPickerAdditionalTextColumn
		{
			public string HeaderTextId;

			public string HeaderTooltipId;

			public int Width;

			public CellTextCallback GetCellText;
		}

		private void PopulateSimPickerRowInfo(ref ObjectPicker.RowInfo row, SimDescription Actor, SimDescription member, ref ObjectPicker.TabInfo friendsTab, bool includeActor)
		{
			PopulateSimPickerRowInfo(ref row, Actor, member, ref friendsTab, includeActor, null);
		}

		/// <summary>
		/// A null member leaves the row with no columns. A null Actor skips the relationship column
		/// entirely.
		/// </summary>
		private void PopulateSimPickerRowInfo(ref ObjectPicker.RowInfo row, SimDescription Actor, SimDescription member, ref ObjectPicker.TabInfo friendsTab, bool includeActor, List<SimPickerAdditionalTextColumn> additionalColumns)
		{
			if (member == null)
			{
				return;
			}
			ThumbnailKey key = member.GetThumbnailKey(ThumbnailSize.Large, 0);
			List<ObjectPicker.ColumnInfo> columnInfo = row.ColumnInfo;
			columnInfo.Add(new ObjectPicker.ThumbAndTextColumn(key, member.FullName));
			if (Actor != null)
			{
				// The relationship is looked up from the member toward the actor. Passing false
				// looks it up without creating one.
				Relationship relationship = Relationship.Get(member, Actor, false);
				if (relationship != null)
				{
					LTRData lTRData = LTRData.Get(relationship.LTR.CurrentLTR);
					string relationshipText = lTRData.GetRelationshipText(Actor, member);
					columnInfo.Add(new ObjectPicker.RelationshipColumn(relationship.LTR.Liking, relationshipText, relationship.LTR.CurrentLTR, relationship.IsPetToPetRelationship));
					// Friends are added to the Friends tab here, so callers only need to add each
					// row to the All tab themselves.
					if (relationship.AreFriends())
					{
						friendsTab.RowInfo.Add(row);
					}
				}
				else if (includeActor && member == Actor)
				{
					columnInfo.Add(new ObjectPicker.RelationshipColumn(member.IsPet && Actor.IsPet));
				}
				else
				{
					// Any other Sim with no relationship is shown as a Stranger with zero liking,
					// localized by the actor's gender.
					columnInfo.Add(new ObjectPicker.RelationshipColumn(0f, Localization.LocalizeString(Actor.IsFemale, "Gameplay/Excel/Socializing/LTR:Stranger", new object[0]), LongTermRelationshipTypes.Stranger, member.IsPet && Actor.IsPet));
				}
			}
			if (additionalColumns != null)
			{
				foreach (SimPickerAdditionalTextColumn additionalColumn in additionalColumns)
				{
					// GetCellText is called with Actor, which can be null when the picker has no
					// actor.
					columnInfo.Add(new ObjectPicker.TextColumn(additionalColumn.GetCellText(Actor, member)));
				}
			}
		}

		/// <summary>
		/// Casts the parameters' actor and target to the typed overload. A wrong type throws here.
		/// </summary>
		public virtual string GetInteractionName(ref InteractionInstanceParameters parameters)
		{
			return GetInteractionName((TActor)parameters.Actor, (TTarget)parameters.Target, parameters.InteractionObjectPair);
		}

		string InteractionDefinition.GetInteractionName(IActor actor, IGameObject target, InteractionObjectPair iop)
		{
			return GetInteractionName((TActor)actor, (TTarget)target, iop);
		}

		/// <summary>
		/// Returns the first nonzero result from an ordered chain of checks. The order is: null
		/// actor, null target, the target or any of its parents being held by the drag tool, tuning
		/// flags and availability, common tests, special-case tests, the typed Test, the
		/// availability tooltip, and finally the special-case tooltip tests.
		/// </summary>
		public virtual InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			InteractionTestResult interactionTestResult = InteractionTestResult.GenericFail;
			TActor val = parameters.Actor as TActor;
			TTarget val2 = parameters.Target as TTarget;
			if (val == null)
			{
				return InteractionTestResult.Root_Null_Actor;
			}
			if (val2 == null)
			{
				return InteractionTestResult.Root_Null_Target;
			}
			Sim sim = val as Sim;
			IGameObject gameObject = val2;
			IGameObject gameObject2;
			// This walks up the parent chain, so an object sitting on a dragged object also fails.
			for (gameObject2 = val2; gameObject2 != null; gameObject2 = gameObject2.Parent)
			{
				if (gameObject2 == Sims3.Gameplay.UI.LiveDragHelperModel.CachedTopDraggedObject)
				{
					return InteractionTestResult.Root_TargetOnHandTool;
				}
			}
			// flag stays true unless the actor's nonzero work motive is met by this interaction's
			// tradeoff. In that case the DisallowAutonomous and availability checks are skipped.
			bool flag = true;
			InteractionTuning tuning = parameters.InteractionObjectPair.Tuning;
			Tradeoff tradeoff = ((tuning != null) ? tuning.mTradeoff : null);
			if (tuning != null)
			{
				CommodityKind workMotive = val.WorkMotive;
				if (workMotive != 0 && tradeoff.SatisfiesCommodity(workMotive))
				{
					flag = false;
				}
				if (parameters.Autonomous)
				{
					if (tuning.HasFlags(InteractionTuning.FlagField.DisallowAutonomous) && flag)
					{
						return InteractionTestResult.Tuning_DisallowAutonomous;
					}
					// An autonomous fun-exit interaction fails when the actor's fun motive test
					// passes.
					if (tradeoff.FunExit && val.Motives.FunInteractionTest(false))
					{
						return InteractionTestResult.Tuning_FunInteractionTest;
					}
				}
				else if (tuning.HasFlags(InteractionTuning.FlagField.DisallowUserDirected))
				{
					return InteractionTestResult.Tuning_DisallowUserDirected;
				}
				if (val.IsSelectable && tuning.HasFlags(InteractionTuning.FlagField.DisallowPlayerSim))
				{
					return InteractionTestResult.Tuning_DisallowPlayerSim;
				}
				if (flag)
				{
					interactionTestResult = val.Autonomy.CheckAvailability(parameters.Autonomous, tuning.Availability, parameters.InteractionObjectPair);
					if (interactionTestResult != 0)
					{
						return interactionTestResult;
					}
				}
			}
			// The autonomy cache is refreshed for this target before the common and special-case
			// tests run.
			val.Autonomy.UpdateCacheIfNeeded(val2);
			interactionTestResult = InteractionDefinitionUtilities.CommonTests(this, sim, gameObject, parameters);
			if (interactionTestResult != 0)
			{
				return interactionTestResult;
			}
			// Meta-interaction definitions use their own set of special-case tests instead of the
			// general set.
			if (this is IMetaInteractionDefinition)
			{
				interactionTestResult = MetaInteractionDefinitionUtilities.SpecialCaseTests(sim, gameObject, parameters);
			}
			else
			{
				interactionTestResult = InteractionDefinitionUtilities.SpecialCaseTests(this, sim, gameObject, parameters);
			}
			if (interactionTestResult != 0)
			{
				return interactionTestResult;
			}
			// The subclass check runs only after the generic checks, so it can rely on a non-null
			// actor and target.
			if (!Test(val, val2, parameters.Autonomous, ref greyedOutTooltipCallback))
			{
				return InteractionTestResult.Def_TestFailed;
			}
			if (tuning != null)
			{
				// Availability is rechecked here, whatever flag is. This pass can set the
				// greyed-out tooltip.
				interactionTestResult = val.Autonomy.CheckAvailabilityTooltip(this, val2, tuning.Availability, parameters, tradeoff, ref greyedOutTooltipCallback);
				if (interactionTestResult != 0)
				{
					return interactionTestResult;
				}
			}
			interactionTestResult = InteractionDefinitionUtilities.SpecialCaseTooltipTests(this, sim, gameObject, parameters, ref greyedOutTooltipCallback);
			if (interactionTestResult != 0)
			{
				return interactionTestResult;
			}
			return InteractionTestResult.Pass;
		}

		/// <summary>
		/// Creates an instance of this interaction for the passed in target and actor.
		/// </summary>
		/// <returns>A configured instance of the interaction</returns>
		public InteractionInstance CreateInstance(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer)
		{
			// The pair wraps this definition and the target. Its Tuning is what Test and
			// GetInteractionName read later.
			InteractionObjectPair interaction = new InteractionObjectPair(this, target);

			InteractionInstanceParameters parameters = new InteractionInstanceParameters(interaction, actor, priority, isAutonomous, cancellableByPlayer);
			InteractionInstance result = CreateInstance(ref parameters);
			result.ConfigureInteraction();
			return result;
		}

		/// <summary>
		/// Creates an instance of this interaction with callbacks for the passed in target and actor.
		/// </summary>
		/// <returns>A configured instance of the interaction</returns>
		public InteractionInstance CreateInstanceWithCallbacks(IGameObject target, IActor actor, InteractionPriority priority, bool isAutonomous, bool cancellableByPlayer, Callback onStart, Callback onComplete, Callback onFailed)
		{
			// Same as CreateInstance, but the pair also carries the start, complete and failed
			// callbacks.
			IopWithCallbacks interaction = new IopWithCallbacks(this, target, onStart, onComplete, onFailed);
			InteractionInstanceParameters parameters = new InteractionInstanceParameters(interaction, actor, priority, isAutonomous, cancellableByPlayer);
			InteractionInstance result = CreateInstance(ref parameters);
			result.ConfigureInteraction();
			return result;
		}

		/// <summary>
		/// Like every public creation path, this configures the instance right after creating it,
		/// so actorless instances drop their actor.
		/// </summary>
		InteractionInstance InteractionDefinition.CreateInstanceFromParameters(ref InteractionInstanceParameters parameters)
		{
			InteractionInstance interactionInstance = CreateInstance(ref parameters);
			interactionInstance.ConfigureInteraction();
			return interactionInstance;
		}

		/// <summary>
		/// Overrides that replace this method must still return an initialized instance. The
		/// callers configure it afterwards, not here.
		/// </summary>
		protected virtual InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
		{
			TInteraction result = new TInteraction();
			result.Init(ref parameters);
			return result;
		}
	}
}
