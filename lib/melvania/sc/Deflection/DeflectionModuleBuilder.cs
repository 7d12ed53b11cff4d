/*
 * Base for builders that turn an enabled deflection module description into a functional block and
 * register it. The constructor picks up the hardware module that owns the communication block.
 * InitModule then runs the subclass's InitModuleParameters, which must leave the block in fb.
 * After that it registers fb under the description's role.
 */
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.Deflection;
using melvania.sc.HWCore;
using melvania.sc.InitModules;

namespace melvania.sc.Deflection
{
	public abstract class DeflectionModuleBuilder : ModuleBuilder
	{
		protected ModuleFunctionalBlock fb ;

		protected abstract string ParametersPath {get ; }

		public DeflectionModuleBuilder(IModuleDescription moddescr) : base(moddescr)
		{
			FBCommunicationModule commfb=manager.GetCommunicationModule();
			// The hardware module is the parent of the communication block, so every block built
			// here hangs off that same module.
			HwModule=((ModuleFunctionalBlock)commfb).parent;
		}
		
		public override void InitModule()
		{
			IDeflectionModuleDescription descr=(IDeflectionModuleDescription)ModuleDescription;
			string name = ModuleDescription.Name;
			if (descr.Enabled)
			{
				InitModuleParameters(descr.DeflectionParameters) ;
				// An empty role means the block is built but never registered, so no other module
				// can look it up.
				if (descr.Role != "")  // only real-devices
				{
					FBRole role = FunctionalBlock.RoleFromString(descr.Role) ;
					manager.Fblocks.AddFunctionalBlock (role, (FunctionalBlock)fb);
				}
			}
		}
		
		public abstract void InitModuleParameters(IDeflectionParameters prm);
   }
}
