// Stand-in for ZdfFlatUI's EnumPromptType (ZdfFlatUI is not served): the kind of a prompt.
namespace ZdfFlatUI
{
    /// <summary>
    /// Kind of a prompt (message box icon, notification colour). The numeric values are what
    /// devices send in their notification messages: 0 info, 1 warn, 2 error, 3 success.
    /// Warning/Warming (sic) and Danger are the spellings some callers use; they behave like
    /// Warn and Error.
    /// </summary>
    public enum EnumPromptType
    {
        Info = 0,
        Warn = 1,
        Error = 2,
        Success = 3,
        Warning = 4,
        Warming = 5,
        Danger = 6,
        Question = 7
    }

    internal static class PromptTypeExtensions
    {
        public static bool IsWarn(this EnumPromptType type)
            => type == EnumPromptType.Warn || type == EnumPromptType.Warning || type == EnumPromptType.Warming;

        public static bool IsError(this EnumPromptType type)
            => type == EnumPromptType.Error || type == EnumPromptType.Danger;
    }
}
