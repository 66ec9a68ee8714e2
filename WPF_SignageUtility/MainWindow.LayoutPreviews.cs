/*
 * Draws preview diagrams of channel layouts into four preset canvases, cvLayout1, cvLayout4,
 * cvLayout15 and cvLayout17, and loads the table behind dgTargetBm. Each Draw method reads its
 * target canvas's ActualWidth and ActualHeight and builds a Grid with fixed-pixel rows and
 * columns. It fills the grid with dim gray Canvas tiles, and each tile holds the TextBlock from
 * DrawChannelNumber and an orange outline Rectangle. Each tile's name is registered in the
 * window's name scope so FindName can locate it later. The method then swaps the new grid into the
 * target canvas. Sizes come from ActualWidth and ActualHeight, which WPF reports as zero before
 * the first layout pass, so a Draw method called before then produces zero-sized tiles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
namespace WPF_SignageUtility
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Code division

        /// <summary>
        /// Fills dtTargetBm only when it has no rows. It calls LoadBm, makes sure a boolean
        /// "Remove" column exists, sets that column to false on every row and binds the table to
        /// dgTargetBm. If the table already has rows, nothing changes, so Remove flags the user has
        /// ticked survive repeated calls. If LoadBm returns an empty table, the next call loads it
        /// again.
        /// </summary>
        private void LoadTargetBm()
        {
            // dtTargetBm is read before anything is assigned in this method, so it must already
            // hold a table when this runs.
            if (dtTargetBm.Rows.Count == 0)
            {
                dtTargetBm = LoadBm();
                // DataTable throws DuplicateNameException when a column name is added twice, so
                // the Contains check keeps this safe if LoadBm's table already carries a Remove
                // column.
                if (!dtTargetBm.Columns.Contains("Remove")) dtTargetBm.Columns.Add("Remove", typeof(bool));
                // A column added to an existing DataTable holds DBNull in every row, so each row
                // is set to false explicitly to give the bound checkbox a real boolean to show.
                for (int i = 0; i < dtTargetBm.Rows.Count; i++)
                {
                    dtTargetBm.Rows[i]["Remove"] = false;
                }
                // The DataContext is set only after the Remove values are filled, so the grid
                // binds to a complete table.
                dgTargetBm.DataContext = dtTargetBm;
            }
        }

        /// <summary>
        /// Builds the single-channel preview: a 1x1 grid whose only tile, channel 1, covers the
        /// whole of cvLayout1.
        /// </summary>
        private void DrawLayout1()
        {
            double width = this.cvLayout1.ActualWidth;
            double height = this.cvLayout1.ActualHeight;
            Grid gd = new Grid();
            gd.Width = width;
            gd.Height = height;

            ColumnDefinition cd1 = new ColumnDefinition();
            // GridLength built from a plain double is an absolute pixel size, so the column
            // matches the width measured at draw time and does not follow later resizes.
            cd1.Width = new GridLength(width);
            gd.ColumnDefinitions.Add(cd1);

            RowDefinition rd1 = new RowDefinition();
            rd1.Height = new GridLength(height);
            gd.RowDefinitions.Add(rd1);

            // With ctgap at 0 the tile equals the cell, so a 400x300 canvas yields a 400x300 tile.
            // The factor 2 only changes the result if the gap becomes nonzero.
            double ctgap = 0;
            double ctwidth = width - ((2) * ctgap);
            double ctheight = height - ((2) * ctgap);

            // The Rectangle is added to the tile after the TextBlock, and later Canvas children
            // render on top, so the orange outline is drawn above the number.
            Rectangle rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            Canvas canvas = new Canvas();
            // Every layout gets its own name prefix (cvChannel1_, cvChannel4_, cvChannel15_,
            // cvChannel17_), so tiles from different previews can share one window name scope
            // without clashing.
            canvas.Name = "cvChannel1_1";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 01";

            canvas.Background = new SolidColorBrush(Colors.DimGray);

            TextBlock tb = DrawChannelNumber("1", 0, 0);
            canvas.Children.Add(tb);
            canvas.Children.Add(rt);

            // Row and Column are attached properties read by the parent Grid. They take effect
            // once the canvas is added to gd below.
            canvas.SetValue(Grid.RowProperty, 0);
            canvas.SetValue(Grid.ColumnProperty, 0);

            gd.Children.Add(canvas);

            // RegisterName throws ArgumentException when the name is already registered, which is
            // the case on every redraw. Unregistering first moves the name to the newly built
            // tile, so FindName returns the visible canvas and not the one from the previous draw.
            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            // Clearing first means a redraw replaces the old grid instead of stacking a second
            // grid on top of it.
            cvLayout1.Children.Clear();
            cvLayout1.Children.Add(gd);
        }

        /// <summary>
        /// Builds a 2x2 preview with four equal tiles, numbered row by row: 1 top-left, 2
        /// top-right, 3 bottom-left, 4 bottom-right.
        /// </summary>
        private void DrawLayout4()
        {
            double width = this.cvLayout4.ActualWidth;
            double height = this.cvLayout4.ActualHeight;
            Grid gd = new Grid();
            gd.Width = width;
            gd.Height = height;

            ColumnDefinition cd1 = new ColumnDefinition();
            // Both columns get half the width and both rows half the height. For a 600x400 canvas
            // each cell, and so each tile, is 300x200.
            cd1.Width = new GridLength(width / 2);
            gd.ColumnDefinitions.Add(cd1);

            ColumnDefinition cd2 = new ColumnDefinition();
            cd2.Width = new GridLength(width / 2);
            gd.ColumnDefinitions.Add(cd2);

            RowDefinition rd1 = new RowDefinition();
            rd1.Height = new GridLength(height / 2);
            gd.RowDefinitions.Add(rd1);

            RowDefinition rd2 = new RowDefinition();
            rd2.Height = new GridLength(height / 2);
            gd.RowDefinitions.Add(rd2);

            double ctgap = 0;
            // The tile size is one cell, half of each axis, minus a gap that is 0, so it equals
            // the cell size computed above.
            double ctwidth = width / 2 - ((2) * ctgap);
            double ctheight = height / 2 - ((2) * ctgap);

            Rectangle rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            Canvas canvas = new Canvas();
            canvas.Name = "cvChannel4_1";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 01";

            canvas.Background = new SolidColorBrush(Colors.DimGray);

            TextBlock tb = DrawChannelNumber("1", 0, 0);
            canvas.Children.Add(tb);
            canvas.Children.Add(rt);

            canvas.SetValue(Grid.RowProperty, 0);
            canvas.SetValue(Grid.ColumnProperty, 0);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            // A UIElement can belong to only one panel at a time, so each tile gets a fresh
            // Rectangle and Canvas. Only the local variables are reused.
            rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel4_2";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 02";

            canvas.Background = new SolidColorBrush(Colors.DimGray);

            tb = DrawChannelNumber("2", 0, 0);
            canvas.Children.Add(tb);
            canvas.Children.Add(rt);

            // Channel 2 sits in the first row, second column.
            canvas.SetValue(Grid.RowProperty, 0);
            canvas.SetValue(Grid.ColumnProperty, 1);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel4_3";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 03";

            canvas.Background = new SolidColorBrush(Colors.DimGray);

            tb = DrawChannelNumber("3", 0, 0);
            canvas.Children.Add(tb);
            canvas.Children.Add(rt);

            // Channels 3 and 4 fill the second row from left to right.
            canvas.SetValue(Grid.RowProperty, 1);
            canvas.SetValue(Grid.ColumnProperty, 0);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel4_4";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 04";

            canvas.Background = new SolidColorBrush(Colors.DimGray);

            tb = DrawChannelNumber("4", 0, 0);
            canvas.Children.Add(tb);
            canvas.Children.Add(rt);

            canvas.SetValue(Grid.RowProperty, 1);
            canvas.SetValue(Grid.ColumnProperty, 1);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            // The previous preview is removed before the new grid is attached, as in DrawLayout1.
            cvLayout4.Children.Clear();
            cvLayout4.Children.Add(gd);
        }

        /// <summary>
        /// Builds a six-channel preview on a 3x3 grid. Channel 1 spans the top-left 2x2 block,
        /// channels 2 and 3 fill the right column of the top two rows, and channels 4 to 6 fill the
        /// bottom row from left to right.
        /// </summary>
        private void DrawLayout15()
        {
            double width = this.cvLayout15.ActualWidth;
            double height = this.cvLayout15.ActualHeight;
            Grid gd = new Grid();
            gd.Width = width;
            gd.Height = height;

            ColumnDefinition cd1 = new ColumnDefinition();
            // Every column is a third of the width and every row a third of the height. A 900x600
            // canvas gives 300x200 cells.
            cd1.Width = new GridLength(width / 3);
            gd.ColumnDefinitions.Add(cd1);

            ColumnDefinition cd2 = new ColumnDefinition();
            cd2.Width = new GridLength(width / 3);
            gd.ColumnDefinitions.Add(cd2);

            ColumnDefinition cd3 = new ColumnDefinition();
            cd3.Width = new GridLength(width / 3);
            gd.ColumnDefinitions.Add(cd3);

            RowDefinition rd1 = new RowDefinition();
            rd1.Height = new GridLength(height / 3);
            gd.RowDefinitions.Add(rd1);

            RowDefinition rd2 = new RowDefinition();
            rd2.Height = new GridLength(height / 3);
            gd.RowDefinitions.Add(rd2);

            RowDefinition rd3 = new RowDefinition();
            rd3.Height = new GridLength(height / 3);
            gd.RowDefinitions.Add(rd3);

            double ctgap = 0;
            // ctgap is 0, so one cell's tile equals one cell, for example 300x200 on a 900x600
            // canvas.
            double ctwidth = width / 3 - ((3) * ctgap);
            double ctheight = height / 3 - ((3) * ctgap);

            Rectangle rt = new Rectangle();
            // Channel 1's outline is doubled in both directions to match its 2x2 span: 600x400 in
            // the 900x600 example. That holds while the gap is 0.
            rt.Width = ctwidth * 2;
            rt.Height = ctheight * 2;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            Canvas canvas = new Canvas();
            canvas.Name = "cvChannel15_1";
            
            // The large tile's explicit size is also twice the cell size, so it fills exactly the
            // four cells it spans.
            canvas.Width = ctwidth * 2;
            canvas.Height = ctheight * 2;
            canvas.ToolTip = "Channel 01";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            TextBlock tb = DrawChannelNumber("1", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 0);
            canvas.SetValue(Grid.ColumnProperty, 0);
            // Without these spans, the 2x2-sized canvas would sit in the single cell (0,0) and be
            // clipped to it or overflow into its neighbours.
            canvas.SetValue(Grid.RowSpanProperty, 2);
            canvas.SetValue(Grid.ColumnSpanProperty, 2);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel15_2";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 02";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("2", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            // Column 2 is the right-hand column, next to the spanned block. Channel 3 goes in the
            // same column one row down.
            canvas.SetValue(Grid.RowProperty, 0);
            canvas.SetValue(Grid.ColumnProperty, 2);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel15_3";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 03";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("3", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 1);
            canvas.SetValue(Grid.ColumnProperty, 2);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel15_4";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 04";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("4", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            // Row 2 is the bottom row, and channels 4, 5 and 6 take columns 0, 1 and 2 in turn.
            canvas.SetValue(Grid.RowProperty, 2);
            canvas.SetValue(Grid.ColumnProperty, 0);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel15_5";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 05";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("5", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 2);
            canvas.SetValue(Grid.ColumnProperty, 1);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel15_6";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 06";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("6", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 2);
            canvas.SetValue(Grid.ColumnProperty, 2);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            // The old content of cvLayout15 is cleared before the new grid is added, so only one
            // preview is shown.
            cvLayout15.Children.Clear();
            cvLayout15.Children.Add(gd);
        }

        /// <summary>
        /// Builds an eight-channel preview on a 4x4 grid. Channel 1 spans the top-left 3x3 block,
        /// channels 2 to 4 run down the right column in rows 0 to 2, and channels 5 to 8 run across
        /// the bottom row. The grid and the rectangles get Name values here, but only the tile
        /// canvases are passed to RegisterName.
        /// </summary>
        private void DrawLayout17()
        {
            double width = this.cvLayout17.ActualWidth;
            double height = this.cvLayout17.ActualHeight;
            Grid gd = new Grid();
            gd.Name = "gdChannel17";
            gd.Width = width;
            gd.Height = height;
            // Both axes are cut into 4 equal parts.
            int divHeight = 4;
            int divWidth = 4;

            ColumnDefinition cd1 = new ColumnDefinition();
            // Each column is width / divWidth. For an 800x600 canvas that is 200 pixels per column
            // and 150 pixels per row.
            cd1.Width = new GridLength(width / divWidth);
            gd.ColumnDefinitions.Add(cd1);

            ColumnDefinition cd2 = new ColumnDefinition();
            cd2.Width = new GridLength(width / divWidth);
            gd.ColumnDefinitions.Add(cd2);

            ColumnDefinition cd3 = new ColumnDefinition();
            cd3.Width = new GridLength(width / divWidth);
            gd.ColumnDefinitions.Add(cd3);

            ColumnDefinition cd4 = new ColumnDefinition();
            cd4.Width = new GridLength(width / divWidth);
            gd.ColumnDefinitions.Add(cd4);

            RowDefinition rd1 = new RowDefinition();
            rd1.Height = new GridLength(height / divHeight);
            gd.RowDefinitions.Add(rd1);

            RowDefinition rd2 = new RowDefinition();
            rd2.Height = new GridLength(height / divHeight);
            gd.RowDefinitions.Add(rd2);

            RowDefinition rd3 = new RowDefinition();
            rd3.Height = new GridLength(height / divHeight);
            gd.RowDefinitions.Add(rd3);

            RowDefinition rd4 = new RowDefinition();
            rd4.Height = new GridLength(height / divHeight);
            gd.RowDefinitions.Add(rd4);
            
            double ctgap = 0;
            // With ctgap at 0, one cell's tile is exactly one cell, so 200x150 in the 800x600
            // example.
            double ctwidth = width / divWidth - ((4) * ctgap);
            double ctheight = height / divHeight - ((4) * ctgap);

            Rectangle rt = new Rectangle();
            rt.Name = "rtChannel17_1";
            // Channel 1 is three cells wide and three tall, 600x450 in the example, to match the
            // 3x3 span set below.
            rt.Width = ctwidth * 3;
            rt.Height = ctheight * 3;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            Canvas canvas = new Canvas();
            canvas.Name = "cvChannel17_1";
            
            canvas.Width = ctwidth * 3;
            canvas.Height = ctheight * 3;
            canvas.ToolTip = "Channel 01";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            TextBlock tb = DrawChannelNumber("1", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 0);
            canvas.SetValue(Grid.ColumnProperty, 0);
            // The row and column spans of 3 let the large canvas occupy cells (0,0) through (2,2).
            // Without them it would be placed in a single 200x150 cell.
            canvas.SetValue(Grid.RowSpanProperty, 3);
            canvas.SetValue(Grid.ColumnSpanProperty, 3);
            
            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Name = "rtChannel17_2";
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel17_2";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 02";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("2", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 0);
            // Column 3 is the only column not covered by channel 1's span, so channels 2, 3 and 4
            // stack down it in rows 0, 1 and 2.
            canvas.SetValue(Grid.ColumnProperty, 3);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Name = "rtChannel17_3";
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel17_3";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 03";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("3", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 1);
            // Channel 3 takes the middle of the right column's three upper cells.
            canvas.SetValue(Grid.ColumnProperty, 3);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Name = "rtChannel17_4";
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel17_4";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 04";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("4", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 2);
            // Channel 4 fills the last cell of the right column above the bottom row.
            canvas.SetValue(Grid.ColumnProperty, 3);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Name = "rtChannel17_5";
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel17_5";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 05";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("5", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            // Row 3 is the bottom row. Channels 5 to 8 take columns 0 to 3, so channel 8 sits in
            // the bottom-right corner below channel 4.
            canvas.SetValue(Grid.RowProperty, 3);
            canvas.SetValue(Grid.ColumnProperty, 0);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Name = "rtChannel17_6";
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel17_6";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 06";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("6", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 3);
            // Channel 6 is the second cell of the bottom row.
            canvas.SetValue(Grid.ColumnProperty, 1);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Name = "rtChannel17_7";
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel17_7";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 07";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("7", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 3);
            // Channel 7 is the third cell of the bottom row.
            canvas.SetValue(Grid.ColumnProperty, 2);

            gd.Children.Add(canvas);

            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }

            rt = new Rectangle();
            rt.Name = "rtChannel17_8";
            rt.Width = ctwidth;
            rt.Height = ctheight;
            rt.Stroke = new SolidColorBrush(Colors.Orange);

            canvas = new Canvas();
            canvas.Name = "cvChannel17_8";
            
            canvas.Width = ctwidth;
            canvas.Height = ctheight;
            canvas.ToolTip = "Channel 08";

            canvas.Background = new SolidColorBrush(Colors.DimGray);
            tb = DrawChannelNumber("8", 0, 0);
            canvas.Children.Add(tb);

            canvas.Children.Add(rt);
            canvas.SetValue(Grid.RowProperty, 3);
            // Channel 8 completes the 4x4 grid: the nine cells of channel 1 plus seven single
            // cells cover all sixteen.
            canvas.SetValue(Grid.ColumnProperty, 3);

            gd.Children.Add(canvas);

            // This register step is the same as for the other tiles. It keeps cvChannel17_8
            // pointing at the canvas from the latest draw.
            if (this.FindName(canvas.Name) == null)
                this.RegisterName(canvas.Name, canvas);
            else
            {
                this.UnregisterName(canvas.Name);
                this.RegisterName(canvas.Name, canvas);
            }
            // Clearing before adding keeps cvLayout17 to a single grid on each redraw.
            cvLayout17.Children.Clear();
            cvLayout17.Children.Add(gd);
        }

        #endregion
    }
}
