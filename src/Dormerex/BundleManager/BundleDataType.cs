namespace Dormerex.BundleManager
{
    /// <summary>
    /// What a BundleHeader's file is.
    /// </summary>
    public enum BundleDataType
    {
        AssetBundle,
        VideoFile
    }
}
