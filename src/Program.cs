/*
 * Main needs at least SOURCE and DESTINATION, passes them to PhotoOrganiser.Organise with
 * recursion on only when the third argument is exactly "-r", and returns 1 for bad usage or a
 * missing folder.
 */
using System;
using System.IO;

namespace PhotoOrg
{
    public class Program
    {
        public static int Main(string[] args) {
            if (args.Length < 2) {
                Console.WriteLine("Usage: PhotoOrg SOURCE DESTINATION [-r]");
                return 1;
            }
            try {
                new PhotoOrganiser().Organise(args[0], args[1], args.Length > 2 && args[2] == "-r");
            } catch (DirectoryNotFoundException) {
                Console.WriteLine("SOURCE and DESTINATION must both be existing folders.");
                return 1;
            }
            return 0;
        }
    }
}
