/*
 * Holds constant mod metadata; the MelonInfo attribute reads its name, version, author and
 * download link.
 */
namespace KrFont;

public static class BuildInfo
{
    public const string Name = "KrFont";
    public const string Description = "Mod for display korean character.";
    public const string Author = "Melvivan";
    public const string Company = null;
    public const string Version = "0.0.4";
    public const string DownloadLink = null;
}
