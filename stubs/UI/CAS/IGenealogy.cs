// Stand-in for the engine UI's view of a sim's family tree.
using System.Collections.Generic;

namespace Sims3.UI.CAS
{
    public interface IGenealogy
    {
        IMiniSimDescription IMiniSimDescription { get; }
        List<IGenealogy> IParents { get; }
        List<IGenealogy> IChildren { get; }
        List<IGenealogy> ISiblings { get; }
        IGenealogy ISpouse { get; }
        PartnerType PartnerType { get; set; }
    }
}
