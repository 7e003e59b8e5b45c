namespace MEC
{
    /// <summary>
    /// Flags used to determine behavior when a coroutine is started with a currently
    /// used unique tag.
    /// </summary>
    public enum SingletonBehavior
    {
        /// <summary>
        /// Prevent this instance from running.
        /// </summary>
        Abort,
        /// <summary>
        /// Stop the instance that is already running and replace it.
        /// </summary>
        Overwrite,
        /// <summary>
        /// Wait until the instance is finished, and start this instance immediately after.
        /// </summary>
        Wait,
        /// <summary>
        /// Aborts the newly running instance, but resumes the paused[other] instance.
        /// </summary>
        AbortAndUnpause
    }
}
