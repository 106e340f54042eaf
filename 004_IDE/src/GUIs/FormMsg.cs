/*
 * Fixed, centred dialog with no control box; MessageString reads and writes the single label's
 * text.
 */
using System.Windows.Forms;

namespace IDE.Src.GUIs
{
    public partial class FormMsg : Form
    {
        public string MessageString
        {
            get { return label1.Text; }
            set { label1.Text = value; }
        }
        public FormMsg()
        {
            this.InitializeComponent();
        }
    }
}
