/*
 * Explicit values; None, 0, is the default for unset fields.
 */
namespace Evritra.Voice.VoiceViewModel
{
    public enum E_PaymentType
    {
        None = 0,
        Alipay = 1,
        WeChat = 2
    }
}
