// Stand-in for OpenCV for Unity's native bindings: the calls into native/opencvstub.cpp, which hands
// on to the system's OpenCV 4.6. Buffers stay pinned from h() until ok().
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OpenCVForUnity
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct H { public IntPtr data; public int rows, cols, type, step; }

	internal delegate void AddContour(int n, IntPtr xy);

	internal static class Native
	{
		const string L = "opencvstub";

		[ThreadStatic] static List<GCHandle> pins;

		// The header of m's current buffer, pinned until ok(); taken before an output is recreated,
		// it keeps an in-place call's input.
		internal static H h(Mat m)
		{
			if (pins == null) pins = new List<GCHandle>();
			GCHandle g = GCHandle.Alloc(m.buf, GCHandleType.Pinned);
			pins.Add(g);
			return new H { data = g.AddrOfPinnedObject() + m.offset, rows = m._rows, cols = m._cols, type = m._type, step = m.step };
		}

		// An output: created with the size and type OpenCV will give it.
		internal static H o(Mat m, int rows, int cols, int type)
		{
			m.create(rows, cols, type);
			return h(m);
		}

		internal static void ok(int r)
		{
			foreach (GCHandle g in pins) g.Free();
			pins.Clear();
			if (r != 0) throw new Exception(Marshal.PtrToStringUTF8(cvs_error()));
		}

		[DllImport(L)] static extern IntPtr cvs_error();
		[DllImport(L)] internal static extern int cvs_setTo(H m, double[] s);
		[DllImport(L)] internal static extern int cvs_convertTo(H s, H d, int rtype);
		[DllImport(L)] internal static extern int cvs_addWeighted(H a, double alpha, H b, double beta, double gamma, H d);
		[DllImport(L)] internal static extern int cvs_convertScaleAbs(H s, H d);
		[DllImport(L)] internal static extern int cvs_divide(H s, double[] v, H d);
		[DllImport(L)] internal static extern int cvs_perspectiveTransform(H s, H d, H m);
		[DllImport(L)] internal static extern int cvs_mean(H s, H mask, double[] r);
		[DllImport(L)] internal static extern int cvs_merge(H[] mv, int n, H d);
		[DllImport(L)] internal static extern int cvs_split(H s, H[] mv, int n);
		[DllImport(L)] internal static extern int cvs_cvtColor(H s, H d, int code);
		[DllImport(L)] internal static extern int cvs_GaussianBlur(H s, H d, int kw, int kh, double sx, double sy, int border);
		[DllImport(L)] internal static extern int cvs_Sobel(H s, H d, int ddepth, int dx, int dy, int k, double scale, double delta, int border);
		[DllImport(L)] internal static extern int cvs_threshold(H s, H d, double t, double maxval, int type, out double r);
		[DllImport(L)] internal static extern int cvs_adaptiveThreshold(H s, H d, double maxval, int method, int type, int block, double c);
		[DllImport(L)] internal static extern int cvs_medianBlur(H s, H d, int k);
		[DllImport(L)] internal static extern int cvs_morphologyEx(H s, H d, int op, H k);
		[DllImport(L)] internal static extern int cvs_getStructuringElement(int shape, int w, int h, int ax, int ay, H d);
		[DllImport(L)] internal static extern int cvs_getPerspectiveTransform(H s, H t, H d);
		[DllImport(L)] internal static extern int cvs_warpPerspective(H s, H d, H m);
		[DllImport(L)] internal static extern int cvs_resize(H s, H d);
		[DllImport(L)] internal static extern int cvs_findContours(H img, int mode, int method, AddContour add);
		[DllImport(L)] internal static extern int cvs_contourArea(H c, out double r);
		[DllImport(L)] internal static extern int cvs_convexHull(H pts, int[] idx, out int n);
		[DllImport(L)] internal static extern int cvs_approxPolyDP(H c, float[] xy, out int n, double eps, int closed);
		[DllImport(L)] internal static extern int cvs_circle(H img, int x, int y, int r, double[] color, int thickness);
		[DllImport(L)] internal static extern int cvs_floodFill(H img, H mask, int x, int y, double[] nv, int[] rect, double[] lo, double[] up, int flags, out int count);
		[DllImport(L)] internal static extern int cvs_clahe(H s, H d, double clip, int tw, int th);
	}
}
