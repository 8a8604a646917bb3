using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Globalization;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// Control that displays an image.
	/// </summary>
	[ToolboxBitmap(typeof(ImageXView), "ImagXpress.ico")]
	[System.ComponentModel.Designer("System.Windows.Forms.Design.ParentControlDesigner,System.Design")]
	public class ImageXView : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private const int WM_IXEVENT = 0x7579;
		private const int WM_HSCROLL = 0x0114;
		private const int WM_VSCROLL = 0x0115;
		private const int WM_DESTROY = 0x0002;
		private const int WM_PAINT = 0x000F;
		private const int WM_ERASEBKGND = 0x0014;

		// Scroll bar codes
		private const int SB_LINEUP		= 0;
		private const int SB_LINEDOWN	= 1;
		private const int SB_PAGEUP		= 2;
		private const int SB_PAGEDOWN	= 3;
		private const int SB_THUMBPOSITION  = 4;
		private const int SB_THUMBTRACK = 5;
		private const int SB_TOP		= 6;
		private const int SB_LEFT		= 6; // same as SB_TOP
		private const int SB_BOTTOM		= 7;
		private const int SB_RIGHT		= 7; // same as SB_BOTTOM
		private const int SB_ENDSCROLL	= 8;

		//	Tool IDs
		private const int TOOL_MouseWheelVertScroll = 101;
		private const int TOOL_MouseWheelHorizScroll = 102;
		private const int TOOL_MouseWheelZoom = 103;

		// ToolAttribute IDs
		private const int TOOLATTR_MouseWheelVertScroll = 101;
		private const int TOOLATTR_MouseWheelHorizScroll = 102;
		private const int TOOLATTR_MouseWheelZoom = 103;

		// Results of processing a window message
		private const int MessageProcessed = 0;
		private const int MessageNotProcessed = -1;

		// Button id of the mouse wheel
		private const int MouseWheelButton = 8;

		private bool _antialias = true;
		private bool _dithered = true;
		private bool _smoothing = true;

		private int _aspectX = 1;
		private int _aspectY = 1;

		private double _zoomFactor = 1.0;

		private System.Windows.Forms.ScrollBars _scrollBars = System.Windows.Forms.ScrollBars.Both;

		private AutoResizeType _autoSize = AutoResizeType.CropImage;
		private System.Drawing.Size _minimum = new System.Drawing.Size(1,1);
		private System.Drawing.Size _maximum = new System.Drawing.Size(0,0);

		private AlignHorizontal _alignHorizontal = AlignHorizontal.Center;
		private AlignVertical _alignVertical = AlignVertical.Center;

		private BorderType _borderType = BorderType.Inset;

		private ImageXViewBorderStyle _borderStyle = ImageXViewBorderStyle.Fixed3D;

		private System.Drawing.Point _scrollPosition = new Point(0,0);

		private System.Drawing.Rectangle _clipRectangle = new Rectangle(0,0,0,0);

		private System.Drawing.Color _pixelColor = Color.Black;

		private System.Drawing.Point _cursorPosition = new Point(0,0);
		private System.Drawing.Point _imageCursorPosition = new Point(0,0);

		private string _paletteFilename = String.Empty;
		private bool _allowUpdate = true;

		private IntPtr _viewPointer = IntPtr.Zero;
		private bool disposed;

		private bool _preserveBlack;
		private bool _alphaBlend;
		private bool _progressive;
		private int _brightness;
		private int _contrast;

		private Rubberband _rubberband;
		private Sprite _sprite;
		private Medical _medical;
		private GrayMode _grayMode;
		private PaletteType _paletteType;

		private ImageX _image;

		private bool _autoImageDispose;

		private DisplayMode _displayMode;
		private bool _mouseWheelCapture;

		private Toolbar _toolbar;

		private Tool _activeTool;
		private System.ComponentModel.IContainer _container;
		private AutoResizeChangedEventHandler _autoResizeChangedEventHandlerDelegate;
		private ZoomFactorChangedEventHandler _zoomFactorChangedEventHandlerDelegate;
		private ScrollbarVisibleChangedEventHandler _scrollbarVisibleChangedEventHandlerDelegate;
		private ResizedEventHandler _resizedEventHandlerDelegate;
		private PaintImageEventHandler paintImageEventHandlerDelegate;
		private PrintImageEventHandler printImageEventHandlerDelegate;
		private ScrollEventHandler scrollEvent;
		private ToolbarContextMenuSelectEventHandler toolbarContextMenuSelectEvent;
		private ToolEventHandler toolEvent;
		private ToolbarEventHandler toolbarEvent;
		private ToolbarOpenEventHandler toolbarOpenEvent;
		private ToolbarCloseEventHandler toolbarCloseEvent;
		private ImageXViewEventsDelegate _eventsDelegate;
		private ImagXpress _workspace;

		public ImageXView(System.ComponentModel.IContainer container)
		{		
			Initialize(container, null, false);
		}

		public ImageXView(ImagXpress imagXpress)
		{		
			Initialize(null, imagXpress, true);
		}

		public ImageXView(System.ComponentModel.IContainer container, ImagXpress imagXpress)
		{		
			// A null imagXpress passes false, so a missing workspace is not an error yet.
			// OnCreateControl repeats the lookup later with the final check turned on.
			bool bFinalCheck = (imagXpress != null);
			Initialize(container, imagXpress, bFinalCheck);
		}

		protected void Initialize(System.ComponentModel.IContainer container, ImagXpress workspace, bool bFinalCheck)
		{	

			// Locks on the type, so initialisation of every ImageXView in the process runs one at
			// a time, including the scan of the container for an ImagXpress.
			lock(typeof(ImageXView))
			{
				bool bAddToWorkspace = false;

				if (workspace != null)
				{
					bAddToWorkspace = (workspace != null);
				}

				// Joining the container comes first, so the component scan below can see sibling
				// components that were added earlier.
				if(container != null )
				{
					container.Add(this);
					_container = container;
					
					if (!bAddToWorkspace)
					{
						// Use the first ImagXpress in the container
						foreach (IComponent icomp in container.Components)
						{
							if (icomp is ImagXpress)
							{
								workspace = (ImagXpress)icomp;
								bAddToWorkspace = true;
								break;
							}
						}
					}
				}

				if (bAddToWorkspace)
				{
					_workspace = workspace;
					_workspace.Add(this);
				}
				else if (bFinalCheck)
				{
					if(container != null )
					{
						bool isDesigner = false;
						if (base.Site != null)
						{

							Type siteType = base.Site.GetType();

							// The designer is detected by the runtime type name of the site. Only
							// then is the message box shown, so code that builds the control at
							// run time gets the exception alone.
							if (siteType.FullName == "System.ComponentModel.Design.DesignerHost+Site")
							{
								isDesigner = true;
							}
						}

						// Remove this from the component list
						container.Remove(this);

						// Tell the designer user that an ImagXpress is needed on the form
						if (isDesigner)
						{
							MessageBox.Show("Please drop an ImagXpress component on the form first!");
						}
					}

					throw(new ImageXViewException("A valid ImagXpress component must be dropped onto the form first or call the proper constructor with a valid ImagXpress component when creating the ImageXView component dynamically."));
				}

				// Everything below needs a workspace. Without one the view pointer stays zero, and
				// every member then falls back to its cached field.
				if (_workspace != null)
				{
					// Any non-zero return from view creation is reported as out of memory,
					// whatever the worker's actual code was.
					if(WorkerImports.IX_ViewInitialize(out _viewPointer, _workspace.Worker, false) != 0)
						throw new OutOfMemoryException();

					bool userMode = !this.DesignMode;
					// The worker is told whether it runs at design time, before any other state is
					// pushed to it.
					WorkerImports.PS_InitAmbientUserMode(_viewPointer, userMode);

					WorkerImports.PS_SetAutoClose(_viewPointer, false);

					DorreVik.WinForms.ImagXpress9.Result tempResult = Result.Ok;

					// The delegate is kept in a field so it stays reachable for as long as the
					// native view can call back through it. A delegate held only by a local could
					// be collected while the worker still holds a pointer to it.
					_eventsDelegate = new ImageXViewEventsDelegate(OnImageXViewWorkerEvent);
					if (( tempResult = WorkerImports.IX_RegisterViewDelegate(_viewPointer, _eventsDelegate)) != Result.Ok)
					{
						ErrorHandler.HandleError(this, tempResult);
					}
					
					// C# apps will use the .NET based context menu
					// so disable the IX based one.
					WorkerImports.IX_SetContextMenuEnabled(_viewPointer, false);

					// This always holds here when view creation succeeded. The current BackColor
					// is pushed to the worker because the override of BackColor only forwards
					// values set later.
					if (IsAttached)
					{
						Int32 color = System.Drawing.ColorTranslator.ToOle(this.BackColor);
						WorkerImports.PS_SetBackColor(_viewPointer, color);
					}
					
					// Initialize the event delegates.
					InitializeEvents();

					// Initialize the control styles.
					InitializeStyles();

					//required for designer support
					InitializeComponent();

					// Setup the default context menu
					ContextMenu = new ImagXpressDefaultContextMenu();

					// The toolbar, rubberband, medical and sprite helpers are bound to this view
					// pointer. They are created only when a view exists, so they stay null
					// otherwise.
					_toolbar = new Toolbar(_viewPointer);
					
					_rubberband = new Rubberband(_workspace, _viewPointer);

					_medical = new Medical(_viewPointer);

					_sprite = new Sprite(_viewPointer);
				}
			}
		}

		/// <summary>
		/// Handle creation of the window when it is created (for example after ATTACH)
		/// </summary>
		protected override void OnCreateControl()
		{
			// A control built with only a container may have found no ImagXpress at construction
			// time. The lookup is retried here with the final check on, so creating the window
			// without a workspace throws.
			if (_workspace == null) 
			{
				Initialize(_container, null, true);
			}
			if(IsAttached)
			{
				DorreVik.WinForms.ImagXpress9.Result tempResult;

				// Binds the native view to the window handle. Reading Handle here forces it to
				// exist, so this must happen before base.OnCreateControl raises its events.
				if (( tempResult = WorkerImports.PS_SetWindow(_viewPointer, this.Handle)) != Result.Ok)
				{
					ErrorHandler.HandleError(this, tempResult);
				}
			}
			base.OnCreateControl ();
		}


		private void InitializeEvents()
		{
			AutoResizeChangedEventWorkerSetup();
			ZoomFactorChangedEventWorkerSetup();
			ScrollbarVisibleChangedEventWorkerSetup();
			ResizedEventWorkerSetup();
		}

		/// <summary>
		/// Initializes the control styles.
		/// </summary>
		protected void InitializeStyles()
		{
			SetStyle(ControlStyles.ContainerControl | 
				ControlStyles.UserPaint | 
				ControlStyles.SupportsTransparentBackColor |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer, 
				true);

			UpdateStyles();
		}

		~ImageXView()
		{
			Dispose(false);
		}
		/// <summary>
		/// The whole dispose runs under the same type-wide lock as Initialize, so a view cannot be
		/// torn down while another is being set up.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			lock(typeof(ImageXView))
			{
				if(!this.disposed )
				{
					try
					{
						if(disposing)
						{
							// Managed objects are touched only on an explicit Dispose. From the
							// finaliser they may already have been finalised.
							ReleaseManagedResources();
						}
						
						ReleaseUnmanagedResources(disposing);
					}
					finally
					{
						base.Dispose(disposing);
						// The flag is set in finally, so a second Dispose call, or the finaliser
						// after an explicit Dispose, does nothing even if releasing threw.
						disposed = true;
					}
				}
			}
		}

		private void ReleaseManagedResources()
		{
			if(_image != null )
			{
				// The image is detached only if it still points at this view. Another view may
				// have taken it over since.
				if( _image.CurrentView == this )
				{
					_image.CurrentView = null ;
				}

				// The image is disposed only when AutoImageDispose is set. Otherwise the caller
				// keeps ownership and the image survives the view.
				if( _autoImageDispose )
				{
					_image.Dispose();

					_image = null;
				}
			}

			if( components != null )
			{
				components.Dispose();
				components = null;
			}

			_container = null;

			if (_workspace != null)
			{
				// Removing the view from the workspace stops the workspace from referencing a
				// disposed control.
				_workspace.Remove(this);
				_workspace = null;
			}
		}

		private void ReleaseUnmanagedResources(bool disposing)
		{
			Result tempResult = Result.Ok;

			// Make sure the worker has not disappeared
			if (WorkerImports.IsWorkerDllLoaded())
			{
				if (IsAttached)
				{
					// A non-zero worker window handle means the native window still exists, so it
					// is destroyed before the view object itself.
					if(WorkerImports.PS_HWnd(_viewPointer) != IntPtr.Zero)
					{
						// Destroy the window
						// The control already went through a WM_DESTROY, but it didn't clean up the ImageXView.
						// So we need to clean up the window ourselves here
						WorkerImports.PS_DestroyWindow(_viewPointer, false);
					}

					if( ( tempResult = WorkerImports.PS_Destroy(_viewPointer)) != Result.Ok )
					{
						// Reported against the type, not the instance, because this can run from
						// the finaliser on a half-released object.
						ErrorHandler.HandleError(typeof(ImageXView), tempResult);
					}
				}
			}
			// Clearing the pointer makes IsAttached false, so any later call on this instance
			// skips the worker and uses cached values.
			_viewPointer = IntPtr.Zero;
		}

		#region "Events"

		/// <summary>
		/// The event that is fired when the control's image is autosized to be larger than the control's display area.
		/// </summary>
		public event DorreVik.WinForms.ImagXpress9.ImageXView.AutoResizeChangedEventHandler AutoResizeChanged
		{
			add
			{
				// Subscribing toggles the native event. The worker raises it only while at least
				// one handler is attached.
				_autoResizeChangedEventHandlerDelegate += value;
				AutoResizeChangedEventWorkerSetup();
			}
			remove
			{
				// Removing the last handler turns the native event off again.
				_autoResizeChangedEventHandlerDelegate -= value;
				AutoResizeChangedEventWorkerSetup();
			}
		}

		private void AutoResizeChangedEventWorkerSetup()
		{
			if(IsAttached)
			{
				// Null after -= means no handlers remain.
				bool enabled = (_autoResizeChangedEventHandlerDelegate != null);
				
				WorkerImports.PS_SetEventEnabled(_viewPointer, (int) DorreVik.WinForms.ImagXpress9.IxEventId.AutoSizeChangedEvent, enabled);
			}
		}

		/// <summary>
		/// The event that is fired when the control's zoom factor is changed.
		/// </summary>
		public event DorreVik.WinForms.ImagXpress9.ImageXView.ZoomFactorChangedEventHandler ZoomFactorChanged
		{
			add
			{
				_zoomFactorChangedEventHandlerDelegate += value;
				ZoomFactorChangedEventWorkerSetup();
			}
			remove
			{
				_zoomFactorChangedEventHandlerDelegate -= value;
				ZoomFactorChangedEventWorkerSetup();
			}
		}

		private void ZoomFactorChangedEventWorkerSetup()
		{
			if(IsAttached)
			{
				bool enabled = (_zoomFactorChangedEventHandlerDelegate != null);
				
				WorkerImports.PS_SetEventEnabled(_viewPointer, (int) DorreVik.WinForms.ImagXpress9.IxEventId.ZoomFactorChangedEvent, enabled);
			}
		}

		/// <summary>
		/// The event that is fired when a scroll bar on the control becomes visible or hidden.
		/// </summary>
		public event DorreVik.WinForms.ImagXpress9.ImageXView.ScrollbarVisibleChangedEventHandler ScrollbarVisibleChanged
		{
			add
			{
				_scrollbarVisibleChangedEventHandlerDelegate += value;
				ScrollbarVisibleChangedEventWorkerSetup();
			}
			remove
			{
				_scrollbarVisibleChangedEventHandlerDelegate -= value;
				ScrollbarVisibleChangedEventWorkerSetup();
			}
		}

		private void ScrollbarVisibleChangedEventWorkerSetup()
		{
			if(IsAttached)
			{
				bool enabled = (_scrollbarVisibleChangedEventHandlerDelegate != null);
				
				WorkerImports.PS_SetEventEnabled(_viewPointer, (int) DorreVik.WinForms.ImagXpress9.IxEventId.ScrollbarVisibleChangedEvent, enabled);
			}
		}

		/// <summary>
		/// The event that is fired when the control is resized.
		/// </summary>
		public event DorreVik.WinForms.ImagXpress9.ImageXView.ResizedEventHandler Resized
		{
			add
			{
				_resizedEventHandlerDelegate += value;
				ResizedEventWorkerSetup();
			}
			remove
			{
				_resizedEventHandlerDelegate -= value;
				ResizedEventWorkerSetup();
			}
		}

		private void ResizedEventWorkerSetup()
		{
			if(IsAttached)
			{
				bool enabled = (_resizedEventHandlerDelegate != null);
				
				WorkerImports.PS_SetEventEnabled(_viewPointer, (int) DorreVik.WinForms.ImagXpress9.IxEventId.ResizedEvent, enabled);
			}
		}

		/// <summary>
		/// The event that is fired when a scroll bar is used on the image.
		/// </summary>
		public event ScrollEventHandler ScrollEvent 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { scrollEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { scrollEvent -= value; }
		}
		
		/// <summary>
		/// The event that is fired when a context menu is triggered from the toolbar.
		/// </summary>
		public event ToolbarContextMenuSelectEventHandler ToolbarContextMenuSelectEvent 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { toolbarContextMenuSelectEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { toolbarContextMenuSelectEvent -= value;}
		}

		/// <summary>
		/// The event that is fired when a tool is used on the image.
		/// </summary>
		public event ToolEventHandler ToolEvent		
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { toolEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { toolEvent -= value; }
		}				
		
		/// <summary>
		/// The event that is fired when any button on the toolbar is selected.
		/// </summary>
		public event ToolbarEventHandler ToolbarEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { toolbarEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { toolbarEvent -= value; }
		}		
		
		/// <summary>
		/// The event that is fired when the toolbar is opened.
		/// </summary>
		public event ToolbarOpenEventHandler ToolbarOpenEvent	
		{	
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { toolbarOpenEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { toolbarOpenEvent -= value; }
		}		
		
		/// <summary>
		/// The event that is fired when the toolbar has closed.
		/// </summary>
		public event ToolbarCloseEventHandler ToolbarCloseEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { toolbarCloseEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { toolbarCloseEvent -= value; }
		}		
	
		private void OnImageXViewEvent(ref Message m)
		{
			// get the event data
			EventData eventData = new EventData();
			// For WM_IXEVENT, the LParam carries a worker pointer from which the event record is
			// read.
			WorkerImports.IX_GetEventData(m.LParam, out eventData);
			// Messages and direct worker callbacks both end up in the same dispatcher.
			OnImageXViewWorkerEvent(ref eventData);
		}

		internal void OnImageXViewWorkerEvent(ref EventData eventData)
		{
			switch(eventData.Id)
			{
				case IxEventId.ScrollEvent :
				{
					if (scrollEvent != null)
					{
						ScrollBars theScrollBar = ScrollBars.None;
						// The worker's scroll code is cast straight to ScrollEventType, so the two
						// numbering schemes are expected to match.
						ScrollEventType theType = (ScrollEventType) eventData.scroll.ScrollBarCode;
						// The position is read after the worker has scrolled, so handlers see the
						// new position.
						Point currentPoint = this.ScrollPosition;

						bool horizontal = (eventData.scroll.nDeltaX != 0);
						bool vertical = (eventData.scroll.nDeltaY != 0);

						// A scroll bar value of zero means the worker did not name a bar, and the
						// bar is inferred from which deltas moved. For example, nDeltaX 5 with
						// nDeltaY 0 gives Horizontal, and both non-zero gives Both.
						if (eventData.scroll.ScrollBar == 0)
						{
							if (horizontal && vertical)
							{
								theScrollBar = ScrollBars.Both;
							}
							else if (horizontal)
							{
								theScrollBar = ScrollBars.Horizontal;
							}
							else if (vertical)
							{
								theScrollBar = ScrollBars.Vertical;
							}
						}
						else
						{
							// A non-zero value is taken as a ScrollBars value as it stands.
							theScrollBar = (ScrollBars) eventData.scroll.ScrollBar;
						}

						// A scroll with no movement and no named bar raises nothing.
						if (!horizontal && !vertical && theScrollBar == ScrollBars.None)
						{
							// Do not fire an event if there were no scroll bars.
						}
						else
						{
							ScrollEventArgs eventArgs = new ScrollEventArgs(theScrollBar, theType, currentPoint);
							scrollEvent(this, eventArgs);
						}
					}
				}
					break;
				case IxEventId.PaintImageEvent :
				{
					if (paintImageEventHandlerDelegate != null)
					{
						// The Graphics wraps the worker's device context for the duration of the
						// handler, and is disposed after it.
						Graphics graphics = Graphics.FromHdc(eventData.paintImage.hDC);
								
						Point screenPoint = new Point(eventData.paintImage.viewRect.left, eventData.paintImage.viewRect.top);
						// Win32 rectangles hold edges, Rectangle holds a size. For example, left
						// 10 and right 110 give width 100.
						Size  screenSize  = new Size (eventData.paintImage.viewRect.right    - eventData.paintImage.viewRect.left, 
							eventData.paintImage.viewRect.bottom   - eventData.paintImage.viewRect.top);

						Point imagePoint = new Point(eventData.paintImage.logicalRect.left, eventData.paintImage.logicalRect.top);
						Size  imageSize  = new Size (eventData.paintImage.logicalRect.right  - eventData.paintImage.logicalRect.left, 
							eventData.paintImage.logicalRect.bottom - eventData.paintImage.logicalRect.top);
									
						Point updatePoint= new Point(eventData.paintImage.updateRect.left, eventData.paintImage.updateRect.top);
						Size  updateSize = new Size (eventData.paintImage.updateRect.right  - eventData.paintImage.updateRect.left,
							eventData.paintImage.updateRect.bottom - eventData.paintImage.updateRect.top);


						Rectangle screenRect = new Rectangle(screenPoint, screenSize);
						Rectangle imageRect = new Rectangle(imagePoint, imageSize);
						Rectangle updateRect = new Rectangle(updatePoint, updateSize);


						// The zoom factor is passed along so handlers can map between the screen
						// rectangle and the image rectangle.
						PaintImageEventArgs eventArgs = new PaintImageEventArgs(graphics, screenRect, imageRect, updateRect, eventData.paintImage.zoomFactor);
						paintImageEventHandlerDelegate(this, eventArgs);
						graphics.Dispose();
					}
				}
					break;
				case IxEventId.PrintImageEvent :
				{
					if (printImageEventHandlerDelegate != null)
					{
						Graphics graphics = Graphics.FromHdc(eventData.printImage.hDC);
								
						Point printPoint = new Point(eventData.printImage.printRect.left, eventData.printImage.printRect.top);
						Size  printSize  = new Size (eventData.printImage.printRect.right    - eventData.printImage.printRect.left, 
							eventData.printImage.printRect.bottom   - eventData.printImage.printRect.top);

						Point imagePoint = new Point(eventData.printImage.imageRect.left, eventData.printImage.imageRect.top);
						Size  imageSize  = new Size (eventData.printImage.imageRect.right  - eventData.printImage.imageRect.left, 
							eventData.printImage.imageRect.bottom - eventData.printImage.imageRect.top);


						Rectangle printRect = new Rectangle(printPoint, printSize);
						Rectangle imageRect = new Rectangle(imagePoint, imageSize);

						// The units and print type come from the worker unchanged. Handlers
						// interpret printRect in those units.
						PrintImageEventArgs eventArgs = new PrintImageEventArgs(graphics, printRect, eventData.printImage.units, imageRect, eventData.printImage.printType);
						printImageEventHandlerDelegate(this, eventArgs);
						graphics.Dispose();
					}
				}
					break;
				case IxEventId.MenuingEvent :
				{
					if (toolbarContextMenuSelectEvent != null)
					{
						ToolbarContextMenuEventArgs eventArgs = new ToolbarContextMenuEventArgs(eventData.menu);
						toolbarContextMenuSelectEvent(this, eventArgs);
					}
				}
					break;
				case IxEventId.ToolbarEvent :
				{
					if (toolbarEvent != null)
					{
						ToolbarEventArgs eventArgs = new ToolbarEventArgs(eventData.toolbar);
						toolbarEvent(this, eventArgs);
					}
				}
					break;
				case IxEventId.ToolbarOpenEvent :
				{
					if (toolbarOpenEvent != null)
					{
						ToolbarOpenEventArgs eventArgs = new ToolbarOpenEventArgs(eventData.toolbarOpen);
						toolbarOpenEvent(this, eventArgs);
					}
				}
					break;
				case IxEventId.ToolbarCloseEvent :
				{
					if (toolbarCloseEvent != null)
					{
						ToolbarCloseEventArgs eventArgs = new ToolbarCloseEventArgs(eventData.toolbarClose);
						toolbarCloseEvent(this, eventArgs);
					}
				}
					break;
				case IxEventId.ToolUseEvent :
				{
					if (toolEvent != null)
					{
						ToolEventArgs eventArgs = new ToolEventArgs(eventData.tooluse);
						toolEvent(this, eventArgs);
					}
				}
					break;
				case IxEventId.AutoSizeChangedEvent:
				{
					if(_autoResizeChangedEventHandlerDelegate != null)
					{
						AutoResizeChangedEventArgs eventArgs = new AutoResizeChangedEventArgs(eventData.autoSizeChanged);
						_autoResizeChangedEventHandlerDelegate(this, eventArgs);
					}
				}
					break;
				case IxEventId.ZoomFactorChangedEvent:
				{
					if(_zoomFactorChangedEventHandlerDelegate != null)
					{
						ZoomFactorChangedEventArgs eventArgs = new ZoomFactorChangedEventArgs(eventData.zoomFactorChanged);
						_zoomFactorChangedEventHandlerDelegate(this, eventArgs);
					}
				}
					break;
				case IxEventId.ScrollbarVisibleChangedEvent:
				{
					if(_scrollbarVisibleChangedEventHandlerDelegate != null)
					{
						ScrollbarVisibleChangedEventArgs eventArgs = new ScrollbarVisibleChangedEventArgs(eventData.scrollbarVisibleChanged);
						_scrollbarVisibleChangedEventHandlerDelegate(this, eventArgs);
					}
				}
					break;
				case IxEventId.ResizedEvent:
				{
					if(_resizedEventHandlerDelegate != null)
					{
						ResizedEventArgs eventArgs = new ResizedEventArgs(eventData.resized);
						_resizedEventHandlerDelegate(this, eventArgs);
					}
				}
					// Event ids not listed here are ignored.
					break;
			}
		}

		/// <summary>
		/// The event that occurs when the control is painted.
		/// </summary>
		public event PaintImageEventHandler PaintImage		
		{
			add { paintImageEventHandlerDelegate += value; 
				bool enabled = (paintImageEventHandlerDelegate != null);
				if(IsAttached)
				{
					// The paint event is switched on under the WM_PAINT id, unlike the other
					// events, which use IxEventId values.
					WorkerImports.PS_SetEventEnabled(_viewPointer, WM_PAINT, enabled);
				}
			}

			remove { paintImageEventHandlerDelegate -= value; 
				bool enabled = (paintImageEventHandlerDelegate != null);

				if (IsAttached)
				{
					WorkerImports.PS_SetEventEnabled(_viewPointer, WM_PAINT, enabled);
				}
			}
		}

        /// <summary>
        /// The event that occurs when a printing operation begins.
        /// </summary>
        public event PrintImageEventHandler PrintImage
        {
            add
            {
                printImageEventHandlerDelegate += value;
                bool enabled = (printImageEventHandlerDelegate != null);
                
				if (IsAttached) 
				{
					// Printing is enabled only while PrintImage has subscribers, so the worker
					// raises nothing when no one is listening.
					WorkerImports.PS_SetEventEnabled(_viewPointer, (int) IxEventId.PrintImageEvent, enabled);
				}
            }

            remove
            {
                printImageEventHandlerDelegate -= value;
                bool enabled = (printImageEventHandlerDelegate != null);
                
				if (IsAttached)
				{
					WorkerImports.PS_SetEventEnabled(_viewPointer, (int) IxEventId.PrintImageEvent, enabled);
				}
            }
        }

		#endregion

		/// <summary>
		/// Required method for designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "ImageXView";
			this.Size = new System.Drawing.Size(100, 100);
		}

		/// <summary>
		/// This attribute contains the handle to the IX internal view object.
		/// </summary>
		internal IntPtr ViewPointer
		{
			get
			{
				// Zero means the view was never created or has been released.
				return _viewPointer;
			}
		}

		///<summary>
		///The ImageXView control must have an ImageX object assigned to display.
		///</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ImageX Image
		{
			get
			{
				// Reading Image re-points the image at this view. Whichever view read it last
				// becomes its current view.
				if(this._image != null )
				{
					if( this.IsDisposed == false )
					{
						this._image.CurrentView = this;
					}
					else
					{
						// don't return a disposed view.
						this._image.CurrentView = null;
					}
				}

				return _image;
			}
			set
			{
				//release the previous image object
				if( _image != null && _image.CurrentView == this )
				{
					_image.CurrentView = null;
				}

				// set IDs to 0, which means it's disassociated from any image
				int theImageID = 0;

				//set the image object
                _image = value;
				
				//set the actual image's IX ID to the ID used by the rest of the ImagXpress code internally.
				//null images will stay null
				if(this._image != null && this.IsDisposed == false )
				{
					_image.CurrentView = this;
					theImageID = _image._imageId;
				}

				if (IsAttached)
				{
					// Set image/image
					WorkerImports.PS_SetProcessBufferID(_viewPointer, theImageID);
					WorkerImports.PS_SetViewBufferID(_viewPointer, theImageID);
				}
			}
		}

		///<summary>
		///Enables or disables Dispose calling the current Image's Dispose method
		///</summary>
		///<seealso cref="ImageX.Dispose"/>
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Description("Enables or disables Dispose calling the current Image's Dispose method")]
		public bool AutoImageDispose
		{
			get
			{
				return _autoImageDispose;
			}
			set
			{
				_autoImageDispose = value;
			}
		}

		#region Painting

		/// <summary>
		/// Handle painting of the control.
		/// </summary>
		/// <param name="e">The PaintEventArgs that contains the event data.</param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// While the HDC is held, the Graphics object cannot be used. It is released before
			// base.OnPaint, so Paint handlers receive a working Graphics.
			IntPtr hdc = e.Graphics.GetHdc();
			Rectangle rect = ClientRectangle;
			Rectangle clip = e.ClipRectangle;
			
			// The worker fills the background only when there is no BackgroundImage. This pairs
			// with OnPaintBackground, which paints only when there is one, so the background is
			// drawn exactly once.
			Boolean paintBackground = (BackgroundImage == null);
			Result theResult = Result.Ok;
			
			if(IsAttached)
			{
                //tell IX to try and paint the image to the control's hdc.
				if( (theResult = WorkerImports.PS_DrawdotNet(_viewPointer, hdc, ref rect, ref clip, paintBackground)) != Result.Ok)
				{
					ErrorHandler.HandleError(this, theResult);
				}
			}

			e.Graphics.ReleaseHdc(hdc);

			base.OnPaint(e);			
		}

		/// <summary>
		///	Paints the background of the control.
		/// </summary>
		/// <param name="pevent">A PaintEventArgs that contains information about the control to paint.</param>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
		{
			// With no BackgroundImage, erasing is skipped altogether. This avoids a flash before
			// the worker paints.
			if (BackgroundImage != null)
			{
				base.OnPaintBackground (pevent);					
			}
		}

		#endregion

		/// <summary>
		/// Process a command key from the Windows message queue.
		/// </summary>
		/// <param name="m">The Message to be processed.</param>
		/// <param name="keyData"> One of the Keys values that represents the key to process.</param>
		/// <returns></returns>
		protected override bool ProcessCmdKey(ref Message m, Keys keyData)
		{
		
			bool hashandled = false;
			int retint = MessageNotProcessed;

			if(IsAttached)
			{
				// Keys go to the worker's accelerators first.
				retint = WorkerImports.PS_HandleAccelerator(_viewPointer, m.HWnd, m.Msg, m.WParam, m.LParam);
			}

			// allow the worker to fire the event.
			if (retint == MessageNotProcessed)
			{
				hashandled = base.ProcessCmdKey(ref m, keyData);
			}
			else
			{
				// trust the accelerators if they return a value
				hashandled = true;
			}
			return hashandled;
		}

		/// <summary>
		/// Handle the Windows Window Messages here.
		/// </summary>
		/// <param name="m">The Message to be processed.</param>
		protected override void WndProc(ref Message m)
		{
			int retint = MessageNotProcessed;

			if(IsAttached)
			{

				switch(m.Msg)
				{
						//allow IX to process all message in the ref message queue.
					case WM_DESTROY:
					{
						// The native window is destroyed here. The message then still reaches
						// base.WndProc, because the result stays "not processed".
						WorkerImports.PS_DestroyWindow(_viewPointer, false);
					}
						break;

					case WM_PAINT:
					{
						// With AllowUpdate off, paint is swallowed and never reaches base, so
						// OnPaint does not run.
						if (!_allowUpdate)
						{
							retint = MessageProcessed;
						}
						else
						{
							// The worker sizes the view for drawing. Base paint, and so OnPaint,
							// runs only if the worker reports the message as not processed.
							retint = WorkerImports.PS_ResizeForDraw(_viewPointer, m.HWnd);
						}
					}
						break;

					case WM_HSCROLL:
						retint = OnHScroll(ref m);
						break;

					case WM_VSCROLL:
						retint = OnVScroll(ref m);
						break;

					case (WM_ERASEBKGND):
					{
						// With AllowUpdate on, erase messages fall through to base and
						// OnPaintBackground.
						if(!_allowUpdate)
						{
							retint = MessageProcessed;
						}
					}
						break;

					case WM_IXEVENT :
						// After dispatching the event, the message still falls through to
						// base.WndProc.
						OnImageXViewEvent(ref m);
						break;

					default :
						// Every other message goes to the worker first. Base sees it only when the
						// worker declines it.
						retint = WorkerImports.PS_HandleWindowMsg(_viewPointer, m.HWnd, m.Msg, m.WParam, m.LParam);
						break;
				}
			}

			// When detached, retint stays "not processed", so every message goes straight to base.
			if (retint == MessageNotProcessed)
			{
				base.WndProc (ref m);
			}
		}

		private int OnHScroll(ref Message m)
		{
			int windowsMessageResult = MessageNotProcessed;

			// The worker scrolls before the event is raised, so ScrollPosition in the event
			// already reflects the move.
			windowsMessageResult = WorkerImports.PS_HandleWindowMsg(_viewPointer, m.HWnd, m.Msg, m.WParam, m.LParam);

			// fire the scroll event.
			if (scrollEvent != null)
			{
				ScrollEventType theType = TranslateScrollEventType(m.WParam);
				Point temppoint = this.ScrollPosition;

				// The bar is fixed by the message type, unlike worker scroll events, where it is
				// inferred.
				ScrollEventArgs eventArgs = new ScrollEventArgs(ScrollBars.Horizontal, theType, temppoint);
				scrollEvent(this, eventArgs);
			}
			return windowsMessageResult;
		}

		private int OnVScroll(ref Message m)
		{
			int windowsMessageResult = MessageNotProcessed;

			windowsMessageResult = WorkerImports.PS_HandleWindowMsg(_viewPointer, m.HWnd, m.Msg, m.WParam, m.LParam);

			// fire the scroll event.
			if (scrollEvent != null)
			{
				ScrollEventType theType = TranslateScrollEventType(m.WParam);
				Point temppoint = this.ScrollPosition;

				ScrollEventArgs eventArgs = new ScrollEventArgs(ScrollBars.Vertical, theType, temppoint);
				scrollEvent(this, eventArgs);
			}
			return windowsMessageResult;
		}

		
		private ScrollEventType TranslateScrollEventType(IntPtr wParam)
		{
			// First is the fallback for unknown codes. It is also what SB_TOP maps to, so the two
			// cannot be told apart in the event.
			ScrollEventType theType = ScrollEventType.First; // some unused one.
			// The scroll code is the low word of wParam. For example, wParam 0x00320005 gives 5,
			// which is ThumbTrack. The high word holds the thumb position.
			short scrollCode = unchecked((short) wParam.ToInt32());

			switch(scrollCode)
			{
				case SB_LINEUP:
					theType = ScrollEventType.SmallDecrement;
					break;
				case SB_LINEDOWN:
					theType = ScrollEventType.SmallIncrement;
					break;
				case SB_PAGEUP:
					theType = ScrollEventType.LargeDecrement;
					break;
				case SB_PAGEDOWN:
					theType = ScrollEventType.LargeIncrement;
					break;
				case SB_THUMBPOSITION:
					theType = ScrollEventType.ThumbPosition;
					break;
				case SB_THUMBTRACK:
					theType = ScrollEventType.ThumbTrack;
					break;
				case SB_TOP: // SB_LEFT
					theType = ScrollEventType.First;
					break;
				case SB_BOTTOM: // SB_RIGHT
					theType = ScrollEventType.Last;
					break;
				case SB_ENDSCROLL:
					theType = ScrollEventType.EndScroll;
					break;
			}
			return theType;
		}

		#region "Forward Properties"

		/// <summary>
		/// Forwards the BackColor property to the view as well as to the control.
		/// </summary>
		public override Color BackColor
		{
			set
			{
				if (IsAttached)
				{
					// The worker takes an OLE colour value, so system colours are passed in their
					// OLE encoding.
					Int32 newBackgroundColor = ColorTranslator.ToOle(value);
					WorkerImports.PS_SetBackColor(_viewPointer, newBackgroundColor);
				}
				// .NET will change the appearance of the control based on the value
				base.BackColor = value;
			}
		}

		#endregion

		#region Print

		/// <summary>
		///	Prints the image to the indicated object.  This object could be a control or form, the screen, or a printer.
		/// </summary>
		/// <param name="graphics">The Graphics object.</param>
		/// <param name="dimensions">The Rectangle object.</param>
		public void Print(System.Drawing.Graphics graphics, System.Drawing.Rectangle dimensions)
		{
			System.Drawing.RectangleF rect = new RectangleF(dimensions.X, dimensions.Y, dimensions.Width, dimensions.Height);
			Print(graphics, rect);
		}

		/// <summary>
		///	Prints the image to the indicated object.  This object could be a control or form, the screen, or a printer.
		/// </summary>
		/// <param name="graphics">The Graphics object.</param>
		/// <param name="dimensions">The RectangleF object.</param>
		public void Print(System.Drawing.Graphics graphics, System.Drawing.RectangleF dimensions)
		{
			Result theResult = Result.Ok;

			if(IsAttached)
			{
				// The HDC is taken only to ask whether it is a printer, then released. ToTwipsX
				// and ToTwipsY read PageUnit and DPI, which cannot be read while the HDC is held.
				IntPtr hdc2 = graphics.GetHdc();
				bool bPrinting = WorkerImports.IX_IsPrinterHdc(hdc2);
				graphics.ReleaseHdc(hdc2);

				// Converts from page units to twips at 1440 per inch. See ToTwipsX.
				int printLeft	 = ToTwipsX(graphics, dimensions.X, bPrinting);
				int printTop	 = ToTwipsY(graphics, dimensions.Y, bPrinting);
				int printWidth	 = ToTwipsX(graphics, dimensions.Width, bPrinting);
				int printHeight	 = ToTwipsY(graphics, dimensions.Height, bPrinting);

				IntPtr hdc = graphics.GetHdc();
				if (hdc != IntPtr.Zero)
				{
					WorkerImports.PS_SetPrinterLeft(_viewPointer, printLeft);
					WorkerImports.PS_SetPrinterTop(_viewPointer, printTop );
					WorkerImports.PS_SetPrinterWidth(_viewPointer, printWidth );
					WorkerImports.PS_SetPrinterHeight(_viewPointer, printHeight );
					// The device context is passed after the rectangle, so the worker has the full
					// layout when it receives the HDC.
					WorkerImports.PS_SetPrinterhDC(_viewPointer, hdc );
					
					// The setters return nothing, so the outcome is read back from the worker's
					// error state.
					theResult = (Result)WorkerImports.PS_GetIXError(_viewPointer, false);
				}
				else
				{
					// A Graphics that yields no HDC, such as one backed by a metafile or an image,
					// cannot be printed to.
					theResult = Result.ErrorPrintNotSupported;
				}
				graphics.ReleaseHdc(hdc);

				if (theResult != Result.Ok)
				{
					ErrorHandler.HandleError(this, theResult);
				}
			}
		}
		/// <summary>
		///	Prints the image to the indicated object.  This object could be a control or form, the screen, or a printer.
		/// </summary>
		/// <param name="graphics">The Graphics object.</param>
		/// <param name="dimensions">The Rectangle object.</param>
		/// <param name="printType">The print type.</param>
		public void Print(System.Drawing.Graphics graphics, System.Drawing.Rectangle dimensions, PrintType printType)
		{

			System.Drawing.RectangleF rect = new RectangleF(dimensions.X, dimensions.Y, dimensions.Width, dimensions.Height);
			Print(graphics, rect, printType);
		}

		/// <summary>
		///	Prints the image to the indicated object.  This object could be a control or form, the screen, or a printer.
		/// </summary>
		/// <param name="graphics">The Graphics object.</param>
		/// <param name="dimensions">The RectangleF object.</param>
		/// <param name="printType">The print type.</param>
		public void Print(System.Drawing.Graphics graphics, System.Drawing.RectangleF dimensions, PrintType printType)
		{
			Result theResult = Result.Ok;

			if(IsAttached)
			{
				IntPtr hdc2 = graphics.GetHdc();
				bool bPrinting = WorkerImports.IX_IsPrinterHdc(hdc2);
				graphics.ReleaseHdc(hdc2);

				// This overload sends coordinates in the Graphics page unit, with no conversion to
				// twips.
				GraphicsUnit theUnit = graphics.PageUnit;

				// Casting truncates toward zero. For example, 10.7 becomes 10.
				int printLeft	 = (int) dimensions.X;
				int printTop	 = (int) dimensions.Y;
				int printWidth	 = (int) dimensions.Width;
				int printHeight	 = (int) dimensions.Height;

				IntPtr hdc = graphics.GetHdc();
				if (hdc != IntPtr.Zero)
				{
					
					theResult = WorkerImports.PS_PrintImage(_viewPointer, hdc, printLeft, printTop, printWidth, printHeight, theUnit, printType);
				}
				else
				{
					theResult = Result.ErrorPrintNotSupported;
				}
				graphics.ReleaseHdc(hdc);

				if (theResult != Result.Ok)
				{
					ErrorHandler.HandleError(this, theResult);
				}
			}
		}

		#endregion
		///<summary>
		///Selects the scroll bar orientation for the control.
		///</summary>
		///<seealso cref="AutoResize"/>
		[Description("Defines the behavior of the scroll bars of the control.")]
		[DefaultValue(ScrollBars.Both)]
		public ScrollBars ScrollBars
		{

			get
			{
				// Getters that have a worker call follow the same rule. When attached, the cached
				// field is refreshed from the worker. When not, the last value set is returned.
				if (IsAttached)
				{
					short scrollBars = WorkerImports.PS_GetScrollBars(_viewPointer);
					_scrollBars = (System.Windows.Forms.ScrollBars)scrollBars;
				}
				return _scrollBars;
			}

			set
			{
				Result theResult = Result.Ok;
				
				// Setters that have a worker call store the value first, so a view attached later,
				// or a getter on a detached view, still sees it.
				_scrollBars = value;

				if (IsAttached)
				{
					// The worker takes the ScrollBars value as a short. None, Horizontal, Vertical
					// and Both are 0 to 3.
					if ((theResult = WorkerImports.PS_SetScrollBars(_viewPointer, (short)_scrollBars)) != Result.Ok)
					{
						ErrorHandler.HandleError(this, theResult);
					}
				}
			}
		}


		///<summary>
		///Determines if the control will respond to the scrolling of the wheel on the user's mouse.
		///</summary>
		///<seealso cref="ScrollPosition"/>
		public bool MouseWheelCapture
		{
			get
			{
				if (IsAttached)
				{
					WorkerImports.PS_GetMouseWheelCapture(_viewPointer, out _mouseWheelCapture);
				}
				return _mouseWheelCapture;
			}
			set
			{
				// Just set the cached value.  Real work happens below.
				_mouseWheelCapture = value;

				if (IsAttached)
				{
					WorkerImports.PS_SetMouseWheelCapture (_viewPointer, _mouseWheelCapture);
				}

			}
		}

		///<summary>
		///The scroll position of the image in the control.
		///</summary>
		///<seealso cref="AllowUpdate" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Property that determines whether updates allow the control to be repainted.")]
		[Browsable(false)]
		public System.Drawing.Point ScrollPosition
		{
			get
			{
				if (IsAttached)
				{
					Int32 retX = WorkerImports.PS_GetScrollX(_viewPointer);
					Int32 retY = WorkerImports.PS_GetScrollY(_viewPointer);
					_scrollPosition = new Point(retX, retY);
				}
				return _scrollPosition;
			}
			set
			{
				// When detached, the value is only cached and is not applied by the worker later.
				_scrollPosition = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetScrollX(_viewPointer, _scrollPosition.X);
					WorkerImports.PS_SetScrollY(_viewPointer, _scrollPosition.Y);
				}
			}
		}


		///<summary>
		///Property that determines whether updates allow the control to be repainted.
		///</summary>
		///<seealso cref="Image"/>
		[Browsable(false)]
		[DefaultValue(true)]
		[Description("Property that determines whether updates allow the control to be repainted.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AllowUpdate
		{
			get
			{
				if (IsAttached)
				{
					_allowUpdate = WorkerImports.PS_GetUpdate(_viewPointer);
				}
				return _allowUpdate;
			}
			set
			{
				// This flag also drives WndProc. With it false, paint and erase messages are
				// swallowed.
				_allowUpdate = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetUpdate(_viewPointer, _allowUpdate);
				}
			}
		}

		///<summary>
		/// Enables/disables a displayed image to be antialiased.
		///</summary>
		///<seealso cref="Rubberband"/>
		[Browsable(true)]
		[Description("Enables/disables antialiasing when resizing the image to the view.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(true)]
		public bool Antialias
		{
			get
			{
				if (IsAttached)
				{
					_antialias = WorkerImports.PS_GetViewAntialias(_viewPointer);
				}
				return _antialias;
			}
			set
			{
				_antialias = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetViewAntialias(_viewPointer, _antialias);
				}
			}
		}

		///<summary>
		///Enables/disables black pixels being preserved for a resized black and white image.
		///</summary>
		///<seealso cref="Antialias"/>
		[Description("Enables/disables preserving black pixels when resizing a black and white image to the view.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(false)]
		public bool PreserveBlack
		{
			get
			{
				if (IsAttached)
				{
					_preserveBlack = WorkerImports.PS_GetViewPreserveBlack(_viewPointer);
				}
				return _preserveBlack;
			}
			set
			{
				_preserveBlack = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetViewPreserveBlack(_viewPointer, _preserveBlack);
				}
			}
		}

		///<summary>
		/// Enables/disables a displayed image alpha blended On/Off
		///</summary>
		///<seealso cref="Antialias"/>
		[Description("Enables/disables alpha blending an image to the background of the control when an alpha channel is present in the image.")]
		[Browsable(false)]
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool AlphaBlend
		{
			get
			{
				if (IsAttached)
				{
					_alphaBlend = WorkerImports.PS_GetViewAlphaBlend(_viewPointer);
				}
				return _alphaBlend;
			}
			set
			{
				_alphaBlend = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetViewAlphaBlend(_viewPointer, _alphaBlend);
				}
			}
		}

		///<summary>
		///Enables/disables viewing of a progressive image; jpeg only.
		///</summary>
		///<seealso cref="Antialias"/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Description("Enables/disables viewing an image progressively.")]
		[DefaultValue(false)]
		public bool Progressive
		{
			get
			{
				if (IsAttached)
				{
					_progressive = WorkerImports.PS_GetViewProgressive(_viewPointer);
				}
				return _progressive;
			}
			set
			{
				_progressive = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetViewProgressive(_viewPointer, _progressive);
				}
			}
		}

		///<summary>
		///Enables/disables brightness adjustments on a displayed image.
		///</summary>
		///<seealso cref="Contrast"/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Brightness
		{
			get
			{
				if (IsAttached)
				{
					_brightness = WorkerImports.PS_GetViewBrightness(_viewPointer);
				}
				return _brightness;
			}
			set
			{
				_brightness = value;
				if (IsAttached)
				{
					// The worker takes 16 bits. Values outside -32768 to 32767 wrap, so 40000
					// becomes -25536.
					WorkerImports.PS_SetViewBrightness(_viewPointer, (Int16) _brightness);
				}
			}
		}

		///<summary>
		///Enables/disables contrast adjustments on a displayed image.
		///</summary>
		///<seealso cref="Brightness"/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Contrast
		{
			get
			{
				if (IsAttached)
				{
					_contrast = WorkerImports.PS_GetViewContrast(_viewPointer);
				}
				return _contrast;
			}
			set
			{
				_contrast = value;
				if (IsAttached)
				{
					// Same 16-bit truncation as Brightness.
					WorkerImports.PS_SetViewContrast(_viewPointer, (Int16) _contrast);
				}
			}
		}

		private void CheckError()
		{
			int errorCode = 0;
			DorreVik.WinForms.ImagXpress9.Result tempResult = Result.Ok;

			if (IsAttached)
			{
				// The worker's last error is read after the fact, so each call must check it right
				// away, before any other worker call overwrites it.
				errorCode = WorkerImports.PS_GetIXError(_viewPointer, false);
				if(errorCode != 0)
				{
					// The worker may report errors negated. The sign is dropped, so -5 and 5 map
					// to the same Result.
					if(errorCode < 0 )
						errorCode = -errorCode;

					tempResult = (DorreVik.WinForms.ImagXpress9.Result) errorCode;
					ErrorHandler.HandleError(this, tempResult);		
				}
			}
			else
			{
				// Calling this on a detached view always reports an internal failure.
				ErrorHandler.HandleError(this, DorreVik.WinForms.ImagXpress9.Result.ErrorInternalFailure);
			}
		}

		internal bool IsAttached
		{
			get
			{
				return (_viewPointer != IntPtr.Zero);
			}
		}

		///<summary>
		///Used to snap an image from the screen.  The image can be displayed or printed.
		///</summary>
		public void CaptureControl()
		{
			if(IsAttached)
			{
				WorkerImports.PS_Capture(_viewPointer);
				CheckError();
			}
		}
		
		///<summary>
		///Used to snap an image from a specific window.
		///</summary>
		public void CaptureWindow(IntPtr hWnd)
		{
			if(IsAttached)
			{
				WorkerImports.PS_CaptureWindowReq(_viewPointer, hWnd);
				CheckError();
			}
		}

		///<summary>
		///Used to snap and select a rectangle from a specific window.
		///</summary>
		public void CaptureWindow(IntPtr hWnd, Rectangle captureRectangle)
		{
			if(IsAttached)
			{
				WorkerImports.PS_CaptureWindow(_viewPointer, hWnd, captureRectangle.X, captureRectangle.Y, captureRectangle.Width, captureRectangle.Height);
				CheckError();
			}
		}

		///<summary>
		///Copies the view image to the dib in the clipboard.
		///</summary>
		public void CopyToClipboard()
		{
			// Dib is the default format.
			CopyToClipboard(ClipboardFormat.Dib);
		}

		///<summary>
		///Copies the current displayed image to the clipboard with the specified format.
		///</summary>
		public void CopyToClipboard(ClipboardFormat format)
		{
			if(IsAttached)
			{
				// The format must be set before the copy. The copy uses whatever format the view
				// currently holds.
				WorkerImports.PS_SetClipboardFormat(_viewPointer, format);
				WorkerImports.PS_Copy(_viewPointer);
				CheckError();
			}
		}

		///<summary>
		///Replaces the current image in the view with the dib in the clipboard.
		///</summary>
		public void PasteFromClipboard()
		{
			if(IsAttached)
			{
				WorkerImports.PS_Paste(_viewPointer);
				CheckError();
			}
		}

		///<summary>
		///Enables/Disables the dithering effect of the view image.
		///</summary>
		///<seealso cref="Antialias"/>
		[Description("Enables/disables dithering an the display image.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue (true)]
		[Browsable(true)]
		public bool Dithered
		{
			get
			{
				if (IsAttached)
				{
					_dithered = WorkerImports.PS_GetViewDithered(_viewPointer);
				}
				return _dithered;
			}
			set
			{
				_dithered = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetViewDithered(_viewPointer, _dithered);
				}
			}
		}

		///<summary>
		///Enables/Disables the smoothing effect of the view image.
		///</summary>
		///<seealso cref="Antialias"/>
		[Description("Enables/disables the smoothing effect for the display image.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue (true)]
		[Browsable(true)]
		public bool Smoothing
		{
			get
			{
				if (IsAttached)
				{
					_smoothing = WorkerImports.PS_GetViewSmoothing(_viewPointer);
				}
				return _smoothing;
			}
			set
			{
				_smoothing = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetViewSmoothing(_viewPointer, _smoothing);
				}
			}
		}


		/// <summary>
		/// Enable/Disable the aspect ratio of the image to maintain its original aspect ratio.
		/// </summary>
		/// <seealso cref="ZoomFactor"/>
		/// <seealso cref="ZoomToFit"/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int AspectX
		{
			get
			{
				if (IsAttached)
				{
					_aspectX = WorkerImports.PS_GetAspectX(_viewPointer);
				}
				return _aspectX;
			}
			set
			{
				_aspectX = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetAspectX(_viewPointer, _aspectX);
				}
			}
		}

		///<summary>
		///Enable/Disable the aspect ratio of the image to maintain its original aspect ratio.
		///</summary>
		///<seealso cref="ZoomFactor"/>
		///<seealso cref="ZoomToFit"/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int AspectY
		{
			get
			{
				if (IsAttached)
				{
					_aspectY = WorkerImports.PS_GetAspectY(_viewPointer);
				}
				return _aspectY;
			}
			set
			{
				_aspectY = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetAspectY(_viewPointer, _aspectY);
				}
			}
		}

		///<summary>
		///This attribute controls how the control positions the image on the screen.
		///</summary>
		///<seealso cref="ZoomFactor"/>
		///<seealso cref="ZoomToFit"/>
		///<seealso cref="AlignHorizontal"/>
		///<seealso cref="AlignVertical"/>
		[DefaultValue(DorreVik.WinForms.ImagXpress9.AutoResizeType.CropImage)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Determines the method of viewing/sizing of the image to the control.")]
		public AutoResizeType AutoResize
		{
			get
			{
				if (IsAttached)
				{
					// The worker's short is cast straight to the enum, so both numberings must
					// match.
					_autoSize = (DorreVik.WinForms.ImagXpress9.AutoResizeType) WorkerImports.PS_GetAutoSize(_viewPointer);
				}
				return _autoSize;
			}
			set
			{
				_autoSize = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetAutoSize(_viewPointer, (short)_autoSize);
				}
			}
		}


		///<summary>
		///Indicates the zoom factor for viewing the picture on the control.
		///</summary>
		///<seealso cref="AspectX"/>
		///<seealso cref="AspectY"/>
		///<seealso cref="ZoomToFit"/>
		[Description("The zooming factor for the image to be displayed at.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(typeof(double), "1")]
		public double ZoomFactor
		{
			get
			{
				if (IsAttached)
				{
					// Returns the worker's actual zoom, which can differ from the last value set,
					// for example after AutoResize or ZoomToFit.
					_zoomFactor = WorkerImports.PS_GetZoomFactor(_viewPointer);
				}
				return _zoomFactor;
			}
			set
			{
				Result theResult = Result.Ok;

				_zoomFactor = value;

				if (IsAttached)
				{
					theResult = WorkerImports.PS_SetZoomFactor(_viewPointer, _zoomFactor);
					if (theResult != Result.Ok)
					{
						ErrorHandler.HandleError(this, theResult);
					}
				}
			}
		}

		///<summary>
		///Allows reviewing of the full image, shrinking size if necessary.
		///</summary>
		///<seealso cref="ImageXView"/>
		public void ZoomToFit(ZoomToFitType zoomToFitType)
		{
			if (IsAttached)
			{
				WorkerImports.PS_ZoomToFit(_viewPointer, (short)zoomToFitType);
			}
		}

		///<summary>
		///Represents the width and height of the minimum bounding rectangle of the control.
		///</summary>
		[DefaultValue(typeof(Size), "1, 1")]
		[Browsable(true)]
		[Description("The minimum bounding size of the control.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Size Minimum
		{
			get
			{
				if (IsAttached)
				{
					_minimum.Width	= WorkerImports.PS_GetMinWidth(_viewPointer);
					_minimum.Height = WorkerImports.PS_GetMinHeight(_viewPointer);
				}

				return _minimum;
			}
			set
			{
				_minimum = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetMinWidth(_viewPointer, _minimum.Width);
					WorkerImports.PS_SetMinHeight(_viewPointer, _minimum.Height);
				}
			}
		}

		///<summary>
		///Represents the width and height of the maximum bounding rectangle of the control.
		///</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(typeof(Size), "0, 0")]
		[Description("The maximum bounding size of the control.")]
		[Browsable(true)]
		public Size Maximum
		{
			get
			{
				if (IsAttached)
				{
					_maximum.Width = WorkerImports.PS_GetMaxWidth(_viewPointer);
					_maximum.Height = WorkerImports.PS_GetMaxHeight(_viewPointer);
				}
				return _maximum;
			}
			set
			{
				_maximum = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetMaxWidth(_viewPointer, _maximum.Width);
					WorkerImports.PS_SetMaxHeight(_viewPointer, _maximum.Height);
				}
			}
		}


		///<summary>
		///Represents the horizontal alignment of the image.
		///</summary>
		///<seealso cref="ZoomFactor"/>
		///<seealso cref="ZoomToFit"/>
		///<seealso cref="AlignVertical"/>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(AlignHorizontal.Center)]
		[Description("The horizontal alignment of the image.")]
		public AlignHorizontal AlignHorizontal
		{
			get
			{
				if (IsAttached)
				{
					_alignHorizontal = (AlignHorizontal)WorkerImports.PS_GetAlignH(_viewPointer);
				}
				return _alignHorizontal;
			}
			set
			{
				_alignHorizontal = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetAlignH(_viewPointer, (Int16)_alignHorizontal);
				}
			}
		}

		///<summary>
		///Represents the vertical alignment of the image.
		///</summary>
		///<seealso cref="ZoomFactor"/>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("The vertical alignment of the image.")]
		[DefaultValue(AlignVertical.Center)]
		public AlignVertical AlignVertical
		{
			get
			{
				if (IsAttached)
				{
					_alignVertical = (AlignVertical)WorkerImports.PS_GetAlignV(_viewPointer);
				}
				return _alignVertical;
			}
			set
			{
				_alignVertical = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetAlignV(_viewPointer, (Int16)_alignVertical);
				}
			}
		}

		///<summary>
		///Selects the window border style for the control.
		///</summary>
		[DefaultValue(ImageXViewBorderStyle.Fixed3D)]
		[Browsable(true)]
		[Description("Selects the window border style for the control.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ImageXViewBorderStyle BorderStyle
		{
			get
			{
				if (IsAttached)
				{
					_borderType = (BorderType)WorkerImports.PS_GetBorderType(_viewPointer);
				}

				// Handle the translation
				_borderStyle = MapFromBorderType(_borderType);

				return _borderStyle;
			}
			set
			{
				// Assigning the current value does nothing, so no worker call is made.
				if (this._borderStyle != value)
				{
					// The range check relies on the enum being contiguous from None to
					// Size3DThick.
					if ((value < ImageXViewBorderStyle.None) || 
						(value > ImageXViewBorderStyle.Size3DThick))
					{
						CultureInfo ci = CultureInfo.CurrentUICulture;
						String strMsg = String.Format(ci, "Invalid BorderStyle: {0}", value);
						ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(strMsg);
						ErrorHandler.HandleError(this, Result.ErrorInvalidPropertyValue, strMsg, ex);
					}
					// The value is stored after HandleError. Whether an invalid value gets this
					// far depends on whether HandleError throws.
					_borderStyle = value;

					// Update BorderType here and have it set the worker
					UpdateBorderStyle(true);
				}
			}
		}

		/// <summary>
		/// The two mappings are inverses for every listed value. Unlisted values map to None in
		/// both directions.
		/// </summary>
		private BorderType MapFromBorderStyle(ImageXViewBorderStyle borderStyle)
		{
			BorderType borderType;

			switch(borderStyle)
			{
				case ImageXViewBorderStyle.None:
					borderType =  BorderType.None;
					break;
				case ImageXViewBorderStyle.FixedSingle:
					borderType = BorderType.Flat;
					break;
				case ImageXViewBorderStyle.Fixed3D:
					borderType = BorderType.Inset;
					break;
				case ImageXViewBorderStyle.Fixed3DRaised:
					borderType = BorderType.Raised;
					break;
				case ImageXViewBorderStyle.Size3D:
					borderType = BorderType.InsetResizer;
					break;
				case ImageXViewBorderStyle.Size3DRaised:
					borderType = BorderType.RaisedResizer;
					break;
				case ImageXViewBorderStyle.Size3DThick:
					borderType = BorderType.InsetThickResizer;
					break;
				default:
					borderType = BorderType.None;
					break;
			}

			return borderType;
		}

		private ImageXViewBorderStyle MapFromBorderType(BorderType borderType)
		{
			ImageXViewBorderStyle borderStyle;

			switch(borderType)
			{
				case BorderType.None:
					borderStyle = ImageXViewBorderStyle.None;
					break;
				case BorderType.Inset:
					borderStyle = ImageXViewBorderStyle.Fixed3D;
					break;
				case BorderType.Raised:
					borderStyle = ImageXViewBorderStyle.Fixed3DRaised;
					break;
				case BorderType.Flat:
					borderStyle = ImageXViewBorderStyle.FixedSingle;
					break;
				case BorderType.RaisedResizer:
					borderStyle = ImageXViewBorderStyle.Size3DRaised;
					break;
				case BorderType.InsetResizer:
					borderStyle = ImageXViewBorderStyle.Size3D;
					break;
				case BorderType.InsetThickResizer:
					borderStyle = ImageXViewBorderStyle.Size3DThick;
					break;
				default:
					borderStyle = ImageXViewBorderStyle.None;
					break;
			}
			return borderStyle;
		}

		private void UpdateBorderStyle(bool bFromSetBorderStyle)
		{
			// The flag selects the direction. True derives the type from the style, false derives
			// the style from the type. Either way, both fields agree before the worker is updated.
			if (bFromSetBorderStyle)
			{
				_borderType = MapFromBorderStyle(_borderStyle);
			}
			else
			{
				_borderStyle = MapFromBorderType(_borderType);
			}

			if (IsAttached)
			{
				WorkerImports.PS_SetBorderType(_viewPointer, (short)_borderType);
			}
		}
		///<summary>
		///Selects the window border type for the control.
		///</summary>
		///
		///<seealso cref="Minimum" />
		///<seealso cref="Maximum" />
		///<seealso cref="ClipRectangle" />
		///<seealso cref="AutoResize" />
		///<seealso cref="Rubberband" />
		///
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Obsolete]
		[Description("Selects the window border type for the control.")]
		[DefaultValue(BorderType.Inset)]
		public BorderType BorderType
		{
			get
			{
				if (IsAttached)
				{
					_borderType = (DorreVik.WinForms.ImagXpress9.BorderType)WorkerImports.PS_GetBorderType(_viewPointer);
				}
				
				// Reading the obsolete BorderType also refreshes the cached style, so the two
				// properties stay consistent.
				_borderStyle = MapFromBorderType(_borderType);

				return _borderType;
			}
			set
			{
				if (this._borderType != value)
				{
					if ((value < BorderType.None) || 
						(value > BorderType.InsetThickResizer))
					{
						CultureInfo ci = CultureInfo.CurrentUICulture;
						String strMsg = String.Format(ci, "Invalid BorderType: {0}", value);
						ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(strMsg);
						ErrorHandler.HandleError(this, Result.ErrorInvalidPropertyValue, strMsg, ex);
					}
					_borderType = value;

					UpdateBorderStyle(false);
				}
			}
		}

		///<summary>
		///Shows the dialog displaying details about the image:
		/// filename
		/// depth
		/// format
		/// library release
		/// memory size
		/// xdpi
		/// ydpi
		///</summary>
		public void ShowImageInfo()
		{
			if(IsAttached)
			{
				// With no image assigned, no dialog is shown.
				if (_image != null)
				{
					WorkerImports.PS_ShowImageInfo(_viewPointer,_image._imageId);
				}
			}
		}

		///<summary>
		///Represents the clipping rectangle for the image.
		///</summary>
		///<seealso cref="ZoomFactor"/>
		///<seealso cref="BorderType"/>
		///<seealso cref="Minimum"/>
		[Description("Selects the clipping rectangle for the image.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(typeof(Rectangle), "0, 0, 0, 0")]
		[Browsable(true)]
		public System.Drawing.Rectangle ClipRectangle
		{
			get
			{
				if (IsAttached)
				{
					// The worker fills the cached field directly through the out parameter.
					WorkerImports.PS_GetCropRectangle(_viewPointer, out _clipRectangle);
				}
				return _clipRectangle;
			}
			set
			{
				_clipRectangle = value;
				if (IsAttached)
				{
					// Passed by ref because the worker takes a pointer to the rectangle.
					WorkerImports.PS_SetCropRectangle(_viewPointer, ref _clipRectangle);
				}
			}
		}

		///<summary>
		///Specifies how the image should be rendered.
		///</summary>
		[Description("Returns or sets a value indicating the maximum color depth used to render an image.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(DorreVik.WinForms.ImagXpress9.DisplayMode.TrueColor)]
		[Browsable(false)]
		public DisplayMode DisplayMode
		{
			get
			{
				if (IsAttached)
				{
					_displayMode = (DorreVik.WinForms.ImagXpress9.DisplayMode) WorkerImports.PS_GetDisplayMode(_viewPointer);
				}
				return _displayMode;
			}
			set
			{
				_displayMode = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetDisplayMode(_viewPointer, (Int16)_displayMode);
				}
			}
		}

		///<summary>
		///Selects the method of transformation to be used when converting a high-grayscale image to eight bits for display.
		///</summary>
		///<seealso cref="ZoomFactor"/>
		[Browsable(true)]
		[DefaultValue(DorreVik.WinForms.ImagXpress9.GrayMode.Standard)]
		[Description("The high grayscale transformation method.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public GrayMode GrayMode
		{
			get
			{
				if (IsAttached)
				{
					_grayMode = (DorreVik.WinForms.ImagXpress9.GrayMode) WorkerImports.PS_GetViewGrayMode(_viewPointer);
				}
				return _grayMode;
			}
			set
			{
				_grayMode = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetViewGrayMode(_viewPointer, _grayMode);
				}
			}
		}

		///<summary>
		///Selects the medical options for the view.
		///</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Medical Medical
		{
			get
			{
				return _medical;
			}
			set
			{
				_medical = value;
				// Assigning pushes every medical setting to the worker at once. Changes made to
				// the object afterwards need another assignment to take effect.
				_medical.Flush(_viewPointer);
			}
		}

		///<summary>
		///Represents the color of the pixel at the indicated position.
		///</summary>
		[Browsable(false)]
		public Color PixelColor
		{
			get
			{
				if (IsAttached)
				{
					Int32 pixelColor = WorkerImports.PS_GetPixelColor(_viewPointer);
					this._pixelColor = ColorTranslator.FromOle(pixelColor);
				}
				return _pixelColor;
			}
		}

		///<summary>
		///Represents the current X and Y location of the mouse as it relates to the bounds of the control.
		///</summary>
		[Browsable(false)]
		public Point CursorPosition
		{
			get
			{
				if (IsAttached)
				{
					Int32 x = 0;
					Int32 y = 0;
					WorkerImports.PS_GetCursorPos(_viewPointer, out x, out y);
					_cursorPosition.X = x;
					_cursorPosition.Y = y;
				}
				return _cursorPosition;
			}
		}

		///<summary>
		///Represents the current X and Y location of the mouse as it relates to the bounds of the image.
		///</summary>
		[Browsable(false)]
		public Point ImageCursorPosition
		{
			get
			{
				if (IsAttached)
				{
					Int32 x = 0;
					Int32 y =0;
					WorkerImports.PS_GetDIBCursorPos(_viewPointer, out x, out y);
					_imageCursorPosition.X = x;
					_imageCursorPosition.Y = y;
				}
				return _imageCursorPosition;
			}
		}

		///<summary>
		///Returns the mapping between a point on the control and the point on the image.
		///</summary>
		public System.Drawing.PointF Translate(System.Drawing.PointF point, TranslateType translationType)
		{
			System.Drawing.PointF translatedPoint = new PointF(0,0);

			if (IsAttached)
			{
				// X and Y are translated separately, so the mapping is treated as independent per
				// axis. A detached view returns (0, 0).
				translatedPoint.X = (float) WorkerImports.PS_TranslateX(_viewPointer, point.X, (short) translationType);
				translatedPoint.Y = (float) WorkerImports.PS_TranslateY(_viewPointer, point.Y, (short) translationType);
			}
		
			return translatedPoint;
		}

		///<summary>
		///Specifies how an image should be processed when displayed in 8-bit modes on non-8-bit displays.
		///</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public PaletteType PaletteType
		{
			get
			{
				if (IsAttached)
				{
					_paletteType = (DorreVik.WinForms.ImagXpress9.PaletteType) WorkerImports.PS_GetPalette(_viewPointer);
				}
				return _paletteType;
			}
			set
			{
				_paletteType = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetPalette(_viewPointer, (short)_paletteType);
				}
			}
		}

		///<summary>
		///Returns the color of the indicated palette index.
		///</summary>
		public System.Drawing.Color GetPaletteColor(int Index)
		{
			Color paletteColor = Color.White;
			Int32 paletteOut = 0;
			if (IsAttached)
			{
				// Palette entries use COLORREF encoding, so FromWin32 and ToWin32 are used here
				// rather than the OLE conversion used for BackColor.
				paletteOut = WorkerImports.PS_GetPRGBColors(_viewPointer, (short)Index);
				paletteColor = ColorTranslator.FromWin32(paletteOut);
			}
			return paletteColor;
		}
		///<summary>
		///Sets the color of the indicated palette index.
		///</summary>
		public void SetPaletteColor(int Index, System.Drawing.Color color)
		{
			Int32 paletteIn = 0;
			if(IsAttached)
			{
				paletteIn = ColorTranslator.ToWin32(color);
				WorkerImports.PS_SetPRGBColors(_viewPointer, (short)Index, paletteIn);
			}
		}

		///<summary>
		///Filename that contains the palette data.  If this is set for a display control, the PaletteType should be set to UseFilePalette.
		///</summary>
		///<seealso cref="GetPaletteColor"/>
		///<seealso cref="SetPaletteColor"/>
		///<seealso cref="PaletteType"/>
		[Description("Specifies the filename that contains the palette for the control.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Browsable(false)]
		public string PaletteFilename
		{
			get
			{
				IntPtr filenamePtr = IntPtr.Zero;
				if (IsAttached)
				{
				
					filenamePtr = WorkerImports.PS_GetPFileName(_viewPointer);
					// A zero pointer from the worker gives a null string.
					_paletteFilename = Marshal.PtrToStringUni(filenamePtr);
				}
				return _paletteFilename;
			}
			set 
			{
				_paletteFilename = value;
				if (IsAttached)
				{
					WorkerImports.PS_SetPFileName(_viewPointer, _paletteFilename);
				}
			}
		}

		///<summary>
		///This object exposes functionality for the Pegasus graphical editor.  Until this object is constructed, the graphical editor will not function in the control.
		///</summary>
		///<seealso cref="Sprite"/>
		[Browsable(false)]
		public Rubberband Rubberband
		{
			get
			{
				return _rubberband;
			}
		}

		///<summary>
		///This object exposes functionality for the Pegasus graphical editor.  Until this object is constructed, the graphical editor will not function in the control.
		///</summary>
		///<seealso cref="Rubberband"/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Sprite Sprite
		{
			get
			{
				return _sprite;
			}
		}

		///<summary>
		///Selects the toolbar options for the view.
		///</summary>
		[Browsable(false)]
		public Toolbar Toolbar
		{
			get
			{
				return _toolbar;
			}
		}

		///<summary>
		///Retrieves the currently active tool.
		///</summary>
		[Browsable(false)]
		[Description("Retrieves the currently active tool.")]
		public Tool ToolActive
		{
			get
			{
				if(IsAttached)
				{
					_activeTool = (DorreVik.WinForms.ImagXpress9.Tool) WorkerImports.PS_GetToolActive(_viewPointer);
				}
				return _activeTool;
			}
		}

		///<summary>
		///Obtains the mouse wheel function that has been assigned.
		///</summary>
		/// <seealso cref="MouseWheelSet"/>
		public MouseWheelAction MouseWheelGet(Keys key)
		{
			// Convert .NET to DorreVik.WinForms.ImagXpress9 typedefs
			Int16 pegasusKey = 0;
			Tool pegasusTool = Tool.None;
	
			MouseWheelAction mouseWheelAction = MouseWheelAction.None;
			
			// This throws or reports, through HandleError, when any non-modifier key is present.
			pegasusKey = TranslateShiftKey(key);

			if (IsAttached)
			{
				// Button id 8 is where the worker keeps wheel tools, next to the mouse button ids
				// 1, 2 and 4.
				pegasusTool = (Tool) WorkerImports.PS_GetTool(_viewPointer, MouseWheelButton, pegasusKey);
				mouseWheelAction = TranslateToolToMouseWheelAction(pegasusTool);
			}

			return mouseWheelAction;
		}

		///<summary>
		///Assigns the mouse wheel to a function.
		///</summary>
		/// <seealso cref="MouseWheelGet"/>
		public void MouseWheelSet(MouseWheelAction action, Keys key)
		{
			// Convert .NET to DorreVik.WinForms.ImagXpress9 typedefs
			Int16 pegasusKey = 0;
			Tool pegasusTool = TranslateMouseWheelActionToTool(action);

			pegasusKey = TranslateShiftKey(key);

			// Do the work
			if (IsAttached)
			{

				// The tool, button and modifiers together form the binding key. A different
				// modifier combination gives an independent binding.
				WorkerImports.PS_SetTool(_viewPointer, pegasusTool, MouseWheelButton, pegasusKey);
				
				// The worker reports through its error state rather than a return value.
				Result tempResult = (Result) WorkerImports.PS_GetIXError(_viewPointer, false);
				if (tempResult != Result.Ok)
				{
					ErrorHandler.HandleError(this, tempResult);
				}
			}
		}

		
		private Tool TranslateMouseWheelActionToTool(MouseWheelAction action)
		{
			Tool tool = Tool.None;
			
			switch (action)
			{
				case MouseWheelAction.None:
					tool = Tool.None;
					break;
				case MouseWheelAction.VerticalScroll:
					tool = (Tool)TOOL_MouseWheelVertScroll;
					break;
				case MouseWheelAction.HorizontalScroll:
					tool = (Tool)TOOL_MouseWheelHorizScroll;
					break;
				case MouseWheelAction.Zoom:
					tool = (Tool)TOOL_MouseWheelZoom;
					break;
				default :
				{
					string errorMsg = string.Format(CultureInfo.CurrentUICulture, "MouseWheelAction is out of range.");
					// An unknown action ends up here. If HandleError returns, Tool.None is used.
					ArgumentOutOfRangeException exc = new ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentUICulture,"MouseWheelAction"),action,errorMsg);
					ErrorHandler.HandleError(this, Result.ErrorInvalidOption, errorMsg, exc);
				}
					break;

			}

			return tool;
		}

		private MouseWheelAction TranslateToolToMouseWheelAction(Tool tool)
		{
			MouseWheelAction action = MouseWheelAction.None;
			
			switch (tool)
			{
				case Tool.None:
					action = MouseWheelAction.None;
					break;
				case (Tool)TOOL_MouseWheelVertScroll:
					action = MouseWheelAction.VerticalScroll;
					break;
				case (Tool)TOOL_MouseWheelHorizScroll:
					action = MouseWheelAction.HorizontalScroll;
					break;
				case (Tool)TOOL_MouseWheelZoom:
					action = MouseWheelAction.Zoom;
					break;
				default :
				{
					// There were no other tool types.  Assume none.
					action = MouseWheelAction.None;
				}
					break;

			}

			return action;
		}
		///<summary>
		///Obtains the attribute value for a tool that has been assigned to the mouse wheel.
		///</summary>
		/// <seealso cref="MouseWheelSetAttribute"/>
		public int MouseWheelGetAttribute(MouseWheelAttribute attribute)
		{

			int tempint = 0;

			if (IsAttached)
			{
				// Both lookups must succeed. An unknown attribute is reported by each of the two
				// helpers.
				Tool tool = GetToolFromMouseWheelAttribute(attribute);
				ToolAttribute toolAttribute = GetToolAttributeFromMouseWheelAttribute(attribute);

				tempint = WorkerImports.PS_GetToolAttribute(_viewPointer, tool, toolAttribute);
				Result tempResult = (Result) WorkerImports.PS_GetIXError(_viewPointer, false);
				if (tempResult != Result.Ok)
				{
					ErrorHandler.HandleError(this, tempResult);
				}
			}
			
			return tempint;
		}
		///<summary>
		///Sets the attribute value for a currently assigned tool that has been assigned to the mouse wheel.
		///</summary>
		/// <seealso cref="MouseWheelGetAttribute"/>
		public void MouseWheelSetAttribute(MouseWheelAttribute attribute, int newValue)
		{

			if(IsAttached)
			{
				Tool tool = GetToolFromMouseWheelAttribute(attribute);
				ToolAttribute toolAttribute = GetToolAttributeFromMouseWheelAttribute(attribute);

				WorkerImports.PS_SetToolAttribute(_viewPointer, tool, toolAttribute, newValue);

				Result tempResult = (Result) WorkerImports.PS_GetIXError(_viewPointer, false);
				if (tempResult != Result.Ok)
				{
					ErrorHandler.HandleError(this, tempResult);
				}
			}
		}

		private Tool GetToolFromMouseWheelAttribute(MouseWheelAttribute attribute)
		{
			Tool tool = Tool.None;
			
			switch (attribute)
			{
				case MouseWheelAttribute.VerticalScroll:
					tool = (Tool)TOOL_MouseWheelVertScroll;
					break;
				case MouseWheelAttribute.HorizontalScroll:
					tool = (Tool)TOOL_MouseWheelHorizScroll;
					break;
				case MouseWheelAttribute.ZoomPercent:
					tool = (Tool)TOOL_MouseWheelZoom;
					break;
				default :
				{
					string errorMsg = string.Format(CultureInfo.CurrentUICulture, "MouseWheelAttribute is out of range.");
					ArgumentOutOfRangeException exc = new ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentUICulture,"MouseWheelAttribute"),attribute,errorMsg);
					ErrorHandler.HandleError(this, Result.ErrorInvalidOption, errorMsg, exc);
				}
					break;

			}

			return tool;
		}

		private ToolAttribute GetToolAttributeFromMouseWheelAttribute(MouseWheelAttribute attribute)
		{

			// The default only fills the variable when an unknown attribute is reported and
			// HandleError returns.
			ToolAttribute toolAttribute = ToolAttribute.ZoomInFactor;

			switch (attribute)
			{
				case MouseWheelAttribute.VerticalScroll:
					toolAttribute = (ToolAttribute)TOOLATTR_MouseWheelVertScroll;
					break;
				case MouseWheelAttribute.HorizontalScroll:
					toolAttribute = (ToolAttribute)TOOLATTR_MouseWheelHorizScroll;
					break;
				case MouseWheelAttribute.ZoomPercent:
					toolAttribute = (ToolAttribute)TOOLATTR_MouseWheelZoom;
					break;
				default :
				{
					string errorMsg = string.Format(CultureInfo.CurrentUICulture, "MouseWheelAttribute is out of range.");
					ArgumentOutOfRangeException exc = new ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentUICulture,"MouseWheelAttribute"),attribute,errorMsg);
					ErrorHandler.HandleError(this, Result.ErrorInvalidOption, errorMsg, exc);
				}
					break;

			}

			return toolAttribute;

		}
		
		///<summary>
		///Obtains the tool associated with the mouse button.
		///</summary>
		/// <seealso cref="ToolSet"/>
		public Tool ToolGet(MouseButtons mouseButton, Keys key)
		{
			// Convert .NET to DorreVik.WinForms.ImagXpress9 typedefs
			Int16 pegasusButton = 0;
			Int16 pegasusKey = 0;
			Tool tool = Tool.None;
			
			pegasusButton = TranslateMouseButton(mouseButton);
			pegasusKey = TranslateShiftKey(key);

			if (IsAttached)
			{
				tool = (Tool) WorkerImports.PS_GetTool(_viewPointer, pegasusButton, pegasusKey);
			}

			return tool;
		}

		///<summary>
		///Associates the specified tool with the mouse button.
		///</summary>
		/// <seealso cref="ToolGet"/>
		public void ToolSet(Tool tool, MouseButtons mouseButton, Keys key)
		{
			// Convert .NET to DorreVik.WinForms.ImagXpress9 typedefs
			Int16 pegasusButton = 0;
			Int16 pegasusKey = 0;
			
			pegasusButton = TranslateMouseButton(mouseButton);
			pegasusKey = TranslateShiftKey(key);

			// Do the work
			if (IsAttached)
			{
				WorkerImports.PS_SetTool(_viewPointer, tool, pegasusButton, pegasusKey);
				Result tempResult = (Result) WorkerImports.PS_GetIXError(_viewPointer, false);
				if (tempResult != Result.Ok)
				{
					ErrorHandler.HandleError(this, tempResult);
				}
			}
		}

		private Int16 TranslateMouseButton(MouseButtons mouseButton)
		{
			Int16 pegasusButton = 0;

			switch (mouseButton)
			{
				case MouseButtons.None :
					// The worker uses bit values 1, 2 and 4. Combined buttons such as Left|Right
					// match no case and fall to the error branch.
					pegasusButton = (0);
					break;
				case MouseButtons.Left :
					pegasusButton = (1);
					break;
				case MouseButtons.Right :
					pegasusButton = (2);
					break;
				case MouseButtons.Middle :
					pegasusButton = (4);
					break;
				default :
				{
					string errorMsg = string.Format(CultureInfo.CurrentUICulture, "MouseButtons.None, MouseButtons.Left, MouseButtons.Middle, MouseButtons.Right are only supported.");
					ArgumentOutOfRangeException exc = new ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentUICulture,"mouseButton"),mouseButton,errorMsg); 
					ErrorHandler.HandleError(this, Result.ErrorInvalidOption, errorMsg, exc);
				}
					break;
			}

			// Zero is returned both for None and after a reported error.
			return pegasusButton;
		}

		private Int16 TranslateShiftKey(Keys key)
		{
			Int16 pegasusKey = 0;
			UInt16 tempKey = 0;

			// Every bit outside the modifier flags and modifier key codes counts as invalid. For
			// example, Keys.A is rejected, and Keys.Control|Keys.Shift is accepted.
			const Keys invalidKeys = ~(Keys.Alt | Keys.Control | Keys.ControlKey | Keys.LControlKey | Keys.RControlKey | Keys.Shift | Keys.ShiftKey | Keys.LShiftKey | Keys.RShiftKey);
			if ((key & invalidKeys) != 0)
			{
				string errorMsg = string.Format(CultureInfo.CurrentUICulture, "Shift, Alt and Control keys only allowable");
				ArgumentOutOfRangeException exc = new ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentUICulture,"key"),key,errorMsg);
				ErrorHandler.HandleError(this, Result.ErrorInvalidOption, errorMsg, exc);
			}

			// Map .NET keys to corresponding DorreVik.WinForms.ImagXpress9 key. DorreVik.WinForms.ImagXpress9 does not yet support
			//   Meta or Extended masks, yet.

			// .NET Shift == DorreVik.WinForms.ImagXpress9 Shift. Key codes are compared whole, as
			// their bits overlap: ControlKey holds the bits of ShiftKey.
			Keys keyCode = key & Keys.KeyCode;
			if ((key & Keys.Shift) != 0 || keyCode == Keys.ShiftKey || keyCode == Keys.LShiftKey || keyCode == Keys.RShiftKey)
			{
				tempKey |= 1;
			}
			// .NET Control == DorreVik.WinForms.ImagXpress9 Control
			if ((key & Keys.Control) != 0 || keyCode == Keys.ControlKey || keyCode == Keys.LControlKey || keyCode == Keys.RControlKey)
			{
				tempKey |= 2;
			}
			// .NET Alt == DorreVik.WinForms.ImagXpress9 Alt
			if ((key & Keys.Alt) != 0)
			{
				tempKey |= 4;
			}

			// The mask is at most 7, so the cast to Int16 cannot overflow.
			pegasusKey = (Int16)tempKey;

			return pegasusKey;
		}

		///<summary>
		///To get the value of a tool attribute.
		///</summary>
		///<seealso cref="ToolSetAttribute"/>
		public int ToolGetAttribute(Tool tool, ToolAttribute attribute)
		{
			Int32 retint = 0;

			if (IsAttached)
			{
				retint = WorkerImports.PS_GetToolAttribute(_viewPointer, tool, attribute);
				Result tempResult = (Result) WorkerImports.PS_GetIXError(_viewPointer, false);
				if (tempResult != Result.Ok)
				{
					ErrorHandler.HandleError(this, tempResult);
				}
			}
			
			return retint;
		}


		///<summary>
		///To set the value of a tool attribute.
		///</summary>
		///<seealso cref="ToolGetAttribute"/>
		public void ToolSetAttribute(Tool tool, ToolAttribute attribute, int newValue)
		{

			if(IsAttached)
			{
				WorkerImports.PS_SetToolAttribute(_viewPointer, tool, attribute, newValue);
				Result tempResult = (Result) WorkerImports.PS_GetIXError(_viewPointer, false);
				if (tempResult != Result.Ok)
				{
					ErrorHandler.HandleError(this, tempResult);
				}
			}
			
		}

		///<summary>
		///This property supplies the monitor's profile filename.
		///</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Description("This property supplies the monitor’s profile filename.")]
		[DefaultValue("")]
		public string MonitorProfileName
		{
			get
			{
				IntPtr filenamePtr = IntPtr.Zero;
				string filename = String.Empty;
				// When detached, the getter returns an empty string and the setter drops the
				// value, because profile names have no cached field.
				if (IsAttached)
				{
					WorkerImports.PS_GetMonitorProfileName(_viewPointer, out filenamePtr);
					filename = Marshal.PtrToStringUni(filenamePtr);
				}
				return filename;
			}

			set
			{
				if (IsAttached)
				{
					WorkerImports.PS_SetMonitorProfileName(_viewPointer, value);
				}
			}
		}

		///<summary>
		///This property supplies the target profile's filename.
		///</summary>
		[Description("This property supplies the target profile’s filename.")]
		[DefaultValue("")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string TargetProfileName
		{
			get
			{
				IntPtr filenamePtr = IntPtr.Zero;
				string filename = String.Empty;
				if (IsAttached)
				{
					WorkerImports.PS_GetTargetProfileName(_viewPointer, out filenamePtr);
					filename = Marshal.PtrToStringUni(filenamePtr);
				}
				return filename;
			}

			set
			{
				if (IsAttached)
				{
					WorkerImports.PS_SetTargetProfileName(_viewPointer, value);
				}
			}
		}

		///<summary>
		///This property supplies the printer's profile filename.
		///</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("This property supplies the printer’s profile filename.")]
		[DefaultValue("")]
		public string PrinterProfileName
		{
			get
			{
				IntPtr filenamePtr = IntPtr.Zero;
				string filename = String.Empty;
				if (IsAttached)
				{
					WorkerImports.PS_GetPrinterProfileName(_viewPointer, out filenamePtr);
					filename = Marshal.PtrToStringUni(filenamePtr);
				}
				return filename;
			}

			set
			{
				if (IsAttached)
				{
					WorkerImports.PS_SetPrinterProfileName(_viewPointer, value);
				}
			}
		}

		///<summary>
		///This is the property that enables/disables color management.
		///</summary>
		[Description("This is the property that enables/disables color management.")]
		[DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool IcmEnabled
		{
			get
			{
				// Reports false when detached. No cached value exists.
				return (IsAttached && WorkerImports.PS_GetICMEnabled(_viewPointer));
			}

			set
			{
				if (IsAttached)
				{
					WorkerImports.PS_SetICMEnabled(_viewPointer, value);
				}
			}
		}

		///<summary>
		///This property enables/disables ICM target proofing.
		///</summary>
		[Browsable(false)]
		[DefaultValue(false)]
		[Description("This property enables/disables ICM target proofing.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IcmProofingEnabled
		{
			get
			{
				return (IsAttached && WorkerImports.PS_GetICMProofingEnabled(_viewPointer));
			}

			set
			{
				if (IsAttached)
				{
					WorkerImports.PS_SetICMProofingEnabled(_viewPointer, value);
				}
			}
		}

		///<summary>
		///This property specifies how the color profiles should be applied.
		///</summary>
		[Description("This property specifies how the color profiles should be applied.")]
		[DefaultValue(RenderIntent.Images)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RenderIntent ColorRenderIntent
		{
			get
			{			
				if (IsAttached)
				{
					return WorkerImports.PS_GetRenderIntent(_viewPointer);		
				}
				// Images is the value reported while detached. Setting while detached has no
				// effect.
				return RenderIntent.Images;
			}
			set
			{
				if (IsAttached)
				{
					WorkerImports.PS_SetRenderIntent(_viewPointer, value);
				}
			}
		}
		#region UNIT CONVERSION

			// Convert from a horizontal position in page units to pixels
			//
			// This function relies on the amount of scaling done by GDI+ when mapping between the
			// various GraphicsUnits.  It used to work just so for GDI, too, without any other
			// ceremony.  For example:
			//
			// g.PageUnit = GraphicsUnit.Pixel;
			// g.PageScale = 5.0;
			// pixels = X
			// twips = g.PageScale * (1440.0 / g.DpiX) * X
			//
			// g.PageUnit = GraphicsUnit.Twips;
			// g.PageScale = 5.0; (ineffective)
			// pixels = X / twips = 1440.0 / g.DpiX ==> twips = g.PageScale * (1440.0 / g.DpiX) * X
			//
			// g.PageUnit = GraphicsUnit.Twips;
			// g.PageScale = 5.0; (ineffective)
			// pixels = X
			// twips = 1440.0 / g.DpiX * X
			private int ToPixelX(Graphics g, float x) {
				// Scale converts page units to device pixels. For Inch with PageScale 1 at 96 DPI,
				// x = 2 gives 192. For Document, 300 units give 96.
				float scale = 1.0f;

				switch (g.PageUnit) {

				// World is treated like Pixel, so any world transform is ignored.
				case GraphicsUnit.World :
				case GraphicsUnit.Pixel :
					scale = g.PageScale;
					break;
				case GraphicsUnit.Document :
					scale = g.PageScale * g.DpiX / 300.0f;
					break;
				case GraphicsUnit.Display :
					scale = g.PageScale * g.DpiX / 75.0f;
					break;
				case GraphicsUnit.Inch :
					scale = g.PageScale * g.DpiX;
					break;
				case GraphicsUnit.Millimeter :
					scale = g.PageScale * g.DpiX / 25.40f;
					break;
				case GraphicsUnit.Point :
					scale = g.PageScale * g.DpiX / 72.0f;
					break;
				}

				float pixel = x * scale;

				// The cast truncates toward zero, so 95.9 gives 95.
				return (int) pixel;
			}


			// Convert from a vertical position in page units to pixels
			// Same assumptions as above
			private int ToPixelY(Graphics g, float y) {
				float scale = 1.0f;

				switch (g.PageUnit) {

				case GraphicsUnit.World :
				case GraphicsUnit.Pixel :
					scale = g.PageScale;
					break;
				case GraphicsUnit.Document :
					scale = g.PageScale * g.DpiY / 300.0f;
					break;
				case GraphicsUnit.Display :
					scale = g.PageScale * g.DpiY / 75.0f;
					break;
				case GraphicsUnit.Inch :
					scale = g.PageScale * g.DpiY;
					break;
				case GraphicsUnit.Millimeter :
					scale = g.PageScale * g.DpiY / 25.40f;
					break;
				case GraphicsUnit.Point :
					scale = g.PageScale * g.DpiY / 72.0f;
					break;
				}

				float pixel = y * scale;

				return (int) pixel;
			}

			// Convert from screen x position (pixels) to printer x position (TWIPS)
			private int ToTwipsX(Graphics g, float x, bool bPrinting) {
				// The result is in twips at 1440 per inch. For Pixel at 96 DPI, 96 pixels give
				// 1440. For Millimeter, 25.4 gives 1440. For Point, 72 gives 1440.
				float scale = 1440.0f;

				switch (g.PageUnit) {

				case GraphicsUnit.World :
				case GraphicsUnit.Pixel :
					scale = g.PageScale / g.DpiX * 1440.0f;
					break;
				case GraphicsUnit.Document :
					scale = g.PageScale * 1440.0f / 300.0f;
					break;
				case GraphicsUnit.Display :
					// Display units are taken as 1/100 inch on a printer and 1/75 inch otherwise.
					// So 100 units print as 1440 twips, while 75 units on screen give 1440.
					if (bPrinting) {
						scale = g.PageScale * 1440.0f / 100.0f;
					} else {
						scale = g.PageScale * 1440.0f / 75.0f;
					}
					break;
				case GraphicsUnit.Inch :
					scale = g.PageScale * 1440.0f;
					break;
				case GraphicsUnit.Millimeter :
					scale = g.PageScale * 1440.0f / 25.40f;
					break;
				case GraphicsUnit.Point :
					scale = g.PageScale * 1440.0f / 72.0f;
					break;
				 }

				float twips = x * scale;

				// Truncated toward zero, so fractional twips are dropped.
				return (int) twips;

			}

			// Convert from screen y position (pixels) to printer y position (TWIPS)
			// Same assumptions as above
			private int ToTwipsY(Graphics g, float y, bool bPrinting) {
				float scale = 1440.0f;

				switch (g.PageUnit) {

				case GraphicsUnit.World :
				case GraphicsUnit.Pixel :
					scale = g.PageScale / g.DpiY * 1440.0f;
					break;
				case GraphicsUnit.Document :
					scale = g.PageScale * 1440.0f / 300.0f;
					break;
				case GraphicsUnit.Display :
					if (bPrinting) {
						scale = g.PageScale * 1440.0f / 100.0f;
					} else {
						scale = g.PageScale * 1440.0f / 75.0f;
					}
					break;
				case GraphicsUnit.Inch :
					scale = g.PageScale * 1440.0f;
					break;
				case GraphicsUnit.Millimeter :
					scale = g.PageScale * 1440.0f / 25.40f;
					break;
				case GraphicsUnit.Point :
					scale = g.PageScale * 1440.0f / 72.0f;
					break;
				}

				float twips = y * scale;

				return (int) twips;

			}

		#endregion
		#region CURSORS
		///<summary>
		///To set a cursor associated with a tool.
		///</summary>
		public void SetToolCursor(DorreVik.WinForms.ImagXpress9.ToolCursor cursorType, System.Windows.Forms.Cursor cursor)
		{
			// Only ToolZoomIn through ToolPanDefault can be customised. This relies on the
			// ToolCursor enum being contiguous over that range.
			if (cursorType >= ToolCursor.ToolZoomIn && cursorType <= ToolCursor.ToolPanDefault)
			{
				if (IsAttached)
				{
					MousePointer pegasusCursorType = MapToolCursorToMousePointer(cursorType);
					IntPtr h = IntPtr.Zero;

					if(cursor != null)
					{
						// CopyHandle hands the worker its own copy of the cursor, so disposing the
						// Cursor afterwards does not affect the view. A null cursor passes a zero
						// handle, which ResetToolCursor uses to restore the default.
						h = cursor.CopyHandle();
					}

					WorkerImports.PS_SetCustomMousePointer(ViewPointer, pegasusCursorType, h);
				}
			}
			else
			{
				ErrorHandler.HandleError (this, DorreVik.WinForms.ImagXpress9.Result.ErrorInvalidOption, "ToolCursor out of bounds");
			}
			
		}

		///<summary>
		/// Used to reset a previously set tool cursor back to the default
		///</summary>
		public void ResetToolCursor(DorreVik.WinForms.ImagXpress9.ToolCursor cursorType)
		{
			// A null cursor passes a zero handle, which restores the built-in cursor.
			SetToolCursor(cursorType, null);
		}

		/// <summary>
		/// Determines if a given tool cursor is a built-in cursor or has been customized
		/// </summary>
		/// <param name="cursorType">Tool cursor built-in status of which is to be queried</param>
		/// <returns></returns>
		public bool IsToolCursorBuiltin(ToolCursor cursorType)
		{
			bool builtIn = true;

			// The same range as SetToolCursor accepts, ToolZoomIn through ToolPanDefault.
			if (cursorType >= ToolCursor.ToolZoomIn && cursorType <= ToolCursor.ToolPanDefault)
			{
				if (IsAttached)
				{
					MousePointer pegasusCursorType = MapToolCursorToMousePointer(cursorType);
					builtIn = WorkerImports.PS_IsMousePointerBuiltin(ViewPointer, pegasusCursorType);
				}
			}
			else
			{
				ErrorHandler.HandleError (this, DorreVik.WinForms.ImagXpress9.Result.ErrorInvalidOption, "ToolCursor out of bounds");
			}
			// True is returned on a detached view, and also after a reported range error.
			return builtIn;
		}

		internal MousePointer MapToolCursorToMousePointer(ToolCursor cursorType)
		{
			// An unlisted cursor type maps to MousePointer 0.
			MousePointer pegasusCursorType = (MousePointer)0;
			switch(cursorType)
			{
				case ToolCursor.ToolZoomIn:
					pegasusCursorType = MousePointer.MP_ToolZoomIn;
					break;
				case ToolCursor.ToolZoomOut:
					pegasusCursorType = MousePointer.MP_ToolZoomOut;
					break;
				case ToolCursor.ToolZoomRect:
					pegasusCursorType = MousePointer.MP_ToolZoomRect;
					break;
				case ToolCursor.ToolHandOpen:
					pegasusCursorType = MousePointer.MP_ToolHandOpen;
					break;
				case ToolCursor.ToolHandClose:
					pegasusCursorType = MousePointer.MP_ToolHandClose;
					break;
				case ToolCursor.ToolMagnifier:
					pegasusCursorType = MousePointer.MP_ToolMagnifier;
					break;
				case ToolCursor.ToolSelect:
					pegasusCursorType = MousePointer.MP_ToolSelect;
					break;
				case ToolCursor.ToolPanNorth:
					pegasusCursorType = MousePointer.MP_ToolPanN;
					break;
				case ToolCursor.ToolPanNorthwest:
					pegasusCursorType = MousePointer.MP_ToolPanNW;
					break;
				case ToolCursor.ToolPanNortheast:
					pegasusCursorType = MousePointer.MP_ToolPanNE;
					break;
				case ToolCursor.ToolPanSouth:
					pegasusCursorType = MousePointer.MP_ToolPanS;
					break;
				case ToolCursor.ToolPanSoutheast:
					pegasusCursorType = MousePointer.MP_ToolPanSE;
					break;
				case ToolCursor.ToolPanSouthwest:
					pegasusCursorType = MousePointer.MP_ToolPanSW;
					break;
				case ToolCursor.ToolPanEast:
					pegasusCursorType = MousePointer.MP_ToolPanE;
					break;
				case ToolCursor.ToolPanWest:
					pegasusCursorType = MousePointer.MP_ToolPanW;
					break;
				case ToolCursor.ToolPanDefault:
					pegasusCursorType = MousePointer.MP_ToolPanX;
					break;
			}

			return pegasusCursorType;	
		}
		#endregion

		public delegate void AutoResizeChangedEventHandler(object sender, AutoResizeChangedEventArgs e);
		/// <summary>
		/// The native callback signature takes the event record by ref. It matches the dispatcher
		/// OnImageXViewWorkerEvent.
		/// </summary>
		internal delegate void ImageXViewEventsDelegate(ref EventData eventData);
		public delegate void PaintImageEventHandler(object sender, PaintImageEventArgs e);
		public delegate void PrintImageEventHandler(object sender, PrintImageEventArgs e);
		public delegate void ResizedEventHandler(object sender, ResizedEventArgs e);
		public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);
		public delegate void ScrollbarVisibleChangedEventHandler(object sender, ScrollbarVisibleChangedEventArgs e);
		public delegate void ToolEventHandler(object sender, ToolEventArgs e);
		public delegate void ToolbarCloseEventHandler(object sender, ToolbarCloseEventArgs e);
		public delegate void ToolbarContextMenuSelectEventHandler(object sender, ToolbarContextMenuEventArgs e);
		public delegate void ToolbarEventHandler(object sender, ToolbarEventArgs e);
		public delegate void ToolbarOpenEventHandler(object sender, ToolbarOpenEventArgs e);
		public delegate void ZoomFactorChangedEventHandler(object sender, ZoomFactorChangedEventArgs e);
	}
}
