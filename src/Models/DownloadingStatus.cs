/*
 * Four download states: none, downloading, completed and failed.
 */
namespace RadiologyMeasurements.Models
{
    public enum DownloadingStatus
    {
        None, Downloading, Completed, Failed
    }
}
