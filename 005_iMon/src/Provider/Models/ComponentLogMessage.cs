#nullable enable
using System;

namespace iMon.Provider.Models
{
    /// <summary>
    /// Для хранения сообщений/ошибок под наблюдением
    /// </summary>
    public class ComponentLogMessage
    {
        /// <summary>
        /// Timestamped when the object is created, in local time.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Now;
        public string Message { get; set; } = string.Empty;
    }
}
