namespace Comm
{
    /// <summary>
    /// The types of card reader whose ports Idport can map.
    /// </summary>
    public enum ShengTypes
    {
        JD100
    }
}
