/*
 * Reads a line-based text parameter file into a name/value collection, then writes one XML element
 * per registered parameter descriptor into a Params object and saves it. Lines starting with a
 * letter are "name=value" or "name<tab>value" pairs. Lines starting with '$' open a table block,
 * which reads its header and data lines ahead from the same reader. The value of "CAmp" is padded
 * out to 100 comma-separated channels. Save looks each registered name up, mapping it through
 * P3dNames when a mapping exists and falling back to the descriptor default, so P3dNames must be
 * filled before Save is called.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Xml;
using melvania.lib.Gen;

namespace melvania.lib.RSParm
{
    public class P3dProxy
  {
    public P3dProxy(string strP3dFile)
    {
      // The reader is passed down to each line handler so that a '$' block can consume the lines
      // that follow it.
      StreamReader sr = File.OpenText(strP3dFile);

      string strInputLine = null;
      while((strInputLine = sr.ReadLine()) != null) {
        LoadInputLine(strInputLine, sr);
      }

      sr.Close();
    }

    public void Save( string strFileName )
    {
      Params pParameters = new Params();

      // Only names in PDescr's static registry are written, so descriptors must be registered
      // first; values read from the file under any other name are not saved.
      foreach( string strName in PDescr.RegisteredNames )
        SaveParameter( strName, pParameters );

      pParameters.Save( strFileName );
    }

    private void LoadInputLine(string strInputLine, StreamReader sr)
    {
      if( 0 == strInputLine.Length )
        return;

      // Lines that start with neither a letter nor '$', such as digits or spaces, are ignored.
      if( char.IsLetter (strInputLine, 0 ) ) {
        ProcessNormalParameter (strInputLine);
        return;
      }
      if( '$' == strInputLine[0] )
        ProcessBuck( strInputLine, sr );
    }

    private void ProcessNormalParameter(string strInputLine)
    {
      char[] achDelimiter = {'=','\t'};
      // Splitting on both '=' and tab accepts either separator; only pieces 0 and 1 are kept, so
      // "A=1=2" stores "1".
      string[] strStrings = strInputLine.Split( achDelimiter );
      // A line with no separator at all is skipped.
      if( strStrings.Length == 1 ) {
        return;
      }

      if( RequiresFurtherProcessing( strStrings[0] ) )
        ProcessSpecially( strStrings[0], strStrings[1] );
      else
        Hash( strStrings[0], strStrings[1] );
    }

    private bool RequiresFurtherProcessing(string strParameterName)
    {
      return (("CAmp" == strParameterName));
    }

    private void ProcessSpecially(string strParameterName,
                                  string strParameterValue)
    {
      char[] achDelimiter = { ',' };
      int nChannelCount = 100;

      // The split limit of 101 keeps at most 100 separate channels, and the remainder lands in
      // element 100, which the copy loop never reads.
      string[] strStrings = 
        strParameterValue.Split( achDelimiter, nChannelCount + 1 );

      // Extend the parameter to 100 channels if less are present.
      string strValue = "";
      int nKnown = 0;
      for( ; nKnown < nChannelCount && nKnown < strStrings.Length; nKnown++)
        AddValueToArray (nKnown, ref strValue, strStrings[nKnown]);

      // Padding repeats the last piece, e.g. "1,2,3" becomes "1,2,3,3,…" with 100 entries; a blank
      // last piece, as in "1,2,", resets the value to 100 zeros and discards the earlier values.
      int nLast = strStrings.Length - 1;
      string strLastValue = strStrings[nLast];
      int nNext = strStrings.Length;
      if( "" == strLastValue.Trim() ) {
        strLastValue = "0";
        strValue = "0";
        nNext = 1;
      }

      for( ; nNext < nChannelCount; nNext++)
        AddValueToArray (nNext, ref strValue, strLastValue);

      Hash( strParameterName, strValue );
    }

    private void AddValueToArray(int nIndex, ref string strArray,
                                 string strValue)
    {
      // A comma goes before every element except index 0, which is why restarting at index 1 after
      // the reset keeps the leading "0".
      if( 0 < nIndex )
        strArray += ",";

      strArray += strValue;
    }

    private void ProcessBuck(string strInputLine, StreamReader sr)
    {
      // Drops the '$'; a lone "$" is left unchanged and then fails the letter test.
      if( 1 < strInputLine.Length )
        strInputLine = strInputLine.Substring(1);
      
      if( !char.IsLetter (strInputLine, 0 ) )
        return;


      // Only a "$PCorr" block stores anything; other '$' blocks still consume their header and
      // table lines.
      bool bPolTab = strInputLine.Equals("PCorr");
      char[] achDelimiter = {' '};
      // The header is space-separated, and fields 2 and 3 size the table for every block, so it
      // needs at least four fields.
      string[] astr = sr.ReadLine().Split( achDelimiter );
      if(bPolTab) {
        Hash("DCorrCenter", astr[0]);
        Hash("DCorrHWidth", astr[1]);
        Hash("DCorrNPoints", astr[2]);
        Hash("DCorrLLine", astr[3]);
      }
      string strTable = "";
      string buf = null;
      // Table lines are concatenated until a line starting with a letter; that line is then
      // processed as a normal parameter.
      while((buf = sr.ReadLine()) != null) {
        if(buf.Length == 0)
          continue;
        // The letter line ends the table and is handled here, because the outer read loop will not
        // see it again.
        if (char.IsLetter (buf, 0)) {
          ProcessNormalParameter (buf);
          break;
        }
        // Lines are joined without a separator, so a value ending one line must be space-separated
        // from the value starting the next, or the two merge.
        strTable += buf; //already removed crlf
      }
      strTable = GetTableContents(astr[2], astr[3], strTable);
      if(bPolTab) {
        Hash("DCorrPolTable", strTable);
      }
    }

    private string GetTableContents(String strNPoints, String strLLine,
                                    String strTable)
    {
      // Expected value count is points times line length, e.g. "5" and "3" give 15.
      int nPoints = int.Parse( strNPoints ) * int.Parse( strLLine );
      string strResult = "";
      int nValues = 0;
      bool bNoValue = true;
      char c;

      // Re-tokenizes on single spaces and rejoins with ", "; tabs are not separators. Trace "1  2
      // 3 " with 2 values: '1' opens, the space closes it (count 1), '2' opens as ", 2", the space
      // closes it (count 2), then the loop stops, giving "1, 2". A final token with no trailing
      // space is appended but not counted.
      for( int nCPointer = 0; nCPointer < strTable.Length; nCPointer++ ) {
        c = strTable[nCPointer];
        if( nValues == nPoints )
          break;

        if( bNoValue ) {
          // If looking for value start.
          if( ' ' == c )
            continue;

          if( "" != strResult )
            strResult += ", ";
          strResult += c;
          bNoValue = false;
          continue;
        }

        // Now strResult has a value, so stop at the end of it. Add all
        // regardless of white space or not, since look for first
        // digit, no matter what it is, in next iteration.
        if( ' ' == c ) {
          bNoValue = true;
          nValues++;
        } else {
          strResult += c;
        }
      }

      return strResult;
    }

    private string Normalize(string strTable)
    {
      // Repeats until no double space remains, e.g. "a    b" becomes "a b".
      while( -1 < strTable.IndexOf ("  ") )
        strTable = strTable.Replace ("  ", " ");

      return strTable;
    }

    private void Hash(string strName, string strValue)
    {
      // A repeated name overwrites the earlier value.
      m_nvcParameters[strName] = strValue;
    }

    private void SaveParameter( string strName, Params pParameters )
    {
      // P3dNames maps a registered name to the name used in the file; when there is no mapping,
      // the registered name itself is looked up.
      string strP3dName = P3dNames[strName];
      string strValue = m_nvcParameters[(null == strP3dName) ? strName : strP3dName];

      // A missing value takes the descriptor default as text with a warning; without a default,
      // only an error line is printed and nothing is written.
      if( null == strValue ) {
        PDescr pdDescr = PDescr.ByName( strName );
        if( null != pdDescr.Default ) {
          strValue = pdDescr.StringFromValue( pdDescr.Default );
          Console.WriteLine("WARNING: Cannot find "+strName+"; using default value");
        } else {
          Console.WriteLine("ERROR: Cannot find "+strName);
        }
      }
      if( null != strValue ) {
        SaveParameterValue( strName, strValue, pParameters );
      }
    }

    private static void SaveParameterValue( string strName, string strValue,
      Params pParameters )
    {
      try {
      // If creating or adding the element throws, a "0x" value is retried once in decimal; the
      // decimal text never starts with "0x", so the recursion stops there.
      XmlElement xeNewElement = s_xdXmlDocument.CreateElement (strName);
      xeNewElement.InnerText = strValue;
      pParameters.AddXml (xeNewElement);
      } catch( Exception e ) {
        string strHValue = FromHexadecimal( strValue );
        if( null == strHValue ) {
          LogWin.TraceErrorEx( e );
          LogWin.Default.Log.WriteLine( "Cannot save "+strName+" = "+strValue );
          LogWin.Default.Log.WriteLine( e.Message );
        } else {
          SaveParameterValue( strName, strHValue, pParameters );
        }
      }
    }

    private static string FromHexadecimal( string strHexadecimalValue )
    {
      // The prefix test is case-sensitive. "0x1F" gives "31", and "0xFFFFFFFF" parses into int as
      // "-1".
      if( ! strHexadecimalValue.StartsWith( "0x" ) )
        return null;
      strHexadecimalValue = strHexadecimalValue.Substring ( 2 );

      try {
        int n = int.Parse( strHexadecimalValue,
                           System.Globalization.NumberStyles.HexNumber );
        return n.ToString ();
      } catch {
        return null;
      }
    }

    /// <summary>
    /// Filled by the caller; keys are registered names, values are the names used in the P3d file.
    /// </summary>
    public readonly StringDictionary P3dNames = new StringDictionary();

    private NameValueCollection m_nvcParameters = new NameValueCollection ();

    static XmlDocument s_xdXmlDocument = new XmlDocument ();
  }//class P3dProxy


}//namespace
