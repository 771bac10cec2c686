/*
 * Finish is 0 and NotFinish is 1, so Finish is the default.
 */
namespace PECore
{
    public enum TaskWorkflow
    {
        Finish = 0,
        NotFinish = 1
    }
}
