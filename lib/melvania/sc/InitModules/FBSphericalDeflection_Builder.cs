/*
 * Builders that create the whole-scanner deflection block once the scanner identification matches
 * their deflection system. Each one builds encoder data from the deflection info and the module
 * descriptions, attaches it to a new deflection block and registers it under the DeflectionSystem
 * role. The OEM subclass does the same for OEMDeflectionA scanners.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Xsl;
using System.Xml.Serialization;

using melvania.lib.RelPRV;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.Deflection;
using melvania.sc.ScanLib;
using melvania.sc.RalvivikBridge;

namespace melvania.sc.InitModules
{
   public class FBSphericalDeflection_Builder : DeflectionModuleBuilder
   {
      public FBSphericalDeflection_Builder (ModuleManager mm, IFBlock descr)
         : base (null)
      {}

      public FBSphericalDeflection_Builder ()
         : base (null)
      {}

		public override void InitModule()
		{
         ScannerIdentification scanner=ScannerEnv.PrvContent.ScannerIdentification ();
         // Builds nothing when there is no identification or when the system is not spherical.
         if (scanner == null || scanner.DeflectionSystem != DEFLECTIONSYSTEM.SPHERICAL)
				return ;

         ScanStreaming.EncoderData encinfo = InitEncoderData();

         FBSphericalDeflection deflection = new FBSphericalDeflection();
         
         deflection.MEncoderData = encinfo;
         Scan.Modules.Fblocks.AddFunctionalBlock(FBRole.DeflectionSystem, deflection);
      }

      #region Protected
      protected override string ParametersPath
      {
         // This builder has no parameter path or per-module parameters, and its InitModule never
         // calls them.
         get { throw new NotSupportedException(); }
      }

      public override void InitModuleParameters(IDeflectionParameters prm)
      {
         throw new NotSupportedException();
      }

      public ScanStreaming.EncoderData InitEncoderData()
      {
         ScanStreaming.EncoderData encinfo = new ScanStreaming.EncoderData();
         Hashtable deflModules = ScannerEnv.PrvContent.DeflectionModuleDescriptions();
         IDeflectionInfo deflInfo = ScannerEnv.PrvContent.GetDeflInfo();
         if (deflInfo != null)
         {
            encinfo.AXR = deflInfo.AX;
            encinfo.MarkerAngles = deflInfo.MarkerAngles;
            // The support range is copied only when the flag is set; otherwise it keeps its
            // default.
            if (deflInfo.EncHaveSupport == true)
            {
               encinfo.EncHaveSupport = true;
               encinfo.SupportStart = deflInfo.SupportStart;
               encinfo.SupportEnd = deflInfo.SupportEnd;
            }
         }
         foreach (object o in deflModules.Values)
         {
            IDeflectionModuleDescription dmd = o as IDeflectionModuleDescription;
            if (dmd != null)
            {
               IEncoderParameters prm = dmd.EncoderParameters;
               if (prm != null)
               {
                  int encCount = prm.EncoderCount;
                  // Only the role "MirrorAxis" goes to EncMirror, and every other role, empty
                  // included, goes to EncPan. When several modules match, the last one in
                  // Hashtable enumeration order wins.
                  if (dmd.Role == "MirrorAxis")
                     encinfo.EncMirror = encCount;
                  else
                     encinfo.EncPan = encCount;
               }
            }
         }
         return encinfo;
      }
      #endregion
   }

   public class FBOEMDeflection_Builder : FBSphericalDeflection_Builder
   {
      public FBOEMDeflection_Builder() : base() { }

      public override void InitModule ()
      {
         ScannerIdentification scanner=ScannerEnv.PrvContent.ScannerIdentification ();
         // Runs only for OEMDeflectionA scanners.
         if (scanner == null || scanner.DeflectionSystem != DEFLECTIONSYSTEM.OEMDeflectionA)
            return ; // OEM  scanner ONLY

         ScanStreaming.EncoderData encinfo = InitEncoderData();

         FBOEMDeflection deflection = new FBOEMDeflection();
         // The block is registered before its encoder data is set, but both refer to the same
         // object, so the registered block still ends up with the data.
         Scan.Modules.Fblocks.AddFunctionalBlock(FBRole.DeflectionSystem, deflection);
         deflection.MEncoderData = encinfo;
      }
   }
}
