namespace RenneBex
{
	/// <summary>
	/// Base of a class that names itself as the type argument (class X : SelfReferencingBase&lt;X&gt;), so the
	/// base can speak of the derived type.
	/// </summary>
	internal abstract class SelfReferencingBase<T> where T : SelfReferencingBase<T>
	{
	}
}
