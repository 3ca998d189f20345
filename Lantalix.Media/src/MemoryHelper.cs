namespace mediaplayer
{
    /// <summary>
    /// The arguments of one recording's post-processing, handed from VideoRecorder to
    /// VideoProcessor.ProcessRecording, which reads them by name.
    /// </summary>
    public sealed class MemoryHelper<T1, T2, T3, T4, T5, T6>
    {
        public MemoryHelper(T1 queryList, T2 propStoreLength, T3 valuesAvailable, T4 handlerHeader, T5 lastLine, T6 parentLine)
        {
            this.queryList = queryList;
            this.propStoreLength = propStoreLength;
            this.valuesAvailable = valuesAvailable;
            this.handlerHeader = handlerHeader;
            this.lastLine = lastLine;
            this.parentLine = parentLine;
        }

        public T1 queryList { get; }
        public T2 propStoreLength { get; }
        public T3 valuesAvailable { get; }
        public T4 handlerHeader { get; }
        public T5 lastLine { get; }
        public T6 parentLine { get; }
    }
}
