/*
 * Loads a field model and draws it through an effect passed in by the caller, not through the
 * model's own BasicEffects. The constructor copies each mesh part's BasicEffect material into a
 * PartEffectParam kept in the part's Tag. Update refreshes the absolute bone matrices, and Draw
 * combines each mesh's bone matrix with the outside Transform, then sends the stored material and
 * geometry to the effect part by part. Update must run at least once before Draw, because the bone
 * array starts out as all-zero matrices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;
using Microsoft.Xna.Framework.Content;
using OctagonLibrary.Character;

namespace Octagon.PlayGame
{
    public class FieldSurface
    {
        Model model;
        Matrix[] transforms;

        /// <summary>
        /// The whole array goes to the effect's World parameter, but Draw fills only element 0,
        /// once per mesh.
        /// </summary>
        Matrix[] worldmat = new Matrix[4];
        float fieldscale = 1.0f;

        /// <summary>
        /// World placement of the whole model, applied after each bone matrix; it can be set from
        /// outside but not read.
        /// </summary>
        Matrix transform = Matrix.Identity;
        public Matrix Transform
        {
            set { transform = value; }
        }
        public bool IsDraw
        {
            set { isdraw = value; }
            get { return isdraw; }
        }
        bool isdraw = true;

        /// <summary>
        /// Used in Draw in place of the texture for mesh parts that have none.
        /// </summary>
        Texture blankTex;

        /// <summary>
        /// モデルをロードする
        /// </summary>
        /// <param name="FileName">モデルファイル名（Content.Loadの引数）</param>
        public FieldSurface(string FileName, ContentManager content,float scale)
        {
            model = content.Load<Model>(FileName);
            blankTex = content.Load<Texture>("model/blank");
            // One matrix per bone, indexed by bone index; Update fills it.
            transforms = new Matrix[model.Bones.Count];
            fieldscale = scale;

            //マテリアル情報のコピー（描画時に上書きされるのを防ぐ）
            foreach (ModelMesh mesh in model.Meshes)
            {
                for (int i = 0; i < mesh.MeshParts.Count; i++)
                {
                    ModelMeshPart part = mesh.MeshParts[i];
                    PartEffectParam m = new PartEffectParam();
                    part.Tag = m;
                    // The cast throws InvalidCastException if a part was loaded with an effect
                    // other than BasicEffect.
                    BasicEffect basiceffect = (BasicEffect)part.Effect;
                    m.Texture = basiceffect.Texture;
                    m.DiffuseColor = basiceffect.DiffuseColor;
                    m.EmissiveColor = basiceffect.EmissiveColor;
                    m.SpecularColor = basiceffect.SpecularColor;
                    m.SpecularPower = basiceffect.SpecularPower;
                }
            }
        }

        public void Update(GameTime gameTime)
        {
            model.CopyAbsoluteBoneTransformsTo(transforms);
          
        }

        /// <summary>
        /// 描画
        /// </summary>
        public void Draw(GameTime gameTime, EffectBase effect)
        {
            if (!isdraw) return;
            GraphicsDevice gd = GameMain.Instance.GraphicsDevice;
            foreach (ModelMesh mesh in model.Meshes)
            {
               
                // Bone matrix first, then Transform: the mesh is placed within the model, then the
                // model within the world.
                worldmat[0] = transforms[mesh.ParentBone.Index] * transform;
                effect.CommonParam.World.SetValue(worldmat);
                gd.Indices = mesh.IndexBuffer;

                for (int i = 0; i < mesh.MeshParts.Count; i++)
                {
                    ModelMeshPart part = mesh.MeshParts[i];
                    PartEffectParam material = (PartEffectParam)part.Tag;
                    
                    //シェーダに情報を設定
                    if (material.Texture == null)
                    {
                        effect.CommonParam.Texture.SetValue(blankTex);
                    }
                    else
                    {
                        effect.CommonParam.Texture.SetValue(material.Texture);
                    }
                    
                    // Ambient is also given the diffuse color, since the constructor copies no
                    // separate ambient value.
                    effect.CommonParam.Ambient.SetValue(material.DiffuseColor);
                    effect.CommonParam.Diffuse.SetValue(material.DiffuseColor);
                    effect.CommonParam.Emissive.SetValue(material.EmissiveColor);
                    effect.CommonParam.Specular.SetValue(material.SpecularColor);
                    effect.CommonParam.SpecularPower.SetValue(material.SpecularPower);

                    // Sends the parameter values set above to the device before this part is
                    // drawn.
                    effect.CommitChanges();

                    // Parts with no vertices are skipped, though their parameters were still
                    // committed.
                    if (part.NumVertices > 0)
                    {
                        gd.VertexDeclaration = part.VertexDeclaration;
                        gd.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                        gd.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    }
                }
            }
        }

    }
}
