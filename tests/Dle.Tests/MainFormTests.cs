/*
 * Drives the main window the way a user would, by clicking buttons and menu items and setting
 * controls, and checks the tree, the power label and the dialogs it opens. Private controls are
 * reached through reflection by field name, so renaming a field breaks these tests at run time
 * rather than at compile time. Modal dialogs block the calling code, so Answer starts a Windows
 * Forms timer before opening one; its ticks still fire inside the dialog's message loop, where the
 * test can find the dialog and click it. Each test builds and disposes its own form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Dle;
using Xunit;

// Windows Forms wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dle.Tests
{
    public class MainFormTests
    {
        /// <summary>Reads one of MainForm's private fields by its name.</summary>
        private static T Field<T>(MainForm form, string name) =>
            (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(form);

        /// <summary>
        /// Walks the control tree depth first, yielding each child before its own descendants; the
        /// parent itself is not included.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// First throws if no button anywhere under the parent has exactly this text, so a
        /// relabelled button fails the test at once.
        /// </summary>
        private static Button ButtonOf(Control parent, string text) => All(parent).OfType<Button>().First(b => b.Text == text);

        /// <summary>
        /// Both indices count every drop-down entry, separators included, so inserting a menu item
        /// shifts the indices used by the tests below.
        /// </summary>
        private static void Menu(MainForm form, int menu, int item) =>
            ((ToolStripMenuItem)form.MainMenuStrip.Items[menu]).DropDownItems[item].PerformClick();

        /// <summary>
        /// Runs <paramref name="open"/> and hands the window titled <paramref name="title"/> that it
        /// shows to <paramref name="answer"/>; a window that doesn't come within 10 s is given up.
        /// </summary>
        private static void Answer(Action open, string title, Action<Form> answer)
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps running inside the modal
            // loop that open starts.
            using var timer = new System.Windows.Forms.Timer { Interval = 100 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                // Matches the exact visible title, so a dialog whose title changes is never found
                // and the timeout path runs instead.
                Form? dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == title);
                if (dialog is not null) { timer.Stop(); answer(dialog); }
                else if (++ticks > 100) { timer.Stop(); Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close()); }
            };
            // The timer must start before open, because open does not return until the dialog is
            // closed.
            timer.Start();
            open();
        }

        [Fact]
        public void StartShowsTheNewDefaultProject()
        {
            using var form = new MainForm();
            // Node 0 of the tree is the project root and its children are the floors.
            TreeNode root = Field<TreeView>(form, "baumWE").Nodes[0];
            Assert.Equal("Projekt: Neues Projekt", root.Text);
            Assert.Equal(new[] { "EG", "1. OG", "2. OG" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // 63.0 kW is the three default showers at 21 kW each.
            Assert.Equal("63.0 kW", Field<Label>(form, "lblInstalliert").Text);
        }

        [Fact]
        public void UnitCountAndRoomTypeRecalculateAndWarn()
        {
            using var form = new MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "baumWE");
            tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[0];
            // Raising the first floor's unit to 4 copies adds three more 21 kW showers: 63 + 3 ×
            // 21 = 126 kW.
            Field<NumericUpDown>(form, "nudWeAnzahl").Value = 4;
            Assert.Equal("126.0 kW", Field<Label>(form, "lblInstalliert").Text);

            // A 40 A fuse carries about 27.7 kW: 21 + 3.7 kW stay below it, 21 + 11 kW do not.
            ButtonOf(form, "+ Raum").PerformClick();
            TreeNode unitNode = tree.Nodes[0].Nodes[0].Nodes[0];
            // The new room is node 1 of the unit, after the default shower, and it takes the type
            // chosen in the combo box.
            Field<ComboBox>(form, "cbxRaumTyp").SelectedItem = "Handwaschbecken";
            Assert.Equal("WE 1  (4×)", unitNode.Text);
            Field<ComboBox>(form, "cbxRaumTyp").SelectedItem = "Küchenzeile";
            // The warning sign goes in front of the unit name once the unit's load passes its
            // fuse.
            Assert.Equal("⚠  WE 1  (4×)", unitNode.Text);
            Assert.Equal("Küchenzeile – 1× E-DLH 11 kW", unitNode.Nodes[1].Text);
        }

        [Fact]
        public void TreeButtonsAskWhatToSelectAndBeforeDeleting()
        {
            using var form = new MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "baumWE");
            tree.SelectedNode = tree.Nodes[0];
            bool hint = false;
            // With the project root selected, "+ WE" shows a message titled "+ WE" instead of
            // adding a unit, so the floor count stays at 3.
            Answer(() => ButtonOf(form, "+ WE").PerformClick(), "+ WE", box => { hint = true; box.Close(); });
            Assert.True(hint);
            Assert.Equal(3, tree.Nodes[0].Nodes.Count);

            tree.SelectedNode = tree.Nodes[0].Nodes[1];
            // Deleting asks first; answering Yes removes the selected floor, here "1. OG".
            Answer(() => ButtonOf(form, "Löschen").PerformClick(), "Bestätigen", box => ButtonOf(box, "Yes").PerformClick());
            Assert.Equal(new[] { "EG", "2. OG" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void StrandsFollowTheControllerCountAndNewStartsOver()
        {
            using var form = new MainForm();
            form.Show();
            TreeView tree = Field<TreeView>(form, "baumWE");
            Field<TextBox>(form, "projektNameBox").Text = "Haus A";
            // The root node follows the name box as it is typed.
            Assert.Equal("Projekt: Haus A", tree.Nodes[0].Text);

            // 31 showers need a second controller, so the strand count may not stay at 1.
            tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[0];
            // 29 units here plus one unit on each of the other two floors give 31 showers.
            Field<NumericUpDown>(form, "nudWeAnzahl").Value = 29;
            Assert.Equal(2, Field<Project>(form, "projekt").Version);
            // The strand box is raised to 2 without the user touching it.
            Assert.Equal(2m, Field<NumericUpDown>(form, "strangeBox").Value);

            // "New" with unsaved changes asks first; after Yes the project and the strand count go
            // back to their defaults.
            Answer(() => Menu(form, 0, 0), "Ungespeicherte Änderungen", box => ButtonOf(box, "Yes").PerformClick());
            Assert.Equal("Projekt: Neues Projekt", tree.Nodes[0].Text);
            Assert.Equal(1m, Field<NumericUpDown>(form, "strangeBox").Value);
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksAndCancelKeepsTheWindow()
        {
            using var form = new MainForm();
            form.Show();
            Field<TextBox>(form, "projektNameBox").Text = "Haus A";
            // Cancel in the unsaved-changes prompt stops the close, so the window stays visible;
            // Yes then lets it close.
            Answer(form.Close, "Ungespeicherte Änderungen", box => ButtonOf(box, "Cancel").PerformClick());
            Assert.True(form.Visible);
            Answer(form.Close, "Ungespeicherte Änderungen", box => ButtonOf(box, "Yes").PerformClick());
            Assert.False(form.Visible);
        }

        [Fact]
        public void HelpMenuShowsTheExplanationAndTheAboutBox()
        {
            using var form = new MainForm();
            form.Show();
            string? help = null;
            // Single throws unless the help window holds exactly one RichTextBox.
            Answer(() => Menu(form, 1, 0), "Hilfe – Erläuterungen zum Gleichzeitigkeitsfaktor", window => { help = All(window).OfType<RichTextBox>().Single().Text; window.Close(); });
            Assert.StartsWith("Erläuterung zum Gleichzeitigkeitsfaktor", help);
            bool about = false;
            Answer(() => Menu(form, 1, 2), "Über", box => { about = true; box.Close(); });
            Assert.True(about);
        }

        [Fact]
        public void PrintPreviewButtonPrintsThePage()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            DateTime start = DateTime.Now.AddSeconds(-1);
            // A print counts as done once a file in the user's PDF folder has been written since
            // start, which is set one second early so a file stamped in the same second still
            // counts.
            Func<bool> printed = () => Directory.Exists(folder) && Directory.GetFiles(folder).Any(f => File.GetLastWriteTime(f) >= start);
            using var form = new MainForm();
            form.Show();
            Answer(() => Menu(form, 0, 6), "Druckvorschau – Durchlauferhitzer (DLE) Gleichzeitigkeit", preview =>
            {
                // The Answer calls nest: while the modal preview is open, its print button opens
                // the print dialog, which a second timer confirms.
                Answer(() => ButtonOf(preview, "Drucken …").PerformClick(), "Print", dialog => ButtonOf(dialog, "OK").PerformClick());
                preview.Close();
            });
            // Polls for up to 300 × 100 ms = 30 s, since the file may appear after the preview has
            // closed.
            for (int i = 0; i < 300 && !printed(); i++) Thread.Sleep(100);
            Assert.True(printed());
        }

        [Fact]
        public void ReportTooLongForOnePageGoesOnToTheNext()
        {
            using var form = new MainForm();
            form.Show();
            List<Floor> floors = Field<Project>(form, "projekt").Floors;
            // Adds the same floor object 20 more times, giving 21 floors, enough text to overflow
            // one page.
            for (int i = 0; i < 20; i++) floors.Add(floors[0]);
            int pages = 0;
            Answer(() => Menu(form, 0, 6), "Druckvorschau – Durchlauferhitzer (DLE) Gleichzeitigkeit", preview =>
            {
                // A PreviewPrintController renders the pages into memory instead of sending them
                // to a printer, so the page count can be read afterwards.
                var controller = new System.Drawing.Printing.PreviewPrintController();
                var document = All(preview).OfType<PrintPreviewControl>().Single().Document;
                document.PrintController = controller;
                document.Print();
                pages = controller.GetPreviewPageInfo().Length;
                preview.Close();
            });
            Assert.Equal(2, pages);
        }
    }
}
