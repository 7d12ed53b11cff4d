/*
 * The output side of a pin connection. On connect it copies its format to the receiving input pin,
 * and also its packet size when that is nonzero and the peer is a packet input pin. It accepts the
 * link only if that pin has an allocator that DecideAllocSize approves. After that,
 * GetDeliveryBuffer takes samples from the peer's allocator, and Deliver hands them back to the
 * peer. End of stream and Active/Inactive calls are forwarded to the peer, and each returns false
 * when there is no peer.
 */
using System;

namespace melvania.lib.Streaming {

public class BaseOutputPin : BasePin {
    BaseInputPin m_Connected;

    override public IPin ConnectedTo {
        get { return m_Connected; }
        set {
            m_Connected = value as BaseInputPin;
        }
    }
    public BaseOutputPin(IFilter host, string name) : 
        base(host, name, PinDir.Output) {}

    override public bool CompleteConnect(IPin receive_pin) {
        BaseInputPin p = receive_pin as BaseInputPin;
        bool res = DecideAllocator(p);
        return res;
    }
    /// <summary>
    /// Throws if no format was set on this output pin before the connection is attempted.
    /// </summary>
    private bool DecideAllocator(BaseInputPin pin) {
        if ( Format == null )
            throw new ApplicationException(String.Format(
                "*** Pin Connect Pin {0} {1} -- no format descriptor for outputpin ",
                    Name, m_Host.GetType()));

        pin.Format = Format;
        if ( m_PacketSize != 0 && pin is BasePacketInputPin ) {
            ((BasePacketInputPin)pin).PacketSize = m_PacketSize;
        }
        if ( pin.m_Allocator != null &&
             DecideAllocSize(pin.m_Allocator)) {
            return true;
        }
        return false;
    }
    public CMediaSample GetDeliveryBuffer() {
        return m_Connected.m_Allocator.GetBuffer();
    }
    /// <summary>
    /// put sample to a peer
    /// </summary>
    public bool Deliver(CMediaSample packet) {
        // The sample is passed on only when a peer exists and both its BeforeReceive and Receive
        // return true. In every other case the sample is disposed here and false is returned, so
        // the caller must not touch it after this call.
        if ( m_Connected != null && 
             m_Connected.BeforeReceive(packet) &&
             m_Connected.Receive(packet) ) {
            return true;
        }
        packet.Dispose();
        return false;
    }
    public bool DeliverEndOfStream() {
        if ( m_Connected != null ) {
            return m_Connected.EndOfStream();
        }
        return false;
    }
    override public bool Inactive() {
        if ( m_Connected != null ) {
            return m_Connected.Inactive();
        }
        return false;
    }
    override public bool Active() {
        if ( m_Connected != null )
            return m_Connected.Active();
        return false;
    }
    /// <summary>
    /// By default an allocator that is already committed is rejected, and the connection then
    /// fails.
    /// </summary>
    virtual public bool DecideAllocSize(IMemoryAllocator alloc) {
        return !alloc.Commited;
    }
}}
