// Stand-in for OpenCV for Unity's native side, handing on to the system's OpenCV 4.6: each call wraps
// the caller's pinned buffers in cv::Mat headers (no copy) and calls the real function. The C# side
// sizes every output beforehand; an output that OpenCV would still reallocate is reported as an error.
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>
#include <cstdio>
#include <stdexcept>

struct H { unsigned char* data; int rows, cols, type, step; };

static char err[1024];

static cv::Mat M(const H& h) { return h.rows * h.cols ? cv::Mat(h.rows, h.cols, h.type, h.data, (size_t)h.step) : cv::Mat(); }
static cv::Scalar S(const double* v) { return cv::Scalar(v[0], v[1], v[2], v[3]); }
static void out(const cv::Mat& m, const H& h) { if (m.data != h.data) throw std::runtime_error("output Mat of the wrong size or type"); }

#define API extern "C" int
#define TRY try {
#define END return 0; } catch (const std::exception& e) { snprintf(err, sizeof err, "%s", e.what()); return 1; }
#define D(h) cv::Mat d = M(h)
#define O(h) out(d, h)

extern "C" const char* cvs_error() { return err; }

API cvs_setTo(H m, const double* s) { TRY M(m).setTo(S(s)); END }
API cvs_convertTo(H s, H dh, int rtype) { TRY D(dh); M(s).convertTo(d, rtype); O(dh); END }
API cvs_addWeighted(H a, double al, H b, double be, double g, H dh) { TRY D(dh); cv::addWeighted(M(a), al, M(b), be, g, d); O(dh); END }
API cvs_convertScaleAbs(H s, H dh) { TRY D(dh); cv::convertScaleAbs(M(s), d); O(dh); END }
API cvs_divide(H s, const double* v, H dh) { TRY D(dh); cv::divide(M(s), S(v), d); O(dh); END }
API cvs_perspectiveTransform(H s, H dh, H m) { TRY D(dh); cv::perspectiveTransform(M(s), d, M(m)); O(dh); END }
API cvs_mean(H s, H mask, double* r) { TRY cv::Scalar m = cv::mean(M(s), M(mask)); for (int i = 0; i < 4; i++) r[i] = m[i]; END }

API cvs_merge(const H* mv, int n, H dh)
{
	TRY
	std::vector<cv::Mat> v;
	for (int i = 0; i < n; i++) v.push_back(M(mv[i]));
	D(dh); cv::merge(v, d); O(dh);
	END
}

API cvs_split(H s, const H* mv, int n)
{
	TRY
	std::vector<cv::Mat> v;
	for (int i = 0; i < n; i++) v.push_back(M(mv[i]));
	cv::split(M(s), v.data());
	for (int i = 0; i < n; i++) out(v[i], mv[i]);
	END
}

API cvs_cvtColor(H s, H dh, int code) { TRY D(dh); cv::cvtColor(M(s), d, code); O(dh); END }
API cvs_GaussianBlur(H s, H dh, int kw, int kh, double sx, double sy, int border) { TRY D(dh); cv::GaussianBlur(M(s), d, cv::Size(kw, kh), sx, sy, border); O(dh); END }
API cvs_Sobel(H s, H dh, int ddepth, int dx, int dy, int k, double scale, double delta, int border) { TRY D(dh); cv::Sobel(M(s), d, ddepth, dx, dy, k, scale, delta, border); O(dh); END }
API cvs_threshold(H s, H dh, double t, double maxval, int type, double* r) { TRY D(dh); *r = cv::threshold(M(s), d, t, maxval, type); O(dh); END }
API cvs_adaptiveThreshold(H s, H dh, double maxval, int method, int type, int block, double c) { TRY D(dh); cv::adaptiveThreshold(M(s), d, maxval, method, type, block, c); O(dh); END }
API cvs_medianBlur(H s, H dh, int k) { TRY D(dh); cv::medianBlur(M(s), d, k); O(dh); END }
API cvs_morphologyEx(H s, H dh, int op, H k) { TRY D(dh); cv::morphologyEx(M(s), d, op, M(k)); O(dh); END }
API cvs_getStructuringElement(int shape, int w, int h, int ax, int ay, H dh) { TRY cv::getStructuringElement(shape, cv::Size(w, h), cv::Point(ax, ay)).copyTo(M(dh)); END }
API cvs_getPerspectiveTransform(H s, H t, H dh) { TRY cv::getPerspectiveTransform(M(s), M(t)).copyTo(M(dh)); END }
API cvs_warpPerspective(H s, H dh, H m) { TRY D(dh); cv::warpPerspective(M(s), d, M(m), d.size()); O(dh); END }
API cvs_resize(H s, H dh) { TRY D(dh); cv::resize(M(s), d, d.size()); O(dh); END }

API cvs_findContours(H img, int mode, int method, void (*add)(int n, const int* xy))
{
	TRY
	std::vector<std::vector<cv::Point>> c;
	cv::findContours(M(img), c, mode, method);
	for (auto& p : c) add((int)p.size(), &p[0].x);
	END
}

API cvs_contourArea(H c, double* r) { TRY *r = cv::contourArea(M(c)); END }

API cvs_convexHull(H pts, int* idx, int* n)
{
	TRY
	std::vector<int> h;
	cv::convexHull(M(pts), h, false, false);
	std::copy(h.begin(), h.end(), idx);
	*n = (int)h.size();
	END
}

API cvs_approxPolyDP(H c, float* xy, int* n, double eps, int closed)
{
	TRY
	std::vector<cv::Point2f> a;
	cv::approxPolyDP(M(c), a, eps, closed != 0);
	for (auto& p : a) { *xy++ = p.x; *xy++ = p.y; }
	*n = (int)a.size();
	END
}

API cvs_circle(H img, int x, int y, int r, const double* color, int thickness) { TRY cv::circle(M(img), cv::Point(x, y), r, S(color), thickness); END }

API cvs_floodFill(H img, H mask, int x, int y, const double* nv, int* rect, const double* lo, const double* up, int flags, int* count)
{
	TRY
	cv::Rect r;
	*count = cv::floodFill(M(img), M(mask), cv::Point(x, y), S(nv), &r, S(lo), S(up), flags);
	rect[0] = r.x; rect[1] = r.y; rect[2] = r.width; rect[3] = r.height;
	END
}

API cvs_clahe(H s, H dh, double clip, int tw, int th) { TRY D(dh); cv::createCLAHE(clip, cv::Size(tw, th))->apply(M(s), d); O(dh); END }
