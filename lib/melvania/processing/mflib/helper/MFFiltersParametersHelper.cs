/*
 * Converts project settings between the in-memory ProjectParameters object and the
 * XML-serializable FiltersParameters tree, and moves that tree to and from files or strings. Every
 * public method goes through a private Cvt overload. It copies the version numbers, processing
 * class, resolved-point flag and scan settings field by field. It copies the filter block with
 * StructTools.CopyAllPropertiesEx and maps the resolve algorithm enum case by case. File I/O is
 * left to XmlClassHelper, while string parsing uses XmlSerializer directly.
 */
using System;
using System.Xml.Serialization;
using melvania.lib.Gen;
using norlania.lib.system;
using SysaVio;
using System.IO;
using System.Xml;

namespace melvania.processing.mflib.helper
{
    public class MFFiltersParametersHelper
    {
        public static ProjectParameters ReadFromFile(string fn)
        {
            return Cvt((FiltersParameters)XmlClassHelper.LoadXML(fn, typeof(FiltersParameters)));
        }

        public static string ConvertToXMLstring(ProjectParameters arg)
        {
            FiltersParameters fpar = Cvt(arg);
            Stream ms = new MemoryStream();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(FiltersParameters));
            // XMLSave reports failure through its return value; in that case the stream is closed
            // and null is returned instead of a partial string.
            bool ret = XmlClassHelper.XMLSave(fpar, typeof(FiltersParameters), ms);
            if (!ret)
            {
                ms.Close();
                return null;
            }
            string s=null;
            try
            {
                // The save leaves the stream position at the end of the written XML, so it must be
                // rewound here or ReadToEnd would return an empty string.
                ms.Seek(0, SeekOrigin.Begin);
                StreamReader sr = new StreamReader(ms);
                s = sr.ReadToEnd();
            }
            catch (Exception e) { }
            finally
            {
                ms.Close();
            }
            return s;
        }

        public static ProjectParameters ConvertFromXMLstring(string xml)
        {
            FiltersParameters fpar=null;
            TextReader rd = new StringReader(xml);
            try
            {
                XmlTextReader xmlReader = new XmlTextReader(rd);
                // Clearing the resolver stops the reader from fetching external resources named in
                // the XML text. Deserialization errors are not caught here; they propagate once
                // the reader is closed.
                xmlReader.XmlResolver = null;
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(FiltersParameters));
                fpar = (FiltersParameters)xmlSerializer.Deserialize(xmlReader);
            }
            finally
            {
                rd.Close();
            }
            return Cvt(fpar);
        }
        
        public static void SaveToFile(ProjectParameters parm, string fn)
        {
            FiltersParameters fpar = Cvt(parm);
            XmlClassHelper.XMLSave(fpar, typeof(FiltersParameters), fn);
        }

        private static ProjectParameters Cvt(FiltersParameters par)
        {
            ProjectParameters ret = new ProjectParameters();

            ret.MajorVersion = par.Version.Major;
            ret.MinorVersion = par.Version.Minor;
            ret.ProcessingClass = par.ProcessingClass;

            ret.SaveResolvedPoints = par.ProjectManage.SaveResolvedPoints;

            ret.Algorithm = Cvt(par.MakeScan.Algorithm);
            ret.CentralDistance = par.MakeScan.CentralDistance;
            ret.SmoothLF = par.MakeScan.SmoothLF;

            StructTools.CopyAllPropertiesEx(par.Filters, ret.Filters);

            return ret;
        }

        private static ResolveAlgorithm Cvt(RU_Algorithm _ruAlgorithm)
        {
            // Only Direct and Heuristic1D have a counterpart, so loading a value outside these two
            // throws instead of falling back to a default.
            switch (_ruAlgorithm)
            {
                case RU_Algorithm.Direct: return ResolveAlgorithm.Direct;
                case RU_Algorithm.Heuristic1D: return ResolveAlgorithm.Heuristic1D;
                default: throw new Exception("Wrong Resolve Algorithm Type: " + _ruAlgorithm.ToString());
            }
        }

        private static FiltersParameters Cvt(ProjectParameters par)
        {
            FiltersParameters ret = new FiltersParameters();

            // The nested sections are created first because the assignments below write into them.
            ret.Filters = new FiltersType();
            ret.MakeScan = new MakeScanType();
            ret.ProjectManage = new ProjManageType();
            ret.Version = new FiltersParametersVersion();

            ret.ProcessingClass = par.ProcessingClass;
            ret.Version.Major = par.MajorVersion;
            ret.Version.Minor = par.MinorVersion;
            ret.ProcessingClass = par.ProcessingClass;

            ret.ProjectManage.SaveResolvedPoints = par.SaveResolvedPoints;

            ret.MakeScan.Algorithm = Cvt(par.Algorithm);
            ret.MakeScan.CentralDistance = par.CentralDistance;
            ret.MakeScan.SmoothLF = par.SmoothLF;

            StructTools.CopyAllPropertiesEx(par.Filters, ret.Filters);

            return ret;
        }

        private static RU_Algorithm Cvt(ResolveAlgorithm _ruAlgorithm)
        {
            // This mirrors the mapping used when loading and applies on save, with the same
            // exception for values outside the two known cases.
            switch (_ruAlgorithm)
            {
                case ResolveAlgorithm.Direct: return RU_Algorithm.Direct;
                case ResolveAlgorithm.Heuristic1D: return RU_Algorithm.Heuristic1D;
                default: throw new Exception("Wrong Resolve Algorithm Type: " + _ruAlgorithm.ToString());
            }
        } 
    }
}
