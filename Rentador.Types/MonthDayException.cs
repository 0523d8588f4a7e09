using System;
using System.Runtime.Serialization;

namespace Rentador.Types
{
    /// <summary>
    /// Hónap-nap validálási problémák esetén fellépő kivétel.
    /// </summary>
    [Serializable]
    public class MonthDayException : Exception
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public MonthDayException() : base() { }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public MonthDayException(string message) : base(message) { }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public MonthDayException(string message, System.Exception inner) : base(message, inner) { }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        protected MonthDayException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
