/*
 * Orange notice banner reporting a saved screenshot, with its text taken from the localized
 * ScreenShotSaved string.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby;

public class ScreenShotForm : NoticeForm
{
    protected override Color LabelColor => CubyColor.Orange;
    protected override string LabelText => Lang.ScreenShotSaved;


    public ScreenShotForm(Desktop InDesktop): base(InDesktop)
    { }
}
