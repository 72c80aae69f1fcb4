using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using AldeNix;
using BrisaVo;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Tests
{
    /// <summary>
    /// Puts the machine back to "nothing installed" before each test and points the installer at
    /// the stand-in server that scripts/run.sh started.
    /// </summary>
    public abstract class InstallerTest
    {
        protected static readonly string AppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ralvilorx1");
        protected static readonly string TempZip = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "ralvilorx1.zip");
        protected static readonly string Shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "x1.lnk");
        protected const string RegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\ralvilor_x1";

        protected InstallerTest()
        {
            ZalviNo.Properties.Settings.Default["ConfigBaseUrl"] = Environment.GetEnvironmentVariable("CONFIG_BASE_URL");
            // Mono's PictureBox keeps the connection of a background load whose window is disposed
            // while it loads, as most tests' windows are.
            ServicePointManager.DefaultConnectionLimit = 100;
            // The program has one main window; drop the windows of earlier tests.
            typeof(GameConfig).GetField("LanguageChanged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameConfig.company = "ralvilor";
            GameConfig.gameCode = "x1";
            GameConfig.language = Language.EN;
            GameConfig.CommandLineArgs = null;
            if (Directory.Exists(AppData))
            {
                Directory.Delete(AppData, true);
            }
            File.Delete(TempZip);
            File.Delete(Shortcut);
            Registry.LocalMachine.DeleteSubKeyTree(RegistryPath, false);
        }

        /// <summary>
        /// Runs the body on its own STA thread, as Program.Main runs the installer, so the quit
        /// message that Application.Exit posts stays with that thread. Every message box that opens
        /// meanwhile is closed and its text added to Boxes.
        /// </summary>
        protected void OnUiThread(Action body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    closer.Tick += (sender, e) => CloseMessageBoxes();
                    closer.Start();
                    try
                    {
                        body();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        protected readonly List<string> Boxes = new List<string>();

        private void CloseMessageBoxes()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null && !form.Disposing && !form.IsDisposed)
                {
                    lock (Boxes)
                    {
                        Boxes.Add((string)text.GetValue(form));
                    }
                    text.SetValue(form, null);
                    form.BeginInvoke(new Action(form.Close));
                }
            }
        }

        /// <summary>
        /// Pumps this thread's messages until done() holds; fails after 60 seconds.
        /// </summary>
        protected static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Shows the main window as Program.Main does: OnShown requests the config.
        /// </summary>
        protected static MainForm ShowMainForm()
        {
            MainForm form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        protected static T Get<T>(MainForm form, string field)
        {
            return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        protected static object Call(MainForm form, string method, params object[] args)
        {
            return typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        /// <summary>
        /// The install button's path: download, extract, shortcut, version file, uninstaller.
        /// Ends at a message box, or when the temporary zip is deleted, the last step of a good install.
        /// </summary>
        protected void Install(MainForm form)
        {
            Get<Button>(form, "startDownloadButton").PerformClick();
            PumpUntil(() => Boxes.Count > 0 || File.Exists(Path.Combine(AppData, "ralvilorx1Version.txt")) && !File.Exists(TempZip));
        }
    }
}
