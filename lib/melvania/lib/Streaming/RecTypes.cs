/*
 * Record type codes, plus tables that select a code by frequency index 0 to 2. Most codes are a
 * family offset plus a base number: R_Calib uses 3, 13 and 23, and R_Work uses 4, 14 and 24. The
 * families add 1000, 1100, 1200 or 1300 to these. The lookup methods check the index and then read
 * the matching three-entry table, and the precomputed variants add 100 to the code they select.
 */
using System;
using System.Collections;

namespace melvania.lib.Streaming {

[FlagsAttribute]
public enum RecType {
    R_Comment           = 0,
    R_Calib             = 3,
    R_Work              = 4,
    R_Distance          = 5,
	R_Calib_1			= 13,
    R_Work_1            = 14,
    R_Calib_2			= 23,
    R_Work_2            = 24,
    R_Distance_1        = 15,
        
    F_Improved          = 700,
    F_Compressed        = 800,

    /// <summary>
    /// Multi-frequency codes are 1000 plus the base code; for example R_WorkMF_1 is 1014.
    /// </summary>
    F_MultiFreq         = 1000,
    R_CalibMF           = 3 + F_MultiFreq,
    R_WorkMF            = 4 + F_MultiFreq,
    R_CalibMF_1         = 13 + F_MultiFreq,
    R_WorkMF_1          = 14 + F_MultiFreq,
    R_CalibMF_2         = 23 + F_MultiFreq,
    R_WorkMF_2          = 24 + F_MultiFreq,

    F_MFCompressed      = 1100,
    R_CalibMFC          = 3 + F_MFCompressed,
    R_WorkMFC           = 4 + F_MFCompressed,
    R_CalibMFC_1        = 13 + F_MFCompressed,
    R_WorkMFC_1         = 14 + F_MFCompressed,
    R_CalibMFC_2        = 23 + F_MFCompressed,
    R_WorkMFC_2         = 24 + F_MFCompressed,

    R_CalibMFC_S        = 5 + F_MFCompressed,
    R_CalibMFC_S_1      = 15 + F_MFCompressed,
    R_CalibMFC_S_2      = 25 + F_MFCompressed,

    F_MFC5              = 1200,
    R_CalibMFC5         = 3 + F_MFC5,
    R_WorkMFC5          = 4 + F_MFC5,
    R_CalibMFC5_1       = 13 + F_MFC5,
    R_WorkMFC5_1        = 14 + F_MFC5,
    R_CalibMFC5_2       = 23 + F_MFC5,
    R_WorkMFC5_2        = 24 + F_MFC5,
    R_CalibMFC5_S       = 5 + F_MFC5,
    R_CalibMFC5_S_1     = 15 + F_MFC5,
    R_CalibMFC5_S_2     = 25 + F_MFC5,

    F_Precomputed       = 1300,
    R_PrecomputedWork   = 4 + F_Precomputed,

    R_FormatDescriptor  = 2000,
}

public class RecTypes {
    // ================= array of types of record
    public static RecType[] WorkTypes =
    {
        RecType.R_Work,
        RecType.R_Work_1,
        RecType.R_Work_2
    };
    public static RecType[] CalibTypes =
    {
        RecType.R_Calib,
        RecType.R_Calib_1,
        RecType.R_Calib_2
    };
    public static  RecType[] WorkTypesMF = 
    {
        RecType.R_WorkMF,
        RecType.R_WorkMF_1,
        RecType.R_WorkMF_2
    };
    /// <summary>
    /// Holds the F_MFC5 codes 1204, 1214 and 1224.
    /// </summary>
    public static RecType[] WorkTypesMFC = 
    {
        RecType.R_WorkMFC5,
        RecType.R_WorkMFC5_1,
        RecType.R_WorkMFC5_2
    };
    public static RecType[] CalibTypesMF = 
    {
        RecType.R_CalibMF,
        RecType.R_CalibMF_1,
        RecType.R_CalibMF_2
    };
    /// <summary>
    /// Holds the F_MFC5 codes 1203, 1213 and 1223.
    /// </summary>
    public static RecType[] CalibTypesMFC = {
        RecType.R_CalibMFC5,
        RecType.R_CalibMFC5_1,
        RecType.R_CalibMFC5_2
    };
    /// <summary>
    /// Holds the F_MFC5 codes 1205, 1215 and 1225.
    /// </summary>
    public static RecType[] CalibTypesMFC_S = {
        RecType.R_CalibMFC5_S,
        RecType.R_CalibMFC5_S_1,
        RecType.R_CalibMFC5_S_2
    };

    /// <summary>
    /// Valid indexes are 0, 1 and 2, one for each table entry; any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static void CheckFreqIdx(int idx) {
        if ( idx < 0 || idx > 2 )
            throw new ArgumentOutOfRangeException("idx", idx, 
                "frequency index out of range");
    }
    public static RecType WorkType(int idx) {
        CheckFreqIdx(idx);
        return WorkTypes[idx];
    }
    public static RecType CalibType(int idx) {
        CheckFreqIdx(idx);
        return CalibTypes[idx];
    }
    /// <summary>
    /// Matches only the base and F_MultiFreq R_Calib codes (3, 13, 23, 1003, 1013 and 1023); the
    /// compressed and precomputed codes return false.
    /// </summary>
    public static bool IsCalib(RecType ty) {
        return ( ((IList)CalibTypes).Contains(ty) || 
                 ((IList)CalibTypesMF).Contains(ty) );
    }
    public static RecType WorkTypeMF(int idx) {
        CheckFreqIdx(idx);
        return WorkTypesMF[idx];
    }
    public static RecType WorkTypeMFC(int idx) {
        CheckFreqIdx(idx);
        return WorkTypesMFC[idx];
    }
    /// <summary>
    /// Adds 100 to the F_MFC5 work code. For example, index 0 gives 1204 + 100 = 1304, which equals
    /// R_PrecomputedWork.
    /// </summary>
    public static RecType WorkPrecomputed(int idx) {
        int PRECOMPUTED = 100;
        return WorkTypeMFC(idx) + PRECOMPUTED;
    }
    /// <summary>
    /// fbefore true selects 1203, 1213 or 1223; false selects 1205, 1215 or 1225.
    /// </summary>
    public static RecType CalibTypeMFC(int idx, bool fbefore) {
        CheckFreqIdx(idx);
        if ( fbefore ) {
            return CalibTypesMFC[idx];
        } else {
            return CalibTypesMFC_S[idx];
        }
    }
    /// <summary>
    /// For example, index 2 with fbefore false gives 1225 + 100 = 1325.
    /// </summary>
    public static RecType CalibTypePrecomputed(int idx, bool fbefore) {
        int PRECOMPUTED = 100;
        return CalibTypeMFC(idx, fbefore)+PRECOMPUTED;
    }
}

}
