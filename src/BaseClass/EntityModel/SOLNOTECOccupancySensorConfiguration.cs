/*
 * Two occupancy sensor configuration enums, each with its own SOLNOTECApi text; in each, the first
 * member (Disabled or LocallySet) is 0 and is the default.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("occupancySensorConfiguration:IndicatorOperation")]
    public enum SOLNOTECOccupancySensorConfigurationIndicatorOperation
    {
        Disabled,
        FollowsMotion,
    }
    [SOLNOTECApi("occupancySensorConfiguration:TimeoutType")]
    public enum SOLNOTECOccupancySensorConfigurationTimeoutType
    {
        LocallySet,
        ProgrammaticallySet,
    }
}
