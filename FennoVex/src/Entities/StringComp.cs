using System;

namespace FennoVex.Entities
{
    public static class StringComp
    {
        /// <summary>
        /// True for null, an empty text or a text of white-space only.
        /// </summary>
        public static bool IsNullOrWhitespace(string value)
        {
            return String.IsNullOrWhiteSpace(value);
        }
    }
}
