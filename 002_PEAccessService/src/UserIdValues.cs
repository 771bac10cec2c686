/*
 * Field positions in the pipe-separated reply that GetUser splits.
 */
namespace PEAccessService
{
    internal enum UserIdValues
    {
        Id = 0,
        FirstName = 1,
        LastName = 3,
        Group = 6
    }
}
