namespace CivilDataShortcut
{
    /// <summary>
    /// The kinds of data shortcut, each named as its subfolder of a project's _Shortcuts folder.
    /// </summary>
    public enum DataShortcutType
    {
        Surfaces,
        Alignments,
        Profiles,
        PipeNetworks,
        PressurePipeNetworks,
        ViewFrameGroups,
        Corridors
    }
}
