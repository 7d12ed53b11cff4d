/*
 * Chooses and wires the module manager for the scanner. When the scanner identification is missing
 * or its deflection system reads as -1, a plain ModuleManager and the base builder are used;
 * otherwise the deflection variants are used. The constructor loads the content source, creates
 * the manager, assigns it to RalvivikBridge.Scan.Modules and then installs an error handler. The
 * deflection-system step builds modules from the content's deflection descriptions and then adds
 * the laser aggregate block.
 */
using melvania.lib.RelPRV;
using melvania.sc.ScanLib;
using melvania.sc.InitModules;

namespace melvania.sc.Deflection
{
    /// <summary>
    /// Helper class for creating modules
    /// </summary>
    public class DeflectionModuleManagerBuilder:melvania.sc.InitModules.ModuleManagerBuilder
    {
        public void InitDeflectionManagerBuilder()
        {
            ScannerIdentification scid = ((IPrvContent)m_prvC).ScannerIdentification();
            if(scid == null || (int)scid.DeflectionSystem == -1)
                manager = new ModuleManager();
            else
                manager = new DeflectionModuleManager();

            melvania.sc.RalvivikBridge.Scan.Modules = manager;
        }

        /// <summary>
        /// Static factory that applies the same -1 test without creating a deflection builder
        /// first. Callers get the base builder when no deflection system is identified.
        /// </summary>
        public static melvania.sc.InitModules.ModuleManagerBuilder CreateModuleManagerBuilder()
        {
            ScannerIdentification scid = melvania.sc.RalvivikBridge.ScannerEnv.PrvContent.ScannerIdentification();
            if (scid == null || (int)scid.DeflectionSystem == -1)
                return new melvania.sc.InitModules.ModuleManagerBuilder((IPrvContentS)melvania.sc.RalvivikBridge.ScannerEnv.PrvContent);
            else
                return new DeflectionModuleManagerBuilder();
        }

        public DeflectionModuleManagerBuilder()
        {
            // This must come before the Init call, which reads the scanner identification through
            // this field.
            m_prvC = melvania.sc.RalvivikBridge.ScannerEnv.PrvContent;
            InitDeflectionManagerBuilder();

            ErrorHandler eh = new ErrorHandler();
            ErrorHandlerInit(eh);
        }

        protected override void InstantiateDeflectionSystem()
        {
            System.Type builderBaseType = System.Type.GetType("melvania.sc.Deflection.DeflectionModuleBuilder");
            System.Collections.Hashtable builders = EnumerateProperSubclasses(builderBaseType);
            object[] argList = new object[1];
            object[] Args = argList;

            InstantiateByBuilders(builders, ((IPrvContent)m_prvC).DeflectionModuleDescriptions(), Args);
            InstantiateLaserAggregateFB();
        }

        protected void InstantiateLaserAggregateFB()
        {
            FunctionalBlockBuilder LaserAggregateFBBuilder = new FBLaserAggregate_Builder(manager, null);
            (LaserAggregateFBBuilder as FBLaserAggregate_Builder).InstantiateFB();
        }
    }
}
