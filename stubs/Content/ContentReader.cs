// Stand-in for XNA 3.1: ContentReader, reading an asset written as plain UTF-8 text: a stream of values separated by
// white space, read in exactly the order the readers ask for them.
// - '#' starts a comment to the end of the line; strings are in double quotes (\" and \\ escapes); null is a null object;
//   numbers in invariant culture; true/false; enum values by member name.
// - Vector2/3/4, Rectangle (x y width height), Color (r g b a), Matrix (16 numbers, M11..M44), TimeSpan (milliseconds).
// - T[], List<T>, IList<T>: a count, then the items. Dictionary<K,V>, IDictionary<K,V>: a count, then key and value pairs.
// - A value declared as object, Texture or Effect begins with its type's name (Texture2D, List<SkinAttachData>, ...).
// - Blank placeholders for missing art: Texture2D (width height), TextureCube (size), SpriteFont (line spacing, spacing,
//   glyph width, glyph height), Effect (no values), Model (bones, meshes, Tag; see ReadModel).
// - Any other T is read by the project's own ContentTypeReader<T>, found by reflection, and written in braces { },
//   so that an object whose first value is null is told from a null object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Unlike XNA's ContentReader, which derives from BinaryReader and reads compiled .xnb data,
    /// this one derives from nothing and exposes only ContentManager, ReadObject&lt;T&gt; and
    /// ReadString, with no AssetName, typed reads such as ReadVector3, or shared-resource and
    /// external-reference reads.
    /// </summary>
    public sealed class ContentReader
    {
        static Dictionary<Type, ContentTypeReader> readers = new Dictionary<Type, ContentTypeReader>();
        static Dictionary<string, Type> typeNames = new Dictionary<string, Type>();

        string assetName;
        string text;
        int position;
        GraphicsDevice graphicsDevice;

        internal ContentReader(ContentManager contentManager, string assetName, string text)
        {
            ContentManager = contentManager;
            this.assetName = assetName;
            this.text = text;
            IGraphicsDeviceService service = contentManager.ServiceProvider == null ? null
                : (IGraphicsDeviceService)contentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            graphicsDevice = service == null ? null : service.GraphicsDevice;
        }

        public ContentManager ContentManager { get; private set; }

        public T ReadObject<T>()
        {
            return (T)ReadObject(typeof(T));
        }

        public string ReadString()
        {
            return ReadObject<string>();
        }

        object ReadObject(Type type)
        {
            if (!type.IsValueType && PeekNull())
            {
                return null;
            }
            if (type == typeof(object) || type == typeof(Texture) || type == typeof(Effect))
            {
                type = FindType(NextToken());
            }
            if (type == typeof(string))
            {
                return NextToken();
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, NextToken());
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(NextToken(), type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Vector2))
            {
                return new Vector2(Float(), Float());
            }
            if (type == typeof(Vector3))
            {
                return new Vector3(Float(), Float(), Float());
            }
            if (type == typeof(Vector4))
            {
                return new Vector4(Float(), Float(), Float(), Float());
            }
            if (type == typeof(Rectangle))
            {
                return new Rectangle(ReadObject<int>(), ReadObject<int>(), ReadObject<int>(), ReadObject<int>());
            }
            if (type == typeof(Color))
            {
                return new Color(ReadObject<byte>(), ReadObject<byte>(), ReadObject<byte>(), ReadObject<byte>());
            }
            if (type == typeof(Matrix))
            {
                return new Matrix(Float(), Float(), Float(), Float(), Float(), Float(), Float(), Float(),
                    Float(), Float(), Float(), Float(), Float(), Float(), Float(), Float());
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.FromMilliseconds(ReadObject<double>());
            }
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), ReadObject<int>());
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(ReadObject(type.GetElementType()), i);
                }
                return array;
            }
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                Type[] arguments = type.GetGenericArguments();
                if (definition == typeof(List<>) || definition == typeof(IList<>))
                {
                    IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(arguments));
                    int count = ReadObject<int>();
                    for (int i = 0; i < count; i++)
                    {
                        list.Add(ReadObject(arguments[0]));
                    }
                    return list;
                }
                if (definition == typeof(Dictionary<,>) || definition == typeof(IDictionary<,>))
                {
                    IDictionary dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(arguments));
                    int count = ReadObject<int>();
                    for (int i = 0; i < count; i++)
                    {
                        dictionary.Add(ReadObject(arguments[0]), ReadObject(arguments[1]));
                    }
                    return dictionary;
                }
            }
            if (type == typeof(Texture2D))
            {
                return new Texture2D(graphicsDevice, ReadObject<int>(), ReadObject<int>());
            }
            if (type == typeof(TextureCube))
            {
                return new TextureCube(graphicsDevice, ReadObject<int>());
            }
            if (type == typeof(SpriteFont))
            {
                return new SpriteFont(ReadObject<int>(), Float(), ReadObject<int>(), ReadObject<int>());
            }
            if (type == typeof(Effect))
            {
                return new Effect(graphicsDevice);
            }
            if (type == typeof(Model))
            {
                return ReadModel();
            }
            Expect("{");
            object value = FindReader(type).ReadObject(this);
            Expect("}");
            return value;
        }

        void Expect(string brace)
        {
            string token = NextToken();
            if (token != brace)
            {
                throw new ContentLoadException(assetName + ": " + brace + " expected where " + token + " stands");
            }
        }

        // Model: a count of bones, each { name, parent index (-1 for none), transform }; a count of meshes, each
        // { name, parent bone index, a count of parts, each a BasicEffect's { texture or null, diffuse, emissive,
        // specular, specular power } }; then the Tag (an object, or null).
        Model ReadModel()
        {
            List<ModelBone> bones = new List<ModelBone>();
            int boneCount = ReadObject<int>();
            for (int i = 0; i < boneCount; i++)
            {
                string name = ReadObject<string>();
                int parent = ReadObject<int>();
                bones.Add(new ModelBone(name, i, parent < 0 ? null : bones[parent], ReadObject<Matrix>()));
            }
            List<ModelMesh> meshes = new List<ModelMesh>();
            int meshCount = ReadObject<int>();
            for (int i = 0; i < meshCount; i++)
            {
                string name = ReadObject<string>();
                ModelBone parentBone = bones[ReadObject<int>()];
                List<ModelMeshPart> parts = new List<ModelMeshPart>();
                int partCount = ReadObject<int>();
                for (int j = 0; j < partCount; j++)
                {
                    BasicEffect effect = new BasicEffect(graphicsDevice);
                    effect.Texture = ReadObject<Texture2D>();
                    effect.DiffuseColor = ReadObject<Vector3>();
                    effect.EmissiveColor = ReadObject<Vector3>();
                    effect.SpecularColor = ReadObject<Vector3>();
                    effect.SpecularPower = Float();
                    parts.Add(new ModelMeshPart(effect));
                }
                meshes.Add(new ModelMesh(name, parentBone, parts.AsReadOnly()));
            }
            Model model = new Model(bones.AsReadOnly(), meshes.AsReadOnly());
            model.Tag = ReadObject<object>();
            return model;
        }

        float Float()
        {
            return ReadObject<float>();
        }

        void SkipSpace()
        {
            while (position < text.Length && (char.IsWhiteSpace(text[position]) || text[position] == '#'))
            {
                if (text[position] == '#')
                {
                    while (position < text.Length && text[position] != '\n')
                    {
                        position++;
                    }
                }
                else
                {
                    position++;
                }
            }
        }

        bool PeekNull()
        {
            SkipSpace();
            if (string.CompareOrdinal(text, position, "null", 0, 4) == 0
                && (position + 4 == text.Length || char.IsWhiteSpace(text[position + 4]) || "#{}".IndexOf(text[position + 4]) >= 0))
            {
                position += 4;
                return true;
            }
            return false;
        }

        string NextToken()
        {
            SkipSpace();
            if (position >= text.Length)
            {
                throw new ContentLoadException(assetName + ": the data ends before the reader does");
            }
            StringBuilder token = new StringBuilder();
            if (text[position] == '"')
            {
                for (position++; position < text.Length && text[position] != '"'; position++)
                {
                    if (text[position] == '\\')
                    {
                        position++;
                    }
                    token.Append(text[position]);
                }
                position++;
                return token.ToString();
            }
            if (text[position] == '{' || text[position] == '}')
            {
                return text[position++].ToString();
            }
            while (position < text.Length && !char.IsWhiteSpace(text[position]) && "#{}".IndexOf(text[position]) < 0)
            {
                token.Append(text[position++]);
            }
            return token.ToString();
        }

        /// <summary>
        /// XNA takes each reader's type name from the .xnb header; here the first non-abstract
        /// exported class assignable to ContentTypeReader&lt;T&gt; for exactly this T, found among
        /// all loaded non-dynamic assemblies, is built with its parameterless constructor and kept
        /// in the static cache, so every later read of T, in any asset, shares that one instance.
        /// </summary>
        ContentTypeReader FindReader(Type type)
        {
            lock (readers)
            {
                ContentTypeReader reader;
                if (!readers.TryGetValue(type, out reader))
                {
                    Type readerType = typeof(ContentTypeReader<>).MakeGenericType(type);
                    foreach (Type candidate in AllTypes())
                    {
                        if (!candidate.IsAbstract && readerType.IsAssignableFrom(candidate))
                        {
                            reader = (ContentTypeReader)Activator.CreateInstance(candidate);
                            break;
                        }
                    }
                    if (reader == null)
                    {
                        throw new ContentLoadException(assetName + ": no ContentTypeReader for " + type.FullName);
                    }
                    readers.Add(type, reader);
                }
                return reader;
            }
        }

        /// <summary>
        /// XNA's .xnb header names types in full, with their assembly; here only the short Name is
        /// matched, the first hit among all exported types is taken, and it is cached by that name.
        /// A generic name is rebuilt from its arity: List&lt;SkinAttachData&gt; looks up List`1 and
        /// SkinAttachData, then closes the first over the second.
        /// </summary>
        Type FindType(string name)
        {
            int open = name.IndexOf('<');
            if (open >= 0)
            {
                string[] arguments = name.Substring(open + 1, name.Length - open - 2).Split(',');
                return FindType(name.Substring(0, open) + "`" + arguments.Length)
                    .MakeGenericType(Array.ConvertAll(arguments, argument => FindType(argument.Trim())));
            }
            lock (typeNames)
            {
                Type type;
                if (!typeNames.TryGetValue(name, out type))
                {
                    type = Array.Find(AllTypes(), candidate => candidate.Name == name);
                    if (type == null)
                    {
                        throw new ContentLoadException(assetName + ": unknown type " + name);
                    }
                    typeNames.Add(name, type);
                }
                return type;
            }
        }

        static Type[] AllTypes()
        {
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic)
                {
                    types.AddRange(assembly.GetExportedTypes());
                }
            }
            return types.ToArray();
        }
    }
}
