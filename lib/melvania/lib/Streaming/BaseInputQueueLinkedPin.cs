/*
 * An input queue pin that is bound at construction to an output pin. Setting its Format or
 * PacketSize also sets the same value on that output pin, so values negotiated upstream pass
 * straight through. It always reports itself as linked and inactive, and CreateAllocator returns
 * no allocator.
 */
namespace melvania.lib.Streaming {
public sealed class BaseInputQueueLinkedPin : BaseInputQueuePin {
    BaseOutputPin m_Link;

    override public bool IsLinked { get { return true; } }
    override public IPin LinkedTo { get { return m_Link; } }
    override public melvania.lib.StreamFormats.StreamFormatDescriptor Format {
        get { return m_Format; }
        set {
            m_Format = value;
            m_Link.Format = value;
        }
    }
    override public int PacketSize {
        get { return m_PacketSize; }
        set {
            m_PacketSize = value;
            m_Link.PacketSize = value;
        }
    }

    public BaseInputQueueLinkedPin(
            IFilter host, 
            string name, 
            BaseOutputPin link,
            int pool) : 
            base( host, name, pool) {
        m_Link = link;
    }
    public override IMemoryAllocator CreateAllocator() {
        return null;
    }
    override public bool Inactive() {
        return true;
    }
}}
