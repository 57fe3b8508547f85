// Stand-in for WPF's System.Windows.Media.Imaging (PresentationCore), which Mono lacks: only the
// members src/PhotoOrganiser.cs uses. The EXIF date taken is read with MetadataExtractor.
using System.IO;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace System.Windows.Media.Imaging
{
    public class BitmapMetadata
    {
        // The photo's DateTimeOriginal in the current culture's layout, as WPF writes it, or null where
        // it has none.
        public string DateTaken { get; set; }
    }

    public class BitmapSource
    {
        public BitmapMetadata Metadata { get; protected set; }
    }

    public class BitmapFrame : BitmapSource
    {
        // Throws, as the real codec does, when the stream is not an image MetadataExtractor reads.
        public static BitmapFrame Create(Stream stream) {
            BitmapFrame frame = new BitmapFrame();
            frame.Metadata = new BitmapMetadata();
            foreach (MetadataExtractor.Directory dir in ImageMetadataReader.ReadMetadata(stream)) {
                DateTime taken;
                if (dir is ExifSubIfdDirectory && dir.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out taken)) {
                    frame.Metadata.DateTaken = taken.ToString();
                    break;
                }
            }
            return frame;
        }
    }
}
