using Xunit;

public class CreationTests : HostTest
{
    CharacterCreation Creation
    {
        get { return Find<CharacterCreation>("Charcter platform"); }
    }

    [Fact]
    public void DwarfWithThreeStrengthAndAFivePointRuneHasSevenLeft()
    {
        StartLobby();
        Run("click NewCharacter", "click Dwarf", "click +strength", "click +strength", "click +strength", "click Strong Back");

        Assert.Equal(new[] { "Strong Back" }, Creation.runesApplied);
        Assert.Equal(7, Creation.AvailablePoints);
        Assert.Equal("Avaiable: 7", Text("AvailableDisplay"));
    }
}
