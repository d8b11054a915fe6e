// Stand-in for OpenCV for Unity's Mat, handing on to the system's OpenCV 4.6: the pixels live in a
// managed buffer (rows, cols, type, step, offset); a submat is a view on the same buffer.
using System;
using System.Runtime.InteropServices;

namespace OpenCVForUnity
{
	public class Mat : IDisposable
	{
		internal byte[] buf = new byte[0];
		internal int _rows, _cols, _type, step, offset;

		public Mat() { }

		public Mat(int rows, int cols, int type) { create(rows, cols, type); }

		public Mat(Size size, int type) : this((int)size.height, (int)size.width, type) { }

		public static Mat zeros(Size size, int type) { return new Mat(size, type); }

		static readonly int[] depthSize = { 1, 1, 2, 2, 4, 4, 8, 8 };

		internal int elemSize() { return depthSize[_type & 7] * channels(); }

		// OpenCV's create rule: a Mat of another size or type gets a new buffer (and leaves a view).
		internal void create(int rows, int cols, int type)
		{
			if (rows == _rows && cols == _cols && type == _type) return;
			_rows = rows; _cols = cols; _type = type; offset = 0;
			step = cols * elemSize();
			buf = new byte[rows * step];
		}

		public int rows() { return _rows; }
		public int cols() { return _cols; }
		public int width() { return _cols; }
		public int height() { return _rows; }
		public int type() { return _type; }
		public int channels() { return (_type >> 3) + 1; }
		public long total() { return (long)_rows * _cols; }
		public Size size() { return new Size(_cols, _rows); }

		public Mat submat(int rowStart, int rowEnd, int colStart, int colEnd)
		{
			Mat m = new Mat();
			m.buf = buf; m._type = _type; m.step = step;
			m._rows = rowEnd - rowStart; m._cols = colEnd - colStart;
			m.offset = offset + rowStart * step + colStart * elemSize();
			return m;
		}

		public Mat submat(Rect roi) { return submat(roi.y, roi.y + roi.height, roi.x, roi.x + roi.width); }

		public Mat setTo(Scalar s)
		{
			Native.ok(Native.cvs_setTo(Native.h(this), s.val));
			return this;
		}

		public void copyTo(Mat m)
		{
			if (m == this) return;
			m.create(_rows, _cols, _type);
			int len = _cols * elemSize();
			for (int r = 0; r < _rows; r++)
				Buffer.BlockCopy(buf, offset + r * step, m.buf, m.offset + r * m.step, len);
		}

		public void convertTo(Mat m, int rtype)
		{
			Native.ok(Native.cvs_convertTo(Native.h(this), Native.o(m, _rows, _cols, (rtype & 7) | (_type & ~7)), rtype));
		}

		// Copies bytes from (row, col) on, row after row, between the Mat and data; returns the count.
		internal int copy(int row, int col, Span<byte> data, bool toMat)
		{
			int n = 0, es = elemSize();
			for (; n < data.Length && row < _rows; row++, col = 0) {
				int len = Math.Min(data.Length - n, (_cols - col) * es);
				Span<byte> m = buf.AsSpan(offset + row * step + col * es, len);
				if (toMat) data.Slice(n, len).CopyTo(m); else m.CopyTo(data.Slice(n, len));
				n += len;
			}
			return n;
		}

		public int put(int row, int col, double[] data)
		{
			if ((_type & 7) == CvType.CV_32F)
				return put(row, col, Array.ConvertAll(data, d => (float)d));
			return copy(row, col, MemoryMarshal.AsBytes(data.AsSpan()), true) / 8;
		}

		public int put(int row, int col, float[] data) { return copy(row, col, MemoryMarshal.AsBytes(data.AsSpan()), true) / 4; }
		public int get(int row, int col, float[] data) { return copy(row, col, MemoryMarshal.AsBytes(data.AsSpan()), false) / 4; }
		public int get(int row, int col, int[] data) { return copy(row, col, MemoryMarshal.AsBytes(data.AsSpan()), false) / 4; }
		public int get(int row, int col, byte[] data) { return copy(row, col, data, false); }

		public void Dispose()
		{
			buf = new byte[0];
			_rows = _cols = step = offset = 0;
		}
	}
}
