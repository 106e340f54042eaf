// Replaces the outside library ZGuiLib: flat tab view whose pages are forms, with first/prev/next/last buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZGuiLib
{
    public class ZFlatTabView : Control
    {
        private readonly List<Form> pages = new List<Form>();
        private readonly Panel strip = new Panel();
        private readonly Panel body = new Panel();
        private readonly Button[] buttons = new Button[4];
        private readonly ImageList[] images = new ImageList[4];
        private int current = -1;

        // Each list holds the enabled image at index 0 and the disabled one at index 1.
        public ImageList ButtonFirstImages { get { return images[0]; } set { images[0] = value; UpdateButtons(); } }
        public ImageList ButtonPrevImages { get { return images[1]; } set { images[1] = value; UpdateButtons(); } }
        public ImageList ButtonNextImages { get { return images[2]; } set { images[2] = value; UpdateButtons(); } }
        public ImageList ButtonLastImages { get { return images[3]; } set { images[3] = value; UpdateButtons(); } }

        public ZFlatTabView()
        {
            body.Dock = DockStyle.Fill;
            strip.Dock = DockStyle.Bottom;
            strip.Height = 22;
            strip.Paint += Strip_Paint;
            strip.MouseDown += Strip_MouseDown;
            string[] tips = { "First", "Previous", "Next", "Last" };
            for (int i = 0; i < buttons.Length; i++)
            {
                int index = i;
                buttons[i] = new Button { Dock = DockStyle.Right, Width = 22, FlatStyle = FlatStyle.Flat, Text = "" };
                buttons[i].FlatAppearance.BorderSize = 0;
                buttons[i].Click += (s, e) => Navigate(index);
                new ToolTip().SetToolTip(buttons[i], tips[i]);
                strip.Controls.Add(buttons[i]);
            }
            Controls.Add(body);
            Controls.Add(strip);
            UpdateButtons();
        }

        /// <summary>Hosts the form as a page filling the view; the first page added is shown first.</summary>
        public void AddPage(Form page)
        {
            page.TopLevel = false;
            page.FormBorderStyle = FormBorderStyle.None;
            page.Dock = DockStyle.Fill;
            page.Parent = body;
            pages.Add(page);
            SelectPage(current < 0 ? 0 : current);
        }

        private void Navigate(int button)
        {
            int[] targets = { 0, current - 1, current + 1, pages.Count - 1 };
            SelectPage(targets[button]);
        }

        private void SelectPage(int index)
        {
            if (index < 0 || index >= pages.Count)
            {
                return;
            }
            current = index;
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].Visible = i == current;
            }
            UpdateButtons();
            strip.Invalidate();
        }

        private void UpdateButtons()
        {
            bool[] enabled = { current > 0, current > 0, current < pages.Count - 1, current < pages.Count - 1 };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Enabled = enabled[i];
                int img = enabled[i] ? 0 : 1;
                buttons[i].Image = images[i] != null && images[i].Images.Count > img ? images[i].Images[img] : null;
            }
        }

        // One flat tab per page, named after the form's Text (or Name when it has none).
        private IEnumerable<KeyValuePair<int, Rectangle>> Tabs(Graphics g)
        {
            int x = 2;
            for (int i = 0; i < pages.Count; i++)
            {
                int w = TextRenderer.MeasureText(g, TabTitle(i), Font).Width + 12;
                yield return new KeyValuePair<int, Rectangle>(i, new Rectangle(x, 0, w, strip.Height - 2));
                x += w;
            }
        }

        private string TabTitle(int i)
        {
            return string.IsNullOrEmpty(pages[i].Text) ? pages[i].Name : pages[i].Text;
        }

        private void Strip_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, strip.Width, 0);
            foreach (KeyValuePair<int, Rectangle> tab in Tabs(e.Graphics))
            {
                Rectangle r = tab.Value;
                if (tab.Key == current)
                {
                    e.Graphics.FillRectangle(SystemBrushes.Window, r);
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, r);
                }
                TextRenderer.DrawText(e.Graphics, TabTitle(tab.Key), Font, r, SystemColors.ControlText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            }
        }

        private void Strip_MouseDown(object sender, MouseEventArgs e)
        {
            using (Graphics g = strip.CreateGraphics())
            {
                foreach (KeyValuePair<int, Rectangle> tab in Tabs(g))
                {
                    if (tab.Value.Contains(e.Location))
                    {
                        SelectPage(tab.Key);
                        return;
                    }
                }
            }
        }
    }
}
