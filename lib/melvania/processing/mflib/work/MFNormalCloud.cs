/*
 * Estimates a surface normal at each interior range pixel of an RSPadM from neighbouring
 * distances, turns it into scanner space through the deflector, and writes three outputs: a colour
 * normal map, a grey histogram of normal directions (both bitmaps named from the output file), and
 * a BlockList of plane distance and direction processed into the point file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using melvania.lib.Interfaces;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;


namespace melvania.processing.mflib.work{
 /// <summary>
 /// Glued with MyMeshMaker
 /// as a set of functions
 /// </summary>
 public class MFNormalCloud {

  /// <summary>
  /// Meking cloud of normal vectors 
  /// </summary>
  /// <param name="RSP">patch subject</param>
  /// <param name="_defl">conversion object</param>
  /// <param name="OutPts">file name</param>
  public static void MakeCloud(RSPadM RSP, IRayDeflector _defl, string OutPts){
   PTBFileSave outPts = new PTBFileSave(OutPts,100);

   // Base name for both bitmaps: "_nmap.bmp" gets the normal map, ".bmp" the direction histogram.
   string zname = IO.GetFullNameWithoutExtension(OutPts);
 

   MemI dist = (MemI) RSP.GetBedArray("D");
   MemS amp = (MemS) RSP.GetBedArray("A");  

   GridRect Grid = RSP.Grid;
   int szNormal = 512;
   double maxNorm = 100000;
   BlockList ptl = new BlockList(szNormal, maxNorm);
   int[,] n_bitmap = new int[szNormal*2,szNormal];
   Bitmap bmp = new Bitmap(dist.NX,dist.NY,PixelFormat.Format24bppRgb);

   // The outer ring of pixels is skipped, so all four neighbour reads stay inside the array.
   for(int uX=1; uX<dist.NX-1; uX++){
    for(int uY=1; uY<dist.NY-1; uY++){
     int iD=dist[uX,uY];
     if (iD==0) continue;
     int dl= dist[uX+1,uY], dr=dist[uX-1,uY],du=dist[uX,uY+1],dd=dist[uX,uY-1];
     int di=2, dj=2;
     // A missing neighbour is replaced by the centre distance and its divisor drops to 1, giving a
     // one-sided difference; with both neighbours on an axis missing, the point is skipped.
     if (dl==0) {dl = iD;di--;}
     if (dr==0) {dr = iD;di--;}
     if (du==0) {du = iD;dj--;}
     if (dd==0) {dd = iD;dj--;}
     if (di==0 || dj==0)continue;
     // coord axis: Z=ray from scanner to point, X -- central horizontal, Y-- centlam vertic
     // Grid ptr
     double Alpha= Grid.XGrid.IToD(uX);// horizontal coord, rad
     double Beta= Grid.YGrid.IToD(uY)-Math.PI / 2;// vert coord
     VD3 P1d=new VD3(Alpha, Beta, iD);
     VD3 Pt1;
     _defl.FromProj(ref P1d,out Pt1);

     double dnx=(dl-dr)/di;
     double dny=(du-dd)/dj;
     double drho_x = iD * Math.Cos(Beta)* Grid.DX;
     double drho_y = iD*Grid.DY;
     // Dividing by the arc length of one grid step at this distance (horizontal step shortened by
     // cos Beta) turns differences into slopes.
     dnx /= drho_x;
     dny /= drho_y;
     double dl1=MyMath.pyth(1,dnx,dny);
     // dl1 is 1/cos of the tilt from the ray; above 3 (about 70.5°) the point is dropped.
     if(dl1>3.0)continue;        
     VD3 np1 = new VD3(Pt1.X/iD,Pt1.Y/iD,Pt1.Z/iD);
     double ct=MyMath.pyth(Pt1.Y,Pt1.X);
     VD3 np2 = new VD3(Pt1.Y/ct,-Pt1.X/ct,0);
     VD3 np3 = new VD3(-Pt1.X*Pt1.Z/iD/ct,-Pt1.Y*Pt1.Z/iD/ct,ct/iD);
     double dx1=(np1.X-np2.X*dnx-np3.X*dny)/dl1;
     double dy1=(np1.Y-np2.Y*dnx-np3.Y*dny)/dl1;
     double dz1=(np1.Z-np2.Z*dnx-np3.Z*dny)/dl1;
     double phi1= Math.Atan2(dy1,dx1)/2.0/Math.PI;
     double psi1= Math.Atan2(dz1, MyMath.pyth(dy1, dx1))/Math.PI+0.5;
     if(phi1<0.0) phi1 = phi1 + 1;
     // rho2 is the projection of the point onto the unit normal, the plane's distance from the
     // scanner.
     double rho2 = dx1*Pt1.X + dy1*Pt1.Y + dz1*Pt1.Z;
     int phy0=(int)(phi1*2*szNormal);//col
     int psi0=(int)(psi1*szNormal);//raw
     // psi1 reaches 1 for a straight-up normal, so that bin is clamped to the last row.
     if (psi0>=szNormal) psi0 = szNormal-1;
     n_bitmap[phy0,psi0]++;
     bmp.SetPixel(uX,(dist.NY-1-uY), Norm2Color(dx1,dy1,dz1));
     ptl.Add(rho2, phi1, psi1);
    }
   }
   bmp.Save(zname+"_nmap.bmp",ImageFormat.Bmp);
   bmp.Dispose();
   using(Bitmap pic=new Bitmap(2*szNormal,szNormal,PixelFormat.Format24bppRgb)){
    for(int i=0; i<2*szNormal; i++) {
     for(int j=0; j<szNormal; j++){
      double l = n_bitmap[i,j];
      // l/(l+16) compresses counts: 16 hits give 127, and the value stays under 255.
      l = 255 * l / (l+16);
      int pix= Math.Min((int) l,255);
      pic.SetPixel(i,j,Color.FromArgb(pix, pix, pix));
     }
    }

    pic.Save(zname+".bmp",ImageFormat.Bmp);
   }


   ptl.Process(OutPts, outPts);
   outPts.Close();
  }




  /// <summary>
  /// Maps each component from -1..1 to 0..254, clamped; 0 gives 127.
  /// </summary>
  static Color Norm2Color(double _nx,double _ny,double _nz){
   _nx = (_nx + 1) * 127;
   _ny = (_ny + 1) * 127;
   _nz = (_nz + 1) * 127;
   int i1 = Math.Min(255, Math.Max(0, (int) _nx)); 
   int i2 = Math.Min(255, Math.Max(0, (int) _ny)); 
   int i3 = Math.Min(255, Math.Max(0, (int) _nz)); 
   return Color.FromArgb(i1,i2,i3); 
  }

 }



}
