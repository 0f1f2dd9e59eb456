// The console host standing in for Unity's scenes, prefabs and input: the program's entry. It
// starts the game (PreMain, then Home), prints the view, then runs one typed line at a time from
// standard input and prints the view after each.
using System;

public static class Program
{
	public static void Main()
	{
		GameHost host = new GameHost();
		host.Start();
		Console.WriteLine(host.View());
		string line;
		while((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			Console.WriteLine(host.Do(line));
		}
	}
}
