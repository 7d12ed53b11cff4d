/*
 * Declares callback delegate types over mask views, bit masks, controls and points, plus one
 * interface grouping a redraw call with name-based lookups and a settable parameter object.
 */
using System.Windows.Forms;
using System.Drawing;
using norlania.lib.math.geom;
using melvania.lib.Layers;


namespace melvania.lib.MaskView
{
    public delegate void SetAllHandler(BitMask bm);
    public delegate void DragStopHandler(MaskView obj, object tool);
    /// <summary>
    /// Receives a bit mask together with a minimum and maximum integer pair.
    /// </summary>
    public delegate void ClearByBackgroundHandler(BitMask bm, int valMin, int valMax);


    public delegate void CoordinatesValuesHandler(string info);

    public delegate void BrightnessChangedHandler(bool pls);

    public delegate void ScrollHandler(Control ob, Point pt);

    public delegate void ZoomHandler(double v);

    public delegate void ZoomSizeChangedHandler(Control ob);

    /// <summary>
    /// Unlike most delegates here, this returns a value: a MenuItem for the given point.
    /// </summary>
    public delegate MenuItem ViewContextMenuHandler(Point pt);

    public delegate void ReDrawBackgroundHandler(string layer, MEDTParams pars);
    public interface IReDrawBackground
    {
        void ReDrawBackground();

        MaskViewParamsBackgroundsBackground GetBg(string name);
        MaskViewParamsMasksMask GetMsk(string name);
        MEDTParams Params { get; set; }
    }

    public delegate void MoveFrameToolHandler(FrameTool fr);

    /// <summary>
    /// Also returns a value, a string, from an untyped object, point and action string.
    /// </summary>
    public delegate string MoveInfoHandler(object mvo, Point bmpPt, string act);

}
