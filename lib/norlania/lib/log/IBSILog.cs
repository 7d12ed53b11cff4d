namespace norlania.lib.log
{
    using System;

    /// <summary>
    /// The logger that NORLANIALog.GetLogger hands out (NORLANIALogOrigin).
    /// </summary>
    public interface IBSILog
    {
        /// <summary>
        /// Trace and Fatal exist only on NORLANIALogOrigin, not on this interface.
        /// </summary>
        void Debug(Object message);
        void Debug(Object message, Exception exception);
        void Info(Object message);
        void Info(Object message, Exception exception);
        void Warn(Object message);
        void Warn(Object message, Exception exception);
        void Error(Object message);
        void Error(Object message, Exception exception);
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
    }
}
