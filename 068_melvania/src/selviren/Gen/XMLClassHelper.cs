/*
 * Turns XML into objects of a given type with XmlSerializer and back again, reporting failures to
 * a log instead of throwing. Loading passes from a file name to a stream to the serializer.
 * Unknown nodes and attributes are reported through two handlers that ignore the schema-location
 * attributes. Saving mirrors this: a file name is opened with FileMode.Create and handed to the
 * stream overload. A separate writer builds a fixed camera-correction XML document from a flat
 * list of values.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
/// <summary>
///
/// The class is used for serializing/deserializing a class(not only for app.settings.cs)
/// to/from xml file.
/// Please make sure that all members of the class are public.
/// 
/// </summary>
 
namespace  melvania.lib.Gen 
{
    public class XmlClassHelper
    {
        public static object LoadXML(System.IO.Stream fs, System.Type type, System.IO.TextWriter tw) {
            XmlSerializer serializer = new XmlSerializer(type);
            // Anonymous delegates capture tw, so the static handlers receive it along with the
            // event data.
            serializer.UnknownNode += 
                new XmlNodeEventHandler(delegate(object sender, XmlNodeEventArgs e) { serializer_UnknownNode(sender, e, tw); });
            serializer.UnknownAttribute += 
                new XmlAttributeEventHandler(delegate(object sender, XmlAttributeEventArgs e) { serializer_UnknownAttribute(sender, e, tw); });
            object result = null;
            try {
                // Any deserialization error is written with its stack trace to tw and the method
                // returns null, so callers must check for null rather than catch.
                result = serializer.Deserialize(fs);
            } catch(Exception e) {
                tw.WriteLine("--EXCEPTION--: {0}", e.Message);
                tw.WriteLine(e.StackTrace);
                tw.Flush();
            }
            return result;
        }
        public static object LoadXML(System.IO.Stream fs, System.Type type) {
            // These overloads send their errors to LogWin.Default.Log.
            return LoadXML(fs, type, LogWin.Default.Log);
        }
        public static object LoadXML(String fname, System.Type type) {
            return LoadXML(fname, type, LogWin.Default.Log);
        }
        public static object LoadXML(String fname, System.Type type, System.IO.TextWriter tw) {
            System.IO.Stream fs = null;
            object result = null;
            try {
                // A failure to open the file is reported the same way as a parse failure, and
                // finally closes the stream whether or not deserialization succeeded.
                fs = File.OpenRead(fname);
                result = LoadXML(fs, type, tw);
            }
            catch(Exception e) {
                tw.WriteLine("--EXCEPTION--: {0}", e.Message);
                tw.WriteLine(e.StackTrace);
                tw.Flush();
            }
            finally {
                if (fs != null)
                    fs.Close();
            }
            return result;
        }
        private static bool notsupportedattr(string s) {
            // These two xsi attributes have no counterpart in the serialized type, so reports
            // about them are suppressed; the same check is also applied to unknown node names.
            return s == "xsi:noNamespaceSchemaLocation" ||
                s == "xsi:schemaLocation"; 
        }
        protected static void serializer_UnknownNode(System.Object sender, 
            System.Xml.Serialization.XmlNodeEventArgs e, System.IO.TextWriter tw) {
            if (!notsupportedattr(e.Name)) {
                LogWin.Default.Log.WriteLine("Unknown Node:" +   e.Name + "\t" + e.Text);
                LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
            }
        }

        protected static void serializer_UnknownAttribute(System.Object sender, 
            System.Xml.Serialization.XmlAttributeEventArgs e, System.IO.TextWriter tw) {
            System.Xml.XmlAttribute attr = e.Attr;
            if (!notsupportedattr(attr.Name)){
                LogWin.Default.Log.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
                LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
            }
        } 

        public static bool SaveCamParamsToCorFile(ArrayList list, String fname) {
            int n = list.Count;
            // The list is read as flat triples of Position, Parameters and Id; fewer than three
            // items returns false before any file is created.
            int num = n/3;
            if (num < 1)
                return false;
            StreamWriter sw = null;
            try {
                sw = new StreamWriter(fname);
                sw.WriteLine("<PARAMETERS xmlns:corr=\"corr\">");
                sw.WriteLine("  <corr:Corrections>");
                sw.WriteLine("    <corr:CameraSet>");
                // Stopping below n-2 keeps only complete triples: with 7 items the loop runs for
                // i=0 and i=3, and the seventh item is not written.
                for(int i=0; i<n-2; i=i+3) {
                    // Each item goes in through its ToString, as attribute text.
                    String line = "      <corr:Camera Position=\"" + list[i] + "\" Parameters=\"" + list[i+1] + 
                        "\" Id=\"" + list[i+2] + "\" />";
                    sw.WriteLine(line);
                }
                sw.WriteLine("    </corr:CameraSet>");
                sw.WriteLine("  </corr:Corrections>");
                sw.WriteLine("</PARAMETERS>");
            }
            catch( Exception ex ) {   
                // Any error while writing is traced and reported as false.
                LogWin.TraceErrorEx(ex);
                return false;
            }
            sw.Close();
            return true;
        }

        public static bool XMLSave(Object obj, Type type, String fname) {
            Stream fs;
            try {
                // FileMode.Create creates the file, or truncates an existing one, before anything
                // is written.
                fs = new FileStream(fname, FileMode.Create);
            } catch( Exception ex ) {   
                LogWin.TraceErrorEx(ex);
                return  false;
            }

            bool retv = XMLSave(obj, type, fs);
            fs.Close();
            return retv;
        }        

        public static bool XMLSave(Object obj, Type type, Stream fs) {
            try {
                XmlSerializer serializer = new XmlSerializer(type);
                // The stream is left open; the caller owns it and closes it, as the file overload
                // does.
                serializer.Serialize(fs, obj);
                return  true;
            } catch( Exception ex ) {   
                LogWin.TraceErrorEx(ex);
                return  false;
            }
        }
    };
};
