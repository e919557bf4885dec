/*
 * One item of a measure, linked to it by MeasureId and placed by Rank, carrying Data, its MD5 text
 * and an ItemType.
 */
namespace RadiologyMeasurements.Models
{
    public class MeasureItem
    {
        public long Id { get; set; }
        public long MeasureId { get; set; }
        public long Rank { get; set; }
        public string Data { get; set; }
        public string MD5 { get; set; }
        public ItemType Type { get; set; }
    }
}
