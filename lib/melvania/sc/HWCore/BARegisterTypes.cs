using System;
using melvania.lib.HWEnv;
#if NETCOMPACTFRAMEWORK
#else
    using System.Management;
#endif

namespace melvania.sc.HWCore
{
    #region "BA Register types"
    //--------------------------------------------------------------------------
    // Bit sequence generator, can be reset and download bits 
    //--------------------------------------------------------------------------
    public class BitSeqCSR:ADCRegister
    {
        public CSRBit ENABLE;
        public CSRField LENGTH;
        public BitSeqCSR(ADCRegisters mm,string _name,int _offset):base(mm,_name,(UInt32)_offset)
        {
            ENABLE=new CSRBit(this,"ENABLE",15);
            ENABLE.SValue=1;
            LENGTH=new CSRField(this,"LENGTH",0,14,AccessMode.RW);
            LENGTH.SValue=8;
        }
    }
    //--------------------------------------------------------------------------
    public class BitSeqData:ADCRegister
    {
        public CSRField DATAOUT;
        public CSRField DATAIN;
        public BitSeqData(ADCRegisters mm,string _name,int _offset):base(mm,_name,(UInt32)_offset)
        {
            DATAOUT=new CSRField(this,"DATAOUT",0,16,AccessMode.WO);
            DATAIN=new CSRField(this,"DATAIN",0,16,AccessMode.RO);
        }
        public override void _Sync() {
        }
    }
    //--------------------------------------------------------------------------
    public class BitSeqCSM:ADCRegister
    {
        public CSRField W;
        public CSRField R;
        public BitSeqCSM(ADCRegisters mm,string _name,int _offset):base(mm,_name,(UInt32)_offset)
        {
            W=new CSRField(this,"W",0,16,AccessMode.WO);
            W.SValue=0;
            R=new CSRField(this,"R",0,16,AccessMode.RO);
        }
    }
    //--------------------------------------------------------------------------
    // Register reporting the amount of overflows
    //--------------------------------------------------------------------------
    public class ADCOVF:ADCRegister
    {
        public CSRField CNT;
        public ADCOVF(ADCRegisters mm,string _name,int _offset):base(mm,_name,(UInt32)_offset)
        {
            // Bits from 0 to 15
            CNT=new CSRField(this,"CNT",0,16,AccessMode.RO);
        }
    }
    //--------------------------------------------------------------------------
    // MAINCSR in BA83_VV_10
    // This version DOES NOT DOWNLOAD to BX MODE_REG
    //--------------------------------------------------------------------------
    public class BA83_CX_MAINCSR:MAINCSRBase
    {
        public BA83_CX_MAINCSR(ADCRegisters mm,UInt32 _offset):base(mm,_offset){}
        public BA83_CX_MAINCSR(ADCRegisters mm,int  _offset):this(mm,(uint)_offset){}
        public override void _Sync() 
        {
            UInt16 x=(UInt16)SValue();
            bool chk=false;
            if(HWDebugging.Trace.CheckSPIOP) HWEnv.WriteLine("Sync in: {0} = 0x0{1:X4}",FullName,x);

            // BA83_VV_10 does not HAVE MODE_REG, so it is NOT downloaded
            if(!ParentSet.Active) HWDebugging.DiagnosticMessage(String.Format("Attempt to Synchronise {0} while parent register set is not active",FullName));
            if(HWDebugging.Trace.CheckSPIOP)
            {
                chk=parent.SpiWriteReadBack(SPIOffset,x,ref _HResult);
                if(!chk) 
                {
                    HWDebugging.DiagnosticMessage(String.Format("SpiWrite Returned failure in {0}",FullName));
                    HWDebugging.DiagnosticMessage(new System.Diagnostics.StackTrace().ToString());
                }
            }
            else
            {
                parent.SpiWriteNoCheck(SPIOffset,x);
            }
            if(HWDebugging.Trace.CheckSPIOP) VerifyWrite();
        }
    }
    //--------------------------------------------------------------------------
    // CNVCSR In BA83_VV_10
    //--------------------------------------------------------------------------
    public class RegisterCNVCSR_BA_CX:ADCConvolutionRegister
    {
        public CSRField CNVCSRLEN;
        public CSRField CNVCSRTABLE;
        public CSRBit CNVCSRENB;
        public RegisterCNVCSR_BA_CX(ADCRegisters mm,string _name,int _offset):base(mm,_name,_offset)
        {
            // Bits from 0 to 10
            CNVCSRLEN=new CSRField(this,"CNVCSRLEN",0,11);
            CNVCSRLEN.SValue=0;

            // Bits from 12 to 14
            CNVCSRTABLE=new CSRField(this,"CNVCSRTABLE",12,3);
            CNVCSRTABLE.SValue=0;

            // Bit 15
            CNVCSRENB=new CSRBit(this,"CNVCSRENB",15);
            CNVCSRENB.SetOff();
        }
        public override void _Sync() 
        {
            if(!ParentSet.Active) throw new System.ApplicationException("Attempt to synchronize Convolution register while in dump mode"); 
            base._Sync();

        }   
    }
    //--------------------------------------------------------------------------
    // Convolution registers in BA83_VV_10
    //--------------------------------------------------------------------------
    public class BA_CX_ConvolutionRegisters:ADCConvolutionRegisters
    {
        public RegisterCNVCSR_BA_CX[] m_CNVCSR;
        public RegisterCNVCSR_BA_CX[] CNVCSR
        {
            get{return m_CNVCSR;}
            set{m_CNVCSR=value;}
        }
        public BA_CX_ConvolutionRegisters(LVDSModule _parent,string _name,int nconv):base(_parent,_name,1)
        {
        }
        protected override void InitRegisters(int nconv)
        {
            IsNodeActive=new Boolean[1];
            SENDCSR=new RegisterSENDCSR(this,"SENDCSR",0x02);           
            CNVDATA=new RegisterCNVDATA[1];
            CNVCSR=new RegisterCNVCSR_BA_CX[1];
            CNVID=new RegisterCNVID[1];
            IsNodeActive[0]=false;
            CNVDATA[0]=new RegisterCNVDATA(this,"CNVDATA",0x10);
            CNVCSR[0]=new RegisterCNVCSR_BA_CX(this,"CNVCSR",0x11);
            CNVID[0]=new RegisterCNVID(this,"CNVID",0x12);
            CNVID[0].CNVID.SValue=(UInt32)0xA0; /*broadcast, Auto increment */
        }
    }
    #endregion
}
