/*
 * Explicit plan values; Monthly_Payment is 0, the default.
 */
namespace Evritra.Voice.VoiceViewModel.ViewModel.common
{
    public enum SetMealType
    {
        Monthly_Payment = 0,

        Hour_Payment = 1,

        Free = 2
    }
}
