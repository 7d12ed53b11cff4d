/*
 * Creates the power activator block once, picks its variant from the communication module's
 * digital module, registers it under the activator role, and then enables it.
 */
using melvania.sc.ScanLib;
using melvania.lib.RelPRV;
using melvania.sc.HWCore;
using melvania.lib.Gen;
using melvania.sc.InitModules;

namespace melvania.sc.Deflection
{
    public class FBTmlActivator_Builder : FunctionalBlockBuilder
    {
        public FBTmlActivator_Builder(ModuleManager mm, IFBlock descr)
            : base(mm, descr)
        { }

        public override void InstantiateFB()
        {
            FunctionalBlock fb_activator = manager.Fblocks[FBRole.FBTmlActivator];
            if (fb_activator != null) return; // FBTmlActivator already instantiated earlier - nothing to do
            //create FBActivator
            FBCommunicationModule cm = manager.GetCommunicationModule();


            // The 'as' cast gives null when the digital module is not of that base type; the 'is'
            // test then fails and the BY73 activator is chosen.
            BY7XModuleBase cb = cm.m_digital as BY7XModuleBase;
            PowerActivatorBase fb_activator1;
            if (cb is BY74AModule)
                fb_activator1 = new PowerActivatorBY74();
            else
                fb_activator1 = new PowerActivatorBY73();

            this.manager.Fblocks.AddFunctionalBlock(FBRole.FBTmlActivator, fb_activator1);
            // The block is enabled only after it has been added to the manager's registry.
            fb_activator1.FBlockEnabled = true;
        }

    }
}
