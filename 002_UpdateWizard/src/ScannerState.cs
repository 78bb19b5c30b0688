namespace UpdateWizard
{
    /// <summary>
    /// Retain results from last serial number scan
    /// </summary>
    public static class ScannerState
    {
        public static bool Found { get; set; }
        /// <summary>
        /// When true, page 3 always enables Program and disables Go Back.
        /// </summary>
        public static bool OldStyle { get; set; }
        public static string Message { get; set; }
    }
}
