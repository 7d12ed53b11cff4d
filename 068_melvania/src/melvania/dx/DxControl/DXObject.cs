/*
 * Supplies do-nothing defaults for scene-object members, so a derived class overrides only what it
 * needs. Nothing renders, bounds and picking report failure, actions go unhandled, and colour,
 * contrast, brightness and lighting settings are ignored or fixed. The MinA and MaxA limits are
 * the only members with stored state.
 */
using Microsoft.DirectX;
using norlania.lib.math.geom;
using System.Drawing;

namespace melvania.dx.DxControl
{
  public abstract class DXObject : IDXObject
  {
    /// <summary>
    /// Both limits start at -1 until a caller sets MinA or MaxA.
    /// </summary>
    private int m_minA = -1;
    private int m_maxA = -1;

    public DXObject()
		{
		}

    public virtual void Render( S3DirectX d3dDevice)
    {
    }

    public virtual bool GetBounds( out VD3 min, out VD3 max)
    {
      // Both outputs are zero vectors, and the false result tells the caller they hold no real
      // extent.
      min = max = new VD3( 0, 0, 0);
      return false;
    }

    public virtual bool OnAction(S3DirectX scene, EAction action, ETarget target, IKeysProvider keys, EMode mode, Point pt, Size delta)
    {
      // False reports that the action was not handled.
      return false;
    }

    public virtual void OnDelete()
    {
    }

    public virtual void OnReset()
    {
    }

    public virtual Color DXColor
    {
      get { return Color.Black; }
      set { }
    }

    public virtual bool NeedLightning { get { return false; } }

    public virtual float Contrast
    {
      set { }
    }

    public virtual float Brightness
    {
      set { }
    }

    public virtual Color MaterialColor
    {
      get { return Color.Black; }
      set { }
    }

    public virtual bool PickPoint(S3DirectX d3dDevice, int x, int y, Matrix wm, out Vector3 best_pt)
    {
      best_pt = new Vector3();
      return false;
    }

    public virtual float PickRad { get { return 0; } }

    public virtual int MinA { get {return m_minA;} set {m_minA = value;} }
    public virtual int MaxA { get {return m_maxA;} set {m_maxA = value;} }

    /// <summary>
    /// Gives an empty range, with min above max, so folding it into a running minimum and maximum
    /// changes nothing. It does not read MinA or MaxA.
    /// </summary>
    public virtual void GetMinMaxA(out int min, out int max)
    {
      min = int.MaxValue;
      max = int.MinValue;
    }

  }
}
