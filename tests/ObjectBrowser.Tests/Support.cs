using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObjectBrowser.Tests
{
    /// <summary>
    /// Drives modal windows the way a user would: each step runs on the UI thread from a timer
    /// inside the modal loop, and is retried until it returns true.
    /// </summary>
    internal static class Ui
    {
        public static void Script(params Func<bool>[] steps)
        {
            Timer timer = new Timer { Interval = 100 };
            int step = 0, tries = 0;
            timer.Tick += (s, e) =>
            {
                if (step < steps.Length && steps[step]())
                {
                    step++;
                    tries = 0;
                }
                else if (step >= steps.Length || ++tries > 300)
                {
                    timer.Stop();
                    if (step < steps.Length)
                        Failed = "step " + step + " never came true";
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        f.Close();
                }
            };
            Failed = null;
            timer.Start();
        }

        /// <summary>Set when a script gave up; checked by the test after the window closed.</summary>
        public static string Failed;

        public static Func<bool> Do(Action a)
        {
            return () => { a(); return true; };
        }

        public static IEnumerable<T> All<T>(Control c) where T : Control
        {
            foreach (Control child in c.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (T t in All<T>(child)) yield return t;
            }
        }

        public static Form Window(string typeName)
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName);
        }

        /// <summary>The text of an open message box, or null; Mono keeps it in a private field.</summary>
        public static string Alert()
        {
            Form box = Window("MessageBoxForm");
            if (box == null) return null;
            return box.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box))
                .FirstOrDefault(t => !string.IsNullOrEmpty(t) && t != box.Text) ?? "";
        }

        public static void CloseAlert()
        {
            Window("MessageBoxForm").Close();
        }
    }

    /// <summary>
    /// The host's exports (stubs/host/libadxhost.so) joined to this process's global scope, as the
    /// host program holds them, and what they print.
    /// </summary>
    internal static class HostExports
    {
        [DllImport("libdl.so.2")] private static extern IntPtr dlopen(string file, int mode);
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int open(string path, int flags, int mode);

        private static bool _loaded;

        public static void Load()
        {
            if (_loaded) return;
            string lib = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libadxhost.so");
            Assert.NotEqual(IntPtr.Zero, dlopen(lib, 2 | 0x100)); // RTLD_NOW | RTLD_GLOBAL
            _loaded = true;
        }

        /// <summary>Runs the action with the process's standard output sent to a file, and returns it.</summary>
        public static string Printed(Action action)
        {
            string file = Path.GetTempFileName();
            int saved = dup(1);
            int fd = open(file, 1 | 0x200, 420); // O_WRONLY | O_TRUNC
            dup2(fd, 1);
            close(fd);
            try { action(); }
            finally
            {
                dup2(saved, 1);
                close(saved);
            }
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }
    }

    /// <summary>
    /// The catalogue registrations that Query reads; the tests own them and start from none.
    /// </summary>
    internal static class Registration
    {
        public static void Clear()
        {
            using (RegistryKey software = Registry.LocalMachine.CreateSubKey("SOFTWARE"))
                software.DeleteSubKeyTree("DRAMETRO NEUE MEDIEN", false);
            using (RegistryKey software = Registry.CurrentUser.CreateSubKey("SOFTWARE"))
                software.DeleteSubKeyTree("GalvaRix", false);
        }
    }
}
