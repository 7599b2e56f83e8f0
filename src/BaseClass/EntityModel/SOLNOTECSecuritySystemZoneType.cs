/*
 * Zone types numbered from Door = 0 to Other = 4.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("securitySystemZone:Type")]
    public enum SOLNOTECSecuritySystemZoneType
    {
        Door,
        Window,
        Motion,
        Contact,
        Other,
    }
}
