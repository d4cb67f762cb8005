using System.Collections.Generic;
using System.Linq;
using TaldaRio;

/// The seats of the waiting room: one WaitingUsersPlayerBoxWidget per seat, in order; in pairs games the owner's partner
/// sits two seats away from the owner
public class WaitingUsersPlayerWidget : Node
{
	private List<WaitingUsersPlayerBoxWidget> boxes = new List<WaitingUsersPlayerBoxWidget>();

	public void InitWidget(int maxPlayers, int defaultZ)
	{
		this.defaultZ = defaultZ;
		boxes = GetAllChildrenWidgetRecursive<WaitingUsersPlayerBoxWidget>(gameObject).Take(maxPlayers).ToList();
		foreach (var box in boxes)
		{
			box.Init(defaultZ);
		}
		UpdateSortingOrder();
	}

	/// Seats each player at the box of their position; the other boxes wait for a player
	public void UpdatePlayers(List<UserVariables> players)
	{
		for (var i = 0; i < boxes.Count; i++)
		{
			var player = players.FirstOrDefault(p => p.Z == i && p.PlayerId >= 0);
			if (player != null)
			{
				boxes[i].SetPlayerData(player);
			}
			else
			{
				boxes[i].SetEmptyUser();
			}
		}
	}

	public void UpdateHost(int ownerId)
	{
		foreach (var box in boxes)
		{
			box.SetHost(box.IsUser() && box.GetPlayerId() == ownerId);
		}
	}

	/// Marks the owner's partner, and lets the owner pick another one among the seated players
	public void UpdatePartner()
	{
		var owner = boxes.FindIndex(box => box.IsUser() && box.GetPlayerId() == gameClient.GetRoomOwner());
		for (var i = 0; i < boxes.Count; i++)
		{
			boxes[i].ShowSelect(owner >= 0 && i != owner && boxes[i].IsUser());
			boxes[i].SelectPartner(owner >= 0 && i == (owner + 2) % boxes.Count);
		}
	}

	public int GetNumPlayers()
	{
		return boxes.Count(box => box.IsUser());
	}
}
