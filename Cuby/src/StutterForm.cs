/*
 * Shows a notice with the label text Stutter Warning in red, set only by overriding two NoticeForm
 * properties; the constructor just passes the desktop to the base.
 */
using dalbeVia;
using Core = dalbeVia.Core;
using Forms = dalbeVia.Forms;

namespace Cuby
{
    public class StutterForm : NoticeForm
    {
        #region Properties
        protected override Core.Color LabelColor
        {
            get { return CubyColor.Red; }
        }
        protected override string LabelText
        {
            get { return "Stutter Warning"; }
        }
        #endregion

        #region Fields
        #endregion

        #region ConstructorsAndDestructors
        public StutterForm(Forms.Desktop InDesktop) :
            base(InDesktop)
        {
        }
        #endregion

        #region Methods
        #endregion
    }
}
