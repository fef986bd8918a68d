/*
 * Test helpers: each test is a new evaluation user (a fresh XDG_CONFIG_HOME, which Mono's
 * ApplicationData follows), starts the window as Program.Main creates it, reaches its private
 * members by reflection, clicks its buttons and answers the modal dialogs it opens.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelnoRio.Tests
{
    static class App
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Points the per-user data folder at a new empty place and returns the program's folder
        /// inside it.
        /// </summary>
        public static string NewUser()
        {
            string home = Path.Combine(Path.GetTempPath(), "payoff-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            return Path.Combine(home, "WelnoRio", "DailyInterestPayoffCalculatorPro");
        }

        public static MainForm Start()
        {
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            MainForm form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }

        public static string Text(MainForm form, string control)
        {
            return Field<Control>(form, control).Text;
        }

        public static void SetText(MainForm form, string control, string text)
        {
            Field<Control>(form, control).Text = text;
        }

        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, Private).Invoke(owner, args);
        }

        public static T Find<T>(Control root, Func<T, bool> match) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T && match((T)c)) return (T)c;
                T inner = Find(c, match);
                if (inner != null) return inner;
            }
            return null;
        }

        public static void Click(Control root, string text)
        {
            Find<Button>(root, b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// The text of a Mono MessageBox, which draws it rather than holding it in a control.
        /// </summary>
        public static string MessageText(Form box)
        {
            return Field<string>(box, "msgbox_text");
        }

        /// <summary>
        /// Starts a timer that waits for a visible dialog titled title and hands it to answer. If
        /// none shows within ten seconds, or answer fails, every modal form is closed so that no
        /// test hangs.
        /// </summary>
        public static void Answer(string title, Action<Form> answer)
        {
            Timer timer = new Timer();
            timer.Interval = 200;
            DateTime until = DateTime.Now.AddSeconds(10);
            Action closeDialogs = () => { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) if (f.Modal) f.Close(); };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
                if (dialog != null)
                {
                    timer.Stop();
                    try { answer(dialog); } catch { closeDialogs(); }
                }
                else if (DateTime.Now > until) { timer.Stop(); closeDialogs(); }
            };
            timer.Start();
        }
    }
}
