/*
 * Builds the lobby and world scenes from code, creating each object through Make and wiring the
 * fields and button listeners that the game scripts read. StartLobby resets both network sides and
 * starts GameServer on the data folder. It then builds the camera, the NetworkManager with its
 * authenticator, the Steam panel, the character list with its templates, and the creation screen
 * with buttons for each race, gender, class and stat change. LoadWorld clears all but
 * NetworkManager and builds the zone, asset loader, player and scrolling surface. Template holders
 * are deactivated only after their children are built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mirror;
using Mirror.Authenticators;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes in code, as their objects would stand in the editor, with every
/// inspector field and button set; templates sit under inactive holders, as prefabs would. The
/// start and the tests both build their scenes here.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// This order decides the order of the race buttons and of the models built by RaceModels.
    /// </summary>
    static readonly string[] RaceNames = { "Human", "Dwarf", "HalfGiant", "Vampire", "Irekei", "Shade", "Elf" };
    /// <summary>
    /// The order matches the FighterButton, RogueButton, HealerButton and MageButton assignments
    /// below, by index.
    /// </summary>
    static readonly string[] ClassNames = { "Fighter", "Rogue", "Healer", "Mage" };
    /// <summary>
    /// These lower-case names become the +stat and -stat button names and the argument passed to
    /// increaseStat and decreaseStat.
    /// </summary>
    static readonly string[] StatNames = { "strength", "dexterity", "constitution", "intelligence", "spirit" };

    /// <summary>
    /// A fresh lobby scene with the game-server stand-in listening; its characters are kept under
    /// SERVER_DATA (default: ServerData under the working directory).
    /// </summary>
    public static void StartLobby()
    {
        // Shutting both sides down drops handlers and connections left from a previous start; the
        // new server is started only after this.
        EngineHost.ClearScene();
        NetworkClient.Shutdown();
        NetworkServer.Shutdown();
        string dataFolder = Environment.GetEnvironmentVariable("SERVER_DATA");
        // An unset or empty SERVER_DATA falls back to ServerData in the current directory.
        new GameServer(string.IsNullOrEmpty(dataFolder) ? Path.Combine(Directory.GetCurrentDirectory(), "ServerData") : dataFolder).Start();

        Make("Main Camera", null, typeof(Camera)).transform.position = new Vector3(0f, 1.6f, -4f);

        GameObject network = Make("NetworkManager", null, typeof(NetworkManager), typeof(SteamAuthenticator));
        // Both components sit on the same object; StartClient calls the authenticator through this
        // reference.
        network.GetComponent<NetworkManager>().authenticator = network.GetComponent<SteamAuthenticator>();

        GameObject steam = Make("SteamManagement", null);
        Text steamName = Label("SteamName", steam.transform);
        Text steamId = Label("SteamID", steam.transform);
        RawImage steamIcon = Make("SteamAvatar", steam.transform, typeof(RawImage)).GetComponent<RawImage>();
        GameObject errorPanel = Make("SteamErrorPanel", steam.transform, typeof(Image));
        Label("Message", errorPanel.transform).text = "Steam must be running to play this game.";
        // Built first and then hidden, so the panel appears only when SteamManagement activates
        // it.
        errorPanel.SetActive(false);
        SteamManagement management = steam.AddComponent<SteamManagement>();
        management.usernameText = steamName;
        management.clientIDText = steamId;
        management.steamIcon = steamIcon;
        management.errorPanel = errorPanel;

        LobbyManager lobby = Make("LobbyManager", null, typeof(LobbyManager)).GetComponent<LobbyManager>();
        GameObject lobbyStuff = Make("LobbyStuff", null);
        lobby.LobbyStuff = lobbyStuff;
        lobby.steamUsername = Label("AccountName", lobbyStuff.transform);
        lobby.steamClientID = Label("AccountID", lobbyStuff.transform);
        lobby.steamAvatar = Make("AccountAvatar", lobbyStuff.transform, typeof(RawImage)).GetComponent<RawImage>();
        lobby.SelectionButtonArea = Make("SelectionArea", lobbyStuff.transform, typeof(RectTransform)).transform;
        GameObject selectionHolder = Make("Templates", lobbyStuff.transform);
        // The selection template gets its Name, RaceClass and Level labels before its holder is
        // deactivated.
        lobby.SelectionButtonTemplate = Make("SelectionButton", selectionHolder.transform, typeof(RectTransform), typeof(Image), typeof(Button));
        Label("Name", lobby.SelectionButtonTemplate.transform);
        Label("RaceClass", lobby.SelectionButtonTemplate.transform);
        Label("Level", lobby.SelectionButtonTemplate.transform);
        selectionHolder.SetActive(false);
        lobby.raceModels = RaceModels(Make("Models", lobbyStuff.transform).transform);
        // The lambda reads characters.Count at click time, so with three characters listed it
        // passes 3, one past the last index.
        MakeButton("NewCharacter", lobbyStuff.transform, () => lobby.buttonPress(lobby.characters.Count));
        lobby.playButton = MakeButton("Play", lobbyStuff.transform, lobby.EnterWorld).gameObject;
        // Play starts hidden.
        lobby.playButton.SetActive(false);

        GameObject creationStuff = Make("CreationStuff", null);
        lobby.CreationStuff = creationStuff;
        CharacterCreation creation = Make("Charcter platform", creationStuff.transform, typeof(CharacterCreation)).GetComponent<CharacterCreation>();
        // A second, separate set of race models, parented to the platform itself rather than to
        // the lobby's Models holder.
        creation.races = RaceModels(creation.transform);
        foreach (string race in RaceNames)
        {
            // Each foreach iteration has its own race variable, so every button captures its own
            // race name.
            MakeButton(race, creationStuff.transform, () => creation.UpdateRace(race));
        }
        MakeButton("Male", creationStuff.transform, () => creation.UpdateGender("Male"));
        MakeButton("Female", creationStuff.transform, () => creation.UpdateGender("Female"));
        // ToArray runs the Select at once, so all four buttons exist before they are assigned.
        Button[] classButtons = ClassNames.Select(className => MakeButton(className, creationStuff.transform, () => creation.SwapClass(className))).ToArray();
        creation.FighterButton = classButtons[0];
        creation.RogueButton = classButtons[1];
        creation.HealerButton = classButtons[2];
        creation.MageButton = classButtons[3];
        foreach (string stat in StatNames)
        {
            // Makes ten buttons, from +strength through -spirit.
            MakeButton("+" + stat, creationStuff.transform, () => creation.increaseStat(stat));
            MakeButton("-" + stat, creationStuff.transform, () => creation.decreaseStat(stat));
        }
        creation.StrengthDisplay = Label("StrengthDisplay", creationStuff.transform);
        creation.DexterityDisplay = Label("DexterityDisplay", creationStuff.transform);
        creation.ConstitutionDisplay = Label("ConstitutionDisplay", creationStuff.transform);
        creation.IntelligenceDisplay = Label("IntelligenceDisplay", creationStuff.transform);
        creation.SpiritDisplay = Label("SpiritDisplay", creationStuff.transform);
        creation.AvailableDisplay = Label("AvailableDisplay", creationStuff.transform);
        creation.infoText = Label("InfoText", creationStuff.transform);
        creation.charFirstName = Make("FirstName", creationStuff.transform, typeof(InputField)).GetComponent<InputField>();
        creation.charLastName = Make("LastName", creationStuff.transform, typeof(InputField)).GetComponent<InputField>();
        MakeButton("Create", creationStuff.transform, creation.CreateCharacter);
        MakeButton("Cancel", creationStuff.transform, lobby.CancelCreation);
        GameObject attempting = Make("AttemptingPanel", creationStuff.transform, typeof(Image));
        creation.AttemptingPanel = attempting;
        creation.AttmeptingStausText = Label("StatusText", attempting.transform);
        // Close only hides the attempting panel.
        creation.AttemptingCloseButton = MakeButton("Close", attempting.transform, () => attempting.SetActive(false)).gameObject;
        attempting.SetActive(false);
        GameObject description = Make("TraitDescriptionPanel", creationStuff.transform, typeof(Image));
        // Alpha zero makes the description panel transparent while it stays active.
        description.GetComponent<Image>().color = new Color(1, 1, 1, 0);
        Label("Text", description.transform);
        TraitManager traits = Make("TraitManager", creationStuff.transform, typeof(TraitManager)).GetComponent<TraitManager>();
        GameObject runeHolder = Make("Templates", traits.transform);
        // The rune template carries CreationTraitButton, which TraitManager.Start reads from each
        // copy.
        traits.RuneButtonTemplate = Make("RuneButton", runeHolder.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(CreationTraitButton));
        Label("Name", traits.RuneButtonTemplate.transform);
        Label("Cost", traits.RuneButtonTemplate.transform);
        // Hidden after its labels exist, like the lobby templates.
        runeHolder.SetActive(false);
        traits.RuneButtonArea = Make("RuneArea", traits.transform, typeof(RectTransform)).transform;
    }

    /// <summary>
    /// The world scene in place of the lobby; "NetworkManager" stays, as Mirror keeps it across
    /// scenes.
    /// </summary>
    public static void LoadWorld(int zoneId)
    {
        // GameObject.Find finds only active objects and gives null when none has this name.
        EngineHost.ClearScene(GameObject.Find("NetworkManager"));
        Make("Main Camera", null, typeof(Camera));
        Make("AssetData", null, typeof(GameLoader));
        ZoneGenerator zone = Make("Zone", null, typeof(ZoneGenerator)).GetComponent<ZoneGenerator>();
        // applyTerraform and spawnWater are switched on for the zone named by the world command.
        zone.loadID = zoneId;
        zone.applyTerraform = true;
        zone.spawnWater = true;
        GameObject player = Make("Player", null, typeof(AbstractObject), typeof(ThirdPersonCamera));
        // Both components are marked as the local player.
        player.GetComponent<AbstractObject>().isLocalPlayer = true;
        player.GetComponent<ThirdPersonCamera>().isLocalPlayer = true;
        // Shader.Find looks the shader up by name; the surface gets one new Standard material.
        Make("ScrollingSurface", null, typeof(MeshRenderer), typeof(ScrollingUVs)).GetComponent<MeshRenderer>().materials = new Material[] { new Material(Shader.Find("Standard")) };
    }

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        // The GameObject constructor adds each given component type; a null parent leaves the
        // object at the root.
        GameObject gameObject = new GameObject(name, components);
        gameObject.transform.parent = parent;
        return gameObject;
    }

    static Text Label(string name, Transform parent)
    {
        return Make(name, parent, typeof(Text)).GetComponent<Text>();
    }

    /// <summary>
    /// Each button is a RectTransform with an Image and a Button whose click listener is onClick.
    /// </summary>
    static Button MakeButton(string name, Transform parent, UnityAction onClick)
    {
        Button button = Make(name, parent, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>
    /// One model per race and gender, named Race + Gender as the scripts look them up.
    /// </summary>
    static List<GameObject> RaceModels(Transform parent)
    {
        // Fourteen objects, with Male before Female for each race: HumanMale, HumanFemale,
        // DwarfMale and so on.
        return RaceNames.SelectMany(race => new[] { "Male", "Female" }.Select(gender => Make(race + gender, parent))).ToList();
    }
}
