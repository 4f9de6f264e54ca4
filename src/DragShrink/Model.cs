/*
 * Watches a folder for newly created image files and shrinks each one in place. Settings load in
 * the constructor, change through properties that raise change notifications, and are saved when
 * InitializeCommand runs. That command (re)creates the FileSystemWatcher and is executable only
 * while WatchPath names an existing directory. Each created file with an image extension raises
 * PhotoFound. A thread-pool work item then resizes the file into a ".tmp" sibling, deletes the
 * original through the shell, renames the temp file back, and raises PhotoFinished or PhotoError.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;

using PhotoCopyShrink.Properties;

namespace PhotoCopyShrink
{
    public class Model : ObservableObject
    {
        /// <summary>
        /// Null until the first Initialize. Each later Initialize disposes it and replaces it with
        /// a watcher for the current WatchPath.
        /// </summary>
        private FileSystemWatcher fileWatcher;
        private String watchPath;
        private bool includeSubdirectories;
        private int resizeWidth;
        private int quality;

        #region public things

        #region constructors

        public Model()
        {
            watchPath = Settings.Default.WatchPath;
            includeSubdirectories = Settings.Default.IncludeSubdirectories;
            resizeWidth = Settings.Default.ResizeWidth;
            quality = Settings.Default.Quality;

            // Only WatchPath affects CanInitialize, so only its setter calls CheckCanExecute.
            InitializeCommand = new DelegateCommand(this.CanInitialize, this.Initialize);
        }

        #endregion

        #region properties

        public String WatchPath
        {
            get
            {
                return watchPath;
            }
            set
            {
                if (watchPath != value)
                {
                    watchPath = value;
                    // Re-checking here is what raises CanExecuteChanged when the path starts or
                    // stops naming an existing directory.
                    RaisePropertyChangedEvent("WatchPath");
                    ((DelegateCommand)InitializeCommand).CheckCanExecute(null);
                }
            }
        }

        public bool IncludeSubdirectories
        {
            get
            {
                return includeSubdirectories;
            }
            set
            {
                if (includeSubdirectories != value)
                {
                    includeSubdirectories = value;
                    // The running watcher keeps the value it was built with, so a change applies
                    // only after the next Initialize.
                    RaisePropertyChangedEvent("IncludeSubdirectories");
                }
            }
        }

        public int ResizeWidth
        {
            get
            {
                return resizeWidth;
            }
            set
            {
                if (resizeWidth != value)
                {
                    resizeWidth = value;
                    // The work item reads ResizeWidth when it runs, so a change affects later
                    // photos without reinitializing. It is persisted only by Initialize.
                    RaisePropertyChangedEvent("ResizeWidth");
                }
            }
        }

        public int Quality
        {
            get
            {
                return quality;
            }
            set
            {
                if (quality != value)
                {
                    quality = value;
                    // Passed to the encoder as its quality parameter. If the encoder rejects it
                    // with ArgumentException, ResizeImage saves with default parameters instead.
                    RaisePropertyChangedEvent("Quality");
                }
            }
        }

        #endregion

        #region commands

        public ICommand InitializeCommand
        {
            get;
            set;
        }

        #endregion

        #region events

        /// <summary>
        /// Initialized is raised on the thread that executes the command. PhotoFound is raised on
        /// the watcher's callback thread. PhotoFinished and PhotoError are raised on a thread-pool
        /// thread.
        /// </summary>
        public event EventHandler Initialized;

        public event EventHandler PhotoFound;
        public event EventHandler PhotoFinished;
        public event EventHandler<ErrorEventArgs> PhotoError;

        #endregion

        #endregion

        #region private stuff

        #region command implementations

        private bool CanInitialize(object parameter)
        {
            // An empty or nonexistent path disables the command.
            return !String.IsNullOrEmpty(WatchPath) && Directory.Exists(WatchPath);
        }

        private void Initialize(object parameter)
        {
            // Events are disabled and the handler detached before Dispose, so the old watcher
            // stops reporting files once it is replaced.
            if (fileWatcher != null)
            {
                fileWatcher.EnableRaisingEvents = false;
                fileWatcher.Created -= this.FileCreated;
                fileWatcher.Dispose();
            }
            // The FileSystemWatcher constructor throws if the directory vanished after
            // CanInitialize last checked it.
            fileWatcher = new FileSystemWatcher(WatchPath);
            fileWatcher.IncludeSubdirectories = IncludeSubdirectories;
            fileWatcher.Created += this.FileCreated;
            fileWatcher.EnableRaisingEvents = true;

            // Settings are saved only after the watcher has started, so a failure above leaves the
            // stored settings unchanged.
            Settings.Default.WatchPath = watchPath;
            Settings.Default.IncludeSubdirectories = includeSubdirectories;
            Settings.Default.ResizeWidth = resizeWidth;
            Settings.Default.Quality = quality;
            Settings.Default.Save();

            EventHandler eh = Initialized;
            if (eh != null)
            {
                eh(this, new EventArgs());
            }
        }

        #endregion

        #region event implementations

        private void FileCreated(object sender, FileSystemEventArgs e)
        {
            // Only the extension is checked here. The content is first read in OpenImage.
            if (!IsImage(e.FullPath))
            {
                return;
            }

            EventHandler eh = PhotoFound;
            if (eh != null)
            {
                eh(this, new EventArgs());
            }

            // The work runs off the watcher thread because OpenImage may sleep for up to about
            // five seconds while the file is still locked.
            ThreadPool.QueueUserWorkItem((o) => {
                try
                {
                    // create file-name to be used for processed image, typically the original file name with ".tmp" appended
                    String newFile = e.FullPath + ".tmp";

                    // resize image and save with the configured quality
                    ResizeImage(e.FullPath, newFile, ResizeWidth, 5000, Quality, true);

                    // delete original image
                    RecycleFile(e.FullPath);

                    // rename temporary image to original name
                    RenameFile(newFile, e.FullPath);

                    // Any exception from resize, delete or rename skips this and goes to
                    // PhotoError. If the rename fails, the original has already been deleted and
                    // only the ".tmp" file remains.
                    eh = PhotoFinished;
                    if (eh != null)
                    {
                        eh(this, new EventArgs());
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps an exception from escaping the thread-pool thread, where
                    // it would end the process.
                    EventHandler<ErrorEventArgs> ehr = PhotoError;
                    if (ehr != null)
                    {
                        ehr(this, new ErrorEventArgs(ex));
                    }
                }
            });
        }

        #endregion

        #region file actions

        private static void RecycleFile(String fileName)
        {
            // These flags suppress all shell dialogs and allow undo for the deletion.
            FILEOP_FLAGS fof = new FILEOP_FLAGS();
            fof.FOF_ALLOWUNDO = true;
            fof.FOF_SILENT = true;
            fof.FOF_NOCONFIRMATION = true;
            fof.FOF_NOERRORUI = true;
            fof.FOF_NOCONFIRMMKDIR = true;
            InteropSHFileOperation file = new InteropSHFileOperation();
            file.wFunc = InteropSHFileOperation.FO_Func.FO_DELETE;
            file.pFrom = fileName;
            file.fFlags = fof;
            file.Execute();
        }

        /// <summary>
        /// Uses the same silent flags as RecycleFile. The target is the original path, which the
        /// preceding delete has freed.
        /// </summary>
        private static void RenameFile(String fileNameFrom, String fileNameTo)
        {
            FILEOP_FLAGS fof = new FILEOP_FLAGS();
            fof.FOF_ALLOWUNDO = true;
            fof.FOF_SILENT = true;
            fof.FOF_NOCONFIRMATION = true;
            fof.FOF_NOERRORUI = true;
            fof.FOF_NOCONFIRMMKDIR = true;
            InteropSHFileOperation file = new InteropSHFileOperation();
            file.wFunc = InteropSHFileOperation.FO_Func.FO_RENAME;
            file.pFrom = fileNameFrom;
            file.pTo = fileNameTo;
            file.fFlags = fof;
            file.Execute();
        }

        private static void ResizeImage(String originalFile, String newFile, int newWidth, int maxHeight, int quality, bool onlyResizeIfWider)
        {
            System.Drawing.Image image = OpenImage(originalFile);
            // Narrower images keep their width and are only re-encoded. For example, a 1200-wide
            // image with newWidth 1600 stays 1200 wide.
            if (onlyResizeIfWider && image.Width <= newWidth)
            {
                newWidth = image.Width;
            }
            // Multiplying before dividing keeps precision in integer math. For example, resizing
            // 4000x3000 to width 1600 gives 3000*1600/4000 = 1200.
            int newHeight = image.Height * newWidth / image.Width;
            // Caps tall images. A 1000x20000 image keeps width 1000, and its height of 20000
            // exceeds 5000, so it becomes 1000*5000/20000 = 250 wide and 5000 high.
            if (newHeight > maxHeight)
            {
                // Resize with height instead
                newWidth = image.Width * maxHeight / image.Height;
                newHeight = maxHeight;
            }

            System.Drawing.Image newImage = new Bitmap(image, new Size(newWidth, newHeight));
            // Image.FromFile keeps the source file locked until disposal, so the file must be
            // released here or the later delete of the original would fail.
            image.Dispose();

            // The encoder matches the original extension, so the output keeps the input format.
            ImageCodecInfo imageEncoding = GetImageEncoder(originalFile);
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            try
            {
                newImage.Save(newFile, imageEncoding, parameters);
            }
            catch (ArgumentException)
            {
                // Retries without parameters for encoders that reject the quality setting.
                newImage.Save(newFile, imageEncoding, new EncoderParameters());
            }
            newImage.Dispose();
        }

        private static Image OpenImage(string fileName)
        {
            Image image = null;
            int numRetries = 0;
            // Image.FromFile throws OutOfMemoryException for a file it cannot decode yet, such as
            // one still being written. It is retried 50 times at 100 ms intervals, about five
            // seconds in all. Other exceptions propagate immediately.
            while (numRetries < 50)
            {
                try
                {
                    image = Image.FromFile(fileName);
                    break;
                }
                catch (OutOfMemoryException)
                {
                    // The file is currently in use
                    numRetries++;
                    Thread.Sleep(100);
                }
            }
            if (image == null)
            {
                // Reached only when every retry failed. The work item reports this through
                // PhotoError.
                throw new Exception("Couldn't open file " + fileName);
            }

            return image;
        }

        private static ImageCodecInfo GetImageEncoder(String fileName)
        {
            string imageType = GetImageType(fileName);
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                // Encoder format descriptions are strings such as "JPEG" and "PNG", which is why
                // GetImageType returns exactly those strings.
                if (codec.FormatDescription == imageType)
                {
                    return codec;
                }
            }
            // Returns null only for types with no matching encoder. IsImage has already filtered
            // out unmapped extensions.
            return null;
        }

        private static bool IsImage(String fileName)
        {
            return GetImageType(fileName) != null;
        }

        private static String GetImageType(String fileName)
        {
            // The extension includes the dot and is empty when there is none. Lower-casing lets
            // ".JPG" match.
            String extlow = Path.GetExtension(fileName).ToLowerInvariant();
            switch (extlow)
            {
                case ".bmp":
                case ".dib":
                case ".rle":
                    return "BMP";
                case ".jpg":
                case ".jpeg":
                case ".jpe":
                    return "JPEG";
                case ".gif":
                    return "GIF";
                case ".tif":
                case ".tiff":
                    return "TIFF";
                case ".png":
                    return "PNG";
                default:
                    return null;
            }
        }

        #endregion

        #endregion
    }
}
