namespace MEC
{
    /// <summary>
    /// These flags are used by Timing to determine where to execute the corresponding
    /// methods.
    /// </summary>
    public enum Segment
    {
        /// <summary>
        /// Marker value to show that the Segment is not yet assigned.
        /// </summary>
        Invalid = -1,
        /// <summary>
        /// The update segment (executed before Unity scripts).
        /// </summary>
        Update,
        /// <summary>
        /// The LateUpdate segment (equivalent to Unity's LateUpdate).
        /// </summary>
        LateUpdate,
        /// <summary>
        /// The slow update segment (for things like cleanup that don't need to happen as
        /// often).
        /// </summary>
        SlowUpdate,
        /// <summary>
        /// The RealtimeUpdate segment ignores time scale to update in real time.
        /// </summary>
        RealtimeUpdate,
        /// <summary>
        /// Equivalent to Unity's EndOfFrame.
        /// </summary>
        EndOfFrame,
        /// <summary>
        /// The FixedUpdate segment (equivalent to Unity's FixedUpdate except as a
        /// coroutine).
        /// </summary>
        FixedUpdate,
        /// <summary>
        /// The late-Fixed update segment (for things happening after [Unity]FixedUpdate).
        /// </summary>
        LateFixedUpdate,
        /// <summary>
        /// The Manual timing is for users to make their own segment.
        /// </summary>
        ManualTimeframe
    }
}
