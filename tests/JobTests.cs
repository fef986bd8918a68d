/*
 * One short test for each job a user reaches from the main window, through the buttons' own
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace WelnoRio.Tests
{
    public class JobTests
    {
        static List<SavedCalculation> ReadSaved(string data)
        {
            // Reads the saved list straight from the user's data folder, where it is stored as a
            // serialized List<SavedCalculation>, so that tests check what reached disk and not
            // only what the window shows.
            using (FileStream s = File.OpenRead(Path.Combine(data, "saved-calculations.xml")))
                return (List<SavedCalculation>)new XmlSerializer(typeof(List<SavedCalculation>)).Deserialize(s);
        }

        /// <summary>
        /// Runs the real entry point through Application.Run, so the window has to be closed from
        /// inside its message loop for the test to continue.
        /// </summary>
        [Fact]
        public void StartShowsTheEvaluationBannerAndCountsTheLaunch()
        {
            string data = App.NewUser();
            string banner = null;
            // The callback is armed before Main is invoked because Run blocks until the window
            // closes. The timer matches the main window by its title, reads the trial banner and
            // closes the form, which makes Run return.
            App.Answer("Daily Interest & Payoff Calculator Pro", form => { banner = App.Text((MainForm)form, "lblTrial"); form.Close(); });
            typeof(MainForm).Assembly.GetType("WelnoRio.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

            // After the first launch the banner reads four uses remaining. The first line of
            // license.txt holds the launch count, the second holds "False", and the third holds a
            // six-digit user ID.
            Assert.Equal("Evaluation Version — 4 uses remaining", banner);
            string[] license = File.ReadAllLines(Path.Combine(data, "license.txt"));
            Assert.Equal("1", license[0]);
            Assert.Equal("False", license[1]);
            Assert.Matches("^[0-9]{6}$", license[2]);
        }

        /// <summary>
        /// Traces the arithmetic: 10,000 × 7.3% ÷ 365 gives $2.00 a day. With the default boxes
        /// (start counted, end not), 1 Jan to 11 Jan is 10 days, so interest is $20.00 and the
        /// total is 10,000 + 20 + 5 = $10,025.00.
        /// </summary>
        [Fact]
        public void CalculatePayoffShowsTheResultsAndNormalizesTheInputs()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                App.SetText(form, "txtPrincipal", "$10000");
                App.SetText(form, "txtRate", "7.3");
                App.Field<DateTimePicker>(form, "dtStart").Value = new DateTime(2026, 1, 1);
                App.Field<DateTimePicker>(form, "dtEnd").Value = new DateTime(2026, 1, 11);
                App.SetText(form, "txtAdjustment", "5");
                App.Click(form, "Calculate Payoff");

                Assert.Equal("Payoff calculated.", App.Text(form, "lblStatus"));
                Assert.Equal("$2.00", App.Text(form, "lblDaily"));
                Assert.Equal("10", App.Text(form, "lblDays"));
                Assert.Equal("10", App.Text(form, "txtDays"));
                Assert.Equal("$20.00", App.Text(form, "lblInterest"));
                Assert.Equal("$10,025.00", App.Text(form, "lblTotal"));
                Assert.Equal("10,000.00 × 7.300% ÷ 365 × 10 days = $20.00", App.Text(form, "lblVerification"));
                Assert.Equal("10,000.00", App.Text(form, "txtPrincipal"));
                Assert.Equal("7.300%", App.Text(form, "txtRate"));
                Assert.Equal("5.00", App.Text(form, "txtAdjustment"));
            }
        }

        /// <summary>
        /// The sample uses a principal of 53,550 at 8.5% over 37 days. 53,550 × 0.085 ÷ 365 =
        /// 12.4705, which shows as $12.47 a day. Times 37 that is $461.41, and with the sample's
        /// 125 adjustment the total is $54,136.41.
        /// </summary>
        [Fact]
        public void TestDataFillsTheSampleAndCalculates()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                Assert.Equal("Jordan Miller", App.Text(form, "txtBorrower"));
                Assert.Equal("37", App.Text(form, "lblDays"));
                Assert.Equal("$12.47", App.Text(form, "lblDaily"));
                Assert.Equal("$461.41", App.Text(form, "lblInterest"));
                Assert.Equal("$54,136.41", App.Text(form, "lblTotal"));
            }
        }

        [Fact]
        public void NewPutsEveryInputAndResultBackToItsDefault()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                App.Field<ComboBox>(form, "cboBasis").SelectedIndex = 2;
                App.Field<CheckBox>(form, "chkStart").Checked = false;
                App.Field<CheckBox>(form, "chkEnd").Checked = true;
                App.Click(form, "New");

                foreach (string box in new[] { "txtBorrower", "txtAccount", "txtPrincipal", "txtRate", "txtDays", "txtNotes" })
                    Assert.Equal("", App.Text(form, box));
                // The adjustment box is the only input that New fills with a value, "0.00",
                // instead of leaving it empty.
                Assert.Equal("0.00", App.Text(form, "txtAdjustment"));
                Assert.Equal(DateTime.Today, App.Field<DateTimePicker>(form, "dtStart").Value.Date);
                Assert.Equal(DateTime.Today, App.Field<DateTimePicker>(form, "dtEnd").Value.Date);
                Assert.Equal(0, App.Field<ComboBox>(form, "cboBasis").SelectedIndex);
                Assert.True(App.Field<CheckBox>(form, "chkStart").Checked);
                Assert.False(App.Field<CheckBox>(form, "chkEnd").Checked);
                foreach (string label in new[] { "lblDaily", "lblInterest", "lblPrincipal", "lblAdjustment", "lblTotal" })
                    Assert.Equal("$0.00", App.Text(form, label));
                Assert.Equal("0", App.Text(form, "lblDays"));
                Assert.Equal("Calculation details will appear here.", App.Text(form, "lblVerification"));
                Assert.Equal("Ready.", App.Text(form, "lblStatus"));
            }
        }

        /// <summary>
        /// Save calculates before writing. The "$1000" typed here appears as $1,000.00 in the
        /// results and is stored normalized as "1,000.00".
        /// </summary>
        [Fact]
        public void SaveCalculatesAndWritesTheSavedList()
        {
            string data = App.NewUser();
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                App.SetText(form, "txtPrincipal", "$1000");
                App.Click(form, "Save");

                Assert.Equal("Calculation saved.", App.Text(form, "lblStatus"));
                Assert.Equal("$1,000.00", App.Text(form, "lblPrincipal"));
                SavedCalculation saved = ReadSaved(data).Single();
                Assert.Equal("Jordan Miller", saved.Borrower);
                Assert.Equal("1,000.00", saved.Principal);
                // Dates are stored month-first as text: 09/01/2026 is 1 September and 10/08/2026
                // is 8 October, the 37-day sample span.
                Assert.Equal("8.500%", saved.Rate);
                Assert.Equal("09/01/2026", saved.StartDate);
                Assert.Equal("10/08/2026", saved.EndDate);
            }
        }

        [Fact]
        public void OpenSavedDeletesAnEntryAndOpensAnother()
        {
            string data = App.NewUser();
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                App.Click(form, "Save");
                App.SetText(form, "txtBorrower", "Second Borrower");
                // Two saves with different borrowers make the dialog list two entries. New then
                // clears the window, so that opening an entry visibly restores it.
                App.Click(form, "Save");
                App.Click(form, "New");

                int listed = 0, afterDelete = 0;
                // Armed before the click because Open Saved shows its dialog modally. The callback
                // deletes index 0 and then opens the new index 0.
                App.Answer("Saved Calculations", dialog =>
                {
                    ListBox box = App.Find<ListBox>(dialog, b => true);
                    listed = box.Items.Count;
                    box.SelectedIndex = 0; App.Click(dialog, "Delete");
                    afterDelete = box.Items.Count;
                    box.SelectedIndex = 0; App.Click(dialog, "Open");
                });
                App.Click(form, "Open Saved");

                Assert.Equal(2, listed);
                Assert.Equal(1, afterDelete);
                // The remaining entry is the first save, so deleting index 0 removed "Second
                // Borrower", the newest. The list shows the newest entry first.
                Assert.Equal("Jordan Miller", ReadSaved(data).Single().Borrower);
                Assert.Equal("Jordan Miller", App.Text(form, "txtBorrower"));
                // The restored total matches the sample's $54,136.41, so opening an entry
                // recalculates as well as filling the inputs.
                Assert.Equal("$54,136.41", App.Text(form, "lblTotal"));
                Assert.Equal("Saved calculation opened.", App.Text(form, "lblStatus"));

                // A day-first culture saves and reopens the same month-first dates.
                CultureInfo.CurrentCulture = new CultureInfo("en-GB");
                App.Click(form, "Save"); App.Click(form, "New");
                App.Answer("Saved Calculations", dialog => { App.Find<ListBox>(dialog, b => true).SelectedIndex = 0; App.Click(dialog, "Open"); });
                App.Click(form, "Open Saved");
                // Under en-GB the stored start date is still "09/01/2026". Reopening it gives 37
                // days, which shows the date was read month-first and not as 9 January.
                Assert.Equal("09/01/2026", ReadSaved(data).First().StartDate);
                Assert.Equal("37", App.Text(form, "lblDays"));
            }
        }

        [Fact]
        public void PrintSendsTheWorksheetToThePrinter()
        {
            App.NewUser();
            // The print is expected to land as a new file in $HOME/PDF. The count taken before the
            // job is compared with the count afterwards.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            int before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                // The print dialog is modal, so its OK is queued before Print is clicked.
                App.Answer("Print", dialog => App.Click(dialog, "OK"));
                App.Click(form, "Print");

                Assert.Equal("Worksheet sent to printer.", App.Text(form, "lblStatus"));
            }
            // Waits up to 300 × 100 ms, 30 seconds, for the file count to change, because the
            // printed file can show up after the click has already returned.
            for (int i = 0; i < 300 && (!Directory.Exists(folder) || Directory.GetFiles(folder).Length == before); i++) Thread.Sleep(100);
            Assert.Equal(before + 1, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public void PrintPreviewShowsTheWorksheetPage()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                int pages = -1, inked = 0;
                App.Answer("Print Preview - Daily Interest & Payoff Worksheet", dialog =>
                {
                    // Reaches Mono's private page_infos array on the preview control to learn how
                    // many pages were rendered.
                    Array infos = App.Field<Array>(((PrintPreviewDialog)dialog).PrintPreviewControl, "page_infos");
                    pages = infos == null ? 0 : infos.Length;
                    Bitmap page = (Bitmap)((PreviewPageInfo)infos.GetValue(0)).Image;
                    // Samples every third pixel and counts those with brightness below 0.5 as ink,
                    // so a blank rendered page would fail the test.
                    for (int x = 0; x < page.Width; x += 3)
                        for (int y = 0; y < page.Height; y += 3)
                            if (page.GetPixel(x, y).GetBrightness() < 0.5f) inked++;
                    // Closing the preview returns control to the Print Preview handler, which then
                    // sets the "closed" status.
                    dialog.Close();
                });
                App.Click(form, "Print Preview");

                Assert.Equal(1, pages);
                Assert.True(inked > 0);
                Assert.Equal("Print preview closed.", App.Text(form, "lblStatus"));
            }
        }

        [Fact]
        public void SaveAsPdfWritesTheWorksheet()
        {
            App.NewUser();
            string path = Path.Combine(Path.GetTempPath(), "payoff-tests", Guid.NewGuid().ToString("N") + ".pdf");
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                App.Answer("Save Payoff Worksheet As PDF", dialog =>
                {
                    // The file-name entry in the save dialog is found as its editable (DropDown)
                    // combo box, and the full path is typed there.
                    App.Find<ComboBox>(dialog, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                    App.Click(dialog, "Save");
                });
                App.Click(form, "Save As PDF");

                Assert.Equal("PDF saved: " + Path.GetFileName(path), App.Text(form, "lblStatus"));
            }
            string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(path));
            // The file must have a PDF 1.4 header and end with "%%EOF" and a newline. It must
            // declare one page and carry the borrower and total as literal strings.
            Assert.StartsWith("%PDF-1.4\n", pdf);
            Assert.EndsWith("%%EOF\n", pdf);
            Assert.Contains("/Count 1", pdf);
            Assert.Contains("(Jordan Miller)", pdf);
            Assert.Contains("($54,136.41)", pdf);
        }

        [Fact]
        public void CopyResultsPutsTheSummaryOnTheClipboard()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                App.Click(form, "Copy Results");
                Assert.Contains("Total Payoff: $54,136.41", Clipboard.GetText());
                Assert.Equal("Results copied.", App.Text(form, "lblStatus"));

                // A sentinel is put on the clipboard so the test can show that a failed Copy
                // leaves it untouched.
                Clipboard.SetText("before");
                App.Click(form, "New");
                App.SetText(form, "txtPrincipal", "abc");
                App.Click(form, "Copy Results");
                Assert.Equal("before", Clipboard.GetText());
                // Copy validates first. An unparsable principal gives the calculation's own error
                // message, and nothing is copied.
                Assert.Equal("Enter a valid principal balance.", App.Text(form, "lblStatus"));
            }
        }

        [Fact]
        public void RegisterShowsTheUserIdAndRefusesAWrongPasscode()
        {
            string data = App.NewUser();
            using (MainForm form = App.Start())
            {
                string shownId = null, copied = null, refusal = null;
                bool buy = false;
                App.Answer("Register Software", dialog =>
                {
                    // In the register dialog the read-only box shows the user ID and the editable
                    // box takes the passcode.
                    shownId = App.Find<TextBox>(dialog, t => t.ReadOnly).Text;
                    buy = App.Find<Button>(dialog, b => b.Text == "Buy Software - $25") != null;
                    // Copy User ID opens a message box titled "Register". Its OK is armed before
                    // the click, so the nested modal loop ends.
                    App.Answer("Register", box => App.Click(box, "OK"));
                    App.Click(dialog, "Copy User ID");
                    copied = Clipboard.GetText();
                    App.Find<TextBox>(dialog, t => !t.ReadOnly).Text = "WRONG-PASSCODE";
                    // A wrong passcode raises a second "Register" box. Its drawn text is read
                    // through MessageText before it is dismissed.
                    App.Answer("Register", box => { refusal = App.MessageText(box); App.Click(box, "OK"); });
                    App.Click(dialog, "Register");
                    App.Click(dialog, "Close");
                });
                App.Click(form, "Register Software");

                string userId = File.ReadAllLines(Path.Combine(data, "license.txt"))[2];
                Assert.Equal(userId, shownId);
                Assert.Equal(userId, copied);
                Assert.True(buy);
                Assert.Equal("Passcode not recognized.", refusal);
                // The refused passcode leaves the trial banner as it was.
                Assert.Equal("Evaluation Version — 4 uses remaining", App.Text(form, "lblTrial"));
            }
        }

        [Fact]
        public void TheSixthLaunchEndsTheEvaluationAndBlocksEveryAction()
        {
            string data = App.NewUser();
            // Five launches use up the allowance. The sixth shows the register dialog during
            // Start, so its answer is armed beforehand.
            for (int i = 0; i < 5; i++) App.Start().Dispose();
            string title = null;
            App.Answer("Register Software", dialog => { title = App.Find<Label>(dialog, l => true).Text; dialog.Close(); });
            using (MainForm form = App.Start())
            {
                Assert.Equal("Evaluation Complete", title);
                Assert.Equal("Evaluation complete — Register Software to continue.", App.Text(form, "lblTrial"));

                // Once the evaluation is over, Test Data opens the register dialog instead of
                // filling the form. The borrower box stays empty and the status names the block.
                App.Answer("Register Software", dialog => dialog.Close());
                App.Click(form, "Test Data");
                Assert.Equal("Evaluation complete. Register Software to continue.", App.Text(form, "lblStatus"));
                Assert.Equal("", App.Text(form, "txtBorrower"));
            }
            // The blocked sixth launch is still counted in license.txt.
            Assert.Equal("6", File.ReadAllLines(Path.Combine(data, "license.txt"))[0]);
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                string text = null;
                App.Answer("About", box => { text = App.MessageText(box); App.Click(box, "OK"); });
                App.Click(form, "About");
                // The About text uses CRLF line breaks, so the version line is matched with
                // "\r\n".
                Assert.Contains("Version: 1.0.0\r\n", text);
            }
        }
    }
}
