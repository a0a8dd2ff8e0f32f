// Stand-in for the Steam client (Steamworks): a sign-in stand-in. Steam counts as running with a
// signed-in user when the settings STEAM_USER (persona name) and STEAM_ID (64-bit id) are both set;
// otherwise Init fails as it does when Steam is not running. The avatar is a blank placeholder.
using System;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public static class SteamAPI
    {
        internal static bool running;

        /// <summary>
        /// False: the stand-in client counts as having started the game.
        /// </summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        public static bool Init()
        {
            running = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STEAM_USER"))
                && ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_ID"), out _);
            return running;
        }

        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
            running = false;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(SteamAPI.running ? ulong.Parse(Environment.GetEnvironmentVariable("STEAM_ID")) : 0);
        }

        public static bool BLoggedOn()
        {
            return SteamAPI.running;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamAPI.running ? Environment.GetEnvironmentVariable("STEAM_USER") : "";
        }

        /// <summary>
        /// An image handle, or -1 when there is no avatar.
        /// </summary>
        public static int GetLargeFriendAvatar(CSteamID steamIDFriend)
        {
            return SteamAPI.running ? 1 : -1;
        }
    }

    public static class SteamUtils
    {
        const uint AvatarSize = 64;

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = AvatarSize;
            pnHeight = AvatarSize;
            return iImage == 1;
        }

        /// <summary>
        /// The placeholder avatar is blank: the buffer is left as it is.
        /// </summary>
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return iImage == 1 && nDestBufferSize == 4 * AvatarSize * AvatarSize;
        }
    }
}
