using System;
using System.Drawing;
using norlania.lib.math;
using melvania.lib.Interfaces;
using norlania.lib.math.geom;

namespace melvania.processing.camera
{
    /// <summary>
    /// Описывает корректировку цвета через сдвиг на 2 переменных
    /// </summary>
    public class AdjustColor
    {
        double m_saturation; // уровень насыщенности

        /// <summary>
        /// The table index is R+G+B, from 0 to 765.
        /// </summary>
        double[] m_cvcontrast; // массив контраста для всех цветов сразу (0-255 --> 0-255)- в качестве параметра - сумма яркости в 3 компонентах

        FGetColor m_src; // источник: тип объекта, возвращающего цвета

        public AdjustColor(double _contrast, double _saturation)
        {
            m_saturation = _saturation;
            // Создаем таблицу преобразований для яркости контраста 

            m_cvcontrast = new double[3 * 256];
            // The input contrast is scaled down by 3 before use.
            _contrast /= 3;
            for (int i = 0; i < 3 * 256; i++)
            {
                // Maps the sum into about -1..1: a sum of 0 gives -1, 384 gives 0, 765 gives about
                // 0.992.
                double r = i / (128.0 * 3) - 1.0;
                // This is an S-curve that keeps -1, 0 and 1 fixed. For example, contrast 0.3 with
                // r = 0.5 gives 0.5*(1-0.075)/0.7, about 0.661.
                r *= (1 - r * r * _contrast) / (1 - _contrast);
                // Subtracting saturation times the mean lets Adjust add saturation times each
                // component back. The output is level + s*(component - mean), so greys stay grey.
                m_cvcontrast[i] = (r + 1) * 128.0 - i * m_saturation / 3;
            }
        }


        public Color Adjust(Color c)
        {
            int b = c.B;
            int r = c.R;
            int g = c.G;

            // расчитываем новую яркость цвета
            int _b = b + r + g;
            double mb = m_cvcontrast[_b];

            // Устанавливаем значения яркости и контраста
            b = MyMath.Round(mb + b*m_saturation);
            g = MyMath.Round(mb + g*m_saturation);
            r = MyMath.Round(mb + r*m_saturation);
          
            // Ограничиваем компоненты диапазоном 0-255
            return Color.FromArgb(Math.Max(0,Math.Min(255,r)), Math.Max(0, Math.Min(255, g)), Math.Max(0, Math.Min(255, b)));
        }

        public FGetColor SetSource(FGetColor src)
        {
            m_src = src;
            // Returns a wrapper that adjusts colors from src. Only successful samples are changed.
            return new FGetColor(ConvertColor);
        }
        private Color ConvertColor(VD3 pt, out bool ok)
        {
            Color c = m_src(pt,out ok);
            if (ok)
                c = Adjust(c);
            return c;
        }
    }
}
