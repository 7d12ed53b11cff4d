/*
 * A sink filter that collects incoming packet payloads into fixed sections of SectionSize bytes.
 * Each full section is written to the record file as one record of the configured type. At end of
 * stream, a partly filled section is written with its shorter length. RecFile, RecType and
 * SectionSize must all be set before the first sample arrives.
 */
using System;
using melvania.lib.StreamFormats;

namespace melvania.lib.Streaming {

[DeclareInPin("IN", typeof(PacketInputPin), 50)]
public class RawSaveFilter : BasePacketFilter {
    protected IRecFile rFile;
    private RecType rType;
    private int m_BufSize;
    private int m_SectionSize;
    private byte[] m_Section;
    protected int m_Filled;

    public int BufSize {
        set {
            m_BufSize = value;
            PacketInputPin p = InPins["IN"] as PacketInputPin;
            p.PacketSize = value;
        }
    }

    public RawSaveFilter(IFilterChain _ch) : base("SAVE", _ch) { }

    public override void OnInPinAfterReceiveConnection(IPin _in) {
        m_InputFormat = _in.Format;
        m_BufSize = _in.PacketSize;
    }

    public IRecFile RecFile { set { rFile = value; } }
    public RecType RecType { set { rType = value; } }
    public int SectionSize { set { m_SectionSize = value;} }

    unsafe override protected bool ProcessSample(PacketSample smp) {
        // The section buffer is created once, on the first sample, so changing SectionSize later
        // has no effect on its size.
        if ( m_Section == null ) {
            m_Section = new byte[m_SectionSize];
            m_Filled = 0;
        }
        int cnt = (int)smp.PayLoadCountBytes;
        if ( cnt > 0 ) {
            fixed ( byte* out_b = m_Section ) { 
                IntPtr _samp_ptr = smp.GetIntPtrBuf(); 
                {  
                    int ptr = 0;
                    while ( ptr < cnt ) {
                        // Copies as much as fits in the current section. For example, with
                        // SectionSize 100, 70 bytes already filled and a 50-byte packet, 30 bytes
                        // complete and write the section, and the other 20 bytes start the next
                        // one.
                        int num = Math.Min(m_SectionSize-m_Filled, cnt-ptr);
                        MemUtils.MoveMemory(
                            (IntPtr)(out_b + m_Filled),
                            (IntPtr)((byte*)_samp_ptr + ptr), num); 
                        m_Filled += num;
                        ptr += num;
                        if ( m_Filled == m_SectionSize ) {
                            rFile.Add(rType, (IntPtr)out_b, m_SectionSize);
                            m_Filled = 0;
                        }
                    }               
                } 
            } 
        }
        return false;
    }

    unsafe override protected bool ProcessEndOfStream(string name) {
        if ( m_Section != null &&  m_Filled > 0 ) {
            fixed ( byte* out_b = m_Section ) {
                rFile.Add(rType, (IntPtr)out_b, m_Filled);
                m_Filled = 0;
            }
        }
        return base.ProcessEndOfStream(name);
    }
}}
