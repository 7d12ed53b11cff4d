using melvania.lib.StreamFormats;

namespace melvania.lib.Streaming {

public enum PinDir {
    Input,
    Output,
}

/// <summary>
/// One end of a connection; the output side starts it and the input side accepts it through
/// ReceiveConnection.
/// </summary>
public interface IPin {
    IFilter Host { get; }
    string Name { get; }
    PinDir Dir { get; }
    /// <summary>
    /// Вывод (this - output) производит подключение к вводу другого фильтра
    /// </summary>
    bool Connect(IPin receive_pin);
    bool Reconnect(IPin receive_pin);
    /// <summary>
    /// Этот метод вызывает output pin у своего peer'а для установления соединения
    /// </summary>
    bool ReceiveConnection(IPin connector);
    bool Disconnect();

    IPin ConnectedTo { get; set; }

    int PacketSize { get; set; }

    /// <summary>
    /// A linked pin passes its format and packet size on to LinkedTo.
    /// </summary>
    bool IsLinked { get; }
    IPin LinkedTo { get; }
    /// <summary>
    /// format descriptors
    /// </summary>
    StreamFormatDescriptor Format { get; set; }
}}
