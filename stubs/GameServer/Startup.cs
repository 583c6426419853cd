// Plain stand-in for the game's server (not a rebuild: no game rules): the replies on the client's startup path.
using System.Collections.Generic;
using TypeDefs.Codes;
using TypeDefs.General;

namespace GameServer
{
    public partial class StandInServer
    {
        void AddStartupHandlers()
        {
            Handlers[OperationCode.GetClientVersionCode] = GetGameVersion;
            Handlers[OperationCode.GetGameServerInfo] = GetGameServerInfo;
            Handlers[OperationCode.Login] = Login;
            Handlers[OperationCode.GetConfigMD5] = GetConfigMD5;
            Handlers[OperationCode.GetConfig] = GetConfig;
            Handlers[OperationCode.GetActiveStory] = GetActiveStory;
            Handlers[OperationCode.GetAvailableSales] = GetAvailableSales;
            Handlers[OperationCode.GetInventory] = GetInventory;
            Handlers[OperationCode.UpdateAchievements] = UpdateAchievements;
            Handlers[OperationCode.GetPersonalMessages] = GetPersonalMessages;
        }

        Dictionary<byte, object> GetGameVersion(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ParameterCode.Version, VersionCode } };
        }

        Dictionary<byte, object> GetGameServerInfo(Dictionary<byte, object> request)
        {
            if (!ServersAvailable)
            {
                return new Dictionary<byte, object>
                {
                    { (byte)ParameterCode.IsServerAvailable, false },
                    { (byte)ParameterCode.ServerUnavailableReason, "No game server is available." },
                };
            }
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.IsServerAvailable, true },
                { (byte)ParameterCode.ServerAddress, GameServerHost },
                { (byte)ParameterCode.GameServerPort, GameServerPort },
            };
        }

        /// <summary>Whoever logs in (any USER_ID or device) is the world's one player; the friend requests waiting for it come along.</summary>
        Dictionary<byte, object> Login(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object>
            {
                { (byte)ParameterCode.USER_PROFILE, World.Profile.ToByteArray() },
                { (byte)ParameterCode.COLLECTION_LIST, World.Characters.ToByteArray() },
                { (byte)ParameterCode.USER_INFO, new UserInfoCollection { collection = World.FriendInvites }.ToByteArray() },
            };
        }

        Dictionary<byte, object> GetConfigMD5(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ParameterCode.CONFIG_MD5, World.ConfigMD5.ToByteArray() } };
        }

        Dictionary<byte, object> GetConfig(Dictionary<byte, object> request)
        {
            object name;
            byte[] bytes;
            request.TryGetValue((byte)ParameterCode.CONFIG_NAME, out name);
            if (name == null || !World.Configs.TryGetValue(name.ToString(), out bytes))
            {
                return Error("Unknown config: " + name);
            }
            return new Dictionary<byte, object>
            {
                { (byte)ResponseParameterCode.ConfigName, name.ToString() },
                { (byte)ResponseParameterCode.ConfigObject, bytes },
            };
        }

        Dictionary<byte, object> GetActiveStory(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ParameterCode.STORYINFO, World.ActiveStory.ToByteArray() } };
        }

        Dictionary<byte, object> GetAvailableSales(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ResponseParameterCode.SaleList, World.Sales.ToByteArray() } };
        }

        Dictionary<byte, object> GetInventory(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ParameterCode.USER_INVENTORY, World.Profile.Inventory.ToByteArray() } };
        }

        Dictionary<byte, object> UpdateAchievements(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ResponseParameterCode.AchievementList, World.Achievements.ToByteArray() } };
        }

        Dictionary<byte, object> GetPersonalMessages(Dictionary<byte, object> request)
        {
            return new Dictionary<byte, object> { { (byte)ResponseParameterCode.Messages, World.Messages.ToByteArray() } };
        }
    }
}
