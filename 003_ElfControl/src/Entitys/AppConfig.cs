namespace ElfControl.Entitys
{
    /// <summary>
    /// Login settings kept by Extensions.GetAppConfig/SaveAppConfig.
    /// </summary>
    public class AppConfig
    {
        public bool IsLoginRemember { get; set; }
        public bool IsGPU { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
    }
}
