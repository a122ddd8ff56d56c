/*
 * Stores a shader uniform value that is uploaded only when it changes for a given pass. Each
 * parameter keeps one location per EffectPass and the last value uploaded for that pass.
 * EffectPass.SetupParameters fills the locations, and EffectPass.Apply calls Upload for each pass.
 * Typed subclasses hold Value and box it in GetValue; platform subclasses write it to the location
 * in Upload_Platform.
 */
using System.Collections.Generic;
using System.Numerics;

namespace dalbeVia.Graphics
{
    public abstract class EffectParameter
    {
        /// <summary>
        /// Holds one shader location per pass that uses this uniform; a pass missing from the map
        /// does not use it.
        /// </summary>
        private readonly Dictionary<EffectPass, int> _Locations;
        /// <summary>
        /// Holds the boxed value last uploaded for each pass, so the same value is not sent again
        /// while that pass's program is reapplied.
        /// </summary>
        private readonly Dictionary<EffectPass, object> _LastValues;

        public string Name { get; private set; }
        public int NumLocations { get { return _Locations.Count; } }

        protected EffectParameter(string InName)
        {
            Name = InName;
            _Locations = new Dictionary<EffectPass, int>();
            _LastValues = new Dictionary<EffectPass, object>();
        }

        protected abstract object? GetValue();

        protected void SetLocation(EffectPass InPass, int InLocation)
        {
            // Dictionary.Add throws if this pass already has a location, so each pass may be set
            // up only once.
            _Locations.Add(InPass, InLocation);
        }

        /// <summary>
        /// Lets EffectPass call the protected SetLocation and Upload from within the assembly.
        /// </summary>
        internal void SetLocation_Internal(EffectPass InPass, int InLocation)
        {
            SetLocation(InPass, InLocation);
        }

        protected void Upload(EffectPass InPass)
        {
            if (!_Locations.TryGetValue(InPass, out int tLocation))
                return;

            //get the current value
            object? tCurrentValue = GetValue();
            // A null value, such as a texture parameter with no texture, uploads nothing and
            // leaves the cached value as it was.
            if (tCurrentValue == null) return;

            //get the last uploaded value of the current pass
            if (!_LastValues.TryGetValue(InPass, out object? tLastValue))
                _LastValues.Add(InPass, tCurrentValue);
            else if (!tCurrentValue.Equals(tLastValue))
                _LastValues[InPass] = tCurrentValue;
            else
                return;

            // Only the location is passed, so the platform implementation has to read the current
            // value from the parameter itself.
            Upload_Platform(tLocation);
        }

        internal void Upload_Internal(EffectPass InPass)
        {
            Upload(InPass);
        }

        protected abstract void Upload_Platform(int InLocation);
    }

    public abstract class EffectParameter_Int32 : EffectParameter
    {
        public int Value { get; private set; }

        protected EffectParameter_Int32(string InName) : base(InName)
        {
        }

        public void SetValue(int InValue) { Value = InValue; }
        protected override object GetValue() { return Value; }
    }

    public abstract class EffectParameter_Mat4 : EffectParameter
    {
        public Matrix4x4 Value { get; private set; }

        protected EffectParameter_Mat4(string InName) : base(InName)
        {
        }

        public void SetValue(Matrix4x4 InValue) { Value = InValue; }
        protected override object GetValue() { return Value; }
    }

    public abstract class EffectParameter_Single : EffectParameter
    {
        public float Value { get; private set; }

        protected EffectParameter_Single(string InName) : base(InName)
        {
        }

        public void SetValue(float InValue) { Value = InValue; }
        protected override object GetValue() { return Value; }
    }

    public abstract class EffectParameter_Texture : EffectParameter
    {
        /// <summary>
        /// Unit is not part of GetValue, so a call that changes only Unit does not count as a
        /// change for the upload cache.
        /// </summary>
        public int Unit { get; private set; }
        public Texture2D? Value { get; private set; }

        protected EffectParameter_Texture(string InName) : base(InName)
        {
        }

        public void SetValue(int InUnit, Texture2D? InValue)
        {
            Unit = InUnit;
            Value = InValue;
        }

        protected override object? GetValue() { return Value; }
    }

    public abstract class EffectParameter_Vec2 : EffectParameter
    {
        public Vector2 Value { get; private set; }

        protected EffectParameter_Vec2(string InName) : base(InName)
        {
        }

        public void SetValue(Vector2 InValue) { Value = InValue; }
        protected override object GetValue() { return Value; }
    }

    public abstract class EffectParameter_Vec3 : EffectParameter
    {
        public Vector3 Value { get; private set; }

        protected EffectParameter_Vec3(string InName) : base(InName)
        {
        }

        public void SetValue(Vector3 InValue) { Value = InValue; }
        protected override object GetValue() { return Value; }
    }

    public abstract class EffectParameter_Vec4 : EffectParameter
    {
        public Vector4 Value { get; private set; }

        protected EffectParameter_Vec4(string InName) : base(InName)
        {
        }

        public void SetValue(Vector4 InValue) { Value = InValue; }
        protected override object GetValue() { return Value; }
    }
}
