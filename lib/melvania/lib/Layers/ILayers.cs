/*
 * Declares the contracts that layer providers and views share, with no implementation here. ILayer
 * describes one NX by NY grid that exposes its data as a Mem array and a BitMask and notifies
 * subscribers through LayerEventHandler. IMaskImage, IAmpImage and IMaskViewContent look layers up
 * by name, and the last two also map between grid indices and coordinates. IRGB supplies a color
 * background image. MEDTParams builds its value range from the MinMax of IAmpImage or
 * IMaskViewContent.
 */
using System;
using System.Drawing;
using norlania.lib.math;
using norlania.lib.math.geom;


namespace melvania.lib.Layers
{
 public delegate void BitMaskHandler(BitMask bmsk);
 public delegate void LayerEventHandler(ILayer il);

 public enum LayerSourceType {Mask,Editable,Composite,Threshold,Numeric,Image,Vector }
 /// <summary>
 /// Support for Layers with NX x NY reference 
 /// </summary>
 public interface ILayer
 {
  int NX { get;  }
  int NY { get;  }
  LayerSourceType  LayerType { get;  }
  string Name { get; }
  bool IsEditable();
  /// <summary>
  /// Handlers registered here receive the ILayer itself as their argument, and UnSubscribe takes
  /// the same delegate back off.
  /// </summary>
  void Subscribe (LayerEventHandler eh); 
  void UnSubscribe (LayerEventHandler eh); 

  Mem Array {get; }
  BitMask BitMask  {get;} 
  }

 public enum LayerOperation { AND,OR,SUB,XOR }
 /// <summary>
 /// Working with ILayer and bitmap
 /// </summary>
 public interface IMaskImage
 {
  ILayer GetILayer(string name);
  Bitmap  GetImage(string name); 
  BitMask GetMask(string name); 
  string DefaultLayer {get;}
  string[] Layers {get;}

  MaskPictureColors GetColors();
  void SetMask(Bitmap bmp,string name);
  bool IsRO(string name);
  void AddLayer(ILayer il);
 } 
 /// <summary>
 /// Support for Layers with NX x NY reference 
 /// </summary>
 public interface IAmpImage
 {
  ILayer GetILayer(string name);
  Bitmap  GetImage(MEDTParams pars,string layer);
  double GetValue(int x,int y,string layer);

  double GetX(int x);
  double GetY(int y);
  int GetIX(double x);
  int GetIY(double y);

  string[] Layers { get; }
  /// <summary>
  /// MEDTParams reads element 0 of the result as the minimum and element 1 as the maximum, so
  /// implementations must return at least two entries.
  /// </summary>
  double[] MinMax(string layer);
  string OnMoveInfo(object obj,Point bmpPt,string vnam);
 }

 public interface IRGB
 {
  int NX { get; }
  int NY { get; }
  Bitmap GetImage();
  Bitmap GetImage(Rectangle rec_dst,double zoom);
  Color GetColor(int nx,int ny);
 }

 
 /// <summary>
 /// Working with ILayer and phisichal image
 /// </summary>
 public interface IMaskViewContent
 {
  IRGB BackGround {get;}
  BitMask ActiveMask {get;}
  string ActiveMaskName {get;set;}
  double uvScale {get;set;}
  Color  ActiveMaskColor { get; set; }
  string ActiveBackGround {get;set;}
  string SecondBackGround {get;set;}

  string[] Masks {get;}
  string[] BackGrounds {get;}



  string OnMoveInfo(object obj,Point bmpPt,string vnam);


  /// <summary>
  /// The IVal2Color stored per name can be the convertor that MEDTParams.GetColorConvertor builds
  /// from its range and colors.
  /// </summary>
  void SetColor(string name, Gen.IVal2Color ivc);
  Gen.IVal2Color GetColor(string name);
  void SetVisible(string name, bool vis);
  bool GetVisible(string name);

  ILayer GetILayer(string name);

  void SetMask(BitMask msk,string name);
  double GetValue(int x,int y,string layer);
  void AddILayer(ILayer il, Gen.IVal2Color ivc);
  double[] MinMax(string name);
  bool UseNegative { get;set;}

  double GetX(int x);
  double GetY(int y);
  int GetIX(double x);
  int GetIY(double y);

  bool ToProj(ref VD3 pt,out VD3 res);
  bool FromProj(ref VD3 prj, out VD3 pt);
  bool GetPoint(int ix,int iy,double d,out VD3 pt);
  bool GetPointSph(int ix,int iy,double d,out VD3 pt);
  bool From3DTo2dF(ref VD3 pt3d,out VD2 pt2d);
  bool FromSphTo2dF(ref VD3 pt3d, out VD2 pt2d);
 } 

	

}
