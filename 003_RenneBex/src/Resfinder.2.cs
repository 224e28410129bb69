/// <summary>
/// Empty internal classes; only Resfinder carries the marker attribute.
/// </summary>
[ RenneBex.DoNotObfuscate() ]
internal class Resfinder
{
	public Resfinder()
	{
	}
}

internal class ModuleRoot
{
}
