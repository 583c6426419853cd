// Stands in for the Photon client library (ExitGames.Client.Photon): a small in-process peer. It dials
// nothing: Connect records the address, operations go to the game server stand-in (PhotonPeer.Endpoint),
// and statuses, responses and events are queued and handed to the listener only from Service(), in order.
using System.Collections.Generic;
using System.Text;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol { Tcp = 1 }

    public enum DebugLevel { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }

    public enum StatusCode
    {
        Connect = 1024,
        Disconnect = 1025,
        TimeoutDisconnect = 1040,
        DisconnectByServer = 1041,
        DisconnectByServerUserLimit = 1042,
        DisconnectByServerLogic = 1043,
        EncryptionEstablished = 1048,
        EncryptionFailedToEstablish = 1049,
    }

    public enum PeerStateValue { Disconnected, Connecting, Connected, Disconnecting }

    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnOperationResponse(OperationResponse operationResponse);
        void OnStatusChanged(StatusCode statusCode);
        void OnEvent(EventData eventData);
    }

    /// <summary>The game server side of the in-process peer (the game server stand-in implements it).</summary>
    public interface IServerEndpoint
    {
        /// <summary>The peer called Connect; its Connect status is already queued.</summary>
        void OnConnect(PhotonPeer peer, string address, string appName);

        /// <summary>An operation sent by the client; parameters may be null. Answer with peer.QueueResponse.</summary>
        void OnOperation(PhotonPeer peer, byte operationCode, Dictionary<byte, object> parameters);

        /// <summary>The peer called Disconnect; its Disconnect status is already queued.</summary>
        void OnDisconnect(PhotonPeer peer);

        /// <summary>The peer services (at the start of each Service()): what the endpoint queues now is delivered in this call.</summary>
        void OnService(PhotonPeer peer);
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte parameterCode]
        {
            get { return Parameters.TryGetValue(parameterCode, out object value) ? value : null; }
            set { Parameters[parameterCode] = value; }
        }

        public override string ToString() => "OperationResponse " + OperationCode + ": ReturnCode: " + ReturnCode + ".";

        public string ToStringFull() => ToString() + " " + ParametersToString(Parameters);

        internal static string ParametersToString(Dictionary<byte, object> parameters)
        {
            StringBuilder sb = new StringBuilder("{");
            foreach (KeyValuePair<byte, object> pair in parameters)
            {
                if (sb.Length > 1) sb.Append(", ");
                sb.Append('(').Append(pair.Key).Append(")=").Append(pair.Value);
            }
            return sb.Append('}').ToString();
        }
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte key]
        {
            get { return Parameters.TryGetValue(key, out object value) ? value : null; }
            set { Parameters[key] = value; }
        }

        public override string ToString() => "Event " + Code + ": " + OperationResponse.ParametersToString(Parameters);
    }

    public class PhotonPeer
    {
        /// <summary>Where operations go. With none set, operations get no answer.</summary>
        public static IServerEndpoint Endpoint { get; set; }

        private readonly IPhotonPeerListener _listener;
        private readonly Queue<object> _incoming = new Queue<object>();
        private int _disconnects;

        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
        {
            _listener = listener;
            UsedProtocol = protocolType;
        }

        public ConnectionProtocol UsedProtocol { get; }

        public PeerStateValue PeerState { get; private set; }

        /// <summary>The address given to the last Connect.</summary>
        public string ServerAddress { get; private set; }

        public string AppId { get; private set; }

        /// <summary>No network: the round trip is always 0 ms.</summary>
        public int RoundTripTime => 0;

        /// <summary>Records the address and queues the Connect status; false unless disconnected.</summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            if (PeerState != PeerStateValue.Disconnected) return false;
            ServerAddress = serverAddress;
            AppId = applicationName;
            PeerState = PeerStateValue.Connecting;
            _incoming.Enqueue(StatusCode.Connect);
            Endpoint?.OnConnect(this, serverAddress, applicationName);
            return true;
        }

        /// <summary>Drops what has not been delivered yet and queues the Disconnect status.</summary>
        public void Disconnect()
        {
            if (PeerState == PeerStateValue.Disconnected || PeerState == PeerStateValue.Disconnecting) return;
            PeerState = PeerStateValue.Disconnecting;
            _disconnects++;
            _incoming.Clear();
            _incoming.Enqueue(StatusCode.Disconnect);
            Endpoint?.OnDisconnect(this);
        }

        /// <summary>Hands the operation to the endpoint; false (and a DebugReturn) when not connected.</summary>
        public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable)
        {
            if (PeerState != PeerStateValue.Connected)
            {
                _listener.DebugReturn(DebugLevel.ERROR, "Cannot send op: " + customOpCode + ". Not connected. PeerState: " + PeerState);
                return false;
            }
            Endpoint?.OnOperation(this, customOpCode, customOpParameters);
            return true;
        }

        /// <summary>
        /// Lets the endpoint queue what is due, then delivers what was queued, in order. What the listener
        /// causes to be queued meanwhile waits for the next call, as a reply over a network would.
        /// </summary>
        public void Service()
        {
            Endpoint?.OnService(this);
            int count = _incoming.Count;
            int disconnects = _disconnects;
            // A Disconnect during delivery drops the rest; its own status comes with the next call.
            while (count-- > 0 && disconnects == _disconnects)
            {
                object item = _incoming.Dequeue();
                if (item is OperationResponse response)
                {
                    _listener.OnOperationResponse(response);
                }
                else if (item is EventData eventData)
                {
                    _listener.OnEvent(eventData);
                }
                else
                {
                    StatusCode status = (StatusCode)item;
                    if (status == StatusCode.Connect) PeerState = PeerStateValue.Connected;
                    if (status == StatusCode.Disconnect) PeerState = PeerStateValue.Disconnected;
                    _listener.OnStatusChanged(status);
                }
            }
        }

        /// <summary>For the endpoint: queues a response for the next Service().</summary>
        public void QueueResponse(OperationResponse response) => _incoming.Enqueue(response);

        /// <summary>For the endpoint: queues an event for the next Service().</summary>
        public void QueueEvent(EventData eventData) => _incoming.Enqueue(eventData);

        /// <summary>For the endpoint: queues a status (e.g. DisconnectByServer, then Disconnect) for the next Service().</summary>
        public void QueueStatus(StatusCode statusCode) => _incoming.Enqueue(statusCode);
    }
}
