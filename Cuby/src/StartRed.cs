/*
 * Player start that assigns team index 0, the red team that CTF_Game creates first.
 */
namespace Cuby
{
    public class StartRed : PlayerStart
    {
        public StartRed(uint InPosition, ushort InType) : base(InPosition, InType)
        {
            TeamIndex = 0;
        }
    }
}
