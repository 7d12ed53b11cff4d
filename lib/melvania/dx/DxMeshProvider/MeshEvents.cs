/*
 * Delegate types for mesh-view callbacks: building or reporting a BsMesh from an MMI, align
 * buttons, the clear, save and OK buttons, move toggling and colour changes. Handlers that take
 * IMeshViewControl receive the raising control, so they can query or change it.
 */
using norlania.lib.math.geom;


namespace melvania.dx.DxMeshProvider
{
	public delegate void AfterCreateMeshHandler( MMI mi);
	public delegate BsMesh CreateMeshHandler(MMI mi);
	/// <summary>
	/// All three values come back through out parameters, so a handler must assign each one before
	/// returning.
	/// </summary>
	public delegate void ConstructInfo(out melvania.DxExport.MemFPT fp, out MemIF F, out norlania.lib.math.MemI vm);
	public delegate void AlignInfoHandler( int NumBtn);
	/// <summary>
	/// For the bool-returning handlers, a multicast invocation yields only the last subscriber's
	/// result.
	/// </summary>
	public delegate bool AutoAlignHandler(IMeshViewControl mc);
    public delegate bool BeforeCleareHandler(IMeshViewControl mc);
	public delegate bool SaveBtnHandler(IMeshViewControl mc);
	public delegate bool OkBtnHandler(IMeshViewControl mc);
	public delegate void SwapMoveHandler(IMeshViewControl mc, string name, bool mov);

	public delegate void OnDxColorChangedHandler( MI_WMColored mi);
	public delegate void OnColorConverterChangedHandler( MI_WMColored mi);

}
