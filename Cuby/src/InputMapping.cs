/*
 * Base for both mapping kinds, storing the name handlers are looked up by and the triggering
 * input, both marked as config variables.
 */
using dalbeVia.Core;

namespace Cuby
{
    public abstract class InputMapping
    {
        [dalbeVia.Config.ConfigVariable]
        public string Name { get; protected set; }
        [dalbeVia.Config.ConfigVariable]
        public EInput Input { get; protected set; }

        protected InputMapping(string InName, EInput InInput)
        {
            Name = InName;
            Input = InInput;
        }
    }
}
