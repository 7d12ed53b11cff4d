using System;
using System.Collections;
using System.Windows.Forms;
using melvania.lib.Gen;
using melvania.lib.GUIInterfaces;
using melvania.lib.Interfaces;
using norlania.lib.math.geom;
using melvania.dx.DxControl;
using melvania.dx.DxProvider;
using melvania.dx.DxInterfaces;
using System.Drawing;
using melvania.lib.Winc;

namespace melvania.dx.DxMeshProvider
{

	/// <summary>
	/// pt, dir and up are passed by ref, so the handler can change the caller's values.
	/// </summary>
	public delegate string AskPointHandler(ref VD3 pt,ref VD3 dir,ref VD3 up,object pickmode);
	/// <summary>
	/// MarkAreaHandler takes a list of ids and FillAreaHandler a single id; both carry an AREA
	/// command.
	/// </summary>
	public delegate bool MarkAreaHandler(string mName, ArrayList verids,AREA cmd);
	public delegate bool FillAreaHandler(string mName, int verid,AREA cmd);

	///<summary>Интерфейс DX-контрола для показа геометрии любых BsMesh</summary>
	public interface IMeshViewControl: IProgress, IDXControl,ITargetProvider
	{

        void ResetView();

        void RegenAll();

		/// <summary>Обработчик выравнивания</summary>
		AlignInfoHandler AlignInfoHandler{get;set;}
		///<summary>обработчик происходящий при нажатиии на кнопку Align</summary>
		AutoAlignHandler AutoAlignHandler{get;set;}
		///<summary>обработчик происходящий при нажатиии на кнопку Selet</summary>
		MarkAreaHandler MarkAreaHandler{get;set;}
		/// <summary>
		/// Each handler is held in a get/set property, so assigning with = replaces the handler
		/// already set, while += combines them.
		/// </summary>
		FillAreaHandler FillAreaHandler {get;set;}
		BeforeCleareHandler BeforeCleareHandler{get;set;}
		AskPointHandler AskPointHandler{get;set;}
		SwapMoveHandler SwapMoveHandler{get;set;}
		OkBtnHandler OkBtnHandler{get;set;}
		SaveBtnHandler SaveBtnHandler{get;set;}
		GeneralHandler OnLoadHandler{get;set;}

		///<summary>Провайдер вершин и индексов треугольников</summary>
		MeshProvider MeshProvider {get;set;}
		///<summary>ссылка на страницу, включающую кнопку АЛЬТ</summary>
		IAlignControl AlignControl{ get;}

		///<summary>Работа с двумя сценами</summary>
		bool TwoScenes {get; set;}

		//----- Взаимодействие с диалогом параметров MeshParam ------ 
		///<summary>Объект менеджер параметров</summary>
        melvania.DxExport.IMeshParam MeshParamObj {get;set;}

		bool CanChangeGroups {get; set;}
		///<summary>Возвращает матрицу трансформации для заданного меша</summary>
		Matr GetMeshTrans(string mName);
		///<summary>Присвоить матрицу трансформации для заданного меша</summary>
		void SetMeshTrans(string mName, Matr ct);
		///<summary>Перерисовать меш с заданным именем</summary>
		void RegenMesh(String nMesh);
		void	SetMeshInfoItem(String name, bool show, bool movable);
		///<summary>Взять информационную часть param объекта с именем nMesh</summary>
		MI_WMColored GetMeshInfo(string nMesh);
		///<summary>Установить информационную часть param объекта. Может модифицировать модель</summary>
		void SetMeshInfo (MMI mi );

		///<summary>Определяет отображаемые страницы</summary>
		DXPAGES Pages	{get;set;}
		///<summary>Веса для каждого источника, для смешивания</summary>
		ColorObject ColorSheme{get;set;}
		///<summary>Создает в компоненте контейнер для временного бокса</summary>
		bool  CreateBoundBoxMesh(VD3	ptmin, VD3 ptmax,Color c);
		///<summary>Получение из поля результата</summary>
		MeshBndBox GetBoundBox();

		///<summary>Список выделенных объектов</summary>
		ArrayList SelectedMeshs{get;}
		/// <summary>
		/// A delegate that builds a BsMesh from an MMI; it is read-only on this interface.
		/// </summary>
		CreateMeshHandler FileMeshHandler{get;}
        IMLVControl ListView { get;}
		bool PickMode{get;set;}

		IPickModeSelector PickModeSelector{get;}

	}

	/// <summary>
	/// Interface of a control hosted as a page by property control
	/// </summary>
	public interface IMeshViewPropertyPage
	{

		/// <summary>
		/// MeshView and HostedControl are set-only, so the host must assign them and the page
		/// cannot read them back through this interface.
		/// </summary>
		IMeshViewControl MeshView{set;}
		Control HostedControl{set;}
		void SyncPage(bool up);
		void OnIdle();
		bool OnMouseEvt(MouseEventArgs e);
		void OnMouseWheelEvt(MouseEventArgs e);
	}

}
