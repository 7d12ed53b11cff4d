/*
 * Stacks named layers, each with a value-to-color converter and a rank, into one image of a fixed
 * size. The layer list is kept sorted by ascending rank, so drawing and point sampling visit low
 * ranks first and later layers blend over earlier ones. Ranks below 1 are left out of the full
 * image and the point color, while GetLayerBitmap draws a single named layer whatever its rank.
 * Each layer is drawn by DrawInBitmap, which maps view pixels to grid cells with zoom and a
 * vertical flip and alpha-blends the converted color.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;
using melvania.lib.RSParm;
using melvania.lib.Winc;


namespace melvania.lib.Layers
{
	public class RGBComposite : IRGB, IComparer
	{
		
		public static int DefaultMaxAmpl=20000;

		private int m_nx;
		private int m_ny;

		/// <summary>
		/// Reads display settings from the preferences section ME_&lt;name&gt;_Values, with keys
		/// prefixed ME_. If the section cannot be obtained, it falls back to range
		/// 0..DefaultMaxAmpl, black to white and non-periodic, and leaves the other fields as the
		/// constructor made them.
		/// </summary>
		public static MEDTParams GetMEDTPars(string name)
		{
			MEDTParams par=new MEDTParams();
			string section="ME_"+name+"_Values";
			melvania.lib.RSParm.IParams params1=null;
			try 
            {
				if(Preferences.Prefs!=null)
					params1=((VParams)Preferences.Prefs).GetSection(section);
            } 
            catch(Exception) 
            {
            }
			if(params1!=null) { 
				string p="ME_";
				par.MaxValue=params1.GetInt(p+"MaxValue");
				par.MinValue=params1.GetInt(p+"MinValue");
				par.DistStep=params1.GetDouble(p+"Step");
				par.saturate=params1.GetBool(p+"Saturate");
				par.period=params1.GetBool(p+"Periodic");
				par.MinColor=Color.FromArgb(params1.GetInt(p+"MinColor"));
				par.MaxColor=Color.FromArgb(params1.GetInt(p+"MaxColor"));
			} 
			else 
			{
				par.MaxValue=DefaultMaxAmpl;
				par.MinValue=0;
				par.MaxColor=Color.White;
				par.MinColor=Color.Black;
				par.period=false;
			}

			return par;
		}
		/// <summary>
		/// Renders one grid alone: it wraps the grid in a numeric layer at rank 1, inside a
		/// composite of the grid's size, and draws it with its preference colors.
		/// </summary>
		public static Bitmap MakeBitmap(Mem bed, string Name)
		{
			LayerA p1=new LayerA(bed,Name);
			RGBComposite bmp=new RGBComposite(bed.NX,bed.NY);
			MEDTParams par=GetMEDTPars(Name);
			bmp.AddILayer(p1,par.GetColorConvertor(),1);
			return bmp.GetLayerBitmap(Name);
		}

		private class LCV
		{
			public ILayer Layer;
			public IVal2Color Color;
			public int Rank;
			
			public LCV(ILayer layer, IVal2Color color, int rank) 
			{
				this.Layer=layer;
				this.Color=color;
				this.Rank=rank;
			}
		}
		/// <summary>
		/// Kept sorted by rank through the IComparer below, so lookups by name return the first
		/// match in that order.
		/// </summary>
		private ArrayList m_layers=new ArrayList();
		
		
		public RGBComposite(int nx, int ny) 
		{
			this.m_nx=nx;
			this.m_ny=ny;
		}

		/// <summary>
		/// Draws onto a ControlDark background at zoom 1. If no layer has that name, the background
		/// alone is returned.
		/// </summary>
		public Bitmap GetLayerBitmap(string name)
		{
			Rectangle rec_dest=new Rectangle(0,0,this.NX,this.NY);
			PixelFormat frmt=PixelFormat.Format24bppRgb;
			Bitmap bmpLayer =new Bitmap(rec_dest.Width,rec_dest.Height,frmt);
			Graphics g=Graphics.FromImage(bmpLayer);
			Brush b=new SolidBrush(SystemColors.ControlDark);
			g.FillRectangle(b,rec_dest);
			b.Dispose();
			g.Dispose();
			foreach(LCV p in this.m_layers) 
			{
				if(p.Layer.Name!=name) continue;
				DrawInBitmap(bmpLayer,p.Layer.Array,p.Layer.BitMask,p.Color,rec_dest,1.0);
				break;
			}
			return bmpLayer;
		}

		public void AddILayer(ILayer l, IVal2Color c, int r)
		{
			m_layers.Add(new LCV(l,c,r));
			m_layers.Sort(this);
		}
		public ILayer GetILayer(string name)
		{
			foreach(LCV p in this.m_layers) 
			{
				if(p.Layer.Name==name)
					return p.Layer;
			}
			return null;
		}

		public IVal2Color GetColorConvertor(string name)
		{
			foreach(LCV p in this.m_layers) 
			{
				if(p.Layer.Name==name)
					return p.Color;
			}
			return null;
		}

		public int GetRank(string name)
		{
			foreach(LCV p in this.m_layers) 
			{
				if(p.Layer.Name==name)
					return p.Rank;
			}
			return -1;
		}

		public void SetColorConvertor(string name, IVal2Color v)
		{
			foreach(LCV p in this.m_layers) 
			{
				if(p.Layer.Name==name) 
				{
					// Image layers keep their converter, but the search still stops at the first
					// name match.
					if(!(p.Layer is LayerImg))
					p.Color=v;
					return;
				}
			}
		}

		public void SetRank(string name, int v)
		{
			foreach(LCV p in this.m_layers) 
			{
				if(p.Layer.Name==name) 
				{
					p.Rank=v;
					this.m_layers.Sort(this);
					return;
				}
			}
		}


		public string[] Masks
		{
			get
			{
				ArrayList l=new ArrayList();
				foreach(LCV p in this.m_layers) 
				{
					if(p.Layer is LayerBool) 
					{
						l.Add(p.Layer.Name);
					}
				}
				return (string[])l.ToArray(typeof(string));
			}
		}
		public string[] BackGrounds
		{
			get
			{
				ArrayList l=new ArrayList();
				foreach(LCV p in this.m_layers) 
				{
					if(p.Layer is LayerA) 
					{
						l.Add(p.Layer.Name);
					}
				}
				return (string[])l.ToArray(typeof(string));
			}
		}

		public int NX
		{
			get
			{
				return this.m_nx;
			}
		}

		public int NY
		{
			get
			{
				return this.m_ny;
			}
		}


		Bitmap 
			IRGB.GetImage()
		{
			Rectangle region=new Rectangle(0,0,this.NX,this.NY);
			return ((IRGB)this).GetImage(region,1.0);
		}
		Color 
			IRGB.GetColor(int x, int y) 
		{
			Byte R=0;
			Byte G=0;
			Byte B=0;
			foreach(LCV p in this.m_layers) 
			{
				if(p.Rank < 1) continue;
				Mem rb=p.Layer.Array;
				// Layers without a numeric array, such as masks, add nothing to the point color,
				// and neither do cells with value 0.
				if(rb==null) continue;
				IVal2Color v2c=p.Color;
				double val=rb.GetDouble(x,y);
				if(val==0)continue;
				Color col=v2c.Val2Col(val);

				// Premultiplies by alpha and keeps (255-A)/255 of the total so far: red 255 at
				// alpha 128 over R 100 gives 128 + 100*127/255, which truncates to 177.
				double pp=col.A;
				double q=(255-pp)/255;
				Byte r=(Byte)(col.R*pp/255);
				Byte g=(Byte)(col.G*pp/255);
				Byte b=(Byte)(col.B*pp/255);
				B=(Byte)(b+B*q);
				G=(Byte)(g+G*q);
				R=(Byte)(r+R*q);
				continue;
			}
			return Color.FromArgb(R,G,B);
		}
		Bitmap 
			IRGB.GetImage(Rectangle rec_dst,double zoom)
		{
			PixelFormat frmt=PixelFormat.Format32bppArgb;
			Bitmap bmpLayer =new Bitmap(rec_dst.Width,rec_dst.Height,frmt);
			Graphics g=Graphics.FromImage(bmpLayer);
			Brush b=new SolidBrush(SystemColors.ControlDark);
			Rectangle p=new Rectangle(0,0,rec_dst.Width,rec_dst.Height);
			g.FillRectangle(b,p);
			b.Dispose();
			g.Dispose();
			// Iterates a shallow copy, so re-sorting or adding layers meanwhile does not
			// invalidate the ArrayList enumerator.
			foreach(LCV lcv in (ArrayList)this.m_layers.Clone()) 
			{
				if(lcv.Rank<1) continue;
				DrawInBitmap(bmpLayer,lcv.Layer.Array,lcv.Layer.BitMask,lcv.Color,rec_dst,zoom);
			}
			return bmpLayer;
		}

		/// <summary>
		/// Blends one layer into bm in place; bm is locked as 32bpp for reading and writing (another
		/// format is converted both ways), must be at least rec_dst in size, and either rb or rbb
		/// must be non-null.
		/// </summary>
		public static unsafe Bitmap 
			DrawInBitmap(Bitmap bm, Mem rb, BitMask rbb, IVal2Color v2c, Rectangle rec_dst,double zoom)
		{
			// The grid size comes from the array when there is one, and otherwise from the mask.
			int tmpX,nx=(rb!=null) ? rb.NX : rbb.NX;
			int tmpY,ny=(rb!=null) ? rb.NY : rbb.NY;
			int wdst=rec_dst.Width;
			int hdst=rec_dst.Height;
			int x0=rec_dst.X;
			int y0=rec_dst.Y;
			double myZoom=1;
			bool isUpscale=true;
			// Both branches end up dividing view coordinates by zoom, while zoom 1 maps them
			// unchanged.
			if(zoom>1) myZoom=zoom; 
			else if(zoom<1) 
			{ 
				myZoom=1/zoom;
				isUpscale=false;
			}

			int width=rec_dst.Width;
			int height=rec_dst.Height;
			PixelFormat frmt=PixelFormat.Format32bppArgb;
			BitmapData bmData=bm.LockBits(new Rectangle(0,0,width,height),ImageLockMode.ReadWrite,frmt);
			int stride=bmData.Stride;
			System.IntPtr Scan0=bmData.Scan0;
			byte *p = (byte *) (void *)Scan0;
			int *ptInRow,ptYRow;
			for(int iy=0;iy<hdst;iy++)
			{
				ptYRow=(int*)((byte*)p+iy*stride);
				// Rows are flipped so that grid row 0 is drawn at the bottom: with ny 100 and zoom
				// 2 at y0 0, view row 10 reads grid row 100-5-1=94.
				if(!isUpscale)
					tmpY=ny-(int)((y0+iy)/zoom)-1;
				else
					if(myZoom==1)
					tmpY=ny-(y0+iy)-1;
				else
					tmpY=ny-(int)((y0+iy)/myZoom)-1;
				for(int ix=0;ix<wdst;ix++,ptYRow++)
				{
					if(!isUpscale)
						tmpX=(int)((x0+ix)/zoom);
					else if(myZoom==1)
						tmpX=(int)(x0+ix);
					else
						tmpX=(int)((x0+ix)/myZoom);
					// Cells outside the grid and false mask bits leave the background pixel
					// untouched, while a true bit is colored as value 1.
					if(tmpX>=0 && tmpY>=0 && tmpX<nx && tmpY<ny)
					{
						Color c;
						double v;
						if(rb!=null)
							v=rb.GetDouble(tmpX, tmpY);
						else
						{
							if(!rbb[tmpX, tmpY])
								continue;
							v=1d;
						}
						c=v2c.Val2Col(v);
						double pc= c.A;
						double f = (255-pc)/255;
						Byte b=(Byte)(c.B*pc/255);
						Byte g=(Byte)(c.G*pc/255);
						Byte r=(Byte)(c.R*pc/255);
						// Pixel bytes lie in memory as B, G, R, A. Each color channel is blended
						// as in GetColor, and alpha is forced to opaque.
						Byte *px=(Byte *)ptYRow;
						*px=(Byte)(b+(*px)*f); px++;
						*px=(Byte)(g+(*px)*f); px++;
						*px=(Byte)(r+(*px)*f); px++;
						*px=Byte.MaxValue;

						continue;
					}
				}
			}
			bm.UnlockBits(bmData);
			return bm;
		}
		/// <summary>
		/// Orders by ascending rank and treats equal ranks as equal. ArrayList.Sort is not stable,
		/// so the relative order of equal ranks may change on each sort.
		/// </summary>
		int IComparer.Compare(object o1, object o2)
		{
			LCV lcv1=(LCV)o1;
			LCV lcv2=(LCV)o2;
			if(lcv1.Rank > lcv2.Rank)
			{
				return 1;
			} 
			else if(lcv1.Rank < lcv2.Rank)
			{
				return -1;
			} 
			else 
			{
				return 0;
			}
		}
	}
}
