using System;

namespace DorreVik.WinForms.ImagXpress9
{
	/// <summary>
	/// How the view sizes the image to its client area.
	/// </summary>
	public enum AutoResizeType
	{
		/// <summary>
		/// The image is drawn at the zoom factor and cropped to the view.
		/// </summary>
		CropImage = 0,
		/// <summary>
		/// The whole image fits the view, keeping its aspect ratio.
		/// </summary>
		BestFit,
		/// <summary>
		/// The image width fits the view.
		/// </summary>
		FitWidth,
		/// <summary>
		/// The image height fits the view.
		/// </summary>
		FitHeight,
		/// <summary>
		/// The image is stretched to the view.
		/// </summary>
		ResizeImage,
	}

	/// <summary>
	/// The horizontal alignment of an image smaller than the view.
	/// </summary>
	public enum AlignHorizontal
	{
		/// <summary>
		/// Against the left edge.
		/// </summary>
		Left = 0,
		/// <summary>
		/// In the middle.
		/// </summary>
		Center,
		/// <summary>
		/// Against the right edge.
		/// </summary>
		Right,
	}

	/// <summary>
	/// The vertical alignment of an image smaller than the view.
	/// </summary>
	public enum AlignVertical
	{
		/// <summary>
		/// Against the top edge.
		/// </summary>
		Top = 0,
		/// <summary>
		/// In the middle.
		/// </summary>
		Center,
		/// <summary>
		/// Against the bottom edge.
		/// </summary>
		Bottom,
	}

	/// <summary>
	/// The border of the view, as the engine names it.
	/// </summary>
	public enum BorderType
	{
		/// <summary>
		/// No border.
		/// </summary>
		None = 0,
		/// <summary>
		/// A flat line.
		/// </summary>
		Flat,
		/// <summary>
		/// A sunken border.
		/// </summary>
		Inset,
		/// <summary>
		/// A raised border.
		/// </summary>
		Raised,
		/// <summary>
		/// A sunken border that resizes.
		/// </summary>
		InsetResizer,
		/// <summary>
		/// A raised border that resizes.
		/// </summary>
		RaisedResizer,
		/// <summary>
		/// A thick sunken border that resizes.
		/// </summary>
		InsetThickResizer,
	}

	/// <summary>
	/// The border style of the view.
	/// </summary>
	public enum ImageXViewBorderStyle
	{
		/// <summary>
		/// No border.
		/// </summary>
		None = 0,
		/// <summary>
		/// A single line.
		/// </summary>
		FixedSingle,
		/// <summary>
		/// A sunken border.
		/// </summary>
		Fixed3D,
		/// <summary>
		/// A raised border.
		/// </summary>
		Fixed3DRaised,
		/// <summary>
		/// A sunken border that resizes.
		/// </summary>
		Size3D,
		/// <summary>
		/// A raised border that resizes.
		/// </summary>
		Size3DRaised,
		/// <summary>
		/// A thick sunken border that resizes.
		/// </summary>
		Size3DThick,
	}

	/// <summary>
	/// The format the view copies its image to the clipboard in.
	/// </summary>
	public enum ClipboardFormat
	{
		/// <summary>
		/// A device independent bitmap.
		/// </summary>
		Dib = 0,
	}

	/// <summary>
	/// The color depth the view renders with.
	/// </summary>
	public enum DisplayMode
	{
		/// <summary>
		/// Full color.
		/// </summary>
		TrueColor = 0,
	}

	/// <summary>
	/// How the view turns a high grayscale image into eight bits.
	/// </summary>
	public enum GrayMode
	{
		/// <summary>
		/// The standard transformation.
		/// </summary>
		Standard = 0,
	}

	/// <summary>
	/// How color profiles are applied.
	/// </summary>
	public enum RenderIntent
	{
		/// <summary>
		/// For images.
		/// </summary>
		Images = 0,
	}

	/// <summary>
	/// The palette used to show an image in 8-bit display modes.
	/// </summary>
	public enum PaletteType
	{
		/// <summary>
		/// The standard palette.
		/// </summary>
		Standard = 0,
		/// <summary>
		/// The palette of the view's palette file.
		/// </summary>
		UseFilePalette,
	}

	/// <summary>
	/// How an image is printed.
	/// </summary>
	public enum PrintType
	{
		/// <summary>
		/// Scaled into the print rectangle.
		/// </summary>
		Normal = 0,
	}

	/// <summary>
	/// The direction of a point translation.
	/// </summary>
	public enum TranslateType
	{
		/// <summary>
		/// From a point on the control to a point on the image.
		/// </summary>
		ControlToImage = 0,
		/// <summary>
		/// From a point on the image to a point on the control.
		/// </summary>
		ImageToControl,
	}

	/// <summary>
	/// How <see cref="ImageXView.ZoomToFit"/> fits the image.
	/// </summary>
	public enum ZoomToFitType
	{
		/// <summary>
		/// The whole image fits the view.
		/// </summary>
		BestFit = 0,
		/// <summary>
		/// The image width fits the view.
		/// </summary>
		FitWidth,
		/// <summary>
		/// The image height fits the view.
		/// </summary>
		FitHeight,
	}

	/// <summary>
	/// The tools of the view. The engine also keeps the mouse wheel's tools, numbered 101 to 103.
	/// </summary>
	public enum Tool
	{
		/// <summary>
		/// No tool.
		/// </summary>
		None = 0,
		/// <summary>
		/// Zooms in.
		/// </summary>
		ZoomIn,
		/// <summary>
		/// Zooms out.
		/// </summary>
		ZoomOut,
		/// <summary>
		/// Zooms to a rectangle.
		/// </summary>
		ZoomRect,
		/// <summary>
		/// Moves the image.
		/// </summary>
		Hand,
		/// <summary>
		/// Magnifies part of the image.
		/// </summary>
		Magnifier,
		/// <summary>
		/// Selects part of the image.
		/// </summary>
		Select,
	}

	/// <summary>
	/// The attributes of tools. The engine also keeps the mouse wheel's attributes, numbered 101 to 103.
	/// </summary>
	public enum ToolAttribute
	{
		/// <summary>
		/// How far the zoom-in tool zooms.
		/// </summary>
		ZoomInFactor = 0,
	}

	/// <summary>
	/// What the mouse wheel does.
	/// </summary>
	public enum MouseWheelAction
	{
		/// <summary>
		/// Nothing.
		/// </summary>
		None = 0,
		/// <summary>
		/// Scrolls vertically.
		/// </summary>
		VerticalScroll,
		/// <summary>
		/// Scrolls horizontally.
		/// </summary>
		HorizontalScroll,
		/// <summary>
		/// Zooms.
		/// </summary>
		Zoom,
	}

	/// <summary>
	/// The attributes of the mouse wheel's actions.
	/// </summary>
	public enum MouseWheelAttribute
	{
		/// <summary>
		/// Pixels scrolled vertically per wheel notch.
		/// </summary>
		VerticalScroll = 0,
		/// <summary>
		/// Pixels scrolled horizontally per wheel notch.
		/// </summary>
		HorizontalScroll,
		/// <summary>
		/// Percent zoomed per wheel notch.
		/// </summary>
		ZoomPercent,
	}

	/// <summary>
	/// The cursors of the tools that can be replaced.
	/// </summary>
	public enum ToolCursor
	{
		/// <summary>
		/// Zoom in.
		/// </summary>
		ToolZoomIn = 0,
		/// <summary>
		/// Zoom out.
		/// </summary>
		ToolZoomOut,
		/// <summary>
		/// Zoom to a rectangle.
		/// </summary>
		ToolZoomRect,
		/// <summary>
		/// Open hand.
		/// </summary>
		ToolHandOpen,
		/// <summary>
		/// Closed hand.
		/// </summary>
		ToolHandClose,
		/// <summary>
		/// Magnifier.
		/// </summary>
		ToolMagnifier,
		/// <summary>
		/// Select.
		/// </summary>
		ToolSelect,
		/// <summary>
		/// Pan north.
		/// </summary>
		ToolPanNorth,
		/// <summary>
		/// Pan north-west.
		/// </summary>
		ToolPanNorthwest,
		/// <summary>
		/// Pan north-east.
		/// </summary>
		ToolPanNortheast,
		/// <summary>
		/// Pan south.
		/// </summary>
		ToolPanSouth,
		/// <summary>
		/// Pan south-east.
		/// </summary>
		ToolPanSoutheast,
		/// <summary>
		/// Pan south-west.
		/// </summary>
		ToolPanSouthwest,
		/// <summary>
		/// Pan east.
		/// </summary>
		ToolPanEast,
		/// <summary>
		/// Pan west.
		/// </summary>
		ToolPanWest,
		/// <summary>
		/// Pan in any direction.
		/// </summary>
		ToolPanDefault,
	}

	/// <summary>
	/// The engine's numbers of the tool cursors; 0 is none.
	/// </summary>
	internal enum MousePointer
	{
		MP_ToolZoomIn = 1,
		MP_ToolZoomOut,
		MP_ToolZoomRect,
		MP_ToolHandOpen,
		MP_ToolHandClose,
		MP_ToolMagnifier,
		MP_ToolSelect,
		MP_ToolPanN,
		MP_ToolPanNW,
		MP_ToolPanNE,
		MP_ToolPanS,
		MP_ToolPanSE,
		MP_ToolPanSW,
		MP_ToolPanE,
		MP_ToolPanW,
		MP_ToolPanX,
	}

	/// <summary>
	/// The engine's floating toolbar of a view. The engine stand-in has no toolbar.
	/// </summary>
	public class Toolbar
	{
		internal Toolbar(IntPtr viewPointer)
		{
		}
	}

	/// <summary>
	/// The graphical editor of a view. The engine stand-in has no rubberband editor.
	/// </summary>
	public class Rubberband
	{
		internal Rubberband(ImagXpress workspace, IntPtr viewPointer)
		{
		}
	}

	/// <summary>
	/// The medical display settings of a view. The engine stand-in has no medical display.
	/// </summary>
	public class Medical
	{
		internal Medical(IntPtr viewPointer)
		{
		}

		/// <summary>
		/// Applies the settings to the engine view <paramref name="viewPointer"/>; there are none to apply.
		/// </summary>
		internal void Flush(IntPtr viewPointer)
		{
		}
	}

	/// <summary>
	/// The sprites of a view. The engine stand-in has no sprites.
	/// </summary>
	public class Sprite
	{
		internal Sprite(IntPtr viewPointer)
		{
		}
	}
}
