using System;
using Microsoft.Xna.Framework;

namespace GameLib.UI
{
    /// <summary>
    /// Where a frame sits on the screen (or a label on its point): flags, combined with |;
    /// CENTER (no flag) centres on an axis.
    /// </summary>
    [Flags]
    public enum Anchor
    {
        CENTER = 0,
        LEFT = 1,
        RIGHT = 2,
        TOP = 4,
        BOTTOM = 8,
        TOP_LEFT = TOP | LEFT,
        TOP_CENTER = TOP,
        TOP_RIGHT = TOP | RIGHT,
        BOTTOM_LEFT = BOTTOM | LEFT,
        BOTTOM_CENTER = BOTTOM,
        BOTTOM_RIGHT = BOTTOM | RIGHT
    }

    /// <summary>
    /// Horizontal alignment of a line (or an element) in the width it is given.
    /// </summary>
    public enum Align
    {
        LEFT,
        CENTER,
        RIGHT
    }

    /// <summary>
    /// Offsets for anchors and alignments.
    /// </summary>
    internal static class Placement
    {
        /// <summary>
        /// The anchor point of a box of the given size, relative to its top-left corner.
        /// </summary>
        internal static Vector2 anchorPoint(Anchor anchor, Vector2 size)
        {
            float x = (anchor & Anchor.LEFT) != 0 ? 0f : (anchor & Anchor.RIGHT) != 0 ? size.X : size.X / 2f;
            float y = (anchor & Anchor.TOP) != 0 ? 0f : (anchor & Anchor.BOTTOM) != 0 ? size.Y : size.Y / 2f;
            return new Vector2(x, y);
        }

        /// <summary>
        /// How far an aligned item moves right when freeSpace is left beside it.
        /// </summary>
        internal static float alignOffset(Align align, float freeSpace)
        {
            return align == Align.CENTER ? freeSpace / 2f : align == Align.RIGHT ? freeSpace : 0f;
        }

        /// <summary>
        /// The colour with its alpha multiplied by alpha (0..1), not premultiplied.
        /// </summary>
        internal static Color withAlpha(Color color, float alpha)
        {
            return new Color(color.R, color.G, color.B, (int)(color.A * MathHelper.Clamp(alpha, 0f, 1f)));
        }
    }
}
