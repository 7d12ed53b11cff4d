using System.Runtime.InteropServices;
using System.ServiceModel;
using norlania.lib.math.scan;
using norlania.valsato.ispc;

namespace ICaldeLio
{
    public interface IHardwareComponentState
    {
        /// <summary>
        /// Inverted sense: true signals an open circuit (fault), false is normal.
        /// </summary>
        bool State { get; set; } //true-обрыв цепи, false-норма
    }

    /// <summary>
    /// Exposed to COM, so member order and signatures form a binary contract; reordering or
    /// changing members breaks existing COM clients.
    /// </summary>
    [ComVisible(true)]
    public interface IScannerBase
    {
        /// <summary>
        /// попытаться установить связь со сканером
        /// </summary>
        void TryConnection();
        /// <summary>
        /// выдать id сканера
        /// </summary>
        int ScannerID();

		/// <summary>
		/// Names of the available scanner configurations; DefaultScannerConfig returns the one used
		/// when none is chosen.
		/// </summary>
		string[] ScannerConfigs();
        string DefaultScannerConfig();

        /// <summary>
        /// запуск инициализации
        /// </summary>
        void InitHardware();

        /// <summary>
        /// Takes its input as an XML string and reports success as a boolean.
        /// </summary>
        bool GetZendenix(string xml);
       
        /// <summary>
        /// закончить работу
        /// </summary>
        void Disconnect();

        /// <summary>
        /// текущее положение в градусах
        /// </summary>
        double Position();

        /// <summary>
        /// абсолютная точка отсчета (перемещает все колонны лидар, зеркало, есть, все в одно место)
        /// </summary>
        void SetZeroPosition();   

        /// <summary>
        /// отвести зеркало
        /// </summary>
        /// <returns></returns>
        bool MirrorDown();

        /// <summary>
        /// принудительный останов
        /// </summary>
        void StopCurrentScan();  

        /// <summary>
        /// DetailedLog toggles verbose logging; LogFileName is read-only, and LogObject is the sink
        /// that receives log data.
        /// </summary>
        bool DetailedLog{get;set;}
        string  LogFileName{get;}
        IGetLogData LogObject{get;set;}

        /// <summary>
        /// в данный момент сканер свободен
        /// </summary>
        bool IsIDLE(); 

        /// <summary>
        /// Останавливать зеркало после каждого скана
        /// </summary>
        bool StopMirrorAfterScan { get; set; }

        /// <summary>
        /// ScanSound governs audible beeps during scanning; SoundOn is the call that enables them.
        /// </summary>
        bool ScanSound { get; set; }

		/// <summary>
		/// Settable flag for whether the zero mark is already known; ForceFindZero requests a fresh
		/// search regardless.
		/// </summary>
		bool ZeroMarkFound { get; set; }

        bool ForceFindZero { get; set; }

        /// <summary>
        /// Stops the mirror immediately, unlike StopMirrorAfterScan which applies after each scan.
        /// </summary>
        void StopMirror();

        void SoundOn(); //здесь: бипы при сканировании

        /// <summary>
        /// состояние вентиляторов
        /// </summary>
        IHardwareComponentState GetMotorFan();
        /// <summary>
        /// Same contract as GetMotorFan: State true means an open circuit.
        /// </summary>
        IHardwareComponentState GetOpticalFan();
        
        /// <summary>
        /// Проверка скорости соединения ЮСБ
        /// </summary>
        /// <returns>true-Скорость в норме false - низкая скорость, рекомендуется проверка соединения.</returns>
        bool IsUSBReady();

        /// <summary>
        /// Задержка перед сканированием
        /// </summary>
        /// <returns>Оставшееся время до начала сканирования</returns>
        int GetDelayTimeLeft();
    }

    // Events of IScannerBase interface
    public interface IScannerEvents
    {
        /// <summary>
        /// OnStateChanged and OnInstrumentConnected share one delegate type, so handlers receive
        /// the same connected flag for both.
        /// </summary>
        event CymeLia.EVInstrumentConnected OnStateChanged;                     //  состояние было изменено включен-выключен
        event CymeLia.EVInstrumentConnected OnInstrumentConnected;              //  прибор подключен
        event CymeLia.EVScanStarted OnScanStarted;                              //  начало сканирования
        event CymeLia.EVScanFinished OnScanFinished;                            //  конец сканирования
        event CymeLia.EVScanProgress OnScanProgress;                            //  прогресс вып-я
        event CymeLia.EVScanInterrupted OnScanInterrupted;                      //  сканирование было прервано
        event CymeLia.EVHWInit OnHWInit;                                        //  запущен процесс инициализации
        event CymeLia.EVHWInited OnHWInited;                                    //  инициализация завершена
        event CymeLia.EVZeroMarkFound OnZeroMarkFound;                          //  найдена нуль-метка
        event CymeLia.EVPanMoved OnPanMoved;                                    //  движение по азимуту
        event CymeLia.EVParkingComplete OnParkingComplete;                      //  парковка (поворот азимута в выбранное положение и остановка)

    }

    /// <summary>
    /// Интерфейс, описывающий сканер сферического обзора
    /// </summary>
    public interface IScannerSpherical
    {
        /// <summary>
        /// Определены положение припаркованного азимута
        /// </summary>
        /// <returns>Бинарно: определены({true}), не определены({false})</returns>
        bool ParkingPositionSpecified();
        /// <summary>        /// Припаркованное положение азимута
        /// </summary>
        /// <returns>угол, градусы</returns>
        double ParkingPosition();             
        /// <summary>
        /// Парковка азимута
        /// положение в [0;2pi]
        /// </summary> 
        void ParkAzimuth();               

        /// <summary>        /// Обнулить нуль-метку    
        /// </summary>        /// <param name="qret">Запуск с возвращением в тот же кадр (true) или без (false)</param> 
        void LocateZeroMark(bool qret);
        /// <summary>
        /// Обнулить нуль-метку одной процедурой
        /// </summary>
        /// <param name="qret">Запуск с возвращением в тот же кадр (true) или без (false)</param> 
        void LocateZeroMarkSync(bool qret);

        /// <summary>
        /// абсолютная точка отсчета (перемещает все колонны лидар, зеркало, есть, все в одно место)
        /// </summary>
        void SetAbsPanZero();  

        /// <summary>
        /// Ствинуть призму в заданное положение
        /// </summary>
        void MoveToPosition(double pos);  

        /// <summary>
        /// точность попадания азимута в нужную точку
        /// </summary>
        double AzimuthPositioningAccuracy { get ; set ; }

        /// <summary>
        /// остановка поворота
        /// </summary>
        void StopPanMove();

        /// <summary>
        /// Launch scan
        /// </summary>
        void LaunchScanPolygon(SphericalScanData spd);
        /// <summary>
        /// Overload taking the mode parameters, calibration options and output path separately
        /// instead of a SphericalScanData bundle.
        /// </summary>
        void LaunchScanPolygon(ScanModeParams _cont, ScanCalibrationOptions so, string scanPath);

        /// <summary>
        /// A null config selects the default configuration; CreateCalculator builds the instance
        /// this returns.
        /// </summary>
        IScannerCalculator GetCalculator(string _cfg = null);
        void CreateCalculator();
    }

    /// <summary>
    /// Scanner variant that scans along one axis only, with no polygon or spherical parameters.
    /// </summary>
    public interface IScannerSingleAxis
    {
        void LaunchScan();
    }

    /// <summary>
    /// Интерфейс, описывающий расчетчик оптимального набора параметров для наилучшего сканирования объекта
    /// </summary>
    [ServiceContract]
    [ComVisible(true)]
    public interface IScannerCalculator
    {
        /// <summary>
        /// Рассчитывает параметры сканирования
        /// </summary>
        /// <param name="_cont">дескриптор для передачи параметров сканирования</param>
        /// <param name="aTime">Теоретическое время сканирования, сек</param>
        /// <param name="aNbPoints">теоретическое количество точек в результирующей сцене</param>   
        /// <param name="aFileSize">теоретический объем файла результирующей сцены, Мб</param>
        [OperationContract]
        void GetScanEstimations(ref ScanModeParams _cont, out double aTime, out long aNbPoints, out double aFileSize);
        /// <summary>
        /// Минимально допустимая горизонтальная плотность при заданной вертикальной плотности
        /// </summary>
        /// <param name="vres">Предполагаемая вертикальная плотность, для оценки времени и т.д.</param>
        [OperationContract]
        double MinHorDens(ref ScanModeParams _cont, double vres);
        /// <summary>
        /// Максимально допустимая горизонтальная плотность при заданной вертикальной
        /// </summary>                
        /// <param name="vres">Предполагаемая вертикальная плотность, для оценки времени и т.д.</param>
        [OperationContract]
        double MaxHorDens(ref ScanModeParams _cont, double vres);
        /// <summary>
        /// Density bounds for the given mode; unlike the horizontal pair these take the parameters
        /// by value, so the caller's copy is not changed.
        /// </summary>
        [OperationContract]
        double MinVertDens(ScanModeParams _cont);              
        /// <summary>
        /// Upper vertical density bound for the mode; pairs with MinVertDens as the allowed range.
        /// </summary>
        [OperationContract]
        double MaxVertDens(ScanModeParams _cont);
        /// <summary>
        /// Bounds for equal (uniform) density, used when horizontal and vertical step are set
        /// together.
        /// </summary>
        [OperationContract]
        double MinEqDens(ScanModeParams _cont);                
        /// <summary>
        /// Upper uniform density bound; pairs with MinEqDens.
        /// </summary>
        [OperationContract]
        double MaxEqDens(ScanModeParams _cont);

        /// <summary>
        /// корректирует режим работы сканнера под круговой обзор,
        /// производит расчет максимальной плотности сканнирования,
        /// при доступных углах поворота сканнера
        /// </summary>
        /// <param name="_cont">дескриптор для передачи параметров сканирования</param>
        [OperationContract]
        void CorrectAndSetDensity(ref ScanModeParams _cont);
        /// <summary>
        /// Проверка пределов плотности сканирования
        /// </summary>
        /// <param name="errcode">код ошибки
        /// 0:окей
        /// 1:минимальный (меньше стандартного min.)
        /// 2:максимальный (больше стандартного max.)
        /// 3:ограничени по максимальной вертикальной плотности при заданной равномерной в свяи с обновлением ее int.misc
        /// 4:ограничение по максимальной горизонтальной плотности при заданной равномерной в дополнение к 3 в свяи с обновлением ее int.misc
        /// </param>
        /// <param name="_cont">дескриптор для передачи параметров сканирования</param>
        /// <returns>Бинарное - достигнут ли предел по плотности</returns> 
        [OperationContract]
        bool CheckDensityLimits(ScanModeParams _cont, out int errcode);
        /// <summary>
        /// Корректировка перекрытий скана
        /// </summary>
        /// <param name="eqres">равномерность скана:(false - по прямым углам,true -  по дуге) </param>
        /// <param name="vres">Минимальная вертикальная плотность, нужная пользователю</param>
        /// <param name="hres">Минимальная горизонтальная плотность, нужная пользователю</param>
        /// <param name="newhres">Максимальная горизонтальная плотность, при достигнутых режимах</param>
        /// <param name="newvres">Максимальная вертикальная плотность, при достигнутых режимах</param>
        /// <param name="_cont">дескриптор для передачи параметров сканирования</param>
        /// <returns>Бинарное - было ли ограничение плотности</returns>
        [OperationContract]
        bool CorrectDensity(ref ScanModeParams _cont, bool eqres, double hres, double vres, out double newhres, out double newvres);
        /// <summary>
        /// Задает тип лидара
        /// </summary>
        /// <param name="_cfg">Текстовый тип лидара</param>
        /// <param name="_cont">дескриптор для передачи параметров сканирования</param>
        [OperationContract]
        ScanModeParams SetConfiguration(ScanModeParams _cont, string _cfg);
    }
}
