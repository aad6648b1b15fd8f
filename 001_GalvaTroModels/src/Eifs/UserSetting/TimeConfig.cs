namespace GalvaTro.Models.Eifs.UserSetting
{
    public class TimeConfig
    {
    }
}
