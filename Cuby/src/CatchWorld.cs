/*
 * World class for the catch mode that passes its constructor arguments unchanged to CubyWorld.
 */
using dalbeVia;

namespace Cuby
{
    public class CatchWorld : CubyWorld
    {
        public CatchWorld() : base()
        {}

        public CatchWorld(string InName, string InHashText) : base(InName, InHashText)
        {}
    }
}
