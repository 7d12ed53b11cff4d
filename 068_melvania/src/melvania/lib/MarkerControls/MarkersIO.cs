/*
 * Saves and loads a Markers collection through file dialogs and picks the format from the file
 * extension. HTML goes through the DOM of a hidden WebBrowser, and the other formats go to methods
 * of Markers. Save calls Convert with true before writing and with false afterwards. Load empties
 * the collection, reads the file and, when a matrix is given, calls Convert(1, matrix, false) on
 * the result. The HTML writer and reader share a thirteen-cell row layout, and ColorProperty pairs
 * a color with an alpha value for editing in a property grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Management;
using System.Xml.Serialization;
using System.Globalization;

using melvania.lib.Gen;
using melvania.lib.Layers;
using melvania.lib.SurfaceDialogs;
using melvania.lib.XYList;
using melvania.lib.MapViewControls;
using melvania.processing;
using melvania.processing.path;
using melvania.processing.profile;
using melvania.processing.markers;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.lib.MarkerControls
{
  public class MarkersIO
  {


    #region ---- Markers Save and Load ----
    public static string Save(Markers _Markers, double scale, double[,] matrix)
    {
      return Save(_Markers, scale, matrix, null);
    }


    public static string Save(Markers _Markers, double scale, double[,] matrix, string[] head)
    {
      // Convert runs with true here and with false at the end, whether or not the dialog is
      // confirmed.
      _Markers.Convert(scale, matrix, true);

      // Copies the header and adds one line holding the scale rounded to a whole number, e.g.
      // 1000.4 gives "#units 1000"; only the last, marker-format branch receives it.
      if (head != null)
      {
        int n = head.Length;
        string[] newArray = new string[n + 1];
        for (int i = 0; i < n; i++) newArray[i] = head[i];
        newArray[n] = String.Format("#units {0:F0}", scale);
        head = newArray;
      }

      string filename = null;
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.Filter = "Topo Files(*.txt)|*.txt|XYZ Files (*.xyz)|*.xyz|Marker Files (*.mrk)|*.mrk|Marker Files (*.html)|*.html|Marker Files (*.xml)|*.xml";
      dlg.RestoreDirectory = true;
      if (dlg.ShowDialog() == DialogResult.OK)
      {
        // Extensions are compared lower-cased, so .HTML or .Xyz also match; any other extension,
        // .mrk included, falls to the last branch.
        string fn = dlg.FileName.ToLower();
        if (fn.EndsWith("html"))
        {
          SaveHtml(_Markers, dlg.FileName);      // save as html
        }
        else if (fn.EndsWith("xml"))
        {
          _Markers.SaveXml(dlg.FileName);        // save as xml
        }
        else if (fn.EndsWith("xyz"))
        {
          _Markers.Save(dlg.FileName, null, true);     // save as xyz
        }
        else if (fn.EndsWith("txt"))
        {
          _Markers.SaveTopo(dlg.FileName);       // save as topo

        }
        else
        {
          _Markers.Save(dlg.FileName, head, false);   // save as markers
        }
        filename = dlg.FileName;

      }

      _Markers.Convert(scale, matrix, false);

      // Null when the dialog is cancelled, otherwise the chosen path.
      return filename;
    }


    public static void Load(Markers _Markers, double scale, double[,] matrix)
    {
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.Filter = "Marker Files (*.mrk,*.txt,*.xyz)|*.mrk;*.txt;*.xyz|Marker Files (*.html)|*.html|Marker Files (*.xml)|*.xml";
      dlg.RestoreDirectory = true;
      if (dlg.ShowDialog() == DialogResult.OK)
      {
        // The stream is only tested for null and is closed without being read; each loader opens
        // the file by its own name.
        Stream stream = dlg.OpenFile();
        if (stream != null)
        {
          stream.Close();
          try
          {
            // 1. clear previous markers collection

            ArrayList cl_markers = new ArrayList();
            // Markers are copied to a list first so that RemoveMarker does not change the
            // collection being enumerated.
            foreach (Marker marker in _Markers.Values) cl_markers.Add(marker);
            foreach (Marker marker in cl_markers) _Markers.RemoveMarker(marker.Name);

            // 2. add markers from file

            if (dlg.FileName.ToLower().EndsWith("html"))
            {
              LoadHtml(_Markers, dlg.FileName);              // add new markers from Html file
            }
            else if (dlg.FileName.ToLower().EndsWith("xml"))
            {
              _Markers.LoadXml(dlg.FileName);              // add new markers from xml file
            }
            else
            {
              bool right_order;
              // The scale is truncated to an int, e.g. 2.9 is passed as 2; right_order is not used
              // afterwards.
              _Markers.Load(dlg.FileName, (int)scale, out right_order);      // add new markers from ordinary file
            }
          }
          catch (Exception ex)
          {
            // A failed load is only logged: the markers removed above stay removed, and the
            // conversion below still runs on whatever was added.
            LogWin.TraceError(ex);
          }

          // 3. convert coordinates

          if (matrix != null) _Markers.Convert(1, matrix, false);
        }
      }
    }
    #endregion



    #region ---- Html ----

    static void SaveHtml(Markers _Markers, string fn)
    {
      ArrayList cl_markers = new ArrayList();

      // collect markers from list
      foreach (Marker marker in _Markers.Values) cl_markers.Add(marker);
      // ToArray with typeof(MarkerAA) throws InvalidCastException if any marker in the collection
      // is not a MarkerAA.
      MarkerAA[] list_markers = (MarkerAA[])cl_markers.ToArray(typeof(MarkerAA));

      // save collected markers to Html file
      MarkerAA_SaveFileHtml(fn, list_markers);

    }// void SaveHtml()


    static void LoadHtml(Markers _Markers, string fn)
    {
      MarkerAA[] list_markers = MarkerAA_ReadFileHtml(fn);

      // add new markers from Html file
      foreach (MarkerAA mrk in list_markers)
      {
        Marker marker = new Marker(mrk);
        _Markers.AddMarker(marker);
      }

    }// void LoadHtml()



    /// <summary>
    /// Builds the table inside a WebBrowser document and writes its outer HTML to fn. Any exception
    /// is logged and makes the result false, and the browser is disposed in every case.
    /// </summary>
    static bool MarkerAA_SaveFileHtml(string fn, MarkerAA[] markers)
    {
      WebBrowser wb = new WebBrowser();
      wb.Navigate("about:blank");

      bool res = true;
      FileStream file = null;

      try
      {
        // Lets the navigation to about:blank be processed so that wb.Document can be used to
        // create elements.
        Application.DoEvents();

        HtmlDocument doc = wb.Document;
        HtmlElement html = doc.CreateElement("HTML");
        HtmlElement body = doc.CreateElement("BODY");
        html.AppendChild(body);
        HtmlElement tbl = doc.CreateElement("TABLE");
        body.AppendChild(tbl);

        // The invariant culture keeps a dot as the decimal separator, which matches the InvDouble
        // parsing in the reader.
        CultureInfo ci = CultureInfo.InvariantCulture;
        foreach (MarkerAA mrk in markers)
        {
          // Each row gets thirteen cells in the order name, type, color, point X/Y/Z, normal
          // X/Y/Z, p1 to p4; MarkerAA_ReadFileHtml reads them in the same order.
          HtmlElement tr = doc.CreateElement("TR");
          tbl.AppendChild(tr);
          HtmlElement elem = doc.CreateElement("TD");

          elem.InnerText = mrk.Name;
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.Type.ToString();
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.IColor.ToString();
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.Point3D.X.ToString(ci);
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.Point3D.Y.ToString(ci);
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.Point3D.Z.ToString(ci);
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.Norm.X.ToString(ci);
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.Norm.Y.ToString(ci);
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.Norm.Z.ToString(ci);
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.p1.ToString(ci);
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.p2.ToString(ci);
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.p3.ToString(ci);
          tr.AppendChild(elem);
          elem = doc.CreateElement("TD");

          elem.InnerText = mrk.p4.ToString(ci);
          tr.AppendChild(elem);
        }

        // FileMode.Create replaces any existing file; only the HTML element is written, with no
        // doctype.
        file = File.Open(fn, FileMode.Create);
        AddText(file, html.OuterHtml);
      }
      catch (Exception ex)
      {
        LogWin.TraceError(ex);
        res = false;
      }
      finally
      {
        if (file != null) file.Close();
        wb.Dispose();
      }
      return res;

    }// void MarkerAA_SaveFileHtml()


    static void AddText(FileStream fs, string value)
    {
      // Passing true affects only GetPreamble; GetBytes does not emit the byte-order mark, so the
      // file starts directly with the markup.
      UTF8Encoding utf8 = new UTF8Encoding(true);
      byte[] bt = utf8.GetBytes(value);
      fs.Write(bt, 0, bt.Length);
    }

    /// <summary>
    /// Returns one MarkerAA per row with enough cells, or null when no row was parsed.
    /// </summary>
    static MarkerAA[] MarkerAA_ReadFileHtml(string fn)
    {
      ArrayList list = new ArrayList();
      WebBrowser wb = new WebBrowser();
      try
      {
        // Events are pumped until the browser reports the document as fully loaded, at most 10 s.
        wb.Navigate(fn);
        DateTime tEnd = DateTime.Now.AddSeconds(10);
        while (wb.ReadyState != WebBrowserReadyState.Complete && DateTime.Now < tEnd) Application.DoEvents();
        HtmlDocument doc = wb.Document;
        HtmlElementCollection col = doc.All;
        ArrayList text = new ArrayList();
        foreach (HtmlElement elem in col)
        {
          string tag = elem.TagName.ToLower();
          if (tag == "tr")
          {
            // A row is built from the cells of its own "tr" element, so every row, the last one
            // included, is parsed. Collections with fewer than thirteen cells are dropped.
            text.Clear();
            foreach (HtmlElement cell in elem.GetElementsByTagName("td")) text.Add(cell.InnerText);
            if (text.Count < 13)
            {
              text.Clear();
            }
            else
            {
              string[] sa = (string[])text.ToArray(typeof(string));

              int k = 0;
              // Enum.Parse needs the enum name exactly as written by Type.ToString() in the
              // writer. A parse failure in any row throws and ends the whole loop through the
              // catch, keeping only the rows read before it.
              MarkerType mt = (MarkerType)Enum.Parse(typeof(MarkerType), sa[k + 1]);
              string mn = sa[k];
              k += 2;
              // Cell 2 is the integer color, and cells 3 to 5 are the position.
              int mi = int.Parse(sa[k++]);
              double x = InvDouble.Parse(sa[k++]);
              double y = InvDouble.Parse(sa[k++]);
              double z = InvDouble.Parse(sa[k++]);
              MarkerAA mark = new MarkerAA(mn, x, y, z, mt, mi);
              x = InvDouble.Parse(sa[k++]);
              y = InvDouble.Parse(sa[k++]);
              z = InvDouble.Parse(sa[k++]);
              VD3 nrm = new VD3(x, y, z);
              mark.Norm = nrm;
              // Cells 9 to 12 hold p1 to p4 as integers.
              mark.p1 = int.Parse(sa[k++]);
              mark.p2 = int.Parse(sa[k++]);
              mark.p3 = int.Parse(sa[k++]);
              mark.p4 = int.Parse(sa[k++]);
              list.Add(mark);
              text.Clear();
            }
          }
          else if (tag == "td")
          {
            text.Add(elem.InnerText);
          }
        }// foreach
      }
      catch (Exception ex)
      {
        LogWin.TraceError(ex);
      }
      finally
      {
        wb.Dispose();
      }
      if (list.Count == 0) return null;
      return (MarkerAA[])list.ToArray(typeof(MarkerAA));

    }// void MarkerAA_ReadFileHtml()
    #endregion


  }// class MarkersIO

  #region ---- ColorProperty Class ----
  /// <summary>
  /// Keeps the alpha value apart from the color and re-applies it whenever either property is set.
  /// The constructor stores col unchanged, so col's own alpha is returned until a setter runs.
  /// </summary>
  class ColorProperty
  {
    private Color m_col;
    private byte m_A;

    public ColorProperty(Color col, byte A)
    {
      m_col = col;
      m_A = A;
    }

    /// <summary>
    /// Category and Description are read by a PropertyGrid.
    /// </summary>
    [Category("Color"), Description("Set RGB Color")]
    public Color Color
    {
      get { return m_col; }
      // The incoming alpha is replaced by the stored one: with Alpha 128, setting opaque red
      // stores A 128, R 255, G 0, B 0.
      set
      {
        m_col = value;
        m_col = Color.FromArgb(m_A, m_col);
      }
    }

    [Category("Color"), Description("Transparency")]
    public byte Alpha
    {
      get { return m_A; }
      set
      {
        m_A = value;
        m_col = Color.FromArgb(m_A, m_col);
      }

    }
  }
  #endregion

}// namespace melvania.lib.MarkerControls
