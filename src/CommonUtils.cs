/*
 * Shared helpers: lenient text-to-number parsing, reading a stream to its end into one array, the
 * two directory separator characters, parsing a slice of objects into floats, appending
 * timestamped lines to a log file, and two kernel32 imports. The log file is rotated once it
 * passes 100 lines. None of these helpers keeps state of its own; the log path comes from
 * Globals.LOGFILE on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ObjectBrowser;

namespace CommonUtils
{
        internal static class ConverterExt
        {
            /// <summary>
            /// The whole string is tried first with the current culture. On a FormatException it
            /// retries with the characters before the first letter, so "12mm" gives 12, and "abc"
            /// gives an empty prefix and so 0. An OverflowException from the first attempt is not
            /// caught here and reaches the caller.
            /// </summary>
            public static double ToDouble(this string s)
            {
                double result = 0;
                try
                {
                    result = Convert.ToDouble(s);
                }
                catch (System.FormatException)
                {
                    string numericPrefix = "";
                    for (int i = 0; i < s.Length; i++)
                    {
                        if (char.IsLetter(s, i))
                        {
                            break;
                        }
                        numericPrefix += s[i];
                    }
                    try
                    {
                        result = Convert.ToDouble(numericPrefix);
                    }
                    catch (Exception)
                    {
                        result = 0;
                    }
                }
                return result;
            }

            /// <summary>
            /// Reads from the stream's current position until Read returns 0. Each chunk of up to
            /// 4096 bytes makes a new array of the combined length and copies old and new bytes
            /// into it. An empty stream gives an empty array, and the stream is left open.
            /// </summary>
            public static byte[] StreamToByteArray(Stream stream)
            {
                byte[] buffer = new byte[0];
                byte[] bufferoldplusnew = new byte[0];
                // This is the total data array
                byte[] readbuffer = new byte[4096];
                // This is a temporary made storage that can take up to 4096 bytes. The data read, will be fetched here first
                int bytesRead = 0;

                while ((bytesRead = stream.Read(readbuffer, 0, readbuffer.Length)) > 0)
                {
                    bufferoldplusnew = new byte[buffer.Length + bytesRead];
                    buffer.CopyTo(bufferoldplusnew, 0);
                    Array.Copy(readbuffer, 0, bufferoldplusnew, buffer.Length, bytesRead);
                    buffer = bufferoldplusnew;
                }
                return buffer;
            }
        }

        internal static class Path
        {
            /// <summary>
            /// Both separator kinds, so TrimEnd can strip trailing slashes of either kind in one
            /// call.
            /// </summary>
            public static readonly char[] DirectorySeparatorCharacters = { System.IO.Path.DirectorySeparatorChar,
                                                                           System.IO.Path.AltDirectorySeparatorChar };
        }

        internal static class Conversions
        {
            public static float[] ToFloatArray(object[] input, int first, int length)
            {
                float[] result = new float[length];
                for (int i = 0; i < length; i++)
                {
                    // Element first+i lands in slot i, parsed from its ToString text with the
                    // current culture. A null element, text that does not parse, or a range past
                    // the end of input throws.
                    result[i] = float.Parse(input[i + first].ToString());
                }
                return result;
            }
        }

        internal static class LogWriter
        {
            // write to logfile
            public static bool WriteToLog(string msg)
            {
                // The result is true on every path, because the catch swallows every exception.
                string logFilePath = Globals.LOGFILE;
                string logString = DateTime.Now.ToString() + " : " + msg;

                try
                {
                    if (File.Exists(logFilePath))
                    {
                        // check for number of entries
                        StreamReader sr = new StreamReader(logFilePath);
                        // The file is read through once only to count its lines, which decides
                        // between rotating and appending.
                        int lineCount = 0;
                        while (!sr.EndOfStream)
                        {
                            sr.ReadLine();
                            lineCount++;
                        }
                        sr.Close();

                        // if logfile gets too big
                        if (lineCount > 100)
                        {
                            // backup
                            // Inserts "_old" four characters before the end, so "ob.log" becomes
                            // "ob_old.log"; this fits a three-letter extension.
                            String backupFileName = logFilePath.Insert(logFilePath.Length - "_old".Length, "_old");
                            // The copy overwrites any earlier backup, so only one old generation
                            // is kept; the new file then starts with just this entry.
                            File.Copy(logFilePath, backupFileName, true);

                            // delete File
                            File.Delete(logFilePath);

                            // create new File
                            FileStream fs = File.Create(logFilePath);
                            fs.Close();

                            // write timestamp
                            StreamWriter sw = new StreamWriter(logFilePath);
                            sw.WriteLine(logString);
                            sw.Close();
                        }
                        else
                        {
                            // write timestamp
                            StreamWriter sw = new StreamWriter(logFilePath, true);
                            sw.WriteLine(logString);
                            sw.Close();
                        }
                    }
                    else
                    {
                        FileStream fs = File.Create(logFilePath);
                        fs.Close();

                        // For a missing log, the entry becomes the first line of a new file.
                        StreamWriter sw = new StreamWriter(logFilePath);
                        sw.WriteLine(logString);
                        sw.Close();
                    }
                }
                catch(Exception )
                {

                }
                return true;
            }
        }

        internal static class Interop
        {
            [DllImport("kernel32.dll")]
            public static extern bool Beep(Int32 freq, Int32 duration);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetModuleHandle(string lpModuleName);
        }
}
