using System;
using System.Collections.Generic;

namespace iMon.Provider
{
    /// <summary>
    /// Fans one log call out to every registered writer, in the order they were added.
    /// </summary>
    public class Logger
    {
        private List<Action<string, Exception>> _logWriters = new List<Action<string, Exception>>();
        /// <summary>
        /// Установить функцию, записывающую лог
        /// </summary>
        public void AddWriter(Action<string, Exception> logWrite)
        {
            _logWriters.Add(logWrite);
        }
        /// <summary>
        /// Передать в лог сообщение и/или исключение
        /// </summary>
        /// <param name="message">сообщение</param>
        /// <param name="ex">исключение</param>
        public void SendMessage(string message = null, Exception ex = null)
        {
            // A writer that throws stops the writers after it; the list is not locked, so writers
            // should not be added during a send.
            _logWriters.ForEach(x => x.Invoke(message,ex));
        }
    }
}
