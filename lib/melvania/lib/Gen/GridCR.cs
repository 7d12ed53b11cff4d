/*
 * Maps double values to Colors through IVal2Color implementations: a two-colour zero/non-zero map,
 * a packed-ARGB reader, and a linear colour ramp with out-of-range colours, optionally on a
 * square-root scale. Two composite mappers send positive and non-positive values to separate
 * Val2ColorBase ramps; one of them first folds each value into a repeating period.
 */
using System;
using System.Drawing;
using norlania.lib.math;

namespace melvania.lib.Gen {
public class Val2ColorConst : IVal2Color
{
	protected Color min_col;
	protected Color max_col;

	/// <summary>конструктор для числовых массивов</summary>
	/// <param name="max">набор цветов</param>
	public Val2ColorConst( Color max)
	{
		// With this constructor, a zero value maps to Color.Empty.
		min_col = Color.Empty;
		max_col = max;
	}

	/// <summary>конструктор для числовых массивов</summary>
	/// <param name="min">Цвета нулевых значений</param>
	/// <param name="max">набор цветов non-zero элементов</param>
	public Val2ColorConst( Color min, Color max)
	{
		min_col = min;
		max_col = max;
	}

	/// <summary>Преобразование числа в цвет</summary>
	public virtual Color Val2Col( double val)
	{
		if( val == 0)
			return min_col;
		else
			return max_col;
	}
}

/// <summary>Соответствие цвета упакованному 
/// в минимум знаков числовому полю в 4-байтовых RGB компонентах</summary>
public class Val2ColorRGB: IVal2Color
{
	public Val2ColorRGB()
	{
	}
	public virtual Color Val2Col( double val)
	{
		// The value is truncated to int and read as packed 32-bit ARGB, so alpha comes from the
		// top byte; 0x00FF0000 gives a fully transparent red.
		return Color.FromArgb( ( int)val);
	}
}

public class Val2ColorBase: IVal2Color
{
	protected double min_val;
	protected double max_val;
	protected bool use_sqrt;
	protected Color min_col;
	protected Color max_col;

	/// <summary>Цвет бесконечности</summary>
	protected Color PosInfColor;
	/// <summary>Цвет минус-бесконечности</summary>
	protected Color NegInfColor;

	static public Color FromRgb( int r, int g, int b)
	{
		return Color.FromArgb( r, g, b);
	}

	protected double m_kR, m_kG, m_kB;
	protected Color ZColor = Color.Black;

	public Val2ColorBase( double _min_val, double _max_val, Color _min_col, Color  _max_col)
	{
		// A non-negative lower bound switches to a square-root scale: both bounds, and later each
		// positive input, are square-rooted, which spreads small values over more of the ramp.
		if( _min_val < 0)
		{
			min_val = _min_val;
			max_val = _max_val;
			use_sqrt = false;
		}
		else
		{
			min_val = Math.Sqrt( _min_val);
			max_val = Math.Sqrt( _max_val);
			use_sqrt = true;
		}
		min_col = _min_col;
		max_col = _max_col;

		m_kR = ( max_col.R - min_col.R )/( max_val-min_val);
		m_kG = ( max_col.G - min_col.G )/( max_val-min_val);
		m_kB = ( max_col.B - min_col.B )/( max_val-min_val);
		PosInfColor = max_col;
		NegInfColor = min_col;
	}

	Color Interp (double val)
	{
		double x = val - min_val;
		// Adding .5 before the byte cast rounds to the nearest value. For example, range 0..100
		// from black to white becomes a scale of 0..10 with slope 25.5; val 25 gives sqrt 5, then
		// 127.5 + .5, so grey 128. Alpha always comes from max_col.
		byte r = ( byte)( min_col.R + x * m_kR + .5);
		byte g = ( byte)( min_col.G + x * m_kG + .5);
		byte b = ( byte)( min_col.B + x * m_kB + .5);
		return Color.FromArgb( ( int)max_col.A, r, g, b);
	}

	public virtual Color Val2Col( double val)
	{
		if( use_sqrt && val > 0)
			val = Math.Sqrt( val);
		// Zero is tested before the range checks, so it gets ZColor (black) even inside the range.
		// On the square-root scale a negative input stays negative and falls below min_val.
		if( val == 0)
			return ZColor;
		if( val < min_val)
			return NegInfColor;
		if( val > max_val)
			return PosInfColor;
		return Interp( val);
	}
}

public class Val2ColorPeriodic : IVal2Color
{
	protected double delta;
	protected double max_val;
	protected double min_val;
	protected Color cmin_col;
	protected Color cmax_col;
	protected Color dmin_col;
	protected Color dmax_col;
	bool m_sat;

	void Init( double _delta, Color _dmin_col, Color _dmax_col, Color _cmin_col, Color _cmax_col)
	{
		delta		= _delta;
		dmin_col	= _dmin_col;
		dmax_col	= _dmax_col;
		cmin_col	= _cmin_col;
		cmax_col	= _cmax_col;
		// Both ramps run from 0 to delta, so they use the square-root scale, and a value that
		// folds to exactly 0 comes out black.
		m_pvc = new Val2ColorBase( 0, delta, cmin_col, cmax_col);
		m_nvc = new Val2ColorBase( 0, delta, dmin_col, dmax_col);
	}
	protected Val2ColorBase	m_pvc;
	protected Val2ColorBase	m_nvc;

	public Val2ColorPeriodic( double _delta, double _min_val, double _max_val, 
		Color _dmin_col, Color _dmax_col, Color _cmin_col, Color _cmax_col, bool sat)
	{
		min_val = _min_val;
		max_val = _max_val;
		m_sat	= sat;
		Init( _delta, _dmin_col, _dmax_col, _cmin_col, _cmax_col);
	}

	public Val2ColorPeriodic( double _delta, 
		Color _dmin_col, Color _dmax_col, Color _cmin_col, Color _cmax_col)
	{
		Init( _delta, _dmin_col, _dmax_col, _cmin_col, _cmax_col);
	}
	public virtual Color Val2Col( double val)
	{
		// m_sat is set only by the first constructor; the second leaves it false, so no clamping
		// happens.
		if( m_sat)
		{
			if( val > max_val) val = max_val;
			else if( val < min_val) val = min_val;
		}
		double vabs = Math. Abs( val);

		// The magnitude is folded into [0, delta): with delta 10, val -23 gives per_num 2 and
		// per_val 3, drawn with the d colours, while positive values use the c colours.
		double per_num = Math.Floor( vabs/delta);
		double per_val = Math.Abs( val) - per_num*delta;
		if( val > 0)
			return m_pvc.Val2Col( per_val);
		else
			return m_nvc.Val2Col( per_val);
	}
}

/// <summary>Независимые отображения для +- почти симметрично</summary>
public class Val2ColorPosNeg : IVal2Color
{
	protected double max_val;
	protected double min_val;
	protected Color cmin_col;
	protected Color cmax_col;
	protected Color dmin_col;
	protected Color dmax_col;

	protected Val2ColorBase	m_pvc;
	protected Val2ColorBase	m_nvc;

	public Val2ColorPosNeg( double _min_val, double _max_val, 
		Color _dmin_col, Color _dmax_col, Color _cmin_col, Color _cmax_col)
	{
		min_val = _min_val;
		max_val = _max_val;
		dmin_col = _dmin_col;
		dmax_col = _dmax_col;
		cmin_col = _cmin_col;
		cmax_col = _cmax_col;
		// Negative magnitudes use a separate ramp up to |min_val|; zero goes to m_nvc and gets its
		// ZColor.
		m_pvc = new Val2ColorBase( 0, max_val, cmin_col, cmax_col);
		m_nvc = new Val2ColorBase( 0, Math.Abs( min_val), dmin_col, dmax_col);
	}

	public virtual Color Val2Col( double val)
	{
		if( val > 0) return m_pvc.Val2Col( val);
		return m_nvc.Val2Col( Math.Abs( val));
	}
}
}
