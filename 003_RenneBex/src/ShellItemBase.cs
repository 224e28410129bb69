namespace RenneBex
{
	/// <summary>
	/// Self-referencing base of a shell item class (class X : ShellItemBase&lt;X&gt;).
	/// </summary>
	internal abstract class ShellItemBase<T> where T : ShellItemBase<T>
	{
	}
}
