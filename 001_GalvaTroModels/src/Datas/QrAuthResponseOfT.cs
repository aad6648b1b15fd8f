namespace GalvaTro.Models.Datas
{
    public class QrAuthResponse<T>
    {
    }
}
