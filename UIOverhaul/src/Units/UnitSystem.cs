namespace UIOverhaul.Units
{
    /// <summary>
    /// The two unit systems UnitsManager switches between; Metric first so an unset preference
    /// reads as metric.
    /// </summary>
    public enum UnitSystem
    {
        Metric,
        Imperial
    }
}
