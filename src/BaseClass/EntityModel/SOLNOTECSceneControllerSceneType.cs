namespace SOLNOTEC.BaseClass.EntityModel
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// Unknown is 0, so an unassigned scene type reads as Unknown.
    /// </summary>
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
