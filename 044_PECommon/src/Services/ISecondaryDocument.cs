using System;

namespace PECommon.Services
{
    /// <summary>
    /// Contract for a secondary document that can be opened, saved, autosaved and recovered.
    /// </summary>
    public interface ISecondaryDocument
    {
        /// <summary>
        /// File extension of the document.
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// Filter string for the file dialogs.
        /// </summary>
        string FileFilter { get; }

        /// <summary>Name of the document.</summary>
        string DocumentName { get; }

        /// <summary>
        /// Name used for a document that has not been stored yet.
        /// </summary>
        string NewDocumentHeader { get; }

        /// <summary>The document is active.</summary>
        bool IsActive { get; }

        /// <summary>There are unsaved changes.</summary>
        bool IsChanged { get; }

        /// <summary>File path of the opened or saved document.</summary>
        string FilePath { get; }

        /// <summary>
        /// File name suggested for saving.
        /// </summary>
        string SuggestedFileName { get; }

        /// <summary>
        /// Raised when the state of the document changes.
        /// </summary>
        event EventHandler StateChanged;

        /// <summary>Load a document from a path.</summary>
        bool Open(string path);

        /// <summary>Create an empty document.</summary>
        bool CreateNew();

        /// <summary>
        /// Serialized document content for saving.
        /// </summary>
        byte[] GetBytesForSaving();

        /// <summary>
        /// Determine whether the file at <paramref name="path"/> has been modified on disk.
        /// </summary>
        bool IsChangedOnDisk(string path);

        /// <summary>
        /// Validate that the document can be saved to <paramref name="path"/>.
        /// </summary>
        string ValidateSaveTarget(string path);

        /// <summary>
        /// Record that the document has been saved to <paramref name="path"/>.
        /// </summary>
        void CommitSaved(string path, byte[] savedContent);

        /// <summary>Content for an autosave snapshot.</summary>
        byte[] GetBytesForAutoSave();

        /// <summary>Restore the document content from autosave data.</summary>
        bool Recover(byte[] content, string originalPath);

        /// <summary>Close the document.</summary>
        void Close();
    }
}
