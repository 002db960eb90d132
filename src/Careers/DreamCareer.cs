/*
 * Abstract Career subclass that adds nothing of its own; both constructors just call Career's, the
 * second passing on the XML row and tables.
 */
namespace Sims3.Gameplay.Careers
{
    using Sims3.Gameplay;
    using Sims3.Gameplay.Utilities;

    public abstract class DreamCareer : Career
    {
        // Methods
        public DreamCareer()
        {
        }

        public DreamCareer(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable) : base(myRow, levelTable, eventDataTable)
        {

        }
    }
}
