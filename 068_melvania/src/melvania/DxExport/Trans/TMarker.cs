/*
 * Keeps named 3D marker points for one file and tracks where they land as transformation matrices
 * are applied. MarkedFile takes its markers from a shared marker set by name prefix and folds each
 * new matrix into its running transform. It then has every TMarker recompute its global point from
 * its unchanged local one, and reports the largest move.
 */
using System;
using System.Collections;

using norlania;
using melvania.lib;
using melvania.lib.Gen;
using melvania.gr;
using melvania.cl;

using norlania.lib.math.geom;

namespace melvania.DxExport.Trans
{
  public class TMarker
  {
    public string Name;
    public VD3 Local;
    public VD3 Global;
    public double W = 1.0;
    
    public TMarker( string name, VD3 local )
    {
      Name = name;
      Local = local;
      Global = local;
    }

    /// <summary>
    /// Global is always rebuilt from Local, so m must be the whole accumulated transform, not a
    /// step; the result is how far Global moved, e.g. (1,0,0) becoming (1,2,0) returns 2.
    /// </summary>
    public double ApplyMatr( Matr m )
    {
      VD3 P = Global;
      Global = Local;
      Global = m.Apply( ref Global );
      P -= Global;
      return P.Length();
    }
  }

  public class MarkedFile
  {
    public string Name;

    public Matr Trans;
    public System.Collections.Hashtable h_Markers;
    public VD3 Top;
    
    public VD3 Ctr
    {
      get
      {
        return Trans.Displacement;
      }
    }

    public MarkedFile( melvania.processing.markers.Markers _m, string fn )
    {
      Trans = Matr.Identity;
      Top = new VD3( 0, 1, 0 );
      Name = fn;
      
      h_Markers = new System.Collections.Hashtable();
      try
      {
        // Only names of the form prefix$marker with prefix equal to fn are kept; i <= 0 drops
        // names with no '$' or a leading one. A duplicate marker name makes Add throw, which ends
        // the loop.
        foreach( string cur in _m.Names )
        {
          int i = cur.IndexOf( '$' );
          if( i <= 0 )
            continue;
          string s = cur.Substring( 0, i );
          if( s != fn )
            continue;
          string name;
          
          VD3 p0 = GetMarkerPoint( _m, cur, out name );
          h_Markers.Add( name, new TMarker( name, p0 ) );
        }
      }
      catch( Exception ex )
      {
        LogWin.TraceError( ex );
      }
    }


    private static VD3 GetMarkerPoint( melvania.processing.markers.Markers _m, string line, out string name )
    {
      melvania.processing.markers.Marker M = _m[ line ];
      
      name = line.Substring( line.IndexOf( '$' ) + 1 );
      
      return new VD3( M.Pt3D.X, M.Pt3D.Y, M.Pt3D.Z );
    }

    public double ApplyMatr( Matr m )
    {
      // Trans holds every matrix applied so far, and each marker is reset from its local point
      // through all of Trans.
      Trans *= m;
      Top = m.ApplyToVector( ref Top );
      
      double Dmax = 0.0;
      foreach( TMarker M in h_Markers.Values )
      {
        double D = M.ApplyMatr( Trans );
        Dmax = Math.Max( Dmax, D );
      }

      return Dmax;
    }
  }
}
