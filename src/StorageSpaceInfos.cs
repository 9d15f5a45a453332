/*
 * Reports phone, card and external card storage space for the device. All three are filled from
 * the same host drive, the one that holds the device's ScanSavePath. OnLoad, the ReadSync load
 * hook, finds that drive with FindDrive and copies its sizes into each StorageSpaceInfo, but only
 * when the drive is ready. Otherwise the earlier values stay and the load reports false.
 * StorageSpaceInfo itself is a plain holder whose sizes are set from outside and whose mount state
 * is Mounted from construction.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Android.Broken
{
  internal class StorageSpaceInfos : ReadSync, IStorageSpaceInfos
  {
    private BrokenDevice device;
    private StorageSpaceInfo memory;
    private StorageSpaceInfo card;
    private StorageSpaceInfo externalCard;

    public StorageSpaceInfos(BrokenDevice device)
      : base()
    {
      this.device = device;
      this.memory = new StorageSpaceInfo(StoreMedium.Phone, "Phone");
      this.card = new StorageSpaceInfo(StoreMedium.Card, "Card");
      this.externalCard = new StorageSpaceInfo(StoreMedium.ExternalCard, "ExternalCard");
    }



    private void OnMountedChanged()
    {
      EventHandler handler = this.MountedChanged;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }

    public IStorageSpaceInfo Memory
    {
      get { return this.memory; }
    }

    public IStorageSpaceInfo Card
    {
      get { return this.card; }
    }

    public IStorageSpaceInfo ExternalCard
    {
      get { return this.externalCard; }
    }

    public event EventHandler MountedChanged;


    protected override bool OnLoad(AsyncTask task, object userState)
    {
      bool result = false;

      string storagePath = this.device.ScanSavePath;
      // FileInfo.Directory is the parent of ScanSavePath, so for "D:\Scan\Save" the search starts
      // at "D:\Scan".
      FileInfo fileRoot = new FileInfo(storagePath);
      DriveInfo driveInfo = FindDrive(fileRoot.Directory);
      // A drive that is not ready leaves all three infos unchanged and makes the load return
      // false.
      if (driveInfo.IsReady)
      {
        this.card.Available = driveInfo.AvailableFreeSpace;
        this.card.Total = driveInfo.TotalSize;
        // Used is Total minus AvailableFreeSpace, so a 500 GB drive with 120 GB free reports 380
        // GB used.
        this.card.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
        
        this.memory.Available = driveInfo.AvailableFreeSpace;
        this.memory.Total = driveInfo.TotalSize;
        this.memory.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
        
        this.externalCard.Available = driveInfo.AvailableFreeSpace;
        this.externalCard.Total = driveInfo.TotalSize;
        this.externalCard.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Maps each drive name, such as "C:\", to its DriveInfo, then walks up from dirInfo through
    /// its parents until a directory's FullName equals a drive name. A root like "C:\" matches its
    /// own drive, and a folder used as a mount point matches first. If nothing matches, a DriveInfo
    /// is built from the directory's root name.
    /// </summary>
    private static DriveInfo FindDrive(DirectoryInfo dirInfo)
    {
      DriveInfo destDrive = null;

			Dictionary<string, DriveInfo> driveDict = new Dictionary<string, DriveInfo>();
      foreach (DriveInfo drive in DriveInfo.GetDrives())
      {
				driveDict[drive.Name] = drive;
      }



      var diCur = dirInfo;
      while (diCur != null)
      {
        if (driveDict.TryGetValue(diCur.FullName, out destDrive))
          break;

        diCur = diCur.Parent;
      }

			if (destDrive == null)
				destDrive = new DriveInfo(dirInfo.Root.Name);

      return destDrive;
    }



  }


  internal class StorageSpaceInfo : IStorageSpaceInfo
  {
    private string name;
    private long total;
    private long available;
    private long used;
    private StoreMedium storeMedium;
    private string rootPath = string.Empty;
    private StorageMountState mountState;

    /// <summary>
    /// Name is the last segment of rootPath. The mount state starts as Mounted and has no setter.
    /// </summary>
    public StorageSpaceInfo(StoreMedium storeMedium, string rootPath)
    {
      this.name = System.IO.UnixPath.GetFileName(rootPath);
      this.storeMedium = storeMedium;
      this.rootPath = rootPath;
      this.mountState = StorageMountState.Mounted;
    }


		#region IStorageSpaceInfo members

		public string Name
    {
      get { return this.name; }
    }

    public long Total
    {
      get { return this.total; }
			set { this.total = value; }
    }

    public long Available
    {
      get { return this.available; }
			set { this.available = value; }
    }

    public long Used
    {
      get { return this.used; }
			set { this.used = value; }
    }

    public StoreMedium StoreMedium
    {
      get { return this.storeMedium; }
    }

		public string RootPath
		{
			get { return this.rootPath; }
			set { this.rootPath = value; }
		}

    public StorageMountState MountState
    {
      get { return this.mountState; }
    }

		/// <summary>
		/// Writing is reported as possible for every medium.
		/// </summary>
		public bool CanWrite
		{
			get { return true; }
		}

		#endregion

  }
}
