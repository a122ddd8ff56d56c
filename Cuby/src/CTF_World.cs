/*
 * Provides the mode's world type, with constructors that pass straight through to CubyWorld.
 */
namespace Cuby
{
    public class CTF_World : CubyWorld
    {
        public CTF_World()
        {
        }

        public CTF_World(string InName, string InHashText) : base(InName, InHashText)
        {
        }
    }
}
