/*
 * Static helpers that read a file as UTF-8 text and write text to a file; the public methods check
 * their arguments, then delegate to private helpers whose using blocks close the stream.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.IO;

namespace ComponenteBroker
{
    class UtilFile
    {
        static string InternalReadAllText(string path, Encoding encoding)
        {
            using (StreamReader sr = new StreamReader(path, encoding))
            {
                return sr.ReadToEnd();
            }
        }
        public static string ReadAllText(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            // An empty path returns an empty string without touching the disk.
            if (path.Length == 0)
            {
                return "";
            }
            return InternalReadAllText(path, Encoding.UTF8);
        }

        static void InternalWriteAllText(string text, string path)
        {
            using (StreamWriter sw = new StreamWriter(path))
            {
                // WriteLine adds a line terminator after the text, and this StreamWriter
                // constructor overwrites any existing file.
                sw.WriteLine(text);
            }
        }

        public static void WriteAllText(string text, string path)
        {
            if (text == null || path == null)
            {
                throw new ArgumentNullException("path or text");
            }
            InternalWriteAllText(text, path);

        }


    }
}
