#region Using directives

using melvania.lib.Interfaces;
using System;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;

#endregion



//! @namespace melvania.sc.InitModules

namespace melvania.sc.InitModules
{
    //! Abstract base class for all module setups. Every module should have its own setup class derived from here.
    /*! ModuleBuilder provides generic operation for stations and consigns
     * \sa melvania.lib.Interfaces.IStationDescription
     * \sa melvania.lib.Interfaces.IProcessorDescr
     * 
     */

    public abstract class ModuleBuilder
    {
        protected IModuleDescription ModuleDescription; //!< Compiled or configuration instance of Module description interface 
        protected ModuleBase HwModule;                  //!< Hardware module the builder makes (board builders) or hangs its blocks on (deflection)
        protected ModuleManager manager;                //!< Short alias for ModuleManager
        protected CBUSMapper Mapping;                   //!< Short alias for CBUSMapper static singleton

        //! Abstract method that must be defined in derived classes.
        /*! This method is called during Module setup and is an entry point. */
        public abstract void InitModule();

        //! Base Constructor.
        //! Initializes module manager, and Module description from parameters.
        //! @param moddescr module description to be used.
        public ModuleBuilder(IModuleDescription moddescr)
        {

            manager = ModuleManager.Instance;
            ModuleDescription = moddescr;

        }
        //! Another constructor used for simple modules.
        //! Only initializes the module manager.
        //! @param ModuleName name of the module to be used.
        public ModuleBuilder(String ModuleName)
        {
            // ModuleDescription stays null on this path. The parameterless InitModule reads
            // ModuleDescription.Id, so it needs the other constructor.
            manager = ModuleManager.Instance;
        }


    }

    //! CBUS derivative of Module creation class.
    /// <summary>
    /// 
    /// Provides high level support for creating CBUS specific modules and stations.
    /// Home for most of Module setup classes
    /// Old and known issue: can be torn apart.
    /// 
    /// </summary>
    public abstract class CBUSModuleBuilder : ModuleBuilder
    {
        protected CBUSModule module;  //!< protected instance of compiled CBUS module. The main resulting or target object.

        //! Derived classes must override this method to init their stations
        //! @param moddescr description (xml based configuration or compiled)
        
        protected abstract void CreateStations( IProcessorDescr moddescr );

       

       
        //! Constructor use for CBUS based. This calls the base (ModuleBuilder) constructor and prepare the Mapping.
        //! @param _map processor configuration singleton. See CBUSMapper
        //! @param moddescr module instance description. 
        
        public CBUSModuleBuilder( CBUSMapper _map, IModuleDescription moddescr ) :base(moddescr)
        { 
            Mapping = _map;
        }

        //! Main entrypoint for deriving. This creates the CBUSModule and registers the object into ModuleManager. Calls CreateStations abstract method.
        public override void InitModule()
        {

            String tmp = ModuleDescription.Id;
            module = new CBUSModule( tmp );
            module.serialNumber = ModuleDescription.SerialNumber;
            // Stations are created before manager.Add, so if CreateStations throws, the module is
            // never registered with the manager. CBUSMD casts the description, so a description
            // that is not an ICBUSModuleDescription fails here with InvalidCastException.
            CreateStations( CBUSMD.ProcessorDescr );
            manager.Add(module);

            return;
        }

        //! Alternative init entry point. Use only for simple modules, not based on xml module configuration methodology.
        //! @param name name of the module
        
        public void InitModule( String name )
        {
            
            module = new CBUSModule(name);
            // CreateStations gets null on this path, so an override used with InitModule(String)
            // must not dereference its argument.
            CreateStations(null);
            manager.Add(module);

            return ;
        }
        
        //! properly casted item from Module description
        
        protected  ICBUSModuleDescription CBUSMD { get { return (ICBUSModuleDescription) ModuleDescription; } }

        //! add a CBUS hw parameter

        protected  void AddCBUSHParameter( CBUSHParameter chp )
        {
            // Registration is left to the parameter itself. The builder keeps no reference to it.
            chp.Register();
        }



        /// <summary>
        /// generic method for station creation
        /// </summary>
        /// <param name="cb">CBUSStation</param>
        /// <param name="prm">IStationDescription</param>
        
        protected  virtual void InitializeStation( CBUSStation cb , IStationDescription prm)
        {
            // Fields are assigned in this order, so an exception leaves every later field at its
            // default.
            try
            {
                cb.StationName = prm.Name;
                cb.CBUS_ID = (int)prm.ID;
                cb.StationAddress = (int)prm.ADDR;
                cb.FIRMWARE_VER = prm.Version;
                cb.FIRMWARE_CSM = prm.FIRMWARE_CSM;
                cb.Diag = prm.Diag;
            }
            catch(Exception e)
            {
                // Failures are reported at Message level and swallowed. The station keeps the
                // fields assigned before the failing one, and the caller still adds it to the
                // module.
                ModuleManager.ErrHandler.NotifyError( "Invalid CBUS Station description: " + prm.Name , e , ErrorLevel.Warning, ErrorLocation.Hardware );
            }

        }

        /// <summary>
        /// generic method for station creation, specific but less usefull version
        /// </summary>
        /// <param name="cb">CBUSStation</param>
        /// <param name="_name">string</param>
        /// <param name="_id">int</param>
        /// <param name="_adr">int</param>
    
        protected  virtual void InitializeStation( CBUSStation cb , String _name, int _id, int _adr )
        {
            try
            {
                cb.StationName = _name;
                cb.CBUS_ID = _id;
                cb.StationAddress = _adr;

            }
            catch(Exception e)
            {
                // As in the description overload, the error is only reported and the caller still
                // adds the station.
                ModuleManager.ErrHandler.NotifyError( "Invalid CBUS Station description: " + _name , e , ErrorLevel.Warning, ErrorLocation.Hardware );
            }

        }

        /// <summary>
        /// creates station instance , initializes it and register to module
        /// 
        /// </summary>
        /// <param name="ProcessorDescr">IStationDescription</param>
        /// <returns>CBUSStation</returns>
        public  CBUSStation AddCBUS_Station( IStationDescription ProcessorDescr )
        {
            CBUSStation cb  = new CBUSStation(module);
            InitializeStation( cb, ProcessorDescr);
            // The station is added to the module even when InitializeStation reported an error.
            module.AddCBUS_Station(cb);
            return cb;
        }

        /// <summary>
        /// alternative method for creating station
        /// </summary>
        /// <param name="_name">string</param>
        /// <param name="_id">int</param>
        /// <param name="_adr">int</param>
        /// <returns> new CBUSStation instance</returns>
        public CBUSStation AddCBUS_Station( String _name, int _id, int _adr )
        {
            CBUSStation cb = new CBUSStation(module);
            InitializeStation( cb, _name, _id, _adr );
            module.AddCBUS_Station(cb);
            return cb;
        }

		/// <summary>
		/// 
		/// Create PTP version of Dallas based thermosensor.
		/// 
		/// Sensors identified in xml under specific station shouldn't require role specification the role should be as element attribute.
		/// 
		/// Ie:
		///  <TSENSOR address="1" download="true" useroms="false" role="plc">
		///  </TSENSOR>
		///  
		/// 
		/// </summary>
		/// <param name="stdc">Station of sensor</param>
		/// <param name="isd">IStationDescription</param>
		/// <param name="idx">int</param>
        public void CreateTSPtP( CBUSStation stdc ,  IStationDescription isd , int idx )
        {
            // The key is "TSENSOR#" plus the index, so idx 0 gives "TSENSOR#0". A missing entry,
            // or one that is not an ITSensorDescription, creates no sensor.
            ITSensorDescription ps = isd.GetFBDescription("TSENSOR#" + idx.ToString()) as ITSensorDescription;
            
            if ( ps != null ) {
                FBTSensor ts = new FBTDallasPtP(stdc , idx  );
                this.RegisterTSensor( ts , ps );
            }

            return;

        }



        /// <summary>
        /// Same lookup as the overload above, but passes _delay to the FBTDallasPtP constructor.
        /// </summary>
        public void CreateTSPtP(CBUSStation stdc, IStationDescription isd, int idx , int _delay )
        {
            ITSensorDescription ps = isd.GetFBDescription("TSENSOR#" + idx.ToString()) as ITSensorDescription;
            
            if ( ps != null ) {
                FBTSensor ts = new FBTDallasPtP(stdc , idx  ,_delay );
                this.RegisterTSensor( ts , ps );
            }

            return;

        }


        //! Create TSensor and register it used with (role,index)
	    
        public void CreateTsensor( CBUSStation stdc, TSensor role , int idx )
        {
            // Unlike CreateTSPtP with a role, this passes an explicit delay of 0 to the sensor.
            FBTSensor ts = new FBTDallasPtP(stdc , idx , 0  );
            RegisterTSensor(ts, role);
        }


        public void CreateTSPtP( CBUSStation stdc, TSensor role , int idx )
        {
            FBTSensor ts = new FBTDallasPtP(stdc , idx  );
            RegisterTSensor(ts, role);
        }


        public void CreateTSCyg( CBUSStation stdc , IStationDescription prm )
        {
            // The sensor uses the fixed key "TSENSOR#CYGNAL" with no index and is created only
            // when that description exists.
            object obj = prm.GetFBDescription( "TSENSOR#CYGNAL");
            ITSensorDescription tsens = obj as ITSensorDescription;

            if ( tsens != null )
            {
                FBTSensor ts = new FBTCygnalInternal( stdc );
                RegisterTSensor(ts, tsens) ;
            }

            return;

        }

        public void CreateTSMtD( CBUSStation stdc , IStationDescription prm , int idx )
        {
            // Same key and lookup rule as CreateTSPtP, but builds an FBTDallasMtD.
            if(prm.GetFBDescription("TSENSOR#" + idx ) is ITSensorDescription tsens)
            {
                FBTSensor ts = new FBTDallasMtD(stdc , idx  );
                RegisterTSensor(ts, tsens );
            }

            return;
        }

        public void RegisterTSensor(FBTSensor ts, ITSensorDescription fbs )
        {
            // For a disabled description the caller has already built the sensor object, but it is
            // never handed to the manager.
            if(  fbs.Enabled )
            {
                // An empty role registers the sensor without a role. Any other string is converted
                // with TSensorRoleFromString.
                if ( fbs.Role != "" )
                {
                    TSensor rl = FBTSensor.TSensorRoleFromString(fbs.Role);
                    manager.m_TSManager.AddSensor(rl, ts);
                    // A Module-role sensor is registered twice: once with the temperature sensor
                    // manager and once as the Thermal functional block.
                    if ( rl == TSensor.Module) {
                        manager.Fblocks.AddFunctionalBlock(FBRole.Thermal, ts);
                    }
                }
                else {
                    manager.m_TSManager.AddSensor( ts );
                }

            }

        }

        public void RegisterTSensor(FBTSensor ts, TSensor role )
        {
            


            // Unknown plays the part here that an empty role string plays in the description
            // overload.
            if ( role != TSensor.Unknown )
            {
                manager.m_TSManager.AddSensor(role, ts);
                if ( role == TSensor.Module) {
                    manager.Fblocks.AddFunctionalBlock(FBRole.Thermal, ts);
                }
            }
            else {
                manager.m_TSManager.AddSensor( ts );
            }

        }        


    }

}
