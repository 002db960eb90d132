// Stand-in for the engine UI's passport model: sims sent to and hosted from other players' towns.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public interface IPassportModel
    {
        bool WorldIsCurrentlyHostingASimViaPassport();
        void SendSimHomeImmediately();
        bool IsEnsorcelledSimInHousehold();
        ResourceKey GetChallengeImage(uint challengeId);
    }
}
