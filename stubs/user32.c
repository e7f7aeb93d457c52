/* Stand-in for Windows' user32.dll: the windows and cursor of the desktop that $DESKTOP_SCENE describes. */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
typedef struct { int l, t, r, b; } Rect;
static struct { intptr_t h; unsigned pid; int vis; char cls[128]; Rect r; } w[64];
static int n, sw, sh, cx, cy;
static void load(void) {
  char s[512]; FILE *f = fopen(getenv("DESKTOP_SCENE"), "r"); n = 0;
  if (!f) return;
  while (fgets(s, sizeof s, f))
    if (sscanf(s, "screen %d %d", &sw, &sh) < 1 && sscanf(s, "cursor %d %d", &cx, &cy) < 1 && n < 64 &&
        sscanf(s, "window %ld %u %d %127s %d %d %d %d", &w[n].h, &w[n].pid, &w[n].vis, w[n].cls, &w[n].r.l, &w[n].r.t, &w[n].r.r, &w[n].r.b) == 8) n++;
  fclose(f);
}
static int at(intptr_t h) { for (int i = 0; i < n; i++) if (w[i].h == h) return i; return -1; }
int SetProcessDpiAwarenessContext(intptr_t v) { return 1; }
int GetCursorPos(int *p) { load(); p[0] = cx; p[1] = cy; return 1; }
intptr_t GetTopWindow(intptr_t h) { return n ? w[0].h : 0; }
intptr_t GetWindow(intptr_t h, unsigned c) { int i = at(h); return i >= 0 && i + 1 < n ? w[i + 1].h : 0; }
int IsWindowVisible(intptr_t h) { int i = at(h); return i >= 0 && w[i].vis; }
int GetWindowRect(intptr_t h, Rect *r) { int i = at(h); if (i >= 0) *r = w[i].r; return i >= 0; }
unsigned GetWindowThreadProcessId(intptr_t h, unsigned *p) { int i = at(h); *p = i >= 0 ? w[i].pid : 0; return i >= 0; }
int GetClassNameW(intptr_t h, uint16_t *b, int m) { int i = at(h), k = 0; for (; i >= 0 && w[i].cls[k] && k < m - 1; k++) b[k] = w[i].cls[k]; b[k] = 0; return k; }
int GetSystemMetrics(int i) { load(); return i == 0 ? sw : i == 1 ? sh : 0; }
