/*
 * Player start that assigns team index 1, the blue team that CTF_Game creates second.
 */
namespace Cuby
{
    public class StartBlue : PlayerStart
    {
        public StartBlue(uint InPosition, ushort InType) : base(InPosition, InType)
        {
            TeamIndex = 1;
        }
    }
}
