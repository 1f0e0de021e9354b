// Stand-in for XNA 3.1: Effect and its parameters, techniques and passes (3.1's Begin/End/CommitChanges).
// A placeholder effect answers Parameters[name] and Techniques[name] for any name; a parameter keeps the value set.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : IDisposable
    {
        public Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            Parameters = new EffectCollection<EffectParameter>();
            Techniques = new EffectCollection<EffectTechnique>();
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectCollection<EffectParameter> Parameters { get; private set; }
        public EffectCollection<EffectTechnique> Techniques { get; private set; }
        /// <summary>
        /// Null until assigned here; XNA's starts as the effect's first technique.
        /// </summary>
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin()
        {
        }

        public void End()
        {
        }

        public void CommitChanges()
        {
        }

        public void Dispose()
        {
        }
    }

    public class EffectParameter
    {
        public object Value { get; private set; }

        public void SetValue(object value)
        {
            Value = value;
        }
    }

    public class EffectTechnique
    {
        public EffectTechnique()
        {
            Passes = new EffectPassCollection();
        }

        public EffectPassCollection Passes { get; private set; }
    }

    // 名前で引くと、まだなければ作る: プレースホルダーのエフェクトはどの名前にも答える
    public class EffectCollection<T> where T : new()
    {
        Dictionary<string, T> items = new Dictionary<string, T>();

        /// <summary>
        /// An unknown name yields a new item here, where XNA's parameter and technique collections
        /// give null.
        /// </summary>
        public T this[string name]
        {
            get
            {
                T item;
                if (!items.TryGetValue(name, out item))
                {
                    item = new T();
                    items.Add(name, item);
                }
                return item;
            }
        }
    }

    public class EffectPass
    {
        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        /// <summary>
        /// Each technique has exactly one pass here, and its Begin and End do nothing.
        /// </summary>
        EffectPass[] passes = { new EffectPass() };

        public int Count { get { return passes.Length; } }

        public EffectPass this[int index]
        {
            get { return passes[index]; }
        }

        public IEnumerator<EffectPass> GetEnumerator()
        {
            return ((IEnumerable<EffectPass>)passes).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return passes.GetEnumerator();
        }
    }
}
