using System;

namespace melvania.dx.DxMeshProvider
{
	[System.Flags]
	public enum DXPAGES : short
	{
		PICK = 0x1,
		BOX = 0x2,
		MASK = 0x4,
		ALIGN = 0x8,
		SHOW = 0x10,
		PARS = 0x20,
		ACTRL = 0x40,
		/// <summary>
		/// Each page is a distinct bit, so + gives the same result as |, and ALL is 0x7F. A new
		/// page needs its own bit, no higher than 0x4000 for a short, and must be added to ALL.
		/// </summary>
		ALL = PICK + BOX + MASK + ALIGN +  SHOW + PARS+ACTRL
	};

	public enum AREA
	{
		SET_NORMAL,
		SET_UNCERTAIN,
		SET_FREE,
		RESERVED,
	}

	public enum CULLRESULT
	{
        CULLOUTSIDE,  //once vertex was outside cross-section Z or planes cliping
        CULLINSIDE,  //all vertex had appropriate Z and inside planes
        CULLINSIDESTRONG  //all vertex had appropriate Z and inside planes and all planes was complitely inside
    }


    /// <summary>Область обработки</summary>
    public enum EPriority
    {
        /// <summary>
        /// Values are 0, 1 and 2 in this order, so default(EPriority) is EVIP.
        /// </summary>
        EVIP,
        EOptimized,
        EHidden
    }
}
