namespace Lantalix.IQMediaPlayer.MediaServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class MediaServiceClient : System.ServiceModel.ClientBase<Lantalix.IQMediaPlayer.MediaServiceReference.IMediaService>, Lantalix.IQMediaPlayer.MediaServiceReference.IMediaService {
        
        public MediaServiceClient() {
        }
        
        public MediaServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public MediaServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MediaServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MediaServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo CreateSession(string description) {
            return base.Channel.CreateSession(description);
        }
        
        public System.Threading.Tasks.Task<Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo> CreateSessionAsync(string description) {
            return base.Channel.CreateSessionAsync(description);
        }
        
        public Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo[] GetSessions() {
            return base.Channel.GetSessions();
        }
        
        public System.Threading.Tasks.Task<Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo[]> GetSessionsAsync() {
            return base.Channel.GetSessionsAsync();
        }
        
        public Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo RequestSessionInfo(string sessionID) {
            return base.Channel.RequestSessionInfo(sessionID);
        }
        
        public System.Threading.Tasks.Task<Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo> RequestSessionInfoAsync(string sessionID) {
            return base.Channel.RequestSessionInfoAsync(sessionID);
        }
        
        public string GeneratePublisherToken(string sessionID, string userID) {
            return base.Channel.GeneratePublisherToken(sessionID, userID);
        }
        
        public System.Threading.Tasks.Task<string> GeneratePublisherTokenAsync(string sessionID, string userID) {
            return base.Channel.GeneratePublisherTokenAsync(sessionID, userID);
        }
        
        public string GenerateSubscriberToken(string sessionID, string userID) {
            return base.Channel.GenerateSubscriberToken(sessionID, userID);
        }
        
        public System.Threading.Tasks.Task<string> GenerateSubscriberTokenAsync(string sessionID, string userID) {
            return base.Channel.GenerateSubscriberTokenAsync(sessionID, userID);
        }
        
        public void RemoveSession(string sessionID) {
            base.Channel.RemoveSession(sessionID);
        }
        
        public System.Threading.Tasks.Task RemoveSessionAsync(string sessionID) {
            return base.Channel.RemoveSessionAsync(sessionID);
        }
        
        public void PurgeSessions() {
            base.Channel.PurgeSessions();
        }
        
        public System.Threading.Tasks.Task PurgeSessionsAsync() {
            return base.Channel.PurgeSessionsAsync();
        }
        
        public void Signal(string type, string sessionID, string message) {
            base.Channel.Signal(type, sessionID, message);
        }
        
        public System.Threading.Tasks.Task SignalAsync(string type, string sessionID, string message) {
            return base.Channel.SignalAsync(type, sessionID, message);
        }
    }
}
