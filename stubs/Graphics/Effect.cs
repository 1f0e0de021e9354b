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
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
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

    public class EffectParameterCollection
    {
        Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!parameters.TryGetValue(name, out parameter))
                {
                    parameter = new EffectParameter();
                    parameters.Add(name, parameter);
                }
                return parameter;
            }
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

    public class EffectTechniqueCollection
    {
        Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique;
                if (!techniques.TryGetValue(name, out technique))
                {
                    technique = new EffectTechnique();
                    techniques.Add(name, technique);
                }
                return technique;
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
