namespace UIOverhaul.Tools
{
    // Select comes first: the enum's default is the tool the program starts with.
    public enum ToolType
    {
        Select,
        Measure,
        CreateShape,
        ReferenceMove,
    }
}
