/*
 * Shade limit directions Clockwise = 0 and Counterclockwise = 1.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("shadeLimitSettings:Direction")]
    public enum SOLNOTECShadeLimitSettingsDirection
    {
        Clockwise,
        Counterclockwise,
    }
}
