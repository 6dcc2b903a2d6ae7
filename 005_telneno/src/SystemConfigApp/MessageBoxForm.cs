/*
 * Shows a borderless, topmost dialog with a caption, a wrapping message and OK/Cancel (or Yes/No) buttons, and
 * picks the background colour from the icon kind. The constructor first reads the designer layout
 * into read-only margins and gaps, then fills in the texts, colour and button visibility. At load
 * time FitToOwner uses those measurements to fit the width to the owner and screen and to grow the
 * height for wrapped text. If the text still does not fit, it is cut off with an ellipsis, and the
 * dialog is then centred. Result stays None until a button is clicked, and the caller reads it
 * after the modal dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace telneno.SystemConfigApp
{
    /// <summary>
    /// Generic custom message box
    /// </summary>
    internal class MessageBoxForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Stores the message box result
        /// </summary>
        private System.Windows.Forms.DialogResult m_eResult;
        /// <summary>
        /// Stores the form size at design time.
        /// </summary>
        private readonly System.Drawing.Size m_oDesignSize;
        /// <summary>
        /// Stores the horizontal margins left and right of the message text.
        /// </summary>
        private readonly int m_nTextHorizontalMargins;
        /// <summary>
        /// Stores the gap left between the caption and the text.
        /// </summary>
        private readonly int m_nCaptionToTextGap;
        /// <summary>
        /// Stores the gap left between the text and the button.
        /// </summary>
        private readonly int m_nTextToButtonGap;
        /// <summary>
        /// Stores the height left between the text label and the bottom of the form.
        /// </summary>
        private readonly int m_nBelowTextHeight;
        /// <summary>
        /// Whether the buttons are Yes and No rather than OK and Cancel.
        /// </summary>
        private bool m_bYesNo;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer? components = null;
        /// <summary>
        /// InitializeComponent assigns these controls; the null-forgiving initialisers only hold
        /// until then.
        /// </summary>
        private System.Windows.Forms.Label m_oCaption = null!;
        private System.Windows.Forms.Label m_oText = null!;
        private System.Windows.Forms.Button m_oOkButton = null!;
        private System.Windows.Forms.Button m_oCancelButton = null!;

        /// <summary>
        /// Gets the message box result
        /// </summary>
        public System.Windows.Forms.DialogResult Result
        {
            get
            {
                return m_eResult;
            }
        }

        /// <summary>
        /// Initializes the custom message box
        /// </summary>
        /// <param name="sText">Message text</param>
        /// <param name="sCaption">Caption</param>
        /// <param name="eButton">Buttons to display</param>
        /// <param name="eIcon">Icon to display</param>
        public MessageBoxForm(string sText, string sCaption, MessageBoxButtons eButton, MessageBoxIcon eIcon)
        {
            // Must run first, because the measurements below read the designer positions and sizes
            // of the controls.
            InitializeComponent();

            // With the designer values (client 1224x242, text at 117 and 1059 wide, caption bottom
            // 66, text 88..176, OK top 195), these give margins 165, caption gap 22, button gap 19
            // and 66 below the text.
            m_oDesignSize = ClientSize;
            m_nTextHorizontalMargins = ClientSize.Width - m_oText.Width;
            m_nCaptionToTextGap = m_oText.Top - m_oCaption.Bottom;
            m_nTextToButtonGap = m_oOkButton.Top - m_oText.Bottom;
            m_nBelowTextHeight = ClientSize.Height - m_oText.Bottom;

            // None means no button has been clicked yet; a close by any other route keeps it.
            m_eResult = System.Windows.Forms.DialogResult.None;
            m_oText.Text = sText;
            m_oCaption.Text = sCaption;
            SetBackgroundColor(eIcon);
            SetButtonVisibility(eButton);
        }

        /// <summary>
        /// Called when the form is loaded.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Sizing waits until load, because the owner passed to ShowDialog is known by then.
            FitToOwner();
        }

        /// <summary>
        /// Resized the message box to fit its owner.
        /// </summary>
        private void FitToOwner()
        {
            // Get the owner and of the screen where the message box is about to be displayed.
            System.Windows.Forms.Form oOwner = Owner;
            // With no owner, the form's own screen is used, and its work area also stands in for
            // the owner bounds.
            Screen oScreen = Screen.FromControl(oOwner ?? this);
            Rectangle oScreenRect = oScreen.WorkingArea;
            Rectangle oOwnerRect = (oOwner != null) ? oOwner.Bounds : oScreenRect;

            // Start with the design width, capped by the owner and the monitor's work area.
            int nWidth = Math.Min(m_oDesignSize.Width, Math.Min(oOwnerRect.Width, oScreenRect.Width));
            // The dialog may grow taller than the design height, but never past the owner or the
            // work area.
            int nMaxHeight = Math.Min(oOwnerRect.Height, oScreenRect.Height);
            // At least 1, because a MaximumSize width of 0 would mean no limit and the label would
            // stop wrapping.
            int nTextWidth = Math.Max(1, nWidth - m_nTextHorizontalMargins);

            // Label horizontal bounds (Optimization)
            m_oCaption.MaximumSize = new System.Drawing.Size(Math.Max(1, (m_oText.Left + nTextWidth) - m_oCaption.Left), 0);

            // Text horizontal bounds
            m_oText.AutoSize = true;
            // AutoSize with a fixed maximum width makes the label wrap and grow downward. The
            // caption above it may also have wrapped, so the text is moved below it with the
            // designer gap.
            m_oText.MaximumSize = new System.Drawing.Size(nTextWidth, 0);
            m_oText.Top = m_oCaption.Bottom + m_nCaptionToTextGap;

            // Resize the dialog
            int nHeight = Math.Max(m_oText.Bottom + m_nBelowTextHeight, Math.Min(m_oDesignSize.Height, nMaxHeight));
            // The buttons are anchored bottom-right, so they follow the new client size. This is
            // why the text space below is measured from the OK button afterwards.
            ClientSize = new System.Drawing.Size(nWidth, Math.Min(nHeight, nMaxHeight));

            // fit horizontally the text if the height exceed the available space
            int nAvailableTextHeight = m_oOkButton.Top - m_nTextToButtonGap - m_oText.Top;

            // Happens only when the height cap left the wrapped text taller than the space above
            // the buttons.
            if (m_oText.Height > nAvailableTextHeight)
            {
                // Finish to fit the text
                m_oText.AutoSize = false;
                m_oText.AutoEllipsis = true;
                // Fixed height with AutoEllipsis cuts off the overflow and shows an ellipsis; at
                // least 1 keeps the height positive.
                m_oText.Height = Math.Max(1, nAvailableTextHeight);
            }

            // Center to the work area of the monitor that displays the owner.
            StartPosition = FormStartPosition.Manual;
            // Centres on the owner, then clamps into the work area. Example: owner left 100, width
            // 800, dialog 600 wide gives 100+(800-600)/2=200, kept if inside the screen.
            Location = new System.Drawing.Point(Math.Max(oScreenRect.Left, Math.Min(oOwnerRect.Left + ((oOwnerRect.Width - Width) / 2), oScreenRect.Right - Width)),
                                                Math.Max(oScreenRect.Top, Math.Min(oOwnerRect.Top + ((oOwnerRect.Height - Height) / 2), oScreenRect.Bottom - Height)));
        }

        /// <summary>
        /// Sets the message box background color based on a message icon.
        /// </summary>
        /// <param name="eIcon">Icon value.</param>
        private void SetBackgroundColor(MessageBoxIcon eIcon)
        {
            // Information and Question share the grey; None and any other value give black.
            switch (eIcon)
            {
                case MessageBoxIcon.Warning:
                    BackColor = System.Drawing.Color.FromArgb(237, 156, 40);
                    break;

                case MessageBoxIcon.Error:
                    BackColor = System.Drawing.Color.FromArgb(210, 50, 45);
                    break;

                case MessageBoxIcon.Information:
                case MessageBoxIcon.Question:
                    BackColor = System.Drawing.Color.FromArgb(160, 160, 160);
                    break;

                default:
                    BackColor = System.Drawing.Color.Black;
                    break;
            }
        }

        /// <summary>
        /// Configures the message box buttons.
        /// </summary>
        /// <param name="eButton">Buttons type.</param>
        private void SetButtonVisibility(MessageBoxButtons eButton)
        {
            // OK, OKCancel and YesNo show buttons (YesNo as Yes and No); any other button set hides both.
            m_oOkButton.Visible = (eButton == MessageBoxButtons.OK) || (eButton == MessageBoxButtons.OKCancel) || (eButton == MessageBoxButtons.YesNo);
            m_oCancelButton.Visible = (eButton == MessageBoxButtons.OKCancel) || (eButton == MessageBoxButtons.YesNo);
            m_bYesNo = eButton == MessageBoxButtons.YesNo;
            if (m_bYesNo)
            {
                m_oOkButton.Text = "Yes";
                m_oCancelButton.Text = "No";
            }
        }

        /// <summary>
        /// Called when the user clicks the Ok button.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void m_oOkButton_Click(object sender, EventArgs e)
        {
            // Close ends the modal ShowDialog loop, and the caller then reads Result.
            m_eResult = m_bYesNo ? System.Windows.Forms.DialogResult.Yes : System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Called when the user clicks the Cancel button.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void m_oCancelButton_Click(object sender, EventArgs e)
        {
            m_eResult = m_bYesNo ? System.Windows.Forms.DialogResult.No : System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            m_oCaption = new System.Windows.Forms.Label();
            m_oText = new System.Windows.Forms.Label();
            m_oOkButton = new System.Windows.Forms.Button();
            m_oCancelButton = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // m_oCaption
            // 
            m_oCaption.AutoSize = true;
            m_oCaption.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            m_oCaption.ForeColor = System.Drawing.Color.White;
            m_oCaption.Location = new System.Drawing.Point(114, 36);
            m_oCaption.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            m_oCaption.Name = "m_oCaption";
            m_oCaption.Size = new System.Drawing.Size(124, 30);
            m_oCaption.TabIndex = 0;
            m_oCaption.Text = "m_oCaption";
            // 
            // m_oText
            // 
            m_oText.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            m_oText.ForeColor = System.Drawing.Color.White;
            m_oText.Location = new System.Drawing.Point(117, 88);
            m_oText.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            m_oText.Name = "m_oText";
            m_oText.Size = new System.Drawing.Size(1059, 88);
            m_oText.TabIndex = 1;
            m_oText.Text = "m_oText";
            // 
            // m_oOkButton
            // 
            m_oOkButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            m_oOkButton.BackColor = System.Drawing.Color.FromArgb(102, 102, 102);
            m_oOkButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(102, 102, 102);
            m_oOkButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            m_oOkButton.ForeColor = System.Drawing.Color.White;
            m_oOkButton.Location = new System.Drawing.Point(989, 195);
            m_oOkButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            m_oOkButton.Name = "m_oOkButton";
            m_oOkButton.Size = new System.Drawing.Size(105, 27);
            m_oOkButton.TabIndex = 2;
            m_oOkButton.Text = "Ok";
            m_oOkButton.UseVisualStyleBackColor = false;
            m_oOkButton.Click += new System.EventHandler(m_oOkButton_Click);
            // 
            // m_oCancelButton
            // 
            m_oCancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            m_oCancelButton.BackColor = System.Drawing.Color.FromArgb(238, 238, 238);
            m_oCancelButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(204, 204, 204);
            m_oCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            m_oCancelButton.ForeColor = System.Drawing.Color.Black;
            m_oCancelButton.Location = new System.Drawing.Point(1116, 195);
            m_oCancelButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            m_oCancelButton.Name = "m_oCancelButton";
            m_oCancelButton.Size = new System.Drawing.Size(105, 27);
            m_oCancelButton.TabIndex = 3;
            m_oCancelButton.Text = "Cancel";
            m_oCancelButton.UseVisualStyleBackColor = false;
            m_oCancelButton.Click += new System.EventHandler(m_oCancelButton_Click);
            // 
            // MessageBoxForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.Gray;
            ClientSize = new System.Drawing.Size(1224, 242);
            ControlBox = false;
            Controls.Add(m_oCancelButton);
            Controls.Add(m_oOkButton);
            Controls.Add(m_oText);
            Controls.Add(m_oCaption);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            Name = "MessageBoxForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "MessageBoxForm";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
