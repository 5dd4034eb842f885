/*
 * Hosts camera display controls on a WPF canvas and lays them out either as a two-by-two grid or
 * with each one at full canvas size. It also lets a pressed child be dragged with the mouse,
 * reorders z-indexes, and moves displays between the canvas and their own external windows.
 * Selection, tile and maximize clicks raised by each display are routed back through the canvas,
 * which changes the view mode and re-raises them as windowSelectionChanged. Most public methods
 * re-invoke themselves on the dispatcher thread when called from another thread. Adding or
 * re-inserting a display pumps the dispatcher until that display raises controlLoaded, through the
 * shared WindowLoaded flag.
 */
using DisplayWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;
using static DorleDor.MBControl;

namespace MotionBlitzWpf
{
    /// <summary>
    /// A display detached to an external window leaves Children but stays in _availableWindowList.
    /// Code that walks Children sees only the displays on the canvas plus the open button and
    /// waiting indicator; code that walks the list sees every registered display.
    /// </summary>
    public class DragCanvas : Canvas
    {
        /// <summary>
        /// Backing delegate for windowSelectionChanged; the event handlers of the displays invoke
        /// it directly with a null sender.
        /// </summary>
        private EventHandler<SelectionArgs> windowSelectionChangedHandler;
        /// <summary>
        /// Custom accessors update the backing delegate without a lock, so subscribing and
        /// unsubscribing from several threads cannot lose a handler.
        /// </summary>
        public event EventHandler<SelectionArgs> windowSelectionChanged
        {
            add
            {
                EventHandler<SelectionArgs> current;
                EventHandler<SelectionArgs> comparand;
                current = this.windowSelectionChangedHandler;
                // Builds a combined delegate from a snapshot and stores it only if the field still
                // holds that snapshot; if another thread changed it meanwhile, CompareExchange
                // returns the newer value and the loop retries with it.
                do
                {
                    comparand = current;
                    EventHandler<SelectionArgs> value2 = (EventHandler<SelectionArgs>)Delegate.Combine(comparand, value);
                    current = Interlocked.CompareExchange<EventHandler<SelectionArgs>>(ref this.windowSelectionChangedHandler, value2, comparand);
                }
                while (current != comparand);
            }
            remove
            {
                EventHandler<SelectionArgs> current;
                EventHandler<SelectionArgs> comparand;
                current = this.windowSelectionChangedHandler;
                // Same retry loop as add, with Delegate.Remove producing the new chain from the
                // snapshot.
                do
                {
                    comparand = current;
                    EventHandler<SelectionArgs> value2 = (EventHandler<SelectionArgs>)Delegate.Remove(comparand, value);
                    current = Interlocked.CompareExchange<EventHandler<SelectionArgs>>(ref this.windowSelectionChangedHandler, value2, comparand);
                }
                while (current != comparand);
            }
        }

        /// <summary>
        /// Gates only the forwarding of display events to windowSelectionChanged; tile and maximize
        /// clicks still change the view mode while it is false.
        /// </summary>
        private bool windowSelectionEnabled = true;

        /// <summary>
        /// Registration order of displays; entries are only removed all at once by
        /// removeAllElements.
        /// </summary>
        private System.Collections.Generic.List<CameraDisplay> _availableWindowList = new System.Collections.Generic.List<CameraDisplay>();
        
        /// <summary>
        /// Set on left-button press and cleared on mouse up; read through ElementBeingDragged,
        /// whose getter hides it while AllowDragging is false.
        /// </summary>
        UIElement elementBeingDragged;
        /// <summary>
        /// Cursor position at press time in canvas coordinates, the reference point for every move
        /// delta.
        /// </summary>
        Point origCursorLocation;
        /// <summary>
        /// Starting Canvas.Left or Canvas.Right offset, depending on modifyLeftOffset.
        /// </summary>
        double origHorizOffset;
        double origVertOffset;
        /// <summary>
        /// True when the drag moves Canvas.Left and Canvas.Top; false means the element is anchored
        /// by Right or Bottom, so the move delta is subtracted.
        /// </summary>
        bool modifyLeftOffset;
        bool modifyTopOffset;
        /// <summary>
        /// Set only after a press has resolved a draggable child, so a move without a prior press
        /// on a child does nothing.
        /// </summary>
        bool isDragInProgress;

        /// <summary>
        /// Handshake flag: element_controlLoaded sets it, and AddBaseElements and
        /// InsertElementToCanvas spin until it is true, then clear it for the next insert.
        /// </summary>
        bool WindowLoaded = false;
        /// <summary>
        /// Shared layout mode read by setWindowOnTop, updateView and DisableWindows;
        /// setCurrentViewMode is the method that also propagates it to the displays.
        /// </summary>
        public ViewMode _currentView = ViewMode.TILED;
        public MainWindow mainWnd;

        private OpenBtn openControlBtn;
        private WaitingCtrl _waitingControl;
        /// <summary>
        /// Side of the canvas on which showControlButton places the open button.
        /// </summary>
        public enum CONTROLPOSITION
        {
            LEFT,
            RIGHT
        }

        #region Construction

        /// <summary>
        /// AllowDragging is turned off here, overriding the true default registered in the static
        /// constructor, so dragging stays disabled until a caller enables it.
        /// </summary>
        public DragCanvas(MainWindow wnd)
        {
            mainWnd = wnd;
            AllowDragging = false;
            _availableWindowList.Clear();
        }

        #endregion // Constructor

         /// <summary>
         /// Registers the dependency properties: AllowDragging defaults to true, AllowDragOutOfView
         /// to false, and the attached CanBeDragged to true, so any child is draggable unless
         /// marked otherwise.
         /// </summary>
         static DragCanvas()
        {
            AllowDraggingProperty = DependencyProperty.Register("AllowDragging", typeof(Boolean), typeof(DragCanvas), new PropertyMetadata(true));

            AllowDragOutOfViewProperty = DependencyProperty.Register(
              "AllowDragOutOfView",
              typeof(bool),
              typeof(DragCanvas),
              (PropertyMetadata)new UIPropertyMetadata(false));

            CanBeDraggedProperty = DependencyProperty.RegisterAttached(
                "CanBeDragged",
                typeof(bool),
                typeof(DragCanvas),
                (PropertyMetadata)new UIPropertyMetadata(true));
        }

         /// <summary>
         /// A synchronous Invoke of an empty delegate at Background priority returns only after
         /// queued dispatcher work of higher priority has run. This lets a caller on the UI thread
         /// wait for layout and load events. Does nothing when there is no current Application.
         /// </summary>
         public static void DoEvents()
         {
             if (Application.Current != null)
             {
                 Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
             }
         
         }

        /// <summary>
        /// Wires all five display events to this canvas before adding the display, so its first
        /// controlLoaded is already observed. It then blocks, pumping the dispatcher, until that
        /// event arrives. Must run on the UI thread because it touches Children.
        /// </summary>
        public void AddBaseElements(CameraDisplay element)
        {
            element.controlLoaded += new EventHandler<EventArgs>(element_controlLoaded);
            element.extWindowClick += new EventHandler<SelectionArgs>(element_extWindowClick);
            element.tileWindowsClicked += new EventHandler<SelectionArgs>(element_tileWindowsClicked);
            element.maxWindowsClicked += new EventHandler<SelectionArgs>(element_maxWindowsClicked);
            element.windowSelected += new EventHandler<SelectionArgs>(element_windowSelected);
            _availableWindowList.Add(element);
            this.Children.Add(element);
          
            while (!WindowLoaded)
            {
                DoEvents();
            }
            // Cleared so the next insert waits for its own load signal rather than seeing this
            // one.
            WindowLoaded = false;
        }

        /// <summary>
        /// Forwards the flag to every registered display, including those in external windows,
        /// after moving to the UI thread if needed.
        /// </summary>
        public void EnableImageProcessingToolbar(bool value)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<bool>(EnableImageProcessingToolbar), DispatcherPriority.Normal, value);
                return;
            }
            for (int i = 0; i < _availableWindowList.Count; i++)
            {
                    _availableWindowList[i].EnableImageProcessingToolbar(value);
            }
        }

        private delegate void deselectAllWindowsDelegate();

        /// <summary>
        /// Same marshalling pattern as the other forwarders, but checks Dispatcher.Thread instead
        /// of CheckAccess; applies the mode to every registered display.
        /// </summary>
        public void setBayerInterpolationMode(int value)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                for (int i = 0; i < _availableWindowList.Count; i++)
                {
                    _availableWindowList[i].setBayerInterpolationMode(value);
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new setBayerInterpolationModeDelegate(setBayerInterpolationMode), value);
            }
        }

        private delegate void setBayerInterpolationModeDelegate(int value);

        /// <summary>
        /// Creates the open button hidden; its left and right clicks dock the camera control panel
        /// on that side and hide the button again. Must run before the other button methods have
        /// any effect.
        /// </summary>
        public void addControlButtons()
        {
            this.openControlBtn = new OpenBtn();
            this.openControlBtn.openLeftClicked += new EventHandler<EventArgs>(openControlBtn_openLeftClicked);
            this.openControlBtn.openRightClicked += new EventHandler<EventArgs>(openControlBtn_openRightClicked);
            this.openControlBtn.disableControl();
            this.Children.Add(this.openControlBtn);
        }

        /// <summary>
        /// The waiting indicator is added once; the start, update, text and stop methods do nothing
        /// while it has not been created.
        /// </summary>
        public void addWaitingControl()
        {
            this._waitingControl = new WaitingCtrl();
            this.Children.Add(this._waitingControl);
        }

        /// <summary>
        /// Centers the indicator from the canvas's actual size. For example, an 800 by 600 canvas
        /// and a 200 by 100 indicator give Left 300 and Top 250. It then sets the text and starts
        /// the animation.
        /// </summary>
        public void startWaitingControl(string text)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {

                if (this._waitingControl != null)
                {
                    Canvas.SetLeft(this._waitingControl, this.ActualWidth / 2 - (this._waitingControl.getWidth() / 2));
                    Canvas.SetTop(this._waitingControl, this.ActualHeight / 2 - (this._waitingControl.getHeight() / 2));
                    this._waitingControl.setText(text);
                    this._waitingControl.startAnimation();
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new startAnimationDelegate(startWaitingControl), text);
            }
        }

        private delegate void startAnimationDelegate(string text);

        /// <summary>
        /// Re-centers the indicator only while it is running; updateView calls this so a resize
        /// keeps it centered.
        /// </summary>
        public void updateWaitingControl()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {

                if (this._waitingControl != null && this._waitingControl.isRunning())
                {
                    Canvas.SetLeft(this._waitingControl, this.ActualWidth / 2 - (this._waitingControl.getWidth() / 2));
                    Canvas.SetTop(this._waitingControl, this.ActualHeight / 2 - (this._waitingControl.getHeight() / 2));
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateWaitingControlDelegate(updateWaitingControl));
            }
        }

        private delegate void updateWaitingControlDelegate();
        
        /// <summary>
        /// Changes only the text, leaving position and animation state as they are.
        /// </summary>
        public void updateWaitingControlText(string text)
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {

                if (this._waitingControl != null)
                {
                    _waitingControl.setText(text);
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new updateWaitingControlTextDelegate(updateWaitingControlText), text);
            }
        }

        private delegate void updateWaitingControlTextDelegate(string text);

        /// <summary>
        /// Stops the animation; the indicator remains a child of the canvas.
        /// </summary>
        public void stopWaitingControl()
        {
            if (this.Dispatcher.Thread == Thread.CurrentThread)
            {

                if (this._waitingControl != null)
                {
                    this._waitingControl.stopAnimation();
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new stopAnimationDelegate(stopWaitingControl));
            }
        }

        private delegate void stopAnimationDelegate();

        /// <summary>
        /// Docks the panel on the right and hides the button that opened it.
        /// </summary>
        private void openControlBtn_openRightClicked(object sender, EventArgs e)
        {
            mainWnd._camControl.dockingStateProperty = DockState.RIGHT;
            this.openControlBtn.disableControl();
        }

        private void openControlBtn_openLeftClicked(object sender, EventArgs e)
        {
            mainWnd._camControl.dockingStateProperty = DockState.LEFT;
            this.openControlBtn.disableControl();
        }

        /// <summary>
        /// Left placement is flush with x 0, right placement is ActualWidth minus the button's
        /// width. Top is a quarter of the canvas height minus half the button height; for example,
        /// a canvas height of 800 and a button height of 100 give Top 100. Relies on ActualHeight
        /// and ActualWidth, so layout must already have happened.
        /// </summary>
        public void showControlButton(CONTROLPOSITION position)
        {
            if (this.openControlBtn != null)
            {
                if (position == CONTROLPOSITION.LEFT)
                {
                    this.openControlBtn.enableControl(OpenBtn.POSITION.LEFT);
                    Canvas.SetLeft(this.openControlBtn, 0);
                    Canvas.SetTop(this.openControlBtn, (this.ActualHeight / 4) - (this.openControlBtn.ActualHeight / 2));
                }
                else
                {
                    this.openControlBtn.enableControl(OpenBtn.POSITION.RIGHT);
                    Canvas.SetLeft(this.openControlBtn, this.ActualWidth - this.openControlBtn.ActualWidth);
                    Canvas.SetTop(this.openControlBtn, (this.ActualHeight / 4) - (this.openControlBtn.ActualHeight / 2));
                }
            }
        }

        /// <summary>
        /// Treats an existing button that reports itself available, meaning shown, as the sign that
        /// the panel is closed.
        /// </summary>
        public bool isControlPanelClosed()
        {
            return (this.openControlBtn != null && this.openControlBtn.isAvailable());
        }

        /// <summary>
        /// Opens the panel on whichever side the button last reported and hides the button, the
        /// same effect as clicking it.
        /// </summary>
        public void showControlPanel()
        {
            if (this.openControlBtn != null)
            {
                if (this.openControlBtn.getPosition() == OpenBtn.POSITION.LEFT)
                {
                    mainWnd._camControl.dockingStateProperty = DockState.LEFT;
                    this.openControlBtn.disableControl();
                }
                else
                {
                    mainWnd._camControl.dockingStateProperty = DockState.RIGHT;
                    this.openControlBtn.disableControl();
                }
            }
        }

        /// <summary>
        /// Re-applies the placement of showControlButton, for the side stored in the button, only
        /// while it is shown; updateView calls this after resizes.
        /// </summary>
        public void updateControlButtons()
        {
            if (this.openControlBtn != null && this.openControlBtn.isAvailable())
            {
                if (this.openControlBtn.getPosition() == OpenBtn.POSITION.LEFT)
                {
                    this.openControlBtn.enableControl(OpenBtn.POSITION.LEFT);
                    Canvas.SetLeft(this.openControlBtn, 0);
                    Canvas.SetTop(this.openControlBtn, (this.ActualHeight / 4) - (this.openControlBtn.ActualHeight / 2));
                }
                else
                {
                    this.openControlBtn.enableControl(OpenBtn.POSITION.RIGHT);
                    Canvas.SetLeft(this.openControlBtn, this.ActualWidth - this.openControlBtn.ActualWidth);
                    Canvas.SetTop(this.openControlBtn, (this.ActualHeight / 4) - (this.openControlBtn.ActualHeight / 2));
                }
            }
        }

        /// <summary>
        /// Unlike the other button methods this has no null check, so addControlButtons must have
        /// run first.
        /// </summary>
        public void disableControlButton()
        {
            this.openControlBtn.disableControl();
        }

        public void enableWindowSelection(bool value)
        {
            windowSelectionEnabled = value;
        }

        /// <summary>
        /// Re-raises a display's selection with a null sender and the original SelectionArgs.
        /// </summary>
        private void element_windowSelected(object sender, SelectionArgs e)
        {
            if (windowSelectionEnabled)
            {
                this.windowSelectionChangedHandler(null, e);
            }
        }

        /// <summary>
        /// Switches every display to maximized with fitting, then forwards the click as a selection
        /// change.
        /// </summary>
        private void element_maxWindowsClicked(object sender, SelectionArgs e)
        {
            this.setCurrentViewMode(ViewMode.MAXIMIZED, true);
            if (windowSelectionEnabled)
            {
                this.windowSelectionChangedHandler(null, e);
            }
        }

        /// <summary>
        /// Switches every display to the tiled layout with fitting, then forwards the click as a
        /// selection change.
        /// </summary>
        private void element_tileWindowsClicked(object sender, SelectionArgs e)
        {
            this.setCurrentViewMode(ViewMode.TILED, true);
            if (windowSelectionEnabled)
            {
                this.windowSelectionChangedHandler(null, e);
            }
        }

        /// <summary>
        /// Clears the selection flag of every registered display, including external ones.
        /// </summary>
        public void deselectAllWindows()
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                for (int i = 0; i < _availableWindowList.Count; i++)
                {
                    _availableWindowList[i].setSelected(false);
                }
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new deselectAllWindowsDelegate(deselectAllWindows));
            }
        }

        public void selectAllWindows()
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(selectAllWindows), DispatcherPriority.Normal, null);
                return;
            }
            for (int i = 0; i < _availableWindowList.Count; i++)
            {
                _availableWindowList[i].setSelected(true);
            }
        }

        /// <summary>
        /// Deselects everything first, so at most the displays with the given DisplayID end up
        /// selected; an unknown ID leaves nothing selected. Each match is also raised through
        /// setWindowOnTop.
        /// </summary>
        public void setWindowSelected(int ID)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<int>(setWindowSelected), DispatcherPriority.Normal, ID);
                return;
            }
            deselectAllWindows();
            for (int i = 0; i < _availableWindowList.Count; i++)
            {
                if (_availableWindowList[i].DisplayID == ID)
                {
                    _availableWindowList[i].setSelected(true);
                    setWindowOnTop(ID);
                }
            }
        }

        /// <summary>
        /// In tiled mode every display is told to come on top, so none is hidden. In maximized mode
        /// the target comes on top, every other internal display goes to the back, and external
        /// displays are left alone.
        /// </summary>
        public void setWindowOnTop(int ID)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<int>(setWindowOnTop), DispatcherPriority.Normal, ID);
                return;
            }
            bool externalSurface = false;
            for (int i = 0; i < _availableWindowList.Count; i++)
            {
                if (_currentView == ViewMode.TILED)
                {
                    _availableWindowList[i].setWindowOnTop();
                }
                else
                {
                    if (_availableWindowList[i].DisplayID == ID)
                    {
                        if (_availableWindowList[i].IsExternalWindow)
                        {
                            externalSurface = true;
                        }
                        _availableWindowList[i].setWindowOnTop();
                    }
                    else
                    {
                        if (!_availableWindowList[i].IsExternalWindow)
                        {
                            _availableWindowList[i].setWindowToBack();
                        }
                    }
                }
                
            }
            // When the target lives in an external window, the maximized canvas would otherwise
            // hold only displays sent to the back. Searching from the end of the list, the last
            // in-use internal display other than the target is raised so the canvas still shows
            // one.
            if (externalSurface)
            {
                for (int i = _availableWindowList.Count - 1; i >= 0; i--)
                {
                    CameraDisplay cd = _availableWindowList[i];
                    if (cd.DisplayID != ID & cd.IsInUse && !cd.IsExternalWindow)
                    {
                        cd.setWindowOnTop();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves a display between the canvas and an external window, according to
        /// SelectionArgs.externalWnd. Afterwards it forwards the event and lays out the remaining
        /// canvas children at the main canvas size.
        /// </summary>
        private void element_extWindowClick(object sender, SelectionArgs e)
        {

            if (e.externalWnd)
            {
                // Looks in Children, because a display being detached is still on the canvas.
                CameraDisplay camDisplay = getElement(e.windowID);

                double top = Canvas.GetTop(camDisplay);
                double left = Canvas.GetLeft(camDisplay);
                removeElementFromCanvas(e.windowID);
               
                // The canvas-relative Left and Top are read before removal and converted to screen
                // coordinates, so the external window opens where the display was. PointToScreen
                // needs the canvas to be shown in a window.
                Point nPos = this.PointToScreen(new Point(left, top));

                camDisplay.setExternalWindow(nPos, mainWnd);
                camDisplay.FitToWindow(true, false);
            }
            else
            {
                // Searches the registration list rather than Children, because an external display
                // was removed from the canvas. atIndex ends equal to the index of the match.
                int atIndex = 0;
                bool found = false;
                for (int i = 0; i < _availableWindowList.Count; i++)
                {
                    if (_availableWindowList[i].DisplayID == e.windowID)
                    {
                        found = true;
                        break;
                    }
                    atIndex++;
                }
                if (!found)
                {
                    return;
                }
                CameraDisplay camDisplay = _availableWindowList[atIndex];

                camDisplay.setInternalWindow();

                // CanvasPosition is used as the Children index, capped at Children.Count so it
                // stays in range. This waits for the window to load again.
                InsertElementToCanvas(camDisplay, Math.Min(camDisplay.CanvasPosition, this.Children.Count));
            }

            this.windowSelectionChangedHandler(null, e);
            updateView(mainWnd.mainCanvas.ActualWidth, mainWnd.mainCanvas.ActualHeight, true);
        }

        /// <summary>
        /// Completes the load handshake for whichever insert is currently waiting.
        /// </summary>
        private void element_controlLoaded(object sender, EventArgs e)
        {
            WindowLoaded = true;
        }

        /// <summary>
        /// Detaching works with new delegate instances because delegates for the same method and
        /// target compare equal. Children.Clear also removes the open button and waiting indicator,
        /// not only the displays.
        /// </summary>
        public void removeAllElements()
        {
            for (int i = 0; i < _availableWindowList.Count; i++)
            {
                _availableWindowList[i].controlLoaded -= new EventHandler<EventArgs>(element_controlLoaded);
                _availableWindowList[i].extWindowClick -= new EventHandler<SelectionArgs>(element_extWindowClick);
                _availableWindowList[i].tileWindowsClicked -= new EventHandler<SelectionArgs>(element_tileWindowsClicked);
                _availableWindowList[i].maxWindowsClicked -= new EventHandler<SelectionArgs>(element_maxWindowsClicked);
                _availableWindowList[i].windowSelected -= new EventHandler<SelectionArgs>(element_windowSelected);
            }
            this.Children.Clear();
            _availableWindowList.Clear();
        }

        
        /// <summary>
        /// Searches only canvas children, so a display in an external window is not found and null
        /// is returned.
        /// </summary>
        private CameraDisplay getElement(int windowID)
        {
            CameraDisplay element = null;
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is CameraDisplay)
                {
                    if (((CameraDisplay)this.Children[i]).DisplayID == windowID)
                    {
                        return (CameraDisplay)this.Children[i];
                    }
                }
            }
            return element;
        }

        /// <summary>
        /// Inserts at the given Children index, then waits for controlLoaded exactly as
        /// AddBaseElements does; the index must lie between 0 and Children.Count.
        /// </summary>
        private void InsertElementToCanvas(CameraDisplay element, int position)
        {
            this.Children.Insert(position,element);
            while (!WindowLoaded)
            {
                DoEvents();
            }
            WindowLoaded = false;
        }

        /// <summary>
        /// Removes the first display with that DisplayID and returns the index it had, or -1 when
        /// none matched.
        /// </summary>
        private int removeElementFromCanvas(int windowID)
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is CameraDisplay)
                {
                    if (((CameraDisplay)this.Children[i]).DisplayID == windowID)
                    {
                        this.Children.Remove(this.Children[i]);
                        return i;
                    }
                }
            }
            return -1;
        }
       
        /// <summary>
        /// Every display is told the new view. Only displays on the canvas also get windowMaximized
        /// or windowTiled, and the layout is then recomputed at the main canvas size.
        /// </summary>
        public void setCurrentViewMode(ViewMode view, bool fitWindow)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<ViewMode, bool>(setCurrentViewMode), DispatcherPriority.Normal, view, fitWindow);
                return;
            }
            this._currentView = view;

            for (int i = 0; i < _availableWindowList.Count; i++)
            {
                if (_currentView == ViewMode.MAXIMIZED)
                {
                    _availableWindowList[i].setCurrentViewMode(CameraDisplay.InternalWindowView.MAXIMIZED);
                }
                else
                {
                    _availableWindowList[i].setCurrentViewMode(CameraDisplay.InternalWindowView.TILED);
                }
                if (!_availableWindowList[i]._isExtWindow)
                {
                    if (_currentView == ViewMode.MAXIMIZED)
                    {
                        _availableWindowList[i].windowMaximized();
                    }
                    else
                    {
                        _availableWindowList[i].windowTiled();
                    }
                }
            }
             updateView(mainWnd.mainCanvas.ActualWidth,mainWnd.mainCanvas.ActualHeight, fitWindow); 
        }

        /// <summary>
        /// Re-centers the waiting indicator and repositions the open button before laying out the
        /// displays, so a single call keeps all canvas children in place after a resize.
        /// </summary>
        public void updateView( double width, double height, bool fitWindow)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<double,double,bool>(updateView), DispatcherPriority.Normal,  width, height, fitWindow);
                return;
            }
            updateWaitingControl();
            updateControlButtons();
            if (_currentView == ViewMode.MAXIMIZED)
            {
                MaximizeView(width, height, fitWindow);
            }
            else
            {
                TileView(width, height, fitWindow);
            }
        }

        /// <summary>
        /// Gives every display still on the canvas the full width and height; external displays are
        /// skipped because they are not children.
        /// </summary>
        private void MaximizeView(double width, double height, bool fitWindow)
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is CameraDisplay)
                {
                    
                    ((CameraDisplay)this.Children[i]).maximize( width, height, fitWindow);
                }
            }
        }

        /// <summary>
        /// Splits the area into a two-by-two grid and places each display by its CanvasPosition: 0
        /// top-left, 1 top-right, 2 bottom-left, 3 bottom-right. Any other value is brought on top
        /// but not tiled. For example, a 1200 by 800 area gives 600 by 400 cells, and position 3
        /// goes at (600, 400). offsetX and offsetY stay 0, so the cells touch.
        /// </summary>
        private void TileView(double width, double height, bool fitWindow)
        {
            double offsetX = 0;
            double offsetY = 0;

            width = width / 2.0;
            height = height / 2.0;
            double left = 0;
            double top = 0;
            
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (this.Children[i] is CameraDisplay)
                {
                    
                    ((CameraDisplay)this.Children[i]).setWindowOnTop();
                    
                    int pos = ((CameraDisplay)this.Children[i]).CanvasPosition;
                    switch (pos)
                    {
                        case 0: 
                            left = 0;
                            top = 0;
                            ((CameraDisplay)this.Children[i]).tile(left, top, width, height, fitWindow);
                            break;
                        case 1:
                            left = width + offsetX;
                            top = 0;
                            ((CameraDisplay)this.Children[i]).tile(left, top, width, height, fitWindow);
                            break;
                        case 2:
                            left = 0;
                            top = height + offsetY;
                            ((CameraDisplay)this.Children[i]).tile(left, top, width, height, fitWindow);
                            break;
                        case 3:
                            left = width + offsetX;
                            top = height + offsetY;
                            ((CameraDisplay)this.Children[i]).tile(left, top, width, height, fitWindow);
                            break;
                    }
                   
                }
            }
        }

        /// <summary>
        /// Passes the same visibility flag to every registered display.
        /// </summary>
        public void SetWindowVisible(bool value)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<bool>(SetWindowVisible), DispatcherPriority.Normal, value);
                return;
            }
            if (value)
            {
                for (int i = 0; i < _availableWindowList.Count; i++)
                {
                    _availableWindowList[i].SetWindowVisible(true);
                }
            }
            else
            {
                for (int i = 0; i < _availableWindowList.Count; i++)
                {
                    _availableWindowList[i].SetWindowVisible(false);
                }
            }
        }

        /// <summary>
        /// Resets every display to its default state, then re-applies the window chrome for the
        /// current view mode.
        /// </summary>
        public void DisableWindows()
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(DisableWindows), DispatcherPriority.Normal, null);
                return;
            }

            for (int i = 0; i < _availableWindowList.Count; i++)
            {
                _availableWindowList[i].SetWindowDefaultState();
                if (_currentView == ViewMode.MAXIMIZED)
                {
                    _availableWindowList[i].windowMaximized();
                }
                else
                {
                    _availableWindowList[i].windowTiled();
                }
            }
        }

        #region AllowDragging

        public bool AllowDragging
        {
            get { return (Boolean)GetValue(AllowDraggingProperty); }
            set { SetValue(AllowDraggingProperty, value); }
        }
        
        public static readonly DependencyProperty AllowDraggingProperty;

        #endregion // AllowDragging

        #region AllowDragOutOfView

        /// <summary>
        /// When false, OnPreviewMouseMove clamps the dragged element inside the canvas's actual
        /// bounds.
        /// </summary>
        public bool AllowDragOutOfView
        {
            get { return (bool)GetValue(AllowDragOutOfViewProperty); }
            set { SetValue(AllowDragOutOfViewProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AllowDragOutOfView.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AllowDragOutOfViewProperty;

        #endregion // AllowDragOutOfView

        #region CanBeDragged (Attached)

        /// <summary>
        /// A null element counts as not draggable, which lets the ElementBeingDragged setter clear
        /// the drag when given null.
        /// </summary>
        public static bool GetCanBeDragged(UIElement uiElement)
        {
            if (uiElement == null)
                return false;
            else
                return (bool)uiElement.GetValue(CanBeDraggedProperty);
        }

        public static void SetCanBeDragged(UIElement uiElement, bool value)
        {
            if (uiElement != null)
                uiElement.SetValue(CanBeDraggedProperty, value);
        }

        public static readonly DependencyProperty CanBeDraggedProperty;

        #endregion // CanBeDragged (Attached)

        #region ElementBeingDragged

        /// <summary>
        /// The element must be a CameraDisplay or the cast throws. External displays are skipped
        /// because they are not canvas children, and UpdateZOrder rejects those.
        /// </summary>
        public void BringToFront(UIElement element)
        {
            if (!((CameraDisplay)element).IsExternalWindow)
            {
                this.UpdateZOrder(element, true);
            }
        }


        public void SendToBack(UIElement element)
        {
            if (!((CameraDisplay)element).IsExternalWindow)
            {
                this.UpdateZOrder(element, false);
            }
        }

        /// <summary>
        /// The setter always releases mouse capture on the previous element first. It then captures
        /// the new one only if dragging is allowed and the element is marked draggable; otherwise
        /// it stores null.
        /// </summary>
        public UIElement ElementBeingDragged
        {
            get { return AllowDragging ? elementBeingDragged : null; }
            protected set
            {
                if (elementBeingDragged != null)
                    elementBeingDragged.ReleaseMouseCapture();

                if (!AllowDragging)
                    elementBeingDragged = null;
                else if (DragCanvas.GetCanBeDragged(value))
                {
                    elementBeingDragged = value;
                    elementBeingDragged.CaptureMouse();
                }
                else
                    elementBeingDragged = null;
            }
        }


        /// <summary>
        /// Walks up the visual tree to find the object which corresponds
        /// directly to an element in the Children collection.  
        /// </summary>
        public UIElement FindCanvasChild(DependencyObject depObj)
        {
            while (depObj != null)
            {
                UIElement elem = depObj as UIElement;
                // Stops at the first ancestor that is a direct child, so a press on a nested
                // control inside a display resolves to the display itself; null is returned when
                // no ancestor is a child.
                if (elem != null && base.Children.Contains(elem))
                    break;

                if (depObj is Visual || depObj is System.Windows.Media.Media3D.Visual3D)
                    depObj = VisualTreeHelper.GetParent(depObj);
                else
                    // If the current object is not derived from Visual or Visual3D, then in all likelihood, 
                    // it's a Geometry3D object which does not have a visual representation, so keep looking upwards 
                    depObj = LogicalTreeHelper.GetParent(depObj);
            }

            return depObj as UIElement;
        }

        #endregion // ElementBeingDragged

        #region Base Class Overrides

        /// <summary>
        /// Runs in the tunneling phase, before the children see the press. Marking the event
        /// handled once a draggable child is found also keeps the click from reaching handlers that
        /// ignore handled events.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            isDragInProgress = false;

            origCursorLocation = e.GetPosition(this);
            ElementBeingDragged = FindCanvasChild(e.Source as DependencyObject);

            if (ElementBeingDragged == null)
                return;

            double elemLeft = Canvas.GetLeft(ElementBeingDragged);
            double elemRight = Canvas.GetRight(ElementBeingDragged);
            double elemTop = Canvas.GetTop(ElementBeingDragged);
            double elemBottom = Canvas.GetBottom(ElementBeingDragged);

            // Chooses whether the drag edits Left or Right, and Top or Bottom, from whichever
            // offset is actually set on the element.
            origHorizOffset = ResolveOffset(elemLeft, elemRight, out this.modifyLeftOffset);
            origVertOffset = ResolveOffset(elemTop, elemBottom, out this.modifyTopOffset);

            e.Handled = true;
            isDragInProgress = true;
        }

        /// <summary>
        /// Moves the element by the cursor's total offset since the press. For example, a Left of
        /// 100 and a cursor going from x 50 to x 80 give Left 130; if the element is anchored by a
        /// Right of 100, the Right becomes 70.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (ElementBeingDragged == null || !isDragInProgress)
                return;

            Point cursorLocation = e.GetPosition(this);

            // These values will store the new offsets of the drag element.
            double newHorizontalOffset, newVerticalOffset;

            if (this.modifyLeftOffset)
                newHorizontalOffset = this.origHorizOffset + (cursorLocation.X - this.origCursorLocation.X);
            else
                newHorizontalOffset = this.origHorizOffset - (cursorLocation.X - this.origCursorLocation.X);

            if (this.modifyTopOffset)
                newVerticalOffset = this.origVertOffset + (cursorLocation.Y - this.origCursorLocation.Y);
            else
                newVerticalOffset = this.origVertOffset - (cursorLocation.Y - this.origCursorLocation.Y);


            // Clamping uses the element's rendered size. For example, on an 800-wide canvas a
            // 300-wide element with a new Left of 600 would end at 900, so Left is set to 500.
            if (this.AllowDragOutOfView == false)
            {
                Rect elemRect = this.CalculateDragElementRect(newHorizontalOffset, newVerticalOffset);

                // If the element is being dragged out of the viewable area, 
                // determine the ideal rect location, so that the element is 
                // within the edge(s) of the canvas.
                bool leftAlign = elemRect.Left < 0;
                bool rightAlign = elemRect.Right > this.ActualWidth;

                // With a Right anchor the values swap: a Right offset of ActualWidth minus the
                // element width puts the left edge at 0, and a Right offset of 0 puts it flush
                // with the right edge.
                if (leftAlign)
                    newHorizontalOffset = modifyLeftOffset ? 0 : this.ActualWidth - elemRect.Width;
                else if (rightAlign)
                    newHorizontalOffset = modifyLeftOffset ? this.ActualWidth - elemRect.Width : 0;

                bool topAlign = elemRect.Top < 0;
                bool bottomAlign = elemRect.Bottom > this.ActualHeight;

                if (topAlign)
                    newVerticalOffset = modifyTopOffset ? 0 : this.ActualHeight - elemRect.Height;
                else if (bottomAlign)
                    newVerticalOffset = modifyTopOffset ? this.ActualHeight - elemRect.Height : 0;
            }

            if (this.modifyLeftOffset)
                Canvas.SetLeft(this.ElementBeingDragged, newHorizontalOffset);
            else
                Canvas.SetRight(this.ElementBeingDragged, newHorizontalOffset);

            if (this.modifyTopOffset)
                Canvas.SetTop(this.ElementBeingDragged, newVerticalOffset);
            else
                Canvas.SetBottom(this.ElementBeingDragged, newVerticalOffset);
        }

        /// <summary>
        /// Any mouse button release ends the drag; the setter releases mouse capture, and the
        /// getter then returns null, so later moves are ignored.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            // Reset the field whether the drag was a commit or a cancellation.
            this.ElementBeingDragged = null;
        }

        #endregion // Base Class Overrides

        #region Private Helpers

        /// <summary>
        /// Converts Right and Bottom offsets into a top-left location. For example, with a canvas
        /// width of 800, a Right of 100 and an element width of 300, the rect starts at x 400.
        /// </summary>
        private Rect CalculateDragElementRect(double newHorizOffset, double newVertOffset)
        {
            if (ElementBeingDragged == null)
                throw new InvalidOperationException("ElementBeingDragged is null.");

            Size elemSize = ElementBeingDragged.RenderSize;

            double x, y;

            if (this.modifyLeftOffset)
                x = newHorizOffset;
            else
                x = this.ActualWidth - newHorizOffset - elemSize.Width;

            if (this.modifyTopOffset)
                y = newVertOffset;
            else
                y = this.ActualHeight - newVertOffset - elemSize.Height;

            Point elemLoc = new Point(x, y);
            return new Rect(elemLoc, elemSize);
        }

        private static double ResolveOffset(double side1, double side2, out bool useSide1)
        {
            // Sometimes WPF elements do not have their Left, Right, Top or
            // Bottom properties set.  But we need these values for our
            // calculations.  So this method helps us determine what to
            // plug into our calculations when one of those value is NaN.

            useSide1 = true;

            double result;
            // For example, a NaN Left and a Right of 40 return 40 and switch to the Right side.
            // Two NaN values return 0 and keep the first side, so the drag starts as if Left were
            // 0.
            if (Double.IsNaN(side1))
            {
                if (Double.IsNaN(side2))
                    result = 0;
                else
                {
                    result = side2;
                    useSide1 = false;
                }
            }
            else
                result = side1;

            return result;
        }

        /// <summary>
        /// Bringing to front sets the element's z-index to the number of non-collapsed children
        /// minus one, and lowers by one every child that was above it. Sending to back sets 0 and
        /// raises by one every child that was below it. For example, with z-indexes 0, 1 and 2,
        /// raising the element at 0 gives the others 0 and 1 and the element 2.
        /// </summary>
        void UpdateZOrder(UIElement element, bool bringToFront)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (!this.Children.Contains(element))
                throw new ArgumentException("Must be a child element of the Canvas.", "element");

            // Determine the Z-order for the elemnt.
            int newZOrder = -1;
            if (bringToFront)
            {
                foreach (UIElement elem in this.Children)
                    if (elem.Visibility != Visibility.Collapsed)
                        newZOrder++;
            }
            else
            {
                newZOrder = 0;
            }
            // Determine if the other elements' Z-order 
            // should be raised or lowered by one.


            int incOrDec = newZOrder == 0 ? 1 : -1;

            // Update the Z-order of every element in the Canvas.
            int curZOrder = Panel.GetZIndex(element);
            int elen;
            foreach (UIElement elem in this.Children)
            {
                if (elem == element)
                    Panel.SetZIndex(element, newZOrder);
                else
                {
                    elen = Panel.GetZIndex(elem);
                    bool shift = bringToFront;
                    if ((shift && curZOrder < elen) ||(!shift && elen < curZOrder))
                        Panel.SetZIndex(elem, elen + incOrDec);
                }
            }
        }

        #endregion // Private Helpers

        /// <summary>
        /// Canvas-wide layout: TILED places displays in the two-by-two grid, MAXIMIZED sizes each
        /// display to the whole canvas.
        /// </summary>
        public enum ViewMode
        {
            TILED,
            MAXIMIZED
        }
    }
}
