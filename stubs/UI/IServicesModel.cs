// Stand-in for the engine UI's services model: the screen's view of the gameplay model that implements it.
using System.Collections.Generic;

namespace Sims3.UI
{
    public interface IServicesModel
    {
        List<ServiceInfo> GetServices();
        bool MakeServiceRequest(ServiceInfo serviceInfo);
    }
}
