/*
 * Groups several calibrated pictures into one colour source for 3D points. CreateCamera checks or
 * fills the picture names in the CameraSetData. The private constructor then builds one
 * SingleCamera per camera item. FindGlobalPosition aligns marker rays from all pictures with a
 * base marker list. The setters store the result in m_GlobalPosition and keep m_gpos0 as the base
 * for SetScanPosition. GetColor maps a point through the current placement and blends what each
 * picture reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;
using melvania.processing.markers.align;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.camera;
using System.Drawing;

namespace melvania.processing.camera
{
    public class IstarCamera : ICamera, IDisposable
    {
        #region Data structures
        SingleCamera[] m_Cameras;
        #endregion
        #region Class methods
        /// <summary>
        /// Returns null when the data is missing or an expected file is absent. With byOrder, the
        /// ids come from the directory listing. With _wantmrk, each id needs an _mrk.txt file and
        /// the pictures are taken as .jpg.
        /// </summary>
        public static IstarCamera CreateCamera( CameraSetData _xml, string _PhotoDir,bool _wantmrk )
        {
            if ( _xml == null )
                return null;

            string ext = null;
            if ( _xml.byOrder )
            {
                if ( !UpdateCameraId( _xml, _PhotoDir ) )
                    return null;
                ext = ".jpg";
            }
            else
            {
                if (_wantmrk)
                {
                    if (!CheckDir(_xml.camera, _PhotoDir, "_mrk.txt"))
                        return null;
                    ext = ".jpg";
                }
                else
                {
                    // ext is assigned inside each argument, so it keeps whichever of .jpg, -1.jpg
                    // or -1.tif first exists for every id.
                    if (!CheckDir(_xml.camera, _PhotoDir, ext = ".jpg"))
                        if (!CheckDir(_xml.camera, _PhotoDir, ext = "-1.jpg"))
                            if (!CheckDir(_xml.camera, _PhotoDir, ext = "-1.tif"))
                                return null;
                }
            }
            return new IstarCamera( _xml, _PhotoDir, ext );
        }

        /// <summary>
        /// Assigns ids in order from the sorted .jpg names that contain neither _mrk nor _sph.
        /// Files c, a, a_mrk and b with two cameras give the ids a and b. Returns false when too
        /// few names remain, and the ids already written stay changed.
        /// </summary>
        static bool UpdateCameraId( CameraSetData xml, string _PhotoDir )
        {
            string[] files = Array.ConvertAll( Directory.GetFiles( _PhotoDir, "*.jpg" ), Path.GetFileNameWithoutExtension );
            Array.Sort( files );
            int k = 0;
            foreach ( string f in files )
                if ( !f.Contains( "_mrk" ) && !f.Contains( "_sph" ) )
                {
                    xml.camera[k++].id = f;
                    if ( k == xml.camera.Length )
                        return true;
                }
            return false;
        }

        static bool CheckDir( CameraItemType[] cameras, string _dir, string ext )
        {
            foreach ( CameraItemType c in cameras )
            {
                string fileName = Path.Combine( _dir, c.id + ext );
                if ( !File.Exists( fileName ) )
                    return false;
            }
            return true;
        }

        public static IstarCamera CreateCamera( CameraSetData _xml, string _PhotoDir )
        {
            return CreateCamera( _xml, _PhotoDir, false );
        }
        #endregion
        #region Constructor
        
        IstarCamera( CameraSetData _params, string _PhotoDir, string _ext )
        {
            int ncam = _params.camera.Length;

            m_Cameras = new SingleCamera[ncam];

            for ( int i = 0; i < ncam; i++ )
            {
                CameraItemType c = _params.camera[i];

                // Both strings are space-separated numbers; the position must hold the twelve
                // values FromArray12 reads.
                double[] _pars = InvDouble.StringToDoubleList(c.parameters,' ').ToArray();
                double[] _posar = InvDouble.StringToDoubleList(c.position, ' ').ToArray();
                Matr _posmatr = Matr.FromArray12( _posar );
                string picFile = Path.Combine( _PhotoDir, c.id + _ext );
                m_Cameras[i] = new SingleCamera( c.id,_pars, _posmatr, picFile );
            }
            // Identity until a placement is set, so GetColor uses points as given.
            m_GlobalPosition = m_gpos0 = Matr.Identity;
        }
        #endregion

        public bool LoadPictures()
        {
            bool ok = true;
            foreach ( SingleCamera cc in m_Cameras )
            {
                if ( !cc.LoadPicture() )
                    ok = false;
            }
            return ok;
        }

        public void Purge()
        {
            foreach ( SingleCamera cc in m_Cameras )
                cc.ClosePicture();
        }
        public void Dispose()
        {
            foreach ( SingleCamera cc in m_Cameras )
                cc.Dispose();
        }

        /// <summary>
        /// Pairs each marker direction with its camera centre to form a ray. Returns null when
        /// fewer than four markers were matched.
        /// </summary>
        public Matr FindGlobalPosition( List<MarkerAA> _base, int nmrk )
        {
            LoadPictures();
            List<VD6> pairs = new List<VD6>();
            foreach ( SingleCamera cc in m_Cameras )
            {
                VD3 ctr;
                VD3[] arr = cc.FindMarkers( nmrk, out ctr );
                foreach ( VD3 p2 in arr )
                    pairs.Add( new VD6( ctr, p2 ) );
            }
            int num;
            Matr m = AlignMarkersToRays.Align( pairs, _base, 0.1, 0.15, out num );
            if ( num < 4 )
                return null;
            return m;
        }

        public void SetGlobalPosition( Matr M )
        {
            m_GlobalPosition = m_gpos0 = M;
        }

        /// <summary>
        /// Keeps the previous placement and returns false when none is found.
        /// </summary>
        public bool SetLocalPosition( List<MarkerAA> _base, int nmrk, bool force = false )
        {
            Matr m = FindGlobalPosition( _base, nmrk );
            if ( m != null )
            {
                m_GlobalPosition = m_gpos0 = m;
                return true;
            }
            return false;
        }

        public void SetScanPosition( Matr _trans )
        {
            // Composes from m_gpos0 rather than from the current placement, so repeated calls do
            // not stack.
            if ( m_gpos0 != null && _trans != null )
                m_GlobalPosition = _trans.Inverse() * m_gpos0;
        }

        /// <summary>
        /// Takes a weighted average over the pictures that give a positive weight. Weights 0.5 and
        /// 0.25 with red 200 and 100 give (100 + 25) / 0.75 = 166. With no such picture, ok is
        /// false and black is returned.
        /// </summary>
        public Color GetColor( VD3 pt, out bool ok )
        {
            if ( m_GlobalPosition != null )
            {
                pt = m_GlobalPosition.Apply( ref pt );
            }
            double w = 0, r = 0, g = 0, b = 0;
            Color c = Color.Black;
            ok = false;
            foreach ( var sc in m_Cameras )
            {
                Color p;
                double w2 = sc.GetPoint( pt, out p );
                if ( w2 > 0 )
                {
                    w += w2;
                    r += p.R*w2;
                    g += p.G * w2;
                    b += p.B * w2;
                    ok = true;
                }
            }
            if ( ok )
                c = Color.FromArgb( (int)(r/w), (int)(g/w), (int)(b/w) );
            return c;
        }

        #region Helpers
        Matr m_GlobalPosition;
        Matr m_gpos0;
        #endregion
        #region Members
        public FishEyeCamera ConvertToFishEye()
        {
            return new FishEyeCamera( m_Cameras, m_GlobalPosition );
        }
        #endregion
    }
}
