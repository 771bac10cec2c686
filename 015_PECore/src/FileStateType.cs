/*
 * ActiveFile or ArchiveFile, with ActiveFile as the zero default.
 */
namespace PECore
{
    public enum FileStateType
    {
        ActiveFile,
        ArchiveFile
    }
}
