using Godot;

public partial class scenesCardResolver : Node
{
}
