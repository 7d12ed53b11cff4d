/*
 * Serializable rectangle stored as its four edges. It converts from and to
 * System.Drawing.Rectangle and can be built from a space-separated "x y w h" string.
 */
using System.Drawing;
using System.Runtime.Serialization;

namespace norlania.valsato.ispc
{
    [DataContract]
    /// <summary>
    /// Rectangle with x,y,w,h changed to Left,Top,Right,Bottom, for covenience.
    /// </summary>
    public class SPCRectangle
    {
        [DataMember]
        public int Top;
        [DataMember]
        public int Bottom;
        [DataMember]
        public int Right;
        [DataMember]
        public int Left;

        //need this for create 
        public SPCRectangle(){}

        public SPCRectangle(Rectangle r)
        {
            Left = r.Left;
            Right = r.Right;
            Top = r.Top;
            Bottom = r.Bottom;
        }
        /// <summary>
        /// Expects "x y w h" separated by spaces, so "10 20 30 40" gives Left 10, Top 20, Right 40
        /// and Bottom 60. Any parse failure, or fewer than four numbers, yields an all-zero
        /// rectangle.
        /// </summary>
        public SPCRectangle(string r)
        {
            try
            {
                string[] s = r.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                Left = int.Parse(s[0]);
                Right = Left + int.Parse(s[2]);
                Top = int.Parse(s[1]);
                Bottom = Top + int.Parse(s[3]);
            }
            catch
            {
                Left = Top = Bottom = Right = 0;
            }
        }

        public override string ToString()
        {
            return string.Format("X:{0} Y:{1} W:{2} H:{3}", Left, Top, Right - Left, Bottom - Top);          
        }

        /// <summary>
        /// Orders the edges first, so a rectangle with Right &lt; Left or Bottom &lt; Top still
        /// gives a non-negative width and height.
        /// </summary>
        public Rectangle ToRectangle()
        {
            int t = System.Math.Min(Top, Bottom);
            int b = System.Math.Max(Top, Bottom);
            int l = System.Math.Min(Left, Right);
            int r = System.Math.Max(Left, Right);
            Rectangle rt =  new Rectangle(l, t, r-l, b-t);
            return rt;
        }

        /// <summary>
        /// Grows the rectangle by one on each side and returns the edges in the order Left, Right,
        /// Top, Bottom.
        /// </summary>
        public int[] toPixels()
        {
            int[] pix = new int[4] { Left - 1, Right + 1, Top - 1, Bottom + 1 };
            return pix;
        }
    }
}
