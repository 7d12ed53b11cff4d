/*
 * Declares the contract for queued processing steps: IsReady reports whether the step's result is
 * available, and Finish completes it.
 */
using norlania.lib.math;
using melvania.processing.mflib.common;
using norlania.lib.math.geom;
using norlania.lib.math.io;
using melvania.processing.mflib.helper;
using System.Windows.Forms;
using melvania.processing.mflib.work;
using melvania.DxExport;
using melvania.processing.camera;
using melvania.lib.Interfaces;

namespace melvania.c3d2ptx
{
	interface ISPHTask
	{
		bool IsReady
		{
			get;
		}
		bool Finish();
	}
}
