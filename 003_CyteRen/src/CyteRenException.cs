namespace CyteRen
{
    using System;

    /// <summary>
    /// Raised when the scanner driver cannot answer or do what was asked.
    /// </summary>
    public class CyteRenException : Exception
    {
        public CyteRenException(string message) : base(message)
        {
        }
    }
}
