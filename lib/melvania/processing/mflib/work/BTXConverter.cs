/*
 * Rewrites a type-5 point-cloud file into a new layout whose header carries a new tag and a
 * combined 4x4 transform, and whose point records each gain a fifth int holding a packed colour.
 * The work makes two passes over one input stream and one output stream. The first pass copies the
 * 256-byte header and every block in order, widening each 16-byte point record to 20 bytes and
 * remembering each point's colour-slot offset, raw coordinates and largest absolute coordinate.
 * The second pass visits each chunk's points sorted by that value and overwrites the colour slot
 * wherever the caller's colour lookup finds a colour.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
    /// <summary>
    /// Holds only static conversion helpers and keeps no state between calls.
    /// </summary>
    public class BTXConverter
    {
        /// <summary>
        /// Converts in place by writing to fn plus "$$"; only a true result deletes fn and renames
        /// the temporary file over it, so a failed conversion leaves the original file where it
        /// was.
        /// </summary>
        public static bool V5toV6(String fn, int units, Double[,] matr, FGetColor _getcol, bool useProgress = false)
        {
            var targ = fn + "$$";
            bool res = V5toV6(fn, targ, units, matr, _getcol, useProgress);
            if (res)
            {
                File.Delete(fn);
                File.Move(targ, fn);
            }
            return res;
        }
        public static bool V5toV6(String fn_inp, String fn_out, int units, Double[,] matr, FGetColor _getcol, bool useProgress = false)
        {
            // Without a colour lookup the second pass has nothing to do, so the conversion is
            // refused before any file is opened.
            if (_getcol == null)
                return false;

            try
            {
                using (FileStream fs = new FileStream(fn_inp, FileMode.Open, FileAccess.Read))
                using (FileStream fso = new FileStream(fn_out, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    // One list per chunk of points, all indexed alike: lnorm holds each point's
                    // largest absolute coordinate, lpos the output offset of its colour slot, and
                    // lptsX/Y/Z its raw coordinates; BigCycle appends to all five together.
                    List<List<int>> lnorm = new List<List<int>>();
                    List<List<long>> lpos = new List<List<long>>();
                    List<List<Int32>> lptsX = new List<List<int>>();
                    List<List<Int32>> lptsY = new List<List<int>>();
                    List<List<Int32>> lptsZ = new List<List<int>>();
                    {
                        int type;
                        // ReadBTXMatr returns the stored transform and reports the file type;
                        // anything but type 5 ends the method with false.
                        var arr = SaveBTXv2.ReadBTXMatr(fs, out type);
                        if (arr == null || type != 5)
                            return false;
                        Matr m0 = new Matr(arr);
                        // The stored transform is multiplied on the left of the caller's matr, and
                        // this product is what the new header stores at offset 64.
                        Matr mat = m0 * new Matr(matr);

                        var matr_d = mat.ToDouble();

                        {
                            for (int i = 0; i < 16; ++i)
                                arr[i / 4, i % 4] = (i % 5 == 0) ? 1 : 0;//only hardware
                        }
                        {
                            BinaryWriter bw = new BinaryWriter(fso);
                            BinaryReader br = new BinaryReader(fs);

                            // Reading starts at byte 4, so arrHdr[1..63] hold input ints 1..63
                            // while slot 0 takes the new tag instead of the old value.
                            fs.Seek(4, SeekOrigin.Begin);
                            const int SZ = 64;
                            int[] arrHdr = new int[SZ];
                            for (int i = 1; i < SZ; ++i)
                                arrHdr[i] = br.ReadInt32();

                            arrHdr[0] = 106452034;
                            // A units value of 0 keeps the input's fourth header int; any other
                            // value replaces it.
                            if (units != 0)
                                arrHdr[3] = units;

                            for (int i = 0; i < SZ; ++i)
                                bw.Write(arrHdr[i]);

                            // The header went out as 64 ints (256 bytes); the transform then
                            // overwrites bytes 64..191 with 16 doubles in row order.
                            fso.Seek(64, SeekOrigin.Begin);
                            for (int i = 0; i < 4; i++)
                                for (int j = 0; j < 4; j++)
                                    bw.Write(matr_d[i, j]);


                            // Blocks start at byte 256 in both files, and the block count comes
                            // from header int 1 (byte offset 4).
                            fs.Seek(256, SeekOrigin.Begin);
                            fso.Seek(256, SeekOrigin.Begin);
                            int cnt = arrHdr[1];
                            int[] arr1 = new int[16];
                            for (int _z = 0; _z < cnt; ++_z)
                            {
                                // Each block header is one long followed by 14 ints (64 bytes);
                                // arr1 starts filling at index 2 so its indexes match int
                                // positions inside the block header.
                                var pos0 = br.ReadInt64();
                                for (int _i = 2; _i < 16; ++_i)
                                    arr1[_i] = br.ReadInt32();
                                // The point count is the product of block header ints 6 and 7, and
                                // the long grows by four bytes per point of this block; for
                                // example, 100 x 50 = 5000 points add 20000.
                                int cntPts = arr1[6] * arr1[7];
                                pos0 += cntPts * sizeof(int);
                                bw.Write(pos0);
                                for (int _i = 2; _i < 16; ++_i)
                                    bw.Write(arr1[_i]);

                                // The points are read in chunks: hi chunks of 67108864 points,
                                // then one chunk of tail points, as NetLimits splits cntPts. Each
                                // chunk gets its own lists, and the calls must keep file order
                                // because BigCycle reads br sequentially.
                                int hi = NetLimits.GetCount(cntPts);
                                int tail = NetLimits.GetTail(cntPts);
                                for (int g = 0; g < hi; ++g)
                                    BigCycle(67108864);
                                
                                if (tail > 0)
                                    BigCycle(tail);

                            }


                            // In the second pass each chunk is sorted and coloured on its own.
                            int _siz = lpos.Count;
                            // The comparison is built once and reused; it still reads the current
                            // chunk because a for-loop variable is a single variable shared by all
                            // iterations, so the captured k follows the loop.
                            Comparison<int> cmp = null;
                            for (int k = 0; k < _siz; ++k)
                            {
                                int cntPts = lpos[k].Count;
                                List<int> indexes = new List<int>(cntPts);
                                for (int i = 0; i < cntPts; ++i)
                                    indexes.Add(i);
                                // Only the visiting order changes, from smallest to largest
                                // max-abs coordinate; each colour still lands at its own recorded
                                // offset.
                                indexes.Sort(cmp??(cmp = (int a, int b) => { return lnorm[k][a].CompareTo(lnorm[k][b]); })); // for better MinBoundingBox
                                bool useProgress_ = useProgress;
                                if (useProgress_)
                                {
                                    ((IProgress)LogWin.Default).ProgressMax = cntPts;
                                    LogWin.Default.StartCompute();
                                }
                                
                                for (int i = 0; i < cntPts; ++i)
                                {
                                    var index = indexes[i];
                                    Color col;
                                    bool found;
                                        // The lookup receives the raw stored coordinates, not ones
                                        // moved by the combined transform.
                                        col = _getcol(new VD3(lptsX[k][index], lptsY[k][index], lptsZ[k][index]), out found);

									if (found)
									{
										int cr = col.R;
										int cg = col.G;
										int cb = col.B;
										// R, G and B go into the top three bytes with the low byte
										// zero; for example, (255, 128, 0) gives 0xFF800000. An R
										// of 128 or more sets the sign bit, which does not matter
										// because only the bits are written.
										int r = (cr << 24) | (cg << 16) | (cb << 8);

										// A found colour overwrites the value from the first pass,
										// while a miss keeps that value.
										fso.Seek(lpos[k][index], SeekOrigin.Begin);
										bw.Write(r);
									}
									else
                                        fso.Seek(lpos[k][index]+ sizeof(Int32), SeekOrigin.Begin);
                                    

                                    // Progress is refreshed every 1000 points so the display
                                    // updates stay cheap.
                                    if (useProgress_ && i % 1000 == 0)
                                    {
                                        LogWin.SetProgressAndStatus(i, cntPts, "Processing...");
                                    }


                                }
                            }




                            #region local
                            // Reads _size consecutive 16-byte point records from br and writes
                            // them to bw as 20-byte records. The extra int is ColorUtils.GetColor
                            // of the old colour int. At the end, this chunk's lists are appended
                            // to the outer ones.
                            void BigCycle(int _size)
                            {
                                List<int> lnorm1 = new List<Int32>(_size);
                                List<long> lpos1 = new List<long>(_size);
                                List<Int32> lpts_x = new List<Int32>(_size);
                                List<Int32> lpts_y = new List<Int32>(_size);
                                List<Int32> lpts_z = new List<Int32>(_size);



                                bool useProgress_ = useProgress;
                                if (useProgress_)
                                {
                                    ((IProgress)LogWin.Default).ProgressMax = _size;
                                    LogWin.Default.StartCompute();
                                }


                                for (int _j = 0; _j < _size; ++_j)
                                {
                                    int x = br.ReadInt32();
                                    int y = br.ReadInt32();
                                    int z = br.ReadInt32();
                                    int _col = br.ReadInt32();
                                    {
                                        lpts_x.Add(x);
                                        lpts_y.Add(y);
                                        lpts_z.Add(z);
                                        // The norm is the largest absolute coordinate; for
                                        // example, (-7, 3, 5) gives 7.
                                        lnorm1.Add(Math.Max(Math.Max(Math.Abs(x), Math.Abs(y)), Math.Abs(z)));


                                        bw.Write(x);
                                        bw.Write(y);
                                        bw.Write(z);
                                        bw.Write(_col);

										// The offset of the fifth int is captured before that int
										// is written, so the second pass can seek straight back to
										// it.
										lpos1.Add(fso.Position);
										int r = ColorUtils.GetColor(_col);
										bw.Write(r);

                                    }

                                    if (useProgress_ && _j % 1000 == 0)
                                    {
                                        LogWin.SetProgressAndStatus(_j, _size, "Processing...");
                                    }

                                }

                                lnorm.Add(lnorm1);
                                lpos.Add(lpos1);
                                lptsX.Add(lpts_x);
                                lptsY.Add(lpts_y);
                                lptsZ.Add(lpts_z);
                            }
                            #endregion
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged by its message only and reported as false, which keeps the
                // path-only overload from replacing the input.
                HWEnv.WriteLine(e.Message);
                return false;
            }
            finally
            {
                // When progress was requested, the display is reset whatever the outcome.
                if (useProgress)
                {
                    LogWin.Default.StopCompute();
                    ((IProgress)LogWin.Default).SetText("");
                    ((IProgress)LogWin.Default).SetProgress(0);
                }
            }

            return true;
        }
    }
}
