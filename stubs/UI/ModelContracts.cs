// Stand-in for the engine UI's contracts that gameplay objects and models fulfil so that screens can show them,
// and the callbacks those screens listen to.
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
    public interface ISmartPhoneBaseModel
    {
    }

    public interface IResortData
    {
        List<Sims3.UI.Resort.IResortReviewData> GetReviews();
    }

    public interface IOpportunityMapTag
    {
    }

    public interface IChallegeProgressItem
    {
        string ChallengeName { get; }
        int NumStamps { get; }
    }

    public interface IContentManager
    {
    }

    public interface IBuildBuyModel
    {
    }

    public delegate void FundsChangedDelegate(int funds);

    // Build/buy mode entered with restrictions on what may be placed (e.g. by a career task).
    public class BuildBuyRestrictionEventArgs : EventArgs
    {
        public readonly List<uint> AllowedCategories = new List<uint>();
    }

    // An entry of the manifest of challenges uploaded by the online service.
    public class UploadedChallengeManifestEntry
    {
        public string ChallengeGuid;
        public ulong Version;
    }
}
