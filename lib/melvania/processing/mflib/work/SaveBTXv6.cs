/*
 * Extends SaveBTXv2 so that closing the saver converts its type-5 output in place into the wider
 * layout, and offers a public in-place recolouring for files already of type 6. The conversions
 * read the 256-byte header and each 64-byte block header, replace the header tag, and write a
 * combined 4x4 transform at offset 64. They copy every 16-byte point record as a 20-byte one whose
 * extra int is a packed colour. The colour-aware paths record each colour slot's offset, then seek
 * back and visit points by increasing largest absolute coordinate to overwrite slots with colours
 * from a caller-supplied lookup.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using System.IO;

namespace melvania.processing.mflib.work
{
	public class SaveBTXv6 : SaveBTXv2
	{
		/// <summary>
		/// Hands every argument to the SaveBTXv2 constructor and adds nothing of its own.
		/// </summary>
		public SaveBTXv6(String m_fn, double dx, double dy, RayInfoEx _rays, common.MFSavePointCloudPack _pcParm) : base(m_fn, dx, dy, _rays, _pcParm)
        {
        }

		/// <summary>
		/// After base.Close, a null m_fs starts an in-place conversion of the file under Name, with
		/// units 1 and the identity transform. The stored transform is therefore kept unchanged
		/// while header int 3 becomes 1.
		/// </summary>
		public override void Close()
		{
			base.Close();
			if (m_fs == null)
			{
				ConvertToV6(Name, 1, Matr.Identity.ToDouble(), true);
			}
		}

        #region Apply

        /// <summary>
        /// Writes to fn plus "$$" and swaps that file in over fn only when the conversion returns
        /// true.
        /// </summary>
        private bool ConvertToV6(String fn, int units, Double[,] matr, FGetColor _getcol, bool useProgress)
        {
			var targ = fn + "$$";
			bool res = ConvertToV6(fn, targ, units, matr, _getcol, useProgress);
			if (res)
			{
				File.Delete(fn);
				File.Move(targ, fn);
			}
			return res;
        }
		/// <summary>
		/// Unlike the chunked variants, this one keeps all points of all blocks in single lists and
		/// writes a colour to every point.
		/// </summary>
		private bool ConvertToV6(String fn_inp, String fn_out, int units, Double[,] matr, FGetColor _getcol, bool useProgress = false)
        {

            try
            {
                using (FileStream fs = new FileStream(fn_inp, FileMode.Open, FileAccess.Read))
                using (FileStream fso = new FileStream(fn_out, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    List<VD3> lpt_apply = new List<VD3>();//points are  Norm.ToCanon().ToScal() + orig
					// lnorm and lpos share lpt_apply's indexing across all blocks, so index i is
					// the i-th point read from the file.
					var lnorm = new List<int>();
					var lpos = new List<long>();
					{
                        int type;
                        var arr = ReadBTXMatr(fs, out type);
                        if (arr == null || type != 5)
                            return false;
                        Matr m0 = new Matr(arr);
                        Matr mat = m0 * new Matr(matr);

                        var matr_d = mat.ToDouble();

						{
                            for (int i = 0; i < 16; ++i)
                                arr[i / 4, i % 4] = (i % 5 == 0) ? 1 : 0;//only hardware
						}
					    {
                            BinaryWriter bw = new BinaryWriter(fso);
                            BinaryReader br = new BinaryReader(fs);

							fs.Seek(4, SeekOrigin.Begin);
							const int SZ = 64;
							int[] arrHdr = new int[SZ];
							for (int i = 1; i < SZ; ++i)
                                arrHdr[i] = br.ReadInt32();

							arrHdr[0] = 106452034;
							if (units != 0)
								arrHdr[3] = units;

							for (int i = 0; i < SZ; ++i)
								bw.Write(arrHdr[i]);

							fso.Seek(64, SeekOrigin.Begin);
							for (int i = 0; i < 4; i++)
								for (int j = 0; j < 4; j++)
									bw.Write(matr_d[i, j]);

							
							fs.Seek(256, SeekOrigin.Begin);
							fso.Seek(256, SeekOrigin.Begin);
							int cnt = arrHdr[1];
							int[] arr1 = new int[16];
                            Color col0 = Color.Black;
                            for (int _z = 0; _z < cnt; ++_z)
							{
                                var pos0 = br.ReadInt64();
								for (int _i = 2; _i < 16; ++_i)
                                    arr1[_i] = br.ReadInt32();
								int cntPts = arr1[6] * arr1[7];
								pos0 += cntPts * sizeof(int);
								bw.Write(pos0);
								for (int _i = 2; _i < 16; ++_i)
									bw.Write(arr1[_i]);
								for (int _j = 0; _j < cntPts; ++_j)
                                {
                                    int x = br.ReadInt32();
                                    int y = br.ReadInt32();
                                    int z = br.ReadInt32();
									int _col = br.ReadInt32();

                                    // The lookup point is the raw point moved by the combined
                                    // transform, while the copied record keeps the raw
                                    // coordinates.
                                    var pt = mat.Apply1(new VD3(x, y, z));
                                    lpt_apply.Add(pt);
                                    lnorm.Add(Math.Max(Math.Max(Math.Abs(x), Math.Abs(y)), Math.Abs(z)));//magic for Volume.CalcMinBoundingRect
                                    bw.Write(x);
									bw.Write(y);
									bw.Write(z);
									bw.Write(_col);
									// The colour slot's offset is taken before it is written so
									// that the recolouring loop can seek straight back to it.
									lpos.Add(fso.Position);
									bw.Write(ColorUtils.GetColor(_col));
								}
							}
                            int cntPts1 = lpt_apply.Count;
							List<int> indexes = new List<int>(cntPts1);
                            for (int i = 0; i < cntPts1; ++i)
                                indexes.Add(i);

							// The visiting order runs from the smallest to the largest max-abs
							// coordinate; the offsets themselves are unaffected.
							indexes.Sort((int a, int b) => { return lnorm[a].CompareTo(lnorm[b]); }); // for better MinBoundingBox
                            bool useProgress_ = useProgress;
                            if (useProgress_)
                            {
                                ((IProgress)LogWin.Default).ProgressMax = cntPts1;
                                LogWin.Default.StartCompute();
                            }
                            // found lives outside the loop and is set only by the lookup, so with
                            // no lookup it stays false and every point is written gray.
                            bool found = false;
							for (int i = 0; i < cntPts1; ++i)
							{
								var index = indexes[i];
                                Color col = col0;
								if(_getcol != null)
									col = _getcol(lpt_apply[index], out found);
                                if (!found)
                                    col = Color.Gray;

								int cr = col.R;
								int cg = col.G;
								int cb = col.B;
								// Packs R, G and B into the top three bytes; for example, (0, 255,
								// 0) gives 0x00FF0000.
								int r = (cr << 24) | (cg << 16) | (cb << 8);

                                // Because every point is written here, each colour slot ends up
                                // holding either the lookup's colour or gray, never the first-pass
                                // value.
                                fso.Seek(lpos[index], SeekOrigin.Begin);
                                bw.Write(r);
                                if (useProgress_&&i%1000==0)
                                {
                                    LogWin.SetProgressAndStatus(i, cntPts1, "Processing...");
                                }
                            }
                        }
					}
                }
            }
            catch (Exception e)
            {
                HWEnv.WriteLine(e.Message);
                return false;
            }
            finally
            {
                if (useProgress)
                {
                    LogWin.Default.StopCompute();
                    ((IProgress)LogWin.Default).SetText("");
                    ((IProgress)LogWin.Default).SetProgress(0);
                }
            }

			return true;
        }

        /// <summary>
        /// The wrapper for the colour-free conversion replaces fn only when the conversion
        /// succeeds.
        /// </summary>
        private bool ConvertToV6(String fn, int units, Double[,] matr, bool useProgress)
        {
			var targ = fn + "$$";
			bool res = ConvertToV6(fn, targ, units, matr, useProgress);
			if (res)
			{
				File.Delete(fn);
				File.Move(targ, fn);
			}
			return res;
        }
		/// <summary>
		/// Makes a single sequential pass that copies the header, transform and blocks like the
		/// colour variants, keeps no lists, and leaves each colour slot as ColorUtils.GetColor of
		/// the old colour int. Progress is never started here; the flag only governs the reset in
		/// finally.
		/// </summary>
		private bool ConvertToV6(String fn_inp, String fn_out, int units, Double[,] matr, bool useProgress = false)
        {
            try
            {
                using (FileStream fs = new FileStream(fn_inp, FileMode.Open, FileAccess.Read))
                using (FileStream fso = new FileStream(fn_out, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    int type;
                    var arr = ReadBTXMatr(fs, out type);
                    if (arr == null || type != 5)
                        return false;
                    // With the identity matrix passed by Close, this product equals the stored
                    // transform.
                    Matr mat = new Matr(arr) * new Matr(matr);

                    var matr_d = mat.ToDouble();

                    for (int i = 0; i < 16; ++i)
                        arr[i / 4, i % 4] = (i % 5 == 0) ? 1 : 0;//only hardware

                    BinaryWriter bw = new BinaryWriter(fso);
                    BinaryReader br = new BinaryReader(fs);

                    fs.Seek(4, SeekOrigin.Begin);
                    const int SZ = 64;
                    int[] arrHdr = new int[SZ];
                    for (int i = 1; i < SZ; ++i)
                        arrHdr[i] = br.ReadInt32();

                    arrHdr[0] = 106452034;
                    if (units != 0)
                        arrHdr[3] = units;

                    for (int i = 0; i < SZ; ++i)
                        bw.Write(arrHdr[i]);

                    fso.Seek(64, SeekOrigin.Begin);
                    for (int i = 0; i < 4; i++)
                        for (int j = 0; j < 4; j++)
                            bw.Write(matr_d[i, j]);

                    fs.Seek(256, SeekOrigin.Begin);
                    fso.Seek(256, SeekOrigin.Begin);
                    // The layout is the same as in the other conversions: blocks start at byte 256
                    // and their count is header int 1.
                    int cnt = arrHdr[1];
                    int[] arr1 = new int[16];
                    for (int _z = 0; _z < cnt; ++_z)
                    {
                        var pos0 = br.ReadInt64();
                        for (int _i = 2; _i < 16; ++_i)
                            arr1[_i] = br.ReadInt32();
                        // The 64-byte block header is copied with its long increased by four bytes
                        // per point, e.g. 10 x 20 points add 800.
                        int cntPts = arr1[6] * arr1[7];
                        pos0 += cntPts * sizeof(int);
                        bw.Write(pos0);
                        for (int _i = 2; _i < 16; ++_i)
                            bw.Write(arr1[_i]);
                        for (int _j = 0; _j < cntPts; ++_j)
                        {
                            int x = br.ReadInt32();
                            int y = br.ReadInt32();
                            int z = br.ReadInt32();
                            int _col = br.ReadInt32();
                            bw.Write(x);
                            bw.Write(y);
                            bw.Write(z);
                            bw.Write(_col);
                            int r = ColorUtils.GetColor(_col);
                            bw.Write(r);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HWEnv.WriteLine(e.Message);
                return false;
            }
            finally
            {
                if (useProgress)
                {
                    LogWin.Default.StopCompute();
                    ((IProgress)LogWin.Default).SetText("");
                    ((IProgress)LogWin.Default).SetProgress(0);
                }
            }

			return true;
        }

        /// <summary>
        /// Works in place on a type-6 file through one read-write stream. It rewrites header int 3
        /// when units is non-zero, rewrites the transform as the stored one times matr, and
        /// recolours the points whose lookup succeeds. The record and block layout is left as it
        /// is. It returns false when there is no lookup, when the type is wrong, or when any
        /// exception occurs.
        /// </summary>
        public static bool ApplyMatrixOrColor(string fn, int units, Double[,] matr, FGetColor _getcol, bool useProgress = false)
		{
			if (_getcol == null)
				return false;
            try
            {
				using (FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.ReadWrite))
				{
					List<List<int>> lnorm = new List<List<int>>();
					List<List<long>> lpos = new List<List<long>>();
					List<List<Int32>> lptsX = new List<List<int>>();
                    List<List<Int32>> lptsY = new List<List<int>>();
                    List<List<Int32>> lptsZ = new List<List<int>>();
                    {
                        int type;
                        var arr = ReadBTXMatr(fs, out type);
                        if (arr == null || type != 6)
                            return false;
                        Matr m0 = new Matr(arr);
                        // Because the stored transform is multiplied by matr, applying the same
                        // matr twice composes it twice.
                        Matr mat = m0 * new Matr(matr);
						
						var matr_d = mat.ToDouble();
						{
							for (int i = 0; i < 16; ++i)
								arr[i / 4, i % 4] = (i % 5 == 0) ? 1 : 0;//only hardware
						}

						BinaryWriter bw = new BinaryWriter(fs);
						BinaryReader br = new BinaryReader(fs);
                        fs.Seek(4, SeekOrigin.Begin);
                        const int SZ = 64;
                        int[] arrHdr = new int[SZ];
                        for (int i = 1; i < SZ; ++i)
							arrHdr[i] = br.ReadInt32();
						if (arrHdr[0] == 106452034) // one convertion
							return false;
                        if (units != 0)
                        {
							arrHdr[3] = units;
							// Header int 3 sits at byte 12 (3 x 4); only that int is rewritten and
							// the rest of the header stays as it was.
							fs.Seek(12, SeekOrigin.Begin);
							bw.Write(arrHdr[3]);
						}
						// The 16 doubles overwrite the stored transform at bytes 64..191 in row
						// order.
						fs.Seek(64, SeekOrigin.Begin);
						for (int i = 0; i < 4; i++)
							for (int j = 0; j < 4; j++)
								bw.Write(matr_d[i, j]);

						fs.Seek(256, SeekOrigin.Begin);

						int cnt = arrHdr[1];
						int[] arr1 = new int[16];
						for (int _z = 0; _z < cnt; ++_z)
						{
							// The block long and header ints are read only to advance the stream
							// and obtain the point count; nothing in the block header changes.
							br.ReadInt64();
							for (int _i = 2; _i < 16; ++_i)
								arr1[_i] =  br.ReadInt32();
							int cntPts = arr1[6] * arr1[7];
                            // Chunks of 67108864 points and a tail, as NetLimits splits cntPts,
                            // must be read in file order because BigCycle advances fs.
                            int hi = NetLimits.GetCount(cntPts);
                            int tail = NetLimits.GetTail(cntPts);

                            for (int g = 0; g < hi; ++g)
                                BigCycle(67108864);

                            if (tail > 0)
                                BigCycle(tail);
						}

                        int _siz = lpos.Count;
                        // The comparison is cached but reads the current k, since the for-loop
                        // variable is shared across iterations.
                        Comparison<int> cmp = null;
                        for (int k = 0; k < _siz; ++k)
                        {
                            int cntPts = lpos[k].Count;
                            List<int> indexes = new List<int>(cntPts);
                            for (int i = 0; i < cntPts; ++i)
                                indexes.Add(i);
                            indexes.Sort(cmp ?? (cmp = (int a, int b) => { return lnorm[k][a].CompareTo(lnorm[k][b]); })); // for better MinBoundingBox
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
                                            // Unlike the converter, this lookup receives the point
                                            // moved by the combined transform.
                                            col = _getcol(mat.Apply1(new VD3(lptsX[k][index], lptsY[k][index], lptsZ[k][index])), out found);
 
                                // On a miss the stored colour stays untouched; the seek only moves
                                // past it.
                                if (found)
                                {
                                    int cr = col.R;
                                    int cg = col.G;
                                    int cb = col.B;
                                    int r = (cr << 24) | (cg << 16) | (cb << 8);

                                    fs.Seek(lpos[k][index], SeekOrigin.Begin);
                                    bw.Write(r);
                                }
                                else
                                    fs.Seek(lpos[k][index]+4, SeekOrigin.Begin);


                                // Progress is refreshed every 1000 points.
                                if (useProgress_ && i % 1000 == 0)
                                {
                                    LogWin.SetProgressAndStatus(i, cntPts, "Processing...");
                                }


                            }
                        }




                        #region local
                        // Reads x, y and z, skips the old colour int, records the offset of the
                        // fifth int and seeks past it, so the stream stays aligned on the next
                        // 20-byte record. Nothing is written in this pass.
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
                                br.ReadInt32();
                                {
                                    lpts_x.Add(x);
                                    lpts_y.Add(y);
                                    lpts_z.Add(z);
                                    // The norm is the largest absolute coordinate; for example,
                                    // (2, -9, 4) gives 9.
                                    lnorm1.Add(Math.Max(Math.Max(Math.Abs(x), Math.Abs(y)), Math.Abs(z)));
                                }

                                lpos1.Add(fs.Position);
                                fs.Seek(4, SeekOrigin.Current);

                                if (useProgress_ && _j % 1000 == 0)
                                {
                                    LogWin.SetProgressAndStatus(_j, _size, "Processing...");
                                }

                            }
                            
                            // The chunk lists are appended in file order, so chunk k of the outer
                            // lists matches the k-th BigCycle call.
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
            catch (Exception e)
            {
                // Any failure is logged by its message only and reported as false.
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
        #endregion Apply
    }
}
