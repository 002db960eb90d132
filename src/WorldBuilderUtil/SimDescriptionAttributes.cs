/*
 * Pairs a SimDescription with the XmlDbRow array kept as RelationshipAndGenealogy, holding both
 * references as set by its constructor.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.WorldBuilderUtil
{
    internal class SimDescriptionAttributes
    {
        public SimDescription SimDescription;
        public XmlDbRow[] RelationshipAndGenealogy;

        public SimDescriptionAttributes(SimDescription simDescription, XmlDbRow[] rows)
        {
            SimDescription = simDescription;
            RelationshipAndGenealogy = rows;
        }
    }
}
