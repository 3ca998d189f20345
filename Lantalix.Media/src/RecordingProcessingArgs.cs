namespace mediaplayer
{
    /// <summary>
    /// The arguments of one recording's post-processing, handed from VideoRecorder to
    /// VideoProcessor.ProcessRecording, which reads them by name.
    /// </summary>
    public sealed class RecordingProcessingArgs<T1, T2, T3, T4, T5, T6>
    {
        public RecordingProcessingArgs(T1 baseFilename, T2 extension, T3 pieceCount, T4 noCamImageFallback, T5 mediaFoundationUsed, T6 frameWorkaroundNeeded)
        {
            this.BaseFilename = baseFilename;
            this.Extension = extension;
            this.PieceCount = pieceCount;
            this.NoCamImageFallback = noCamImageFallback;
            this.MediaFoundationUsed = mediaFoundationUsed;
            this.FrameWorkaroundNeeded = frameWorkaroundNeeded;
        }

        public T1 BaseFilename { get; }
        public T2 Extension { get; }
        public T3 PieceCount { get; }
        public T4 NoCamImageFallback { get; }
        public T5 MediaFoundationUsed { get; }
        public T6 FrameWorkaroundNeeded { get; }
    }
}
