namespace JALBEVIO {
    /// <summary>
    /// Wrapper callbacks interface.
    /// </summary>
    public interface IXCWrapperListener
    {
        /// <summary>
        /// Callback indicating that the wrapper has restarted capturing audio.
        /// </summary>
        void Resumed ();

        /// <summary>
        /// Callback indicating that the capturing of audio was paused due to an error.
        /// </summary>
        /// <param name="errorCode">Error code describing why capturing of audio was paused.</param>
        void Paused (int errorCode);

        /// <summary>
        /// Callback indicating that the wrapper has detected the start of an utterance.
        /// </summary>
        /// <param name="startTime">Timestamp of the beginning of the detected utterance.</param>
        void UtteranceStarted (long startTime);

        /// <summary>
        /// Callback indicating that the wrapper has detected the end of an utterance.
        /// </summary>
        /// <param name="endTime">Timestamp of the detected end of the utterance.</param>
        void UtteranceEnded (long endTime);

        /// <summary>
        /// Callback indicating that the utterance was too long.
        /// </summary>
        void UtteranceTooLong ();

        /// <summary>
        /// Callback indicating that the utterance was too loud.
        /// </summary>
        void UtteranceTooLoud ();

        /// <summary>
        /// Callback indicating that the decoding process has produced a result.
        /// </summary>
        void ResultCreated ();

        /// <summary>
        /// Callback indicating that an intermediate result has been obtained.
        /// </summary>
        /// <param name="result">An array of transcript-score pairs converted into a JSON string.</param>
        void ResultUpdated (string result);

        /// <summary>
        /// Callback indicating that a result has been accepted.
        /// </summary>
        /// <param name="result">An array of transcript-score pairs converted into a JSON string.</param>
        void ResultAccepted (string result);

        /// <summary>
        /// Callback indicating that a result has been rejected by the wrapper.
        /// </summary>
        /// <param name="reason">Reason why the result was not accepted.</param>
        void ResultRejected (string reason);

        /// <summary>
        /// Callback with a notification message.
        /// </summary>
        /// <param name="id">Identifier of the type of notification.</param>
        /// <param name="message">Message to display/log.</param>
        void EventNotified (XCWrapper.RESULT_STATE id, string message);
    }
}
