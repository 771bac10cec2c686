/*
 * One entry of the error log as ErrorTrace hands it to its ErrorReported subscribers.
 */
namespace PECore
{
    public class ErrorReport
    {
        /// <summary>Текстът за потребителя.</summary>
        public string Message { get; set; }

        /// <summary>
        /// True for a reported error, which the program shows; false for an information line,
        /// which only goes into the log.
        /// </summary>
        public bool IsUserVisible { get; set; }
    }
}
