/*
 * Builds photoreceiver and high-voltage CBUS modules. Each builder's CreateStations, called from
 * CBUSModuleBuilder.InitModule, looks up named stations in the processor description, adds them to
 * the module and registers functional blocks with the ModuleManager. Receiver_x supplies the
 * shared high-voltage step: it creates the station, the HV block and its E_V parameter, then adds
 * signal channels chosen by the station's CBUS_ID. Receiver_1 reads the registered HV block back,
 * so that step must run first. Receiver_1B replaces the HV step with one that accepts only two
 * station IDs.
 */
#region Using directives

using melvania.lib.Interfaces;
using System;

using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.HWCameras;

using System.Collections;

#endregion

namespace melvania.sc.InitModules
{
    public abstract class Receiver_x : CBUSModuleBuilder
    {
        public Receiver_x(  CBUSMapper _map, IModuleDescription moddescr ):base( _map , moddescr  )
        {

        }

        /// <summary>
        /// cb.CBUS_ID is copied from the description's ID by InitializeStation, so the checks below
        /// choose extra cygnals per board type. Any other ID gets only the HV block and its
        /// parameter.
        /// </summary>
        protected virtual void CreateHiVoltage16(IStationDescription prm)
        {
            CBUSStation cb = AddCBUS_Station(prm);
            CBUSFunctionalBlock hv = new HiVoltage16(cb);
            AddCBUSHParameter(new CbusPrmE16(CBUSParams.E_V, hv, 0));

            manager.Fblocks.AddFunctionalBlock( FBRole.HV , hv );

            if ( cb.CBUS_ID == (int)CBUS_ID.MpsBPSx6_1 ) {

                Cygnal.AddI( new CygnalADC("Receiver", cb, 14, 6.98e-6 , 0 , 0 ) );
		    	Cygnal.AddU( new CygnalADC("Receiver", cb, 15, 192E-6  , 0 , 0 ) );
                Cygnal.AddI( new CygnalADC("Photocurrent 0" , cb , 7 , 0 , 2.5 , 200.40080160320642) );
                Cygnal.AddI( new CygnalADC("Photocurrent 1" , cb , 8 , 0 , 2.5 , 2.0040080160320644) );
            }

            // Same as the block above except for the last argument of Photocurrent 1.
            if (cb.CBUS_ID == (int)CBUS_ID.MpsBPCx6_1) {

                Cygnal.AddI( new CygnalADC("Receiver", cb, 14, 6.98e-6 , 0 , 0 ) );
		    	Cygnal.AddU( new CygnalADC("Receiver", cb, 15, 192E-6  , 0 , 0 ) );
                Cygnal.AddI( new CygnalADC("Photocurrent 0" , cb , 7 , 0 , 2.5 , 200.40080160320642) );
                Cygnal.AddI( new CygnalADC("Photocurrent 1" , cb , 8 , 0 , 2.5 , 10.0) );
            }

            if (cb.CBUS_ID == (int)CBUS_ID.MpsAPD24) {

                // OptionalParameters is cast with as, so hash is null when the description returns
                // another type, and the cygnal receives that null.
                Hashtable hash = prm.OptionalParameters() as Hashtable;
                Cygnal.AddI( new CygnalADC24("Photocurrent 0" , cb , hash , 7 , 0 , 2.5 , 200.40080160320642) );

            }

            if (cb.CBUS_ID == (int)CBUS_ID.MpsAPD24B) {

                Hashtable hash = prm.OptionalParameters() as Hashtable;
                Cygnal.AddI( new CygnalADC24B("Photocurrent 0" , cb , hash , 7 , 0 , 2.5 , 200.40080160320642) );

            }



            return ;

        }


        /// <summary>
        /// The 12-bit counterpart used by HV_0. It registers the HV block and its E_V parameter but
        /// adds no cygnals.
        /// </summary>
        protected void CreateHiVoltage12(IStationDescription sect)
        {
            CBUSStation cb = AddCBUS_Station(sect);
            CBUSFunctionalBlock hv = new HiVoltage12(cb);
            AddCBUSHParameter(new CbusPrmE12(CBUSParams.E_V, hv, 0));

            manager.Fblocks.AddFunctionalBlock( FBRole.HV , hv );
        }


    }

    public class HV_0 : Receiver_x
    {
        public HV_0(  CBUSMapper _map, IModuleDescription moddescr  ) :  base( _map , moddescr )         
        {
        
        }
        protected override void CreateStations( IProcessorDescr ProcessorDescr )
        {
            CreateHiVoltage12(  ProcessorDescr.GetStation("S3DE") );
        }


    }
    
    public class HV_1 : Receiver_x
    {
        public HV_1(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }
        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            CreateHiVoltage16(ProcessorDescr.GetStation("S3DE"));
        }
    }


    public class Receiver_1 : Receiver_x
    {


        public Receiver_1(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {



            // high voltage create
            CreateHiVoltage16( ProcessorDescr.GetStation("S3DE") );
        
            // get StationDescription
            IStationDescription sd = ProcessorDescr.GetStation("S3DO");
            // CREATE our station
            CBUSStation cb = AddCBUS_Station( sd );

            // A missing FBShutter description counts as enabled, so the shutter is skipped only
            // when the description exists with Enabled set to false.
            IFBDescription isd = sd.GetFBDescription("FBShutter");
            
            
            // create shutter functional block unless explicitly told to skip 
            if ( isd == null || isd.Enabled ) {
                FunctionalBlock fb =  new FB_APD_Shutter( cb  );
                FBRole role = FBRole.ReceiverShutter;
                manager.Fblocks.AddFunctionalBlock(  role , fb );
            }

            // Reads back the HV block registered by CreateHiVoltage16 above, so that call must
            // come first.
            int id = ((CBUSFunctionalBlock)manager.GetHiVoltage()).Station.CBUS_ID;

            // The four-argument overload passes a delay of 0 to FBTDallasPtP. Either path creates
            // a sensor only if the S3DO description holds TSENSOR#0.
            if ( id == (int)CBUS_ID.MpsAPD24B  ) {
                CreateTSPtP( cb , sd , 0 , 0 ) ;        
            }
            else {
                CreateTSPtP( cb , sd , 0 );        
                
            }
            // Adds the internal sensor only when the station description has TSENSOR#CYGNAL.
            CreateTSCyg(cb,sd);

        }

        
    }

    public class Receiver_1B : Receiver_1
    {

        public Receiver_1B(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }
        /// <summary>
        /// Replaces the base HV step. The E_V parameter uses the no-convert type at index 1, and
        /// only two station IDs are accepted.
        /// </summary>
        protected override void CreateHiVoltage16(IStationDescription prm)
        {
            CBUSStation cb = AddCBUS_Station(prm);
            CBUSFunctionalBlock hv = new HiVoltage16(cb);
            AddCBUSHParameter(new CbusPrmE16NoConvert(CBUSParams.E_V, hv, 1));

            manager.Fblocks.AddFunctionalBlock(FBRole.HV, hv);

            Hashtable hash = prm.OptionalParameters() as Hashtable;

            if (cb.CBUS_ID == (int)CBUS_ID.MpsBiasBPCx6_1) {

                // This ID uses the ADC10 parameter table instead of the optional parameters read
                // above.
                hash = prm.ADC10Parameters(); 
                Cygnal.AddI(new CygnalADC10("Photocurrent 0", cb, hash, 7, 0, 2.5, 200.40080160320642));
                Cygnal.AddI(new CygnalADC10("Photocurrent 1", cb, hash, 8, 0, 2.5, 10.0));

                // Here the thermosensor sits on the HV station itself, looked up as TSENSOR#0 in
                // its description.
                CreateTSPtP(cb, prm, 0, 0);
                return;
            }

            if (cb.CBUS_ID == (int)CBUS_ID.MpsAPD24B) {
                Cygnal.AddI((CygnalADC)(new CygnalADC24B("Photocurrent 0", cb, hash, 7, 0, 2.5, 200.40080160320642)));

                CreateTSPtP(cb, prm, 0 , 0);
                return;

            }


            // Any other ID throws, after the station, the HV block and the parameter have already
            // been registered.
            throw new ApplicationException( string.Format( "Unsupported Photoreceiver Module {0}, expected BP06B_1 or BP05B_1" , cb.CBUS_ID.ToString() ) );
        }


        /// <summary>
        /// Does not call the base version, so the S3DO station gets no thermosensors. If S3DO is
        /// absent, only the HV station is built.
        /// </summary>
        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            // high voltage create
            CreateHiVoltage16(ProcessorDescr.GetStation("S3DE"));

            // get StationDescription
            IStationDescription sd = ProcessorDescr.GetStation("S3DO");
            if (sd != null) {
                // CREATE our station
                CBUSStation cb = AddCBUS_Station(sd);
                IFBDescription isd = sd.GetFBDescription("FBShutter");

                // create shutter functional block unless explicitly told to skip 
                if (isd == null || isd.Enabled) {
                    FunctionalBlock fb = new FB_APD_Shutter(cb);
                    FBRole role = FBRole.ReceiverShutter;
                    manager.Fblocks.AddFunctionalBlock(role, fb);
                }
            }
        }
    }

}
