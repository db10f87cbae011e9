using System;
using System.Drawing;
using System.Windows.Forms;

namespace avrdudess
{
    /// <summary>
    /// Shows a firmware pack: a button with its name, which hands the pack to onClick, and its
    /// comment below.
    /// </summary>
    public class UpdatePanel : Panel
    {
        public UpdatePanel(GrblUpdatePack pack, Action<GrblUpdatePack> onClick)
        {
            Size = new Size(300, 320);
            BorderStyle = BorderStyle.FixedSingle;

            Button button = new Button()
            {
                Text = pack.name,
                Location = new Point(10, 10),
                Size = new Size(278, 100)
            };
            button.Click += (sender, e) => onClick(pack);

            Label label = new Label()
            {
                Text = pack.comment,
                Location = new Point(10, 120),
                Size = new Size(278, 188)
            };

            Controls.Add(button);
            Controls.Add(label);
        }
    }
}
