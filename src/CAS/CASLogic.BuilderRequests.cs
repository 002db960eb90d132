using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.CAS
{
	public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
	{
		///////////////////////////////////////////////////////////////////////
		#region Internal Builder Modification Methods:
		///////////////////////////////////////////////////////////////////////

		// Changes to the builder are placed as requests on the operation stack,
		// so that any change can be undone.
		#region Builder Functions (Step Methods)

		public void ReplacePart( CASPart newPart, string preset )
		{
			List<CASPart> wornParts = 
            mBuilder.GetWornParts(new BodyTypes[1] { newPart.BodyType });

			// The same part is already worn: only apply the preset to it.
			if (wornParts.Count > 0 && newPart.Key == wornParts[0].Key)
			{
		        CASOperationStack.Instance.Active.AddStep(
					new ApplyPresetStringToPartStep(newPart, preset));
			}
			else
			{
				// Body types that allow multiples keep their current parts, and the new part is
				// added beside them.
				if ( !BodyTypeCanHaveMultiples(newPart.BodyType) )
				{
					RemoveSlotParts(newPart.BodyType);
				}
				RequestAddPart(newPart, preset);

				// The dependency rules below run only when the "enableCABEditing" command-line
				// switch is absent. With the switch present, conflicting parts can stay on
				// together.
				if (CommandLine.FindSwitch("enableCABEditing") == null)
				{
					// check for part dependencies here:
					switch (newPart.BodyType)
					{
						// garters and socks can't be worn together:
						case BodyTypes.RightGarter:
							RemoveSlotParts(BodyTypes.Socks);
							break;

						case BodyTypes.LeftGarter:
							RemoveSlotParts(BodyTypes.Socks);
							break;

						case BodyTypes.Socks:
							RemoveSlotParts(BodyTypes.LeftGarter);
							RemoveSlotParts(BodyTypes.RightGarter);
							break;
				
						// a full body outfit replaces the separate top and bottom.
						case BodyTypes.FullBody:
							// Both separates are removed; the full body part itself was already
							// added above.
							RemoveSlotParts(BodyTypes.LowerBody);
							RemoveSlotParts(BodyTypes.UpperBody);
							break;

						// a bottom without a top: drop the full body and add a random top.
						case BodyTypes.LowerBody:
							// A lower body is kept complete only when no top is worn. The full
							// body is removed and a random top is added, so the sim is never left
							// with half an outfit.
							if (mBuilder.GetWornParts(new BodyTypes[1] { BodyTypes.UpperBody }).Count == 0)
							{
								RemoveSlotParts(BodyTypes.FullBody);
								AddRandomPartAndPreset(BodyTypes.UpperBody);
							}
							break;
						// same for a top without a bottom...
						case BodyTypes.UpperBody:
							// This mirrors the LowerBody case: with no bottom worn, the full body
							// is removed and a random bottom is added.
							if (mBuilder.GetWornParts(new BodyTypes[1] { BodyTypes.LowerBody }).Count == 0)
							{
								RemoveSlotParts(BodyTypes.FullBody);
								AddRandomPartAndPreset(BodyTypes.LowerBody);
							}
							break;
					}
				}
			}
			        
			return;
 
		}
		
		public void RequestAddPartAndCommitPreset(CASPart part, KeyValuePair<string,Dictionary<string,Complate>> preset)
		{
				CASOperationStack.Instance.Push(new AddPartAndCommitPresetEntryOperation(part, preset));
		}

		public void RequestCommitPresetToPart(CASPart part, string preset)
		{
				CASOperationStack.Instance.Push(new CommitPresetStringToPartOperation(part, preset));
		}

		public void RequestCommitPresetToPart(CASPart part, KeyValuePair<string,Dictionary<string,Complate>> preset)
		{
				CASOperationStack.Instance.Push(new CommitPresetEntryToPartOperation(part, preset));
		}


		public void RequestCommitPresetToPart(CASPart part, string preset, bool finalize)
		{
			// Redo is cleared before the merge check, so both the update path and the push path
			// drop redo history.
			CASOperationStack.Instance.RequestClearRedo();

			// While the top operation for this part is not finalized, update it instead of
			// pushing a new one, so that one gesture makes a single undoable operation.
			CommitPresetStringToPartOperation curOp = CASOperationStack.Instance.Top() as CommitPresetStringToPartOperation;
			// The part key must match, so editing a different part always starts a new undoable
			// operation even when the top one is still open.
			if (curOp != null && !curOp.Finalize && curOp.Part.Key == part.Key)
			{
				// Part is reassigned as well as Preset, so the operation holds the latest CASPart
				// value passed in for the same key.
				curOp.Part = part;
				curOp.Preset = preset;
				curOp.Finalize = finalize;
				// A merged update changes no stack entry, so a reapply is requested to show the
				// new values.
				RequestReapply();
				return;
			}

			curOp = new CommitPresetStringToPartOperation(part, preset);
			curOp.Finalize = finalize;
			CASOperationStack.Instance.Push(curOp);
		}

		public void RequestCommitPresetToPart(CASPart part, KeyValuePair<string,Dictionary<string,Complate>> preset, bool finalize)
		{
			CASOperationStack.Instance.RequestClearRedo();

			// While the top operation for this part is not finalized, update it instead of
			// pushing a new one, so that one gesture makes a single undoable operation.
			CommitPresetEntryToPartOperation curOp = CASOperationStack.Instance.Top() as CommitPresetEntryToPartOperation;
			if (curOp != null && !curOp.Finalize && curOp.Part.Key == part.Key)
			{
				curOp.Part = part;
				curOp.Preset = preset;
				curOp.Finalize = finalize;
				RequestReapply();
				return;
			}

			curOp = new CommitPresetEntryToPartOperation(part, preset);

			curOp.Finalize = finalize;
			CASOperationStack.Instance.Push(curOp);
		}

		public void RequestFinalizeCommitPresetToPart()
		{
			CASOperationStack.Instance.RequestClearRedo();

			// Finalization is checked on both Top() and Active, because the operation being edited
			// may sit in either place. Flagging both means the next gesture pushes a new operation
			// instead of merging into this one.
			CommitPresetEntryToPartOperation curOp = CASOperationStack.Instance.Top() as CommitPresetEntryToPartOperation;

			if (curOp != null && !curOp.Finalize)
			{
				curOp.Finalize = true;
			}

			curOp = CASOperationStack.Instance.Active as CommitPresetEntryToPartOperation;

			if (curOp != null && !curOp.Finalize)
			{
				curOp.Finalize = true;
			}

			// Both preset operation types are finalized, since the caller does not say which kind
			// of commit is in progress.
			CommitPresetStringToPartOperation curOpString = CASOperationStack.Instance.Top() as CommitPresetStringToPartOperation;

			if (curOpString != null && !curOpString.Finalize)
			{
				curOpString.Finalize = true;
			}

			curOpString = CASOperationStack.Instance.Active as CommitPresetStringToPartOperation;

			if (curOpString != null && !curOpString.Finalize)
			{
				curOpString.Finalize = true;
			}
		}

		public void RequestPeltHueShift(Vector3 targetHSV, CASPart basePart, List<CASPart> partsToShift, bool finalize)
		{
			CASOperationStack.Instance.RequestClearRedo();

			// While the top hue shift is not finalized, update it instead of
			// pushing a new one, so that one gesture makes a single undoable operation.
			HueShiftPeltOperation curOp = CASOperationStack.Instance.Top() as HueShiftPeltOperation;
			// Unlike the other merge checks, this one does not compare parts, so any unfinalized
			// hue shift on top is updated even if basePart differs.
			if (curOp != null && !curOp.Finalize)
			{
				curOp.TargetHSV = targetHSV;
				curOp.Finalize = finalize;
				RequestReapply();
				return;
			}

			if (curOp != null)
			{
				// A finalized hue shift on top is not changed; the new operation carries over that
				// operation's source HSVs and its target, so the new shift starts from where the
				// last one ended.
				curOp = new HueShiftPeltOperation(targetHSV, basePart, partsToShift, curOp.SourceHSVs, curOp.TargetHSV);
			}
			else
			{
				// With no earlier hue shift on the stack there is nothing to carry over, so null
				// source HSVs and Vector3.Invalid go in as the starting state.
				curOp = new HueShiftPeltOperation(targetHSV, basePart, partsToShift, null, Vector3.Invalid);
			}

			curOp.Finalize = finalize;
			CASOperationStack.Instance.Push(curOp);
		}

		public void RequestFinalizePeltHueShift()
		{
			CASOperationStack.Instance.RequestClearRedo();

			HueShiftPeltOperation curOp = CASOperationStack.Instance.Top() as HueShiftPeltOperation;

			if (curOp != null && !curOp.Finalize)
			{
				curOp.Finalize = true;
			}

			curOp = CASOperationStack.Instance.Active as HueShiftPeltOperation;

			if (curOp != null && !curOp.Finalize)
			{
				curOp.Finalize = true;
			}
		}

		/// <summary>
		/// This method and the two after it do not clear redo, unlike the preset and hue-shift
		/// requests above.
		/// </summary>
		public void RequestSetPeltLayersOpacity(CASPart part, List<CASPart> mLinkedParts, float newOpacity, bool finalize)
		{
			// Update the unfinalized top operation for this part instead of pushing a new one.
			SetPeltLayersOpacityOperation curOp = CASOperationStack.Instance.Top() as SetPeltLayersOpacityOperation;
			if (curOp != null && !curOp.Finalize && curOp.Part.Key == part.Key)
			{
				curOp.Opacity = newOpacity;
				curOp.Finalize = finalize;
				RequestReapply();
				return;
			}

			curOp = new SetPeltLayersOpacityOperation(part, mLinkedParts, newOpacity);

			curOp.Finalize = finalize;
			CASOperationStack.Instance.Push(curOp);
		}

		public void RequestSetPeltLayersRotation(CASPart part, List<CASPart> mLinkedParts, Vector2 centerPoint, float newRotation, bool finalize)
		{
			// Update the unfinalized top operation for this part instead of pushing a new one.
			SetPeltLayersRotationOperation curOp = CASOperationStack.Instance.Top() as SetPeltLayersRotationOperation;
			if (curOp != null && !curOp.Finalize && curOp.Part.Key == part.Key)
			{
				curOp.Rotation = newRotation;
				curOp.Finalize = finalize;
				RequestReapply();
				return;
			}

			curOp = new SetPeltLayersRotationOperation(part, mLinkedParts, centerPoint, newRotation);

			curOp.Finalize = finalize;
			CASOperationStack.Instance.Push(curOp);
		}

		public void RequestSetPeltLayersTranslationScale(CASPart part, List<CASPart> mLinkedParts, float scaleScaleX, float scaleScaleY, Vector2 newCenterPoint, Vector2 oldCenterPoint, bool finalize)
		{
			// Update the unfinalized top operation for this part instead of pushing a new one.
			SetPeltLayersTranslationScaleOperation curOp = CASOperationStack.Instance.Top() as SetPeltLayersTranslationScaleOperation;
			// OldCenterPoint is kept from when the operation was first pushed. Later updates
			// change only the scales and the new center, so the whole drag is measured from its
			// starting center.
			if (curOp != null && !curOp.Finalize && curOp.Part.Key == part.Key)
			{
				curOp.ScaleScaleX = scaleScaleX;
				curOp.ScaleScaleY = scaleScaleY;
				curOp.NewCenterPoint = newCenterPoint;
				curOp.Finalize = finalize;
				RequestReapply();
				return;
			}

			curOp = new SetPeltLayersTranslationScaleOperation(part, mLinkedParts, scaleScaleX, scaleScaleY, newCenterPoint, oldCenterPoint);

			curOp.Finalize = finalize;
			CASOperationStack.Instance.Push(curOp);
		}

		#endregion
		#region Builder Functions (Request Methods)

		/// <summary>
		/// The UI calls this method to request a blend slider change.
		/// </summary>
		/// <param name="facialBlend">The blends that we want to change.</param>
		/// <param name="amount">The amount to change the facial blend to after the UI slider has been moved.</param>
		public void RequestBlendChange( FacialBlend facialBlend, float amount )
		{

			// The current amount is read before the step is added, so undo can restore it.
			float oldBlendAmount = mBuilder.GetFacialBlend(facialBlend.GetKey());
			CASOperationStack.Instance.Active.AddStep(new BlendChangeStep(facialBlend, amount, oldBlendAmount));
		}


		/// <summary>
		/// Requests replacing the current outfit.
		/// </summary>
		public void RequestSetOutfit(SimOutfit newOutfit)
		{
			CASOperationStack.Instance.Push(new SetOutfitOperation(newOutfit));
		}

		public void RequestSetCoat(SimOutfit newOutfit, bool colorationOnly)
		{
			CASOperationStack.Instance.Push(new SetCoatOperation(newOutfit, colorationOnly));
		}

        public void RequestStateOutfit(OutfitCategories category, int index,
		                               SimOutfit newOutfit)
		{
			CASOperationStack.Instance.Push(new SetStateOutfitOperation(category, index, newOutfit));
		}

		#endregion
		#region Debug Functionality

		/// <summary>
		/// Debug dump function, used to save out the current sim appearance.
		/// </summary>
		public void DumpCASData()
		{
			if (mBuilder == null) return;

			uint fileId = 0;
			string filename = Simulator.CreateExportFile(out fileId, "CASData");

			// An id of zero means no export file was created, so nothing is written and no
			// notification is shown.
			if (fileId != 0)
			{
				CustomXmlWriter xmlWriter = new CustomXmlWriter(fileId);

				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("CASDataExport");

				foreach (CASPart part in mBuilder.Parts)
				{
					// The body type name becomes the element name. Layer parts also record which
					// layer their key maps to.
					xmlWriter.WriteStartElement(part.BodyType.ToString());
					xmlWriter.WriteElementString("Asset", CASUtils.PartDataGetName(part.Key));
					if (part.BodyType == BodyTypes.Layer)
						xmlWriter.WriteElementString("Layer", OutfitUtils.LayerFromResourceKey(part.Key).ToString());
					
					// GetPartPreset may return null; a part with no preset is written without a
					// Preset element.
					string designString = GetCurrentOutfit().GetPartPreset(part.Key);

					if (designString != null)
					{
						// convert to XmlDoc and convert references back to names
						XmlDocument doc = new XmlDocument();
						// Setting InnerXml parses the preset string, and malformed preset XML
						// throws here.
						doc.InnerXml = designString;
						ConvertKeysToNameForNode(doc);

						xmlWriter.WriteElementString("Preset", doc.InnerXml);
					}

					xmlWriter.WriteEndElement();
				}

				// Humans export skin tone, hair color and body morphs; every other species exports
				// the curl shader parameters instead.
				if (mBuilder.Species == CASAgeGenderFlags.Human)
				{
					// SkinTone section
					xmlWriter.WriteStartElement("SkinTone");
					xmlWriter.WriteElementString("Asset", CASUtils.PartDataGetName(mBuilder.SkinTone));
					xmlWriter.WriteElementString("Ramp", CASUtils.PartDataGetName(mBuilder.SkinToneRamp));
					xmlWriter.WriteElementString("Index", mBuilder.SkinToneIndex.ToString());
					xmlWriter.WriteEndElement();

					// HairColor section
					xmlWriter.WriteStartElement("HairColor");
					xmlWriter.WriteElementString("Red", mBuilder.HairBaseColor.x.ToString());
					xmlWriter.WriteElementString("Green", mBuilder.HairBaseColor.y.ToString());
					xmlWriter.WriteElementString("Blue", mBuilder.HairBaseColor.z.ToString());
					xmlWriter.WriteEndElement();

					// Body Morphs section
					xmlWriter.WriteStartElement("BodyMorphs");
					xmlWriter.WriteElementString("Fat", mBuilder.MorphFat.ToString());
					xmlWriter.WriteElementString("Fit", mBuilder.MorphFit.ToString());
					xmlWriter.WriteElementString("Thin", mBuilder.MorphThin.ToString());
					xmlWriter.WriteElementString("Special", mBuilder.MorphSpecial.ToString());
					xmlWriter.WriteEndElement();
				}
				else
				{
					xmlWriter.WriteStartElement("ShaderParams");
					xmlWriter.WriteElementString("CurlPixelRadius", mBuilder.CurlPixelRadius.ToString());
					xmlWriter.WriteElementString("NumCurls", mBuilder.NumCurls.ToString());
					xmlWriter.WriteEndElement();
				}
			
				// Facial Morphs
				xmlWriter.WriteStartElement("FacialBlends");
				foreach (ResourceKey key in mBuilder.FacialBlends)
				{
					// Keys of this TypeId are written under FacialBlends; the next loop writes
					// keys of another TypeId under FurBlends. Both read the same FacialBlends
					// collection and GetFacialBlend.
					if (key.TypeId == 0x0358B08Au)
					{
						xmlWriter.WriteElementString( CASUtils.PartDataGetName(key), mBuilder.GetFacialBlend( key) .ToString() );
					}
				}
				xmlWriter.WriteEndElement();
				//fur
				xmlWriter.WriteStartElement("FurBlends");
				foreach (ResourceKey key in mBuilder.FacialBlends)
				{
					if (key.TypeId == 0x93D84841u)
					{
						xmlWriter.WriteElementString( CASUtils.PartDataGetName(key), mBuilder.GetFacialBlend( key) .ToString() );
					}
				}
				xmlWriter.WriteEndElement();
				// Bone Deltas
				xmlWriter.WriteStartElement("BoneDeltas");
				uint boneCount = mBuilder.GetNumBones();
				
				Vector3 localPos = new Vector3();
				Vector3 localScale = new Vector3();
				Quaternion localRot = new Quaternion();

				for (uint i = 0; i < boneCount; ++i)
				{
					string boneName = mBuilder.GetBoneDelta(i, out localPos, out localRot, out localScale);

					// Bones with a null or empty name are skipped.
					if ((boneName != null) && (boneName.Length > 0))
					{
						// Only write out data for bones with actual deltas.
						if ((localPos.LengthSqr() > 0.0f) || (localRot.n != 0.0f) || (localScale.LengthSqr() > 0.0f))
						{
							CustomXmlAttribute[] boneDeltaArgs = {
								new CustomXmlAttribute("Name", boneName),
									new CustomXmlAttribute("Position", localPos.ToString()),
									new CustomXmlAttribute("Rotation", localRot.v.ToString() + ", " + localRot.n),
									new CustomXmlAttribute("Scale", localScale.ToString())
							};

							xmlWriter.WriteStartElement("BoneDelta", boneDeltaArgs);
							xmlWriter.WriteEndElement();
						}
					}
				}

				xmlWriter.WriteEndElement();

				// Finished actual data section!
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();

				StyledNotification.Format format = new StyledNotification.Format(
					"Visible sim export written to '" + filename + "'.",
					StyledNotification.NotificationStyle.kDebugAlert);
				StyledNotification.Show(format);
			}
		}

		public void ConvertKeysToNameForNode(XmlNode node)
		{
			if (node.Attributes != null)
			{
				foreach (XmlAttribute attr in node.Attributes)
				{
					// Only attributes whose value starts with "key:" are changed. The value is
					// split on ':' into type, group and instance, each parsed as hex. For example,
					// "key:A:B:C" gives TypeId 0xA, GroupId 0xB and InstanceId 0xC.
					if (String.Compare(attr.Value, 0, "key:", 0, 4) == 0)
					{
						string[] keyParts = attr.Value.Split(':');

						ResourceKey key = new ResourceKey();
						// If a field is missing or is not hex, the indexing or Parse call throws.
						key.TypeId = UInt32.Parse(keyParts[1], NumberStyles.AllowHexSpecifier);
						key.GroupId = UInt32.Parse(keyParts[2], NumberStyles.AllowHexSpecifier);
						key.InstanceId = UInt64.Parse(keyParts[3], NumberStyles.AllowHexSpecifier);

						attr.Value = CASUtils.PartDataGetName(key);
					}
				}
			}
			// The method recurses through every child, so keys nested at any depth are replaced
			// with names.
			if (node.ChildNodes != null)
			{
				foreach (XmlNode child in node.ChildNodes)
				{
					ConvertKeysToNameForNode(child);
				}
			}
		}

		#endregion
		#region Request Methods
		
		/// <summary>
		/// The UI calls this method to request removing a part.
		/// </summary>
		/// <param name="part">The cas part we want to remove.</param>
		public void RequestRemovePart( CASPart part )
		{
			CASOperationStack.Instance.Active.AddStep(new RemoveCASPartStep(part));
		}

		public void RequestRemoveParts(CASPart[] parts)
		{
			CASOperationStack.Instance.Active.AddStep(new RemoveCASPartsStep(parts));
		}
		
		/// <summary>
		/// The UI calls this method to request adding a part.  This method also
		/// applies the given preset to the part and sets up effects for robot parts.
		/// </summary>
		/// <param name="part">The part to add</param>
		public void RequestAddPart( CASPart part, string preset )
		{
			CASOperationStack.Instance.Active.AddStep( new AddCASPartStep(part) );
			CASOperationStack.Instance.Active.AddStep( new ApplyPresetStringToPartStep(part, preset) );
			// Robot parts get an extra step after the add and preset steps. Hair sets up facial
			// effects and LowerBody sets up hover effects.
			if (RobotDataManager.IsRobotPart(part.Key.InstanceId))
			{
				if (part.BodyType == BodyTypes.Hair)
				{
					List<CASPart> wornHeads = Instance.GetWornParts(BodyTypes.Hair);
					CASPart wornHead;
					// The worn part is looked up after the add step has been queued. If nothing is
					// worn, default(CASPart) is passed to the effect step.
					if (wornHeads != null && wornHeads.Count > 0)
					{
						wornHead = wornHeads[0];
					}
					else
					{
						wornHead = default(CASPart);
					}
					CASOperationStack.Instance.Active.AddStep( new SetUpRobotFacialVFXStep(wornHead) );
				}
				if (part.BodyType == BodyTypes.LowerBody)
				{
					List<CASPart> wornBottoms = Instance.GetWornParts(BodyTypes.LowerBody);
					CASPart wornBottom;
					if (wornBottoms != null && wornBottoms.Count > 0)
					{
						wornBottom = wornBottoms[0];
					}
					else
					{
						wornBottom = default(CASPart);
					}
					CASOperationStack.Instance.Active.AddStep( new SetUpRobotHoverVFXStep(wornBottom) );
				}
			}
		}

		#endregion
		#region Functional Methods

		/// <summary>
		/// Removes parts prior to trying to add an incoming part.
		/// Called by ReplacePart() to remove old part
		/// and from the CAS UI to remove a part.
		/// </summary>
		public void RemoveSlotParts( BodyTypes bodyType )
		{
			// Nothing happens if the slot is empty, so this is safe to call for conflicting slots
			// that may not be worn.
			if (SlotWorn(bodyType))
			{
				List<CASPart> existingParts = mBuilder.GetWornParts(new BodyTypes[1] { bodyType });

				// There should only be one part on the list, index 0.
				RequestRemovePart(existingParts[0]);
			}
		}

		/// <summary>
		/// Helper function for the code above, to randomly add a part to
		/// a body region if you cannot leave the region empty.
		/// </summary>
		public void AddRandomPartAndPreset(BodyTypes bodyRegion)
		{
			CASPart part = GetRandomPart(bodyRegion);
			string designPreset = "";

			// A part with no presets is added with an empty preset string.
			uint presetCount = CASUtils.PartDataNumPresets(part.Key);
			if (presetCount > 0)
			{
				designPreset = CASUtils.PartDataGetPreset(part.Key, (uint)RandomUtil.GetInt((int)(presetCount - 1)));
			}

			RequestAddPart(part, designPreset);
		}

		/// <summary>
		/// Clears out the builder and resets it to the default state of no parts, etc.
		/// </summary>
		public void RequestClearBuilder()
		{
			CASOperationStack.Instance.Push(new ClearBuilderOperation());
		}
		
		/// <summary>
		/// Clears out the operation stack.  The next operation done will be an empty builder
		/// without any of the operations from before on the stack.
		/// </summary>
		public void RequestClearStack()
		{
			CASOperationStack.Instance.Push(new ClearStackOperation());
		}
		
		public void RequestClearChangeReport()
		{
			CASChangeReporter.Instance.ClearChanges();
			// Cleared changes are marked as cancelled, so anything reading the report sees that
			// the session ended without keeping its changes.
			CASChangeReporter.Instance.CasCancelled = true;
		}

		/// <summary>
		/// Called on a button click from the tabs for outfit categories.
		/// </summary>
		/// <param name="category">The new category to set the ui to.</param>
		/// <param name="same">If the tab clicked was already active.</param>
		public void RequestSetCategory(OutfitCategories category, bool same)
		{
			// This looks at Active, not Top(). A category operation that is still active is
			// retargeted and reapplied, so repeated tab clicks stay one operation.
			Operation op = CASOperationStack.Instance.Active;
			SetCategoryOperation setCategoryOp = op as SetCategoryOperation;

			// First will redo a previous category click or click when the same category is chosen.
			if (setCategoryOp != null)
			{
				setCategoryOp.Category = category;
				RequestReapply();
			}
			else
			{
			// Second will ignore clicking the tab if it is on the same category.
				if (!same)
				{
					CASOperationStack.Instance.Push (new SetCategoryOperation(category));
				}
			}
		}

		public void RequestSetOutfitIndex(int index)
		{
			CASOperationStack.Instance.Push (new SetOutfitIndexOperation(index));
		}

		public void RequestRemoveOutfit(OutfitCategories category, int index, bool undoable)
		{
			CASOperationStack.Instance.Push(new RemoveOutfitOperation(category, index, undoable));
		}


		public void RequestAddSelectOutfit(OutfitCategories category)
		{
			CASOperationStack.Instance.Push (new AddSelectOutfitOperation(category));
		}

		/// <summary>
		/// Requests age, gender and species changes where they differ from the builder.
		/// </summary>
		public void RequestSetAgeGenderSpecies( CASAgeGenderFlags ageGenderSpecies )
		{
			// The combined flags are split with the three masks. Each part is requested only if it
			// differs from the builder, in the order age, gender, species, so each change is its
			// own operation.
			CASAgeGenderFlags newAge = (CASAgeGenderFlags)((uint)ageGenderSpecies & (uint)CASAgeGenderFlags.AgeMask);
			CASAgeGenderFlags newGender = (CASAgeGenderFlags)((uint)ageGenderSpecies & (uint)CASAgeGenderFlags.GenderMask);
			CASAgeGenderFlags newSpecies = (CASAgeGenderFlags)((uint)ageGenderSpecies & (uint)CASAgeGenderFlags.SpeciesMask);

			if (newAge != mBuilder.Age)
			    RequestAgeChange( newAge );
			
		    if (newGender != mBuilder.Gender)
		    	RequestGenderChange( newGender );

		    if (newSpecies != mBuilder.Species)
		    	RequestSpeciesChange( newSpecies );
		}

		public void RequestRandomizeFace()
		{
			CASOperationStack.Instance.Push( new RandomizeFaceOperation() );
		}

		/// <summary>
		/// The UI calls this method to request randomizing of the sim.
		/// </summary>
		public void RequestRandomizeSim()
		{
			CASOperationStack.Instance.Push(new RandomizeSimOperation());
		}

		public void RequestRandomizeRobot()
		{
			CASOperationStack.Instance.Push(new RandomizeRobotOperation());
		}

		public void RequestRandomizePetShape()
		{
			CASOperationStack.Instance.Push( new RandomizePetShapeOperation() );
		}

		public void RequestRandomizePetCoat()
		{
			CASOperationStack.Instance.Push( new RandomizePetCoatOperation() );
		}

		public void RequestRandomizePet()
		{
			CASOperationStack.Instance.Push( new RandomizePetOperation() );
		}

		/// <summary>
		/// Make a request that reapplies operations in the active stack
		/// when a request like BlendChange is made.
		/// </summary>
		public void RequestReapply()
		{
			CASOperationStack.Instance.RequestReapply();
		}

		/// <summary>
		/// Used to generate a random name.
		/// </summary>
		public void RequestRandomizeName()
		{
			CASOperationStack.Instance.Push(new RandomizeNameOperation());
		}

		///////////////////////////////////////////////////////////////////////////

		private void RandomizeDesign(CASPart part)
		{
			// The previous design string is recorded with the new preset so the step can restore
			// it on undo.
			KeyValuePair<string,Dictionary<string,Complate>> preset = OutfitUtils.GetRandomDesign( mBuilder, part ); 
			CASOperationStack.Instance.Active.AddStep(
				new ReplacePresetEntryForPartStep(part, preset, GetSingleton().mBuilder.GetDesignPresetString(part)));
		}

		#endregion

		#endregion
		///////////////////////////////////////////////////////////////////////
		#region Specific CAS Tool Setting Methods:
		///////////////////////////////////////////////////////////////////////

		// These make up the rest of the methods that can be called on the CAS model
		// in addition to the generic builder modification functions.

		/// <summary>
		/// Set the blend amount for two blends at once.
		/// </summary>
		/// <param name="blend1">The first blend to set.</param>
		/// <param name="amount1">The new blend amount for the first blend.</param>
		/// <param name="blend2">The second blend to set.</param>
		/// <param name="amount2">The new blend amount for the second blend.</param>
		public void RequestDualSetBlendAmount(BaseBlend blend1, float amount1, BaseBlend blend2, float amount2)
		{
			Operation curOp = CASOperationStack.Instance.Top();
			DualSetBlendAmountOperation dualSetBlendOp = curOp as DualSetBlendAmountOperation;

			// Update the top operation when it already sets the same pair of blends.
			if (dualSetBlendOp != null &&
				dualSetBlendOp.Blend1.GetKey().InstanceId == blend1.GetKey().InstanceId &&
				dualSetBlendOp.Blend2.GetKey().InstanceId == blend2.GetKey().InstanceId )
			{
				dualSetBlendOp.Amount1 = amount1;
				dualSetBlendOp.Amount2 = amount2;
				RequestReapply();
			}
			else
			{
				CASOperationStack.Instance.Push(new DualSetBlendAmountOperation(blend1, amount1, blend2, amount2));
			}
		}

		/// <summary>
		/// UI calls this method to request a gender change.
		/// </summary>
		public void RequestGenderChange( CASAgeGenderFlags newGender )
		{
			CASOperationStack.Instance.Push( new SetGenderOperation(newGender) );
		}

		public void RequestAgeChange( CASAgeGenderFlags newAge )
		{
			CASOperationStack.Instance.Push( new SetAgeOperation(newAge) );
		}

		public void RequestSpeciesChange( CASAgeGenderFlags newSpecies )
		{
			CASOperationStack.Instance.Push( new SetSpeciesOperation(newSpecies) );
		}
		
		public void RequestSpeciesAndBreed( CASAgeGenderFlags newSpecies, SimOutfit newOutfit )
		{
			CASOperationStack.Instance.Push(new SetSpeciesAndBreedOperation(newSpecies, newOutfit) );
		}

		public void RequestSetBreed( SimOutfit newOutfit )
		{
			CASOperationStack.Instance.Push( new SetBreedOperation(newOutfit) );
		}
		
		/// <summary>
		/// Set a specific blend to a certain amount.
		/// </summary>
		public void RequestSetBlendAmount( string blendName, float amount )
		{
			BaseBlend blend = GetBlendFromName(blendName);

			RequestSetBlendAmount(blend, amount);
		}

		private void ClearCurrentCompoundBlend()
		{
			// Zero marks that no compound blend is current.
			mCurrentCompoundBlendInstance = 0UL;
		}

		#endregion
	}
}
