namespace melvania.lib.Interfaces
{
    /// <summary>
    /// An open video device descriptor: closed once, handed to native calls as an int.
    /// </summary>
    public interface ISafeVideoDeviceHandle
    {
        bool CloseHandle();
        int AsInt();
    }
}
