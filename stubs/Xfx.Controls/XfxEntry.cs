// Stand-in for Xfx.Controls (not the real library): the floating-label entry is a plain Entry.
using Xamarin.Forms;

namespace Xfx
{
    public class XfxEntry : Entry { }
}
