namespace RadiologyMeasurements.Models
{
    public class Measure : Category
    {
        public long MeasureId { get; set; }
        /// <summary>
        /// Shown in the current language.
        /// </summary>
        public bool Enable { get; set; }
    }
}
