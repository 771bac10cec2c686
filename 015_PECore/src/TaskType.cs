/*
 * Task or Note, with explicit values 0 and 1.
 */
using System.Threading.Tasks;

namespace PECore
{
    public enum TaskType
    {
        Task = 0,
        Note = 1
    }
}
