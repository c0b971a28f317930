/*
 * Adds path and directory helpers to System.IO: a recursive directory copy, splitting a backslash
 * path at its first segment, and creating the directory part of a path when it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.IO
{
    public static class DirectoryExt
    {
        /// <summary>
        /// Subfolders are recreated and filled first, then this folder's files are copied. CopyTo
        /// without overwrite throws if a target file already exists.
        /// </summary>
        public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(System.IO.Path.Combine(target.FullName, file.Name));
        }
    }

    public static class PathExt
    {
        /// <summary>
        /// Drops everything up to the first backslash: a\b\c gives b\c, and a path with no
        /// backslash gives an empty string.
        /// </summary>
        public static string CutPathRoot(string path)
        {
            string[] splittedPath = path.Split('\\');
            string relativePath = "";
            for (int i = 1; i < splittedPath.Count(); i++)
            {
                relativePath += splittedPath[i];
                if (i < (splittedPath.Count() - 1))
                {
                    relativePath += '\\';
                }
            }

            return relativePath;
        }

        /// <summary>
        /// Returns the text before the first backslash; a path with no backslash comes back whole.
        /// </summary>
        public static string GetPathRoot(string path)
        {
            string[] splittedPath = path.Split('\\');
            return splittedPath[0];
        }

        /// <summary>
        /// GetDirectoryName drops the last segment, so C:\p\q\ creates C:\p\q but C:\p\q creates
        /// C:\p. The result is true only when a directory was created; an existing one or any error
        /// gives false.
        /// </summary>
        public static bool CreatePathIfNeed(string pathToCreate)
        {
            try
            {
                // in case a file path has been passed - cut off the filenam and extention if any
                pathToCreate = Path.GetDirectoryName(pathToCreate);

                if (Directory.Exists(pathToCreate))
                    return false;
                else
                {
                    Directory.CreateDirectory(pathToCreate);
                    return true;
                }
            }
            catch (Exception)
            {
                // Incovrect path values should be the only possible source of exception
                return false;
            }
        }
    }
}
