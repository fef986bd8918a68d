/*
 * The rules the jobs rest on: validation, interest days, day-count basis, leave-formatting, the
 * keyboard, the saved list, the hand-built PDF and the evaluation count. Related cases are grouped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace WelnoRio.Tests
{
    /// <summary>
    /// Each test begins from a fresh user folder, and most of them start from the Test Data sample,
    /// which totals $54,136.41.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CalculateRejectsEachBadInputAndKeepsTheLastResult()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                // Each row names a box, a bad text and the status message expected for it. Under
                // en-US "8,5" is not a valid rate, and principal and rate refuse negative numbers.
                string[,] cases =
                {
                    { "txtPrincipal", "abc", "Enter a valid principal balance." },
                    { "txtPrincipal", "-1", "Enter a valid principal balance." },
                    { "txtRate", "8,5", "Enter a valid annual interest rate." },
                    { "txtRate", "-1", "Enter a valid annual interest rate." },
                    { "txtAdjustment", "ten", "Enter a valid payoff adjustment amount." },
                };
                for (int i = 0; i < cases.GetLength(0); i++)
                {
                    // Test Data is reloaded on every pass so that only one input is bad, and the
                    // sample's total should survive the failed calculation.
                    App.Click(form, "Test Data");
                    App.SetText(form, cases[i, 0], cases[i, 1]);
                    App.Click(form, "Calculate Payoff");
                    Assert.Equal(cases[i, 2], App.Text(form, "lblStatus"));
                    Assert.Equal("$54,136.41", App.Text(form, "lblTotal"));
                }
                App.Click(form, "Test Data");
                // 31 August falls before the sample's 1 September start, so the date order check
                // fails and the previous total stays.
                App.Field<DateTimePicker>(form, "dtEnd").Value = new DateTime(2026, 8, 31);
                App.Click(form, "Calculate Payoff");
                Assert.Equal("Payoff through date must be on or after the start date.", App.Text(form, "lblStatus"));
                Assert.Equal("$54,136.41", App.Text(form, "lblTotal"));

                App.Click(form, "Test Data");
                // A blank adjustment counts as zero: 53,550 + 461.41 = $54,011.41, and the box is
                // rewritten to "0.00".
                App.SetText(form, "txtAdjustment", " ");
                App.Click(form, "Calculate Payoff");
                Assert.Equal("$54,011.41", App.Text(form, "lblTotal"));
                Assert.Equal("0.00", App.Text(form, "txtAdjustment"));
                // The adjustment, unlike principal and rate, accepts negatives: 54,011.41 − 11.41
                // = $54,000.00.
                App.SetText(form, "txtAdjustment", "-11.41");
                App.Click(form, "Calculate Payoff");
                Assert.Equal("$54,000.00", App.Text(form, "lblTotal"));
            }
        }

        [Fact]
        public void InterestDaysFollowTheIncludeBoxes()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                CheckBox start = App.Field<CheckBox>(form, "chkStart"), end = App.Field<CheckBox>(form, "chkEnd");
                // Over the sample's 1 Sep–8 Oct span, both boxes give 38 days, neither gives 36,
                // and end only gives 37, the same as the default of start only.
                bool[,] boxes = { { true, true }, { false, false }, { false, true } };
                string[] days = { "38", "36", "37" };
                for (int i = 0; i < days.Length; i++)
                {
                    start.Checked = boxes[i, 0]; end.Checked = boxes[i, 1];
                    App.Click(form, "Calculate Payoff");
                    Assert.Equal(days[i], App.Text(form, "lblDays"));
                }
                // With equal dates and neither day counted, the result is 0 days.
                App.Field<DateTimePicker>(form, "dtEnd").Value = new DateTime(2026, 9, 1);
                start.Checked = false; end.Checked = false;
                App.Click(form, "Calculate Payoff");
                Assert.Equal("0", App.Text(form, "lblDays"));
            }
        }

        [Fact]
        public void TheDayCountBasisSetsTheDivisorAndItsHelpLine()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                ComboBox basis = App.Field<ComboBox>(form, "cboBasis");
                // Items are visited so that the last one is Actual/365, the sample's own basis.
                // Characters from index 7 onward are the divisor, for example "360".
                string[] items = { "Actual/360", "Actual/366", "Actual/365" };
                // 53,550 × 0.085 = 4,551.75, and dividing by 360, 366 and 365 gives $12.64, $12.44
                // and $12.47.
                string[] daily = { "$12.64", "$12.44", "$12.47" };
                for (int i = 0; i < items.Length; i++)
                {
                    basis.SelectedItem = items[i];
                    App.Click(form, "Calculate Payoff");
                    string divisor = items[i].Substring(7);
                    Assert.Equal("Daily interest = Principal × Rate ÷ " + divisor + ".", App.Text(form, "lblBasisHelp"));
                    Assert.Contains("÷ " + divisor + " ×", App.Text(form, "lblVerification"));
                    Assert.Equal(daily[i], App.Text(form, "lblDaily"));
                }
            }
        }

        [Fact]
        public void LeavingAnInputNormalizesWhatParsesAndKeepsTheRest()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                // Invoking the protected OnLeave raises each box's Leave handling directly, with
                // no focus change needed.
                MethodInfo onLeave = typeof(Control).GetMethod("OnLeave", BindingFlags.Instance | BindingFlags.NonPublic);
                // Rows give the box, the text typed and the text expected after leaving. Only
                // texts that parse as valid are rewritten: a negative principal or rate is left as
                // typed, while a negative adjustment is formatted.
                string[,] cases =
                {
                    { "txtPrincipal", "$1234.5", "1,234.50" },
                    { "txtPrincipal", "-5", "-5" },
                    { "txtPrincipal", "abc", "abc" },
                    { "txtAdjustment", "-5", "-5.00" },
                    { "txtRate", "8.5", "8.500%" },
                    { "txtRate", "-1", "-1" },
                    { "txtRate", "8,5", "8,5" },
                    { "txtRate", "x%", "x%" },
                };
                for (int i = 0; i < cases.GetLength(0); i++)
                {
                    TextBox box = App.Field<TextBox>(form, cases[i, 0]);
                    box.Text = cases[i, 1];
                    onLeave.Invoke(box, new object[] { EventArgs.Empty });
                    Assert.Equal(cases[i, 2], box.Text);
                }
            }
        }

        [Fact]
        public void EnterCalculatesOutsideNotesAndCtrlKeysReachTheirJobs()
        {
            string data = App.NewUser();
            using (MainForm form = App.Start())
            {
                // Calls the form's private KeyDown handler with the given keys, as if the form had
                // received the keystroke.
                Action<Keys> press = keys => App.Call(form, "MainForm_KeyDown", form, new KeyEventArgs(keys));
                App.Click(form, "Test Data");
                App.SetText(form, "txtPrincipal", "1000");
                form.ActiveControl = App.Field<TextBox>(form, "txtNotes");
                // With the notes box active, Enter does not calculate, so the result still shows
                // the sample's $53,550.00 and not the typed 1000.
                press(Keys.Return);
                Assert.Equal("$53,550.00", App.Text(form, "lblPrincipal"));
                form.ActiveControl = App.Field<TextBox>(form, "txtRate");
                press(Keys.Return);
                Assert.Equal("$1,000.00", App.Text(form, "lblPrincipal"));
                Assert.Equal("Payoff calculated.", App.Text(form, "lblStatus"));

                // Ctrl+S saves and Ctrl+P opens the print dialog, which is cancelled. Ctrl+N then
                // clears the form back to "Ready."
                press(Keys.Control | Keys.S);
                Assert.True(File.Exists(Path.Combine(data, "saved-calculations.xml")));
                App.Answer("Print", dialog => App.Click(dialog, "Cancel"));
                press(Keys.Control | Keys.P);
                press(Keys.Control | Keys.N);
                Assert.Equal("Ready.", App.Text(form, "lblStatus"));
                Assert.Equal("", App.Text(form, "txtBorrower"));
            }
        }

        [Fact]
        public void TheSavedListKeepsTheNewestThirtyAndReadsABadFileAsEmpty()
        {
            string data = App.NewUser();
            string file = Path.Combine(data, "saved-calculations.xml");
            XmlSerializer xml = new XmlSerializer(typeof(List<SavedCalculation>));
            using (MainForm form = App.Start())
            {
                // An unreadable saved list is treated as empty, so the 31 saves that follow do not
                // fail.
                File.WriteAllText(file, "not a saved list");
                App.Click(form, "Test Data");
                for (int i = 1; i <= 31; i++)
                {
                    App.SetText(form, "txtBorrower", "Borrower " + i);
                    App.Click(form, "Save");
                }
            }
            using (FileStream s = File.OpenRead(file))
            {
                List<SavedCalculation> list = (List<SavedCalculation>)xml.Deserialize(s);
                // Only 30 entries are kept, newest first: Borrower 31 leads, and Borrower 1, the
                // oldest, has been dropped.
                Assert.Equal(30, list.Count);
                Assert.Equal("Borrower 31", list[0].Borrower);
                Assert.Equal("Borrower 2", list[29].Borrower);
            }
        }

        [Fact]
        public void PdfTextIsEscapedAndWrapped()
        {
            App.NewUser();
            using (MainForm form = App.Start())
            {
                // Backslash and parentheses are escaped, and tab, CR and LF each become a space,
                // so "\r\n" becomes two spaces. A non-ASCII character becomes '?'.
                Assert.Equal(@"a\\b \(c\)  d?", App.Call(form, "PdfEscape", "a\\b\t(c)\r\nd€"));
                string longWord = new string('x', 100);
                // Newlines join words with spaces. A word longer than the 88 width gets a line of
                // its own, unbroken, and 86 y's plus " z" fills exactly 88.
                List<string> lines = (List<string>)App.Call(form, "WrapPdfText", "one two\nthree " + longWord + " " + new string('y', 86) + " z", 88);
                Assert.Equal(new[] { "one two three", longWord, new string('y', 86) + " z" }, lines);
                // With 87 y's, " z" would make 89 characters, so z moves to the next line. Empty
                // text still yields one empty line.
                lines = (List<string>)App.Call(form, "WrapPdfText", new string('y', 87) + " z", 88);
                Assert.Equal(new[] { new string('y', 87), "z" }, lines);
                Assert.Equal(new[] { "" }, (List<string>)App.Call(form, "WrapPdfText", "", 88));
            }
        }

        [Fact]
        public void ThePdfCrossReferenceAndStreamLengthAreExact()
        {
            App.NewUser();
            string path = Path.Combine(Path.GetTempPath(), "payoff-tests", Guid.NewGuid().ToString("N") + ".pdf");
            using (MainForm form = App.Start())
            {
                App.Click(form, "Test Data");
                // The notes carry a non-ASCII letter, parentheses, a backslash and a 200-character
                // word, to exercise escaping and wrapping inside the stream whose length is
                // checked.
                App.SetText(form, "txtNotes", "Café (draft) \\ " + new string('n', 200));
                App.Call(form, "WritePayoffPdf", path);
            }
            string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(path));
            // The number after startxref must point at an xref table holding 7 entries, beginning
            // with the free entry for object 0.
            int xref = int.Parse(Regex.Match(pdf, @"startxref\n(\d+)\n%%EOF\n$").Groups[1].Value);
            Assert.StartsWith("xref\n0 7\n0000000000 65535 f \n", pdf.Substring(xref));
            // Each of objects 1 to 6 must begin at the offset recorded for it in the
            // cross-reference table.
            for (int i = 1; i <= 6; i++)
            {
                int offset = int.Parse(pdf.Substring(xref + 10 + 20 * i, 10));
                Assert.StartsWith(i + " 0 obj\n", pdf.Substring(offset));
            }
            Match stream = Regex.Match(pdf, @"/Length (\d+) >>\nstream\n(.*)\nendstream", RegexOptions.Singleline);
            // The declared /Length must equal the characters between "stream" and "endstream". The
            // bytes were decoded as ASCII, so characters and bytes match one for one.
            Assert.Equal(int.Parse(stream.Groups[1].Value), stream.Groups[2].Value.Length);
            // The é became '?' and the long word was pushed to its own line, so the note's first
            // line closes right after the escaped backslash.
            Assert.Contains(@"(Caf? \(draft\) \\)", pdf);
        }

        [Fact]
        public void EachLaunchCountsDownTheEvaluationUntilTheLimit()
        {
            string data = App.NewUser();
            // The count of remaining uses falls one per launch, with the singular "use" at 1.
            string[] banners = { "4 uses", "3 uses", "2 uses", "1 use", "0 uses" };
            for (int i = 0; i < banners.Length; i++)
            {
                using (MainForm form = App.Start())
                {
                    Assert.Equal("Evaluation Version — " + banners[i] + " remaining", App.Text(form, "lblTrial"));
                    Assert.Equal((i + 1).ToString(), File.ReadAllLines(Path.Combine(data, "license.txt"))[0]);
                    // Even at 0 uses remaining, the fifth launch still calculates; only the sixth
                    // launch blocks.
                    if (i == 4)
                    {
                        App.Click(form, "Test Data");
                        Assert.Equal("37", App.Text(form, "lblDays"));
                    }
                }
            }
        }
    }
}
