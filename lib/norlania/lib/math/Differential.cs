/*
 * Forward-mode automatic differentiation: each Differential holds a value in Cf[0] and its partial
 * derivatives with respect to Dim independent variables in Cf[1..Dim]. GenVars seeds the
 * variables. The operators, Comp with its wrappers, and Atan2 each build a new instance by
 * applying the sum, product, quotient or chain rule, and leave their operands unchanged. Binary
 * operations loop over the left operand's Dim and index the right operand with the same indices,
 * so both operands must share one Dim.
 */
using System;

namespace norlania.lib.math
  {
      public class Differential
      {
          public int Dim;
          public double[] Cf;

          void Init( int dim )
          {
              Dim = dim;
              // There are Dim + 1 slots: index 0 holds the value and indices 1..Dim hold the
              // derivatives.
              Cf = new double[dim + 1];
          }

          public Differential( int dim )
          {
              Init( dim );
          }

          public Differential( int dim, double v )
          {
              Init( dim );
              Cf[0] = v;
          }

          public Differential( int dim, double v, int dir )
          {
              Init( dim );
              Cf[0] = v;
              // This marks the instance as independent variable number dir: its own partial
              // derivative is 1 and all others stay 0. dir must lie in 1..Dim.
              Cf[dir] = 1;
          }

          public Differential( Differential c )
          {
              Init( c.Dim );
              for ( int i = 0; i <= Dim; i++ )
                  Cf[i] = c.Cf[i];
          }

          /// <summary>
          /// Variable i gets direction i + 1, so val.Length must not exceed dim. For example,
          /// GenVars(2, {3, 5}) yields [3; 1, 0] and [5; 0, 1].
          /// </summary>
          public static Differential[] GenVars( int dim, double[] val )
          {
              Differential[] res = new Differential[val.Length];
              for ( int i = 0; i < val.Length; i++ )
                  res[i] = new Differential( dim, val[i], i + 1 );
              return res;
          }

          public static Differential operator +( Differential v, double x )
          {
              Differential res = new Differential( v );
              // Adding a constant shifts only the value; the derivatives are unchanged.
              res.Cf[0] += x;
              return res;
          }

          public static Differential operator *( Differential v, double x )
          {
              Differential res = new Differential( v );
              for ( int i = 0; i <= v.Dim; i++ )
                  res.Cf[i] *= x;
              return res;
          }

          public static Differential operator +( Differential v, Differential w )
          {
              Differential res = new Differential( v );
              for ( int i = 0; i <= v.Dim; i++ )
                  res.Cf[i] += w.Cf[i];
              return res;
          }

          public static Differential operator -( Differential v, Differential w )
          {
              Differential res = new Differential( v );
              for ( int i = 0; i <= v.Dim; i++ )
                  res.Cf[i] -= w.Cf[i];
              return res;
          }

          public static Differential operator *( Differential v, Differential w )
          {
              Differential res = new Differential( v.Dim );
              double v0 = v.Cf[0];
              double w0 = w.Cf[0];
              res.Cf[0] = v0 * w0;
              for ( int i = 1; i <= v.Dim; i++ )
                  res.Cf[i] = w.Cf[i] * v0 + v.Cf[i] * w0;
              return res;
          }

          public static Differential operator /( Differential v, Differential w )
          {
              Differential res = new Differential( v.Dim );
              double v0 = v.Cf[0];
              double w0 = w.Cf[0];
              res.Cf[0] = v0 / w0;
              for ( int i = 1; i <= v.Dim; i++ )
                  res.Cf[i] = ( v.Cf[i] * w0 - w.Cf[i] * v0 ) / ( w0 * w0 );
              return res;
          }

          /// <summary>
          /// Chain rule for a one-argument function: f gives the new value, and df, evaluated at
          /// the old value, scales each derivative.
          /// </summary>
          public Differential Comp( Func<double, double> f, Func<double, double> df )
          {
              Differential res = new Differential( this );
              double xd = Cf[0];
              res.Cf[0] = f( xd );
              xd = df( xd );
              for ( int i = 1; i <= Dim; i++ )
                  res.Cf[i] *= xd;
              return res;
          }

          public Differential Sin()
          {
              return Comp( Math.Sin, Math.Cos );
          }

          public Differential Cos()
          {
              return Comp( Math.Cos, ( double x ) => -Math.Sin( x ) );
          }

          public Differential Sqrt()
          {
              return Comp( Math.Sqrt, ( double x ) => 0.5 / Math.Sqrt( x ) );
          }

          public static Differential Atan2( Differential y, Differential x )
          {
              Differential res = new Differential( x.Dim );
              double xd = x.Cf[0];
              double yd = y.Cf[0];
              res.Cf[0] = Math.Atan2( yd, xd );
              double d = xd / ( xd * xd + yd * yd );  // = dArctan/dArg1
              double e = -yd / ( xd * xd + yd * yd ); // = dArctan/dArg2
              // Chain rule for two arguments: x's derivatives are weighted by e and y's
              // derivatives by d.
              for ( int i = 1; i <= x.Dim; i++ )
                  res.Cf[i] = x.Cf[i] * e + y.Cf[i] * d;
              return res;
          }

      }
  }
