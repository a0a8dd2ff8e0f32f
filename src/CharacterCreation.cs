/*
 * Drives the character-creation screen: the player picks race, gender and class, spends a 30-point
 * budget on per-stat adjustments and runes, and submits the result to the server. Every change to
 * race, gender, class, stat buttons or runes ends in calculateStats. It rebuilds stats, statsMax,
 * statsMin and AvailablePoints from the Mod fields, runesApplied, the race table and the class
 * shift, drops runes that allowed rejects, and refreshes the labels through UpdateVisual.
 * CreateCharacter checks the first name and starts a coroutine that sends a request through the
 * SteamAuthenticator on the NetworkManager object and polls for the reply. On success the new
 * character is handed to LobbyManager.
 */
using Mirror.Authenticators;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static TraitManager;

public class CharacterCreation : MonoBehaviour
{
    /// <summary>
    /// Race models, each named race plus gender with no separator, for example "DwarfFemale";
    /// SwapRace activates the one whose name matches and hides the rest.
    /// </summary>
    public List<GameObject> races;

    /// <summary>
    /// Race, Gender and CharacterClass are compared against the switch cases, model names and rune
    /// restrictions, so they must match those literals exactly, including case.
    /// </summary>
    public string Race = "Human";
    public string Gender = "Male";
    public string Name;
    public string CharacterClass = "Fighter";

    /// <summary>
    /// calculateStats empties this list on every run.
    /// </summary>
    public List<string> traits = new List<string>();

    /// <summary>
    /// Keyed by the five stat names "Strength" to "Spirit" and rebuilt on every calculateStats:
    /// stats holds the final value, statsMax the cap and statsMin the value minus 5.
    /// </summary>
    public Dictionary<string, int> stats = new Dictionary<string, int>();
    public Dictionary<string, int> statsMax = new Dictionary<string, int>();
    public Dictionary<string, int> statsMin = new Dictionary<string, int>();

    /// <summary>
    /// Point budget: calculateStats resets it to 30, then subtracts the Mod spend, every applied
    /// rune's CreationCost and the race cost, so negative Mods raise it.
    /// </summary>
    public int AvailablePoints = 30;

    public Text StrengthDisplay, DexterityDisplay, ConstitutionDisplay, IntelligenceDisplay, SpiritDisplay, AvailableDisplay;

    public UnityEngine.UI.Button FighterButton, RogueButton, HealerButton, MageButton;

    public Text infoText;

    public InputField charFirstName, charLastName;

    /// <summary>
    /// Held while calculateStats prunes runesApplied.
    /// </summary>
    private readonly object runesLock = new object();

    public List<string> runesApplied = new List<string>();

    /// <summary>
    /// Status panel shared by name errors, the unaffordable-rune message and the creation request;
    /// its close button stays hidden while a request is pending.
    /// </summary>
    public GameObject AttemptingCloseButton, AttemptingPanel;
    public Text AttmeptingStausText;
    /// <summary>
    /// Points the player moved into or out of each stat: increaseStat adds one while points remain,
    /// decreaseStat stops at -5, and each point counts once against AvailablePoints, so a Mod of -5
    /// gives 5 back.
    /// </summary>
    public int StrengthMod, DexterityMod, ConstitutionMod, IntelligenceMod, SpiritMod;

    private void Start()
    {
        // Builds the first display from the default Human Male Fighter.
        SwapRace(Race + Gender);
    }

    public void UpdateRace(string race)
    {
        Race = race;
        // The model name is the race followed by the current gender, e.g. "Elf" + "Male" gives
        // "ElfMale".
        SwapRace(Race + Gender);
    }

    public void UpdateGender(string gender)
    {
        Gender = gender;
        SwapRace(Race + Gender);
    }


    /// <summary>
    /// The input only selects the model; the class buttons and the stat table follow the Race
    /// field, so Race must already be set before this call.
    /// </summary>
    public void SwapRace(string input)
    {
        foreach (GameObject go in races)
        {
            if (go.transform.name.Equals(input))
            {
                go.SetActive(true);
            }
            else
            {
                go.SetActive(false);
            }
        }

        // The class resets to Fighter, which is interactable for every race listed below, so a new
        // race never starts on a class it disables.
        CharacterClass = "Fighter";

        // A race not listed here leaves the class buttons as they were.
        switch (Race)
        {
            case "Human":
                FighterButton.interactable = true;
                RogueButton.interactable = true;
                HealerButton.interactable = true;
                MageButton.interactable = true;
                break;
            case "Dwarf":
                FighterButton.interactable = true;
                RogueButton.interactable = false;
                HealerButton.interactable = true;
                MageButton.interactable = false;
                break;
            case "HalfGiant":
                FighterButton.interactable = true;
                RogueButton.interactable = false;
                HealerButton.interactable = false;
                MageButton.interactable = false;
                break;
            case "Vampire":
                FighterButton.interactable = true;
                RogueButton.interactable = true;
                HealerButton.interactable = false;
                MageButton.interactable = true;
                break;
            case "Irekei":
                FighterButton.interactable = true;
                RogueButton.interactable = true;
                HealerButton.interactable = true;
                MageButton.interactable = true;
                break;
            case "Shade":
                FighterButton.interactable = true;
                RogueButton.interactable = true;
                HealerButton.interactable = false;
                MageButton.interactable = true;
                break;
            case "Elf":
                FighterButton.interactable = true;
                RogueButton.interactable = true;
                HealerButton.interactable = true;
                MageButton.interactable = true;
                break;
        }


        // All runes and stat spend are discarded, so the new race or gender starts from the full
        // budget less the race cost.
        runesApplied = new List<string>();

        StrengthMod = 0;
        DexterityMod = 0;
        ConstitutionMod = 0;
        IntelligenceMod = 0;
        SpiritMod = 0;

        calculateStats();
    }

    public void SwapClass(string input)
    {
        // Runes stay applied; the first pass in calculateStats drops any that the new class
        // forbids or requires otherwise.
        CharacterClass = input;

        calculateStats();
    }
    /// <summary>
    /// Rebuilds every derived value from the inputs, never from its previous result, so repeated
    /// calls give the same output. Human Fighter with no Mods or runes: Strength 0 + 40 + 5 = 45,
    /// cap 100, min 40; Intelligence 40 - 5 = 35; AvailablePoints 30. As a Dwarf Fighter,
    /// Constitution is 60 + 5 = 65, cap 140, and AvailablePoints is 30 - 15 = 15.
    /// </summary>
    public void calculateStats()
    {
        // Removals are gathered first because a List cannot be changed while foreach walks it.
        List<string> removals = new List<string>();
        lock (runesLock)
        {
            foreach (string rune in runesApplied)
            {
                if (TraitManager.Runes.TryGetValue(rune, out Rune foundRune) && foundRune != null)
                {
                    // allowed reads stats, which at this point still hold values from the previous
                    // calculation; the check after the new stats are stored drops what they no
                    // longer allow.
                    if (allowed(foundRune) == false)
                    {
                        removals.Add(rune);
                        Debug.Log("Removing: " + rune);
                    }
                }
            }
            foreach (string rune in removals)
            {
                runesApplied.Remove(rune);
                Debug.Log("Keeping: " + rune);
            }
        }

        traits.Clear();

        stats.Clear();
        statsMax.Clear();
        statsMin.Clear();

        int Strength, StrengthMax, Dexterity, DexterityMax, Constitution, ConstitutionMax, Intelligence, IntelligenceMax, Spirit, SpiritMax;

        // Each stat starts at the player's Mod, then runes, race base and class shift are added in
        // turn; caps start at 0 and come only from runes and the race.
        Strength = StrengthMod;
        StrengthMax = 0;

        Dexterity = DexterityMod;
        DexterityMax = 0;

        Constitution = ConstitutionMod;
        ConstitutionMax = 0;

        Intelligence = IntelligenceMod;
        IntelligenceMax = 0;

        Spirit = SpiritMod;
        SpiritMax = 0;

        // Each Mod point costs one point and a negative Mod refunds, e.g. StrengthMod 3 and
        // SpiritMod -2 leave 30 - 3 + 2 = 29 before runes and race.
        AvailablePoints = 30;
        AvailablePoints -= StrengthMod;
        AvailablePoints -= DexterityMod;
        AvailablePoints -= ConstitutionMod;
        AvailablePoints -= IntelligenceMod;
        AvailablePoints -= SpiritMod;



        // Runes

        foreach (string rune in runesApplied)
        {

            // A name with no entry in TraitManager.Runes adds nothing and costs nothing.
            if (TraitManager.Runes.TryGetValue(rune, out Rune foundRune) && foundRune != null)
            {
                // Costs are charged here without a balance check; RuneButton checks affordability
                // before adding a rune.
                AvailablePoints -= foundRune.CreationCost;

                if (foundRune.Granted != null)
                {

                    // A rune's Granted keys are the stat names, which add to the value, and "Max"
                    // plus the name, which adds to the cap; TryGetValue yields 0 for absent keys,
                    // so missing entries add nothing.
                    int StrVal = 0;
                    foundRune.Granted.TryGetValue("Strength", out StrVal);
                    Strength += StrVal;

                    int MStrVal = 0;
                    foundRune.Granted.TryGetValue("MaxStrength", out MStrVal);
                    StrengthMax += MStrVal;

                    int DexVal = 0;
                    foundRune.Granted.TryGetValue("Dexterity", out DexVal);
                    Dexterity += DexVal;

                    int MDexVal = 0;
                    foundRune.Granted.TryGetValue("MaxDexterity", out MDexVal);
                    DexterityMax += MDexVal;

                    int ConVal = 0;
                    foundRune.Granted.TryGetValue("Constitution", out ConVal);
                    Constitution += ConVal;

                    int MConVal = 0;
                    foundRune.Granted.TryGetValue("MaxConstitution", out MConVal);
                    ConstitutionMax += MConVal;

                    int IntVal = 0;
                    foundRune.Granted.TryGetValue("Intelligence", out IntVal);
                    Intelligence += IntVal;

                    int MIntVal = 0;
                    foundRune.Granted.TryGetValue("MaxIntelligence", out MIntVal);
                    IntelligenceMax += MIntVal;

                    int SpiVal = 0;
                    foundRune.Granted.TryGetValue("Spirit", out SpiVal);
                    Spirit += SpiVal;

                    int MSpiVal = 0;
                    foundRune.Granted.TryGetValue("MaxSpirit", out MSpiVal);
                    SpiritMax += MSpiVal;

                }


            }
        }

        // Race base values, caps and point cost; Human costs nothing and Vampire 25. An unknown
        // race adds nothing, leaving only Mods and runes.
        switch (Race)
        {
            case "Human":

                Strength += 40;
                Dexterity += 40;
                Constitution += 40;
                Intelligence += 40;
                Spirit += 40;

                StrengthMax += 100;
                DexterityMax += 100;
                ConstitutionMax += 100;
                IntelligenceMax += 100;
                SpiritMax += 100;




                break;
            case "Dwarf":

                Strength += 45;
                Dexterity += 35;
                Constitution += 60;
                Intelligence += 30;
                Spirit += 40;

                StrengthMax += 110;
                DexterityMax += 80;
                ConstitutionMax += 140;
                IntelligenceMax += 70;
                SpiritMax += 100;

                AvailablePoints -= 15;


                break;
            case "HalfGiant":

                Strength += 60;
                Dexterity += 40;
                Constitution += 60;
                Intelligence += 30;
                Spirit += 30;

                StrengthMax += 150;
                DexterityMax += 65;
                ConstitutionMax += 140;
                IntelligenceMax += 85;
                SpiritMax += 60;


                AvailablePoints -= 10;

                break;
            case "Vampire":
                Strength += 45;
                Dexterity += 50;
                Constitution += 45;
                Intelligence += 50;
                Spirit += 30;

                StrengthMax += 120;
                DexterityMax += 120;
                ConstitutionMax += 120;
                IntelligenceMax += 120;
                SpiritMax += 65;

                AvailablePoints -= 25;

                break;
            case "Irekei":

                Strength += 40;
                Dexterity += 55;
                Constitution += 40;
                Intelligence += 45;
                Spirit += 30;

                StrengthMax += 85;
                DexterityMax += 130;
                ConstitutionMax += 90;
                IntelligenceMax += 110;
                SpiritMax += 85;

                AvailablePoints -= 15;


                break;
            case "Shade":

                Strength += 40;
                Dexterity += 50;
                Constitution += 40;
                Intelligence += 45;
                Spirit += 30;

                StrengthMax += 90;
                DexterityMax += 115;
                ConstitutionMax += 95;
                IntelligenceMax += 110;
                SpiritMax += 90;

                AvailablePoints -= 10;
                break;

            case "Elf":
                Strength += 35;
                Dexterity += 60;
                Constitution += 35;
                Intelligence += 50;
                Spirit += 40;

                StrengthMax += 70;
                DexterityMax += 140;
                ConstitutionMax += 70;
                IntelligenceMax += 120;
                SpiritMax += 100;

                AvailablePoints -= 15;
                break;
        }

        // Each class moves 5 points between stats with a net change of zero, e.g. Mage takes 5
        // from Strength and Constitution and gives 5 to Intelligence and Spirit; caps are not
        // shifted.
        switch (CharacterClass)
        {
            case "Fighter":
                Strength += 5;
                Constitution += 5;
                Intelligence -= 5;
                Spirit -= 5;
                break;
            case "Healer":
                Strength -= 5;
                Constitution += 5;
                Dexterity -= 5;
                Spirit += 5;
                break;
            case "Mage":
                Strength -= 5;
                Constitution -= 5;
                Intelligence += 5;
                Spirit += 5;
                break;
            case "Rogue":
                Dexterity += 5;
                Constitution -= 5;
                Intelligence += 5;
                Spirit -= 5;
                break;
        }

        // Add throws on a duplicate key; the Clear calls above keep repeated runs from throwing.
        stats.Add("Strength", Strength);
        stats.Add("Dexterity", Dexterity);
        stats.Add("Constitution", Constitution);
        stats.Add("Intelligence", Intelligence);
        stats.Add("Spirit", Spirit);

        statsMax.Add("Strength", StrengthMax);
        statsMax.Add("Dexterity", DexterityMax);
        statsMax.Add("Constitution", ConstitutionMax);
        statsMax.Add("Intelligence", IntelligenceMax);
        statsMax.Add("Spirit", SpiritMax);

        statsMin.Add("Strength", Strength - 5);
        statsMin.Add("Dexterity", Dexterity - 5);
        statsMin.Add("Constitution", Constitution - 5);
        statsMin.Add("Intelligence", Intelligence - 5);
        statsMin.Add("Spirit", Spirit - 5);

        // If any applied rune now fails allowed against the fresh stats, recalculate. The next
        // run's first pass sees these same stats, race and class, so it removes at least that
        // rune; the list shrinks each time, so the recursion ends. Example: dropping a rune that
        // granted Strength can push Strength below another rune's RequiredStrength, and that rune
        // goes on the following run.
        if (runesApplied.Exists(rune => TraitManager.Runes.TryGetValue(rune, out Rune foundRune) && foundRune != null && allowed(foundRune) == false))
        {
            // The return skips this run's UpdateVisual because the recursive run has already
            // refreshed the display.
            calculateStats();
            return;
        }

        UpdateVisual();
    }

    /// <summary>
    /// Writes each stat as current / max, the points left, and a summary such as " the Male Human
    /// Fighter" when no name is typed, then calls updateWardrobe.
    /// </summary>
    public void UpdateVisual()
    {
        StrengthDisplay.text = "Strength: " + getStatCurrent("Strength").ToString() + " / " + getStatMax("Strength").ToString();
        DexterityDisplay.text = "Dexterity: " + getStatCurrent("Dexterity").ToString() + " / " + getStatMax("Dexterity").ToString();
        ConstitutionDisplay.text = "Constitution: " + getStatCurrent("Constitution").ToString() + " / " + getStatMax("Constitution").ToString();
        IntelligenceDisplay.text = "Intelligence: " + getStatCurrent("Intelligence").ToString() + " / " + getStatMax("Intelligence").ToString();
        SpiritDisplay.text = "Spirit: " + getStatCurrent("Spirit").ToString() + " / " + getStatMax("Spirit").ToString();
        AvailableDisplay.text = "Avaiable: " + AvailablePoints.ToString();

        string nameString = charFirstName.text;

        // The last name is optional; the space is only added when one is typed.
        if (charLastName.text.Length > 0)
        {
            nameString += " " + charLastName.text;
        }

        infoText.text = nameString + " the " + Gender + " " + Race + " " + CharacterClass;

        updateWardrobe();
    }

    /// <summary>
    /// The displayed value is the one stored in stats, which already holds the class shift; for
    /// example a Human Fighter with no changes shows Strength 45.
    /// </summary>
    private int getStatCurrent(string stat)
    {
        int output = 0;

        // A stat missing from the dictionary reads as 0.
        stats.TryGetValue(stat, out output);

        int additions = 0;


        switch (CharacterClass)
        {
            case "Fighter":
                switch (stat)
                {
                    case "Strength":
                        additions += 5;
                        break;
                    case "Dexterity":
                        additions -= 5;
                        break;
                    case "Constitution":
                        additions += 5;
                        break;
                    case "Intelligence":
                        additions -= 5;
                        break;
                    case "Spirit":
                        break;
                }
                break;
            case "Healer":
                switch (stat)
                {
                    case "Strength":
                        additions -= 5;
                        break;
                    case "Dexterity":
                        additions -= 5;
                        break;
                    case "Constitution":
                        additions += 5;
                        break;
                    case "Intelligence":
                        additions += 5;
                        break;
                    case "Spirit":
                        break;
                }
                break;
            case "Mage":
                switch (stat)
                {
                    case "Strength":
                        additions -= 5;
                        break;
                    case "Constitution":
                        additions -= 5;
                        break;
                    case "Intelligence":
                        additions += 5;
                        break;
                    case "Spirit":
                        additions += 5;
                        break;
                }
                break;
            case "Rogue":
                switch (stat)
                {
                    case "Strength":
                        additions -= 5;
                        break;
                    case "Dexterity":
                        additions += 5;
                        break;
                    case "Constitution":
                        additions -= 5;
                        break;
                    case "Intelligence":
                        additions += 5;
                        break;
                    case "Spirit":
                        break;
                }
                break;
        }

        return output;
    }
    /// <summary>
    /// Cap for a stat from statsMax, or 0 when the key is missing.
    /// </summary>
    private int getStatMax(string stat)
    {
        int output = 0;

        statsMax.TryGetValue(stat, out output);

        return output;
    }

    /// <summary>
    /// Toggles a rune by name. Removal always goes through; adding is refused with a message when
    /// the cost exceeds the points left. Both paths end in calculateStats, which recomputes
    /// AvailablePoints from scratch, so the balance left afterward is the one it derives.
    /// </summary>
    public void RuneButton(string name)
    {
        if (runesApplied.Contains(name))
        {
            runesApplied.Remove(name);
            if (TraitManager.Runes.TryGetValue(name, out Rune foundRune) && foundRune != null)
            {
                AvailablePoints += foundRune.CreationCost;
            }

            calculateStats();
            return;


        }

        // A name missing from TraitManager.Runes skips the cost check and is still added;
        // calculateStats then gives it no effect.
        if (TraitManager.Runes.TryGetValue(name, out Rune chosenRune) && chosenRune != null)
        {
            // With 10 points left, a rune costing 12 is refused and the list is unchanged; one
            // costing 10 is accepted and leaves 0.
            if (chosenRune.CreationCost > AvailablePoints)
            {
                AttemptingPanel.SetActive(true);
                AttemptingCloseButton.SetActive(true);
                AttmeptingStausText.text = "You Cannot Afford This Rune";


                return;
            }
            else
            {
                AvailablePoints -= chosenRune.CreationCost;
            }
        }

        // The rune's race, class and stat rules are not checked here; calculateStats removes it
        // again if allowed rejects it.
        runesApplied.Add(name);
        calculateStats();

    }

    /// <summary>
    /// Checks a rune against the current race, class and stats and returns false at the first rule
    /// that fails. An empty race or class list means no restriction and a required stat of 0 means
    /// none. Stat rules read stats, so the result depends on the last calculateStats, and a missing
    /// key counts as 0.
    /// </summary>
    public bool allowed(Rune runeData)
    {
        // Prohibited Races
        if (runeData.ProhibitedRaces.Count > 0 && runeData.ProhibitedRaces.Contains(Race))
        {
            return false;
        }

        // Prohibited Classes
        if (runeData.ProhibitedClasses.Count > 0 && runeData.ProhibitedClasses.Contains(CharacterClass))
        {
            return false;
        }

        // Required Races
        if (runeData.RequiredRaces.Count > 0 && !runeData.RequiredRaces.Contains(Race))
        {
            return false;
        }

        // Required Classes
        if (runeData.RequiredClasses.Count > 0 && !runeData.RequiredClasses.Contains(CharacterClass))
        {
            return false;
        }

        // Required Strength
        if (runeData.RequiredStrength != 0)
        {
            int value = 0;
            stats.TryGetValue("Strength", out value);
            // The requirement is inclusive: Strength 50 meets RequiredStrength 50, and 49 does
            // not.
            if (value < runeData.RequiredStrength)
            {
                return false;
            }
        }

        // Required Dexterity
        if (runeData.RequiredDexterity != 0)
        {
            int value = 0;
            stats.TryGetValue("Dexterity", out value);
            if (value < runeData.RequiredDexterity)
            {
                return false;
            }
        }

        // Required Constitution
        if (runeData.RequiredConstitution != 0)
        {
            int value = 0;
            stats.TryGetValue("Constitution", out value);
            if (value < runeData.RequiredConstitution)
            {
                return false;
            }
        }

        // Required Intelligence
        if (runeData.RequiredIntelligence != 0)
        {
            int value = 0;
            stats.TryGetValue("Intelligence", out value);
            if (value < runeData.RequiredIntelligence)
            {
                return false;
            }
        }

        // Required Spirit
        if (runeData.RequiredSpirit != 0)
        {
            int value = 0;
            stats.TryGetValue("Spirit", out value);
            if (value < runeData.RequiredSpirit)
            {
                return false;
            }
        }

        return true;
    }

    private void updateWardrobe()
    {

    }

    /// <summary>
    /// Checks the first name, then shows the status panel and starts the server request. The checks
    /// stop at the first failure: fewer than 3 characters, more than 15, then anything but ASCII
    /// letters; "Ab" fails on length and "Ab Cd" on the pattern. The last name is not checked here.
    /// </summary>
    public void CreateCharacter()
    {
        if (this.charFirstName.text.Length < 3)
        {
            AttemptingPanel.SetActive(true);
            AttemptingCloseButton.SetActive(true);
            AttmeptingStausText.text = "First Name Is Not Long Enough";


            return;
        }

        if (this.charFirstName.text.Length > 15)
        {
            AttemptingPanel.SetActive(true);
            AttemptingCloseButton.SetActive(true);
            AttmeptingStausText.text = "First name is too long (maximum 15 characters).";
            return;
        }

        // Regex to allow only letters (A–Z, a–z), no spaces or special characters
        string namePattern = @"^[A-Za-z]+$";
        // The pattern is anchored at both ends and needs at least one letter, so a digit, space,
        // accent or punctuation mark anywhere fails it.
        if (!System.Text.RegularExpressions.Regex.IsMatch(this.charFirstName.text, namePattern))
        {
            AttemptingPanel.SetActive(true);
            AttemptingCloseButton.SetActive(true);
            AttmeptingStausText.text = "First name must only contain letters (A–Z, a–z), no spaces or special characters.";
            return;
        }

        AttemptingPanel.SetActive(true);
        // Hiding the close button keeps the panel up until waitForCreationCompletion reports a
        // result.
        AttemptingCloseButton.SetActive(false);
        AttmeptingStausText.text = "Attempting To Create Character...";
        StartCoroutine(waitForCreationCompletion());

    }

    /// <summary>
    /// Adds the new character to LobbyManager's list at level 1 and rebuilds the lobby buttons;
    /// CancelCreation then resets this form and returns to the lobby. Nothing happens when no
    /// object named "LobbyManager" exists.
    /// </summary>
    public void finishCreateCharacter()
    {

        GameObject lobMan = GameObject.Find("LobbyManager");

        if (lobMan != null)
        {
            CharacterHandler.CharacterData chosenCharacter = new CharacterHandler.CharacterData
            {
                Race = this.Race,
                Class = this.CharacterClass,
                FirstName = this.charFirstName.text,
                LastName = this.charLastName.text,
                Gender = this.Gender,
                level = 1
            };

            lobMan.GetComponent<LobbyManager>().characters.Add(chosenCharacter);
            lobMan.GetComponent<LobbyManager>().UpdateCharacters();
            lobMan.GetComponent<LobbyManager>().CancelCreation();
        }
    }

    /// <summary>
    /// Sends the creation request, then waits until the authenticator's characterCreated flag turns
    /// true and acts on its creationStatus.
    /// </summary>
    private IEnumerator waitForCreationCompletion()
    {
        GameObject netMan = GameObject.Find("NetworkManager");
        SteamAuthenticator steamAuth = netMan != null ? netMan.GetComponent<SteamAuthenticator>() : null;

        if (steamAuth != null)
        {
            // Both fields are reset before sending so a result left from an earlier request is not
            // read as this one's.
            steamAuth.characterCreated = false;
            steamAuth.creationStatus = "";

            string runesToSend = "";

            // Rune names are joined with a trailing '#': runes A and B give "A#B#", and no runes
            // give an empty string.
            foreach (string rune in runesApplied)
            {
                runesToSend += rune + "#";
            }

            try
            {
                SteamAuthenticator.CharacterCreateRequestMessage msg = new SteamAuthenticator.CharacterCreateRequestMessage
                {
                    Race = this.Race,
                    Gender = this.Gender,
                    Class = this.CharacterClass,
                    FirstName = this.charFirstName.text,
                    LastName = this.charLastName.text,
                    runes = runesToSend,
                    clientID = steamAuth.steamClientID,
                    strMod = StrengthMod,
                    dexMod = DexterityMod,
                    conMod = ConstitutionMod,
                    intMod = IntelligenceMod,
                    spiMod = SpiritMod,
                    availablePoints = AvailablePoints
                };

                // When the client is not connected nothing is sent, yet the loop below still waits
                // for the flag.
                if (Mirror.NetworkClient.active)
                {
                    Mirror.NetworkClient.Send(msg);
                }
            } catch (System.Exception)
            {
                // A failed send is only logged; the coroutine still goes on to wait below.
                Debug.Log("No Network Connection");
            }

            // Polls every half second with no timeout; the coroutine ends only when the flag is
            // set or Unity stops it with its GameObject.
            while (steamAuth.characterCreated == false)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // Only "invalid name" and "failed" bring the close button back; a status outside the
            // three cases leaves the panel as it is.
            switch (steamAuth.creationStatus)
            {
                case "success":
                    finishCreateCharacter();
                    break;
                case "invalid name":
                    AttemptingCloseButton.SetActive(true);
                    AttmeptingStausText.text = "Name Selection Invalid";
                    break;
                case "failed":
                    AttemptingCloseButton.SetActive(true);
                    AttmeptingStausText.text = "Creation Failed";
                    break;
            }
            yield break;

        }
        else
        {
            Debug.LogError("NO NETWORK MANAGER");
        }
    }

    /// <summary>
    /// The names are lowercase, unlike the stat keys; an unknown name changes nothing but still
    /// recalculates. With fewer than 1 point left the click is ignored.
    /// </summary>
    public void increaseStat(string name)
    {
        if (AvailablePoints < 1)
        {
            return;
        }

        switch (name)
        {
            case "strength":
                StrengthMod += 1;
                break;
            case "dexterity":
                DexterityMod += 1;
                break;
            case "constitution":
                ConstitutionMod += 1;
                break;
            case "intelligence":
                IntelligenceMod += 1;
                break;
            case "spirit":
                SpiritMod += 1;
                break;
        }

        calculateStats();
    }

    public void decreaseStat(string name)
    {
        // Each Mod stops at -5, so a further click leaves it there. There is no point check
        // because lowering a Mod gives a point back.
        switch (name)
        {
            case "strength":
                if (StrengthMod <= -5)
                {
                    break;
                }

                StrengthMod -= 1;
                break;
            case "dexterity":
                if (DexterityMod <= -5)
                {
                    break;
                }

                DexterityMod -= 1;
                break;
            case "constitution":
                if (ConstitutionMod <= -5)
                {
                    break;
                }

                ConstitutionMod -= 1;
                break;
            case "intelligence":
                if (IntelligenceMod <= -5)
                {
                    break;
                }

                IntelligenceMod -= 1;
                break;
            case "spirit":
                if (SpiritMod <= -5)
                {
                    break;
                }

                SpiritMod -= 1;
                break;
        }

        calculateStats();

    }

}
