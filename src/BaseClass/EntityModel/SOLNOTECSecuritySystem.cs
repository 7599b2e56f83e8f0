/*
 * Four security system enums, each with its own SOLNOTECApi tag. ArmingMode and ArmingOperation
 * share names but not numbers: Away is 1 in both, but ForceStay is 4 as a mode and 8 as an
 * operation. A numeric cast from mode to operation therefore turns ForceStay into ForceAwayInstant
 * and Stay into AwayInstant.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("securitySystem:ArmingMode")]
    public enum SOLNOTECSecuritySystemArmingMode
    {
        Disarmed,
        Away,
        Stay,
        ForceAway,
        ForceStay,
        Custom,
    }
    [SOLNOTECApi("securitySystem:ArmingOperation")]
    public enum SOLNOTECSecuritySystemArmingOperation
    {
        Disarm,
        Away,
        AwayInstant,
        ForceAway,
        ForceAwayInstant,
        ForceAwayBypass,
        Stay,
        StayInstant,
        ForceStay,
        ForceStayInstant,
    }
    [SOLNOTECApi("securitySystem:FunctionButtonIcon")]
    public enum SOLNOTECSecuritySystemFunctionButtonIcon
    {
        Blank,
        Police,
        Fire,
        Ambulance,
        Stay,
        Away,
        Up,
        Down,
        Left,
        Right,
    }
    [SOLNOTECApi("securitySystem:IndicatorLightState")]
    public enum SOLNOTECSecuritySystemIndicatorLightState
    {
        Off,
        On,
        Blinking,
    }
}
