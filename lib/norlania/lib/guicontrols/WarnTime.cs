namespace norlania.lib.guicontrols {               
    /// <summary>
    /// Takes and returns nothing, so handlers get no details with the notice.
    /// </summary>
    public delegate void WarnTime();
}
