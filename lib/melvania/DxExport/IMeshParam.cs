using System.Windows.Forms;
using melvania.lib.RSParm;
using melvania.lib.Gen;
using melvania.lib.Winc;

namespace melvania.DxExport
{
	/// <summary>
	/// общий интерфейс контрола параметров любого меша. Подлежит имплементации в MeshProvider'е.
	/// </summary>
	public interface IMeshParam
	{
		///<summary>Проверка, что параметры модели уже инициализированны (т.е. уже получаются из модели</summary>
		bool IsInited();
		///<summary>Инициализация</summary>
		void Init(IParams pars); //вызвать функцию установки из парметров значений контролов 
	
	}

}
