using System;
using System.Collections;
using melvania.lib.Gen;
using norlania.lib.log;
using norlania.lib.math;
using norlania.lib.math.geom; 

namespace melvania.SdkEx.Processing
{	
	public class Skeleton
	{
		/// <summary>
		/// Eight neighbour directions; a direction index fits in the low three bits of a queue
		/// code.
		/// </summary>
		const int NDIR = 8;

		// Кодировка направлений
		const int QLeft = 0;  
		const int QDown = 2;
		const int QRight = 4;
		const int QUp = 6;
		const int Q_LD = 1;  
		const int Q_RD = 3;
		const int Q_RU = 5;
		const int Q_LU = 7;

		/// <summary>
		/// S codes are the bit masks 1 &lt;&lt; Q of the same directions, so a single set bit in
		/// Dir maps back to one Q code.
		/// </summary>
		const int SLeft = 0x1 ;  
		const int SDown = 0x4;
		const int SRight = 0x10;
		const int SUp  = 0x40;
		const int S_LD = 0x2;  
		const int S_RD = 0x8;
		const int S_RU = 0x20;
		const int S_LU = 0x80;

		MemF Field;
		int NX;
		int NY;
		MemB Dir;	// направления
		MemI Map;	// карта

		PriQueue PQ;
		BitMask QGood;

		RSPadM Log;

		// Chains
		int[][] Chains;
	
		public Skeleton( RSPadM _Log )
		{
			Log = _Log;
		}

		/// <summary>
		/// The smaller value dominates; the larger only breaks ties, e.g. (2,5) gives 2.005 and
		/// (2,3) gives 2.003.
		/// </summary>
		public float CalcWeight( float x, float y )
		{
			return Math.Min(x,y) + 1e-3f*Math.Max(x,y);
		}
	
		// Fill in the field and calculate the directions of the watershed 
		public void SetField( MemF _Field )
		{
			Field = _Field;

			NX = Field.NX;
			NY = Field.NY;
			QGood = new BitMask(NX,NY);

			for (int i=0;i<NX;i++)
			{
				for (int j=0;j<NY;j++)
					QGood[i,j] = (Field[i,j] != 0.0f);
			}

			FillDir();
		}


		void FillDir()
		{
			Dir = new MemB(NX,NY);	// направления
			Map = new MemI(NX,NY);	// карта

			// Prepare Dir array
			int i;
			for (i=0;i<NX*NY;i++)
			{
				Dir[i] = 0;
				Map[i] = -1;
			}

			int domnum=0;	// Domain nums counter

			// Initial capacity only, sized from the grid perimeter.
			PQ = new melvania.lib.Gen.PriQueue( 8*(NX+NY) );

			for (int ix=0;ix<NX;ix++)
			{
				for (int iy=0;iy<NY;iy++)
				{
					// Each unvisited non-zero cell seeds a new domain, which is grown fully before
					// the scan moves on.
					if (Field[ix,iy] != 0.0f && Map[ix,iy]<0)
					{
						// NextDomain
						Map[ix,iy] = domnum;
						domnum++;
						AddPQPoint(ix,iy);
						ExpandAreas();
					}
				}
			}

			// The queue is only needed while growing domains.
			PQ = null;

			// log
			if (Log != null)
			{
				MemI A = new MemI(NX,NY);	// направления
				for (int i2=0;i2<NX*NY;i2++)
					A[i2] = Dir[i2];
				Log.AddBedA("Dir",A);
			}



		}

		// Calculation of the coordinates of the neighbors
		bool GetNB(int i, int j, int dir, out int i1, out int j1)
		{
			i1 = i;
			j1 = j;

			switch(dir)
			{
				case QLeft:
					i1--;
					break;
				case QRight:
					i1++;
					break;
				case QUp:
					j1++;
					break;
				case QDown:
					j1--;
					break;
				case Q_LU:
					i1--; j1++;
					break;
				case Q_RU:
					i1++; j1++;
					break;
				case Q_LD:
					i1--; j1--;
					break;
				case Q_RD:
					i1++; j1--;
					break;
			}

			// Returns false for neighbours outside the grid; the out values then hold off-grid
			// coordinates and must not be used.
			return 0 <= i1 && i1 < NX && 0 <= j1 && j1 < NY;
		}

		// Calculating neighbors in 1d space
		int GetSNB(int a, int dir)
		{
			switch(dir)
			{
				case SLeft:
					// No bounds check here; callers only follow links that were set between
					// in-grid cells.
					return a-NY;
				case SRight:
					return a+NY;
				case SUp:
					return a+1;
				case SDown:
					return a-1;
				case S_LD:
					return a-NY-1;
				case S_RD:
					return a+NY-1;
				case S_RU:
					return a+NY+1;
				case S_LU:
					return a-NY+1;
			}
			return a;
		}
		

		/// <summary>
		/// Queues every unassigned non-zero neighbour as 8*a + dir, keyed by the negated smaller of
		/// the two values so the strongest links come out first.
		/// </summary>
		void AddPQPoint(int i, int j)
		{
			int a = i*NY+j;

			double val = Field[i,j];

			for (int dir=0;dir<NDIR;dir++)
			{
				int iNB, jNB;
				if ( GetNB(i,j, dir, out iNB, out jNB) )
				{
					double vNB = Field[iNB, jNB];
					if (QGood[iNB,jNB] && Map[iNB, jNB]<0 )
						PQ.Put( -Math.Min(val, vNB), NDIR*a + dir);
				}
			}
		}

		// Calculation of direction arrange
		void ExpandAreas()
		{
			while (true)
			{
				// is there are any points in the queue?
				double v;
				int a = PQ.Get( out v);
				// A negative code means the queue is empty and the domain is complete.
				if (a<0) return;

				// point code
				int dirpt = a & 0x7;
				// With code = 8*(i*NY+j) + dir, code/8 % NY is j and code/8 / NY is i; the names
				// are swapped, so calls below pass (jPt, iPt) as (i, j).
				int iPt = a/NDIR % NY;
				int jPt = a/NDIR / NY;
            
				// neighbor
				int iNB, jNB;
				GetNB(jPt, iPt, dirpt, out iNB, out jNB);
            
				// If it's not marked yet, show the direction
				if (Map[iNB, jNB] < 0)
				{                
					Dir[jPt,iPt] |= (byte)(1 << dirpt);	// direction from point
                
					// The reverse bit is set too, so every link is recorded at both ends.
					Dir[iNB, jNB] |= (byte)(1 << (dirpt ^ 0x4) );	// direction from neighbor
                
					Map[iNB, jNB] = Map[jPt, iPt]; // assign num of area

					// add the neighbors
					AddPQPoint(iNB, jNB);

				}
			}
		}

		// Return true is direction contains single single node
		static bool IsSingleDir(int u) 
		{
			switch(u)
			{
				case SLeft:
				case SRight:
				case SUp:
				case SDown:
				case S_LD:
				case S_RD:
				case S_RU:
				case S_LU:
					return true;
			}
			return false;
		}

		// Move back the direction arrange
		int Reverse(MemB back, int st, byte d1, MemI A)
		{
			while (true)
			{
				// Backward link
				byte d = back[st];
				// Complement bits, becoming the forward
				byte d2 = (byte)((d >> 4) | ((d&0xF)<<4));

				// back current node
				back[st] = d1;

				if ( d2==0 ) break;
            
				int nextst = GetSNB( st, d2);

				// calc size
				A[nextst] = A[st] + 1;

				// next node
				d1 = d2;
				st = nextst;
			}

			return st;
		}

		/// <summary>
		/// lt is the minimum length of a chain that ends on its own, ls the minimum combined length
		/// when two growing ends meet.
		/// </summary>
		public int[][] BuildChains(int lt, int ls)
		{
			// find
			ArrayList points = new ArrayList();
            
			MemI A = new MemI( NX, NY );

			// back direction
			MemB back = new MemB( NX, NY );
			MemI aBegins = new MemI( NX*NY );
			int numBeg = 0;

			// Find starting points and save them
			int i;
			for (i=0;i <NX*NY;i++)
			{
				int d = Dir[i];
				// End points start with length 1 and are the first growth fronts.
				if ( IsSingleDir(d)  )
				{
					A[i] = 1;
					aBegins[numBeg++] = i;
				}
				back[i] = 0;
			}

			// Построить точки
			int ibeg;
			// numBeg is compared each pass because the loop appends new fronts to aBegins while
			// running.
			for (ibeg=0;ibeg != numBeg; ibeg++)
			{
				int st = aBegins[ibeg];

				// Next neighbor point
				int d = Dir[st];
				int s = A[st]+1;

				// Если обратная
				if ( s != 1 && d != 0 && IsSingleDir(d) )
				{
					int ne = GetSNB( st, d);

					// Стыковка с существующей точкой и достаточная длина
					if (IsSingleDir(Dir[ne]) && (s+A[ne] >= ls) )
					{
						A[ne] = s;

						int point = Reverse( back, ne, (byte)d, A);

						// Закрыть дирекцию
						Dir[st] = 0;
						Dir[ne] = 0;

						// Добавить предыдущую
						points.Add( point );
						continue;
					}
					else
					{
						// clean all wrong chains
						ClosePoint( st/NY, st%NY );

						// Take a place
						int dne = Dir[ne];
						// The neighbour is now an end and continues the front with length s.
						if ( IsSingleDir(dne) )
						{
							// Отметить и добавить
							A[ne] = s;
							aBegins[numBeg++] = ne;
							back[ne] = (byte)d;
						}
						else if ( A[st] >= lt)
						{
							points.Add( st );
						}
					}
				}
			}

			// Перевести обратные связи в цепочки
			Chains = new int[points.Count][];

			for (i=0; i<points.Count; i++)
			{
				// Предпоследняя точка
				int p = (int)points[i];

				// A[p] is the node count from p back to the start, which sizes the chain exactly.
				Chains[i] = new int[A[p]];

				int num = 0;
				while (true)
				{
					Chains[i][num++] = p;

					// Обратная связь
					byte d = back[p];

					// A zero back link marks the first cell of the chain.
					if (d==0) break;

					// incoming direction
					byte dr = (byte)((d >> 4) | ((d&0xF)<<4));

					// index of neighbore
					p = GetSNB(p, dr);
				}
			}

			return Chains;
		}

		// clean all reverse links from this point
		void ClosePoint(int i, int j)
		{
			
			for (int d = 0; d<NDIR; d++)
			{
				int iNB, jNB;
				if ( GetNB(i,j, d, out iNB, out jNB ) )
				{
					// direction from point
					Dir[iNB, jNB] &= (byte)(~(1 << (d ^ 0x4)));
				}
			}
			Dir[i,j] = 0;
			
		}
	}
}
