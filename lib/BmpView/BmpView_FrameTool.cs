namespace BmpView
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;

	/// <summary>
	/// Инструмент видового окна
	/// </summary>
	public class FrameTool : Tool
	{
		#region Конструктор

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="pt"></param>
		/// <param name="sz"></param>
		public FrameTool(Point pt, Size sz)
		{
			m_rec = new Rectangle(pt, sz);
		}

		#endregion

		/// <summary>
		/// Вызывается, при изменении масштаба на объекте обработки
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="zoom"></param>
		public override void OnZoom(BmpViewControl obj, double zoom)
		{
			// Divides out the old zoom and applies the new one, so the frame keeps its size in
			// screen pixels rather than scaling with the picture. Example: width 100 at zoom 1
			// becomes 200 at zoom 2. Casting truncates, so repeated zooms can shrink it slowly.
			m_rec.Width = (int)(m_rec.Width / m_zoom * zoom);
			m_rec.Height = (int)(m_rec.Height / m_zoom * zoom);
			// Must come after the resize, which still needs the old value.
			m_zoom = zoom;
		}

		/// <summary>
		/// Событие вызывается, когда начинается перемещения объекта
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="me"></param>
		public override void OnDragStart(BmpViewControl obj, MouseEventArgs me)
		{
			if (m_act)
			{
				Rectangle re_ = ToScreen(obj, m_rec);

				if (!m_act) return;

				// A drag starts only when the press lands inside the frame as drawn on screen.
				if (!re_.Contains(me.X, me.Y)) return;

				m_drag = true;
				// Drag deltas are measured from here, in screen pixels.
				m_ptprev = new Point(me.X, me.Y);
			}
		}

		/// <summary>
		/// Завершает перетаскивание объекта
		/// </summary>
		/// <param name="obj"></param>
		public override void OnDragStop(BmpViewControl obj)
		{
			if (m_drag)
			{
				// Reports the move only if a drag was really in progress.
				if (OnMoveFrameTool != null)
					OnMoveFrameTool(this);
			}


			m_drag = false;	
		}

		/// <summary>
		/// Событее вызывается, при перенесении объекта над объектом обработки
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="me"></param>
		public override void OnMouseMove(BmpViewControl obj, MouseEventArgs me)
		{
			Rectangle re_ = ToScreen(obj, m_rec);

			if (re_.Contains(me.X, me.Y))
			{
				// Saves the control's cursor only once, so it is not overwritten by the frame's
				// own cursor on later moves.
				if (m_sv == null)
				{
					m_sv = obj.Cursor;	
					obj.Cursor = m_cu;
				}
			}
			else if (!m_drag)
			{
				if (m_sv != null)
				{
					obj.Cursor = m_sv;
					m_sv = null;
				}
				return;
			}
			
			if (!m_drag) return;

			int dx = me.X - m_ptprev.X;
			int dy = me.Y - m_ptprev.Y;
			m_ptprev = new Point(me.X, me.Y);
		
			// выход за пределы экрана
			if (re_.X + re_.Width + dx > obj.ClientSize.Width || re_.X + dx < 0)
			{
				dx = 0;
			}
			if (re_.Y + re_.Height + dy > obj.ClientSize.Height || re_.Y + dy < 0)
			{
				dy = 0;
			}

			if (dx == 0 && dy == 0) return;

			// Invalidating both the old and the new position clears the old outline and draws the
			// new one.
			Invalidate(obj);

			// The screen delta is scaled back to picture units. At zoom 4, a 1-pixel move rounds
			// to 0 and is lost, though m_ptprev has already moved on.
			m_rec.X += (int)System.Math.Round(dx / m_zoom);
			m_rec.Y += (int)System.Math.Round(dy / m_zoom);

			Invalidate(obj);
		}

		/// <summary>
		/// true, если нет необходимости перерисовывать объект при изменении масштаба.
		/// </summary>
		/// <returns></returns>
		public override bool bDraw()
		{
			return true;
		}

		/// <summary>
		/// Вычисляет перерисовываемые прямоугольники
		/// </summary>
		/// <param name="c"></param>
		/// <param name="rec"></param>
		public static void Invalidate(BmpViewControl c, Rectangle rec)
		{
			// The outline edge lies at X + Width, so one extra pixel is added on the side the
			// width or height points toward, which is also right for negative sizes.
			int hh = 1;
			if (rec.Height < 0) hh = -1;
			int ww = 1;
			if (rec.Width < 0) ww = -1;

			Rectangle rec_ = new Rectangle(rec.X, rec.Y, rec.Width + ww, 1);
			c.Invalidate(rec_);
			rec_ = new Rectangle(rec.X, rec.Y + rec.Height, rec.Width, 1);
			c.Invalidate(rec_);
			rec_ = new Rectangle(rec.X + rec.Width, rec.Y, 1, rec.Height + hh);
			c.Invalidate(rec_);
			rec_ = new Rectangle(rec.X, rec.Y, 1, rec.Height + hh);
			c.Invalidate(rec_);
			// Centre of the frame, where Draw puts the white cross whose arms reach 5 pixels each
			// way.
			int t = rec.Left + (rec.Right - rec.Left) / 2;
			int b = rec.Top + (rec.Bottom - rec.Top) / 2;
			// Rectangle takes a width and height here, so passing t + 5 and b + 1 makes an area
			// larger than the cross itself.
			rec_ = new Rectangle(t - 5, b - 1, t + 5, b + 1);
			c.Invalidate(rec_);
			rec_ = new Rectangle(t - 1, b - 5, t + 1, b + 5);
			c.Invalidate(rec_);
		}

		/// <summary>
		/// Перерисовка объекта
		/// </summary>
		/// <param name="c"></param>
		public override void Invalidate(BmpViewControl c)
		{
			Invalidate(c, ToScreen(c, m_rec));
		}

		/// <summary>
		/// Рисование объектом на поверхности
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="gr"></param>
		public override void Draw(BmpViewControl obj, Graphics gr)
		{
			// The default colour is white at alpha 200, so the outline is partly see-through.
			Pen p = new Pen(m_c, 1);
			Rectangle rec_ = ToScreen(obj, m_rec);
			gr.DrawRectangle(p, rec_);
			int t = rec_.Left + (rec_.Right - rec_.Left) / 2;
			int b = rec_.Top + (rec_.Bottom - rec_.Top) / 2;
			p = new Pen(Color.White, 1);
			gr.DrawLine(p, new Point(t - 5, b), new Point(t + 5, b));
			gr.DrawLine(p, new Point(t, b - 5), new Point(t, b + 5));
		}

		/// <summary>
		/// Делает объект активным/неактивным
		/// </summary>
		/// <param name="c"></param>
		/// <param name="v"></param>
		public override void SetActive(BmpViewControl c, bool v)
		{
			// Turning the tool off puts back the cursor it saved.
			if (v == false)
			{
				if (m_sv != null)
					c.Cursor = m_sv;

			}
			else
			{
				// Saves the current cursor so the tool can put it back later.
				m_sv = c.Cursor;
			}

			m_act = v;
		}

		/// <summary>
		/// Масштаб видового окна
		/// </summary>
		public double Zoom 
		{ 
			get { 
				return m_zoom; 
			} 
		}

		/// <summary>
		/// Прямоугольник видового окна
		/// </summary>
		public Rectangle Rectangle
		{
			get { 
				return m_rec; 
			} 
			set {
				m_rec = value; 
			} 
		}

	/// <summary>
	/// Фрейм видового окна
	/// </summary>
	private Rectangle	m_rec;

	/// <summary>
	/// Событие, вызываемое при перемещении объекта
	/// </summary>
	public MoveFrameToolHandler	OnMoveFrameTool;
	
	/// <summary>
	/// Цвет объекта
	/// </summary>
	private Color			m_c = Color.FromArgb(200, Color.White);
	/// <summary>
	/// Сохранённый курсор
	/// </summary>
	private Cursor			m_sv  = null;
	/// <summary>
	/// Курсор, с которым происходит работа объекта
	/// </summary>
	private Cursor			m_cu = Cursors.NoMove2D;
	/// <summary>
	/// Предыдущая позиция объекта
	/// </summary>
	private	Point			m_ptprev;

	}
}
