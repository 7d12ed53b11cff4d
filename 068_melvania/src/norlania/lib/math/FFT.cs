/*
 * Radix-2 FFT on complex arrays. InitFFT(N) must run first: it fills the twiddle table and
 * allocates the scratch arrays Arr and Temp that FFT1, FFT2 and ACorr all share. Any N passed
 * later must equal that N and be a power of two.
 */
using System.Numerics;

namespace norlania.lib.math
{
	public class FFT
	{
		/// <summary>
		/// Exp[j] = e^(−2πij/N) for j = 0..N; the extra entry Exp[N] lets inverse passes index
		/// downward from N.
		/// </summary>
		private static Complex[] Exp;
		private static Complex[] Arr;
		private static Complex[] Temp;

		public static void InitFFT(int N) {
			Exp = new Complex[N+1];
			Arr = new Complex[N];
			Temp = new Complex[N];
			
			for ( int j=0; j<=N; j++)
				Exp[j] = Complex.Exp(new Complex(0,-2*System.Math.PI * j / N));
		}

		/// <summary>
		/// Copies even samples into the first half of tmp and odd samples into the second,
		/// transforms each half with the buffers swapped and stride 2s, then butterflies back into
		/// dat. For s &lt; 0, d = −N·s equals the full length at every level, so Exp[d + i·s] is
		/// the conjugate twiddle and the result is an unscaled inverse.
		/// </summary>
		private static void
		FFT1step(Complex[] dat, Complex[] tmp, int d0, int s, int N) {
			int i, N2 = N/2;
			for ( i=0; i<N2; i++) {
				tmp[d0+i] = dat[d0+2*i];
				tmp[d0+i+N2] = dat[d0+2*i+1];
			}
			if ( N2>1) {
				FFT1step( tmp, dat, d0, 2*s, N2);
				FFT1step( tmp, dat, d0+N2, 2*s, N2);
			}
			int d = ( s<0 ? -N*s : 0);
			for ( i=0; i<N2; i++) {
				Complex term = tmp[d0+i+N2] * Exp[d+i*s];
				dat[d0+i] = tmp[d0+i] + term;
				dat[d0+i+N2] = tmp[d0+i] - term;
			}
		}

		public static void
		FFT2(Complex[,] Buf, int N, int s) {
			for ( int i=0; i<N; i++) {
				for ( int j=0; j<N; j++)
					Arr[j] = Buf[i,j];
				FFT1step( Arr, Temp, 0, s, N);
				for ( int j=0; j<N; j++)
					Buf[i,j] = Arr[j];
			}
			for ( int i=0; i<N; i++) {
				for ( int j=0; j<N; j++)
					Arr[j] = Buf[j,i];
				FFT1step( Arr, Temp, 0, s, N);
				for ( int j=0; j<N; j++)
					Buf[j,i] = Arr[j];
			}
		}
		
		public static void FFT1(Complex[] Buf, int N, int s) {
			FFT1step( Buf, Temp, 0, s, N);
		}
		
		/// <summary>
		/// res[k] = N·Σm arr1[m]·arr2[(m − k) mod N]. arr2 is reversed modulo N, the two spectra
		/// are multiplied, and the factor N comes from the unscaled inverse. Overwrites the shared
		/// Arr.
		/// </summary>
		public static void ACorr(double[] arr1, double[] arr2, int N, double[] res) {
			Complex[] arr = new Complex[N];
			
			for ( int i=0; i<N; i++)
				Arr[i] = arr1[i];
			
			FFT1(Arr, N, 1);
			
			arr[0] = arr2[0];
			for ( int i=1; i<N; i++)
				arr[i] = arr2[N-i];
			
			FFT1(arr, N, 1);
			
			for ( int i=0; i<N; i++)
				Arr[i] *= arr[i];
			
			FFT1(Arr, N, -1);
			
			for ( int i=0; i<N; i++)
				res[i] = Arr[i].Real;
		}

	}
}
