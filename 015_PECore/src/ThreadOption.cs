/*
 * PublisherThread, UIThread or BackgroundThread; PublisherThread is zero and so the default.
 */
namespace PECore
{
    public enum ThreadOption
    {
        PublisherThread,

        UIThread,

        BackgroundThread
    }
}
