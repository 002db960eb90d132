/*
 * A debug interaction that makes prom pictures for neighbouring members of the household on the
 * clicked lot. For each pair, Run renders a picture, records a prom life event for the first sim
 * of the pair and puts a framed copy into that sim's inventory.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.HobbiesSkills;

namespace Sims3.Gameplay.Core
{
	class GeneratePromPicture : ImmediateInteraction<Sim, GameObject>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		[DoesntRequireTuning]
		private sealed class Definition : ActorlessInteractionDefinition<Sim, GameObject, GeneratePromPicture>
		{
			protected override string GetInteractionName(Sim a, GameObject target, InteractionObjectPair iop)
			{
				return "DEBUG: Generate Prom Picture for sim pairs";
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			base.Init(ref parameters);

			mLot = LotManager.GetLot(parameters.Hit.mId);
		}

		protected override bool Run()
		{
			if (mLot != null && mLot.Household != null)
			{
				int count = mLot.Household.Sims.Count;
				Sim[] sims = mLot.Household.Sims.ToArray();

				// Pairs run over consecutive sims: with three sims the pairs are (0,1) and (1,2).
				// Only the first sim of each pair gets the event and frame, so the last sim never
				// does. With zero or one sim the loop body never runs.
				for (int i = 0; i < count - 1; i++)
				{
					ResourceKey resourceKey;
					// The resource key produced here is reused by both the life event and the
					// picture frame.
					ThumbnailManager.GeneratePromPicture(sims[i].ObjectId.mValue, sims[i + 1].ObjectId.mValue, ThumbnailSizeMask.Large, out resourceKey);

					// Add Life Event for Prom Picture
					EventTracker.SendEvent(new LifeEventManager.EventWithScreenshot(EventTypeId.kWentToProm, sims[i], resourceKey));

					PictureFrameInitParameters pictureFrameParams = new PictureFrameInitParameters(sims[i], resourceKey);
					// The frame is created outside the world and then offered to the first sim's
					// inventory.
					IGameObject picture = GlobalFunctions.CreateObjectOutOfWorld("frameSmallProm", ProductVersion.EP4, "Sims3.Gameplay.Objects.Miscellaneous.PromPictureFrame", pictureFrameParams);
					sims[i].Inventory.TryToAdd(picture);
				}
			}
			return true;
		}

		protected Lot mLot;
	}
}
