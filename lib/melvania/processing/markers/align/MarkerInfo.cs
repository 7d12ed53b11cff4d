using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib;
using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
	/// <summary>
	/// Информация о маркере
	/// </summary>
	public class MarkerInfo
	{
		/// <summary>
		/// Имя маркера
		/// </summary>
		internal string Name;
        /// <summary>
        /// Базовые координаты маркера
        /// </summary>
		internal VD3 BaseCoord;
        /// <summary>
        /// Количество файлов, где встречается
        /// </summary>
		internal int NFiles;
        /// <summary>
        /// Количество замеров
        /// </summary>
		internal int NMrk;
        /// <summary>
        /// Тип маркера
        /// </summary>
		internal MarkerType Type = MarkerType.Rectangular;
        /// <summary>
        /// Сумма
        /// </summary>
		VD3 SumCoord;
        /// <summary>
        /// Сумма отклонений от базовой
        /// </summary>
		double SumErr;
        /// <summary>
        /// Последняя посчитанная ошибка
        /// </summary>
		internal double LastSDErr;
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="_name">Имя маркера</param>
		internal MarkerInfo(string _name)
		{
			Name = _name;
			Reset();
		}
        /// <summary>
        /// Сбросить информацию
        /// </summary>
		internal void Reset()
		{
			NMrk = 0;
			SumCoord = new VD3(0.0,0.0,0.0);
			SumErr = 0.0;
		}
        /// <summary>
        /// Установить базовые координаты
        /// </summary>
		internal void SetBase(VD3 _base)
		{
			BaseCoord = _base;
		}
        /// <summary>
        /// Посчитать среднее
        /// </summary>
		internal VD3 GetAverage()
		{
			// With no measurements the base coordinates are returned, so markers no file saw keep
			// their position.
			if(NMrk == 0)
				return BaseCoord;
			return SumCoord * (1.0/NMrk);
		}
        /// <summary>
        /// Посчитать среднеквадратичное
        /// </summary>
		internal double GetErr()
		{
            // The result is cached in LastSDErr as a side effect.
            return LastSDErr = NMrk == 0 ? 0.0 : Math.Sqrt(SumErr / NMrk);
		}
        /// <summary>
        /// Расчет расстояния до базовой
        /// </summary>
		internal double DistToBase(VD3 _pt)
		{
			return BaseCoord.Dist(_pt);
		}
        /// <summary>
        /// Добавить координату
        /// </summary>
		internal void AddPoint(VD3 _pt)
		{
			++NMrk;
			SumCoord += _pt;
			// Deviation is measured from the base set in the last ReBase, not from the new
			// average.
			SumErr += BaseCoord.Dist2(_pt);
		}

		/// <summary>
		/// Получить набор текущих усредненных маркеров
		/// </summary>
		internal static List<MarkerAA> GetAvgMarkers(List<MarkerInfo> _base)
		{
			var mavg = new List<MarkerAA>();
			// BaseCoord is used, not the running sum; results reflect the last SetBase or
			// AppendBase.
			foreach (var b in _base)
				mavg.Add(new MarkerAA(b.Name, b.BaseCoord.X, b.BaseCoord.Y, b.BaseCoord.Z, b.Type));
			return mavg;
		}
		
		/// <summary>
		/// формируем набор маркеров из файла
		/// mode = 0 default
		///      = 1 _front only
		///      = 2 _back only
		///      = 3 _front, _back if exist, otherwise as is 
		///          (merge corresponding _back and _front)
		/// </summary>
		public static List<MarkerAA> MarkerSelectConj(List<MarkerAA> lst, int _mode)
		{
			var res = new List<MarkerAA>();
			switch (_mode)
			{
				case 0:
				case 3:
					// Both modes strip "^^", so front and back versions share a name; mode 3 then
					// averages them, and mode 0 keeps them as separate points with the same name.
					foreach (MarkerAA i1 in lst)
						res.Add(new MarkerAA(i1, RName(i1.Name)));
					break;
				case 1:
					foreach (MarkerAA i1 in lst)
						if (!i1.Name.EndsWith("^^"))
							res.Add(i1);
					break;
				case 2:
					foreach (MarkerAA i1 in lst)
						if (i1.Name.EndsWith("^^"))
							res.Add(new MarkerAA(i1, RName(i1.Name)));
					break;
			}
			// sort res by name
		    res.Sort((a, b) =>
		        a.Name.CompareTo(b.Name));
			if(_mode == 3)
				res = Combine(res);
			return res;
		}
		/// <summary>
		/// Выдать имя без ^
		/// </summary>
		internal static string RName(string x)
		{
			if (x.EndsWith("^^"))
				return x.Substring(0, x.Length - 2);
			return x;
		}

		/// <summary>
		/// Объединить _front и _back
		/// </summary>
		internal static List<MarkerAA> Combine(List<MarkerAA> _base)
		{
			var mavg = new List<MarkerAA>();
			var nmrk = 0;
			var sc = new VD3(0.0,0.0,0.0);
			string name = null;
			var mt = MarkerType.Unknown;
			var sph = new VD3(0.0,0.0,0.0);
			
			foreach (var b in _base)
			{
				if (b.Name != name)
				{
					if(name != null)
						mavg.Add(new MarkerAA(name, mt, sc * (1.0 / nmrk), sph));
					nmrk = 1;
					sc = b.Point3D;
					sph = b.PointSph;
					name = b.Name;
					mt = b.Type;
				}
				else
				{
					sc += b.Point3D;
					++nmrk;
				}
			}
			if (name != null)
				mavg.Add(new MarkerAA(name, mt, sc * (1.0 / nmrk), sph));
			Console.WriteLine("res:{0}mrk, base:{1}mrk", mavg.Count, _base.Count);
			return mavg;
		}
        /// <summary>
        /// Расширить базу
        /// </summary>
        /// <param name="_pt">точка</param>
        internal void AppendBase(VD3 _pt)
        {
            if (NFiles == 0)
                BaseCoord = _pt;
            else
            {
                // Incremental mean: after the third point k is 1/3, so the base equals
                // (p1+p2+p3)/3.
                double k = 1.0/(NFiles + 1);
                BaseCoord = BaseCoord*(1.0 - k) + _pt*k;
            }
            ++NFiles;
        }


	}
}
