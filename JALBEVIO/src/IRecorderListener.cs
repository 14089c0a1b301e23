namespace JALBEVIO {
    /// <summary>
    /// Listener interface for native recorder callbacks.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public interface IRecorderListener
    {
        /// <summary>
        /// Called when native audio capture restarts after a pause.
        /// </summary>
        void Resumed ();

        void Paused ();

        /// <summary>
        /// Receives each chunk of raw audio captured by the native recorder.
        /// </summary>
        void AudioRecorded (byte[] data);
    }
}
