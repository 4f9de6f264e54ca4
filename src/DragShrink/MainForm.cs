/*
 * Builds the main window over a Model: a top-to-bottom panel of labelled inputs bound two-way to
 * the model's settings, a Start button driven by the model's initialize command, and a status
 * line. Model events arrive off the UI thread, so each handler moves its work onto the form with
 * BeginInvoke. As a result the found and finished counters are only changed on the UI thread.
 */
using System;
using System.Windows.Forms;

namespace PhotoCopyShrink
{
    public class MainForm : Form
    {
        private Model model;
        private int found;
        private int finished;

        internal TextBox watchPathBox = new TextBox();
        internal CheckBox subdirectoriesBox = new CheckBox();
        internal NumericUpDown widthBox = new NumericUpDown();
        internal NumericUpDown qualityBox = new NumericUpDown();
        internal Button startButton = new Button();
        internal Label statusLabel = new Label();

        #region constructors

        public MainForm(Model model)
        {
            this.model = model;

            Text = "DragShrink";
            watchPathBox.Width = 270;
            subdirectoriesBox.Text = "Include subfolders";
            subdirectoriesBox.AutoSize = true;
            // Width accepts 1 to 100000, while quality keeps NumericUpDown's default range of 0 to
            // 100.
            widthBox.Minimum = 1;
            widthBox.Maximum = 100000;
            startButton.Text = "Start";
            statusLabel.AutoSize = true;

            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.FlowDirection = FlowDirection.TopDown;
            panel.Dock = DockStyle.Fill;
            panel.Controls.Add(NewLabel("Watch folder:"));
            panel.Controls.Add(watchPathBox);
            panel.Controls.Add(subdirectoriesBox);
            panel.Controls.Add(NewLabel("Width:"));
            panel.Controls.Add(widthBox);
            panel.Controls.Add(NewLabel("Quality:"));
            panel.Controls.Add(qualityBox);
            panel.Controls.Add(startButton);
            panel.Controls.Add(statusLabel);
            Controls.Add(panel);

            // OnPropertyChanged pushes each edit into the model as it happens, so the model sees
            // every keystroke in the path box rather than only the value when focus leaves.
            watchPathBox.DataBindings.Add("Text", model, "WatchPath", false, DataSourceUpdateMode.OnPropertyChanged);
            subdirectoriesBox.DataBindings.Add("Checked", model, "IncludeSubdirectories", false, DataSourceUpdateMode.OnPropertyChanged);
            widthBox.DataBindings.Add("Value", model, "ResizeWidth", false, DataSourceUpdateMode.OnPropertyChanged);
            qualityBox.DataBindings.Add("Value", model, "Quality", false, DataSourceUpdateMode.OnPropertyChanged);

            // This is set once here because CanExecuteChanged only reports later changes; the
            // handler below keeps the button in step after that.
            startButton.Enabled = model.InitializeCommand.CanExecute(null);
            model.InitializeCommand.CanExecuteChanged += (s, e) => startButton.Enabled = model.InitializeCommand.CanExecute(null);
            startButton.Click += (s, e) => model.InitializeCommand.Execute(null);

            // the model raises these on its worker threads
            model.Initialized += (s, e) => BeginInvoke(new Action(() => { statusLabel.Text = "Watching " + model.WatchPath; }));
            model.PhotoFound += (s, e) => BeginInvoke(new Action(() => { found++; ShowCounts(); }));
            model.PhotoFinished += (s, e) => BeginInvoke(new Action(() => { finished++; ShowCounts(); }));
            // An error only replaces the status text; the counters keep their values and reappear
            // on the next found or finished photo.
            model.PhotoError += (s, e) => BeginInvoke(new Action(() => { statusLabel.Text = "Error: " + e.GetException().Message; }));
        }

        #endregion

        #region private stuff

        private static Label NewLabel(String text)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            return label;
        }

        private void ShowCounts()
        {
            statusLabel.Text = found + " found, " + finished + " shrunk";
        }

        #endregion
    }
}
