namespace Syvelio.Cloud.Models;

/// <summary>
/// Lifecycle of a room server as reported by the cloud service.
/// </summary>
public enum RoomServerStatus
{
    // Unresponsive according to a Health check or a DNS Error
    Offline,

    // Client has requested to use this server and the Quantum Map API is waiting for a server to spawn
    Queued,

    // Kubernetes has started running the server but the game is not yet running
    Starting,

    // Game is running and accepting players
    Running,

    // Marked for termination by the user or the server was empty
    Stopping,

    // Something has happened so that the server is no longer running, and the pod is asking K8s to remove a deployment
    Error,

    // No server item exists for the room instance; appended so the other values keep their numbers
    Unknown
}

/// <summary>
/// Transport used by a server port.
/// </summary>
public enum ProtocolType
{
    Tcp,  // “TransmissionControlProtocol” - For the App to talk to the Quantum Map Manager
    Udp   // “UserDatagramProtocol” - For the server to talk to Quantum Map Service, and the fast part of Mirror 
}
