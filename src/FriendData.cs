/// <summary>
/// A friend entry keyed by FriendToken; the other fields start as "none", empty, offline and zero.
/// </summary>
public class FriendData
{
    public string Nickname = "none";
    public string FriendToken;
    public string Motto = string.Empty;
    public bool IsOnline;
    public int Rank;
    public int Rating;

    public FriendData(string strToken)
    {
        FriendToken = strToken;
    }
}
