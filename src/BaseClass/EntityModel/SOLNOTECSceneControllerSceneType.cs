/*
 * Scene types from Unknown = 0 to Video = 5, under a SOLNOTECApi tag.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("sceneController:SceneType")]
    public enum SOLNOTECSceneControllerSceneType
    {
        Unknown,
        Other,
        Light,
        Camera,
        Audio,
        Video,
    }
}
