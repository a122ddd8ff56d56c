/*
 * Groups an ordered set of passes into a technique; the array is copied, so later edits to it
 * don't change Passes.
 */
using System;
using System.Collections.Generic;

namespace dalbeVia.Graphics
{
    public sealed class EffectTechnique
    {
        public IList<EffectPass> Passes { get; private set; }

        public EffectTechnique(EffectPass[] InPasses)
        {
            if (InPasses == null) throw new ArgumentNullException(nameof(InPasses));

            Passes = new List<EffectPass>(InPasses);
        }
    }
}
