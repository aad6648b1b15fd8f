namespace GalvaTro.Models
{
    public enum UserState
    {
    }

    public enum UserLevel
    {
    }

    public enum TaskOperation
    {
    }

    public enum SwitchDirection
    {
    }

    public enum StoreType
    {
    }

    public enum ShieldMode
    {
    }

    public enum ScanResultState
    {
    }

    public enum RealNameState
    {
    }

    public enum ProblemOpera
    {
    }

    public enum LogType
    {
    }

    public enum GameState
    {
    }

    public enum DiscernType
    {
    }

    public enum DeviceType
    {
    }

    public enum CodeType
    {
    }

    public enum CloseMode
    {
    }

    public enum AutoLoginMode
    {
    }

    public enum AuthScanState
    {
    }

    public enum AssistLogin
    {
    }

    public enum AgencyLevel
    {
    }

    public enum AccountState
    {
    }

    public enum TaskType
    {
        Lobby,
    }

    public enum LoginState
    {
        Unknown,
    }
}
