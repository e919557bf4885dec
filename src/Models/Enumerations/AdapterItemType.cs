namespace RadiologyMeasurements.Models.Enumerations
{
    /// <summary>
    /// Row kinds of the About list, used as adapter view types.
    /// </summary>
    public enum AdapterItemType
    {
        WithTextView, WithTextViewIcon
    }
}
