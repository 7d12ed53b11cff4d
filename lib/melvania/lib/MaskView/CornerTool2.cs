using System;
using System.Drawing;

namespace melvania.lib.MaskView
{
    #region CornerTools
    /// <summary>
    /// Defines a corner capture mode with specified radius for each point
    /// </summary>
    public class CornerTool2 : CornerTool
    {
        /// <summary>
        /// Constructs a corner tool with specified capture radius
        /// </summary>
        /// <param name="rad">The capture radius for each corner</param>
        public CornerTool2( int rad, int border )
            : base( rad, border )
        {

        }

        public override void OnDragStop( melvania.lib.MaskView.MaskView obj )
        {
            if( m_drag )
                {
                // Erase mode always searches; add mode skips a point already in the list, so no
                // corner is stored twice.
                if( m_erase || !m_pts.Contains( m_ptcur ) )
                {
                    if( m_erase )
                    {
                        int n;
                        System.Drawing.Point[] ptsa = (System.Drawing.Point[])m_pts.ToArray( typeof( System.Drawing.Point ) );
                        // Search reach is radius plus border, e.g. 5 and 2 give 7.
                        n = FindPointToRemove( ptsa, m_ptcur, m_rad + m_border );
                        // Only an index below Count is removed; anything else leaves the list
                        // unchanged.
                        if( n < m_pts.Count )
                            {
                            m_pts.RemoveAt( n );
                            OnCornerClear( obj, this, n );
                            }
                        }
                    else
                        {
                        m_pts.Add( m_ptcur );
                        OnCornerFound( obj, this );
                        }
                    }
                }

            // Cleared on every stop, so a repeated stop without a new drag does nothing.
            m_drag = false;
            }
        }

    #endregion
    }
