// The start: does the host program's part for everything the module does, against the phone
// that BROKEN_PHONE_DIR names. Usage: BrokenPhoneExample OUTPUT_FOLDER MODEL
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Broken;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device.Management;

static class Program
{
    /// <summary>
    /// Full path of the output folder. Main sets it before any call to Save, which puts every saved
    /// file inside it.
    /// </summary>
    static string output;

    static int Main(string[] args)
    {
        // Exit codes: 2 for wrong usage, 1 for the first step that fails, 0 when every step ran.
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: BrokenPhoneExample OUTPUT_FOLDER MODEL");
            return 2;
        }
        // The path is resolved once against the current directory, so the folder written into the
        // setting file is absolute.
        output = Path.GetFullPath(args[0]);
        // Creates missing parent folders too, and does nothing when the folder already exists.
        Directory.CreateDirectory(output);
        // The host's setting: recovered files are kept in the output folder.
        File.WriteAllText(Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCardPathInfo"), Path.Combine(output, "ScanSDCard"));

        // Supported devices.
        Run(BrokenDeviceManager.GetSupportDevicesTask(null, null));
        // The list is read after Run, which blocks until the task has finished.
        Console.WriteLine("Supported devices: " + BrokenDeviceManager.SupportDevices.Count);
        foreach (BrushDeviceInfo info in BrokenDeviceManager.SupportDevices)
            Console.WriteLine("  {0} {1} ({2}, {3}) tag {4}", info.Manufacturer, info.ProductName, info.Model, info.Carrier, info.DeviceTag);

        // Flash the phone as the device the user picked.
        BrushDeviceInfo picked = BrokenDeviceManager.SupportDevices.FirstOrDefault(d => d.Model == args[1]);
        // The model must match exactly, because the comparison is an ordinal, case-sensitive ==.
        if (picked == null)
        {
            Console.Error.WriteLine("model not supported: " + args[1]);
            return 1;
        }
        // The cast gives access to DetectDeviceNumber; the task is BrushDeviceTask, which
        // implements IDetectBrushDeviceTask.
        IDetectBrushDeviceTask flash = (IDetectBrushDeviceTask)BrokenDeviceManager.GetBrushDeviceTask(picked, null, null);
        bool flashed = flash.WaitDone();
        // DetectDeviceNumber stays 0 when the download failed before detection ran.
        Console.WriteLine("Flash {0}: {1}, phones found to flash: {2}", picked.Model, flashed ? "done" : "failed", flash.DetectDeviceNumber);
        if (!flashed)
            return 1;
        Console.WriteLine("  saved " + Path.Combine(Path.Combine(BaseConfig.MyAppDataPath, "FlashRootPackage"), "AndroidDeviceInfo.xml"));

        // Register the phone's USB device, as the host does, and find it in recovery mode.
        USBDeviceConnection usb = new USBDeviceConnection(new USBDeviceBaseInfo(picked.DevicePSN));
        // The device is added to DeviceManager.Devices before the check runs, so the check has a
        // registered device to find.
        DeviceManager.Devices.Add(BrokenDeviceManager.MakeBrokenDevice(usb));
        // Run returns the same task, so its Result can be read once it has finished.
        IAsyncTask check = Run(BrokenDeviceManager.CheckRecoveryModeDeviceTask(null, null));
        IMobileDevice device = (IMobileDevice)check.Result;
        if (device == null)
        {
            Console.Error.WriteLine("no recovery-mode phone among the registered devices");
            return 1;
        }

        // The device and its connection's services.
        Console.WriteLine("Recovery-mode phone: serial {0}", device.DeviceInfo.SerialNumber);
        // The first value is a reference comparison; it prints True when the connection hands back
        // the same object as device.
        Console.WriteLine("  services: IMobileDevice {0}, IWhatsappManager {1}, IRecoveryManager {2}",
            device.Connection.GetService<IMobileDevice>() == device,
            device.Connection.GetService<IWhatsappManager>() != null, device.Connection.GetService<IRecoveryManager>() != null);
        // Storage figures are loaded before Memory, Card and ExternalCard are read.
        Run(device.StorageInfos.Load(null, null));
        foreach (IStorageSpaceInfo space in new[] { device.StorageInfos.Memory, device.StorageInfos.Card, device.StorageInfos.ExternalCard })
            Console.WriteLine("  {0}: {1} of {2} bytes free", space.Name, space.Available, space.Total);

        ShowContacts(device.ContactManager);
        ShowCalls(device.CallManager);
        // The count is passed as a delegate, so it is read only after ShowMessages has loaded the
        // threads.
        ShowMessages("SMS/MMS", device.SmsManager.Threads, () => device.SmsManager.SMSCount);
        IWhatsappManager whatsapp = device.Connection.GetService<IWhatsappManager>();
        ShowMessages("WhatsApp", whatsapp.Threads, () => whatsapp.MsgCount);
        ScanSDCard(device);
        return 0;
    }

    /// <summary>
    /// Starts the task and blocks until it ends. The bool from WaitDone is dropped; callers read
    /// IsSuccessCompleted or Result on the returned task.
    /// </summary>
    static IAsyncTask Run(IAsyncTask task)
    {
        task.Start().WaitDone();
        return task;
    }

    /// <summary>
    /// The get function builds a task that writes into a FileConsumer at output/name. The file's
    /// size is read only when that task succeeded, for example giving "C:\out\a.jpg (2048 bytes)"
    /// or "failed". A second item with the same name overwrites the first.
    /// </summary>
    static string Save(string name, Func<IFileConsumer, IAsyncTask> get)
    {
        string path = Path.Combine(output, name);
        bool ok = get(new FileConsumer(path)).Start().WaitDone();
        return ok ? path + " (" + new FileInfo(path).Length + " bytes)" : "failed";
    }

    // Contacts.
    static void ShowContacts(IContactManager contacts)
    {
        // Contacts and Accounts are read only after the load has finished.
        Run(contacts.Load(null, null));
        Console.WriteLine("Contacts: {0} (accounts: {1})", contacts.Contacts.Count,
            string.Join(", ", contacts.Accounts.Select(a => a.Name).ToArray()));
        foreach (IContact c in contacts.Contacts)
        {
            // Each property list is flattened by Join: organizations as Company/Title, dates as
            // yyyy-MM-dd, and groups by GroupId.
            Console.WriteLine("  {0}: phones {1}; emails {2}; addresses {3}; organizations {4}; IMs {5}; websites {6}; nicknames {7}; notes {8}; dates {9}; groups {10}",
                c.FullName, Join(c.PhoneNumbers.Select(p => p.Value)), Join(c.Emails.Select(p => p.Value)),
                Join(c.Addresses.Select(p => p.Address)), Join(c.Organizations.Select(p => p.Company + "/" + p.Title)),
                Join(c.IMAddresses.Select(p => p.Value)), Join(c.Websites.Select(p => p.Value)), Join(c.NickNames.Select(p => p.Value)),
                Join(c.Notes.Select(p => p.Value)), Join(c.Dates.Select(p => p.Value.ToString("yyyy-MM-dd"))), Join(c.Groups.Select(p => p.GroupId.ToString())));
        }
    }

    /// <summary>
    /// Brackets the comma-joined values; an empty sequence gives "[]".
    /// </summary>
    static string Join(IEnumerable<string> values)
    {
        return "[" + string.Join(", ", values.ToArray()) + "]";
    }

    // The scan's IsDeleted and FileValid are read by name, as the host's data binding does.
    static string Flagged(object item, string name)
    {
        // Every item passed in must have public IsDeleted (bool) and FileValid properties;
        // ScanMedia has both. For example, a deleted, invalid a.jpg gives "a.jpg (deleted) (not
        // valid)".
        if ((bool)item.GetType().GetProperty("IsDeleted").GetValue(item, null))
            name += " (deleted)";
        // FileValid is compared by its enum name, so FileValidLevel.Invalid adds "(not valid)".
        if (item.GetType().GetProperty("FileValid").GetValue(item, null).ToString() != "Valid")
            name += " (not valid)";
        return name;
    }

    // Call log.
    static void ShowCalls(ICallManager calls)
    {
        // Count is read only after the call log has loaded.
        Run(calls.CallLog.Load(null, null));
        Console.WriteLine("Calls: " + calls.CallLog.Count);
        foreach (ICallItem call in calls.CallLog)
            Console.WriteLine("  {0:yyyy-MM-dd HH:mm} {1} {2} {3}s", call.Time, call.CallType, call.Number, call.Duration.TotalSeconds);
    }

    // SMS/MMS and WhatsApp threads; the first attachment of each is saved.
    static void ShowMessages(string kind, IMsgThreadList threads, Func<int> count)
    {
        Run(threads.Load(null, null));
        Console.WriteLine("{0} threads: {1}, messages: {2}", kind, threads.Count, count());
        // Holds the first picture attachment across all threads; later pictures are only listed.
        IAttachment saved = null;
        foreach (IMsgThread thread in threads)
        {
            Console.WriteLine("  thread with {0}", string.Join(", ", thread.Numbers));
            foreach (IMsgItem item in thread.Items)
            {
                Console.WriteLine("    {0:yyyy-MM-dd HH:mm} {1}: {2}", item.Time, item.Number, item.Body);
                foreach (IAttachment attachment in item.Attachments)
                {
                    Console.WriteLine("      attachment {0} ({1})", attachment.FileName, attachment.MimeType);
                    if (saved == null && attachment.MediaType == MediaType.Picture)
                        saved = attachment;
                }
            }
        }
        // The file name is prefixed with kind's first three letters, giving "SMS-" or "Wha-", so
        // SMS and WhatsApp files with the same name do not collide.
        if (saved != null)
            Console.WriteLine("  saved {0}: {1}", saved.FileName, Save(kind.Substring(0, 3) + "-" + saved.FileName, s => saved.Get(s, null, null)));
    }

    // SD card scan, recovered files, a thumbnail and a playlist.
    static void ScanSDCard(IMobileDevice device)
    {
        int commits = 0;
        // One counter is shared by all four managers and counts every item they commit.
        DataItemCommitEventHandler counted = delegate { commits++; };
        // The handlers are attached before RawScan, so items committed during the scan are
        // counted.
        device.PhotoManager.ContentItemCommited += counted;
        device.MusicManager.ContentItemCommited += counted;
        device.VideoManager.ContentItemCommited += counted;
        device.AppDocumentManager.ContentItemCommited += counted;

        IRecoveryManager recovery = device.Connection.GetService<IRecoveryManager>();
        // A quick scan for four file kinds, combined as flags in one call.
        bool scanned = Run(recovery.RawScan(RawScanType.Quick, RawScanFileType.Photo | RawScanFileType.Audio | RawScanFileType.Video | RawScanFileType.Document, null, null)).IsSuccessCompleted;
        Console.WriteLine("SD card scan: {0}, {1} items committed", scanned ? "done" : "failed", commits);

        // The lists are read after the scan, flattening folders or apps into single lists.
        List<IPhoto> photos = device.PhotoManager.Folders.SelectMany(f => f.Items).ToList();
        List<IAudio> musics = device.MusicManager.Musics.ToList();
        List<IVideo> videos = device.VideoManager.Folders.SelectMany(f => f.Items).ToList();
        List<IAppDocumentFile> documents = device.AppDocumentManager.Apps.SelectMany(a => a.Documents).ToList();
        Console.WriteLine("  photos: " + Join(photos.Select(p => Flagged(p, p.FileName))));
        Console.WriteLine("  music: " + Join(musics.Select(p => Flagged(p, p.FileName))));
        Console.WriteLine("  videos: " + Join(videos.Select(p => Flagged(p, p.FileName))));
        Console.WriteLine("  documents: " + Join(documents.Select(p => Flagged(p, p.FileName))));

        // Only the first item of each kind is saved; the photo is also saved as a 32x24 thumbnail.
        if (photos.Count > 0)
        {
            IPhoto photo = photos[0];
            Console.WriteLine("  saved photo: " + Save(photo.FileName, s => photo.Get(s, null, null)));
            Console.WriteLine("  thumbnail 32x24: " + Save("thumb-" + photo.FileName, s => photo.GetThumbnail(s, new Size(32, 24), null, null)));
        }
        if (musics.Count > 0)
            Console.WriteLine("  saved song: " + Save(musics[0].FileName, s => musics[0].Get(s, null, null)));
        if (videos.Count > 0)
            Console.WriteLine("  saved video: " + Save(videos[0].FileName, s => videos[0].Get(s, null, null)));
        if (documents.Count > 0)
            Console.WriteLine("  saved document: " + Save(documents[0].FileName, s => documents[0].Get(s, null, null)));

        // Adds a playlist by title and fills it with the Id of every recovered song; Save then
        // writes the playlists.
        IPlaylist playlist = device.MusicManager.Playlists.Add("Recovered music");
        foreach (IAudio music in musics)
            playlist.Items.Add(music.Id);
        bool saved = Run(device.MusicManager.Playlists.Save(null, null)).IsSuccessCompleted;
        Console.WriteLine("Playlist '{0}': {1} songs, save {2}", playlist.Title, playlist.Items.Count, saved ? "done" : "failed");
    }
}
