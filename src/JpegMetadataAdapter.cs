/*
 * Opens a JPEG, keeps its first frame and an editable copy of its metadata, and writes the frame
 * back with that metadata to the same path or another one. Save and SaveAs both reuse the frame
 * decoded by the constructor.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace SELLALIN
{
    public class JpegMetadataAdapter
    {
        private readonly string path;

        private BitmapFrame frame;

        public readonly BitmapMetadata Metadata;

        public JpegMetadataAdapter(string path)
        {
            this.path = path;

            frame = getBitmapFrame(path);

            // Metadata read from a decoded frame is frozen, so it is cloned to allow edits before
            // saving.
            Metadata = (BitmapMetadata)frame.Metadata.Clone();
        }

        public void Save()
        {
            SaveAs(path);
        }

        public void SaveAs(string path)
        {
            var encoder = new JpegBitmapEncoder();

            encoder.Frames.Add(BitmapFrame.Create(frame, frame.Thumbnail, Metadata, frame.ColorContexts));

            using (Stream stream = File.Open(path, FileMode.Create, FileAccess.ReadWrite))
            {
                encoder.Save(stream);
            }
        }

        private BitmapFrame getBitmapFrame(string path)
        {
            BitmapDecoder decoder = null;

            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // OnLoad reads the whole image before the stream closes, so the source file can
                // later be overwritten by Save.
                decoder = new JpegBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }

            return decoder.Frames[0];
        }
    }
}
