using dalbeVia.Core;
using dalbeVia.Forms;

namespace Cuby
{
    /// <summary>
    /// A ListView column that automatically expands to fit the remaining space.
    /// </summary>
    public class AutoSizeColumn : ListView.Column
    {
        /// <summary>
        /// Whether this column has automatic sizing enabled.
        /// </summary>
        public bool AutoSize
        {
            get;
            private set;
        }

        /// <summary>
        /// A header width of 0 marks the column for automatic sizing; see Initialize.
        /// </summary>
        public AutoSizeColumn(Control InHeader) : base(InHeader) {}

        public AutoSizeColumn(string InText, int InWidth) : base (InText, InWidth) {}

        public AutoSizeColumn(string InText, int InWidth, EContentAlignment InAlign) : base (InText, InWidth, InAlign) {}

        protected override void Initialize(Control InHeader)
        {
            // Zero width is the flag for auto sizing. Any other width stays fixed and counts
            // toward the space that auto columns split.
            if (InHeader.Width == 0)
            {
                AutoSize = true;
            }
            
            base.Initialize(InHeader);
        }
    }
}
