/*
 * Carries a value in Cf[0] and its partial derivatives with respect to Dim variables in
 * Cf[1..Dim], so arithmetic and elementary functions propagate first derivatives alongside values.
 * GenVars seeds the input variables. Each operator returns a new instance and leaves its operands
 * unchanged. Binary operators loop over the left operand's Dim, so both sides need the same Dim.
 */
using System;
namespace norlania.lib.math {
	public class Differential {
		public int Dim;
		public double[] Cf;
		void Init(int dim) {
			Dim = dim;
			Cf = new double[dim + 1];
		}
		public Differential(int dim) { Init(dim); }
		public Differential(int dim,double v) {
			Init(dim);
			Cf[0] = v;
		}
		public Differential(int dim,double v,int dir) {
			Init(dim);
			Cf[0] = v;
			// dir must lie in 1..Dim and marks the variable this value differentiates along.
			Cf[dir] = 1;
		}
		public Differential(Differential c) {
			Init(c.Dim);
			for (int i = 0; i <= Dim; i++) Cf[i] = c.Cf[i];
		}
		public static Differential[] GenVars(int dim,double[] val) {
			Differential[] rt = new Differential[val.Length];
			// Variable i gets its unit derivative at slot i+1, so val.Length may not exceed dim;
			// dim 2 with val {3,5} gives [3,1,0] and [5,0,1].
			for (int i = 0; i < val.Length; i++) rt[i] = new Differential(dim,val[i],i + 1);
			return rt;
		}
		public static Differential operator +(Differential v,double x) {
			Differential rt = new Differential(v);
			rt.Cf[0] += x;
			return rt;
		}
		public static Differential operator *(Differential v,double x) {
			Differential rt = new Differential(v);
			for (int i = 0; i <= v.Dim; i++) rt.Cf[i] *= x;
			return rt;
		}
		public static Differential operator +(Differential v,Differential w) {
			Differential rt = new Differential(v);
			for (int i = 0; i <= v.Dim; i++) rt.Cf[i] += w.Cf[i];
			return rt;
		}
		public static Differential operator -(Differential v,Differential w) {
			Differential rt = new Differential(v);
			for (int i = 0; i <= v.Dim; i++) rt.Cf[i] -= w.Cf[i];
			return rt;
		}
		public static Differential operator *(Differential v,Differential w) {
			Differential rt = new Differential(v.Dim);
			double a = v.Cf[0], b = w.Cf[0];
			rt.Cf[0] = a * b;
			// Product rule: each partial is a·w' + v'·b.
			for (int i = 1; i <= v.Dim; i++)
				rt.Cf[i] = w.Cf[i] * a + v.Cf[i] * b;
			return rt;
		}
		public static Differential operator /(Differential v,Differential w) {
			Differential rt = new Differential(v.Dim);
			double a = v.Cf[0], b = w.Cf[0];
			rt.Cf[0] = a / b;
			for (int i = 1; i <= v.Dim; i++)
				rt.Cf[i] = (v.Cf[i] * b - w.Cf[i] * a) / (b * b);
			return rt;
		}
		public Differential Comp(Func<double,double> f,Func<double,double> df) {
			Differential rt = new Differential(this);
			double d = Cf[0];
			rt.Cf[0] = f(d);
			d = df(d);
			// Chain rule: each partial is scaled by f' at the current value.
			for (int i = 1; i <= Dim; i++) rt.Cf[i] *= d;
			return rt;
		}
		public Differential Sin() { return Comp(Math.Sin,Math.Cos); }
		public Differential Cos() { return Comp(Math.Cos,x => -Math.Sin(x)); }
		public Differential Sqrt() { return Comp(Math.Sqrt,x => 0.5 / Math.Sqrt(x)); }
		public static Differential Atan2(Differential y,Differential x) {
			Differential rt = new Differential(x.Dim);
			double d = x.Cf[0], e = y.Cf[0];
			rt.Cf[0] = Math.Atan2(e,d);
			// Partials of atan2(y,x) are x/(x²+y²) for y and −y/(x²+y²) for x.
			double dr = d / (d * d + e * e);
			double dn = -e / (d * d + e * e);
			for (int i = 1; i <= x.Dim; i++)
				rt.Cf[i] = x.Cf[i] * dn + y.Cf[i] * dr;
			return rt;
		}
	}
}
