using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;


namespace ChainVisualization
{
	public static class Program
	{
		/// <summary>
		/// Arguments: BOARD_SIZE FIRST_PROGRAM SECOND_PROGRAM WORKING_DIRECTORY. Plays one game,
		/// prints the result line and shows the final position.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length < 4)
			{
				Console.WriteLine("Usage: ChainVisualization.exe BOARD_SIZE FIRST_PROGRAM SECOND_PROGRAM WORKING_DIRECTORY");
				return;
			}

			int boardSize;
			GameBoard board;
			GameBoardPlayer firstPlayer, secondPlayer;
			try
			{
				boardSize = Int32.Parse(args[0]);
				board = new GameBoard(boardSize);
				firstPlayer = new GameBoardPlayer("Player 1", args[1], args[3]);
				secondPlayer = new GameBoardPlayer("Player 2", args[2], args[3]);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return;
			}

			// OnPaint reads the path without a null check, so it stays empty when nobody connected.
			List<GameBoardPoint> winningPath = new List<GameBoardPoint>();
			string result = playGame(board, firstPlayer, secondPlayer, args[3], winningPath);
			Console.WriteLine(result);

			VisualizationForm form = new VisualizationForm(boardSize);
			form.Text = result;
			form.sendBoard(board, winningPath, firstPlayer.timeLimit, secondPlayer.timeLimit);
			Application.Run(form);
		}

		/// <summary>
		/// Alternates the turns, the first player first, until a player connects, cannot move or
		/// fails, and returns the result line. The winner's path is added to winningPath.
		/// </summary>
		public static string playGame(GameBoard board, GameBoardPlayer firstPlayer, GameBoardPlayer secondPlayer,
			string workingDirectoryPath, List<GameBoardPoint> winningPath)
		{
			string inputPath = Path.Combine(workingDirectoryPath, "input.txt");
			string outputPath = Path.Combine(workingDirectoryPath, "output.txt");
			for (int playerID = 1; ; playerID = 3 - playerID)
			{
				GameBoardPlayer player = (playerID == 1) ? firstPlayer : secondPlayer;
				if (!board.canPlay(playerID))
					return "Player " + playerID + " cannot move: draw.";

				try
				{
					// Restoring first moves the last turn's input.txt back, so that write replaces it.
					player.restoreTemporaryFiles();
					board.write(inputPath, playerID);
					string error = player.runProcess();
					if (error != "")
						return "Player " + playerID + " loses: " + error;
					board.applyMove(File.ReadAllText(outputPath), playerID);
					// Deleted so that a later turn never reads a stale move.
					File.Delete(outputPath);
					player.saveTemporaryFiles();
				}
				catch (Exception e)
				{
					return "Player " + playerID + " loses: " + e.Message;
				}

				if (board.hasFinished(playerID))
				{
					winningPath.AddRange(board.getWinningPath(playerID));
					return "Player " + playerID + " wins.";
				}
			}
		}
	}
}
