using Microsoft.DirectX;

namespace melvania.dx.DxMeshProvider
{
	/// <summary>
	/// Класс AABB: параллелепипед, в котором 3 параметра (высота, ширина, глубина) 
	/// выровнены с граням, а 4-ый параметр - изображенная матрица.
	/// </summary>
	public class BoundBoxAA
	{

#region Constructors
		//.!.Y
		//2.3.Z
		//.:.
		//0.1
		//
		//.!.Y
		//6.7-Z
		//.:.
		//4.5
		//

		/// <summary>
		/// Праметры сферы: C - центр, R - радиус, на основе которых вычисляется Corners
		/// </summary>
		public float R;					//радиус
		public Vector3 C;				//центр сферы

		/// <summary>
		/// Определяет положение параллелепипеда.
		/// </summary>
		Matrix m_WM = new Matrix();
		/// <summary>
		/// Setting the same matrix again is ignored, so the corners are never transformed twice by
		/// an unchanged value.
		/// </summary>
		public Matrix WM
		{
			set
			{
				if (m_WM != value)
				{
					m_WM = value;
					// Each change starts again from the untransformed corners, so the new matrix
					// replaces the previous placement.
					m_Local.CopyTo(Corners, 0);
					UpdateWM();
				}
			}
		}

		/// <summary>
		/// Позиции врешин на своем мировом месте, в порядке, указанной на рисунке выше.
		/// Положения изменяются в связи с WM.
		/// Значения по умолчанию - нулевые, не является результатом умножения Corners на Identity.
		/// </summary>
		public Vector3[] Corners = new Vector3[8];

		/// <summary>
		/// Corners before any world matrix is applied.
		/// </summary>
		Vector3[] m_Local = new Vector3[8];

		/// <summary>
		/// Позиции плоскостей, на основе Corners и в связи с WM. Нумерация произвольная.
		/// Значения по умолчанию - нулевые, не является результатом умножения Corners на Identity.
		/// </summary>
		public Plane[] Planes = new Plane[6];

		/// <summary>
		/// По умолчанию, вершины на месте, а плоскости в нуле и указывают в +.
		/// На плоскостях располагается след от плоскости.
		/// Матрицу Identity плоскости не употребляют, так как при любом умножении матрицы на 0,0,0 получается 0,0,0.
		/// </summary>
		public BoundBoxAA()
		{
			// Vector3 and Plane are structs, so these loops only restate the zero values the
			// arrays already hold.
			for (int i = 0; i < Corners.Length; i++)
				Corners[i] = new Vector3();
			for (int i = 0; i < Planes.Length; i++)
				Planes[i] = new Plane();
			
			C = new Vector3(); R = 0;
		}

		/// <summary>
		/// В данном виде неудобно расшифровывать параллелепипед.
		/// Используется в более простом случае - параллелепипед совпадает с мировой сеткой.
		/// </summary>
		public BoundBoxAA(Vector3 basept, Vector3 side1, Vector3 side2, Vector3 side3)
		{
			FromCommonBox(basept, side1, side2, side3);
		}

		/// <summary>
		/// Corners 3, 5, 6 and 7 are built from single components of side1, side2 and side3, so the
		/// result is only a true box when the sides run along the world axes from basept.
		/// </summary>
		public void FromCommonBox(Vector3 basept, Vector3 side1, Vector3 side2, Vector3 side3)
		{
			Corners[0] = basept;
			Corners[1] = side1;
			Corners[2] = side2;
			Corners[3] = new Vector3(side1.X, side2.Y, basept.Z);
			Corners[4] = side3;
			Corners[5] = new Vector3(side1.X, side1.Y, side3.Z);
			Corners[6] = new Vector3(side2.X, side2.Y, side3.Z);
			Corners[7] = new Vector3(side1.X, side2.Y, side3.Z);

			// The matrix is reset to Identity so that UpdateWM recomputes the planes and sphere
			// without moving the corners.
			m_WM = Matrix.Identity;
			Corners.CopyTo(m_Local, 0);
			UpdateWM();
		}

		/// <summary>
		/// inival[0] selects the layout: 0 is a sphere of 4 values, 1 is an aligned box of 6 values
		/// and 2 is four points of 12 values. Any other selector leaves every field at zero.
		/// </summary>
		public BoundBoxAA(int[] inival) { switch (inival[0]) { case 0: FromSphere(inival, 1); break; case 1: FromAllignedBox(inival, 1); break; case 2: FromCommonBox(inival, 1); break; } }
		
		/// <summary>
		/// Используется при извлечении данных 
		/// </summary>
		void FromSphere(int[] inival, int start)
		{
			// Example: values 10,20,30,5 give C = (10,20,30), R = 5 and corners from (5,15,25) to
			// (15,25,35).
			float CX = inival[start]; float CY = inival[start + 1]; float CZ = inival[start + 2]; R = inival[start + 3];
			C = new Vector3(CX, CY, CZ);
			Corners[0] = new Vector3(CX - R, CY - R, CZ - R);
			Corners[1] = new Vector3(CX + R, CY - R, CZ - R);
			Corners[2] = new Vector3(CX - R, CY + R, CZ - R);
			Corners[3] = new Vector3(CX + R, CY + R, CZ - R);
			Corners[4] = new Vector3(CX - R, CY - R, CZ + R);
			Corners[5] = new Vector3(CX + R, CY - R, CZ + R);
			Corners[6] = new Vector3(CX - R, CY + R, CZ + R);
			Corners[7] = new Vector3(CX + R, CY + R, CZ + R);

			m_WM = Matrix.Identity;
			Corners.CopyTo(m_Local, 0);
			UpdateWM();
		}

		/// <summary>
		/// Используется при извлечении данных 
		/// </summary>
		void FromAllignedBox(int[] inival, int start)
		{
			// p0 < p1; 
			float p0X = inival[start]; float p1X = inival[start + 1]; float p0Y = inival[start + 2];
			float p1Y = inival[start + 3]; float p0Z = inival[start + 4]; float p1Z = inival[start + 5];

			Corners[0] = new Vector3(p0X, p0Y, p0Z);
			Corners[1] = new Vector3(p1X, p0Y, p0Z);
			Corners[2] = new Vector3(p0X, p1Y, p0Z);
			Corners[3] = new Vector3(p1X, p1Y, p0Z);
			Corners[4] = new Vector3(p0X, p0Y, p1Z);
			Corners[5] = new Vector3(p1X, p0Y, p1Z);
			Corners[6] = new Vector3(p0X, p1Y, p1Z);
			Corners[7] = new Vector3(p1X, p1Y, p1Z);

			m_WM = Matrix.Identity;
			Corners.CopyTo(m_Local, 0);

			UpdateWM();
		}

		/// <summary>
		/// Используется при извлечении данных 
		/// </summary>
		void FromCommonBox(int[] inival, int start)
		{
			FromCommonBox(new Vector3(inival[start], inival[start + 1], inival[start + 2]),
										 new Vector3(inival[start + 3], inival[start + 4], inival[start + 5]),
										 new Vector3(inival[start + 6], inival[start + 7], inival[start + 8]),
										 new Vector3(inival[start + 9], inival[start + 10], inival[start + 11]));
		}

		/// <summary>
		/// Вычисляет параметры сферы C и R по вершинам Corners
		/// </summary>
		void ComputeSphereParams()
		{
			// This uses only the diagonal from corner 0 to corner 7. Example: corners (0,0,0) and
			// (2,2,2) give C = (1,1,1) and R = sqrt(12)/2 ≈ 1.73.
			C = Vector3.Scale(Corners[7] + Corners[0], 0.5f);
			R = ((Corners[7] - Corners[0]).Length() / 2);
		}

		void UpdateWM()
		{
			// The transform runs in place on the stored corners, so this must run before the
			// planes and sphere, which are derived from the moved corners.
			for (int i = 0; i < 8; i++)
				Corners[i].TransformCoordinate(m_WM);

			// Each plane uses three corners of one face. The point order sets the side the normal
			// points to.
			Planes[0] = Plane.FromPoints(Corners[0], Corners[1], Corners[2]);
			Planes[1] = Plane.FromPoints(Corners[6], Corners[7], Corners[5]);
			Planes[2] = Plane.FromPoints(Corners[2], Corners[6], Corners[4]);
			Planes[3] = Plane.FromPoints(Corners[7], Corners[3], Corners[5]);
			Planes[4] = Plane.FromPoints(Corners[2], Corners[3], Corners[6]);
			Planes[5] = Plane.FromPoints(Corners[1], Corners[0], Corners[4]);

			ComputeSphereParams();
		}
#endregion

		public float Height { get { return (Corners[2] - Corners[0]).Length(); } }
		public float Width { get { return (Corners[1] - Corners[0]).Length(); } }
		public float Depth { get { return (Corners[4] - Corners[0]).Length(); } }
		/// <summary>
		/// This is the product of the three edge lengths, so it is the volume only while those
		/// edges are perpendicular.
		/// </summary>
		public float Q { get { return Height * Width * Depth; } }

	}
}
