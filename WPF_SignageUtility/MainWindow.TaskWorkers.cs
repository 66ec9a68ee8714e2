/*
 * Draws a six-channel preview layout and drives five fixed task slots, each backed by its own
 * BackgroundWorker, on this window. DrawLayout24 splits the cvLayout24 canvas into a 3×4 grid of
 * named channel canvases. The expander helpers collapse or reveal controls whose names end in a
 * slot number. InitialBW must run before any worker starts, because it wires each worker to its
 * DoWork, ProgressChanged and RunWorkerCompleted handlers. Work runs off the UI thread through
 * TaskDoWork, and progress comes back to ProgressbarChanged, which turns the percentage into a
 * status text and a look for that slot's controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WpfAnimatedGif;

namespace WPF_SignageUtility
{
	public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
	{
		
		#region "[Draw Layout Section]"

		/// <summary>
		/// Rebuilds the layout from scratch on each call. Channels 1 and 4 each take a 2×2 block in
		/// the left two columns, and channels 2, 3, 5 and 6 each take one cell in the right column,
		/// top to bottom.
		/// </summary>
		private void DrawLayout24()
		{
			
			// ActualWidth and ActualHeight stay 0 until cvLayout24 has been through a layout pass,
			// so calling this earlier gives zero-sized cells.
			double CanvasWidth = cvLayout24.ActualWidth;
			double CanvasHeight = cvLayout24.ActualHeight;
			
			// Every column and row gets a fixed pixel size rather than a star size, so the grid
			// won't follow later resizes of cvLayout24 until this method runs again.
			Grid wrapGrid = new Grid() {Width = CanvasWidth, Height = CanvasHeight};
			int RowCount = 4;
			int ColumnCount = 3;

			ColumnDefinition col1 = new ColumnDefinition();
			col1.Width = new GridLength(CanvasWidth / ColumnCount);
			wrapGrid.ColumnDefinitions.Add(col1);

			ColumnDefinition col2 = new ColumnDefinition();
			col2.Width = new GridLength(CanvasWidth / ColumnCount);
			wrapGrid.ColumnDefinitions.Add(col2);

			ColumnDefinition col3 = new ColumnDefinition();
			col3.Width = new GridLength(CanvasWidth / ColumnCount);
			wrapGrid.ColumnDefinitions.Add(col3);

			RowDefinition row1 = new RowDefinition();
			row1.Height = new GridLength(CanvasHeight / RowCount);
			wrapGrid.RowDefinitions.Add(row1);

			RowDefinition row2 = new RowDefinition();
			row2.Height = new GridLength(CanvasHeight / RowCount);
			wrapGrid.RowDefinitions.Add(row2);

			RowDefinition row3 = new RowDefinition();
			row3.Height = new GridLength(CanvasHeight / RowCount);
			wrapGrid.RowDefinitions.Add(row3);

			RowDefinition row4 = new RowDefinition();
			row4.Height = new GridLength(CanvasHeight / RowCount);
			wrapGrid.RowDefinitions.Add(row4);

			// Single-cell size. For example, a 600×800 canvas gives 200×200 cells, so channels 1
			// and 4 are 400×400 and the others 200×200.
			double Item_Width = CanvasWidth / ColumnCount;
			double Item_Height = CanvasHeight / RowCount;
			
			// Unfilled orange outline, the same size as the channel canvas, which marks the
			// channel's border.
			Rectangle square = new Rectangle() {Width = Item_Width * 2, Height = Item_Height * 2, Stroke = new SolidColorBrush(Colors.Orange)};

			Canvas cv_channel = new Canvas() {Name = "cvChannel24_1", Width = Item_Width * 2, Height = Item_Height * 2, ToolTip = "Channel 01", Background = new SolidColorBrush(Colors.DimGray)};
			
			// The number is added before the outline, so the outline is drawn on top of it where
			// they overlap at the top-left corner.
			TextBlock txtChannel = DrawChannelNumber("1", 0, 0);
			cv_channel.Children.Add(txtChannel);
			cv_channel.Children.Add(square);
			
			
			// Row 0, column 0 with a span of 2 in each direction places channel 1 in the top-left
			// 2×2 block.
			cv_channel.SetValue(Grid.RowProperty, 0);
			cv_channel.SetValue(Grid.ColumnProperty, 0);
			cv_channel.SetValue(Grid.RowSpanProperty, 2);
			cv_channel.SetValue(Grid.ColumnSpanProperty, 2);
			wrapGrid.Children.Add(cv_channel);
			// Registers the canvas in the window's name scope so that FindName("cvChannel24_1")
			// works. On a redraw the old name is removed first, because RegisterName on a name
			// already in use throws, and so that the name then points at the new canvas.
			if (this.FindName(cv_channel.Name) == null)
				this.RegisterName(cv_channel.Name, cv_channel);
			else
			{
				this.UnregisterName(cv_channel.Name);
				this.RegisterName(cv_channel.Name, cv_channel);
			}
			
			square = new Rectangle() {Width = Item_Width, Height = Item_Height, Stroke = new SolidColorBrush(Colors.Orange)};

			// Channel 2 takes the single cell at row 0, column 2. The same register-or-replace
			// step as for channel 1 follows it.
			cv_channel = new Canvas() {Name = "cvChannel24_2", Width = Item_Width, Height = Item_Height, ToolTip = "Channel 02", Background = new SolidColorBrush(Colors.DimGray)};
			
			txtChannel = DrawChannelNumber("2", 0, 0);
			cv_channel.Children.Add(txtChannel);
			cv_channel.Children.Add(square);
			
			cv_channel.SetValue(Grid.RowProperty, 0);
			cv_channel.SetValue(Grid.ColumnProperty, 2);
			wrapGrid.Children.Add(cv_channel);
			if (this.FindName(cv_channel.Name) == null)
				this.RegisterName(cv_channel.Name, cv_channel);
			else
			{
				this.UnregisterName(cv_channel.Name);
				this.RegisterName(cv_channel.Name, cv_channel);
			}
			
			square = new Rectangle() {Width = Item_Width, Height = Item_Height, Stroke = new SolidColorBrush(Colors.Orange)};

			cv_channel = new Canvas() {Name = "cvChannel24_3", Width = Item_Width, Height = Item_Height, ToolTip = "Channel 03", Background = new SolidColorBrush(Colors.DimGray)};
			
			txtChannel = DrawChannelNumber("3", 0, 0);
			cv_channel.Children.Add(txtChannel);
			cv_channel.Children.Add(square);
			
			cv_channel.SetValue(Grid.RowProperty, 1);
			cv_channel.SetValue(Grid.ColumnProperty, 2);
			wrapGrid.Children.Add(cv_channel);
			if (this.FindName(cv_channel.Name) == null)
				this.RegisterName(cv_channel.Name, cv_channel);
			else
			{
				this.UnregisterName(cv_channel.Name);
				this.RegisterName(cv_channel.Name, cv_channel);
			}
			
			square = new Rectangle() {Width = Item_Width * 2, Height = Item_Height * 2, Stroke = new SolidColorBrush(Colors.Orange)};

			cv_channel = new Canvas() {Name = "cvChannel24_4", Width = Item_Width * 2, Height = Item_Height * 2, ToolTip = "Channel 04", Background = new SolidColorBrush(Colors.DimGray)};
			
			txtChannel = DrawChannelNumber("4", 0, 0);
			cv_channel.Children.Add(txtChannel);
			cv_channel.Children.Add(square);
			
			
			// Channel 4 mirrors channel 1 in the bottom-left block, rows 2–3 and columns 0–1.
			cv_channel.SetValue(Grid.RowProperty, 2);
			cv_channel.SetValue(Grid.ColumnProperty, 0);
			cv_channel.SetValue(Grid.RowSpanProperty, 2);
			cv_channel.SetValue(Grid.ColumnSpanProperty, 2);
			wrapGrid.Children.Add(cv_channel);
			if (this.FindName(cv_channel.Name) == null)
				this.RegisterName(cv_channel.Name, cv_channel);
			else
			{
				this.UnregisterName(cv_channel.Name);
				this.RegisterName(cv_channel.Name, cv_channel);
			}
			
			square = new Rectangle() {Width = Item_Width, Height = Item_Height, Stroke = new SolidColorBrush(Colors.Orange)};

			cv_channel = new Canvas() {Name = "cvChannel24_5", Width = Item_Width, Height = Item_Height, ToolTip = "Channel 05", Background = new SolidColorBrush(Colors.DimGray)};
			
			txtChannel = DrawChannelNumber("5", 0, 0);
			cv_channel.Children.Add(txtChannel);
			cv_channel.Children.Add(square);
			
			cv_channel.SetValue(Grid.RowProperty, 2);
			cv_channel.SetValue(Grid.ColumnProperty, 2);
			wrapGrid.Children.Add(cv_channel);
			if (this.FindName(cv_channel.Name) == null)
				this.RegisterName(cv_channel.Name, cv_channel);
			else
			{
				this.UnregisterName(cv_channel.Name);
				this.RegisterName(cv_channel.Name, cv_channel);
			}
			
			square = new Rectangle() {Width = Item_Width, Height = Item_Height, Stroke = new SolidColorBrush(Colors.Orange)};

			// Channel 6 fills the last cell, at row 3, column 2, which completes the 12 cells: two
			// 2×2 blocks plus four single cells.
			cv_channel = new Canvas() {Name = "cvChannel24_6", Width = Item_Width, Height = Item_Height, ToolTip = "Channel 06", Background = new SolidColorBrush(Colors.DimGray)};
			
			txtChannel = DrawChannelNumber("6", 0, 0);
			cv_channel.Children.Add(txtChannel);
			cv_channel.Children.Add(square);
			
			cv_channel.SetValue(Grid.RowProperty, 3);
			cv_channel.SetValue(Grid.ColumnProperty, 2);
			wrapGrid.Children.Add(cv_channel);
			if (this.FindName(cv_channel.Name) == null)
				this.RegisterName(cv_channel.Name, cv_channel);
			else
			{
				this.UnregisterName(cv_channel.Name);
				this.RegisterName(cv_channel.Name, cv_channel);
			}
			
			// Clears the old grid before adding the new one, so repeated calls don't stack grids
			// on top of each other.
			cvLayout24.Children.Clear();
			cvLayout24.Children.Add(wrapGrid);
		}
		
		/// <summary>
		/// Places the number at the given Left and Top offsets in the parent canvas.
		/// </summary>
		private TextBlock DrawChannelNumber(string txt, double left, double top)
		{
			TextBlock txtNumber = new TextBlock();
			txtNumber.Text = txt;
			txtNumber.Foreground = Brushes.White;
			// Canvas.Left and Canvas.Top only take effect because each caller adds the TextBlock
			// to a Canvas.
			Canvas.SetLeft(txtNumber, left);
			Canvas.SetTop(txtNumber, top);

			return txtNumber;
		}
		
		#endregion
		
		
		/// <summary>
		/// Collapses all eight channel expanders. ShowExpander can then reveal just the number
		/// needed.
		/// </summary>
		private void HideExpander()
		{
			epdChannel_1.Visibility = Visibility.Collapsed;
			epdChannel_2.Visibility = Visibility.Collapsed;
			epdChannel_3.Visibility = Visibility.Collapsed;
			epdChannel_4.Visibility = Visibility.Collapsed;
			epdChannel_5.Visibility = Visibility.Collapsed;
			epdChannel_6.Visibility = Visibility.Collapsed;
			epdChannel_7.Visibility = Visibility.Collapsed;
			epdChannel_8.Visibility = Visibility.Collapsed;
		}
		
		/// <summary>
		/// Collapses all five task expanders. The completion handlers call this under lockerTaskDel
		/// before ResortEpd.
		/// </summary>
		private void TaskExpanderHide()
		{
			epdTask_1.Visibility = Visibility.Collapsed;
			epdTask_2.Visibility = Visibility.Collapsed;
			epdTask_3.Visibility = Visibility.Collapsed;
			epdTask_4.Visibility = Visibility.Collapsed;
			epdTask_5.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Collapses both the file list and the update grid for each of the eight channels.
		/// Collapsed elements take no layout space.
		/// </summary>
		private void HideExpContent()
		{
			lbAllFiles_1.Visibility = Visibility.Collapsed;
			lbAllFiles_2.Visibility = Visibility.Collapsed;
			lbAllFiles_3.Visibility = Visibility.Collapsed;
			lbAllFiles_4.Visibility = Visibility.Collapsed;
			lbAllFiles_5.Visibility = Visibility.Collapsed;
			lbAllFiles_6.Visibility = Visibility.Collapsed;
			lbAllFiles_7.Visibility = Visibility.Collapsed;
			lbAllFiles_8.Visibility = Visibility.Collapsed;
			
			dgUpdateFiles_1.Visibility = Visibility.Collapsed;
			dgUpdateFiles_2.Visibility = Visibility.Collapsed;
			dgUpdateFiles_3.Visibility = Visibility.Collapsed;
			dgUpdateFiles_4.Visibility = Visibility.Collapsed;
			dgUpdateFiles_5.Visibility = Visibility.Collapsed;
			dgUpdateFiles_6.Visibility = Visibility.Collapsed;
			dgUpdateFiles_7.Visibility = Visibility.Collapsed;
			dgUpdateFiles_8.Visibility = Visibility.Collapsed;
		}
		
		
		/// <summary>
		/// Shows the first ChannelCount channel expanders, looked up as epdChannel_1, epdChannel_2
		/// and so on. A count of 0 shows none. Counts from 0 to 8 match the expanders that
		/// HideExpander handles.
		/// </summary>
		private void ShowExpander(int ChannelCount)
		{
			Expander epdChannel_i = new Expander();
			for (int i = 0; i < ChannelCount;i++)
			{
				epdChannel_i = ((Expander) (FindName("epdChannel_" + (i + 1).ToString())));
				epdChannel_i.Visibility = Visibility.Visible;
			}
	    }
		
		#region "[Background worker section]"
		/// <summary>
		/// Must run once, before any worker's RunWorkerAsync. Each worker's handlers are tied to
		/// one slot number, and that number links the slot's worker, its task ID and its controls.
		/// </summary>
		private void InitialBW()
		{
			// Without WorkerReportsProgress set to true, a call to ReportProgress from TaskDoWork
			// throws InvalidOperationException.
			this.bwTask_1.WorkerReportsProgress = true;
			this.bwTask_1.DoWork += new DoWorkEventHandler(this.bwTask1_DoWork);
			this.bwTask_1.ProgressChanged += new ProgressChangedEventHandler(this.bwTask1_ProgressChanged);
			this.bwTask_1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bwTask_1_RunWorkerCompleted);
	
			this.bwTask_2.WorkerReportsProgress = true;
			this.bwTask_2.DoWork += new DoWorkEventHandler(this.bwTask2_DoWork);
			this.bwTask_2.ProgressChanged += new ProgressChangedEventHandler(this.bwTask2_ProgressChanged);
			this.bwTask_2.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bwTask_2_RunWorkerCompleted);
			
			this.bwTask_3.WorkerReportsProgress = true;
			this.bwTask_3.DoWork += new DoWorkEventHandler(this.bwTask3_DoWork);
			this.bwTask_3.ProgressChanged += new ProgressChangedEventHandler(this.bwTask3_ProgressChanged);
			this.bwTask_3.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bwTask_3_RunWorkerCompleted);
			
			this.bwTask_4.WorkerReportsProgress = true;
			this.bwTask_4.DoWork += new DoWorkEventHandler(this.bwTask4_DoWork);
			this.bwTask_4.ProgressChanged += new ProgressChangedEventHandler(this.bwTask4_ProgressChanged);
			this.bwTask_4.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bwTask_4_RunWorkerCompleted);
			
			this.bwTask_5.WorkerReportsProgress = true;
			this.bwTask_5.DoWork += new DoWorkEventHandler(this.bwTask5_DoWork);
			this.bwTask_5.ProgressChanged += new ProgressChangedEventHandler(this.bwTask5_ProgressChanged);
			this.bwTask_5.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bwTask_5_RunWorkerCompleted);

			// Keys "1" to "5" match the slot strings used by the completion handlers and as keys
			// into ltTaskCorrespond.
			this.ltBW.Add("1", bwTask_1);
			this.ltBW.Add("2", bwTask_2);
			this.ltBW.Add("3", bwTask_3);
			this.ltBW.Add("4", bwTask_4);
			this.ltBW.Add("5", bwTask_5);
		}
		
		
		/// <summary>
		/// Finishes slot 5. It runs on the UI thread that started the worker, so it can touch
		/// controls directly. Unlike slots 1–4, this handler leaves btAddTask as it is.
		/// </summary>
		private void bwTask_5_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			 string strSlot = "5";
			 if (alUserDelete.Contains(strSlot))
			 {
				 // If the user asked to delete this slot, every task expander is collapsed and
				 // ResortEpd is called for the slot. Both happen under lockerTaskDel so that
				 // another slot's completion can't rearrange the expanders at the same time.
				 lock (lockerTaskDel) 
			     {
					 TaskExpanderHide();
					 ResortEpd(strSlot);
				 }
				 // The slot is removed from alUserDelete after the resort, so a later completion
				 // of the same slot doesn't trigger another resort.
				 alUserDelete.Remove(strSlot);
			 }
			imgDelLoading_5.Visibility = Visibility.Hidden;
			// The expander is found by name, and a missing one is skipped. It is enabled again
			// once the work has ended, whether or not a delete happened.
			Expander epd = ((Expander) (FindName("epdTask_" + strSlot)));
			if ((epd != null))
			{
				epd.IsEnabled = true;
			}
		}
		
		/// <summary>
		/// Same completion steps as slot 5, and it also enables btAddTask again.
		/// </summary>
		private void bwTask_4_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			 string strSlot = "4";
			 if (alUserDelete.Contains(strSlot))
			 {
				 lock (lockerTaskDel) 
			     {
					 TaskExpanderHide();
					 ResortEpd(strSlot);
				 }
				 alUserDelete.Remove(strSlot);
			 }
			btAddTask.IsEnabled = true;
			imgDelLoading_4.Visibility = Visibility.Hidden;
			Expander epd = ((Expander) (FindName("epdTask_" + strSlot)));
			if ((epd != null))
			{
				epd.IsEnabled = true;
			}
		}
		private void bwTask_3_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			string strSlot = "3";
			 if (alUserDelete.Contains(strSlot))
			 {
				 lock (lockerTaskDel) 
			     {
					 TaskExpanderHide();
					 ResortEpd(strSlot);
				 }
				 alUserDelete.Remove(strSlot);
			 }
			btAddTask.IsEnabled = true;
			imgDelLoading_3.Visibility = Visibility.Hidden;
			Expander epd = ((Expander) (FindName("epdTask_" + strSlot)));
			if ((epd != null))
			{
				epd.IsEnabled = true;
			}
		}
		
		private void bwTask_2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			string strSlot = "2";
			 if (alUserDelete.Contains(strSlot))
			 {
				 lock (lockerTaskDel) 
			     {
					 TaskExpanderHide();
					 ResortEpd(strSlot);
				 }
				 alUserDelete.Remove(strSlot);
			 }
			btAddTask.IsEnabled = true;
			imgDelLoading_2.Visibility = Visibility.Hidden;
			Expander epd = ((Expander) (FindName("epdTask_" + strSlot)));
			if ((epd != null))
			{
				epd.IsEnabled = true;
			}
		}
		
		/// <summary>
		/// Completion for slot 1. The steps are the same as slots 2–4: an optional
		/// delete-and-resort, then btAddTask is enabled again, the loading image is hidden and the
		/// expander is re-enabled.
		/// </summary>
		private void bwTask_1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			string strSlot = "1";
			if (alUserDelete.Contains(strSlot))
			{
				lock (lockerTaskDel)
				{
					TaskExpanderHide();
					ResortEpd(strSlot);
				}

				alUserDelete.Remove(strSlot);
			}

			btAddTask.IsEnabled = true;
			imgDelLoading_1.Visibility = Visibility.Hidden;
			Expander epd = ((Expander) (FindName("epdTask_" + strSlot)));
			if ((epd != null))
			{
				epd.IsEnabled = true;
			}
		}
		
		/// <summary>
		/// Runs on a thread-pool thread. It reads the task ID mapped to slot 1, so ltTaskCorrespond
		/// must hold key "1" before the worker starts.
		/// </summary>
		private void bwTask1_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker bg = ((BackgroundWorker) (sender));
			string sTaskID = ltTaskCorrespond["1"].ToString();
			
			// A task ID listed in alTaskFileOut is skipped. The worker then ends at once and goes
			// straight to its completion handler.
			if (!alTaskFileOut.Contains(sTaskID))
				TaskDoWork(sTaskID, bg);
		}
		
		/// <summary>
		/// Runs on the UI thread for each ReportProgress call from slot 1's work. It copies the
		/// percentage into pgbTask_1, then lets ProgressbarChanged pick the status.
		/// </summary>
		private void bwTask1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressBar pgbTask1 = ((ProgressBar) (FindName("pgbTask_1")));
			TextBlock txtTask1 = ((TextBlock) (FindName("tbkTask_1")));
			
			pgbTask1.Value = ((double) (e.ProgressPercentage));
			
			string sTaskID = ltTaskCorrespond["1"].ToString();
			ProgressbarChanged(pgbTask1, txtTask1, sTaskID);
		}
	
		/// <summary>
		/// Slot 2 version of the DoWork handler. It reads key "2" from ltTaskCorrespond.
		/// </summary>
		private void bwTask2_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker bg = ((BackgroundWorker) (sender));
			string sTaskID = ltTaskCorrespond["2"].ToString();

			if (!alTaskFileOut.Contains(sTaskID))
				TaskDoWork(sTaskID, bg);
		}
		
		private void bwTask2_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressBar pgbTask2 = ((ProgressBar) (FindName("pgbTask_2")));
			TextBlock txtTask2 = ((TextBlock) (FindName("tbkTask_2")));
			
			pgbTask2.Value = ((double) (e.ProgressPercentage));
			
			string sTaskID = ltTaskCorrespond["2"].ToString();
			ProgressbarChanged(pgbTask2, txtTask2, sTaskID);
		}		
		
        /// <summary>
        /// Slot 3 version of the DoWork handler. It reads key "3" from ltTaskCorrespond.
        /// </summary>
        private void bwTask3_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker bg = ((BackgroundWorker) (sender));
			string sTaskID = ltTaskCorrespond["3"].ToString();
			
			if (!alTaskFileOut.Contains(sTaskID))
				TaskDoWork(sTaskID, bg);
		}
		
		private void bwTask3_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressBar pgbTask3 = ((ProgressBar) (FindName("pgbTask_3")));
			TextBlock txtTask3 = ((TextBlock) (FindName("tbkTask_3")));
			
			pgbTask3.Value = ((double) (e.ProgressPercentage));
			
			string sTaskID = ltTaskCorrespond["3"].ToString();
			ProgressbarChanged(pgbTask3, txtTask3, sTaskID);
		}
		
		/// <summary>
		/// Slot 4 version of the DoWork handler. It reads key "4" from ltTaskCorrespond.
		/// </summary>
		private void bwTask4_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker bg = ((BackgroundWorker) (sender));
			string sTaskID = ltTaskCorrespond["4"].ToString();
			
			if (!alTaskFileOut.Contains(sTaskID))
				TaskDoWork(sTaskID, bg);
		}
		
		private void bwTask4_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressBar pgbTask4 = ((ProgressBar) (FindName("pgbTask_4")));
			TextBlock txtTask4 = ((TextBlock) (FindName("tbkTask_4")));
			
			pgbTask4.Value = ((double) (e.ProgressPercentage));
			
			string sTaskID = ltTaskCorrespond["4"].ToString();
			ProgressbarChanged(pgbTask4, txtTask4, sTaskID);
		}
		
		/// <summary>
		/// Slot 5 version of the DoWork handler. It reads key "5" from ltTaskCorrespond.
		/// </summary>
		private void bwTask5_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker bg = ((BackgroundWorker) (sender));
			string sTaskID = ltTaskCorrespond["5"].ToString();

			if (!alTaskFileOut.Contains(sTaskID))
				TaskDoWork(sTaskID, bg);
		}
		
		/// <summary>
		/// Updates pgbTask_5 and tbkTask_5 the same way as the other slots, using the task ID
		/// mapped to "5".
		/// </summary>
		private void bwTask5_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressBar pgbTask5 = ((ProgressBar) (FindName("pgbTask_5")));
			TextBlock txtTask5 = ((TextBlock) (FindName("tbkTask_5")));
			
			pgbTask5.Value = ((double) (e.ProgressPercentage));
			
			string sTaskID = ltTaskCorrespond["5"].ToString();
			ProgressbarChanged(pgbTask5, txtTask5, sTaskID);
		}
		
		private void bwTask_DoWork(object sender, DoWorkEventArgs e)
		{
		}
		
		private void bwTask_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
		}
		
		#endregion "[Background worker section]"
		
		#region "[Progress bar section]"
		/// <summary>
		/// Maps the bar's value to a status. A value above 0 and below 30 shows "Converting", and
		/// exactly 30, 60 and 90 show stage names. Any other value falls into the last branch,
		/// which only acts on 100 and 0. For example, 45 leaves the current text unchanged.
		/// </summary>
		private void ProgressbarChanged(ProgressBar pgb, TextBlock tbk, string TaskID)
		{
			if (pgb.Value < 30 && pgb.Value > 0)
			{
				tbk.Text = "Converting";
			}
			else if(pgb.Value == 30)
			{
				tbk.Text = "Compressing";
			}
			else if(pgb.Value == 60)
			{
				tbk.Text = "Uploading…";
			}
			else if(pgb.Value == 90)
			{
				tbk.Text = "Uploading…";
			}
			else
			{
				// Whether the task ID is in alTaskFail decides if 100 means success or failure.
				// The flag has to be set before the final report of 100 arrives.
				if(!alTaskFail.Contains(TaskID))
				{
					if(pgb.Value == 100)
					{
						tbk.Text = "Completed";
						btAddTask.IsEnabled = true;
						string sPgbName = pgb.Name;
						// Takes the slot number from the bar's name after the first underscore.
						// For example, "pgbTask_3" gives "3", which then finds tbkTaskName_3 and
						// btTaskRestart_3.
						string strSlot = sPgbName.Substring(sPgbName.IndexOf("_") + 1, sPgbName.Length - (sPgbName.IndexOf("_") + 1));

						TextBlock txtTaskName = ((TextBlock) (FindName("tbkTaskName_" + strSlot)));
						txtTaskName.Foreground = Brushes.Black;


						
						Button btRestart = ((Button) (FindName("btTaskRestart_" + strSlot)));
						btRestart.Visibility = Visibility.Collapsed;
						
					}
				}
				else
				{
					// A failed task still reaches 100. It is shown as "Failed", with the restart
					// button visible and the name in tomato red. btAddTask is not enabled on this
					// path.
					if (pgb.Value == 100)
					{
						tbk.Text = "Failed";
						string sPgbName = pgb.Name;
						string strSlot = sPgbName.Substring(sPgbName.IndexOf("_") + 1, sPgbName.Length - (sPgbName.IndexOf("_") + 1));

						Button btRestart = ((Button) (FindName("btTaskRestart_" + strSlot)));
						btRestart.Visibility = Visibility.Visible;
						
						TextBlock txtTaskName = ((TextBlock) (FindName("tbkTaskName_" + strSlot)));
						txtTaskName.Foreground = Brushes.Tomato;
						
						

					}
				}
				
				// This check is separate from the success and failure check. A value of 0 always
				// shows the upload error text, enables btAddTask and offers a restart, whether or
				// not the task is in alTaskFail.
				if(pgb.Value == 0)
				{
					tbk.Text = "An error occurred during uploading.";
					btAddTask.IsEnabled = true; 

					string sPgbName = pgb.Name;
					string strSlot = sPgbName.Substring(sPgbName.IndexOf("_") + 1, sPgbName.Length - (sPgbName.IndexOf("_") + 1));

					Button btRestart = ((Button) (FindName("btTaskRestart_" + strSlot)));
					btRestart.Visibility = Visibility.Visible;
					
					TextBlock txtTaskName = ((TextBlock) (FindName("tbkTaskName_" + strSlot)));
				    txtTaskName.Foreground = Brushes.Tomato;


				}
			}
		}
		
		#endregion
	}
}
