/*
 * Keeps a library list of audio files and a mixing canvas where clips from the library are
 * dropped, moved and layered. When playback starts, each clip on the canvas goes to the audio
 * interface with its rounded horizontal position as its start position and the current slider
 * volume. A thread-pool timer then moves a playhead marker across the canvas. Several pieces of
 * state are shared across handlers: dropCount links the library's mouse handlers to the canvas
 * drop, enterPoint links DragOver to Drop, and _isDown/_isDragging link the canvas mouse handlers.
 * The play/stop tooltip text is the playback flag. Page_Load attaches the canvas move handlers,
 * play detaches them, and stop attaches them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using PCAudioMixer.Properties;
using System.Windows.Threading;
using ListBox = System.Windows.Controls.ListBox;
using Slider = System.Windows.Controls.Slider;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using ToolTip = System.Windows.Controls.ToolTip;


namespace PCAudioMixer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by all instances because it is static. It goes up once per added library item and
        /// down once per removal, and it supplies the numeric suffix of each new item's Name.
        /// Because removals lower it, it holds the current number of added items rather than a
        /// running id.
        /// </summary>
        private static int count=0;
        private Label lblInfo = null;
        /// <summary>
        /// Built on first access and reused after that. Its height comes from libraryContent.Height
        /// at that first access, so later size changes of libraryContent do not affect it.
        /// </summary>
        private Label lblInformations
        {
            get
            {
                if (lblInfo != null)
                {
                    return lblInfo;
                }
                lblInfo = new Label { Name = "Instructions", Width = 180, Height = libraryContent.Height - 10, Foreground = new SolidColorBrush(Colors.White), Content = new TextBlock { Text = " Instructions \n Mix it up!\n Drag sound clips from the library on the left into the mixing Pane.\n Move sound files in the play area by clicking and dragging. \n\n Layer sound to create your unique mix.", TextWrapping = TextWrapping.Wrap, } };
                return lblInfo;
            }
        }

        /// <summary>
        /// Backing field for VolumeControl; it stays null until the getter first runs.
        /// </summary>
        private Slider pVolSlider = null;
        public MainWindow()
        {
            InitializeComponent();
            // Reading VolumeControl here creates the slider. The negative top offset places the
            // pop-up slider above its anchor inside mpControlOp.
            Canvas.SetLeft(VolumeControl, 78);
            Canvas.SetTop(VolumeControl, -98);
            mpControlOp.Children.Add(VolumeControl);
            // Reading ruler here creates it, with its width taken from AMCanvas.Width at this
            // moment.
            AMCanvas.Children.Add(ruler);
            
            // Attaches the canvas clip-moving handlers. Play detaches them and each stop calls
            // Page_Load again, which keeps a single attachment in place.
            Page_Load();
        }
        public Brush brush { get; set; }
        /// <summary>
        /// Lazily creates a slider that starts hidden, has a range of 0 to 100 and starts at 90. A
        /// slider assigned through the setter is returned as is, without the handlers that the
        /// getter attaches.
        /// </summary>
        public Slider VolumeControl
        {
            get 
            {
                if (pVolSlider != null)
                {
                    return pVolSlider;
                }
                pVolSlider = new Slider { 
                    Height = 100,Interval = 10,
                    LargeChange = 20,
                    SmallChange = 1,
                    AutoToolTipPlacement=System.Windows.Controls.Primitives.AutoToolTipPlacement.TopLeft,
                    TickPlacement=System.Windows.Controls.Primitives.TickPlacement.TopLeft,
                    Value = 90, 
                    Minimum = 0, 
                    Maximum = 100, 
                    Name = "SlVolumeControl", 
                    TickFrequency = 10, 
                    Width = 25, 
                    Orientation = System.Windows.Controls.Orientation.Vertical, 
                    Visibility = System.Windows.Visibility.Hidden, 
                };
                pVolSlider.ValueChanged += SlVolumeControl_ValueChanged;
                pVolSlider.LostFocus += SlVolumeControl_LostFocus;
                pVolSlider.LostMouseCapture += SlVolumeControl_LostMouseCapture;
                
                return pVolSlider;
            }
            set
            {
                pVolSlider = value;
            }
        }

        private void pVolSlider_LostMouseCapture(object sender, MouseEventArgs e)
        {
        }
        private DockPanel _visualtimeLine = null;
        /// <summary>
        /// Builds the playhead marker once: a triangle pointing down, a thin bar and a triangle
        /// pointing up, stacked in a DockPanel. PlayAudio and DragMoved cast Children[1] to the
        /// bar, so the order in which the children are added must stay the same.
        /// </summary>
        public DockPanel visualTimeLine
        {
            get
            {
                if (_visualtimeLine != null)
                {
                    return _visualtimeLine;
                }
                _visualtimeLine = new DockPanel(); _visualtimeLine.Background = new SolidColorBrush(Colors.Transparent);
                // The triangles are 16 wide, so shifting the panel left by 8 centres the marker's
                // apex on the Canvas.Left value that dotimejob sets.
                Canvas.SetLeft(_visualtimeLine, -8);
                
                PointCollection upperPoints = new PointCollection(3);
                upperPoints.Add(new System.Windows.Point(0, 0));
                upperPoints.Add(new System.Windows.Point(16, 0));
                upperPoints.Add(new System.Windows.Point(8, 8));

                var upperTriangle = new Polygon() { Name = "uperTriangle", Points = upperPoints, Fill = new SolidColorBrush(Color.FromArgb(255, 180,1, 101)) };
                DockPanel.SetDock(upperTriangle, Dock.Top);
                _visualtimeLine.Children.Add(upperTriangle);
                
                var line = new System.Windows.Shapes.Rectangle { Name = "visualTimeLineRect", Width = 2, Height = 20, Fill = new SolidColorBrush(Color.FromArgb(255, 180, 1, 101)) };
                DockPanel.SetDock(line, Dock.Top);
                _visualtimeLine.Children.Add(line);

                PointCollection lowerPoints = new PointCollection(3);
                lowerPoints.Add(new System.Windows.Point(8, 0));
                lowerPoints.Add(new System.Windows.Point(16, 8));
                lowerPoints.Add(new System.Windows.Point(0, 8));

                var lowerTriangle = new Polygon() { Name = "lowerTriangle", Points = lowerPoints, Fill = new SolidColorBrush(Color.FromArgb(255, 180, 1, 101)) };
                DockPanel.SetDock(lowerTriangle, Dock.Bottom);
                _visualtimeLine.Children.Add(lowerTriangle);
                return _visualtimeLine;
            }
        }

        private Ruler _ruler =null;
        public Ruler ruler
        {
            get
            {
                if (_ruler != null)
                {
                    return _ruler;
                }
                // Starts as wide as the canvas. DragMoved widens the two together so that the
                // ruler marks stay aligned with clip positions.
                _ruler = new Ruler { Name = "hruler", Width = AMCanvas.Width, Unit = Unit.Cm, Length = 14, Margin = new Thickness(1, 0, 0, 0), Zoom = 1.32, AutoSize = true, ClipToBounds = true, Marks = MarksLocation.Down, MarkNumbers = 50 };
                return _ruler;
            }
        }


        private void SlVolumeControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 45.7 sends a volume of 45.
            pcAudioMixerInterface.changeVolume((int)e.NewValue);
        }
        private void SlVolumeControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // The slider closes when focus leaves it or when mouse capture ends after a drag of
            // the thumb.
            VolumeControl.Visibility = System.Windows.Visibility.Hidden;
        }
        
        private void SlVolumeControl_LostMouseCapture(object sender, MouseEventArgs e)
        {
            VolumeControl.Visibility = System.Windows.Visibility.Hidden;
        }

        private void btnVolume_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the button toggles the pop-up slider. Hidden and Collapsed both count as
            // not visible, so either state leads to showing it.
            if (VolumeControl.Visibility != System.Windows.Visibility.Visible)
            {
                VolumeControl.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                VolumeControl.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// The single audio back end for the window. Every play, stop, clear and volume change goes
        /// through this instance.
        /// </summary>
        private PCAudioMixerInterface pcAudioMixerInterface = new PCAudioMixerInterface();
        /// <summary>
        /// Left coordinate of the playhead. It starts at -7, dotimejob raises it by 0.2 per tick,
        /// and stop or clear-all reset it to 0.
        /// </summary>
        private double visualtimeLineLeft = -7;
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Playback is stopped and the media cleared before the window closes. OnClosing then
            // clears it a second time.
            pcAudioMixerInterface.stop();
            pcAudioMixerInterface.clear();
            
            this.Close();
            Application.Current.Shutdown();
        }

        private void lblAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.FileName = "songs";
            openFileDlg.DefaultExt = ".mp3";
            openFileDlg.Multiselect = true;
            // Each filter is a description and pattern pair separated by '|'. The last pair
            // accepts any file, so the library does not check the file format here.
            openFileDlg.Filter = "MP3 files (.mp3)|*.mp3|Windows Media Files (.wav)|*.wav|MPEG4 Audio (*.M4A)|*.M4A|All Files (*.*)|*.*";
            Nullable<bool> result = openFileDlg.ShowDialog();

            if (result == true)
            {
                string[] audioFilePaths = openFileDlg.FileNames;
                // Each selected file is checked against the library separately, so a selection
                // that mixes new files and duplicates still adds the new ones.
                foreach (string AMFilePath in audioFilePaths)
                {
                    string fileName = System.IO.Path.GetFileName(AMFilePath);
                    try
                    {
                        bool exists = false;
                        // Duplicates are found by file name only. Two files with the same name in
                        // different folders count as the same file, and the second one is rejected
                        // with a message.
                        foreach (ListViewItem item in lstParent.Items)
                        {
                            AMButton button = item.Content as AMButton;
                            if (System.IO.Path.GetFileName(button.fileFullName) == fileName)
                            {
                                exists = true;
                                PCMessageBox.ShowPCMessage(fileName + "\nFile already exists");
                                break;
                                
                            }
                        }
                        // Skips only this file; the loop goes on with the rest of the selection.
                        if (exists)
                            continue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(ex.Message);
                        PCMessageBox.ShowPCMessage(ex.Message);
                        // An exception during the duplicate check is logged and shown, and it ends
                        // the whole loop, so the remaining selected files are not added.
                        break;
                    }
                    // count is raised only after the item is built, so the first item added to an
                    // empty library gets the suffix 0.
                    lstParent.Items.Add(this.getListViewItem(fileName, AMFilePath));
                    count++;
                }
            }
        }
        /// <summary>
        /// Builds one library entry: an AMButton holding the full path, showing an icon and the
        /// file name, inside a ListViewItem that is 196 wide. The icon resource is written as PNG
        /// into a memory stream, and a BitmapImage is loaded from that stream to serve as the
        /// rectangle's fill.
        /// </summary>
        private ListViewItem getListViewItem(string audioFileName, string audioFilePath)
        {

            AMButton newAM = new AMButton();
            newAM.fileFullName = audioFilePath;
            newAM.Height = 30;
            newAM.Width = 180;
            newAM.Name = "bTemp" + count.ToString();
            Stream imageStream = new MemoryStream();
            Properties.Resources.musicIcon1.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
            BitmapImage imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.StreamSource = imageStream;
            imageSource.EndInit();
            ImageBrush iconFill = new ImageBrush();
            iconFill.ImageSource = imageSource;
            newAM.BorderThickness = new Thickness(0);
            // The tooltip shows the trimmed name, while the text block below shows the name
            // untrimmed.
            newAM.ToolTip = audioFileName.Trim();

            StackPanel sP = new StackPanel();
            sP.Orientation = System.Windows.Controls.Orientation.Horizontal;
            sP.Children.Add(new System.Windows.Shapes.Rectangle()
            {
                Width = 30,
                Height = 30,
                Fill = iconFill
            });
            TextBlock newText = new TextBlock();
            newText.Text = audioFileName;
            newText.Background = new SolidColorBrush(Color.FromArgb(255, 28, 28, 29));
            newText.Foreground = new SolidColorBrush(Colors.White);
            sP.Children.Add(newText);
            sP.Background = new SolidColorBrush(Colors.Transparent);
            newAM.Background = new SolidColorBrush(Color.FromArgb(255, 28, 28, 29));
            newAM.Content = sP;

            // The panel and text are set to 196 even though the button is 180 wide, so the name
            // runs to the full width of the list item.
            sP.Width = 196;
            newText.Width = 196;
            ListViewItem item = new ListViewItem();
            item.Content = newAM;
            item.Name = "lTemp" + count.ToString();
            item.Height = 30;
            item.Width = 196;
            item.BorderThickness = new Thickness(0);
            item.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            item.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            return item;
        }

        /// <summary>
        /// Removes the first library entry whose button has keyboard focus. If no button has focus,
        /// the user is asked to select a file instead.
        /// </summary>
        private void lblRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (lstParent.Items.Count > 0)
            {
                try
                {
                    foreach (ListViewItem item in lstParent.Items)
                    {
                        AMButton button = item.Content as AMButton;
                        if (button.IsFocused)
                        {
                            // The method returns straight after removing, so the foreach never
                            // resumes over the collection it just changed.
                            lstParent.Items.Remove(item);
                            count--;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message);
                }
                PCMessageBox.ShowPCMessage("Please select files to remove.");
            }
            else
            {
                PCMessageBox.ShowPCMessage("No sound files in the Library.");
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed. That failure is only
                // logged, and the window stays where it is.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Logger.Write(ex.Message);
            }
        }

        /// <summary>
        /// Holds the library list while it is taken out of musicLibrary, so that MouseLeave can put
        /// the same instance back.
        /// </summary>
        private ListView _lstParent { get; set; }
        Point startPoint;
        Point enterPoint;

        /// <summary>
        /// While the pointer is over the image, the library list is swapped for the instructions
        /// label on a green background. The current background is saved first so it can be
        /// restored.
        /// </summary>
        private void image1_MouseEnter(object sender, MouseEventArgs e)
        {
            _lstParent = (ListView)musicLibrary.Children[musicLibrary.Children.IndexOf(lstParent)];
            musicLibrary.Children.Remove(_lstParent);
            // The saved brush comes from brdElement, but MouseLeave assigns it to musicLibrary.
            brush = brdElement.Background;
            musicLibrary.Background = new SolidColorBrush(Color.FromArgb(255, 74, 105, 33));
            musicLibrary.Children.Add(lblInformations);
        }

        private void image1_MouseLeave(object sender, MouseEventArgs e)
        {
            musicLibrary.Background = brush;
            // The label is removed only when libraryContent has children. Otherwise it stays next
            // to the list that is added back.
            if(libraryContent.Children.Count>0)
                musicLibrary.Children.Remove(lblInformations);
            if (!musicLibrary.Children.Contains(_lstParent))
            {
                musicLibrary.Children.Add(_lstParent);
            }
        }

        /// <summary>
        /// Checks the proposed top edge of a dropped clip against every AMButton on the canvas, in
        /// child order. Only the first overlapping clip is considered, and the shifted value is
        /// returned without checking it against the other clips.
        /// </summary>
        private double getNonOverLappedYPosition(double yPos)
        {
            foreach (UIElement elem in AMCanvas.Children)
            {
                AMButton button = elem as AMButton;
                if (button != null)
                {
                    Point lp = button.TranslatePoint(new Point(0, 0), AMCanvas);
                    // A clip is taken to cover the 30-pixel band below its top edge, which matches
                    // the fixed clip height of 30. The new clip overlaps when its own band meets
                    // that band; bands that only touch are not treated as an overlap.
                    if (yPos > lp.Y - 30 && yPos < (lp.Y + 30))
                    {
                        // The position moves down one clip height, so a drop at y = 40 onto a clip
                        // whose top is at 25 becomes y = 70. A drop at or above that top goes just
                        // below the clip, at y = 55.
                        yPos = Math.Max(yPos, lp.Y) + 30;
                        return yPos;
                    }
                }
            }
            return yPos;
        }

        /// <summary>
        /// Creates a new canvas clip from a library item dropped in the "MyFormat" format. The clip
        /// is placed where the pointer last was during DragOver, shifted down if needed to avoid
        /// another clip.
        /// </summary>
        private void AMCanvas_Drop(object sender, DragEventArgs e)
        {
            
            if (e.Data.GetDataPresent("MyFormat"))
            {
                // A press in the library sets dropCount to 1. The first drop raises it to 2, and
                // any further drop returns here until the next press resets it. Each press
                // therefore produces at most one clip.
                if (dropCount > 1)
                    return;
                try
                {                
                    dropCount++;
                    draggedItem = e.Data.GetData("MyFormat") as ListViewItem;
                    AMButton elem = draggedItem.Content as AMButton;
                    AMButton newAM = new AMButton();
                    try
                    {
                        enterPoint.Y = getNonOverLappedYPosition(enterPoint.Y);
                        // The drop position is applied as a margin, not as Canvas.Left/Top. A
                        // later move adds a Canvas offset on top of this margin.
                        newAM.Margin = new Thickness(enterPoint.X, enterPoint.Y, 0, 0);
                        newAM.fileFullName = elem.fileFullName;
                        newAM.Height = 30;
                        newAM.Width = 180;
                        // Named from dropCount, which is normally 2 at this point, so several
                        // clips can share the same Name.
                        newAM.Name = "bTemp" + dropCount.ToString();
                        Stream imageStream = new MemoryStream();
                        Properties.Resources.musicIcon.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                        BitmapImage imageSource = new BitmapImage();
                        imageSource.BeginInit();
                        imageSource.StreamSource = imageStream;
                        imageSource.EndInit();
                        ImageBrush iconFill = new ImageBrush();
                        iconFill.ImageSource = imageSource;
                        newAM.BorderThickness = new Thickness(0);
                        newAM.ToolTip = System.IO.Path.GetFileName(elem.fileFullName);

                        StackPanel sP = new StackPanel();
                        sP.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        sP.Children.Add(new System.Windows.Shapes.Rectangle()
                        {
                            Width = 30,
                            Height = 30,
                            Fill = iconFill
                        });
                        TextBlock newText = new TextBlock();
                        newText.Text = System.IO.Path.GetFileName(elem.fileFullName);
                        newText.Background = new SolidColorBrush(Color.FromArgb(255, 180, 1, 101));
                        sP.Children.Add(newText);
                        sP.Background = new SolidColorBrush(Colors.Transparent);
                        newAM.Background = new SolidColorBrush(Color.FromArgb(255, 180, 1, 101));
                        newAM.Content = sP;

                        double width = 0.0;
                        try
                        {
                            // The clip's width in pixels is set to the value getDuration returns,
                            // with a minimum of 37. For example, 20 becomes 37 and 250 stays 250.
                            width = pcAudioMixerInterface.getDuration(newAM.fileFullName);
                            if (width < 37)
                                width = 37;
                            sP.Width = width;
                            newText.Width = width;
                            newAM.Width = width;
                        }
                        catch (Exception ex)
                        {
                            // If getDuration fails, the button keeps its width of 180 and the
                            // panel and text keep no explicit width.
                            Logger.Write(ex.Message);
                        }

                        
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(ex.Message);
                    }
                    

                    // The clip is added to the canvas even if setup failed partway through,
                    // because this add sits outside the inner try.
                    Canvas newC = sender as Canvas;
                    newC.Children.Add(newAM);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message);
                    
                }
            }
        }

        private void AMCanvas_DragEnter(object sender, DragEventArgs e)
        {
            // The drop effect is cleared when the data lacks a "contact" format or when the event
            // is raised by the canvas itself.
            if (!e.Data.GetDataPresent("contact") || sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private int dropCount = 0;
        /// <summary>
        /// System.Threading.Timer calls its callback on a thread-pool thread, which is why
        /// dotimejob marshals its work onto the dispatcher.
        /// </summary>
        private System.Threading.Timer visualiseTimeLinetimer;

        private void LV_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Arms the canvas drop for this press, following the dropCount rule described in
            // AMCanvas_Drop.
            dropCount = 1;
            // Taken relative to the window because of the null argument, matching the coordinates
            // used in LV_PreviewMouseMove.
            startPoint = e.GetPosition(null);
        }

        private void LV_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
                // Clears the counter when the button is released over the list, so the next press
                // starts from a known state.
                dropCount = 0;
        }

        

        private ListViewItem draggedItem = null;

        /// <summary>
        /// Walks up the visual tree, starting with the element itself, and returns the first
        /// element of type T. It returns null once the root is passed without finding a match.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        private void AMCanvas_DragOver(object sender, DragEventArgs e)
        {
            // Keeps updating the pointer position in canvas coordinates during the drag. Drop uses
            // the last value recorded here.
            enterPoint = e.GetPosition(AMCanvas);
        }

        private void LV_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;
            // A drag starts only after the pointer has moved horizontally more than the system's
            // minimum drag distance while the left button is held.
            if (e.LeftButton == MouseButtonState.Pressed && Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance)
            {
                ListViewItem control = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (control == null)
                {
                    return;
                }
                draggedItem = control;
                // A mostly vertical motion cancels the drag. With an item height of 30, any
                // vertical movement beyond the minimum vertical distance plus 15 returns here.
                if (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance + (control.Height / 2))
                {
                    return;
                }
                DataObject dataObject = new DataObject("MyFormat", draggedItem);
                try
                {
                    // DoDragDrop blocks until the drop finishes or is cancelled, and AMCanvas_Drop
                    // runs within this call.
                    DragDrop.DoDragDrop(control, dataObject, DragDropEffects.Move);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex.Message);
                }
            }
        }

        private void _mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            
            // Clips are collected first and removed afterwards, because removing them while
            // iterating the Children collection would break the foreach.
            List<UIElement> deleteList = new List<UIElement>();
            pcAudioMixerInterface.clear();
            foreach (UIElement elem in AMCanvas.Children)
            {
                if (elem is AMButton)
                {
                    deleteList.Add(elem);
                }
            }
            foreach (UIElement elem in deleteList)
            {
                AMCanvas.Children.Remove(elem);
            }
            AMCanvas.InvalidateVisual();
            // Unlike restart, which sets the playhead to -7, clear-all resets it to 0.
            visualtimeLineLeft= 0;
            if (AMCanvas.Children.Contains(visualTimeLine))
            {
                AMCanvas.Children.Remove(visualTimeLine);
            }
            if (visualiseTimeLinetimer != null)
            {
                // Disposing stops further ticks. A field that was already disposed is disposed
                // again without harm, because Dispose may be called more than once.
                visualiseTimeLinetimer.Dispose();
            }
            // The tooltip text is the only record of whether playback is running. "Stop" means it
            // is playing, so the button is switched back to its Play state and the canvas handlers
            // are attached again.
            if (string.Compare(btnStartStop.ToolTip.ToString(), "Stop")==0)
            {
                System.IO.Stream bs2 = new System.IO.MemoryStream();
                Properties.Resources.Play.Save(bs2, System.Drawing.Imaging.ImageFormat.Png);
                System.Windows.Media.Imaging.BitmapImage image2 = new System.Windows.Media.Imaging.BitmapImage();
                image2.BeginInit();
                image2.StreamSource = bs2;
                image2.EndInit();
                System.Windows.Media.ImageBrush playImg = new System.Windows.Media.ImageBrush();
                playImg.ImageSource = image2;
                btnStartStop.Background = playImg;
                btnStartStop.ToolTip = "Play";
                pcAudioMixerInterface.stop();
                if (visualiseTimeLinetimer != null)
                {
                    visualiseTimeLinetimer.Dispose();
                }
                visualtimeLineLeft = 0;
                if (AMCanvas.Children.Contains(visualTimeLine))
                {
                    AMCanvas.Children.Remove(visualTimeLine);
                }
                Page_Load();
            }
        }

        /// <summary>
        /// On every render pass the canvas background is replaced with a new tiled brush. Each
        /// 50-by-50 tile holds one short line at its top and one at its left edge, which together
        /// draw a grid.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            base.OnRender(dc);
            VisualBrush myVisualBrush = new VisualBrush();
            myVisualBrush.Viewport = new System.Windows.Rect(0, 0, 50, 50);
            myVisualBrush.ViewportUnits = BrushMappingMode.Absolute;
            myVisualBrush.TileMode = TileMode.Tile;
            myVisualBrush.Stretch = Stretch.Fill;
            Grid tileGrid = new Grid();
            tileGrid.Width = AMCanvas.ActualWidth;
            tileGrid.Height = AMCanvas.ActualHeight;
            tileGrid.Children.Add(new System.Windows.Shapes.Rectangle()
            {
                Width = 1,
                Height = 0.03,
                Fill = new SolidColorBrush(Color.FromArgb(255, 89, 53, 86)),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top
            });
            tileGrid.Children.Add(new System.Windows.Shapes.Rectangle()
            {
                Height = 1,
                Width = 0.03,
                Fill = new SolidColorBrush(Color.FromArgb(255, 89, 53, 86)),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top
            });
            myVisualBrush.Visual = tileGrid;
            this.AMCanvas.Background = myVisualBrush;
        }

        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            // Puts the playhead back at its starting offset. The back end restarts playback, and
            // the timer, which keeps running, moves the marker on from -7.
            visualtimeLineLeft = -7;
            pcAudioMixerInterface.restart();
        }

        private void btnStartStop_Click(object sender, RoutedEventArgs e)
        {
            // Play branch: the button is given the Stop icon and playback starts. Then the canvas
            // handlers are detached so that clips cannot be moved while playing. Removing handlers
            // with new delegate instances works because delegates compare equal by target and
            // method.
            if (string.Compare(btnStartStop.ToolTip.ToString(), "Play") == 0)
            {
                System.IO.Stream bs1 = new System.IO.MemoryStream();
                Properties.Resources.Stop.Save(bs1, System.Drawing.Imaging.ImageFormat.Png);
                System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                image.StreamSource = bs1;
                image.EndInit();
                System.Windows.Media.ImageBrush stopImg = new System.Windows.Media.ImageBrush();
                stopImg.ImageSource = image;
                btnStartStop.Background = stopImg;
                btnStartStop.ToolTip = "Stop";
                PlayAudio();
                this.AMCanvas.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(AMCanvas_PreviewMouseLeftButtonDown);
                this.AMCanvas.PreviewMouseMove -= new MouseEventHandler(AMCanvas_PreviewMouseMove);
                this.AMCanvas.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(AMCanvas_PreviewMouseLeftButtonUp);
                this.PreviewKeyDown -= new KeyEventHandler(window1_PreviewKeyDown);

            }
            else if (string.Compare(btnStartStop.ToolTip.ToString(), "Stop") == 0)
            {
                System.IO.Stream bs2 = new System.IO.MemoryStream();
                Properties.Resources.Play.Save(bs2, System.Drawing.Imaging.ImageFormat.Png);
                System.Windows.Media.Imaging.BitmapImage image2 = new System.Windows.Media.Imaging.BitmapImage();
                image2.BeginInit();
                image2.StreamSource = bs2;
                image2.EndInit();
                System.Windows.Media.ImageBrush playImg = new System.Windows.Media.ImageBrush();
                playImg.ImageSource = image2;
                btnStartStop.Background = playImg;
                btnStartStop.ToolTip = "Play";
                // Stop branch: the audio is stopped, the timer ends, the playhead is removed and
                // reset, and Page_Load attaches the handlers that the play branch removed.
                pcAudioMixerInterface.stop();
                if (visualiseTimeLinetimer != null)
                {
                    visualiseTimeLinetimer.Dispose();
                }
                visualtimeLineLeft = 0;
                if (AMCanvas.Children.Contains(visualTimeLine))
                {
                    AMCanvas.Children.Remove(visualTimeLine);
                }
                Page_Load();
            }

        }

        /// <summary>
        /// Rebuilds the back end's media list from the canvas on each play, so clips moved since
        /// the last play take their new positions. The result is true whether or not any clips
        /// exist.
        /// </summary>
        private bool PlayAudio()
        {
            bool hasAudio = false;
            pcAudioMixerInterface.clear();
            foreach (UIElement elem in AMCanvas.Children)
            {
                if (elem is AMButton)
                {
                    AMButton button = elem as AMButton;
                    Point location = getUILocation(elem, AMCanvas);
                    // The start position is the clip's left edge in canvas coordinates, rounded
                    // half away from zero. For example, 120.5 becomes 121 and 120.4 becomes 120.
                    int startPosition = (int)Math.Round(location.X, MidpointRounding.AwayFromZero);
                    pcAudioMixerInterface.AddMedia(button.fileFullName, startPosition, Convert.ToInt32(VolumeControl.Value));
                    hasAudio = true;
                }
            }
            if (!AMCanvas.Children.Contains(visualTimeLine))
            {
                if (hasAudio)
                {
                    visualtimeLineLeft = -7;
                    ((System.Windows.Shapes.Rectangle)visualTimeLine.Children[1]).Height = AMCanvas.Height - 16;
                    AMCanvas.Children.Add(visualTimeLine);
                    // The timer starts at once and ticks every 200 ms. Each tick adds 0.2, so the
                    // marker moves one unit per second: from -7 it reaches x = 121 after 128
                    // seconds.
                    visualiseTimeLinetimer = new System.Threading.Timer(new TimerCallback(dotimejob), null, 0, 200);
                }
            }
            // Playback is requested only if the back end reports loaded media, so an empty canvas
            // leaves playback idle.
            if (pcAudioMixerInterface.audioCount > 0)
            {
                pcAudioMixerInterface.play();
            }
            return true;
        }

        private void dotimejob(object state)
        {
            try
            {
                // Invoke blocks the timer thread until the UI thread has moved the marker. A
                // failure to marshal is only logged, and ticks continue.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Canvas.SetLeft(visualTimeLine, visualtimeLineLeft);
                    visualtimeLineLeft += 0.2;
                    AMCanvas.InvalidateVisual();
                }));
            }
            catch (Exception ex)
            {
                Logger.Write(ex.Message);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Media is released on every close, including closes that do not come through
            // btnClose_Click.
            pcAudioMixerInterface.clear();

            base.OnClosing(e);
        }

        /// <summary>
        /// Attaches the canvas mouse handlers that move clips and the Escape key handler. It runs
        /// once at construction and again after each stop, always paired with the detach in the
        /// play branch.
        /// </summary>
        private void Page_Load()
        {
            this.AMCanvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(AMCanvas_PreviewMouseLeftButtonDown);
            this.AMCanvas.PreviewMouseMove += new MouseEventHandler(AMCanvas_PreviewMouseMove);
            this.AMCanvas.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(AMCanvas_PreviewMouseLeftButtonUp);
            this.PreviewKeyDown += new KeyEventHandler(window1_PreviewKeyDown);
        }

        #region DRAG_DROP
        // Create a private member in our window class to track whether or not a drag is taking place, 
        // the point from which the drag started, 
        // a reference to the original element. 
        // Finally we create a reference to a special adorner that will move around with the drag operation.
        Point _startPoint;
        /// <summary>
        /// Canvas.Left/Top of the dragged clip at drag start. Clips placed only by margin have NaN
        /// here, which DragStarted turns into 0.
        /// </summary>
        double _originalLeft = 0.0;
        double _originalTop = 0.0;
        /// <summary>
        /// Set by a press on a canvas child; it turns a move into a possible drag.
        /// </summary>
        bool _isDown;
        /// <summary>
        /// Set once the pointer passes the drag threshold and an AMButton ancestor is found; it
        /// makes DragFinished apply or discard the move.
        /// </summary>
        bool _isDragging;
        /// <summary>
        /// The element that was actually clicked, such as the icon or text. The owning AMButton is
        /// found from it when needed.
        /// </summary>
        UIElement _originalElement;
        SimpleCircleAdorner _overlayElement = null;

        // Add the event handler for each element capture the initial position of the item in PreviewMouseLeftButtonDown
        // The PreviewMouseLeftButtonDown event is special because handling it halts the normal behavior of the event. 
        // The normal behavior of a mouse down on an item is to pass it to the actual application, but we want to allow users to click on these items in our scenario, 
        // so we need a notification of a mouse event without absorbing it, preventing the normal window behaviors. 
        // With the PreviewMouseLeftButtonDown event we can stop the normal event from being sent to the control, 
        // which is why we use MouseMove events to initiate the drag.

        // PreviewMouseMove is a notification of the mouse pointer's location as it moves over the window
        // PreviewMouseLeftButtonUp to cancel the drag if the user lets go of the mouse button earlier
        
        void window1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && _isDragging)
            {
                // Escape ends the drag with cancelled set to true, which removes the adorner and
                // leaves the clip where it was.
                DragFinished(true);
            }
        }       

        void AMCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDown)
            {
                // Only presses that started on a canvas child are finished here. Marking the event
                // handled keeps the release from reaching the clip.
                DragFinished(false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends a press or drag. On a completed drag, the clip's Canvas.Left/Top become the
        /// starting values plus the adorner's final offsets. For example, a clip at Left 0 dragged
        /// from x = 50 to x = 130 gets Left 80, added on top of any drop margin.
        /// </summary>
        void DragFinished(bool cancelled)
        {
            // Ensure you can no longer move, release the mouse capture, and remove the adorner to stop the drag
            Mouse.Capture(null);
            if (_isDragging)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_overlayElement.AdornedElement);
                layer.Remove(_overlayElement);
                if (!cancelled)
                {
                    AMButton sourceItem = FindAncestor<AMButton>(_originalElement);
                    Canvas.SetTop(sourceItem, _originalTop + _overlayElement.TopOffset);
                    Canvas.SetLeft(sourceItem, _originalLeft + _overlayElement.LeftOffset);
                }
                _overlayElement = null;
            }
            // Stop tracking the mouse.
            _isDragging = false;
            _isDown = false;
        }

        void AMCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Check the mouse is down and start a drag when the distance of the mouse has moved far enough
            if (_isDown)
            {
                if ((_isDragging == false) &&
                    ((Math.Abs(e.GetPosition(AMCanvas).X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                    (Math.Abs(e.GetPosition(AMCanvas).Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)))
                    DragStarted();

                // Once the drag has started, every later move updates the adorner offsets.
                if (_isDragging)
                    DragMoved();
            }
        }

        // Instantiate the adorner when the drag begins.
        void DragStarted()
        {
            // Drag starts only when the clicked element lies inside an AMButton. Otherwise _isDown
            // stays set and the check runs again on each move until the button is released.
            AMButton button = FindAncestor<AMButton>(_originalElement);
            if (button != null)
            {
                _isDragging = true;
                _originalLeft = Canvas.GetLeft(button);
                _originalTop = Canvas.GetTop(button);
                if (double.IsNaN(_originalLeft)) _originalLeft = 0;
                if (double.IsNaN(_originalTop)) _originalTop = 0;
                // The adorner is attached to the element that was clicked, not necessarily to the
                // button, and its offsets show the pending move.
                _overlayElement = new SimpleCircleAdorner(_originalElement);

                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_originalElement);
                layer.Add(_overlayElement);
            }
        }

        // The position of the element remains the mouse position while the element is being dragged within the canvas, 
        // using Mouse.GetPosition(AMCanvas) to keep track of where the mouse currently is.
        void DragMoved()
        {
            Point currentPosition = Mouse.GetPosition(AMCanvas);
            // Offsets are measured from the press point, not from the previous move, so each one
            // is the total displacement so far.
            _overlayElement.LeftOffset = currentPosition.X - _startPoint.X;
            _overlayElement.TopOffset = currentPosition.Y - _startPoint.Y;
            
            // The canvas and ruler grow by one clip width when the clip would come within 130
            // units of the right edge. For example, with a canvas of 800 and a clip of 180, a
            // pointer at 530 gives 810, which is more than 770, so the width becomes 980.
            if (currentPosition.X + _overlayElement.AdornedElement.RenderSize.Width + 100 > AMCanvas.ActualWidth - 30)
            {
                AMCanvas.Width = AMCanvas.Width + _overlayElement.AdornedElement.RenderSize.Width;
                ruler.Width = ruler.Width + _overlayElement.AdornedElement.RenderSize.Width;
                
                PcScroll.InvalidateVisual();
                PcScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                
            }
            // Growing the canvas downward also lengthens the playhead bar by the same amount, so
            // the marker still spans the taller canvas.
            if (currentPosition.Y + _overlayElement.AdornedElement.RenderSize.Height > AMCanvas.ActualHeight - 30)
            {
                AMCanvas.Height = AMCanvas.Height + _overlayElement.AdornedElement.RenderSize.Height;
                ((System.Windows.Shapes.Rectangle)visualTimeLine.Children[1]).Height = ((System.Windows.Shapes.Rectangle)visualTimeLine.Children[1]).Height + _overlayElement.AdornedElement.RenderSize.Height;
                PcScroll.InvalidateVisual();
                PcScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            }

            
        }

        // Create a variable to track when the mouse is down, another to capture the current mouse position relative to the Canvas. 
        // And also one to capture the top-level UI element we are dragging:
        void AMCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on empty canvas are ignored, so only clips and their contents start
            // tracking.
            if (e.Source == AMCanvas)
                return;
            _isDown = true;
            _startPoint = e.GetPosition(AMCanvas);
            _originalElement = e.Source as UIElement;
            // Capturing the mouse on the canvas keeps move and release events coming even when the
            // pointer leaves the clip or the canvas.
            AMCanvas.CaptureMouse();
            // Marking the press handled stops it from reaching the clip's own click handling.
            e.Handled = true;

        }

        /// <summary>
        ///  This function gets the actual Position of a UIElemnet.
        /// </summary>
        /// <param name="elem">The UIElement takes.</param>
        /// <param name="parent">The UIElement elements parent.</param>
        /// <returns>Returns The point of a UIElement which is inside another UIElement</returns>
        private Point getUILocation(UIElement elem, UIElement parent)
        {
            // TranslatePoint of the origin gives the element's top-left corner in the parent's
            // coordinates. For a clip, that position reflects both its drop margin and any Canvas
            // offset set by a move.
            return elem.TranslatePoint(new Point(0, 0), parent);
        }
        #endregion
    }
}
