using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using melvania.lib.Gen;

namespace melvania.scanProc.calibrationLib {

  public class CalibHist {
    /// <summary>
    /// Returns null when the file is missing or cannot be loaded as a CalibrationHistory, so
    /// callers cannot tell a missing file from a corrupt one.
    /// </summary>
    public static CalibrationHistory ReadHistory(string fn) {
      if(File.Exists(fn)){
        try{
          return XmlClassHelper.LoadXML(fn,typeof(CalibrationHistory)) as CalibrationHistory;
        }
        catch{ // do nothing
        }
      }
      return null;
    }

    public static bool SaveHistory(string fn,CalibrationHistory hist) {
      // Tries up to five times, sleeping 3 s after each failure, so a file held open elsewhere can
      // delay the caller by up to 15 s before false is returned.
      for(int i=0; i<5; i++){
        try{
          XmlClassHelper.XMLSave(hist,typeof(CalibrationHistory),fn);
          return true;
        }
        catch{ // do nothing
        }
        Thread.Sleep(3000);
      }
      return false;
    }

    /// <summary>
    /// A missing or unreadable history gives 1, not 0.
    /// </summary>
    public static int LastZENDENIXId(string fn) {
      CalibrationHistory ch = ReadHistory(fn);
      if(ch==null)
        return 1;
      return ch.lastrprnumber;
    }

    public static string AddRecordLine(string _id,
       string _date,
       string _folder,
       string _drifts,
       string _rprsrc,
       string _rprres,
       double  _Err3D,
       double _QCErr3D,
       int _lastrpr
       ) {
      RecordType rx= new RecordType();
      // Negative error values mean "not measured" and leave the field null. Others are truncated
      // toward zero, so 12.9 is stored as "12".
      rx.date=_date; rx.Err3D = _Err3D<0?null:((int)_Err3D).ToString();
      rx.folder= Path.GetFileName(_folder);
      rx.QCErr3D= _QCErr3D<0?null:((int)_QCErr3D).ToString();rx.res=_rprres;
      rx.src=_rprsrc; rx.Value=null;
      return AddRecord(_id,_drifts,rx,_lastrpr);
    }

    /// <summary>
    /// Reads the run of trailing digits of the file name without extension, so "scan0042.zendenix" gives
    /// 42. A name with no trailing digits gives 0. Very long digit runs overflow int silently.
    /// </summary>
    public static int GetZendenixNum(string rprname) {
      string s=Path.GetFileNameWithoutExtension(rprname);
      int ret=0;
      int mlt=1;
      int len=s.Length;
      while(--len>=0){
        char c=s[len];
        if(c>='0'&&c<='9')
          ret+=mlt*(c-'0');
        else 
          break;
        mlt*=10;
      }
      return ret;
    }
    /// <summary>
    /// Replaces the trailing digits with num padded to three digits and forces the ".zendenix"
    /// extension, so "dir/scan7.txt" with 15 gives "dir/scan015.zendenix". Numbers of 1000 or more keep
    /// all their digits.
    /// </summary>
    public static string SetZendenixNum(string rprname,int num) {
      string rn=Path.GetFileNameWithoutExtension(rprname);
      int k=rn.Length;
      for(;k>0;k--){
        char c=rn[k-1];
        if((c<'0')||(c>'9')){
          break;
        }
      }
      rn=rn.Substring(0,k)+num.ToString("D3")+".zendenix";
      return Path.Combine(Path.GetDirectoryName(rprname),rn);
    }

    /// <summary>
    /// _folder is the directory holding &lt;_id&gt;.xml. Returns the file path, or null when saving
    /// fails.
    /// </summary>
    static string AddRecord(string _id,string _folder,RecordType rx,int _lastrpr) {
      string xdir=_folder;
      string fn=Path.Combine(xdir,_id+".xml");
      CalibrationHistory ch;
      // ReadHistory can return null for an unreadable file; the record is then not saved and null
      // is returned.
      if(File.Exists(fn)){
        ch=ReadHistory(fn);
        if(ch==null)
          return null;
      }
      else{
        ch=new CalibrationHistory();
        ch.id=_id;
      }
      // The stored zendenix number is overwritten, not maximised, unlike in MergeHistory.
      ch.lastrprnumber=_lastrpr;

      RecordType[] rs = ch.Record;
      if(rs==null)
        rs= new RecordType[]{rx};
      else{
        int len = rs.Length;
        RecordType[] rs2= new RecordType[len+1];
        for(int q=0;q<len;q++)
          rs2[q]=rs[q];
        rs2[len]=rx;
        rs = rs2;
      }
      ch.Record = rs;
      if(!SaveHistory(fn,ch))
        fn=null;
      return fn;
    }

    /// <summary>
    /// Merge assumes both record arrays are already sorted by date. Dates are compared as strings,
    /// so their text format must sort in time order.
    /// </summary>
    public static bool MergeHistory(string fmain,CalibrationHistory upd) {
      CalibrationHistory chm =  ReadHistory(fmain);
      if(chm==null){
        if(File.Exists(fmain))
          return false;
        return SaveHistory(fmain,upd);
      }
      chm.lastrprnumber=Math.Max(chm.lastrprnumber,upd.lastrprnumber);
      RecordType[] rtm = chm.Record;
      RecordType[] rtu= upd.Record;
      if(rtu!=null){
        if(rtm==null)
          rtm = rtu;
        else{
         List<RecordType> lst = new List<RecordType>();
          int i=0,j=0;
          while(i<rtm.Length&&j<rtu.Length){
            // On equal dates the record from upd replaces the one from the main file.
            int cmp = rtm[i].date.CompareTo(rtu[j].date);
            if((cmp>0))
              lst.Add(rtu[j++]);
            else if(cmp==0){
              lst.Add(rtu[j++]); i++;
            }
            else{
              lst.Add(rtm[i++]);
            }
          }
          while(i<rtm.Length)
            lst.Add(rtm[i++]);
          while(j<rtu.Length)
            lst.Add(rtu[j++]);
          rtm=lst.ToArray();
        }
        chm.Record = rtm;
      }
      return SaveHistory(fmain,chm);
    }

  }
}
