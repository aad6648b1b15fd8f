/*
 * Non-generic name for QrAuthResponse<string>, with no members of its own.
 */
using Newtonsoft.Json;

namespace GalvaTro.Models.Datas
{
    public class QrAuthResponse : QrAuthResponse<string>
    {
    }
}
