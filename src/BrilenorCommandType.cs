namespace Brilenor.Bridge
{
    /// <summary>
    /// What a command asks of a toy: one of its motors, or one of its readings.
    /// </summary>
    public enum BrilenorCommandType
    {
        VIBTATE,
        VIBTATE1,
        VIBTATE2,
        VIBTATE3,
        ROTATE,
        PUMP,
        THRUSTRING,
        FINGERING,
        DEPTH,
        GET_BATTERY,
        GET_DEVICETYPE,
        CHECK_DATAREPORTING,
    }
}
