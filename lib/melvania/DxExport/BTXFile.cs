/*
 * Reads a point-grid file made of a 64-int header followed by sections, and rewrites it with
 * optional decimation and conversion of each point's fourth word between an RGB form and an
 * amplitude form. Each section is a 16-int header followed by columns of four-int points. The
 * constructor reads the file header and leaves the reader at the first section. ExportBTX then
 * reads sections from that position, writes a modified header and streams the converted points out
 * in buffered chunks. ReadMarkersFromBTX works separately, on its own stream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using melvania.lib.Gen;
using melvania.processing.markers.io;
using norlania.lib.math;
using norlania.lib.math.geom;


namespace melvania.DxExport
{
	public class BTXFile
	{
		/// <summary>
		/// Holds the 64 header ints as read; element 1 is the section count, and the field is
		/// cleared when the first word is rejected.
		/// </summary>
		int [] m_Header;
		BinaryReader m_br;
		int NSect { get { return m_Header[1]; } }
		int m_nsect;
        int m_fmt;
		int Format { get { return m_fmt; } }

		/// <summary>
		/// False when the constructor rejected the first header word; ExportBTX needs an open
		/// instance because it clones the header and reads from this reader.
		/// </summary>
		public bool IsOpen { get { return m_br != null; } }

		public BTXFile (string _fname)
		{
			m_br = new BinaryReader (new FileStream (_fname, FileMode.Open, FileAccess.Read));
			m_Header = new int [4 * 16];
			int k;
			for (k = 0; k < 4 * 16; k ++)
			{
				m_Header[k] = m_br.ReadInt32 ();
			}
			int n0 = m_Header [ 0];

			switch (n0)
			{
				case 	0x02585442 :
				case	0x03585442 :
				case	0x05585442 :
				{
					m_nsect = m_Header [1];
					// The top byte of the accepted word is the format, e.g. 0x03585442 >> 24 gives
					// 3.
					m_fmt = n0 >> 24;
				}
			   	break;
				default :
					m_br = null;
					m_Header = null;
					break;
			}
		}
		/// <summary>
		/// Tests only the lowercase suffix of the name, not the file content.
		/// </summary>
		public static bool IsBTX (string _fn)
		{
			if (_fn == null)
			{
				return false;
			}
			_fn = _fn.ToLower ();
			return _fn.EndsWith ("btx");
		}
		public static List<MarkerAA> ReadMarkersFromBTX (string fn)
		{
			FileStream fs = new FileStream (fn, FileMode.Open, FileAccess.Read);
			long fsLen = fs.Length;
			BinaryReader br = new BinaryReader (fs);
			// extension offset
			fs.Seek (56, SeekOrigin.Begin);
			// Bytes 56 to 63 are header ints 14 and 15 read as one Int64; the offset must leave
			// room for the 4-byte section size, and that size must keep the section inside the
			// file, otherwise null is returned.
			long extOffs = br.ReadInt64 ();
			if (extOffs <= 0 || (extOffs >= fsLen - 4))
			{
				fs.Close ();
				return null;
			}
			fs.Seek (extOffs, SeekOrigin.Begin);
			int sectSize = br.ReadInt32 ();
			if (sectSize <= 0 || extOffs + sectSize > fsLen)
			{
				fs.Close ();
				return null;
			}
			// The stream is handed over positioned just after the section size.
			List<MarkerAA> res = MarkerIO.ReadFileBin (fs);
			fs.Close ();
			return res;

		}

		/// <summary>
		/// Returns false on any failure inside the try, after closing and deleting the partly
		/// written output.
		/// </summary>
		public unsafe bool ExportBTX (string _fname, int _fmt, melvania.lib.Interfaces.FGetColor cvt, int _decm, IProgress1 ip)
		{
			int [] amlh;
			amlh = m_Header.Clone () as int[];
			const	int	C_BTX_SCV_INI = 5788738;
			const	int	C_POINT	= 4;
			int n0 = C_BTX_SCV_INI;
			n0 |= _fmt << 24;
			amlh [0] = n0;
			// Header words 4 and 5 scale by the decimation step, as each section header does
			// below.
			amlh [4] *= _decm;
			amlh [5] *= _decm;	// resol
			int [] sch = new int [16];
			int nbuf = 1600*20000;
			int [] buf = new int [nbuf];
			int [] buf1 = new int [(nbuf / C_POINT) * C_POINT];

			BinaryWriter bw = null;
			try
			{
				bw = new BinaryWriter (new FileStream (_fname, FileMode.Create, FileAccess.Write));
				int k;
				for (k = 0; k < 4 * 16; k++)
				{
					bw.Write (amlh [k]);
				}
				int nnn = 0;
				if (ip != null)
					ip.ProgressMax = 100;
				for (int n = 0; n < NSect; n++)
				{
					LogWin.SetProgressAndStatus (n, NSect, "Converting BTX");
					for (int q = 0; q < 16; q++)
					{
						sch [q] = m_br.ReadInt32 ();
					}
					int nx = sch [6], nr = sch [7];
					// Rounds up: nx = 10 with _decm = 3 keeps columns 0, 3, 6 and 9, so nxc = 4.
					int nxc = (nx + _decm - 1) / _decm;
					sch [6] = nxc;
					int nrc = (nr + _decm - 1) / _decm;
					sch [7] = nrc;
					sch [4] *= _decm;
					sch [5] *= _decm;	// resol
					long posSect = bw.BaseStream.Position;
					int np = 0;
						// The first two ints of the written section header become an Int64 byte
						// size: 64 header bytes plus 16 per kept point, e.g. 4 by 2 kept points
						// give 192.
						fixed (int* schp = sch)
						{
							*(long*)(schp) = 64L + (long)(C_POINT * 4) * nxc * nrc;
						}
					for (int q = 0; q < 16; q++)
					{
						bw.Write (sch [q]);
					}
					if (nx < 0 || nr <= 0 || nr > nbuf / C_POINT)
					{
						throw new InvalidDataException ("BTX section header corrupted");
					}
					// Columns per chunk that fit the buffer, rounded down to a multiple of _decm
					// so every chunk starts on a kept column; nr = 1000 gives 8000, or 7998 for
					// _decm = 3.
					int nrow = (nbuf / C_POINT / nr) / _decm * _decm;
					if (nrow <= 0)
					{
						throw new InvalidDataException ("BTX section too large");
					}
					while (nx > 0)
					{
						int nxt = Math.Min (nx, nrow);
						int kx = (nxt + _decm - 1) / _decm;
						fixed (int* bufp = buf, bufc = buf1)
						{
							for (int q = 0; q < nxt * nr * 4; q++)
							{
								bufp [q] = m_br.ReadInt32 ();
							}
							// conversion
							for (int fx = 0; fx < kx; fx++)
							{
								for (int fr = 0; fr < nrc; fr++)
								{
									// Source point at column fx*_decm, row fr*_decm: with nr = 5,
									// _decm = 2, fx = 1 and fr = 2 the index is 56, point 14; nc
									// packs the kept points densely.
									int nb = (fx * nr + fr) * _decm * C_POINT;
									int nc = (fx * nrc + fr) * C_POINT;
									// Counts only kept points whose three coordinates are not all
									// zero.
									if (bufp [nb] != 0 || bufp [nb + 1] != 0 || bufp [nb + 2] != 0)
										np++;
									int ick;
									for (ick = 0; ick < 4; ick++)
									{
										bufc [nc + ick] = bufp [nb + ick];
									}
									int nheck = bufp [nb + 3];
									// Target format 3 keeps the low byte and puts colour in the
									// upper three bytes; from another source format the bits from
									// 23 up are repeated into those bytes, e.g. 0x5A gives
									// 0x5A5A5A00, unless cvt returns a colour for the point.
									if (_fmt == 3)
									{
                                        int amp = nheck;
                                        if (Format != 3)
                                        {
                                            amp = (nheck >> 23) * 0x01010100;
                                        }
                                    
									    if (cvt != null)
									    {
										    VD3 p = new VD3 (bufp [nb], bufp [nb + 1], bufp [nb + 2]);
										    Color c;
										    bool bOk;
                                            c = cvt.Invoke(p, out bOk);
										    if (bOk)
										    {
                                                amp = (nheck & 0xFF)
											    | (c.R << 24) | (c.G << 16) | (c.B << 8);
										    }
									    }
									    bufc [nc + 3] = (nheck & 0xFF) | amp;
									}
									else
									{
										// From format 3 to another format, the RGB bytes become an
										// amplitude whose scaled root replaces the upper 16 bits
										// on a little-endian layout; other combinations keep the
										// copied word.
										if (Format == 3)
										{
											int amph =	ImgScene.GetAmpFromRGB (nheck >> 24 & 0xFF, nheck >> 16 & 0xFF, nheck >> 8 & 0xFF);
											*(short*)((byte*)(bufc + nc + 3) + 2) =  	(short)(Math.Sqrt (amph * 0.8192));
										}
									}
								}
							}
							for (int q = 0; q < kx * nrc * C_POINT; q++)
							{
								bw.Write (bufc [q]);
							}
						}
						nx -= nxt;
					}
					// With decimation, the point counts at offset 8 of the section and file
					// headers are replaced by the nonzero counts; without it the copied counts
					// stay.
					if (_decm != 1)
					{
						long posNext = bw.BaseStream.Position;
						bw.BaseStream.Seek (posSect + 8, SeekOrigin.Begin);
						bw.Write (np);
						bw.BaseStream.Seek (posNext, SeekOrigin.Begin);
					}
					nnn += np;
				}
				if (_decm != 1)
				{
					long posNext = bw.BaseStream.Position;
					bw.BaseStream.Seek (8, SeekOrigin.Begin);
					bw.Write (nnn);
					bw.BaseStream.Seek (posNext, SeekOrigin.Begin);
				}
				bw.Close ();
				return true;
			}
			catch
			{
				if (bw != null)
				{
					bw.Close ();
					File.Delete (_fname);
				}
				return false;
			}
		}
	}
}
