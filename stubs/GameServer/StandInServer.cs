// Plain stand-in for the game's server (not a rebuild: no game rules but the prices of Prices.cs and the chest timers of Chests.cs): the endpoint the in-process Photon peer talks to.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using TypeDefs.Codes;
using TypeDefs.Resources;

namespace GameServer
{
    /// <summary>One request as it reached the stand-in (a copy of its parameters, never null).</summary>
    public class Request
    {
        public readonly OperationCode Code;
        public readonly Dictionary<byte, object> Parameters;

        public Request(OperationCode code, Dictionary<byte, object> parameters)
        {
            Code = code;
            Parameters = parameters;
        }
    }

    /// <summary>
    /// Answers every operation with exactly one reply of the same code: the handler's parameters, or none
    /// for an operation without a handler. Handlers are grouped by area in the other partial files.
    /// </summary>
    public partial class StandInServer : IServerEndpoint
    {
        public static StandInServer Current { get; private set; }

        /// <summary>Makes a new stand-in with a new world and sets it as the Photon endpoint.</summary>
        public static StandInServer Install()
        {
            Current = new StandInServer();
            PhotonPeer.Endpoint = Current;
            return Current;
        }

        public readonly World World = new World();

        /// <summary>What GET_GAME_VERSION answers (another value shows the client its old-version panel).</summary>
        public int VersionCode = TypeDefs.Utils.Constants.VERSION_CODE;
        /// <summary>False: GET_CLIENT_GAME_SERVER answers that no server is available.</summary>
        public bool ServersAvailable = true;
        public string GameServerHost = "gameserver.local";
        public int GameServerPort = 5055;

        public readonly Dictionary<OperationCode, Func<Dictionary<byte, object>, Dictionary<byte, object>>> Handlers =
            new Dictionary<OperationCode, Func<Dictionary<byte, object>, Dictionary<byte, object>>>();

        /// <summary>Every request received, in order.</summary>
        public readonly List<Request> Requests = new List<Request>();

        /// <summary>The peer of the last connect.</summary>
        public PhotonPeer Peer { get; private set; }

        private List<EventData> _afterReply;

        public StandInServer()
        {
            AddStartupHandlers();
            AddCharacterHandlers();
            AddWorkshopHandlers();
            AddChestHandlers();
            AddShopHandlers();
            AddMissionHandlers();
            AddStoryHandlers();
            AddCombatHandlers();
            AddClanHandlers();
            AddSocialHandlers();
            AddTutorialHandlers();
        }

        // Each area's handlers live in a file of their own.
        partial void AddCharacterHandlers();
        partial void AddWorkshopHandlers();
        partial void AddChestHandlers();
        partial void AddShopHandlers();
        partial void AddMissionHandlers();
        partial void AddStoryHandlers();
        partial void AddCombatHandlers();
        partial void AddClanHandlers();
        partial void AddSocialHandlers();
        partial void AddTutorialHandlers();

        public List<Dictionary<byte, object>> RequestsOf(OperationCode code)
        {
            List<Dictionary<byte, object>> result = new List<Dictionary<byte, object>>();
            foreach (Request request in Requests)
            {
                if (request.Code == code) result.Add(request.Parameters);
            }
            return result;
        }

        /// <summary>Queues a server event for the client's next Service().</summary>
        public void PushEvent(EventCode code, Dictionary<byte, object> parameters)
        {
            EventData eventData = new EventData { Code = (byte)code, Parameters = parameters ?? new Dictionary<byte, object>() };
            // Events a handler pushes follow its reply.
            if (_afterReply != null) _afterReply.Add(eventData);
            else Peer.QueueEvent(eventData);
        }

        /// <summary>The server drops the connection: the client gets a Disconnect status.</summary>
        public void DropConnection()
        {
            Peer.QueueStatus(StatusCode.Disconnect);
        }

        /// <summary>The player's resources as a reply carries them (RESOURCE_LIST).</summary>
        byte[] Resources()
        {
            return new ResourceList { ress = World.Profile.Inventory.GetAllRess() }.ToByteArray();
        }

        /// <summary>An error reply: the one with the DebugMessage key.</summary>
        public static Dictionary<byte, object> Error(string message)
        {
            return new Dictionary<byte, object> { { (byte)ParameterCode.DebugMessage, message } };
        }

        public void OnConnect(PhotonPeer peer, string address, string appName)
        {
            Peer = peer;
        }

        public void OnOperation(PhotonPeer peer, byte operationCode, Dictionary<byte, object> parameters)
        {
            OperationCode code = (OperationCode)operationCode;
            // A copy: the client may send the same dictionary again after changing it.
            Dictionary<byte, object> request = parameters == null ? new Dictionary<byte, object>() : new Dictionary<byte, object>(parameters);
            Requests.Add(new Request(code, request));

            Dictionary<byte, object> reply = null;
            Func<Dictionary<byte, object>, Dictionary<byte, object>> handler;
            _afterReply = new List<EventData>();
            if (Handlers.TryGetValue(code, out handler))
            {
                reply = handler(request);
            }
            peer.QueueResponse(new OperationResponse { OperationCode = operationCode, Parameters = reply ?? new Dictionary<byte, object>() });
            _afterReply.ForEach(peer.QueueEvent);
            _afterReply = null;
            Console.WriteLine("GameServer: answered " + code + (reply == null ? " (empty)" : ""));
        }

        public void OnDisconnect(PhotonPeer peer)
        {
        }

        /// <summary>The connected peer services: what the world's clock makes due is pushed now.</summary>
        public void OnService(PhotonPeer peer)
        {
            if (peer != Peer || peer.PeerState != PeerStateValue.Connected) return;
            EndElapsedChestTimers();
        }
    }
}
