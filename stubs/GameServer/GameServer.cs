// Stand-in for the game server: a plain stand-in that answers the client's login, character list,
// creation and enter-world requests through the Mirror stand-in, and no other game rule. Characters
// are kept per account in a text file under the data folder (setting SERVER_DATA), one
// "race#gender#class#promotion#first#last#level" line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using Mirror.Authenticators;

public class GameServer
{
    readonly string dataFolder;
    readonly Dictionary<NetworkConnectionToClient, string> accounts = new Dictionary<NetworkConnectionToClient, string>();

    public GameServer(string dataFolder)
    {
        this.dataFolder = dataFolder;
    }

    public void Start()
    {
        Directory.CreateDirectory(dataFolder);
        NetworkServer.RegisterHandler<SteamAuthenticator.AuthRequestMessage>(OnAuthRequest);
        NetworkServer.RegisterHandler<SteamAuthenticator.CharacterCreateRequestMessage>(OnCharacterCreateRequest);
        NetworkServer.RegisterHandler<SteamAuthenticator.RequestEnterWorldMessage>(OnRequestEnterWorld);
        NetworkServer.Listen();
        Console.WriteLine("Game server listening; characters kept in " + dataFolder);
    }

    string AccountFile(string account)
    {
        return Path.Combine(dataFolder, account + ".txt");
    }

    /// <summary>
    /// Accepted when username and password are both non-empty; the account's characters follow.
    /// </summary>
    void OnAuthRequest(NetworkConnectionToClient conn, SteamAuthenticator.AuthRequestMessage msg)
    {
        bool accepted = !string.IsNullOrEmpty(msg.username) && !string.IsNullOrEmpty(msg.password);
        Console.WriteLine("Server: account " + msg.username + (accepted ? " accepted" : " rejected"));
        conn.Send(new SteamAuthenticator.AuthResponseMessage { accepted = accepted });
        if (accepted)
        {
            accounts[conn] = msg.username;
            List<string> characters = File.Exists(AccountFile(msg.username)) ? File.ReadAllLines(AccountFile(msg.username)).Where(line => line.Length > 0).ToList() : new List<string>();
            conn.Send(new SteamAuthenticator.CharactersMessage { characters = characters });
        }
    }

    /// <summary>
    /// "invalid name" when the first name is taken on any account, "failed" when the points are
    /// overspent or the connection has not logged in, else the character is saved: "success".
    /// </summary>
    void OnCharacterCreateRequest(NetworkConnectionToClient conn, SteamAuthenticator.CharacterCreateRequestMessage msg)
    {
        string status;
        bool nameTaken = Directory.GetFiles(dataFolder, "*.txt").SelectMany(File.ReadAllLines).Any(line => line.Split('#').ElementAtOrDefault(4) == msg.FirstName);
        if (nameTaken)
        {
            status = "invalid name";
        }
        else if (msg.availablePoints < 0 || !accounts.ContainsKey(conn))
        {
            status = "failed";
        }
        else
        {
            File.AppendAllLines(AccountFile(accounts[conn]), new[] { string.Join("#", msg.Race, msg.Gender, msg.Class, "", msg.FirstName, msg.LastName, 1) });
            status = "success";
        }
        Console.WriteLine("Server: creation of " + msg.FirstName + ": " + status);
        conn.Send(new SteamAuthenticator.CharacterCreateResponseMessage { status = status });
    }

    void OnRequestEnterWorld(NetworkConnectionToClient conn, SteamAuthenticator.RequestEnterWorldMessage msg)
    {
        Console.WriteLine("Server: " + msg.character + " entered the world");
    }
}
