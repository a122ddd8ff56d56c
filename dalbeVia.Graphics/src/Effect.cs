/*
 * Provides the base for shader effects, which build their techniques and bind their parameters
 * during construction. The constructor first asks the subclass for its techniques, then reflects
 * over its public instance properties that derive from EffectParameter. It creates each parameter
 * on the device under the property name with a "u" prefix and stores it back into the property.
 * Each pass then resolves its own shader locations, and parameters that no pass uses are logged.
 * CreateTechniques runs from the base constructor, so it must not depend on anything the subclass
 * constructor body sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using dalbeVia.Core;

namespace dalbeVia.Graphics
{
    /// <summary>
    /// Keeps public and non-public properties available to reflection when the assembly is trimmed,
    /// because CreateParameters finds parameters only by reflecting over the derived type.
    /// </summary>
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties)]
    public abstract class Effect : CoreDisposable
    {
        private const string NOT_USED_TEXT = "{0} is not used by any shader!";
        private const string BASE_PARAMETER_TYPE_TEXT = "{0} is declared as EffectParameter. Use a subclass instead!";
        private const string INVALID_PARAMETER_TYPE_TEXT =
            "{0} is declared as a parameter type that isn't supported by the GraphicsDevice!";

        private static readonly Type ParameterType = typeof(EffectParameter);

        protected abstract IList<EffectTechnique> CreateTechniques();

        public GraphicsDevice GraphicsDevice { get; private set; }
        public IList<EffectTechnique> Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        protected Effect(GraphicsDevice InGraphicsDevice)
        {
            // GraphicsDevice must be set before CreateTechniques and CreateParameters run, because
            // both create shaders, programs and parameters through it.
            if (InGraphicsDevice == null) throw new ArgumentNullException(nameof(InGraphicsDevice));

            GraphicsDevice = InGraphicsDevice;
            Techniques = CreateTechniques();
            CreateParameters();
            // The first technique becomes the default; with an empty list CurrentTechnique stays
            // null.
            if (Techniques.Count > 0) CurrentTechnique = Techniques[0];
        }

        /// <summary>
        /// Each pass disposes its own ShaderProgram, so disposing the effect also releases every
        /// program that its techniques hold.
        /// </summary>
        protected override void Dispose(bool InDisposing)
        {
            if (InDisposing)
                foreach (EffectTechnique tTechnique in Techniques)
                foreach (EffectPass tPass in tTechnique.Passes)
                    tPass.Dispose();
        }

        private void CreateParameters()
        {
            // Only public instance properties are scanned, so a parameter declared as a field or a
            // non-public property is never created or bound.
            PropertyInfo[] tInfo = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            Dictionary<EffectParameter, PropertyInfo> tParams = new Dictionary<EffectParameter, PropertyInfo>();
            foreach (PropertyInfo tProperty in tInfo)
            {
                // A property typed exactly as EffectParameter gets this warning and is then
                // skipped, because IsSubclassOf is false for the type itself.
                if (tProperty.PropertyType == ParameterType)
                    Log.Default.WriteLine(string.Format(BASE_PARAMETER_TYPE_TEXT, tProperty.Name), ELogType.Warning);
                if (tProperty.PropertyType.IsSubclassOf(ParameterType))
                {
                    // The uniform name is "u" plus the property name, so a property named
                    // ViewMatrix binds to "uViewMatrix".
                    EffectParameter? tParam =
                        GraphicsDevice.CreateEffectParameter(tProperty.PropertyType, "u" + tProperty.Name);
                    // If the device can't make this parameter type, the property stays null and is
                    // left out of every pass.
                    if (tParam == null)
                        Log.Default.WriteLine(string.Format(INVALID_PARAMETER_TYPE_TEXT, tProperty.Name),
                            ELogType.Warning);
                    else
                    {
                        // Assigns through the property's setter, which works even though the
                        // derived effects declare it private.
                        tProperty.SetValue(this, tParam);
                        tParams.Add(tParam, tProperty);
                    }
                }
            }

            foreach (EffectTechnique tTechnique in Techniques)
            foreach (EffectPass tPass in tTechnique.Passes)
            {
                // At this point the pass has no parameter list or samplers yet, so Apply only
                // selects its program and sets any pipeline states it carries; SetupParameters
                // then looks up this pass's locations.
                tPass.Apply();
                tPass.SetupParameters(tParams);
            }

            //After setup, check if a parameter is not found by any shader
            //if so, log it because it is supposed to be used by the Effect
            foreach (KeyValuePair<EffectParameter, PropertyInfo> tKV in tParams)
            {
                // NumLocations counts the passes that found the uniform, so zero means none of the
                // effect's programs declares it.
                if (tKV.Key.NumLocations <= 0)
                    Log.Default.WriteLine(string.Format(NOT_USED_TEXT, tKV.Key.Name), ELogType.Warning);
            }
        }
    }
}
