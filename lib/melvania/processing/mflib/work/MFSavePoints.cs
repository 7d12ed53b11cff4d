using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;
using melvania.processing.mflib.resolve;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace melvania.processing.mflib.work
{
	/// <summary>
	/// Saves resolved points as a PTB point file (PTBFileSave, coordinates in units of PTBRes µm):
	/// the points that pass the export filters, thinned to the given fraction.
	/// </summary>
	public class MFSavePoints : MFCollectResolvedPoints
	{
		string m_name;
		RayInfoEx m_conf;
		PTBFileSave m_fs;
		SysaVio.ProjectFiltersParameters m_filters;
		double m_perc = 1, m_acc;
		int m_npts;
		IResultContainer m_proc;

		public MFSavePoints(string _name, RayInfoEx _conf)
		{
			m_name = _name;
			m_conf = _conf;
		}

		public void SetParam(SysaVio.ProjectFiltersParameters _filters, MFSavePointCloudPack _parm, double _perc)
		{
			m_filters = _filters;
			m_perc = _perc;
			m_fs = new PTBFileSave(m_name, _parm.PTBRes);
		}

		public void SetProc(IResultContainer _proc)
		{
			m_proc = _proc;
		}

		public override void Process(MFResolvedPtsLine pts)
		{
			if (IsComplete)
				return;
			IRayDeflector defl = m_conf.Deflector;
			MFResolvedPoint[] p = pts.Points;
			for (int i = 0; i < pts.LPts; i++)
			{
				int fl = p[i].Flag;
				if ((fl & MFResolvedPoint.Ready) == 0)
					continue;
				if (m_filters != null)
					fl = MFFiltering.AddExportMask(fl, m_filters);
				if ((fl & MFResolvedPoint.FilteredP) != 0)
					continue;
				// Every point adds the kept fraction; a point is written each time a whole one is
				// reached.
				m_acc += m_perc;
				if (m_acc < 1)
					continue;
				m_acc -= 1;
				VD3 v = defl.GetPointByFS(p[i].AX, p[i].AY, p[i].Dist);
				m_fs.AddPoint(v.X, v.Y, v.Z, p[i].Amp);
				m_npts++;
			}
		}

		public override void DoClose()
		{
			m_fs.Close();
			LogWin.Default.Log.WriteLine("Save points {0}: {1} points", m_name, m_npts);
			if (m_proc != null)
				m_proc.EndProcess(m_name);
		}

		public override void Abort()
		{
			if (m_fs != null)
				m_fs.Close();
			m_fs = null;
		}
	}
}
