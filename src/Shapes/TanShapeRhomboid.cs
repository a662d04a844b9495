/*
 * Rhomboid piece whose four corners form vertical left and right sides with slanted top and bottom
 * edges, mirrored between the right- and left-handed forms. flip mirrors the corners and toggles
 * Flipped, and isPointInside chooses its edge tests from handedness and Flipped together.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
#endregion

namespace Tangram.Shapes {
	public class TanShapeRhomboid : TanShape {
		private bool mRightHanded;

		public TanShapeRhomboid(float width, float height, bool rightHanded, PuzzleType type, String tanName, Vector2 spriteCenter, Vector2 spriteOrigin, float spritePreRotation, ContentManager content) : base(true, type, tanName, spriteCenter, spriteOrigin, spritePreRotation, content) {
			mRightHanded = rightHanded;
			mCorners = new Vector3[4];
			// Width 1 and height 3, right-handed, give (-0.5, 0.5), (0.5, 1.5), (0.5, -0.5) and
			// (-0.5, -1.5); left-handed swaps the 1/6 and 1/2 heights.
			mCorners[0] = new Vector3(-width/2, height/(mRightHanded ? 6 : 2), 0);
			mCorners[1] = new Vector3(width/2, height/(mRightHanded ? 2 : 6), 0);
			mCorners[2] = new Vector3(width/2, -height/(mRightHanded ? 6 : 2), 0);
			mCorners[3] = new Vector3(-width/2, -height/(mRightHanded ? 2 : 6), 0);
			mRotatedCorners = new Vector3[mCorners.Length];
			calcRotation();
		}

		public override bool isPointInside(float x, float y) {
			Vector3 rotatedPoint = Vector3.Transform(new Vector3(x-mPos.X, y-mPos.Y, 0), mInverseRotationMatrix);
			// first test points to the side of the shape
			rotatedPoint.X -= mCorners[0].X;
			if (rotatedPoint.X >= 0 && rotatedPoint.X <= mCorners[1].X-mCorners[0].X) {
				// The slanted-edge tests compare X and Y offsets one to one, so they match the
				// corners when height is three times width, as in the width 1, height 3 case.
				if ((Flipped && mRightHanded) || (!Flipped && !mRightHanded)) {
					if (rotatedPoint.Y <= mCorners[1].Y && rotatedPoint.Y >= mCorners[3].Y) return true;
					if (rotatedPoint.Y >= 0) return rotatedPoint.X + (rotatedPoint.Y-mCorners[1].Y) <= mCorners[1].Y*2;
					else return rotatedPoint.X >= -rotatedPoint.Y - mCorners[1].Y;
				} else {
					if (rotatedPoint.Y <= mCorners[0].Y && rotatedPoint.Y >= mCorners[2].Y) return true;
					if (rotatedPoint.Y >= 0) return rotatedPoint.X >= rotatedPoint.Y - mCorners[0].Y;
					else return rotatedPoint.X + (-rotatedPoint.Y - mCorners[0].Y) <= (mCorners[0].Y*2);
				}
			}
			return false;
		}

		public override void flip() {
			// flip top and bottom corners
			float temp = mCorners[0].Y;
			mCorners[0].Y = mCorners[1].Y;
			mCorners[1].Y = temp;
			temp = mCorners[3].Y;
			mCorners[3].Y = mCorners[2].Y;
			mCorners[2].Y = temp;
			calcRotation();
			base.flip(); // important to do this at the end
		}
	}
}
