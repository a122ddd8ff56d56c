using System;

namespace dalbeVia.Graphics.Platform.X11
{
	/// <summary>
	/// Event selection bits for SelectInput (X.h).
	/// </summary>
	[Flags]
	public enum EXEventMask
	{
		KeyPress = 1 << 0,
		KeyRelease = 1 << 1,
		ButtonPress = 1 << 2,
		ButtonRelease = 1 << 3,
		PointerMotion = 1 << 6,
		Exposure = 1 << 15,
		StructureNotify = 1 << 17,
		FocusChange = 1 << 21,
	}

	/// <summary>
	/// Event type codes, the first int of every XEvent (X.h).
	/// </summary>
	public enum EXEventType
	{
		KeyPress = 2,
		KeyRelease = 3,
		ButtonPress = 4,
		ButtonRelease = 5,
		EnterNotify = 7,
		LeaveNotify = 8,
		FocusIn = 9,
		FocusOut = 10,
		Expose = 12,
		DestroyNotify = 17,
		ConfigureNotify = 22,
		SelectionRequest = 30,
		SelectionNotify = 31,
		ClientMessage = 33,
		MappingNotify = 34,
		GenericEvent = 35,
	}

	/// <summary>
	/// Glyph indices of the standard cursor font (cursorfont.h).
	/// </summary>
	public enum EXFontCursor : uint
	{
		CenterPtr = 22,
		Circle = 24,
		Crosshair = 34,
		Fleur = 52,
		Hand1 = 58,
		QuestionArrow = 92,
		SBHDoubleArrow = 108,
		SBVDoubleArrow = 116,
		TopLeftArrow = 132,
		TopLeftCorner = 134,
		TopRightCorner = 136,
		Watch = 150,
		XTerm = 152,
	}

	/// <summary>
	/// Passed to GrabPointer as a C int.
	/// </summary>
	public enum EXGrabMode
	{
		Sync = 0,
		Async = 1,
	}

	public enum EXWindowClass
	{
		InputOutput = 1,
		InputOnly = 2,
	}

	/// <summary>
	/// Atoms predefined by the server (Xatom.h), usable without InternAtom.
	/// </summary>
	public enum EXInternedAtoms
	{
		String = 31,
	}

	/// <summary>
	/// Plain Xlib constants.
	/// </summary>
	public static class LibDecl
	{
		/// <summary>
		/// ChangeProperty mode that replaces the old property data.
		/// </summary>
		public const int PropModeReplace = 0;
	}
}
