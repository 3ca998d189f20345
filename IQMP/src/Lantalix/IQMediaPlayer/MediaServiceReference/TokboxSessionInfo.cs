namespace Lantalix.IQMediaPlayer.MediaServiceReference {
    
    /// <summary>
    /// The data contract that IMediaService returns for a session; no caller reads its members.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TokboxSessionInfo")]
    [System.SerializableAttribute()]
    public partial class TokboxSessionInfo : object {
    }
}
