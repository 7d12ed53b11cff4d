using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.markers.io;

namespace melvania.processing.markers.align
{
	/// <summary>
	/// Выравнивание набора файлов в общую систему координат по опорным точкам
	/// </summary>
	public class MarkerFilesAlign
	{
		/// <summary>
		/// Маркеры в опорном файле
		/// </summary>
		List<MarkerInfo> m_base;
		/// <summary>
		/// Файлы, имеющие маркеры
		/// </summary>
		List<FileInfo> m_files;
		/// <summary>
		///  Использовать опорный (первый или заданный) для выравнивания)
		/// </summary>
		bool m_usebase;

		/// <summary>
		/// Расстояния сопряжения в точках
		/// </summary>
		int m_conjunction_dist = 10000;

		/// <summary>
		/// Файл с результатами
		/// </summary>
		string m_outmrk;
		/// <summary>
		/// Файл выхода в формате csv
		/// </summary>
		string m_outcsv;
		/// <summary>
		/// Выход трансформ
		/// </summary>
		bool m_outtrans;
		/// <summary>
		/// Единицы измерения
		/// </summary>
		int m_units;
		/// <summary>
		/// Файлы
		/// </summary>
		List<string> m_fnames;
        /// <summary>
        /// Признак базовой с.к.
        /// </summary>
        bool m_bcs;
		/// <summary>
		/// Признак свободной привязки
		/// </summary>
		bool m_free;
		/// <summary>
		/// Признак объединения + свободной привязки
		/// </summary>
		bool m_improve;
		/// <summary>
		/// Обновлять опорный
		/// </summary>
		bool m_updbase;
		/// <summary>
		/// Использовать только маркеры на сфере
		/// </summary>
		bool m_useonlysph;
		/// <summary>
		/// Не выравнивать начало координат для маркеров на сфере
		/// </summary>
		bool m_fixedOrigin;
		/// <summary>
		/// Режим сопряжения маркеров: 
		/// по умолчанию: R - соответствует P
		///          front: R - P
		///           back: R^^ - P
		///      mergeconj: R^^, R -> P
		/// </summary>
		int m_mode;
		 /// <summary>
		 /// Маркеры опорного файла
		 /// </summary>
		List<MarkerAA> m_mbase;




		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="_files">Входные файлы</param>
		/// <param name="_keys">Ключи</param>
		public MarkerFilesAlign(List<string> _files, List<string> _keys)
		{
		    m_fnames = _files;
            foreach (string key in _keys)
            {
                // Each key carries a one-character prefix that is skipped; text after the first
                // ':' is the value, so "-conjdist:500" gives key "conjdist" and value "500". Keys
                // without ':' get an empty value.
                string skey = key.Substring(1);
                int key_i = key.IndexOf(':');
                string key_v = "";
                if (key_i >= 0)
                {
                    key_v = key.Substring(key_i + 1);
                    skey = key.Substring(1, key_i - 1);
                }
                // Unknown keys are ignored without error. Mode keys overwrite each other, so the
                // last of front, back and mergeconj wins.
                switch (skey.ToLower())
                {
					case "base":
						m_usebase = true;
						break;
					case "conjdist":
						// int.Parse throws on a missing or non-numeric value, e.g. "conjdist"
						// given without ':'.
						m_conjunction_dist = int.Parse(key_v);
						break;
					case "basecs":
						m_bcs = true;
						break;
					case "units":
						m_units = DistUnits.GetUnit(key_v, 1000);
						break;
					case "outmrk":
						m_outmrk = key_v;
						break;
					case "outcsv":
						m_outcsv = key_v;
						break;
					case "outtrans":
						m_outtrans = true;
						break;
					case "free":
						m_free = true;
						break;
					case "improve":
						m_improve = true;
						break;
					case "mergeconj":
						m_mode = 3;
						break;
					case "front":
						m_mode = 1;
						break;
					case "back":
						m_mode = 2;
						break;
					case "updbase":
						m_updbase = true;
						break;
					case "useonlysph":
						m_useonlysph = true;
						break;
					case "fixedorigin":
						m_fixedOrigin = true;
						break;
				}
			}
		}

		/// <summary>
		/// Добавить файл для обработки
		/// </summary>
		/// <param name="s">имя файла</param>
		public void AddFile(string s)
		{
			m_fnames.Add(s);
		}

		/// <summary>
		/// Обработка набора файлов
		/// </summary>
		public void Process(out double[] err)
		{
			err = new double[4];

		    string fbase = null;
            // читаем все данные
		    string ext;
			m_files = new List<FileInfo>();
			foreach (string fname in m_fnames)
			{
				// With the base key, the first listed file becomes the reference and is kept out
				// of the aligned set.
				if(m_usebase && fbase == null)
				{
					fbase = fname;
					continue;
				}
                FileInfo fi = new FileInfo(fname, m_units, m_mode, m_bcs);
				if (m_improve)
				{
					// In improve mode, an existing .tra file next to the input is applied first,
					// so a run can continue from earlier transforms.
					string str = Path.ChangeExtension(fname, "tra");
					if(File.Exists(str))
						fi.ApplyTrans(Matr.LoadMatr(str));
				}
				m_files.Add(fi);
			}

			// базовый
            FileInfo fbi;
			if (fbase != null)
			{
				ext = Path.GetExtension(fbase).Substring(1);

				fbi = new FileInfo(fbase, m_units, m_mode, m_bcs);
				m_mbase = fbi.Markers;
			    // Raises the counter for new P$ names above the reference's P$ numbers, so names
			    // generated during free matching do not collide with them.
			    FileInfo.SetCBase(m_mbase);
			}
			else
				m_usebase = false;


			// полуавтоматическое сопряжение
			// группируются все элементы по именам

			m_base = new List<MarkerInfo>();
            // ReSharper disable once ForCanBeConvertedToForeach
			for (int i = 0; i < m_files.Count; i++)
			{
				// Free or improve matching renames markers by correspondence before aligning.
				// Otherwise markers are matched only by name.
				if (m_improve || m_free)
				{
					m_files[i].AddToFreeBase(m_base, m_mbase, m_improve, m_conjunction_dist, m_useonlysph, m_fixedOrigin);
				}
				else
					m_files[i].AlignToBase(m_base, m_mbase, true, m_useonlysph, m_fixedOrigin);
			}
			// The first pass built base coordinates as running means in file order; recomputing
			// them from all files removes that order bias before iterating.
			ReBase();

			// теперь проводим итерационное выравнивание
 			// выход, когда изменения меньше 10 мкм или 5 итераций без улучшения
			double old_max = double.MaxValue;
			// Counts passes without a new minimum of the maximum shift; more than 5 in a row ends
			// the loop, which bounds it when shifts oscillate above 10.
			int n6 = 0;
			for (;;)
			{
				double mx = 0.0;
				for (int i = 0; i < m_files.Count; i++)
				{
					double d = m_files[i].AlignToBase(m_base, m_mbase, false);
					if (d > mx)
						mx = d;
				}
				Console.WriteLine("Max Shift: {0:F0} um", mx);
				ReBase();
				// Shifts are in the units the files were read in; the threshold 10 matches "10 um"
				// only when that unit is micrometres.
				if (mx < 10)
					break;
				if (mx < old_max)
				{
					old_max = mx;
					n6 = 0;
				}
				else if (++n6 > 5)
					break;
			}
			// окончательно
			List<MarkerAA> mbase = MarkerInfo.GetAvgMarkers(m_base);
			if (fbase != null)
			{
				// A full rigid fit of the averaged result back onto the reference puts the output
				// in the reference frame. FindTrans returns null with fewer than 3 common names,
				// and the files then stay where they are.
				Matr MTr = FindTrans(mbase, m_mbase, true);
                if (MTr != null)
                    foreach (FileInfo fi in m_files)
                        fi.ApplyTrans(MTr);
				// After moving every file, averages and base coordinates are rebuilt so the output
				// matches the moved points.
				ReBase();
				mbase = MarkerInfo.GetAvgMarkers(m_base);
			}
            if (m_outmrk != null)
            {
                if (m_updbase && fbase != null)
                    MarkerIO.UpdateMrkFile(fbase, mbase, m_outmrk, true);
                else
                    MarkerIO.Save(mbase, m_outmrk, m_units, null);
            }
			
			if (m_outcsv != null)
				SaveStat(err);

			if (m_outtrans)
			{
                foreach (FileInfo fi in m_files)
					fi.SaveTrans();
			}
		}

		/// <summary>
		/// Сохранить статистику в csv
		/// </summary>
		private void SaveStat(double[] err)
		{
			Console.WriteLine("Save stat: " + m_outcsv);
			StreamWriter tw = new StreamWriter(m_outcsv);
			// The base columns appear only with a reference, so the header and rows keep the same
			// column count.
			string cbase = m_usebase ? "XBase,YBase,ZBase,ErrBase," : "";
			string ebase = m_usebase ? ",DistErr,PanErr,MirrorErr," : "";
			string distcol = ",Dist";
			string s = "Name,X,Y,Z," + cbase + "NMrk,Err" + distcol;
			foreach (var fi in m_files)
			{
				// Each file takes two columns: the matched name and its RMS deviation.
				s += "," + Path.GetFileNameWithoutExtension(fi.Name) + ",";
			}
			tw.WriteLine(s);

            int n_base = 0;
            int n_src = 0;
            foreach (var xi in m_base)
            {
				// берем координаты
                string name = xi.Name;
                VD3 p = xi.GetAverage();
                string coord = "";
		        bool correct = false;
				if (m_mbase != null)
				{
					// теперь ошибку от базового рассчитываем
					var bi = m_mbase.Find(x => x.Name == name);
					if (bi == null)
					{
						coord = ",,,,";
					}
					else
					{
						VD3 bc = bi.Point3D;
						// ошибка
						double d = bc.Dist(p);
						coord = string.Format("{0:F0},{1:F0},{2:F0},{3},",
							bc.X, bc.Y, bc.Z, InvDouble.toString(d, "F2"));
						// err[2] collects squared distances to the reference and err[3] the
						// largest one.
						err[2] += d*d;
						if(d > err[3])
							err[3] = d;
						++n_base;
						correct = true;
					}
				}
				else
					correct = true;
				s = string.Format("{0},{1:F0},{2:F0},{3:F0},{4}{5},{6},{7}",
					xi.Name, p.X, p.Y, p.Z, coord, xi.NMrk, InvDouble.toString(xi.GetErr(), "F2"), InvDouble.toString(xi.GetAverage().Length(), "F0"))
					+ (m_usebase ? ",,,," : "");
				foreach (var fi in m_files)
				{
					// ищем координату из этого файла
					int nmrk = 0;
					double sum_err = 0.0;
					// Default label is the part after the last '$'. It is replaced by the file's
					// own name when free matching renamed the marker.
					string cname = name.Substring(name.LastIndexOf('$')+1);
					string fname = Path.GetFileNameWithoutExtension(fi.Name).Replace(' ', '_');
					foreach (var yi in fi.Markers)
					{
						if (yi.Name == name)
						{
							sum_err += yi.Point3D.Dist2(p);
							if (fi.CorrNames.ContainsKey(name))
								cname = fi.CorrNames[name];
							++nmrk;
						}
					}
					double err1 = 0.0;
					if (nmrk != 0)
					{
						err1 = Math.Sqrt(sum_err/nmrk);
						s += "," + fname + "$" + cname + "," + InvDouble.toString(err1, "F2");
					}
					else
						s += ",,";
					// Only markers that have a reference point, or all markers when there is no
					// reference, count toward err[0] and err[1].
					if (correct)
					{
						n_src += nmrk;
						err[0] += sum_err;
						err[1] = Math.Max(err1, err[1]);
					}
				}
				tw.WriteLine(s);
			}
			// err[0] becomes the RMS over file measurements and err[2] the RMS over reference markers.
			if (n_base != 0)
				err[2] = Math.Sqrt(err[2]/n_base);
			if (n_src != 0)
			{
				err[0] = Math.Sqrt(err[0]/n_src);
			}
			tw.WriteLine();
			// The .txt summary sits beside the csv; each scan gets one tab-separated line: name,
			// count, error.
			StreamWriter tw1 = new StreamWriter(Path.ChangeExtension(m_outcsv, "txt"));
			string hdr = "Scan,NPairs,Err";
			if (m_usebase)
				hdr += ",BMarkers,ErrBase";
			tw.WriteLine(hdr);
            foreach (var fi in m_files)
            {
				string fstr = Path.GetFileNameWithoutExtension(fi.Name);
				int nmrk = 0, npair = 0, nmrk1 = 0;
				double err0 = 0, err1 = 0;
                foreach (MarkerAA mrk in fi.Markers)
                {
                    MarkerInfo mr1 = m_base.Find(x => x.Name == mrk.Name);
                    if (mr1 != null)
                    {
                        // точная точка
                        VD3 ep = mrk.Point3D;
                      	// смотрим среднюю координату
                        VD3 p = mr1.GetAverage();
                        // Weight NMrk-1 counts the other measurements of this marker, so a marker
                        // seen only once adds nothing.
                        nmrk += (mr1.NMrk-1);
                        err0 += p.Dist2(ep)* (mr1.NMrk - 1);
						if(mr1.NMrk > 1)
							++npair;
                    }
					if (m_mbase != null)
					{
						var mb = m_mbase.Find(x => x.Name == mrk.Name);
						if(mb != null)
						{
							++nmrk1;
							err1 += mb.Point3D.Dist2(mrk.Point3D);
						}
					}
                }
                if (nmrk != 0)
                    err0 = Math.Sqrt(err0/nmrk);

				if (nmrk1 != 0)
					err1 = Math.Sqrt(err1/nmrk1);
				
				string panerr = "";
                if(m_usebase)
                panerr = string.Format(",{0},{1}", nmrk1, InvDouble.toString(err1, "F2"));

				tw.WriteLine("{0},{1},{2}{3}", fstr, nmrk, InvDouble.toString(err0, "F2"),
					panerr);
				int test_n = m_usebase ? nmrk1 : nmrk;
				double test_err = m_usebase ? err1 : err0;
				// Below 3 pairs no rigid transform can be fitted, so the scan gets count 0 and
				// error -1.
				if ((m_usebase ? nmrk1 : npair) < 3)
					tw1.WriteLine("{0}\t0\t-1", fstr);
				else
					tw1.WriteLine("{0}\t{1}\t{2:F3}", fstr, test_n, test_err);
			}
			tw.Close();
			tw1.Close();
		}

		/// <summary>
		/// нахождение трансформа по опорным точкам (не менее 3)
		/// </summary>
		/// <param name="_mres">Маркеры для сопоставления</param>
		/// <param name="_mbase">Опорные маркеры</param>
		/// <param name="_first">Первое вычисление</param>
		/// <returns></returns>
		internal static Matr FindTrans(List<MarkerAA> _mres,
			List<MarkerAA> _mbase, bool _first, bool _useonlysph = false, bool _fixedOrigin = false)
		{
			var solbase = new List<VD3>();
			var solres = new List<VD3>();
			foreach (var mr in _mres)
			{
				// ищем маркер
			    MarkerAA mm = _mbase.Find(x => x.Name==mr.Name);
			    if (mm != null)
			    {
			        solbase.Add(mm.Point3D);
			        solres.Add(mr.Point3D);
			    }
			}
			// A rigid 3D transform needs at least 3 non-collinear pairs; fewer gives null, and
			// callers then skip alignment.
			if (solres.Count < 3)
				return null;


		    double d;
		    // _first has no effect here; the fixed-origin option passes identity as the starting
		    // transform.
		    return _useonlysph ?
				MarkersAlign.DoAlignUseOnlySph(solbase.ToArray(), solres.ToArray(), false, _fixedOrigin, out d) :
				MarkersAlign.DoAlign(solbase.ToArray(), solres.ToArray(), false, _fixedOrigin ? Matr.Identity : null, _fixedOrigin, out d);
		}


		/// <summary>
		/// После операции осреднения - сбросить накопленные данные
		/// </summary>
		private void ReBase()
		{
			// Accumulators are cleared and refilled from the files' current points; then each base
			// becomes the new average. A marker seen in no file keeps its previous base.
			foreach (var mi in m_base)
				mi.Reset();
			foreach (var fi in m_files)
				fi.AddToStat(m_base);
			foreach (var mi in m_base)
				mi.SetBase(mi.GetAverage());
		}


	}
}
