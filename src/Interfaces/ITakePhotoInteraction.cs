/*
 * Declares the write-only settings a photo interaction receives: destination object, completion
 * callback, occupation name and completed job id.
 */
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ITakePhotoInteraction
	{
		IGameObject PhotoDestinationGameObject
		{
			set;
		}

		TakePhotoDelegate OnPhotoTakenCallback
		{
			set;
		}

		OccupationNames OccupationName
		{
			set;
		}

		JobId CompletedJobId
		{
			set;
		}
	}
}
