/*
 * Xamarin.Forms routing effect that resolves to the platform effect registered under this ID.
 */
using Xamarin.Forms;

namespace DataEntryApp.Effects
{
    public class NoSelectionEffect : RoutingEffect
    {
        public NoSelectionEffect() : base("UWPCombineListSelectionEffect.NoSelectionEffect")
        {
        }
    }
}
