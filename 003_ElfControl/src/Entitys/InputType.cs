/*
 * Values are explicit, so input is 11 even though it is declared after Multitask's 21.
 */
namespace ElfControl.Entitys
{
    public enum InputType
    {
        none = 0,
        down = 1,
        move = 2,
        up = 3,
        Home = 20,
        Multitask = 21,
        input = 11,
        sleep = 99,
    }
}
