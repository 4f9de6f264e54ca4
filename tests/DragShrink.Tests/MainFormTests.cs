/*
 * UI tests that drive a real MainForm bound to a Model and check how settings flow between
 * Settings.Default, the form's controls and the saved store. Each test shows the form and pumps
 * messages so that bindings and invoked handlers get to run.
 */
using System;
using System.IO;
using System.Windows.Forms;
using PhotoCopyShrink;
using PhotoCopyShrink.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DragShrink.Tests
{
    public class MainFormTests
    {
        private static MainForm Open(Model model)
        {
            MainForm form = new MainForm(model);
            form.Show();
            // DoEvents processes pending messages so that handles and bound values are in place
            // before the assertions.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void WindowShowsTheSavedSettings()
        {
            String dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Settings.Default.WatchPath = dir;
            Settings.Default.IncludeSubdirectories = true;
            Settings.Default.ResizeWidth = 640;
            Settings.Default.Quality = 70;

            MainForm form = Open(new Model());

            Assert.Equal(dir, form.watchPathBox.Text);
            Assert.True(form.subdirectoriesBox.Checked);
            Assert.Equal(640, form.widthBox.Value);
            Assert.Equal(70, form.qualityBox.Value);
            Assert.True(form.startButton.Enabled);
            form.Close();
        }

        [Fact]
        public void StartIsEnabledOnlyForAnExistingFolder()
        {
            Settings.Default.WatchPath = "";
            MainForm form = Open(new Model());
            Assert.False(form.startButton.Enabled);

            // Setting Text goes through the OnPropertyChanged binding into the model, and the
            // button follows CanExecuteChanged with no extra message pumping.
            form.watchPathBox.Text = Path.GetTempPath();
            Assert.True(form.startButton.Enabled);

            form.watchPathBox.Text = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.False(form.startButton.Enabled);
            form.Close();
        }

        [Fact]
        public void StartWatchesAndSavesTheSettings()
        {
            String dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            MainForm form = Open(new Model());
            form.watchPathBox.Text = dir;
            form.subdirectoriesBox.Checked = false;
            form.widthBox.Value = 800;
            form.qualityBox.Value = 60;

            form.startButton.PerformClick();
            // Initialized is delivered with BeginInvoke, so messages are pumped until the label
            // changes, giving up after 50 passes.
            for (int i = 0; i < 50 && form.statusLabel.Text == ""; i++)
            {
                Application.DoEvents();
            }
            Assert.Equal("Watching " + dir, form.statusLabel.Text);

            // Reload discards the in-memory values and rereads the store, so a fresh Model only
            // sees what Start actually saved.
            Settings.Default.Reload();
            Model next = new Model();
            Assert.Equal(dir, next.WatchPath);
            Assert.False(next.IncludeSubdirectories);
            Assert.Equal(800, next.ResizeWidth);
            Assert.Equal(60, next.Quality);
            form.Close();
        }
    }
}
