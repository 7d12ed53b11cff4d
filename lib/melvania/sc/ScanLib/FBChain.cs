/*
 * Defines scan-chain functional blocks that build ScanChain objects around a stream scan helper.
 * The base constructor takes the digital module from the communication module and throws if it is
 * absent, so no chain block can be constructed without it. FBChainDumpBA passes that module, with
 * source code CDS_D, into a DumpHelperBA83 and wraps the helper through the base factory.
 */
using System;
using melvania.lib.Gen;
using melvania.sc.HWCore;
using melvania.sc.ScanStreaming;

namespace melvania.sc.ScanLib
{
  public abstract class FBChain : FunctionalBlock
  {
    protected IMCBspModule m_digital;
    public override string name()
    {
      return Id;
    }
    public FBChain()
    {
      m_digital = ModuleManager.Instance.GetCommunicationModule().m_digital;
      if (m_digital == null)
        throw new System.ApplicationException("Failed to get Communication module in FBChain");
    }

    public virtual ScanChain CreateScanChain
    (IStreamScanHelper _h)
    {
      return new ScanChain(_h);
    }

    public abstract ScanChain CreateScanChain();
  }

  public class FBChainDumpBA : FBChain
  {
    override public string Id
    {
      get
      {
        return "FBCHainDumpBA";
      }
    }

    public FBChainDumpBA()
    {
    }
    /// <summary>
    /// Builds the scan chain with a dump helper that uses the shared digital module and source code
    /// CDS_D.
    /// </summary>
    public override ScanChain CreateScanChain()
    {
      return CreateScanChain(new DumpHelperBA83(m_digital,
          melvania.lib.StreamFormats.RecordSourceCode.CDS_D));
    }

    public override bool CheckHardwarePresence()
    {
      return true;
    }

  }
}
