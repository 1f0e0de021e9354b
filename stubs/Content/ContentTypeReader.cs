// Stand-in for XNA 3.1: ContentTypeReader<T>, the base of the project's own readers; ContentReader hands each T to its reader.
using System;

namespace Microsoft.Xna.Framework.Content
{
    public abstract class ContentTypeReader
    {
        internal abstract object ReadObject(ContentReader input);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected internal abstract T Read(ContentReader input, T existingInstance);

        internal override object ReadObject(ContentReader input)
        {
            return Read(input, default(T));
        }
    }
}
