/*
 * Checks that Play, with no saved level, loads Level1 and that a Player-tagged object exists
 * there.
 */
using Xunit;

public class SmokeTest : GameTest
{
    [Fact]
    public void PlayLoadsTheFirstLevel()
    {
        Load(Scenes.Menu);
        Click("Play");
        Run(Frame);
        Assert.Equal("Level1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.NotNull(Player);
    }
}
