using System.IO;
using System.Linq;


namespace Player
{
	/// <summary>
	/// A test contestant: each run writes the first line of moves.txt to output.txt and keeps the
	/// other lines in moves.txt; with no line left it exits with code 3.
	/// </summary>
	public static class Program
	{
		static int Main()
		{
			string[] moves = File.ReadAllLines("moves.txt");
			if (moves.Length == 0)
				return 3;
			File.WriteAllText("output.txt", moves[0]);
			File.WriteAllLines("moves.txt", moves.Skip(1));
			return 0;
		}
	}
}
