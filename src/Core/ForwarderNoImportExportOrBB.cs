/*
 * Forwarder without content import or export, and the hand tool may never pick it up, whatever the
 * parent allows.
 */
namespace Sims3.Gameplay.Core
{
  public class ForwarderNoImportExportOrBB : ForwarderNoImportExport
  {
    public ForwarderNoImportExportOrBB()
    {
    }

    public override bool HandToolAllowUserPickup()
    {
      return false;
    }
  }
}
