using PEModel;

namespace PECommon.Services
{
    /// <summary>
    /// An <see cref="ISecondaryDocument"/> that can be created from scheduling data.
    /// </summary>
    public interface IScheduleDocument : ISecondaryDocument
    {
        /// <summary>
        /// Fill the document from <paramref name="scheduling"/>.
        /// </summary>
        bool CreateFrom(SchedulingModel scheduling);
    }
}
