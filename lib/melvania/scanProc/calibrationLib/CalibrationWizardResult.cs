namespace melvania.scanProc.calibrationLib
{
    /// <summary>
    /// Результат мастера выбора опций.
    /// </summary>
    public enum CalibrationWizardResult
    {
        /// <summary>
        /// Обрабатывать.
        /// </summary>
        PROCESS,
        /// <summary>
        /// Повторить.
        /// </summary>
        REPEAT,
        /// <summary>
        /// Пропустить.
        /// </summary>
        SKIP,
        /// <summary>
        /// Отменить.
        /// </summary>
        CANCEL
    }
}
