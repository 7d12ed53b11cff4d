/*
 * Declares the entry points of a native point-file library, each as a static extern method bound
 * with the cdecl calling convention. None of them takes a file handle, so each call acts on
 * whatever file or scene the library itself has open. BWPointFile.SaveBitmapToFile, for example,
 * calls BWPAPI_Open, then BWPAPI_SaveBitmapToFile, then BWPAPI_Close in that order. The library is
 * loaded only at the first call, which is why the wrapper methods catch DllNotFoundException.
 */
using System;
using System.Runtime.InteropServices;


namespace Brimeto.Native
{
    internal class UnsafeNativeMethods
    {
        /// <summary>
        /// The string is marshalled with the default DllImport character set, and bool uses the
        /// default four-byte Win32 BOOL form.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_Open(String pszFilename, bool bWrite);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_IsVertical();

        /// <summary>
        /// Both indices are passed by reference, so the native side receives pointers and may write
        /// back to all three arguments.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_GetPoint(ref int columnIndex, ref int rowIndex, ref IntensityPoint returnPointP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_Close();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_GetCurrentPoint(ref IntensityPoint returnPointP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_SkipPoints(System.Int32 nSkipPoints);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_IsMeters();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_IsQuantizedR();

        /// <summary>
        /// [Out] asks the marshaller to copy element data back into the caller's array after the
        /// call; the caller must allocate it, since the native side cannot resize it.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_GetRow(int rowIndex, [Out] IntensityPoint[] returnBuffer);
 
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_GetColumn(int colIndex, [Out] IntensityPoint[] ptr);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_IsRegistered();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt16 BWPAPI_GetNumberRows();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt16 BWPAPI_GetNumberColumns();

        /// <summary>
        /// The double array is passed as a pointer to its first element, so it must be long enough
        /// for whatever the native side writes.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_GetCenter(Double[] returnPointP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BWPAPI_GetBounds(Double[] minP, Double[] maxP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 BWPAPI_GetPointCount();

        /// <summary>
        /// Width and height go through as 32-bit ints and the range as a 64-bit double; SaveTZS
        /// passes its column count as nSceneWidth.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_CreateScene(String pszSceneFile,
                                                    System.Int32 nSceneWidth,
                                                    System.Int32 nSceneHeight,
                                                    System.Double dRangeMax,
                                                    bool byMeter,
													bool bByColumn);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_PutRow(int rowIndex, [In] IntensityPoint[] pointBuffer);

        /// <summary>
        /// [In] marks the buffer as input only, so no data is requested back from the native side.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_PutColumn(int columnIndex, [In] IntensityPoint[] pointBuffer);

        /// <summary>
        /// Unlike GetPoint, the indices here are 16-bit, matching the ushort parameters of
        /// BWPointFile.PutPoint.
        /// </summary>
        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_PutPoint(ref UInt16 columnIndex, ref UInt16 rowIndex, ref IntensityPoint returnPointP);

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_NormalizeIntensities();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_CloseNewScene();

        [DllImport("BWPointFile80.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BWPAPI_SaveBitmapToFile(string imgFile);
    }
}
