using melvania.DxExport;
using melvania.dx.DxControl;
    using Microsoft.DirectX.Direct3D;

namespace melvania.dx.DxProvider
{
    /// <summary>
    /// Интерфейс доступа к базовой функциональности МО-libDxGraph
    /// </summary>
    public interface IPointCloud : IDXObject
    {
		/// <summary>
		/// Режим вывода. 
		/// </summary>
        PrimitiveType Mode { get; set; }
		/// <summary>
		/// Функция-перечислитель
		/// </summary>
		IVertexEnumerator VertexEnum { get; set; }
    }
}
