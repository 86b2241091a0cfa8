/*
 * Abstract resource base for card effects. Subclasses apply to an EffectContext, adjust values by
 * operator and type, clean up and reset.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

[GlobalClass]
public abstract partial class CardEffect : Resource
{
		public abstract void Apply(EffectContext context);
		public abstract void Modify(EffectModifyOperator effectModifyOperator,EffectModifyType type,int value);
		public abstract void Destroy(EffectContext context);
		public abstract void ResetToDefault();
}
