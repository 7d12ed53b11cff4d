/*
 * Renders an enumerable set of 3D points as Direct3D point lists or line strips, coloured by a
 * fixed colour, per-point RGB or scaled intensity, and picks the point nearest a screen pixel.
 * Render lazily copies the enumerator's points into vertex buffers of at most 64000 vertices and
 * records bounds as it goes. Changing the enumerator, colour or intensity range drops the buffers,
 * so the next Render rebuilds them. When shaders are enabled, an embedded effect receives
 * point-size, contrast and brightness values; otherwise the buffers are drawn directly. A
 * line-strip subclass and a plain colour-settings holder share the file.
 */
namespace melvania.dx.DxProvider
{
	using System;
	using System.Drawing;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;
	using melvania.lib.Gen;
	using melvania.DxExport;
	using norlania.lib.math;
	using norlania.lib.math.geom;
	using melvania.dx.DxControl;
	using System.Collections;

	#region PointCloud
	public class PointCloud : DXObject, IPointCloud
	{
		private Color m_fgColor = Color.FromArgb(255,200,200,130);
		/// <summary>
		/// Null means the buffers must be rebuilt on the next Render; otherwise it holds one
		/// VertexBuffer per chunk of up to 64000 points.
		/// </summary>
		private ArrayList m_DxVertexBuf = null;
		IVertexEnumerator m_VertexEnum = null;
		Effect m_Effect = null;
		/// <summary>
		/// Cleared once an effect load returns null or the card lacks vertex shader 1.1, so loading
		/// is not retried.
		/// </summary>
		private bool m_EffectsSupported = true;
		private PrimitiveType m_mode = PrimitiveType.PointList;
		VD3 m_Min;
		VD3 m_Max;
		bool m_BoundsInited = false;
		float m_Contrast = 1.0f;
		float m_Brightness = 0;
		/// <summary>
		/// Casts the ray through pixel (x,y) and keeps points whose angular offset from it is
		/// within a tolerance taken from the spread to the next pixel's ray. Among points in front
		/// of the origin, the one with the smallest distance plus twice its offset wins and is
		/// returned in world space through wm.
		/// </summary>
		public override bool PickPoint(S3DirectX s3dDevice, int x, int y, Matrix wm, out Vector3 best_pt)
		{
			bool res = false;
			float dmin = float.MaxValue;
			best_pt = new Vector3();

			Vector3 d1, o1;
			s3dDevice.DirAndOrig(out d1, out o1,x,y);

			Vector3 d2, o2;
			s3dDevice.DirAndOrig(out d2, out o2,x+1,y);

			Vector3 d3 = Vector3.Cross(d1,d2);
			float d3d = d3.Length();
			// When the two rays are parallel, the tolerance falls back to the distance between
			// their origins, and then to 1e-4.
			if (d3d < 1e-6)
				d3d = (o1-o2).Length();
			if (d3d < 1e-6)
				d3d = 1e-4f;
			d3d *= 2;

			s3dDevice.DirAndOrig2local(ref d1,ref o1,wm);

			IVertexEnumerator e = VertexEnum;
			bool bA = VertexEnum.HasA;
			e.Reset();
			while (e.MoveNext())
			{
				FPoint pt = bA ? ((FPointA)e.Current).Point : (FPoint)e.Current;

				Vector3 c = new Vector3(pt.X,pt.Y,pt.Z) - o1;
				float d = c.Length();
				if (d > 1e-20)
				{
					Vector3 pv = Vector3.Cross(d1,c);
					// Cross-product length divided by distance: the sine of the angle between ray
					// and point when d1 has unit length.
					float pvl = pv.Length() / d;
					if (pvl < d3d)
					{
						// Rejects points behind the ray origin.
						if (Vector3.Dot(d1,c) > 0)
						{
							d += 2 * pvl;
							if (d < dmin)
							{
								best_pt = c;
								dmin = d;
								res = true;
							}
						}
					}
				}
			}

			if (res)
				best_pt = Vector3.TransformCoordinate(best_pt+o1,wm);

				
			return res;
		}
		public override System.Drawing.Color DXColor { get {return m_fgColor;} 
			// Dropping the buffers makes the next Render recolour every vertex.
			set {m_fgColor = value; m_DxVertexBuf = null;} }
		public override System.Drawing.Color MaterialColor { get {return DXColor;} set {DXColor = value;} }
		public IVertexEnumerator VertexEnum
		{
			get {return m_VertexEnum;}
			set
			{
				// A new source also invalidates the cached bounds and disposes the existing
				// buffers.
				m_VertexEnum = value;
				m_BoundsInited = false;
				if (m_DxVertexBuf != null)
				{
					foreach (VertexBuffer b in m_DxVertexBuf)
						b.Dispose();
				}
				m_DxVertexBuf = null;
			}
		}
		public Microsoft.DirectX.Direct3D.PrimitiveType Mode{get{return m_mode;}set{m_mode=value;}}
		public PointCloud()
		{
		}
		/// <summary>
		/// Solves |P + tD - C| = R as a quadratic using half-coefficient b, and returns the larger
		/// root (the far side of the sphere) or -1 when the ray misses. Example: P at the origin,
		/// D=(0,0,1), C=(0,0,5), R=1 gives roots 4 and 6, so it returns 6.
		/// </summary>
		private float RaySphereIntersection(Vector3 P, Vector3 D, Vector3 C, float R)
		{
			Vector3 m = P - C;
			float b = Vector3.Dot( D, m );
			float c = Vector3.Dot( D, D );
			float d = b * b - 1 * c * (Vector3.Dot( m, m ) - R * R );

			if (d < 0)
				return -1;

			d = (float)System.Math.Sqrt(d);
			float t1 = (-b + d) / c;
			float t2 = (-b - d) / c;
			return (float)System.Math.Max(t1,t2);
		}		
		/// <summary>
		/// Creates a write-only buffer for i vertices and retries in the managed pool if the
		/// system-memory pool throws. It then registers the buffer in m_DxVertexBuf, which must
		/// already be non-null.
		/// </summary>
		private VertexBuffer addvb(S3DirectX d3dDevice, int i)
		{
			VertexBuffer vb;
			try
			{
				vb = new VertexBuffer(
					typeof(CustomVertex.PositionColored),
					i,
					d3dDevice.Renderer,
					Usage.WriteOnly,
					CustomVertex.PositionColored.Format,
					Pool.SystemMemory);
			}
			catch(System.Exception e)
			{
				// При другом Refrash Rate или пропадании девайса ВЫВАЛИВАЕТСЯ!!!
				LogWin.TraceError(e);
				vb = new VertexBuffer(
					typeof(CustomVertex.PositionColored),
					i,
					d3dDevice.Renderer,
					Usage.WriteOnly,
					CustomVertex.PositionColored.Format,
					Pool.Managed);
			}
			m_DxVertexBuf.Add(vb);
			return vb;
		}
		public override int MinA
		{
			get{return base.MinA;}
			set
			{
				base.MinA = value;
				// Invalidates the buffers so colours are rescaled against the new range.
				m_DxVertexBuf = null;
			}
		}
		public override int MaxA
		{
			get{return base.MaxA;}
			set
			{
				base.MaxA = value;
				m_DxVertexBuf = null;
			}
		}

		#region IRenderble Members

		/// <summary>
		/// Without an enumerator or intensity values, min stays int.MaxValue and max stays
		/// int.MinValue.
		/// </summary>
		public override void GetMinMaxA(out int min, out int max)
		{
			min = int.MaxValue;
			max = int.MinValue;
			if (m_VertexEnum == null)
				return;
			if (!m_VertexEnum.HasA)
				return;
			m_VertexEnum.Reset();
			while(m_VertexEnum.MoveNext())
			{
				FPointA pnt = (FPointA)m_VertexEnum.Current;
				if(min > pnt.A)
					min = pnt.A;
				if(max < pnt.A) 
					max = pnt.A;
			}
		}
		public override void Render(S3DirectX d3dDevice)
		{
			#region Build Vertex Buffer
			if (m_VertexEnum == null)
				return;
			try
			{
			if (m_DxVertexBuf == null)
			{
				VD3 min = new VD3( 3.40282346638528860e+38,  3.40282346638528860e+38,  3.40282346638528860e+38);
				VD3 max = new VD3(-3.40282346638528860e+38, -3.40282346638528860e+38, -3.40282346638528860e+38);
				int m_fgColorRGB = m_fgColor.ToArgb();
				bool bA = m_VertexEnum.HasA;
				float	AddR = m_fgColor.R, 
						AddG = m_fgColor.G, 
						AddB = m_fgColor.B;
				bool bRGB = m_VertexEnum.HasRGB;
				bool bScaleA = false;
				// Per-channel factors map intensity to colour. With MinA 0, MaxA 100 and
				// foreground red 200, the red factor is 2, so A=50 gives red 100; results above
				// the foreground channel are clamped to it.
				if (bA) 
				{
					bScaleA = true;
					if(MinA != MaxA)
					{
						AddR /= MaxA - MinA;
						AddG /= MaxA - MinA;
						AddB /= MaxA - MinA;
						bScaleA = true;
					}
					else
					{
						// With no range configured, scans the points and stores the range into
						// MinA/MaxA, so later rebuilds take the branch above. Max starts at 0, so
						// a cloud with only negative intensities records 0 as its maximum.
						float	Max = 0;
						float	Min = float.MaxValue;
						m_VertexEnum.Reset();
						while (m_VertexEnum.MoveNext()) 
						{
							FPointA pA = (FPointA)m_VertexEnum.Current;
							if (pA.A > Max)
								Max = pA.A;
							if (pA.A < Min)
								Min = pA.A;
						}
						if(bScaleA)
						{
							MaxA = (int)Max; 
							MinA = (int)Min;  
							Max -= Min;
						}
						// When every intensity is equal the range is 0, and the factors stay at
						// the full foreground channel values.
						if (Max != 0) 
						{
							AddR /= Max;
							AddG /= Max;
							AddB /= Max;
						}
					}
				}
				// Created after the MinA/MaxA assignments above, whose setters null this field.
				m_DxVertexBuf = new ArrayList();
	
				m_VertexEnum.Reset();
				lock(this)
				{
					// Staging array. Each time it fills, its contents are copied into a new vertex
					// buffer and it refills from index 0. In line-strip mode, no segment joins the
					// last point of one buffer to the first point of the next.
					CustomVertex.PositionColored[] vertice = new CustomVertex.PositionColored[64000];
					int i = 0;
					VertexBuffer dv;
					CustomVertex.PositionColored[] verts;

					while(m_VertexEnum.MoveNext())
					{
						if (i >= 64000)
						{
							dv = addvb(d3dDevice, i);
							verts = (CustomVertex.PositionColored[])dv.Lock(0, 0);
							for (int j = 0; j < i; j++)
								verts[j] = vertice[j];
							dv.Unlock();
							i = 0;
						}
						if (bA)
						{
							FPointA ptA = (FPointA)m_VertexEnum.Current;
							FPoint pt = ptA.Point;
							vertice[i].X = ptA.X;
							vertice[i].Y = ptA.Y;
							vertice[i].Z = ptA.Z;
							short r, g, b;
							if (bRGB)
							{
								r = ptA.R;
								g = ptA.G;
								b = ptA.B;
							}
							else
							{
								float tempA;
								int R, G, B;
								if (bScaleA) 
								{
									// Intensities below MinA are clamped to 0 before scaling.
									tempA = ptA.A - MinA;
									if (tempA < 0)
										tempA = 0;
									R = (int)(AddR * tempA);
									G = (int)(AddG * tempA);
									B = (int)(AddB * tempA);
									r = R > m_fgColor.R ? m_fgColor.R : (short)R;
									g = G > m_fgColor.G ? m_fgColor.G : (short)G;
									b = B > m_fgColor.B ? m_fgColor.B : (short)B;
								}
								else
								{
									tempA = ptA.A;
									R = (int)(AddR * tempA);
									G = (int)(AddG * tempA);
									B = (int)(AddB * tempA);
									r = R > m_fgColor.R ? m_fgColor.R : (short)R;
									g = G > m_fgColor.G ? m_fgColor.G : (short)G;
									b = B > m_fgColor.B ? m_fgColor.B : (short)B;
								}
							}
							// The alpha is always 255; only the RGB channels vary.
							vertice[i].Color = Color.FromArgb(r,g,b).ToArgb();

							if (min.X > pt.X)
								min.X = pt.X;
							if (max.X < pt.X)
								max.X = pt.X;

							if (min.Y > pt.Y)
								min.Y = pt.Y;
							if (max.Y < pt.Y)
								max.Y = pt.Y;

							if (min.Z > pt.Z)
								min.Z = pt.Z;
							if (max.Z < pt.Z)
								max.Z = pt.Z;
						}
						else
						{
							FPoint pt = (FPoint)m_VertexEnum.Current;
							vertice[i].X = pt.X;
							vertice[i].Y = pt.Y;
							vertice[i].Z = pt.Z;
							vertice[i].Color = m_fgColorRGB;

							if (min.X > pt.X)
								min.X = pt.X;
							if (max.X < pt.X)
								max.X = pt.X;
	
							if (min.Y > pt.Y)
								min.Y = pt.Y;
							if (max.Y < pt.Y)
								max.Y = pt.Y;

							if (min.Z > pt.Z)
								min.Z = pt.Z;
							if (max.Z < pt.Z)
								max.Z = pt.Z;
						}
						i++;
					}
					// Flushes the final partial chunk. An empty enumerator leaves the list empty
					// and the stored bounds inverted.
					if (i > 0)
					{
						dv = addvb(d3dDevice, i);
						verts = (CustomVertex.PositionColored[])dv.Lock(0, 0);
						for (int j = 0; j < i; j++)
							verts[j] = vertice[j];
						dv.Unlock();
					}
				}
				m_Max = max;
				m_Min = min;
				m_BoundsInited = true;
			}
			}
			finally
			{
				// Runs even when no rebuild happened or the build threw, leaving the enumerator at
				// its end.
				while (m_VertexEnum.MoveNext())
					;
			}
			#endregion
			if (m_DxVertexBuf == null) 
				return;

			// Loads the effect at most once, from the embedded resource FX.cloud.fx in the
			// namespace of this object's type.
			if (	m_EffectsSupported &&
				m_Effect == null &&
				d3dDevice.UseShaders)
			{
				if (d3dDevice.Renderer.DeviceCaps.VertexShaderVersion >= new Version(1,1))
				{
					System.Reflection.Assembly assembly = this.GetType().Module.Assembly;
					m_Effect = Effect.FromStream(
						d3dDevice.Renderer, 
						assembly.GetManifestResourceStream(this.GetType(),"FX.cloud.fx"), 
						null, 0, null);
					m_EffectsSupported = m_Effect != null;
				}
				else
					m_EffectsSupported = false;
			}
			if(	d3dDevice.UseShaders && 
				m_EffectsSupported &&
				m_Effect != null)
			{
				#region Установка шейдорных переменных
				m_Effect.SetValue("matViewProjection", d3dDevice.Renderer.Transform.World * 
					d3dDevice.Renderer.Transform.View * 
					d3dDevice.Renderer.Transform.Projection);
				m_Effect.SetValue("CONTRAST",m_Contrast);
				// Both formulas give Brightness - 0.5 at Contrast 1, so the value is continuous
				// there. For example, Contrast 0.5 with Brightness 1 gives 0.75.
				float mult = m_Contrast < 1 ? m_Brightness - m_Contrast*0.5f : 0.5f + m_Contrast*(m_Brightness-1);
				m_Effect.SetValue("BRIGHTNESS",mult);

				Vector4 viewPos = new Vector4();
				viewPos.X = d3dDevice.Camera.CameraPosition.X;
				viewPos.Y = d3dDevice.Camera.CameraPosition.Y;
				viewPos.Z = d3dDevice.Camera.CameraPosition.Z;

				Vector4 pointProps = new Vector4();
				// Packs point-size parameters for the shader; what each component carries depends
				// on the device's scale mode.
				if (d3dDevice.Renderer.RenderState.PointScaleEnable)
				{
					pointProps.Y = d3dDevice.Renderer.RenderState.PointScaleB;
					pointProps.Z = d3dDevice.Renderer.RenderState.PointScaleC;
					pointProps.W = d3dDevice.Renderer.RenderState.PointSize;
					
					if (d3dDevice.ScaleMode == EPointScaleMode.ModeEye)
					{
						viewPos.W = d3dDevice.height;
						pointProps.X = d3dDevice.Renderer.RenderState.PointScaleA;
					}
					else if (d3dDevice.ScaleMode == EPointScaleMode.ModeViewer)
					{
						// X is the length along the view direction to the far side of the cloud's
						// bounding sphere, divided by the point size (at least 1). If the ray
						// misses the sphere, X is 1 and W is 0. The sphere comes from the bounds
						// recorded by the last buffer build or GetBounds.
						viewPos.W = 0;
						double r = m_Min.Dist(m_Max)*0.5;
						Vector3 Core = new Vector3(
							(float)(m_Min.X + m_Max.X),
							(float)(m_Min.Y + m_Max.Y),
							(float)(m_Min.Z + m_Max.Z)
							)*0.5f;
						Vector3 ViewDir = d3dDevice.Camera.PointToLookAt - d3dDevice.Camera.CameraPosition;
						float Dist = RaySphereIntersection(
							d3dDevice.Camera.CameraPosition,
							ViewDir,
							Core,
							(float)r);
						if (Dist < 0)
						{
							pointProps.X = 1;
							pointProps.W = 0;
						}
						else
							pointProps.X = (ViewDir*Dist).Length()/Math.Max(d3dDevice.Renderer.RenderState.PointSize,1);
					}
					else
					{
						viewPos.W = 0;
						pointProps.X = d3dDevice.Renderer.RenderState.PointScaleA;
						// This mode passes screen height divided by the camera angle as Y.
						pointProps.Y = d3dDevice.height/d3dDevice.Camera.Angle;
						pointProps.W = d3dDevice.Renderer.RenderState.PointSize;
					}				
				}
				else
				{
					// With point scaling off, the shader gets the plain point size and fixed
					// factors.
					viewPos.W = 1;
					pointProps.X = 1;
					pointProps.Y = 0;
					pointProps.Z = 0;
					pointProps.W = d3dDevice.Renderer.RenderState.PointSize;
				}
				m_Effect.SetValue("VIEWPOS", viewPos);
				m_Effect.SetValue("POINTPROPS", pointProps);
				#endregion
				// Each effect pass redraws all buffers.
				int passes = m_Effect.Begin(0);
				for (int pass = 0; pass < passes; pass++)
				{
					m_Effect.BeginPass(pass);
					DoRender(d3dDevice);
					m_Effect.EndPass();
				}
				m_Effect.End();
			}
			else
			{
				#region Для Карт без шейдоров
				DoRender(d3dDevice);
				#endregion
			}
		}

		/// <summary>
		/// Draws each live buffer in one call, with the vertex count taken from buffer size over
		/// stride. A single-vertex buffer is always drawn as a point, and a line strip of n
		/// vertices draws n-1 primitives.
		/// </summary>
		private void DoRender(S3DirectX d3dDevice)
		{
			foreach (VertexBuffer dv in m_DxVertexBuf)
			{
				if (dv.Disposed)
					continue;
				d3dDevice.Renderer.SetStreamSource(0,dv,0);
				d3dDevice.Renderer.VertexFormat = CustomVertex.PositionColored.Format;
				VertexBufferDescription dsc = dv.Description;
				int count = dsc.Size/CustomVertex.PositionColored.StrideSize;
				PrimitiveType drawMode = (count > 1) ? m_mode : PrimitiveType.PointList;
				d3dDevice.Renderer.DrawPrimitives(drawMode,0,drawMode == PrimitiveType.LineStrip ? count - 1 : count);
			}
		}

		/// <summary>
		/// Returns the cached bounds when a build or an earlier call set them; otherwise scans all
		/// points under the same lock as the build. With no points, min stays at +float max and max
		/// at -float max, yet true is returned.
		/// </summary>
		public override bool GetBounds(out VD3 min, out VD3 max)
		{
			if(m_BoundsInited)
			{
				min = m_Min;
				max = m_Max;
				return true;
			}
			min = new VD3( 3.40282346638528860e+38,  3.40282346638528860e+38,  3.40282346638528860e+38);
			max = new VD3(-3.40282346638528860e+38, -3.40282346638528860e+38, -3.40282346638528860e+38);
			lock(this)
			{
				m_VertexEnum.Reset();
				bool bA = m_VertexEnum.HasA;
				while(m_VertexEnum.MoveNext())
				{
					FPoint pt;
					pt = bA ?((FPointA)m_VertexEnum.Current).Point : (FPoint)m_VertexEnum.Current;
					if (min.X > pt.X)
						min.X = pt.X;
					if (max.X < pt.X)
						max.X = pt.X;

					if (min.Y > pt.Y)
						min.Y = pt.Y;
					if (max.Y < pt.Y)
						max.Y = pt.Y;

					if (min.Z > pt.Z)
						min.Z = pt.Z;
					if (max.Z < pt.Z)
						max.Z = pt.Z;
				}					
			}
			m_Max = max;
			m_Min = min;
			m_BoundsInited = true;
			return true;
		}

		#endregion

		#region IObject Members

		/// <summary>
		/// Releases the effect, every vertex buffer and the enumerator, nulling each so a repeated
		/// call does nothing.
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
				foreach (VertexBuffer dv in m_DxVertexBuf)
					dv.Dispose();
				m_DxVertexBuf = null;
			}
			if (m_VertexEnum != null)
			{
				m_VertexEnum.Free();
				m_VertexEnum = null;
			}
		}

		#endregion

		#region IPointCloud Members

		/// <summary>
		/// Write-only. New contrast and brightness values reach the shader on the next Render and
		/// do not rebuild the buffers.
		/// </summary>
		public override float Contrast
		{
			set	
			{ 
				m_Contrast = value;
			}
		}

		public override float Brightness
		{
			set
			{
				m_Brightness = value;
			}
		}

		#endregion
	}

	#endregion

	#region LinePointCloud
	/// <summary>
	/// Same as PointCloud, but connects consecutive points within each 64000-point buffer as a line
	/// strip.
	/// </summary>
	public class LinePointCloud : PointCloud
	{
		public LinePointCloud()
		{
			Mode = Microsoft.DirectX.Direct3D.PrimitiveType.LineStrip;
		}
	}
	#endregion

	#region ColorObject
	/// <summary>
	/// Holds a two-sided colour ramp (minimum and maximum colours for negative and positive shifts)
	/// plus periodic options, exposed with attributes for a property grid. Nothing here computes
	/// colours; it only stores settings.
	/// </summary>
	public class ColorObject
	{
		private Color m_negMin;
		private Color m_negMax;
		private Color m_posMin;
		private Color m_posMax;
		private bool m_bPeriodic;
		private bool m_bSat;
		private double m_dStep;
		private double m_dMaxVal;

		public ColorObject(Color negMin, Color negMax, Color posMin, 
			Color posMax, bool bPeriodic, bool bSat, double dStep,
			double dMaxVal)
		{
			m_negMin = negMin;
			m_negMax = negMax;
			m_posMin = posMin;
			m_posMax = posMax;
			m_bPeriodic = bPeriodic;
			m_bSat = bSat;
			m_dStep = dStep;
			m_dMaxVal = dMaxVal;
		}

		[System.ComponentModel.Description("Set Color")]
		[System.ComponentModel.Category("Negative Shift")]
		public Color NegativeMin
		{
			get{return m_negMin;}
			set{m_negMin = value;}
		}
		[System.ComponentModel.Description("Set Color")]
		[System.ComponentModel.Category("Negative Shift")]
		public Color NegativeMax
		{
			get{return m_negMax;}
			set{m_negMax = value;}
		}
		[System.ComponentModel.Description("Set Color")]
		[System.ComponentModel.Category("Positive Shift")]		
		public Color PositiveMin
		{
			get{return m_posMin;}
			set{m_posMin = value;}
		}
		[System.ComponentModel.Description("Set Color")]
		[System.ComponentModel.Category("Positive Shift")]		
		public Color PositiveMax
		{
			get{return m_posMax;}
			set{m_posMax = value;}
		}
		[System.ComponentModel.Description("Set Color")]				
		[System.ComponentModel.Category("Use Periodic")]		
		public bool Periodic
		{
			get{return m_bPeriodic;}
			set{m_bPeriodic = value;}
		}
		[System.ComponentModel.Description("Set Color")]						
		[System.ComponentModel.Category("Use Periodic")]		
		public bool Saturate
		{
			get{return m_bSat;}
			set{m_bSat = value;}
		}
		[System.ComponentModel.Description("Set Color")]						
		[System.ComponentModel.Category("Use Periodic")]		
		public double Step
		{
			get{return m_dStep;}
			// Non-positive values are ignored and the previous value is kept; the constructor
			// stores its arguments without this check.
			set{if (value > 0) m_dStep = value;}
		}
		[System.ComponentModel.Description("Set Color")]						
		[System.ComponentModel.Category("Use Periodic")]		
		public double MaxValue
		{
			get{return m_dMaxVal;}
			set{if (value > 0) m_dMaxVal = value;}
		}
	}			
	#endregion
}
