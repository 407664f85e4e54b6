/*
 * Defines a Windows Forms tree node that carries a list of file records, each holding a path,
 * name, key name, size and selection flag, with no logic beyond storing values.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackup
{
    public class CustomTreeNode : TreeNode
    {
        /// <summary>
        /// Not initialized, so FileNodes returns null until a list is assigned; the setter keeps
        /// the caller's list itself, not a copy.
        /// </summary>
        private List<FilesNode> fileNodes;

        public List<FilesNode> FileNodes
        {
            get { return fileNodes; }
            set { fileNodes = value; }
        }
    }

    public class FilesNode
    {
        /// <summary>
        /// Strings start empty rather than null, though setters accept null.
        /// </summary>
        private string filePath = string.Empty;
        private string fileName = string.Empty;
        private string keyName = string.Empty;

        private long fileSize;
        /// <summary>
        /// Starts false; fileSize starts at zero.
        /// </summary>
        private bool isSelected;

        public string KeyName
        {
            get { return keyName; }
            set { keyName = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }



        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }

        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }
    }
}
