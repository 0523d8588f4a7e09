using System;

namespace Rentador.Types
{
    /// <summary>
    /// Valutával kapcsolatos hibák esetén fellépő kivétel.
    /// </summary>
    [Serializable]
    public class CurrencyException : Exception
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public CurrencyException() : base() { }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public CurrencyException(string message) : base(message) { }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public CurrencyException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Formázott kivétel szöveg visszaadása.
        /// </summary>
        public override string ToString()
        {
            // Replaces the base output, so no exception type, stack trace or inner exception is
            // shown; only Message is inserted into the resource template.
            return string.Format(MoneyResource.CurrencyException, Message);
        }
    }
}
