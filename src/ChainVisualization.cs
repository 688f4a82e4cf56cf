/*
 * Runs and shows a two-player game on a square grid of points where chips are joined by
 * knight-move links. GameBoard holds each point's owner and symmetric link lists, and applyMove
 * checks and applies one player's text move: a chip, then links to remove, then links to add.
 * hasFinished and getWinningPath search the links for a chain from the first row or column to the
 * last one. GameBoardPlayer moves a contestant's files into a shared working directory, runs the
 * program there under a shrinking CPU-time budget, and moves the files back out. VisualizationForm
 * paints whatever board sendBoard last handed it, so sendBoard must run before the form paints.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace ChainVisualization
{
	/// <summary>
	/// Window that draws the grid, the labels, four edge bars, the chips, the links and the winning
	/// chain, all from state stored by sendBoard.
	/// </summary>
	public class VisualizationForm : Form
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Remaining time budgets of the two players; OnPaint prints them in milliseconds in the
		/// header line.
		/// </summary>
		private TimeSpan firstPlayerTimeLimit;
		private TimeSpan secondPlayerTimeLimit;

		private GameBoard board;
		/// <summary>
		/// Points of the winning chain in order; OnPaint paints the link between each neighbouring
		/// pair in green.
		/// </summary>
		private List<GameBoardPoint> winningPath;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Grid point k sits at 50 + 25k pixels, so the window allows 25 pixels per point plus a
		/// 100 pixel margin; a board of size 10 gives a 350 by 350 client area.
		/// </summary>
		private void InitializeComponent(int boardSize)
		{
			this.SuspendLayout();

			this.ClientSize = new System.Drawing.Size(boardSize * 25 + 100, boardSize * 25 + 100);
			this.Name = "VisualizationForm";

			this.ResumeLayout(false);

		}

		public VisualizationForm(int boardSize)
		{
			InitializeComponent(boardSize);
		}

		/// <summary>
		/// Only stores references and does not invalidate the form, so the picture changes on the
		/// next paint.
		/// </summary>
		public void sendBoard(GameBoard board, List<GameBoardPoint> winningPath,
			TimeSpan timeLimitFirstPlayer, TimeSpan timeLimitSecondPlayer)
		{
			this.board = board;
			this.winningPath = winningPath;
			this.firstPlayerTimeLimit = timeLimitFirstPlayer;
			this.secondPlayerTimeLimit = timeLimitSecondPlayer;
		}

		protected override void OnPaint(PaintEventArgs paintEventArgs)
		{
			Graphics graphics = paintEventArgs.Graphics;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			graphics.DrawString("First player has " + firstPlayerTimeLimit.TotalMilliseconds + " ms more; second -- "
				+ secondPlayerTimeLimit.TotalMilliseconds + " ms more.",
				new Font("Ariel", 9), new SolidBrush(Color.Black), new PointF(5, 5));

			// Filled 4 pixel wide vertical bar midway between columns 0 and 1 (x from 60.5 to
			// 64.5); for size 10 it runs from y 66 down to 275 - 19 = 256.
			PointF[] firstLeft = new PointF[]
			{
				new PointF(60 + 0.5f, 66),
				new PointF(60 + 4.5f, 66),
				new PointF(60 + 4.5f, (board.boardSize - 1) * 25 + 50 - 12.5f - 1.5f - 5),
				new PointF(60 + 0.5f, (board.boardSize - 1) * 25 + 50 - 12.5f - 1.5f - 5),
			};

			// Matching vertical bar centred midway between the last two columns; for size 10 the
			// centre is 275 - 12.5 = 262.5.
			PointF[] firstRight = new PointF[]
			{
				new PointF((board.boardSize - 1) * 25 + 50 - 12.5f - 2, 66),
				new PointF((board.boardSize - 1) * 25 + 50 - 12.5f + 2, 66),
				new PointF((board.boardSize - 1) * 25 + 50 - 12.5f + 2, (board.boardSize - 1) * 25 + 50 - 12.5f - 1.5f - 5),
				new PointF((board.boardSize - 1) * 25 + 50 - 12.5f - 2, (board.boardSize - 1) * 25 + 50 - 12.5f - 1.5f - 5),
			};

			// Outlined horizontal bar midway between rows 0 and 1, spanning the same range as the
			// vertical bars.
			PointF[] secondLeft = new PointF[]
			{
				new PointF(66, 60 + 0.5f),
				new PointF(66, 60 + 4.5f),
				new PointF((board.boardSize - 1) * 25 + 50 - 12.5f - 1.5f - 5, 60 + 4.5f),
				new PointF((board.boardSize - 1) * 25 + 50 - 12.5f - 1.5f - 5, 60 + 0.5f),
			};

			PointF[] secondRight = new PointF[]
			{
				new PointF(66, (board.boardSize - 1) * 25 + 50 - 12.5f - 2),
				new PointF(66, (board.boardSize - 1) * 25 + 50 - 12.5f + 2),
				new PointF((board.boardSize - 1) * 25 + 50 - 12.5f - 1.5f - 5, (board.boardSize - 1) * 25 + 50 - 12.5f + 2),
				new PointF((board.boardSize - 1) * 25 + 50 - 12.5f - 1.5f - 5, (board.boardSize - 1) * 25 + 50 - 12.5f - 2),
			};

			graphics.FillPolygon(new SolidBrush(Color.Black), firstLeft);
			graphics.FillPolygon(new SolidBrush(Color.Black), firstRight);
			graphics.DrawPolygon(new Pen(Color.Black), secondLeft);
			graphics.DrawPolygon(new Pen(Color.Black), secondRight);

			// Each chain link is stored in both orders, because the lookup below builds the
			// connection in one fixed order and GameBoardConnection.Equals depends on order. A
			// chain of fewer than two points adds nothing here.
			List<GameBoardConnection> pathConnections = new List<GameBoardConnection>();
			for (int i = 1; i < winningPath.Count; i++)
			{
				pathConnections.Add(new GameBoardConnection(winningPath[i - 1], winningPath[i]));
				pathConnections.Add(new GameBoardConnection(winningPath[i], winningPath[i - 1]));
			}

			// Draw the lines of numbers and letters.
			for (int row = -1; row < board.boardSize + 1; row++)
			{
				// Indices -1 and boardSize form the label border, and in these branches the row
				// index sets the x position. Numbers 1..n go down the left and right sides (number
				// k+1 beside row k), and letters go across the top and bottom (A for column 0),
				// matching GameBoardPoint.ToString.
				for (int col = -1; col < board.boardSize + 1; col++)
				{
					if (row < 0)
					{
						// Corner cells of the border, where both indices lie outside the grid, get
						// no label.
						if (col < 0 || col >= board.boardSize)
							continue;
						graphics.DrawString((col + 1).ToString(), new Font("Ariel", 10), new SolidBrush(Color.Black), new PointF(row * 25 + 50, col * 25 + 50 - 8));
						continue;
					}
					if (row >= board.boardSize)
					{
						if (col < 0 || col >= board.boardSize)
							continue;
						graphics.DrawString((col + 1).ToString(), new Font("Ariel", 10), new SolidBrush(Color.Black), new PointF(row * 25 + 50, col * 25 + 50 - 8));
						continue;
					}
					if (col < 0)
					{
						graphics.DrawString(((char)(row + 65)).ToString(), new Font("Ariel", 10), new SolidBrush(Color.Black), new PointF(row * 25 + 50 - 6, col * 25 + 50));
						continue;
					}
					if (col >= board.boardSize)
					{
						graphics.DrawString(((char)(row + 65)).ToString(), new Font("Ariel", 10), new SolidBrush(Color.Black), new PointF(row * 25 + 50 - 6, col * 25 + 50));
						continue;
					}

					// Every link sits in both endpoints' lists, so each segment is drawn twice.
					// Both passes pick the same colour, because links only join chips of one
					// owner: green on the chain, gray for first-player chips, black otherwise.
					foreach (GameBoardPoint toPoint in board.connections[row, col])
					{
						if (pathConnections.Contains(new GameBoardConnection(toPoint, new GameBoardPoint(row, col))))
							graphics.DrawLine(new Pen(new SolidBrush(Color.Green), 2), col * 25 + 50, row * 25 + 50, toPoint.col * 25 + 50, toPoint.row * 25 + 50);
						else if (board.boardState[row, col] == GameBoardState.FirstPlayer)
							graphics.DrawLine(new Pen(new SolidBrush(Color.Gray), 2), col * 25 + 50, row * 25 + 50, toPoint.col * 25 + 50, toPoint.row * 25 + 50);
						else
							graphics.DrawLine(new Pen(new SolidBrush(Color.Black), 2), col * 25 + 50, row * 25 + 50, toPoint.col * 25 + 50, toPoint.row * 25 + 50);
					}
				}
			}

			// Draw points.
			for (int row = 0; row < board.boardSize; row++)
			{
				// Chips are drawn after the links so they sit on top of the line ends.
				for (int col = 0; col < board.boardSize; col++)
				{
					// Forbidden corners match no case, so nothing is drawn there.
					switch (board.boardState[row, col])
					{
						case GameBoardState.Empty:
							// Empty points are a 3 pixel dot whose top-left corner is the grid
							// point, not centred on it.
							graphics.FillEllipse(new SolidBrush(Color.Black), new Rectangle(col * 25 + 50, row * 25 + 50, 3, 3));
							break;
						case GameBoardState.FirstPlayer:
							graphics.FillEllipse(new SolidBrush(Color.White), new Rectangle(col * 25 + 50 - 5, row * 25 + 50 - 5, 9, 9));
							graphics.DrawEllipse(new Pen(Color.Black), new Rectangle(col * 25 + 50 - 5, row * 25 + 50 - 5, 9, 9));
							break;
						case GameBoardState.SecondPlayer:
							graphics.FillEllipse(new SolidBrush(Color.Black), new Rectangle(col * 25 + 50 - 5, row * 25 + 50 - 5, 9, 9));
							graphics.DrawEllipse(new Pen(Color.Black), new Rectangle(col * 25 + 50 - 5, row * 25 + 50 - 5, 9, 9));
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// A grid position: row is the zero-based index of the number, col the zero-based index of the
	/// letter.
	/// </summary>
	public class GameBoardPoint
	{
		public int row, col;

		public GameBoardPoint(int row, int col)
		{
			this.row = row;
			this.col = col;
		}

		/// <summary>
		/// Parses the "letter number" text form; "B" and "17" give col 1 and row 16. If either part
		/// fails to parse, including a letter token longer than one character, the point becomes
		/// (-1, -1), which acceptsPoint rejects.
		/// </summary>
		public GameBoardPoint(string letter, string number)
		{
			int row;
			char col;
			if (!Int32.TryParse(number, out row) || !Char.TryParse(letter, out col))
			{
				this.row = -1;
				this.col = -1;
				return;
			}
			this.row = row - 1;
			this.col = col - 65;
		}

		/// <summary>
		/// Inverse of the text constructor: col 1, row 16 gives "B 17".
		/// </summary>
		public override string ToString()
		{
			return ((char)(col + 65)).ToString() + " " + (row + 1);
		}

		/// <summary>
		/// Compares coordinates only; List.Remove and List.Contains on link lists rely on this.
		/// </summary>
		public override bool Equals(object obj)
		{
			GameBoardPoint other = (GameBoardPoint)obj;
			return (other.row == this.row && other.col == this.col);
		}
	}

	/// <summary>
	/// An ordered pair of points. Equals treats (P, Q) and (Q, P) as different, so callers that
	/// need either order must check both.
	/// </summary>
	public class GameBoardConnection
	{
		public GameBoardPoint first;
		public GameBoardPoint second;

		public GameBoardConnection(GameBoardPoint first, GameBoardPoint second)
		{
			this.first = first;
			this.second = second;
		}

		public override string ToString()
		{
			return first.ToString() + " " + second.ToString();
		}

		/// <summary>
		/// Twice the signed area of triangle ABC, with row as x and col as y; its sign tells which
		/// side of line AB point C lies on. A(0,0), B(1,2), C(2,1) gives 0 + 1 + 2*(-2) = -3.
		/// </summary>
		private int crossProduct(GameBoardPoint A, GameBoardPoint B, GameBoardPoint C)
		{
			return A.row * (B.col - C.col) + B.row * (C.col - A.col) + C.row * (A.col - B.col);
		}

		/// <summary>
		/// True only for a proper crossing, where each segment's endpoints lie strictly on opposite
		/// sides of the other's line. A shared endpoint, an endpoint touching the other segment, or
		/// collinear segments make a product zero or positive, so they count as no crossing.
		/// </summary>
		public bool intersects(GameBoardConnection other)
		{
			GameBoardPoint A = first;
			GameBoardPoint B = second;
			GameBoardPoint C = other.first;
			GameBoardPoint D = other.second;

			if (crossProduct(A, B, D) * crossProduct(A, B, C) >= 0)
				return false;
			if (crossProduct(C, D, A) * crossProduct(C, D, B) >= 0)
				return false;

			return true;
		}

		public override bool Equals(object obj)
		{
			GameBoardConnection other = (GameBoardConnection)obj;
			return (other.first.Equals(this.first) && other.second.Equals(this.second));
		}
	}

	/// <summary>
	/// Written to the state file as these integers. FirstPlayer and SecondPlayer equal the player
	/// IDs 1 and 2, which lets hasFinished and getWinningPath compare the cast state to playerID.
	/// </summary>
	public enum GameBoardState
	{
		Forbidden = -1,
		Empty = 0,
		FirstPlayer = 1,
		SecondPlayer = 2,
	}

	public class GameBoard
	{
		public int boardSize;
		/// <summary>
		/// Net number of links; applyMove adds the added count and subtracts the removed count, and
		/// write prints it before the link lines.
		/// </summary>
		public int connectionsCount;
		public GameBoardState[,] boardState;
		/// <summary>
		/// Adjacency lists kept symmetric: a link P-Q puts Q in P's list and P in Q's list.
		/// </summary>
		public List<GameBoardPoint>[,] connections;

		/// <summary>
		/// Only the four corner points start Forbidden; every other point starts Empty with no
		/// links.
		/// </summary>
		public GameBoard(int boardSize)
		{
			this.boardSize = boardSize;
			connectionsCount = 0;
			boardState = new GameBoardState[boardSize, boardSize];
			connections = new List<GameBoardPoint>[boardSize, boardSize];
			for (int row = 0; row < boardSize; row++)
			{
				for (int col = 0; col < boardSize; col++)
				{
					connections[row, col] = new List<GameBoardPoint>();
					if (row == 0 || row == boardSize - 1)
						if (col == 0 || col == boardSize - 1)
						{
							boardState[row, col] = GameBoardState.Forbidden;
							continue;
						}
					boardState[row, col] = GameBoardState.Empty;
				}
			}
		}

		/// <summary>
		/// Writes a header line "size playerID", then one line of state integers per row, then
		/// connectionsCount, then each link once as "B 17 D 18". A link is written only from the
		/// endpoint whose linear index row*size+col is not smaller, so the two stored copies yield
		/// one line.
		/// </summary>
		public void write(string path, int playerID)
		{
			StreamWriter sw = new StreamWriter(path);
			sw.WriteLine(boardSize + " " + playerID);
			for (int row = 0; row < boardSize; row++)
			{
				for (int col = 0; col < boardSize; col++)
				{
					if (col > 0)
						sw.Write(" ");
					sw.Write((int)boardState[row, col]);
				}
				sw.WriteLine();
			}
			sw.WriteLine(connectionsCount);
			for (int row = 0; row < boardSize; row++)
			{
				for (int col = 0; col < boardSize; col++)
					foreach (GameBoardPoint toPoint in connections[row, col])
						if (row * boardSize + col >= toPoint.row * boardSize + toPoint.col)
							sw.WriteLine(new GameBoardConnection(new GameBoardPoint(row, col), toPoint));
			}
			sw.Close();
		}

		/// <summary>
		/// Checks bounds only, not ownership or emptiness.
		/// </summary>
		public bool acceptsPoint(GameBoardPoint point)
		{
			if (point.row < 0 || point.row >= boardSize || point.col < 0 || point.col >= boardSize)
				return false;
			return true;
		}

		/// <summary>
		/// The product of the absolute deltas is 2 only for steps of (1,2) or (2,1), i.e. knight
		/// moves. From B 17 (row 16, col 1) to D 18 (row 17, col 3) gives 1*2 = 2.
		/// </summary>
		public bool acceptsConnection(GameBoardConnection connection)
		{
			return (Math.Abs(connection.first.row - connection.second.row) * Math.Abs(connection.first.col - connection.second.col) == 2);
		}

		/// <summary>
		/// Breadth-first search seeded with all of the player's chips in row 0 or column 0. Given
		/// applyMove's placement rules, the first player's seeds lie in row 0 and only row n-1 can
		/// end the search, while the second player goes from column 0 to column n-1. Links only
		/// join chips of one owner, so the search never leaves the player's chips.
		/// </summary>
		public bool hasFinished(int playerID)
		{
			Queue<GameBoardPoint> q = new Queue<GameBoardPoint>();
			bool[,] used = new bool[boardSize, boardSize];

			for (int row = 0; row < boardSize; row++)
			{
				for (int col = 0; col < boardSize; col++)
				{
					if (row == 0 || col == 0)
					{
						if ((int)(boardState[row, col]) == playerID)
						{
							used[row, col] = true;
							q.Enqueue(new GameBoardPoint(row, col));
						}
					}
				}
			}

			while (q.Count > 0)
			{
				GameBoardPoint from = q.Dequeue();
				if (from.row == boardSize - 1 || from.col == boardSize - 1)
					return true;
				foreach (GameBoardPoint to in connections[from.row, from.col])
				{
					if (!used[to.row, to.col])
					{
						used[to.row, to.col] = true;
						q.Enqueue(to);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// True if some Empty point is open to this player. Border rows are open only to player 1,
		/// border columns only to player 2, and the interior to both; the corners are Forbidden,
		/// not Empty, so they never count.
		/// </summary>
		public bool canPlay(int playerID)
		{
			for (int row = 0; row < boardSize; row++)
				for (int col = 0; col < boardSize; col++)
					if (boardState[row, col] == GameBoardState.Empty)
					{
						if (row == 0 || row == boardSize - 1)
						{
							if (playerID == 1)
								return true;
							continue;
						}
						if (col == 0 || col == boardSize - 1)
						{
							if (playerID == 2)
								return true;
							continue;
						}
						return true;
					}
			return false;
		}

		/// <summary>
		/// Expects whitespace-separated tokens: a position, a removal count with that many "letter
		/// number letter number" quads, then an addition count with its quads. "C 5 0 1 C 5 D 7"
		/// places at row 4, col 2, removes nothing and adds the link C 5 to D 7. Any rule break
		/// throws an Exception with a message.
		/// </summary>
		public void applyMove(string text, int playerID)
		{
			if (playerID != 1 && playerID != 2)
				throw new Exception("Authors error: playerID must be 1 or 2.");

			string[] tokens = text.Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length == 0)
				throw new Exception("Error: the output file of " + playerID + " is empty.");
			if (tokens.Length < 2)
				throw new Exception("Error: the output file of " + playerID + " doesn't contain the position, where he/she puts his/her chip in the correct format (e.g. B 17).");
			int pointer = 0;
			// C# evaluates arguments left to right, so the letter comes from tokens[0] and the
			// number from tokens[1].
			GameBoardPoint pos = new GameBoardPoint(tokens[pointer++], tokens[pointer++]);
			if (!acceptsPoint(pos))
				throw new Exception("Error: the chosen position to play is not formatted correctly (a correct one: B 17).");
			if (boardState[pos.row, pos.col] != GameBoardState.Empty)
				throw new Exception("Error: position " + pos + " is already occupied.");
			if (playerID == 1)
			{
				if (pos.col == 0 || pos.col == boardSize - 1)
					throw new Exception("Error: the first player is not allowed to put any chips in the first or in the last column of the grid.");
			}
			else if (playerID == 2)
			{
				if (pos.row == 0 || pos.row == boardSize - 1)
					throw new Exception("Error: the second player is not allowed to put any chips in the first or in the last row of the grid.");
			}
			// The chip is placed before links are processed, so the same move may link the new
			// chip.
			if (playerID == 1) boardState[pos.row, pos.col] = GameBoardState.FirstPlayer;
			else boardState[pos.row, pos.col] = GameBoardState.SecondPlayer;

			int connectionsToRemove;
			if (pointer + 1 <= tokens.Length)
			{
				if (!Int32.TryParse(tokens[pointer++], out connectionsToRemove) || connectionsToRemove < 0)
					throw new Exception("Error: the output of player " + playerID + " contains an unacceptable number of connections to be removed: " + tokens[pointer - 1] + ".");
			}
			else
				throw new Exception("Error: the output of player " + playerID + " doesn't contain the integer, which represents how many connections will be erased from the grid.");
			for (int i = 0; i < connectionsToRemove; i++)
			{
				if (pointer + 4 <= tokens.Length)
				{
					GameBoardPoint from = new GameBoardPoint(tokens[pointer++], tokens[pointer++]);
					GameBoardPoint to = new GameBoardPoint(tokens[pointer++], tokens[pointer++]);
					GameBoardConnection c = new GameBoardConnection(from, to);

					if (!acceptsPoint(from) || !acceptsPoint(to) || !acceptsConnection(c))
						throw new Exception("Error: the output of player " + playerID + " contains badly formatted connection to remove with id " + (i + 1) + ": "
							+ tokens[pointer - 4] + " " + tokens[pointer - 3] + " " + tokens[pointer - 2] + " " + tokens[pointer - 1] + ".");
					// Both endpoints must hold the mover's own chips; two Empty points have equal
					// states but still fail the owner test.
					if (boardState[from.row, from.col] != boardState[to.row, to.col] ||
						(playerID == 1 && boardState[from.row, from.col] != GameBoardState.FirstPlayer) ||
						(playerID == 2 && boardState[from.row, from.col] != GameBoardState.SecondPlayer))
						throw new Exception("Error: player " + playerID + " tries to remove a connection between chips, he/she doesn't possess.");

					// Removal must succeed in both lists to keep the adjacency symmetric; Remove
					// matches by coordinates through Equals.
					if (!connections[from.row, from.col].Remove(to))
						throw new Exception("Error: player " + playerID + " tries to remove the connection " + new GameBoardConnection(from, to) + ", but it doesn't exist.");
					if (!connections[to.row, to.col].Remove(from))
						throw new Exception("Error: player " + playerID + " tries to remove the connection " + new GameBoardConnection(from, to) + ", but it doesn't exist.");
				}
				else
					throw new Exception("Error: the output of player " + playerID + " doesn't contain " + connectionsToRemove + " connections to remove, but claims so.");
			}

			int connectionsToAdd;
			if (pointer + 1 <= tokens.Length)
			{
				if (!Int32.TryParse(tokens[pointer++], out connectionsToAdd) || connectionsToAdd < 0)
					throw new Exception("Error: the output of player " + playerID + " contains an unacceptable number of connections to be added: " + tokens[pointer - 1] + ".");
			}
			else
				throw new Exception("Error: the output of player " + playerID + " doesn't contain the integer, which represents how many connections will be added to the grid.");
			for (int i = 0; i < connectionsToAdd; i++)
			{
				if (pointer + 4 <= tokens.Length)
				{
					GameBoardPoint from = new GameBoardPoint(tokens[pointer++], tokens[pointer++]);
					GameBoardPoint to = new GameBoardPoint(tokens[pointer++], tokens[pointer++]);
					GameBoardConnection c = new GameBoardConnection(from, to);

					if (!acceptsPoint(from) || !acceptsPoint(to) || !acceptsConnection(c))
						throw new Exception("Error: the output of player " + playerID + " contains badly formatted connection to add with id " + (i + 1) + ": "
							+ tokens[pointer - 4] + " " + tokens[pointer - 3] + " " + tokens[pointer - 2] + " " + tokens[pointer - 1] + ".");
					if (boardState[from.row, from.col] != boardState[to.row, to.col] ||
						(playerID == 1 && boardState[from.row, from.col] != GameBoardState.FirstPlayer) ||
						(playerID == 2 && boardState[from.row, from.col] != GameBoardState.SecondPlayer))
						throw new Exception("Error: player " + playerID + " tries to add a connection between chips, he/she doesn't possess.");

					// Checking one direction is enough because the lists are kept symmetric.
					if (connections[from.row, from.col].Contains(to))
						throw new Exception("Error: player " + playerID + " tries to add a connection " + new GameBoardConnection(from, to) + ", but it already exists.");

					// The link is stored before the crossing scan; the scan skips links that touch
					// the new one, so it does not find itself.
					connections[from.row, from.col].Add(to);
					connections[to.row, to.col].Add(from);

					// Check if it crosses any other connection.
					GameBoardConnection newConnection = new GameBoardConnection(from, to);
					// Any knight link that crosses the new one has both endpoints within
					// 2*sqrt(5), about 4.47, of from, so each coordinate differs by at most 4 and
					// the 11 by 11 window finds it.
					for (int rowShift = -5; rowShift <= 5; rowShift++)
					{
						for (int colShift = -5; colShift <= 5; colShift++)
						{
							int row = from.row + rowShift;
							int col = from.col + colShift;
							if (row < 0 || row >= boardSize || col < 0 || col >= boardSize)
								continue;
							// Links starting at the new link's own endpoints share an endpoint
							// with it and cannot properly cross it.
							if (row == from.row && col == from.col)
								continue;
							if (row == to.row && col == to.col)
								continue;
							foreach (GameBoardPoint toPoint in connections[row, col])
							{
								// Links ending at either endpoint of the new link are skipped for
								// the same reason.
								if (toPoint.row == newConnection.first.row && toPoint.col == newConnection.first.col)
									continue;
								if (toPoint.row == newConnection.second.row && toPoint.col == newConnection.second.col)
									continue;
								if (newConnection.intersects(new GameBoardConnection(new GameBoardPoint(row, col), toPoint)))
									throw new Exception("Error: " + newConnection + " intersects other existing connection - " + new GameBoardConnection(new GameBoardPoint(row, col), toPoint) + ".");
							}
						}
					}
				}
				else
					throw new Exception("Error: the output of player " + playerID + " doesn't contain " + connectionsToAdd + " connections to add, but claims so.");
			}

			connectionsCount += connectionsToAdd;
			connectionsCount -= connectionsToRemove;
		}

		/// <summary>
		/// Breadth-first search from each of the player's chips in row 0 or column 0 in turn,
		/// recording each point's parent. It returns the first chain that reaches the last row or
		/// column, listed from that end point back to the first point found in row 0 or column 0.
		/// It throws if no chain exists, so call it only after hasFinished returned true.
		/// </summary>
		public List<GameBoardPoint> getWinningPath(int playerID)
		{
			for (int row = 0; row < boardSize; row++)
			{
				for (int col = 0; col < boardSize; col++)
				{
					if (row == 0 || col == 0)
					{
						if ((int)(boardState[row, col]) == playerID)
						{
							Queue<GameBoardPoint> q = new Queue<GameBoardPoint>();
							bool[,] used = new bool[boardSize, boardSize];
							GameBoardPoint[,] from = new GameBoardPoint[boardSize, boardSize];

							used[row, col] = true;
							// Sentinel parent for the seed; the walk back stops at the seed or
							// earlier because the seed lies in row 0 or column 0.
							from[row, col] = new GameBoardPoint(-1, -1);
							q.Enqueue(new GameBoardPoint(row, col));

							while (q.Count > 0)
							{
								GameBoardPoint current = q.Dequeue();
								if (current.row == boardSize - 1 || current.col == boardSize - 1)
								{
									List<GameBoardPoint> path = new List<GameBoardPoint>();

									path.Add(current);
									while (path[path.Count - 1].row > 0 && path[path.Count - 1].col > 0)
									{
										path.Add(from[path[path.Count - 1].row, path[path.Count - 1].col]);
									}

									return path;
								}
								foreach (GameBoardPoint to in connections[current.row, current.col])
								{
									if (!used[to.row, to.col])
									{
										used[to.row, to.col] = true;
										from[to.row, to.col] = current;
										q.Enqueue(to);
									}
								}
							}
						}
					}
				}
			}
			throw new Exception("Authors error: the game should have already ended?");
		}
	}

	/// <summary>
	/// Keeps one contestant's files in a folder named after the player inside the working
	/// directory. restoreTemporaryFiles moves them into the working directory before runProcess,
	/// and saveTemporaryFiles moves them back afterwards.
	/// </summary>
	public class GameBoardPlayer
	{
		private string playerName;
		private string executableFileName;
		private string executableFilePath;
		private string workingDirectoryPath;
		private string temporaryDirectoryForRestorationPath;
		public TimeSpan timeLimit;

		/// <summary>
		/// Empties the player's folder and copies the program into it. executableFilePath points to
		/// the working directory, where restoreTemporaryFiles later moves the copy. The budget
		/// starts at 30 seconds.
		/// </summary>
		public GameBoardPlayer(string playerName, string executableFilePath, string workingDirectoryPath)
		{
			this.playerName = playerName;
			if (!File.Exists(executableFilePath))
				throw new Exception("The solution of " + playerName + " cannot be found.");

			this.workingDirectoryPath = workingDirectoryPath;

			temporaryDirectoryForRestorationPath = Path.Combine(workingDirectoryPath, playerName);
			if (!Directory.Exists(temporaryDirectoryForRestorationPath))
				Directory.CreateDirectory(temporaryDirectoryForRestorationPath);

			DirectoryInfo temporaryDirectoryForRestorationFiles = new DirectoryInfo(temporaryDirectoryForRestorationPath);

			FileInfo[] files = temporaryDirectoryForRestorationFiles.GetFiles();
			foreach (FileInfo f in files)
				f.Delete();

			executableFileName = Path.GetFileName(executableFilePath);

			this.executableFilePath = Path.Combine(workingDirectoryPath, executableFileName);

			File.Copy(executableFilePath, Path.Combine(temporaryDirectoryForRestorationPath, executableFileName), true);

			this.timeLimit = new TimeSpan(0, 0, 30);
		}

		/// <summary>
		/// Moves every file in the working directory into the player's folder. The 100-file limit
		/// is checked before anything moves, but the 1 GiB (2^30 bytes) limit only after all files
		/// have moved.
		/// </summary>
		public void saveTemporaryFiles()
		{
			DirectoryInfo directory = new DirectoryInfo(workingDirectoryPath);
			FileInfo[] files = directory.GetFiles();
			if (files.Length > 100)
				throw new Exception(playerName + " used more than 100 files in the temporary directory.");
			long totalLength = 0;
			foreach (FileInfo entry in files)
			{
				totalLength += entry.Length;
				entry.MoveTo(Path.Combine(temporaryDirectoryForRestorationPath, entry.Name));
			}
			if (totalLength > 1073741824)
				throw new Exception(playerName + " used more than 1 GB of temporary files.");
		}

		public void restoreTemporaryFiles()
		{
			DirectoryInfo directory = new DirectoryInfo(temporaryDirectoryForRestorationPath);
			FileInfo[] files = directory.GetFiles();
			foreach (FileInfo entry in files)
				entry.MoveTo(Path.Combine(workingDirectoryPath, entry.Name));
		}

		/// <summary>
		/// Picks the launcher by extension: .exe runs directly, .jar runs through "java -jar", and
		/// .class passes the name before its first dot as the class name. Returns an error message,
		/// or an empty string on success.
		/// </summary>
		public string runProcess()
		{
			Process process = new Process();

			process.StartInfo.WorkingDirectory = workingDirectoryPath;

			if (executableFileName.EndsWith(".exe"))
				process.StartInfo.FileName = executableFilePath;
			else if (executableFileName.EndsWith(".jar"))
			{
				process.StartInfo.Arguments = "-jar \"" + executableFileName + "\"";
				process.StartInfo.FileName = "java";
			}
			else if (executableFileName.EndsWith(".class"))
			{
				process.StartInfo.Arguments = "\"" + executableFileName.Substring(0, executableFileName.IndexOf('.')) + "\"";
				process.StartInfo.FileName = "java";
			}
			else
				throw new Exception("Error: the program of the contestant cannot be executed. Allowed (*.exe, *.jar).");

			process.StartInfo.UseShellExecute = false;
			process.StartInfo.CreateNoWindow = true;
			process.Start();
			// Waits up to the remaining budget in wall-clock time, then keeps trying to kill the
			// process until it has exited, ignoring errors from Kill.
			process.WaitForExit((int)timeLimit.TotalMilliseconds);
			while (!process.HasExited)
			{
				try
				{
					process.Kill();
				}
				catch (Exception) { }
			}
			try
			{
				// The budget is charged in CPU time. A run that reaches the limit, or exits with a
				// non-zero code, returns a message and does not reduce the budget; a good run
				// subtracts its CPU time.
				if (process.TotalProcessorTime.TotalMilliseconds >= timeLimit.TotalMilliseconds)
					return "Error: program of " + playerName + " used more than the allowed limit for his solution.";
				if (process.ExitCode != 0)
					return "Error: program of " + playerName + " returns non-zero exit code (" + process.ExitCode + ").";

				this.timeLimit = timeLimit.Subtract(process.TotalProcessorTime);
			}
			finally
			{
				process.Close();
			}

			return "";
		}
	}
}
