/*
 * Defines the three puzzle kinds as fixed shared instances, and for each builds its seven shapes,
 * its seven tans and an animation that scatters those tans. A caller gets the shapes from
 * getTanShapes and passes that array to getTans, which gives shapes[i] to the ith tan. The tans
 * then go to getShuffleAnimations, which indexes them in the same order. All geometry is measured
 * in multiples of UNIT. Because the instances are statics, CurrentPattern holds one value per
 * puzzle kind for the whole program.
 */
using GameLib.Animation;
using System;
using Microsoft.Xna.Framework;
using Tangram.Shapes;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using GameLib;
using System.IO;

namespace Tangram
{
    /// <summary>
    /// The constructor is private, so TANGRAM, PYTHAGORAS and CROSSBREAKER are the only instances,
    /// and the reference comparisons in the methods below choose between them.
    /// </summary>
    public class PuzzleType
    {
        /// <summary>
        /// The last argument becomes StartTanIndex: 5 for Tangram and 6 for the other two; nothing
        /// in this class reads it.
        /// </summary>
        public static readonly PuzzleType TANGRAM = new PuzzleType("Tangram", "tangram", "goldenOak", 5);
        public static readonly PuzzleType PYTHAGORAS = new PuzzleType("Pythagoras", "pythagoras", "whiteOak", 6);
        public static readonly PuzzleType CROSSBREAKER = new PuzzleType("Crossbreaker", "crossbreaker", "stripedOak", 6);
        /// <summary>
        /// TYPES must be declared after the three instances, because static fields are initialised
        /// in text order and an earlier declaration would hold nulls.
        /// </summary>
        public static readonly PuzzleType[] TYPES = {TANGRAM, PYTHAGORAS, CROSSBREAKER};

        /// <summary>
        /// This is the base length for the sizes below, but some literals (15, 10, 5) equal
        /// multiples of 10 and do not change with it.
        /// </summary>
        private static readonly float UNIT = 10f;
        private static readonly float UNIT2 = UNIT * 2f;
        private static readonly float UNIT3 = UNIT * 3f;
        private static readonly float UNIT4 = UNIT * 4f;
        /// <summary>
        /// D_UNIT is UNIT times the square root of two, the diagonal of a UNIT square, about 14.14;
        /// D_UNIT2 is about 28.28 and D_UNIT3 about 42.43.
        /// </summary>
        private static readonly float D_UNIT = (float)Math.Sqrt(UNIT * UNIT * 2f);
        private static readonly float D_UNIT2 = (float)Math.Sqrt(UNIT2 * UNIT2 * 2f);
        private static readonly float D_UNIT3 = (float)Math.Sqrt(UNIT3 * UNIT3 * 2f);
        /// <summary>
        /// TRI_OFFSET is about 3.33 and D_TRI_OFFSET about 4.71; D_TRI_OFFSET divided by ROOT2
        /// equals TRI_OFFSET again.
        /// </summary>
        private static readonly float TRI_OFFSET = UNIT / 3f;
        private static readonly float D_TRI_OFFSET = D_UNIT / 3f;
        private static readonly float ROOT2 = (float)Math.Sqrt(2);

        private string mName;
        private string mPatternName;
        private int mStartTanIndex;
        private string mBackgroundName;
        /// <summary>
        /// Index of the chosen pattern for this kind; this class does no bounds check on it.
        /// </summary>
        private int mCurrentPattern;

        public string Name
        {
            get { return mName; }
        }

        public string PatternName
        {
            get { return mPatternName; }
        }

        public int StartTanIndex
        {
            get { return mStartTanIndex; }
        }

        public string BackgroundName
        {
            get { return mBackgroundName; }
        }

        public int CurrentPattern
        {
            get { return mCurrentPattern; }
            set { mCurrentPattern = value; }
        }

        private PuzzleType(string name, string patternName, string backgroundName, int startTanIndex)
        {
            mName = name;
            mPatternName = patternName;
            mBackgroundName = backgroundName;
            mStartTanIndex = startTanIndex;
        }

        /// <summary>
        /// Builds the folder from Name and the file name from PatternName plus the index, so index
        /// 3 of TANGRAM gives Content/Patterns/Tangram/tangram3.dat under
        /// StorageContainer.TitleLocation. The index is appended as written, with no padding.
        /// </summary>
        public string getStoragePath(int index)
        {
            return Path.Combine(StorageContainer.TitleLocation, "Content", "Patterns", mName, mPatternName + index + ".dat");
        }

        /// <summary>
        /// Each call creates seven new shapes, loading their sprites through content. The array
        /// order decides which Tan gets each shape in getTans. The leading numbers of each shape
        /// are its sizes in UNIT multiples, and the Vector2 and angle before content set the sprite
        /// origin and a rotation for the sprite.
        /// </summary>
        public TanShape[] getTanShapes(Vector2 spriteCenter, ContentManager content)
        {
            // The medium triangle's origin is (20 - 2·3.33, 20 + 2·3.33), about (13.33, 26.67).
            // The same origin and 3π/4 angle recur for the diagonal-sized triangles of the other
            // two kinds.
            if (this == TANGRAM)
                return new TanShape[]{
                    new TanShapeTriangle(UNIT2, UNIT4, this, "LargeTriangle", spriteCenter, new Vector2(TRI_OFFSET * 4f, UNIT4), 0.0f, content),
                    new TanShapeTriangle(UNIT2, UNIT4, this, "LargeTriangle", spriteCenter, new Vector2(TRI_OFFSET * 4f, UNIT4), 0.0f, content),
                    new TanShapeTriangle(D_UNIT, D_UNIT2, this, "MediumTriangle", spriteCenter, new Vector2(UNIT2 - ((D_TRI_OFFSET / ROOT2) * 2f), UNIT2 + ((D_TRI_OFFSET / ROOT2) * 2f)), MathHelper.Pi * 3 / 4, content),                    
                    new TanShapeTriangle(UNIT, UNIT2, this, "SmallTriangle", spriteCenter, new Vector2(TRI_OFFSET * 2f, UNIT2), 0.0f, content), 
                    new TanShapeTriangle(UNIT, UNIT2, this, "SmallTriangle", spriteCenter, new Vector2(TRI_OFFSET * 2f, UNIT2), 0.0f, content), 
                    new TanShapeSquare(UNIT2, UNIT2, this, "Square", spriteCenter, new Vector2(UNIT2, UNIT2), 0.0f, content),
                    new TanShapeRhomboid(UNIT, UNIT3, true, this, "Rhomboid", spriteCenter, new Vector2(UNIT, UNIT3), 0.0f, content) };

            // The large square takes the diagonal D_UNIT2 as its size and a π/4 pre-rotation. The
            // rhomboid passes false where the Tangram rhomboid passes true, and it uses diagonal
            // sizes.
            if (this == PYTHAGORAS)
                return new TanShape[]{ 
                    new TanShapeTriangle(D_UNIT, D_UNIT2, this, "LargeTriangle", spriteCenter, new Vector2(UNIT2 - ((D_TRI_OFFSET / ROOT2) * 2 ), UNIT2 + ((D_TRI_OFFSET/ROOT2)*2)), MathHelper.Pi*3/4, content),
                    new TanShapeTriangle(D_UNIT, D_UNIT2, this, "LargeTriangle", spriteCenter, new Vector2(UNIT2 - ((D_TRI_OFFSET/ROOT2)*2), UNIT2 + ((D_TRI_OFFSET/ROOT2)*2)), MathHelper.Pi*3/4, content),
                    new TanShapeTriangle(UNIT, UNIT2, this, "SmallTriangle", spriteCenter, new Vector2(UNIT2, TRI_OFFSET * 2f), MathHelper.PiOver2, content), 
                    new TanShapeTriangle(UNIT, UNIT2, this, "SmallTriangle", spriteCenter, new Vector2(UNIT2, TRI_OFFSET * 2f), MathHelper.PiOver2, content), 
                    new TanShapeSquare(D_UNIT2, D_UNIT2, this, "LargeSquare", spriteCenter, new Vector2(UNIT2, UNIT2), MathHelper.Pi / 4, content), 
                    new TanShapeSquare(UNIT2, UNIT2, this, "SmallSquare", spriteCenter, new Vector2(UNIT2, UNIT2), 0.0f, content),
                    new TanShapeRhomboid(D_UNIT, D_UNIT3, false, this, "Rhomboid", spriteCenter, new Vector2(UNIT2, UNIT4), MathHelper.Pi / 4, content) };

            // The two small points differ only in their bool argument and sprite name. The peak's
            // 20 by 30 size is what the roof test in TanShapePeak relies on.
            if (this == CROSSBREAKER)
                return new TanShape[]{
                    new TanShapeTriangle(D_UNIT, D_UNIT2, this, "Triangle", spriteCenter, new Vector2(UNIT2 - ((D_TRI_OFFSET/ROOT2)*2), UNIT2 + ((D_TRI_OFFSET/ROOT2)*2)), MathHelper.Pi*3/4, content),
                    new TanShapeTriangle(D_UNIT, D_UNIT2, this, "Triangle", spriteCenter, new Vector2(UNIT2 - ((D_TRI_OFFSET/ROOT2)*2), UNIT2 + ((D_TRI_OFFSET/ROOT2)*2)), MathHelper.Pi*3/4, content),
                    new TanShapePoint(D_UNIT, D_UNIT3, D_UNIT, false, this, "LargePoint", spriteCenter, new Vector2(UNIT2,UNIT4), -MathHelper.Pi*3/4, content),
                    new TanShapePoint(D_UNIT, D_UNIT2, D_UNIT, true, this, "MediumPoint", spriteCenter, new Vector2(UNIT3,UNIT3), MathHelper.Pi*3/4, content),
                    new TanShapePoint(UNIT, UNIT2, UNIT, true, this, "SmallPointRightHanded", spriteCenter, new Vector2(UNIT, UNIT2), 0.0f, content),
                    new TanShapePoint(UNIT, UNIT2, UNIT, false, this, "SmallPointLeftHanded", spriteCenter, new Vector2(UNIT, UNIT2), 0.0f, content),
                    new TanShapePeak(UNIT2, UNIT3, this, "Peak", spriteCenter, new Vector2(UNIT2,UNIT3), 0.0f, content)  };

            // Reached only if an instance had no branch above; callers would get null and fail
            // when they index it.
            return null;
        }

        /// <summary>
        /// Creates the seven tans for this kind. The shapes must come from getTanShapes for the
        /// same kind, because tan i takes shapes[i] and the names are paired by position. After its
        /// name, each tan gets two coordinates and a Z angle that set its starting layout.
        /// </summary>
        public Tan[] getTans(TangramGame myGame, TanShape[] shapes)
        {
            // With UNIT at 10, the first large triangle sits at (-13.33, 0) and the medium one at
            // (13.33, -13.33), turned by -π/4. The rhomboid's 3·5 is 15, which is 1.5 UNIT written
            // as a literal.
            if (this == TANGRAM)
                return new Tan[]{
                    new Tan(myGame, this, "LargeTriangle", -1.0f * 4.0f * UNIT / 3.0f   , 0.0f * UNIT , 0.0f                          , shapes[0]),
                    new Tan(myGame, this, "LargeTriangle", 0.0f                         , 4.0f * UNIT / 3.0f , -1f * MathHelper.PiOver2   , shapes[1]),
                    new Tan(myGame, this, "MediumTriangle", 1.0f * 4.0f * UNIT / 3.0f   , -1.0f * 4.0f * UNIT / 3.0f , -1f * MathHelper.PiOver4,shapes[2]),
                    new Tan(myGame, this, "SmallTriangle", -UNIT                           , -1.0f * 5.0f * UNIT / 3.0f , MathHelper.PiOver2 , shapes[3]), 
                    new Tan(myGame, this, "SmallTriangle", 2.0f * UNIT / 3.0f             , 0.0f , MathHelper.Pi       , shapes[4]), 
                    new Tan(myGame, this, "Square", 0.0f                                , -1f * UNIT                    , 0.0f                  , shapes[5]),
                    new Tan(myGame, this, "Rhomboid", 3.0f * 5.0f  , 5.0f               , 0.0f                       , shapes[6]) };
                    
            // The small square's y of 2·5 equals UNIT only while UNIT is 10.
            if (this == PYTHAGORAS)
                return new Tan[]{
                    new Tan(myGame, this, "LargeTriangle", -1.0f * 4.0f * UNIT / 3.0f   , 2.0f * UNIT / 3, MathHelper.Pi*5/4, shapes[0]),
                    new Tan(myGame, this, "LargeTriangle", 1.0f * 4.0f * UNIT / 3.0f    , -1.0f * 4.0f * UNIT / 3.0f , -1f * MathHelper.PiOver4   , shapes[1]),
                    new Tan(myGame, this, "SmallTriangle", -UNIT                         , 5.0f * UNIT / 3.0f , -1f * MathHelper.PiOver2           , shapes[2]),
                    new Tan(myGame, this, "SmallTriangle", UNIT                         , 5.0f * UNIT / 3.0f  , -1f * MathHelper.PiOver2            , shapes[3]), 
                    new Tan(myGame, this, "LargeSquare", -UNIT                           , -1f * UNIT                      ,MathHelper.Pi / 4,shapes[4]), 
                    new Tan(myGame, this, "SmallSquare", 0.0f                           , 2f * 5.0f                , 0.0f                 , shapes[5]),
                    new Tan(myGame, this, "Rhomboid", UNIT                              , 0.0f                     , -1f * MathHelper.PiOver4, shapes[6]) };

            // The two triangles mirror each other about x = 0 at y = 11·10/6, about 18.33, and the
            // small points mirror each other at x = ±15. The medium point's angle is -3π/4.
            if (this == CROSSBREAKER)
                return new Tan[]{
                    new Tan(myGame, this, "Triangle", -1.0f * 4.0f * UNIT / 3.0f      , 11.0f * UNIT / 6 , 3 * MathHelper.PiOver4, shapes[0]),
                    new Tan(myGame, this, "Triangle", 1.0f * 4.0f * UNIT / 3.0f       , 11.0f * UNIT / 6 ,MathHelper.PiOver4, shapes[1]),
                    new Tan(myGame, this, "LargePoint", -UNIT                           ,1f * UNIT / 2, 3f*MathHelper.PiOver4         , shapes[2]),
                    new Tan(myGame, this, "MediumPoint", 15f                            , 0.0f,-1f*MathHelper.PiOver2-1f*MathHelper.PiOver4                  , shapes[3]),
                    new Tan(myGame, this, "SmallPointRightHanded", -15.0f               , -1.5f * UNIT ,  0.0f, shapes[4]), 
                    new Tan(myGame, this, "SmallPointLeftHanded", 15.0f                 , -1.5f * UNIT , 0.0f                 , shapes[5]),
                    new Tan(myGame, this, "Peak", 0.0f                                  , -1f * UNIT                        ,0.0f         , shapes[6]) };

            return null;
        }

        /// <summary>
        /// Builds one container holding a move for every tan and Z rotations for some of them.
        /// Every call uses the same pair of arguments, 0.5 and 0.75, and every move target has a z
        /// of 0. The tans must hold at least seven entries in getTans order, since they are indexed
        /// directly.
        /// </summary>
        public AnimationContainer getShuffleAnimations(Tan[] tans)
        {
            // If no branch matches, this container is returned empty rather than null.
            AnimationContainer container = new AnimationContainer();

            // Tangram turns only the square and rhomboid, passing a literal 0 where Pythagoras and
            // Crossbreaker pass getRotation; 0 is the angle getTans gave both tans. Pythagoras
            // turns tans 0, 5 and 6. Crossbreaker turns every tan except the peak at index 6.
            if (this == TANGRAM)
            {
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[0], 0.5f, 0.75f, new Vector3(-65f, 0f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[1], 0.5f, 0.75f, new Vector3(-30f, 33f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[2], 0.5f, 0.75f, new Vector3(64f, -33f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[3], 0.5f, 0.75f, new Vector3(-61.5f, -36f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[4], 0.5f, 0.75f, new Vector3(67f, 0f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[5], 0.5f, 0.75f, new Vector3(0f, -33f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[6], 0.5f, 0.75f, new Vector3(30f, 35f, 0f));

                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[5], 0.5f, 0.75f, 0, MathHelper.PiOver4);
                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[6], 0.5f, 0.75f, 0, MathHelper.PiOver2);
            }
            else if (this == PYTHAGORAS)
            {
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[0], 0.5f, 0.75f, new Vector3(-65f, 0f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[1], 0.5f, 0.75f, new Vector3(64f, -33f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[2], 0.5f, 0.75f, new Vector3(-30f, 37f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[3], 0.5f, 0.75f, new Vector3(30f, 37f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[4], 0.5f, 0.75f, new Vector3(-61.5f, -34f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[5], 0.5f, 0.75f, new Vector3(67f, 0f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[6], 0.5f, 0.75f, new Vector3(0f, -33f, 0f));

                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[0], 0.5f, 0.75f, tans[0].getRotation(RotateAnimation3D.Axis.Z), -MathHelper.PiOver4);
                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[5], 0.5f, 0.75f, 0, MathHelper.PiOver4);
                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[6], 0.5f, 0.75f, tans[6].getRotation(RotateAnimation3D.Axis.Z), -MathHelper.PiOver4);
            }
            else if (this == CROSSBREAKER)
            {
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[0], 0.5f, 0.75f, new Vector3(-30f, 35f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[1], 0.5f, 0.75f, new Vector3(30f, 35f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[2], 0.5f, 0.75f, new Vector3(-67f, 0f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[3], 0.5f, 0.75f, new Vector3(67f, 0f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[4], 0.5f, 0.75f, new Vector3(-61.5f, -37f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[5], 0.5f, 0.75f, new Vector3(64f, -37f, 0f));
                ((MoveAnimation3D)container.add(new MoveAnimation3D())).move(tans[6], 0.5f, 0.75f, new Vector3(0f, -28f, 0f));

                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[0], 0.5f, 0.75f, tans[0].getRotation(RotateAnimation3D.Axis.Z), -MathHelper.PiOver4);
                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[1], 0.5f, 0.75f, tans[1].getRotation(RotateAnimation3D.Axis.Z), MathHelper.PiOver4);
                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[2], 0.5f, 0.75f, tans[2].getRotation(RotateAnimation3D.Axis.Z), MathHelper.PiOver4);
                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[3], 0.5f, 0.75f, tans[3].getRotation(RotateAnimation3D.Axis.Z), -MathHelper.PiOver4);
                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[4], 0.5f, 0.75f, tans[4].getRotation(RotateAnimation3D.Axis.Z), -MathHelper.PiOver2);
                ((RotateAnimation3D)container.add(new RotateAnimation3D(RotateAnimation3D.Axis.Z))).
                    rotateBy(tans[5], 0.5f, 0.75f, tans[5].getRotation(RotateAnimation3D.Axis.Z), MathHelper.PiOver2);
            }

            // The caller receives every animation added above in a single container.
            return container;
        }
    }
}
