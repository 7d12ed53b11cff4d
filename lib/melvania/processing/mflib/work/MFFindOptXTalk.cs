/*
 * Fits least-squares systems to per-pixel amplitude and phase arrays of one or more pads, to
 * estimate crosstalk settings and an amplitude-dependent phase correction. Phases are 16-bit
 * counts where 65536 is one full turn. FindHFXTalk and FindLFXTalk use only the first pad and log
 * a fitted centre in the complex amplitude plane for each frequency. FindBR18XTalk solves one
 * system over all pads and logs corrected settings. FindAmpDependency calls FindAreas, then
 * FindPlanes (only when distances are used) and GetFreqStat, which read the region maps FindAreas
 * builds. It runs four passes per frequency, rewrites the Ph arrays with fit residuals, returns an
 * AmpDepCorr and then clears the maps.
 */
using System;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.CorrLib;

namespace melvania.processing.mflib.work
{
	public class MFFindOptXTalk
	{
		/// <summary>
		/// Pads whose bed arrays are read; their order is the pad index used by m_aMaps, m_aPlnID
		/// and the per-pad X/Y averages.
		/// </summary>
		RSPadM[] rspArr;
		int nrsp;
		RayInfoEx rays;

		/// <summary>
		/// Per-pad region label maps from SplitMap, set by FindAreas and nulled by EraseAMaps;
		/// FindPlanes and GetFreqStat index them, so FindAreas must run first.
		/// </summary>
		MemI[] m_aMaps;
		/// <summary>
		/// Per pad, region label to global plane index, or -1 for label 0 and for regions of 100
		/// pixels or fewer.
		/// </summary>
		int[][] m_aPlnID;
		/// <summary>
		/// Count of global planes across all pads; each owns 5 unknowns in FindAmpDependency and
		/// one normal row in FindPlanes.
		/// </summary>
		int m_aNPln;
		
		public MFFindOptXTalk(RSPadCS _rsp, RayInfoEx _rays)
		{
			rspArr= new RSPadM[] { _rsp.RSP };
			nrsp= 1;
			rays= _rays;
		}

		public MFFindOptXTalk(RSPadCS[] _rsp, RayInfoEx _rays)
		{
			nrsp= _rsp.Length;
			rspArr= new RSPadM[nrsp];
			for (int j= 0; j < nrsp; j++) 
			{
				rspArr[j]= _rsp[j].RSP;
			}
			rays= _rays;
		}

		/// <summary>
		/// Delegates to the circle fit.
		/// </summary>
		public void FindSkyXTalk()
		{
			FindHFXTalk();
		}

		/// <summary>
		/// Each masked pixel becomes the complex point X+iY = a·e^{i·ph}, and one circle is fitted:
		/// X²+Y² = 2X·cx + 2Y·cy + c is linear in cx, cy and c, so the radius is sqrt(c+cx²+cy²).
		/// </summary>
		public void FindHFXTalk()
		{
			RSPadM rsp= rspArr[0];
			BitMask m= rsp.GetBedBitMask("bUserMask");
			int nfr= rays.NFreqs();

			double[] res= new double[4];

			for (int iF= 0; iF < nfr; iF++)
			{
				MemS A= (MemS)rsp.GetBedArray("A"+iF);
				MemS Ph= (MemS)rsp.GetBedArray("Ph"+iF);
			
				SQMatr L2 = new SQMatr(3);
			
				int nx= rsp.Grid.NX;
				int ny= rsp.Grid.NY;
			
				for (int i = 0; i < nx; i++)
				{
					for (int j = 0; j < ny; j++)
					{
						if (m[i,j])
						{
							// 16-bit phase count to radians, e.g. 16384 becomes π/2.
							double ph= (double)Ph[i,j] / 65536 * 2 * Math.PI;
							double a= (double)A[i,j];
						
							double X= a * Math.Cos(ph);
							double Y= a * Math.Sin(ph);
						
							res[0]= 2 * X;
							res[1]= 2 * Y;
							res[2]= 1;
							res[3]= X*X+Y*Y;
							// Coefficients 2X, 2Y, 1, then X²+Y² as the target in the last slot,
							// weight 1.
							L2.AddLine(res, 1);
						}
					}
				}
			
				L2.GetBest(res);
				double cx= res[0];
				double cy= res[1];
				// ZPhase over wavelength turned into an angle; the centre is logged rotated by
				// -zFr and also unrotated.
				double zFr= 2 * Math.PI * rays.Corrector(iF).ZPhase / rays.Corrector(iF).WaveLength;
				double czf= Math.Cos(zFr);
				double szf= Math.Sin(zFr);
				double am= Math.Sqrt(res[2]+cx*cx+cy*cy);
				LogWin.Default.LogEx.WriteLine("For {0}: cx={1:F2}, cy={2:F2}, am={3:F0}", rays.FreqPasses()[iF], cx*czf+cy*szf, -cx*szf+cy*czf, am);
				LogWin.Default.LogEx.WriteLine("Abs Pt: cx={0:F2}, cy={1:F2}", cx, cy);
				LogWin.Default.LogEx.WriteLine("ZPhase=({0:F4},{1:F4})", czf, szf);
			}
		}

		/// <summary>
		/// Fits one straight line per mask region in the complex amplitude plane, then solves for
		/// the point closest in least squares to all the lines; regions under 100 pixels are
		/// skipped.
		/// </summary>
		public void FindLFXTalk()
		{
			RSPadM rsp= rspArr[0];
			BitMask m= rsp.GetBedBitMask("bUserMask");
		
			int n;
			// Label 0 lies outside every region, so plSiz has n+1 slots and the region loop starts
			// at 1.
			MemI planes= m.SplitMap(out n);
			int[] plSiz= new int[n+1];
		
			int nx= rsp.Grid.NX;
			int ny= rsp.Grid.NY;
			for (int i = 0; i < nx; i++)
			{
				for (int j = 0; j < ny; j++)
				{
					plSiz[planes[i,j]]++;
				}
			}
		
			int nfr= rays.NFreqs();
			
			double[] res= new double[3];

			for (int iF= 0; iF < nfr; iF++)
			{
				MemS A= (MemS)rsp.GetBedArray("A"+iF);
				MemS Ph= (MemS)rsp.GetBedArray("Ph"+iF);
			
				SQMatr L2 = new SQMatr(2);
			
				for (int p= 1; p <= n; p++)
				{
					if (plSiz[p] >= 100)
					{
						double sumw= 0;
						double sx= 0;
						double sy= 0;
						double sxx= 0;
						double sxy= 0;
						double syy= 0;
					
						for (int i = 0; i < nx; i++)
						{
							for (int j = 0; j < ny; j++)
							{
								if (planes[i,j] == p)
								{
									double ph= (double)Ph[i,j] / 65536 * 2 * Math.PI;
									double a= (double)A[i,j];
								
									double X= a * Math.Cos(ph);
									double Y= a * Math.Sin(ph);
									sumw++;
									sx+= X;
									sy+= Y;
									sxx+= X*X;
									sxy+= X*Y;
									syy+= Y*Y;
								}
							}
						}
					
						sx/= sumw;
						sy/= sumw;
					
						// The sums of products become the covariance entries of the region's
						// points.
						sxx= sxx/sumw-sx*sx;
						sxy= sxy/sumw-sx*sy;
						syy= syy/sumw-sy*sy;
						double D= Math.Sqrt((sxx-syy)*(sxx-syy)+4*sxy*sxy);
						double X1= (sxx-syy-D)/2;
						double Y1= sxy;
						double r= MyMath.pyth(X1,Y1);
						X1/= r;
						Y1/= r;
						res[0]= X1;
						res[1]= Y1;
						res[2]= sx*X1+sy*Y1;
						L2.AddLine(res, 1);
					}
				}
			
				// The solution read back into res[0], res[1] is the point c with n·c nearest each
				// region's offset.
				L2.GetBest(res);
				double cx= res[0];
				double cy= res[1];
				double zFr= 2 * Math.PI * rays.Corrector(iF).ZPhase / rays.Corrector(iF).WaveLength;
				double czf= Math.Cos(zFr);
				double szf= Math.Sin(zFr);
				double am= Math.Sqrt(res[2]+cx*cx+cy*cy);
				LogWin.Default.LogEx.WriteLine("For {0}: cx={1:F2}, cy={2:F2}, am={3:F0}", rays.FreqPasses()[iF], cx*czf+cy*szf, -cx*szf+cy*czf, am);
				LogWin.Default.LogEx.WriteLine("Abs Pt: cx={0:F2}, cy={1:F2}", cx, cy);
				LogWin.Default.LogEx.WriteLine("ZPhase=({0:F4},{1:F4})", czf, szf);
			}	
		}

		/// <summary>
		/// One system over all pads: for each frequency iF ≥ 1 the difference E{iF}-E0 is modelled
		/// by a phase offset plus crosstalk terms of frequencies 0 and iF. Unknowns 0 and 1 belong
		/// to frequency 0 and each iF owns 3iF-1 (offset), 3iF and 3iF+1; e.g. nfr=3 gives 8
		/// unknowns, triples 2–4 and 5–7.
		/// </summary>
		public void FindBR18XTalk()
		{
			int nfr= rays.NFreqs();
			int szMat= 3 * nfr - 1;
		
			SQMatr L2= new SQMatr(szMat);
			double[] line= new double[szMat+1];

			// Turns a 16-bit phase count into radians.
			const double A_BR18_K= 2 * Math.PI / 65536;
			// Wavelength over 2π maps a radian angle to wavelength units; ZPhase divided by it is
			// the zero-phase angle in radians.
			double AK2PHZ= rays.Corrector(0).WaveLength / 2 / Math.PI;
			double ZPH= rays.Corrector(0).ZPhase;

			foreach (RSPadM rsp in rspArr)
			{
				int nx= rsp.Grid.NX;
				int ny= rsp.Grid.NY;

				BitMask m= rsp.GetBedBitMask("bUserMask");
				MemS A0= (MemS)rsp.GetBedArray("A0");
				MemI E0= (MemI)rsp.GetBedArray("E0");
				MemS Ph0= (MemS)rsp.GetBedArray("Ph0");
				for (int iF= 1; iF < nfr; iF++)
				{
					MemS A= (MemS)rsp.GetBedArray("A"+iF);
					MemI E= (MemI)rsp.GetBedArray("E"+iF);
					MemS Ph= (MemS)rsp.GetBedArray("Ph"+iF);
					
					double AK2PHZIF= rays.Corrector(iF).WaveLength / 2 / Math.PI;
					double ZPHIF= rays.Corrector(iF).ZPhase;
					for (int x= 0; x < nx; x++)
					{
						for (int y= 0; y < ny; y++)
						{
							// Masked pixels with both amplitudes above 50 only, which also keeps
							// the divisions by A0 and A below away from zero.
							if (m[x,y] && A0[x,y] > 50 && A[x,y] > 50)
							{
								// Slots 0, 1 and the target are overwritten on every row, so only
								// the others are cleared.
								for (int i= 2; i < szMat; i++) line[i]= 0;
								// Each crosstalk coefficient is the cos or sin of phase minus
								// zero-phase angle, divided by amplitude and scaled to wavelength
								// units; frequency 0 is negated because its elevation is
								// subtracted.
								line[0]= -Math.Cos((double)Ph0[x,y] * A_BR18_K - ZPH / AK2PHZ) / A0[x,y] * AK2PHZ;
								line[1]= -Math.Sin((double)Ph0[x,y] * A_BR18_K - ZPH / AK2PHZ) / A0[x,y] * AK2PHZ;
								line[3*iF-1]= 1;
								line[3*iF]= Math.Cos((double)Ph[x,y] * A_BR18_K - ZPHIF / AK2PHZIF) / A[x,y] * AK2PHZIF;
								line[3*iF+1]= Math.Sin((double)Ph[x,y] * A_BR18_K - ZPHIF / AK2PHZIF) / A[x,y] * AK2PHZIF;
								line[szMat]= E[x,y]-E0[x,y];
								L2.AddLine(line, 1);
							}
						}
					}
				}
			}

			// The solution overwrites line; line[3i] and line[3i+1] are the crosstalk corrections
			// of frequency i.
			L2.GetBest(line);
			string[] opModes= rays.OpModes();
			string[] freqPasses= rays.FreqPasses();

			for (int i= 0; i < nfr; i++)
			{
				// A pass name is read as a leading digit that indexes opModes, with the type taken
				// from the third character on.
				string type= freqPasses[i].Substring(2);
				string mode= opModes[freqPasses[i][0]-'0'];
				
				// The solved sin term is subtracted from OptXTX and the cos term added to OptXTY.
				LogWin.Default.LogEx.WriteLine("      <corr:C.OptXT FreqTypeKey=\"{0}\" OpModeKey=\"{1}\" OptXTX=\"{2:F2}\" OptXTY=\"{3:F2}\"/>",
					type, mode,
					rays.Corrector(i).OptXTX-line[3*i+1], rays.Corrector(i).OptXTY+line[3*i]);
				// Frequency 0 has no offset unknown.
				if (i > 0)
					LogWin.Default.LogEx.WriteLine("PhZ({0})+={1:F0}", i, -line[3*i-1]);
			}
		}
	
		public AmpDepCorr FindAmpDependency(bool sqrt,bool _UseDist)
		{
			FindAreas();

			// Amplitude nodes every 200 counts up to 20000 give endP = 101; each global plane adds
			// 5 surface unknowns after them.
			double step= 200;
			int minAmp= 5;
			int endP= (int)(20000 / step) + 1;
			int linS= endP + minAmp * m_aNPln;

			int nfr= rays.NFreqs();

			double[,] Norm= null;
			double[] zPhCorr= null;
			if (_UseDist)
			{
				Norm= FindPlanes(out zPhCorr);
			}

			AmpDepCorr res= new AmpDepCorr(nfr, (int)step, endP, sqrt);


			double[] xav= new double[nrsp];
			double[] yav= new double[nrsp];
			for (int iFrame= 0; iFrame < nfr; iFrame++)
			{
				double wl= rays.Corrector(iFrame).WaveLength;

				int amin, amax;
				// amin and amax are the 1st and 99th amplitude percentiles; only pixels between
				// them feed the fit and the phase tracking, and xav/yav centre dx and dy for each
				// pad.
				GetFreqStat(iFrame, out amin, out amax, xav, yav);

				int[,] eArr= null;
				double[] line= new double[linS+1];
				double[] sol= new double[linS+1];
				double[] ssqr= new double[endP];
				int[] nspt= new int[endP];

                                int ecnt= 0;
				// double.MaxValue*4 overflows to infinity, so pass 0 rejects no point.
				double maxDelta= double.MaxValue;
				// Pass 0 fits every in-range point; pass 1 sums squared residuals of that fit into
				// maxDelta; pass 2 refits without points whose squared residual reaches 4·maxDelta
				// (two sigma); pass 3 writes results.
				for (int subPass= 0; subPass < 4; subPass++)
				{
					if (subPass == 1) maxDelta= 0;
					// One eArr row per valid pixel counted in pass 2.
					if (subPass == 3) eArr= new int[ecnt, 3];

					SQMatr syst= new SQMatr(linS);
                    int count= 0;

					int ie= 0;
					for (int iRSP= 0; iRSP < nrsp; iRSP++)
					{
						RSPadM rsp= rspArr[iRSP];

						MemS A= (MemS)rsp.GetBedArray("A"+iFrame);
						MemS Ph= (MemS)rsp.GetBedArray("Ph"+iFrame);
						MemF X= (MemF)rsp.GetBedArray("AX");
						MemF Y= (MemF)rsp.GetBedArray("AY");
						MemI F_ds= (MemI)rsp.GetBedArray("D");
						int nx= rsp.Grid.NX;
						int ny= rsp.Grid.NY;
						
						int counter= 0;
						// Running phase estimate in turns; each new phase is unwrapped to within
						// half a turn of it.
						double predph= 0; 
						for (int i = 0; i < nx; i++)
						{
							double predph2= 0; 
							for (int j = 0; j < ny; j++)
							{
								// Global plane index of the pixel, or -1 when its region is
								// ignored.
								int pl= m_aPlnID[iRSP][m_aMaps[iRSP][i,j]];

								double a= A[i,j];
								double ph;
								if (pl >= 0 && (!_UseDist || F_ds[i,j] != 0))
								{
									// pl becomes the column of the plane's first surface unknown.
									pl= endP + pl * minAmp;

									// The percentile test uses the raw amplitude, before the
									// optional square-root mapping.
									bool was= a >= amin && a <= amax;

									// The mapping keeps 20000 fixed: e.g. 5000 becomes 10000, node
									// 50.
									if (sqrt && a >= 0) a= Math.Sqrt(a*20000);

									ph= (double)Ph[i,j] / 65536;
                                    // E.g. predph 0.9 and ph 0.05 give round(0.85) = 1, so ph
                                    // becomes 1.05.
                                    ph+= Math.Round(predph-ph);
									
									counter++;
									if (was)
									{
										// Average over up to the last 8 in-range points; predph2
										// keeps the first estimate of this row so the next row
										// restarts from it.
										predph+= (ph-predph)/Math.Min(counter,8);
										if (predph2 == 0) predph2= predph;
									}
									
									double Resid= 0;
									double Resid1= 0;
									
									double mfd2phz= ph;
									if (_UseDist)
									{
										const double dshift= 8192;
										double ds= F_ds[i,j];
										VD3 p= rays.Deflector.GetPointByFS(MyMath.IRound(X[i,j]*dshift), MyMath.IRound(Y[i,j]*dshift), (double)F_ds[i,j]);
										int ipl= (pl - endP) / minAmp;
										// Norm satisfies n·p = 1 on the fitted plane, so dl is 1
										// for a point lying on it.
										double dl= Norm[ipl,0]*p.X+ Norm[ipl,1]*p.Y+ Norm[ipl,2]*p.Z;
										ds/= dl;
										// Removes the phase expected from the measured distance,
										// projected onto the fitted plane, plus that frequency's zero
										// phase, then wraps to within ±half a turn.
										mfd2phz+= zPhCorr[iFrame] - ds/wl;
										mfd2phz-= Math.Round(mfd2phz);
										ph= mfd2phz;

										double dx= X[i,j] - xav[iRSP];
										double dy= Y[i,j] - yav[iRSP];
										
										if (subPass != 0)
										{
											// Surface part of the current solution in turns; this
											// model has no constant term.
											Resid= (sol[pl]*dx+ sol[pl+1]*dy+ sol[pl+2]*dx*dx+ sol[pl+3]*dx*dy+ sol[pl+4]*dy*dy)/wl;
										
											double p1= a / step;
											int ip1= (int)p1;
											p1-= ip1;
											// Amplitude part, linearly interpolated between nodes:
											// e.g. a=1234 gives 6.17, so 0.83·sol[6]+0.17·sol[7];
											// at or past the last node it is clamped.
											Resid1= (ip1 >= endP-1 ? sol[endP-1] : sol[ip1]*(1-p1)+sol[ip1+1]*p1)/wl;
											
											mfd2phz-= Resid;
											mfd2phz-= Math.Round(mfd2phz);
										
											if (subPass == 3)
											{
												if (ie < ecnt)
												{
													// Amplitude, residual without the amplitude term and
													// residual with it, both in 16-bit phase counts.
													eArr[ie,0]= (int)a;
													eArr[ie,1]= MyMath.IRound(mfd2phz*65536);
													eArr[ie,2]= MyMath.IRound((mfd2phz+Resid1)*65536);
												}
												if (ip1 < endP)
												{
													nspt[ip1]++;
													ssqr[ip1]+= MyMath.sqr((mfd2phz+Resid1)*wl);
												}
											
												// The stored phase becomes the full fit residual.
												Ph[i,j]= (short)((mfd2phz+Resid1) * 65536);
											}
											
											mfd2phz+= Resid1;
										
											if (subPass == 1)
												maxDelta+= mfd2phz*mfd2phz;
										}

										// Row for ph·wl ≈ surface(dx,dy) − value at the nearest
										// amplitude node, with the target in slot linS.
										if ((subPass == 0 || subPass == 2) && was && mfd2phz*mfd2phz<maxDelta*4)
										{
											int ii;
											for (ii= 0; ii < linS; ii++) line[ii]= 0;
											line[pl + 0]= dx;
											line[pl + 1]= dy;
											line[pl + 2]= dx * dx;
											line[pl + 3]= dx * dy;
											line[pl + 4]= dy * dy;
											int p1= MyMath.IRound(a / step);
											p1= Math.Min(endP-1,Math.Max(0,p1));

											line[p1]= -1;

                                            line[linS]= ph*wl;

											syst.AddLine(line, 1);
											count++;
										}
									}
									else
									{
										// Without distances the surface uses a constant, dy, the
										// column index j, dy² and j²/ny instead of dx terms.
										double dy= Y[i,j] - yav[iRSP];
										if (subPass != 0)
										{
											Resid= (sol[pl]+ sol[pl+1]*dy+ sol[pl+2]*j+ sol[pl+3]*dy*dy+ sol[pl+4]*j*j/ny)/wl;
										
											double p1= a / step;
											int ip1= (int)p1;
											p1-= ip1;
											Resid1= (ip1 >= endP-1 ? sol[endP-1] : sol[ip1]*(1-p1)+sol[ip1+1]*p1)/wl;
											
											mfd2phz-= Resid;
											mfd2phz-= Math.Round(mfd2phz);
										
											if (subPass == 3)
											{
												if (ie < ecnt)
												{
													eArr[ie,0]= (int)a;
													eArr[ie,1]= MyMath.IRound(mfd2phz*65536);
													eArr[ie,2]= MyMath.IRound((mfd2phz+Resid1)*65536);
												}
												if (ip1 < endP)
												{
													nspt[ip1]++;
													ssqr[ip1]+= MyMath.sqr((mfd2phz+Resid1)*wl);
												}
											
												Ph[i,j]= (short)((mfd2phz+Resid1) * 65536);
											}
											
											mfd2phz+= Resid1;
										
											if (subPass == 1)
												maxDelta+= mfd2phz*mfd2phz;
										}

										if (subPass == 0 || subPass == 2)
										{
											if (was && mfd2phz*mfd2phz<maxDelta*4)
											{
												int ii;
												for (ii= 0; ii < linS; ii++) line[ii]= 0;
												line[pl + 0]= 1;
												line[pl + 1]= dy;
												line[pl + 2]= j;
												line[pl + 3]= dy * dy;
												line[pl + 4]= (double)j * j / ny;
												int p1= MyMath.IRound(a / step);
												p1= Math.Min(endP-1,Math.Max(0,p1));

												line[p1]= -1;
												
                                                line[linS]= ph*wl;

												syst.AddLine(line, 1);
												count++;
											}
										}
									}
									// ie counts every valid pixel, in range or not, so eArr rows
									// match pixels across passes.
									ie++;
								}
								else if (subPass == 3)
								{
									((MemS)Ph)[i,j]= 0;
								}
							}
							// predph2 still 0 means no in-range point in this row, so the running
							// estimate carries on.
							if (predph2 != 0)
							{
								predph= predph2;
							}
						}
					}

					if (subPass == 0 || subPass == 2)
					{
						LogWin.Default.Log.WriteLine("AmpDep: f={0},K={1},{2} points", iFrame, subPass, count);

						ecnt= ie;
			
						int ii;
						// Smoothness rows pull each pair of neighbouring nodes toward equal
						// values, with weight ie/(10·endP).
						for (ii= 1; ii < endP; ii++)
						{
							int i;
							for (i= 0; i <= linS; i++) line[i]= 0;
							line[ii-1]= -1;
							line[ii]= 1;
							syst.AddLine(line, ie/10.0/((double)(endP)));
						}
						// A last row makes the node values sum to zero with weight ie/10 (the
						// target slot is still 0), so a constant shift cannot move between the
						// amplitude curve and the surface terms.
						for (ii= 0; ii < endP; ii++)
							line[ii]= 1;
						for (ii= endP; ii < endP+5; ii++)
							line[ii]= 0;
			
						syst.AddLine(line, ie/10.0);
					

						syst.GetBest(sol);
					}
					else if (subPass == 3)
					{
						// Only the first endP entries, the amplitude nodes, are kept.
						res.SetArray(iFrame, sol);
						res.SetError(iFrame, eArr);
						res.SetSigma(iFrame, ssqr, nspt);
					}
					else
					{
						// Mean squared residual in turns over all valid pixels; its square root
						// times wl is logged.
						maxDelta/= ie;
						LogWin.Default.Log.WriteLine("AmpDep: f={0},K=1,sigma={1:F0} mcm", iFrame, Math.Sqrt(maxDelta)*wl);
					}
				}
			}

			EraseAMaps();

			return res;
		}
		/// <summary>
		/// Drops only the label maps; m_aPlnID and m_aNPln remain, so FindAreas must run again
		/// before FindPlanes or GetFreqStat.
		/// </summary>
		private void EraseAMaps()
		{
			if (m_aMaps != null)
			{
				m_aMaps= null;
			}
		}

		/// <summary>
		/// Fits a plane n·p = 1 through each global plane's 3D points in three passes: all points,
		/// then a pass measuring RMS distance and zero phases, then a refit with points within two
		/// sigma. zph gets, per frequency, the mean offset in turns between distance over
		/// wavelength and measured phase.
		/// </summary>
		double[,] FindPlanes(out double[] zph)
		{

			double[,] Norm= new double[m_aNPln,3];

			double[] row= new double[4];

			int nstr= rays.NFreqs();
			zph= new double[nstr];
			int[] wlk= new int[nstr];
			MemS[] Phs= new MemS[nstr];
			for (int istr= 0; istr < nstr; istr++)
			{
				wlk[istr]= rays.Corrector(istr).WaveLength;
			}

			double sigma= 0;
			int ct1= 0;
			int ct2= 0;

			for (int pass= 0; pass < 3; pass++)
			{
				SQMatr[] L2= new SQMatr[m_aNPln];

				// Pass 1 builds no systems; it only gathers sigma and zero phases.
				if (pass != 1)
				{
					for (int n= 0; n < m_aNPln; n++) L2[n]= new SQMatr(3);
				}
				else
				{
					sigma= 0;
					ct1= 0;
				}

				for (int iRSP= 0; iRSP < nrsp; iRSP++)
				{
					RSPadM rsp= rspArr[iRSP];
					MemI F_ds= (MemI)rsp.GetBedArray("D");
					MemF X= (MemF)rsp.GetBedArray("AX");
					MemF Y= (MemF)rsp.GetBedArray("AY");

					for (int iFreq= 0; iFreq < nstr; iFreq++)
						Phs[iFreq]= (MemS)rsp.GetBedArray("Ph"+iFreq);

					int nx= rsp.Grid.NX;
					int ny= rsp.Grid.NY;

					const double dshift= 8192;

					for (int i = 0; i < nx; i++)
					{
						for (int j = 0; j < ny; j++)
						{
							int pl= m_aPlnID[iRSP][m_aMaps[iRSP][i,j]];

							int ds= F_ds[i,j];
							if (pl >= 0 && ds != 0)
							{
								// AX and AY are scaled by 8192 and rounded to integers before
								// GetPointByFS.
								VD3 p= rays.Deflector.GetPointByFS(MyMath.IRound(X[i,j]*dshift), MyMath.IRound(Y[i,j]*dshift), (double)ds);
								double delta= 0;

								if (pass != 0)
									delta= (Norm[pl,0]*p.X+ Norm[pl,1]*p.Y+ Norm[pl,2]*p.Z-1)/MyMath.pyth(Norm[pl,0],Norm[pl,1],Norm[pl,2]);

								if (pass == 1)
								{
									sigma+= delta*delta;
									ct1++;

									for (int f= 0; f < nstr; f++)
									{
										double ph= ((MemS)Phs[f])[i,j];
										// Offset wrapped to ±half a turn, then unwrapped toward
										// the running mean so values near ±0.5 do not cancel.
										double mph2zph= (double)ds / (double)wlk[f];
										mph2zph-= ph/65536;
										mph2zph-= Math.Round(mph2zph);
										if (ct2 != 0) mph2zph= mph2zph + Math.Round(zph[f]/ct2-mph2zph);
										zph[f]+= mph2zph;
									}
									ct2++;
								}
								else if (pass == 0 || Math.Abs(delta)<=2*sigma)
								{
									row[0]= p.X;
									row[1]= p.Y;
									row[2]= p.Z;
									row[3]= 1;
									L2[pl].AddLine(row, 1);
								}
							}
						}
					}

				}

				if (pass == 1)
				{
					sigma= Math.Sqrt(sigma/ct1);
				}
				else
				{
					for (int ii= 0; ii < m_aNPln; ii++)
					{
						L2[ii].GetBest(row);
						for (int jj= 0; jj < 3; jj++) Norm[ii,jj]= row[jj];
					}
				}
			}

			for (int f= 0; f < nstr; f++)
			{
				zph[f]= zph[f]/ct2;
			}

			return Norm;
		}

		/// <summary>
		/// Builds an amplitude histogram over pixels of valid planes across all pads for percentile
		/// bounds, and stores each pad's mean AX and AY over the same pixels.
		/// </summary>
		void GetFreqStat(int freq, out int amin, out int amax, double[] axav, double[] ayav)
		{
			const int siz= 32000;
			int[] cnt= new int[siz];
			int tcnt= 0;
			int i;
			for (i= 0; i < siz; i++)
				cnt[i]= 0;

			for (int iRSP= 0; iRSP < nrsp; iRSP++)
			{
				RSPadM rsp= rspArr[iRSP];
				MemS A= (MemS)rsp.GetBedArray("A"+freq);
				MemF Y= (MemF)rsp.GetBedArray("AY");
				MemF X= (MemF)rsp.GetBedArray("AX");
				int nx= rsp.Grid.NX;
				int ny= rsp.Grid.NY;
				double sum= 0, ysum= 0;
				int cct= 0;
				for (int x= 0; x < nx; x++)
				{
					for (int y= 0; y < ny; y++)
					{
						int pl= m_aPlnID[iRSP][m_aMaps[iRSP][x,y]];
						if (pl >= 0)
						{
							int a= A[x,y];
							// Only amplitudes 1 to 31999 count, both for the histogram and for the
							// X/Y means.
							if (a > 0 && a < siz)
							{
								cnt[a]++;
								tcnt++;
								sum+= X[x,y];
								ysum+= Y[x,y];
								cct++;
							}
						}
					}
				}
				axav[iRSP]= sum / cct;
				ayav[iRSP]= ysum / cct;
			}

			amin= 0;
			amax= siz;
			int nc= 0;
			// amin is the last bin whose running count is still below 1% of the total, amax the
			// first reaching 99%; e.g. with 1000 points, below 10 and at least 990.
			for (i= 0; i < siz; i++)
			{
				nc+= cnt[i];
				if (nc < tcnt*0.01) amin= i;
				if (nc >= tcnt*0.99) { amax= i; break; }
			}
		}
		/// <summary>
		/// Labels the mask regions of each pad and numbers the large ones as global planes shared
		/// by all pads.
		/// </summary>
		void FindAreas()
		{
			m_aMaps= new MemI[nrsp];
			m_aPlnID= new int[nrsp][];
			m_aNPln= 0;
			for (int p= 0; p < nrsp; p++)
			{
				int npl;
				BitMask m= rspArr[p].GetBedBitMask("bUserMask");
				m_aMaps[p]= m.SplitMap(out npl);
				// With no region, the whole grid becomes region 1.
				if (npl == 0)
				{
					for (int x= 0; x < m.NX; x++)
					{
						for (int y= 0; y < m.NY; y++)
						{
							m_aMaps[p][x,y]= 1;
						}
					}
					npl= 1;
				}
				m_aPlnID[p]= new int[npl+1];
				for (int x= 0; x < m.NX; x++)
				{
					for (int y= 0; y < m.NY; y++)
					{
						m_aPlnID[p][m_aMaps[p][x,y]]++;
					}
				}
				// Label 0 maps to -1; regions over 100 pixels get consecutive global indices in
				// pad order, then label order.
				m_aPlnID[p][0]= -1;
				for (int x= 1; x <= npl; x++)
				{
					if (m_aPlnID[p][x] > 100)
					{
						m_aPlnID[p][x]= m_aNPln++;
					}
					else
					{
						m_aPlnID[p][x]= -1;
					}
				}
			}
		}

	}

	/// <summary>
	/// Per frequency, a table of amplitude-dependent phase corrections at nodes m_step apart, plus
	/// error samples and per-node RMS.
	/// </summary>
	public class AmpDepCorr
	{
		int m_nfr;
		int m_step;
		int m_len;
		int[,] m_arr;
		int[][,] m_error;
		bool m_sqrt;
		double[,] m_sigma;

		public AmpDepCorr(int _nfr, int _step, int _len, bool _sqrt)
		{
			m_nfr= _nfr;
			m_len= _len;
			m_step= _step;
			m_arr= new int[_nfr,_len];
			m_error= new int[_nfr][,];
			m_sigma= new double[_nfr,_len];
			m_sqrt= _sqrt;
		}

		public int GetStep()
		{
			return m_step;
		}

		/// <summary>
		/// Negative amplitude returns the first node; otherwise the amplitude is mapped as in the
		/// fit and interpolated, e.g. step 200 and am=1234 give 0.83·m_arr[f,6]+0.17·m_arr[f,7],
		/// truncated to int; past the last node it is clamped.
		/// </summary>
		public int GetCorr(int f, int am)
		{
			if (am < 0)
            { 
                return m_arr[f,0];
            }
            
            double v = 
                m_sqrt ? 
                    System.Math.Sqrt(am*20000.0) : 
                    am;
			double p0 = v/m_step;
            if (p0 >= m_len-1)
            {
                return m_arr[f, m_len - 1];
            }
            
            int ip0 = (int)p0;
			p0-= ip0;
			return (int)(m_arr[f,ip0]*(1-p0)+m_arr[f,ip0+1]*p0);
		}

		/// <summary>
		/// Keeps the first m_len values, truncated to int.
		/// </summary>
		public void SetArray(int f, double[] arr)
		{
			for (int i= 0; i < m_len; i++)
				m_arr[f,i]= (int)arr[i];
		}

		public void SetError(int f, int[,] err)
		{
			m_error[f]= err;
		}
		public int NFr
		{
			get { return m_nfr; }
		}
		public int[,] GetError(int f)
		{
			return m_error[f];
		}

		// Sigma *****************************************************************************
		internal void SetSigma(int c, double[] ssqr, int[] nspt)
		{
			for (int i= 0; i < m_len; i++)
			{
				if (nspt[i] != 0) 
					m_sigma[c,i]= Math.Sqrt(ssqr[i]/nspt[i]);
			}
		}
		/// <summary>
		/// Returns the value boxed as an object.
		/// </summary>
		public object GetSigma(int c, int u)
		{
			return m_sigma[c,u];
		}
	}
}
