/*
 * Saves and loads a marker collection through file dialogs, picking the format from the chosen
 * file's extension. Saving calls Convert with the flag true before writing and with false in a
 * finally block, so that call runs whether or not writing fails. Loading removes every existing
 * marker before reading, then calls Convert with a scale of 1.0 when a matrix is given. The HTML
 * format is handled here: each marker becomes one table row of thirteen cells built in a hidden
 * WebBrowser document, and reading walks that document's elements to rebuild the markers.
 */
using System;
using System.Text;
using System.Collections;
using norlania.lib.math;
using norlania.lib.math.geom;
using System.Globalization;
using melvania.lib.Gen;
using melvania.processing.markers;
using System.Windows.Forms;
using System.IO;

namespace melvania.lib.MarkerControls
{
	public class MarkersIO
	{
		#region markers

		public static string Save(Markers _Markers, double scale, double[,] matrix)
		{ return Save(_Markers, scale, matrix, null); }
		public static string Save(Markers _Markers, double scale, double[,] matrix, string[] head)
		{
			// Paired with the Convert call in the finally block, so the collection gets the false
			// call even if the dialog or a writer throws.
			_Markers.Convert(scale, matrix, true);
			if (head != null)
			{
				// Copies the header into an array one longer and appends a units line, e.g. scale
				// 25.4 gives "#units 25" because F0 rounds; this header reaches only the final
				// fallback branch.
				int startOffset = head.Length;
				string[] newhead = new string[startOffset + 1];
				for (int i = 0; i < startOffset; i++)
				{ newhead[i] = head[i]; }
				newhead[startOffset] = String.Format("#units {0:F0}", scale);
				head = newhead;
			}
			string ret = null;
			try
			{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Topo Files(*.txt)|*.txt|XYZ Files (*.xyz)|*.xyz|Marker Files (*.mrk)|*.mrk|Marker Files (*.html)|*.html|Marker Files (*.xml)|*.xml";
			saveFileDialog.RestoreDirectory = true;
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				// Extensions are tested on the lowercased name in this order; a name ending in
				// none of them, such as .mrk, goes to the header-writing Save.
				string lfn = saveFileDialog.FileName.ToLower();
				if (lfn.EndsWith("html"))
				{ SaveHtml(_Markers, saveFileDialog.FileName); }
				else if (lfn.EndsWith("xml"))
				{ _Markers.SaveXml(saveFileDialog.FileName); }
				else if (lfn.EndsWith("xyz"))
				{ _Markers.Save(saveFileDialog.FileName, null, true); }
				else if (lfn.EndsWith("txt"))
				{ _Markers.SaveTopo(saveFileDialog.FileName); }
				else
				{ _Markers.Save(saveFileDialog.FileName, head, false); }
				// Only set when the dialog returns OK, so a cancelled save returns null.
				ret = saveFileDialog.FileName;
			}
			}
			finally
			{
			_Markers.Convert(scale, matrix, false);
			}
			return ret;
		}

		public static void Load(Markers _Markers, double scale, double[,] matrix)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Marker Files (*.mrk,*.txt,*.xyz)|*.mrk;*.txt;*.xyz|Marker Files (*.html)|*.html|Marker Files (*.xml)|*.xml";
			openFileDialog.RestoreDirectory = true;
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				// The stream only shows the file can be opened; it is closed at once because each
				// loader below takes the file name.
				System.IO.Stream ins = openFileDialog.OpenFile();
				if (ins != null)
				{
					ins.Close();
					try
					{
						// remove existing markers:
						ArrayList _ExistingMarkersArray = new ArrayList();
						foreach (Marker _Marker in _Markers.Values)
						{ _ExistingMarkersArray.Add(_Marker); }
						foreach (Marker _Marker in _ExistingMarkersArray)
						{ _Markers.RemoveMarker(_Marker.Name); }

						// load new markers:
						if (openFileDialog.FileName.ToLower().EndsWith("html"))
						{ LoadHtml(_Markers, openFileDialog.FileName); }
						else if (openFileDialog.FileName.ToLower().EndsWith("xml"))
						{ _Markers.LoadXml(openFileDialog.FileName); }
						else
						{
							bool success;
							// The cast truncates the scale, e.g. 25.4 becomes 25; the success flag
							// is not checked.
							_Markers.Load(openFileDialog.FileName, (int)scale, out success); 
						}
					}
					catch (Exception ex)
					{
						// Errors are logged, not rethrown, so the collection may be left empty or
						// partly loaded.
						LogWin.TraceError(ex);
					}
					// Runs even when loading failed.
					if (matrix != null)
					{ _Markers.Convert(1.0, matrix, false); }
				}
			}
		}
		static void SaveHtml(Markers _Markers, string fn)
		{
			ArrayList _MarkersArray = new ArrayList();
			foreach (Marker _Marker in _Markers.Values)
			{ _MarkersArray.Add(_Marker); }
			// Every element must be castable to MarkerAA, or ToArray throws.
			MarkerAA[] markers = (MarkerAA[])_MarkersArray.ToArray(typeof(MarkerAA));

			MarkerAA_SaveFileHtml(fn, markers);
		}
		static void LoadHtml(Markers _Markers, string fn)
		{
			MarkerAA[] markers = MarkerAA_ReadFileHtml(fn);
			if (markers == null)
			{ return; }
			foreach (MarkerAA mr in markers)
			{
				Marker m = new Marker(mr);
				_Markers.AddMarker(m);
			}
		}
		static bool MarkerAA_SaveFileHtml(string fn, MarkerAA[] markers)
		{
			WebBrowser tempWebBrowser = new WebBrowser();
			// The browser creates its document asynchronously; messages are pumped below until it is
			// loaded (at most 10 s, as a browser that never loads would hang the save).
			tempWebBrowser.Navigate("about:blank");
			bool ret = true;
			FileStream fr = null;
			try
			{
				// If the timeout passes first, execution continues with whatever Document holds; a
				// failure there is caught below and returns false.
				DateTime tEnd = DateTime.Now.AddSeconds(10);
				while (tempWebBrowser.ReadyState != WebBrowserReadyState.Complete && DateTime.Now < tEnd)
				{ Application.DoEvents(); }
				HtmlDocument doc = tempWebBrowser.Document;

				// These elements are built detached; only this HTML element's OuterHtml is
				// written, not the browser's own document.
				HtmlElement htm = doc.CreateElement("HTML");
				HtmlElement Body = doc.CreateElement("BODY");
				htm.AppendChild(Body);
				HtmlElement Table = doc.CreateElement("TABLE");
				Body.AppendChild(Table);
				// Invariant culture keeps the decimal separator the same regardless of the user's
				// locale.
				CultureInfo stdCul = CultureInfo.InvariantCulture;
				// Cell order is fixed (name, type, color, position X Y Z, normal X Y Z, p1 to p4),
				// thirteen cells matching the indexes MarkerAA_ParseFields reads.
				foreach (MarkerAA mr in markers)
				{
					HtmlElement tr, td;
					tr = doc.CreateElement("TR");
					Table.AppendChild(tr);

					td = doc.CreateElement("TD");
					td.InnerText = mr.Name;
					tr.AppendChild(td);

					td = doc.CreateElement("TD");
					td.InnerText = mr.Type.ToString();
					tr.AppendChild(td);

					td = doc.CreateElement("TD");
					td.InnerText = mr.IColor.ToString();
					tr.AppendChild(td);
					
					td = doc.CreateElement("TD");
					td.InnerText = mr.Point3D.X.ToString(stdCul);
					tr.AppendChild(td);

					td = doc.CreateElement("TD"); 
					td.InnerText = mr.Point3D.Y.ToString(stdCul);
					tr.AppendChild(td);

					td = doc.CreateElement("TD"); 
					td.InnerText = mr.Point3D.Z.ToString(stdCul);
					tr.AppendChild(td);

					td = doc.CreateElement("TD"); 
					td.InnerText = mr.Norm.X.ToString(stdCul);
					tr.AppendChild(td);

					td = doc.CreateElement("TD"); 
					td.InnerText = mr.Norm.Y.ToString(stdCul);
					tr.AppendChild(td);

					td = doc.CreateElement("TD"); 
					td.InnerText = mr.Norm.Z.ToString(stdCul);
					tr.AppendChild(td);

					td = doc.CreateElement("TD");
					td.InnerText = mr.p1.ToString(stdCul);
					tr.AppendChild(td);
					
					td = doc.CreateElement("TD");
					td.InnerText = mr.p2.ToString(stdCul);
					tr.AppendChild(td);
					
					td = doc.CreateElement("TD");
					td.InnerText = mr.p3.ToString(stdCul);
					tr.AppendChild(td);
					
					td = doc.CreateElement("TD");
					td.InnerText = mr.p4.ToString(stdCul);
					tr.AppendChild(td);
				}
				// FileMode.Create overwrites an existing file.
				fr = File.Open(fn, FileMode.Create);
				AddText(fr, htm.OuterHtml);
			}
			catch (Exception ex)
			{
				LogWin.TraceError(ex);
				ret = false;
			}
			finally
			{
				if (fr != null)
					fr.Close();
				tempWebBrowser.Dispose();
			}
			return ret;
		}
		static void AddText(FileStream fs, string value)
		{
			// GetBytes does not emit the byte-order mark even with true, so the file holds only
			// the encoded text.
			byte[] info = new UTF8Encoding(true).GetBytes(value);
			fs.Write(info, 0, info.Length);
		}
		/// <summary>
		/// Reads the first thirteen fields by position and ignores any extra; a bad value throws,
		/// which the caller catches, ending the read but keeping rows already parsed.
		/// </summary>
		static MarkerAA MarkerAA_ParseFields(ArrayList fields)
		{
			string[] fs = (string[])fields.ToArray(typeof(string));
			MarkerType tp = (MarkerType)Enum.Parse(typeof(MarkerType), fs[1]);
			string nm = fs[0];
			int cl = Int32.Parse(fs[2]);
			double x = InvDouble.Parse(fs[3]);
			double y = InvDouble.Parse(fs[4]);
			double z = InvDouble.Parse(fs[5]);
			MarkerAA mr = new MarkerAA(nm,x,y,z, tp, cl);
			x = InvDouble.Parse(fs[6]);
			y = InvDouble.Parse(fs[7]);
			z = InvDouble.Parse(fs[8]);
			VD3 nr = new VD3(x,y,z);
			mr.Norm = nr;
			mr.p1 = Int32.Parse(fs[9]);
			mr.p2 = Int32.Parse(fs[10]);
			mr.p3 = Int32.Parse(fs[11]);
			mr.p4 = Int32.Parse(fs[12]);
			return mr;
		}
		static MarkerAA[] MarkerAA_ReadFileHtml(string fn)
		{
			ArrayList ret = new ArrayList();
			WebBrowser wb = new WebBrowser();
			try
			{
				wb.Navigate(fn);
				DateTime tEnd = DateTime.Now.AddSeconds(10);
				while (wb.ReadyState != WebBrowserReadyState.Complete && DateTime.Now < tEnd)
				{ Application.DoEvents(); }
				HtmlDocument doc = wb.Document;
				ArrayList fields = new ArrayList();
				// Elements come in document order, so a TR is reached before its own TD cells; at
				// each TR the list holds the previous row's cells, and a row with fewer than
				// thirteen is dropped.
				foreach (HtmlElement el in doc.All)
				{
					string tagName = el.TagName.ToLower();
					if (tagName == "tr")
					{
						if (fields.Count < 13)
						{ fields.Clear(); }
						else
						{
							ret.Add(MarkerAA_ParseFields(fields));
							fields.Clear();
						}
					}
					else if (tagName == "td")
					{ fields.Add(el.InnerText); }
				}
				// The last row has no following TR, so it is parsed here.
				if (fields.Count >= 13)
				{ ret.Add(MarkerAA_ParseFields(fields)); }
			}
			catch (Exception ex)
			{
				LogWin.TraceError(ex);
			}
			finally
			{ wb.Dispose(); }
			// Returns null rather than an empty array, which LoadHtml treats as nothing to add.
			if (ret.Count != 0)
			{ return (MarkerAA[])ret.ToArray(typeof(MarkerAA)); }
			else
			{ return null; }
		}


		#endregion
	}
}
