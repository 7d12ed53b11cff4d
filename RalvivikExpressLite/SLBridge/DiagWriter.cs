/*
 * Renders the results of CBUS module and thermo-sensor diagnostics as an HTML report, or as a
 * plain-text log of the CBUS rows. Write opens the target file into the shared wr field, emits the
 * header, stylesheet and heading, then the CBUS table and the sensor table, and closes the file.
 * WriteCBUS, WriteRow, Write2 and WriteTSRows all write through wr, so they only work while Write
 * has it open. Set scID and dateTime before calling Write. The Log methods write to a writer the
 * caller supplies and never touch wr.
 */
using System;
using System.IO;

namespace SLBridge
{
     /// <summary>
     /// Provides output of diagnostics in HTML format
     /// highlighting mismatches in red and unknown modules in magenta
     /// </summary>
  public class DiagWriter
  {
    /// <summary>
    /// {0} takes the scanner ID; HEAD is left open so that FStyle can add the stylesheet and then
    /// close it.
    /// </summary>
    const string FHdr = 
@"<HTML><HEAD><TITLE>Scanner: {0}</TITLE>
";
    /// <summary>
    /// Defines the red and magenta classes that the cell templates below refer to.
    /// </summary>
    const string FStyle = 
@"<STYLE>
	THEAD {font: bolder}
	TD {border : black 1pt solid}
	.red {color : red; font : bolder}
	.magenta {color : magenta; font : bolder}
</STYLE></HEAD><BODY>
";
     const string FEnd   = 
@"</BODY></HTML>";

    /// <summary>
    /// {0} is the scanner ID and {1} is dateTime, shown to the minute on a 24-hour clock.
    /// </summary>
    const string HdrLine = "<H1>Scanner {0} hardware configuration {1:yyyy-MM-dd HH:mm}</H1>";
  
    /// <summary>
    /// Seven header columns; each declared/found column puts the declared value first and the found
    /// value under it.
    /// </summary>
    const string TH = 
@"<TABLE rule=""all""><THEAD>
	<TD>CBUS Address</TD>
	<TD>Module</TD>
	<TD>CBUS ID <BR>Declared<BR>/ found</TD>
	<TD>Firmware ver <BR>Declared<BR>/ found</TD>
	<TD>Serial number <BR>Declared<BR>/ found</TD>
	<TD>FBlock <BR> (Role)</TD>
	<TD>Enabled</TD>
</THEAD><TBODY>
";
    const string TE = @"</TABLE>
";
    const string TRH = @"<TR>";
    const string TRE = @"</TR>";
    /// <summary>
    /// {0} is the address name and {1} its integer value in parentheses; red marks NotFound or
    /// MismatchID, magenta marks Unknown.
    /// </summary>
    const string cbusRed = @"	<TD>{0}<P class=""red"">({1})</P></TD>";
    const string cbusMagenta = @"	<TD>{0}<P class=""magenta"">({1})</P></TD>";
    const string cbusNormal = @"	<TD>{0}<P>({1})</P></TD>";
    /// <summary>
    /// nfCell shows the declared value with a red "none" for nothing found, uCell shows a magenta
    /// "none" above the found value for nothing declared, and mCell shows the declared value
    /// followed by a differing found value in magenta.
    /// </summary>
    const string nfCell = @"	<TD>{0}<P class=""red"">none</P></TD>";
    const string uCell = @"	<TD><P class=""magenta"">none</P><P>{0}</P></TD>";
    const string mCell = @"	<TD>{0}<P class=""magenta"">{1}</P></TD>";
    const string okCell = @"	<TD>{0}</TD>";
    const string _fblock = @"	<TD>{0}<P>{1}</P></TD>";
    const string _enable = @"	<TD>{0}</TD>";

    const string TSH = @"<H2>Thermo Sensor infomation</H2>
	<TABLE rule=""all""><THEAD>
	<TD>CBUS Address</TD>
	<TD>ID</TD>
	<TD>Type</TD>
	<TD>Family found</TD>
	<TD>TSensor Role</TD>
	<TD>Enabled</TD>
</THEAD><TBODY>
";
    /// <summary>
    /// Assigned only inside Write and closed at its end.
    /// </summary>
    TextWriter wr;
    public string scID;
    public DateTime dateTime;
    public DiagWriter() { }

    public void Write(string fn,CBUSRow[] data,TSensorRow[] tdata)
    {
      // StreamWriter overwrites any existing file at fn.
      wr = new StreamWriter(fn);
      wr.WriteLine(FHdr, scID);
      wr.WriteLine(FStyle);
      wr.Write(HdrLine, scID, dateTime);
      WriteCBUS(data);
      WriteTSRows(tdata);
      wr.WriteLine(FEnd);
      wr.Close();
    }

     public void Log(System.IO.TextWriter tw,CBUSRow[] data)
     {
          tw.WriteLine("======= CBUS data for scanner {0} ========",scID);
          LogCBUS(tw, data);
          tw.WriteLine("==========================================", scID);
     }

     public void LogCBUS(System.IO.TextWriter tw,CBUSRow[] data)
     {
          for (int i = 0; i < data.Length; i++)
               LogRow(tw, data[i]);
     }

     /// <summary>
     /// Each pair prints the declared value, then the found value in parentheses; Addr is printed
     /// both as its name and as its integer.
     /// </summary>
     public void LogRow(System.IO.TextWriter tw,CBUSRow r)
     {
          tw.WriteLine(
               "Result={0}, Addr={1}({2}), CBUSType={3}({4}), FirmwareVer={5}({6}), SerialN={7}({8})",
               r.DiagResult, r.Addr,(int)r.Addr, r.CBUSTypeDefined, r.CBUSTypeFound, r.FirmwareVerDefined, r.FirmwareVerFound, r.SNDefined, r.SNFound);
     }


     public void WriteCBUS(CBUSRow[] data)
     {
          wr.WriteLine(TH);
          for (int i = 0; i < data.Length; i++)
               WriteRow(data[i]);
          wr.WriteLine(TE);
     }

     public void WriteRow(CBUSRow r)
     {
          wr.WriteLine(TRH);
          // The address cell is red for NotFound or MismatchID, magenta for Unknown, and plain
          // otherwise.
          switch (r.DiagResult)
          {
          case CBUSDiagResult.NotFound:
          case CBUSDiagResult.MismatchID:
               wr.WriteLine(cbusRed, r.Addr,(int)r.Addr);
               break;
          case CBUSDiagResult.Unknown:
               wr.WriteLine(cbusMagenta, r.Addr, (int)r.Addr);
               break;
          default:
               wr.WriteLine(cbusNormal, r.Addr, (int)r.Addr);
               break;
          }
          // An Unknown row shows "unknown" in magenta, MismatchID shows ModuleID in red, and every
          // other result, NotFound included, shows ModuleID plainly.
          if (r.DiagResult == CBUSDiagResult.Unknown)
            WRMagenta("unknown");
          else if (r.DiagResult == CBUSDiagResult.MismatchID)
            WRRed(r.ModuleID);
          else
            WRNormal(r.ModuleID);
          Write2(r.DiagResult, r.CBUSTypeDefined, r.CBUSTypeFound);
          Write2(r.DiagResult, r.FirmwareVerDefined, r.FirmwareVerFound);
          Write2(r.DiagResult, r.SNDefined, r.SNFound);
          // The FBlock and Enabled cells are written only when FBName is set; otherwise the row
          // ends after the serial-number cell.
          if(r.FBName != null)
          {
            wr.WriteLine(_fblock,r.FBName,r.Role);
            wr.WriteLine("	<TD>{0}</TD>",r.Enabled);
          }
          wr.WriteLine(TRE);

     }

     /// <summary>
     /// For NotFound only the declared v1 is shown, and for Unknown only the found v2. Any other
     /// result compares the two with Equals, so boxed numbers compare by value: declared 3 and
     /// found 3 give one plain cell, while declared 3 and found 4 give "3" followed by a magenta
     /// "4".
     /// </summary>
     public void Write2(CBUSDiagResult dR, object v1, object v2)
     {
          switch ( dR)
          {
          case CBUSDiagResult.NotFound:
               wr.WriteLine(nfCell, v1);
               break;
          case CBUSDiagResult.Unknown:
               wr.WriteLine(uCell, v2);
               break;
          default:
               if (v1.Equals(v2))
                    wr.WriteLine("	<TD>{0}</TD>", v1);
               else
                    wr.WriteLine(mCell, v1, v2);
               break;
          }
     }

     void WRNormal(string v)
     {
          wr.WriteLine("	<TD>{0}</TD>", v);
     }
     void WRRed(string v)
     {
          wr.WriteLine(@"	<TD class=""red"">{0}</TD>", v);
     }
     void WRMagenta(string v)
     {
          wr.WriteLine(@"	<TD class=""magenta"">{0}</TD>", v);
     }

    public void  WriteTSRows(TSensorRow [] data)
    {
      wr.WriteLine(TSH);
      for(int i=0; i<data.Length; i++)
        WriteTSRow(data[i]);
      wr.WriteLine(TE);
    }

    /// <summary>
    /// Only the address cell reflects the result, turning red when the sensor was not found; the
    /// other five cells are plain text produced by ToString.
    /// </summary>
    public void WriteTSRow(TSensorRow tsr)
    {
      wr.WriteLine(TRH);
      if(tsr.Found)
        wr.WriteLine(cbusNormal, tsr.Addr,(int)tsr.Addr);
      else
        wr.WriteLine(cbusRed, tsr.Addr,(int)tsr.Addr);

      WRNormal(tsr.TSensorId);
      WRNormal(tsr.TSensorType.ToString());
      WRNormal(tsr.FoundType.ToString());
      WRNormal(tsr.Role.ToString());
      WRNormal(tsr.Enabled.ToString());
      wr.WriteLine(TRE);
    }
  }
}
