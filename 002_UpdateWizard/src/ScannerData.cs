/*
 * Static PID, Manf, Model and SN values that page 3 sets for the scanner being written.
 */
namespace UpdateWizard
{
    public static class ScannerData
    {
        public static string PID { get; set; }
        public static string Manf { get; set; }
        public static string Model { get; set; }
        public static string SN { get; set; }
        public static string Message { get; set; }
    }
}
