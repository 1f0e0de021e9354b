// Stand-in for XNA 3.1: Model, its bones and meshes, and the BasicEffect of each mesh part, as read from a placeholder model asset. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Model
    {
        public Model(ReadOnlyCollection<ModelBone> bones, ReadOnlyCollection<ModelMesh> meshes)
        {
            Bones = bones;
            Meshes = meshes;
        }

        public ReadOnlyCollection<ModelBone> Bones { get; private set; }
        public ReadOnlyCollection<ModelMesh> Meshes { get; private set; }
        public ModelBone Root { get { return Bones[0]; } }
        public object Tag { get; set; }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                destinationBoneTransforms[i] = bone.Parent == null ? bone.Transform : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }

    public class ModelBone
    {
        public ModelBone(string name, int index, ModelBone parent, Matrix transform)
        {
            Name = name;
            Index = index;
            Parent = parent;
            Transform = transform;
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
        public ModelBone Parent { get; private set; }
        public Matrix Transform { get; set; }
    }

    /// <summary>
    /// Has no Draw method, unlike XNA's ModelMesh, whose Draw renders each part with its effect.
    /// </summary>
    public class ModelMesh
    {
        public ModelMesh(string name, ModelBone parentBone, ReadOnlyCollection<ModelMeshPart> meshParts)
        {
            Name = name;
            ParentBone = parentBone;
            MeshParts = meshParts;
        }

        public string Name { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public ReadOnlyCollection<ModelMeshPart> MeshParts { get; private set; }
        public object Tag { get; set; }
        /// <summary>
        /// VertexBuffer and IndexBuffer are never assigned, so they stay null here; a mesh that XNA
        /// loads from content has both.
        /// </summary>
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
    }

    public class ModelMeshPart
    {
        public ModelMeshPart(Effect effect)
        {
            Effect = effect;
        }

        public Effect Effect { get; set; }
        public object Tag { get; set; }

        // プレースホルダーのモデルには頂点がない
        public int NumVertices { get; private set; }
        public int BaseVertex { get; private set; }
        public int StartIndex { get; private set; }
        public int PrimitiveCount { get; private set; }
        public int StreamOffset { get; private set; }
        public int VertexStride { get; private set; }
        public VertexDeclaration VertexDeclaration { get; private set; }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice graphicsDevice) : base(graphicsDevice)
        {
        }

        public Texture2D Texture { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 EmissiveColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public float SpecularPower { get; set; }
    }
}
