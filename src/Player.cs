/*
 * One player at the table, made from GameManager's PlayerScene for every peer. Shows its name,
 * icon and health. The server runs the card effects, so Damage sends the new health and state on
 * to the other peers through GameManager.SyncPlayerData, and a player at 0 health or below is made
 * Dead through GameManager.SetPlayerState. Heal is an RPC that the server sends to every peer.
 */
using Godot;

public partial class Player : Node2D
{
	[Export] public Label PlayerNameLabel;
	[Export] public Label HealthLabel;
	[Export] public Sprite2D PlayerIcon;

	public PlayerState PlayerStateResource;
	private int _health;

	public string PlayerName
	{
		get => PlayerNameLabel.Text;
		set => PlayerNameLabel.Text = value;
	}

	public int Health
	{
		get => _health;
		set
		{
			_health = value;
			HealthLabel.Text = $"{value}";
		}
	}

	public PlayerState.State CurrentPlayerState
	{
		get => PlayerStateResource.CurrentState;
		set => PlayerStateResource.CurrentState = value;
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void Heal(int amount)
	{
		Health += amount;
	}

	public void Damage(int amount)
	{
		Health -= amount;
		long peerId = GetMultiplayerAuthority();
		if (Health <= 0)
			GameManager.Instance.SetPlayerState(peerId, PlayerState.State.Dead);

		GameManager.Instance.Rpc(nameof(GameManager.SyncPlayerData), peerId, PlayerName, (int)CurrentPlayerState, Health);
	}
}
