namespace melvania.processing.markers
{
  public struct MarkerInPic
  {
    internal int ix;
    internal int iy;

    internal int da; //поворот (осн/доп направлений, м. 64/128)
    internal int db; //0-90
      
    internal int rad;
    internal int alim; //разброс поворотов

    /// <summary>
    /// итоговое значение попадания
    /// </summary>     
    internal double val;
    internal double val1; //попадание в эталон
    internal double val2; //малые цвета
    internal double val3; //белый фон
    internal double val4; //белый поток
    internal double val5; //смещение потока от маркёра
    internal double cval; //(1) расчётное положение центра маркёра

    /// <summary>
    /// Squared distance with no square root, so compare it against a squared threshold. ref only
    /// avoids copying the struct; x is not changed.
    /// </summary>
    internal double Dist2(ref MarkerInPic x)
    {
      return (ix - x.ix) * (ix - x.ix) + (iy - x.iy) * (iy - x.iy);
    }

    /// <summary>
    /// координата центра маркера по горизонтали
    /// </summary>
    public int X
    {
      get { return ix; }
      set { ix = value; }
    }
      
    /// <summary>
    /// координата центра маркера по вертикали
    /// </summary>
    public int Y
    {
      get { return iy; }
      set { iy = value; }
    }

    /// <summary>
    /// радиус 
    /// </summary>
    public int Rad
    {
      get { return rad; }
    }

    /// <summary>
    /// разброс угла обнаружения
    /// </summary>
    public int ALim
    {
      get { return alim; }
    }

    /// <summary>
    /// значение достоверности обнаружения
    /// </summary>
    public double Val
    {
      get { return val; }
    }

    /// <summary>
    /// Угол от горизонта градусы 0 &lt;= x &lt; 180
    /// </summary>
    public double Orient
    {
      get
      {
        // The masked sum lies in 0..255, so the angle is 0..179.3 degrees, in 128ths of 90. The
        // wrapped difference (db - da) & 127 means db below da still counts forward. Example:
        // da=10, db=20 gives 2*10+10=30, and 30*90/128 ≈ 21.09 degrees.
        return ((2 * da + ((db - da) & 127)) & 255) * 90d / 128d;
      }
    }

    public override string ToString()
    {
      // val, not cval, is printed.
      return string.Format("X: {0} Y: {1} A: {2} B: {3} R: {4} Lim: {5} V: {6:F3} V1: {7:F3} V2: {8:F3} V3: {9:F3} V4: {10:F3} V5: {11:F3}", ix, iy, da, db, rad, alim, val, val1, val2, val3, val4, val5);
    }
  }
}
