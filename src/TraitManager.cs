using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Rune table for character creation: loads Resources/Runes.json and builds one rune button per
/// rune under the button area.
/// </summary>
public class TraitManager : MonoBehaviour
{
    /// <summary>
    /// Keyed by rune name; the buttons and the builder identify a rune by that key.
    /// </summary>
    public static Dictionary<string, Rune> Runes = new Dictionary<string, Rune>();

    public GameObject RuneButtonTemplate;
    public Transform RuneButtonArea;

    [Serializable]
    public class Rune
    {
        public string Name;
        public string Description;
        public int CreationCost;
        /// <summary>
        /// Attribute and cap grants, keyed Strength, MaxStrength and so on for the five attributes.
        /// </summary>
        public Dictionary<string, int> Granted = new Dictionary<string, int>();
        // An empty list means no limit.
        public List<string> ProhibitedRaces = new List<string>();
        public List<string> ProhibitedClasses = new List<string>();
        public List<string> RequiredRaces = new List<string>();
        public List<string> RequiredClasses = new List<string>();
        // 0 means no requirement.
        public int RequiredStrength, RequiredDexterity, RequiredConstitution, RequiredIntelligence, RequiredSpirit;

        /// <summary>
        /// The text of the hover panel: name, description, cost, requirements and grants.
        /// </summary>
        public string ToFullString()
        {
            List<string> lines = new List<string> { Name, Description, "Cost: " + CreationCost };
            Dictionary<string, int> requiredStats = new Dictionary<string, int>
            {
                { "Strength", RequiredStrength },
                { "Dexterity", RequiredDexterity },
                { "Constitution", RequiredConstitution },
                { "Intelligence", RequiredIntelligence },
                { "Spirit", RequiredSpirit }
            };
            lines.AddRange(RequiredRaces.Select(race => "Requires Race: " + race));
            lines.AddRange(RequiredClasses.Select(characterClass => "Requires Class: " + characterClass));
            lines.AddRange(ProhibitedRaces.Select(race => "Not For Race: " + race));
            lines.AddRange(ProhibitedClasses.Select(characterClass => "Not For Class: " + characterClass));
            lines.AddRange(requiredStats.Where(stat => stat.Value != 0).Select(stat => "Requires " + stat.Key + ": " + stat.Value));
            lines.AddRange(Granted.Select(grant => "Grants " + grant.Key + ": +" + grant.Value));
            return string.Join("\n", lines);
        }
    }

    void Start()
    {
        TextAsset runeFile = Resources.Load<TextAsset>("Runes");
        if (runeFile == null)
        {
            Debug.LogError("Rune table not found in Resources/Runes.json");
            return;
        }
        Runes = JsonConvert.DeserializeObject<List<Rune>>(runeFile.text).ToDictionary(rune => rune.Name);

        foreach (KeyValuePair<string, Rune> rune in Runes)
        {
            GameObject newButton = Instantiate(RuneButtonTemplate);
            // CreationTraitButton keys on the object name.
            newButton.name = rune.Key;
            newButton.transform.parent = RuneButtonArea;
            CreationTraitButton traitButton = newButton.GetComponent<CreationTraitButton>();
            traitButton.runeData = rune.Value;
            traitButton.updateData();
        }
    }
}
