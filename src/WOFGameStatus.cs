/*
 * Wraps a game-state data object and exposes its fields as typed properties. UpdateObject copies
 * the array, object and list fields into cached properties, while Hint, Topic, LastCharPanel and
 * LastValidCharPanel read the underlying data on each access. PlayerStatus and BestPlayer are
 * computed from PlayerStatusList, so they rely on UpdateObject having filled it. PlayerStatus also
 * pairs that list with the seat index held by the current WOFGameScene.
 */
using Sfs2X.Entities.Data;
using System.Collections.Generic;
using System.Text;

public class WOFGameStatus : SFSObjectWrapper<WOFGameStatus>
{
	public WOFGameStatus(object obj) : base(obj)
{
}
#region State

public byte[] ST { get; private set; }
public string Hint { get { return GetString("hint", string.Empty); } }
public string Topic { get { return GetString("topic", string.Empty); } }
public string[] BasicPanel { get; private set; }
public ISFSArray ComplexPanel { get; private set; }
public string[] UsedConsonantsPanel { get; private set; }
public string[] UsedVowelsPanel { get; private set; }
public string LastSolution { get; private set; }
public string LastCharPanel { get { return GetString("lastCharPanel", string.Empty); } }
public string LastValidCharPanel { get { return GetString("lastValidCharPanel", string.Empty); } }

public List<WOFPlayerStatus> PlayerStatusList { get; private set; }

public WOFPlayerStatus PlayerStatus
{
    get
    {
        var gameScene = TaldaRio.GameController.Instance.CurrentScene as WOFGameScene;
        // Returns null when the current scene is not a WOFGameScene or when PlayerPosition falls
        // outside the list, such as -1.
        if (gameScene && gameScene.PlayerPosition >= 0 && gameScene.PlayerPosition < PlayerStatusList.Count)
        {
            return PlayerStatusList[gameScene.PlayerPosition];
        }
        return null;
    }
}

public WOFPlayerStatus BestPlayer
{
    get
    {
        WOFPlayerStatus bestUser = null;
        for (var i = 0; i < PlayerStatusList.Count; i++)
        {
            var status = PlayerStatusList[i];
            // The strict comparison keeps the earlier player on a tie: points 5, 8, 8 give the
            // second entry, and an empty list gives null.
            if (bestUser == null || status.Points > bestUser.Points)
            {
                bestUser = status;
            }
        }
        return bestUser;
    }
}

public WOFPrize LastSpin { get; private set; }

public WOFCharResult LastCharResult { get; private set; }

public ISFSObject LastParameters { get; private set; }
#endregion

public override void UpdateObject()
{
    base.UpdateObject();

    ST = GetByteArray("st", new byte[0]);

    // Missing keys leave BasicPanel and ComplexPanel null, while the used-letter panels fall back
    // to empty arrays.
    BasicPanel = GetStringArray("basicPanel", null);
    ComplexPanel = GetCollection("complexPanel", null) as ISFSArray;
    UsedConsonantsPanel = GetStringArray("usedConsonantsPanel", new string[0]);
    UsedVowelsPanel = GetStringArray("usedVowelsPanel", new string[0]);
    // Joins the string pieces in order, so ["C","A","T"] becomes "CAT"; a missing or empty array
    // gives an empty string.
    string[] solutionArray = GetStringArray("lastSolution", new string[0]);
    if (solutionArray != null && solutionArray.Length > 0)
    {
        StringBuilder builder = new StringBuilder();
        foreach (string ch in solutionArray)
        {
            builder.Append(ch);
        }
        LastSolution = builder.ToString();
    }
    else
    {
        LastSolution = string.Empty;
    }
    PlayerStatusList = SFSObjectWrapper<WOFPlayerStatus>.CreateFromArray(GetCollection("playersStatus", new SFSArray()));
    LastSpin = SFSObjectWrapper<WOFPrize>.CreateOrNull(GetObject("lastSpin", null));
    LastCharResult = SFSObjectWrapper<WOFCharResult>.CreateOrNull(GetObject("lastCharResult", null));

    LastParameters = GetObject("lastParameters", null) as ISFSObject;
}
}
