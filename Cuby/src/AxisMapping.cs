/*
 * Binds an input to a named axis with a scale factor, which multiplies the raw input amount before
 * a bound handler receives it.
 */
namespace Cuby
{
    public class AxisMapping
        : InputMapping
    {
        [dalbeVia.Config.ConfigVariable]
        public float Scale { get; protected set; }

        public AxisMapping(string InName, dalbeVia.Core.EInput InKey, float InScale)
            : base(InName, InKey)
        {
            Scale = InScale;
        }

        public override string ToString()
        {
            return $"{Input} => {Name} ({Scale})";
        }
    }
}
