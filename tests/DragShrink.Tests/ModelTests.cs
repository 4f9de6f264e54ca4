/*
 * Integration tests for the Model's photo pipeline. Each test gets a fresh temporary watch folder
 * and a started Model with width 100 and quality 80, drops files into the folder and checks the
 * events and the resulting image sizes. Found, finished and error events are recorded in order.
 * Finished and error events also signal done, so a test can wait for them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using PhotoCopyShrink;
using Xunit;

namespace DragShrink.Tests
{
    public class ModelTests
    {
        private String dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private String trash = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private List<String> events = new List<String>();
        private AutoResetEvent done = new AutoResetEvent(false);

        public ModelTests()
        {
            // Pointing XDG_DATA_HOME at trash makes the recycled original expected under
            // trash/Trash/files, as the first test checks.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", trash);
            Model model = new Model();
            model.WatchPath = dir;
            model.IncludeSubdirectories = false;
            model.ResizeWidth = 100;
            model.Quality = 80;
            model.PhotoFound += (s, e) => events.Add("found");
            model.PhotoFinished += (s, e) => { events.Add("finished"); done.Set(); };
            model.PhotoError += (s, e) => { events.Add("error: " + e.GetException().Message); done.Set(); };
            model.InitializeCommand.Execute(null);
        }

        private Size Drop(String name, int width, int height)
        {
            // The image is written in a sibling folder first and then copied in, so the watch
            // folder sees the file arrive as a copy.
            String file = Path.Combine(trash + ".in", name);
            Directory.CreateDirectory(trash + ".in");
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(file, name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
            }
            File.Copy(file, Path.Combine(dir, name));
            // Waits up to ten seconds for a finished or error event, then reads the file back
            // under its own name to get the shrunk size.
            Assert.True(done.WaitOne(10000));
            using (Image image = Image.FromFile(Path.Combine(dir, name)))
            {
                return image.Size;
            }
        }

        [Fact]
        public void WidePhotoIsShrunkUnderItsOwnNameAndTheOriginalRecycled()
        {
            Assert.Equal(new Size(100, 75), Drop("wide.jpg", 400, 300));
            Assert.Equal(new[] { "found", "finished" }, events);
            using (Image original = Image.FromFile(Path.Combine(trash, "Trash", "files", "wide.jpg")))
            {
                Assert.Equal(400, original.Width);
            }
        }

        [Fact]
        public void PhotoIsNeverEnlargedAndAtMost5000High()
        {
            Assert.Equal(new Size(50, 40), Drop("narrow.png", 50, 40));
            // Width 10 is already under 100 and stays as it is; height 6000 is capped at 5000, and
            // width scales to 10 × 5000 / 6000 ≈ 8.3, which is expected as 8.
            Assert.Equal(new Size(8, 5000), Drop("tall.png", 10, 6000));
        }

        [Fact]
        public void FileThatIsNoImageIsLeftAlone()
        {
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "text");
            Drop("photo.png", 200, 100);
            Assert.Equal(new[] { "found", "finished" }, events);
            Assert.Equal("text", File.ReadAllText(Path.Combine(dir, "notes.txt")));
        }

        [Fact]
        public void BrokenImageEndsInPhotoError()
        {
            File.WriteAllText(Path.Combine(dir, "broken.jpg"), "no image");
            Assert.True(done.WaitOne(10000));
            Assert.Equal(new[] { "found", "error: Couldn't open file " + Path.Combine(dir, "broken.jpg") }, events);
        }
    }
}
