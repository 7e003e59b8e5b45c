namespace MEC
{
    /// <summary>
    /// Controls how debug tooltips are displayed.
    /// </summary>
    public enum DebugInfoType
    {
        /// <summary>
        /// No tooltips will be displayed.
        /// </summary>
        None,
        /// <summary>
        /// All currently running coroutines will be displayed separately.
        /// </summary>
        SeperateCoroutines,
        /// <summary>
        /// Coroutines with the same assigned tag will be consolidated together.
        /// </summary>
        SeparateTags,
    }
}
