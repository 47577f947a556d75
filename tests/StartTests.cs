// The start: the game boots to its main menu as Unity's player would.
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsToTheMainMenuWithNoSave()
    {
        using var play = new Play();
        string log = play.Output.ToString();
        Assert.Contains("[Scene] MainMenu", log);
        Assert.Contains("[Scene] PersistentObjects", log);
        Assert.Contains("[Screen] ContinueGameButton disabled", log);
        Assert.Contains("[Audio] MusicPlayer plays MainMenuMusic", log);

        Assert.Contains("[Screen] CreditsPanel opened", play.Do("MainMenu.CreditsButtonPressed"));
    }
}
