/*
 * Scene save errors in which Unknown is 0 and the default, and Invalid is 5.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("sceneController:SaveError")]
    public enum SOLNOTECSceneControllerSaveError
    {
        Unknown,
        Other,
        Conflict,
        Denied,
        Full,
        Invalid,
    }
}
