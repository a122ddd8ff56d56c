/*
 * Plain data record holding one player's name and ping for listings.
 */
namespace Cuby
{
    public class PlayerInfo
    {
        public string Name;
        public float Ping;
    }
}
