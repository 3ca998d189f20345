namespace Lantalix.IQMediaPlayer.MediaServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MediaServiceReference.IMediaService")]
    public interface IMediaService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/CreateSession", ReplyAction="http://tempuri.org/IMediaService/CreateSessionResponse")]
        Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo CreateSession(string description);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/CreateSession", ReplyAction="http://tempuri.org/IMediaService/CreateSessionResponse")]
        System.Threading.Tasks.Task<Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo> CreateSessionAsync(string description);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/GetSessions", ReplyAction="http://tempuri.org/IMediaService/GetSessionsResponse")]
        Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo[] GetSessions();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/GetSessions", ReplyAction="http://tempuri.org/IMediaService/GetSessionsResponse")]
        System.Threading.Tasks.Task<Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo[]> GetSessionsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/RequestSessionInfo", ReplyAction="http://tempuri.org/IMediaService/RequestSessionInfoResponse")]
        Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo RequestSessionInfo(string sessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/RequestSessionInfo", ReplyAction="http://tempuri.org/IMediaService/RequestSessionInfoResponse")]
        System.Threading.Tasks.Task<Lantalix.IQMediaPlayer.MediaServiceReference.TokboxSessionInfo> RequestSessionInfoAsync(string sessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/GeneratePublisherToken", ReplyAction="http://tempuri.org/IMediaService/GeneratePublisherTokenResponse")]
        string GeneratePublisherToken(string sessionID, string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/GeneratePublisherToken", ReplyAction="http://tempuri.org/IMediaService/GeneratePublisherTokenResponse")]
        System.Threading.Tasks.Task<string> GeneratePublisherTokenAsync(string sessionID, string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/GenerateSubscriberToken", ReplyAction="http://tempuri.org/IMediaService/GenerateSubscriberTokenResponse")]
        string GenerateSubscriberToken(string sessionID, string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/GenerateSubscriberToken", ReplyAction="http://tempuri.org/IMediaService/GenerateSubscriberTokenResponse")]
        System.Threading.Tasks.Task<string> GenerateSubscriberTokenAsync(string sessionID, string userID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/RemoveSession", IsOneWay=true)]
        void RemoveSession(string sessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/RemoveSession", IsOneWay=true)]
        System.Threading.Tasks.Task RemoveSessionAsync(string sessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/PurgeSessions", IsOneWay=true)]
        void PurgeSessions();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/PurgeSessions", IsOneWay=true)]
        System.Threading.Tasks.Task PurgeSessionsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/Signal", IsOneWay=true)]
        void Signal(string type, string sessionID, string message);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMediaService/Signal", IsOneWay=true)]
        System.Threading.Tasks.Task SignalAsync(string type, string sessionID, string message);
    }
}
