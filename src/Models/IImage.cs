/*
 * Image contract: a file name plus its MD5 checksum string.
 */
namespace RadiologyMeasurements.Models
{
    public interface IImage
	{
        string Filename { get; set; }
        string MD5 { get; set; }
	}
}
