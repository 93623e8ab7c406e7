namespace Concept.LOG
{
    /// <summary>
    /// Статус записи журнала
    /// </summary>
    public enum LogStatus
    {
        /// <summary>
        /// Explicit values keep stored or compared numbers stable if members are reordered.
        /// </summary>
        Success = 0,
        Warning = 1,
        Error = 2
    }
}
