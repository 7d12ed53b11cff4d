/*
 * Wraps communication hardware as functional blocks. FBMainGenerator holds a main frequency fixed
 * at construction and reports hardware presence only when its communication module is a
 * BY7XModuleBase, throwing for any other type. FBCommunicationModule forwards almost every
 * property and call to its IMCBspModule by casting it to ICommunicationModule, so the block can
 * itself be used as an ICommunicationModule. Its string version properties pass the numeric values
 * through EnvPrint, which turns -1 into "undefined".
 */
#region using Directories


using System;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;
using melvania.lib.Gen;


#endregion


namespace melvania.sc.ScanLib
{
    public class FBMainGenerator : ModuleFunctionalBlock
    {


        /// <summary>
        /// Main frequency from the constructor; read through MainFrequency and shown by GetInfo.
        /// </summary>
        private double fc;

        /// <summary>
        /// Public and settable after construction; CheckHardwarePresence reads whatever module is
        /// here at call time.
        /// </summary>
        public ICommunicationModule m_digital = null;

        public override string name()
        {
            return ("MainGenerator");
        }

        public override string GetInfo()
        {
            return string.Format("F: {0}", fc);
        }

        public FBMainGenerator(ICommunicationModule cm, double _fc, ModuleBase m)
            : base(m)
        {
            fc = _fc;
            m_digital = cm;
        }

        public double MainFrequency
        {
            get
            {
                return (fc);
            }
        }

        public override string Id
        {
            get
            {
                return (name());
            }
        }

        /// <summary>
        /// Presence is decided by the module's type alone; no device is queried.
        /// </summary>
        public override bool CheckHardwarePresence()
        {

                      if (m_digital is melvania.sc.HWCore.BY7XModuleBase)
                {
                return (true);
            }

            // Any other module type is treated as an error rather than an absent device, so this
            // throws instead of returning false.
            throw (new System.ApplicationException(string.Format(" MainGenerator: Unsupported CommunicationModule {0}", m_digital.GetType().ToString())));
       }

    }

    public class FBCommunicationModule : ModuleFunctionalBlock, IFBCommunicationBlock, ICommunicationModule
    {

        public IMCBspModule m_digital = null;

        /// <summary>
        /// Every forwarding member casts m_digital to ICommunicationModule; a module that does not
        /// implement it throws InvalidCastException at the first such access, not at construction.
        /// </summary>
        public bool bFIFOCTR_Present { get { return (((ICommunicationModule) m_digital).bFIFOCTR_Present); } }
        public bool bFIFOCTR_Supported { get { return (((ICommunicationModule) m_digital).bFIFOCTR_Supported); } set { ((ICommunicationModule) m_digital).bFIFOCTR_Supported = value; } }
        public uint RSize { get { return (((ICommunicationModule) m_digital).RSize); } set { ((ICommunicationModule) m_digital).RSize = value; } }

        public bool verbose = true;

        /// <summary>
        /// The null check runs only here; m_digital is a public field and is not checked again by
        /// the forwarding members.
        /// </summary>
        public FBCommunicationModule(IMCBspModule cm, ModuleBase m) : base(m)
        {
            m_digital = cm;
            if (m_digital == null)
            {
                throw new ApplicationException("Failed to get Communication module in FBDigital");
            };


        }


        public UInt32 DebugRate
        {
            get
            {
                return (((ICommunicationModule) m_digital).DebugRate);
            }
            set
            {
                ((ICommunicationModule) m_digital).DebugRate = value;
            }
        }

        public bool IsoInProgress
        {
            get
            {
                return (((ICommunicationModule) m_digital).IsoInProgress);
            }
        }

        /// <summary>
        /// Passes EnableAdc through, so callers that omit it start the stream with the ADC enabled.
        /// </summary>
        public void StartDataStream(bool EnableAdc = true)
        {
            ((ICommunicationModule) m_digital).StartDataStream(EnableAdc);
        }

        /// <summary>
        /// Not an override; it returns the module's own initialization result unchanged.
        /// </summary>
        public bool InitializeHardware()
        {
            bool res = ((ICommunicationModule) m_digital).InitializeHardware();
            return (res);
        }

        public IsoType IsoMode
        {
            get
            {
                return (((ICommunicationModule) m_digital).IsoMode);
            }
            set
            {
                ((ICommunicationModule) m_digital).IsoMode = value;
            }
        }

        public bool EmulationMode
        {
            get
            {
                return (((ICommunicationModule) m_digital).EmulationMode);
            }
        }

        public override string Id
        {
            get
            {
                return (name());
            }
        }

        public override string name()
        {
            return ("FBMainGenerator");
        }

        /// <summary>
        /// Returns TimeStamp.Zero without touching the module.
        /// </summary>
        public override TimeStamp PrepareForScan()
        {
            return TimeStamp.Zero;
        }

        /// <summary>
        /// Reports present without querying the module; the constructor's null check is the only
        /// test applied to it.
        /// </summary>
        public override bool CheckHardwarePresence()
        {
            return true;
        }

        /// <summary>
        /// Returns "undefined" when num equals the marker def, otherwise the number as text; the
        /// one-argument form uses -1, so EnvPrint(-1) gives "undefined" and EnvPrint(5) gives "5".
        /// </summary>
        public string EnvPrint(int num, int def)
        {
            if (num == def) return ("undefined");

            return (num.ToString());
        }

        public string EnvPrint(int num)
        {
            return EnvPrint(num, -1);
        }

        public int ScannerVersionN
        {
            get
            {
                return ((ICommunicationModule) m_digital).ScannerVersionN;
            }
        }

        public int FirmwireVersionN
        {
            get
            {
                return ((ICommunicationModule) m_digital).FirmwireVersionN;
            }
        }

        public int ControllerVersionN
        {
            get
            {
                return ((ICommunicationModule) m_digital).ControllerVersionN;
            }
        }

        public int ScannerIdN
        {
            get
            {
                return ((ICommunicationModule) m_digital).ScannerIdN;
            }
        }

        public int ScannerRevNumN
        {
            get
            {
                return ((ICommunicationModule) m_digital).ScannerRevNumN;
            }
        }

        public IEMB Emb
        {
            get
            {
                return (((ICommunicationModule) m_digital).Emb);
            }
        }

        public int CBUSWait
        {
            get
            {
                return ((int) ((ICommunicationModule) m_digital).CBUSWait);
            }
        }

        public int CBUSTimeOut
        {
            get
            {
                return ((int) ((ICommunicationModule) m_digital).CBUSTimeOut);
            }
        }

        /// <summary>
        /// The string forms read the matching numeric property of the module and format it with
        /// EnvPrint.
        /// </summary>
        public string ScannerId
        {
            get
            {
                return EnvPrint(((ICommunicationModule) m_digital).ScannerIdN);
            }
        }

        public string ScannerRevNum
        {
            get
            {
                return EnvPrint(((ICommunicationModule) m_digital).ScannerRevNumN);
            }
        }

        public string ScannerVersion
        {
            get
            {
                return EnvPrint(((ICommunicationModule) m_digital).ScannerVersionN);
            }
        }

        public string FirmwireVersion
        {
            get
            {
                return EnvPrint(((ICommunicationModule) m_digital).FirmwireVersionN);
            }
        }

        public string ControllerVersion
        {
            get
            {
                return EnvPrint(((ICommunicationModule) m_digital).ControllerVersionN);
            }
        }

        public string Name
        {
            get
            {
                return ((ICommunicationModule) m_digital).Name;
            }
        }

        public void StopDataStream()
        {
            ((ICommunicationModule) m_digital).StopDataStream();
        }


        public void InitSignals()
        {
            ((ICommunicationModule) m_digital).InitSignals();
        }

        /// <summary>
        /// These read single entries of the module's Emb table by their EMB key.
        /// </summary>
        public uint XILVER
        {
            get
            {
                return ((ICommunicationModule) m_digital).Emb[EMB.XILVER];
            }
        }

        public uint DSPVER
        {
            get
            {
                return ((ICommunicationModule) m_digital).Emb[EMB.DSPVER];
            }
        }

        public UInt32 PGMVER
        {
            get
            {
                return ((ICommunicationModule) m_digital).Emb[EMB.PGMVER];
            }
        }

        public UInt32 VERNUM
        {
            get
            {
                return ((ICommunicationModule) m_digital).Emb[EMB.VERNUM];
            }
        }

        public bool DownloadADCMicrocode(byte[] XilCode, LVDSModule LVDSIndex)
        {
            return (((ICommunicationModule) m_digital).DownloadADCMicrocode(XilCode, LVDSIndex));
        }

        /// <summary>
        /// Unlike the other members this calls the IMCBspModule method directly, without the
        /// ICommunicationModule cast.
        /// </summary>
        public bool CheckMicrocodeLoaded()
        {
            return (m_digital.XilinxLoaded());
        }

        public bool SupportsDspMotor
        {
            get
            {
                return (((ICommunicationModule) m_digital).SupportsDspMotor);
            }
        }

    }
}
