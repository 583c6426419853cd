// Plain stand-in for the game's server (not a rebuild: no game rules): the one world it keeps.
using System.Collections.Generic;
using System.Security.Cryptography;
using TypeDefs.Activities.Achievs;
using TypeDefs.Character;
using TypeDefs.General;
using TypeDefs.Shop;
using TypeDefs.Social;
using TypeDefs.Stories;
using TypeDefs.Utils;
using TypeDefs.Utils.Config;

namespace GameServer
{
    /// <summary>
    /// One player (profile, characters, inventory, chest slots) and the config files, built from the Seed.
    /// The config bytes are made once and served unchanged; the player's objects are serialised at each reply.
    /// </summary>
    public partial class World
    {
        public UserProfile Profile;
        public CharactersCollection Characters;

        /// <summary>Config name to the exact bytes served (GET_CONFIG) and hashed (MD5_INFO).</summary>
        public readonly Dictionary<string, byte[]> Configs;
        public readonly ConfigMD5List ConfigMD5 = new ConfigMD5List();

        public StoryInfo ActiveStory = Seed.Story();
        public SaleCollection Sales = Seed.Sales();
        public UserAchievements Achievements = Seed.UserAchievements();
        public PersonalMessageCollection Messages = Seed.Messages();

        /// <summary>A config file as served, read back into its TypeDefs class.</summary>
        public T Config<T>(string name) where T : class
        {
            return Serializable<T>.FromByteArray(Configs[name]);
        }

        public World()
        {
            Profile = Seed.Profile();
            Characters = Seed.Characters(Profile.ID);
            Configs = Seed.Configs();
            foreach (KeyValuePair<string, byte[]> config in Configs)
            {
                ConfigMD5.AddMD5(config.Key, MD5.HashData(config.Value));
            }
        }
    }
}
