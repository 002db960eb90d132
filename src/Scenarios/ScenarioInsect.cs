/*
 * Serves as a base game object for scenario insects whose visual effect is chosen by a subclass.
 * At creation it takes the insect type from the simulator's init parameters. On startup it creates
 * the effect, attaches it and starts it. On disposal it stops the effect and releases it. For
 * custom content, the insect type is written and read as a 64-bit property under a fixed key, and
 * import rejects zero or undefined values.
 */
using System;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Scenarios
{
  public abstract class ScenarioInsect : GameObject
  {
    #region Tunables
    [Tunable]
    private static EnvironmentMotive kEnvTuning = new EnvironmentMotive();
    [Tunable]
    [TunableComment("Range:  0 - ?  Description:  Minutes to get rid of insects")]
    protected static float kTimeToRemoveInsect = 15f;
    #endregion
    #region Exported Properties
    /// <summary>
    /// The property key under which the insect type is both exported and imported; both sides must
    /// use the same key.
    /// </summary>
    private const uint kInsectType = 122061115u;
    #endregion
    #region Protected Fields
    protected InsectType mInsectType;
    protected VisualEffect mVfx;
    #endregion

    #region GameObject Overrides
    public override EnvironmentMotive EnvironmentTuning
    {
      get { return kEnvTuning; }
    }
    #endregion

    protected abstract string VfxName
    {
      get;
    }

    #region Simulation Overrides
    public override void OnCreation()
    {
      base.OnCreation();
      // If the parameters are missing or of another type, the cast yields null and mInsectType
      // keeps its previous value.
      InsectInitParameters data = Simulator.GetObjectInitParameters(this.ObjectId) as InsectInitParameters;
      if (data == null)
        return;
      this.mInsectType = data.InsectType;
    }

    public override void OnStartup()
    {
      base.OnStartup();
      StartVfx();
    }

    public override void Dispose()
    {
      StopVfx();
      base.Dispose();
    }
    #endregion

    private void StartVfx()
    {
      // VfxName comes from the subclass. Parenting the effect to the root joint makes it follow
      // this object.
      mVfx = VisualEffect.Create(VfxName);
      mVfx.ParentTo(this, Slot.JNTRoot);
      mVfx.Start();
    }

    public void StopVfx()
    {
      // The null check and the reset below make repeated calls harmless, e.g. a public StopVfx
      // followed by the one in Dispose.
      if (mVfx != null)
      {
        mVfx.Stop();
        mVfx.Dispose();
        mVfx = null;
      }
    }

    #region Custom Content

    public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
    {
      bool retval = base.ExportContent(resKeyTable, objIdTable, writer);

      // Written after the base content, under the same key that ImportContent reads.
      writer.WriteUint64(kInsectType, (ulong)this.mInsectType);

      return retval;
    }

    public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
    {
      bool retval = base.ImportContent(resKeyTable, objIdTable, reader);

      ulong temp;
      // Passing 0 as the default means a missing key reads as zero.
      reader.ReadUint64(kInsectType, out temp, 0);

      // Zero, and any value the enum check rejects, make import return false whatever the base
      // returned, and mInsectType is left unchanged.
      if (temp == 0)
        return false;

      else if (!Enum.IsDefined(typeof(InsectType), temp))
        return false;

      // Only reached with a non-zero value that InsectType defines; the return value is then the
      // base result.
      this.mInsectType = (InsectType)temp;

      return retval;
    }
    #endregion
  }
}
