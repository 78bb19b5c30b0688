/*
 * Static upgrade choice, old and new PIDs, and planned-action message shared across pages.
 */
namespace UpdateWizard
{
    public static class WizardState
    {
        public static bool Upgrade { get; set; }
        public static string OldPID { get; set; }
        public static string NewPID { get; set; }
        public static string Message { get; set; }
    }
}
