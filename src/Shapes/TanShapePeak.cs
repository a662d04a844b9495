/*
 * Defines a five-cornered peak, a rectangle topped by a triangle, and tests whether a point lies
 * inside the placed, rotated shape.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Tangram.Shapes
{
    public class TanShapePeak : TanShape
    {
        public TanShapePeak(float width, float height, PuzzleType type, string tanName, Vector2 spriteCenter, Vector2 spriteOrigin, float spritePreRotation, ContentManager content)
            : base(false, type, tanName, spriteCenter, spriteOrigin, spritePreRotation, content)
        {
            // With 20 by 30, the corners are (0,15), (10,5), (10,-15), (-10,-15) and (-10,5), in
            // order from the apex.
            mCorners = new Vector3[5]{
                    new Vector3(0,height/2,0),
                    new Vector3(width/2,height/6,0),
                    new Vector3(width/2,-height/2,0),
                    new Vector3(-width/2,-height/2,0),
                    new Vector3(-width/2,height/6,0)};
            mRotatedCorners = new Vector3[mCorners.Length];

            calcRotation();
        }

        public override bool isPointInside(float x, float y)
        {
            // Moves the point into the shape's unrotated local frame.
            Vector3 point = Vector3.Transform(new Vector3(x - mPos.X, y - mPos.Y, 0), mInverseRotationMatrix);

            if (point.X < mCorners[4].X || point.X > mCorners[1].X) return false;
            if (point.Y < mCorners[2].Y) return false;
            // Above the shoulders, |x|+|y| ≤ 15 traces the roof. This holds only because the apex
            // rises a third of the height (10) above the shoulders, which equals the half-width
            // (10).
            if (point.Y > mCorners[1].Y) return (Math.Abs(point.X) + Math.Abs(point.Y)) - mCorners[1].Y <= mCorners[1].X;
            return true;
        }
    }
}
