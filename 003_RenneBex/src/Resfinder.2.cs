[ RenneBex.DoNotObfuscate() ]
internal class Resfinder
{
	public Resfinder()
	{
	}
}
