/*
 * Icon categories Light = 0 and Dark = 1, tagged with SOLNOTECApi text.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("crestron:IconCategory")]
    public enum SOLNOTECIconCategory
    {
        Light,
        Dark,
    }
}
