/*
 * Pulls scanner parameters out of the comment sections of a scan file. ReadHeader fills a fresh
 * C3DHeader. ReadInfo fills a SyviVio, which also serves as the header, and additionally collects
 * temperatures, the log location and photo shot times. Both run ProcessFile, which lets MFC3DFile
 * loop over the sections and call ProcessSection back on this object.
 */
using System;

using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.readc3d
{
	/// <summary>
	/// Reads header and info comments from a scan file
	/// </summary>
	public class FillSyviVio : MFProcSection
	{
		string m_fname;
		C3DHeader pars;
		SyviVio info;
		/// <summary>
		/// Selects header-only or full-info reading; it must be set before ProcessFile runs.
		/// </summary>
		bool NeedInfo;
		public FillSyviVio(string fname)
		{
			m_fname = fname;
		}
		
		public C3DHeader ReadHeader()
		{
			pars = new C3DHeader();
			NeedInfo = false;
			ProcessFile();
			return pars;
		}

		public SyviVio ReadInfo()
		{
			info = new SyviVio();
			// pars and info refer to one object, so the header fields land in the returned
			// SyviVio.
			pars = info;
			NeedInfo = true;
			ProcessFile();
			return info;
		}
		public void ProcessFile()
		{
			pars.Name = m_fname;
			MFC3DFile head = new MFC3DFile(m_fname);
			head.SetProcessor(this);
			MFProcHead.Loop(new MFProcHead[] { head });
			head.EndProcess();
		}
		//======================================================
		// MFC3DProc implementation
		//======================================================

		public override void ProcessSection(int tag, int len, MFC3DFile file, out bool WorkSect, ref int lastPan)
		{
			WorkSect = false;
			if(tag == 0)
			{
				ProcessComment(file, len);
				return;
			}
			// In header-only mode the first non-comment section ends processing, so comments after
			// it are not read.
			if (!NeedInfo)
			{
				EndProcess();
			}
		}
		public override void DoClose()
		{
		}
		public override void Abort()
		{
		}
		//------------------------------
		private void ProcessComment(MFC3DFile file, int len)
		{
			string s = file.ReadCommentName();
			int l = s.Length;
			// A name that fills the whole section leaves no value, so the comment is skipped.
			if(l >= len - 1) return;
			bool ToSet = false;
			string tmp = "";
			int c = 0;
			// The suffix after T_BEFORE or T_AFTER is either a number or a sensor name, and it
			// selects T[c, res]. "T_AFTER_RECEIVER" gives c 1 and res 1, and "T_BEFORE3" gives c 0
			// and res 3. These values are stored only in info mode.
			if(s.StartsWith("T_BEFORE"))
			{
				tmp = s.Substring(8);
				ToSet = true;
				c = 0;
			}
			else if(s.StartsWith("T_AFTER"))
			{
				tmp = s.Substring(7);
				ToSet = true;
				c = 1;
			}
			if(ToSet)
			{
				int res = 0;
				bool ok = int.TryParse(tmp, out res);
				if(!ok)
				{
					switch(tmp)
					{
					case "_0":
					case "_LASER": res = 0; break;
					case "_RECEIVER": res = 1; break;
					case "_BOARD": res = 2; break;
					default:
						HWEnv.WriteErrorLine("Unrecognized temp comment: {0}", s);
						break;
					}
				}
				if(NeedInfo)
					info.T[c, res] = file.ReadCommentRestUS();
				return;
			}
			switch(s)
			{
				case "Params/F0":
				case "F0":
					pars.F0 = file.ReadCommentRestUS();
					break;
				case "Params/F1":
				case "F1":
					pars.F1 = file.ReadCommentRestUS();
					break;
				case "Params/F2":
				case "F2":
					pars.F2 = file.ReadCommentRestUS();
					break;
				case "Params/FOV":
				case "FOV":
					pars.FOV = file.ReadCommentRestUS();
					break;
				case "CBUS Params/CBUS_P_S3DL1_A": // version 3009 and before for M-series
				case "CBUS Params/CBUS_P_S3DB_A": // version 3009 and before for EM/EMR-series
	
				case "CBUS_P_S3DL1_A":
				case "CBUS_P_S3DB_A":
					pars.G = file.ReadCommentRest();
					break;
				case "HDens":
				case "Spherical/HDens":
					pars.HDens = file.ReadCommentRestUS();
					break;
				case "VDens":
				case "Spherical/VDens":
					pars.VDens = file.ReadCommentRestUS();
					break;
				case "Spherical/FreqRatio":
					pars.FreqRatio = file.ReadCommentRest();
					break;
				case "LeftAngle":		// version 4000 and before
				case "ViPreferences/LeftAngle": // version 4001 and after
					pars.AngleStart = file.ReadCommentRestUS();
					break;
				case "RightAngle":		// version 4000 and before
				case "ViPreferences/RightAngle": // version 4001 and after
					pars.AngleEnd = file.ReadCommentRestUS();
					break;
				case "FullVolumeScan":	// version 4000 and before
				case "ViPreferences/FullVolumeScan": // version 4001 and after
					pars.FullScan = file.ReadCommentRest();
					break;
				case "UserPanZero":
					pars.UserPanZero = file.ReadCommentRestUS();
					break;
				case "ZeroPanIndex":
					pars.ZeroPanIndex = file.ReadCommentRestUS();
					break;
				case "ScannerId":
				case "Log/ScannerId":
				case "ScannerIdentification/ScannerId":
					// The first ScannerId seen is kept; later ones are still read past.
					if(pars.ScannerId == null)
						pars.ScannerId = file.ReadCommentRest();
					else
						file.ReadCommentRest();
					break;
				case "Configuration":
				case "Configurations/Current":
					pars.ConfigName = file.ReadCommentRest();
					break;
				case "ScanTime":
					pars.ScanTime = file.ReadCommentRest();
					break;
				case "PrvName":
					pars.PrvName = file.ReadCommentRest();
					break;
				case "PrvFile":
					// Only the position and size of the preview data are recorded, measured past
					// the comment name. With a 7-character name and a section length of 1000,
					// PrvLength is 992 and PrvOffset is Position plus 16. ReadCommentRest then
					// consumes the data itself.
					pars.PrvOffset = file.Position + s.Length + 9;
					pars.PrvLength = (int) file.SectLength - s.Length - 1;
					file.ReadCommentRest();
					break;
				case "LogFileText":
					if(NeedInfo)
					{
						// Uses the same offset and length rule as PrvFile, but only in info mode.
						info.LogOffset = file.Position + s.Length + 9;
						info.LogLength = (int) file.SectLength - s.Length - 1;
					}
					file.ReadCommentRest();
					break;
				case "ScanAreas":
					pars.ScanAreas = file.ReadCommentRest();
					break;
				case "TiltData":
					pars.TiltInfo = file.ReadCommentRest();
					break;
				case "ShotTime":
					if(NeedInfo)
					{
						// Every ShotTime comment appends an entry, so repeated comments
						// accumulate.
						info.PhotoShots.Add(file.ReadCommentRest());
					}
					break;
				default:
					break;
			}
		}
	}
}
