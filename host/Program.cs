/// <summary>
/// dotnet run --project host -- [--scene NAME] [--frames N] [--input FILE] [--screen]
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		var options = GameHost.parse(args);
		GameHost.prepare();
		GameHost.run(options);
		return 0;
	}
}
