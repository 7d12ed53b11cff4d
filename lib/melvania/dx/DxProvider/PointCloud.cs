/*
 * Draws a cloud of points supplied by an IVertexEnumerator through Direct3D, either as points or,
 * in the LinePointCloud subclass, as a line strip. Render builds the vertex buffers lazily in one
 * pass over the enumerator, colouring each point by a fixed colour, by its own RGB or by its
 * attribute A scaled into the foreground colour, and caches the bounding box as it goes. Setting
 * the colour, MinA, MaxA or the enumerator disposes the buffers, so the next Render rebuilds them.
 * Drawing goes through an embedded shader effect when the device supports it, and through DoRender
 * directly otherwise. PickPoint and GetBounds scan the same enumerator, and OnDelete releases the
 * effect, the buffers and the enumerator.
 */
using System.Reflection;
using System.Drawing;
using System;
using System.Collections;
using norlania.lib.math.geom;
using melvania.lib.Gen;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using melvania.DxExport;
using melvania.dx.DxControl;

namespace melvania.dx.DxProvider
{
	
	/**
	 * Description of PointCloud.
	 */
	public class PointCloud : DXObject, IPointCloud
	{
	    /// <summary>
	    /// Colour for points without attributes; it also caps each channel when colours are scaled
	    /// from the attribute A.
	    /// </summary>
	    private Color m_fgColor = Color.FromArgb(255, 200, 200, 130);
		/// <summary>
		/// List of VertexBuffer chunks. Null means the buffers must be rebuilt on the next Render.
		/// </summary>
		private ArrayList m_DxVertexBuf = null;
		private IVertexEnumerator m_VertexEnum = null;
		/// <summary>
		/// Becomes false once the effect fails to load or the device lacks vertex shader 1.1, so
		/// loading is not retried.
		/// </summary>
		private bool m_EffectsSupported = true;
		private Effect m_Effect = null;
		private PrimitiveType m_mode = PrimitiveType.PointList;
		private float m_Contrast = 1.0f;
		/// <summary>
		/// Bounding-box cache, valid only while m_BoundsInited is true; both Render and GetBounds
		/// fill it.
		/// </summary>
		private VD3 m_Min, m_Max;
		private bool m_BoundsInited = false;
		private float m_Brightness;

	    public PointCloud()
	    {
		}

		/// <summary>
		/// Finds the cloud point that lies nearest the camera among those close to the ray through
		/// pixel (x, y). It returns false with a zero vector when no point qualifies.
		/// </summary>
		public override bool PickPoint(S3DirectX s3dDevice, int x, int y, Matrix wm, out Vector3 best_pt)
		{
			bool    rc = false;
			float   d, distToRay, distToCameraEyeRay;
			float   minDistToRay = float.MaxValue;
			best_pt = new Vector3();
			Vector3 vDir, vEye;
			s3dDevice.DirAndOrig(out vDir, out vEye, x, y);
			Vector3 vDir1, vEye1;
			s3dDevice.DirAndOrig(out vDir1, out vEye1, x + 1, y);
			Vector3 linedir;
			// The pick tolerance comes from the rays through two neighbouring pixels. It is the
			// length of the cross product of their directions, or the distance between their
			// origins when the directions are parallel. It has a floor of 0.0001 and is then
			// doubled.
			linedir = Vector3.Cross(vDir, vDir1);
			distToRay = linedir.Length();
			if (distToRay < 0.000001f) {
				Vector3 v = (vEye - vEye1);
				distToRay = v.Length();
			}
			if (distToRay < 0.000001f)
				distToRay = 0.0001f;
			distToRay *= 2;
			// The ray is converted through wm so it can be compared with the raw point
			// coordinates; the chosen point goes back through wm at the end.
			s3dDevice.DirAndOrig2local(ref vDir,ref vEye,wm);
			IVertexEnumerator enumerator = VertexEnum;
			bool bHasA = VertexEnum.HasA;
			
				enumerator.Reset();
				while (enumerator.MoveNext())
				{
				
					FPoint p;
					if (bHasA)
						p = ((FPointA)enumerator.Current).Point;
					else
						p = (FPoint)enumerator.Current;
					
					// Points are taken relative to the ray origin. Points at the origin itself, or
					// behind it (negative dot product with vDir), are skipped.
					Vector3 pp = new Vector3(p.X, p.Y, p.Z) - vEye;
					distToCameraEyeRay = pp.Length();
					if (distToCameraEyeRay > 1e-20) {
						Vector3 cross = Vector3.Cross(vDir, pp);
						// d is the sine of the angle between the ray and the point, scaled by the
						// length of vDir. It is compared with the angular tolerance found above.
						d = cross.Length() / distToCameraEyeRay;
						if (d < distToRay && Vector3.Dot(vDir, pp) > 0) {
							// The score is the eye distance plus twice the deviation, so nearer
							// points win. For example, a point at distance 10 with d = 0.001
							// scores 10.002 and beats a point at 10.5 with d = 0.
							distToCameraEyeRay += 2*d;
							if (distToCameraEyeRay < minDistToRay) {
					            best_pt = pp;
					            minDistToRay = distToCameraEyeRay;
					            rc = true;
					        }
				        }
					}
		        }
			if (rc) // Отыскалась ближайшая точка
			{
				// best_pt was kept relative to vEye, so vEye is added back before the result is
				// mapped through wm.
				best_pt = Vector3.TransformCoordinate(best_pt + vEye, wm);
			}
		    return rc;
        }
	    #region implemented abstract methods
	    /// <summary>
	    /// Цвет объекта
	    /// </summary>
	    public override Color DXColor {
	        get {
	            return m_fgColor;
	        }
	        // The buffers bake colours into their vertices, so they are disposed and nulled here
	        // to force a rebuild with the new colour.
	        set {
	            m_fgColor = value;
	            DisposeVertexBuffers();
	            //Изменили цвет - сбросились буфера
	            m_DxVertexBuf = null;
	        }
	    }

	    public override Color MaterialColor {
	        get { return DXColor; }
	        set { DXColor = value; }
	    }

	    public override int MinA {
	        get { return base.MinA; }
	        // Attribute scaling in Render depends on MinA and MaxA, so changing either also drops
	        // the buffers. Render itself assigns them before it creates the new list, when there
	        // is nothing to dispose.
	        set {
	            base.MinA = value;
	            DisposeVertexBuffers();
	            //Изменили 
	            m_DxVertexBuf = null;
	        }
	    }

	    public override int MaxA {
	        get { return base.MaxA; }
	        set {
	            base.MaxA = value;
	            DisposeVertexBuffers();
	            //Изменили 
	            m_DxVertexBuf = null;
	        }
	    }

	    /// <summary>
	    /// Only disposes the buffers; the callers set the list to null themselves.
	    /// </summary>
	    private void DisposeVertexBuffers()
	    {
	        if (m_DxVertexBuf != null)
	            foreach (VertexBuffer buf in m_DxVertexBuf)
	                buf.Dispose();
	    }

	    /// <summary>
	    /// Leaves min = int.MaxValue and max = int.MinValue when there is no enumerator, no
	    /// attributes or no points. The scan leaves the enumerator at its end.
	    /// </summary>
	    public override void GetMinMaxA(out int min, out int max)
	    {
	        min = int.MaxValue;
	        max = int.MinValue;
	        if (m_VertexEnum == null)
	            return;
	        bool bHasA = m_VertexEnum.HasA;
	        if (!bHasA)
	            return;
	        m_VertexEnum.Reset();
	        while (m_VertexEnum.MoveNext())
	        {
	            FPointA p = (FPointA)m_VertexEnum.Current;
	            if (min > p.A)
	                min = p.A;
	            if (max < p.A)
	                max = p.A;
	        }
	    }

	    /// <summary>
	    /// Перечислитель точек
	    /// </summary>
	    public IVertexEnumerator VertexEnum {
	        get {
	            return m_VertexEnum;
	        }
	        // A new point source invalidates both the cached bounds and the vertex buffers.
	        set {
		        m_VertexEnum = value;
		        m_BoundsInited = false;
		        if (m_DxVertexBuf != null)
		        {
					foreach (VertexBuffer buf in m_DxVertexBuf)
			        {
			            buf.Dispose();
			        }
		        }
	            //Изменили скорее всего
		        m_DxVertexBuf = null;
	        }
	    }

		/// <summary>
		/// Тип отрисовки облака
		/// </summary>
	    public PrimitiveType Mode
		{
			// Mode is read only at draw time in DoRender, so changing it does not rebuild the
			// buffers.
			get { return m_mode; }
			set { m_mode = value; }
		}
	    #endregion

		/// <summary>
		/// Поиск пересечения линии и сферы
		/// </summary>
		/// <param name="P">луч</param>
		/// <param name="D">направление луча</param>
		/// <param name="C">центр сферы</param>
		/// <param name="R">радиус</param>
	    private float RaySphereIntersection(Vector3 P, Vector3 D, Vector3 C, float R)
	    {
	        Vector3 v = P-C;
	        float B = Vector3.Dot(D, v);
	        float C2 = Vector3.Dot(D, D);
	        // Solves |P + tD - C|² = R² in half-b form: with v = P - C, the roots are t = (-B ±
	        // √(B² - |D|²(|v|² - R²))) / |D|². A negative discriminant means the line misses the
	        // sphere, and -1 is returned.
	        float sqrt = B*B - C2*(Vector3.Dot(v, v) - R*R);
	        if(sqrt < 0) 
	            return -1;
	        sqrt = (float)Math.Sqrt(sqrt);
	        float t1 = (-B + sqrt)/C2;
	        float t2 = (-B - sqrt)/C2;
	        // Returns the farther root, in units of D. For P = (0,0,-10), D = (0,0,1), C = origin
	        // and R = 2, the roots are 8 and 12, and 12 is returned.
	        return (float)Math.Max(t1, t2);
	    }
		/// <summary>
		/// Creates a write-only buffer for i vertices in system memory and retries in the managed
		/// pool if that throws. It appends the buffer to m_DxVertexBuf, so the list must already
		/// exist.
		/// </summary>
		private VertexBuffer addvb(S3DirectX d3dDevice, int i)
		{
			VertexBuffer buf;
			try
			{
				buf = new VertexBuffer(typeof(CustomVertex.PositionColored), i, d3dDevice.Renderer, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.SystemMemory);
			}
			catch (Exception exc)
			{
				LogWin.TraceError(exc);
				buf = new VertexBuffer(typeof(CustomVertex.PositionColored), i, d3dDevice.Renderer, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
			}
			m_DxVertexBuf.Add(buf);
			return buf;
		}

		/// <summary>
		/// Осуществляет вывод функции
		/// </summary>
		/// <param name="d3dDevice"></param>
		public override void Render(S3DirectX d3dDevice)
		{
	    	
			if (m_VertexEnum == null)
				return;
            
			// The finally block runs the enumerator to its end whether or not the build succeeds
			// or runs at all.
			try
			{
		        // The enumerator is scanned only when no buffers are cached; otherwise the cached
		        // buffers are drawn as they are.
		        if (m_DxVertexBuf == null)
		        {
		            VD3 fmin = new VD3(float.MaxValue, float.MaxValue, float.MaxValue);
		            VD3 fmax = new VD3(float.MinValue, float.MinValue, float.MinValue);
		            
		            int clr = m_fgColor.ToArgb();
		            
		            bool bHasA = m_VertexEnum.HasA;
		            
		            // These are per-channel factors: channel = factor × (A - MinA), capped at the
		            // foreground channel. With R = 200, MinA = 0 and MaxA = 100, the factor is 2,
		            // so A = 50 gives red 100.
		            float fColorX = (float)m_fgColor.R;
		            float fColorY = (float)m_fgColor.G;
		            float fColorZ = (float)m_fgColor.B;
		            bool  bHasRGB = m_VertexEnum.HasRGB;
		            bool  bHasExtRGB = false;
		            
		            if (bHasA)
		            {
		                bHasExtRGB = true;
		                if (MinA != MaxA)
		                {
		                    fColorX /= (float)(MaxA - MinA);
		                    fColorY /= (float)(MaxA - MinA);
		                    fColorZ /= (float)(MaxA - MinA);
		                    bHasExtRGB = true;
		                }
		                else
		                {
		                    // When MinA equals MaxA, the attribute range is found by an extra
		                    // scan. fTmpMax starts at 0, so the upper end is never below 0.
		                    float fTmpMax = 0;
		                    float fTmpMin = float.MaxValue;
		                    m_VertexEnum.Reset();
		                    while (m_VertexEnum.MoveNext())
		                    {
		                        FPointA v1 = (FPointA)m_VertexEnum.Current;
		                        if (v1.A > fTmpMax)
		                            fTmpMax = v1.A;
		                        if (v1.A < fTmpMin)
		                            fTmpMin = v1.A;
		                    }
		                    if (bHasExtRGB)
		                    {
		                        // The truncated extremes are stored as MinA and MaxA, so later
		                        // rebuilds skip this scan. For A values from 10 to 60 with R =
		                        // 200, the span is 50 and the factor is 4, so A = 35 gives red
		                        // 100.
		                        MaxA = (int)fTmpMax;
		                        MinA = (int)fTmpMin;
		                        fTmpMax -= fTmpMin;
		                    }
		                    // A zero span leaves the factors equal to the full colour channels,
		                    // avoiding a division by zero.
		                    if (fTmpMax != 0)
		                    {
		                        fColorX /= fTmpMax;
		                        fColorY /= fTmpMax;
		                        fColorZ /= fTmpMax;
		                    }
		                }
		            }
		            
		            m_DxVertexBuf = new ArrayList();
		            m_VertexEnum.Reset();
		            // GetBounds locks the same object, so it never iterates the enumerator while
		            // the buffers are being filled.
		            lock (this)
		            {
		            	// The staging array holds 64000 vertices. 150000 points end up in buffers
		            	// of 64000, 64000 and 22000.
		            	const int BufSize = 64000-1;
		            	
		            {
		            	CustomVertex.PositionColored[] vv = new CustomVertex.PositionColored[BufSize+1];
		            	int ii = 0;
							//add through other buffers
							while (m_VertexEnum.MoveNext())
							{
								// Once 64000 vertices are staged, they are flushed into a new
								// buffer before the current point is written at index 0.
								if (ii > BufSize)
								{
									VertexBuffer sVertexBuf = addvb(d3dDevice, ii);
									// Lock(0, 0) locks the whole buffer and returns it as a vertex
									// array, which is filled from the staging array.
									CustomVertex.PositionColored[] svv = (CustomVertex.PositionColored[])sVertexBuf.Lock(0, 0);
									for (int pp = 0; pp < ii; pp++)
									{
										svv[pp] = vv[pp];
									}
									sVertexBuf.Unlock();
									ii = 0;
								}
								
					                FPoint fp;
					                
					                if (bHasA)		// Точка с атрибутами
					                {
					                    FPointA p = (FPointA)m_VertexEnum.Current;
					                    fp = p.Point;
					                    
					                    vv[ii].X = p.X;
					                    vv[ii].Y = p.Y;
					                    vv[ii].Z = p.Z;
					                    // Per-point RGB takes precedence over attribute scaling.
					                    // Color.FromArgb with three arguments makes the colour
					                    // opaque and throws for components outside 0 to 255.
					                    if (bHasRGB)
					                    {
					                        short X = p.R;
					                        short Y = p.G;
					                        short Z = p.B;
					                        vv[ii].Color = Color.FromArgb(X, Y, Z).ToArgb();
					                    }
					                    else if (bHasExtRGB)
					                    {
					                        // Attributes below MinA clamp to black. Above MaxA the
					                        // product exceeds the channel, so the channel is
					                        // capped at the foreground colour.
					                        float fval = p.A - MinA;
					                        if (fval < 0)
					                            fval = 0;
					                        int x = (int)(fColorX * fval);
					                        int y = (int)(fColorY * fval);
					                        int z = (int)(fColorZ * fval);
					                        short xs = (x > m_fgColor.R ? (short)m_fgColor.R : (short)x);
					                        short ys = (y > m_fgColor.G ? (short)m_fgColor.G : (short)y);
					                        short zs = (z > m_fgColor.B ? (short)m_fgColor.B : (short)z);
					                        vv[ii].Color = Color.FromArgb(xs, ys, zs).ToArgb();
					                    }
					                    else
					                    {
					                        float fval = p.A;
					                        int x = (int)(fColorX * fval);
					                        int y = (int)(fColorY * fval);
					                        int z = (int)(fColorZ * fval);
					                        short xs = (x > m_fgColor.R ? (short)m_fgColor.R : (short)x);
					                        short ys = (y > m_fgColor.G ? (short)m_fgColor.G : (short)y);
					                        short zs = (z > m_fgColor.B ? (short)m_fgColor.B : (short)z);
					                        vv[ii].Color = Color.FromArgb(xs, ys, zs).ToArgb();
					                    }
					                } else {
					                    fp = (FPoint)m_VertexEnum.Current;
					                    vv[ii].X = fp.X;
					                    vv[ii].Y = fp.Y;
					                    vv[ii].Z = fp.Z;
										vv[ii].Color = clr;
								}
					
					                // The bounds are gathered in the same pass and cached at the
					                // end, so GetBounds does not need to rescan after a build.
					                if (fmin.X > fp.X)
					                    fmin.X = fp.X;
					                if (fmax.X < fp.X)
					                    fmax.X = fp.X;
					                if (fmin.Y > fp.Y)
					                    fmin.Y = fp.Y;
					                if (fmax.Y < fp.Y)
					                    fmax.Y = fp.Y;
					                if (fmin.Z > fp.Z)
					                    fmin.Z = fp.Z;
					                if (fmax.Z < fp.Z)
					                    fmax.Z = fp.Z;
					                ii++;
								
							}
						
						//put over buffer
						if (ii > 0)
						{
							// The last partial batch gets a buffer of exactly ii vertices; an
							// empty cloud creates no buffer.
							VertexBuffer bufv = addvb(d3dDevice, ii);
							CustomVertex.PositionColored[] vvv = (CustomVertex.PositionColored[])bufv.Lock(0, 0);
							for (int pp = 0; pp < ii; pp++)
							{
								vvv[pp] = vv[pp];
							}
							bufv.Unlock();
						}
						
		            }
		            }
		                
		            m_Max = fmax;
		            m_Min = fmin;
		            m_BoundsInited = true;
		            
		        }
			}
			finally
			{
				while (m_VertexEnum.MoveNext());
			}

		    //ADT: Обработка инициализации переменных для вывода трехмерной графики
	        if (m_DxVertexBuf != null)
	        {
	    		// The effect is created once, and only when the device has shaders enabled and
	    		// vertex shader version 1.1 or higher.
	    		if (m_EffectsSupported && m_Effect == null && d3dDevice.UseShaders)
					
	    		{
	                if (d3dDevice.Renderer.DeviceCaps.VertexShaderVersion >= new Version(1, 1))
	                {
	    		    	Assembly _asm = GetType().Module.Assembly;
	    		    	try
	    		    	{
	    		    		// The shader comes from the embedded resource FX.cloud.fx, found
	    		    		// relative to this type's namespace. Load failures are logged, and
	    		    		// m_EffectsSupported then turns false.
	    		    		m_Effect = Effect.FromStream(d3dDevice.Renderer, _asm.GetManifestResourceStream(GetType(), "FX.cloud.fx"), null, ShaderFlags.None, null);
	    		    	}
	    		    	catch (Exception exc)
	    		    	{
	    		    		LogWin.TraceError(exc);
	    		    	}
	    		        m_EffectsSupported = m_Effect != null;
	                }
	                else
	                    m_EffectsSupported = false;
	    		}
	            // Если есть шейдеры и эффекты их поддерживают, то инициализируем константы эффекта и вызываем методы для рендеринга
	            
	    		if (d3dDevice.UseShaders && m_EffectsSupported && m_Effect != null)
	    		{
	                // The shader gets the combined world-view-projection matrix of the device's
	                // current transforms.
	                m_Effect.SetValue("matViewProjection", d3dDevice.Renderer.Transform.World * d3dDevice.Renderer.Transform.View * d3dDevice.Renderer.Transform.Projection);
	                m_Effect.SetValue("CONTRAST", m_Contrast);
	                // Таким образом, компенсируется контраст.
	                float brightness = m_Contrast < 1.0f ? m_Brightness - m_Contrast * 0.5f : 0.5f + m_Contrast * (m_Brightness-1.0f);
	                // BRIGHTNESS is adjusted for contrast. With contrast 0.5 and brightness 0.8 it
	                // is 0.8 - 0.25 = 0.55, and with contrast 2 it is 0.5 + 2 × (0.8 - 1) = 0.1.
	                m_Effect.SetValue("BRIGHTNESS", brightness);
	                // VIEWPOS carries the camera position in XYZ, and W encodes the mode. W holds
	                // the screen height in Pixels mode, 0 in the other scaled modes, and 1 when
	                // point scaling is off.
	                Vector4 viewPos = new Vector4();
	                    viewPos.X = d3dDevice.Camera.CameraPosition.X;
	                    viewPos.Y = d3dDevice.Camera.CameraPosition.Y;
	                    viewPos.Z = d3dDevice.Camera.CameraPosition.Z;
	                Vector4 pointProps = new Vector4();
					// With point scaling on, POINTPROPS takes the scale factors B and C and the
					// point size from the render state; the branches below set X and may override
					// the rest.
					if (d3dDevice.Renderer.RenderState.PointScaleEnable) 
					{
						//Заполняем константы POINTPROPS (они нужны для отрисовки палочек в точечном облаке)
						pointProps.Y = d3dDevice.Renderer.RenderState.PointScaleB;
						pointProps.Z = d3dDevice.Renderer.RenderState.PointScaleC;
						pointProps.W = d3dDevice.Renderer.RenderState.PointSize;
						//Если режим вывода палочки - Pixels
						if (d3dDevice.ScaleMode == EPointScaleMode.Pixels) 
						{
							//pointProps.w это размер по y границы экрана
							viewPos.W = d3dDevice.height;
							pointProps.X = d3dDevice.Renderer.RenderState.PointScaleA;
							
						} 
						else if (d3dDevice.ScaleMode == EPointScaleMode.Points)   //если рисуем точками
						{
							// Points mode builds a sphere centred on the cached bounding box, with
							// half of m_Min.Dist(m_Max) as its radius.
							viewPos.W = 0;
							// размеры точек относительно камеры:
							float scaleX = (float)(m_Min.Dist( m_Max)*0.5);
							Vector3 scaleP = new Vector3((float)(m_Min.X + m_Max.X), (float)(m_Min.Y + m_Max.Y), (float)(m_Min.Z + m_Max.Z))*0.5f;
							// Поиск пересечения сферы и прямой
							Vector3 viewDir = d3dDevice.Camera.PointToLookAt - d3dDevice.Camera.CameraPosition;
							// The view ray from the camera towards its look-at point is
							// intersected with that sphere.
							float t = RaySphereIntersection(d3dDevice.Camera.CameraPosition,
			                                              viewDir,
							                                scaleP,scaleX);
							if (t<0) 
							{
								pointProps.X = 1.0f;
			                    pointProps.W = 0.0f;
							}
							else //Если луч направлен в сферу
							{
								Vector3 delta = viewDir*t;
								// The distance to the far sphere hit, divided by the point size
								// (at least 1), becomes the scale in pointProps.X.
								pointProps.X = delta.Length()/Math.Max(d3dDevice.Renderer.RenderState.PointSize, 1);
							}
			                    
						} 
						else
						{
							// In any other mode, Y is replaced by the screen height divided by the
							// camera angle.
							viewPos.W = 0;
							pointProps.X = d3dDevice.Renderer.RenderState.PointScaleA;
							pointProps.Y = (float)(d3dDevice.height/d3dDevice.Camera.Angle);
							pointProps.W = d3dDevice.Renderer.RenderState.PointSize;
						}
					} 
					else 
					{
						// Without point scaling, the shader gets a neutral scale of 1 and zero B
						// and C terms.
						viewPos.W = 1.0f;
						pointProps.X = 1.0f;
						pointProps.Y = 0.0f;
						pointProps.Z = 0.0f;
						pointProps.W = d3dDevice.Renderer.RenderState.PointSize;
					}
	                m_Effect.SetValue("VIEWPOS", viewPos);
	                m_Effect.SetValue("POINTPROPS", pointProps);
	                // Begin returns the number of passes, and every pass draws all the buffers.
	                int passes = m_Effect.Begin(0);
	                for(int i=0; i<passes; i++)
	                {
	                	m_Effect.BeginPass(i);
	                    DoRender(d3dDevice);
	                    m_Effect.EndPass();
	                }
	                m_Effect.End();
	                
	            } else DoRender(d3dDevice);
	        }

	    }

	    /// <summary>
	    /// Draws each buffer that has not been disposed. The vertex count is the buffer size in
	    /// bytes divided by the vertex stride.
	    /// </summary>
	    private void DoRender(S3DirectX d3dDevice)
	    {
		    foreach (VertexBuffer buf in m_DxVertexBuf)
			{
    			if (!buf.Disposed)
    			{
    				d3dDevice.Renderer.SetStreamSource(0, buf, 0);
    				d3dDevice.Renderer.VertexFormat = CustomVertex.PositionColored.Format;
         			VertexBufferDescription desc = buf.Description;
    				int Elems = desc.Size / CustomVertex.PositionColored.StrideSize;
		    		// A buffer with one vertex is always drawn as a point. A LineStrip of n
		    		// vertices draws n - 1 lines; for example, 22000 vertices give 21999. Each
		    		// buffer is drawn separately, so strips in consecutive buffers are not joined.
		    		d3dDevice.Renderer.DrawPrimitives(Elems > 1 ? m_mode : PrimitiveType.PointList, 0, Elems > 1 && m_mode == PrimitiveType.LineStrip ? Elems - 1 : Elems);
    			}
		    }
	    }

	    /// <summary>
	    /// The bounds are cached after the first scan and cleared when the vertex source
	    /// changes. An empty cloud returns inverted bounds,
	    /// with min at float.MaxValue.
	    /// </summary>
	    public override bool GetBounds(out VD3 min, out VD3 max)
	    {
				// A cached box is returned without touching the enumerator.
				if (m_BoundsInited)
				{
					min = m_Min;
					max = m_Max;
				}
				else
				{
					min = new VD3(float.MaxValue, float.MaxValue, float.MaxValue);
					max = new VD3(float.MinValue, float.MinValue, float.MinValue);
				
					// Shares the lock with Render's buffer fill, so both scans do not run over the
					// enumerator at the same time.
					lock (this)
					{
					m_VertexEnum.Reset();
		    		bool bHasA = m_VertexEnum.HasA;
					while(m_VertexEnum.MoveNext())
					{
			        	FPoint v = bHasA ? ((FPointA)m_VertexEnum.Current).Point : (FPoint)m_VertexEnum.Current;
			            if (min.X > v.X)
			                min.X = v.X;
			            if (max.X < v.X)
			                max.X = v.X;
			            if (min.Y > v.Y)
			                min.Y = v.Y;
			            if (max.Y < v.Y)
			                max.Y = v.Y;
			            if (min.Z > v.Z)
			                min.Z = v.Z;
			            if (max.Z < v.Z)
			                max.Z = v.Z;
					}
					
					}
					m_Min = min;
					m_Max = max;
					m_BoundsInited = true;
				}
			
			// Always true, since both branches leave the cache set.
			return m_BoundsInited;
	    }

	    /// <summary>
	    /// Releases the effect and the buffers and frees the enumerator. After this, Render returns
	    /// at once because there is no enumerator.
	    /// </summary>
	    public override void OnDelete()
	    {
	        if (m_Effect != null)
	        {
	            m_Effect.Dispose();
	            m_Effect = null;
	        }
	        if (m_DxVertexBuf != null)
	        {
	            foreach (VertexBuffer buf in m_DxVertexBuf)
	            {
	                buf.Dispose();
	            }
	            m_DxVertexBuf = null;
	        }
	        if (m_VertexEnum != null)
	        {
	            m_VertexEnum.Free();
	            m_VertexEnum = null;
	        }
	    }

	    #region implemented abstract methods

	    /// <summary>
	    /// Contrast and Brightness are write-only, and only the shader path reads them, at the next
	    /// Render.
	    /// </summary>
	    public override float Contrast {
	        set {
	            m_Contrast = value;
	        }
	    }

	    public override float Brightness {
	        set {
	            m_Brightness = value;
	        }
	    }


	    #endregion

	}

	/// <summary>
	/// Same cloud drawn as one line strip per buffer, joining the points in enumeration order.
	/// </summary>
	public class LinePointCloud:PointCloud
	{
		public LinePointCloud()
		{
			Mode = PrimitiveType.LineStrip;
		}
	}
}
