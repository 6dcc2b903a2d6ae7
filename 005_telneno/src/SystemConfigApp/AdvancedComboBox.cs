/*
 * A combo box that draws its own items: the selected item uses HighlightColor and
 * HighlightTextColor, and other items use the control's BackColor and ForeColor.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace telneno.SystemConfigApp
{
    class AdvancedComboBox : ComboBox
    {
        /// <summary>
        /// Hides the base DrawMode. Setting it does not change how the control draws, because the
        /// base stays OwnerDrawFixed from the constructor.
        /// </summary>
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
            // An index of -1 means there is no item to draw, so nothing is painted, not even the
            // focus rectangle.
            if (e.Index < 0) return;

            ComboBox oCombo = sender as ComboBox;

            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                using (SolidBrush oBackBrush = new SolidBrush(HighlightColor), oTextBrush = new SolidBrush(HighlightTextColor))
                {
                    e.Graphics.FillRectangle(oBackBrush, e.Bounds);
                    // The item's ToString text is drawn at the top-left corner of the item bounds,
                    // with no vertical centring.
                    e.Graphics.DrawString(oCombo.Items[e.Index].ToString(), e.Font, oTextBrush, new Point(e.Bounds.X, e.Bounds.Y));
                }
            }
            else
            {
                using (SolidBrush oBackBrush = new SolidBrush(oCombo.BackColor), oTextBrush = new SolidBrush(oCombo.ForeColor))
                {
                    e.Graphics.FillRectangle(oBackBrush, e.Bounds);
                    e.Graphics.DrawString(oCombo.Items[e.Index].ToString(), e.Font, oTextBrush, new Point(e.Bounds.X, e.Bounds.Y));
                }
            }
            e.DrawFocusRectangle();
        }
    }
}
