// Stand-in for the installed program's backup tool: -b -f:FILE copies the file "configuration"
// beside this program to FILE, -r -f:FILE copies FILE back over it; other flags are ignored.
using System;
using System.IO;

namespace BackupCmd
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string configuration = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuration");
            bool backup = Array.IndexOf(args, "-b") >= 0;
            bool restore = Array.IndexOf(args, "-r") >= 0;
            string file = Array.Find(args, a => a.StartsWith("-f:"));
            if (file == null || backup == restore)
            {
                Console.Error.WriteLine("usage: backupcmd -b|-r -f:FILE");
                return 2;
            }
            file = file.Substring(3);
            string from = backup ? configuration : file;
            string to = backup ? file : configuration;
            if (!File.Exists(from))
            {
                Console.Error.WriteLine("backupcmd: " + from + " not found");
                return 1;
            }
            File.Copy(from, to, true);
            return 0;
        }
    }
}
