/*
 * Pairs a file name with its MD5 text; the empty constructor leaves both null until they are set
 * through the properties.
 */
namespace RadiologyMeasurements.Models
{
    public class Image : IImage
    {
        public string Filename { get; set; }
        public string MD5 { get; set; }

        public Image()
        {
        }

        public Image(string filename, string md5)
        {
            Filename = filename;
            MD5 = md5;
        }
    }
}
