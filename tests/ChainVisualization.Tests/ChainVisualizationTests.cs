/*
 * Tests the game loop, the board rules, the input-file format and the drawing. Each game test
 * gives both players the test contestant Player.exe and writes the answers it should give, one per
 * turn, into a moves.txt in a folder named after the player. Program.playGame then plays the game
 * in a fresh temp directory. Board tests build a 5 by 5 board from first-player moves and check
 * applyMove's error messages, link removal and the text written by write. The form test renders
 * the board to a bitmap and checks pixel colours.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using Xunit;


namespace ChainVisualization.Tests
{
	public class GameTests
	{
		/// <summary>
		/// A fresh working directory under the temp path.
		/// </summary>
		private static string createWorkingDirectory()
		{
			// A random name keeps each test's input.txt, output.txt and player folders apart from
			// other runs.
			string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// A player running the test contestant Player.exe, which answers with one of the moves a turn.
		/// </summary>
		private static GameBoardPlayer createPlayer(string playerName, string workingDirectoryPath, string[] moves)
		{
			GameBoardPlayer player = new GameBoardPlayer(playerName, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Player.exe"), workingDirectoryPath);
			// The path must match the player's name, so "Player 1" reads from the "Player 1"
			// folder.
			File.WriteAllLines(Path.Combine(workingDirectoryPath, playerName, "moves.txt"), moves);
			return player;
		}

		[Fact]
		public void firstPlayerConnectsAndWins()
		{
			string workingDirectoryPath = createWorkingDirectory();
			// The turns run B 1, A 2, C 3, A 3, B 5, so the second player uses only two of its
			// moves. B 5 then links rows 1 and 5 through C 3.
			GameBoardPlayer firstPlayer = createPlayer("Player 1", workingDirectoryPath, new[] { "B 1 0 0", "C 3 0 1 B 1 C 3", "B 5 0 1 C 3 B 5" });
			GameBoardPlayer secondPlayer = createPlayer("Player 2", workingDirectoryPath, new[] { "A 2 0 0", "A 3 0 0" });
			List<GameBoardPoint> winningPath = new List<GameBoardPoint>();

			Assert.Equal("Player 1 wins.", Program.playGame(new GameBoard(5), firstPlayer, secondPlayer, workingDirectoryPath, winningPath));
			// The path runs from the last chip back to the first.
			Assert.Equal("B 5, C 3, B 1", string.Join(", ", winningPath));
			// The first line of input.txt is the board size and then the id of the player to move.
			Assert.StartsWith("5 1", File.ReadAllText(Path.Combine(workingDirectoryPath, "Player 1", "input.txt")));
			Assert.StartsWith("5 2", File.ReadAllText(Path.Combine(workingDirectoryPath, "Player 2", "input.txt")));
		}

		[Theory]
		[InlineData(3, new[] { "B 1 0 0", "B 2 0 0", "B 3 0 0" }, new[] { "A 2 0 0", "C 2 0 0" }, 30000, "Player 2 cannot move: draw.")]
		[InlineData(5, new[] { "A 2 0 0" }, new string[0], 30000, "Player 1 loses: Error: the first player is not allowed")]
		[InlineData(5, new[] { "B 1 0 0" }, new string[0], 30000, "Player 2 loses: Error: program of Player 2 returns non-zero exit code (3).")]
		[InlineData(5, new[] { "B 1 0 0" }, new string[0], 1, "Player 1 loses: Error: program of Player 1")]
		public void gameEndsWithoutWinner(int boardSize, string[] firstMoves, string[] secondMoves, int firstTimeLimitMilliseconds, string expected)
		{
			string workingDirectoryPath = createWorkingDirectory();
			GameBoardPlayer firstPlayer = createPlayer("Player 1", workingDirectoryPath, firstMoves);
			GameBoardPlayer secondPlayer = createPlayer("Player 2", workingDirectoryPath, secondMoves);
			// With only 1 ms allowed, the first player's run fails, so the test checks only the
			// start of the message.
			firstPlayer.timeLimit = TimeSpan.FromMilliseconds(firstTimeLimitMilliseconds);
			List<GameBoardPoint> winningPath = new List<GameBoardPoint>();

			// The cases cover four ends: a draw on a 3 by 3 board after five moves, an illegal
			// first move, Player.exe exiting with 3 once its list is empty, and a time-out.
			Assert.StartsWith(expected, Program.playGame(new GameBoard(boardSize), firstPlayer, secondPlayer, workingDirectoryPath, winningPath));
			// Only a win fills the path, so every other ending leaves it empty.
			Assert.Empty(winningPath);
		}
	}

	public class GameBoardTests
	{
		/// <summary>
		/// A 5 by 5 board after the given moves of the first player.
		/// </summary>
		private static GameBoard createBoard(params string[] firstPlayerMoves)
		{
			GameBoard board = new GameBoard(5);
			foreach (string move in firstPlayerMoves)
				board.applyMove(move, 1);
			return board;
		}

		/// <summary>
		/// A move reads as the position, then a removal count with its pairs, then an addition
		/// count with its pairs. A pair is matched in either order, so C 3 B 1 names the link B 1 C
		/// 3.
		/// </summary>
		[Theory]
		[InlineData(new[] { "B 2 0 0" }, 2, "B 2 0 0", "position B 2 is already occupied")]
		[InlineData(new string[0], 1, "E 2 0 0", "the first player is not allowed")]
		[InlineData(new string[0], 2, "B 5 0 0", "the second player is not allowed")]
		[InlineData(new string[0], 1, "b 2 0 0", "is not formatted correctly")]
		[InlineData(new[] { "B 1 0 0" }, 1, "B 2 0 1 B 1 B 2", "badly formatted connection to add with id 1: B 1 B 2")]
		[InlineData(new string[0], 1, "C 3 0 1 C 3 B 1", "tries to add a connection between chips, he/she doesn't possess")]
		[InlineData(new[] { "B 1 0 0" }, 1, "C 3 1 B 1 C 3 0", "tries to remove the connection B 1 C 3, but it doesn't exist")]
		[InlineData(new[] { "B 1 0 0", "C 3 0 1 B 1 C 3" }, 1, "C 4 0 1 C 3 B 1", "tries to add a connection C 3 B 1, but it already exists")]
		[InlineData(new[] { "B 1 0 0", "C 3 0 1 B 1 C 3", "C 1 0 0" }, 1, "B 3 0 1 C 1 B 3", "C 1 B 3 intersects other existing connection - B 1 C 3")]
		public void applyMoveRefusesIllegalMove(string[] firstPlayerMoves, int playerID, string move, string expected)
		{
			GameBoard board = createBoard(firstPlayerMoves);

			Exception e = Assert.Throws<Exception>(() => board.applyMove(move, playerID));
			Assert.Contains(expected, e.Message);
		}

		[Fact]
		public void applyMoveRemovesLink()
		{
			GameBoard board = createBoard("B 1 0 0", "C 3 0 1 B 1 C 3");

			// This places B 2, removes one link given as C 3 B 1 and adds none.
			board.applyMove("B 2 1 C 3 B 1 0", 1);
			Assert.Equal(0, board.connectionsCount);
			// connections is indexed by row and then column, so B 1 is [0, 1] and C 3 is [2, 2].
			Assert.Empty(board.connections[0, 1]);
			Assert.Empty(board.connections[2, 2]);
		}

		[Fact]
		public void writeListsEachLinkOnceAfterItsCount()
		{
			GameBoard board = createBoard("B 1 0 0", "C 3 0 1 B 1 C 3");
			string path = Path.GetTempFileName();

			board.write(path, 2);
			// In each grid row, -1 marks a corner, 1 marks a first-player chip (B 1 and C 3) and 0
			// marks an empty cell. After the grid come the link count and then each link once.
			Assert.Equal(new[] { "5 2", "-1 1 0 0 -1", "0 0 0 0 0", "0 0 1 0 0", "0 0 0 0 0", "-1 0 0 0 -1", "1", "C 3 B 1" }, File.ReadAllLines(path));
		}
	}

	public class VisualizationFormTests
	{
		[Fact]
		public void winningLinkIsGreenAndOtherLinkGray()
		{
			GameBoard board = new GameBoard(5);
			// B 1, C 3 and B 5 join the top row to the bottom row, while D 2 to C 4 is a link off
			// that path.
			foreach (string move in new[] { "D 2 0 0", "C 4 0 1 D 2 C 4", "B 1 0 0", "C 3 0 1 B 1 C 3", "B 5 0 1 C 3 B 5" })
				board.applyMove(move, 1);
			VisualizationForm form = new VisualizationForm(5);
			form.sendBoard(board, board.getWinningPath(1), TimeSpan.Zero, TimeSpan.Zero);
			Bitmap bitmap = new Bitmap(form.Width, form.Height);

			form.DrawToBitmap(bitmap, new Rectangle(0, 0, form.Width, form.Height));
			// B 1 to C 3 runs from (75, 50) to (100, 100) and D 2 to C 4 from (125, 75) to (100, 125).
			Assert.Equal(Color.FromArgb(0, 128, 0).ToArgb(), bitmap.GetPixel(87, 75).ToArgb());
			Assert.Equal(Color.Gray.ToArgb(), bitmap.GetPixel(112, 100).ToArgb());
		}
	}
}
