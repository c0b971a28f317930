/*
 * Stores cache files as parts of a zip package named data.pkg in the same directory as the
 * requested path, so C:\cache\12.txt maps to a part named after 12.txt inside C:\cache\data.pkg.
 * Packages are opened read-write on first use and kept in a static dictionary keyed by package
 * path, and every public static method locks that dictionary while it works. The public methods
 * swallow failures and return an empty, false or null result, and the private overloads do the
 * part work. Zip.File wraps a file extracted to disk and deletes it on Dispose.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;

namespace ObjectBrowser
{
    static class Zip
    {
        /// <summary>
        /// Only CreatePackage adds entries, and this class never removes any, so each package stays
        /// open once it has been used.
        /// </summary>
        static Dictionary<string /*package*/, ZipPackage> _listPackages = new Dictionary<string, ZipPackage>();

        static void Flush()
        {
            /*
             * Flush all open packages
             */
            foreach (KeyValuePair<string, ZipPackage> pair in _listPackages)
            {
                pair.Value.Flush();
            }
        }

        /// <summary>
        /// OpenOrCreate creates an empty package file if none exists. Any failure is replaced by a
        /// plain Exception, which the public callers catch.
        /// </summary>
        static ZipPackage CreatePackage(string strPackage)
        {
            try
            {
                ZipPackage package = (ZipPackage)Package.Open(strPackage,
                FileMode.OpenOrCreate,
                FileAccess.ReadWrite);

                _listPackages[strPackage] = package;

                return package;
            }
            catch (Exception)
            {
                throw new Exception("Package file open failed!");
            }
        }

        /// <summary>
        /// Reuses an already open package, so two calls for the same directory share one ZipPackage
        /// instance.
        /// </summary>
        static ZipPackage GetPackage(string strPackage)
        {
            try
            {
                if (_listPackages.ContainsKey(strPackage))
                {
                    return _listPackages[strPackage];
                }

                return CreatePackage(strPackage);
            }
            catch (Exception)
            {
                throw new Exception("GetPackage failed!");
            }
        }

        /// <summary>
        /// Checks the dictionary before the disk, so IsFileExists never creates a package file just
        /// to answer a query.
        /// </summary>
        static bool IsPackageExists(string strPackage)
        {
            if (_listPackages.ContainsKey(strPackage))
            {
                return true;
            }

            return System.IO.File.Exists(strPackage);
        }

        static bool IsFileExists(ZipPackage package, string strFilename)
        {
            // Only the file name is used, because the directory has already chosen the package.
            Uri uri = PackUriHelper.CreatePartUri(new Uri(".\\" + Path.GetFileName(strFilename), UriKind.Relative));
            return package.PartExists(uri);
        }

        static Uri CreateUri(ZipPackage package, string strFilename)
        {
            return PackUriHelper.CreatePartUri(new Uri(".\\" + Path.GetFileName(strFilename), UriKind.Relative));
        }

        /// <summary>
        /// Writes the part over any existing file at strTargetPath, which is the requested path
        /// itself, next to data.pkg. A missing part returns an empty File instead.
        /// </summary>
        static Zip.File GetFile(ZipPackage package, Uri uriFile, string strTargetPath)
        {
            if (!package.PartExists(uriFile))
            {
                return new Zip.File();
            }

            PackagePart part = package.GetPart(uriFile);

            using (FileStream fs = new FileStream(strTargetPath, FileMode.Create))
            {
                Stream partStream = part.GetStream();
                partStream.CopyTo(fs);
                partStream.Close();
                fs.Flush();
                fs.Close();
                return new Zip.File(strTargetPath);
            }
        }

        /// <summary>
        /// Returns "" when the part is missing, so callers cannot tell a missing entry from an
        /// empty one.
        /// </summary>
        static string GetFileAsString(ZipPackage package, Uri uriFile)
        {
            if (!package.PartExists(uriFile))
            {
                return "";
            }

            PackagePart part = package.GetPart(uriFile);

            Stream partStream = part.GetStream();

            string result;
            // Text is stored in the system default code page (AddFile), so it is read back in it.
            using (StreamReader rdr = new StreamReader(partStream, System.Text.Encoding.Default))
            {
                result = rdr.ReadToEnd();
            }

            return result;
        }

        /// <summary>
        /// Returns the part's stream while it is still open; the caller must close it.
        /// </summary>
        static Stream GetFileAsStream(ZipPackage package, Uri uriFile)
        {
            if (!package.PartExists(uriFile))
            {
                return null;
            }

            PackagePart part = package.GetPart(uriFile);

            return part.GetStream();
        }

        /// <summary>
        /// An existing part is deleted first, so adding the same name again replaces the content.
        /// Flush writes the package to disk after each add.
        /// </summary>
        static void AddFile(ZipPackage package, string strFilename, Stream inStream, CompressionOption compressionLevel)
        {
            Uri uriFile = CreateUri(package, strFilename);
            if (package.PartExists(uriFile))
            {
                package.DeletePart(uriFile);
            }

            PackagePart part = package.CreatePart(uriFile, "", compressionLevel);
            using (Stream outputStream = part.GetStream())
            {
                inStream.CopyTo(outputStream);
            }

            package.Flush();
        }

        /// <summary>
        /// Same as the stream overload, but it reads the content from strSourcePath.
        /// </summary>
        static void AddFile(ZipPackage package, Uri uriFile, string strSourcePath, CompressionOption compressionLevel)
        {
            if (package.PartExists(uriFile))
            {
                package.DeletePart(uriFile);
            }

            PackagePart part = package.CreatePart(uriFile, "", compressionLevel);

            using (Stream fs = new FileStream(strSourcePath, FileMode.Open, FileAccess.Read))
            {
                using (Stream partStream = part.GetStream())
                {
                    fs.CopyTo(partStream);
                }
            }

            package.Flush();
        }

        /// <summary>
        /// Returns an empty File if any step fails.
        /// </summary>
        public static Zip.File GetFile(string strPath)
        {
            try
            {
                lock (_listPackages)
                {
                    string packagePath = Path.GetDirectoryName(strPath) + @"\data.pkg";

                    ZipPackage package = GetPackage(packagePath);

                    Uri uri = CreateUri(package, strPath);

                    return GetFile(package, uri, strPath);
                }
            }
            catch (Exception)
            {

            }
            return new Zip.File();
        }

        public static string GetFileAsString(string strPath)
        {
            try
            {
                lock (_listPackages)
                {
                    string packagePath = Path.GetDirectoryName(strPath) + @"\data.pkg";

                    ZipPackage package = GetPackage(packagePath);

                    Uri uri = CreateUri(package, strPath);

                    return GetFileAsString(package, uri);
                }
            }
            catch (Exception)
            {

            }

            return "";
        }

        public static Stream GetFileAsStream(string strPath)
        {
            try
            {
                lock (_listPackages)
                {
                    string packagePath = Path.GetDirectoryName(strPath) + @"\data.pkg";

                    ZipPackage package = GetPackage(packagePath);

                    Uri uri = CreateUri(package, strPath);

                    return GetFileAsStream(package, uri);
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Reads the file at strPath itself and stores it as the part named after that file.
        /// </summary>
        public static void AddFile(string strPath, CompressionOption compressionLevel)
        {
            try
            {
                lock (_listPackages)
                {
                    string packagePath = Path.GetDirectoryName(strPath) + @"\data.pkg";

                    ZipPackage package = GetPackage(packagePath);

                    using (Stream stream = new FileStream(strPath, FileMode.Open, FileAccess.Read))
                    {
                        AddFile(package, strPath, stream, compressionLevel);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public static void AddFile(string strPath, string strData, CompressionOption compressionLevel)
        {
            try
            {
                lock (_listPackages)
                {
                    string packagePath = Path.GetDirectoryName(strPath) + @"\data.pkg";

                    ZipPackage package = GetPackage(packagePath);

                    // Text is stored in the system default code page, and GetFileAsString reads it
                    // back in the same code page.
                    byte[] byteData = System.Text.Encoding.Default.GetBytes(strData);

                    using (Stream stream = new MemoryStream(byteData))
                    {
                        AddFile(package, strPath, stream, compressionLevel);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Copies the stream from its current position; the caller keeps ownership and disposes it.
        /// </summary>
        public static void AddFile(string strPath, Stream stream, CompressionOption compressionLevel)
        {
            try
            {
                lock (_listPackages)
                {
                    string packagePath = Path.GetDirectoryName(strPath) + @"\data.pkg";

                    ZipPackage package = GetPackage(packagePath);

                    AddFile(package, strPath, stream, compressionLevel);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns false without opening anything when no package exists, in memory or on disk.
        /// Otherwise it opens and caches the package before testing for the part.
        /// </summary>
        public static bool IsFileExists(string strPath)
        {
            try
            {
                lock (_listPackages)
                {
                    string packagePath = Path.GetDirectoryName(strPath) + @"\data.pkg";

                    if (!IsPackageExists(packagePath))
                    {
                        return false;
                    }

                    ZipPackage package = GetPackage(packagePath);

                    return IsFileExists(package, strPath);
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// _strPath is "" when no file is held. Dispose deletes the held file if it still exists.
        /// </summary>
        public class File :IDisposable
        {
            public File()
            {
                _strPath = "";
            }

            /// <summary>
            /// Keeps the path only if the file exists, so Dispose never tries to delete a path that
            /// was missing at construction.
            /// </summary>
            public File(string strPath)
            {
                if (System.IO.File.Exists(strPath))
                {
                    _strPath = strPath;
                }
                else
                {
                    _strPath = "";
                }
            }

            public void Dispose()
            {
                if (_strPath.Length > 0 && System.IO.File.Exists(_strPath))
                {
                    System.IO.File.Delete(_strPath);
                }
            }

            string _strPath;
        }
    };
}
