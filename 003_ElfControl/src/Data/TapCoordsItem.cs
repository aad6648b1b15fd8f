/*
 * Payload for TapCoordsEvent that pairs a device IP with an X and Y coordinate.
 */
namespace ElfControl.Data
{
    public class TapCoordsItem
    {
        public string Ip;
        public int X;
        public int Y;

        public TapCoordsItem(string ip, int x, int y)
        {
            Ip = ip;
            X = x;
            Y = y;
        }
    }
}
