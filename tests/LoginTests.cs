using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void FirstLoginWithAClassReachesTheMainMenu()
    {
        using (Play p = new Play())
        {
            Assert.Contains("UILoginMenu", p.Show());
            p.Login("OnPriestClick");
            string strScreen = p.Show();
            Assert.Contains("SelectedClassText=PRIEST", strScreen);
            Assert.Contains("GoldText=100", strScreen);
            Assert.Contains("NicknameText=" + p.Game.Nickname, strScreen);
            Assert.Equal(2, p.Record().Class);
        }
    }
}
