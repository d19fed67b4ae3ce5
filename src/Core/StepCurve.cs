namespace Core
{
	/// <summary>
	/// 区画アニメ: holds the previous key's value until the next key (LinearEasing's step).
	/// </summary>
	public class StepCurve : LinearEasing
	{
	}
}
