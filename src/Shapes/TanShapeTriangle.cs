using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Tangram.Shapes
{
    /// <summary>
    /// Dreieck mit gewünschten Ausmaßen und Drehwinkel
    /// </summary>
    public class TanShapeTriangle : TanShape
    {
        /// <summary>
        /// erzeugt ein Dreieck
        /// </summary>
        /// <param name="width">Breite der Grafik</param>
        /// <param name="height">Höhe der Grafik</param>
        /// <param name="type">Puzzle-Typ</param>
        /// <param name="tanName">Name der Tangramform</param>
        /// <param name="spriteCenter">Zentrum der Grafik</param>
        /// <param name="spriteOrigin">Drehpunkt</param>
        /// <param name="spritePreRotation">Vordrehung</param>
        public TanShapeTriangle(float width, float height, PuzzleType type, String tanName,
                                Vector2 spriteCenter, Vector2 spriteOrigin, float spritePreRotation,
                                ContentManager content)
            : base(false, type, tanName, spriteCenter, spriteOrigin, spritePreRotation, content)
        {
            // Corners relative to the centroid: right angle on the left at x = -w/3, apex at 2w/3.
            // Example: w=6, h=4 gives (-2,2), (4,0), (-2,-2).
            mCorners = new Vector3[3];
            mCorners[0] = new Vector3(-width / 3f, height / 2.0f, 0f);
            mCorners[2] = new Vector3(-width / 3f, -height / 2.0f, 0f);
            mCorners[1] = new Vector3(2f * width / 3f, 0f, 0f);
            mRotatedCorners = new Vector3[mCorners.Length];

            calcRotation();
        }

        /// <summary>
        /// Prüft, ob ein Punkt in der Form steckt
        /// </summary>
        public override bool isPointInside(float x, float y)
        {
            // Undoes the shape's position and rotation so the test runs in the unrotated corner
            // frame.
            Vector3 p = Vector3.Transform(new Vector3(x - mPos.X, y - mPos.Y, 0), mInverseRotationMatrix);

            // x-Richtung um die linke Ecke verlegen, warum auch immer.
            p.X -= mCorners[0].X;

            // zwei einfache Linien und die untere wurde schon durch das Verschieben beachtet
            return (p.X >= 0) && (p.X + Math.Abs(p.Y) <= mCorners[0].Y);
        }
    }
}
