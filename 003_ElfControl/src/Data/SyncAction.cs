/*
 * Mutable struct of public fields describing one input action: ip, input type, direction,
 * coordinates, state and text.
 */
using ElfControl.Entitys;

namespace ElfControl.Data
{
    public struct SyncAction
    {
        public string ip;
        public InputType type;
        public ScreenDirection direction;
        public int x;
        public int y;
        public int state;
        public string text;
    }
}
