namespace melvania.sc.ScanLib
{
    // Parameter recalculation for representation
    //
    public delegate void SetPowerParams(); 
    /// <summary>
    /// The bool result reports whether the mirror was lowered.
    /// </summary>
    public delegate bool TurnMirrorDown();
}
