/*
 * Base type for a tangram piece: a polygon of corners around the piece's origin, plus up to four
 * sprites that draw it. Subclasses fill mCorners and mRotatedCorners and then call calcRotation.
 * That call rotates the corners, refreshes the inverse matrix that subclasses use in
 * isPointInside, and rebuilds the bounding square. Pos moves the piece without touching the
 * corners, so the geometry tests add a position to each rotated corner, while the Pos,
 * SpriteCenter and Rotation setters keep the sprites in step.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GameLib;
using GameLib.Scene;
using Tangram.UI;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Tangram.Shapes {
	public abstract class TanShape {
		private Sprite mSprite;
		private Sprite mFlippedSprite;
		private Sprite mBlurredSprite;
		private Sprite mBlurredFlippedSprite;
		private float mSpritePreRotation;

		protected Vector2 mPos;
		private Vector2 mSpriteCenter;
		/// <summary>
		/// Bounds of the rotated corners relative to the piece's origin; mPos is not included.
		/// </summary>
		protected BoundingSquare mBoundingSquare;
		private float mRotation;
		private bool mFlippable;
		private bool mFlipped;
		
		protected Vector3[] mCorners;
		protected Vector3[] mRotatedCorners;
		/// <summary>
		/// Undoes the current rotation; subclasses use it to bring a world point into the unrotated
		/// corner frame.
		/// </summary>
		protected Matrix mInverseRotationMatrix;

		public TanShape(bool flippable, PuzzleType type, String tanName, Vector2 spriteCenter, Vector2 spriteOrigin, float spritePreRotation, ContentManager content) {
			mFlippable = flippable;
			// Without a name and content manager no sprites are made; members that touch sprites
			// check mSprite, and drawSprite expects them to exist.
			if (tanName != null && content != null) {
				const float TAN_BLUR_OFFSET = 20;
				const float TAN_BLUR_SCALE = 1.02f;
				mSprite = new Sprite("Images\\"+type.Name+"\\"+tanName, Vector2.Zero, Color.Black, content);
				mSprite.Scale = TAN_BLUR_SCALE;
				mSprite.Origin = spriteOrigin;
				mBlurredSprite = new Sprite("Images\\"+type.Name+"\\Blurred"+tanName, Vector2.Zero, Color.Gold, content);
				mBlurredSprite.Scale = TAN_BLUR_SCALE;
				// The blurred variants are tinted gold, and their origin is shifted by 20 on each
				// axis from the plain sprite's origin.
				mBlurredSprite.Origin = spriteOrigin + new Vector2(TAN_BLUR_OFFSET, TAN_BLUR_OFFSET);
				if (mFlippable) {
					mFlippedSprite = new Sprite("Images\\"+type.Name+"\\Flipped"+tanName, Vector2.Zero, Color.Black, content);
					mFlippedSprite.Scale = TAN_BLUR_SCALE;
					mFlippedSprite.Origin = spriteOrigin;
					mBlurredFlippedSprite = new Sprite("Images\\"+type.Name+"\\BlurredFlipped"+tanName, Vector2.Zero, Color.Gold, content);
					mBlurredFlippedSprite.Scale = TAN_BLUR_SCALE;
					mBlurredFlippedSprite.Origin = spriteOrigin + new Vector2(TAN_BLUR_OFFSET, TAN_BLUR_OFFSET);
				}
				mSpriteCenter = spriteCenter;
				mSpritePreRotation = spritePreRotation;
			}
		}

		public Vector2 Pos {
			get { return mPos; }
			set {
				mPos = value;
				if (mSprite != null) calcSpritePos();
			}
		}

		public Vector2 SpriteCenter {
			set {
				mSpriteCenter = value;
				if (mSprite != null) calcSpritePos();
			}
		}

		public float SpriteAlpha {
			set {
				if (mSprite != null) {
					mSprite.Alpha = value;
					mBlurredSprite.Alpha = value;
					if (mFlippedSprite != null) {
						mFlippedSprite.Alpha = value;
						mBlurredFlippedSprite.Alpha = value;
					}
				}
			}
		}

		public BoundingSquare BoundingSquare {
			get { return mBoundingSquare; }
		}

		public float Rotation {
			get { return mRotation; }
			set {
				mRotation = value;
				calcRotation();
			}
		}

		public bool Flippable {
			get { return mFlippable; }
		}

		public bool Flipped {
			get { return mFlipped; }
		}

		/// <summary>
		/// True only if every rotated corner, shifted by (x, y), lies in bounds; with no corners
		/// the result is true.
		/// </summary>
		public bool isInsideBoundsWithPosition(float x, float y, BoundingSquare bounds) {
			bool inside = true;
			for (int i = 0; i < mRotatedCorners.Length; ++i) {
				inside = inside && bounds.isInside(mRotatedCorners[i].X+x, mRotatedCorners[i].Y+y);
			}
			return inside;
		}

		/// <summary>
		/// Per axis, distances of the same sign keep the larger magnitude, a distance of the other
		/// sign replaces the running value, and zero leaves it alone; X distances 3, 5, -2 give -2.
		/// </summary>
		public Vector2 getMaxDistanceFromBoundsWithPosition(float x, float y, BoundingSquare bounds) {
			Vector2 maxDist = Vector2.Zero;
			for (int i = 0; i < mRotatedCorners.Length; ++i) {
				Vector2 dist = bounds.getDistanceFromSquare(mRotatedCorners[i].X+x, mRotatedCorners[i].Y+y);
				if (dist.X > 0) maxDist.X = Math.Max(maxDist.X, dist.X);
				else if (dist.X < 0) maxDist.X = Math.Min(maxDist.X, dist.X);
				if (dist.Y > 0) maxDist.Y = Math.Max(maxDist.Y, dist.Y);
				else if (dist.Y < 0) maxDist.Y = Math.Min(maxDist.Y, dist.Y);
			}
			return maxDist;
		}

		/// <summary>
		/// (x, y) is where this piece would be, while other stays at its own mPos; overlap is
		/// reported when two edges cross or when all corners of one piece lie inside the other.
		/// </summary>
		public bool intersectsShapeIfMovedToPos(TanShape other, float x, float y) {
			// intersections of lines
			int i;
			for (i = 0; i < mRotatedCorners.Length-1; ++i) {
				if (other.intersectsLine(mRotatedCorners[i].X+x, mRotatedCorners[i].Y+y, mRotatedCorners[i+1].X+x, mRotatedCorners[i+1].Y+y)) {
					return true;
				}
			}
			if (other.intersectsLine(mRotatedCorners[mRotatedCorners.Length-1].X+x, mRotatedCorners[mRotatedCorners.Length-1].Y+y, mRotatedCorners[0].X+x, mRotatedCorners[0].Y+y)) {
				return true;
			}
			// one shape fully inside the other
			bool inside = true;
			for (i = 0; i < mRotatedCorners.Length; ++i) {
				if (!other.isPointInside(mRotatedCorners[i].X+x, mRotatedCorners[i].Y+y)) {
					inside = false;
					break;
				}
			}
			if (!inside) {
				inside = true;
				for (i = 0; i < other.mRotatedCorners.Length; ++i) {
					// isPointInside subtracts this piece's mPos, so adding mPos - (x, y) tests the
					// point as if the piece stood at (x, y): world point P ends up as P - (x, y)
					// relative to the piece.
					if (!isPointInside(other.mRotatedCorners[i].X+other.mPos.X+(mPos.X-x), other.mRotatedCorners[i].Y+other.mPos.Y+(mPos.Y-y))) {
						inside = false;
						break;
					}
				}
			}
			return inside;
		}

		/// <summary>
		/// Checks the segment against each edge of this piece at its current mPos; Util.NOT_A_POINT
		/// marks an edge the segment does not cross.
		/// </summary>
		public bool intersectsLine(float x1, float y1, float x2, float y2) {
			int i;
			Vector2 inter;
			for (i = 0; i < mRotatedCorners.Length-1; ++i) {
				inter = Util.calcLineIntersectionPoint(x1, y1, x2, y2, mRotatedCorners[i].X+mPos.X, mRotatedCorners[i].Y+mPos.Y, mRotatedCorners[i+1].X+mPos.X, mRotatedCorners[i+1].Y+mPos.Y);
				if (inter != Util.NOT_A_POINT) {
					return true;
				}
			}
			inter = Util.calcLineIntersectionPoint(x1, y1, x2, y2, mRotatedCorners[mRotatedCorners.Length-1].X+mPos.X, mRotatedCorners[mRotatedCorners.Length-1].Y+mPos.Y, mRotatedCorners[0].X+mPos.X, mRotatedCorners[0].Y+mPos.Y);
			return inter != Util.NOT_A_POINT;
		}

		public abstract bool isPointInside(float x, float y);

		public virtual void flip() {
			if (mFlippable) mFlipped = !mFlipped;
		}

		protected void calcRotation() {
			if (mSprite != null) {
				// The angles are negated because calcSpritePos inverts Y between shape and screen;
				// the flipped sprites take the pre-rotation with the opposite sign.
				mSprite.Rotation = -mRotation-mSpritePreRotation;
				mBlurredSprite.Rotation = -mRotation-mSpritePreRotation;
				if (mFlippedSprite != null) {
					mFlippedSprite.Rotation = -mRotation+mSpritePreRotation;
					mBlurredFlippedSprite.Rotation = -mRotation+mSpritePreRotation;
				}
			}
			mInverseRotationMatrix = Matrix.CreateRotationZ(-mRotation);
			Matrix rotationMatrix = Matrix.CreateRotationZ(mRotation);
			// Needs mCorners and mRotatedCorners of equal length, both set by the subclass before
			// the first call.
			for (int i = 0; i < mCorners.Length; ++i) {
				mRotatedCorners[i] = Vector3.Transform(mCorners[i], rotationMatrix);
			}
			mBoundingSquare = new BoundingSquare(mRotatedCorners[0].X, mRotatedCorners[0].Y);
			for (int i = 1; i < mRotatedCorners.Length; ++i) {
				mBoundingSquare.add(mRotatedCorners[i].X, mRotatedCorners[i].Y);
			}
		}

		private void calcSpritePos() {
			// Shape units are doubled and Y is inverted on screen: sprite center (640, 360) and
			// Pos (10, 5) give (660, 350).
			Vector2 pos = new Vector2(mSpriteCenter.X+mPos.X*2, mSpriteCenter.Y-mPos.Y*2);
			mSprite.Pos = pos;
			mBlurredSprite.Pos = pos;
			if (mFlippedSprite != null) {
				mFlippedSprite.Pos = pos;
				mBlurredFlippedSprite.Pos = pos;
			}
		}

		public void drawSprite(SpriteBatch spriteBatch, bool drawBlurredSprite) {
			if (mFlipped) {
				if (drawBlurredSprite) mBlurredFlippedSprite.draw(spriteBatch);
				else mFlippedSprite.draw(spriteBatch);
			} else {
				if (drawBlurredSprite) mBlurredSprite.draw(spriteBatch);
				else mSprite.draw(spriteBatch);
			}
		}
	}
}
