/*
 * Models a tan shaped as a rectangle whose top edge is lowered by mPeakHeight at one end, with
 * four local corners built around the origin. The constructor and flip() place the corners and
 * then run calcRotation. isPointInside maps a screen point into the unrotated local frame and
 * tests the flat plate and the sloped part separately. The formulas it uses depend on handedness
 * and on whether the piece is flipped, so the corner positions and this test must stay in step.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Tangram.Shapes
{
    public class TanShapePoint : TanShape
    {
        public TanShapePoint(float width, float height, float peakHeight, bool rightHanded, PuzzleType type, string tanName,
                             Vector2 spriteCenter, Vector2 spriteOrigin, float spritePreRotation, ContentManager content)
            : base(true, type, tanName, spriteCenter, spriteOrigin, spritePreRotation, content)
        {
            mRightHanded = rightHanded;
            mPeakHeight = peakHeight;
            // Corners run top-left, top-right, bottom-right, bottom-left, and handedness picks
            // which top corner sits mPeakHeight lower; e.g. width 1, height 3, peak 1,
            // right-handed gives (-0.5,0.5), (0.5,1.5), (0.5,-1.5), (-0.5,-1.5).
            mCorners = new Vector3[4];
            mCorners[0] = new Vector3(-width/2, height/2 - (mRightHanded ? mPeakHeight : 0), 0);
            mCorners[1] = new Vector3(width/2,  height/2 - (mRightHanded ? 0 : mPeakHeight), 0);
            mCorners[2] = new Vector3(width/2,  -height/2, 0);
            mCorners[3] = new Vector3(-width/2, -height/2, 0);

            // Allocated with one slot per corner before calcRotation first runs.
            mRotatedCorners = new Vector3[mCorners.Length];

            calcRotation();
        }   // TanShapePoint Ctor



        public override bool isPointInside(float x, float y)
        {
            // transform the point into the coordinate system (without rotation) of this tan
            Vector3 pos = Vector3.Transform(new Vector3(x - mPos.X, y - mPos.Y, 0), mInverseRotationMatrix);


            // check that the x coordinates fit at all
            if (pos.X >= mCorners[0].X && pos.X <= mCorners[1].X)
            {
                // check if y value fits
                if (Flipped)
                {
                    // When flipped, the sloped edge lies at the bottom, so y >= 0 is the
                    // rectangular half and only the top corner bounds it.
                    if (pos.Y >= 0)     // part of the quadratic plate
                    {
                        return pos.Y <= mCorners[0].Y;
                    }
                    else    // part of the triangular peak
                    {
                        // transform into a coordinate system with a different origin
                        pos.X = pos.X - mCorners[0].X;

                        if (mRightHanded)
                        {
                            // Flipped right-handed, corner 3 was raised by mPeakHeight, so points
                            // must lie on or above a line that falls at slope 1 from corner 3
                            // toward the right.
                            return pos.X >= -pos.Y + mCorners[3].Y;
                        }
                        else
                        {
                            // Rearranged, this requires y >= x - height/2 in the shifted frame,
                            // which is a line rising at slope 1 from the bottom-left corner.
                            return pos.X - pos.Y + mCorners[2].Y <= mPeakHeight;
                        }
                    }
                }
                else
                {
                    if (pos.Y <= 0)     // part of the quadratic plate
                    {
                        // Unflipped, the flat half is y <= 0, so only the bottom edge needs
                        // checking.
                        return pos.Y >= mCorners[3].Y;
                    }
                    else    // part of the triangular peak
                    {
                        // transform into a coordinate system with a different origin
                        pos.X = pos.X - mCorners[0].X;

                        if (mRightHanded)
                        {
                            // With the left edge at x = 0, points must lie under a slope-1 line
                            // through corner 0; with the example corners, (0.2, 1.0) gives 0.7 >=
                            // 1.0 - 0.5, so it is inside.
                            return pos.X >= pos.Y - mCorners[0].Y;
                        }
                        else
                        {
                            // Left-handed, corner 1 sits mPeakHeight below the top, so this
                            // reduces to y <= height/2 - x, a line falling from the top-left
                            // corner.
                            return pos.X + pos.Y - mCorners[1].Y <= mPeakHeight;
                        }
                    }
                }
            }
            // Outside the x range from corner 0 to corner 1, which flipping never changes.
            return false;
        }   // isPointInside



        public override void flip()
        {
            if (mRightHanded)
            {
                // Flipped is read before base.flip() runs, so an unflipped piece raises its
                // lowered corners by mPeakHeight and a flipped one lowers them back, which moves
                // the slope between top and bottom; e.g. right-handed with height 3 and peak 1,
                // corner 0 goes from 0.5 to 1.5 and corner 3 from -1.5 to -0.5.
                mCorners[0].Y += (Flipped ? -mPeakHeight : mPeakHeight);
                mCorners[3].Y += (Flipped ? -mPeakHeight : mPeakHeight);
            }
            else
            {
                mCorners[1].Y += (Flipped ? -mPeakHeight : mPeakHeight);
                mCorners[2].Y += (Flipped ? -mPeakHeight : mPeakHeight);
            }

            // Runs after the corners move and before base.flip().
            calcRotation();

            base.flip();
        }   // flip



        private bool     mRightHanded;
        private float    mPeakHeight;

    }   // TanShapePoint
}
