/*
 * Pairs an image's data stream with its file name as one input value.
 */
using System.IO;

namespace ProjectHours.Services.Input
{
    public class ImageFile
    {
        public Stream Image { get; set; }
        public string FileName { get; set; }
    }
}
