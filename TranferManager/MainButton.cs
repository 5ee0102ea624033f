using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TranferManager
{
    /// <summary>
    /// Toolbar button of the main window: an image above a caption. A click raises ButtonClick;
    /// a disabled button shows both greyed.
    /// </summary>
    public class MainButton : UserControl
    {
        private readonly Button button;

        public event EventHandler ButtonClick;

        public MainButton()
        {
            button = new Button
            {
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                TextImageRelation = TextImageRelation.ImageAboveText,
                ImageAlign = ContentAlignment.TopCenter,
                TextAlign = ContentAlignment.BottomCenter,
                UseVisualStyleBackColor = true,
            };
            button.FlatAppearance.BorderSize = 0;
            button.Click += (s, e) =>
            {
                var h = ButtonClick;
                if (h != null) h(this, e);
            };
            Controls.Add(button);
            Size = new Size(72, 72);
        }

        /// <summary>
        /// Text under the image; Program.ChangeControlsLang sets it from the form's resources.
        /// </summary>
        [Localizable(true)]
        [DefaultValue("")]
        public string Caption
        {
            get { return button.Text; }
            set { button.Text = value; }
        }

        [DefaultValue(null)]
        public Image Image
        {
            get { return button.Image; }
            set { button.Image = value; }
        }
    }
}
