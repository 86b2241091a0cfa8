/*
 * Shows one boss card in a zone and can later move a copy of it into a card sequence row. ShowCard
 * replaces any current boss card node with a new prefab instance and keeps it in _bossCardUi.
 * InsertCardIntoSequence places a fresh instance built from that held card at the given index,
 * tells the player card manager, and then frees the held card. The Rpc methods let any peer
 * trigger either step. _Ready must run first, since it resolves the zone and sequence box nodes.
 */
using Godot;
using System.Collections.Generic;

public partial class BossCardManager : Node
{
	[Export]
	public PackedScene CardUiPrefab;
	[Export]
	public NodePath BossCardZonePath;
	[Export]
	public NodePath SequenceBoxPath;
	[Export]
	private PlayerCardManager _playerCardManager;

	private Control _bossCardZone;
	private CardHandler _bossCardUi;
	private HBoxContainer _sequenceBox;

	public override void _Ready()
	{
		_bossCardZone = GetNode<Control>(BossCardZonePath);
		_sequenceBox = GetNode<HBoxContainer>(SequenceBoxPath);
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void RpcShowCard(Godot.Collections.Dictionary cardDict)
	{
		var card = CardData.FromDictionary(cardDict);
		ShowCard(card);
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void RpcInsertCardIntoSequence(int index)
	{
		InsertCardIntoSequence(index);
	}


	// 배치형 카드(보스 카드) 스폰
	public void InsertCardIntoSequence(int insertIndex)
	{
		// Does nothing unless a boss card is held, so a second call in a row inserts nothing.
		if (_bossCardUi == null || _sequenceBox == null || CardUiPrefab == null) return;

		var cardNode = CardUiPrefab.Instantiate() as CardHandler;
		cardNode.InitializeCard(_bossCardUi.CardData);
		cardNode.Name = "BossSeq_" + _bossCardUi.CardData.CardName;
		_sequenceBox.AddChild(cardNode);
		// AddChild appends at the end, so MoveChild shifts the card to insertIndex; with three
		// cards already there, index 1 makes it the second card.
		_sequenceBox.MoveChild(cardNode, insertIndex);
		if (_playerCardManager != null)
		{
			_playerCardManager.SetBossCardInCardSequence(_bossCardUi.CardData, insertIndex);
		}
		// The held card is freed and cleared, so the same card cannot be inserted twice.
		_bossCardUi.QueueFree();
		_bossCardUi = null;
	}

	// 보전형 카드(보스 카드) 스폰
	public void ShowCard(CardData card)
	{
		// Only one boss card is shown at a time.
		if (_bossCardUi != null && _bossCardUi.IsInsideTree()) _bossCardUi.QueueFree();

		var cardNode = CardUiPrefab.Instantiate() as CardHandler;
		cardNode.InitializeCard(card);
		cardNode.Name = "Boss_" + card.CardName;

		_bossCardZone.AddChild(cardNode);
		_bossCardUi = cardNode; // 보유 카드 설정
	}
}
