namespace ElfControl.Entitys.Events
{
}
