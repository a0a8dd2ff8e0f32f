using System.Collections.Generic;
using UnityEngine;

namespace Mirror.Authenticators
{
    /// <summary>
    /// Client side of the login: sends the Steam credentials that SteamManagement sets, then keeps
    /// the server's replies (the account's characters, the result of a creation request) for the
    /// lobby and the builder to read.
    /// </summary>
    public class SteamAuthenticator : NetworkAuthenticator
    {
        public string username;
        public string password;

        public string steamUsername;
        public string steamClientID;
        public Texture2D steamAvatar;

        /// <summary>
        /// Set when a new character list arrives; LobbyManager clears it once it has rebuilt.
        /// </summary>
        public bool forceReload;
        /// <summary>
        /// One "race#gender#class#promotion#first#last#level" string per character.
        /// </summary>
        public List<string> loadedCharacters = new List<string>();

        public bool characterCreated;
        public string creationStatus;

        public struct AuthRequestMessage : NetworkMessage
        {
            public string username;
            public string password;
        }

        public struct AuthResponseMessage : NetworkMessage
        {
            public bool accepted;
        }

        public struct CharactersMessage : NetworkMessage
        {
            public List<string> characters;
        }

        public struct RequestEnterWorldMessage : NetworkMessage
        {
            public string character;
        }

        public struct CharacterCreateRequestMessage : NetworkMessage
        {
            public string Race;
            public string Gender;
            public string Class;
            public string FirstName;
            public string LastName;
            public string runes;
            public string clientID;
            public int strMod;
            public int dexMod;
            public int conMod;
            public int intMod;
            public int spiMod;
            public int availablePoints;
        }

        /// <summary>
        /// Status is "success", "invalid name" or "failed".
        /// </summary>
        public struct CharacterCreateResponseMessage : NetworkMessage
        {
            public string status;
        }

        public override void OnStartClient()
        {
            NetworkClient.RegisterHandler<AuthResponseMessage>(OnAuthResponseMessage);
            NetworkClient.RegisterHandler<CharactersMessage>(OnCharactersMessage);
            NetworkClient.RegisterHandler<CharacterCreateResponseMessage>(OnCharacterCreateResponseMessage);
        }

        public override void OnClientAuthenticate()
        {
            NetworkClient.Send(new AuthRequestMessage
            {
                username = username,
                password = password
            });
        }

        void OnAuthResponseMessage(AuthResponseMessage msg)
        {
            if (msg.accepted)
            {
                ClientAccept();
            }
            else
            {
                ClientReject();
            }
        }

        void OnCharactersMessage(CharactersMessage msg)
        {
            loadedCharacters = msg.characters;
            forceReload = true;
        }

        void OnCharacterCreateResponseMessage(CharacterCreateResponseMessage msg)
        {
            creationStatus = msg.status;
            characterCreated = true;
        }
    }
}
