/*
 * Base player box that stores a player's UserVariables, seat positions and a countdown flag.
 * StartCountdown and StopCountdown toggle the flag, and while it is set OnUpdate calls the
 * UpdateTime hook every frame; UpdateTime and ClearGameState are empty hooks for subclasses.
 */
using TaldaRio;

public class WidgetPlayerBox : WidgetContainer
{
	public UserVariables UserVars {
		get;
		private set;
	}
	
	public GameScene gameScene;
	public int PlayerPosition = 0;
	public int TablePosition = 0;
	
	private bool timerActive;
	public bool PairsGame;
	public int OrderInLayer;
	
	public virtual void Init(GameScene currentGameScene)
	{
		gameScene = currentGameScene;
		timerActive = false;
		// Placeholder until UpdateUserVariables supplies real data, so UserVars is not null after
		// Init.
		UserVars = new UserVariables(0);
	}
	
	protected override void OnUpdate ()
	{
		base.OnUpdate ();
		if(timerActive)
		{
			UpdateTime();
		}
	}
	
	protected virtual void UpdateTime()
	{}
	
	protected int GetRemainingTurnTime()
	{
        // Truncates milliseconds to whole seconds: 4500 ms gives 4; -1 means no scene is set.
        return gameScene != null ? (int)System.TimeSpan.FromMilliseconds(gameScene.turnTimeProgressLeft).TotalSeconds : -1;
	}

	public virtual void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1)
	{
		UserVars = userVariables;
		PairsGame = pairs;
		OrderInLayer = order;
	}
	
	public virtual void SetBoxTablePosition()
	{
		// Looks up a marker named from TablePosition, e.g. 2 gives "PlayerBox2Vp"; the box stays
		// where it is if none exists.
		UnityEngine.Transform boxVP = this.GetTransform("PlayerBox" + TablePosition + "Vp");
		if(boxVP != null)
			transform.position = boxVP.position;
	}
	
	public virtual void StartCountdown(bool showLabel = true)
	{
		timerActive = true;
	}

	public virtual void StopCountdown(bool init = false)
	{
		timerActive = false;
	}
	
	public override string ToString()
	{
		return string.Format("PlayerPosition: {0}, TablePosition: {1}, TimerActive: {2}, UserVars:\n\t {3}", PlayerPosition, TablePosition, timerActive, UserVars);          
	}
	
	public virtual void ClearGameState()
	{}
}
