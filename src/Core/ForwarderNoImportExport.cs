/*
 * Behaves as a Forwarder, but its content import and export overrides always return false without
 * touching the tables or the stream.
 */
namespace Sims3.Gameplay.Core
{
  using Sims3.SimIFace;
  using Sims3.SimIFace.CustomContent;
  using Interactions;

  public class ForwarderNoImportExport : Forwarder
  {
    public ForwarderNoImportExport()
    {
    }

    public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
    {
      return false;
    }

    public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
    {
      return false;
    }
  }
}
