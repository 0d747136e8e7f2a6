using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;

namespace Obrotro.Dmc.Vda.Command
{
    /// <summary>
    /// Folder Data: holds the information needed to represent the size and file acount info for a single folder. 
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class FolderData
    {
        /// <summary>
        /// Gets or sets (FolderName) folder name. 
        /// </summary>
        [DataMember]
        public string FolderName { get; set; }

        /// <summary>
        /// Gets or sets (Size) folder size in byte.
        /// </summary>
        [DataMember]
        public ulong FolderSize { get; set; }

        /// <summary>
        /// Gets or sets (Files) file count  in the folder. (recursive)
        /// </summary>
        [DataMember]
        public uint FolderFileCount { get; set; }

        /// <summary>
        /// Gets or sets (IsAccessException) True, If Unhandled Access Exception, Otherwise False .
        /// By design exception handle to CSE, CSE reply indicator field.
        /// </summary>
        [DataMember]
        public bool IsAccessException { get; set; }
    }

    /// <summary>
    /// ProfileLoadReply holds the profile loading consumptions for a CheckProfileLoad operation
    /// </summary>
    [DataContract]
    [SuppressMessage("Microsoft.Maintainability", "CA1507:Types should not extend certain base types",
        Justification = "This code is not used anymore, just kept in the source right now")]
    public class ProfileLoadReply
    {
        /// <summary>
        /// Gets or sets (Folders) The Collection of user linked folders
        /// </summary>
        [DataMember]
        public System.Collections.ObjectModel.Collection<FolderData> Folders { get; set; }

        /// <summary>
        /// Gets or sets (FilesCount) Total files count of user linked folders.
        /// </summary>
        [DataMember]
        public uint FilesCount { get; set; }

        /// <summary>
        /// Gets or sets (LargeFilesCount) Larger files count of files count .
        /// </summary>
        [DataMember]
        public uint LargeFilesCount { get; set; }

        /// <summary>
        /// Gets or sets (ProfileSize) Total file size of user linked folders.
        /// </summary>
        [DataMember]
        public ulong ProfileSize { get; set; }

        /// <summary>
        /// Gets or sets (DataState) Final Data State.
        /// </summary>
        [DataMember]
        public ProfileDataState DataState { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            // Only the three totals are written. Folders and DataState are left out, so per-folder
            // details never show up wherever this string is used.
            StringBuilder sb = new StringBuilder();
            // Example: FilesCount 120, LargeFilesCount 3 and ProfileSize 52428800 give
            // "FilesCount: 120, LargeFilesCount: 3, ProfileSize: 52428800". The unsigned values
            // are printed as plain digits with no group separators.
            sb.AppendFormat("FilesCount: {0}, LargeFilesCount: {1}, ProfileSize: {2}",
                FilesCount, LargeFilesCount, ProfileSize);
           // Produces a single line with no trailing newline, so callers can embed it in a larger
           // message.
           return sb.ToString();
        }

    }

}
