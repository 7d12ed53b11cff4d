/*
 * Turns amplitude data into image files. SaveToFile converts a MemS map with ConvertToBMP at the
 * given scale and writes it through SaveBitmap, which maps a format name to an ImageFormat.
 * ConvertRItoBitmap and ConvertRItoJpeg load an RSPadCS from a file, take context from its
 * ScanRectData and image its bed array "A"; both swallow exceptions.
 */
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using norlania.lib.math.geom;

namespace norlania.lib.math.io
{
   public partial class SaveAmpPicture
   {
      public static void SaveToFile(MemS Amp,double scale,string OutName,string OutFormat)
      {
         using (Bitmap outPcr = ConvertToBMP(Amp, scale))
            SaveBitmap(outPcr,OutName,OutFormat);
      }

      public static void SaveBitmap(Bitmap bmp,string OutName,string OutFormat)
      {
         // Supporting file type
         string[] sflt = { "png", "bmp", "gif", "jpg", "jpeg", "tif",  "tiff" };
         // The name match ignores case, and an unknown name falls back to index 0, PNG.
         int i = Array.IndexOf(sflt, OutFormat.ToLower());
         if (i < 0) i = 0;

         ImageFormat[] ifmts = { ImageFormat.Png,
                                 ImageFormat.Bmp,
                                 ImageFormat.Gif,
                                 ImageFormat.Jpeg,
                                 ImageFormat.Jpeg,
                                 ImageFormat.Tiff,
                                 ImageFormat.Tiff };
         ImageFormat IFMT = ifmts[i];

         bmp.Save(OutName, IFMT);
         // Disposes the caller's bitmap after saving, so the caller must not use it afterwards.
         bmp.Dispose();

      }

      // 2004.12.19 modified
      public static Bitmap ConvertRItoBitmap(string _ri,out string _context)
      {
         Bitmap BMR = null;
         _context = null;
         // Any exception gives null, but _context may already hold the rect string if the failure
         // came after it was set.
         try
         {
            using (FileStream fmt = new FileStream(_ri, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fmt))
            {
               RSPadCS rspcs = new RSPadCS();
               bool bsuc = rspcs.LoadIn(br);
               if (!bsuc) return (null);
               _context = rspcs.CS.ScanRectData.SaveToString();
               BMR = ConvertToBMP(rspcs.RSP.GetBedArray("A"),0.1);
            }
         }
         catch { return (null); }
         return (BMR);
      }

      //2008.03.14 modified, added for use in manual rtfd diagnosis
      public static void ConvertRItoJpeg(string _ri, string _jpg,out int[] _context)
      {
         // _context stays null if loading fails, and exceptions are swallowed, so callers learn
         // the outcome only from _context and the output file.
         _context = null;
         try
         {
            FileStream fmt = new FileStream(_ri,FileMode.Open,FileAccess.Read);
            BinaryReader br = new BinaryReader(fmt);
            RSPadCS rspcs = new RSPadCS();
            bool bsuc = rspcs.LoadIn(br);
            fmt.Close();
            if (!bsuc) return;
            _context = rspcs.CS.ScanRectData.ToArray();
            Bitmap BMR = ConvertToBMP(rspcs.RSP.GetBedArray("A"), 1.0);
            BMR.Save(_jpg, ImageFormat.Jpeg);
            BMR.Dispose();
         }
         catch { }
      }
   }
}
