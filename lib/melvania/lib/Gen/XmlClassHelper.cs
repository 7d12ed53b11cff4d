using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using norlania.lib.math;
using norlania.lib.log;

namespace melvania.lib.Gen
{
    public class XmlClassHelper
    {
        /// <summary>
        /// Loads an object created from a class expected to have a retrievable XML definition.
        /// Tries the serializer - catches exceptions and returns a null object reference.
        /// Extract failure information from the output stream that is also the TextWriter.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="type">a Type obtained with the typeof(myClass) expression</param>
        /// <param name="tw">An output stream expected to be actively monitored during the operation.</param>
        /// <returns></returns>
        public static object LoadXML(Stream fs, Type type, TextWriter tw)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            serializer.UnknownNode += delegate(object sender,
                    System.Xml.Serialization.XmlNodeEventArgs e)
            {
                serializer_UnknownNode(sender, e, tw);
            };
            serializer.UnknownAttribute += delegate(object sender,
                       System.Xml.Serialization.XmlAttributeEventArgs e)
            {
                serializer_UnknownAttribute(sender, e, tw);
            };

            object obj = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                // The reader is not disposed here. The caller owns fs and must close it.
                obj = serializer.Deserialize(XmlReader.Create(fs, settings));
            }
            catch (System.Exception ex)
            {
                tw.WriteLine("--EXCEPTION--: {0}", ex.Message);
                tw.WriteLine(ex.StackTrace);
                tw.Flush();
            }

            return obj;
        }

        /// <summary>
        /// Backward compatible with older use of this class. Use a method that has a TextWriter instead.
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object LoadXML(Stream fs, Type type)
        {
            // Reports failures to the shared log window.
            return LoadXML(fs, type, LogWin.Default.Log);
        }

        /// <summary>
        /// Backward compatible with original intent of this class.
        /// Creates an output stream and calls the preferred LoadXML method with a TextWriter.
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object LoadXML(string fname, Type type)
        {
            return LoadXML(fname, type, LogWin.Default.Log);
        }

        /// <summary>
        /// Better alternative to the original methods of this class.
        /// Provide a TextWriter instead of using the logger window.
        /// </summary>
        /// <param name="fname"></param>
        /// <param name="type"></param>
        /// <param name="tw"></param>
        /// <returns></returns>
        public static object LoadXML(string fname, Type type, TextWriter tw)
        {
            // The file is always closed, even when deserialization throws.
            Stream fs = null ;
            object obj = null;
            try
            {
                fs = File.OpenRead(fname);
                obj = LoadXML(fs, type, tw);
            }
            catch(Exception ex)
            {
                tw.WriteLine("--EXCEPTION--: {0}", ex.Message);
                tw.WriteLine(ex.StackTrace);
                tw.Flush();
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }


            return obj;
        }

        /// <summary>
        /// Schema-location attributes are expected in input files, so they are not reported as
        /// unknown.
        /// </summary>
        private static bool notsupportedattr(string s)
        {
            return s == "xsi:noNamespaceSchemaLocation" || s == "xsi:schemaLocation";
        }
        /// <summary>
        /// Reports go to the shared log window, not to tw.
        /// </summary>
        protected static void serializer_UnknownNode(object sender, System.Xml.Serialization.XmlNodeEventArgs e, TextWriter tw)
        {
            if (notsupportedattr(e.Name))
                return;

            LogWin.Default.Log.WriteLine("Unknown Node:" + e.Name + "\t" + e.Text);

            LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
        }

        protected static void serializer_UnknownAttribute(object sender, System.Xml.Serialization.XmlAttributeEventArgs e, TextWriter tw)
        {
            System.Xml.XmlAttribute attr = e.Attr;
            if (notsupportedattr(attr.Name))
                return;

            LogWin.Default.Log.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
            LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
        }

        /// <summary>
        /// list holds flat triples of Position, Parameters and Id. Fewer than 3 items returns
        /// false, and a trailing partial triple is ignored.
        /// </summary>
        public static bool SaveCamParamsToCorFile(ArrayList list, string fname)
        {
            int nParams = list.Count;
            int nCams = nParams / 3;
            if (nCams < 1)
                return false ;
            
            StreamWriter sw = null;

            try
            {
                sw = new StreamWriter(fname);
                sw.WriteLine("<PARAMETERS xmlns:corr=\"corr\">");
                sw.WriteLine("  <corr:Corrections>");

                sw.WriteLine("    <corr:CameraSet>");
                // With 7 items, i = 5 and j takes 0 and 3, so two cameras are written from items
                // 0..5.
                for (int i = nParams - 2, j = 0; j < i; j += 3)
                {
                    String lineCam;
                    lineCam = "      <corr:Camera Position=\"" +
                                list[j] + "\" Parameters=\"" +
                                list[j + 1] + "\" Id=\"" + list[j+2] + "\" />";
                    sw.WriteLine(lineCam);
                }
                sw.WriteLine("    </corr:CameraSet>");
                sw.WriteLine("  </corr:Corrections>");
                sw.WriteLine("</PARAMETERS>");
            }
            catch (Exception ex)
            {
                LogWin.TraceErrorEx(ex);
                return false;
            }

            sw.Close();
            return true;
        }


        /// <summary>
        /// FileMode.Create truncates an existing file before serialization, so a failed save leaves
        /// it empty or partial.
        /// </summary>
        public static Boolean XMLSave(object obj, Type type, string fname)
        {
            Stream fs = null;
            try
            {
                fs = new FileStream(fname, FileMode.Create);
            }
            catch (Exception e)
            {
                LogWin.TraceErrorEx(e);
                return false;
            }

            Boolean success = XMLSave(obj, type, fs);
            fs.Close();

            return success;
        }

        public static Boolean XMLSave(object obj, Type type, Stream fs)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(type);
                serializer.Serialize(fs, obj);
                return true;
            }
            catch (Exception e)
            {
                LogWin.TraceErrorEx(e);
                return false;
            }
        }


    }   //class XmlClassHelper
}   // namespace melvania.lib.Gen
