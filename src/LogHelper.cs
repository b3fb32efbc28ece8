/*
 * Appends a line stamped with the time and a caller label to a file named MW_ plus the current
 * yyyy-MM-dd date, in a directory fixed by the first call that supplies one.
 */
using System;
using System.IO;
namespace MagicDagger
{
    internal class LogHelper
    {
        static String thePath = "*";
        public static void WriteToFile(String errorMessage, String className, String optioPath = "*")
        {
            DateTime now = DateTime.Now;
            String todayDate = String.Format("{0:yyyy-MM-dd}", now);
            String filename = String.Format("MW_{0}.log", todayDate); filename = filename.Replace("/", "-");
            // "*" means unset: the first call passing a real directory fixes it, and later
            // arguments are ignored.
            if (thePath == "*") thePath = optioPath;
            // The directory and file name are joined directly, so the directory must end with a
            // separator.
            String path = String.Format("{0}{1}", thePath, filename);
            if (!Directory.Exists(thePath)) Directory.CreateDirectory(thePath);
            if (!File.Exists(path))File.Create(path).Close();
            using (StreamWriter sw = new StreamWriter(path, true))
            {
                sw.WriteLine(string.Format("[{0} ON {1}] : {2}", DateTime.Now, className, errorMessage));
            }
        }
    }
}
