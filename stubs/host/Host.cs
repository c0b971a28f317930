// A stand-in for the CAD host program, for running the plug-in off Windows. It does the host's
// part and no more: loads the host's exports (libadxhost.so) into the process's global scope,
// opens the browser (ObjectBrowserClass) and makes the design-center calls (ALDCSupport).
//
//   Host.exe <workingDir> [browser]
// Commands on stdin, one a line, until EOF or "quit":
//   browser | start | stop | providers | query <pattern> | querycoll <pattern>
//   manufacturer <path> | collection <path>|<id> | find <pattern> | download <path>|<objectID>
// A path is the rest of the line (it may hold spaces); two-argument commands split at the last '|'.
using System;
using System.IO;
using System.Runtime.InteropServices;
using ObjectBrowser;

static class Host
{
    const int RTLD_NOW = 2, RTLD_GLOBAL = 0x100;

    [DllImport("libdl.so.2")]
    static extern IntPtr dlopen(string path, int flags);

    [DllImport("libdl.so.2")]
    static extern IntPtr dlerror();

    static string _dir;
    static ALDCSupport _dc;

    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Host.exe <workingDir> [browser]");
            return 2;
        }
        _dir = Path.GetFullPath(args[0]);
        if (_dir[_dir.Length - 1] != Path.DirectorySeparatorChar)
            _dir += Path.DirectorySeparatorChar;
        Directory.CreateDirectory(_dir);

        string lib = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libadxhost.so");
        if (dlopen(lib, RTLD_NOW | RTLD_GLOBAL) == IntPtr.Zero)
        {
            Console.Error.WriteLine("cannot load " + lib + ": " + Marshal.PtrToStringAnsi(dlerror()));
            return 1;
        }

        // The plug-in's files (previews, caches, exports) go under the working dir for the design
        // center too, so it is set once at start, as well as before each browser run.
        NewBrowser();

        if (args.Length > 1 && args[1] == "browser")
            Run("browser");

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            Run(line.Trim());
        return 0;
    }

    static void Run(string line)
    {
        if (line.Length == 0)
            return;
        int sp = line.IndexOf(' ');
        string cmd = sp < 0 ? line : line.Substring(0, sp);
        string arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        Console.WriteLine("> " + line);

        if (cmd == "browser")
        {
            NewBrowser().Run();
            Console.WriteLine("browser closed");
            return;
        }

        if (_dc == null)
            _dc = new ALDCSupport();
        string first, second;
        Split(arg, out first, out second);
        switch (cmd)
        {
            case "start": _dc.StartSession(); break;
            case "stop": _dc.StopSession(); break;
            case "query": _dc.ExecuteQuery(arg, false); PrintResults(); break;
            case "querycoll": _dc.ExecuteQuery(arg, true); PrintResults(); break;
            case "find": _dc.Find(arg); PrintResults(); break;
            case "collection": _dc.ExtractCollection(first, second); PrintResults(); break;
            case "download": _dc.DownloadObjectIntoArchLine(first, second); break;
            case "providers":
                int n = _dc.GetProviderCount();
                Console.WriteLine("providers: " + n);
                _dc.ResetItemCounter();
                for (int i = 0; i < n; i++, _dc.IncItemCounter())
                    Console.WriteLine("provider " + i + ": logo=" + _dc.GetNextDataProviderLogo()
                        + " path=" + _dc.GetNextDataProviderPath());
                break;
            case "manufacturer":
                _dc.ExtractManufacturer(arg);
                int c = _dc.GetCollectionCountFromManufacturer();
                Console.WriteLine("collections: " + c);
                _dc.ResetItemCounter();
                for (int i = 0; i < c; i++, _dc.IncItemCounter())
                    Console.WriteLine("collection " + i + ": name=" + _dc.GetNextCollectionNameFromManufacturer()
                        + " id=" + _dc.GetNextCollectionIDFromManufacturer());
                break;
            default: Console.WriteLine("unknown command: " + cmd); return;
        }
        Console.WriteLine("ok");
    }

    static ObjectBrowserClass NewBrowser()
    {
        ObjectBrowserClass browser = new ObjectBrowserClass();
        browser.SetWorkingDir(_dir);
        browser.SetVersion(1);
        return browser;
    }

    // The models the last query, find or collection left in the providers, as the design center reads them.
    static void PrintResults()
    {
        int n = _dc.GetFindResultCount();
        Console.WriteLine("results: " + n);
        _dc.ResetItemCounter();
        for (int i = 0; i < n; i++, _dc.IncItemCounter())
        {
            string[] sheet = _dc.GetNextFindResultDataSheet();
            Console.WriteLine("result " + i + ": name=" + _dc.GetNextFindResultName()
                + " id=" + _dc.GetNextFindResultID()
                + " provider=" + _dc.GetNextFindResultDataProvider()
                + " logo=" + _dc.GetNextFindResultDefaultLogo()
                + " preview=" + _dc.GetNextFindResultPreview()
                + " datasheet=" + (sheet == null ? "(none)" : string.Join(" | ", sheet)));
        }
    }

    static void Split(string arg, out string first, out string second)
    {
        int bar = arg.LastIndexOf('|');
        first = bar < 0 ? arg : arg.Substring(0, bar).Trim();
        second = bar < 0 ? "" : arg.Substring(bar + 1).Trim();
    }
}
