/*
 * Opens a PDF from an in-memory byte array through the native engine and reads per-page geometry
 * from it. Open pins the array, loads it, and keeps both the pin and the native handle until
 * Dispose, which closes the document first and unpins second. Every native call takes the shared
 * PdfiumLibrary.SyncRoot lock. The geometry that ReadPageInfo extracts is cached per page index
 * inside that same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace EldaDor.Pdf;

/// <summary>
/// PDF документ, отворен с pdfium.
/// </summary>
public sealed class PdfiumDocument : IDisposable
{
	/// <summary>
	/// Holds the caller's array itself rather than a copy, and Content returns it unchanged.
	/// </summary>
	private readonly byte[] _content;
	/// <summary>
	/// Stays pinned for the whole life of the document because the engine reads this buffer by
	/// address after loading.
	/// </summary>
	private GCHandle _pin;
	private IntPtr _handle;
	/// <summary>
	/// Keyed by zero-based page index and touched only while SyncRoot is held.
	/// </summary>
	private readonly Dictionary<int, PdfPageInfo> _pageInfos = new Dictionary<int, PdfPageInfo>();

	private PdfiumDocument(byte[] content)
	{
		_content = content;
	}

	/// <summary>Отваря PDF документа от байтово съдържание.</summary>
	public static PdfiumDocument Open(byte[] content)
	{
		if (content == null || content.Length == 0)
			throw new InvalidDataException("PDF файлът е празен.");

		var document = new PdfiumDocument(content);
		// Initialization, loading and the error lookup share one lock, so no other call can
		// overwrite the engine's last error in between.
		lock (PdfiumLibrary.SyncRoot)
		{
			PdfiumLibrary.EnsureInitialized();
			document._pin = GCHandle.Alloc(content, GCHandleType.Pinned);
			// A null password is passed, so a protected file fails here and is reported with the
			// password error text.
			document._handle = PdfiumNative.FPDF_LoadMemDocument(document._pin.AddrOfPinnedObject(), content.Length, null);
			if (document._handle == IntPtr.Zero)
			{
				string error = PdfiumLibrary.DescribeLastError();
				// The pin is released on failure because no document will ever own it.
				document._pin.Free();
				throw new InvalidDataException("PDF файлът не може да бъде отворен - " + error + ".");
			}
		}

		return document;
	}

	/// <summary>Байтовото съдържание на PDF файла.</summary>
	public byte[] Content => _content;

	internal IntPtr Handle
	{
		get
		{
			// Dispose zeroes the handle, so any later use throws here instead of passing a closed
			// handle to the engine.
			if (_handle == IntPtr.Zero)
				throw new ObjectDisposedException(nameof(PdfiumDocument));
			return _handle;
		}
	}

	/// <summary>Броят страници.</summary>
	public int PageCount
	{
		get
		{
			lock (PdfiumLibrary.SyncRoot)
				return PdfiumNative.FPDF_GetPageCount(Handle);
		}
	}

	/// <summary>Геометрията и ротацията на страница.</summary>
	public PdfPageInfo GetPageInfo(int pageIndex)
	{
		lock (PdfiumLibrary.SyncRoot)
		{
			// A failed read throws before reaching the cache, so only successful pages are stored
			// and a later call tries again.
			if (_pageInfos.TryGetValue(pageIndex, out var cached))
				return cached;

			IntPtr page = LoadPage(pageIndex);
			try
			{
				cached = ReadPageInfo(page, pageIndex);
			}
			finally
			{
				// The page is closed even if reading throws; only the copied values outlive it.
				PdfiumNative.FPDF_ClosePage(page);
			}
			_pageInfos[pageIndex] = cached;
			return cached;
		}
	}

	/// <summary>
	/// The caller must hold SyncRoot and close the returned page. The message counts pages from
	/// one, so index 0 is reported as page 1.
	/// </summary>
	internal IntPtr LoadPage(int pageIndex)
	{
		IntPtr page = PdfiumNative.FPDF_LoadPage(Handle, pageIndex);
		if (page == IntPtr.Zero)
			throw new InvalidDataException($"Страница {pageIndex + 1} от PDF файла не може да бъде прочетена - {PdfiumLibrary.DescribeLastError()}.");
		return page;
	}

	internal static PdfPageInfo ReadPageInfo(IntPtr page, int pageIndex)
	{
		float width = PdfiumNative.FPDF_GetPageWidthF(page);
		float height = PdfiumNative.FPDF_GetPageHeightF(page);
		// The engine reports quarter turns, so 1 becomes 90 degrees and 3 becomes 270.
		int rotation = PdfiumNative.FPDFPage_GetRotation(page) * 90;

		// Рамката на данните е BBox-ът на страницата; без него се ползват размерите ѝ.
		PdfiumNative.FS_RECTF bbox = default;
		PageBoxMapper dataMapper;
		// The bounding box is used only when the call succeeds and the box has positive width and
		// height.
		if (PdfiumNative.FPDF_GetPageBoundingBox(page, ref bbox) != 0 && bbox.right > bbox.left && bbox.top > bbox.bottom)
			dataMapper = new PageBoxMapper(bbox.left, bbox.bottom, bbox.right, bbox.top, rotation);
		else
			dataMapper = rotation is 90 or 270
				? new PageBoxMapper(0, 0, height, width, rotation)
				: new PageBoxMapper(0, 0, width, height, rotation);

		// MediaBox-ът може да е по-широк от BBox-а.
		PageBoxMapper mediaMapper = dataMapper;
		// Spans of 0.01 or less are ignored, and Min/Max put inverted corners in order, so left
		// 600 and right 0 become 0 to 600.
		if (PdfiumNative.FPDFPage_GetMediaBox(page, out float mLeft, out float mBottom, out float mRight, out float mTop) != 0 &&
			Math.Abs(mRight - mLeft) > .01 && Math.Abs(mTop - mBottom) > .01)
			mediaMapper = new PageBoxMapper(Math.Min(mLeft, mRight), Math.Min(mBottom, mTop), Math.Max(mLeft, mRight), Math.Max(mTop, mBottom), rotation);

		return new PdfPageInfo
		{
			Index = pageIndex,
			Width = width,
			Height = height,
			Rotation = rotation,
			Mapper = dataMapper,
			MediaMapper = mediaMapper,
		};
	}

	public void Dispose()
	{
		lock (PdfiumLibrary.SyncRoot)
		{
			// The document is closed before the pin is freed, so the buffer stays fixed while the
			// engine may still read it. Both checks make repeated Dispose calls harmless.
			if (_handle != IntPtr.Zero)
			{
				PdfiumNative.FPDF_CloseDocument(_handle);
				_handle = IntPtr.Zero;
			}
			if (_pin.IsAllocated)
				_pin.Free();
		}
	}
}
