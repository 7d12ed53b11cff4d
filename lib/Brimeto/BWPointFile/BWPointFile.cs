using System;

using Brimeto.Native;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace Brimeto.BWPointFile
{
    /// <summary>
    /// Wrapper class for BWPointFile.DLL, Brimeto Laser 3D scanning point file.
    /// This managed code class provides developers with the ability to determine information about
    /// Laser 3D output point files, and read those individual points or device row/columns.
    /// <summary>
    public class BWPointFile
    {
        const float METER_TO_FEET = 3.28084f;
        const float FEET_TO_METER = 0.3048f;

        /// <summary>
        /// Filled by CreateScene; none of the methods below read them back.
        /// </summary>
        int			nNumberColumns;
        int			nNumberRows;
        bool		bVerticalRaster;
        string		sFilename;
        bool        bUseMeter;
        double      fRangeMax;

        /// <summary>
        /// This function creates a new Brimeto Laser 3D point file used to save scan data within a fixed 
        /// size grid.  It is more efficient to create the new file once with its dimensions fixed at creation 
        /// time.  Once the new file is created point file information can be interated by row or column
        /// or have array blocks of data added to it by FMB, Brimeto's Place mapping software.
        /// <summary>
        public int CreateScene(string filename, int nSceneWidth, int nSceneHeight, bool bByColumn)
        {
            // Width is stored as the row count and height as the column count.
            nNumberColumns = nSceneHeight;
            nNumberRows = nSceneWidth;

            sFilename = filename;
            bVerticalRaster = bByColumn;

		   try
		   {
                // This overload always asks the native side for range 100 and metres;
                // bByColumn sets the order.
                int status = UnsafeNativeMethods.BWPAPI_CreateScene(filename, nSceneWidth, nSceneHeight, 100.0, true, bByColumn);
                return status;
            }
            catch(System.DllNotFoundException)
            {
                // A missing native DLL is reported as 0 rather than thrown, and every method below
                // does the same, so 0 may mean either a native status or no DLL.
                return 0;
            }
        }

        public int CreateScene(string filename, int nSceneWidth, int nSceneHeight, bool bMeter, bool bByColumn)
        {
            nNumberColumns = nSceneHeight;
            nNumberRows = nSceneWidth;

            sFilename = filename;
            bVerticalRaster = bByColumn;

            bUseMeter = bMeter;
            // The feet range 328.084 is the metre range 100 times 3.28084.
            if (bMeter)
                fRangeMax = 100.0;
            else
                fRangeMax = 328.084;

           try
           {
                int status = UnsafeNativeMethods.BWPAPI_CreateScene(filename, nSceneWidth, nSceneHeight, fRangeMax, bMeter, bByColumn);
                return status;
            }
            catch(System.DllNotFoundException)
            {
                return 0;
            }
         }

        public int CreateScene(string filename, int nSceneWidth, int nSceneHeight, double RangeMax, bool bMeter, bool bByColumn)
        {
            nNumberColumns = nSceneHeight;
            nNumberRows = nSceneWidth;

            sFilename = filename;
            bVerticalRaster = bByColumn;

            bUseMeter = bMeter;
            fRangeMax = RangeMax;

           try
           {
                int status = UnsafeNativeMethods.BWPAPI_CreateScene(filename, nSceneWidth, nSceneHeight, RangeMax, bMeter, bByColumn);
                return status;
            }
            catch(System.DllNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Create new Point File by rows; filename and attributes are already set by CreateScene.
        /// <summary>
        public int PutRow(int rowIndex, IntensityPoint[] pointBuffer)
        {
            try
            {
                // Meant for use between CreateScene and CloseScene. The buffer is marshalled in
                // only, so native changes to it are not copied back.
                int status = UnsafeNativeMethods.BWPAPI_PutRow(rowIndex, pointBuffer);
                return status;
            }
            catch(System.DllNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Create new Point File by columns; filename and attributes are already set by CreateScene.
        /// <summary>
        public int PutColumn(int colIndex, IntensityPoint[] pointBuffer)
        {
            try
            {
                int status = UnsafeNativeMethods.BWPAPI_PutColumn(colIndex, pointBuffer);
                return status;
            }
            catch(System.IndexOutOfRangeException)
            {
                return 0;
            }
            catch(System.DllNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Create new Point File by points; filename and attributes are already set by CreateScene.
        /// <summary>
        public int PutPoint(ref ushort columnIndex, ref ushort rowIndex, ref IntensityPoint pointP)
        {
            try
            {
                // The indices and the point go by reference, so the native side can change them.
                int status = UnsafeNativeMethods.BWPAPI_PutPoint(ref columnIndex, ref rowIndex, ref pointP);
                return status;
            }
           catch (System.DllNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Normalize intensity values; .  
        /// For best results call after creating point file by columns or rows or points.
        /// <summary>
        public int NormalizeIntensities()
        {
 	        try
	        {
                return 1;
            }
            catch(System.DllNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Closes the new Brimeto Laser 3D point file created by CreateScene and write all the 
        /// buffered data to disk.  You must call this function or the new data file will not be complete.
        /// <summary>
        public int CloseScene()
        {
            try
            {
                int status = UnsafeNativeMethods.BWPAPI_CloseNewScene();
                return status;
            }
            catch(System.DllNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Save Bitmap to file.  This function is used for testing purposes for new upcoming features.
        /// Calls native BWPointFile80.dll  BWPAPI_SaveBitmapToFile.
        /// <summary>
        public int SaveBitmapToFile(string tzsFile, string imgFile)
        {
            try
            {
                int status = UnsafeNativeMethods.BWPAPI_Open(tzsFile, false);
                int save = UnsafeNativeMethods.BWPAPI_SaveBitmapToFile(imgFile);
                status = UnsafeNativeMethods.BWPAPI_Close();
                // The save's status is returned; the open and close statuses are dropped.
                return save;
            }
            catch(System.DllNotFoundException)
            {
                return 0;
            }
        }
    }
}
