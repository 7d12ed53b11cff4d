/*
 * Plans and runs an azimuth photo series for a camera mounted on a pan axis. The planner turns
 * each area into a pan segment and covers the segments with the fewest frames of width HAngle. It
 * then reorders the frames to cut travel and normalizes them to [0,360). Each series method moves
 * the pan to every frame, waits for the reading to settle, shoots with the measured angle, and
 * collects the archives through FinishSeries. Progress goes to the shared callback as ACT_* codes.
 * The public m_StopRequest flag is checked between steps and cleared when a series ends.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.ScanLib;
using norlania.lib.system;
using JetBrains.Annotations;
using melvania.lib.Interfaces;

namespace melvania.sc.HWCameras
{
	/// <summary>
	/// Hardware part of FBCameraHelper
	/// </summary>
	public class FBCameraHelper : FunctionalBlock, ICameraHelper, INFrame
	{
		/// <summary>
		/// Codes passed to the callback. A series sends STARTED first, then STARTSHOT and ENDSHOT
		/// for each shot, one more ENDSHOT after FinishSeries succeeds, and FINISHED in every case,
		/// even after a stop or an exception.
		/// </summary>
		public const int ACT_STARTED = 0;
		public const int ACT_FINISHED = 1;
		public const int ACT_STARTSHOT = 2;
		public const int ACT_ENDSHOT = 3;

        /// <summary>
        /// Sent just before a series loop breaks because MakeScanShot or MakeStreamShot returned
        /// false.
        /// </summary>
        public const int ACT_FAILURE = 4;

		[NotNull]
		readonly FBCameraBase m_camera;

		[NotNull]
		readonly IAzimuthAxis m_pan;
		
		/// <summary>
		/// Last parameters given to SetCameraScanParams; NewScan and SyncDownParameters push this
		/// object to the camera again.
		/// </summary>
		CameraParams m_cameraParams;
		
		private Action<int> _callBack;

		/// <summary>
		/// True only while a series loop is active; each series method's finally block sets it back
		/// to false.
		/// </summary>
		protected bool m_PhotoSeriesRunning;

		/// <summary>
		/// Set by SetStopRequest and cleared only when a series finishes, so a request made while
		/// no series is running stays set and stops the next series at its first check.
		/// </summary>
		public bool m_StopRequest;

		public IHWCamera GetCamera() { return m_camera; }

		/// <summary>
		/// Outside emulation the camera callback is replaced with a no-op, so camera messages are
		/// dropped until SetCallBack installs a real handler.
		/// </summary>
		public FBCameraHelper(FBCameraBase _camera, [NotNull] IAzimuthAxis _az)
		{
			OptimalBrightness = 90;
			TWait = 3.0;
			ConnectEveryShot = false;
			AdjustEveryShot = false;
			NFrame = 8;
			m_pan=_az;
			m_camera = _camera;
			if (!HWDebugging.EmulationMode)
				m_camera.CallBack = x => { };
		}


		public CameraParams GetCameraScanParams()
		{			
			return m_cameraParams;
		}

		/// <summary>
		/// Copies the scan settings into the helper's properties. The horizontal step comes from
		/// the parameters only when ForceHorizontalStep is set; otherwise it comes from the camera.
		/// DirAngle always comes from the camera.
		/// </summary>
		public void SetCameraScanParams(CameraParams _params)
		{  
            m_cameraParams=_params;
			MakeSeriesBeforeScan = _params.MakeSeriesBeforeScan;
			if(_params.ForceHorizontalStep)
				HAngle = _params.HorizontalStep;
			else
				HAngle = m_camera.HAngle;
			DirAngle = m_camera.DirAngle;
			TWait = _params.TWait;
			ConnectEveryShot = _params.ConnectEveryShot;
			OptimalBrightness = _params.OptimalBrightness;
			NFrame = _params.NFrame;
			AdjustEveryShot = _params.AdjustEveryShot;
			m_camera.SetParameters(_params);
		}

		public void InitializeCamera()
		{
			m_camera.UpdateCameraStatus();
			m_camera.InitializeHardware();
		}

		public bool MakeSeriesBeforeScan { get; set; }
		public int OptimalBrightness { get; set; }
		public double HAngle { get; set; }
		public double DirAngle { get; set; }
		public double TWait { get; set; }
		public bool ConnectEveryShot { get; set; }
		public bool AdjustEveryShot { get; set; }

		public CameraStatus CameraStatus
		{
			get
			{
				// In emulation mode a missing camera reports On instead of failing on the null
				// reference.
				if (HWDebugging.EmulationMode && m_camera == null)
					return CameraStatus.On;

                return m_camera.GetCameraStatus();
			}
		}

		/// <summary>
		/// Truncates toward zero, so a camera HAngle of 38.7 gives 38.
		/// </summary>
		public int DefaultHAngle { get { return (int)m_camera.HAngle;} }
		public int NFrame { get; set; }
		public bool ScanPhotoRequested { get { return MakeSeriesBeforeScan;} }

		public CameraStatus GetCameraStatus()
		{ return m_camera.GetCameraStatus(); }

		public CameraStatus UpdateCameras()
		{
            return m_camera.UpdateCameraStatus();
		}

		public void Disconnect()
		{
			m_camera.Disconnect();
		}

		/// <summary>
		/// The helper's HAngle and DirAngle are written after SetParameters, so they are the last
		/// values set on the camera before PrepareCameraForScan.
		/// </summary>
		public void NewScan(string folder)
		{
			m_camera.SetParameters(m_cameraParams);
			m_camera.HAngle = HAngle;
			m_camera.DirAngle = DirAngle;
			m_camera.PrepareCameraForScan(folder);
		}

		public void SyncDownParameters()
		{
			m_camera.SetParameters(m_cameraParams);
		}

		/// <summary>
		/// Starts from the pan position read now and logs how many seconds the whole series took,
		/// including planning, moves and FinishSeries.
		/// </summary>
		public List<string> MakeSeries( double pantarget, double[][]areas, out List<string> files)
		{
			files = null;
			double pancurrent = GetCurPan();
		    var startTime = DateTime.Now;
			var results = MakeSeries( pancurrent,pantarget, areas, out files);
		    var endTime = DateTime.Now;
		    var tseries = endTime.Subtract(startTime);
		    LogWin.Default.Log.WriteLine("Time for MakeSeries: {0}", tseries.TotalSeconds);
		    return results;
		}

		public bool IsSeriesRunning { get { return IsPhotoSeriesRunning; } }
		public bool IsPhotoSeriesRunning { get { return m_PhotoSeriesRunning; } }

		/// <summary>
		/// The same handler is given to the camera, so the helper's ACT_* codes and the camera's
		/// own messages reach one receiver.
		/// </summary>
		public void SetCallBack(Action<int> _act)
		{
			_callBack = _act;
			m_camera.CallBack = _act;
		}

		public void CallBack(int msg)
		{
			if (_callBack != null)
				_callBack(msg);
		}

		#region PhotoSeries
		/// <summary>
		/// Sets the helper flag and also forwards the stop to the camera, so a shot already in
		/// progress can be stopped as well as the loop.
		/// </summary>
		public void SetStopRequest()
		{
			LogWin.Default.Log.WriteLine("**STOP** FBCameraHelper SetStopRequest() start");
			m_StopRequest = true;
			m_camera.SetStopRequest();
			LogWin.Default.Log.WriteLine("**STOP** FBCameraHelper SetStopRequest() end");
		}
		
		double GetCurPan()
		{
		    return m_pan.GetPosition();     
		}

        /// <summary>
        /// Moves by the shortest signed difference. A target of 350 from 10 gives dang = 340 −
        /// round(340/360)·360 = −20, so the axis turns 20 degrees backward instead of 340 forward.
        /// </summary>
        void PanGoto(double _ang)
		{
            
            if(HWDebugging.EmulationMode) return;
            m_pan.FindAxisIndex(true);
			LogWin.Default.Log.WriteLine("Movement step in CameraHelper: {0:F3} deg", _ang);
            var speed=m_pan.GetTargetingSpeed();
            var curang=m_pan.GetPosition();
            var dang=_ang-curang;
            dang = dang - Math.Round(dang/360.0)*360.0;

            m_pan.MoveRelative(dang, speed,m_pan.Acceleration);
        }

		/// <summary>Finds best angles to take photographs of Areas</summary>
		protected List<double> GetBestAngles( double pancurrent, double pantarget, double[][] areas)
		{
			// Each area is read as a pan range in [0] and [1], plus two values in [2] and [3]
			// whose midpoint picks the side. A midpoint in [0,180) adds 0 and any other midpoint
			// adds 180, and DirAngle is subtracted in both cases.
			List<double[]> SegmentList = new List<double[]>();

			foreach( double[] area in areas)
			{
				double middle = (area[2]+area[3])/2.0;
				double dir = (middle >= 0 && middle < 180) ? 0 : 180;
                dir -= DirAngle;
				// который к пантажвижению ближе
				dir -= Math.Floor( (area[0]+dir)/360.0)*360.0;
				SegmentList.Add(new double[] {area[0] + dir, area[1] + dir});
			}
			
			List<double> angles = FindAngles(SegmentList, HAngle);
			
			// Frames may exceed 360 after planning and reordering; this maps each one into [0,360)
			// for PanGoto.
			return ImproveAngles(angles, pancurrent,pantarget).ConvertAll(x => x - 360*Math.Floor(x/360));
		}

		/// <summary>Reverses or permutes angles to minimize mechanical movements</summary>
		protected List<double> ImproveAngles( List<double> angles, double StartPan, double EndPan)
		{
			// Expects a non-empty, ascending list as built by FindAngles.
			int N=angles.Count;
            
	
			// When the frames span half a turn or more, the list is rotated to begin at the first
			// angle at or past a point just after the start pan. The split point is first moved by
			// whole turns into the range the list covers.
			if (angles[N-1] - angles[0] >= 180)
			{
				// Second part has precedence over first

				double splitpoint = StartPan+1.0; // Just after start
				if (splitpoint <= angles[N-1]-360) splitpoint += 360; 
				if (splitpoint > angles[0]+360) splitpoint -= 360;

				int idx = angles.FindIndex(x => x >= splitpoint);
				if (idx < 0) idx = N;
				var angs = new List<double>();
				for (int i=0; i<N; i++)
				{
					angs.Add( angles[(i+idx)%N] + (i < idx ? 360 : 0) );
				}
				angles = angs;
			}
            	
			// D1 is the wrapped travel if shooting keeps this order, from the start pan to the
			// first frame and from the last frame to the end pan. D2 is the travel for the
			// reversed order.
			double D1 = hdist(angles[0]-StartPan)+hdist(angles[N-1]-EndPan);
			double D2 = hdist(angles[0]-EndPan)+hdist(angles[N-1]-StartPan);

			// The list is reversed only when that saves more than 5 degrees, so near-ties keep the
			// ascending order.
			if (D1 > D2+5) angles.Reverse();
			
			return angles;
		}

		/// <summary>Finds minimal number of angles to cover hole azimutal range of segments</summary>
		/// <param name="Segments">List of segments to cover</param>
		/// <param name="hstep">Horizontal angle of image</param>
		/// <returns>List of angles</returns>
		List<double> FindAngles( List<double[]> Segments, double hstep)
		{
			// Sorting by start lets one pass track the furthest end reached so far (reg) and
			// measure each gap from it rather than from the previous segment.
			Segments.Sort((a, b) => a[0].CompareTo(b[0]));
			int N = Segments.Count;
			
			// Find largest gap

			double maxgap = -1;
			double reg = Segments[0][1];
			int maxgapndx = 0;
			for( int i=1 ; i<N ; i++ )
			{
				double gap = Segments[i][0] - reg;
				reg = Math.Max(reg, Segments[i][1]);
				if (gap > maxgap)
				{
					maxgap = gap;
					maxgapndx = i;
				}
			}
			{
				// The wrap-around gap runs from the furthest end back to the first start plus 360.
				// If it is the largest, the walk starts at segment 0 with no wrap.
				double gap = Segments[0][0] + 360.0 - reg;
				if (gap > maxgap)
				{
					maxgap = gap;
					maxgapndx = 0;
				}
			}
		
			double delta = 0.0; // Set any value here. It does not seem to be very important ... 
			List<double> angles = new List<double>();
			
			// No positive gap anywhere means the segments overlap all the way round, so the full
			// circle is split evenly. With hstep 40, n = ceil(9) = 9 frames at 0, 40, …, 320.
			if (maxgap <= 0)
			{
				// Fully covered - ajust the angle

				int n = (int)Math.Ceiling(360.0/hstep);
				for( int i=0 ;  i < n ; i++ )
				{
					angles.Add(360.0/n * i + delta);
				}
			}
			else
			{	
				// Current segment

                double r1 = Segments[maxgapndx][0];
				double r2 = Segments[maxgapndx][1];

				// Walks the segments once in a ring, starting at the segment just after the
				// largest gap. Segments reached after wrapping get +360 so positions keep rising.
				for( int ii=1 ; ii < N ; ii++ )
				{
					double correction = 0.0;

					int i = maxgapndx+ii;
					if (i >= N) { i -= N; correction = 360.0; }

					double s1 = Segments[i][0]+correction;
					double s2 = Segments[i][1]+correction;

					// These are the frames the current cluster [r1,r2] needs. The next segment is
					// merged into the cluster when it starts before those frames end (r3).
					// Otherwise the cluster is closed with its frames centred in equal parts. For
					// example, [10,50] then [60,80] with hstep 40 gives NC_1 = 1 and r3 = 50. 60
					// is not below 50, so 30 is emitted and a new cluster [60,80] starts.
					int NC_1 = (int)Math.Ceiling((r2-r1)/hstep);  // first image
					double r3 = r1 + NC_1*hstep;

					if (s1 < r3)
						r2 = Math.Max(r2,s2);
					else
					{
						// Appending intermediate angles
						double q = (r2-r1)/NC_1;
						for(int j=0 ; j<NC_1 ; j++)
							angles.Add(r1 + (j+0.5)*q + delta);

						r1 = s1;
						r2 = s2;
					}
				}

				// Emits frames for the last open cluster. Continuing the example, [60,80] needs
				// ceil(20/40) = 1 frame at 70, so the result is [30,70]. With hstep 60 the two
				// segments merge into [10,80], giving 2 frames at 27.5 and 62.5.
				int NC = (int)Math.Ceiling((r2-r1)/hstep);

				double q1 = (r2-r1)/NC;
				for( int i=0 ; i<NC ; i++)
					angles.Add( r1 + (i+0.5)*q1 + delta);					
			}
			
			return angles;
		}

		/// <summary>
		/// Wrapped angular distance in [0,180]; for example, 350 gives |350 − 360| = 10.
		/// </summary>
		private double hdist(double a) { return Math.Abs(a-Math.Round(a/360.0)*360.0); }

		/// <summary>
		/// Shoots once at the current pan without moving. If the camera is not on, it returns empty
		/// lists and sends only STARTED and FINISHED. The shot's success flag is not checked.
		/// </summary>
		public List<string> MakeSingleShot(out List<string> files)
		{
			double angle = GetCurPan();
			
			CallBack(ACT_STARTED);
			var res = new List<string>();

			if (!m_camera.CheckCameraOn())
			{
				files = new List<string>();
				CallBack(ACT_FINISHED);
				return res;
			}
			
			CallBack(ACT_STARTSHOT);
			m_camera.MakeScanShot(angle);
			CallBack(ACT_ENDSHOT);

			var zippedFilesList = m_camera.FinishSeries(out files);
			
			CallBack(ACT_FINISHED);

			return zippedFilesList;
		}


        List<string> AddAnglesAfter(List<string> cres, List<string>AnglesAfter)
       {
            // Appends "angle:" to each archive name only when there is exactly one angle per name;
            // otherwise the list is returned unchanged. The list passed in is changed in place.
            if (cres.Count != AnglesAfter.Count)
                return cres;
            for (int i = 0; i < cres.Count; i++)
                {
                    string zipname = cres[i];
                    string angstr = AnglesAfter[i] + ":";
                    zipname = zipname + angstr;
                    cres[i] = zipname;
                }
            return cres;
           
       }
		/// <summary>
		/// With no areas the pan still goes to the target, and both the result and files are null.
		/// </summary>
		public List<string> MakeSeries(double pancurrent, double pantarget, double[][] areas, 
			out List<string> files)
		{
            files = null;

            if (areas.Length == 0)
            {
                HWEnv.WriteLine("Empty Areas - nothing to take photographs of");
                PanGoto(pantarget);
                return null;
            }
            
			HWEnv.WriteLine("======= Camera Settings: =======");
			StructTools.WriteAllProperties(m_cameraParams, HWEnv.Log);
			HWEnv.WriteLine("================================");

			HWEnv.WriteLine("MakeSeries stabilization twait:{0}; accuracy:{1}; count:{2}",
				HWDebugging.MotorStabilizationTime,
				HWDebugging.MotorStabilizationAccuracy,
				HWDebugging.MotorStabilizationCount);

			HWEnv.WriteLine("PanCurrent: {0} PanTarget: {1} DirAngle: {2}", pancurrent, pantarget, DirAngle);

			List<double> angles = GetBestAngles( pancurrent, pantarget, areas);

			files = new List<string>();
			
			bool photomade = false;
			bool shotdone = true;
            List<string> zippedFilesList = null;
            List<string> AnglesAfter = new List<string>();

            // A camera set writes one file per camera into each archive, so each shot adds that
            // many angle tags and the count matches what AddAnglesAfter checks.
            int filesInOneZip=1;
            if (m_camera is ICameraSet) filesInOneZip=((ICameraSet)m_camera).GetCameraNames().Count;
            
			try
			{

				CallBack(ACT_STARTED);
				
				m_camera.CheckCameraOn();
				
				// Photo
				
                m_PhotoSeriesRunning=true;
				for (int i=0; i < angles.Count; i++)
				{
					// Cleared at the top of every pass, so it is still true in finally only if the
					// loop ran to its end. A stop, a failed shot or an exception in any pass skips
					// FinishSeries.
					photomade = false;
					
					double current = angles[i];
					// Maps the planned angle into [−180,180]; for example, 350 becomes −10.
					double angle = (current) - Math.Round(current / 360.0) * 360.0;

					if (TestStopRequest()) break;
					
					PanGoto(angle);
					
					if (TestStopRequest()) break;

					// The shot is tagged with the settled pan reading rather than the planned
					// angle.
					angle = WaitForStabilization();

					LogWin.Default.LogEx.WriteLine("Taking image {0} of {1} at angle {2:F2}", i+1, angles.Count, angle);

					CallBack(ACT_STARTSHOT);
					shotdone = m_camera.MakeScanShot(angle);

		            var pangle=GetCurPan();

                    // Both angles are moved into [0,360) before comparing, and a difference over
                    // 180 is wrapped. For example, angle 359.5 and pan 0.3 give de = −359.2, which
                    // becomes 0.8. Drift over 1 degree is logged as an error.
                    if(angle<0) angle+=360;
                    if (pangle < 0) pangle += 360; 
		            double de=pangle - angle;
                    if(Math.Abs(de)>180)
                        de=de>0?360-de:360+de;
                    if (Math.Abs(de) > 1)
                        HWEnv.WriteErrorLine("Warning pan moved from initial position by {0:F3} degrees", de);
                    else
                        HWEnv.WriteLine("Image angle after the shot differs by {0:F3} degrees", de);
		            
                    if (!shotdone)
					{
                        CallBack(ACT_FAILURE);
						break;
					}

                    // Uses the pan read after the shot, formatted to three decimals.
                    for (int j = 0; j < filesInOneZip; j++)
                        AnglesAfter.Add(String.Format("{0:F3}",pangle));
					CallBack(ACT_ENDSHOT);
					photomade = true;
				}
			}
			finally
			{
				// The series is finished only if no stop arrived, including one that arrived
				// during the last shot. Errors from the final move or FinishSeries are logged
				// instead of thrown, so the flags below are still reset.
				if (photomade && !TestStopRequest())
				{
					try
					{
						PanGoto(pantarget);
                        zippedFilesList = m_camera.FinishSeries(out files);
                        zippedFilesList=AddAnglesAfter(zippedFilesList, AnglesAfter);
						CallBack(ACT_ENDSHOT);
					}
					catch(Exception exp)
					{
						HWEnv.WriteErrorLine("***Error on Camera FinishSeries: {0} ", exp.Message);
					}
				}

                m_PhotoSeriesRunning = false;
                m_StopRequest = false;
				CallBack(ACT_FINISHED);
			}
			return zippedFilesList;
		}

        /// <summary>
        /// The cast throws InvalidCastException unless the camera is an FBDMMCameraSet. This method
        /// has no drift check after each shot and adds no angle tags to the archive names.
        /// </summary>
        public List<string> MakeStreamSeries(double pancurrent, double pantarget, double[][] areas,
	     out List<string> files)//// it will be used only for dmm cameras
        {
            FBDMMCameraSet dmmcams = (FBDMMCameraSet)m_camera;
            files = null;

            if (areas.Length == 0)
            {
                HWEnv.WriteLine("Empty Areas - nothing to take photographs of");
                PanGoto(pantarget);
                return null;
            }

            HWEnv.WriteLine("PanCurrent: {0} PanTarget: {1} DirAngle: {2}", pancurrent, pantarget, DirAngle);

            List<double> angles = GetBestAngles(pancurrent, pantarget, areas);

            files = new List<string>();

            bool photomade = false;
            bool shotdone = true;
            List<string> zippedFilesList = null;

            try
            {

                CallBack(ACT_STARTED);

                m_camera.CheckCameraOn();

                // Photo
                m_PhotoSeriesRunning = true;
                for (int i = 0; i < angles.Count; i++)
                {
                    photomade = false;

                    double current = angles[i];
                    double angle = (current) - Math.Round(current / 360.0) * 360.0;

                    if (TestStopRequest()) break;

                    PanGoto(angle);

                    if (TestStopRequest()) break;

                    angle = WaitForStabilization();

                    LogWin.Default.LogEx.WriteLine("Taking image {0} of {1} at angle {2:F2}", i + 1, angles.Count, angle);

                    CallBack(ACT_STARTSHOT);
                    shotdone = dmmcams.MakeScanShot(angle);
                    if (!shotdone)
                    {
                        CallBack(ACT_FAILURE);
                        break;
                    }
                    else CallBack(ACT_ENDSHOT);
                    photomade = true;
                }
            }
            finally
            {
                if (photomade && !TestStopRequest())
                {
                    try
                    {
                        PanGoto(pantarget);
                        zippedFilesList = m_camera.FinishSeries(out files);
                        CallBack(ACT_ENDSHOT);
                    }
                    catch(Exception exp)
                    {
                        HWEnv.WriteErrorLine("***Error on Camera FinishSeries: {0} ", exp.Message);
                    }
                }

                m_PhotoSeriesRunning = false;
                m_StopRequest = false;
                CallBack(ACT_FINISHED);
            }
            return zippedFilesList;
        }

        /// <summary>
        /// Streams from one camera of the set: index 0 when first_camera is true, otherwise 1. The
        /// camera's frame count is saved here and restored in finally.
        /// </summary>
        public List<string> MakeOneCameraStreamSeries(double pancurrent, double pantarget, double[][] areas,
	               out List<string> files, bool first_camera,int NFrameEx)//// it will be used only for dmm cameras
        {
            FBDMMCameraSet dmmcams = (FBDMMCameraSet)m_camera;
            files = null;

            if (areas.Length == 0)
            {
                HWEnv.WriteLine("Empty Areas - nothing to take photographs of");
                PanGoto(pantarget);
                return null;
            }

            HWEnv.WriteLine("PanCurrent: {0} PanTarget: {1} DirAngle: {2}", pancurrent, pantarget, DirAngle);

            List<double> angles = GetBestAngles(pancurrent, pantarget, areas);

            files = new List<string>();

            bool photomade = false;
            bool shotdone = true;
            List<string> zippedFilesList = null;
            int cameraId;
            cameraId = first_camera ? 0 : 1;
            var camera = dmmcams.GetCamera(cameraId);
             int nframe=((INFrame)camera).NFrame;

            try
            {
                dmmcams.CameraOn(cameraId);
                // A failed CameraOn or stream start goes straight to finally. There the frame
                // count is restored, FINISHED is sent with no STARTED before it, and
                // StopVideoStream and CameraOff are still called.
                if (!camera.StartVideoStream()) throw new Exception("StartVideoStream failed");

                CallBack(ACT_STARTED);

                // Photo
                m_PhotoSeriesRunning = true;
                for (int i = 0; i < angles.Count; i++)
                {
                    photomade = false;

                    double current = angles[i];
                    double angle = (current) - Math.Round(current / 360.0) * 360.0;

                    if (TestStopRequest()) break;

                    PanGoto(angle);

                    if (TestStopRequest()) break;

                    angle = WaitForStabilization();

                    LogWin.Default.LogEx.WriteLine("Taking image {0} of {1} at angle {2:F2}", i + 1, angles.Count, angle);

                    CallBack(ACT_STARTSHOT);
                    shotdone = dmmcams.MakeStreamShot(angle,camera);
                     // The first shot uses the camera's saved frame count; a positive NFrameEx
                     // then applies to every later shot until finally restores the saved value.
                     if (i == 0 && NFrameEx > 0) ((INFrame)camera).NFrame = NFrameEx;
                    if (!shotdone)
                    {
                        CallBack(ACT_FAILURE);
                        break;
                    }
                    else CallBack(ACT_ENDSHOT);
                    photomade = true;
                }
            }
            finally
            {
               ((INFrame)camera).NFrame = nframe;
                if (photomade && !TestStopRequest())
                {
                    try
                    {
                        PanGoto(pantarget);
                        zippedFilesList = m_camera.FinishSeries(out files);
                        CallBack(ACT_ENDSHOT);
                    }
                    catch(Exception exp)
                    {
                        HWEnv.WriteErrorLine("***Error on Camera FinishSeries: {0} ", exp.Message);
                    }
                }

                m_PhotoSeriesRunning = false;
                m_StopRequest = false;
                CallBack(ACT_FINISHED);
                // The stream is stopped and the camera switched off after FINISHED has been sent.
                camera.StopVideoStream();
                dmmcams.CameraOff(cameraId);
            }
            return zippedFilesList;
        }
		/// <summary>Wait until azimutal angle stops varying. Returns the angle.</summary>
		private double WaitForStabilization()
		{
			// The settings are raised to minimums: 1 ms sleep, 0.0001 degree accuracy, 1 sample,
			// and 1 ms maximum wait.
			int twait = HWDebugging.MotorStabilizationTime;
			if (twait < 1)
				twait = 1;

			double accuracy = HWDebugging.MotorStabilizationAccuracy;
			if (accuracy < 0.0001)
				accuracy = 0.0001;

			int N = HWDebugging.MotorStabilizationCount;
			if (N < 1)
				N = 1;

			int maxwait = HWDebugging.MotorStabilizationMaxWait;
			if (maxwait < 1)
				maxwait = 1;
			
			bool converged = true;
			int totalwait=0;
            double currentangle = -1000.0;
			// Each round takes a reference reading and then up to N samples twait milliseconds
			// apart. A round fails at the first sample that differs from the reference by more
			// than accuracy, and a new round starts.
			double delta = 1000.0 * accuracy;

			bool exit = false;
		    int TotalCount = 0;
			while( !exit )
			{
				double firstangle = GetCurPan();
				converged = true;
                TotalCount++;
				for( int i =0 ; converged && i < N ; i++ )
				{
					Thread.Sleep(twait);
					totalwait+=twait;

					currentangle = GetCurPan();

				    delta = currentangle - firstangle;

					if (Math.Abs(delta) > accuracy) converged = false;

				}
				// The limit is checked only after a round, so the total wait can exceed maxwait by
				// up to N·twait. For example, twait 50, N 3 and maxwait 500 can stop at 650 ms.
				if (converged || totalwait > maxwait) exit=true;
			}

		    if (converged)
				LogWin.Default.Log.WriteLine("WaitForStabilization OK: delta = {0:F4} deg, after = {1} milliseconds, cnt = {2}",delta, totalwait, TotalCount);
			else
			{
				LogWin.Default.Log.WriteLine("**** WaitForStabilization FAILED: delta = {0:F4} deg, after = {1} milliseconds, cnt = {2}", delta, totalwait, TotalCount);
                HWEnv.WriteErrorLine("**** WaitForStabilization FAILED: delta = {0:F4} deg, after = {1} milliseconds", delta, totalwait);
			}
			// Returns the last sample whether or not the reading settled; a failure is only
			// logged.
			return currentangle;
		}

		/// <summary>
		/// Logs each time it finds the flag set. The series loops call it several times, so one
		/// stop can produce several log lines.
		/// </summary>
		private bool TestStopRequest()
		{
			if (m_StopRequest)
			{
				LogWin.Default.LogEx.WriteLine("***Camera: Stop scan requested.");
				return true;
			}
			return false;
		}

		#endregion PhotoSeries
		
		#region IModule
	    public override string name() { return "FBCameraHelper"; }
	    
	    public override bool CheckHardwarePresence() 
	    {
	    	return ( m_camera.CheckHardwarePresence() );
	    }

	    public override void InitializeHardware()
	    {
            InitializeCamera();
	    }
	    	    
	    /// <summary>
	    /// Returns the same string as name().
	    /// </summary>
	    public override string Id 
		{ 
			get { 
				return this.name();
			} 
		}
    	
		#endregion
	}//// end of class
	
}
