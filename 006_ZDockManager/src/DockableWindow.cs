/*
 * A dockable panel whose header holds a drag handle, a drawer button and a close button, while the
 * body hosts the Content control inside an inner container. OnSizeChanged computes the header,
 * body and handle rectangles and places the buttons for a Top or Left header, and OnPaint draws
 * grip bars inside the handle. Pressing the handle when Manager.CanFloat is set captures the
 * mouse, stores the grab offset on Manager, reports moves through Manager.OnDrag and reports the
 * release through Manager.OnDock. A drawer click toggles Expanded and raises
 * OnDrawerButtonClicked. A close click raises OnCloseButtonClicked and then asks DockSite to hide
 * the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZDockManager
{
	public class DockableWindow : Control
	{
		public event EventHandler OnDrawerButtonClicked;
		public event EventHandler OnCloseButtonClicked;

		//Rectangles for dragging, resizing, etc
		private Rectangle _rcHeader = Rectangle.Empty;
		/// <summary>
		/// _rcBody is where the content container is placed. _rcHandler is the header area not
		/// taken by buttons, and only a press inside it starts a drag.
		/// </summary>
		private Rectangle _rcBody = Rectangle.Empty;
		private Rectangle _rcHandler = Rectangle.Empty;
		//The height of client window caption
		private const int HEADER_HEIGHT = 16;
		//The width of caption buttons, this means the buttons are rectangles
		private const int BUTTON_WIDTH = 12;

		/// <summary>
		/// Only Top and Left are laid out and painted. The value is read in OnSizeChanged, so
		/// changing it has no effect on layout until the next size change.
		/// </summary>
		public DirectionType HeaderPosition { get; set; }


		//The drawer button in the caption
		private DockDrawerButton DrawerButton;
		//The close button in the caption
		private DockCloseButton CloseButton;
		public bool Expanded { get; set; }
		//The DockManger that manage this DockableWindow
		public DockManager Manager { get; set; }
		//The rect that shows the whole dockable window area
		private Rectangle ContentRectangle { get; set; }
		//The rect that only covers the caption area in the window
		private Rectangle CaptionRectangle { get; set; }
		internal DockSite DockSite { get; set; }
		internal float DockScale { get; set; }
		public bool IsDocked { get; set; }


		private Control content;
		/// <summary>
		/// Assigning null is ignored and the previous content stays. A new control is parented into
		/// the container and docked to fill it.
		/// </summary>
		public Control Content
		{
			get { return content; }
			set
			{
				if (value != null)
				{
					content = value;
					content.Dock = DockStyle.Fill;
					content.Visible = true;
					content.Parent = contentContainer;
				}
			}
		}
		/// <summary>
		/// All content lives in this one container, so hiding the body is a single Visible toggle
		/// and layout only sizes this one control.
		/// </summary>
		private ContainerControl contentContainer = new ContainerControl();
		private bool dragging;

		public DockableWindow()
		{
			SetStyle(ControlStyles.UserPaint |
					 ControlStyles.ResizeRedraw |
					 ControlStyles.AllPaintingInWmPaint |
					 ControlStyles.OptimizedDoubleBuffer, true);
			contentContainer.Visible = true;
			this.Controls.Add(contentContainer);

			DrawerButton = new DockDrawerButton();
			CloseButton = new DockCloseButton();

			DrawerButton.Parent = this;
			CloseButton.Parent = this;

			this.Expanded = true;

			DrawerButton.MouseClick += DrawerButton_MouseClick;
			CloseButton.MouseClick += CloseButton_MouseClick;

			this.HeaderPosition = DirectionType.Top;
		}

		public DockableWindow(Panel ctrl)
			: this()
		{
			this.Content = ctrl;
			content.Visible = true;
			contentContainer.Controls.Add(content);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Manager must be set before any press. The window Location is relative to its parent
			// but is converted through DockSite, so the window is expected to sit directly in
			// DockSite. For example, at (10,20) in a DockSite whose screen origin is (100,100), a
			// press at screen (130,125) stores an Offset of (20,5).
			if (this.Manager.CanFloat && _rcHandler.Contains(e.Location))
			{
				dragging = true;
				// Capture keeps move and up messages coming here after the pointer leaves the
				// window, so the drag can finish anywhere.
				Capture = true;
				Rectangle rcScreen = new Rectangle(Location, Size);
				rcScreen = this.DockSite.RectangleToScreen(rcScreen);
				Point pt = this.PointToScreen(e.Location);
				this.Manager.Offset = new Size(pt.X - rcScreen.Left, pt.Y - rcScreen.Top);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (dragging)
			{
				Manager.OnDrag(this, this.PointToScreen(e.Location));
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (dragging)
			{
				// The drag flag and capture are released before the drop point is handed to
				// Manager.
				dragging = false;
				Capture = false;
				Manager.OnDock(this, this.PointToScreen(e.Location));
			}
		}

		private void CloseButton_MouseClick(Object sender, MouseEventArgs e)
		{
			if (this.OnCloseButtonClicked != null)
			{
				OnCloseButtonClicked(this, new EventArgs());
			}
			// The window is hidden whether or not a handler is subscribed, and any handler runs
			// before the hide.
			HideWindow();
		}

		internal void ShowWindow()
		{
			this.DockSite.ShowDockWindow(this);
		}

		internal void HideWindow()
		{
			this.DockSite.HideDockWindow(this);
		}

		private void DrawerButton_MouseClick(Object sender, MouseEventArgs e)
		{
			Expanded = !Expanded;

			// The arrow matches the new Expanded value, and the event fires afterwards so handlers
			// already see that value.
			if (this.HeaderPosition == DirectionType.Top)
			{
				this.DrawerButton.Direction = Expanded ? DirectionType.Top : DirectionType.Bottom;
			}
			else if (this.HeaderPosition == DirectionType.Left)
			{
				this.DrawerButton.Direction = Expanded ? DirectionType.Left : DirectionType.Right;
			}
			if (this.OnDrawerButtonClicked != null)
			{
				OnDrawerButtonClicked(this, new EventArgs());
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.FillRectangle(SystemBrushes.Control, this.ClientRectangle);
			if (this.HeaderPosition == DirectionType.Top)
			{
				// Two 3 px bars are drawn 4 px apart. With the 4 px padding the handle top is at
				// 4, so the bars start at y 7 and y 11.
				Rectangle rc1 = new Rectangle(_rcHandler.Location, new Size(_rcHandler.Width, 3));
				rc1.Offset(0, 3);
				DockDrawHelper.Draw3DRectangle(g, rc1);
				rc1.Offset(0, 4);
				DockDrawHelper.Draw3DRectangle(g, rc1);
			}
			else if (this.HeaderPosition == DirectionType.Left)
			{
				Rectangle rc1 = new Rectangle(new Point(_rcHandler.Left, _rcHandler.Top), new Size(3, _rcHandler.Height));
				rc1.Offset(3, 0);
				DockDrawHelper.Draw3DRectangle(g, rc1);
				rc1.Offset(4, 0);
				DockDrawHelper.Draw3DRectangle(g, rc1);
			}
		}

		//Caculate the location of drag handler and two buttons
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			Rectangle rc = this.ClientRectangle;
			rc.Inflate(-4, -4);//padding =4;
			//if this DockableWindow is show on the top
			if (this.HeaderPosition == DirectionType.Top)
			{
				_rcHeader = new Rectangle(rc.Location, new Size(rc.Width, HEADER_HEIGHT));
				_rcBody = new Rectangle(new Point(rc.X, rc.Y + HEADER_HEIGHT), new Size(rc.Width, rc.Height - HEADER_HEIGHT));
				// For a width of 200, rc has X 4 and width 192, so the handle is 192-24-2 = 166
				// wide. The drawer button then spans 172 to 184 and the close button 184 to 196,
				// which is rc.Right.
				_rcHandler = new Rectangle(_rcHeader.Location, new Size(rc.Width - BUTTON_WIDTH * 2 - 2, HEADER_HEIGHT));
				Rectangle rcDrawerButton = new Rectangle(new Point(_rcHandler.Right + 2, _rcHandler.Top), new Size(BUTTON_WIDTH, BUTTON_WIDTH));
				DrawerButton.Location = rcDrawerButton.Location;
				DrawerButton.Size = new Size(rcDrawerButton.Width, rcDrawerButton.Height);
				// Layout keeps the arrow the drawer click set, also when collapsing resizes the window.
				DrawerButton.Direction = Expanded ? DirectionType.Top : DirectionType.Bottom;
				rcDrawerButton.Offset(rcDrawerButton.Width, 0);
				CloseButton.Location = rcDrawerButton.Location;
				CloseButton.Size = new Size(rcDrawerButton.Width, rcDrawerButton.Height);
			}
			else if (this.HeaderPosition == DirectionType.Left)
			{
				_rcHeader = new Rectangle(rc.Location, new Size(HEADER_HEIGHT, rc.Height));
				_rcBody = new Rectangle(new Point(rc.X + HEADER_HEIGHT, rc.Y), new Size(rc.Width - HEADER_HEIGHT, rc.Height));
				// With a Left header the close button is on top, the drawer button sits below it,
				// and the handle starts 26 px down.
				_rcHandler = new Rectangle(new Point(_rcHeader.Left, _rcHeader.Top + BUTTON_WIDTH * 2 + 2), new Size(HEADER_HEIGHT, _rcHeader.Height - BUTTON_WIDTH * 2 - 2));
				Rectangle rcDrawerButton = new Rectangle(new Point(_rcHeader.Left, _rcHeader.Top), new Size(BUTTON_WIDTH, BUTTON_WIDTH));
				CloseButton.Location = rcDrawerButton.Location;
				CloseButton.Size = new Size(rcDrawerButton.Width, rcDrawerButton.Height);
				rcDrawerButton.Offset(0, rcDrawerButton.Height);
				DrawerButton.Location = rcDrawerButton.Location;
				DrawerButton.Size = new Size(rcDrawerButton.Width, rcDrawerButton.Height);
				DrawerButton.Direction = Expanded ? DirectionType.Left : DirectionType.Right;
			}
			// The container follows _rcBody, so content always gets the space left after the
			// header and padding.
			contentContainer.Location = _rcBody.Location;
			contentContainer.Size = _rcBody.Size;
			Invalidate();
		}

		internal void HideContent()
		{
			if (this.HeaderPosition == DirectionType.Top)
			{
				// Collapsing keeps the width and cuts the height to the header height. Setting
				// Size triggers OnSizeChanged, which lays out again.
				this.Size = new Size(ClientRectangle.Width, HEADER_HEIGHT);
			}
			else if (this.HeaderPosition == DirectionType.Left)
			{
				this.Size = new Size(HEADER_HEIGHT, ClientRectangle.Height);
			}
			this.contentContainer.Visible = false;
		}

		/// <summary>
		/// Only the size of rc is applied; its location is ignored.
		/// </summary>
		internal void ShowContent(Rectangle rc)
		{
			this.Size = rc.Size;
			contentContainer.Visible = true;
		}

		internal void EnableCloseButton(bool en)
		{
			CloseButton.Enabled = en;
		}

		internal void EnableDrawerButton(bool en)
		{
			DrawerButton.Enabled = en;
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case 0x14: // skip WM_ERASEBKGND to eliminate flickers caused by the background erasing
					break;
				case 0x114://WM_HSCROLL
				case 0x115://WM_VSCROLL
					// A scroll invalidates the whole control before default handling, so it is
					// repainted in full.
					this.Invalidate();
					base.WndProc(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}
	}
}
