/*
 * Exercises the lobby scene on a host: Steam sign-in and its failure path, batch mode, the delayed
 * client start, authentication that loads saved characters, the selection list and race models,
 * the camera swing, the creation cancel reset and entering the world. Most tests start with
 * StartLobby or ConnectWith and then drive the scene through Frames, Run commands and Active
 * lookups by object name. The assertions read both UI objects and fields on LobbyManager and
 * SteamAuthenticator.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Mirror;
using Mirror.Authenticators;
using UnityEngine;
using Xunit;

public class LobbyTests : HostTest
{
    /// <summary>
    /// Saved character lines with '#'-separated fields. The asserts below read race, gender, class,
    /// promotion, first name, last name and level from them. Bob's promotion field is empty.
    /// </summary>
    const string Ann = "Dwarf#Female#Healer#Elder#Ann#Smith#7";
    const string Bob = "Elf#Male#Rogue##Bob#Stone#3";

    /// <summary>
    /// Looked up by object name on every access, so it always reflects the scene the current test
    /// started.
    /// </summary>
    static LobbyManager Lobby
    {
        get { return Find<LobbyManager>("LobbyManager"); }
    }

    static SteamAuthenticator Authenticator
    {
        get { return Find<SteamAuthenticator>("NetworkManager"); }
    }

    [Fact]
    public void SteamSignInShowsTheAccountAndSetsTheCredentials()
    {
        StartLobby();

        Assert.Equal("Tester", Text("SteamName"));
        Assert.Equal(SteamId, Text("SteamID"));
        Assert.Equal(64, Find<UnityEngine.UI.RawImage>("SteamAvatar").texture.width);
        Assert.Empty(Active("SteamErrorPanel"));
        Assert.Equal(SteamId, Authenticator.username);
        // The expected password is the lowercase hex MD5 of the UTF-8 bytes of the Steam name,
        // then the Steam id, then a fixed suffix.
        Assert.Equal(Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes("Tester" + SteamId + "8675309"))), Authenticator.password);
    }

    [Fact]
    public void SteamNotRunningShowsTheErrorStopsTheClientAndRetries()
    {
        // Clearing STEAM_USER makes sign-in fail. The client is then started by hand to check that
        // the error path stops it again within one frame.
        Environment.SetEnvironmentVariable("STEAM_USER", null);
        StartLobby();
        Find<NetworkManager>("NetworkManager").StartClient();
        Frames(1);

        Assert.Single(Active("SteamErrorPanel"));
        Assert.False(NetworkClient.active);
        Assert.Null(Authenticator.username);

        // Restoring the variable lets the retry succeed within two frames, hiding the panel and
        // filling in the name.
        Environment.SetEnvironmentVariable("STEAM_USER", "Tester");
        Frames(2);
        Assert.Empty(Active("SteamErrorPanel"));
        Assert.Equal("Tester", Text("SteamName"));
    }

    [Fact]
    public void BatchModeSkipsSteam()
    {
        // Runs the host as a separate process with -batchmode, feeds the commands "show" and
        // "quit" on standard input, then reads everything it printed until exit.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "-batchmode" })
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using Process host = Process.Start(start);
        host.StandardInput.Write("show\nquit\n");
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();

        Assert.Contains("skipping Steam init", output);
        Assert.DoesNotContain("SteamAPI.Init() failed", output);
        Assert.DoesNotContain("SteamErrorPanel", output);
    }

    [Fact]
    public void ClientStartsAfterFiveSecondsAuthenticatesAndLoadsTheCharacters()
    {
        SaveCharacters(Ann, Bob);
        StartLobby();
        // 120 frames are not enough to start the client. Only PassFiveSeconds crosses the delay,
        // and connecting begins on the next frame.
        Frames(120);
        Assert.False(NetworkClient.active);

        PassFiveSeconds();
        Frames(1);
        Assert.True(NetworkClient.isConnecting);
        Frames(4);

        // Four more frames let authentication finish. The characters then arrive in saved order,
        // both as raw lines and as parsed entries.
        Assert.True(NetworkClient.connection.isAuthenticated);
        Assert.Equal(new[] { Ann, Bob }, Authenticator.loadedCharacters);
        Assert.Equal(new[] { "Ann", "Bob" }, Lobby.characters.Select(character => character.FirstName));
    }

    [Fact]
    public void LobbyListsTheCharactersSelectsTheFirstAndSwitchesOnClick()
    {
        ConnectWith(Ann, Bob);

        GameObject[] buttons = Active("SelectionButton(Clone)");
        // The first button shows "first last", "race : class" and the level, and the first
        // character is selected. Its model name joins race and gender, for example Dwarf + Female
        // gives DwarfFemale.
        Assert.Equal(new[] { "Ann Smith", "Dwarf : Healer", "Level: 7" }, buttons[0].GetComponentsInChildren<UnityEngine.UI.Text>().Select(text => text.text));
        Assert.Equal("Elder", Lobby.selectedCharacter.Promotion);
        Assert.Equal(new[] { "DwarfFemale" }, Lobby.raceModels.Where(model => model.activeSelf).Select(model => model.name));
        Assert.Single(Active("Play"));

        // The trailing 2 picks the second SelectionButton clone, which switches the selection and
        // the active race model to Bob's.
        Run("click SelectionButton(Clone) 2");
        Assert.Equal("Bob", Lobby.selectedCharacter.FirstName);
        Assert.Equal(new[] { "ElfMale" }, Lobby.raceModels.Where(model => model.activeSelf).Select(model => model.name));
    }

    [Fact]
    public void RebuildingTheListKeepsOneButtonAndHeightPerCharacter()
    {
        ConnectWith(Ann, Bob);
        // forceReload rebuilds the list. Two characters must still give two buttons and a height
        // of 270, so a rebuild that appended instead of replacing would fail both counts.
        Authenticator.forceReload = true;
        Frames(2);

        Assert.Equal(2, Lobby.buttons.Count);
        Assert.Equal(2, Active("SelectionButton(Clone)").Length);
        Assert.Equal(270f, Find<RectTransform>("SelectionArea").sizeDelta.y);
    }

    [Fact]
    public void CameraSwingsAtFiftyDegreesASecondTowardsTheLobbyThenTheCreationYaw()
    {
        StartLobby();
        // Five frames of 0.1 s plus the frame StartLobby ran make (FrameTime + 0.5) seconds at 50
        // degrees a second, counted down from 360.
        Frames(5, 0.1f);
        Assert.Equal(360f - 50f * (Commands.FrameTime + 0.5f), Camera.main.transform.eulerAngles.y, 2);
        // Another 0.5 s would carry the yaw below 322 by the same rate, so reading exactly 322
        // shows the swing stops at the lobby yaw.
        Frames(5, 0.1f);
        Assert.Equal(322f, Camera.main.transform.eulerAngles.y, 2);

        Run("click NewCharacter");
        // After NewCharacter the camera turns the other way from 322 at the same 50 degrees a
        // second for (FrameTime + 0.4) seconds.
        Frames(4, 0.1f);
        Assert.Equal(322f + 50f * (Commands.FrameTime + 0.4f), Camera.main.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void NewCharacterSlotOpensCreationAndCancelResetsIt()
    {
        StartLobby();
        Run("click NewCharacter");
        Assert.Empty(Active("LobbyStuff"));
        Assert.Single(Active("CreationStuff"));
        CharacterCreation creation = Find<CharacterCreation>("Charcter platform");

        // Changes every kind of creation state: race, gender, class, a stat point, a rune and a
        // name. Cancel must then put each one back to its default.
        Run("click Dwarf", "click Female", "click Healer", "click +strength", "click Strong Back", "type FirstName Ann", "click Cancel");
        Assert.Single(Active("LobbyStuff"));
        Assert.Empty(Active("CreationStuff"));
        Assert.Equal(("Human", "Male", "Fighter", 30, 0), (creation.Race, creation.Gender, creation.CharacterClass, creation.AvailablePoints, creation.StrengthMod));
        Assert.Empty(creation.runesApplied);
        Assert.Equal("", creation.charFirstName.text);
        Assert.Equal(45, creation.stats["Strength"]);
    }

    [Fact]
    public void EnterWorldSendsTheFirstNameAndHidesTheLobby()
    {
        ConnectWith(Ann, Bob);
        string printed = Capture(() =>
        {
            // The second button selects Bob before Play, so the printed line proves the selected
            // first name is the one sent.
            Run("click SelectionButton(Clone) 2", "click Play");
            Frames(1);
        });

        Assert.Contains("Bob entered the world", printed);
        Assert.Empty(Active("LobbyStuff"));
    }
}
