namespace Dormerex.BundleManager
{
    /// <summary>
    /// What a DownloadHeader's package holds: a playable scene, or assets other packages depend on.
    /// </summary>
    public enum DownloadPackageType
    {
        ScenePackage,
        AssetPackage
    }
}
