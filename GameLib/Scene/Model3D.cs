/*
 * ModelColor holds material colours. Model3D loads a model from content and draws each mesh
 * through its BasicEffects. draw builds the world matrix as scale, then rotation about X, then
 * about Z, then translation. It combines that with each mesh's absolute bone transform and skips
 * meshes whose transformed bounding sphere lies wholly outside the frustum. It then sets matrices,
 * lighting, colours and alpha on every BasicEffect before drawing the mesh. Setters only store
 * state; effects that are not BasicEffect keep whatever parameters they already had.
 */
using GameLib.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Scene
{
    /// <summary>
    /// Material colours a Model3D gives its BasicEffects.
    /// </summary>
    public class ModelColor
    {
        public Vector3 Diffuse { get; private set; }
        public Vector3 Emissive { get; private set; }
        public Vector3 Specular { get; private set; }
        /// <summary>
        /// Ambient light colour (replaces the one of the default lighting).
        /// </summary>
        public Vector3 Ambient { get; private set; }

        public ModelColor(Vector3 diffuse, Vector3 emissive, Vector3 specular, Vector3 ambient)
        {
            Diffuse = diffuse;
            Emissive = emissive;
            Specular = specular;
            Ambient = ambient;
        }
    }

    /// <summary>
    /// A model from the content, drawn with BasicEffect default lighting at a position, with a
    /// rotation about X then Z, a uniform scale and an alpha.
    /// </summary>
    public class Model3D : AlphaAnimationTarget, ScaleAnimationTarget
    {
        protected Model mModel;
        protected Matrix mProjection;
        private Matrix[] mBones;
        private Vector3 mPos;
        private float mRotationX;
        private float mRotationZ;
        private float mScale = 1f;
        private float mAlpha = 1f;
        private ModelColor mColor;
        private bool mPreferPerPixelLighting;

        public Model3D(ContentManager content, string modelAsset, Matrix projection, GraphicsDevice graphics)
        {
            mModel = content.Load<Model>(modelAsset);
            // One matrix per bone, sized once here and refilled by CopyAbsoluteBoneTransformsTo on
            // each draw.
            mBones = new Matrix[mModel.Bones.Count];
            mProjection = projection;
        }

        public Vector3 Pos
        {
            get { return mPos; }
        }

        /// <summary>
        /// Material colours; null keeps the model's own.
        /// </summary>
        public ModelColor Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public float Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        public float Alpha
        {
            get { return mAlpha; }
            set { mAlpha = value; }
        }

        public void setPreferPerPixelLighting(bool prefer)
        {
            mPreferPerPixelLighting = prefer;
        }

        public virtual void setPos(float x, float y, float z)
        {
            mPos = new Vector3(x, y, z);
        }

        public virtual void setRotation(RotateAnimation3D.Axis axis, float rotation)
        {
            // Any axis other than X_AXIS sets the Z rotation.
            if (axis == RotateAnimation3D.Axis.X_AXIS)
                mRotationX = rotation;
            else
                mRotationZ = rotation;
        }

        public float getRotation(RotateAnimation3D.Axis axis)
        {
            return axis == RotateAnimation3D.Axis.X_AXIS ? mRotationX : mRotationZ;
        }

        /// <summary>
        /// Draws the model (nothing when invisible or outside the frustum).
        /// </summary>
        public virtual void draw(GraphicsDevice graphics, Matrix view, BoundingFrustum boundingFrustum)
        {
            // An alpha of 0 or below draws nothing; values above 1 are clamped to 1 further down.
            if (mAlpha <= 0f)
                return;
            // Matrices apply left to right: the model is scaled, turned about X, turned about Z,
            // then moved to mPos. Example: scale 2, no rotation and pos (1,0,0) take local (1,0,0)
            // to (3,0,0).
            Matrix world = Matrix.CreateScale(mScale) * Matrix.CreateRotationX(mRotationX)
                * Matrix.CreateRotationZ(mRotationZ) * Matrix.CreateTranslation(mPos);
            // Alpha blending is used only while partly transparent. Depth testing and writing stay
            // on through DepthStencilState.Default in both cases.
            graphics.BlendState = mAlpha < 1f ? BlendState.AlphaBlend : BlendState.Opaque;
            graphics.DepthStencilState = DepthStencilState.Default;
            graphics.RasterizerState = RasterizerState.CullCounterClockwise;
            mModel.CopyAbsoluteBoneTransformsTo(mBones);
            foreach (ModelMesh mesh in mModel.Meshes)
            {
                // The bone transform comes first, so each mesh keeps its offset within the model
                // before the whole model is placed.
                Matrix meshWorld = mBones[mesh.ParentBone.Index] * world;
                // A null frustum turns culling off. A sphere that is only partly inside is still
                // drawn.
                if (boundingFrustum != null
                    && boundingFrustum.Contains(mesh.BoundingSphere.Transform(meshWorld)) == ContainmentType.Disjoint)
                    continue;
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basic = effect as BasicEffect;
                    if (basic == null)
                        continue;
                    basic.World = meshWorld;
                    basic.View = view;
                    basic.Projection = mProjection;
                    // Default lighting is enabled on every draw, and mColor is applied after it.
                    // That order lets its Ambient replace the ambient colour that
                    // EnableDefaultLighting sets.
                    basic.EnableDefaultLighting();
                    basic.PreferPerPixelLighting = mPreferPerPixelLighting;
                    if (mColor != null)
                    {
                        basic.DiffuseColor = mColor.Diffuse;
                        basic.EmissiveColor = mColor.Emissive;
                        basic.SpecularColor = mColor.Specular;
                        basic.AmbientLightColor = mColor.Ambient;
                    }
                    basic.Alpha = MathHelper.Clamp(mAlpha, 0f, 1f);
                }
                mesh.Draw();
            }
        }
    }
}
