/*
 * Shows a dialog that lists the backup held in an Amazon S3 bucket as a folder tree with a file
 * list, lets the user check folders and files, and exposes the chosen keys and their total size
 * through SelectedFiles and TotalRestoreSize. On load a BackgroundWorker lists the keys and builds
 * nodes into a detached TreeView, and on completion those nodes are copied into the visible tree.
 * Checking a node cascades to its children through repeated AfterCheck events. Meanwhile
 * totalRestoreSize and the FilesNode.IsSelected flags track file choices, and emptyFolders tracks
 * checked folder keys. Pressing Restore walks the tree to fill the list behind SelectedFiles, then
 * closes with OK unless a target share or user folder is missing on the server.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using AmazonS3Lib;
using HPOnlineBackupManager;
using Microsoft.HomeServer.Controls;
using Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackup.Properties;

#endregion

namespace Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackup {
	public class RestoreBackup : Form {
		#region Declarations

		/// <summary>
		/// Root node created most recently while building the tree. A key whose second segment
		/// matches its Name is added under it, so keys of one top folder must arrive one after
		/// another; otherwise a second root with the same name is created.
		/// </summary>
		private CustomTreeNode topNode;
		private BackgroundWorker backGroundWorker;
		private readonly string kiloBytes = Resources.kiloBytes;
		/// <summary>
		/// Backs SelectedFiles. EnableRestore refills it with just enough entries to decide whether
		/// Restore is enabled; only qbtnRestore_Click fills it with every selected file key and
		/// folder key.
		/// </summary>
		private List<string> lstFiles = new List<string>();
		/// <summary>
		/// Scratch reference used while building. It is pointed at the FilesNode list of whichever
		/// node is being filled, so it carries no state of its own from one key to the next.
		/// </summary>
		private List<FilesNode> filesNodeList;
		/// <summary>
		/// Slash-separated keys ending in '/' for checked folders, such as HPOnlineBackup/A/B/,
		/// built from the node's FullPath. Entries are kept unique and are passed through
		/// GetFolderKey only when Restore is pressed.
		/// </summary>
		private List<string> emptyFolders = new List<string>();
		/// <summary>
		/// Sum of FilesNode.FileSize over the selected files, so it counts whole kilobytes per file
		/// as rounded up by AddNodetoList.
		/// </summary>
		private long totalRestoreSize = 0;
		/// <summary>
		/// Set while tvwList_AfterSelect refills the list view, so ItemChecked events raised then
		/// update IsSelected without changing totalRestoreSize.
		/// </summary>
		private bool isOnSelectNode = false;
		private IContainer components;
    private ImageList imgList;
    private Panel pnlStatusMsgs;
    private StatusStrip ssMessages;
    private ToolStripStatusLabel tsslSizeName;
    private ToolStripStatusLabel tsslRestoreSize;
    private ToolStripStatusLabel tsslProgressMessage;
    private QButton qbtnCancel;
    private QButton qbtnRestore;
    private Panel pnltvRestore;
    private TreeView tvwList;
    private Panel pnlRestore;
    private ListView lvRestoreList;
    private ColumnHeader lvClmHdrFileName;
    private ColumnHeader lvClmHdrFileSize;
    private ColumnHeader lvClmHdrFilePath;
    private Splitter spltrRestore;

		/// <summary>
		/// selected files to restore
		/// </summary>
		public string[] SelectedFiles
		{
			// Returns a new array on each call. Its contents are the full selection only after
			// qbtnRestore_Click, since EnableRestore overwrites the list with a partial probe.
			get { return lstFiles.ToArray(); }
		}

		/// <summary>
		/// total size of the files to restore
		/// </summary>
		public long TotalRestoreSize
		{
			get { return totalRestoreSize; }
		}

		#endregion

		#region Constructor

		public RestoreBackup()
		{
			InitializeComponent();
		}

		#endregion

		#region private methods

		/// <summary>
		/// Populate tree root nodes
		/// </summary>
		/// <param name="tvList"></param>
		private void CreateTree(ref TreeView tvList)
		{
			BackupConfigSettings objBackupConfigSettings = new BackupConfigSettings();
			objBackupConfigSettings.LoadSettings();
			string accessKey = objBackupConfigSettings.AmazonS3AccessKey;
			string secretKey = objBackupConfigSettings.AmazonS3SecretKey;

			tsslProgressMessage.Text = Resources.connectingAmazonMsg;

			string bucketName = BackupUtils.GetBucketName(accessKey, secretKey, objBackupConfigSettings.BucketName, true);
			AmazonS3 objAmazonS3 = new AmazonS3(accessKey, secretKey);
			tsslProgressMessage.Text = Resources.getKeysMsg;

			// Null responses are skipped. Each response's KeyList is fed key by key to
			// CreateTreeNodes, and an empty KeyList aborts the load with noKeysFound, which
			// reaches bw_RunWorkerCompleted as e.Error.
			BucketGetResponse[] objBucketGetResponse = objAmazonS3.GetKeys(bucketName, null, null, 0, null);

			foreach (BucketGetResponse bresponse in objBucketGetResponse)
			{
				if (bresponse != null)
				{
					List<S3ObjectInfo> lstS3ObjInfo = bresponse.KeyList;
					if (lstS3ObjInfo.Count == 0)
					{
						throw new Exception(Resources.noKeysFound);
					}

					foreach (S3ObjectInfo objS3ObjectInfo in lstS3ObjInfo)
					{
						CreateTreeNodes(tvList, objS3ObjectInfo);
					}
				}
			}
		}

		/// <summary>
		/// Populate Child Nodes from the root node
		/// </summary>
		/// <param name="tvList"></param>
		/// <param name="objS3ObjectInfo"></param>
		private void CreateTreeNodes(TreeView tvList, S3ObjectInfo objS3ObjectInfo)
		{
			tsslProgressMessage.Text = Resources.displayTree;
			CustomTreeNode tmpNode = null;
			// Segment 0 must be HPOnlineBackup, segment 1 is the root folder, segments 2 to
			// Length-2 are subfolders, and the last is the file name (empty for keys ending in
			// '/'). For HPOnlineBackup/A/B/c.txt the root is A, B becomes its child with Tag 2,
			// and c.txt is attached to B.
			string[] arrNodes = objS3ObjectInfo.Key.Split("/".ToCharArray());

			// Keys outside the HPOnlineBackup prefix, compared ignoring case, are ignored.
			if (
				!arrNodes[0].Equals("HPOnlineBackup", StringComparison.InvariantCultureIgnoreCase))
			{
				return;
			}

			// Keys with fewer than three segments, such as HPOnlineBackup/c.txt, add nothing. The
			// root's Tag is 1, the segment index that GetChildNode uses as a level.
			if (arrNodes.Length > 2 && !string.IsNullOrEmpty(arrNodes[1]))
			{
				// Only the last created root is compared, case-sensitively, so reuse depends on
				// consecutive keys.
				if (topNode != null && topNode.Name.Equals(arrNodes[1]))
				{
					tmpNode = topNode;
				}
				else
				{
					topNode = new CustomTreeNode();
					topNode.Name = arrNodes[1];
					topNode.Text = arrNodes[1];
					topNode.Tag = 1;
					tvList.Nodes.Add(topNode);
					tmpNode = topNode;
				}

				// FullPath joins node texts with the TreeView's default backslash separator, which
				// matches the key once AddNodetoList turns its slashes into backslashes. A
				// FilesNode comes back only when the key names a file directly in this folder.
				string treeNodePath = "HPOnlineBackup\\" + topNode.FullPath + "\\";
				FilesNode objFNode = AddNodetoList(treeNodePath, objS3ObjectInfo);
				// Each node gets its own list the first time it is visited, so FileNodes is set on
				// every built node; the file is then appended to that node's list.
				if (topNode.FileNodes == null)
				{
					filesNodeList = new List<FilesNode>();
					topNode.FileNodes = filesNodeList;
				}
				if (objFNode != null && filesNodeList != null)
				{
					filesNodeList = topNode.FileNodes;
					filesNodeList.Add(objFNode);
					topNode.FileNodes = filesNodeList;
				}
			}

			// Walks only the subfolder segments (index above 1, not the last, not empty),
			// descending one level per segment. The file is attached at whichever level
			// AddNodetoList matches.
			for (int i = 0; i < arrNodes.Length; i++)
			{
				if (arrNodes.Length > 2 && !string.IsNullOrEmpty(arrNodes[i]) && i != arrNodes.Length - 1 && i > 1)
				{
					tmpNode = CreateChildNodes(tmpNode, arrNodes[i], i, objS3ObjectInfo);
				}
			}
		}

		/// <summary>
		///  Populate Child Nodes
		/// </summary>
		/// <param name="parentNode"></param>
		/// <param name="folderName"></param>
		/// <param name="folderLevel"></param>
		/// <param name="objS3ObjectInfo"></param>
		/// <returns></returns>
		private CustomTreeNode CreateChildNodes(CustomTreeNode parentNode, string folderName, int folderLevel, S3ObjectInfo objS3ObjectInfo)
		{
			// Reuses an existing child with the same name and level, otherwise adds one. Either
			// way the key is offered as a file of this folder, and the node is returned so the
			// caller can descend from it.
			CustomTreeNode tmpNode = GetChildNode(parentNode, folderName, folderLevel);
			if (tmpNode == null)
			{
				tmpNode = new CustomTreeNode();
				tmpNode.Name = folderName;
				tmpNode.Text = folderName;
				tmpNode.Tag = folderLevel;
				parentNode.Nodes.Add(tmpNode);
			}

			string treeNodePath = "HPOnlineBackup\\" + tmpNode.FullPath + "\\";
			FilesNode objFNode = AddNodetoList(treeNodePath, objS3ObjectInfo);
			if (tmpNode.FileNodes == null)
			{
				filesNodeList = new List<FilesNode>();
				tmpNode.FileNodes = filesNodeList;
			}
			if (objFNode != null && filesNodeList != null)
			{
				filesNodeList = tmpNode.FileNodes;
				filesNodeList.Add(objFNode);
				tmpNode.FileNodes = filesNodeList;
			}

			return tmpNode;
		}

		/// <summary>
		/// Check if child nodes already exist in the parent node
		/// </summary>
		/// <param name="parentNode"></param>
		/// <param name="folderName"></param>
		/// <param name="folderLevel"></param>
		/// <returns></returns>
		private CustomTreeNode GetChildNode(CustomTreeNode parentNode, string folderName, int folderLevel)
		{
			// A match needs both the boxed int level in Tag and the exact, case-sensitive Name.
			foreach (CustomTreeNode tmpNode in parentNode.Nodes)
			{
				if (tmpNode.Tag.Equals(folderLevel) && tmpNode.Name.Equals(folderName))
				{
					return tmpNode;
				}

			}
			return null;
		}

		/// <summary>
		/// Add files to corresponding nodes
		/// </summary>
		/// <param name="treeNodePath"></param>
		/// <param name="objS3ObjectInfo"></param>
		private FilesNode AddNodetoList(string treeNodePath, S3ObjectInfo objS3ObjectInfo)
		{
			FilesNode objFileNode = null;

			string fileKey = objS3ObjectInfo.Key.Replace("/", "\\");
			string tmpFile = string.Empty;

			if (fileKey.StartsWith(treeNodePath))
			{
				tmpFile = fileKey.Replace(treeNodePath, string.Empty);
			}

			// A remainder that is blank (the folder key itself) or still holds a backslash (a file
			// in a deeper folder) is not a file of this folder, so null is returned.
			if (fileKey.StartsWith(treeNodePath) && tmpFile.Trim() != string.Empty && !tmpFile.Trim().Contains("\\"))
			{
				objFileNode = new FilesNode();
				objFileNode.FileName = tmpFile;
				// Bytes are rounded up to kilobytes: 1500 bytes gives ceil(1.46) = 2, and 0 bytes
				// gives 0.
				objFileNode.FileSize = (long)Math.Ceiling(objS3ObjectInfo.Size / (double)(1024));
				objFileNode.IsSelected = false;
				objFileNode.KeyName = objS3ObjectInfo.Key;
				// Every HPOnlineBackup occurrence becomes D:, so HPOnlineBackup\A\c.txt is shown
				// as D:\A\c.txt, while KeyName keeps the original slash key for the restore.
				objFileNode.FilePath = fileKey.Replace("HPOnlineBackup", "D:");
			}

			return objFileNode;
		}

		/// <summary>
		/// Check all the child nodes
		/// </summary>
		/// <param name="tnode"></param>
		/// <param name="chkValue"></param>
		private void CheckNodes(CustomTreeNode tnode, bool chkValue)
		{
			// Root nodes, level-1 nodes and the level-2 nodes directly under a node named
			// Resources.users never become folder keys. Other folders without files are added to
			// or removed from emptyFolders to follow the check state.
			if (tnode.Level > 1)
			{
				if (!(tnode.Level == 2 && tnode.Parent.Name.Equals(Resources.users, StringComparison.InvariantCultureIgnoreCase)))
				{
					if (tnode.FileNodes.Count == 0)
					{
						string folderKey = "HPOnlineBackup/" + tnode.FullPath + "/";
						folderKey = folderKey.Replace("\\", "/");

						if (chkValue)
						{
							if (!emptyFolders.Contains(folderKey))
							{
								emptyFolders.Add(folderKey);
							}
						}
						else
						{
							if (emptyFolders.Contains(folderKey))
							{
								emptyFolders.Remove(folderKey);
							}
						}
					}
				}
			}

			// Setting Checked on each direct child raises AfterCheck for it, which calls back
			// here. The check therefore spreads through the whole subtree before the outer handler
			// continues.
			foreach (CustomTreeNode tmpNode in tnode.Nodes)
			{
				tmpNode.Checked = chkValue;
			}
		}

		/// <summary>
		/// Get the folder key from the S3 folder structure
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private string GetFolderKey(string key)
		{
			// Maps a key that starts with HPOnlineBackup/ plus the sharedFolders resource text
			// back to the HPOnlineBackup/shares prefix; other keys pass through unchanged. That
			// text is the display text given to the first root in bw_RunWorkerCompleted, so it
			// appears in FullPath.
			string userSharedFolderName = "shares";
			string sharedFolderName = "HPOnlineBackup/" + Resources.sharedFolders;
			if (key.StartsWith(sharedFolderName))
			{
				int replaceLength = sharedFolderName.Length;
				key = "HPOnlineBackup/" + userSharedFolderName + key.Substring(replaceLength, key.Length - replaceLength);
			}

			return key;
		}

		#endregion

		#region DoWork

		/// <summary>
		/// bw background worker  event for DoWork
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			// The tree is built into a TreeView that is never shown; only its nodes are copied
			// across in UpdateUI on the UI thread.
			TreeView tView = new TreeView();
			CreateTree(ref tView);
			// CancellationPending is read once, after CreateTree returns, so a cancel during the
			// listing is seen only when the listing ends.
			e.Cancel = backGroundWorker.CancellationPending;
			e.Result = tView;
		}

		/// <summary>
		/// Display the nodes in UI
		/// </summary>
		/// <param name="tView"></param>
		private void UpdateUI(TreeView tView)
		{
			try
			{
				// Copies each root and, through AddChildNodes, its subtree into fresh nodes. The
				// FileNodes lists are shared by reference, not copied.
				foreach (CustomTreeNode tNode in tView.Nodes)
				{
					CustomTreeNode tmpNode = new CustomTreeNode();
					tmpNode.Name = tNode.Name;
					tmpNode.Text = tNode.Text;
					tmpNode.Tag = tNode.Tag;
					tmpNode.FileNodes = tNode.FileNodes;
					tvwList.Nodes.Add(tmpNode);

					AddChildNodes(tmpNode, tNode);
				}
			}
			catch (Exception ex)
			{
				tsslProgressMessage.Text = string.Empty;
				QMessageBox.Show(ex.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Add child nodes
		/// </summary>
		/// <param name="tvwNode"></param>
		/// <param name="tnode"></param>
		private void AddChildNodes(CustomTreeNode tvwNode, CustomTreeNode tnode)
		{
			// Recursive depth-first copy that keeps Name, Text, Tag and the shared FileNodes list.
			foreach (CustomTreeNode tNode in tnode.Nodes)
			{
				CustomTreeNode tmpNode = new CustomTreeNode();
				tmpNode.Name = tNode.Name;
				tmpNode.Text = tNode.Text;
				tmpNode.Tag = tNode.Tag;
				tmpNode.FileNodes = tNode.FileNodes;
				tvwNode.Nodes.Add(tmpNode);

				AddChildNodes(tmpNode, tNode);
			}
		}

		/// <summary>
		/// bw background worker  event for RunWorkerCompleted
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Both a cancel and a failure close the dialog. On success the first root's text is
			// replaced by the sharedFolders resource, which GetFolderKey later maps back in folder
			// keys.
			if (e.Cancelled)
			{
				tsslProgressMessage.Text = Resources.cancelListMsg;
				Close();
			}
			else if (e.Error != null)
			{
				tsslProgressMessage.Text = string.Empty;
				QMessageBox.Show(e.Error.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
				Close();
			}
			else
			{
				UpdateUI((TreeView)e.Result);
				tsslProgressMessage.Text = string.Empty;
				if (tvwList.Nodes.Count > 0)
				{
					tvwList.Nodes[0].Text = Resources.sharedFolders;
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// tree view node check event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tvwList_AfterCheck(object sender, TreeViewEventArgs e)
		{
			try
			{
				CustomTreeNode tnode = (CustomTreeNode)e.Node;
				CheckNodes(tnode, tnode.Checked);
				// When the checked node is also the one shown in the list, its items are checked
				// to match. Their ItemChecked handler then marks the files and adjusts the total,
				// so CheckItemsonClick finds them already in step and nothing is counted twice.
				if (tnode.IsSelected)
				{
					foreach (ListViewItem item in lvRestoreList.Items)
					{
						item.Checked = tnode.Checked;
					}
				}
				CheckItemsonClick(tnode);

				//Enable Restore button
				if (e.Action == TreeViewAction.ByMouse || e.Action == TreeViewAction.ByKeyboard)
				{
					EnableRestore();
				}
			}
			catch (Exception ex)
			{
				QMessageBox.Show(ex.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Adds or subtracts only files whose IsSelected differs from the node's new state, keeping
		/// totalRestoreSize equal to the sum over selected files. For example, checking a folder
		/// with a 2 KB file and an already selected 3 KB file adds only 2.
		/// </summary>
		private void CheckItemsonClick(CustomTreeNode tnode)
		{
			List<FilesNode> fileNodeList = tnode.FileNodes;
			if (fileNodeList != null)
			{
				foreach (FilesNode filenode in fileNodeList)
				{
					if (tnode.Checked)
					{
						if (!filenode.IsSelected)
						{
							totalRestoreSize += filenode.FileSize;
						}
					}
					else
					{
						if (filenode.IsSelected)
						{
							totalRestoreSize -= filenode.FileSize;
						}
					}

					filenode.IsSelected = tnode.Checked;
					UpdateRestoreSize(totalRestoreSize);
				}
			}
		}

		/// <summary>
		/// Calculate the size of the files which is about to get restored
		/// </summary>
		/// <param name="totalRestoreSize"></param>
		private void UpdateRestoreSize(long totalRestoreSize)
		{
			tsslRestoreSize.Text = BackupUtils.GetFormatedSize(totalRestoreSize);
		}

		/// <summary>
		/// tree view node select event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tvwList_AfterSelect(object sender, TreeViewEventArgs e)
		{
			try
			{
				isOnSelectNode = true;
				lvRestoreList.Items.Clear();
				DisplayFiles((CustomTreeNode)e.Node);
				isOnSelectNode = false;
			}
			catch (Exception ex)
			{
				QMessageBox.Show(ex.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Items are added in FileNodes order with the file icon at image index 1 and the size
		/// shown in kilobytes.
		/// </summary>
		private void DisplayFiles(CustomTreeNode tnode)
		{
			List<FilesNode> fileNodeList = tnode.FileNodes;
			if (fileNodeList != null)
			{
				foreach (FilesNode file in fileNodeList)
				{
					ListViewItem item = new ListViewItem(file.FileName.Trim());
					item.ImageIndex = 1;
					item.Checked = file.IsSelected;
					item.SubItems.Add(file.FileSize + kiloBytes);
					item.SubItems.Add(file.FilePath);
					lvRestoreList.Items.Add(item);
				}
			}
		}

		/// <summary>
		/// List items check event 
		/// Restore size is incremented or decerimented 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lvRestoreList_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			try
			{
				// Looks up the file by its trimmed name in the selected node's list; if no node is
				// selected the access throws and the catch reports it.
				List<FilesNode> fileList = ((CustomTreeNode)tvwList.SelectedNode).FileNodes;
				foreach (FilesNode file in fileList)
				{
					if (file.FileName.Trim().Equals(e.Item.Text))
					{
						file.IsSelected = e.Item.Checked;

						if (!isOnSelectNode)
						{
							if (e.Item.Checked)
							{
								totalRestoreSize += file.FileSize;
							}
							else
							{
								totalRestoreSize -= file.FileSize;
							}
							UpdateRestoreSize(totalRestoreSize);
						}
					}
				}

				EnableRestore();
			}
			catch (Exception ex)
			{
				QMessageBox.Show(ex.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
			
		/// <summary>
		/// Form load event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RestoreBackup_Load(object sender, EventArgs e)
		{
			try
			{
				qbtnRestore.Enabled = false;
				totalRestoreSize = 0;
				tsslRestoreSize.Text = totalRestoreSize + kiloBytes;

				// A new worker is created on each Load; it supports cancellation but not progress
				// reports.
				backGroundWorker = new BackgroundWorker();
				backGroundWorker.DoWork += new DoWorkEventHandler(bw_DoWork);
				backGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
				backGroundWorker.WorkerSupportsCancellation = true;
				backGroundWorker.RunWorkerAsync();
			}
			catch (Exception ex)
			{
				QMessageBox.Show(ex.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Cancel button click event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void qbtnCancel_Click(object sender, EventArgs e)
		{
			// Only asks a running worker to stop. Once it stops, bw_RunWorkerCompleted sees
			// Cancelled and calls Close.
			if (backGroundWorker.IsBusy)
			{
				backGroundWorker.CancelAsync();
			}
		}

		/// <summary>
		/// Restore buttion click event. 
		/// Collects all the files and folders which need to be restored 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void qbtnRestore_Click(object sender, EventArgs e)
		{
			// Rebuilds the full selection. ProcessNode adds selected file keys and records every
			// checked folder in emptyFolders; those folder keys, remapped by GetFolderKey, follow
			// the file keys. emptyFolders is cleared either way, and the dialog stays open when
			// CheckForMissingShares reports a gap.
			lstFiles.Clear();
			foreach (CustomTreeNode tnode in tvwList.Nodes)
			{
				ProcessNode(tnode);
			}
			foreach (string folderKey in emptyFolders)
			{
				lstFiles.Add(GetFolderKey(folderKey));
			}
			emptyFolders.Clear();

			if (!CheckForMissingShares(SelectedFiles))
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Enable restore button depends upon the selection of files for the restore process
		/// </summary>
		private void EnableRestore()
		{
			// Fills lstFiles only far enough to know whether anything is selected. Any recorded
			// folder key is enough on its own; otherwise the tree is walked for checked folders or
			// selected files.
			lstFiles.Clear();
			CheckTreeForRestore();
			qbtnRestore.Enabled = lstFiles.Count > 0;
		}

		/// <summary>
		/// check tree nodes to enable restore button
		/// </summary>
		private void CheckTreeForRestore()
		{
			if (emptyFolders.Count > 0)
			{
				lstFiles.Add(emptyFolders[0]);
				return;
			}
			foreach (CustomTreeNode tnode in tvwList.Nodes)
			{
				EnableRestore(tnode);
			}
		}

		/// <summary>
		/// check tree nodes to enable restore button
		/// </summary>
		/// <param name="node"></param>
		private void EnableRestore(CustomTreeNode node)
		{
			// Returns at the first hit within a node, but the caller's loop still visits sibling
			// subtrees, so lstFiles may hold several entries; only its count is used.
			if (node.Level > 1)
			{
				if (!(node.Level == 2 && node.Parent.Name.Equals(Resources.users, StringComparison.InvariantCultureIgnoreCase)))
				{
					if (node.Checked)
					{
						lstFiles.Add(node.Name);
						return;
					}
				}
			}
			foreach (FilesNode file in node.FileNodes)
			{
				if (file.IsSelected)
				{
					lstFiles.Add(file.KeyName);
					return;
				}
			}
			foreach (CustomTreeNode tmpNode in node.Nodes)
			{
				EnableRestore(tmpNode);
			}
		}

		/// <summary>
		/// process nodes to collect checked items
		/// </summary>
		/// <param name="node"></param>
		private void ProcessNode(CustomTreeNode node)
		{
			// Applies the same level and users rule as CheckNodes, but here every checked folder
			// is recorded, whether or not it holds files.
			if (node.Level > 1)
			{
				if (!(node.Level == 2 && node.Parent.Name.Equals(Resources.users, StringComparison.InvariantCultureIgnoreCase)))
				{
					if (node.Checked)
					{
						string folderKey = "HPOnlineBackup/" + node.FullPath + "/";
						folderKey = folderKey.Replace("\\", "/");

						if (!emptyFolders.Contains(folderKey))
						{
							emptyFolders.Add(folderKey);
						}
					}
				}
			}
			foreach (FilesNode file in node.FileNodes)
			{
				if (file.IsSelected)
				{
					lstFiles.Add(file.KeyName);
				}
			}
			foreach (CustomTreeNode tmpNode in node.Nodes)
			{
				ProcessNode(tmpNode);
			}
		}

		// change the cursor 
		private void tvwList_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			tvwList.Cursor = Cursors.Arrow;
		}

		// change the cursor 
		private void tvwList_KeyPress(object sender, KeyPressEventArgs e)
		{
			tvwList.Cursor = Cursors.Arrow;
		}

		// change the cursor 
		private void tvwList_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			// The wait cursor set here stays until a node mouse click or a key press on the tree
			// sets it back to the arrow.
			tvwList.Cursor = Cursors.WaitCursor;
		}

		private bool CheckForMissingShares(string[] selectedFiles)
		{
			//Collection to hold the missing users
			string userSeperator = ",";
			char trimChar = ',';
			char pathSeparator = System.IO.Path.DirectorySeparatorChar;
			string userFolder = Resources.users;
			List<string> missingUsers = new List<string>();

			//Collection to hold the missing shares
			List<string> missingShares = new List<string>();

			WHSSharesInfo whsSharesInfo = new WHSSharesInfo();

			//Loop through all the selected files and check if the shares still exist
			foreach (string filePath in selectedFiles)
			{
				// Each selected entry is turned into a path by BackupUtils.GetFileName, and
				// element 0 of the split is forced to Ddrive. When element 2 is the users folder
				// (ignoring case), element 3 is the user name and a four-part path is checked;
				// otherwise element 2 is the share name and a three-part path is checked.
				string path = BackupUtils.GetFileName(filePath);
				// Split only what follows the data drive, so that the indexes hold for any root folder.
				string[] folderList = path.Substring(BackupUtils.Ddrive.Length).Split("/".ToCharArray());
				folderList[0] = BackupUtils.Ddrive;

				if (folderList.Length > 3 && folderList[2].Equals(userFolder, StringComparison.CurrentCultureIgnoreCase))
				{
					//Missing user - the user name is the 4th element
					string seachPath = folderList[0] + pathSeparator + folderList[1] + pathSeparator + folderList[2] + pathSeparator + folderList[3];

					// A name already listed is not looked up again. GetShareByPath returning null
					// or empty marks the name as missing.
					if (!missingUsers.Contains(folderList[3]) && string.IsNullOrEmpty(whsSharesInfo.GetShareByPath(seachPath)))
					{
						missingUsers.Add(folderList[3]);
					}
				}
				else if (folderList.Length > 2)
				{
					//Missing share - the share name is the 3rd element
					string seachPath = folderList[0] + pathSeparator + folderList[1] + pathSeparator + folderList[2];

					if (!missingShares.Contains(folderList[2]) && string.IsNullOrEmpty(whsSharesInfo.GetShareByPath(seachPath)))
					{
						missingShares.Add(folderList[2]);
					}
				}
			}

			string usersListMsg = string.Empty;
			string sharesListMsg = string.Empty;

			//buld the missing user list
			if (missingUsers.Count > 0)
			{
				usersListMsg = Resources.missingUsersListMsg + "\n";
				foreach (string userName in missingUsers)
				{
					// Names are joined with trailing commas and Trim removes the last one, so
					// users a and b give the heading, a newline, then a,b.
					usersListMsg = usersListMsg + userName + userSeperator;
				}
				usersListMsg = usersListMsg.Trim(trimChar);
			}

			//buld the missing share list
			if (missingShares.Count > 0)
			{
				sharesListMsg = Resources.missingSharesListMsg + "\n";
				foreach (string shareName in missingShares)
				{
					sharesListMsg = sharesListMsg + shareName + userSeperator;
				}
				sharesListMsg = sharesListMsg.Trim(trimChar);
			}

			// True keeps the dialog open in qbtnRestore_Click; the error box is shown only when
			// something is missing.
			bool missingFolders = (missingUsers.Count > 0 || missingShares.Count > 0);
			StringBuilder msg = new StringBuilder();
			if (!string.IsNullOrEmpty(usersListMsg))
			{
				msg.Append(usersListMsg);
				msg.Append("\n");
			}
			if (!string.IsNullOrEmpty(sharesListMsg))
			{
				msg.Append(sharesListMsg);
			}

			if (!string.IsNullOrEmpty(msg.ToString()))
			{
				QMessageBox.Show(msg.ToString(), Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return missingFolders;
		}

		#endregion

    /// <summary>
    /// Disposes the designer container and, with it, the image list created in InitializeComponent.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer layout: image index 0 is the folder icon that tree nodes use by default, and
		/// index 1 is the file icon that DisplayFiles sets. qbtnCancel is the form's CancelButton
		/// and also carries DialogResult.Cancel, and Load starts the background listing.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RestoreBackup));
			imgList = new ImageList(components);
			pnlStatusMsgs = new Panel();
			ssMessages = new StatusStrip();
			tsslSizeName = new ToolStripStatusLabel();
			tsslRestoreSize = new ToolStripStatusLabel();
			tsslProgressMessage = new ToolStripStatusLabel();
			qbtnCancel = new QButton();
			qbtnRestore = new QButton();
			pnltvRestore = new Panel();
			tvwList = new TreeView();
			pnlRestore = new Panel();
			lvRestoreList = new ListView();
			lvClmHdrFileName = new ColumnHeader();
			lvClmHdrFileSize = new ColumnHeader();
			lvClmHdrFilePath = new ColumnHeader();
			spltrRestore = new Splitter();
			pnlStatusMsgs.SuspendLayout();
			ssMessages.SuspendLayout();
			pnltvRestore.SuspendLayout();
			pnlRestore.SuspendLayout();
			SuspendLayout();
			// 
			// imgList
			// 
			imgList.ImageStream = (ImageListStreamer)resources.GetObject("imgList.ImageStream");
			imgList.TransparentColor = Color.Transparent;
			imgList.Images.SetKeyName(0, "folder.ico");
			imgList.Images.SetKeyName(1, "files.ico");
			// 
			// pnlStatusMsgs
			// 
			pnlStatusMsgs.AccessibleDescription = null;
			pnlStatusMsgs.AccessibleName = null;
			resources.ApplyResources(pnlStatusMsgs, "pnlStatusMsgs");
			pnlStatusMsgs.BackgroundImage = null;
			pnlStatusMsgs.Controls.Add(ssMessages);
			pnlStatusMsgs.Controls.Add(qbtnCancel);
			pnlStatusMsgs.Controls.Add(qbtnRestore);
			pnlStatusMsgs.Font = null;
			pnlStatusMsgs.Name = "pnlStatusMsgs";
			// 
			// ssMessages
			// 
			ssMessages.AccessibleDescription = null;
			ssMessages.AccessibleName = null;
			resources.ApplyResources(ssMessages, "ssMessages");
			ssMessages.BackgroundImage = null;
			ssMessages.Font = null;
			ssMessages.Items.AddRange(new ToolStripItem[] {
				tsslSizeName,
				tsslRestoreSize,
				tsslProgressMessage});
			ssMessages.Name = "ssMessages";
			ssMessages.SizingGrip = false;
			// 
			// tsslSizeName
			// 
			tsslSizeName.AccessibleDescription = null;
			tsslSizeName.AccessibleName = null;
			resources.ApplyResources(tsslSizeName, "tsslSizeName");
			tsslSizeName.BackColor = SystemColors.Control;
			tsslSizeName.BackgroundImage = null;
			tsslSizeName.ForeColor = SystemColors.ActiveCaption;
			tsslSizeName.Name = "tsslSizeName";
			// 
			// tsslRestoreSize
			// 
			tsslRestoreSize.AccessibleDescription = null;
			tsslRestoreSize.AccessibleName = null;
			resources.ApplyResources(tsslRestoreSize, "tsslRestoreSize");
			tsslRestoreSize.BackColor = SystemColors.Control;
			tsslRestoreSize.BackgroundImage = null;
			tsslRestoreSize.ForeColor = SystemColors.ActiveCaption;
			tsslRestoreSize.Name = "tsslRestoreSize";
			// 
			// tsslProgressMessage
			// 
			tsslProgressMessage.AccessibleDescription = null;
			tsslProgressMessage.AccessibleName = null;
			resources.ApplyResources(tsslProgressMessage, "tsslProgressMessage");
			tsslProgressMessage.BackColor = SystemColors.Control;
			tsslProgressMessage.BackgroundImage = null;
			tsslProgressMessage.BorderStyle = Border3DStyle.Raised;
			tsslProgressMessage.ForeColor = SystemColors.ActiveCaption;
			tsslProgressMessage.Name = "tsslProgressMessage";
			// 
			// qbtnCancel
			// 
			qbtnCancel.AccessibleDescription = null;
			qbtnCancel.AccessibleName = null;
			resources.ApplyResources(qbtnCancel, "qbtnCancel");
			qbtnCancel.BackColor = Color.Transparent;
			qbtnCancel.BackgroundImage = null;
			qbtnCancel.DialogResult = DialogResult.Cancel;
			qbtnCancel.DisabledForeColor = Color.FromArgb(153, 153, 153);
			qbtnCancel.FlatAppearance.BorderSize = 0;
			qbtnCancel.FlatAppearance.MouseDownBackColor = Color.Transparent;
			qbtnCancel.FlatAppearance.MouseOverBackColor = Color.Transparent;
			qbtnCancel.ForeColor = Color.FromArgb(0, 0, 0);
			qbtnCancel.IsHovered = false;
			qbtnCancel.IsPressed = false;
			qbtnCancel.Margins = 0;
			qbtnCancel.MaximumSize = new Size(360, 21);
			qbtnCancel.MinimumSize = new Size(72, 21);
			qbtnCancel.Name = "qbtnCancel";
			qbtnCancel.UseVisualStyleBackColor = true;
			qbtnCancel.Click += new EventHandler(qbtnCancel_Click);
			// 
			// qbtnRestore
			// 
			qbtnRestore.AccessibleDescription = null;
			qbtnRestore.AccessibleName = null;
			resources.ApplyResources(qbtnRestore, "qbtnRestore");
			qbtnRestore.BackColor = Color.Transparent;
			qbtnRestore.BackgroundImage = null;
			qbtnRestore.DisabledForeColor = Color.FromArgb(153, 153, 153);
			qbtnRestore.FlatAppearance.BorderSize = 0;
			qbtnRestore.FlatAppearance.MouseDownBackColor = Color.Transparent;
			qbtnRestore.FlatAppearance.MouseOverBackColor = Color.Transparent;
			qbtnRestore.ForeColor = Color.FromArgb(0, 0, 0);
			qbtnRestore.IsHovered = false;
			qbtnRestore.IsPressed = false;
			qbtnRestore.Margins = 0;
			qbtnRestore.MaximumSize = new Size(360, 21);
			qbtnRestore.MinimumSize = new Size(72, 21);
			qbtnRestore.Name = "qbtnRestore";
			qbtnRestore.UseVisualStyleBackColor = true;
			qbtnRestore.Click += new EventHandler(qbtnRestore_Click);
			// 
			// pnltvRestore
			// 
			pnltvRestore.AccessibleDescription = null;
			pnltvRestore.AccessibleName = null;
			resources.ApplyResources(pnltvRestore, "pnltvRestore");
			pnltvRestore.BackgroundImage = null;
			pnltvRestore.Controls.Add(tvwList);
			pnltvRestore.Font = null;
			pnltvRestore.Name = "pnltvRestore";
			// 
			// tvwList
			// 
			tvwList.AccessibleDescription = null;
			tvwList.AccessibleName = null;
			resources.ApplyResources(tvwList, "tvwList");
			tvwList.BackgroundImage = null;
			tvwList.CheckBoxes = true;
			tvwList.Font = null;
			tvwList.HideSelection = false;
			tvwList.ImageList = imgList;
			tvwList.Name = "tvwList";
			tvwList.AfterCheck += new TreeViewEventHandler(tvwList_AfterCheck);
			tvwList.AfterSelect += new TreeViewEventHandler(tvwList_AfterSelect);
			tvwList.KeyPress += new KeyPressEventHandler(tvwList_KeyPress);
			tvwList.NodeMouseClick += new TreeNodeMouseClickEventHandler(tvwList_NodeMouseClick);
			tvwList.BeforeCheck += new TreeViewCancelEventHandler(tvwList_BeforeCheck);
			// 
			// pnlRestore
			// 
			pnlRestore.AccessibleDescription = null;
			pnlRestore.AccessibleName = null;
			resources.ApplyResources(pnlRestore, "pnlRestore");
			pnlRestore.BackgroundImage = null;
			pnlRestore.Controls.Add(lvRestoreList);
			pnlRestore.Controls.Add(spltrRestore);
			pnlRestore.Controls.Add(pnltvRestore);
			pnlRestore.Controls.Add(pnlStatusMsgs);
			pnlRestore.Font = null;
			pnlRestore.Name = "pnlRestore";
			// 
			// lvRestoreList
			// 
			lvRestoreList.AccessibleDescription = null;
			lvRestoreList.AccessibleName = null;
			resources.ApplyResources(lvRestoreList, "lvRestoreList");
			lvRestoreList.BackgroundImage = null;
			lvRestoreList.CheckBoxes = true;
			lvRestoreList.Columns.AddRange(new ColumnHeader[] {
				lvClmHdrFileName,
				lvClmHdrFileSize,
				lvClmHdrFilePath});
			lvRestoreList.Font = null;
			lvRestoreList.FullRowSelect = true;
			lvRestoreList.Name = "lvRestoreList";
			lvRestoreList.SmallImageList = imgList;
			lvRestoreList.UseCompatibleStateImageBehavior = false;
			lvRestoreList.View = View.Details;
			lvRestoreList.ItemChecked += new ItemCheckedEventHandler(lvRestoreList_ItemChecked);
			// 
			// lvClmHdrFileName
			// 
			resources.ApplyResources(lvClmHdrFileName, "lvClmHdrFileName");
			// 
			// lvClmHdrFileSize
			// 
			resources.ApplyResources(lvClmHdrFileSize, "lvClmHdrFileSize");
			// 
			// lvClmHdrFilePath
			// 
			resources.ApplyResources(lvClmHdrFilePath, "lvClmHdrFilePath");
			// 
			// spltrRestore
			// 
			spltrRestore.AccessibleDescription = null;
			spltrRestore.AccessibleName = null;
			resources.ApplyResources(spltrRestore, "spltrRestore");
			spltrRestore.BackgroundImage = null;
			spltrRestore.Font = null;
			spltrRestore.Name = "spltrRestore";
			spltrRestore.TabStop = false;
			// 
			// RestoreBackup
			// 
			AccessibleDescription = null;
			AccessibleName = null;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			BackgroundImage = null;
			CancelButton = qbtnCancel;
			Controls.Add(pnlRestore);
			Font = null;
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "RestoreBackup";
			Load += new EventHandler(RestoreBackup_Load);
			pnlStatusMsgs.ResumeLayout(false);
			pnlStatusMsgs.PerformLayout();
			ssMessages.ResumeLayout(false);
			ssMessages.PerformLayout();
			pnltvRestore.ResumeLayout(false);
			pnlRestore.ResumeLayout(false);
			ResumeLayout(false);
		}

		#endregion

  }
}
