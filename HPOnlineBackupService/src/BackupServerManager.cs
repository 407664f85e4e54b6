using System;
using System.ComponentModel;
using System.Collections.Generic;
using AmazonS3Lib;
using HPOnlineBackupManager;
using System.IO;
using System.ServiceProcess;
using DrataNia;
using Microsoft.Win32;
using System.Timers;
using System.Collections;
using System.Text;
using System.Threading;

namespace HPOnlineBackupService
{
	public class BackupServerManager : MarshalByRefObject
	{
		#region Delegates

		public delegate void ClientProgressInfoEventHandler(int percentage, long estimatedCompletionTime, string filesTransferStatus);

		public delegate void ClientStatusInfoEventHandler(StatusInfo statusInfo);

		public delegate void ClientStorageSummaryInfoEventHandler(OnlineStorageList onlineStorageList);

		#endregion

		#region Events

		/// <summary>
		/// Event to pass the latest status info to the client
		/// </summary>
		public ClientStatusInfoEventHandler clientStatusInfo;

		/// <summary>
		/// Event to pass the latest progress info to the client
		/// </summary>
		public ClientProgressInfoEventHandler clientProgressInfo;

		/// <summary>
		/// Event to pass the online storage summary info to the client
		/// </summary>
		public ClientStorageSummaryInfoEventHandler clientStorageSummaryInfo;

		#endregion

		#region Private members

		/// <summary>
		/// AWS access key
		/// </summary>
		private string accessKey = string.Empty;

		/// <summary>
		/// AWS secret key
		/// </summary>
		private string secretKey = string.Empty;

		/// <summary>
		/// S3 Bucket name. This will hold the whs device ID
		/// </summary>
		private string bucketName = string.Empty;

		/// <summary>
		/// File name to be uploaded
		/// </summary>
		private string fileName = string.Empty;

		/// <summary>
		/// Backup size in KB
		/// </summary>
		private long backupSize;

		/// <summary>
		/// Background worker to perform async tasks
		/// </summary>
		private BackgroundWorker backgroundWorker;

		/// <summary>
		/// Work Type: Backup/Restore
		/// </summary>
		public WorkType workType = WorkType.None;

		/// <summary>
		/// Flag to indicate whether background worker is cancelled
		/// </summary>
		private bool stopWorking = false;

		/// <summary>
		///  Work status
		/// </summary>
		public WorkStatus workStatus;

		/// <summary>
		/// S3 Object
		/// </summary>
		private AmazonS3 objAmazonS3;

		/// <summary>
		/// Last work status info
		/// </summary>
		private WorkStatusLog lastWorkStatus;

		/// <summary>
		/// Online storage summary info
		/// </summary>
		private OnlineStorageList onlineStorageList;

		/// <summary>
		/// Application log
		/// </summary>
		HpAppLog hpLog = null;

		/// <summary>
		/// Completed files size
		/// </summary>
		private long completedFilesSize = 0;

		/// <summary>
		/// Percent completed
		/// </summary>
		private int percentageComplete;

		/// <summary>
		/// Estimated Completion Time
		/// </summary>
		private long estimatedCompletionTime = 0;

		/// <summary>
		/// Shares List
		/// </summary>
		private string[] sharesList;

		/// <summary>
		/// Scheduled shares
		/// </summary>
		private string scheduledShares;

		/// <summary>
		/// Schedule end time
		/// </summary>
		private DateTime dtScheduleEndTime;
		
		/// <summary>
		/// Schedule start time
		/// </summary>
		private DateTime dtScheduleStartTime;

		/// <summary>
		/// Schedule end time
		/// </summary>
		private string strScheduleEndTime = string.Empty;

		/// <summary>
		/// Schedule start time
		/// </summary>
		private string strScheduleStartTime = string.Empty;

		/// <summary>
		/// Last backup attempt size
		/// </summary>
		private long lastBackupSize = 0;

		/// <summary>
		/// Keys List
		/// </summary>
		private string[] keysList;

		/// <summary>
		/// Flag to indicate whether backup/restore is completed with few errors
		/// </summary>
		private bool isTaskCompletedWithErrors = false;

		/// <summary>
		/// Flag to indicate whether scheduled backup is pending
		/// </summary>
		public static bool isScheduleBackupPending = false;

		/// <summary>
		/// Backup failed count
		/// </summary>
		private int backupFailedCount = 0;

		/// <summary>
		/// To overwrite existing online data
		/// </summary>
		private bool overwriteFlag = false;

		/// <summary>
		/// Files left to transfer
		/// </summary>
		private long filesCount = 0;

		/// <summary>
		/// Total file count
		/// </summary>
		private long totalFiles = 0;

		/// <summary>
		/// Files completed
		/// </summary>
		private int filesCompleted = 0;

		/// <summary>
		/// File transfer status
		/// </summary>
		private string filesTransferStatus = string.Empty;

		/// <summary>
		/// Object to indicate the ResetEvent
		/// </summary>
		EventWaitHandle waitHandle = new AutoResetEvent(false);

		/// <summary>
		/// Timer object
		/// </summary>
		private System.Timers.Timer timer;

		/// <summary>
		/// Work in progress
		/// </summary>
		private bool taskInProgress;

		/// <summary>
		/// Progress message
		/// </summary>
		private string progressMessage = string.Empty;
		#endregion

		#region Constructor

		public BackupServerManager()
		{
			backgroundWorker = new BackgroundWorker();
			// Define the events the BackgroundWorker object will handle.
			backgroundWorker.DoWork += new DoWorkEventHandler(this.bw_DoWork);
			backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.bw_ProgressChanged);
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bw_RunWorkerCompleted);

			hpLog = new HpAppLog("MediaSmart Server Online Backup");

			// The BackgroundWorker object raises the ProgressChanged event periodically.
			backgroundWorker.WorkerReportsProgress = true;
			// Allow the worker to be cancelled.
			backgroundWorker.WorkerSupportsCancellation = true;
		}

		#endregion
		
		#region Public Methods

		/// <summary>
		/// To get the current status of backup task
		/// </summary>
		/// <returns>Status Info</returns>
		public StatusInfo SendStatusInfo()
		{
			StatusInfo statusInfo = new StatusInfo();
			string statusMessage = string.Empty;

			if (IsBusy())
			{
				if (workType == WorkType.Backup)
					statusMessage = Properties.Resources.backupInProgressMsg;
				else if (workType == WorkType.ScheduleBackup)
					statusMessage = Properties.Resources.schBackupInProgressMsg;
				else if (workType == WorkType.Restore)
					statusMessage = Properties.Resources.restoreInProgressMsg;
			}

			statusInfo.UpdateCurrentStatus(progressMessage, statusMessage, workType, workStatus, 
				percentageComplete, estimatedCompletionTime, string.Empty);

			//Update the last work info
			lastWorkStatus = new WorkStatusLog();
			lastWorkStatus.LoadStatusInfo();
			statusInfo.UpdateLastWorkStatus(lastWorkStatus);

			return statusInfo;
		}

		/// <summary>
		/// To get the current storage summary info
		/// </summary>
		/// <returns>OnlineStorageList</returns>
		public OnlineStorageList SendOnlineStorageSummaryInfo()
		{
			OnlineSummaryInfo onlineSummaryInfo = new OnlineSummaryInfo();

			try
			{
				onlineSummaryInfo.LoadSummaryInfo();
				onlineStorageList = onlineSummaryInfo.OnlineStorageListInfo;
			}
			catch (Exception ex)
			{
				hpLog.Error(ex.Message);
			}
			finally { onlineSummaryInfo = null; }

			return onlineStorageList;
		}

		/// <summary>
		/// Cancel backup service call
		/// </summary>
		/// <param name="wType">worktype</param>
		public void CancelProcess(WorkType wType)
		{
			//If pending for backup/schedule backup then dispose timers and come out of wait state
			if (backgroundWorker != null && backgroundWorker.IsBusy)
			{
				// A worker paused in PauseTask is blocked on waitHandle and cannot see
				// CancellationPending. Setting the handle wakes it so the cancel check can run.
				if (workType == WorkType.PauseBackup || workType == WorkType.PauseScheduleBackup)
				{
					DisposeTimer();
					waitHandle.Set();
				}

				// IsCancelPending honours a pending cancellation only when workType is one of the
				// Cancel types, so the caller must pass one of those here.
				workType = wType;
				backgroundWorker.CancelAsync();

				// This stops the file transfer in progress, not only the loop between files.
				objAmazonS3.FileTransferCanceled = true;
			}
		}

		/// <summary>
		/// To specify whether background worker is busy
		/// </summary>
		/// <returns></returns>
		public bool IsBusy()
		{
			return backgroundWorker.IsBusy;
		}

		/// <summary>
		/// Start the backup process in backgroundworker
		/// </summary>
		/// <param name="shareInfo">Actual Shares name's list</param>
		public void StartBackup(string[] shareInfo)
		{
			backupSize = 0;
			workType = WorkType.Backup;
			sharesList = shareInfo;
			StartBackGroundWorker();
		}

		/// <summary>
		/// To process scheduled backup
		/// </summary>
		public void StartScheduledBackup()
		{
			backupSize = 0;
			workType = WorkType.ScheduleBackup;
			StartBackGroundWorker();

			// The pending flag is cleared and a Pending status is saved right after the worker
			// starts.
			isScheduleBackupPending = false;
			lastWorkStatus = new WorkStatusLog();
			lastWorkStatus.LoadStatusInfo();
			lastWorkStatus.ScheduledBackupStatus = Properties.Resources.pending;
			lastWorkStatus.LastScheduledBackupTime = BackupUtils.GetFormatedDate(DateTime.Now);
			lastWorkStatus.SaveStatusInfo();
		}

		/// <summary>
		/// To load the current storage summary info
		/// </summary>
		private void LoadOnlineStorageSummary()
		{
			OnlineSummaryInfo onlineSummaryInfo = new OnlineSummaryInfo();

			try
			{
				onlineSummaryInfo.LoadSummaryInfo();
				OnlineStorageList tempOnlineStorageList = onlineSummaryInfo.OnlineStorageListInfo;

				// If the stored summary belongs to a different bucket, it is replaced with an
				// empty one for the current bucket, so totals from different buckets do not mix.
				if (!string.IsNullOrEmpty(tempOnlineStorageList.BucketName) &&
				   !tempOnlineStorageList.BucketName.Equals(bucketName, StringComparison.CurrentCultureIgnoreCase))
				{
					onlineStorageList = new OnlineStorageList();
					onlineStorageList.BucketName = bucketName;
				}
				else
				{
					onlineStorageList = tempOnlineStorageList;
				}
			}
			catch (Exception ex)
			{
				onlineStorageList = null;
				hpLog.Error(ex.Message);
			}
			finally
			{
				onlineSummaryInfo = null;
			}
			
		}

		/// <summary>
		/// To set the message as pending schedule status on static ip changed and service re-starts
		/// </summary>
		/// <param name="statusInfo">statusInfo</param>
		/// <param name="processMessage">process message</param>
		private void SetPendingScheduleStatus(StatusInfo statusInfo, string processMessage, WorkType workType)
		{
			statusInfo.progressMessage = processMessage;
			statusInfo.statusMessage = processMessage;
			statusInfo.workStatus = WorkStatus.Busy;
			statusInfo.workType = workType;
		}

		/// <summary>
		/// Restore backup
		/// </summary>
		/// <param name="keysList">File Keys</param>
		/// <param name="size">Size in KB</param>
		public void StartRestore(string[] keysList, long size)
		{
			workType = WorkType.Restore;
			this.keysList = keysList;
			backupSize = size;
			StartBackGroundWorker();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Timer event for pause
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			CheckforPause();
		}

		/// <summary>
		/// To check for the registry value and request for pausing backup/restore
		/// </summary>
		private void CheckforPause()
		{
			try
			{
				int backup = 0;
				int network = 0;
				int streaming = 0;

				RegistryKey key = Registry.LocalMachine.OpenSubKey(Properties.Resources.qosRegKey);

				if (key != null)
				{
					if (key.GetValue(Properties.Resources.backupActive) != null)
						backup = Convert.ToInt32(key.GetValue(Properties.Resources.backupActive));

					if (key.GetValue(Properties.Resources.networkActive) != null)
						network = Convert.ToInt32(key.GetValue(Properties.Resources.networkActive));

					if (key.GetValue(Properties.Resources.streamingActive) != null)
						streaming = Convert.ToInt32(key.GetValue(Properties.Resources.streamingActive));
					key.Close();

					// Streaming or another backup flag always pauses. The network flag pauses only
					// before the upload loop sets taskInProgress, so network activity does not
					// stop an upload that has already started.
					objAmazonS3.PauseTask = (streaming != 0 || backup != 0 || ((!taskInProgress) && network != 0));
					// Resuming releases the worker blocked in PauseTask. ResumeTask does nothing
					// unless the work type is one of the Pending types.
					if (objAmazonS3.PauseTask == false)
					{
						ResumeTask();
					}
				}
			}
			catch (Exception ex)
			{
				objAmazonS3.PauseTask = false;
				SendInfotoClient(ex.Message, string.Empty);
			}
		}

		/// <summary>
		/// Creating timer for pause
		/// </summary>
		private void CreateTimerforPause()
		{
			timer = new System.Timers.Timer();
			// The registry pause flags are polled every 30 seconds.
			timer.Interval = 30 * 1000;
			timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
			timer.Start();
		}

		/// <summary>
		/// Initial method to start the background worker
		/// </summary>
		private void StartBackGroundWorker()
		{
			totalFiles = 0;
			filesCount = 0;
			completedFilesSize = 0;
			lastBackupSize = 0;
			percentageComplete = 0;
			estimatedCompletionTime = 0;
			filesCompleted = 0;
			fileName = string.Empty;
			filesTransferStatus = string.Empty;
			stopWorking = false;
			workStatus = WorkStatus.Busy;

			LoadSettings();

			objAmazonS3 = new AmazonS3(accessKey, secretKey);
			objAmazonS3.OverwriteFlag = overwriteFlag;
			backgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Load settings
		/// </summary>
		private void LoadSettings()
		{
			BackupConfigSettings backupSettings = new BackupConfigSettings();
			backupSettings.LoadSettings();
			accessKey = backupSettings.AmazonS3AccessKey;
			secretKey = backupSettings.AmazonS3SecretKey;
			bucketName = backupSettings.BucketName;
			
			overwriteFlag = backupSettings.OverwriteFlag;

			if (workType == WorkType.ScheduleBackup)
			{
				scheduledShares = backupSettings.ScheduleShares;
				strScheduleEndTime = backupSettings.ScheduleEndTime;
				strScheduleStartTime = backupSettings.ScheduleStartTime;
			}
			
			lastWorkStatus = new WorkStatusLog();
			lastWorkStatus.LoadStatusInfo();
		}

		/// <summary>
		/// Performing background backup
		/// </summary>
		/// <param name="sender">BackgroundWorker</param>
		/// <param name="e">DoWorkEventArgs e</param>
		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			taskInProgress = false;
			isTaskCompletedWithErrors = false;
			
			SendInfotoClient(string.Empty, Properties.Resources.connectingAmazonMsg);

			objAmazonS3.Ping();
			if (IsCancelPending(e) || stopWorking)
				return;

			if (workType == WorkType.Backup || workType == WorkType.ScheduleBackup)
			{
				SendInfotoClient(string.Empty, Properties.Resources.bucketCreationMsg);
			}

			// This may change the bucket name, and it is called before the storage summary is
			// loaded because that load compares against it.
			bucketName = BackupUtils.GetBucketName(accessKey, secretKey, bucketName, workType == WorkType.Restore);

			if (IsCancelPending(e) || stopWorking)
				return;

			LoadOnlineStorageSummary();

			if (IsCancelPending(e) || stopWorking)
				return;

			//if work type is scheduled backup do scheduled backup
			if (workType == WorkType.ScheduleBackup)
			{
				DoScheduledBackup(e);
			}
			//if work type is backup start backup
			else if (workType == WorkType.Backup)
			{
				DoBackup(e);
			}
			//If work type is restore, then restore the backup shares
			else if (workType == WorkType.Restore)
			{
				RestoreBackup(e);
			}
		}

		/// <summary>
		/// To retore the online backup
		/// </summary>
		/// <param name="e"></param>
		private void RestoreBackup(DoWorkEventArgs e)
		{
			objAmazonS3.fileTransferStatus += new AmazonS3.FileTransferStatusHandler(GetFileTransferStatus);
			SendInfotoClient(Properties.Resources.restoreStartedMsg, string.Empty);
			
			string[] keysListArray = GetFolderKeysList(keysList);
			// The folder keys go first, so directories exist before the files inside them are
			// downloaded. Keys that appear twice are downloaded only once.
			keysList = CombineArrays(keysListArray, keysList);

			filesCount = keysList.Length;
			totalFiles = filesCount;
			foreach (String keyName in keysList)
			{
				try
				{
					if (IsCancelPending(e) || stopWorking)
						break;
						
					// Create the local file path
					fileName = BackupUtils.GetFileName(keyName);

					//Update files list
					SendInfotoClient(string.Empty, string.Empty);
					
					//Update Progress
					GetFileTransferStatus(0);

					// A file that is missing locally is always downloaded. A file that already
					// exists is downloaded only if the S3 check accepts it.
					if (!CheckFileExists(fileName) || objAmazonS3.CheckFileForRestore(bucketName, fileName, keyName))
					{
						SendInfotoClient(string.Empty, Properties.Resources.restoringMsg + fileName);
						// Download the object and store it at the specified file path
						objAmazonS3.DownloadObject(bucketName, keyName, fileName);
					}

					filesCompleted++;
				}
				catch (AmazonException ex)
				{
					isTaskCompletedWithErrors = true;
					hpLog.Error(Properties.Resources.amazonExpMsg + ex.Message);
					SendInfotoClient(string.Format(Properties.Resources.amazonExpMsg + fileName + Properties.Resources.restoreFailedMsg + ex.Message), string.Empty);
				}
				catch (NetworkException ex)
				{
					stopWorking = true;
					e.Result = false;
					hpLog.Error(Properties.Resources.networkExpMsg + ex.Message);
					SendInfotoClient(Properties.Resources.networkExpMsg + fileName + Properties.Resources.restoreFailedMsg + ex.Message, string.Empty);
				}
				catch (Exception ex)
				{
					isTaskCompletedWithErrors = true;
					hpLog.Error(Properties.Resources.expMsg + ex.Message);
					SendInfotoClient(Properties.Resources.expMsg + fileName + Properties.Resources.restoreFailedMsg + ex.Message, string.Empty);
				}
				finally
				{
					// filesCount counts down the files that are left, whatever the outcome, and it
					// feeds the ETA.
					filesCount--;
				}
			}
		}

		/// <summary>
		/// To check whether the given path already exists
		/// </summary>
		/// <param name="path">path</param>
		/// <returns>Boolean value</returns>
		private bool CheckFileExists(string path)
		{
			if (path.EndsWith("/") || path.EndsWith("\\"))
				return Directory.Exists(path);
			else
				return File.Exists(path);
		}

		/// <summary>
		/// To combine two string arrays and return single string array
		/// </summary>
		/// <param name="arr1">String Array</param>
		/// <param name="arr2">String Array</param>
		/// <returns>Combined String array</returns>
		private string[] CombineArrays(string[] arr1, string[] arr2)
		{
			List<string> list = new List<string>();
			foreach (string key in arr1)
			{
				if (!list.Contains(key))
				{
					list.Add(key);
				}
			}
			foreach (string key in arr2)
			{
				if (!list.Contains(key))
				{
					list.Add(key);
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// To restore the subfolder/subfiles
		/// </summary>
		/// <param name="keys"></param>
		/// <returns></returns>
		private string[] GetFolderKeysList(string[] keys)
		{
			SortedList<string, object> folderKeyList = new SortedList<string, object>();

			foreach (string key in keys)
			{
				if (key.EndsWith("/") && !folderKeyList.ContainsKey(key))
				{
					folderKeyList.Add(key, null);
				}

				// Each parent folder of a key is added as its own folder key, so that a restore
				// creates the directories before their files. Example: "D/shares/Music/a/b.mp3"
				// adds "D/shares/Music/a/".
				string[] keyParts = key.Split("/".ToCharArray());

				//Minimum 'DeviceID/shares/sharename/'
				if (keyParts.Length > 3)
				{
					int startIndex = 3;
					string currentPath = keyParts[0] + "/" + keyParts[1] + "/" + keyParts[2] + "/";

					// Under the users share the user's folder is part of the fixed prefix and is
					// never added as a folder on its own.
					if (keyParts[2].Equals(Properties.Resources.users, StringComparison.InvariantCultureIgnoreCase) && keyParts.Length > 4)
					{
						currentPath += keyParts[3] + "/";
						startIndex++;
					}

					StringBuilder sb = new StringBuilder(currentPath);
					// The loop stops at Length-2, so the last segment, the file name or the empty
					// part after a trailing slash, is never added as a folder.
					for (int i = startIndex; i <= (keyParts.Length - 2); i++)
					{
						sb.Append(keyParts[i]);
						sb.Append("/");
						if (!folderKeyList.ContainsKey(sb.ToString()))
						{
							folderKeyList.Add(sb.ToString(), null);
						}
					}
				}
			}
			
			List<string> lstFolderNames = new List<string>();
			// SortedList returns the keys in order, so a parent folder always comes before its
			// children.
			foreach (string name in folderKeyList.Keys)
			{
				lstFolderNames.Add(name);
			}

			return lstFolderNames.ToArray();
		}

		/// <summary>
		/// To do scheduled online backup
		/// </summary>
		/// <param name="e"></param>
		private void DoScheduledBackup(DoWorkEventArgs e)
		{
			// With no shares scheduled the run only clears its status and returns, so the
			// completion handler then sees workType None.
			if (string.IsNullOrEmpty(scheduledShares))
			{
				ClearStatusInfo();
				return;
			}
			if (!string.IsNullOrEmpty(strScheduleStartTime))
				dtScheduleStartTime = Convert.ToDateTime(strScheduleStartTime);

			if (!string.IsNullOrEmpty(strScheduleEndTime))
			{
				dtScheduleEndTime = Convert.ToDateTime(strScheduleEndTime);
				// A window that crosses midnight, with the start later than the end, has its end
				// moved to the next day unless today's end is still ahead. Example: a start of
				// 23:00 and an end of 02:00 ends at 02:00 tomorrow, or today when run at 01:00.
				if (dtScheduleStartTime > dtScheduleEndTime && DateTime.Now > dtScheduleEndTime)
					dtScheduleEndTime = dtScheduleEndTime.AddDays(1);
			}

			//Get the list of scheduled shares
			sharesList = scheduledShares.Split(',');

			DoBackup(e);
		}

		/// <summary>
		/// To do online backup process
		/// </summary>
		/// <param name="e">e args</param>
		private void DoBackup(DoWorkEventArgs e)
		{
			if (IsCancelPending(e) || stopWorking)
				return;

			// The first pause check runs at once, before the timer's first 30 second tick, so a
			// flag that is already set holds the backup from the start.
			CheckforPause();

			//Creates timer for pause backup/scheduled backup
			CreateTimerforPause();

			if (objAmazonS3.PauseTask)
				PauseTask();

			WHSSharesInfo whsSharesInfo = new WHSSharesInfo();

			// gets the actual shares path in a list
			string[] sharesPath = whsSharesInfo.GetSharePaths(sharesList);

			//Get Backup size
			backupSize = BackupUtils.GetBackupSize(sharesPath, out filesCount);

			totalFiles = filesCount;

			// Log the backup size
			hpLog.Info(Properties.Resources.backupSizeMsg + BackupUtils.GetFormatedSize(backupSize));

			// Register file transfer status event
			objAmazonS3.fileTransferStatus += new AmazonS3.FileTransferStatusHandler(GetFileTransferStatus);

			if (workType == WorkType.Backup)
			{
				//Backup started - Info to client
				SendInfotoClient(Properties.Resources.backupStartedMsg, string.Empty);
			}
			else if (workType == WorkType.ScheduleBackup)
			{
				//Scheudled Backup started - Info to client
				SendInfotoClient(Properties.Resources.schBackupStartedMsg, string.Empty);
			}

			backupFailedCount = 0;

			taskInProgress = true;
			foreach (String sharePath in sharesPath)
			{
				if (IsCancelPending(e) || stopWorking)
					break;

				// gets the root directory
				DirectoryInfo shareFolder = new DirectoryInfo(sharePath);

				//Start uploading share
				UploadShare(shareFolder, e);

				//To stop scheduled backup at the given time
				if (workType == WorkType.ScheduleBackup && IsEndTimeforScheduledBackup())
				{
					// The end time message becomes the result, and on success the completion
					// handler shows it in place of the normal completed message.
					e.Result = Properties.Resources.schBackupEndTimeReachedMsg;
					DisposeTimer();
					break;
				}
			}
		}

		/// <summary>
		/// To check whether schedule end time is reached
		/// </summary>
		/// <returns>Returns Boolean value</returns>
		private bool IsEndTimeforScheduledBackup()
		{
			// Without an end time in the settings the scheduled backup runs to its end.
			if (!string.IsNullOrEmpty(strScheduleEndTime) && DateTime.Now >= dtScheduleEndTime)
				return true;

			return false;
		}
		/// <summary>
		/// To get the file transfer status from S3 class
		/// </summary>
		/// <param name="bytesTransfered"></param>
		private void GetFileTransferStatus(long bytesTransfered)
		{
			int percentCompleted = 0;
			long ETA = 0;

			// Convert bytes to KBbytes
			completedFilesSize += Convert.ToInt32(Math.Round((double)bytesTransfered / 1024));
			// -1 is the value sent to clients when the ETA cannot be worked out yet, that is
			// before any data has moved or while the speed is zero.
			ETA = -1;

			if (completedFilesSize > 0 && backupSize != 0)
			{
				// Both sizes are in KB, so a file of 2048 bytes adds 2 KB. Example: 512 KB done of
				// 2048 KB gives 25 percent. The check against zero above avoids dividing by an
				// empty backup size.
				percentCompleted = Convert.ToInt32((completedFilesSize * 100) / backupSize);
				if (objAmazonS3.DataTransferSpeedKBPS != 0)
				{
					// ETA in seconds is a per-request overhead for each remaining file plus
					// remaining KB divided by KB/s. Example: 11 files left, 2 s per request, 5000
					// KB left at 100 KB/s gives 10*2 + 50 = 70.
					ETA = (long)((filesCount - 1) * objAmazonS3.RequestProcessSec) + (long)((backupSize - completedFilesSize) / objAmazonS3.DataTransferSpeedKBPS);
				}
			}
			filesTransferStatus = filesCompleted + Properties.Resources.of + totalFiles + Properties.Resources.filesTransfered +
				"(" + BackupUtils.GetFormatedSize(completedFilesSize) + Properties.Resources.of + BackupUtils.GetFormatedSize(backupSize) + ")";

			backgroundWorker.ReportProgress(percentCompleted, ETA);
		}

		/// <summary>
		/// To check whether task is given cancel request
		/// </summary>
		/// <param name="e">DoWorkEventArgs e</param>
		/// <returns>Returns boolean value</returns>
		private bool IsCancelPending(DoWorkEventArgs e)
		{
			if (backgroundWorker.CancellationPending)
			{
				if (workType == WorkType.CancelBackup || workType == WorkType.CancelScheduleBackup || workType == WorkType.CancelRestore)
				{
					SendInfotoClient(string.Empty, string.Empty);
					e.Cancel = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// To upload user documents
		/// </summary>
		/// <param name="dir">Directory</param>
		/// <param name="e">DoWorkEventArgs e</param>
		private void UploadShare(DirectoryInfo dir, DoWorkEventArgs e)
		{
			try
			{
				if (IsCancelPending(e) || stopWorking)
					return;

				//To stop scheduled backup at the given time
				if (workType == WorkType.ScheduleBackup && IsEndTimeforScheduledBackup())
				{
					e.Result = Properties.Resources.schBackupEndTimeReachedMsg;
					return;
				}

				//Process all subfolders and sub files
				foreach (DirectoryInfo subFolder in dir.GetDirectories())
				{
					//To stop scheduled backup at the given time
					if (workType == WorkType.ScheduleBackup && IsEndTimeforScheduledBackup())
					{
						e.Result = Properties.Resources.schBackupEndTimeReachedMsg;
						return;
					}

					// A folder is sent as its own key, with a trailing backslash, before its
					// contents are sent. CheckFileExists and UpdateOnlineStorageInfo both use that
					// trailing backslash to tell folders from files.
					UploadFile(subFolder.FullName + "\\", e);
					UploadShare(subFolder, e);
				}

				//Process all files in current folder
				foreach (FileInfo file in dir.GetFiles())
				{
					if (IsCancelPending(e) || stopWorking)
						return;

					//To stop scheduled backup at the given time
					if (workType == WorkType.ScheduleBackup && IsEndTimeforScheduledBackup())
					{
						e.Result = Properties.Resources.schBackupEndTimeReachedMsg;
						return;
					}

					UploadFile(file.FullName, e);
				}
			}
			catch (DirectoryNotFoundException ex)
			{
				SendInfotoClient(ex.Message, string.Empty);
				return;
			}
			catch (UnauthorizedAccessException ex)
			{
				// A folder that can't be read is left out; the rest of the backup goes on
				isTaskCompletedWithErrors = true;
				SendInfotoClient(ex.Message, string.Empty);
				return;
			}
		}

		/// <summary>
		/// To dispose timer
		/// </summary>
		private void DisposeTimer()
		{
			if (timer != null)
			{
				timer.Stop();
				timer.Close();
				timer = null;
			}
			if (objAmazonS3 != null)
				objAmazonS3.PauseTask = false;
		}

		/// <summary>
		/// To upload each file - Actual file upload process
		/// </summary>
		/// <param name="fName"></param>
		/// <param name="e">DoWorkEventArgs e</param>
		private void UploadFile(string fName, DoWorkEventArgs e)
		{
			try
			{
				if (stopWorking || IsCancelPending(e))
					return;

				if (objAmazonS3.PauseTask == true)
					PauseTask();

				fileName = fName;

				//Generate S3 key name
				string keyName = BackupUtils.GenerateKey(fileName);

				//Update files list
				SendInfotoClient(string.Empty, string.Empty);

				//Update Progress
				GetFileTransferStatus(0);

				//To check whether modified date and size are same as earlier backup. 
				//If they are same then it won't upload.
				if (!objAmazonS3.IsOldFile(bucketName, fileName, keyName))
				{
					//Upload
					SendInfotoClient(string.Empty, Properties.Resources.uploadingMsg + fileName);
					string eTag = objAmazonS3.UploadObject(bucketName, fileName, keyName);

					// If the run was cancelled during the upload, the storage totals are not
					// updated for this file.
					if (stopWorking || IsCancelPending(e))
						return;

					// A pause returns no ETag; the file is counted when the retry uploads it
					if (eTag != null)
						UpdateOnlineStorageInfo(fName);
				}

				//If pause backup request occurs after the current file is backed up, retry same file after resume
				if (objAmazonS3.PauseTask)
					RetryFileBackup(fileName, e);
				else
				{
					filesCount--;
					filesCompleted++;
				}
				
				// A success resets the failure counter, so the retry limit always applies to one
				// file at a time.
				backupFailedCount = 0;
			}
			catch (AmazonException ex)
			{
				//Retry only 3 times for a file backup and then stop
				backupFailedCount++;
				// A failing file is tried at most four times: the first attempt plus three retries
				// through the recursive RetryFileBackup. On the fourth failure it is counted as
				// done with errors and the counter is reset for the next file.
				if (backupFailedCount < 4)
					RetryFileBackup(fileName, e);
				else
				{
					filesCount--;
					backupFailedCount = 0;
					isTaskCompletedWithErrors = true;
					hpLog.Error(Properties.Resources.amazonExpMsg + ex.Message);
					SendInfotoClient(string.Format(Properties.Resources.amazonExpMsg + fileName + Properties.Resources.uploadFailedMsg + ex.Message), string.Empty);
				}
			}
			catch (NetworkException ex)
			{
				//Webexception when trying to upload file, If webexception occurs, no need for retry
				filesCount--;
				// A network failure ends the whole run. Every loop checks stopWorking and stops
				// without trying again.
				stopWorking = true; // exit backup
				hpLog.Error(Properties.Resources.networkExpMsg + ex.Message);
				SendInfotoClient(Properties.Resources.networkExpMsg + fileName + Properties.Resources.uploadFailedMsg + ex.Message, string.Empty);
			}
			catch (Exception ex)
			{
				//Retry only 3 times for a file backup and then stop
				backupFailedCount++;
				if (backupFailedCount < 4)
					RetryFileBackup(fileName, e);
				else
				{
					filesCount--;
					backupFailedCount = 0;
					isTaskCompletedWithErrors = true;
					hpLog.Error(Properties.Resources.expMsg + ex.Message);
					SendInfotoClient(Properties.Resources.expMsg + fileName + Properties.Resources.uploadFailedMsg + ex.Message, string.Empty);
				}
			}
		}

		/// <summary>
		/// To resume paused task
		/// </summary>
		private void ResumeTask()
		{
			string progressMessage = string.Empty;
			if (workType == WorkType.PauseBackup)
			{
				workType = WorkType.Backup;
				progressMessage = Properties.Resources.backupResumedMsg;
				SendInfotoClient(progressMessage, progressMessage);
				waitHandle.Set();
			}
			else if (workType == WorkType.PauseScheduleBackup)
			{
				workType = WorkType.ScheduleBackup;
				progressMessage = Properties.Resources.schBackupResumedMsg;
				SendInfotoClient(progressMessage, progressMessage);
				waitHandle.Set();
			}
		}

		/// <summary>
		/// To pause backup task
		/// </summary>
		private void PauseTask()
		{
			string status = string.Empty;

			if (workType == WorkType.Backup)
			{
				status = Properties.Resources.backupPausedMsg;
				workType = WorkType.PauseBackup;
			}
			else if (workType == WorkType.ScheduleBackup)
			{
				status = Properties.Resources.schBackupPausedMsg;
				workType = WorkType.PauseScheduleBackup;
			}
			
			SendInfotoClient(status, status);
			// This blocks the worker thread until ResumeTask or CancelProcess sets the handle. The
			// 30 second timer started in DoBackup is what calls ResumeTask, so the timer must
			// exist before any pause.
			waitHandle.WaitOne();
		}

		/// <summary>
		/// To retry last failed file backup
		/// </summary>
		/// <param name="fileName">FileName</param>
		/// <param name="e">DoWorkEventArgs e</param>
		private void RetryFileBackup(string fileName, DoWorkEventArgs e)
		{
			SendInfotoClient(string.Empty, Properties.Resources.uploadFailedMsg + Properties.Resources.retryUploadMsg + fileName);

			// Revert KB transfered while s3 exception occured
			long kbTransfered = Convert.ToInt32(Math.Round((double)objAmazonS3.TotalBytesTransfered / 1024));
			completedFilesSize -= kbTransfered;

			//Retry same file
			UploadFile(fileName, e);
		}

		/// <summary>
		/// To send status info to client through events
		/// </summary>
		/// <param name="statusMsg">status message</param>
		/// <param name="progressMsg">progress message</param>
		private void SendInfotoClient(string statusMsg, string progressMsg)
		{
			progressMessage = progressMsg;
			StatusInfo statusInfo = new StatusInfo();
			statusInfo.UpdateCurrentStatus(progressMsg, statusMsg, workType, workStatus, percentageComplete,
				estimatedCompletionTime, filesTransferStatus);
			statusInfo.UpdateLastWorkStatus(lastWorkStatus);

			ClientStatusInfoEventHandler statusEventHandler = null;
			// A remote client that throws or has disconnected is removed so that later sends skip
			// it. Removing it here does not change the invocation list this loop is walking.
			foreach (Delegate del in clientStatusInfo.GetInvocationList())
			{
				statusEventHandler = (ClientStatusInfoEventHandler)del;
				try
				{
					statusEventHandler(statusInfo);
				}
				catch
				{
					//incase there are stale handles remove it
					clientStatusInfo -= statusEventHandler;
				}
			}
		}

		/// <summary>
		/// To send progress info to the client
		/// </summary>
		private void SendProgresstoClient(int percentage, long estimatedCompletionTime, string filesTransferStatus)
		{
			ClientProgressInfoEventHandler progressEventHandler = null;
			foreach (Delegate del in clientProgressInfo.GetInvocationList())
			{
				progressEventHandler = (ClientProgressInfoEventHandler)del;
				try
				{
					progressEventHandler(percentage, estimatedCompletionTime, filesTransferStatus);
				}
				catch
				{
					//incase there are stale handles remove it
					clientProgressInfo -= progressEventHandler;
				}
			}
		}

		/// <summary>
		/// To send online storage summary info
		/// </summary>
		private void SendStorageSummaryInfo(OnlineStorageList onlineStorageList)
		{
			ClientStorageSummaryInfoEventHandler storageSummaryEventHandler = null;
			foreach (Delegate del in clientStorageSummaryInfo.GetInvocationList())
			{
				storageSummaryEventHandler = (ClientStorageSummaryInfoEventHandler)del;
				try
				{
					storageSummaryEventHandler(onlineStorageList);
				}
				catch
				{
					//incase there are stale handles remove it
					clientStorageSummaryInfo -= storageSummaryEventHandler;
				}
			}
		}

		/// <summary>
		/// Before the background thread exits, this event is raised
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			taskInProgress = false;
			DisposeTimer();

			string currentTime = BackupUtils.GetFormatedDate(DateTime.Now);
			string progressMessage = string.Empty;

			if (e.Cancelled)
			{
				//If background worker is cancelled, reset values.
				if (workType == WorkType.CancelBackup)
				{
					progressMessage = Properties.Resources.backupCanceledMsg;
					lastWorkStatus.LastBackupStatus = progressMessage;
					lastWorkStatus.LastBackupSize = lastBackupSize.ToString();
					lastWorkStatus.LastBackupTime = currentTime;
				}
				else if (workType == WorkType.CancelScheduleBackup)
				{
					progressMessage = Properties.Resources.schBackupCanceledMsg;
					lastWorkStatus.LastBackupStatus = progressMessage;
					lastWorkStatus.LastBackupSize = lastBackupSize.ToString();
					lastWorkStatus.LastBackupTime = currentTime;

					if (!string.IsNullOrEmpty(strScheduleStartTime))
					{
						// The next scheduled run is shown as tomorrow at the configured start
						// time, even after a cancel.
						lastWorkStatus.NextScheduleBackupTime = DateTime.Today.AddDays(1).ToLongDateString() + " " + strScheduleStartTime;
						lastWorkStatus.LastScheduledBackupTime = currentTime;
						lastWorkStatus.ScheduledBackupStatus = Properties.Resources.completedMsg;
					}
				}
				else if (workType == WorkType.CancelRestore)
				{
					progressMessage = Properties.Resources.restoreCanceledMsg;
					lastWorkStatus.LastRestoreStatus = progressMessage;
					lastWorkStatus.LastRestoreTime = currentTime;
				}
			}
			else if (e.Error != null)
			{
				onlineStorageList = null;

				//If error occurs in background worker
				if (workType == WorkType.Backup)
				{
					lastWorkStatus.LastBackupStatus = Properties.Resources.errorMsg;
					lastWorkStatus.LastBackupSize = lastBackupSize.ToString();
					lastWorkStatus.LastBackupTime = currentTime;
					progressMessage = Properties.Resources.errorInBackupMsg + e.Error.Message;
				}
				else if (workType == WorkType.ScheduleBackup)
				{
					lastWorkStatus.LastBackupStatus = Properties.Resources.errorMsg;
					lastWorkStatus.LastBackupSize = lastBackupSize.ToString();
					lastWorkStatus.LastBackupTime = currentTime;
					progressMessage = Properties.Resources.errorInSchBackupMsg + e.Error.Message;
				}
				else if (workType == WorkType.Restore)
				{
					lastWorkStatus.LastRestoreStatus = Properties.Resources.errorMsg;
					lastWorkStatus.LastRestoreTime = currentTime;
					progressMessage = Properties.Resources.errorInRestoreMsg + e.Error.Message;
				}
			}
			else
			{
				//Success
				if (workType == WorkType.Backup || workType == WorkType.ScheduleBackup)
				{
					lastWorkStatus.LastBackupSize = lastBackupSize.ToString();
					if (isTaskCompletedWithErrors)
						lastWorkStatus.LastBackupStatus = Properties.Resources.comWithErrorsMsg;
					else
						lastWorkStatus.LastBackupStatus = Properties.Resources.completedMsg;
					lastWorkStatus.LastBackupTime = currentTime;
					percentageComplete = 100;
				}
				if (workType == WorkType.Backup)
				{
					if (isTaskCompletedWithErrors)
						progressMessage = Properties.Resources.comWithErrorsMsg;
					else
						progressMessage = Properties.Resources.backupCompletedMsg;
				}
				else if (workType == WorkType.ScheduleBackup)
				{
					if (isTaskCompletedWithErrors)
						progressMessage = Properties.Resources.comWithErrorsMsg;
					else
						progressMessage = Properties.Resources.schBackupCompletedMsg;

					lastWorkStatus.NextScheduleBackupTime = DateTime.Today.AddDays(1).ToLongDateString() + " " + strScheduleStartTime;
					lastWorkStatus.LastScheduledBackupTime = currentTime;
					lastWorkStatus.ScheduledBackupStatus = Properties.Resources.completedMsg;
					if (e.Result != null)
					{
						lastWorkStatus.LastBackupStatus = e.Result.ToString();
						progressMessage = e.Result.ToString();
					}
				}
				else if (workType == WorkType.Restore)
				{
					lastWorkStatus.LastRestoreTime = currentTime;
					// A false Result marks the restore as an error: RestoreBackup sets it when the
					// network fails.
					if (e.Result != null && !(bool)e.Result)
					{
						lastWorkStatus.LastRestoreStatus = Properties.Resources.errorMsg;
					}
					else
					{
						if (isTaskCompletedWithErrors)
						{
							lastWorkStatus.LastRestoreStatus = Properties.Resources.comWithErrorsMsg;
							progressMessage = Properties.Resources.comWithErrorsMsg;
						}
						else
						{
							lastWorkStatus.LastRestoreStatus = Properties.Resources.completedMsg;
							progressMessage = Properties.Resources.restoreCompletedMsg;
						}
						percentageComplete = 100;
					}
				}
			}

			if (!string.IsNullOrEmpty(progressMessage))
			{
				hpLog.Info(progressMessage);
				SendInfotoClient(progressMessage, string.Empty);
			}

			try
			{
				lastWorkStatus.SaveStatusInfo();
				SaveOnlineStorageInfo(currentTime);
			}
			catch (Exception ex)
			{
				SendInfotoClient(ex.Message, string.Empty);
			}

			ClearStatusInfo();

			// A scheduled backup that came due while this run was busy is started here, after the
			// status has been cleared.
			if (isScheduleBackupPending && !IsBusy())
			{
				StatusInfo statusInfo = new StatusInfo();
				statusInfo.workStatus = WorkStatus.Idle;
				SetPendingScheduleStatus(statusInfo, Properties.Resources.checkRequestMsg, WorkType.ScheduleBackup);
				StartScheduledBackup();
			}
		}

		/// <summary>
		/// To save online storage summary info
		/// </summary>
		/// <param name="strWorkCompletionTime">Work Completed Time</param>
		private void SaveOnlineStorageInfo(string strWorkCompletionTime)
		{
			// Storage totals are saved only for backup runs, and not after a failed run, where the
			// list was set to null.
			if (workType != WorkType.None && workType != WorkType.Restore && workType != WorkType.CancelRestore && onlineStorageList != null)
			{
				OnlineSummaryInfo onlineSummaryInfo = new OnlineSummaryInfo();
				onlineSummaryInfo.LoadSummaryInfo();

				onlineStorageList.LastUpdatedDate = strWorkCompletionTime;
				onlineSummaryInfo.OnlineStorageListInfo = onlineStorageList;
				onlineSummaryInfo.SaveSummaryInfo();
				SendStorageSummaryInfo(onlineStorageList);
			}
		}

		/// <summary>
		/// To track the online storage space for each document
		/// </summary>
		/// <param name="keyName">Key name</param>
		private void UpdateOnlineStorageInfo(string keyName)
		{
			try
			{
				long size = 0;

				FileInfo backupFile = new FileInfo(keyName);
				if (backupFile.Exists && !keyName.EndsWith("\\"))
				{
					size = Convert.ToInt64(Math.Round((double)backupFile.Length / 1024));
					lastBackupSize += size;
				}

				// The path's key is split on slashes. Index 2 is the share, or the user when the
				// share is the users folder. Folders pass a size of 0.
				string[] arrKeyName = BackupUtils.GenerateKey(keyName).Split(BackupUtils.SlashSymbol.ToCharArray());

				//If users folder, then find user to track user storage
				if (arrKeyName.Length > 3 && arrKeyName[2].Equals(Properties.Resources.users, StringComparison.CurrentCultureIgnoreCase))
				{
					onlineStorageList.AddtoList(arrKeyName[3], size);
				}
				else if (arrKeyName.Length > 2)
				{
					onlineStorageList.AddtoList(arrKeyName[2], size);
				}
			}
			catch
			{
				// This will handled in main method
				throw;
			}
		}

		/// <summary>
		/// To clear the status
		/// </summary>
		private void ClearStatusInfo()
		{
			workType = WorkType.None;
			workStatus = WorkStatus.Idle;
			percentageComplete = 0;
			estimatedCompletionTime = 0;
			fileName = string.Empty;
			lastBackupSize = 0;

			//Pass user status info to client
			SendInfotoClient(string.Empty, string.Empty);
		}

		/// <summary>
		/// Update the background info to client
		/// </summary>
		private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (e.UserState != null)
			{
				estimatedCompletionTime = (long)e.UserState;

				if (workType == WorkType.Backup || workType == WorkType.ScheduleBackup)
				{
					// During a backup, an ETA of 0 is shown as unknown (-1).
					if (estimatedCompletionTime == 0)
						estimatedCompletionTime = -1;
				}
				//Update the percentage info to client
				SendProgresstoClient(e.ProgressPercentage, estimatedCompletionTime, filesTransferStatus);
			}
			else
			{
				SendProgresstoClient(e.ProgressPercentage, -1, filesTransferStatus);
				estimatedCompletionTime = -1;
			}
			percentageComplete = e.ProgressPercentage;
		}

		/// <summary>
		/// Overriding the base class method to avoid lease based lifetime service
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService()
		{
			// Returning null gives this remoting object an infinite lease, so clients holding a
			// proxy keep reaching the same instance for the life of the service.
			return null;
		}

		#endregion
	}
}
