using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace telneno.SystemConfigApp
{
    class AdvancedComboBox : ComboBox
    {
        public DrawMode DrawMode { get; set; }
        public Color HighlightColor { get; set; }
        public Color HighlightTextColor { get; set; }

        public AdvancedComboBox()
        {
            base.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.AdvancedComboBox_DrawItem);
        }

        private void AdvancedComboBox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            if (e.Index < 0) return;

            ComboBox combo = sender as ComboBox;

            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                using (SolidBrush oBackBrush = new SolidBrush(HighlightColor), oTextBrush = new SolidBrush(HighlightTextColor))
                {
                    e.Graphics.FillRectangle(oBackBrush, e.Bounds);
                    e.Graphics.DrawString(combo.Items[e.Index].ToString(), e.Font, oTextBrush, new Point(e.Bounds.X, e.Bounds.Y));
                }
            }
            else
            {
                using (SolidBrush oBackBrush = new SolidBrush(combo.BackColor), oTextBrush = new SolidBrush(combo.ForeColor))
                {
                    e.Graphics.FillRectangle(oBackBrush, e.Bounds);
                    e.Graphics.DrawString(combo.Items[e.Index].ToString(), e.Font, oTextBrush, new Point(e.Bounds.X, e.Bounds.Y));
                }
            }
            e.DrawFocusRectangle();
        }
    }
}
