/*
 * Defines the square tan as a diamond with its corners on the local axes, and tests points against
 * it after undoing the shape's rotation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Tangram.Shapes
{
	public class TanShapeSquare : TanShape
	{
		public TanShapeSquare(float width, float height, PuzzleType type, String tanName, Vector2 spriteCenter, Vector2 spriteOrigin, float spritePreRotation, ContentManager content)
			: base(false, type, tanName, spriteCenter, spriteOrigin, spritePreRotation, content)
		{
			mCorners = new Vector3[4];
			mCorners[0] = new Vector3(0, height / 2, 0);
			mCorners[1] = new Vector3(width / 2, 0, 0);
			mCorners[2] = new Vector3(0, -height / 2, 0);
			mCorners[3] = new Vector3(-width / 2, 0, 0);

			mRotatedCorners = new Vector3[mCorners.Length];

			calcRotation();
		}

		/// <summary>
		/// In the unrotated frame the square is |x| + |y| &lt;= height/2; with height 4, local
		/// point (1, 1) gives 2 and is inside.
		/// </summary>
		public override bool isPointInside(float x, float y)
		{
			Vector3 rotated = Vector3.Transform(new Vector3(x - mPos.X, y - mPos.Y, 0), mInverseRotationMatrix);
			return Math.Abs(rotated.X) + Math.Abs(rotated.Y) <= mCorners[0].Y;
		}
	}
}
