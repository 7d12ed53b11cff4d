#region Using directives

using System;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;
using melvania.sc.HWCameras;
using melvania.lib.RelPRV;
using melvania.lib.Interfaces;


#endregion

namespace melvania.sc.InitModules
{
    //! Base class for Functional Blocks Description.
    /*! Source provider for FB instances. This class is used  during ModuleManager::Init method for providing FunctionalBlock instances based on
     *  IModuleDescription::FBDescriptions::IFBlock configuration.
     * 
     */
    
    public abstract class FunctionalBlockBuilder
    {
        public ModuleManager manager; //!< shortcut alias for Modulemanager
        //! Derived classes can use this field.
        protected IFBlock FBDescr;

        //! Required description. Typically a FB may need list of associated instances. See FBDMMCameraSet_Builder for example.
        public abstract void InstantiateFB();

        //! Parameters passed here are stored for later access.
        public FunctionalBlockBuilder(ModuleManager mm , IFBlock _descr )
        {
            manager = mm;
            FBDescr = _descr;
        }

    }

    //! Builder for Olympus control FB.
    /*! Creates instance based on configuration and registers it so it is available through ModuleManager::GetFunctionalBlock */
    public class FbOlympusHwSwitch_Builder : FunctionalBlockBuilder
    {
        public FbOlympusHwSwitch_Builder(ModuleManager mm, IFBlock descr)
            : base(mm, descr)
        { }

        public override void InstantiateFB()
        {
            HWCameras.FBOlympusCamera oc = new FBOlympusCamera(FBDescr.Name);
            // FBDescr must implement IFBCameraData, or this cast throws InvalidCastException.
            oc.HAngle  = ((IFBCameraData)FBDescr).HAngle ;
            // The helper is bound to the pan axis the manager holds at this moment.
            FBCameraHelper cm = new FBCameraHelper(oc, manager.GetPanAxis());
            manager.Fblocks.AddFunctionalBlock(FBRole.FBCameraHelper, cm);

        }
        
    }
    //! Builder for DMM Camera Set FB.
    /*! Creates instance based on xml configuration and registers it so it is available through ModuleManager::GetFunctionalBlock. */
    public class FBDMMCameraSet_Builder : FunctionalBlockBuilder
    {
        public FBDMMCameraSet_Builder(ModuleManager mm, IFBlock descr)
            : base(mm, descr)
        { }

        public override void InstantiateFB()
        {
            // FBDescr must implement IFBCameraSetData, and the camera list is passed to
            // FBDMMCameraSet as given.
            USBCameraData[] usbcams = ((IFBCameraSetData)FBDescr).Cameras;
            FBCameraBase oc = new FBDMMCameraSet(usbcams);
            FBCameraHelper cm = new FBCameraHelper(oc , manager.GetPanAxis() );
            manager.Fblocks.AddFunctionalBlock(FBRole.FBCameraHelper, cm);
        }
    }


    //! Complete repurposed creation class supporting BA87 CBUS processor.
    /*! Implements support for xml defined CBUS based processor module. BA87 is initial module used.
     * 
     * \attention
     * There are modules with same processor but different communications devices (digital module usually).Thats why we do not use ModuleBuilder
    */
    public class BA87CBUS:CBUSModuleBuilder
    {
        protected String CygnalStationName;
        protected CBUS_ID RequiredStationId;


        public BA87CBUS(  CBUSMapper _map, IModuleDescription moddescr ) : base( _map , moddescr  )         
        {
            // Defaults for this processor. A derived constructor runs after this one and before
            // InitModule, so it can change both before CreateStations reads them.
            CygnalStationName = "BA87CBUS";
            RequiredStationId = CBUS_ID.BA87;

        }


        //! Station/processor specific entry. This method defines CBUS station setup.
        /*! This station supports multiple modules based on different communication device support
         * 
         *  - Required communication module device is BA_BBUS_Module.
         * 
         */ 

        protected override void CreateStations(IProcessorDescr processorDescr)
        {
            IStationDescription sd = processorDescr.GetStation("BA87CBUS");
            // The station is added to the module before CheckID, so a wrong ID throws after the
            // station exists, and InitModule then never registers the module.
            CBUSStation cb = AddCBUS_Station( sd );
           
            CheckID( sd , RequiredStationId );

            CreateTSPtP( cb , sd , 0 , 0 );

            AddBWCygnals( CygnalStationName , cb , sd );

            FBBA87Download fbd = new FBBA87Download(cb);
            FBRole role =  FBRole.FBBA87Download;
            // The download block is registered before the LVDS type check, so it stays in
            // manager.Fblocks if that check throws.
            manager.Fblocks.AddFunctionalBlock( role , fbd );

            // The communication module must already be known to the manager when this station is
            // built.
            FBCommunicationModule comm = manager.GetCommunicationModule();

            LVDSModule mod = comm.m_digital.LVDS;
            if ( !( mod is BA_BBUS_Module ) )
                throw new ApplicationException(string.Format("Bad ADC for CBUSBA8X : {0}, Expected BA87_Base_Module",mod.GetType()) );

            BA_BBUS_Module ba = mod as BA_BBUS_Module;
            // Links the download block to the LVDS module so the LVDS module can use it.
            ba.FbDownloadEnable = fbd;

        }

        protected void CheckID( IStationDescription isd, CBUS_ID id )
        {
            if ( isd.ID != id ) {
                throw new ApplicationException( string.Format("Wrong CBUS_ID, expected {0}, received: {1}",id , isd.ID) );
            }
        }

        //! Special method to add three LVDS based FineSectionVoltage cygnals...
        /*! Add predefined cygnals that could be set/get from Client applications. Most typical cygnals are user config parameters for FineSectionVoltages */
        protected void AddBWCygnals(String name, CBUSStation st , IStationDescription isd)
        {
            System.Collections.Hashtable h = isd.ADC10Parameters();
            // Channels 3, 4 and 5 share one name and one ADC10 parameter table. Only the channel
            // differs.
            Cygnal.AddU( new CygnalADC10( name , st , h,  3 , 1 , 0 , 0 ) );
            Cygnal.AddU( new CygnalADC10( name , st , h , 4 , 1 , 0 , 0 ) );
            Cygnal.AddU( new CygnalADC10( name , st , h , 5 , 1 , 0 , 0 ) );

        }




    }
}
