/*
 * Lets the player drag a card sideways. A left-button press does a physics point query under the
 * mouse and grabs the parent of the first collider it hits. While a card is held, _Process moves
 * it to the mouse's X each frame, clamped to the viewport width, and keeps its Y. Releasing the
 * button drops the card.
 */
using Godot;

public partial class CardManager : Node2D
{
	private Vector2 screenSize;
	/// <summary>
	/// Null whenever no drag is in progress; _Input sets it on a hit and clears it on release.
	/// </summary>
	private Node2D cardIsDragged;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		// Read once here; later clamping always uses this stored width.
		screenSize = GetViewport().GetVisibleRect().Size;
	}

	// Called every frame. 'delta' is the elapsed time since the previous frame.
	public override void _Process(double delta)
	{
		if (cardIsDragged != null)
		{
			var mousePos = GetGlobalMousePosition();
			// For example, a mouse X of -30 clamps to 0, and a mouse X beyond the width clamps to
			// screenSize.X.
			var newPositionX = Mathf.Clamp(mousePos.X, 0, screenSize.X);
			var newPositionY = cardIsDragged.Position.Y;
			cardIsDragged.Position = new Vector2(newPositionX, newPositionY);
		}
	}

	public override void _Input(InputEvent @event)
	{
		if (@event is InputEventMouseButton eventMouseButton && eventMouseButton.ButtonIndex == MouseButton.Left)
		{
			// Mouse click event
			if (eventMouseButton.Pressed)
			{
				// raycast that returns whatever first hit with a mask
				var card = RaycastCheckForCard();
				if (card != null)
				{
					// The card node is the parent of the physics body that was hit.
					cardIsDragged = card;
					// debug
					GD.Print("Left Click - Drag Started");
				}
			}
			else
			{
				// Mouse release event
				GD.Print("Left Click Released - Drag Ended");
				cardIsDragged = null;
			}
		}
	}

	private Node2D RaycastCheckForCard()
	{
		var spaceState = GetViewport().World2D.DirectSpaceState;
		var parameters = new PhysicsPointQueryParameters2D
		{
			Position = GetViewport().GetMousePosition(),
			CollideWithAreas = true,
			CollisionMask = 1
		};

		var intersections = spaceState.IntersectPoint(parameters);
		// Only the first intersection is used, so overlapping cards yield just one.
		if (intersections.Count > 0 && intersections[0].TryGetValue("collider", out Variant colliderVariant))
		{
			if (colliderVariant.Obj is Node2D collider)
			{
				return collider.GetParent() as Node2D;
			}
		}
		return null;
	}
}
