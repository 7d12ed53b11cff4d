using System;

namespace CymeLia
{
    /// <summary>
    /// Событие изменения состояния прибора (вкл сканер)
    /// </summary>
    public class EVInstrumentConnectedArgs : System.EventArgs
    {
        /// <summary>
        /// True when the device came up, false when it dropped; the same args type also carries
        /// OnStateChanged.
        /// </summary>
        public bool bConnected; // true - подключен
        public EVInstrumentConnectedArgs(bool _bConnected) { bConnected = _bConnected; }
    }

    /// <summary>
    /// Событие "Начало сканирования"
    /// </summary>
    public class EVScanStartedArgs : System.EventArgs
    {
        public EVScanStartedArgs()
        { }
    }

    /// <summary>
    /// Событие  "Инициализация оборудования завершена"
    /// </summary>
    public class EVHWInitedArgs : System.EventArgs
    {
        /// <summary>
        /// False means initialisation failed; callers should not launch a scan after it.
        /// </summary>
        public bool bOk; //true - инициализация прошла успешно
        public EVHWInitedArgs(bool _bOk) { bOk = _bOk; }
    }

    /// <summary>
    /// Событие  "Инициализация оборудования"
    /// </summary>
    public class EVHWInitArgs : System.EventArgs
    {
        public EVHWInitArgs()
        { }
    }

    /// <summary>
    /// Событие "Конец сканирования"
    /// </summary>
    public class EVScanFinishedArgs : System.EventArgs
    {
        public EVScanFinishedArgs()
        { }
    }

    /// <summary>
    /// Событие  "Была активизирована процедура прерывания сканирования, либо произошла внутрення ошибка - состояние возвращается в IDLE"
    /// </summary>
    public class EVScanInterruptedArgs : System.EventArgs
    {
        public EVScanInterruptedArgs()
        { }
    }

    /// <summary>
    /// Событие "Прогресс выполнения"
    /// Done % выполнения от 0 до 100
    /// </summary>
    public class EVScanProgressArgs : System.EventArgs
    {
        /// <summary>
        /// Percent complete, documented as 0 to 100; the constructor stores the value without
        /// clamping.
        /// </summary>
        public int Done;              
        public EVScanProgressArgs(int _d)
        {
            Done = _d;
        }
    }

    /// <summary>
    /// Событие  "Найдена нуль-метка"
    /// Если метка найдена, то Cancelled == false & Idx = положение в градусах
    /// Если поиск метки был прерван (StopCurrentScan), тогд Cancelled == true
    /// </summary>
    public class EVZeroMarkFoundArgs : System.EventArgs
    {
        /// <summary>
        /// Position around the axis in degrees; only meaningful when Cancelled is false.
        /// </summary>
        public double Idx;          // Положение вокруг оси
        /// <summary>
        /// Set when the search was stopped through StopCurrentScan, in which case Idx carries no
        /// found position.
        /// </summary>
        public bool Cancelled;      // Если поиск прерван
        public EVZeroMarkFoundArgs(double _d, bool _cancel)
        {
            Idx = _d;
            Cancelled = _cancel;
        }
    }

    /// <summary>
    /// Событие  "Прибор был припаркован"
    /// </summary>
    public class EVParkingCompleteArgs : System.EventArgs
    {
        /// <summary>
        /// False means the azimuth did not reach or hold the parking position.
        /// </summary>
        public bool bOk;      // Припаркован?
        public EVParkingCompleteArgs(bool _bOk)
        {
            bOk = _bOk;
        }
    }

    /// <summary>
    /// Событие  "Движение по азимуту, текущее положение Pos"
    /// </summary>
    public class EVPanMovedArgs : System.EventArgs
    {
        /// <summary>
        /// Current azimuth in degrees, raised repeatedly while the pan moves.
        /// </summary>
        public double Pos;      // Положение в градусах
        public EVPanMovedArgs(double _d)
        {
            Pos = _d;
        }
    }

    /// <summary>
    /// Событие  "Состояние сканирования"
    /// </summary>
    public class EVCameraStatusArgs : System.EventArgs
    {
        /// <summary>
        /// Status values carried in Status; callers compare against these constants rather than an
        /// enum, so new codes must not reuse these numbers.
        /// </summary>
        public const int STARTED = 0;      // начало сканирования
        public const int FINISHED = 1;     // конец
        public const int SHOT_STARTED = 2; // начало снимка
        public const int SHOT_FINISHED = 3; //конец снимка
        public const int SHOT_FAILED = 4; // фотосъемка завершилась с ошибкой
        public const int SHOT_BLANK = 5;  // пустой кадр
        public int Status;
        public EVCameraStatusArgs(int _d)
        {
            Status = _d;
        }
    }

    /// <summary>
    /// All events follow the sender-plus-args pattern; each args type is its own class so payloads
    /// can grow without changing delegate signatures.
    /// </summary>
    public delegate void EVCameraStatusUpdated(object ob, EVCameraStatusArgs args);
    public delegate void EVHWInit(object ob, EVHWInitArgs args);
    public delegate void EVHWInited(object ob, EVHWInitedArgs args);
    public delegate void EVInstrumentConnected(object ob, EVInstrumentConnectedArgs args);
    public delegate void EVPanMoved(object ob, EVPanMovedArgs args);
    public delegate void EVParkingComplete(object ob, EVParkingCompleteArgs args);
    public delegate void EVScanFinished(object ob, EVScanFinishedArgs args);
    public delegate void EVScanInterrupted(object ob, EVScanInterruptedArgs args);
    public delegate void EVScanProgress(object ob, EVScanProgressArgs args);
    public delegate void EVScanStarted(object ob, EVScanStartedArgs args);
    public delegate void EVZeroMarkFound(object ob, EVZeroMarkFoundArgs args);
}
