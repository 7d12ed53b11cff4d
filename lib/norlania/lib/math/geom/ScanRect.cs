using System;
using System.IO;

namespace norlania.lib.math.geom
{
  /// <summary>
  /// Wraps one ScanRectData, the raster description, and converts between its pixel indices and
  /// angles. The raster has a main rectangle (NX0 columns from X0) and may have a second one (NX1
  /// columns from X1, starting at pixel column XH1) that holds points with negative v.
  /// </summary>
  public class ScanRect
  {
    public ScanRect()
    {
    }

    public override string ToString()
    {
      return _scanRectData.ToString();
    }

    /// <summary>
    /// Создает прямоугольник на сфере
    /// </summary>
    /// <performance>
    /// Использовать из критических промежутков ресурсов не рекомендуется.
    /// </performance>
    /// <param name="gr">координатной прямоугольник на плоскости</param>
    /// <returns>растр координат на сфере, соответствующий координатному прямоугольнику</returns>
    public static ScanRect FromSpherical(GridRect gr)
    {
      return FromGridRect(gr, 2 * Math.PI);
    }

    /// <summary>
    /// Создает прямоугольник на псевдосфере
    /// </summary>
    /// <performance>
    /// Использовать из критических промежутков ресурсов не рекомендуется.
    /// </performance>
    /// <param name="gr">координатной прямоугольник на плоскости</param>
    /// <param name="scale">масштаб растра обсервационной псевдосферы,
    /// 2*pi для растров на настоящей сфере: sphere,vsi
    /// 360 для растров в градусах: csi,split,hough-old,gnom
    /// </param>
    /// <returns>растр координат на псевдосфере, соответствующий координатному прямоугольнику</returns>
    public static ScanRect FromGridRect(GridRect gr, double scale)
    {
      // Pixels per full circle is scale divided by the cell size; a 360-degree scale with DX 0.5
      // gives SX 720, and X0 becomes the origin counted in cells.
      double sx = scale / gr.DX;
      double sy = scale / gr.DY;
      double x0 = gr.X0 / gr.DX;
      double y0 = gr.Y0 / gr.DY;

      ScanRect scan_rect = new ScanRect();
      scan_rect.ScanRectData.X0 = MyMath.IRound(x0);
      scan_rect.ScanRectData.Y0 = MyMath.IRound(y0);
      // Only the main rectangle is built here; NX1 = 0 means no second rectangle, so every
      // negative-v lookup in GetXYFUnit returns false.
      scan_rect.ScanRectData.NX = scan_rect.ScanRectData.NX0 = gr.NX;
      scan_rect.ScanRectData.NX1 = scan_rect.ScanRectData.XH1 = 0;
      scan_rect.ScanRectData.NY = gr.NY;
      scan_rect.ScanRectData.SX = MyMath.IRound(sx);
      scan_rect.ScanRectData.SY = MyMath.IRound(sy);
      scan_rect.ScanRectData.Dir = 1;

      return scan_rect;
    }

    /// <summary>
    /// Формирует координатной прямоугольник на плоскости по растру координат
    /// </summary>
    /// <param name="scanRectData">растр координат - порция описанной сферы</param>
    /// <param name="scale">масштаб растра обсервационной псевдосферы,
    /// 2*pi для растров на настоящей сфере: sphere,vsi
    /// 360 для растров в градусах: csi,split,hough-old,gnom
    /// </param>
    /// <returns>координатной прямоугольник на плоскости</returns>
    public static GridRect GetGridRect(ScanRectData scanRectData, double scale)
    {
      // This inverts FromGridRect, but SX and SY are integers, so any rounding done there is not
      // recovered: the cell size comes back as scale / SX.
      double sx = scale / scanRectData.SX;
      double sy = scale / scanRectData.SY;

      return new GridRect(
        scanRectData.X0 * sx, sx, scanRectData.NX,
        scanRectData.Y0 * sy, sy, scanRectData.NY);
    }

    /// <summary>
    /// Формирует координатной прямоугольник на плоскости по неявному растру
    /// в шестнадцатеричных единицах, 
    /// <performance>
    /// Использовать из критических промежутков ресурсов не рекомендуется.
    /// </performance>
    /// </summary>
    /// <returns>кординатной прямоугольник на плоскости</returns>
    public GridRect GridRect
    {
      get
      {
        // UNITS_PER_CIRCLE as the scale gives the grid in angular units, not degrees or radians.
        const double arc = Const.UNITS_PER_CIRCLE;
        return GetGridRect(ScanRectData, arc);
      }
    }

    /// <summary> Обсервационные пространства растровых связных областей </summary>
    public ScanRectData ScanRectData
    {
      get { return _scanRectData; }
    }

    /// <summary>
    /// Определяет координаты точки в системе угловых координат растра в градусах
    /// по заданным пиксельным координатам точки u, v.
    /// Для кругового растра координаты u возвращаются в диапазоне до времени
    /// (время в градусах hdeg/24 или archour/15)
    /// </summary>
    /// <perfomance>Медленно работает и выдает округленный результат.
    /// Неподходит для критических применений</perfomance>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <param name="up">угловая координата u в градусах: -360..360</param>
    /// <param name="um">угловая координата v в градусах: -360..360</param>
    /// <param name="xr">пиксельная u координата</param>
    /// <param name="yr">пиксельная v координата</param>
    /// <returns>Принадлежит ли точка рамкам растра</returns>
    public static bool GetXYDeg(ScanRectData scanRectData, double up, double um, out int xr, out int yr)
    {
      // Pixel indices are rounded from the fractional result, but the inside flag is the one
      // computed before rounding.
      double xf, yf;
      bool res = GetXYFDeg(scanRectData, up, um, out xf, out yf);
      xr = MyMath.Round(xf);
      yr = MyMath.Round(yf);
      return res;
    }

    /// <summary>
    /// Определяет координаты пробной точки в обсервационном плане
    /// </summary>
    /// <perfomance>Медленно работает и выдает округленный результат.
    /// Неподходит для критических применений</perfomance>
    /// <param name="up">угловая координата u пробной точки в шестнадцатиричных единицах</param>
    /// <param name="um">угловая координата v пробной точки в шестнадцатиричных единицах</param>
    /// <param name="xr">округленная пиксельная координата пробной точки по горизонтали</param>
    /// <param name="yr">округленная пиксельная координата пробной точки по вертикали</param>
    public bool GetXYUnit(int up, int um, out int xr, out int yr)
    {
      double xf, yf;
      bool res = GetXYFUnit(ScanRectData, up, um, out xf, out yf);
      xr = MyMath.Round(xf);
      yr = MyMath.Round(yf);
      return res;
    }

    /// <summary>
    /// Определяет координаты пробной точки в обсервационном плане
    /// </summary>
    /// <param name="up">угловая координата u пробной точки в шестнадцатиричных единицах</param>
    /// <param name="um">угловая координата v пробной точки в шестнадцатиричных единицах</param>
    /// <param name="xr">пиксельная координата пробной точки по горизонтали</param>
    /// <param name="yr">пиксельная координата пробной точки по вертикали</param>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <returns>Принадлежит ли пробная точка рамкам растра</returns>
    public static bool GetXYFUnit(ScanRectData scanRectData, int up, int um, out double xr, out double yr)
    {
      // Turns angular units into fractional pixels: a quarter circle with SX 1440 gives 360.
      double uux = up / Const.UNITS_PER_CIRCLE * scanRectData.SX;
      double upy = um / Const.UNITS_PER_CIRCLE * scanRectData.SY;
      int NX = scanRectData.NX0;
      xr = yr = 0;
      double xt;
      // The sign of v picks the rectangle. For negative v the second rectangle is used with |v|,
      // and its x result is offset by XH1 so it lands in that block's pixel columns.
      if (um >= 0)
      {
        if (scanRectData.NX0 == 0) return false;
        xt = uux * scanRectData.Dir - (scanRectData.X0);
      }
      else
      {
        if (scanRectData.NX1 == 0) return false;
        NX = scanRectData.NX1;
        upy = -upy;
        xr = scanRectData.XH1;
        xt = uux * scanRectData.Dir - (scanRectData.X1);
      }
      // A point counts as inside while its value rounds to an existing pixel, so the valid range
      // is [-0.5, N - 0.5).
      if (xt <= -0.5 || xt >= (NX - 0.5))
        return false;
      // Y0 is an int, so this is a float minus an int; the bound check after it uses the same
      // half-pixel rule.
      yr = upy - (scanRectData.Y0); // Int-Float
      if (yr < -0.5 || yr >= (scanRectData.NY - 0.5))
        return false;
      // xr already holds XH1 for the second rectangle and 0 for the main one.
      xr += xt;
      return true;
    }

    /// <summary>
    /// Определяет координаты пробной точки в обсервационном плане
    /// </summary>
    /// <param name="up">угловая координата u пробной точки в градусах -360..360</param>
    /// <param name="um">угловая координата v пробной точки в градусах -180..180</param>
    /// <param name="xr">пиксельная координата пробной точки по горизонтали</param>
    /// <param name="yr">пиксельная координата пробной точки по вертикали</param>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <returns>Принадлежит ли пробная точка рамкам растра</returns>
    public static bool GetXYFDeg(ScanRectData scanRectData, double up, double um, out double xr, out double yr)
    {
      // Degrees are first rounded to whole angular units, so the precision is limited to one unit.
      double uup = up * Const.UNITS_PER_DEGREE;
      double upy = um * Const.UNITS_PER_DEGREE;
      return GetXYFUnit(scanRectData, MyMath.IRound(uup), MyMath.IRound(upy), 
        out xr, out yr);
    }

    /// <summary>
    /// Формирует массив координат границ 
    /// основного и при наличии дополнительного прямоугольника
    /// в шестнадцатиричных единицах
    /// </summary>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <returns>массив координат границ
    /// основного и при наличии дополнительного прямоугольника
    /// в шестнадцатиричных единицах
    /// </returns>
    public static int[] GetHorUnits(ScanRectData scanRectData)
    {
      int[] res = new int[4];
      // Converts pixel edges to angular units. With Dir < 0 the X values are stored mirrored, so
      // the bounds are negated and swapped to keep each low value first. A missing rectangle
      // leaves its pair at 0.
      double kk = Const.UNITS_PER_CIRCLE / scanRectData.SX;
      if (scanRectData.Dir > 0)
      {
        if (scanRectData.NX0 != 0)
        {
          res[0] = MyMath.IRound(scanRectData.X0 * kk);
          res[1] = MyMath.IRound((scanRectData.X0 + scanRectData.NX0) * kk);
        }
        if (scanRectData.NX1 != 0)
        {
          res[2] = MyMath.IRound(scanRectData.X1 * kk);
          res[3] = MyMath.IRound((scanRectData.X1 + scanRectData.NX1) * kk);
        }
      }
      else
      {
        if (scanRectData.NX0 != 0)
        {
          res[0] = -MyMath.IRound((scanRectData.X0 + scanRectData.NX0) * kk);
          res[1] = -MyMath.IRound(scanRectData.X0 * kk);
        }
        if (scanRectData.NX1 != 0)
        {
          res[2] = -MyMath.IRound((scanRectData.X1 + scanRectData.NX1) * kk);
          res[3] = -MyMath.IRound(scanRectData.X1 * kk);
        }
      }
      return res;
    }

    /// <summary>
    /// Формирует массив граничных координат растра: u0, u1
    /// в шестнадцатиричных единицах
    /// </summary>
    /// <param name="scanRectData">обсервационный растр</param>
    /// <returns>массив граничных координат растра: u0, u1
    /// в шестнадцатиричных единицах</returns>
    public static int[] GetVertUnits(ScanRectData scanRectData)
    {
      // Gives the lower and upper v edges of the raster in angular units; the upper edge is Y0 +
      // NY, one past the last row.
      double kk = Const.UNITS_PER_CIRCLE / scanRectData.SY;
      int[] res = new int[2];
      res[0] = MyMath.IRound(scanRectData.Y0 * kk);
      res[1] = MyMath.IRound((scanRectData.Y0 + scanRectData.NY) * kk);
      return res;
    }

    /// <summary>
    /// Формирует пару координат u,v  для точки растра (ix,iy) в шестнадцатиричных единицах
    /// </summary>
    /// <param name="scanRectData">обсервационный растр</param>
    /// <param name="ix">координата растра по горизонтали</param>
    /// <param name="iy">координата растра по вертикали</param>
    /// <param name="u">полученная координата u подставляеся в эту переменную</param>
    /// <param name="v">полученная координата v подставляеся в эту переменную</param>
    public static void GetUVUnit(ScanRectData scanRectData, double ix, double iy, out int u, out int v)
    {
      // A column at or past XH1 belongs to the second rectangle, which holds negative v; it is
      // only used when NX1 is nonzero.
      bool divergence = scanRectData.NX1 != 0 && ix >= scanRectData.XH1;
      v = MyMath.IRound((scanRectData.Y0 + iy) * Const.UNITS_PER_CIRCLE / scanRectData.SY);
      if (divergence)
      {
        ix -= scanRectData.XH1;
        u = MyMath.IRound((scanRectData.X1 + ix)
          * Const.UNITS_PER_CIRCLE / scanRectData.SX) * scanRectData.Dir;
        v = -v;
      }
      else
        u = MyMath.IRound((scanRectData.X0 + ix)
          * Const.UNITS_PER_CIRCLE / scanRectData.SX) * scanRectData.Dir;
    }

    /// <summary>
    /// Формирует массив координат по массиву параметров точек
    /// </summary>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <param name="_pts">точки массив</param>
    /// <returns>формируемый массив координат</returns>
    public static double[,] ConvertPointsToCoords(ScanRectData scanRectData, int[,] _pts)
    {
      int npt = _pts.GetLength(0);
      double[,] res = new double[npt, 2];
      for (int i = 0; i < npt; i++)
        GetUVDeg(scanRectData, _pts[i, 0], _pts[i, 1], out res[i, 0], out res[i, 1]);
      return res;
    }

    /// <summary>
    /// Формирует массив координат в шестнадцатиричных единицах по массиву 
    /// параметров точек
    /// </summary>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <param name="_pts">точки массив</param>
    /// <returns>формируемый массив координат в шестнадцатиричных единицах </returns>
    public static int[,] ConvertPointsToUnits(ScanRectData scanRectData, int[,] _pts)
    {
      int npt = _pts.GetLength(0);
      int[,] res = new int[npt, 2];
      for (int i = 0; i < npt; i++)
        GetUVUnit(scanRectData, _pts[i, 0], _pts[i, 1], out res[i, 0], out res[i, 1]);
      return res;
    }

    /// <summary>
    /// Формирует координаты точки растра x,y в градусах
    /// </summary>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <param name="ix">координата растра по горизонтали</param>
    /// <param name="iy">координата растра по вертикали</param>
    /// <param name="u">полученная координата u подставляеся в эту переменную</param>
    /// <param name="v">полученная координата v подставляеся в эту переменную</param>
    public static void GetUVDeg(ScanRectData scanRectData, double ix, double iy, 
      out double u, out double v)
    {
      bool divergence = scanRectData.NX1 != 0 && ix >= scanRectData.XH1;
      // Same mapping as GetUVUnit, but in degrees with no rounding.
      v = (scanRectData.Y0 + iy) * 360.0 / scanRectData.SY; // Int-Float
      if (divergence)
      {
        ix -= scanRectData.XH1;
        u = (scanRectData.X1 + ix) * 360.0 / scanRectData.SX * scanRectData.Dir; // Int-Float
        v = -v;
      }
      else
        u = (scanRectData.X0 + ix) * 360.0 / scanRectData.SX * scanRectData.Dir; // Int-Float
    }

    /// <summary>
    /// Находит минимальный прямоугольник содержащий область в градусной
    /// системе координат
    /// </summary>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <param name="pixels">массив границ областей в пиксельной системе</param>
    /// <param name="qydown">
    /// = 1 если координаты области записаны в полном круге,
    /// а границы растра - в верхнем полушарии
    /// = 0 если точно соответствие между координатами и растром
    /// </param>
    /// <returns>массив минимальных прямоугольников имеющих по четыре элемента:
    /// u0,u1,v0,v1
    /// </returns>
    public static double[][] RegionsToDegrees(ScanRectData scanRectData, int[][] pixels, bool qydown)
    {
      var deg = new System.Collections.Generic.List<double[]>();
      foreach (var s in pixels)
      {
        int u0 = s[0], u1 = s[1];
        int v0 = s[2], v1 = s[3];
        if (qydown) {
          // Flips the rows top to bottom and swaps them, so v0 stays at or below v1 after the
          // flip.
          v0 = scanRectData.NY - 1 - s[3];
          v1 = scanRectData.NY - 1 - s[2];
        }
        // A region can span both rectangles. The part in the main one is clipped to column NX0 -
        // 1, and the part past XH1 is emitted as a second box.
        if (u0 < scanRectData.NX0)
        {
          double a0, a1, b0, b1;
          GetUVDeg(scanRectData, u0, v0, out a0, out b0);
          GetUVDeg(scanRectData, Math.Min(u1, scanRectData.NX0 - 1), v1, out a1, out b1);
          // With mirrored direction the angles fall as the column grows, so they are swapped to
          // keep u0 at or below u1.
          if (scanRectData.Dir < 0)
          {
            double t = a0;
            a0 = a1;
            a1 = t;
          }
          deg.Add(new [] { a0, a1, b0, b1 });
        }
        if (u1 >= scanRectData.XH1 && scanRectData.NX1 != 0)
        {
          double a0, a1, b0, b1;
          GetUVDeg(scanRectData, Math.Max(u0, scanRectData.XH1), v0, out a0, out b0);
          GetUVDeg(scanRectData, Math.Min(u1, scanRectData.NX - 1), v1, out a1, out b1);
          if (scanRectData.Dir < 0)
          {
            double t = a0;
            a0 = a1;
            a1 = t;
          }
          // v is negated in the second rectangle, so b1 and b0 are swapped to keep the lower v
          // first.
          deg.Add(new [] { a0, a1, b1, b0 });
        }
      }
      return deg.ToArray();
    }

    /// <summary>
    /// Задает параметры растра в независимых от размерного растра единицах
    /// </summary>
    /// <param name="scanRectData">сохраняемый растр</param>
    /// <param name="nx">горизонтальный размер основного прямоугольника</param>
    /// <param name="ny">вертикальный размер</param>
    /// <param name="nx0">размер основного прямоугольника по внутренней координате</param>
    /// <param name="nx1">размер дополнительного прямоугольника по внутренней координате</param>
    /// <param name="xh">разделительная координата</param>
    /// <param name="sx">масштаб по горизонтали</param>
    /// <param name="sy">масштаб по вертикали</param>
    /// <param name="x0">горизонтальная координата левого нижнего угла основного прямоугольника</param>
    /// <param name="x1">горизонтальная координата левого нижнего угла дополнительного прямоугольника</param>
    /// <param name="y0">вертикальная координата нижней границы прямоугольнка</param>
    /// <param name="dir">1 - прямая, -1 - обратная ориентация зеркала по дуге</param>
    public static void SetIntParams(ScanRectData scanRectData, int nx, int ny,
      int nx0, int nx1, int xh, int sx, int sy, int x0, int x1, int y0, int dir)
    {
      scanRectData.SX = sx;
      scanRectData.SY = sy;
      scanRectData.Dir = dir;

      scanRectData.NX = nx;
      scanRectData.NY = ny;
      scanRectData.NX0 = nx0;
      scanRectData.NX1 = nx1;
      scanRectData.XH1 = xh;
      // With Dir < 0 the stored origin is the negated far edge, so (X0 + ix) * Dir still grows
      // with ix. For example x0 = 10, nx0 = 5 gives X0 = -14.
      scanRectData.X0 = scanRectData.Dir > 0 ? x0 : -(x0 + nx0 - 1);
      scanRectData.X1 = scanRectData.Dir > 0 ? x1 : -(x1 + nx1 - 1);
      scanRectData.Y0 = y0;
    }

    /// <summary>
    /// Задает параметры растра в градусах
    /// </summary>
    /// <param name="scanRectData">сохраняемый растр</param>
    /// <param name="nx">горизонтальный размер основного прямоугольника</param>
    /// <param name="ny">вертикальный размер</param>
    /// <param name="nx0">размер основного прямоугольника по внутренней координате</param>
    /// <param name="nx1">размер дополнительного прямоугольника по внутренней координате</param>
    /// <param name="xh">разделительная координата</param>
    /// <param name="x0">горизонтальная координата левого нижнего угла основного прямоугольника</param>
    /// <param name="x1">горизонтальная координата левого нижнего угла дополнительного прямоугольника</param>
    /// <param name="y0">вертикальная координата левого нижнего угла прямоугольника</param>
    /// <param name="dx">размер пикселя расчетного рабра по горизонтали</param>
    /// <param name="dy">размер пикселя расчетного рабра по вертикали</param>
    /// <param name="dir">1 - прямая, -1 - обратная ориентация зеркала по дуге</param>
    public static void SetDegParams(ScanRectData scanRectData, int nx, int ny, int nx0, int nx1, 
      int xh, double x0, double x1, double y0, double dx, double dy, int dir)
    {
      // Cell sizes are rounded to whole pixels per circle, so a dx that does not divide 360 evenly
      // shifts the angles a little.
      scanRectData.SX = MyMath.IRound(360 / dx);
      scanRectData.SY = MyMath.IRound(360 / dy);
      scanRectData.NX = nx;
      scanRectData.NY = ny;
      scanRectData.NX0 = nx0;
      scanRectData.NX1 = nx1;
      scanRectData.XH1 = xh;
      scanRectData.X0 = MyMath.IRound(x0 / dx);
      scanRectData.X1 = MyMath.IRound(x1 / dx);
      scanRectData.Y0 = MyMath.IRound(y0 / dy);
      scanRectData.Dir = dir;
      if (dir < 0)
      {
        // Same mirroring as SetIntParams, but applied to origins already given in pixel units.
        scanRectData.X0 = -scanRectData.X0 - scanRectData.NX0 + 1;
        scanRectData.X1 = -scanRectData.X1 - scanRectData.NX1 + 1;
      }
    }

    /// <summary>
    /// Ограничивает обсервационной растр от границ с размерном по vup
    /// </summary>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <param name="ymin">нижняя строка плана в единицах vup*16</param>
    /// <param name="ymax">верхняя строка плана в единицах vup*16</param>
    public static void VertBoundUnits(ScanRectData scanRectData, int ymin, int ymax)
    {
      // A lower bound of 0 first extends the raster down to row 0.
      if (ymin == 0)
      {
        scanRectData.NY += scanRectData.Y0;
        scanRectData.Y0 = 0;
      }
      int iy0 = MyMath.IRound(ymin / Const.UNITS_PER_CIRCLE * scanRectData.SY);
      int iy1 = MyMath.IRound(ymax / Const.UNITS_PER_CIRCLE * scanRectData.SY);
      int y0 = Math.Max(scanRectData.Y0, iy0);
      int y1 = Math.Min(scanRectData.Y0 + scanRectData.NY, iy1);
      // If the clipped window would leave two rows or fewer, the raster is left unchanged.
      if ((y1 - y0) <= 2)
        return;
      // Clips the raster in place to the rows between ymin and ymax.
      scanRectData.NY = y1 - y0;
      scanRectData.Y0 = y0;
    }

    /// <summary> 
    /// Получает массив размеров прямоугольных областей
    /// </summary>
    /// <param name="scanRectData">обсервационном растре</param>
    /// <returns>res[1] - ширина основного прямоугольника
    /// res[2] - начало дополнительного прямоугольника
    /// res[3] - конец дополнительного прямоугольника
    /// res[5] - высота прямоугольников
    /// </returns>
    public static int[] GetRectPixels(ScanRectData scanRectData)
    {
      // Entries 0 and 4 are always 0, so the pairs read as [start, end) for x and y.
      int [] res = new int[6];
      res[1] = scanRectData.NX0;
      res[2] = scanRectData.XH1;
      res[3] = scanRectData.XH1 + scanRectData.NX1;
      res[5] = scanRectData.NY;
      return res;
    }

    /// <summary> Осуществляет перевод y в шестиричных и i-координату x</summary>
    /// <perfromance> Медленно работает, но выдает округленный результат.<br/>
    /// Неподходит для критических применений.</perfromance>
    /// <perfomance>Использовать из критических промежутков ресурсов не рекомендуется.</perfomance>
    /// <param name="scanRectData">обсервационной растр</param>
    /// <param name="y">u-координата точки зеркала в шестнадцатиричных единицах</param>
    /// <param name="qfront">
    /// признак принадежности точки основной концевой поверхности
    /// перед или после вершины зеркала:<br/>
    /// true - перед зеркалом<br/>
    /// false - после вершины зеркала вследствии прецессии
    /// </param>
    /// <returns>растровая коорвдината точки зеркала на дополнительном контуре</returns>
    public static int YtoJUnits(ScanRectData scanRectData, int y, out bool qfront)
    {
      qfront = true;
      // A negative input marks the far side; the sign is moved to qfront and the magnitude is
      // used. Y0 is subtracted in units before scaling, unlike elsewhere where Y0 is in pixels.
      if (y < 0)
      {
        y = -(y);
        qfront = false;
      }
      return MyMath.Round((y - scanRectData.Y0) / Const.UNITS_PER_CIRCLE * scanRectData.SY);
    }

    /// <summary>
    /// Загружает растр из файла
    /// </summary>
    /// <param name="str">строка файла</param>
    /// <returns>растр считанный из файла</returns>
    public static ScanRect LoadFromString(string str)
    {
      // Expects 11 comma-separated integers in the order below. Returns null if there are fewer
      // fields or if any field fails to parse; extra fields are ignored.
      string[] pars = str.Split(new char [] {','} );
      if (pars.Length < 11) return null;
      try
      {
        ScanRect r = new ScanRect();
        r.ScanRectData.NX = int.Parse(pars[0]);
        r.ScanRectData.NY = int.Parse(pars[1]);
        r.ScanRectData.NX0 = int.Parse(pars[2]);
        r.ScanRectData.NX1 = int.Parse(pars[3]);
        r.ScanRectData.XH1 = int.Parse(pars[4]);
        r.ScanRectData.SX = int.Parse(pars[5]);
        r.ScanRectData.SY = int.Parse(pars[6]);
        r.ScanRectData.X0 = int.Parse(pars[7]);
        r.ScanRectData.X1 = int.Parse(pars[8]);
        r.ScanRectData.Y0 = int.Parse(pars[9]);
        r.ScanRectData.Dir = int.Parse(pars[10]);
        return r;
      }
      catch { }
      return null;
    }

    /// <summary>
    /// Записывает прямоугольник в поток записи BinaryWriter
    /// </summary>
    public void Save(BinaryWriter bw)
    {
      ScanRectData.Save(bw);
    }

    /// <summary>
    /// Считывает прямоугольник из потока чтения BinaryReader
    /// </summary>
    /// <param name="br">входной поток чтения в бинарном формате</param>
    /// <returns>удалось ли прочитать файл</returns>
    public bool LoadIn(BinaryReader br)
    {
      return ScanRectData.LoadIn(br);
    }

    readonly ScanRectData _scanRectData = new ScanRectData();
  }
}
