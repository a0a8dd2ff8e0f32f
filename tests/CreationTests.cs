/*
 * Drives the character-creation screen through Commands text lines ("click", "type", "hover",
 * "leave", "show") and then checks the CharacterCreation component's fields and the texts on
 * screen. Most tests open the screen from a fresh lobby with OpenCreation. The last test connects
 * first with ConnectWith so that Create gets a server answer. The expected numbers build on each
 * other: the race rows give each race's bases, caps and points, the class rows give the shifts
 * from a Human Fighter, and the rune tests rest on those sums.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CreationTests : HostTest
{
    /// <summary>
    /// Looked up again on each read, so every use sees whichever object currently bears that exact
    /// name.
    /// </summary>
    static CharacterCreation Creation
    {
        get { return Find<CharacterCreation>("Charcter platform"); }
    }

    static void OpenCreation()
    {
        StartLobby();
        Run("click NewCharacter", "show");
    }

    /// <summary>
    /// Puts the five stats in a fixed order so the theory rows compare them by position; a
    /// dictionary without one of these keys throws.
    /// </summary>
    static int[] Stats(Dictionary<string, int> values)
    {
        return new[] { "Strength", "Dexterity", "Constitution", "Intelligence", "Spirit" }.Select(stat => values[stat]).ToArray();
    }

    static Color RuneColour(string rune)
    {
        return Find<Image>(rune).color;
    }

    /// <summary>
    /// Dwarf starts with 15 points. The three plus clicks cost one each (15 to 12), and Strong Back
    /// costs 5 (12 to 7).
    /// </summary>
    [Fact]
    public void DwarfWithThreeStrengthAndAFivePointRuneHasSevenLeft()
    {
        OpenCreation();
        Run("click Dwarf", "click +strength", "click +strength", "click +strength", "click Strong Back");

        Assert.Equal(new[] { "Strong Back" }, Creation.runesApplied);
        Assert.Equal(7, Creation.AvailablePoints);
        Assert.Equal("Avaiable: 7", Text("AvailableDisplay"));
    }

    /// <summary>
    /// The defaults are Human Fighter. For the Dwarf Healer, Strength is the Dwarf base 50 minus
    /// the Healer's 10, giving 40, under the Dwarf cap of 110. Spirit is 35 plus 10, giving 45. Run
    /// returns what the command printed, which is how the refused Rogue click shows.
    /// </summary>
    [Fact]
    public void RaceGenderAndClassSwapTheModelButtonsStatsAndInfo()
    {
        OpenCreation();
        Assert.Equal("Strength: 45 / 100", Text("StrengthDisplay"));
        Assert.Equal("Avaiable: 30", Text("AvailableDisplay"));

        Run("click Dwarf", "click Female", "type FirstName Ann", "type LastName Smith", "click Healer");
        Assert.Equal(new[] { "DwarfFemale" }, Creation.races.Where(model => model.activeSelf).Select(model => model.name));
        Assert.Contains("Rogue is not interactable", Run("click Rogue"));
        Assert.Equal("Healer", Creation.CharacterClass);
        Assert.Equal("Strength: 40 / 110", Text("StrengthDisplay"));
        Assert.Equal("Spirit: 45 / 100", Text("SpiritDisplay"));
        Assert.Equal("Avaiable: 15", Text("AvailableDisplay"));
        Assert.Equal("Ann Smith the Female Dwarf Healer", Text("InfoText"));
    }

    /// <summary>
    /// Every row first selects HalfGiant, which allows only Fighter, so the row checks the buttons
    /// turning back on. The class stays Fighter, the one class every race allows.
    /// </summary>
    [Theory]
    [InlineData("Human", true, true, true, true)]
    [InlineData("Dwarf", true, false, true, false)]
    [InlineData("HalfGiant", true, false, false, false)]
    [InlineData("Vampire", true, true, false, true)]
    [InlineData("Irekei", true, true, true, true)]
    [InlineData("Shade", true, true, false, true)]
    [InlineData("Elf", true, true, true, true)]
    public void ClassButtonsFollowTheRace(string race, bool fighter, bool rogue, bool healer, bool mage)
    {
        OpenCreation();
        Run("click HalfGiant", "click " + race);

        Assert.Equal(new[] { fighter, rogue, healer, mage }, new[] { "Fighter", "Rogue", "Healer", "Mage" }.Select(name => Find<Button>(name).interactable));
        Assert.Equal("Fighter", Creation.CharacterClass);
    }

    /// <summary>
    /// Each minimum is five under its base, so for a Dwarf Strength can fall from 50 to 45.
    /// </summary>
    [Theory]
    [InlineData("Human", 30, new[] { 45, 40, 45, 35, 35 }, new[] { 100, 100, 100, 100, 100 })]
    [InlineData("Dwarf", 15, new[] { 50, 35, 65, 25, 35 }, new[] { 110, 80, 140, 70, 100 })]
    [InlineData("HalfGiant", 20, new[] { 65, 40, 65, 25, 25 }, new[] { 150, 65, 140, 85, 60 })]
    [InlineData("Vampire", 5, new[] { 50, 50, 50, 45, 25 }, new[] { 120, 120, 120, 120, 65 })]
    [InlineData("Irekei", 15, new[] { 45, 55, 45, 40, 25 }, new[] { 85, 130, 90, 110, 85 })]
    [InlineData("Shade", 20, new[] { 45, 50, 45, 40, 25 }, new[] { 90, 115, 95, 110, 90 })]
    [InlineData("Elf", 15, new[] { 40, 60, 40, 45, 35 }, new[] { 70, 140, 70, 120, 100 })]
    public void RaceSetsBasesCapsAndCostForAFighter(string race, int points, int[] stats, int[] caps)
    {
        OpenCreation();
        Run("click " + race);

        Assert.Equal(points, Creation.AvailablePoints);
        Assert.Equal(stats, Stats(Creation.stats));
        Assert.Equal(caps, Stats(Creation.statsMax));
        Assert.Equal(stats.Select(stat => stat - 5), new[] { "Strength", "Dexterity", "Constitution", "Intelligence", "Spirit" }.Select(stat => Creation.statsMin[stat]));
    }

    /// <summary>
    /// Compared with the Human Fighter's 45, 40, 45, 35, 35, a Rogue moves by -5, +5, -10, +10, 0.
    /// A Healer moves by -10, -5, 0, +5, +10 and a Mage by -10, 0, -10, +10, +10. Each class leaves
    /// one attribute unchanged.
    /// </summary>
    [Theory]
    [InlineData("Rogue", new[] { 40, 45, 35, 45, 35 })]
    [InlineData("Healer", new[] { 35, 35, 45, 40, 45 })]
    [InlineData("Mage", new[] { 35, 40, 35, 45, 45 })]
    public void ClassShiftsFourAttributesAndLeavesCapsAndPoints(string characterClass, int[] stats)
    {
        OpenCreation();
        Run("click " + characterClass);

        Assert.Equal(stats, Stats(Creation.stats));
        Assert.Equal(new[] { 100, 100, 100, 100, 100 }, Stats(Creation.statsMax));
        Assert.Equal(30, Creation.AvailablePoints);
    }

    /// <summary>
    /// A Vampire has 5 points, so only five of the six plus clicks take effect, which puts Strength
    /// at 50 plus 5. Each of the first five minus clicks on Dexterity refunds a point, and the last
    /// two do nothing at -5.
    /// </summary>
    [Fact]
    public void PlusNeedsAPointLeftAndMinusStopsAtMinusFive()
    {
        OpenCreation();
        Run("click Vampire");
        Run(Enumerable.Repeat("click +strength", 6).ToArray());
        Assert.Equal((5, 0), (Creation.StrengthMod, Creation.AvailablePoints));
        Assert.Equal("Strength: 55 / 120", Text("StrengthDisplay"));

        Run(Enumerable.Repeat("click -dexterity", 7).ToArray());
        Assert.Equal((-5, 5), (Creation.DexterityMod, Creation.AvailablePoints));
        Assert.Equal(45, Creation.stats["Dexterity"]);
    }

    /// <summary>
    /// A Human Fighter has 35 Intelligence, below Keen Mind's 45, so that rune shows red and its
    /// button is disabled. Strong Back costs 5 and raises both Strength and its cap by 5. A second
    /// click removes it and refunds the points. A Dwarf Mage still has only 25 plus 10
    /// Intelligence, so Keen Mind stays red. Old Blood costs 20 against the Dwarf's 15 points, so
    /// it is refused.
    /// </summary>
    [Fact]
    public void RuneButtonsShowDescribeApplyAndColourByTheRules()
    {
        OpenCreation();
        Run("show");
        Assert.Equal(new[] { "Strong Back", "Mountain Kin", "Keen Mind", "Old Blood" }, Find<Transform>("RuneArea").GetComponentsInChildren<CreationTraitButton>().Select(button => button.name));
        Assert.Equal("10", Find<Transform>("Mountain Kin").GetChild(1).GetComponent<Text>().text);
        Assert.Equal((Color.white, Color.red, Color.red), (RuneColour("Strong Back"), RuneColour("Mountain Kin"), RuneColour("Keen Mind")));
        Assert.False(Find<Button>("Keen Mind").interactable);

        Run("hover Keen Mind");
        Assert.Equal(1f, Find<Image>("TraitDescriptionPanel").color.a);
        Assert.Equal(TraitManager.Runes["Keen Mind"].ToFullString(), Text("Text"));
        Assert.Contains("Requires Intelligence: 45", Text("Text"));
        Run("leave Keen Mind");
        Assert.Equal(("", 0f), (Text("Text"), Find<Image>("TraitDescriptionPanel").color.a));

        Run("click Strong Back");
        Assert.Equal((Color.green, 25, 50), (RuneColour("Strong Back"), Creation.AvailablePoints, Creation.stats["Strength"]));
        Assert.Equal(105, Creation.statsMax["Strength"]);
        Run("click Strong Back");
        Assert.Equal((Color.white, 30, 45), (RuneColour("Strong Back"), Creation.AvailablePoints, Creation.stats["Strength"]));

        Run("click Mage", "click Dwarf");
        Assert.Equal((Color.white, Color.red), (RuneColour("Mountain Kin"), RuneColour("Keen Mind")));
        Run("click Old Blood");
        Assert.Empty(Creation.runesApplied);
        Assert.Equal("You Cannot Afford This Rune", Text("StatusText"));
        Assert.NotNull(GameObject.Find("Close"));
    }

    /// <summary>
    /// A Dwarf Healer has 40, 30, 65, 30, 45. The passing requirements equal these exactly, and
    /// raising any one of them by 1 fails, so each stat must be at least the required value.
    /// </summary>
    [Fact]
    public void AllowedNeedsEveryCheckToPass()
    {
        OpenCreation();
        Run("click Dwarf", "click Healer");

        Assert.True(Creation.allowed(new TraitManager.Rune()));
        Assert.False(Creation.allowed(new TraitManager.Rune { ProhibitedRaces = { "Dwarf" } }));
        Assert.False(Creation.allowed(new TraitManager.Rune { ProhibitedClasses = { "Healer" } }));
        Assert.False(Creation.allowed(new TraitManager.Rune { RequiredRaces = { "Elf" } }));
        Assert.False(Creation.allowed(new TraitManager.Rune { RequiredClasses = { "Mage" } }));
        Assert.True(Creation.allowed(new TraitManager.Rune { ProhibitedRaces = { "Elf" }, RequiredRaces = { "Dwarf" }, RequiredClasses = { "Healer" } }));
        Assert.True(Creation.allowed(new TraitManager.Rune { RequiredStrength = 40, RequiredDexterity = 30, RequiredConstitution = 65, RequiredIntelligence = 30, RequiredSpirit = 45 }));
        Assert.False(Creation.allowed(new TraitManager.Rune { RequiredStrength = 41 }));
        Assert.False(Creation.allowed(new TraitManager.Rune { RequiredDexterity = 31 }));
        Assert.False(Creation.allowed(new TraitManager.Rune { RequiredConstitution = 66 }));
        Assert.False(Creation.allowed(new TraitManager.Rune { RequiredIntelligence = 31 }));
        Assert.False(Creation.allowed(new TraitManager.Rune { RequiredSpirit = 46 }));
    }

    /// <summary>
    /// Old Blood costs 20 and adds 5 Spirit (35 to 40). A Mage does not allow it, so it is dropped
    /// and its points come back. Keen Mind fits a Rogue's 45 Intelligence but not a Fighter's 35,
    /// so switching back to Fighter drops Keen Mind as well.
    /// </summary>
    [Fact]
    public void AppliedRuneIsDroppedAndRefundedWhenTheClassNoLongerAllowsIt()
    {
        OpenCreation();
        Run("click Old Blood");
        Assert.Equal((10, 40), (Creation.AvailablePoints, Creation.stats["Spirit"]));

        Run("click Mage");
        Assert.Empty(Creation.runesApplied);
        Assert.Equal((30, 45), (Creation.AvailablePoints, Creation.stats["Spirit"]));

        Run("click Rogue", "click Keen Mind", "click Fighter");
        Assert.Empty(Creation.runesApplied);
        Assert.Equal((30, 35), (Creation.AvailablePoints, Creation.stats["Intelligence"]));
    }

    /// <summary>
    /// The rows cover two letters, sixteen letters, a digit and a space. In each case the status
    /// panel gets a Close button, and clicking it removes the panel.
    /// </summary>
    [Theory]
    [InlineData("Te", "First Name Is Not Long Enough")]
    [InlineData("Abcdefghijklmnop", "First name is too long (maximum 15 characters).")]
    [InlineData("Test1", "First name must only contain letters (A–Z, a–z), no spaces or special characters.")]
    [InlineData("Te st", "First name must only contain letters (A–Z, a–z), no spaces or special characters.")]
    public void FirstNameMustBeThreeToFifteenLetters(string firstName, string message)
    {
        OpenCreation();
        Run("type FirstName " + firstName, "click Create");

        Assert.Equal(message, Text("StatusText"));
        Assert.NotNull(GameObject.Find("Close"));
        Run("click Close");
        Assert.Null(GameObject.Find("AttemptingPanel"));
    }

    /// <summary>
    /// The forty frames give the request time to reach the server and its answer time to come back.
    /// The saved line holds race, gender and class, an empty promotion, both names and level 1,
    /// with no stats or runes. Reusing the first name makes the server answer "invalid name". A
    /// Strength modifier of 31 costs more points than any race's total in the rows above, so the
    /// points go negative and the server answers "failed".
    /// </summary>
    [Fact]
    public void CreateSendsTheRequestAndShowsTheServersAnswer()
    {
        ConnectWith();
        Run("click NewCharacter", "click Elf", "click Rogue", "click Strong Back", "type FirstName Testchar", "type LastName Smith", "click Create");
        Assert.Equal("Attempting To Create Character...", Text("StatusText"));
        Assert.Null(GameObject.Find("Close"));
        Frames(40);

        Assert.Equal(new[] { "Elf#Male#Rogue##Testchar#Smith#1" }, File.ReadAllLines(Path.Combine(ServerData, SteamId + ".txt")));
        Assert.Null(GameObject.Find("CreationStuff"));
        Assert.Equal("Testchar Smith", Text("Name"));
        Assert.Equal("Elf : Rogue", Text("RaceClass"));

        Run("click NewCharacter", "type FirstName Testchar", "click Create");
        Frames(40);
        Assert.Equal("Name Selection Invalid", Text("StatusText"));
        Assert.NotNull(GameObject.Find("Close"));

        Creation.StrengthMod = 31;
        Creation.calculateStats();
        Run("type FirstName Other", "click Create");
        Frames(40);
        Assert.Equal("Creation Failed", Text("StatusText"));
        Assert.NotNull(GameObject.Find("Close"));
    }
}
