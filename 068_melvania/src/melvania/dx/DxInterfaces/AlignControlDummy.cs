/*
 * Provides one shared object for alignment control and progress reporting that takes every
 * progress, text and alignment-report call and discards it. Its getters return fixed neutral
 * answers: zero iterations and step, no stop request, and null for the control, info provider,
 * object and callback. Code that needs an IAlignControl or IProgress can be given Instance.
 */
using System;

using melvania.lib.GUIInterfaces;
using melvania.lib.Gen;

namespace melvania.dx.DxInterfaces
{
  public class AlignControlDummy : IAlignControl, IProgress
  {
    /// <summary>
    /// The private constructor makes this the only instance.
    /// </summary>
    public static readonly AlignControlDummy Instance = new AlignControlDummy();

    private AlignControlDummy()
    {
    }

    public virtual int ProgressMax
    {
      get { return 0; }
      set { }
    }

    public virtual void SetProgress(int p)
    {
    }

    public virtual void SetText(string s)
    {
    }

    public virtual int ParIters
    {
      get { return 0; }
    }

    public virtual int ParStep
    {
      get { return 0; }
    }

    public virtual float ParLimit
    {
      // Unlike the other numeric getters, this returns the largest float rather than zero.
      get { return float.MaxValue; }
    }

    public virtual bool ParSmart
    {
      get { return false; }
    }

    public virtual bool AsGroup
    {
      get { return false; }
    }

    public virtual object ParObject
    {
      get { return null; }
      set { }
    }

    public virtual IMLVControl MLVControl
    {
      get { return null; }
    }

    public virtual IMLVInfoProvider MLVInfoProvider
    {
      get { return null; }
    }

    public virtual void ResetView(IMLVInfoProvider mip)
    {
    }

    public virtual void ResetInfo()
    {
    }

    public virtual void SetIterInfo(int iterLeft, int matched)
    {
    }

    public virtual void SetSceneAWD(string scName, double awdAll, double awdMax, string maxScn)
    {
    }

    public virtual void SetSceneDispl(string scName, double displ)
    {
    }

    public virtual bool StopRQ
    {
      // Always false, so a loop polling it is never asked to stop.
      get { return false; }
    }

    public virtual DoAlignFN DoAlignCallback
    {
      // A callback assigned here is dropped, and the getter still returns null.
      get { return null; }
      set { }
    }
  }
}
