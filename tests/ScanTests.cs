/*
 * Tests the raw scan of a TestPhone's SD card and what the scanned items can do afterwards.
 * Scanned seeds a photo, a song, a video and a document, opens the device, and attaches one
 * handler to the ContentItemCommited event of the photo, music, video and document managers. It
 * then runs a quick RawScan over all four kinds. Each test then finds the files in those managers,
 * and the list passed in records every committed item. The tests go on to fetch files through
 * FileConsumer, delete the phone's files so that fetches fail, clear pages during a scan, make
 * thumbnails and save a playlist.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Broken.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// Saves a blank System.Drawing bitmap of the given size as JPEG bytes. The photo is a real
        /// image that can be decoded, and its 40x30 size differs from the thumbnail's requested
        /// size.
        /// </summary>
        static byte[] Jpeg(int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>A phone with a photo, a song, a video and a document on its SD card, scanned.</summary>
        static IMobileDevice Scanned(TestPhone phone, List<object> commits)
        {
            phone.File("/sdcard/DCIM/Camera/a.jpg", Jpeg(40, 30));
            phone.File("/sdcard/Music/song.mp3", new byte[] { 0x49, 0x44, 0x33, 1, 2, 3 });
            phone.File("/sdcard/Movies/clip.mp4", new byte[] { 0, 0, 0, 0x18, 0x66, 0x74, 0x79, 0x70 });
            phone.File("/sdcard/Documents/report.pdf", new byte[] { 0x25, 0x50, 0x44, 0x46 });
            IMobileDevice device = phone.Open();
            // One delegate serves all four managers, so commits collects items of every kind in
            // the order they are committed.
            DataItemCommitEventHandler commited = delegate(object sender, DataItemCommitEventArgs e) { commits.Add(e.Item); };
            device.PhotoManager.ContentItemCommited += commited;
            device.MusicManager.ContentItemCommited += commited;
            device.VideoManager.ContentItemCommited += commited;
            device.AppDocumentManager.ContentItemCommited += commited;
            // The RawScanFileType flags are OR-ed so that one quick scan covers photos, audio,
            // video and documents together.
            TestPhone.Run(device.Connection.GetService<IRecoveryManager>().RawScan(RawScanType.Quick, RawScanFileType.Photo | RawScanFileType.Audio | RawScanFileType.Video | RawScanFileType.Document, null, null));
            return device;
        }

        /// <summary>
        /// Starts get with a FileConsumer writing to path and asserts that WaitDone equals
        /// expected. Bytes are read back only when success is expected; otherwise there is no file,
        /// so it returns null.
        /// </summary>
        static byte[] Get(System.Func<IFileConsumer, IAsyncTask> get, string path, bool expected = true)
        {
            Assert.Equal(expected, get(new FileConsumer(path)).Start().WaitDone());
            return expected ? File.ReadAllBytes(path) : null;
        }

        [Fact]
        public void TheSDScanHandsEachFileToTheManagerOfItsKind()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // An empty file in Android's trash: reported deleted and not valid.
                phone.File("/sdcard/Documents/.trashed-1580515200-old.pdf", new byte[0]);
                // Scanned adds its four files to the trashed one planted above.
                List<object> commits = new List<object>();
                IMobileDevice device = Scanned(phone, commits);

                IPhoto photo = device.PhotoManager.Folders.SelectMany(f => f.Items).Single();
                IAudio song = device.MusicManager.Musics.Single();
                IVideo video = device.VideoManager.Folders.SelectMany(f => f.Items).Single();
                IAppDocumentFile[] documents = device.AppDocumentManager.Apps.SelectMany(a => a.Documents).ToArray();
                IAppDocumentFile document = documents.Single(d => d.FileName == "report.pdf");
                // The trashed file is the document that is not report.pdf.
                IAppDocumentFile trashed = documents.Single(d => d != document);
                Assert.Equal(new[] { "a.jpg", "song.mp3", "clip.mp4", ".trashed-1580515200-old.pdf" },
                    new[] { photo.FileName, song.FileName, video.FileName, trashed.FileName });
                // Five commits: the four files from Scanned plus the trashed document, with one
                // event per item.
                Assert.Equal(5, commits.Count);
                Assert.All(new object[] { photo, song, video, document, trashed }, item => Assert.Contains(item, commits));
                // The host reads the scan's flags by their property names, as a data binding does.
                Assert.Equal(new[] { "False Valid", "False Valid", "False Valid", "False Valid", "True Invalid" },
                    new object[] { photo, song, video, document, trashed }.Select(item =>
                        item.GetType().GetProperty("IsDeleted").GetValue(item, null) + " " + item.GetType().GetProperty("FileValid").GetValue(item, null)));
            }
        }

        [Fact]
        public void RecoveredFilesGiveThePhoneFilesBytes()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                IMobileDevice device = Scanned(phone, new List<object>());
                // The output folder is created beside the phone root, not inside it, so the
                // fetched copies do not mix with the phone's files.
                string output = Directory.CreateDirectory(phone.Root + "-scan/out").FullName;

                IPhoto photo = device.PhotoManager.Folders.SelectMany(f => f.Items).Single();
                IAudio song = device.MusicManager.Musics.Single();
                IVideo video = device.VideoManager.Folders.SelectMany(f => f.Items).Single();
                IAppDocumentFile document = device.AppDocumentManager.Apps.SelectMany(a => a.Documents).Single();
                // Each fetched copy must match, byte for byte, the file seeded on the phone.
                Assert.Equal(File.ReadAllBytes(phone.Root + "/sdcard/DCIM/Camera/a.jpg"), Get(s => photo.Get(s, null, null), output + "/a.jpg"));
                Assert.Equal(File.ReadAllBytes(phone.Root + "/sdcard/Music/song.mp3"), Get(s => song.Get(s, null, null), output + "/song.mp3"));
                Assert.Equal(File.ReadAllBytes(phone.Root + "/sdcard/Movies/clip.mp4"), Get(s => video.Get(s, null, null), output + "/clip.mp4"));
                Assert.Equal(File.ReadAllBytes(phone.Root + "/sdcard/Documents/report.pdf"), Get(s => document.Get(s, null, null), output + "/report.pdf"));
                // The document's Open stream has length 4, the number of bytes seeded for
                // report.pdf.
                using (Stream stream = document.Open(FileStreamAccess.Read, FileOptions.None))
                    Assert.Equal(4, stream.Length);
            }
        }

        [Fact]
        public void AFileThatCanNotBeFetchedMakesGetFail()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                IMobileDevice device = Scanned(phone, new List<object>());
                IAudio song = device.MusicManager.Musics.Single();
                // The first fetch is expected to succeed.
                Get(s => song.Get(s, null, null), phone.Root + "-first.mp3");

                File.Delete(phone.Root + "/sdcard/Music/song.mp3");
                File.Delete(phone.Root + "/sdcard/DCIM/Camera/a.jpg");
                // With the song and the photo deleted from the phone, the files in
                // phone.ScanFolder are cleared as well, and the second Get is expected to fail.
                foreach (string fetched in Directory.GetFiles(phone.ScanFolder))
                    File.Delete(fetched);
                Get(s => song.Get(s, null, null), phone.Root + "-second.mp3", false);
                // Removes the copy made by the first fetch, which lies outside the phone root.
                File.Delete(phone.Root + "-first.mp3");

                // The photo's fetch fails too, and then its thumbnail fails instead of waiting.
                IPhoto photo = device.PhotoManager.Folders.SelectMany(f => f.Items).Single();
                Get(s => photo.Get(s, null, null), phone.Root + "-a.jpg", false);
                IAsyncTask thumbnail = photo.GetThumbnail(new FileConsumer(phone.Root + "-thumb.jpg"), new Size(20, 10), null, null);
                // WaitDone runs on a pool thread, so a thumbnail task that never finishes shows up
                // as a timed-out Wait, not a hung test.
                Task<bool> done = Task.Run(() => thumbnail.Start().WaitDone());
                // The limit is 10000 ms. Wait returns false when the task has not finished by
                // then.
                Assert.True(done.Wait(10000), "the thumbnail task still waits");
                // The task finished, and it reports failure.
                Assert.False(done.Result);
            }
        }

        [Fact]
        public void MediaFoundAfterTheHostClearedAPageAreListed()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                phone.File("/sdcard/DCIM/Camera/a.jpg", Jpeg(40, 30));
                phone.File("/sdcard/DCIM/Camera/b.jpg", Jpeg(40, 30));
                phone.File("/sdcard/Movies/a.mp4", new byte[] { 0, 0, 0, 0x18, 0x66, 0x74, 0x79, 0x70 });
                phone.File("/sdcard/Movies/b.mp4", new byte[] { 0, 0, 0, 0x18, 0x66, 0x74, 0x79, 0x70 });
                IMobileDevice device = phone.Open();
                // The host opens the photo and video pages, which clears them, once the first of each is found.
                List<object> checkedManagers = new List<object>();
                // The handler uses checkedManagers to call CheckLoad once per manager, the first
                // time that manager commits an item. Later commits from the same sender are
                // ignored.
                DataItemCommitEventHandler check = delegate(object sender, DataItemCommitEventArgs e)
                {
                    if (!checkedManagers.Contains(sender))
                    {
                        checkedManagers.Add(sender);
                        ((IMobileResManager)sender).CheckLoad(PurposeOfPrepareLoad.Load, null, null);
                    }
                };
                device.PhotoManager.ContentItemCommited += check;
                device.VideoManager.ContentItemCommited += check;
                TestPhone.Run(device.Connection.GetService<IRecoveryManager>().RawScan(RawScanType.Quick, RawScanFileType.Photo | RawScanFileType.Video, null, null));

                // Two photos and two videos were seeded, but CheckLoad cleared each page after its
                // first item. The single item listed for each kind is the one found after that
                // clearing.
                Assert.Single(device.PhotoManager.Folders.SelectMany(f => f.Items));
                Assert.Single(device.VideoManager.Folders.SelectMany(f => f.Items));
            }
        }

        [Fact]
        public void APhotoThumbnailIsAJpegOfTheAskedSize()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                IPhoto photo = Scanned(phone, new List<object>()).PhotoManager.Folders.SelectMany(f => f.Items).Single();
                string path = phone.ScanFolder + "/thumb.jpg";

                // The thumbnail is asked for at 20x10 from a 40x30 photo, so the requested size is
                // kept even though the aspect ratio changes.
                Assert.True(photo.GetThumbnail(new FileConsumer(path), new Size(20, 10), null, null).Start().WaitDone());
                using (Image thumbnail = Image.FromFile(path))
                {
                    // ImageFormat compares by its Guid, so a thumbnail loaded from the file equals
                    // ImageFormat.Jpeg when it is a JPEG.
                    Assert.Equal(ImageFormat.Jpeg, thumbnail.RawFormat);
                    Assert.Equal(new Size(20, 10), thumbnail.Size);
                }
            }
        }

        [Fact]
        public void APlaylistIsMadeOnceByNameAndSavedWithItsSongs()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                IMobileDevice device = Scanned(phone, new List<object>());
                IAudio song = device.MusicManager.Musics.Single();

                IPlaylist playlist = device.MusicManager.Playlists.Add("Road trip");
                // Adding a name that already exists returns the same playlist object instead of
                // making a second one.
                Assert.Same(playlist, device.MusicManager.Playlists.Add("Road trip"));
                // Playlist items are added by the media Id of the song.
                playlist.Items.Add(song.Id);

                TestPhone.Run(device.MusicManager.Playlists.Save(null, null));
                // After Save, the playlist holds one item pointing to the song, and only one
                // playlist exists.
                Assert.Equal(song.Id, playlist.Items.Single().MediaId);
                Assert.Single(device.MusicManager.Playlists);
            }
        }
    }
}
