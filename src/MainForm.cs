/*
 * Collects loan inputs in a Windows Forms window, computes per-diem interest, accrued interest and
 * total payoff, and presents the results on screen, on paper, in a print preview and as a
 * hand-built one-page PDF. Calculate is the only writer of the last* snapshot fields, and every
 * output path reads that snapshot. Each output action calls EnsureActive and then Calculate first,
 * so it always renders freshly validated numbers. Saved calculations are kept as an XML list in a
 * per-user folder. Evaluation state lives in a three-line text file: the constructor counts each
 * unregistered launch there, and EnsureActive blocks actions once the count passes the limit until
 * a passcode is accepted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace WelnoRio
{
    /// <summary>
    /// Main and only window. Controls are positioned with absolute coordinates, so moving one often
    /// means moving its neighbours too.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Input controls are created as field initializers rather than inside BuildUi, so
        /// Calculate, CurrentSaved, ApplySaved and the renderers can read and write them directly.
        /// </summary>
        TextBox txtBorrower = new TextBox(), txtAccount = new TextBox(), txtPrincipal = new TextBox(), txtRate = new TextBox();
        DateTimePicker dtStart = new DateTimePicker(), dtEnd = new DateTimePicker();
        TextBox txtDays = new TextBox(), txtAdjustment = new TextBox(), txtNotes = new TextBox();
        ComboBox cboBasis = new ComboBox();
        CheckBox chkStart = new CheckBox(), chkEnd = new CheckBox();
        Label lblDaily = new Label(), lblDays = new Label(), lblInterest = new Label(), lblPrincipal = new Label(), lblAdjustment = new Label(), lblTotal = new Label(), lblBasisHelp = new Label(), lblStatus = new Label(), lblTrial = new Label(), lblVerification = new Label();

        /// <summary>
        /// Snapshot of the last successful calculation. Calculate writes all of these together only
        /// after every input has validated, so a failed attempt leaves the previous snapshot in
        /// place.
        /// </summary>
        decimal lastPrincipal, lastRate, lastDaily, lastInterest, lastAdjustment, lastTotal;
        int lastDays;
        DateTime lastStart, lastEnd;
        string lastBasis = "Actual/365";
        /// <summary>
        /// Set true by Calculate and false by NewCalculation; ResultText checks it to decide
        /// whether it must recalculate before building text.
        /// </summary>
        bool hasResult;

        /// <summary>
        /// Launches are counted from 1, so with a limit of 5 the sixth unregistered launch is the
        /// first one that is blocked.
        /// </summary>
        const int MaxTrialLaunches = 5;
        /// <summary>
        /// Compared trimmed and case-insensitively against the text typed into the register dialog.
        /// </summary>
        const string TestPasscode = "POI-DAILY-25";
        /// <summary>
        /// Paths are filled in by the constructor. userId holds a six-digit number produced by
        /// GenerateUserId and persisted as the third line of the license file.
        /// </summary>
        string dataFolder, licenseFile, savedFile, userId = "";
        bool registered;
        int launchCount;

        public MainForm()
        {
            // Per-user roaming application data folder. CreateDirectory does nothing if the folder
            // already exists, and the folder must exist before SaveTrialState or WriteSaved tries
            // to write into it.
            dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WelnoRio", "DailyInterestPayoffCalculatorPro");
            licenseFile = Path.Combine(dataFolder, "license.txt");
            savedFile = Path.Combine(dataFolder, "saved-calculations.xml");
            Directory.CreateDirectory(dataFolder);

            Text = "Daily Interest & Payoff Calculator Pro";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1100, 810);
            MinimumSize = new Size(1040, 770);
            BackColor = Color.FromArgb(247, 251, 255);
            Font = new Font("Segoe UI", 10F);
            KeyPreview = true;
            // KeyPreview lets the form see keystrokes before the focused control does, which the
            // Ctrl shortcuts and Enter-to-calculate in MainForm_KeyDown rely on.
            KeyDown += MainForm_KeyDown;
            // If the executable's icon cannot be extracted, the failure is ignored and the default
            // form icon stays.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            // Order matters here. BuildUi must create lblTrial before RecordLaunch updates the
            // banner. NewCalculation(false) skips the trial check, so the form resets even when
            // the evaluation has ended.
            BuildUi();
            ConfigureTabOrder();
            LoadTrialState();
            RecordLaunch();
            NewCalculation(false);
            // The blocking dialog waits for Shown so it opens over a visible window; e.g. on the
            // sixth unregistered launch launchCount is 6, which is greater than 5, and the
            // register dialog appears at once.
            Shown += delegate { if (!registered && launchCount > MaxTrialLaunches) ShowRegister(); };
        }

        /// <summary>
        /// Builds the whole layout in code. Sizes and positions assume the 1100x810 client area set
        /// in the constructor.
        /// </summary>
        void BuildUi()
        {
            Color navy = Color.FromArgb(16, 43, 83), blue = Color.FromArgb(36, 103, 213), pale = Color.FromArgb(242, 248, 255);
            Color readOnlyBlue = Color.FromArgb(248, 252, 255), body = Color.FromArgb(52, 79, 112);

            Panel header = new Panel();
            header.Dock = DockStyle.Top;
            header.Height = 60;
            header.BackColor = Color.White;
            // Header gets the highest container TabIndex, so tabbing starts in the loan group (0),
            // moves to the results group (1) and reaches the header buttons last.
            header.TabIndex = 2;
            Controls.Add(header);

            Label logo = new Label();
            logo.Text = "$   WelnoRio.com";
            logo.Font = new Font("Segoe UI", 15, FontStyle.Bold);
            logo.ForeColor = navy;
            logo.AutoSize = true;
            logo.Location = new Point(24, 17);
            header.Controls.Add(logo);

            Button btnRegister = MakeButton("Register Software", 805, 12, 150, 36, false);
            btnRegister.Click += delegate { ShowRegister(); };
            btnRegister.TabIndex = 0;
            header.Controls.Add(btnRegister);

            Button btnAbout = MakeButton("About", 965, 12, 92, 36, false);
            btnAbout.Click += delegate {
                // Shows the executing assembly's version as Major.Minor.Build and drops the
                // revision.
                Version vinfo = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                MessageBox.Show(this,
                    "Daily Interest & Payoff Calculator Pro" + "\r\n\r\n" +
                    "Version: " + vinfo.Major + "." + vinfo.Minor + "." + vinfo.Build + "\r\n" +
                    "Company: WelnoRio.com" + "\r\n" +
                    "Website / Support: https://www.welnorio.com/" + "\r\n\r\n" +
                    "One-time purchase — no subscription." + "\r\n\r\n" +
                    "Copyright © 2026 WelnoRio.com",
                    "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            btnAbout.TabIndex = 1;
            header.Controls.Add(btnAbout);

            Button btnCopy = MakeButton("Copy Results", 645, 12, 150, 36, false);
            btnCopy.Click += delegate { CopyResults(); };
            btnCopy.TabIndex = 2;
            header.Controls.Add(btnCopy);

            Label title = new Label();
            title.Text = "Daily Interest & Payoff Calculator Pro";
            title.Font = new Font("Segoe UI", 21, FontStyle.Bold);
            title.ForeColor = navy;
            title.AutoSize = true;
            title.Location = new Point(30, 78);
            Controls.Add(title);

            Label subtitle = new Label();
            subtitle.Text = "Calculate daily interest, accrued interest, and payoff amounts. Save, preview, print, or create a PDF payoff worksheet.";
            subtitle.Font = new Font("Segoe UI", 10.5F);
            subtitle.ForeColor = body;
            subtitle.AutoSize = true;
            subtitle.Location = new Point(33, 120);
            Controls.Add(subtitle);

            lblTrial.AutoSize = false;
            lblTrial.Location = new Point(30, 151);
            lblTrial.Size = new Size(1040, 34);
            lblTrial.BorderStyle = BorderStyle.FixedSingle;
            lblTrial.TextAlign = ContentAlignment.MiddleLeft;
            lblTrial.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            lblTrial.Padding = new Padding(10, 0, 0, 0);
            Controls.Add(lblTrial);

            Panel hero = new Panel();
            hero.Location = new Point(30, 198);
            hero.Size = new Size(1040, 118);
            hero.BackColor = pale;
            hero.BorderStyle = BorderStyle.FixedSingle;
            hero.TabStop = false;
            Controls.Add(hero);

            Label heroTitle = new Label();
            heroTitle.Text = "Fast, Accurate Payoff Calculations";
            heroTitle.Font = new Font("Segoe UI", 14, FontStyle.Bold);
            heroTitle.ForeColor = navy;
            heroTitle.AutoSize = true;
            heroTitle.Location = new Point(20, 18);
            hero.Controls.Add(heroTitle);

            Label heroText = new Label();
            heroText.Text = "Enter the balance, rate, and dates. The program calculates the exact per diem and payoff, then creates a professional one-page worksheet.";
            heroText.Font = new Font("Segoe UI", 10F);
            heroText.ForeColor = body;
            heroText.Location = new Point(20, 51);
            heroText.Size = new Size(485, 50);
            hero.Controls.Add(heroText);

            // Three step cards at x = 545, 705 and 865; each card is 145 wide, which leaves a
            // 15-pixel gap between cards.
            AddHeroStep(hero, "1", "BALANCE + RATE", "Enter loan details", 545, Color.FromArgb(70, 137, 224));
            AddHeroStep(hero, "2", "$ / DAY", "See the per diem", 705, Color.FromArgb(73, 161, 146));
            AddHeroStep(hero, "3", "PAYOFF TOTAL", "Print or save PDF", 865, Color.FromArgb(70, 137, 224));

            GroupBox grpLoan = new GroupBox();
            grpLoan.Text = "Loan & Payoff Information";
            grpLoan.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            grpLoan.Location = new Point(30, 330);
            grpLoan.Size = new Size(655, 440);
            grpLoan.BackColor = Color.White;
            grpLoan.TabIndex = 0;
            Controls.Add(grpLoan);

            AddLabel(grpLoan, "Borrower / Customer Name", 18, 31);
            PlaceText(txtBorrower, grpLoan, 18, 54, 295);
            AddLabel(grpLoan, "Account / Loan Number", 330, 31);
            PlaceText(txtAccount, grpLoan, 330, 54, 300);

            AddLabel(grpLoan, "Principal / Payoff Balance", 18, 99);
            PlaceText(txtPrincipal, grpLoan, 18, 122, 295);
            AddLabel(grpLoan, "Annual Interest Rate (%)", 330, 99);
            PlaceText(txtRate, grpLoan, 330, 122, 300);

            AddLabel(grpLoan, "Start Date", 18, 167);
            PlaceDate(dtStart, grpLoan, 18, 190, 145);
            AddLabel(grpLoan, "Payoff Through Date", 177, 167);
            PlaceDate(dtEnd, grpLoan, 177, 190, 145);
            AddLabel(grpLoan, "Day-Count Method", 338, 167);
            cboBasis.Location = new Point(338, 190);
            cboBasis.Size = new Size(292, 28);
            cboBasis.DropDownStyle = ComboBoxStyle.DropDownList;
            cboBasis.Font = new Font("Segoe UI", 10F);
            // These exact strings are compared literally in UpdateBasisHelp, Calculate,
            // WritePayoffPdf and PrintPage. Any item text other than the 360 and 366 entries falls
            // through to a denominator of 365.
            cboBasis.Items.AddRange(new object[] { "Actual/365", "Actual/360", "Actual/366" });
            cboBasis.SelectedIndex = 0;
            cboBasis.SelectedIndexChanged += delegate { UpdateBasisHelp(); };
            grpLoan.Controls.Add(cboBasis);
            lblBasisHelp.Location = new Point(338, 220);
            lblBasisHelp.Size = new Size(292, 22);
            lblBasisHelp.ForeColor = Color.FromArgb(73, 104, 138);
            lblBasisHelp.Font = new Font("Segoe UI", 8.5F);
            grpLoan.Controls.Add(lblBasisHelp);
            // Called once here so the help line already has text before the user changes the
            // selection.
            UpdateBasisHelp();

            chkStart.Text = "Include start date";
            chkStart.Checked = true;
            chkStart.Location = new Point(18, 246);
            chkStart.AutoSize = true;
            chkStart.Font = new Font("Segoe UI", 9.5F);
            grpLoan.Controls.Add(chkStart);
            chkEnd.Text = "Include payoff through date";
            chkEnd.Location = new Point(175, 246);
            chkEnd.AutoSize = true;
            chkEnd.Font = new Font("Segoe UI", 9.5F);
            grpLoan.Controls.Add(chkEnd);

            AddLabel(grpLoan, "Interest Days", 430, 244);
            PlaceText(txtDays, grpLoan, 430, 267, 200);
            // Read-only display of the day count. Calculate fills it and NewCalculation clears it;
            // it is never parsed back.
            txtDays.ReadOnly = true;
            txtDays.BackColor = readOnlyBlue;

            AddLabel(grpLoan, "Payoff Adjustment", 18, 293);
            PlaceText(txtAdjustment, grpLoan, 18, 316, 295);
            Label adjHelp = new Label();
            adjHelp.Text = "Positive adds to payoff; negative reduces payoff.";
            adjHelp.Location = new Point(18, 346);
            adjHelp.Size = new Size(300, 20);
            adjHelp.ForeColor = Color.FromArgb(73, 104, 138);
            adjHelp.Font = new Font("Segoe UI", 8.5F);
            grpLoan.Controls.Add(adjHelp);

            AddLabel(grpLoan, "Notes", 330, 293);
            txtNotes.Location = new Point(330, 316);
            txtNotes.Size = new Size(300, 52);
            txtNotes.Multiline = true;
            txtNotes.Font = new Font("Segoe UI", 10F);
            grpLoan.Controls.Add(txtNotes);

            // Button TabIndex values 11 to 15 continue after the 0 to 10 that ConfigureTabOrder
            // gives the inputs in the same group box.
            Button btnCalculate = MakeButton("Calculate Payoff", 18, 394, 155, 34, true);
            btnCalculate.Click += delegate { Calculate(true); };
            btnCalculate.TabIndex = 11;
            grpLoan.Controls.Add(btnCalculate);
            Button btnTest = MakeButton("Test Data", 181, 394, 102, 34, false);
            btnTest.Click += delegate { FillTestData(); };
            btnTest.TabIndex = 12;
            grpLoan.Controls.Add(btnTest);
            Button btnNew = MakeButton("New", 291, 394, 75, 34, false);
            btnNew.Click += delegate { NewCalculation(true); };
            btnNew.TabIndex = 13;
            grpLoan.Controls.Add(btnNew);
            Button btnSave = MakeButton("Save", 374, 394, 75, 34, false);
            btnSave.Click += delegate { SaveCalculation(); };
            btnSave.TabIndex = 14;
            grpLoan.Controls.Add(btnSave);
            Button btnOpen = MakeButton("Open Saved", 457, 394, 125, 34, false);
            btnOpen.Click += delegate { ShowSaved(); };
            btnOpen.TabIndex = 15;
            grpLoan.Controls.Add(btnOpen);

            GroupBox grpResult = new GroupBox();
            grpResult.Text = "Payoff Results";
            grpResult.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            grpResult.Location = new Point(700, 330);
            grpResult.Size = new Size(370, 440);
            grpResult.BackColor = Color.White;
            grpResult.TabIndex = 1;
            Controls.Add(grpResult);

            Panel daily = new Panel();
            daily.Location = new Point(18, 32);
            daily.Size = new Size(334, 74);
            daily.BackColor = Color.FromArgb(238, 247, 255);
            daily.BorderStyle = BorderStyle.FixedSingle;
            grpResult.Controls.Add(daily);
            Label l = new Label();
            l.Text = "DAILY INTEREST / PER DIEM";
            l.Font = new Font("Segoe UI", 10, FontStyle.Bold);
            l.ForeColor = Color.FromArgb(52, 79, 112);
            l.AutoSize = true;
            l.Location = new Point(12, 12);
            daily.Controls.Add(l);
            lblDaily.Text = "$0.00";
            lblDaily.Font = new Font("Segoe UI", 19, FontStyle.Bold);
            lblDaily.ForeColor = blue;
            lblDaily.TextAlign = ContentAlignment.MiddleRight;
            lblDaily.Location = new Point(155, 28);
            lblDaily.Size = new Size(165, 35);
            daily.Controls.Add(lblDaily);

            // AddResultRow both lays out the row and sets its starting text, so these labels need
            // no separate initialization.
            AddResultRow(grpResult, "Interest Days", lblDays, 120);
            AddResultRow(grpResult, "Accrued Interest", lblInterest, 154);
            AddResultRow(grpResult, "Principal", lblPrincipal, 188);
            AddResultRow(grpResult, "Payoff Adjustment", lblAdjustment, 222);

            Panel totalPanel = new Panel();
            totalPanel.Location = new Point(18, 258);
            totalPanel.Size = new Size(334, 76);
            totalPanel.BackColor = Color.FromArgb(237, 250, 247);
            totalPanel.BorderStyle = BorderStyle.FixedSingle;
            grpResult.Controls.Add(totalPanel);
            Label tot = new Label();
            tot.Text = "TOTAL PAYOFF";
            tot.Font = new Font("Segoe UI", 11, FontStyle.Bold);
            tot.AutoSize = true;
            tot.Location = new Point(12, 27);
            totalPanel.Controls.Add(tot);
            lblTotal.Text = "$0.00";
            lblTotal.Font = new Font("Segoe UI", 19, FontStyle.Bold);
            lblTotal.ForeColor = Color.FromArgb(20, 122, 107);
            lblTotal.TextAlign = ContentAlignment.MiddleRight;
            lblTotal.Location = new Point(145, 18);
            lblTotal.Size = new Size(175, 40);
            totalPanel.Controls.Add(lblTotal);

            // Filled by Calculate with the inputs and result of the interest formula, so the user
            // can check the arithmetic by hand.
            lblVerification.Location = new Point(18, 340);
            lblVerification.Size = new Size(334, 30);
            lblVerification.Font = new Font("Segoe UI", 8.5F);
            lblVerification.ForeColor = Color.FromArgb(73, 104, 138);
            lblVerification.Text = "Calculation details will appear here.";
            grpResult.Controls.Add(lblVerification);

            // TabIndex values here are local to grpResult, which is why they restart at 0.
            Button btnPrint = MakeButton("Print", 18, 374, 88, 38, true);
            btnPrint.Click += delegate { PrintWorksheet(); };
            btnPrint.TabIndex = 0;
            grpResult.Controls.Add(btnPrint);

            Button btnPreview = MakeButton("Print Preview", 112, 374, 118, 38, false);
            btnPreview.Click += delegate { PreviewWorksheet(); };
            btnPreview.TabIndex = 1;
            grpResult.Controls.Add(btnPreview);

            Button btnPdf = MakeButton("Save As PDF", 236, 374, 116, 38, false);
            btnPdf.Click += delegate { SaveWorksheetPdf(); };
            btnPdf.TabIndex = 2;
            grpResult.Controls.Add(btnPdf);

            lblStatus.Location = new Point(18, 416);
            lblStatus.Size = new Size(334, 20);
            lblStatus.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
            lblStatus.ForeColor = Color.FromArgb(11, 108, 94);
            grpResult.Controls.Add(lblStatus);
        }

        /// <summary>
        /// Draws one numbered step card inside the hero panel: a coloured number square, a bold
        /// title beside it and a detail line below.
        /// </summary>
        void AddHeroStep(Control parent, string number, string title, string detail, int x, Color accent)
        {
            Panel step = new Panel();
            step.Location = new Point(x, 18);
            step.Size = new Size(145, 80);
            step.BackColor = Color.White;
            step.BorderStyle = BorderStyle.FixedSingle;
            parent.Controls.Add(step);
            Label n = new Label();
            n.Text = number;
            n.Font = new Font("Segoe UI", 12, FontStyle.Bold);
            n.ForeColor = Color.White;
            n.BackColor = accent;
            n.TextAlign = ContentAlignment.MiddleCenter;
            n.Location = new Point(10, 10);
            n.Size = new Size(30, 30);
            step.Controls.Add(n);
            Label t = new Label();
            t.Text = title;
            t.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
            t.ForeColor = Color.FromArgb(16, 43, 83);
            t.Location = new Point(48, 9);
            t.Size = new Size(90, 31);
            step.Controls.Add(t);
            Label d = new Label();
            d.Text = detail;
            d.Font = new Font("Segoe UI", 8.5F);
            d.ForeColor = Color.FromArgb(73, 104, 138);
            d.Location = new Point(10, 48);
            d.Size = new Size(125, 22);
            step.Controls.Add(d);
        }

        /// <summary>
        /// Creates a flat button in one of two styles. The primary style is a filled blue button
        /// with white text; the other is pale with a light border.
        /// </summary>
        Button MakeButton(string text, int x, int y, int w, int h, bool primary)
        {
            Button b = new Button();
            b.Text = text;
            b.Location = new Point(x, y);
            b.Size = new Size(w, h);
            b.FlatStyle = FlatStyle.Flat;
            b.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
            if (primary)
            {
                b.BackColor = Color.FromArgb(36, 103, 213);
                b.ForeColor = Color.White;
                b.FlatAppearance.BorderColor = Color.FromArgb(36, 103, 213);
            }
            else
            {
                b.BackColor = Color.FromArgb(247, 251, 255);
                b.ForeColor = Color.FromArgb(24, 58, 107);
                b.FlatAppearance.BorderColor = Color.FromArgb(185, 206, 232);
            }
            return b;
        }

        void AddLabel(Control parent, string text, int x, int y)
        {
            Label l = new Label();
            l.Text = text; l.AutoSize = true;
            l.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
            l.ForeColor = Color.FromArgb(52, 79, 112);
            l.Location = new Point(x, y);
            parent.Controls.Add(l);
        }

        /// <summary>
        /// Gives every single-line input the same 29-pixel height and font.
        /// </summary>
        void PlaceText(TextBox t, Control parent, int x, int y, int w)
        {
            t.Location = new Point(x, y); t.Size = new Size(w, 29);
            t.Font = new Font("Segoe UI", 10F); parent.Controls.Add(t);
        }

        void PlaceDate(DateTimePicker d, Control parent, int x, int y, int w)
        {
            d.Location = new Point(x, y); d.Size = new Size(w, 29);
            // A custom format fixes the picker display as month/day/year whatever the user's
            // culture is.
            d.Font = new Font("Segoe UI", 10F); d.Format = DateTimePickerFormat.Custom; d.CustomFormat = "MM/dd/yyyy";
            parent.Controls.Add(d);
        }

        /// <summary>
        /// Uses the same basis-to-denominator mapping as Calculate, so the hint always matches the
        /// divisor actually applied. A null selection is treated as Actual/365.
        /// </summary>
        void UpdateBasisHelp()
        {
            string basis = cboBasis.SelectedItem == null ? "Actual/365" : cboBasis.SelectedItem.ToString();
            int denominator = basis == "Actual/360" ? 360 : basis == "Actual/366" ? 366 : 365;
            lblBasisHelp.Text = "Daily interest = Principal × Rate ÷ " + denominator + ".";
        }

        void AddResultRow(Control parent, string text, Label value, int y)
        {
            Label l = new Label();
            l.Text = text; l.AutoSize = true;
            l.ForeColor = Color.FromArgb(52, 79, 112);
            l.Location = new Point(18, y + 3);
            parent.Controls.Add(l);
            // Picks the starting text from the row caption: only the "Interest Days" row shows a
            // bare count, and every other row shows a zero currency amount.
            value.Text = text == "Interest Days" ? "0" : "$0.00";
            value.TextAlign = ContentAlignment.MiddleRight;
            value.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            value.ForeColor = Color.FromArgb(23, 52, 95);
            value.Location = new Point(205, y);
            value.Size = new Size(147, 26);
            parent.Controls.Add(value);
        }

        /// <summary>
        /// Sets tab order for the inputs and hooks the Leave handlers that reformat principal,
        /// adjustment and rate as soon as focus leaves them.
        /// </summary>
        void ConfigureTabOrder()
        {
            txtBorrower.TabIndex = 0; txtAccount.TabIndex = 1; txtPrincipal.TabIndex = 2;
            txtRate.TabIndex = 3; dtStart.TabIndex = 4; dtEnd.TabIndex = 5;
            cboBasis.TabIndex = 6; chkStart.TabIndex = 7; chkEnd.TabIndex = 8;
            // The read-only day count is skipped when tabbing.
            txtAdjustment.TabIndex = 9; txtNotes.TabIndex = 10; txtDays.TabStop = false;
            txtPrincipal.Leave += delegate { FormatMoneyField(txtPrincipal, false); };
            txtAdjustment.Leave += delegate { FormatMoneyField(txtAdjustment, true); };
            txtRate.Leave += delegate { FormatRateField(); };
        }

        /// <summary>
        /// Ctrl+N, Ctrl+S and Ctrl+P map to New, Save and Print. SuppressKeyPress stops the key
        /// from also reaching the focused control.
        /// </summary>
        void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.N) { NewCalculation(true); e.SuppressKeyPress = true; return; }
            if (e.Control && e.KeyCode == Keys.S) { SaveCalculation(); e.SuppressKeyPress = true; return; }
            if (e.Control && e.KeyCode == Keys.P) { PrintWorksheet(); e.SuppressKeyPress = true; return; }
            // Enter recalculates from any text box, date picker or combo box except Notes, where
            // Enter must still insert a line break.
            if (e.KeyCode == Keys.Return && ActiveControl != txtNotes)
            {
                if (ActiveControl is TextBox || ActiveControl is DateTimePicker || ActiveControl is ComboBox)
                {
                    Calculate(true);
                    e.SuppressKeyPress = true;
                }
            }
        }

        /// <summary>
        /// Normalizes a money field in place after the user leaves it; e.g. "$1234.5" becomes
        /// "1,234.50". Unparsable text is left exactly as typed, and so is a negative value when
        /// negatives are not allowed, so Calculate can report the error.
        /// </summary>
        void FormatMoneyField(TextBox field, bool allowNegative)
        {
            string raw = field.Text.Trim();
            if (string.IsNullOrWhiteSpace(raw)) return;
            decimal value;
            // Commas and dollar signs are stripped and the text is parsed with the invariant
            // culture, matching how Calculate parses the same fields.
            if (decimal.TryParse(raw.Replace(",", "").Replace("$", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                if (!allowNegative && value < 0) return;
                field.Text = value.ToString("N2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Normalizes the rate to three decimals with a percent sign; e.g. "8.5" becomes "8.500%".
        /// Empty, unparsable or negative input is left unchanged.
        /// </summary>
        void FormatRateField()
        {
            string raw = txtRate.Text.Trim();
            if (string.IsNullOrWhiteSpace(raw)) return;
            decimal value;
            if (decimal.TryParse(raw.Replace("%", ""), NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value) && value >= 0)
                txtRate.Text = value.ToString("0.000", CultureInfo.InvariantCulture) + "%";
        }

        /// <summary>
        /// Gate called at the start of every user action. It passes while registered or while
        /// launchCount is 5 or less. Otherwise it opens the register dialog and passes only if that
        /// dialog set registered to true.
        /// </summary>
        bool EnsureActive()
        {
            if (registered || launchCount <= MaxTrialLaunches) return true;
            ShowRegister();
            if (registered) { SetStatus("Software registered.", false); return true; }
            SetStatus("Evaluation complete. Register Software to continue.", true);
            return false;
        }

        /// <summary>
        /// Reads the license file: line one is the launch count, line two is the registered flag
        /// and line three is the User ID. A missing line or one that fails to parse leaves the
        /// default (0, false, empty), and any read error is swallowed.
        /// </summary>
        void LoadTrialState()
        {
            registered = false; launchCount = 0; userId = "";
            if (File.Exists(licenseFile))
            {
                try
                {
                    string[] lines = File.ReadAllLines(licenseFile);
                    // int.TryParse and bool.TryParse set their out value to 0 or false on failure,
                    // so a damaged line resets that value instead of keeping what was there
                    // before.
                    if (lines.Length > 0) int.TryParse(lines[0], out launchCount);
                    if (lines.Length > 1) bool.TryParse(lines[1], out registered);
                    if (lines.Length > 2) userId = (lines[2] ?? "").Trim();
                }
                catch { }
            }
            // The first run, or a file without a User ID, gets a fresh ID that is written back at
            // once so it stays stable across launches.
            if (string.IsNullOrWhiteSpace(userId)) { userId = GenerateUserId(); SaveTrialState(); }
        }

        string GenerateUserId()
        {
            // Seeds Random from the first four bytes of a new Guid, masked with int.MaxValue to
            // make the seed non-negative. Next(100000, 1000000) always yields exactly six digits,
            // 100000 to 999999.
            Random r = new Random(BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0) & int.MaxValue);
            return r.Next(100000, 1000000).ToString(CultureInfo.InvariantCulture);
        }

        void SaveTrialState()
        {
            // Writes the three lines in the order LoadTrialState reads them. bool.ToString
            // produces "True" or "False", which bool.TryParse reads back. A failed write is
            // ignored, so the count may simply not persist.
            try { File.WriteAllLines(licenseFile, new string[] { launchCount.ToString(CultureInfo.InvariantCulture), registered.ToString(), userId ?? "" }); }
            catch { }
        }

        void RecordLaunch()
        {
            // Only unregistered launches are counted; once registered, the stored count stops
            // changing.
            if (!registered) { launchCount = launchCount + 1; SaveTrialState(); }
            UpdateTrialBanner();
        }

        /// <summary>
        /// Chooses one of three banner states: registered, still in evaluation with uses left, or
        /// evaluation complete.
        /// </summary>
        void UpdateTrialBanner()
        {
            if (registered)
            {
                lblTrial.Text = "Registered Version";
                lblTrial.BackColor = Color.FromArgb(242, 251, 248);
                lblTrial.ForeColor = Color.FromArgb(11, 108, 94);
            }
            else if (launchCount <= MaxTrialLaunches)
            {
                // Remaining uses are 5 minus the count; e.g. a count of 4 shows "1 use remaining"
                // and a count of 5 shows "0 uses remaining" while still allowing work, because the
                // block starts above 5.
                int left = MaxTrialLaunches - launchCount;
                lblTrial.Text = "Evaluation Version — " + left + " use" + (left == 1 ? "" : "s") + " remaining";
                lblTrial.BackColor = Color.FromArgb(239, 247, 255);
                lblTrial.ForeColor = Color.FromArgb(27, 67, 111);
            }
            else
            {
                lblTrial.Text = "Evaluation complete — Register Software to continue.";
                lblTrial.BackColor = Color.FromArgb(255, 244, 244);
                lblTrial.ForeColor = Color.FromArgb(161, 61, 59);
            }
        }

        /// <summary>
        /// Modal registration dialog built in code and disposed by the using block. Callers learn
        /// the outcome by reading the registered field, not the dialog result.
        /// </summary>
        void ShowRegister()
        {
            using (Form f = new Form())
            {
                // When the evaluation has ended, the dialog switches to the "Evaluation Complete"
                // wording; otherwise it uses the plain registration wording.
                bool trialComplete = !registered && launchCount > MaxTrialLaunches;
                f.Text = "Register Software"; f.StartPosition = FormStartPosition.CenterParent;
                f.ClientSize = new Size(540, 370); f.BackColor = Color.FromArgb(247, 251, 255);
                f.Font = new Font("Segoe UI", 10F); f.FormBorderStyle = FormBorderStyle.FixedDialog;
                f.MaximizeBox = false; f.MinimizeBox = false;

                Label title = new Label();
                title.Text = trialComplete ? "Evaluation Complete" : "Register Software";
                title.Font = new Font("Segoe UI", 16, FontStyle.Bold);
                title.ForeColor = Color.FromArgb(16, 43, 83);
                title.Location = new Point(24, 18); title.AutoSize = true;
                f.Controls.Add(title);

                Label msg = new Label();
                msg.Text = trialComplete ? "Purchase Daily Interest & Payoff Calculator Pro for $25 to continue using the software." : "Purchase for $25, then enter the passcode provided for this User ID.";
                msg.Location = new Point(26, 58); msg.Size = new Size(485, 42); msg.ForeColor = Color.FromArgb(52, 79, 112);
                f.Controls.Add(msg);

                Label idLabel = new Label();
                idLabel.Text = "User ID";
                idLabel.Location = new Point(26, 108);
                idLabel.AutoSize = true;
                idLabel.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
                idLabel.ForeColor = Color.FromArgb(52, 79, 112);
                f.Controls.Add(idLabel);
                TextBox idBox = new TextBox();
                idBox.Location = new Point(26, 132);
                idBox.Size = new Size(320, 28);
                idBox.ReadOnly = true;
                idBox.BackColor = Color.White;
                idBox.Font = new Font("Consolas", 12, FontStyle.Bold);
                idBox.Text = userId;
                idBox.TextAlign = HorizontalAlignment.Center;
                f.Controls.Add(idBox);
                Button copyBtn = new Button();
                copyBtn.Text = "Copy User ID";
                copyBtn.Location = new Point(357, 130); copyBtn.Size = new Size(150, 32);
                copyBtn.FlatStyle = FlatStyle.Flat;
                copyBtn.BackColor = Color.FromArgb(247, 251, 255);
                copyBtn.ForeColor = Color.FromArgb(24, 58, 107);
                copyBtn.FlatAppearance.BorderColor = Color.FromArgb(185, 206, 232);
                copyBtn.Click += delegate
                {
                    // Clipboard.SetText can throw when the clipboard is busy, so the failure is
                    // caught and shown as a message instead.
                    try { Clipboard.SetText(userId); MessageBox.Show(f, "User ID copied to the clipboard.", "Register", MessageBoxButtons.OK, MessageBoxIcon.Information); }
                    catch { MessageBox.Show(f, "Could not copy the User ID automatically.", "Register", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); }
                };
                f.Controls.Add(copyBtn);
                Label idHelp = new Label();
                idHelp.Text = "Provide this User ID when purchasing or requesting your registration passcode.";
                idHelp.Location = new Point(26, 165); idHelp.Size = new Size(480, 22);
                idHelp.Font = new Font("Segoe UI", 8.5F); idHelp.ForeColor = Color.FromArgb(73, 104, 138);
                f.Controls.Add(idHelp);

                Button buy = new Button();
                buy.Text = "Buy Software - $25"; buy.Location = new Point(26, 196); buy.Size = new Size(175, 36);
                buy.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
                buy.BackColor = Color.FromArgb(56, 125, 218); buy.ForeColor = Color.White;
                buy.FlatStyle = FlatStyle.Flat; buy.FlatAppearance.BorderColor = Color.FromArgb(56, 125, 218);
                buy.Click += delegate { OpenPurchasePage(); };
                f.Controls.Add(buy);

                Label codeLabel = new Label();
                codeLabel.Text = "Enter Passcode"; codeLabel.Location = new Point(26, 247); codeLabel.AutoSize = true;
                codeLabel.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold); codeLabel.ForeColor = Color.FromArgb(52, 79, 112);
                f.Controls.Add(codeLabel);
                TextBox code = new TextBox();
                code.Location = new Point(26, 271); code.Size = new Size(481, 28);
                f.Controls.Add(code);

                Button ok = new Button();
                ok.Text = "Register"; ok.Location = new Point(294, 318); ok.Size = new Size(105, 34);
                ok.Click += delegate
                {
                    // The typed passcode is trimmed and compared ignoring case. On a match the new
                    // state is saved and the banner refreshed before the dialog closes, so the
                    // caller sees registered as true.
                    if (string.Equals(code.Text.Trim(), TestPasscode, StringComparison.OrdinalIgnoreCase))
                    {
                        registered = true; SaveTrialState(); UpdateTrialBanner();
                        f.DialogResult = DialogResult.OK; f.Close();
                    }
                    else MessageBox.Show(f, "Passcode not recognized.", "Register", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                };
                f.Controls.Add(ok);
                Button cancel = new Button();
                cancel.Text = "Close"; cancel.Location = new Point(410, 318); cancel.Size = new Size(97, 34);
                cancel.Click += delegate { f.Close(); };
                f.Controls.Add(cancel);
                // AcceptButton makes Enter in the passcode box act like clicking Register.
                f.AcceptButton = ok;
                f.ShowDialog(this);
            }
        }

        void OpenPurchasePage()
        {
            // UseShellExecute hands the address to the shell, which opens it in the default
            // browser; any failure is shown to the user.
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.welnorio.com/buy-now.htm") { UseShellExecute = true }); }
            catch (Exception ex) { MessageBox.Show(this, "Could not open the purchase page:\r\n\r\n" + ex.Message, "Buy Software", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Resets every input and result to its default. checkTrial is false only from the
        /// constructor, so start-up never prompts through this path.
        /// </summary>
        void NewCalculation(bool checkTrial)
        {
            if (checkTrial && !EnsureActive()) return;
            txtBorrower.Text = ""; txtAccount.Text = ""; txtPrincipal.Text = ""; txtRate.Text = "";
            dtStart.Value = DateTime.Today; dtEnd.Value = DateTime.Today; cboBasis.SelectedIndex = 0;
            chkStart.Checked = true; chkEnd.Checked = false; txtDays.Text = ""; txtAdjustment.Text = "0.00"; txtNotes.Text = "";
            // Clearing hasResult means the next ResultText call has to recalculate instead of
            // reusing an old snapshot.
            lblDaily.Text = "$0.00"; lblDays.Text = "0"; lblInterest.Text = "$0.00"; lblPrincipal.Text = "$0.00"; lblAdjustment.Text = "$0.00"; lblTotal.Text = "$0.00"; lblVerification.Text = "Calculation details will appear here."; hasResult = false;
            SetStatus("Ready.", false);
        }

        /// <summary>
        /// Fills fixed sample values and calculates without writing a status message. These values
        /// give 37 raw days, and with only the start date included that stays 37 interest days.
        /// </summary>
        void FillTestData()
        {
            if (!EnsureActive()) return;
            txtBorrower.Text = "Jordan Miller"; txtAccount.Text = "LN-10482";
            txtPrincipal.Text = "53,550.00"; txtRate.Text = "8.500%";
            dtStart.Value = new DateTime(2026, 9, 1); dtEnd.Value = new DateTime(2026, 10, 8);
            cboBasis.SelectedItem = "Actual/365"; chkStart.Checked = true; chkEnd.Checked = false;
            txtAdjustment.Text = "125.00"; txtNotes.Text = "Sample payoff calculation for testing save, retrieve, preview, print, and PDF.";
            Calculate(false);
        }

        /// <summary>
        /// Validates the inputs, derives the day count and the interest, then stores the snapshot
        /// and refreshes every result label. It returns false, after writing an error status, at
        /// the first invalid input, and nothing is changed in that case.
        /// </summary>
        bool Calculate(bool showStatus)
        {
            if (!EnsureActive()) return false;
            decimal principal, rate, adjustment;
            // Principal must parse after commas and dollar signs are removed, and it must not be
            // negative; zero is accepted.
            if (!decimal.TryParse(txtPrincipal.Text.Replace(",", "").Replace("$", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out principal) || principal < 0)
            { SetStatus("Enter a valid principal balance.", true); return false; }
            // The rate is a percentage: 8.5 means 8.5 percent and is divided by 100 below. Only
            // the percent sign is stripped and thousands separators are not allowed, so a comma
            // inside the rate makes the parse fail.
            if (!decimal.TryParse(txtRate.Text.Replace("%", ""), NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out rate) || rate < 0)
            { SetStatus("Enter a valid annual interest rate.", true); return false; }
            DateTime start = dtStart.Value.Date;
            DateTime end = dtEnd.Value.Date;
            string adjText = txtAdjustment.Text.Trim();
            // A blank adjustment counts as zero. The adjustment may be negative, and then it
            // reduces the payoff.
            if (string.IsNullOrWhiteSpace(adjText)) adjText = "0";
            if (!decimal.TryParse(adjText.Replace(",", "").Replace("$", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out adjustment))
            { SetStatus("Enter a valid payoff adjustment amount.", true); return false; }
            // rawDays is the calendar-day difference between the two dates with times dropped;
            // equal dates give 0, and a later start date is rejected.
            int rawDays = (end.Date - start.Date).Days;
            if (rawDays < 0) { SetStatus("Payoff through date must be on or after the start date.", true); return false; }
            int days = rawDays;
            // Both boxes checked add one day, neither checked removes one day with a floor of
            // zero, and exactly one checked uses the raw difference. E.g. a 37-day span gives 38,
            // 36 or 37; equal dates with both boxes checked give 1.
            if (chkStart.Checked && chkEnd.Checked) days = rawDays + 1;
            else if (!chkStart.Checked && !chkEnd.Checked) days = Math.Max(0, rawDays - 1);
            // The combo box is a DropDownList with index 0 set at build time, so SelectedItem is
            // not null here.
            string basis = cboBasis.SelectedItem.ToString();
            int denominator = basis == "Actual/360" ? 360 : basis == "Actual/366" ? 366 : 365;
            // Kept in full decimal precision; rounding only happens when the values are displayed.
            // E.g. 53,550.00 at 8.500% over 365 gives 12.47054…, and times 37 days gives 461.41,
            // whereas 12.47 × 37 would give 461.39.
            decimal daily = principal * (rate / 100M) / denominator;
            decimal interest = daily * days;
            // Total is principal plus interest plus adjustment; with the sample values that is
            // 53,550 + 461.41… + 125 = 54,136.41.
            decimal total = principal + interest + adjustment;
            // The snapshot is written only after all validation has passed; the printer, preview,
            // PDF and text output read these fields instead of re-parsing the inputs.
            lastPrincipal = principal; lastRate = rate; lastStart = start; lastEnd = end;
            lastDays = days; lastDaily = daily; lastInterest = interest; lastAdjustment = adjustment; lastTotal = total;
            lastBasis = cboBasis.SelectedItem.ToString(); hasResult = true;
            // Result labels use the current culture's currency format, while the input boxes below
            // are rewritten in invariant format so they re-parse under the invariant culture the
            // next time.
            txtDays.Text = days.ToString(); lblDaily.Text = daily.ToString("C2"); lblDays.Text = days.ToString();
            lblInterest.Text = interest.ToString("C2"); lblPrincipal.Text = principal.ToString("C2");
            lblAdjustment.Text = adjustment.ToString("C2"); lblTotal.Text = total.ToString("C2");
            txtPrincipal.Text = principal.ToString("N2", CultureInfo.InvariantCulture); txtRate.Text = rate.ToString("0.000", CultureInfo.InvariantCulture) + "%"; txtAdjustment.Text = adjustment.ToString("N2", CultureInfo.InvariantCulture);
            // Builds the verification line from the same numbers used in the formula, e.g.
            // "53,550.00 × 8.500% ÷ 365 × 37 days = $461.41".
            lblVerification.Text = principal.ToString("N2", CultureInfo.InvariantCulture) + " × " + rate.ToString("0.000", CultureInfo.InvariantCulture) + "% ÷ " + denominator.ToString() + " × " + days.ToString() + " days = " + interest.ToString("C2");
            if (showStatus) SetStatus("Payoff calculated.", false);
            return true;
        }

        /// <summary>
        /// Shared status line; a red-brown colour marks an error and green marks success.
        /// </summary>
        void SetStatus(string text, bool error)
        {
            lblStatus.Text = text;
            lblStatus.ForeColor = error ? Color.FromArgb(176, 58, 54) : Color.FromArgb(11, 108, 94);
        }

        /// <summary>
        /// Returns the saved list, or an empty list when the file is missing or cannot be
        /// deserialized. A file that cannot be read is therefore replaced by the next save.
        /// </summary>
        List<SavedCalculation> LoadSaved()
        {
            if (!File.Exists(savedFile)) return new List<SavedCalculation>();
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(List<SavedCalculation>));
                using (FileStream s = File.OpenRead(savedFile)) return (List<SavedCalculation>)ser.Deserialize(s);
            }
            catch { return new List<SavedCalculation>(); }
        }

        /// <summary>
        /// File.Create truncates any existing file before the whole list is serialized again;
        /// exceptions go to the caller.
        /// </summary>
        void WriteSaved(List<SavedCalculation> list)
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<SavedCalculation>));
            using (FileStream s = File.Create(savedFile)) ser.Serialize(s, list);
        }

        /// <summary>
        /// Captures the input fields as text, which Calculate has just normalized in
        /// SaveCalculation, plus the dates as MM/dd/yyyy strings, the day-count flags and the local
        /// save time.
        /// </summary>
        SavedCalculation CurrentSaved()
        {
            return new SavedCalculation
            {
                Borrower = txtBorrower.Text.Trim(), Account = txtAccount.Text.Trim(),
                Principal = txtPrincipal.Text.Trim(), Rate = txtRate.Text.Trim(),
                StartDate = dtStart.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), EndDate = dtEnd.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
                Adjustments = txtAdjustment.Text.Trim(), Basis = cboBasis.SelectedItem.ToString(), IncludeStart = chkStart.Checked, IncludeEnd = chkEnd.Checked, Notes = txtNotes.Text,
                SavedAt = DateTime.Now
            };
        }

        void SaveCalculation()
        {
            // Calculating first means only inputs that validate get saved, and they are stored in
            // their normalized form.
            if (!EnsureActive()) return; if (!Calculate(false)) return;
            try
            {
                List<SavedCalculation> list = LoadSaved();
                // Newest entry goes first and the list is capped at 30; e.g. a 31st save drops the
                // oldest entry.
                list.Insert(0, CurrentSaved());
                if (list.Count > 30) list.RemoveRange(30, list.Count - 30);
                WriteSaved(list); SetStatus("Calculation saved.", false);
            }
            catch (Exception ex) { SetStatus("Could not save: " + ex.Message, true); }
        }

        /// <summary>
        /// Lists the saved calculations in a modal dialog. The ListBox holds the SavedCalculation
        /// objects themselves, so the selected item can be cast back and applied.
        /// </summary>
        void ShowSaved()
        {
            if (!EnsureActive()) return;
            List<SavedCalculation> list = LoadSaved();
            using (Form f = new Form())
            {
                f.Text = "Saved Calculations"; f.StartPosition = FormStartPosition.CenterParent; f.ClientSize = new Size(680, 370);
                f.BackColor = Color.FromArgb(247, 251, 255); f.Font = new Font("Segoe UI", 10F);
                ListBox box = new ListBox(); box.Location = new Point(15, 15); box.Size = new Size(650, 285);
                box.Font = new Font("Segoe UI", 10F);
                foreach (SavedCalculation s in list) box.Items.Add(s);
                f.Controls.Add(box);
                Button open = new Button(); open.Text = "Open"; open.Location = new Point(475, 320); open.Size = new Size(90, 32);
                open.Click += delegate { if (box.SelectedIndex < 0) return; ApplySaved((SavedCalculation)box.SelectedItem); f.Close(); };
                f.Controls.Add(open);
                Button del = new Button(); del.Text = "Delete"; del.Location = new Point(575, 320); del.Size = new Size(90, 32);
                del.Click += delegate
                {
                    if (box.SelectedIndex < 0) return;
                    // The list and the ListBox were filled in the same order, so removing the same
                    // index from both keeps them aligned; the file is rewritten right away.
                    int i = box.SelectedIndex; list.RemoveAt(i); WriteSaved(list); box.Items.RemoveAt(i);
                };
                f.Controls.Add(del);
                f.ShowDialog(this);
            }
        }

        /// <summary>
        /// Restores the fields from a saved entry and recalculates. Dates are parsed month-first with
        /// the invariant culture, and a date that will not parse leaves the picker unchanged.
        /// </summary>
        void ApplySaved(SavedCalculation s)
        {
            txtBorrower.Text = s.Borrower; txtAccount.Text = s.Account; txtPrincipal.Text = s.Principal; txtRate.Text = s.Rate;
            DateTime start, end;
            if (DateTime.TryParse(s.StartDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out start)) dtStart.Value = start;
            if (DateTime.TryParse(s.EndDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out end)) dtEnd.Value = end;
            txtAdjustment.Text = string.IsNullOrWhiteSpace(s.Adjustments) ? "0.00" : s.Adjustments; cboBasis.SelectedItem = s.Basis; chkStart.Checked = s.IncludeStart;
            chkEnd.Checked = s.IncludeEnd; txtNotes.Text = s.Notes; Calculate(false);
            // This status is set after Calculate, so it replaces whatever message Calculate wrote.
            SetStatus("Saved calculation opened.", false);
        }

        /// <summary>
        /// Builds a plain-text summary from the snapshot and returns an empty string if no valid
        /// calculation can be made. Borrower, account and notes are read live from the text boxes,
        /// not from the snapshot.
        /// </summary>
        string ResultText()
        {
            if (!hasResult && !Calculate(false)) return "";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Daily Interest & Payoff Calculation");
            if (!string.IsNullOrWhiteSpace(txtBorrower.Text)) sb.AppendLine("Borrower: " + txtBorrower.Text.Trim());
            if (!string.IsNullOrWhiteSpace(txtAccount.Text)) sb.AppendLine("Account / Loan #: " + txtAccount.Text.Trim());
            sb.AppendLine("Principal: " + lastPrincipal.ToString("C2"));
            sb.AppendLine("Annual Rate: " + lastRate.ToString("0.000") + "%");
            sb.AppendLine("Start Date: " + lastStart.ToString("MM/dd/yyyy"));
            sb.AppendLine("Payoff Through Date: " + lastEnd.ToString("MM/dd/yyyy"));
            sb.AppendLine("Day-Count Method: " + lastBasis);
            sb.AppendLine("Interest Days: " + lastDays);
            sb.AppendLine("Daily Interest / Per Diem: " + lastDaily.ToString("C2"));
            sb.AppendLine("Accrued Interest: " + lastInterest.ToString("C2"));
            sb.AppendLine("Payoff Adjustment: " + lastAdjustment.ToString("C2"));
            sb.AppendLine("Total Payoff: " + lastTotal.ToString("C2"));
            if (!string.IsNullOrWhiteSpace(txtNotes.Text)) sb.AppendLine("Notes: " + txtNotes.Text.Trim());
            return sb.ToString();
        }

        void CopyResults()
        {
            if (!EnsureActive()) return;
            // An empty result means the calculation failed and Calculate already set the error
            // status, so nothing is copied.
            string text = ResultText(); if (text.Length == 0) return;
            try { Clipboard.SetText(text); SetStatus("Results copied.", false); }
            catch (Exception ex) { SetStatus("Could not copy: " + ex.Message, true); }
        }

        /// <summary>
        /// Recalculates, asks for a path with a date-stamped default name, and writes the worksheet
        /// PDF. Write errors are shown in a message box rather than on the status line.
        /// </summary>
        void SaveWorksheetPdf()
        {
            if (!EnsureActive()) return; if (!Calculate(false)) return;
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "Save Payoff Worksheet As PDF";
                dialog.Filter = "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*";
                dialog.DefaultExt = "pdf";
                dialog.AddExtension = true;
                dialog.OverwritePrompt = true;
                dialog.FileName = "Daily-Interest-Payoff-Worksheet-" + DateTime.Now.ToString("yyyy-MM-dd") + ".pdf";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        WritePayoffPdf(dialog.FileName);
                        SetStatus("PDF saved: " + Path.GetFileName(dialog.FileName), false);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, "Could not save the PDF:\r\n\r\n" + ex.Message, "Save As PDF", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the page content stream for the PDF. PDF coordinates are in points with the
        /// origin at the bottom left, so y starts near the top of the 612x792 page and decreases as
        /// rows are added.
        /// </summary>
        void WritePayoffPdf(string filePath)
        {
            StringBuilder content = new StringBuilder();
            PdfText(content, "F2", 18F, 54F, 744F, "Daily Interest & Payoff Worksheet");
            PdfText(content, "F1", 9.5F, 54F, 722F, "Prepared with Daily Interest & Payoff Calculator Pro - WelnoRio.com");
            PdfText(content, "F1", 9F, 54F, 704F, "Prepared Date: " + DateTime.Now.ToString("MM/dd/yyyy"));

            // Eleven rows 26 points apart start at y 670, so the last row sits at 410 and y ends
            // at 384, just above the total box.
            float y = 670F;
            PdfRow(content, "Borrower", string.IsNullOrWhiteSpace(txtBorrower.Text) ? "-" : txtBorrower.Text.Trim(), ref y);
            PdfRow(content, "Account / Loan #", string.IsNullOrWhiteSpace(txtAccount.Text) ? "-" : txtAccount.Text.Trim(), ref y);
            PdfRow(content, "Principal", lastPrincipal.ToString("C2"), ref y);
            PdfRow(content, "Annual Interest Rate", lastRate.ToString("0.000") + "%", ref y);
            PdfRow(content, "Start Date", lastStart.ToString("MM/dd/yyyy"), ref y);
            PdfRow(content, "Payoff Through Date", lastEnd.ToString("MM/dd/yyyy"), ref y);
            PdfRow(content, "Day-Count Method", lastBasis, ref y);
            PdfRow(content, "Interest Days", lastDays.ToString(), ref y);
            PdfRow(content, "Daily Interest / Per Diem", lastDaily.ToString("C2"), ref y);
            PdfRow(content, "Accrued Interest", lastInterest.ToString("C2"), ref y);
            PdfRow(content, "Payoff Adjustment", lastAdjustment.ToString("C2"), ref y);

            // Fills and then outlines a 504x52 rectangle whose bottom edge is at y 330. The width
            // spans x 54 to 558, the same as the row divider lines, and "rg"/"RG" set the fill and
            // stroke colours.
            content.AppendLine("0.91 0.97 0.96 rg 54 330 504 52 re f");
            content.AppendLine("0.20 0.45 0.42 RG 54 330 504 52 re S");
            PdfText(content, "F2", 11F, 68F, 350F, "TOTAL PAYOFF");
            PdfText(content, "F2", 17F, 418F, 346F, lastTotal.ToString("C2"));

            float noteY = 302F;
            if (!string.IsNullOrWhiteSpace(txtNotes.Text))
            {
                PdfText(content, "F2", 10F, 54F, noteY, "Notes");
                noteY -= 17F;
                // Notes are wrapped at 88 characters and only the first four lines are drawn;
                // longer notes are cut off.
                List<string> wrapped = WrapPdfText(txtNotes.Text, 88);
                int count = Math.Min(4, wrapped.Count);
                for (int i = 0; i < count; i++)
                {
                    PdfText(content, "F1", 9F, 54F, noteY, wrapped[i]);
                    noteY -= 14F;
                }
                noteY -= 6F;
            }
            int denominator = lastBasis == "Actual/360" ? 360 : lastBasis == "Actual/366" ? 366 : 365;
            // Without notes the formula lines sit at y 302 and 286. With four note lines noteY
            // ends at 302 − 17 − 4×14 − 6 = 223, so they sit at 223 and 207; Math.Max keeps them
            // from going below 196 and 180.
            PdfText(content, "F1", 8.5F, 54F, Math.Max(196F, noteY), "Interest formula: Principal x Annual Rate / " + denominator + " x " + lastDays + " day(s).");
            PdfText(content, "F1", 8.5F, 54F, Math.Max(180F, noteY - 16F), "Total payoff = Principal + Accrued Interest + Payoff Adjustment.");

            WriteSimplePdfFile(filePath, content.ToString());
        }

        /// <summary>
        /// Writes one label/value row: a bold label at x 54, a regular value at x 304, and a thin
        /// rule 7 points below the baseline. It then moves y down 26 points for the next row.
        /// </summary>
        void PdfRow(StringBuilder content, string label, string value, ref float y)
        {
            PdfText(content, "F2", 9F, 54F, y, label);
            PdfText(content, "F1", 9.5F, 304F, y, value);
            content.AppendLine("0.88 0.90 0.93 RG 54 " + PdfNumber(y - 7F) + " m 558 " + PdfNumber(y - 7F) + " l S");
            y -= 26F;
        }

        /// <summary>
        /// Writes one text object: select font resource F1 or F2 at the given size, set black fill,
        /// place the text matrix at (x, y), then show the escaped string.
        /// </summary>
        void PdfText(StringBuilder content, string font, float size, float x, float y, string text)
        {
            content.Append("BT /").Append(font).Append(' ').Append(PdfNumber(size)).Append(" Tf 0 0 0 rg 1 0 0 1 ")
                .Append(PdfNumber(x)).Append(' ').Append(PdfNumber(y)).Append(" Tm (")
                .Append(PdfEscape(text)).Append(") Tj ET\n");
        }

        /// <summary>
        /// Invariant culture with at most two decimals, so a culture whose decimal separator is a
        /// comma cannot corrupt the content stream; e.g. 9.5 becomes "9.5" and 663F becomes "663".
        /// </summary>
        string PdfNumber(float value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Makes text safe inside a PDF literal string. Backslash and parentheses are escaped
        /// because they delimit the string, and line breaks and tabs become spaces. Any character
        /// outside printable ASCII 32 to 126 becomes '?', which also keeps the content pure ASCII
        /// for the byte count in WriteSimplePdfFile.
        /// </summary>
        string PdfEscape(string value)
        {
            if (value == null) return string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                if (ch == '\\') sb.Append("\\\\");
                else if (ch == '(') sb.Append("\\(");
                else if (ch == ')') sb.Append("\\)");
                else if (ch == '\r' || ch == '\n' || ch == '\t') sb.Append(' ');
                else if (ch >= 32 && ch <= 126) sb.Append(ch);
                else sb.Append('?');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Greedy word wrap: whitespace of any kind splits words, and a word moves to a new line
        /// when adding a space and the word would pass maxChars. A single word longer than maxChars
        /// stays whole on its own line, and empty input returns one empty line.
        /// </summary>
        List<string> WrapPdfText(string value, int maxChars)
        {
            List<string> lines = new List<string>();
            string[] words = (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Replace("\t", " ")
                .Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder line = new StringBuilder();
            foreach (string word in words)
            {
                if (line.Length == 0) line.Append(word);
                else if (line.Length + 1 + word.Length <= maxChars) line.Append(' ').Append(word);
                else { lines.Add(line.ToString()); line.Clear(); line.Append(word); }
            }
            if (line.Length > 0) lines.Add(line.ToString());
            if (lines.Count == 0) lines.Add(string.Empty);
            return lines;
        }

        /// <summary>
        /// Writes a minimal single-page PDF: catalog, page tree, page, two standard fonts and the
        /// content stream as objects 1 to 6. The byte offset of each object is recorded so the
        /// cross-reference table can point to it.
        /// </summary>
        void WriteSimplePdfFile(string filePath, string pageContent)
        {
            Encoding enc = Encoding.ASCII;
            // Encoded as ASCII so the /Length written below equals the number of bytes actually
            // written; PdfEscape has already replaced every non-ASCII character.
            byte[] contentBytes = enc.GetBytes(pageContent);
            List<long> offsets = new List<long>();
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                Action<string> write = delegate(string s)
                {
                    byte[] bytes = enc.GetBytes(s); fs.Write(bytes, 0, bytes.Length);
                };
                write("%PDF-1.4\n");
                write("%WelnoRio\n");
                // Index 0 is a placeholder so that offsets[n] matches object n; object 0 is the
                // free-list head written separately below.
                offsets.Add(0L); offsets.Add(fs.Position);
                write("1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
                offsets.Add(fs.Position);
                write("2 0 obj\n<< /Type /Pages /Kids [3 0 R] /Count 1 >>\nendobj\n");
                offsets.Add(fs.Position);
                // MediaBox 612x792 points is a US Letter page, which the coordinates used in
                // WritePayoffPdf assume.
                write("3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] ");
                write("/Resources << /Font << /F1 4 0 R /F2 5 0 R >> >> /Contents 6 0 R >>\nendobj\n");
                offsets.Add(fs.Position);
                // F1 and F2 are the resource names that PdfText refers to: F1 is Helvetica and F2
                // is Helvetica-Bold.
                write("4 0 obj\n<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>\nendobj\n");
                offsets.Add(fs.Position);
                write("5 0 obj\n<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>\nendobj\n");
                offsets.Add(fs.Position);
                // /Length must be exactly the stream byte count between "stream\n" and the
                // end-of-line before "endstream".
                write("6 0 obj\n<< /Length " + contentBytes.Length + " >>\nstream\n");
                fs.Write(contentBytes, 0, contentBytes.Length);
                write("\nendstream\nendobj\n");
                // Recorded before the table is written, because startxref in the trailer must
                // point to the byte where "xref" begins.
                long xrefPos = fs.Position;
                write("xref\n0 7\n");
                write("0000000000 65535 f \n");
                // Each entry is a ten-digit zero-padded offset, a generation number, 'n' and a
                // space-newline, which keeps every entry at 20 bytes.
                for (int i = 1; i <= 6; i++) write(offsets[i].ToString("0000000000") + " 00000 n \n");
                write("trailer\n<< /Size 7 /Root 1 0 R >>\nstartxref\n" + xrefPos + "\n%%EOF\n");
            }
        }

        /// <summary>
        /// Recalculates and opens a print preview. The preview dialog raises PrintPage to render
        /// the page, and both the document and the dialog are disposed afterwards.
        /// </summary>
        void PreviewWorksheet()
        {
            if (!EnsureActive()) return;
            if (!Calculate(false)) return;
            using (PrintDocument doc = new PrintDocument())
            {
                doc.DocumentName = "Daily Interest & Payoff Worksheet";
                doc.PrintPage += PrintPage;
                using (PrintPreviewDialog preview = new PrintPreviewDialog())
                {
                    preview.Document = doc; preview.Text = "Print Preview - Daily Interest & Payoff Worksheet";
                    preview.Width = 1000; preview.Height = 760; preview.UseAntiAlias = true;
                    try { preview.ShowDialog(this); SetStatus("Print preview closed.", false); }
                    catch (Exception ex) { MessageBox.Show(this, "Print preview failed:\r\n\r\n" + ex.Message, "Print Preview", MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }
            }
        }

        /// <summary>
        /// Recalculates, shows the printer dialog, and on OK prints. doc.Print raises PrintPage,
        /// which draws the page.
        /// </summary>
        void PrintWorksheet()
        {
            if (!EnsureActive()) return;
            if (!Calculate(false))
            {
                return;
            }
            using (PrintDocument doc = new PrintDocument())
            {
                doc.DocumentName = "Daily Interest & Payoff Worksheet";
                doc.PrintPage += PrintPage;
                using (PrintDialog dialog = new PrintDialog())
                {
                    // UseEXDialog selects the newer style of Windows print dialog.
                    dialog.Document = doc; dialog.UseEXDialog = true;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        try { doc.Print(); SetStatus("Worksheet sent to printer.", false); }
                        catch (Exception ex) { MessageBox.Show(this, "Printing failed:\r\n\r\n" + ex.Message, "Print", MessageBoxButtons.OK, MessageBoxIcon.Error); }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the worksheet with GDI+. Here y starts at the top margin and increases downward,
        /// which is the opposite of the PDF layout. The page content matches WritePayoffPdf, with
        /// 28-point row spacing instead of 26.
        /// </summary>
        void PrintPage(object sender, PrintPageEventArgs e)
        {
            float x = e.MarginBounds.Left, y = e.MarginBounds.Top;
            Font titleFont = new Font("Segoe UI", 18, FontStyle.Bold), headFont = new Font("Segoe UI", 10, FontStyle.Bold), bodyFont = new Font("Segoe UI", 10F);
            Brush blue = new SolidBrush(Color.FromArgb(23, 52, 95));
            e.Graphics.DrawString("Daily Interest & Payoff Worksheet", titleFont, blue, x, y); y += 38;
            e.Graphics.DrawString("Prepared with Daily Interest & Payoff Calculator Pro • WelnoRio.com", bodyFont, Brushes.DimGray, x, y); y += 24;
            e.Graphics.DrawString("Prepared Date: " + DateTime.Now.ToString("MM/dd/yyyy"), bodyFont, Brushes.DimGray, x, y); y += 32;

            DrawPrintRow(e.Graphics, headFont, bodyFont, "Borrower", string.IsNullOrWhiteSpace(txtBorrower.Text) ? "—" : txtBorrower.Text.Trim(), x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Account / Loan #", string.IsNullOrWhiteSpace(txtAccount.Text) ? "—" : txtAccount.Text.Trim(), x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Principal", lastPrincipal.ToString("C2"), x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Annual Interest Rate", lastRate.ToString("0.000") + "%", x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Start Date", lastStart.ToString("MM/dd/yyyy"), x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Payoff Through Date", lastEnd.ToString("MM/dd/yyyy"), x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Day-Count Method", lastBasis, x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Interest Days", lastDays.ToString(), x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Daily Interest / Per Diem", lastDaily.ToString("C2"), x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Accrued Interest", lastInterest.ToString("C2"), x, ref y);
            DrawPrintRow(e.Graphics, headFont, bodyFont, "Payoff Adjustment", lastAdjustment.ToString("C2"), x, ref y);
            y += 12;
            // Total box is 600 wide and 55 high; the amount is drawn 420 units in from the left
            // edge so it lines up on the right side of the box.
            e.Graphics.DrawRectangle(Pens.SteelBlue, x, y, 600, 55);
            using (Font totalLabelFont = new Font("Segoe UI", 12, FontStyle.Bold)) e.Graphics.DrawString("TOTAL PAYOFF", totalLabelFont, blue, x + 12, y + 15);
            using (Font totalFont = new Font("Segoe UI", 15, FontStyle.Bold)) e.Graphics.DrawString(lastTotal.ToString("C2"), totalFont, Brushes.DarkGreen, x + 420, y + 12);
            y += 80;

            if (!string.IsNullOrWhiteSpace(txtNotes.Text))
            {
                e.Graphics.DrawString("Notes", headFont, Brushes.Black, x, y); y += 22;
                // Drawing into a 600x90 rectangle wraps the notes and clips anything taller than
                // 90; y then moves 100 whatever the notes' length.
                e.Graphics.DrawString(txtNotes.Text, bodyFont, Brushes.Black, new RectangleF(x, y, 600, 90)); y += 100;
            }
            int denominator = lastBasis == "Actual/360" ? 360 : lastBasis == "Actual/366" ? 366 : 365;
            e.Graphics.DrawString("Interest formula: Principal × Annual Rate ÷ " + denominator + " × " + lastDays + " day(s).", bodyFont, Brushes.DimGray, x, y);
            y += 22;
            e.Graphics.DrawString("Total payoff = Principal + Accrued Interest + Payoff Adjustment.", bodyFont, Brushes.DimGray, x, y);
            // Always one page; longer content is not carried onto a second page.
            e.HasMorePages = false;
            // The fonts and the custom brush are created for each page and disposed here.
            // Brushes.Black and the other stock brushes are shared and must not be disposed.
            titleFont.Dispose(); headFont.Dispose(); bodyFont.Dispose(); blue.Dispose();
        }

        /// <summary>
        /// Draws one label/value pair with the value offset 270 to the right, then moves y down 28
        /// for the next row.
        /// </summary>
        void DrawPrintRow(Graphics g, Font head, Font body, string label, string value, float x, ref float y)
        {
            g.DrawString(label, head, Brushes.DimGray, x, y);
            g.DrawString(value, body, Brushes.Black, x + 270, y);
            y += 28;
        }
    }
}
