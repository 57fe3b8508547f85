/*
 * Copies JPEG photos from a source folder, and optionally all its subfolders, into a date-based
 * folder tree under a destination folder. The string overload checks that both folders exist and
 * hands off to the DirectoryInfo overload, which picks out the photos, sorts each one and recurses
 * with the same destination. For each photo, the taken date is read from embedded metadata,
 * normalised to a day-first layout and parsed into a DateTime; the default DateTime is used when
 * none can be read. That date gives a YYYY\MM\DD folder and an HHMMSS file name, a clashing name
 * gets a numeric suffix, and the photo is copied, not moved.
 */
using System;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace PhotoOrg
{
    public class PhotoOrganiser
    {
        /// <summary>
        /// Both folders must already exist; if either is missing, DirectoryNotFoundException is
        /// thrown before any file is read.
        /// </summary>
        public void Organise(string dir, string dest, bool recursive) {
            DirectoryInfo d;
            DirectoryInfo dest_info;
            if (Directory.Exists(dir)) {
                d = new DirectoryInfo(dir);
            } else {
                throw new DirectoryNotFoundException();
            }

            if (Directory.Exists(dest)) {
                dest_info = new DirectoryInfo(dest);
            } else {
                throw new DirectoryNotFoundException();
            }
            Organise(d, dest_info, recursive);
        }

        public void Organise(DirectoryInfo d, DirectoryInfo dest, bool recursive) {
            FileInfo[] files = d.GetFiles();
            for (int i = 0; i < files.Length; i++) {
                FileInfo f = files[i];
                // Lower-casing the extension lets ".JPG" and ".Jpeg" match too; every other file
                // is skipped.
                switch (f.Extension.ToLower()) {
                    case ".jpg":
                    case ".jpeg":
                        SortFile(f, dest);
                        break;
                    default:
                        break;
                }
            }

            // Subfolders are visited depth-first, after the folder's own files, and all of them
            // feed the same destination tree.
            if (recursive) {
                DirectoryInfo[] subs = d.GetDirectories();
                for (int j = 0; j < subs.Length; j++) {
                    Organise(subs[j], dest, recursive);
                }
            }
        }

        public DateTime GetDate(FileInfo f) {
            // The file is opened read-only with read sharing, so other readers can still open it
            // while its metadata is read.
            FileStream stream = new FileStream(f.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            BitmapSource img = BitmapFrame.Create(stream);
            BitmapMetadata md = (BitmapMetadata)img.Metadata;
            // A frame with no metadata leaves date null, which the match below treats as an empty
            // string.
            string date = md != null ? md.DateTaken : null;
            stream.Close();
            Int32 d;
            Int32 m;
            Int32 y;
            Int32 h;
            Int32 min;
            Int32 sec;
            // This value stays 1 January 0001 00:00:00 unless the match succeeds, so an unreadable
            // photo lands at 0001\01\01\000000.jpg.
            DateTime dt = new DateTime();

            // DateTaken is written in the current culture's layout: it is read back in that culture
            // and matched as dd/MM/yyyy HH:mm:ss; a string that is no date fails the match and the
            // photo falls back to the default date.
            DateTime taken;
            if (DateTime.TryParse(date, out taken)) {
                date = taken.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            string pattern = "(?<day>\\d\\d)/(?<month>\\d\\d)/(?<year>\\d\\d\\d\\d) (?<hour>\\d\\d):(?<minute>\\d\\d):(?<second>\\d\\d)";
            Regex r = new Regex(pattern);
            Match match = r.Match(date ?? "");
            if (match.Success) {
                d = Convert.ToInt32(match.Groups["day"].Value);
                m = Convert.ToInt32(match.Groups["month"].Value);
                y = Convert.ToInt32(match.Groups["year"].Value);
                h = Convert.ToInt32(match.Groups["hour"].Value);
                min = Convert.ToInt32(match.Groups["minute"].Value);
                sec = Convert.ToInt32(match.Groups["second"].Value);
                // The parts are printed unpadded, e.g. 7/3/2021 9:5:0.
                Console.WriteLine("{0}/{1}/{2} {3}:{4}:{5}", d, m, y, h, min, sec);
                dt = new DateTime(y, m, d, h, min, sec);
            } else {
                Console.WriteLine("Couldn't get metadata");
            }
            return dt;
        }

        // Assign a photo a directory. Format is YYYY/MM/DD/HHMMSS.jpg
        public void SortFile(FileInfo f, DirectoryInfo dest) {
            DateTime mdate = GetDate(f);
            // The order fixes the indexes used below: 0 is the year, 1 the month, 2 the day, 3 the
            // hour, 4 the minute and 5 the second.
            Int32[] mdarray = { mdate.Year, mdate.Month, mdate.Day, mdate.Hour, mdate.Minute, mdate.Second };
            string[] md = new string[mdarray.Length];
            for (int i = 0; i < mdarray.Length; i++) {
                // Pads each part to two digits, so 7 becomes "07" and 2023 stays "2023"; the year
                // is then padded to four digits below, so year 1 becomes "0001".
                if (mdarray[i] < 10) {
                    md[i] = "0" + mdarray[i].ToString();
                } else {
                    md[i] = mdarray[i].ToString();
                }
            }
            md[0] = mdate.Year.ToString("0000");

            string path_destination = dest.FullName;
            // Separators are written as backslashes, e.g. D:\Photos\2021\03\07.
            path_destination += "\\" + md[0]; // YYYY
            path_destination += "\\" + md[1]; // MM
            path_destination += "\\" + md[2]; // DD
            string file_name = md[3];
            file_name += md[4];
            file_name += md[5];
            file_name += ".jpg";
            DirectoryInfo path = new DirectoryInfo(path_destination);

            if (!path.Exists) {
                // Create also makes any missing parent folders, so the year and month levels
                // appear as needed.
                path.Create();
            }

            path_destination = path_destination + "\\" + file_name;
            FileInfo new_file = new FileInfo(path_destination);
            // For example, if 091500.jpg exists, the names 091500.0.jpg, 091500.1.jpg and so on
            // are tried until one is free.
            if (new_file.Exists) {
                string testPath = "";
                bool finished = false;
                string basePath = new_file.DirectoryName + "\\" + Path.GetFileNameWithoutExtension(new_file.FullName);
                for (int i = 0; !finished; i++) {
                    testPath = basePath + "." + i + new_file.Extension;
                    new_file = new FileInfo(testPath);
                    if (!new_file.Exists) {
                        finished = true;
                    }
                }

                Console.WriteLine("testPath is {0}", testPath);
            }
            // The photo is copied rather than moved, so the source folder is left unchanged.
            File.Copy(f.FullName, new_file.FullName);
        }
    }
}
