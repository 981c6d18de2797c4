namespace Brilenor.Bridge
{
    /// <summary>
    /// The kind of a toy's motion report. The toy's own report modes arrive by number and are cast
    /// to this type; SHAKE_TIMES is the plug-in's own, so it lies outside the toy's numbers.
    /// </summary>
    public enum BrilenorDataReportingEventType
    {
        SHAKE_TIMES = 100,
    }
}
