namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// always is 0, and none is 0 in SOLNOTECLockError.
    /// </summary>
    public enum SOLNOTECLockAccess
    {
        always,
        weekly,
        weeklyWithDuration,
        temporary,
    }
    public enum SOLNOTECLockError
    {
        none,
        timedOut,
        invalidPin,
        duplicatePin,
        maxUserLimitReached,
        userNotFound,
        other,
    }
}
