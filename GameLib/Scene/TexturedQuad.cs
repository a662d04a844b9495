/*
 * The quad is built once in the constructor as four vertices around the origin. loadContent must
 * run before draw, because it creates the BasicEffect that holds the texture and projection. draw
 * skips the quad when its bounding sphere is outside the frustum. Otherwise it sets the world
 * matrix from the X and Z rotations and the position, then draws two triangles in each effect
 * pass.
 */
using GameLib.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Scene
{
    /// <summary>
    /// A textured rectangle in the XY plane (facing +Z), centred on its position.
    /// </summary>
    public class TexturedQuad
    {
        private readonly string mTextureAsset;
        private readonly VertexPositionTexture[] mVertices;
        private readonly float mRadius;
        private BasicEffect mEffect;
        private float mRotationX;
        private float mRotationZ;

        public Vector3 Pos { get; set; }

        public TexturedQuad(Vector3 pos, float width, float height, string textureAsset)
        {
            Pos = pos;
            mTextureAsset = textureAsset;
            float w = width / 2f, h = height / 2f;
            // The radius is half the diagonal, so the sphere covers the quad at any rotation.
            // Example: width 4 and height 2 give sqrt(2² + 1²) ≈ 2.24.
            mRadius = new Vector2(w, h).Length();
            // The order top-left, top-right, bottom-left, bottom-right forms a two-triangle strip.
            // Texture v grows downward, so the image's top row lies at +y.
            mVertices = new VertexPositionTexture[]
            {
                new VertexPositionTexture(new Vector3(-w, h, 0f), new Vector2(0f, 0f)),
                new VertexPositionTexture(new Vector3(w, h, 0f), new Vector2(1f, 0f)),
                new VertexPositionTexture(new Vector3(-w, -h, 0f), new Vector2(0f, 1f)),
                new VertexPositionTexture(new Vector3(w, -h, 0f), new Vector2(1f, 1f)),
            };
        }

        public void loadContent(GraphicsDevice graphics, ContentManager content, Matrix projection)
        {
            mEffect = new BasicEffect(graphics);
            mEffect.TextureEnabled = true;
            mEffect.Texture = content.Load<Texture2D>(mTextureAsset);
            mEffect.Projection = projection;
        }

        public void setRotation(RotateAnimation3D.Axis axis, float rotation)
        {
            if (axis == RotateAnimation3D.Axis.X_AXIS)
                mRotationX = rotation;
            else
                mRotationZ = rotation;
        }

        public void draw(GraphicsDevice graphics, Matrix view, BoundingFrustum boundingFrustum)
        {
            if (boundingFrustum != null
                && boundingFrustum.Contains(new BoundingSphere(Pos, mRadius)) == ContainmentType.Disjoint)
                return;
            // There is no scale, because the size is fixed by the vertices. The quad is rotated
            // about X, then about Z, then moved to Pos.
            mEffect.World = Matrix.CreateRotationX(mRotationX) * Matrix.CreateRotationZ(mRotationZ)
                * Matrix.CreateTranslation(Pos);
            mEffect.View = view;
            graphics.BlendState = BlendState.NonPremultiplied;
            // DepthRead tests against the depth buffer but does not write to it, so the quad does
            // not block anything drawn after it. CullNone shows both faces.
            graphics.DepthStencilState = DepthStencilState.DepthRead;
            graphics.RasterizerState = RasterizerState.CullNone;
            graphics.SamplerStates[0] = SamplerState.LinearClamp;
            foreach (EffectPass pass in mEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Four vertices in a triangle strip give two triangles.
                graphics.DrawUserPrimitives(PrimitiveType.TriangleStrip, mVertices, 0, 2);
            }
        }
    }
}
