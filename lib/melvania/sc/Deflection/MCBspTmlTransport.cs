/*
 * Byte-level TML transport over a UART channel of the MCBsp register block. Write and Read poll
 * the registers every 10 ms until they succeed or the timeout runs out. The Cancel event stops
 * either loop with an exception. Clear drains stale received bytes before a new exchange.
 */
using System;
using melvania.sc.HWCore;
using melvania.sc.RalvivikBridge;
using melvania.lib.Interfaces  ;


namespace melvania.sc.Deflection
{
	public class MCBspTmlTransport : ITmlTransport
   {

      /// <summary>
      /// Holds the last received byte, which Data returns; Read does not change it on timeout or in
      /// emulation mode.
      /// </summary>
      public uint rx;
      int m_Channel;
      string channel;
      string id;

      public int     debug;

      MCBspRegistersBase m_MCBSP;

      public int ReceiveTimeOut = 10; // in 10 mS multiples
      public int XmitTimeOut    = 40; // in 10 mS multiples

      bool fDetailedLog;

      /// <summary>
      /// AutoResetEvent: one Cancel breaks out of a single wait in Sleep and then resets itself.
      /// </summary>
      public System.Threading.AutoResetEvent eCancel = new System.Threading.AutoResetEvent(false);


      public MCBspTmlTransport(IMCBspModule mc, int _channel)
      {
         m_MCBSP = mc.Registers;
         m_Channel = _channel;
         // Channel 0 maps to A and 1 to B, and 99 or more to E. Every other value, negatives
         // included, throws.
         if (_channel == 0)
            channel = "A";
         else if (_channel == 1)
            channel = "B";
         else if (_channel >= 99)
            channel = "E"; // ethernet / simulation
         else
            throw new ApplicationException (string.Format("Invalid TML Channel Number {0}", _channel));

         id = "EMBDeflection." + channel;
      }

		public bool DetailedLog	{ get { return fDetailedLog ; } 	set { fDetailedLog = value;} 	}

      public bool XilVersionCheck()
      {
         return true;
      }

      public void Cancel()    { eCancel.Set() ;   }

      public void ResetCancel() { eCancel.Reset() ; }

      /// <summary>
      /// Returns true when cancelled, after waiting at most ms milliseconds.
      /// </summary>
      public bool Sleep(int ms)
      {
         bool cancelled = eCancel.WaitOne(ms, false);
         return cancelled;
      }
      public void Write(byte x)
      {

         // With the default XmitTimeOut of 40 this polls for about 400 ms before giving up with an
         // exception.
         for (int i=0; i<XmitTimeOut; i++)
         {
            if (m_MCBSP.UARTXMT(m_Channel,x))
                return;
            if (Sleep(10))
               throw new Exception(" MCBsp UART Xmit cancel on channel " + channel);
         }
         throw new Exception(" MCBsp UART Xmit timeout on channel " + channel);

      }

      public bool Read()
      {
         for (int i=0; i<ReceiveTimeOut; i++)
         {
            // In emulation mode Read reports success at once and leaves rx unchanged.
            if (((MCBspRegisterSet)m_MCBSP).EmulationMode)
               return true;
            int  val = m_MCBSP.UARTRCV(m_Channel);
            if (val >=0)
            {
               rx = (uint)val;
               return true;
            }
            if (Sleep(10))
               throw new Exception(" MCBsp UART Receive cancel on channel " + channel);

         }

         // Unlike Write, a receive timeout (about 100 ms by default) returns false rather than
         // throwing.
         return false;
      }

      public byte Data
      {
         get
         {
            return (byte) rx;
         }
      }

      public bool Open()
      {
         return true;
      }

      public void Close()
      {
      }

      public void Clear()
      {
         // The overflow flag is cleared first, and then the loop reads until the receiver returns
         // a negative value, which means it is empty.
         m_MCBSP.UARTCSR[m_Channel].OVF.Reset();
         int res;
         int count=0;
         do
         {
            count++;
            res=m_MCBSP.UARTRCV(m_Channel);
            if (res <0)
            {
               // A notice is logged only when the drain took more than 1000 reads.
               if (count > 1000)
                  melvania.lib.Gen.Env.WriteLine ("ClearUART  successfull after {0}cycles", count);
               return;
            }

         } while (count <= 100000);
         // Reached after 100001 reads that all returned data.
         melvania.lib.Gen.Env.WriteLine("Failed to flush receive buffer");
         throw new ApplicationException ("Failed to flush receive buffer");
      }


      public string Id
      {
         get { return id;}
      }

      public int DebugMode 
      {
         get { return debug;}
         set {debug = value;}
      }


   }





}
