/*
 * Id, name and description of one reference, as ReferenceViewModel lists them.
 */
namespace RadiologyMeasurements.Models
{
    public class Reference
    {
        public long ReferenceId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
