// Stand-in for the catalogue installers (not product code): writes sample catalogues into a folder
// and registers them in the registry the way their installers would.
//   SampleCatalogs.exe <folder>            DRAMETRO catalogue NORDHOLZ and Excel catalogue Holzform
//   SampleCatalogs.exe <folder> drametro2  adds a second DRAMETRO catalogue, SUEDSTERN, with no Info
//                                          row, a model without article number and a nameless collection
//   SampleCatalogs.exe --unregister        removes the registrations again (files stay)
// Under Mono the registry is a file store: HKLM in /etc/mono/registry/LocalMachine, HKCU in
// ~/.mono/registry/CurrentUser (key folders in lower case, values in values.xml).
using System;
using System.IO;
using Microsoft.Win32;

namespace SampleCatalogs
{
    static class Program
    {
        const string DrametroKey = @"SOFTWARE\DRAMETRO NEUE MEDIEN";
        const string DrametroVersionKey = DrametroKey + @"\Version 2.0";
        const string BrowserKey = @"SOFTWARE\GalvaRix\ObjectBrowser";

        static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "--unregister")
            {
                Registry.LocalMachine.DeleteSubKeyTree(DrametroKey, false);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(BrowserKey, true))
                    if (key != null) key.DeleteValue("XlsFilesPath", false);
                Console.WriteLine("unregistered");
                return 0;
            }
            if (args.Length < 1 || args.Length > 2 || (args.Length == 2 && args[1] != "drametro2"))
            {
                Console.Error.WriteLine("usage: SampleCatalogs.exe <folder> [drametro2] | --unregister");
                return 2;
            }

            string folder = Path.GetFullPath(args[0]);
            string drametroRoot = Path.Combine(folder, "DRAMETRO");
            if (args.Length == 2)
            {
                RegisterDrametro(DrametroCatalog.Suedstern(), drametroRoot);
                return 0;
            }

            RegisterDrametro(DrametroCatalog.Nordholz(), drametroRoot);

            string xlsRoot = Path.Combine(folder, "XLS");
            Console.WriteLine("Excel catalogue: " + ExcelSampleCatalog.Write(xlsRoot));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(BrowserKey))
                key.SetValue("XlsFilesPath", xlsRoot);
            Console.WriteLine(@"HKCU\" + BrowserKey + " XlsFilesPath = " + xlsRoot);
            return 0;
        }

        /// <summary>
        /// Pfad is written as on Windows, every '/' turned into '\' (the plug-in splits it at '\';
        /// under Mono it opens with MONO_IOMAP=all).
        /// </summary>
        static void RegisterDrametro(DrametroCatalog catalog, string root)
        {
            string dir = catalog.Write(root);
            string pfad = dir.Replace('/', '\\');
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DrametroVersionKey + @"\" + catalog.Name))
            {
                key.SetValue("Herstellername", catalog.Brand);
                key.SetValue("Pfad", pfad);
                key.SetValue("Bestandsnummer", "1");
            }
            Console.WriteLine("DRAMETRO catalogue: " + dir);
            Console.WriteLine(@"HKLM\" + DrametroVersionKey + @"\" + catalog.Name + ": Herstellername = " + catalog.Brand + ", Pfad = " + pfad + ", Bestandsnummer = 1");
        }
    }
}
