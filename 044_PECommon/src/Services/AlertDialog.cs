/*
 * Short form of DialogService.Alert with the title first.
 */
namespace PECommon.Services
{
    public static class AlertDialog
    {
        public static void Run(string title, string text)
        {
            DialogService.Alert(text, title);
        }
    }
}
