using System;
using System.IO;

namespace Tai
{
    public static class DirFile
    {
        /// <summary>
        /// The path of a file in the program's own folder.
        /// </summary>
        public static string GetRootPath(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
    }
}
