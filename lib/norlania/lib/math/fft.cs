/*
 * Radix-2 FFT routines that share static work arrays. InitFFT(N) must run before any transform, N
 * must be a power of two, and calls must not overlap. FFT1step recurses on even and odd samples,
 * ping-ponging between two arrays. FFT1 and FFT2 wrap it for 1D and row-then-column 2D transforms,
 * and ACorr builds a circular correlation from them.
 */
using System;
using System.Numerics;

namespace norlania.lib.math
{
	public class FFT
	{
		static Complex [] Exp;
		static Complex [] Arr;
		static Complex [] Temp;

		public static void InitFFT(int N)
		{
			Exp = new Complex[N+1];
			Arr  = new Complex[N];
			Temp = new Complex[N];            
			for (int i=0; i<=N; i++)
			{
				Exp[i] = Complex.Exp(new Complex(0, -2*Math.PI*i/N));
			}
		}

        static void FFT1step(Complex[] dat, Complex[] tmp, int d0, int s, int N)
        {            
            int n = N / 2;

            for (int i = 0; i < n; i++)
            {
                tmp[d0 + i] = dat[d0 + 2 * i];
                tmp[d0 + i + n] = dat[d0 + 2 * i + 1];
            }
            if (n > 1)
            {
                FFT1step(tmp, dat, d0, 2 * s, n);
                FFT1step(tmp, dat, d0 + n, 2 * s, n);
            }

            // A negative stride s gives the inverse. At every recursion level k equals the
            // top-level N, so Exp[N - i·|s|] yields the conjugate twiddle; this is why Exp has N+1
            // entries. No 1/N scaling is applied.
            int k = s < 0 ? (0 - N * s) : 0;
            for (int i = 0; i < n; i++)
            {
                Complex x = tmp[d0 + i];
                Complex y = tmp[d0 + i + n] * Exp[k + i * s];
                dat[d0 + i] = x + y;
                dat[d0 + i + n] = x - y;
            }
        }

		public static void FFT2(Complex[,] Buf, int N, int s)
		{
			for (int i = 0; i < N; i++)
			{
				for (int j = 0; j < N; j++)
					Arr[j] = Buf[i,j];
				FFT1step(Arr, Temp, 0, s, N);

				for (int j = 0; j < N; j++)
					Buf[i, j] = Arr[j];
			}

			for (int i = 0; i < N; i++)
			{
				for (int j = 0; j < N; j++)
					Arr[j] = Buf[j,i];    
				FFT1step(Arr, Temp, 0, s, N);

				for (int j = 0; j < N; j++)
					Buf[j,i] = Arr[j];
			}
		}

		public static void FFT1(Complex[] Buf, int N, int s)
		{
			FFT1step(Buf, Temp, 0, s, N);        
		}

		public static void ACorr(double [] arr1, double [] arr2, int N, double [] res)
		{           
			Complex[] _arr = new Complex[N];
			for (int i = 0; i < N; i++)
				Arr[i] = arr1[i];

			FFT1(Arr, N, 1);

			// arr2 is reversed circularly with index 0 kept in place. As a result, res[k] is N
			// times the sum over j of arr1[j]*arr2[(j-k) mod N].
			_arr[0] = arr2[0];
			for (int i = 1; i < N; i++)
				_arr[i] = arr2[N-i];
						
			FFT1(_arr, N, 1);            

			for (int i = 0; i < N; i++)
				Arr[i] *= _arr[i];

			FFT1(Arr, N, -1);

			for (int i = 0; i < N; i++)
				res[i] = Arr[i].Real;
		}
	}
}
