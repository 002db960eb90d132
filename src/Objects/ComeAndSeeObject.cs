using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Metadata;

namespace Sims3.Gameplay.Objects
{
	public class ComeAndSeeObject : GameObject
	{
		/// <summary>
		/// Carries the target object and type from CreateComeAndSeeObject to OnStartup. Only the
		/// two public constructors set the target. The private one leaves it null and the type at
		/// Burglar.
		/// </summary>
		private class ComeAndSeeOutOfWorldObjectInitParameters : Simulator.ObjectInitParameters
		{
			private GameObject mOutOfWorldObject;

			public GameObject OutOfWorldObject
			{
				get
				{
					return this.mOutOfWorldObject;
				}
			}

			public ComeAndSeeType ComeAndSeeType
			{
				get
				{
					return this.mComeAndSeeType;
				}
			}

			private ComeAndSeeType mComeAndSeeType = ComeAndSeeType.Burglar;

			private ComeAndSeeOutOfWorldObjectInitParameters()
			{
			}

			public ComeAndSeeOutOfWorldObjectInitParameters(GameObject outOfWorldObject, ComeAndSeeType csType)
			{
				this.mOutOfWorldObject = outOfWorldObject;
				this.mComeAndSeeType = csType;
			}

			public ComeAndSeeOutOfWorldObjectInitParameters(ulong createGroupId, Vector3 createAtPostion, int level, Vector3 createFacing, HiddenFlags hiddenFlags, GameObject outOfWorldObject, ComeAndSeeType csType) : base(createGroupId, createAtPostion, level, createFacing, hiddenFlags)
			{
				this.mOutOfWorldObject = outOfWorldObject;
				this.mComeAndSeeType = csType;
			}
		}

		private ThumbnailKey mThumbKey;

		public static ComeAndSeeObject CreateComeAndSeeObject(GameObject target, ComeAndSeeType type)
		{           
            // The same parameter object is passed to CreateObject and then read for the component
            // type, so both see the type given here.
            ComeAndSeeOutOfWorldObjectInitParameters initData = new ComeAndSeeOutOfWorldObjectInitParameters(target, type);
            ComeAndSeeObject outOfWorldDisplayObject = (GlobalFunctions.CreateObject("ComeAndSeeObject", target.Position, target.Level, target.ForwardVector, (string)null, initData) as ComeAndSeeObject);
            ComeAndSeeComponent.AddComeAndSeeComponent(outOfWorldDisplayObject, initData.ComeAndSeeType);
            return outOfWorldDisplayObject;
		}

		public ThumbnailKey ThumbnailKey
		{
			get
			{
				return this.mThumbKey;
			}
		}

		public ComeAndSeeObject()
		{
		}

		public override void OnStartup()
		{
			object objectInitParameters = Simulator.GetObjectInitParameters(base.ObjectId);
			ComeAndSeeOutOfWorldObjectInitParameters comeAndSeeOutOfWorldObjectInitParameters = objectInitParameters as ComeAndSeeOutOfWorldObjectInitParameters;
			// Hidden flags are set even when no parameters of this type are found, in which case
			// no thumbnail key is built.
			if (comeAndSeeOutOfWorldObjectInitParameters != null)
			{
				GameObject outOfWorldObject = comeAndSeeOutOfWorldObjectInitParameters.OutOfWorldObject;
				this.mThumbKey = new ThumbnailKey(outOfWorldObject.GetResourceKey(), (ThumbnailSize)1);
				// The target is destroyed once its resource key has been taken, so ThumbnailKey is
				// all that remains of it.
				outOfWorldObject.Destroy();
			}
			base.SetHiddenFlags((HiddenFlags)1);
		}

		/// <summary>
		/// Writes nothing and returns false, and ImportContent below reads nothing, so the
		/// thumbnail key does not survive export and import.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			return false;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			return false;
		}
	}
}
