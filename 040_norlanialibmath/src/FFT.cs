using System;
using System.Numerics;
namespace norlania.lib.math
{

	// complex FFT intended for 1D and 2D 

	public class FFT
	{
		//First come the global variables
		// INPUTS:
		//	N is the input dimension
		//   s is 1 for FFT and -1 for iFFT (inversion)

		static Complex[] Exp;
		static Complex[] Arr;
		static Complex[] Temp;

		/// <summary>
		/// Allocates the shared buffers for one size N; every later call must use this same N, and
		/// N must be a power of two because each recursion level halves it.
		/// </summary>
		public static void InitFFT(int N) // one-time at the beginning
		{
			Exp = new Complex[N + 1];
			Arr = new Complex[N];
			Temp = new Complex[N];
			// calculating the roots of unity
			for (int i = 0; i <= N; i++)
			{
				// Exp has N+1 entries so that the inverse pass, which starts at index N and steps
				// backwards, can read Exp[N]. Example for N=4: Exp[1] = -i.
				Exp[i] = Complex.Exp(new Complex(0, -2 * Math.PI * i / N));
			}
		}
		/// <summary>
		/// Transforms the N x N buffer in place, rows first, then columns, reusing the shared Arr
		/// and Temp buffers, so calls must not overlap.
		/// </summary>
		public static void FFT2(Complex[,] Buf, int N, int s)
		{
			// N must be initialized by the function InitFFT in advance

			for (int i = 0; i < N; i++)
			{
				for (int j = 0; j < N; j++) Arr[j] = Buf[i, j];
				FFT1step(Arr, Temp, 0, s, N);
				for (int j = 0; j < N; j++) Buf[i, j] = Arr[j];
			}

			for (int i = 0; i < N; i++)
			{
				for (int j = 0; j < N; j++) Arr[j] = Buf[j, i];
				FFT1step(Arr, Temp, 0, s, N);
				for (int j = 0; j < N; j++) Buf[j, i] = Arr[j];
			}
		}
		public static void FFT1(Complex[] Buf, int N, int s)
		{
			FFT1step(Buf, Temp, 0, s, N);
		}

		/// <summary>
		/// Recursive radix-2 step. dat and tmp swap roles at each level, and s doubles so that the
		/// sub-transform of size nh picks every second root from the same Exp table.
		/// </summary>
		static private void FFT1step(Complex[] dat, Complex[] tmp, int d0, int s, int N)
		{
			int nh = N / 2;
			int i;
			for (i = 0; i < nh; i++)
			{
				tmp[d0 + i] = dat[d0 + 2 * i];
				tmp[d0 + i + nh] = dat[d0 + 2 * i + 1];
			}
			if (nh > 1)
			{
				FFT1step(tmp, dat, d0, 2 * s, nh);
				FFT1step(tmp, dat, d0 + nh, 2 * s, nh);
			}
			// For the inverse (s < 0), indexing starts at Exp[N*|s|] and walks down, which gives
			// the conjugate roots. No 1/N scaling is applied, so a forward then inverse pass
			// returns N times the input.
			int j = s < 0 ? -N * s : 0;
			for (i = 0; i < nh; i++)
			{
				Complex aux = tmp[d0 + i + nh] * Exp[j + i * s];
				dat[d0 + i] = tmp[d0 + i] + aux;
				dat[d0 + i + nh] = tmp[d0 + i] - aux;
			}
		}

		/// <summary>
		/// Uses the shared Arr buffer, so InitFFT(N) must have run with the same N. The result is
		/// circular and left unscaled by N.
		/// </summary>
		public static void ACorr(double[] arr1, double[] arr2, int N, double[] res) // correlate 2 arrays
		{
			Complex[] arr = new Complex[N];

			for (int i = 0; i < N; i++) Arr[i] = arr1[i];		// FFT of arr1
			FFT1(Arr, N, 1);
			arr[0] = arr2[0];									// FFT of inversed arr2
			// Reversing arr2 as x[-i mod N] turns the product of spectra into a correlation
			// instead of a convolution.
			for (int i = 1; i < N; i++) arr[i] = arr2[N - i];
			FFT1(arr, N, 1);
			for (int i = 0; i < N; i++) Arr[i] *= arr[i];		// multiply
			FFT1(Arr, N, -1);									// FFT back
			for (int i = 0; i < N; i++) res[i] = Arr[i].Real;
		}
	}
}
