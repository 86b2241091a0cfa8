/*
 * A button that asks the TurnManager to advance the turn when pressed, and exposes the instance
 * that was readied last so other code can enable or disable it.
 */
using Godot;

public partial class TurnPassButton : Button
{
	[Export] private TurnManager turnManager;

	public static TurnPassButton Instance { get; private set; }

	public override void _Ready()
	{
		Instance = this;

		// Falls back to a child node named TurnManager.
		if (turnManager == null)
			turnManager = GetNodeOrNull<Node>("./TurnManager") as TurnManager;

		Pressed += NextState;
	}

	public void NextState()
	{
		if (turnManager == null)
		{
			GD.PrintErr("[TurnPassButton] Could not find TurnManager.");
			return;
		}

		GD.Print("[TurnPassButton] Player pressing advance phase button.");
		turnManager.NextState(); // ✅ Only request, do not force phase transition
	}

	public void SetInteractable(bool active)
	{
		Disabled = !active;
	}
}
