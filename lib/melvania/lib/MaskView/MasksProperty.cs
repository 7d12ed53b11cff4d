/*
 * Exposes one named mask's color, transparency and visibility as properties, with category and
 * description attributes for display in a property editor. Each getter reads from the mask content
 * object by the mask's name. The color and transparency setters write the new color there, give it
 * to the view as its active color when this mask is the active layer, copy it as an ARGB integer
 * onto the matching mask of the nearest ancestor that redraws the background, and then repaint the
 * view.
 */
using System.Windows.Forms;

namespace melvania.lib.MaskView
{
    public class MasksProperty
    {
        public MasksProperty(MaskView mv, melvania.lib.Layers.IMaskViewContent mp, string name)
        {
            // Walks up from the view's parent and keeps the first ancestor control that implements
            // IReDrawBackground; m_rb stays null if none does.
            for( Control ctl = mv.Parent; ctl != null; ctl = ctl.Parent )
            {
                m_rb = ctl as IReDrawBackground;
                if( m_rb != null ) break;
            }
            m_mv = mv;
            m_mp = mp;
            m_name = name;
        }

        MaskView m_mv;

        melvania.lib.Layers.IMaskViewContent m_mp;

        string m_name;

        [System.ComponentModel.Category("Mask Color"),
        System.ComponentModel.Description("Mask name"),
        System.ComponentModel.Browsable(false)]
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        [System.ComponentModel.Category("Mask Color"),
        System.ComponentModel.Description("Set RGB Color")]
        public System.Drawing.Color Color
        {
            get
            {
                // The displayed color is what the mask's color mapping gives for the input 1.0.
                return m_mp.GetColor(m_name).Val2Col(1.0);
            }
            set
            {
                melvania.lib.Gen.IVal2Color color = new melvania.lib.Gen.Val2ColorConst(
                    System.Drawing.Color.Black, value );

                m_mp.SetColor( m_name, color );

                if( m_mv.ActiveLayer == m_name )
                {
                    m_mv.ActiveColor = value;
                }

                {
                    IReDrawBackground rdp = (IReDrawBackground)m_rb;
                    rdp.GetMsk(m_name).Color = value.ToArgb();
                }

                m_mv.Invalidate();
            }
        }

        [
        System.ComponentModel.Description("Mask transparency"),
        System.ComponentModel.Category("Mask Transparency")
        ]
        public byte Alpha
        {
            get
            {
                return m_mp.GetColor(m_name).Val2Col(1.0).A;
            }
            set
            {
                // Only the alpha changes and the RGB stays, so 128 applied to opaque red
                // (255,255,0,0) gives (128,255,0,0).
                System.Drawing.Color color = m_mp.GetColor( m_name ).Val2Col( 1.0 );

                color = System.Drawing.Color.FromArgb( value, color );

                if( m_mv.ActiveLayer == m_name )
                {
                    m_mv.ActiveColor = color;
                }

                m_mp.SetColor( m_name, new melvania.lib.Gen.Val2ColorConst( color ) );

                {
        IReDrawBackground rdp = (IReDrawBackground)m_rb;
        rdp.GetMsk(m_name).Color = color.ToArgb();
                }

                m_mv.Invalidate();
            }
        }

        [System.ComponentModel.Category("Mask Visibility"),
        System.ComponentModel.Description("Mask Visibility")]
        public bool Visible
        {
            get
            {
                return m_mp.GetVisible( m_name );
            }
            set
            {
                // Visibility goes only to the content and the view repaint; the background's mask
                // entry is not updated.
                m_mp.SetVisible( m_name, value );
                m_mv.Invalidate();
            }
        }

        private IReDrawBackground m_rb;
    }
}
