/*
 * Builds a tangram target pattern from either a designer file or a user-defined data string, and
 * turns the union of its shapes into a grid of unit cells that the player must cover. Both
 * constructors pass each shape's entry to initShape, which places the shape and grows a shared
 * bounding square. They then call initTargetData to fill the grid from that square.
 * getSolvedTargetPercentage scores the player's tans against the same grid, while the remaining
 * methods position, fade and draw the pattern shapes.
 */
using System;
using System.IO;
using GameLib.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Tangram.Shapes;
using GameLib;

namespace Tangram
{
	public class Pattern
	{
		private TanShape[] mShapes;
		private bool[,] mTargetGrid;
		/// <summary>
		/// mRequiredTargetCount is the number of grid cells the pattern covers; mBreakoffCount is
		/// the number of missed cells above which scoring gives up.
		/// </summary>
		private float mRequiredTargetCount, mBreakoffCount;
		private String mID;
		private String mCreatorName;
		private float mTargetPercentage;
		private int mTargetWidth, mTargetHeight;

		public String ID
		{
			get
			{
				return mID;
			}
		}


		public String CreatorName
		{
			get
			{
				return mCreatorName;
			}
		}


		public float TargetPercentage
		{
			get
			{
				return mTargetPercentage;
			}
		}


		public int TargetWidth
		{
			get
			{
				return mTargetWidth;
			}
		}


		public int TargetHeight
		{
			get
			{
				return mTargetHeight;
			}
		}


		public Pattern(PuzzleType type, int patternIndex, ContentManager content)
		{
			mID = type.Name + "/Game/" + patternIndex;
			mShapes = type.getTanShapes(Vector2.Zero, content);
			String path = type.getStoragePath(patternIndex);
			StreamReader reader = new StreamReader(path);
			BoundingSquare square = new BoundingSquare();

			// The first line picks the pass threshold: A gives 97, B gives 98.5, and anything
			// else, including a missing line, gives 99.5.
			String targetType = reader.ReadLine();
			if (targetType == "A")
			{
				mTargetPercentage = 97f;
			}
			else if (targetType == "B")
			{
				mTargetPercentage = 98.5f;
			}
			else
			{
				mTargetPercentage = 99.5f;
			}

			for (int i = 0; i < mShapes.Length; i++)
			{
				square = initShape(i, reader.ReadLine().Split(';'), square);
			}

			reader.Close();
			initTargetData(square);
		}


		public Pattern(PuzzleType type, GameData.PatternInfo pattern, ContentManager content)
		{
			mID = pattern.getFullID(type);
			mShapes = type.getTanShapes(Vector2.Zero, content);
			// The data holds the creator name, then one slash-separated entry per shape; user
			// patterns use a fixed 98.5 threshold.
			String[] lines = pattern.mData.Split('/');
			mCreatorName = lines[0];
			BoundingSquare square = new BoundingSquare();
			mTargetPercentage = 98.5f;

			for (int i = 0; i < mShapes.Length; i++)
			{
				square = initShape(i, lines[i + 1].Split(';'), square);
			}

			initTargetData(square);
		}


		/// <summary>
		/// Parses x;y;rotationSteps;flipped, with coordinates read in invariant culture so a dot
		/// decimal works in any locale. Index 0 starts a new bounding square and discards the one
		/// passed in, and later shapes widen it.
		/// </summary>
		private BoundingSquare initShape(int index, String[] values, BoundingSquare square)
		{
			mShapes[index].Pos = new Vector2(float.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture),
												float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture));

			mShapes[index].Rotation = int.Parse(values[2]) * Tan.ROTATION_RASTER;
			if (bool.Parse(values[3]))
			{
				mShapes[index].flip();
			}

			if (index == 0)
			{
				return new BoundingSquare(mShapes[index].BoundingSquare, mShapes[index].Pos);
			}
			else
			{
				square.add(new BoundingSquare(mShapes[index].BoundingSquare, mShapes[index].Pos));
				return square;
			}
		}


		/// <summary>
		/// Samples the centre of each unit cell, shifted by half the square's size; width 10.7
		/// gives 10 columns and xShift 5.35, so column 0 samples x = -4.85. A cell counts once even
		/// if several shapes cover it.
		/// </summary>
		private void initTargetData(BoundingSquare square)
		{
			float xShift = square.Width / 2f;
			float yShift = square.Height / 2f;
			mTargetWidth = (int)Math.Floor(square.Width);
			mTargetHeight = (int)Math.Floor(square.Height);
			mTargetGrid = new bool[mTargetWidth, mTargetHeight];

			mRequiredTargetCount = 0;
			for (int x = 0; x < mTargetWidth; x++)
			{
				for (int y = 0; y < mTargetHeight; y++)
				{
					for (int i = 0; i < mShapes.Length; i++)
					{
						if (mShapes[i].isPointInside(x + 0.5f - xShift, y + 0.5f - yShift))
						{
							mTargetGrid[x, y] = true;
							mRequiredTargetCount += 1;
							break;
						}
					}
				}
			}

			// With 200 required cells, the 61st miss makes scoring return 0.
			mBreakoffCount = 0.3f * mRequiredTargetCount;
		}


		public void setShapesPos(Vector2 pos)
		{
			foreach (TanShape shape in mShapes)
			{
				shape.SpriteCenter = pos;
			}
		}


		public void setShapesAlpha(float alpha)
		{
			foreach (TanShape shape in mShapes)
			{
				shape.SpriteAlpha = alpha;
			}
		}


		/// <summary>
		/// Only target cells are checked, so tan area outside the target does not lower the score.
		/// Each cell's centre is offset by corners of the tans' combined bounding square.
		/// </summary>
		public float getSolvedTargetPercentage(Tan[] tans)
		{
			BoundingSquare square = new BoundingSquare();
			for (int i = 0; i < tans.Length; i++)
			{
				if (i == 0)
				{
					square = new BoundingSquare(tans[i].Shape.BoundingSquare, tans[i].Pos.X, tans[i].Pos.Y);
				}
				else
				{
					square.add(new BoundingSquare(tans[i].Shape.BoundingSquare, tans[i].Pos.X, tans[i].Pos.Y));
				}
			}

			float solvedTargetCount = 0;
			float missedTargetCount = 0;

			for (int x = 0; x < mTargetWidth; x++)
			{
				for (int y = 0; y < mTargetHeight; y++)
				{
					if (mTargetGrid[x, y])
					{
						bool covered = false;
						for (int i = 0; i < tans.Length; i++)
						{
							if (tans[i].Shape.isPointInside(x + 0.5f + square.TopLeft.X, y + 0.5f + square.BottomRight.Y))
							{
								covered = true;
								break;
							}
						}
						if (covered)
						{
							solvedTargetCount += 1;
						}
						else
						{
							missedTargetCount += 1;

							if (missedTargetCount > mBreakoffCount)
							{
								return 0;
							}
						}
					}
				}
			}

			return (solvedTargetCount / mRequiredTargetCount) * 100;
		}


		/// <summary>
		/// The blurred pass is drawn first so the sharp shapes end up on top of it.
		/// </summary>
		public void drawShapes(SpriteBatch spriteBatch, bool showBlur)
		{
			if (showBlur)
			{
				foreach (TanShape shape in mShapes)
				{
					shape.drawSprite(spriteBatch, true);
				}
			}
			foreach (TanShape shape in mShapes)
			{
				shape.drawSprite(spriteBatch, false);
			}
		}
	}
}
