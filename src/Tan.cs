/*
 * A tangram piece that keeps its 3D model, its TanShape and two marker quads in step: the setPos
 * and setRotation overrides pass position and Z rotation on to the shape and both markers. The
 * model's height is worked out from the no-drop and flipped flags, so NoDrop and flip call setPos
 * again after changing state. Rotation builds up in an unsnapped angle and is shown snapped to
 * 5-degree steps. Colour follows selection and no-drop state until setCurrentPatternSolved
 * replaces every colour. getValuesAsString turns position, rotation steps and flip state into one
 * line of text.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib.Animation;
using GameLib.Scene;
using Tangram.Shapes;

namespace Tangram
{
	public class Tan : Model3D
	{
        /// <summary>
        /// The second vector of each colour is scaled to a tenth of the values listed.
        /// </summary>
        private static readonly ModelColor STANDARD_COLOR = new ModelColor(new Vector3(0.26f, 0.26f, 0.52f), new Vector3(0.44f, 0.44f, 0.88f) / 10, new Vector3(0.8f, 0.8f, 1f), Vector3.Zero);
        private static readonly ModelColor SELECTED_COLOR = new ModelColor(new Vector3(0.33f, 1f, 0.33f), new Vector3(0.08f, 1f, 0.08f) / 10, new Vector3(0.88f, 1f, 0.88f),  Vector3.Zero);
        private static readonly ModelColor NODROP_COLOR = new ModelColor(new Vector3(1f, 0.33f, 0.33f), new Vector3(1f, 0.08f, 0.08f) / 10, new Vector3(1f, 0.88f, 0.88f), Vector3.Zero);
		private static readonly ModelColor SOLVED_COLOR = new ModelColor(new Vector3(0.85f, 0.79f, 0.05f), new Vector3(0.95f, 0.97f, 0.1f) / 10, new Vector3(1f, 1f, 0.79f), Vector3.Zero);
        /// <summary>
        /// Lift added to the model's z while no-drop is set; the no-drop marker also sits this far
        /// above the selected marker (1.11 against 1.01).
        /// </summary>
        public static readonly float NO_DROP_Z_POS = 0.1f;
        public static readonly float FLIPPED_Z_OFFSET = 1f;
        /// <summary>
        /// One raster step is 5 degrees in radians, about 0.0873; rotations snap to whole multiples
        /// of it.
        /// </summary>
        public static readonly float ROTATION_RASTER = MathHelper.ToRadians(5);

	    /// <summary>
	    /// Per-instance copies, so setCurrentPatternSolved can replace them without changing the
	    /// static defaults.
	    /// </summary>
	    private ModelColor mStandardColor = STANDARD_COLOR;
        private ModelColor mSelectedColor = SELECTED_COLOR;
        private ModelColor mNoDropColor = NODROP_COLOR;
	    /// <summary>
	    /// The unsnapped sum of all addRotation input. Small steps add up here, so they are not
	    /// lost to rounding: three additions of 0.03 give 0.09, which rounds to one step of 0.0873,
	    /// while each 0.03 alone would round to zero.
	    /// </summary>
	    private float mRealRotation;

		private TexturedQuad mSelectedImage;
		private TexturedQuad mNoDropImage;

		private bool mSelected;
	    private TanShape mShape;
		public TanShape Shape { get { return mShape; } }

		private bool mNoDrop;
        public bool NoDrop
        {
            get { return mNoDrop; }
            // Acts only when the value changes. The flag is set before setPos because setPos
            // ignores the z it is given and recomputes it from mNoDrop. Clearing the flag restores
            // the selected colour, not the standard one.
            set 
    		{
    			if (value)
                {
                    if (!mNoDrop)
                    {
                        mNoDrop = true;
                        setPos(Pos.X, Pos.Y, 0f);
                        Color = mNoDropColor;
                    }
                }
    			else
                {
                    if (mNoDrop)
                    {
                        mNoDrop = false;
                        setPos(Pos.X, Pos.Y, 0f);
                        Color = mSelectedColor;
                    }
                }
    		}
        }
        
		/// <summary>
		/// The model path is built from the puzzle type's name and the piece name. mShape and both
		/// markers must exist before setPos runs, because setPos reads and updates all three.
		/// </summary>
		public Tan(TangramGame myGame, PuzzleType type, string tanName, float x, float y, float rotation, TanShape shape)
			: base(myGame.Content, @"Models\" + type.Name + @"\" + tanName, myGame.Projection, myGame.GraphicsDevice)
		{
            mShape = shape;
            
		    mSelectedImage = new TexturedQuad(new Vector3(x, y, 1.01f), 5f, 5f, @"Images\tileMarker");
            mSelectedImage.loadContent(myGame.GraphicsDevice, myGame.Content, myGame.Projection);
            mNoDropImage = new TexturedQuad(new Vector3(x, y, 1.01f + NO_DROP_Z_POS), 5f, 5f, @"Images\noDropTileMarker");
            mNoDropImage.loadContent(myGame.GraphicsDevice, myGame.Content, myGame.Projection);
            
            setPreferPerPixelLighting(true);
            Color = mStandardColor;
            setPos(x, y, 0f);
            setRotation(RotateAnimation3D.Axis.Z, rotation);
		}
        
  		/// <summary>
  		/// A marker is drawn only while the piece is selected, and the no-drop marker takes the
  		/// place of the selected one.
  		/// </summary>
  		public override void draw(GraphicsDevice graphics, Matrix view, BoundingFrustum boundingFrustum)
  		{
			base.draw(graphics, view, boundingFrustum);
			
  			if (mSelected)
  			{
        		if (mNoDrop)
        			mNoDropImage.draw(graphics, view, boundingFrustum);
            	else
            		mSelectedImage.draw(graphics, view, boundingFrustum);
            }
   		}

        /// <summary>
        /// On deselect, NoDrop is cleared first, which lowers the piece and sets the selected
        /// colour; the standard colour then replaces it.
        /// </summary>
        public void setSelected(bool selected)
        {
            if (selected)
                Color = (mNoDrop ? mNoDropColor : mSelectedColor);
            else
            {
                if (mNoDrop)
                    NoDrop = false;

                Color = mStandardColor;
            }
            mSelected = selected;
        }

    	/// <summary>
    	/// The instance colours are overwritten, so later selection and no-drop changes keep
    	/// showing the solved colour.
    	/// </summary>
    	public void setCurrentPatternSolved() 
    	{
    		Color = SOLVED_COLOR;
    		mStandardColor =  SOLVED_COLOR;
    		mSelectedColor =  SOLVED_COLOR;
    		mNoDropColor =  SOLVED_COLOR;
    	}
    	
    	/// <summary>
    	/// Returns false and changes nothing for a shape that cannot flip. setPos runs after the
    	/// shape flips so the flipped z offset applies. base.setRotation is called so the real
    	/// rotation and the shape's Z rotation stay as they are.
    	/// </summary>
    	public bool flip()
        {
            if (mShape.Flippable)
            {
                mShape.flip();
                setPos(Pos.X, Pos.Y, 0f);
                if (mShape.Flipped)
                    base.setRotation(RotateAnimation3D.Axis.X_AXIS, MathHelper.Pi);
                else
    			    base.setRotation(RotateAnimation3D.Axis.X_AXIS, 0);
                return true;
			}
			return false;
        }
        
        /// <summary>
        /// Whole raster steps in the real rotation: 0.2 rad / 0.0873 = 2.29, which rounds to 2.
        /// </summary>
        public int getRasterRotation()
        {
            return (int)System.Math.Round(mRealRotation / ROTATION_RASTER);
        }
        
        public void addRotation(float value)
        {
            mRealRotation += value;
            // Snaps the sum to the nearest step, so the model, shape and markers only ever show
            // multiples of 5 degrees.
            float rasterRotation = (float)System.Math.Round(mRealRotation / ROTATION_RASTER) * ROTATION_RASTER;
            
            base.setRotation(RotateAnimation3D.Axis.Z, rasterRotation); // update model rotation
            mShape.Rotation = rasterRotation; // update shape rotation

            mSelectedImage.setRotation(RotateAnimation3D.Axis.Z, rasterRotation);
            mNoDropImage.setRotation(RotateAnimation3D.Axis.Z, rasterRotation);
        }

		public override void setPos(float x, float y, float z)
		{
			// The z argument is replaced: no-drop plus flipped gives 0.1 + 1 = 1.1, neither gives
			// 0. The markers keep their own z.
			z = (mNoDrop ? NO_DROP_Z_POS : 0f) + (mShape.Flipped ? FLIPPED_Z_OFFSET : 0f);

            base.setPos(x, y, z);
			mShape.Pos = new Vector2(x, y);
	        mSelectedImage.Pos = new Vector3(x, y, mSelectedImage.Pos.Z);
	        mNoDropImage.Pos =   new Vector3(x, y, mNoDropImage.Pos.Z);
		}

        /// <summary>
        /// Sets an absolute, unsnapped angle and resets the running sum to it. The shape and both
        /// markers take this angle as a Z rotation whatever axis is passed.
        /// </summary>
        public override void setRotation(RotateAnimation3D.Axis axis, float rotation)
        {
            base.setRotation(axis, rotation);
            mRealRotation = rotation;
            mShape.Rotation = rotation;
            mSelectedImage.setRotation(RotateAnimation3D.Axis.Z, rotation);
            mNoDropImage.setRotation(RotateAnimation3D.Axis.Z, rotation);
        }

    	/// <summary>
    	/// The fields are separated by ';' and the floats use the invariant culture, so the decimal
    	/// mark is a dot. For example, Pos (12.5, 3), offsets (2, 1) and rotation 0.2 give
    	/// "10.5;2;2;False".
    	/// </summary>
    	public string getValuesAsString(float offsetX, float offsetY)
    	{
			return (Pos.X - offsetX).ToString(CultureInfo.InvariantCulture)
				+ ";" + (Pos.Y - offsetY).ToString(CultureInfo.InvariantCulture)
				+ ";" + getRasterRotation()
				+ ";" + mShape.Flipped;
		}
	}
}
