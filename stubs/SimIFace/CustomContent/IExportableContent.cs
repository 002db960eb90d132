// Stand-in for the engine's IExportableContent: a script object whose state can be written to and read from exported
// content (a household or lot bin), with resource keys and object ids going through tables.
namespace Sims3.SimIFace.CustomContent
{
    public interface IExportableContent
    {
        bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer);

        bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader);
    }
}
