using System.Drawing;
using System.IO;

namespace melvania.lib.Gen
{
    public delegate void FVV();

    /// <summary>
    /// Asks whether the program still has connections open; clear resets the state.
    /// </summary>
    public delegate bool FCheckUB(bool clear);

    /// <summary>
    /// Receives error messages (Env.ErrMessage, ucLog.SetLog).
    /// </summary>
    public delegate void ErrMessageCallBack(string msg);

    public delegate void ProgressCallBack(int val);

    /// <summary>
    /// Turns a value of a layer into its colour (Val2ColorConst, Val2ColorBase, ...).
    /// </summary>
    public interface IVal2Color
    {
        Color Val2Col(double val);
    }

    public interface IProgress
    {
        int ProgressMax { get; set; }
        void SetProgress(int val);
        void SetText(string txt);
    }

    public interface IProgress1 : IProgress
    {
        int Progress { get; }
        void Increment(int val);
    }

    /// <summary>
    /// Log channels (Log, LogEx for errors, LogMaint for maintenance output) and progress of a
    /// program; LogWin.Default is the one in use.
    /// </summary>
    public interface ILogWin : IProgress1
    {
        TextWriter Log { get; set; }
        TextWriter LogEx { get; set; }
        TextWriter LogMaint { get; }
        bool Maint { get; set; }
        void OutText(string x, Color forecolor, bool bToScreen);
        void DoEvents();
        void StartCompute();
        void StopCompute();
    }

    /// <summary>
    /// Start/stop of a computation and the user-break check of a log window.
    /// </summary>
    public interface ICompute
    {
        event FVV OnStartCompute;
        event FVV OnStopCompute;
        FCheckUB checkUB { get; set; }
    }

    /// <summary>
    /// The log file behind a log window: a named file, or the dated log on the program's media.
    /// </summary>
    public interface ILog
    {
        void LogOpen(string fn, bool qcrypt);
        void LogOpen(EnvironmentDescription _env, bool qcrypt);
        norlania.valsato.ispc.IGetLogData GetLogWrapper();
        void LogClose();
        string LogFileName { get; }
    }

    /// <summary>
    /// A log window with its progress, computation and log file (ucConsole, ConsoleForm, ucLogWin).
    /// </summary>
    public interface ILogWinEx : ILogWin, ICompute, ILog
    {
    }
}
