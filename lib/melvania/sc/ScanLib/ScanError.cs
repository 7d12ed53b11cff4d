/*
 * Holds error records and reports them filtered by level and location. ErrorInfo carries one
 * record and formats it as a fixed-width line; ErrorHandler keeps records in errList and counts or
 * lists those whose level is at or below a given level and whose location shares a bit with a
 * given mask. The NotifyError overloads all pass to the five-argument form, which writes message,
 * level and location to Env.log.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
	public struct ErrorInfo{
		/// <summary>
		/// Count is left-aligned in 3 characters, level in 8, location in 14, address in 12, then
		/// the message.
		/// </summary>
		const string fmtLine = "{0,-3}:{1,8},{2,14},{3,12}:{4}";

		public int cnt;
		public ErrorLevel lev;
		public ErrorLocation loc;
		public string msg;
		public string imsg;
		public int addr;
		public ErrorInfo(int _cnt, ErrorLevel _lev, ErrorLocation _loc, string _msg, string _imsg, int _addr){
			cnt = _cnt;
			lev = _lev;
			loc = _loc;
			msg = _msg;
			imsg = _imsg;
			addr = _addr;
		}
		public string GetErrorLine(){
			// An address of 0 prints as three dashes.
			string sAddr = addr==0?"---":addr.ToString();
			return string.Format(fmtLine
				,cnt,lev,loc,sAddr,msg);
		}
	}
	public class ErrorHandler : IErrorHandlingInteface{
		protected System.Collections.ArrayList errList;
		public ErrorLevel ExceptionOnLevel;
		public ErrorLocation ExceptionOnLocation;
		public bool TraceErrors = true;
		public int MaxErrorList = 12;

		public ErrorHandler(){
			errList = new System.Collections.ArrayList();
		}

		public void Reset(){
			errList.Clear();
		}

		public int GetErrorsNumber(ErrorLevel lev, ErrorLocation loc)
		{
			int imax = errList.Count;
			int num =0;
			for(int i=0; i<imax; i++){
				if(FilterError((ErrorInfo)errList[i],lev,loc))
					num++;
			}
			return(num);
		}
		private bool FilterError(ErrorInfo ei, ErrorLevel lev, ErrorLocation loc){
			// Locations act as bit flags, so a mask with several bits matches a record in any of
			// them.
			return ei.lev<=lev && (ei.loc&loc)!=0;
		}
		public string FullErrorReport(ErrorLevel lev, ErrorLocation loc){
			if(errList==null) return("");
			System.Text.StringBuilder sb = 
				new System.Text.StringBuilder(errList.Count*100);
			// Only the first MaxErrorList records are examined before filtering, and "..." is
			// added whenever more exist, whether or not they would match.
			int imax = Math.Min(errList.Count,MaxErrorList);

			for(int i=0; i<imax; i++){
				ErrorInfo ei = (ErrorInfo)errList[i];
				if(FilterError(ei, lev, loc)){
					sb.Append(ei.GetErrorLine());
					sb.Append("\r\n");
				}
			}
			if(imax<errList.Count)
				sb.Append("...");
			return(sb.ToString());
		}

		public void NotifyError(string error, Exception e, ErrorLevel lev, ErrorLocation loc, int addr){
			Env.log.WriteLine(string.Format("NotifyError:{0} ErrorLevel={1} ErrorLocation={2}", error, lev,loc));
		}
		public void NotifyError(string error, Exception e, ErrorLevel lev, ErrorLocation loc)
		{
			NotifyError(error, e, lev, loc, 0);
		}
		public void NotifyError(string error, ErrorLevel lev, ErrorLocation loc)
		{
			NotifyError(error, null, lev, loc, 0);
		}
	}

}
