/*
 * Starts Steam on non-batch builds, pumps its callbacks every frame and shows the signed-in user's
 * persona name, Steam ID and avatar in the UI. It also fills the SteamAuthenticator on the
 * NetworkManager object with those values. The authenticator's username is the Steam ID and its
 * password is a hex MD5 of the persona name, ID and a fixed suffix. It then starts the Mirror
 * client at most once per five seconds. If Steam is not initialized, Update shows the error panel,
 * stops any active client and retries initialization each frame.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Mirror;
using Mirror.Authenticators;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class SteamManagement : MonoBehaviour
{
    public Text usernameText;
    public Text clientIDText;
    public RawImage steamIcon;

    private bool steamInitialized;
    private bool userFetched = false;
    public GameObject errorPanel;

    /// <summary>
    /// Set in Awake, so the first StartClient call waits at least five seconds after startup.
    /// </summary>
    private DateTime lastAttempt;

    void Awake()
    {
        // Returning here leaves steamInitialized false. Update's else branch also returns in batch
        // mode, so a server never retries Steam.
        if (Application.isBatchMode)
        {
            Debug.Log("Running in batch mode / dedicated server — skipping Steam init.");
            return;
        }

        InitializeSteam();
        lastAttempt = DateTime.Now;
    }

    void InitializeSteam()
    {
        // A true result means Steam will relaunch the app, so this process quits and
        // steamInitialized stays false.
        if (SteamAPI.RestartAppIfNecessary(new AppId_t(480)))
        {
            Debug.LogError("Steam must be running to play this game.");
            Application.Quit();
            return;
        }

        steamInitialized = SteamAPI.Init();

        if (!steamInitialized)
        {
            Debug.LogError("SteamAPI.Init() failed!");
            return;
        }
    }

    void Update()
    {
        if (steamInitialized)
        {
            // Steam results and callbacks are only delivered while this is pumped each frame.
            SteamAPI.RunCallbacks();

            // userFetched is only ever assigned false here, so this block runs on every frame
            // while Steam is up.
            if (!userFetched)
            {
                FetchSteamUserInfo();
                errorPanel.SetActive(false);

                if (!NetworkClient.active)
                {
                    NetworkManager nm = GameObject.Find("NetworkManager").GetComponent<NetworkManager>();
                    if (nm == null)
                    {
                        Debug.Log("No Network Manager Found");
                        return;
                    }

                    string friendlyname = SteamFriends.GetPersonaName();
                    CSteamID steamID = SteamUser.GetSteamID();

                    SteamAuthenticator steamAuth = nm.gameObject.GetComponent<SteamAuthenticator>();
                    steamAuth.username = steamID.ToString();
                    // The parts are joined with no separators. Their UTF-8 bytes hash to 16 bytes,
                    // which the loop writes as a 32-character lowercase hex password.
                    string passwordSeed = friendlyname + steamID.ToString() + "8675309";


                    using (MD5 md5 = MD5.Create())
                    {
                        byte[] inputBytes = Encoding.UTF8.GetBytes(passwordSeed);
                        byte[] hashBytes = md5.ComputeHash(inputBytes);

                        // Convert bytes to hex string
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < hashBytes.Length; i++)
                        {
                            sb.Append(hashBytes[i].ToString("x2")); // "x2" = lowercase hex
                        }

                        steamAuth.password = sb.ToString();
                    }

                    // Only try connecting every 5s
                    if ((DateTime.Now - lastAttempt).TotalSeconds >= 5 && !NetworkClient.isConnecting)
                    {
                        // For example, if Awake ran at t=0, the earliest StartClient is at t=5s.
                        // Once NetworkClient.active is true, the enclosing block is skipped.
                        lastAttempt = DateTime.Now;
                        nm.StartClient();
                    }
                }
            }
        }
        else
        {
            if (Application.isBatchMode)
                return;

            // This clears state and stops the client so no session runs without Steam. The Init
            // call is then retried on the next frame.
            userFetched = false;
            errorPanel.SetActive(true);
            if (NetworkClient.active)
            {
                GameObject.Find("NetworkManager").GetComponent<NetworkManager>().StopClient();
            }
            InitializeSteam();
        }
    }

    void FetchSteamUserInfo()
    {
        if (!steamInitialized)
        {
            Debug.LogWarning("Steam is not initialized.");
            usernameText.text = "Steam Is Not Running";
            return;
        }

        // These early returns leave the authenticator fields and avatar unchanged.
        if (!SteamUser.BLoggedOn())
        {
            Debug.Log("No User Logged In");
            usernameText.text = "Steam Is Not Logged In";
            return;
        }

        string username = SteamFriends.GetPersonaName();
        CSteamID steamID = SteamUser.GetSteamID();

        usernameText.text = username;
        clientIDText.text = steamID.ToString();

        SteamAuthenticator steamAuth = GameObject.Find("NetworkManager").GetComponent<SteamAuthenticator>();
        steamAuth.steamUsername = username;
        steamAuth.steamClientID = steamID.ToString();

        // Load avatar
        int avatarHandle = SteamFriends.GetLargeFriendAvatar(steamID);
        if (avatarHandle != -1 && SteamUtils.GetImageSize(avatarHandle, out uint width, out uint height))
        {
            // RGBA32 uses four bytes per pixel, so a 184x184 avatar needs 4*184*184 = 135424
            // bytes. The same size is passed to GetImageRGBA.
            byte[] imageData = new byte[4 * (int)width * (int)height];
            if (SteamUtils.GetImageRGBA(avatarHandle, imageData, 4 * (int)width * (int)height))
            {
                Texture2D texture = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false);
                texture.LoadRawTextureData(imageData);
                texture.Apply();
                steamIcon.texture = texture;

                steamAuth.steamAvatar = texture;
            }
        }
    }

    /// <summary>
    /// Shutdown is called only after a successful Init.
    /// </summary>
    void OnApplicationQuit()
    {
        if (steamInitialized)
        {
            SteamAPI.Shutdown();
        }
    }
}
