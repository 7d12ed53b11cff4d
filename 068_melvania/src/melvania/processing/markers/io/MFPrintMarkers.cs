/*
 * Writes an alignment accuracy report for a MarkersCorrSet as comma-separated lines. After
 * realignment or 3-sigma selection, each marker at or above robust-accepted status becomes a row
 * of coordinates and errors: accepted rows are written at once and feed statistic st, the others
 * are held in rej and feed stw. Accepted markers are also compared with their conjugate, the
 * marker whose name differs by a trailing "^^"; _MarkerDiff formats that difference and, through
 * _addstat, adds it to CjStat, which _procstat turns into means and RMS values before the summary
 * rows. GetStat runs the same alignment and returns the accepted-marker statistics as a numeric
 * table.
 */
using System;
using System.Collections;
using System.IO;
using norlania.lib.math.geom;
using melvania.processing.markers.align;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using norlania.lib.math;

namespace melvania.processing.markers.io
{
	public class MFPrintMarkers
	{
        IRayDeflector Defl;
		public MFPrintMarkers(IRayDeflector defl)
		{
            Defl = defl;
		}

        /// <summary>
        /// Short form: passes null for the accuracy log, which skips that block, and a discarding
        /// writer for the calibration summary.
        /// </summary>
        public MarkerStat SaveCsvByVD3( MarkersCorrSet mset, 
            bool printAng, bool Realign, bool LimitNorm,
			TextWriter Log, string _head, string _line)
        {
			return SaveCsvByVD3(mset, printAng, Realign, LimitNorm, Log, _head, _line,
				null, TextWriter.Null);
        }
        public MarkerStat SaveCsvByVD3(MarkersCorrSet mset,
            bool printAng, bool Realign, bool LimitNorm,
			TextWriter Log, string _head, string _line,
			TextWriter _accLog, TextWriter _tw1)
        {
            // A failed realignment returns null before anything is written.
            if (Realign)
			{
                if(!MarkersAlign.DoSmartAlign(mset, true, LimitNorm))
					return null; // fail
			}
			else 
				MarkersAlign.Select3Sigma(mset);

            Matr R = mset.Trans;
            // The zero vector mapped through R's inverse is reported as SX, SY, SZ.
            VD3 Shifts = R.ApplyInv1( VD3.Zero);
            Log.WriteLine("{0} markers, lim={1:F0} ppm, SX={2:F0}, SY={3:F0}, SZ={4:F0}",
                mset.NGoodMarkers(), mset.ddmax*1E6, Shifts.X, Shifts.Y, Shifts.Z);

			_tw1.WriteLine("    {0} markers used in calibration", mset.NGoodMarkers());

            double AngCf = 4.0*Math.Atan(1.0d)/(3600*180); // one arcsec, in rads
            double DegCf = 268435456.0 / 360; // raw angle units per degree

            MarkerStat st = new MarkerStat();
            MarkerStat stw = new MarkerStat();
            System.Collections.ArrayList rej=new ArrayList(); // reject list

			Log.WriteLine("# Angles in arcsec!");

			Log.WriteLine("*** Accepted Markers");
			// Rows built below must follow this column order; _head and the optional angle columns
			// sit between fixed columns, so the summary rows pad for them with LF.
			Log.WriteLine("{0}Name,Base X,Base Y,Base Z,Scan@B X,Scan@B Y,Scan@B Z,Base@S X,Base@S Y,Base@S Z,Scan X,Scan Y,Scan Z{1},NormAngle,AvgAmp,Err 3D,Rel 3D,Err 1D,Rel 1D,Ang Err,Hor Err,Vert Err,Qual,ConjStatus,DConj,RConj,HConj,VConj",
				_head, printAng?",Pan,Mirror,Dist":"");

			// presume 4 databases to make stat for 
			double[,] CjStat = new double[4,5];
			// Markers below robust-accepted are skipped here and listed again under "Markers not
			// found"; the else block handles the rest.
			foreach(MarkerCorr m in mset.Markers) 
				if(m.status < MarkerCorr.STATUS.STATUS_ROBUST_ACCEPTED)
				{
					LogWin.Default.Log.WriteLine("Bad marker {0} status: {1}", m.MBase.Name, m.status);
					continue;
				}
                else 
			{
                // The scan point mapped into the base frame through R's inverse, printed as
                // Scan@B.
                VD3 p1 = R.ApplyInv1(m.MFound.Point3D);
                double rf = m.MFound.PointSph.Y;
                rf = MyMath.RFraction(rf, 268435456.0);
                // The sign of the reduced vertical raw angle is passed to MarkerDiff as its flag.
                MarkerDiff mdif = new MarkerDiff(m.MFound.Point3D, m.MGiven.Point3D,
                    rf>=0);

                string S = _line + m.MBase.Name;
                S += string.Format(",{0:F0},{1:F0},{2:F0}",
                      m.MBase.Point3D.X, m.MBase.Point3D.Y, m.MBase.Point3D.Z);
                S += string.Format(",{0:F0},{1:F0},{2:F0}",
                      p1.X, p1.Y, p1.Z);
                S += string.Format(",{0:F0},{1:F0},{2:F0}",
                      m.MGiven.Point3D.X, m.MGiven.Point3D.Y, m.MGiven.Point3D.Z);
                S += string.Format(",{0:F0},{1:F0},{2:F0}",
                      m.MFound.Point3D.X, m.MFound.Point3D.Y, m.MFound.Point3D.Z);
                // Pan and Mirror are raw angle units divided into degrees; Dist is printed as
                // stored.
                if (printAng) S += string.Format(",{0:F4},{1:F4},{2:F0}",
                    m.MFound.PointSph.X / DegCf, rf / DegCf, m.MFound.PointSph.Z);

                double _a = m.MFound.AvgAmp / 65536.0;
				double _phi = m.MFound.NormAngle;
				_phi *= 180.0/Math.PI;

                S += string.Format(",{0:F3},{1:F0},{2},{3:F4}",
                    _phi, _a, mdif.ToStringSep(",", ","), m.MFound.qual);


				// conjugate
				if(m.status == MarkerCorr.STATUS.STATUS_ACCEPTED)
				{
					// look for the conjugate
					string ConjName = m.MBase.Name;

					// Names pair as X and X^^, and frfr is true on the X side, so when both are
					// accepted the pair enters CjStat once, from X's row, while X^^'s row prints
					// the same comparison without counting it. Example: with P7 and P7^^ both
					// accepted, P7 adds to CjStat and P7^^ only prints.
					bool frfr = true; // frac front-to-front conjugate to another?
					if(ConjName.EndsWith("^^"))
					{
						frfr = false;
						ConjName = ConjName.Substring(0, ConjName.Length-2);
					}
					else ConjName += "^^";
					bool fFound = false;
					// The first marker with the conjugate name decides: below robust-accepted ends
					// the search with fFound false (",No"), accepted prints Yes, any other status
					// prints Far.
					foreach(MarkerCorr cm in mset.Markers)
						if(cm.MBase.Name == ConjName)
						{
							if(cm.status < MarkerCorr.STATUS.STATUS_ROBUST_ACCEPTED)
								break;
							fFound = true;
							// print the differences
							bool fCloser = (cm.status==MarkerCorr.STATUS.STATUS_ACCEPTED);

							S += fCloser?",Yes,":",Far,";

                            // take care of back-front consistency
                            // do front-front as normal, and do front-back
                            // without statistics, not to affect them
                            double[,] cjs = (fCloser && frfr) ? CjStat : null;
							S += _MarkerDiff(m.MFound.Point3D, cm.MFound.Point3D, 
                                            cjs, MyMath.IRound(cm.MFound.PointSph.Y)>=0);
							break;
						}
					if(!fFound) S+=",No";

					Log.WriteLine(S);

					st.AddMarkerDiff(ref mdif);
				}
				else 
				{
					// add an entry to rej list
					stw.AddMarkerDiff(ref mdif);
                    // Markers that are robust-accepted but not accepted get no conjugate columns;
                    // their rows wait in rej and are printed after the accepted summary.
                    rej.Add(S);
				}
			}
			// print averages and means/rmss
            _procstat(CjStat);
            // LF adds one empty column per comma in _head, plus three for Pan, Mirror and Dist, so
            // summary values stay under their headers; e.g. _head "Run,Scan," adds two.
            string LF="";
            // count number of header commas to print them empty..
            foreach(char ch in _head) if(ch==',') LF+=",";
            if (printAng) LF+=",,,"; // Pan, Mirror, Dist columns

            // Arcseconds per radian; multiplying by it matches dividing by AngCf, so both forms
            // below give arcsec.
            double RtoArcSec = 206264.806247096355767172633642;

			// The fifteen empty columns, plus the angle columns in LF when printed, skip the name
			// and coordinate columns so the averages fall under the Err 3D column.
			Log.WriteLine("Average{11},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
                st.S_D3D.Avg, st.S_Rel3D.Avg*1E6, st.S_D1D.Avg, st.S_Rel1D.Avg*1E6,
                    st.S_DAng.Avg/AngCf, st.S_DPan.Avg/AngCf, st.S_DMirror.Avg/AngCf,
                    CjStat[0,1], CjStat[1,1], CjStat[2,1], CjStat[3,1],
                    LF);
			// After _procstat, CjStat column 1 holds the mean, 2 the RMS, 3 and 4 the minimum and
			// maximum; rows with no samples print zeros.
			Log.WriteLine("Square mean{11},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
                st.S_D3D.SQAvg, st.S_Rel3D.SQAvg*1E6, st.S_D1D.SQAvg, st.S_Rel1D.SQAvg*1E6,
                    st.S_DAng.SQAvg / AngCf,st.S_DPan.SQAvg / AngCf,st.S_DMirror.SQAvg / AngCf,
                    CjStat[0,2], CjStat[1,2], CjStat[2,2], CjStat[3,2],
                    LF);
            Log.WriteLine("Minimum{11},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
                st.S_D3D.Min, st.S_Rel3D.Min*1E6, st.S_D1D.Min, st.S_Rel1D.Min*1E6,
                    st.S_DAng.Min*RtoArcSec,st.S_DPan.Min*RtoArcSec,st.S_DMirror.Min*RtoArcSec,
                    CjStat[0,3], CjStat[1,3], CjStat[2,3], CjStat[3,3],
                    LF);
            Log.WriteLine("Maximum{11},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
                st.S_D3D.Max, st.S_Rel3D.Max*1E6, st.S_D1D.Max, st.S_Rel1D.Max*1E6,
                    st.S_DAng.Max*RtoArcSec,st.S_DPan.Max*RtoArcSec,st.S_DMirror.Max*RtoArcSec,
                    CjStat[0,4], CjStat[1,4], CjStat[2,4], CjStat[3,4],
                    LF);

			// Skipped by the short overload, which passes null; the accepted-marker and conjugate
			// statistics are written with their units.
			if(_accLog!=null)
			{
				_accLog.WriteLine(",Err 3D,Rel 3D,Err 1D,Rel 1D,Ang Err,Hor Err,Vert Err");
				_accLog.WriteLine(",microns,ppm,microns,ppm,Arc Sec,Arc Sec,Arc Sec");
				_accLog.WriteLine("Average,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
					st.S_D3D.Avg, st.S_Rel3D.Avg*1E6, st.S_D1D.Avg, st.S_Rel1D.Avg*1E6,
					st.S_DAng.Avg*RtoArcSec, st.S_DPan.Avg*RtoArcSec, st.S_DMirror.Avg*RtoArcSec);
				_accLog.WriteLine("Square mean,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
					st.S_D3D.SQAvg, st.S_Rel3D.SQAvg*1E6, st.S_D1D.SQAvg, st.S_Rel1D.SQAvg*1E6,
					st.S_DAng.SQAvg*RtoArcSec, st.S_DPan.SQAvg*RtoArcSec, st.S_DMirror.SQAvg*RtoArcSec);
				_accLog.WriteLine("Minimum,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
					st.S_D3D.Min, st.S_Rel3D.Min*1E6, st.S_D1D.Min, st.S_Rel1D.Min*1E6,
					st.S_DAng.Min*RtoArcSec, st.S_DPan.Min*RtoArcSec, st.S_DMirror.Min*RtoArcSec);
				_accLog.WriteLine("Maximum,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
					st.S_D3D.Max, st.S_Rel3D.Max*1E6, st.S_D1D.Max, st.S_Rel1D.Max*1E6,
					st.S_DAng.Max*RtoArcSec, st.S_DPan.Max*RtoArcSec, st.S_DMirror.Max*RtoArcSec);

				_accLog.WriteLine("\r\n\r\n,DConj,RConj,HConj,VConj\r\n,microns,microns,Arc Sec,Arc Sec");

				_accLog.WriteLine("Average,{0:F0},{1:F0},{2:F1},{3:F1}",
					CjStat[0,1], CjStat[1,1], CjStat[2,1], CjStat[3,1] );
				_accLog.WriteLine("Square mean,{0:F0},{1:F0},{2:F1},{3:F1}",
					CjStat[0,2], CjStat[1,2], CjStat[2,2], CjStat[3,2]);
				_accLog.WriteLine("Minimum,{0:F0},{1:F0},{2:F1},{3:F1}",
					CjStat[0,3], CjStat[1,3], CjStat[2,3], CjStat[3,3]);
				_accLog.WriteLine("Maximum,{0:F0},{1:F0},{2:F1},{3:F1}",
					CjStat[0,4], CjStat[1,4], CjStat[2,4], CjStat[3,4] );
			}

            // Rejected rows use a header without conjugate columns, matching the rows built for
            // them.
            if (rej.Count > 0)
            {
				Log.WriteLine("*** Rejected Markers");
				Log.WriteLine("{0}Name,Base X,Base Y,Base Z,Scan@B X,Scan@B Y,Scan@B Z,Base@S X,Base@S Y,Base@S Z,Scan X,Scan Y,Scan Z{1},NormAngle,AvgAmp,Err 3D,Rel 3D,Err 1D,Rel 1D,Ang Err,Hor Err,Vert Err",
					_head, printAng?",Pan,Mirror,Dist":"");
                foreach(string S in rej)
                    Log.WriteLine(S);

                Log.WriteLine("Average{7},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
                    stw.S_D3D.Avg, stw.S_Rel3D.Avg*1E6, stw.S_D1D.Avg, stw.S_Rel1D.Avg*1E6,
                    stw.S_DAng.Avg / AngCf, stw.S_DPan.Avg / AngCf, stw.S_DMirror.Avg / AngCf,
                    LF);
                Log.WriteLine("Square mean{7},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
                    stw.S_D3D.SQAvg, stw.S_Rel3D.SQAvg*1E6, stw.S_D1D.SQAvg, stw.S_Rel1D.SQAvg*1E6,
                    stw.S_DAng.SQAvg / AngCf, stw.S_DPan.SQAvg / AngCf, stw.S_DMirror.SQAvg / AngCf,
                    LF); 
                Log.WriteLine("Minimum{7},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
                    stw.S_D3D.Min, stw.S_Rel3D.Min*1E6, stw.S_D1D.Min, stw.S_Rel1D.Min*1E6,
                    stw.S_DAng.Min / AngCf, stw.S_DPan.Min / AngCf, stw.S_DMirror.Min / AngCf,
                    LF); 
                Log.WriteLine("Maximum{7},,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
                    stw.S_D3D.Max, stw.S_Rel3D.Max*1E6, stw.S_D1D.Max, stw.S_Rel1D.Max*1E6,
                    stw.S_DAng.Max / AngCf, stw.S_DPan.Max / AngCf, stw.S_DMirror.Max / AngCf,
                    LF); 
            }

			// after all - report not found markers
			Log.WriteLine("*** Markers not found");
			// Same condition as the skip at the top of the loop, so every skipped marker is listed
			// here with its quality value.
			foreach(MarkerCorr m in mset.Markers)
				if(m.status < MarkerCorr.STATUS.STATUS_ROBUST_ACCEPTED)
				Log.WriteLine("{0},{1:G}", m.MBase.Name, m.MFound.qual);

			// The square mean of the accepted 3D error goes to the maintenance log and to _tw1.
			LogWin.Default.LogMaint.WriteLine("SDErr={0:F2} mcm", st.S_D3D.SQAvg);
			_tw1.WriteLine("    SDErr={0:F2} mcm", st.S_D3D.SQAvg);
			return st;
        }
        /// <summary>
        /// Stat row layout is [count, sum, sum of squares, min, max]. The first value sets min and
        /// max directly, since the starting zeros would otherwise hold them. Example: 3 then 5
        /// gives count 2, sum 8, squares 34, min 3, max 5.
        /// </summary>
        private void _addstat(double[,] Stat, int id, double val)
        {
            if(Stat[id,0]==0)
		        Stat[id,3] = Stat[id,4] = val;
		    else
		    {
			    Stat[id,3] = Math.Min(Stat[id,3], val);
			    Stat[id,4] = Math.Max(Stat[id,4], val);
		    }
		    Stat[id,0] += 1;
		    Stat[id,1] += val;
		    Stat[id,2] += val*val;
        }
        /// <summary>
        /// Turns sums into mean and root mean square in place, e.g. the row above becomes mean 4
        /// and RMS √17 ≈ 4.12; the RMS is taken about zero, not about the mean. It must run once,
        /// after the last _addstat, since a second call would divide again.
        /// </summary>
        private void _procstat(double[,] stat)
        {
            for(int i=0; i<4; ++i)
			    if(stat[i,0]!=0)
			    {
				    stat[i,1] /= stat[i,0];
				    stat[i,2] = Math.Sqrt(stat[i,2]/stat[i,0]);
			    }
        }
		/// <summary>
		/// Compares two points as seen from the origin: straight distance, range difference,
		/// azimuth difference from atan2(X, −Y) and elevation difference from asin(Z/range), with
		/// angles returned in arcsec and added to CjStat when it is not null.
		/// </summary>
		string _MarkerDiff(VD3 pt, VD3 pt1, double[,] CjStat, bool qfront)
		{
			// sign front is scanner specific

			double d1d = Math.Sqrt(pt.Dist2(pt1));
			double d3f = MyMath.pyth(pt.X,pt.Y,pt.Z);
			double d3b = MyMath.pyth(pt1.X,pt1.Y,pt1.Z);
			// The azimuth difference is wrapped into [−π, π] below; e.g. 3.2 − (−3.0) = 6.2 rounds
			// to one turn and becomes 6.2 − 2π ≈ −0.08.
			double ax = Math.Atan2(pt.X,-pt.Y) - Math.Atan2(pt1.X,-pt1.Y);
			double ay = Math.Asin(pt.Z/d3f) - Math.Asin(pt1.Z/d3b);
			if(!qfront) {ay = -ay;}
			// normalize ax for periodicity
			ax -= 2*Math.PI*Math.Round(ax/2/Math.PI); // round to nearest int

			double AngCf = 4.0*Math.Atan(1.0d)/(3600*180); // one arcsec, in rads
			// Inverted to arcsec per radian, so the products below are in arcsec.
			AngCf = 1.0/AngCf;

            if (CjStat != null)
            {
                _addstat(CjStat, 0, d1d);
                _addstat(CjStat, 1, d3f - d3b);
                _addstat(CjStat, 2, ax*AngCf);
                _addstat(CjStat, 3, ay*AngCf);
            }

             return string.Format("{0:F0},{1:F0},{2:F1},{3:F1}", 
				d1d, d3f-d3b, ax*AngCf, ay*AngCf);
		}

        /// <summary>
        /// Same alignment step and same null on failure as SaveCsvByVD3, but nothing is written;
        /// only accepted markers enter the statistic.
        /// </summary>
        public double[,] GetStat(MarkersCorrSet mset, bool bRealign, bool LimitNorm)
        {
            if (bRealign)
			{
                if(!MarkersAlign.DoSmartAlign(mset, true, LimitNorm))
					return null; // fail
			}
			else 
				MarkersAlign.Select3Sigma(mset);

 			// 648000 arcsec spread over pi radians, about 206265 arcsec per radian.
 			double AngCf = 180.0*3600/Math.PI; // arcsec per radian
 
			MarkerStat st = new MarkerStat(); // output statistic on accepted markers
			foreach(MarkerCorr m in mset.Markers)
				if(m.status >= MarkerCorr.STATUS.STATUS_ROBUST_ACCEPTED)
			{
 				MarkerDiff mdif = new MarkerDiff(m.MFound.Point3D, m.MGiven.Point3D,
                     MyMath.IRound(m.MGiven.PointSph.Y)>=0);
 
				if(m.status == MarkerCorr.STATUS.STATUS_ACCEPTED)
					st.AddMarkerDiff(ref mdif);
			}

			// Rows are 3D error, relative 3D (ppm), 1D error, relative 1D (ppm), then angle, pan
			// and mirror errors (arcsec); columns are average, square mean, minimum and maximum,
			// each scaled by cf in _SetStatRes.
			double[,] res = new double[7,4];
            _SetStatRes(res, 0, st.S_D3D, 1);
            _SetStatRes(res, 1, st.S_Rel3D, 1e6);
            _SetStatRes(res, 2, st.S_D1D, 1);
            _SetStatRes(res, 3, st.S_Rel1D, 1e6);
            _SetStatRes(res, 4, st.S_DAng, AngCf);
            _SetStatRes(res, 5, st.S_DPan, AngCf);
            _SetStatRes(res, 6, st.S_DMirror, AngCf);

			return res;
		}

        private void _SetStatRes(double[,] res, int ind, XStat xStat, double cf)
        {
            res[ind,0] = xStat.Avg * cf;
            res[ind,1] = xStat.SQAvg * cf;
            res[ind,2] = xStat.Min * cf;
            res[ind,3] = xStat.Max * cf;
        }
    }
}
