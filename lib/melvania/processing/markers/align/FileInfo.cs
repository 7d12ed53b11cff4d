using System;
using System.Collections.Generic;
using System.IO;
using norlania.lib.math.geom;
using melvania.processing.markers.io;


namespace melvania.processing.markers.align
{
	/// <summary>
	/// Данные файла маркеров
	/// </summary>
	class FileInfo
	{
		/// <summary>
		/// Имя файла
		/// </summary>
		internal string Name;
		/// <summary>
		/// Маркеры
		/// </summary>
		internal List<MarkerAA> Markers;
		/// <summary>
		/// Словарь переименований в свободной привязке
		/// </summary>
		internal Dictionary<string, string> CorrNames;
		/// <summary>
		/// трансформ к начальному состоянию
		/// </summary>
		internal Matr MTrans = Matr.Identity;
		/// <summary>
		/// Установлены единицы измерения в mrk файле
		/// </summary>
		internal bool SetUnits;

		/// <summary>
		/// Конструктор
		/// </summary>
		internal FileInfo(string _fname, int _units, int _mode, bool _baseCS)
		{
			Name = _fname;
			// A name without an extension gives an empty string, and Substring(1) throws on it.
			string ext = Path.GetExtension(_fname).Substring(1).ToLower();
			if (ext == "csv")
			{
				// The basecs key changes only how csv files are read.
				if (_baseCS)
                    ext = "csv:base";
			}
			List<MarkerAA> fMarkers =  MarkerIO.ReadMarkerFile(_fname, ext, _units, out SetUnits);
			// по умолчанию: R - соответствует P, 
			// при front: R - P, back: R^^ - P, mergeconj: R^^, R -> P
			Markers = MarkerInfo.MarkerSelectConj(fMarkers, _mode);
			CorrNames = new Dictionary<string, string>();
		}
		/// <summary>
		/// Выравнивание файла по опорным точкам
		/// </summary>
		/// <param name="_base">Текущие опорные точки</param>
		/// <param name="_givenbase">Исходные опорные точки (пусто - использовать текущие базовые)</param>
		/// <param name="_first">true - первый проход, false - повторные итерации</param>
		/// <returns>Максимальное смещение маркеров</returns>
		internal double AlignToBase(List<MarkerInfo> _base, 
			List<MarkerAA> _givenbase, bool _first, bool _useOnlySph=false, bool _fixedOrigin=false)
		{
			// A given reference takes priority over current averages, so iteration with a
			// reference never shifts the reference.
			List<MarkerAA> mbase = _givenbase ?? MarkerInfo.GetAvgMarkers(_base);
		    double ds = 0.0;
		    if (mbase.Count > 0)
		    {
		        // find trans
		        Matr MTr = MarkerFilesAlign.FindTrans(Markers, mbase, _first, _useOnlySph, _fixedOrigin);
		        // With too few common markers, this file stays where it is and reports zero shift.
		        if (MTr == null)
		            return 0.0;
		        ds = ApplyTrans(MTr);
		    }
			// Only the first pass adds points to the base. Base coordinates average points that
			// were already aligned, weighted equally across files.
			if(_first)
			{
				// добавляем базовые
				foreach (var fi in Markers)
				{
					MarkerInfo mi = _base.Find(x => x.Name == fi.Name);
					if (mi == null)
					{
						mi = new MarkerInfo(fi.Name);
						if (_givenbase != null)
						{
							MarkerAA ma = _givenbase.Find(x => x.Name == fi.Name);
							// With a reference, a new marker takes the reference type, or keeps
							// the default when the reference lacks it.
							if (ma != null)
								mi.Type = ma.Type;
						}
						else
							mi.Type = fi.Type;
						_base.Add(mi);
					}
					mi.AppendBase(fi.Point3D);
				}
			}
			return ds;
		}
		/// <summary>
		/// Добавить в накопительные журналы
		/// </summary>
		internal void AddToStat(List<MarkerInfo> _base)
		{
			foreach (var mi in Markers)
			{
				MarkerInfo pi = _base.Find(x => x.Name == mi.Name);
				if (pi != null)
					pi.AddPoint(mi.Point3D);
			}
		}
        /// <summary>
        /// Текущий базовый номер
        /// </summary>
        static int CBase = 1000;
		/// <summary>
		/// Обновить текущий базовый номер по маркерам P$ из списка
		/// </summary>
		internal static void SetCBase(List<MarkerAA> _givenbase)
		{
		    foreach (MarkerAA base1 in _givenbase)
		    {
		        if (!base1.Name.StartsWith("P$")) continue;
		        int i;
		        if (!int.TryParse(base1.Name.Substring(2), out i)) continue;
		        // CBase ends at the largest P$ number seen, with 1000 as the floor; new names
		        // start one above it. It is static and shared across instances.
		        if (i >= CBase) CBase = i;
		    }
		}

		/// <summary>
		/// Добавить в свободную привязку
		/// </summary>
		/// <param name="usepos">Использовать базовые координаты для сопряжения (иначе - внутренний алгоритм)</param>
		/// <param name="_conjunction_dist">The _conjunction_dist.</param>
		/// <param name="_fixedOrigin">False - выравнивать начало координат (неинвариантно к R, U).</param>
		internal void AddToFreeBase(List<MarkerInfo> _base, 
			List<MarkerAA> _givenbase, bool usepos, 
			double _conjunction_dist, bool _useOnlySph=false, bool _fixedOrigin = false)
		{
			// Front and back measurements with the same name are merged first, so matching sees
			// one point per name. Renaming below changes only Markers, not marc.
			var marc = MarkerInfo.Combine(Markers);
			var names = new Dictionary<string, string>();
			List<MarkerAA> mbase;
			if (!usepos)
			{
				mbase = _givenbase ?? MarkerInfo.GetAvgMarkers(_base);
			}
			else
			{
				// тут более привильно - использовать специально подготовленный набор точек из базы + новые точки
				mbase = MarkerInfo.GetAvgMarkers(_base);
				if(_givenbase != null)
					foreach (var mr in _givenbase)
						if(mbase.Exists(a=>a.Name == mr.Name))
							continue;
						else
							mbase.Add(mr);
			}
			int nb = mbase.Count;
			if (nb > 0)
			{
				// необходимо сопряжение
				// ищем его
				Constell3DReport rep;
                MarkerAA[,] correspondence = Constellations3D.FindCorrespondence(mbase, marc, _conjunction_dist, false, usepos, false, out rep);
				int nm = correspondence.GetLength(0);
				Console.WriteLine("For {0}: {1} markers in {2} detected", Name, nm,
					usepos ? "matching by pos" : "free matching" );
                for (int i = 0; i < nm; i++)
                    names.Add(correspondence[i, 1].Name, correspondence[i, 0].Name);
            }
            foreach (var mi in Markers)
            {
                if (names.ContainsKey(mi.Name))
                    mi.Name = names[mi.Name];
                else
                {
                    // An unmatched marker gets a fresh P$ number and joins the base as a new point
                    // in the next AlignToBase.
                    string newname = "P$" + (++CBase);
                    names.Add(mi.Name, newname);
                    mi.Name = newname;
                }
            }
			foreach (var ni in names)
				CorrNames.Add(ni.Value, ni.Key);
			// Matching by position aligns to the averages, because the reference markers were
			// already used in matching.
			AlignToBase(_base, usepos? null : _givenbase, true, _useOnlySph, _fixedOrigin);
		}

		/// <summary>
		/// Применить последний трансформ в файл
		/// </summary>
		internal double ApplyTrans(Matr MTr)
		{
		    double d = 0.0;
		    foreach (var mi in Markers)
			{
			    VD3 p = mi.Point3D;
				mi.Point3D = MTr.Apply(ref p);
                // расчитываем статистику
                d = Math.Max(d, mi.Point3D.Dist(p));
			}
			// Transforms accumulate in the order they were applied, giving the total from the
			// loaded points.
			MTrans = MTrans * MTr;
            return d;
		}

		/// <summary>
		/// Сохранить трансформ в файл
		/// </summary>
		internal void SaveTrans()
		{
			string fname = Path.ChangeExtension(Name, ".tra");
			StreamWriter tw = new StreamWriter(fname);
			tw.NewLine = "\r\n";
			MTrans.Save(tw, 1.0f);
			tw.Close();
		}
	}
}
