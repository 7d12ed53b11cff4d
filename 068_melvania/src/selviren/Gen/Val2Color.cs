using System;
using System.Drawing;

namespace melvania.lib.Gen
{
public class Val2ColorConst : IVal2Color
{
protected Color min_col, max_col;

public Val2ColorConst( Color max )
{
min_col = Color.Empty;
max_col = max;
}

public Val2ColorConst( Color min, Color max )
{
min_col = min;
max_col = max;
}

/// <summary>
/// Exactly 0 gives min_col and anything else, NaN too, gives max_col.
/// </summary>
public virtual Color Val2Col(double val)
{
if( val == 0 )
  return min_col;
return max_col;
}

} // end class Val2ColorConst


/// <summary>
/// Конвертирует значени¤ RGB. 
/// Преихущество при работе с этим модулем состоит в том, что Val2Col не несет
/// накладных парсингов, то есть чтение цвета происходит буквально за один шаг
/// </summary>
public class Val2ColorRGB : IVal2Color
{
public Val2ColorRGB() { }

public virtual Color Val2Col(double val)
{
// val is truncated to an int taken as packed ARGB, so 0 gives transparent black.
return Color.FromArgb((int)val);
}

} // end class Val2ColorRGB


/// <summary>
/// Базовый цветовой конвертор. Линейное изменение цвета между граничными цветами min_col и max_col
/// для значений между min_val и max_val. Значения за границами получают цвета NegInfColor и PosInfColor.
/// Нулевое значение получает цвет ZColor.
/// </summary>
public class Val2ColorBase : IVal2Color
{
protected Color ZColor = Color.Black;
protected double min_val, max_val;
protected bool use_sqrt;
protected Color min_col, max_col;
protected Color PosInfColor, NegInfColor;
protected double 
    m_kR,
    m_kG,
    m_kB
    ;

public static Color FromRgb(int r, int g, int b)
{
return Color.FromArgb(r, g, b);
}

public Val2ColorBase( double _min_val, double _max_val, Color _min_col, Color _max_col )
{
// A negative low bound keeps a linear scale; otherwise bounds and values go through a square root,
// giving more colour steps near zero.
if( _min_val < 0 )
	{
	min_val = _min_val;
	max_val = _max_val;
	use_sqrt = false;
	}
else
	{
	min_val = Math.Sqrt(_min_val);
	max_val = Math.Sqrt(_max_val);
	use_sqrt = true;
	}
min_col = _min_col;
max_col = _max_col;
// Equal min_val and max_val divide by zero here, giving infinite or NaN slopes.
m_kR = (max_col.R - min_col.R)/( max_val-min_val);
m_kG = (max_col.G - min_col.G)/( max_val-min_val);
m_kB = (max_col.B - min_col.B)/( max_val-min_val);
PosInfColor = max_col;
NegInfColor = min_col;
}

Color Interp( double val )
{
double q = val-min_val;
// Each channel offset is cast to byte, so a falling channel (max below min) wraps through 256 and
// lands on the right value modulo 256.
byte R = (byte)(min_col.R + (byte)(q * m_kR + 0.5));
byte G = (byte)(min_col.G + (byte)(q * m_kG + 0.5));
byte B = (byte)(min_col.B + (byte)(q * m_kB + 0.5));
// The alpha of max_col is used for every interpolated colour.
return Color.FromArgb(max_col.A, R,G,B);
}

public virtual Color Val2Col( double val )
{
if( use_sqrt && val>0 )
	val = Math.Sqrt(val);
// Checked before the range tests, so 0 gets ZColor even inside [min_val, max_val].
if( val == 0 )
	return ZColor;
if( val < min_val )
	return NegInfColor;
if( val > max_val )
	return PosInfColor;
return Interp(val);
}

} // end class Val2ColorBase 


/// <summary>
/// Периодический цветовой конвертор: значение берётся по модулю delta, положительные и отрицательные
/// значения раскрашиваются своими базовыми конверторами в интервале от 0 до delta.
/// При насыщении значение ограничивается интервалом min_val, max_val.
/// </summary>
public class Val2ColorPeriodic : IVal2Color
{
protected double delta;
protected double max_val, min_val;

protected Color cmin_col, cmax_col;
protected Color dmin_col, dmax_col;

protected Val2ColorBase m_pvc, m_nvc;

void Init( double _delta, Color _dmin_col, Color _dmax_col, Color _cmin_col, Color _cmax_col )
{
delta = _delta;
dmin_col = _dmin_col;
dmax_col = _dmax_col;
cmin_col = _cmin_col;
cmax_col = _cmax_col;
// Positive residues use the c-colours and the rest the d-colours, both over [0, delta].
m_pvc = new Val2ColorBase(0, delta, cmin_col, cmax_col);
m_nvc = new Val2ColorBase(0, delta, dmin_col, dmax_col);
}

bool m_sat;

public Val2ColorPeriodic( double _delta, double _min_val, double _max_val, Color _dmin_col, Color _dmax_col, Color _cmin_col, Color _cmax_col, bool sat )
{
min_val = _min_val;
max_val = _max_val;
m_sat = sat;
Init(_delta, _dmin_col, _dmax_col, _cmin_col, _cmax_col);
}

public Val2ColorPeriodic( double _delta, Color _dmin_col, Color _dmax_col, Color _cmin_col, Color _cmax_col ) {
Init(_delta, _dmin_col, _dmax_col, _cmin_col, _cmax_col);
}


public virtual Color Val2Col(double val)
{
// m_sat stays false with the short constructor, so values are never clamped there.
if( m_sat )
	{
	if( val > max_val )
		val = max_val;
	else if( val < min_val )
		val = min_val;
	}
// r is |val| modulo delta; e.g. delta=10 and val=-23 give r=3 coloured by m_nvc.
double avl = Math.Abs(val)/delta;
double n = Math.Floor(avl);
double r = Math.Abs(val) - n*delta;
// Zero falls to m_nvc, whose Val2ColorBase returns its ZColor for 0.
if( val > 0 )
	return m_pvc.Val2Col(r);
return m_nvc.Val2Col(r);
}

} // end class Val2ColorPeriodic


/// <summary>
/// Цветовой конвертер делает раздельный цвет дл¤ положительных и отрицательных значений
/// внутри интервалов min_val и max_val.
/// Дл¤ положительных и дл¤ отрицательных - свои конверторы. 
/// </summary>
public class Val2ColorPosNeg : IVal2Color
{
protected double max_val, min_val;

protected Color cmin_col, cmax_col;
protected Color dmin_col, dmax_col;

protected Val2ColorBase m_pvc, m_nvc;

public Val2ColorPosNeg( double _min_val, double _max_val, Color _dmin_col, Color _dmax_col, Color _cmin_col, Color _cmax_col )
{
min_val = _min_val;
max_val = _max_val;
dmin_col = _dmin_col;
dmax_col = _dmax_col;
cmin_col = _cmin_col;
cmax_col = _cmax_col;
m_pvc = new Val2ColorBase(0, max_val, cmin_col, cmax_col);
m_nvc = new Val2ColorBase(0, Math.Abs(min_val), dmin_col, dmax_col);
}

public virtual Color Val2Col(double val)
{
if( val > 0 )
	return m_pvc.Val2Col(val);
// Negative values use their magnitude, so min_val is expected below zero.
return m_nvc.Val2Col(Math.Abs(val));
}

} // end class Val2ColorPosNeg  
//}}}---------------------------

} // NameSpace
