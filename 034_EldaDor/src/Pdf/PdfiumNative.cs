/*
 * Declares the pdfium.dll entry points and constants used for several jobs: opening documents,
 * reading pages and their vector paths, rendering to bitmaps, importing pages into new documents,
 * drawing paths and text, and saving through a write callback. All imports bind by name to the
 * module PdfiumLibrary loads. They are called only under PdfiumLibrary.SyncRoot after
 * EnsureInitialized. Functions that return int for success treat nonzero as success.
 */
using System;
using System.Runtime.InteropServices;

namespace EldaDor.Pdf;

/// <summary>Извиквания към родната библиотека pdfium.dll.</summary>
internal static class PdfiumNative
{
	private const string Library = "pdfium.dll";
	/// <summary>
	/// Applies to the imported exports only; the write callback declares its own calling
	/// convention.
	/// </summary>
	private const CallingConvention Convention = CallingConvention.StdCall;

	/// <summary>
	/// Codes returned by FPDF_GetLastError; DescribeLastError compares its uint result against
	/// these.
	/// </summary>
	public const int FPDF_ERR_SUCCESS = 0;
	public const int FPDF_ERR_UNKNOWN = 1;
	public const int FPDF_ERR_FILE = 2;
	public const int FPDF_ERR_FORMAT = 3;
	public const int FPDF_ERR_PASSWORD = 4;
	public const int FPDF_ERR_SECURITY = 5;
	public const int FPDF_ERR_PAGE = 6;

	/// <summary>
	/// Render flags are bits that can be combined with bitwise OR, so FPDF_ANNOT with FPDF_PRINTING
	/// gives 2049.
	/// </summary>
	public const int FPDF_ANNOT = 1;
	public const int FPDF_LCD_TEXT = 2;
	public const int FPDF_PRINTING = 2048;
	public const int FPDFBitmap_BGRA = 4;
	/// <summary>
	/// Type codes compared with FPDFPageObj_GetType. A form object holds nested objects, which are
	/// read through the FPDFFormObj functions.
	/// </summary>
	public const int FPDF_PAGEOBJ_PATH = 2;
	public const int FPDF_PAGEOBJ_FORM = 5;
	/// <summary>
	/// Segment kinds returned by FPDFPathSegment_GetType.
	/// </summary>
	public const int FPDF_SEGMENT_LINETO = 0;
	public const int FPDF_SEGMENT_BEZIERTO = 1;
	public const int FPDF_SEGMENT_MOVETO = 2;
	/// <summary>
	/// Fill modes for FPDFPath_SetDrawMode; NONE leaves the path unfilled.
	/// </summary>
	public const int FPDF_FILLMODE_NONE = 0;
	public const int FPDF_FILLMODE_ALTERNATE = 1;
	public const int FPDF_FONT_TRUETYPE = 2;
	/// <summary>
	/// Save flag for FPDF_SaveAsCopy that writes the whole file instead of appending changes.
	/// </summary>
	public const int FPDF_NO_INCREMENTAL = 2;
	/// <summary>
	/// Round cap and join for FPDFPageObj_SetLineCap and FPDFPageObj_SetLineJoin.
	/// </summary>
	public const int FPDF_LINECAP_ROUND = 1;
	public const int FPDF_LINEJOIN_ROUND = 1;

	[DllImport(Library, EntryPoint = "FPDF_InitLibrary", CallingConvention = Convention)]
	public static extern void FPDF_InitLibrary();

	[DllImport(Library, EntryPoint = "FPDF_GetLastError", CallingConvention = Convention)]
	public static extern uint FPDF_GetLastError();

	[DllImport(Library, EntryPoint = "FPDF_LoadMemDocument", CallingConvention = Convention)]
	public static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, [MarshalAs(UnmanagedType.LPStr)] string password);

	[DllImport(Library, EntryPoint = "FPDF_CreateNewDocument", CallingConvention = Convention)]
	public static extern IntPtr FPDF_CreateNewDocument();

	[DllImport(Library, EntryPoint = "FPDF_CloseDocument", CallingConvention = Convention)]
	public static extern void FPDF_CloseDocument(IntPtr document);

	[DllImport(Library, EntryPoint = "FPDF_GetPageCount", CallingConvention = Convention)]
	public static extern int FPDF_GetPageCount(IntPtr document);

	[DllImport(Library, EntryPoint = "FPDF_ImportPagesByIndex", CallingConvention = Convention)]
	public static extern int FPDF_ImportPagesByIndex(IntPtr destination, IntPtr source, int[] pageIndices, uint length, int index);

	[DllImport(Library, EntryPoint = "FPDF_SaveAsCopy", CallingConvention = Convention)]
	public static extern int FPDF_SaveAsCopy(IntPtr document, ref FPDF_FILEWRITE fileWrite, uint flags);

	[DllImport(Library, EntryPoint = "FPDF_LoadPage", CallingConvention = Convention)]
	public static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);

	[DllImport(Library, EntryPoint = "FPDF_ClosePage", CallingConvention = Convention)]
	public static extern void FPDF_ClosePage(IntPtr page);

	[DllImport(Library, EntryPoint = "FPDF_GetPageWidthF", CallingConvention = Convention)]
	public static extern float FPDF_GetPageWidthF(IntPtr page);

	[DllImport(Library, EntryPoint = "FPDF_GetPageHeightF", CallingConvention = Convention)]
	public static extern float FPDF_GetPageHeightF(IntPtr page);

	[DllImport(Library, EntryPoint = "FPDF_GetPageBoundingBox", CallingConvention = Convention)]
	public static extern int FPDF_GetPageBoundingBox(IntPtr page, ref FS_RECTF rect);

	[DllImport(Library, EntryPoint = "FPDFPage_GetMediaBox", CallingConvention = Convention)]
	public static extern int FPDFPage_GetMediaBox(IntPtr page, out float left, out float bottom, out float right, out float top);

	[DllImport(Library, EntryPoint = "FPDFPage_GetRotation", CallingConvention = Convention)]
	public static extern int FPDFPage_GetRotation(IntPtr page);

	[DllImport(Library, EntryPoint = "FPDFPage_SetCropBox", CallingConvention = Convention)]
	public static extern void FPDFPage_SetCropBox(IntPtr page, float left, float bottom, float right, float top);

	[DllImport(Library, EntryPoint = "FPDFPage_GenerateContent", CallingConvention = Convention)]
	public static extern int FPDFPage_GenerateContent(IntPtr page);

	[DllImport(Library, EntryPoint = "FPDFBitmap_CreateEx", CallingConvention = Convention)]
	public static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);

	[DllImport(Library, EntryPoint = "FPDFBitmap_FillRect", CallingConvention = Convention)]
	public static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

	[DllImport(Library, EntryPoint = "FPDFBitmap_Destroy", CallingConvention = Convention)]
	public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

	[DllImport(Library, EntryPoint = "FPDF_RenderPageBitmap", CallingConvention = Convention)]
	public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

	[DllImport(Library, EntryPoint = "FPDFPage_CountObjects", CallingConvention = Convention)]
	public static extern int FPDFPage_CountObjects(IntPtr page);

	[DllImport(Library, EntryPoint = "FPDFPage_GetObject", CallingConvention = Convention)]
	public static extern IntPtr FPDFPage_GetObject(IntPtr page, int index);

	[DllImport(Library, EntryPoint = "FPDFPageObj_GetType", CallingConvention = Convention)]
	public static extern int FPDFPageObj_GetType(IntPtr pageObject);

	[DllImport(Library, EntryPoint = "FPDFPageObj_GetMatrix", CallingConvention = Convention)]
	public static extern int FPDFPageObj_GetMatrix(IntPtr pageObject, ref FS_MATRIX matrix);

	[DllImport(Library, EntryPoint = "FPDFPageObj_GetBounds", CallingConvention = Convention)]
	public static extern int FPDFPageObj_GetBounds(IntPtr pageObject, out float left, out float bottom, out float right, out float top);

	[DllImport(Library, EntryPoint = "FPDFFormObj_CountObjects", CallingConvention = Convention)]
	public static extern int FPDFFormObj_CountObjects(IntPtr formObject);

	/// <summary>
	/// The index is unsigned here, unlike in FPDFPage_GetObject.
	/// </summary>
	[DllImport(Library, EntryPoint = "FPDFFormObj_GetObject", CallingConvention = Convention)]
	public static extern IntPtr FPDFFormObj_GetObject(IntPtr formObject, uint index);

	[DllImport(Library, EntryPoint = "FPDFPath_CountSegments", CallingConvention = Convention)]
	public static extern int FPDFPath_CountSegments(IntPtr path);

	[DllImport(Library, EntryPoint = "FPDFPath_GetPathSegment", CallingConvention = Convention)]
	public static extern IntPtr FPDFPath_GetPathSegment(IntPtr path, int index);

	[DllImport(Library, EntryPoint = "FPDFPathSegment_GetPoint", CallingConvention = Convention)]
	public static extern int FPDFPathSegment_GetPoint(IntPtr segment, out float x, out float y);

	[DllImport(Library, EntryPoint = "FPDFPathSegment_GetType", CallingConvention = Convention)]
	public static extern int FPDFPathSegment_GetType(IntPtr segment);

	[DllImport(Library, EntryPoint = "FPDFPageObj_CreateNewPath", CallingConvention = Convention)]
	public static extern IntPtr FPDFPageObj_CreateNewPath(float x, float y);

	[DllImport(Library, EntryPoint = "FPDFPath_MoveTo", CallingConvention = Convention)]
	public static extern int FPDFPath_MoveTo(IntPtr path, float x, float y);

	[DllImport(Library, EntryPoint = "FPDFPath_LineTo", CallingConvention = Convention)]
	public static extern int FPDFPath_LineTo(IntPtr path, float x, float y);

	[DllImport(Library, EntryPoint = "FPDFPath_Close", CallingConvention = Convention)]
	public static extern int FPDFPath_Close(IntPtr path);

	[DllImport(Library, EntryPoint = "FPDFPath_SetDrawMode", CallingConvention = Convention)]
	public static extern int FPDFPath_SetDrawMode(IntPtr path, int fillMode, int stroke);

	[DllImport(Library, EntryPoint = "FPDFPageObj_SetStrokeColor", CallingConvention = Convention)]
	public static extern int FPDFPageObj_SetStrokeColor(IntPtr pageObject, uint r, uint g, uint b, uint a);

	[DllImport(Library, EntryPoint = "FPDFPageObj_SetFillColor", CallingConvention = Convention)]
	public static extern int FPDFPageObj_SetFillColor(IntPtr pageObject, uint r, uint g, uint b, uint a);

	[DllImport(Library, EntryPoint = "FPDFPageObj_SetStrokeWidth", CallingConvention = Convention)]
	public static extern int FPDFPageObj_SetStrokeWidth(IntPtr pageObject, float width);

	[DllImport(Library, EntryPoint = "FPDFPageObj_SetLineJoin", CallingConvention = Convention)]
	public static extern int FPDFPageObj_SetLineJoin(IntPtr pageObject, int lineJoin);

	[DllImport(Library, EntryPoint = "FPDFPageObj_SetLineCap", CallingConvention = Convention)]
	public static extern int FPDFPageObj_SetLineCap(IntPtr pageObject, int lineCap);

	[DllImport(Library, EntryPoint = "FPDFPageObj_SetDashArray", CallingConvention = Convention)]
	public static extern int FPDFPageObj_SetDashArray(IntPtr pageObject, float[] dashArray, UIntPtr dashCount, float phase);

	[DllImport(Library, EntryPoint = "FPDFPageObj_Transform", CallingConvention = Convention)]
	public static extern void FPDFPageObj_Transform(IntPtr pageObject, double a, double b, double c, double d, double e, double f);

	[DllImport(Library, EntryPoint = "FPDFPage_InsertObject", CallingConvention = Convention)]
	public static extern void FPDFPage_InsertObject(IntPtr page, IntPtr pageObject);

	[DllImport(Library, EntryPoint = "FPDFText_LoadFont", CallingConvention = Convention)]
	public static extern IntPtr FPDFText_LoadFont(IntPtr document, byte[] data, uint size, int fontType, int cid);

	[DllImport(Library, EntryPoint = "FPDFFont_Close", CallingConvention = Convention)]
	public static extern void FPDFFont_Close(IntPtr font);

	[DllImport(Library, EntryPoint = "FPDFPageObj_CreateTextObj", CallingConvention = Convention)]
	public static extern IntPtr FPDFPageObj_CreateTextObj(IntPtr document, IntPtr font, float fontSize);

	[DllImport(Library, EntryPoint = "FPDFText_SetText", CharSet = CharSet.Unicode, CallingConvention = Convention)]
	public static extern int FPDFText_SetText(IntPtr textObject, string text);

	/// <summary>
	/// Laid out sequentially as version then the callback pointer, so field order and types must
	/// not change.
	/// </summary>
	public struct FPDF_FILEWRITE
	{
		public int version;
		/// <summary>
		/// Must hold a pointer made from a WriteBlockCallback delegate. That delegate must stay
		/// referenced until the save returns, or the pointer can be left dangling.
		/// </summary>
		public IntPtr WriteBlock;
	}

	/// <summary>
	/// Affine matrix in which a, b, c and d scale and rotate while e and f translate.
	/// </summary>
	public struct FS_MATRIX
	{
		public float a;
		public float b;
		public float c;
		public float d;
		public float e;
		public float f;
	}

	/// <summary>
	/// Declared in left, top, right, bottom order to match the native struct, not the left, bottom,
	/// right, top order of the MediaBox getter.
	/// </summary>
	public struct FS_RECTF
	{
		public float left;
		public float top;
		public float right;
		public float bottom;
	}

	/// <summary>
	/// Receives a pointer to the data and its byte count for each block written; a nonzero return
	/// reports success.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int WriteBlockCallback(IntPtr self, IntPtr data, uint size);
}
