/*
 * Runs the character-select lobby: it lists the player's characters as buttons, shows the chosen
 * character's model and swings the camera between the lobby and creation views. Each frame it
 * copies the Steam name, ID and avatar from the SteamAuthenticator on the NetworkManager object.
 * When that component's forceReload is set, it rebuilds the list from its loadedCharacters
 * strings. buttonPress either selects a character or, for an index past the end, opens the
 * creation screen. CancelCreation resets the creation form and returns to the lobby.
 */
using Mirror.Authenticators;
using Steamworks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LobbyManager : MonoBehaviour
{
    public GameObject CreationStuff;
    public GameObject LobbyStuff;

    public List<GameObject> raceModels;
    public CharacterHandler.CharacterData selectedCharacter;
    public List<CharacterHandler.CharacterData> characters = new List<CharacterHandler.CharacterData>();

    public Text steamUsername;
    public Text steamClientID;

    public List<GameObject> buttons = new List<GameObject>();
    public GameObject SelectionButtonTemplate;
    public Transform SelectionButtonArea;

    public GameObject playButton;

    public RawImage steamAvatar;

    private float rotationSpeed = 50f; // degrees per second
    /// <summary>
    /// Yaw the camera turns toward: -38 degrees while the lobby shows and 0 while the creation
    /// screen shows.
    /// </summary>
    private float targetYaw = -38f;

    void Start()
    {
        CreationStuff.SetActive(false);
        LobbyStuff.SetActive(true);

        foreach (GameObject go in raceModels)
        {
            go.SetActive(false);
        }

        UpdateCharacters();
    }


    void Update()
    {
        // When neither screen is active, the last target is kept.
        if (LobbyStuff.activeSelf == true)
        {
            targetYaw = -38f;
        }
        else if (CreationStuff.activeSelf == true)
        {
            targetYaw = 0f;
        }

        // Get current Y rotation
        Vector3 currentEulerAngles = Camera.main.transform.localEulerAngles;

        // Normalize angle to avoid discrete issues
        if (currentEulerAngles.y > 180f)
            currentEulerAngles.y -= 360f;

        // Unity reports yaw as 0 to 360, so 322 is turned into -38 above; otherwise MoveTowards
        // would travel 322 degrees down to 0 instead of 38. At 50 degrees a second, the 38-degree
        // turn takes about 0.76 s.
        float currentYaw = currentEulerAngles.y;

        // Smoothly move towards target Y rotation
        float newYaw = Mathf.MoveTowards(currentYaw, targetYaw, rotationSpeed * Time.deltaTime);

        // Apply new rotation with the original X and Z values
        Camera.main.transform.localEulerAngles = new Vector3(
            currentEulerAngles.x,
            newYaw,
            currentEulerAngles.z
        );

        GameObject netMan = GameObject.Find("NetworkManager");
        if (netMan != null)
        {
            steamUsername.text = netMan.GetComponent<SteamAuthenticator>().steamUsername;
            steamClientID.text = netMan.GetComponent<SteamAuthenticator>().steamClientID;
            Texture2D avatarPic = netMan.GetComponent<SteamAuthenticator>().steamAvatar;
            if (avatarPic != null)
            {
                steamAvatar.texture = avatarPic;
            }

            if (netMan.GetComponent<SteamAuthenticator>().forceReload == true)
            {
                // The flag is cleared before the rebuild, so each request reloads the list once.
                netMan.GetComponent<SteamAuthenticator>().forceReload = false;
                characters = new List<CharacterHandler.CharacterData>();
                List<string> loadedCharacters = netMan.GetComponent<SteamAuthenticator>().loadedCharacters;

                foreach (string character in loadedCharacters)
                {
                    // Each string holds seven '#'-separated fields in the order Race, Gender,
                    // Class, Promotion, FirstName, LastName, level; fewer fields throw
                    // IndexOutOfRangeException and a non-numeric level throws FormatException.
                    string[] characterSplit = character.Split("#");
                    CharacterHandler.CharacterData loadedData = new CharacterHandler.CharacterData();
                    loadedData.Race = characterSplit[0];
                    loadedData.Gender = characterSplit[1];
                    loadedData.Class = characterSplit[2];
                    loadedData.Promotion = characterSplit[3];
                    loadedData.FirstName = characterSplit[4];
                    loadedData.LastName = characterSplit[5];
                    loadedData.level = System.Convert.ToInt32(characterSplit[6]);
                    characters.Add(loadedData);

                }
                UpdateCharacters();
            }
        }
        
    }

    /// <summary>
    /// Rebuilds the selection buttons from characters and selects the first character if there is
    /// one.
    /// </summary>
    public void UpdateCharacters()
    {
        foreach (GameObject go in buttons)
        {
            // Destroy takes effect at end of frame; the list is emptied so only the new buttons
            // are counted in the height below.
            Destroy(go);
        }
        buttons.Clear();

        foreach (CharacterHandler.CharacterData data in characters)
        {
            GameObject newButton = Instantiate(SelectionButtonTemplate);

            // The template's Text children are used by order: name, then race and class, then
            // level.
            newButton.transform.GetComponentsInChildren<UnityEngine.UI.Text>()[0].text = data.FirstName + " " + data.LastName;
            newButton.transform.GetComponentsInChildren<UnityEngine.UI.Text>()[1].text = data.Race + " : " + data.Class;
            newButton.transform.GetComponentsInChildren<UnityEngine.UI.Text>()[2].text = "Level: " + data.level.ToString();

            newButton.transform.parent = SelectionButtonArea;
            buttons.Add(newButton);

            // The index is looked up at click time, so it follows the character's position in the
            // list at that moment.
            newButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => buttonPress(characters.IndexOf(data)));
        }

        // Each button gets 135 units of height, so four characters make the area 540 tall.
        SelectionButtonArea.GetComponent<RectTransform>().sizeDelta = new Vector2(0, (buttons.Count * 135));

        if (characters.Count > 0)
        {
            buttonPress(0);
        }

    }

    public void updateCharacter()
    {
        foreach (GameObject go in raceModels)
        {
            if (go.transform.name.Equals(selectedCharacter.Race + selectedCharacter.Gender))
            {
                go.SetActive(true);
            }
            else
            {
                go.SetActive(false);
            }
        }
    }
    /// <summary>
    /// An id within range selects that character and shows its model and the play button; an id
    /// past the end, such as 3 with three characters, switches to the creation screen.
    /// </summary>
    public void buttonPress(int id)
    {
        if (characters.Count > id)
        {
            selectedCharacter = characters[id];
            updateCharacter();
            playButton.SetActive(true);
        }
        else
        {
            CreationStuff.SetActive(true);
            LobbyStuff.SetActive(false);
        }
    }

    public void CancelCreation()
    {
        // Race, Gender and class are set before SwapRace because SwapRace sets the class buttons
        // and stats from the Race field, not from its argument.
        CharacterCreation creationStuff = CreationStuff.GetComponentInChildren<CharacterCreation>();

        creationStuff.Race = "Human";
        creationStuff.Gender = "Male";
        creationStuff.CharacterClass = "Fighter";
        creationStuff.traits = new List<string>();
        creationStuff.Name = "";
        creationStuff.stats = new Dictionary<string, int>();
        creationStuff.statsMax = new Dictionary<string, int>();
        creationStuff.statsMin = new Dictionary<string, int>();
        creationStuff.charFirstName.text = "";
        creationStuff.charLastName.text = "";
        creationStuff.runesApplied = new List<string>();
        creationStuff.SwapRace("HumanMale");
        creationStuff.SwapClass("Fighter");
        creationStuff.AvailablePoints = 30;
        creationStuff.StrengthMod = 0;
        creationStuff.DexterityMod = 0;
        creationStuff.ConstitutionMod = 0;
        creationStuff.IntelligenceMod = 0;
        creationStuff.SpiritMod = 0;





        CreationStuff.SetActive(false);
        LobbyStuff.SetActive(true);
    }

    /// <summary>
    /// The server is told only the selected character's first name; the lobby is hidden whether or
    /// not the message was sent.
    /// </summary>
    public void EnterWorld()
    {
        SteamAuthenticator.RequestEnterWorldMessage msg = new SteamAuthenticator.RequestEnterWorldMessage
        {
            character = selectedCharacter.FirstName,
        };

        // Send it to the server
        if (Mirror.NetworkClient.active)
        {
            Mirror.NetworkClient.Send(msg);
        }
        LobbyStuff.SetActive(false);
    }

}
