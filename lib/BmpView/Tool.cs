using System.Windows.Forms;
using System.Drawing;

namespace BmpView
{
	/// <summary>
	/// Абстрактный класс инструментов, объекты которых рисуются на BmpViewControl
	/// </summary>
	public abstract class Tool
	{					
		/// <summary>
		/// Режим перетаскивания инструмента с помощью мышки
		/// </summary>
		protected bool m_drag;
		/// <summary>
		/// Активность объекта
		/// </summary>
		protected bool m_act;

		#region Методы

		/// <summary>
		/// Преобразование координаты x на экране BmpViewControl в глоабальную координату
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="v"></param>
		/// <returns></returns>
		public int XToGlobal(BmpViewControl obj, int v)
		{
			// AutoScrollPosition is zero or negative while scrolled, so subtracting it adds the
			// scrolled distance back.
			v -= obj.AutoScrollPosition.X;
			// Inverse of XToScreen, which places a pixel's centre at (v + 0.5) * zoom. Example:
			// zoom 2, screen 5 gives Round(2.5 - 0.5) = 2.
			int f = (int)System.Math.Round(v / m_zoom - 0.5);
			return f;
		}

		/// <summary>
		/// Преобразование координаты y на экране BmpViewControl в глоабальную координату
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="v"></param>
		/// <returns></returns>
		public int YToGlobal(BmpViewControl obj, int v)
		{
			// Same scroll correction as XToGlobal, for the vertical axis.
			v -= obj.AutoScrollPosition.Y;
			// Inverse of YToScreen; with zoom 1 screen 3 gives Round(3 - 0.5) = Round(2.5) = 2
			// under banker's rounding.
			int f = (int)System.Math.Round(v / m_zoom - 0.5);
			return f;
		}

		/// <summary>
		/// Преобразование глобальной координаты x в координату на экране
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="v"></param>
		/// <returns></returns>
		public int XToScreen(BmpViewControl obj, double v)
		{
			// The half-pixel offset puts the point on the centre of the zoomed pixel. Example:
			// zoom 4, v 2 gives Round(10) = 10.
			int v1 = (int)System.Math.Round((v + 0.5) * m_zoom);
			v1 += obj.AutoScrollPosition.X;
			return v1;
		}

		/// <summary>
		/// Преобразование глобальной координаты y в координату на экране
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="v"></param>
		/// <returns></returns>
		public int YToScreen(BmpViewControl obj, double v)
		{
			// Same centre mapping as XToScreen. Example: zoom 3, v 1 gives Round(4.5) = 4, since
			// Math.Round rounds halves to even.
			int f = (int)System.Math.Round((v + 0.5) * m_zoom);
			f = f + obj.AutoScrollPosition.Y;
			return f;
		}

		/// <summary>
		/// Преобразование прямоугольника на экране в глобальный прямоугольник
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="re"></param>
		/// <returns></returns>
		public Rectangle ToGlobal(BmpViewControl obj, Rectangle re)
		{
			// Only the corner gets the scroll and half-pixel shift; width and height are plain
			// scale factors.
			re.Location = this.ToGlobal(obj, re.Location);
			// Rounded separately from the corner, so a round trip through ToScreen and back can be
			// one pixel off in size.
			re.Width = (int)System.Math.Round(re.Width / m_zoom);
			re.Height = (int)System.Math.Round(re.Height / m_zoom);
			return re;
		}

		/// <summary>
		/// Преобразование глобального прямоугольника в прямоугольник на экране
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="re"></param>
		/// <returns></returns>
		public Rectangle ToScreen(BmpViewControl obj, Rectangle re)
		{
			re.Location = this.ToScreen(obj, re.Location);
			// Example: width 10 at zoom 1.5 becomes 15 screen pixels.
			re.Width = (int)System.Math.Round(re.Width * m_zoom);
			re.Height = (int)System.Math.Round(re.Height * m_zoom);
			return re;
		}

		/// <summary>
		/// Преобразование глобальной позиции в позицию на экране
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="pt"></param>
		/// <returns></returns>
		public Point ToScreen(BmpViewControl obj, Point pt)
		{
			pt.X = XToScreen(obj, pt.X);
			pt.Y = YToScreen(obj, pt.Y);
			return pt;
		}

		/// <summary>
		/// Перобразование позиции на экране в глобальную позицию
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="pt"></param>
		/// <returns></returns>
		public Point ToGlobal(BmpViewControl obj, Point pt)
		{
			pt.X = XToGlobal(obj, pt.X);
			pt.Y = YToGlobal(obj, pt.Y);
			return pt;
		}

		#endregion

		#region Абстрактные методы

		/// <summary>
		/// Событие вызывается, когда объект находится над объектом обработки
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="me"></param>
		abstract public void OnMouseMove(BmpViewControl obj, MouseEventArgs me);

		/// <summary>
		/// Пытается переносить объект, если мышка находится над объектом
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="me"></param>
		abstract public void OnDragStart(BmpViewControl obj, MouseEventArgs me);

		/// <summary>
		/// Перетаскивание объекта закончено
		/// </summary>
		/// <param name="obj"></param>
		abstract public void OnDragStop(BmpViewControl obj);

		/// <summary>
		/// Событие вызывается, когда на объекте обработки изменяется масштаб
		/// </summary>
		/// <remarks>Необходимо перевычислить координаты объекта</remarks>
		/// <param name="obj"></param>
		/// <param name="zoom"></param>
		abstract public void OnZoom(BmpViewControl obj, double zoom);

		/// <summary>
		/// Перерисовка объекта
		/// </summary>
		/// <param name="obj"></param>
		abstract public void Invalidate(BmpViewControl obj);

		/// <summary>
		/// Устанавливает активность объекта
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="v"></param>
		abstract public void SetActive(BmpViewControl obj, bool v);
		#endregion

		#region Виртуальные методы

		/// <summary>
		/// Перетаскивание осуществлено в другом объекте
		/// </summary>
		/// <param name="obj"></param>
		virtual public void DragEnd(BmpViewControl obj){}

		/// <summary>
		/// Рисование объектом на поверхности g через трансформацию объекта obj
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="g"></param>
		virtual public void Draw(BmpViewControl obj, Graphics g){}

		/// <summary>
		/// <c>true</c>, если нет необходимости перерисовывать объект при изменении масштаба.
		/// </summary>
		/// <returns></returns>
		virtual public bool bDraw()
		{ return false; }

		#endregion

		/// <summary>
		/// Current zoom used by every conversion; derived tools keep it in step in OnZoom. Starts
		/// at 1, a one-to-one mapping.
		/// </summary>
		protected double m_zoom = 1;
	}
}
