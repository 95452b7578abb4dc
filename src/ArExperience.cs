/// <summary>
/// What ARExperienceManager needs to start one AR experience: the scene, the loading dialog's texts and,
/// for chests, the AR point.
/// </summary>
public class ArExperience
{
    public ArPoint ArPoint;
    public string ExperienceUrl;
    public string SceneName;
    public bool ShowLoadingDialog;
    public string LoadingTitle;
    public string LoadingTip;
    public string LoadingBackground;
}
