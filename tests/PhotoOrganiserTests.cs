/*
 * Tests of PhotoOrganiser and Program.Main: xUnit builds a new instance per test, so each test
 * gets fresh random temp source and destination folders from the field initialisers, and Dispose
 * deletes both. Photos are copied from a data folder beside the test assembly, and Filed lists
 * what was filed so it can be compared with expected year/month/day/time paths.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace PhotoOrg
{
    public class PhotoOrganiserTests : IDisposable
    {
        static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        readonly string source = NewFolder();
        readonly string dest = NewFolder();

        static string NewFolder() {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        public void Dispose() {
            Directory.Delete(source, true);
            Directory.Delete(dest, true);
        }

        void AddPhoto(string data, string name) {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(source, name)));
            File.Copy(Path.Combine(Data, data), Path.Combine(source, name));
        }

        string[] Filed() {
            // Substring drops dest and its separator, so dest + "/2023/07/13/123456.jpg" becomes
            // "2023/07/13/123456.jpg"; sorting makes the comparison independent of enumeration
            // order.
            return Directory.GetFiles(dest, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(dest.Length + 1)).OrderBy(f => f).ToArray();
        }

        /// <summary>
        /// Three copies of one dated photo: two at top level, one with an upper-case JPEG
        /// extension, and one in a subfolder. A text file that no expected result includes is added
        /// alongside.
        /// </summary>
        void AddOneLevelSource() {
            AddPhoto("dated.jpg", "a.jpg");
            AddPhoto("dated.jpg", "b.JPEG");
            File.WriteAllText(Path.Combine(source, "notes.txt"), "not a photo");
            AddPhoto("dated.jpg", Path.Combine("sub", "c.jpg"));
        }

        [Fact]
        public void OrganiseFilesOneLevelByDateKeepingBothOfOneSecond() {
            AddOneLevelSource();
            new PhotoOrganiser().Organise(source, dest, false);
            // Without recursion only a.jpg and b.JPEG are filed. Both share one date taken to the
            // second, so the second file gets ".0" and both end in ".jpg".
            Assert.Equal(new[] { "2023/07/13/123456.0.jpg", "2023/07/13/123456.jpg" }, Filed());
        }

        [Fact]
        public void StartWithRecursiveFilesSubfoldersToo() {
            AddOneLevelSource();
            Assert.Equal(0, Program.Main(new[] { source, dest, "-r" }));
            // Recursion adds sub/c.jpg as the third clash, numbered ".1".
            Assert.Equal(new[] { "2023/07/13/123456.0.jpg", "2023/07/13/123456.1.jpg", "2023/07/13/123456.jpg" }, Filed());
        }

        [Fact]
        public void GetDateReadsDateTakenInMonthFirstCultureAndClosesPhoto() {
            string photo = Path.Combine(Data, "dated.jpg");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The stub writes DateTaken in the current culture's layout, so en-US gives a
            // month-first string for GetDate to parse.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try {
                DateTime taken = new PhotoOrganiser().GetDate(new FileInfo(photo));
                // FileShare.None fails if GetDate left the photo open.
                new FileStream(photo, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                Assert.Equal(new DateTime(2023, 7, 13, 12, 34, 56), taken);
            } finally {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UndatedPhotoIsFiledUnderYearOne() {
            AddPhoto("undated.jpg", "u.jpg");
            new PhotoOrganiser().Organise(source, dest, false);
            // A photo without a date taken is expected at DateTime.MinValue.
            Assert.Equal(new[] { "0001/01/01/000000.jpg" }, Filed());
        }

        [Fact]
        public void MissingSourceOrDestinationThrows() {
            // This path lies inside an empty source folder, so it never exists; it is tried as
            // each argument in turn.
            string missing = Path.Combine(source, "missing");
            Assert.Throws<DirectoryNotFoundException>(() => new PhotoOrganiser().Organise(missing, dest, false));
            Assert.Throws<DirectoryNotFoundException>(() => new PhotoOrganiser().Organise(source, missing, false));
        }
    }
}
