/// <summary>
/// Applies the chosen operator to an integer; unknown operators return the initial value unchanged,
/// and division truncates toward zero.
/// </summary>
public class EffectModifyOperatorHandler{
	public static int Handle(int initial, EffectModifyOperator op, int modifier){
		return op switch{
			EffectModifyOperator.ADD =>  initial + modifier ,
			EffectModifyOperator.SUBSTRACT => initial - modifier ,
			EffectModifyOperator.MULTIPLY => initial * modifier ,
			EffectModifyOperator.DIVIDE => initial / modifier ,
			_ => initial
		} ;
	}
}
